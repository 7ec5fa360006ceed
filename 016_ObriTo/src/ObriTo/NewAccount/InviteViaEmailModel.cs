namespace ObriTo
{
    /// <summary>
    /// Invite Via Email ID
    /// </summary>
    public class InviteViaEmailModel
    {
        /// <summary> proxy_topic </summary>
        public string proxy_topic { get; set; }

        /// <summary> token </summary>
        public string token { get; set; }

        /// <summary> customer_email</summary>
        public string customer_email { get; set; }

        /// <summary> remote_type </summary>
        public string remote_type { get; set; }

         /// <summary> inviteType </summary>
        public string inviteType { get; set; }

         
    }
}
