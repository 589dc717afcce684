using System;

namespace Models.Licence
{
    /// <summary>
    /// A device logged in with a user's licence (table App_Anmeldungen).
    /// </summary>
    public class LicenseLogin
    {
        public LicenseLogin(int id, string device, DateTime date)
        {
            Id = id;
            Device = device;
            Date = date;
        }

        public int Id { get; set; }
        public string Device { get; set; }
        public DateTime Date { get; set; }
    }
}
