// ProductInfo: product name and prefixes (missing here; 017's ViewerHostKeyPopup.ProductInfo has the same fields), set by
// App.OnStartup from the exe name and the INI EventPrefix.
namespace ObbeZa
{
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;

        public static string ImagePrefix = "RPC";

        public static string PrefixForGlobalEvents = "RPC";

        public static string Name = "RemotePC";
    }
}
