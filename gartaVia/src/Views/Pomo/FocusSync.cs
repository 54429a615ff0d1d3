using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleBex;
using gartaVia.Properties;
using gartaVia.Util;
using Newtonsoft.Json;
using ObdaNo;

namespace gartaVia.Views.Pomo
{
    /// <summary>
    /// The operations of a focus session (start, pause, continue, focus, finish, exit) are logged
    /// through CalleBex's FocusOptionModelDao and sent to the server, which keeps the sessions
    /// that StatisticWindow's page shows. The server's check point stays in TimerDao's statistics.
    /// </summary>
    public static class FocusSync
    {
        public const string PointKey = "FocusSyncPoint";

        public static async Task AddOption(FocusOptionModel option)
        {
            await FocusOptionModelDao.InsertAsync(option);
        }

        /// <summary>
        /// Sends the logged operations; those the server took are dropped. False when the call failed.
        /// </summary>
        public static async Task<bool> Push()
        {
            var options = (await FocusOptionModelDao.GetAllAsync()).OrderBy(o => o.timeStamp).ToList();
            if (options.Count == 0)
            {
                return true;
            }
            long.TryParse((await TimerDao.GetStatistics(PointKey))?.Value, out var point);
            var body = JsonConvert.SerializeObject(new FocusOptionBean { opList = options, lastPoint = point });
            var json = await NetWork.GetHttpWebRequest("/api/v2/focus/batch/focusOp", body, null,
                Settings.Default.LoginUserAuth, "POST", false, false);
            FocusSyncResultBean result;
            try
            {
                result = JsonConvert.DeserializeObject<FocusSyncResultBean>(json);
            }
            catch (JsonException)
            {
                return false;
            }
            if (result == null || !string.IsNullOrEmpty(result.errorCode))
            {
                return false;
            }
            await TimerDao.SaveStatistics(PointKey, result.point.ToString());
            foreach (var option in options)
            {
                await FocusOptionModelDao.DeleteAsync(option);
            }
            return true;
        }
    }
}
