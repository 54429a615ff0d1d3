/*
 * Turns a saved focus session into PomoTask records by parsing PieceList as JSON pieces and
 * attaching each piece's habit or task details. Along the way it sums the focused seconds into
 * Duration. GetPomoTaskModels writes Duration as a side effect, so read Duration only after
 * awaiting it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using gartaVia.Cache;
using gartaVia.Dal;
using gartaVia.Models;
using gartaVia.Util;
using ObdaNo;

namespace gartaVia.Views.Pomo
{
    public class FocusDataSaveModel : BaseModel
    {
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime StartDate { get; set; }

        public string PieceList { get; set; }

        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime EndDate { get; set; }
        public int type { get; set; }
        public string UserId { get; set; }
        public long Duration { get; set; }
        public string Id { get; set; }

        public async Task<List<PomoTask>> GetPomoTaskModels()
        {
            List<PomoTask> pomoTasks = new List<PomoTask>();
            long total = 0;
            // If parsing yields null or an empty list, the loop is skipped, leaving an empty
            // result and Duration 0.
            var pieces = JsonConvert.DeserializeObject<List<FocusPieceModel>>(PieceList);
            if (pieces?.Count > 0)
            {
                foreach (var piece in pieces)
                {
                    // A piece with no end time is taken to run until the session's EndDate.
                    if (piece.EndTime == null)
                        piece.EndTime = EndDate;
                    DateTime start = piece.BeginTime;
                    DateTime end = piece.EndTime.Value;
                    //增加暂停记录
                    if (piece.Id == "StartPause")
                    {
                        // Pause pieces are kept with their times but add nothing to total and skip
                        // the habit and task lookups.
                        pomoTasks.Add(new PomoTask
                        {
                            TaskId = piece.Id,
                            StartTime = start,
                            EndTime = end
                        });
                        continue;
                    }
                    //番茄4小时截断
                    var cur = Utils.GetTotalSecond(start, end);
                    total += cur;
                    // For type 1, pieces past four hours (14400 s) are cut: with 13000 s before
                    // and a 3000 s piece, total becomes 16000 and end is start plus max(0, 14400 +
                    // 3000 - 16000) = 1400 s. Total keeps the uncut sum.
                    if (type == 1 && total > 4 * 60 * 60)
                        end = start.AddSeconds(Math.Max(0, 4 * 60 * 60 + cur - total));
                    if (piece.IsHabit)
                    {
                        var model = await HabitDao.GetHabitById(piece.Id);
                        pomoTasks.Add(new PomoTask
                        {
                            HabitId = piece.Id,
                            TagString = null,
                            StartTime = start,
                            EndTime = end,
                            ProjectName = null,
                            Title = model?.Name
                        });
                    }
                    else
                    {
                        // The project name comes from the cached project list by the task's
                        // projectId; if the task is not found, tag, project and title stay null.
                        var task = await TaskDao.GetThinTaskById(piece.Id);
                        pomoTasks.Add(new PomoTask
                        {
                            TaskId = piece.Id,
                            TagString = task?.tag,
                            StartTime = start,
                            EndTime = end,
                            ProjectName = task == null ? null : CacheManager.GetProjects().FirstOrDefault(p => p.id == task.projectId)?.name,
                            Title = task?.title
                        });
                    }
                }
            }
            // Duration holds the summed seconds of all non-pause pieces.
            Duration = total;
            return pomoTasks;
        }
    }
}
