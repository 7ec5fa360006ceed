using System.Text;

namespace CalvaBex.Common
{
    // Start parameters of the chat (Tools\Chat.exe) and file-transfer (Tools\TransferServer.exe / TransferClient.exe) helpers.
    public class RpcAppChatFTUStartParam
    {
        public string ReferenceID { get; set; }
        public string MachineId { get; set; }
        public string Server { get; set; }
        public string Token { get; set; }
        public string TokenOwner { get; set; }
        public string ConnectionId { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
        public string RemoteVersion { get; set; }
        public string RemoteOS { get; set; }
        public string ViewerName { get; set; }

        public string GetAppFTUCommandSever()
        {
            return GetCommand("server", false);
        }

        public string GetAppFTUCommandClient()
        {
            return GetCommand("client", false);
        }

        public string GetAppChatCommandSever()
        {
            return GetCommand("server", true);
        }

        public string GetAppChatCommandClient()
        {
            return GetCommand("client", true);
        }

        private string GetCommand(string appMode, bool isChat)
        {
            var command = new StringBuilder("--appMode=" + appMode);
            Append(command, "url", Server);
            Append(command, "machineId", MachineId);
            Append(command, "token", Token);
            Append(command, "tokenOwner", TokenOwner);
            Append(command, "userName", UserName);
            Append(command, "connectionId", ConnectionId);
            if (isChat)
            {
                Append(command, "hostName", HostName);
                Append(command, "remoteVersion", RemoteVersion);
                Append(command, "remoteOS", RemoteOS);
                Append(command, "viewerName", ViewerName);
            }
            return command.ToString();
        }

        private static void Append(StringBuilder command, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                command.Append(" --" + name + "=" + RpcAppStartParam.QuoteArgument(value));
            }
        }
    }
}
