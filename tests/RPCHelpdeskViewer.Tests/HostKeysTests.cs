using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ObriTo;
using ObriTo.Common;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class HostKeysTests
    {
        static void SignedIn(string user)
        {
            new IniFile("RPCSettings.ini").Write("Username", user, "DesktopIconClick");
        }

        static Dictionary<string, string> Saved()
        {
            Dictionary<string, string> keys;
            CommonUtilityFunctions.ReadHostDescriptionsXML(out keys);
            return keys;
        }

        // Host keys saved for the signed-in user read back in clear; saving again replaces the key.
        [Fact]
        public void SavedHostKeysReadBack()
        {
            DataFolder.Use();
            SignedIn("tech@example.com");

            CommonUtilityFunctions.AddToHostDescriptionXML("Reception", "key-1");
            CommonUtilityFunctions.AddToHostDescriptionXML("Lab PC", "clé-2");
            CommonUtilityFunctions.AddToHostDescriptionXML("Reception", "key-3");

            Dictionary<string, string> keys = Saved();
            Assert.Equal(2, keys.Count);
            Assert.Equal("key-3", keys["Reception"]);
            Assert.Equal("clé-2", keys["Lab PC"]);
            Assert.True(CommonUtilityFunctions.CheckHostDescXML("Lab PC"));
            Assert.False(CommonUtilityFunctions.CheckHostDescXML("Kitchen"));
        }

        // Entries name|winuser|winpass (Windows log-in only) and name|key|winuser|winpass: both count as saved, and a host
        // with no key does not hide the keys of the others.
        [Fact]
        public void WindowsCredentialEntries()
        {
            DataFolder.Use();
            SignedIn("tech@example.com");
            CommonUtilityFunctions.WriteHostDescriptionsXML(new List<string> { "Desk|admin|pw" }, "modifyUser", "Desk");
            CommonUtilityFunctions.WriteHostDescriptionsXML(new List<string> { "Server|c2s=|admin|pw" }, "modifyUser", "Server");
            CommonUtilityFunctions.AddToHostDescriptionXML("Reception", "key-1");

            Assert.True(CommonUtilityFunctions.CheckHostDescXML("Desk"));
            Assert.True(CommonUtilityFunctions.CheckHostDescXML("Server"));
            Dictionary<string, string> keys = Saved();
            Assert.Equal("sk", keys["Server"]);
            Assert.Equal("key-1", keys["Reception"]);
            Assert.False(keys.ContainsKey("Desk"));
        }

        // A new key for a host with a Windows log-in keeps the log-in.
        [Fact]
        public void NewKeyKeepsWindowsLogIn()
        {
            string folder = DataFolder.Use();
            SignedIn("tech@example.com");
            CommonUtilityFunctions.WriteHostDescriptionsXML(new List<string> { "Server|c2s=|admin|pw" }, "modifyUser", "Server");
            CommonUtilityFunctions.AddToHostDescriptionXML("Server", "key-2");

            Assert.Equal("key-2", Saved()["Server"]);
            Assert.Equal("admin", (string)XDocument.Load(folder + "HostDescriptions.xml").Descendants("HostDesc").Single().Attribute("Hostwinuser"));
        }

        // Keys belong to the user who saved them; deleteUser drops only the signed-in user's keys.
        [Fact]
        public void KeysArePerUser()
        {
            DataFolder.Use();
            SignedIn("first@example.com");
            CommonUtilityFunctions.AddToHostDescriptionXML("Reception", "key-1");
            SignedIn("second@example.com");
            CommonUtilityFunctions.AddToHostDescriptionXML("Lab", "key-2");

            Assert.Equal(new[] { "Lab" }, Saved().Keys);
            CommonUtilityFunctions.WriteHostDescriptionsXML(new List<string>(), "deleteUser", "");
            Assert.Empty(Saved());
            Assert.False(CommonUtilityFunctions.CheckHostDescXML());

            SignedIn("first@example.com");
            Assert.Equal("key-1", Saved()["Reception"]);
        }
    }
}
