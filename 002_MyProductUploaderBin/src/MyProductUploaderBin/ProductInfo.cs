using System.Windows;

namespace LordeFen
{
    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop ,
        HelpDeskViewer,
        Mirror
    }
    public enum SetupTypeEnum
    {
        FullSuite,
        ViewerOnly ,
        Host
    }

    public enum ServiceNameEnum
    {
        RPC,
        RemoteDesktop,
        Performance,
        Mirror
    }
    public static class ProductInfo
    {

        public static ProductTypeEnum ProductType;
        public static SetupTypeEnum SetupType;
        public static string Name { get { return GetProductname(); } }

        private static string GetProductname()
        {
            if (ProductType == ProductTypeEnum.RemotePC) return PredefinedElements.REMOTEPC;
            else if (ProductType == ProductTypeEnum.RemoteDesktop) return PredefinedElements.REMOTEDESKTOP;
            else if (ProductType == ProductTypeEnum.HelpDeskViewer) return PredefinedElements.HELPDESKVIEWER;
            else if (ProductType == ProductTypeEnum.Mirror) return PredefinedElements.MIRRORREMOTEACCESSHOST;

            else return PredefinedElements.REMOTEPC;
        }
    }
}
