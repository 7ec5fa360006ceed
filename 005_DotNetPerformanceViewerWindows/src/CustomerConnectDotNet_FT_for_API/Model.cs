/*
 * Holds five string settings, each a property over a private field initialized to empty, so a
 * fresh Model reports empty strings instead of null. ConnectionId reads and writes the field
 * connId.
 */
using System;


namespace AlmeVio
{
    public class Model
    {

        private string osType = string.Empty;
        public string OSType { get { return osType; } set { osType = value; } }
        private string appMode = String.Empty;
        public string AppMode { get { return appMode; } set { appMode = value; } }
        private string launchMode = String.Empty;
        public string LaunchMode { get { return launchMode; } set { launchMode = value; } }

        private string systemMode = String.Empty;
        public string SystemMode { get { return systemMode; } set { systemMode = value; } }

        
        private string connId = string.Empty;
        public string ConnectionId { get { return connId; } set { connId = value; } }


    }
}
