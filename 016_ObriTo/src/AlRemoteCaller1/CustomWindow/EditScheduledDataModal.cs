/*
 * Models the reply for editing a scheduled session: an envelope with status and code whose message
 * pairs the schedule fields with the connection record and a link. Many connection fields are
 * typed object, so they accept any value and carry no type checks; callers must test the runtime
 * type before using them.
 */
namespace ObriTo {
    /// <summary>
    /// Differs from ScheduleConnectonData in that title is string, host_key is object and the
    /// Twilio user type is different.
    /// </summary>
    public class ConnectonData {
        public string connection_id { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string description { get; set; }
        public string owner_id { get; set; }
        public string creator_id { get; set; }
        public string assigned_userid { get; set; }
        public string assigned_groupid { get; set; }
        /// <summary>
        /// Numeric status here, while ScheduledSessionData keeps status as a string.
        /// </summary>
        public int status { get; set; }
        public string creation_date { get; set; }
        public string resolved_date { get; set; }
        public object resolved_by { get; set; }
        public object region_name { get; set; }
        public object group { get; set; }
        public object assingeeProxyTopic { get; set; }
        public object remoteIPAddr { get; set; }
        public object assignedStatus { get; set; }
        public RPCTwilioUser rPCTwilioUser { get; set; }
        public string createdFrom { get; set; }
        public object time_zone { get; set; }
        public object scheduled_date { get; set; }
        public object scheduled_time { get; set; }
        public object scheduled_timestamp { get; set; }
        public object reminder { get; set; }
        public string title { get; set; }
        public object assignValue { get; set; }
        public object host_key { get; set; }
        public object inviteType { get; set; }
        public object ph_num { get; set; }
        public object user { get; set; }
        public bool schedule { get; set; }
        public int remoteType { get; set; }
        public bool fav { get; set; }
    }

    public class EditScheduledDataMessage {
        /// <summary>
        /// Reference properties start null; check them before reading nested fields.
        /// </summary>
        public ScheduledSessionData scheduled_data { get; set; }
        public ConnectonData connecton_data { get; set; }
        public string con_link { get; set; }
    }

    public class EditScheduledData {
        public string status { get; set; }
        public int code { get; set; }
        public EditScheduledDataMessage message { get; set; }
    }
}
