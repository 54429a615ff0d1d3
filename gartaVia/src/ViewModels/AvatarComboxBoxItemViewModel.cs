namespace gartaVia.ViewModels
{
    /// <summary>
    /// A member of a shared list in the assignee menu; isNoAvatar marks the "nobody" entry (userId "-1").
    /// </summary>
    public class AvatarComboxBoxItemViewModel
    {
        public string userId { get; set; }

        public bool isNoAvatar { get; set; }

        public string AvatarUrl { get; set; }

        public string Name { get; set; }
    }
}
