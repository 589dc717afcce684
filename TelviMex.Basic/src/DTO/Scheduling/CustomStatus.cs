namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// A status given as an id with its name.
    /// </summary>
    public class CustomStatus
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
