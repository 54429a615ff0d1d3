using gartaVia.Util;

namespace gartaVia.Models
{
    /// <summary>
    /// The smart lists of the lists menu. The menu fills Count; a task dropped on one of them takes
    /// its date (today, tomorrow) or is completed.
    /// </summary>
    public class TodayProject : ISpecialProject
    {
        public override int _Id => -10001;
        public override string Id => "_special_id_today";
        public override string Name => Utils.GetString("Public_Today");
        public override string Icon => Utils.GetIcon("ic_svg_path_today");
        public override System.DateTime? DefaultDate => System.DateTime.Today;
    }

    public class TomorrowProject : ISpecialProject
    {
        public override int _Id => -10002;
        public override string Id => "_special_id_tomorrow";
        public override string Name => Utils.GetString("Public_Tomorrow");
        public override string Icon => Utils.GetIcon("ic_svg_path_tomorrow");
        public override System.DateTime? DefaultDate => System.DateTime.Today.AddDays(1);
    }

    public class WeekProject : ISpecialProject
    {
        public override int _Id => -10003;
        public override string Id => "_special_id_week";
        public override string Name => Utils.GetString("Left_Menu_Project_7day");
        public override string Icon => Utils.GetIcon("ic_svg_path_this_week");
        public override bool CanDrop => false;
    }

    public class AllProject : ISpecialProject
    {
        public override int _Id => -10004;
        public override string Id => "_special_id_all";
        public override string Name => Utils.GetString("Left_Menu_Project_All");
        public override string Icon => Utils.GetIcon("ic_svg_path_all_list");
        public override bool CanDrop => false;
    }

    public class AssignProject : ISpecialProject
    {
        public override int _Id => -10005;
        public override string Id => "_special_id_assigned";
        public override string Name => Utils.GetString("Left_Menu_Project_Assigned");
        public override string Icon => Utils.GetIcon("ic_svg_path_assigned_list");
        public override bool CanDrop => false;
    }

    public class CompletedProject : ISpecialProject
    {
        public override int _Id => -10006;
        public override string Id => "_special_id_completed";
        public override string Name => Utils.GetString("Public_Completed");
        public override string Icon => Utils.GetIcon("ic_svg_path_completed_list");
        public override bool IsCompleted => true;
    }

    public class TrashProject : ISpecialProject
    {
        public override int _Id => -10008;
        public override string Id => "_special_id_trash";
        public override string Name => Utils.GetString("Left_Menu_Project_Trash");
        public override string Icon => Utils.GetIcon("ic_svg_path_trash_list");
        public override bool CanDrop => false;
    }

    /// <summary>
    /// The user's inbox, a list of its own (its id is "inbox" and the user's id); dropped tasks move
    /// into it.
    /// </summary>
    public class InboxProject : ISpecialProject
    {
        public override int _Id => gartaVia.Properties.Settings.Default.InBoxId;
        public override string Id => "inbox" + gartaVia.Properties.Settings.Default.LoginUserId;
        public override string Name => Utils.GetString("Left_Menu_Project_Inbox");
        public override string Icon => Utils.GetIcon("ic_svg_path_inbox_list");
        public override string ProjectId => Id;
    }
}
