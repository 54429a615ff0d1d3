/*
 * Generic static data access over App.Connection for models keyed by _Id. It lists rows with
 * optional ordering, fetches by id, inserts or updates, deletes by id, and gives subclasses a
 * raw-SQL id query. Each public method wraps its database work in Task.Run and awaits the
 * connection's async calls inside it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class BaseDao<T> where T : BaseModel, new()
    {
        public static async Task<ObservableCollection<T>> GetModelListDbAsync<U>(
            System.Linq.Expressions.Expression<System.Func<T, U>> orderExpr = null)
        {
            return await Task.Run(async () =>
            {
                return new ObservableCollection<T>(await App.Connection.Table<T>().OrderBy(orderExpr).ToListAsync());
            });
        }

        public static async Task<T> QueryModelListDbByIdAsync(int id)
        {
            return await Task.Run(async () =>
            {
                var tList =await App.Connection.Table<T>().Where(v => v._Id.Equals(id)).ToListAsync();
                // When no row matches, this returns default(T), which is null because T is a
                // BaseModel class; when ids are duplicated, the first row is returned.
                return tList.Count == 0 ? default(T) : tList[0] ;
            });
        }

        public static async Task<int> UpdateOrInsertModelListDbAsync(T t)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // Looks the id up first to choose between insert and update.
                    var objList = await App.Connection.Table<T>().Where(v => v._Id.Equals(t._Id)).ToListAsync();

                    if (objList.Count == 0)
                    {
                        await App.Connection.InsertAsync(t);
                        // The branches return different things: t._Id as it stands after
                        // InsertAsync here, the UpdateAsync result below, and -1 when any step
                        // throws.
                        return t._Id;
                    }
                    else
                    {
                        return await App.Connection.UpdateAsync(t);
                    }
                }
                catch (Exception e)
                {
                    return -1;
                }
            });
        }

        public static async Task<bool> DeleteModelListDbAsync(int id)
        {
            return await Task.Run(async () =>
            {
                // A failing query here is outside the try and propagates. An unknown id leaves
                // objList empty, so objList[0] throws inside the try and the method returns false.
                var objList = await App.Connection.Table<T>().Where(v => v._Id.Equals(id)).ToListAsync();

                try
                {
                    await App.Connection.DeleteAsync(objList[0]);
                    return true;
                }
                catch (Exception e)
                {
                    return false;
                }
            });
        }

        protected static async Task<List<string>> GetEntityIds(string sql)
        {
            var models = await App.Connection.QueryAsync<IdModel>(sql);

            // Null or empty ids are filtered out, and an empty list is returned when nothing
            // matches, so callers never receive null.
            if (models != null && models.Count > 0)
                return models.Select(model => model.Id)
                    .Where(id => !string.IsNullOrEmpty(id)).ToList();

            return new List<string>();
        }
    }
}
