using System.IO.Compression;
using System.Security.Cryptography;
using System.Drawing.Imaging;

namespace ZalleRix.CommonClasses
{
    /// <summary>
    /// Shared state for transfer commands: source and destination parent paths and the command
    /// type.
    /// </summary>
    public class FTBase
    {
        protected string m_strSource_parent_path;
        protected string m_strDest_parent_path;
        protected ft_type m_nCommandType;    
        protected const int groupConnection = 2;   // App.connType of the WebSocket (relay) connection
        protected const int iceConnection = 4;     // App.connType of the peer-to-peer connection

        public FTBase()
        {

        }
    }
}
