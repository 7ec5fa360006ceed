using System;
using System.Text;
using System.Text.RegularExpressions;

namespace RPCDownloader
{
    public static class Utilities
    {
        // Decodes a Base64 (UTF-8) text such as the host description; text that is not Base64 is returned as it is.
        // sDefault is returned when the text cannot be decoded.
        public static string ConvertFromBase64(string sValue, string sDefault)
        {
            string strValid = string.Empty;
            try
            {
                string tempValue = sValue.Trim();
                if (tempValue.Length % 4 == 0 && Regex.IsMatch(tempValue.Replace(" ", string.Empty), @"^[a-zA-Z0-9\+/]*={0,3}$"))
                {
                    byte[] data = Convert.FromBase64String(tempValue.Replace(' ', '+'));
                    strValid = Encoding.UTF8.GetString(data);
                    if (strValid == string.Empty || strValid.Contains("\uFFFD"))
                        strValid = System.Web.HttpUtility.UrlDecode(sValue);
                }
                else
                    strValid = sValue;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ ConvertFromBase64 [" + ex.Message + "]");
                strValid = sDefault;
            }
            return strValid;
        }
    }
}
