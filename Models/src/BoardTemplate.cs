using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// A board template with its filters: tags, employees, shown card fields and shown states.
    /// </summary>
    public class BoardTemplate : BoardTemplateBase
    {
        public bool Colored { get; set; }
        public string EditorFilter { get; set; }
        public List<TicketTag> Tags { get; set; }
        public List<Employee> Employees { get; set; }
        public List<BoardCardView> BoardCardView { get; set; }
        public List<BoardStatusViewSelect> BoardStatusViewSelect { get; set; }
    }
}
