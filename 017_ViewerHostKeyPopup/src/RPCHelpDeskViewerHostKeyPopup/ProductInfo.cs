namespace ViewerHostKeyPopup
{
	public static class ProductInfo
	{
		public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;

		public static string ImagePrefix = "RPC";

		public static string PrefixForGlobalEvents = "RPC";

		public static string Name = "RemotePC";
	}
}
