namespace Models
{
    /// <summary>
    /// A group of employees (table gruppen).
    /// </summary>
    public class EmployeeGroupe
    {
        public EmployeeGroupe(int id, string description)
        {
            Id = id;
            Description = description;
        }

        public int Id { get; set; }
        public string Description { get; set; }
    }
}
