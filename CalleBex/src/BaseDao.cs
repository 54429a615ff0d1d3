/*
 * Generic static data-access helpers for any BaseModel type, all going through the shared
 * Connection.DbConnection. Simple insert, update and delete calls forward straight to the
 * connection and return its affected-row count. The upsert and delete-by-id helpers look the row
 * up by _Id first and turn any exception into a sentinel result. Protected helpers let derived
 * DAOs run raw SQL that selects an Id column and collect the values as a list or a set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ObdaNo;
namespace CalleBex
{
  
    /// <summary>
    /// The new() constraint lets Table&lt;T&gt; and query mapping create T instances.
    /// </summary>
    public class BaseDao<T> where T : BaseModel, new()
    {
     

        public static async Task<int> InsertAsync(T model)
        {

            return await Connection.DbConnection.InsertAsync(model);
        }

        public static async Task<int> InsertAllAsync(List<T> models)
        {

            return await Connection.DbConnection.InsertAllAsync(models);
        }

        public static async Task<int> UpdateAsync(T model)
        {
            return await Connection.DbConnection.UpdateAsync(model);
        }

        public static async Task<int> UpdateAllAsync(List<T> models)
        {
            return await Connection.DbConnection.UpdateAllAsync(models);
        }

        public static async Task<int> DeleteAsync(T model)
        {
            return await Connection.DbConnection.DeleteAsync(model);
        }

        public static async Task<List<T>> GetAllAsync()
        {
            // Task.Run starts the query on the thread pool; the result is every row of T's table,
            // with no user filter.
            return await Task.Run(async () => await Connection.DbConnection.Table<T>().ToListAsync());
        }

        public static async Task<List<T>> GetByExpressionAsync(Expression<System.Func<T, bool>> where)
        {
            return await Task.Run(async () => await Connection.DbConnection.Table<T>().Where(where).ToListAsync());
        }

        /// <summary>
        /// Returns the update count when a row with t._Id exists, otherwise inserts and returns
        /// t._Id, and -1 on any exception; e.g. an existing row gives 1, while a new row with _Id 5
        /// gives 5.
        /// </summary>
        public static async Task<int> UpdateOrInsertModelListDbAsync(T t)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    var modelList = await Connection.DbConnection.Table<T>().Where(v => v._Id == t._Id).ToListAsync();
                    if (modelList.Count > 0)
                    {
                        return await Connection.DbConnection.UpdateAsync(t);
                    }
                    else
                    {
                        await Connection.DbConnection.InsertAsync(t);
                    }
                    return t._Id;
                }
                catch (System.Exception)
                {
                    return -1;
                }
            });
        }

        public static async Task<bool> DeleteModelListDbAsync(int id)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    // Indexing [0] throws on an empty result, which the catch turns into false, so
                    // a missing id reports false rather than throwing.
                    var modelList = await Connection.DbConnection.Table<T>().Where(v => v._Id == id).ToListAsync();
                    await Connection.DbConnection.DeleteAsync(modelList[0]);
                    return true;

                }
                catch (System.Exception)
                {
                    return false;
                }
            });
        }



        /// <summary>
        /// <para>根据自定义SQL语句获取一个存放Id的LIST</para>
        /// </summary>
        /// <param name="sql">对应的SQL查询语句</param>
        /// <returns>返回Id字符串</returns>
        protected static async Task<List<string>> GetEntityIds(string sql)
        {
            var items = await Connection.DbConnection.QueryAsync<IdModel>(sql);
            if (items != null && items.Count > 0)
            {
                // Null and empty Id values are dropped, so the list may be shorter than the query
                // result.
                return items.Select(model => model.Id).Where(id => !string.IsNullOrEmpty(id)).ToList();

            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// 获取Id的集合
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        protected static async Task<HashSet<string>> GetEntityIdSet(string sql)
        {
            var entitySet = new HashSet<string>();

            var entityIdList = await Connection.DbConnection.QueryAsync<IdModel>(sql);

            // Unlike GetEntityIds, Id values are not filtered here, and duplicates collapse in the
            // set.
            if (entityIdList?.Count > 0)
            {
                foreach (var idModel in entityIdList)
                {
                    entitySet.Add(idModel.Id);
                }
            }
            return entitySet;
        }


        /// <summary>
        /// Query target for the helpers above, so the SQL must select a column named Id.
        /// </summary>
        private class IdModel
        {
            public string Id { get; set; }
        }

    }

}
