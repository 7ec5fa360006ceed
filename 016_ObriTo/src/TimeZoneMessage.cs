using System.Collections.Generic;

namespace ObriTo
{
    /// <summary>
    /// Handles data retrieved from get time zone api
    /// </summary>
    public class TimeZoneMessage
    {
        /// <summary>
        /// region name and time zone list
        /// </summary>
        public List<TimeZoneList> time_zone_list { get; set; }

        /// <summary>
        /// reminder list
        /// </summary>
        public List<string> reminder_list { get; set; }

        /// <summary>
        /// send reminders information in new format which replaced old format
        /// </summary>
        public List<ReminderListNew> reminder_list_new { get; set; }
    }

    /// <summary>
    /// mapped get time zone api response
    /// </summary>
    public class TimeZoneResponse
    {
        //response status
        public string status { get; set; }

        //response code
        public int code { get; set; }

        //response data
        public TimeZoneMessage message { get; set; }
    }

    /// <summary>
    /// held time zone names and codes
    /// </summary>
    public class TimeZoneList
    {
        /// <summary>
        /// Filled by matching JSON keys, so these snake_case names must match the API fields
        /// exactly.
        /// </summary>
        public string region_name { get; set; }
        public string time_zone { get; set; }
        public string region_code { get; set; }
    }

    /// <summary>
    /// Pairs an integer min with its text. It is used where reminder_list_new replaces the plain
    /// string list.
    /// </summary>
    public class ReminderListNew
    {
        public int min { get; set; }
        public string text { get; set; }
    }
}
