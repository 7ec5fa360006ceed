/*
 * Models a schedule-creation reply: status and code on the outer object, with connection details
 * and a link in message.
 */
namespace ObriTo {
    public class CreateScheduleRespMessage {
        public int remote_type { get; set; }
        public string connectionID { get; set; }
        public string shareID { get; set; }
        public string message { get; set; }
        public string con_link { get; set; }
    }

    /// <summary>
    /// Outer envelope; message stays null until it is assigned.
    /// </summary>
    public class CreateScheduleResponse {
        public string status { get; set; }
        public int code { get; set; }
        public CreateScheduleRespMessage message { get; set; }
    }
}
