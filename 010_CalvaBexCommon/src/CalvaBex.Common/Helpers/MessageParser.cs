/*
 * Reads messages of the form command?name=value&name=value, returning either the text before the
 * first '?' or the name/value pairs after it. Failures are logged and give empty results.
 */
using System;
using System.Collections.Generic;

namespace CalvaBex.Common
{
    public class MessageParser
    {
        //message format command?params
        public static string getCommand(string msg)
        {
            try
            {
                // Split always returns at least one element for a non-null string. "ping?a=1" and
                // "ping" both give "ping"; a null msg throws, is caught and gives an empty string.
                string[] message_parts = msg.Split('?');
                return message_parts != null && message_parts.Length != 0 ? message_parts[0] : string.Empty;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in MessageParser.getCommand: " + ex.Message);
                return string.Empty;
            }
        }

        //message format command?param_name=param_value&param_name=param_value
        public static Dictionary<string, string> getParams(string msg)
        {
            Dictionary<string, string> msg_parameters = new Dictionary<string, string>();
            try
            {
                // Splitting into at most 2 parts, and each pair likewise, keeps any later '?' or
                // '=' inside values. For example, "cmd?a=1&b=x=y" gives {a: "1", b: "x=y"}. A pair
                // without '=' is skipped. A repeated name makes Add throw; this is logged and the
                // pairs read before it are returned.
                string[] message_parts = msg.Split(new char[] { '?' }, 2);
                if (message_parts.Length > 1)
                {
                    string[] message_params = message_parts[1].Split(new char[] { '&' });
                    foreach (string param in message_params)
                    {
                        string[] p = param.Split(new char[] { '=' }, 2);
                        if (p.Length == 2)
                        {
                            msg_parameters.Add(p[0], p[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in MessageParser.getParams: " + ex.Message);
            }
            return msg_parameters;
        }
    }
}
