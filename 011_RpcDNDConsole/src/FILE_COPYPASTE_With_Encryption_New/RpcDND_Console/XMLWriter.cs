/*
 * Keeps a small XML file of key/value pairs under a single Paths root element. The constructor
 * creates the file with an empty root if it does not exist and adds an allow rule for the Everyone
 * well-known SID; an existing file is left unchanged. writeIntoXml reloads the whole file on each
 * call, adds or overwrites the child element named by key, and saves it. The file is the only
 * shared state, and no in-memory copy is kept between calls.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;

namespace RpcDND_Console
{
    class XMLWriter
    {
        private string filePath;
        private Logger log = new Logger();

        public XMLWriter(string filePath)
        {
            this.filePath = filePath;
            log.Write("FILE_COPYPASTE : XMLWriter : FilePath : " + filePath);
            // Only a newly created file gets the access rule; an existing file keeps the ACL it
            // already has.
            if (!File.Exists(this.filePath))
            {
                log.Write("FILE_COPYPASTE : XMLWriter : file not exist create new");
                // Create throws if the target folder does not exist, and that exception escapes
                // the constructor.
                using (XmlWriter writer = XmlWriter.Create(this.filePath))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("Paths");
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
                
                // Grant file access to all users after file creation
                GrantFileAccessToAllUsers(this.filePath);
            }
            else
            {
                log.Write("FILE_COPYPASTE : XMLWriter : file already exist no need to recreate");
            }            
        }

        public void GrantFileAccessToAllUsers(string filePath)
        {
            Logger log = new Logger();            
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(filePath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // WorldSid is the Everyone group. The rule grants read, write, append, delete and
                // attribute rights, but not ChangePermissions or TakeOwnership.
                dSecurity.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ExecuteFile | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
                    FileSystemRights.Delete | FileSystemRights.ReadPermissions | FileSystemRights.Synchronize,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex)
            {
                // A failure here is only logged. The constructor still completes, and the file
                // keeps its default ACL.
                log.Write("FILE_COPYPASTE : XMLWriter : Error granting file access to all users: " + filePath + " -> " + ex.Message);
            }
        }

        public void writeIntoXml(string key, string value)
        {
            try
            {
                // Loading on every call picks up changes made to the file by others since the last
                // write. A file without a Paths root makes the next line throw.
                XDocument xdoc = XDocument.Load(filePath);  
                // key must be a valid XML element name, or XElement throws. For example,
                // writeIntoXml("Src", "a") followed by writeIntoXml("Src", "b") leaves a single
                // Src element holding "b".
                if (xdoc.Element("Paths").Element(key) == null)
                {
                    xdoc.Element("Paths").Add(new XElement(key, value));  
                }
                else
                    xdoc.Element("Paths").Element(key).Value = value;

                xdoc.Save(filePath);
                xdoc.Save(filePath);
            }
            catch (Exception ex)
            {
                // Load, save and name errors all propagate to the caller.
                throw ex;
            }
        }           
    }
}
