/*
 * Stores per-user window state as WindowModel rows: position, size, topmost, maximized, extra data
 * and a closed flag. Every lookup filters by GlobalSettings.UserId. Each save method first loads
 * the stored row by Id, copies the new values onto it and writes it back with BaseDao's
 * UpdateAsync. SaveWindow, CloseAsync and OpenWindow change nothing when no row exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObdaNo;

namespace CalleBex
{
    public class WindowModelDao : BaseDao<WindowModel>
    {
        /// <summary>
        /// Returns all of the current user's windows, including closed ones.
        /// </summary>
        public static async Task<List<WindowModel>> GetAllAsync()
        {
            var uid = GaldeTo.GlobalSettings.UserId;
            return await Connection.DbConnection.Table<WindowModel>().Where(m => m.UserId == uid).ToListAsync();
        }

        public static async Task<WindowModel> GetModelByIdAsync(string id)
        {
            return await Connection.DbConnection.Table<WindowModel>().Where(m => m.Id == id && m.UserId == GaldeTo.GlobalSettings.UserId).FirstOrDefaultAsync();
        }


        /// <summary>
        /// Copies only the geometry onto the stored row and returns it, or returns null when this
        /// user has no row with that Id.
        /// </summary>
        public static async Task<WindowModel> SaveWindowLocation(string id, double left, double top, double width, double height)
        {
            var window = await GetModelByIdAsync(id);
            if (window != null)
            {
                window.Left = left;
                window.Top = top;
                window.Width = width;
                window.Height = height;
            }
            await UpdateAsync(window);
            return window;
        }

        /// <summary>
        /// Copies every field of the given model except Id and UserId onto the existing row. A
        /// missing row is left unsaved.
        /// </summary>
        public static async Task SaveWindow(WindowModel window)
        {
            var exist = await GetModelByIdAsync(window.Id);
            if (exist != null)
            {
                exist.Left = window.Left;
                exist.Top = window.Top;
                exist.Width = window.Width;
                exist.Height = window.Height;
                exist.TopMost = window.TopMost;
                exist.MaxSize = window.MaxSize;
                exist.Data = window.Data;
                exist.Closed = window.Closed;
                await UpdateAsync(exist);
            }

        }

        public static async Task SaveWindowMaxSize(string id, bool maxSize)
        {
            var window = await GetModelByIdAsync(id);
            if (window != null)
            {
                window.MaxSize = maxSize;
            }
            await UpdateAsync(window);
        }

        /// <summary>
        /// Flags the window closed instead of deleting its row, so its geometry stays stored.
        /// </summary>
        public static async Task CloseAsync(string id)
        {
            var window = await GetModelByIdAsync(id);
            if (window != null)
            {
                window.Closed = true;
                await UpdateAsync(window);
            }
        }

        /// <summary>
        /// Clears Closed on the stored row; the given model's other fields are ignored.
        /// </summary>
        public static async Task OpenWindow(WindowModel windowModel)
        {
            var window = await GetModelByIdAsync(windowModel.Id);
            if (window != null)
            {
                window.Closed = false;
                await UpdateAsync(window);
            }
        }
    }
}
