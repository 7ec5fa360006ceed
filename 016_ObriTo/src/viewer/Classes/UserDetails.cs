/*
 * Two plain data classes: a wrapper holding a status string, an integer code and a UserDetails
 * payload, and that payload's user name, email, account and subscription fields.
 */
namespace ObriTo
{
    public class UserDetailsJson
    {
        public string status { get; set; }
        public int code { get; set; }
        public UserDetails message { get; set; }
    }
    public class UserDetails
    {
        public string firstname { get; set; }
        public string ecomFlag { get; set; }
        public string emailid { get; set; }
        public string userType { get; set; }
        public string account_status { get; set; }
        public string subscription_type { get; set; }
        public string paid_subscription { get; set; }
        public string plan_desc { get; set; }
        /// <summary>
        /// The days-left count is stored as text, so callers must parse it before doing arithmetic.
        /// </summary>
        public string trialDaysLeft { get; set; }
        public string broker_server { get; set; }
        public string lastname { get; set; }
    }

}
