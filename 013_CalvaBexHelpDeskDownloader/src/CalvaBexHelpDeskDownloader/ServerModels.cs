using System.Collections.Generic;

namespace RPCDownloader
{
    // Version API answer of the suite: {"versionNumber":"..."}
    public class VersionDetails
    {
        public string versionNumber { get; set; }
    }

    // Version API answer of the helpdesk viewer: {"message":{"versionNumber":"..."}}
    public class HelpDeskVersionDetails
    {
        public VersionDetails message { get; set; }
    }

    // RPCSettings.ini [<user>] cloud_backup: the cloud-backup agent settings of the account
    public class Cloudbackup
    {
        public string status { get; set; }
        public string group_name { get; set; }
        public string deployment_token { get; set; }
    }

    // Error answer of the web API (same shape as the nested RootObject/Error of 016 and 012)
    public class Error
    {
        public string description { get; set; }
    }

    public class RootObject
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }
}
