/*
 * Holds a pair of Twilio user identifier strings for a connection record.
 */
namespace ObriTo {
    public class RPCTwilioUser {
        public string twilioUserID { get; set; }
        public string twilioUserIdentifier { get; set; }
    }
}
