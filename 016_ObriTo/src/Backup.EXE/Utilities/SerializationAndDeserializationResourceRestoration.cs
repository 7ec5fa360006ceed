/*
 * Writes any object to an indented JSON file and reads a file back into a SerializationClasses
 * settings object. Both paths catch exceptions, log them through RPCSuiteLog and return rather
 * than throwing. Writes go through a static lock so concurrent calls run one at a time; reads take
 * no lock.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace ObriTo
{
    public class SerializationAndDeserialization
    {
        private static object lockSerializeobject = new object();
        private static object lockSerializeClassobject = new object();

        /// <summary>
        /// Returns the JSON text even when fileName is null, in which case no file is written. If
        /// serialization throws, the result is null; if only the file write throws, the text is
        /// still returned.
        /// </summary>
        public static string SerializeClassIntoJsonFile(string fileName, object jsonClassObject)
        {
            lock (lockSerializeClassobject)
            {
                string json = null;
                try
                {
                    json = JsonConvert.SerializeObject(jsonClassObject, Formatting.Indented);

                    if (fileName != null)
                    {
                        File.WriteAllText(fileName, json);
                    }
                }
                catch (Exception e)
                {
                    RPCSuiteLog.WriteLogFile("SerializeObject " + e.ToString() + Environment.NewLine + MethodBase.GetCurrentMethod().Name);
                }
                return json;
            }
        }

        /// <summary>
        /// Returns null when the file is missing, holds empty text, or fails to parse; the parse
        /// error is only logged.
        /// </summary>
        public static SerializationClasses DeSerialize(string fileName)
        {
            SerializationClasses serializeObject = null;
            try
            {
                if (!File.Exists(fileName))
                    return serializeObject;
                string jsonString = File.ReadAllText(fileName);
                if (string.IsNullOrEmpty(jsonString))
                    return serializeObject;
                serializeObject = JsonConvert.DeserializeObject<SerializationClasses>(jsonString);
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile(e.ToString() + Environment.NewLine + MethodBase.GetCurrentMethod().Name);
            }
            return serializeObject;
        }
    }
    public class SerializationClasses
    {
        /// <summary>
        /// Newtonsoft calls this constructor before filling properties, so nested sections absent
        /// from the JSON stay as these fresh instances rather than null.
        /// </summary>
        public SerializationClasses()
        {
            this.registration = new Registration();
            this.features = new Features();
            this.accesscontrolsettings = new Accesscontrolsettings();
            this.helpdesksettings = new Helpdesksettings();
        }

        /// <summary>
        /// These flags are strings, not bools, and default to "true" when the JSON omits them.
        /// </summary>
        public string isRegistrationValid { get; set; } = "true";
        public Registration registration { get; set; }
        public int inactivityTimeout { get; set; }
        public object recordingFilePath { get; set; }
        public object userTypeInfo { get; set; }
        public object userComputerSettings { get; set; }
        public Features features { get; set; }
        public string configuredAsHost { get; set; } = "true";
        public string enableHost { get; set; } = "true";
        public Accesscontrolsettings accesscontrolsettings { get; set; }
        public Helpdesksettings helpdesksettings { get; set; }
    }
}
