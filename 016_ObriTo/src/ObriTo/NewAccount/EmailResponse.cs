namespace ObriTo
{
    /// <summary>
    /// Response of the invite via email request
    /// </summary>
    public class EmailResponse
    {
        /// <summary> status </summary>
        public string status { get; set; }

        /// <summary> code </summary>
        public int code { get; set; }

        /// <summary> message </summary>
        public EmialRespMessage message { get; set; }
    }

    /// <summary>
    /// This is the shape of the message object in the invite reply. Only its message field is read,
    /// compared with "success".
    /// </summary>
    public class EmialRespMessage
    {
        /// <summary> connectionID </summary>
        public string connectionID { get; set; }

        /// <summary> shareID </summary>
        public string shareID { get; set; }

        /// <summary> message </summary>
        public string message { get; set; }

        /// <summary> con_link </summary>
        public string con_link { get; set; }
    }
}
