/*
 * Declares a database info key and the numeric codes for LAN TCP connection kinds and UDP message
 * kinds.
 */
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Windows.Forms;
using System.Net.Sockets;

public enum MCDBInfoKey
{
    key_Version
}

namespace MailChatHelper
{
    public enum MCLANTcpConnectType
    {
        None = 0,
        DownloadFile = 2101
    }
    public enum MCLANUdpMessageType
    {
        None = 0,
        WantDownloadFile = 11001,
        /// <summary>
        /// Implicitly 11002, one past WantDownloadFile.
        /// </summary>
        CanDownloadFile
    }
}
