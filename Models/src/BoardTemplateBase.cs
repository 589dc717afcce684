namespace Models
{
    /// <summary>
    /// A board template (table App_Boards). Public templates belong to no user.
    /// </summary>
    public class BoardTemplateBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool Public { get; set; }
    }
}
