namespace Models
{
    /// <summary>
    /// A task of a workstep (table taetigkeiten), ordered by OrderNumber.
    /// </summary>
    public class WTask
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public bool Checked { get; set; }
        public int TicketID { get; set; }
        public int WorkstepId { get; set; }
        public int OrderNumber { get; set; }
    }
}
