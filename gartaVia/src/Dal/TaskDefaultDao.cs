using System;
using gartaVia.Models;

namespace gartaVia.Dal
{
    public class TaskDefaultDao : BaseDao<TaskDefaultModel>
    {
        /// <summary>
        /// The stored defaults; a new TaskDefaultModel, never null, when none is stored or the read
        /// fails.
        /// </summary>
        public static TaskDefaultModel GetDefaultSafely()
        {
            try
            {
                return App.Connection.Table<TaskDefaultModel>().FirstOrDefaultAsync().Result ?? new TaskDefaultModel();
            }
            catch (Exception)
            {
                return new TaskDefaultModel();
            }
        }
    }
}
