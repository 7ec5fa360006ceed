/*
 * Envelope for an incoming message whose msg text follows the MessageParser format. It has
 * instance helpers that read, check, append and remove parameters in msg, and static helpers that
 * convert a parsed parameter dictionary to typed values with defaults. A static helper also takes
 * a machine name from the first .txt file in a folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalvaBex.Common
{
    [Serializable]
    public class ReceiveMessageModel
    {
        public string msg { get; set; }
        public string from_machine_id { get; set; }
        public string from_username { get; set; }
        public string viewer_username { get; set; }
        public string viewer_topicid { get; set; }

        public string getCommand()
        {
            return MessageParser.getCommand(msg);
        }

        public string getReplyToUserName()
        {
            // Replies go to viewer_topicid when it is set; otherwise they go to from_username.
            if (!string.IsNullOrEmpty(viewer_topicid))
            {
                return viewer_topicid;
            }
            return from_username;
        }

        public Dictionary<string, string> getParams()
        {
            return MessageParser.getParams(msg);
        }

        public static bool GetBoolParam(Dictionary<string, string> msgParams, string paramName, bool defaultValue = false)
        {
            bool result = defaultValue;
            if (msgParams != null && msgParams.ContainsKey(paramName))
            {
                // Any present value other than "true" in any case gives false, not defaultValue.
                // "TRUE" gives true, and "yes" gives false even when the default is true.
                result = msgParams[paramName].ToLower() == "true" ? true : false;
            }
            return result;
        }

        public static int GetIntParam(Dictionary<string, string> msgParams, string paramName, int defaultValue = 0)
        {
            int result = defaultValue;
            if (msgParams != null && msgParams.ContainsKey(paramName))
            {
                // TryParse sets result to 0 on failure, so "abc" gives 0 rather than defaultValue.
                // The default applies only when the name is absent.
                int.TryParse(msgParams[paramName], out result);
            }
            return result;
        }

        public static string GetStringParam(Dictionary<string, string> msgParams, string paramName, string defaultValue = "")
        {
            string result = defaultValue;
            if (msgParams != null && msgParams.ContainsKey(paramName))
            {
                result = msgParams[paramName];
            }
            return result;
        }

        public bool isValid()
        {
            // msg may be empty but not null; both sender fields must be non-empty.
            return (msg != null && !string.IsNullOrEmpty(from_machine_id) && !string.IsNullOrEmpty(from_username));
        }

        public void AddParam(string key,string value)
        {
            // Appends "&key=value" without escaping. msg must already contain '?' for getParams to
            // see the pair: appending k=v to "cmd" gives "cmd&k=v", which getCommand returns
            // whole.
            msg = msg + "&" + key + "=" + value;
        }

        /// <summary>
        /// Returns the file name, without extension, of the first .txt file GetFiles reports.
        /// Returns empty when the folder is missing, holds no such file, or reading fails.
        /// </summary>
        public static string GetMachineNamefromStartParams(string startParamPath)
        {
            string machine_Name= string.Empty;
            try
            {

                if (Directory.Exists(startParamPath))
                {
                    DirectoryInfo dir = new DirectoryInfo(startParamPath);
                    FileInfo[] files = dir.GetFiles("*.txt");

                    if (files != null && files.Length > 0)
                    {
                        machine_Name = Path.GetFileNameWithoutExtension(files[0].FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Auto login checking start param file reading exception: " + ex.Message);
            }
            return machine_Name;
        }

        public bool IsKeyExists(string key)
        {
            // Parses msg again on every call.
            return this.getParams().ContainsKey(key);
        }

        /// <summary>
        /// Looks for the last "&amp;key=" first, then the first "?key=", and removes up to the next
        /// '&amp;'. Remove b from "cmd?a=1&amp;b=2": found at 7, no later '&amp;', so the result is
        /// "cmd?a=1". Remove a: found as "?a=" at 3, next '&amp;' at 7, so Remove(4, 4) gives
        /// "cmd?b=2". Remove a from "cmd?a=1" gives "cmd". A null msg throws.
        /// </summary>
        public void RemoveParam(string key)
        {
            string searchStr = "&" + key + "=";
            int foundIndex = this.msg.LastIndexOf(searchStr);
            bool isFirst = foundIndex < 0;
            if (isFirst)
            {
                searchStr = "?" + key + "=";
                foundIndex = this.msg.IndexOf(searchStr);
                if (foundIndex < 0)
                {
                    return;
                }
            }
            int lastIndex = foundIndex + searchStr.Length;
            int searchIndex = this.msg.IndexOf("&", lastIndex);
            if (searchIndex < 0)
            {
                this.msg = this.msg.Remove(foundIndex);
            }
            else if (isFirst)
            {
                this.msg = this.msg.Remove(foundIndex + 1, searchIndex - foundIndex);
            }
            else
            {
                this.msg = this.msg.Remove(foundIndex, searchIndex - foundIndex);
            }
        }

    }
}
