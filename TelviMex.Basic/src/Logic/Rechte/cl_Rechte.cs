namespace TelviMex.Basic.Logic.Rechte
{
    /// <summary>
    /// One permission name with its Erlaubt flag.
    /// </summary>
    public class cl_Rechte
    {
        public string Name { get; set; }
        public bool Erlaubt { get; set; }
    }
}
