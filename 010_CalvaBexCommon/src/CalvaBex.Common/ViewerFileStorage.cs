using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CalvaBex.Common
{
    // Viewer-side settings store (the viewer's settings.json).
    public partial class ViewerFileStorage
    {
        public static void GrantFileAccessToAllUsers(string path)
        {
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                var directorySecurity = directoryInfo.GetAccessControl();
                directorySecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception exp)
            {
                LogWriter.Error("Error granting file access to all users: " + path + " -> " + exp.Message);
            }
        }
    }
}
