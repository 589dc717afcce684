using System.Text.Json.Serialization;

namespace Models
{
    /// <summary>
    /// A ticket art (table Ticket_Art). Type 0 is a ticket category, which uses ParentId (-1 for
    /// none), ToCalculate and Interval; other types use IconIndex.
    /// </summary>
    public class Art
    {
        public Art(int id, string description)
        {
            Id = id;
            Description = description;
        }

        [JsonConstructor]
        public Art(int id, int type, string description, int interval, int parentId, int toCalculate, int iconIndex)
        {
            Id = id;
            Type = type;
            Description = description;
            Interval = interval;
            ParentId = parentId;
            ToCalculate = toCalculate;
            IconIndex = iconIndex;
        }

        public int Id { get; set; }
        public int Type { get; set; }
        public string Description { get; set; }
        public int Interval { get; set; }
        public int ParentId { get; set; }
        public int ToCalculate { get; set; }
        public int IconIndex { get; set; }
    }
}
