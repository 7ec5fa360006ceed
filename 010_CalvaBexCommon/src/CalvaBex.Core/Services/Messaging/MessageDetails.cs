/*
 * Carries a message string shaped as command?key=value&key=value together with optional viewer
 * fields. Set builds that string from a command and a parameter dictionary, and getCommand and
 * getParams hand the string back to MessageParser to split it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace CalvaBex.Common
{
    public class MessageDetails
    {
        public string msg { get; set; }
        public string viewer_username { get; set; }
        public string viewer_topicid { get; set; }

        public MessageDetails()
        {
            msg = string.Empty;
            viewer_username = string.Empty;
            viewer_topicid = string.Empty;
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize&lt;PropertyName&gt; methods by convention, so empty
        /// viewer fields are left out of the JSON.
        /// </summary>
        public bool ShouldSerializeviewer_username()
        {
            return !string.IsNullOrEmpty(viewer_username);
        }

        public bool ShouldSerializeviewer_topicid()
        {
            return !string.IsNullOrEmpty(viewer_topicid);
        }

        public string getCommand()
        {
            return MessageParser.getCommand(msg);
        }

        public Dictionary<string, string> getParams()
        {
            return MessageParser.getParams(msg);
        }

        public void Set(string command, Dictionary<string, string> commandParams)
        {
            var result = new StringBuilder(command);
            int i = 0;
            foreach (var item in commandParams)
            { 
                // The first pair gets '?' and later pairs get '&'. For example, Set("run", {a=1,
                // b=2}) yields "run?a=1&b=2". An empty dictionary leaves just the command.
                result.Append((i == 0) ? "?" : "&");
                result.Append(item.Key + "=" + item.Value);
                i++;
            }
            msg = result.ToString();
        }
    }
}
