/*
 * Holds one project record as plain settable properties, with no logic of its own beyond what
 * BaseModel adds.
 */
using System;

namespace gartaVia.Models
{
    public class ProjectServerModel : BaseModel
    {
        public string id { get; set; }
        public string color { get; set; }
        public int Colorindex { get; set; }
        public string name { get; set; }
        public bool Isinbox { get; set; }
        public bool Ishide { get; set; }
        public bool isOwner { get; set; }
        public bool inAll { get; set; }
        public long sortOrder { get; set; }
        public string sortType { get; set; }
        public int userCount { get; set; }
        public string etag { get; set; }
        public DateTime modifiedTime { get; set; }
        /// <summary>
        /// closed is nullable, so an unset value stays distinct from an explicit false, unlike
        /// Isinbox and Ishide.
        /// </summary>
        public bool? closed { get; set; }
        public string groupId { get; set; }
        public string teamId { get; set; }
        /// <summary>
        /// "NOTE" for a list of notes; a list of tasks has "TASK" or none.
        /// </summary>
        public string kind { get; set; }
    }
}
