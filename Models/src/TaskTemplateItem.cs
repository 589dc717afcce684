namespace Models
{
    /// <summary>
    /// A task of a task template (table Taetigkeiten_Vorlage), ordered by Sort.
    /// </summary>
    public class TaskTemplateItem
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int TemplateId { get; set; }
        public int Sort { get; set; }
    }
}
