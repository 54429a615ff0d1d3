using System.IO;
using System.Threading.Tasks;
using CalleBex;
using ObdaNo;
using SQLite;
using Xunit;

namespace ValvoNix.Tests
{
    public class SmokeTests
    {
        [Fact]
        public async Task WindowModelDaoRoundTrip()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
            Connection.DbConnection = new SQLiteAsyncConnection(path);
            await Connection.DbConnection.CreateTableAsync<WindowModel>();
            GaldeTo.GlobalSettings.UserId = "u1";
            await WindowModelDao.InsertAsync(new WindowModel { Id = "w", UserId = "u1", Width = 3 });
            var list = await WindowModelDao.GetByExpressionAsync(m => m.Id == "w");
            Assert.Single(list);
        }
    }
}
