using System.IO;
using ObriTo;
using Xunit;

namespace AlmeVio.Tests
{
    public class SettingsJsonTests
    {
        [Fact]
        public void SettingsFileIsWrittenAndReadBack()
        {
            string file = Path.Combine(DataFolder.Use(), "settings.json");
            var settings = new SerializationClasses { inactivityTimeout = 30 };
            settings.registration.emailAddress = "tech@example.com";
            settings.registration.machineID = "M1";
            settings.features.enableFileTransfer = true;

            SerializationAndDeserialization.SerializeClassIntoJsonFile(file, settings);
            SerializationClasses read = SerializationAndDeserialization.DeSerialize(file);

            Assert.Equal("tech@example.com", read.registration.emailAddress);
            Assert.Equal("M1", read.registration.machineID);
            Assert.True(read.features.enableFileTransfer);
            Assert.Equal(30, read.inactivityTimeout);
        }

        // A missing or empty file gives no settings (null) rather than an exception.
        [Fact]
        public void MissingOrEmptyFileGivesNull()
        {
            string folder = DataFolder.Use();
            Assert.Null(SerializationAndDeserialization.DeSerialize(Path.Combine(folder, "none.json")));
            File.WriteAllText(Path.Combine(folder, "empty.json"), "");
            Assert.Null(SerializationAndDeserialization.DeSerialize(Path.Combine(folder, "empty.json")));
        }
    }
}
