namespace TelviMex.Basic.DTO.Scheduling
{
    /// <summary>
    /// A scheduler resource; Color is optional and Image holds raw bytes.
    /// </summary>
    public class CustomResource
    {
        public int ID { get; set; }
        public string ResourceName { get; set; }
        public int? Color { get; set; }
        public byte[] Image { get; set; }
    }
}
