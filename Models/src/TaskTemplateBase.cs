namespace Models
{
    /// <summary>
    /// A template of tasks (table Taetigkeiten_Vorlagen).
    /// </summary>
    public class TaskTemplateBase
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
