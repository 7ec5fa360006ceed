using System;
using System.Management;

namespace ZalleRix
{
    // The user logged on to this machine (Win32_ComputerSystem.UserName without the domain), or "SYSTEM".
    public class Machine
    {
        private static Machine _machine;
        private static readonly Object _classLocker = new Object();

        private Machine() { }

        public static Machine getInstance()
        {
            lock (_classLocker)
            {
                if (_machine == null)
                {
                    _machine = new Machine();
                }
            }
            return _machine;
        }

        public string getUsername()
        {
            string user = null;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem");
                foreach (ManagementObject mo in searcher.Get())
                {
                    user = mo["UserName"].ToString();
                }
                string[] words = user.Split('\\');
                user = words[words.Length - 1];
            }
            catch (Exception)
            {
                user = "SYSTEM";
            }
            return user;
        }
    }
}
