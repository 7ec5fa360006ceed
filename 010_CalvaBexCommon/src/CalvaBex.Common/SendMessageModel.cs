/*
 * Holds one outgoing message: its type, its details, and the target machine id and user name, with
 * property names in snake_case.
 */
namespace CalvaBex.Common
{
    public class SendMessageModel
    {
        public string message_type
        {
            get;
            set;
        }

        public MessageDetails message_details
        {
            get;
            set;
        }

        public string to_machine_id
        {
            get;
            set;
        }
        public string to_username
        {
            get;
            set;
        }
    }
}
