/*
 * Holds two process-wide ticket print IDs as mutable static fields, both starting at zero.
 */
using TelviMex.Core.Models;
using System;

namespace TelviMex.Core
{
    [Serializable]
    public class clTicketDruckID
    {
        public static int TicketDruckID = 0;
        public static int TicketsDruckID = 0;
    }
}
