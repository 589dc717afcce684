namespace TelviMex.Core.Models
{
    /// <summary>
    /// An address; SYRINEXHelper.FillClass sets the properties named like the columns of adressen.
    /// </summary>
    public class clTemplateAdresse
    {
        public int ID { get; set; }
    }
}
