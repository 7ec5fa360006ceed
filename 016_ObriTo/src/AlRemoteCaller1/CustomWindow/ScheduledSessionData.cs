/*
 * Defines plain data holders for scheduled sessions: the schedule fields from a server reply, a
 * snapshot of earlier schedule form input, and a connection record variant used with schedules.
 * None has behaviour; every member is an auto-property, so values are whatever the caller or
 * loader assigns.
 */
using System;

namespace ObriTo {
    public class ScheduledSessionData {
        public string created_time { get; set; }
        public string reminder { get; set; }
        public string last_updated_time { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null; the textual
        /// scheduled_time sits beside it.
        /// </summary>
        public DateTime scheduled_time_timestamp { get; set; }
        public string service_queue_id { get; set; }
        public string region_name { get; set; }
        public string time_zone { get; set; }
        public string scheduled_time { get; set; }
        public string status { get; set; }
    }
    /// <summary>
    /// Keeps earlier schedule form values; ScheduledDate is nullable, so a date that was never
    /// chosen stays null.
    /// </summary>
    public class PreviousScheduledData {
        public string EmailAddresss { get; set; }
        public string Topic { get; set; }
        public string Description { get; set; }
        public string TimeZone { get; set; }
        public DateTime? ScheduledDate { get; set; }
        public string ScheduledTime { get; set; }
        public string Reminder { get; set; }
    }

    /// <summary>
    /// Mirrors ConnectonData except that title is object, host_key is string and rPCTwilioUser uses
    /// a different type, so the two cannot be swapped directly.
    /// </summary>
    public class ScheduleConnectonData {
        public string connection_id { get; set; }
        public string customer_name { get; set; }
        public string customer_email { get; set; }
        public string description { get; set; }
        public string owner_id { get; set; }
        public string creator_id { get; set; }
        public string assigned_userid { get; set; }
        public string assigned_groupid { get; set; }
        public int status { get; set; }
        public string creation_date { get; set; }
        public string resolved_date { get; set; }
        /// <summary>
        /// Object-typed fields accept any value; check the runtime type before casting.
        /// </summary>
        public object resolved_by { get; set; }
        public object region_name { get; set; }
        public object group { get; set; }
        public object assingeeProxyTopic { get; set; }
        public object remoteIPAddr { get; set; }
        public object assignedStatus { get; set; }
        public ScheduleJALVERATwilioUser rPCTwilioUser { get; set; }
        public string createdFrom { get; set; }
        public object time_zone { get; set; }
        public object scheduled_date { get; set; }
        public object scheduled_time { get; set; }
        public object scheduled_timestamp { get; set; }
        public object reminder { get; set; }
        public object title { get; set; }
        public object assignValue { get; set; }
        public string host_key { get; set; }
        public object inviteType { get; set; }
        public object ph_num { get; set; }
        public object user { get; set; }
        public bool schedule { get; set; }
        public int remoteType { get; set; }
        public bool fav { get; set; }
    }
}
