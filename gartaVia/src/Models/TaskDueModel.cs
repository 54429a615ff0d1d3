/*
 * A serializable plain data holder for one task's id, title, content, repeat rule, integer status
 * and due date, with no logic.
 */
using System;

namespace gartaVia.Models
{
    [Serializable]
    public class TaskDueModel
    {
        public string id {get;set;}
        public string title { get; set; }
        public string content { get; set; }
        public string repeatFlag { get; set; }

        public int status { get; set; }

        public DateTime dueDate { get; set; }
    }
}
