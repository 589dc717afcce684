using System.Collections.Generic;
using Models.User;

namespace Models
{
    /// <summary>
    /// Configuration the clients read (appsettings section Konfiguration plus server state).
    /// </summary>
    public class WebConfig
    {
        public string Version { get; set; }
        public string VersionCode { get; set; }
        public List<string> Compatible_app_versions { get; set; }
        /// <summary>
        /// Every flag here is false until set, so an unset value reads as switched off.
        /// </summary>
        public bool isStandalone { get; set; }
        public bool hasManagerConnection { get; set; }
        public bool hasDesktopPfad { get; set; }
        public bool OpenAiActive { get; set; }
        public CustomerLoginMailSendState CustomerMailSend { get; set; }
        public bool hasCustomerLogin { get; set; }
    }
}
