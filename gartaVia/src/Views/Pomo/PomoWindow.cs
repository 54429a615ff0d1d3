/*
 * Holds the state and lookup data for a focus session. PomoWindowConfig is a mutable bag of
 * session fields, and its Copy duplicates the values while keeping the same task model.
 * FocusConstance maps sound option keys to sound names and falls back to "Mute".
 * TaskFocusViewModel tracks which task or habit is being focused on. Setting an id refreshes
 * NoTask and reloads the title asynchronously from the task or habit store. When the change
 * happens while working, it also raises OnTaskChanged with the new id and habit flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using gartaVia.Dal;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using TextBlock = System.Windows.Controls.TextBlock;
using Timer = System.Windows.Forms.Timer;
using ToolTip = System.Windows.Controls.ToolTip;

namespace gartaVia.Views.Pomo
{
    public class PomoWindowConfig
    {
        public TaskFocusViewModel PomoTaskModel;

        public FocusPieceHandler PieceHandler = new FocusPieceHandler();

        public bool IsImmerse;

        public DateTime StartTime;

        public int PomoCount;

        public DateTime LastPomoCompleteTime;

        public double CurrentSeconds;

        public DateTime PauseTime;
        
        public int Second = 60;

        /// <summary>
        /// A null input gives null. The copy refers to the same TaskFocusViewModel instance rather
        /// than a clone, so changes to the task model show through both configs.
        /// </summary>
        public static PomoWindowConfig Copy(PomoWindowConfig other)
        {
            if (other == null)
            {
                return null;
            }
            return new PomoWindowConfig
            {
                PomoTaskModel = other.PomoTaskModel,
                PieceHandler = other.PieceHandler,
                Status = other.Status,
                IsImmerse = other.IsImmerse,
                StartTime = other.StartTime,
                PomoCount = other.PomoCount,
                Second = other.Second,
                LastPomoCompleteTime = other.LastPomoCompleteTime,
                CurrentSeconds = other.CurrentSeconds,
                PauseTime = other.PauseTime
            };
        }

        public PomoStatus Status { get; set; } = PomoStatus.WaitingWork;
    }

    public static class FocusConstance
    {
        public const string StartPause = "StartPause";

        public static string Focus = "Focus";

        public static string Timing = "Timing";

        public const string KeyNone = "none";

        public const string KeyMorning = "Morning";

        public const string KeyChirp = "Chirp";

        public const string KeyForest = "Forest";

        public const string KeyStream = "Stream";

        public const string KeyDeepSea = "DeepSea";

        public const string KeyWave = "Wave";

        public const string KeyDesert = "Desert";

        public const string KeyStorm = "Storm";

        public const string KeyRain = "Rain";

        public const string KeyStove = "Stove";

        public const string KeyBoiling = "Boiling";

        public const string KeyFries = "Fries";

        public const string KeyCafe = "Cafe";

        public const string KeyClock = "Clock";

        public const string KeyMusicBox = "MusicBox";

        public const string KeyWhale = "Whale";

        public const string KeyChewing = "Chewing";

        public const string KeySummer = "Summer";

        public const string KeyStreetTraffic = "StreetTraffic";

        /// <summary>
        /// Most keys map to themselves; none maps to "Mute", Desert maps to "DesertSound" and
        /// Summer maps to "SummerDay".
        /// </summary>
        public static Dictionary<string, string> KeyIndexDict = new Dictionary<string, string>
        {
            {KeyNone, "Mute"},
            {KeyMorning, KeyMorning},
            {KeyChirp, KeyChirp},
            {KeyForest, KeyForest},
            {KeyStream, KeyStream},
            {KeyDeepSea, KeyDeepSea},
            {KeyWave, KeyWave},
            {KeyDesert, "DesertSound"},
            {KeyStorm, KeyStorm},
            {KeyRain, KeyRain},
            {KeyStove, KeyStove},
            {KeyBoiling, KeyBoiling},
            {KeyFries, KeyFries},
            {KeyCafe, KeyCafe},
            { KeyMusicBox, KeyMusicBox },
            { KeyWhale, KeyWhale },
            { KeyChewing, KeyChewing },
            {KeySummer, "SummerDay"},
            { KeyStreetTraffic, KeyStreetTraffic },
            {KeyClock, KeyClock}
        };

        public static string GetSoundIndex(string key)
        {
            // A null or unknown key falls back to "Mute", the same result as KeyNone.
            return key != null && KeyIndexDict.ContainsKey(key) ? KeyIndexDict[key] : "Mute";
        }

        /// <summary>
        /// Each list holds the same unit word in Chinese and in English.
        /// </summary>
        public static List<string> HourUnit = new List<string>{"小时", "hour"};
        public static List<string> MinuteUnit = new List<string>{"分钟", "minute"};
    }

    public class TaskFocusViewModel : BaseViewModel
    {
        private string _title;

        private string _focusId;

        private ProjectIdentity _identity;

        private string _projectName;

        /// <summary>
        /// True when no task or habit id is set, whether the id is null or empty.
        /// </summary>
        public bool NoTask => string.IsNullOrEmpty(_focusId);

        public event EventHandler<FocusPieceModel> OnTaskChanged;

        /// <summary>
        /// Assigning null removes every subscriber at once, which only the declaring class can do
        /// with an event.
        /// </summary>
        public void ClearOnTaskChangedEventHandler()
        {
            OnTaskChanged = null;
        }

        public ProjectIdentity Identity
        {
            get => _identity;
            // Writes _projectName directly and bypasses the ProjectName setter, so no change
            // notification is raised for the new project name.
            set
            {
                _identity = value;
                _projectName = _identity.GetDisplayTitle();
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }


        public string FocusId
        {
            get => _focusId;
            // Setting FocusId counts as a working, non-habit change, so it clears IsHabit and
            // raises OnTaskChanged.
            set => SetupTask(value, true, false);
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                _projectName = value; 
                OnPropertyChanged();
            }
        }

        public bool IsHabit { get; set; }

        /// <summary>
        /// IsHabit must be set before SetTitle, which reads it to choose the habit or task lookup.
        /// Because SetTitle is async void, Title may still hold the old value when this method
        /// returns and when OnTaskChanged fires.
        /// </summary>
        public void SetupTask(string id, bool working, bool isHabit)
        {
            _focusId = id;
            IsHabit = isHabit;
            SetTitle();
            OnPropertyChanged(nameof(NoTask));
            // With working false, the id, flag and title update silently and OnTaskChanged
            // subscribers are not notified.
            if (working)
            {
                OnTaskChanged?.Invoke(this, new FocusPieceModel
                {
                    IsHabit = isHabit,
                    Id = id
                });
            }
        }

        private async void SetTitle()
        {
            if (string.IsNullOrEmpty(_focusId))
            {
                Title = "";
                return;
            }
            // Captures the id before awaiting. If SetupTask changes _focusId in the meantime, the
            // late result is dropped, so an older lookup never overwrites a newer title.
            var id = _focusId;
            if (IsHabit)
            {
                var habitModel = await HabitDao.GetHabitById(id);
                if (id != _focusId)
                {
                    return;
                }
                // A missing habit or task leaves an empty title rather than null.
                Title = habitModel?.Name ?? "";
            }
            else
            {
                var taskModel = await TaskDao.GetThinTaskById(id);
                if (id != _focusId)
                {
                    return;
                }
                Title = taskModel?.title ?? "";
            }
        }
    }
}
