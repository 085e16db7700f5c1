/*
 * Records the old connection to close: its type, disconnection date, previous account number and
 * previous provider as an integer id.
 */
using System;

namespace TorreLor.Model
{
    public class MMIDisconnection
    {
        public MMIConnectionType ConnectionType { get; set; }

        public DateTime DisconnectionDate { get; set; }
        public string OldAccountNo { get; set; }

        public int OldProvider { get; set; }

    }
}
