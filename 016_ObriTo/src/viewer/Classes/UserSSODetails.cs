/*
 * Defines a wrapper holding a status, an integer code and a UserSSODetails payload, which carries
 * email, token, origin and legacy-user values as strings.
 */
using System.Linq;

namespace ObriTo
{
    public class UserSSODetailsJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public UserSSODetails message { get; set; }
    }
    public class UserSSODetails
    {
        public string email { get; set; }
        public string ssoToken { get; set; }
        public string from { get; set; }
        public string legacyUser { get; set; }
    }
}
