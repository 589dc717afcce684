namespace TelviMex.Basic.DTO.Settings
{
    /// <summary>
    /// Settings group holding a single path, Pfad.
    /// </summary>
    public class AnhaengePfad
    {
        public string Pfad { get; set; }
    }
}
