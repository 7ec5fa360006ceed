namespace CalvaBex.Common
{
    // Product identity and run mode shared by the host-side classes.
    public static class RpcAppDef
    {
        private const string ProductName = "HelpDesk Performance Host";

        // Set by the UAC program (006): the codec is then started with Process.Start, not in another user's session.
        public static bool IsUAC_Mode { get; set; }

        public static string GetProductName()
        {
            return ProductName;
        }
    }
}
