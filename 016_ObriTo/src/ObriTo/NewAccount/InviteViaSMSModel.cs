namespace ObriTo
{
    /// <summary>
    /// Invite via SMS: the body posted to accesscomputer/user/invite/&lt;connectionID&gt; when the customer is invited by text message.
    /// </summary>
    public class InviteViaSMSModel
    {
        public string proxy_topic { get; set; }
        public string token { get; set; }
        public string ph_num { get; set; }
        public string country_code { get; set; }
        public string remote_type { get; set; }
        public string inviteType { get; set; }
    }
}
