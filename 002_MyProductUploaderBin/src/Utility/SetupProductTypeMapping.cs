/*
 * Holds lookup tables that turn a product type plus a resource kind into a download or API URL, an
 * executable name, an install folder name or a service name. Each query is answered for the
 * product type in ProductInfo.ProductType at the time of the call. The tables are filled when
 * GetInstance first creates the instance, and the four getters only read them. A pair with no
 * entry yields an empty string rather than null or an exception, so callers must treat "" as not
 * available for this product.
 */
using System;
using System.Collections.Generic;

namespace LordeFen
{
    /// <summary>
    /// Reach the class through GetInstance. A bare new SetupProductTypeMapping() leaves the three
    /// instance tables empty until Initializemappings is called, though the static URL table may
    /// already be filled by an earlier instance.
    /// </summary>
    class SetupProductTypeMapping
    {
        private static object _lockSetupProductTypeMappingObject = new object();
        private static SetupProductTypeMapping instance= null;
        /// <summary>
        /// Snapshot of the setup and product type, taken once when the instance is first created.
        /// It is not refreshed later, and none of the getters here use it, because they read
        /// ProductInfo.ProductType directly.
        /// </summary>
        public static Tuple<SetupTypeEnum, ProductTypeEnum> SetupProductKey;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test stops a thread that waited on the lock from building another instance and
        /// rebuilding the tables.
        /// </summary>
        public static SetupProductTypeMapping GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockSetupProductTypeMappingObject)
                    {
                        if (instance == null)
                        {
                            // ProductInfo must already hold its setup and product type here, since
                            // this is the only place the key is captured.
                            SetupProductKey = Tuple.Create(ProductInfo.SetupType, ProductInfo.ProductType);
                            instance = new SetupProductTypeMapping();
                            // The tables are built after construction, so the empty dictionaries
                            // from the field initializers are replaced with populated ones.
                            instance.Initializemappings();
                        }
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// Replaces all four tables with new dictionaries on every call. Keys are Tuple values,
        /// which compare by their items, so a lookup key built later with Tuple.Create finds these
        /// entries. A key listed twice makes the collection initializer throw ArgumentException, so
        /// each product/kind pair may appear only once.
        /// </summary>
        public void Initializemappings()
        {
            // Static, so every instance shares it. Each of the three product types has 11 URL
            // entries, 33 in all. Two product types can point a kind at the same address; this is
            // allowed because only the key must be unique.
            APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadVcredistx64),"https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx64.exe" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadVcredistx86),"https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx86.exe" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadRpcApp64),"https://download.vendor-one.example/downloads/PerformanceCUZips/20112025/RpcApp64.zip" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadRpcApp86),"https://download.vendor-one.example/downloads/PerformanceCUZips/20112025/RpcApp86.zip" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadDrivers64),"https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers64.zip" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadDrivers86),"https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers32.zip" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadAvcodec59),"https://download.vendor-one.example/downloads/rpc/UDPdll/avcodec-59.dll" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadAvfilter8),"https://download.vendor-one.example/downloads/rpc/UDPdll/avfilter-8.dll" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadAvformat59),"https://download.vendor-one.example/downloads/rpc/UDPdll/avformat-59.dll" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.DownloadDllzip),"https://download.vendor-one.example/downloads/rpc/UDPdll/dllzip.zip" },
                {Tuple.Create(ProductTypeEnum.RemotePC,WebUrlEnum.S3BucketUrl),"https://web1.vendor-one.example/rpchd/api/s3/resource/add" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadRpcApp64),"https://download.vendor-one.example/downloads/PerformanceCUZips/17112025/RpcApp64.zip" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadRpcApp86),"https://download.vendor-one.example/downloads/PerformanceCUZips/17112025/RpcApp86.zip" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadDrivers64),"https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers64.zip" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadDrivers86),"https://download.vendor-one.example/downloads/nonmicrosoftdrivers/27102025/rpcdrivers32.zip" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadAvcodec59),"https://download.vendor-one.example/downloads/rpc/UDPdll/avcodec-59.dll" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadAvfilter8),"https://download.vendor-one.example/downloads/rpc/UDPdll/avfilter-8.dll" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadAvformat59),"https://download.vendor-one.example/downloads/rpc/UDPdll/avformat-59.dll" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadDllzip),"https://download.vendor-one.example/downloads/rpc/UDPdll/dllzip.zip" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.S3BucketUrl),"https://web1.vendor-one.example/rpchd/api/s3/resource/add" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadVcredistx64),"https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx64.exe" },
                {Tuple.Create(ProductTypeEnum.Mirror,WebUrlEnum.DownloadVcredistx86),"https://download.vendor-one.example/downloads/rpc/vc12r/vcredistx86.exe" },

                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadVcredistx64),"https://download.vendor-two.example/downloads/rpc/vc12r/vcredistx64.exe" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadVcredistx86),"https://download.vendor-two.example/downloads/rpc/vc12r/vcredistx86.exe" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadRpcApp64),"https://download.vendor-two.example/downloads/RemoteDesktopPerformanceCUZips/20112025/RpcApp64.zip" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadRpcApp86),"https://download.vendor-two.example/downloads/RemoteDesktopPerformanceCUZips/20112025/RpcApp86.zip" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadDrivers64),"https://download.vendor-two.example/downloads/RemoteDesktop/Windows/nonmicrosoftdrivers/24092025/rpcdrivers64.zip" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadDrivers86),"https://download.vendor-two.example/downloads/RemoteDesktop/Windows/nonmicrosoftdrivers/24092025/rpcdrivers32.zip" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadAvcodec59),"https://download.vendor-two.example/downloads/rpc/UDPdll/avcodec-59.dll" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadAvfilter8),"https://download.vendor-two.example/downloads/rpc/UDPdll/avfilter-8.dll" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadAvformat59),"https://download.vendor-two.example/downloads/rpc/UDPdll/avformat-59.dll" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.DownloadDllzip),"https://download.vendor-two.example/downloads/rpc/UDPdll/dllzip.zip" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,WebUrlEnum.S3BucketUrl),"https://web1.vendor-two.example/rpchd/api/s3/resource/add" },

                

            };
            // 17 entries: two product types have eight executable kinds each, while the third has
            // only Service. For that third type, GetExeName returns "" for any other kind.
            ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CodecEngine),"RPCCodecEngine" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CoreViewer),"RPCCoreViewer" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.FileTransfer),"RPCFTViewer" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CommandLine),"RPCCmdViewer" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.DesktopShortcut),"RemotePCShortcut" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.CodecChat),"RPCChat" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.Printer),"RemotePCPrinter" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ExeNameEnum.Service),"RemotePCService" },
                {Tuple.Create(ProductTypeEnum.Mirror,ExeNameEnum.Service),"MirrorRemotePCService" },
         
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CodecEngine),"RemoteDesktopCodecEngine" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CoreViewer),"RemoteDesktopClient" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.FileTransfer),"RDFTViewer" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CommandLine),"RDCmdViewer" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.DesktopShortcut),"RDShortcut" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.CodecChat),"RDChat" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.Printer),"RemoteDesktopPrinter" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ExeNameEnum.Service),"RemoteDesktopService" },
              
            };
            // 7 entries: two product types have FullSuite, ViewerOnly and Host, and the third has
            // only Host. So GetFolderFileName(SetupTypeEnum.ViewerOnly) returns "" for that third
            // type.
            FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.FullSuite),"RemotePC" },
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.ViewerOnly),"RemotePC Viewer" },
                {Tuple.Create(ProductTypeEnum.RemotePC,SetupTypeEnum.Host),"RemotePC Host" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.FullSuite),"RemoteDesktop Client" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.ViewerOnly),"RemoteDesktop Viewer" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,SetupTypeEnum.Host),"RemoteDesktop Host" },
                {Tuple.Create(ProductTypeEnum.Mirror,SetupTypeEnum.Host),"Mirror Remote Access" },
            };

            // 5 entries: two product types map Performance to the same service name string, while
            // the third has only the RPC entry.
            ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>()
            {
                {Tuple.Create(ProductTypeEnum.RemotePC,ServiceNameEnum.RPC),"RPCService" },
                {Tuple.Create(ProductTypeEnum.RemotePC,ServiceNameEnum.Performance),"RPCPerformanceService" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ServiceNameEnum.RPC),"RemoteDesktopService" },
                {Tuple.Create(ProductTypeEnum.RemoteDesktop,ServiceNameEnum.Performance),"RPCPerformanceService" },
                {Tuple.Create(ProductTypeEnum.Mirror,ServiceNameEnum.RPC),"RPCMirrorService" },
            };
        }

        /// <summary>
        /// Writes every call to the log along with the current product type, then looks up that
        /// type paired with urlType.
        /// </summary>
        public string GetWebUrl(WebUrlEnum urlType)
        {
            Log.WriteErrorLog($"GetWebUrl called with urlType: {urlType} for ProductType: {ProductInfo.ProductType}");
            // The key is rebuilt from ProductInfo.ProductType on each call. A change to that value
            // after startup therefore redirects later lookups without rebuilding the tables.
            if (!APIUrlMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, urlType), out string url))
            {
                return "";
            }
            return url;
        }

        /// <summary>
        /// Same lookup pattern as GetWebUrl but over ExeNameMapping and without logging; a missing
        /// pair returns "" rather than throwing.
        /// </summary>
        public string GetExeName(ExeNameEnum exeNameType)
        {
            if (!ExeNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, exeNameType), out string exeName))
            {
                return "";
            }
            return exeName;
        }

        /// <summary>
        /// The argument is a setup type, not a product type. It is paired with the current
        /// ProductInfo.ProductType, and only the 7 listed pairs return a folder name.
        /// </summary>
        public string GetFolderFileName(SetupTypeEnum fileNameType)
        {
            if (!FolderFileNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, fileNameType), out string fileName))
            {
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// Looks up ServiceNameMapping for the current product type; a missing pair returns "", as
        /// the other getters do.
        /// </summary>
        public string GetServiceName(ServiceNameEnum serviceNameType)
        {
            if (!ServiceNameMapping.TryGetValue(Tuple.Create(ProductInfo.ProductType, serviceNameType), out string serviceName))
            {
                return "";
            }
            return serviceName;
        }

        /// <summary>
        /// Created empty when the class is first used, then replaced with the filled table by
        /// Initializemappings. On an instance made without GetInstance, GetWebUrl finds nothing and
        /// returns "" until the table is filled.
        /// </summary>
        public static Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string> APIUrlMapping = new Dictionary<Tuple<ProductTypeEnum, WebUrlEnum>, string>();
        /// <summary>
        /// These three instance tables start empty and are filled only by Initializemappings.
        /// </summary>
        public Dictionary<Tuple<ProductTypeEnum,ExeNameEnum>,string> ExeNameMapping = new Dictionary<Tuple<ProductTypeEnum, ExeNameEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string> FolderFileNameMapping = new Dictionary<Tuple<ProductTypeEnum, SetupTypeEnum>, string>();
        public Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>,string> ServiceNameMapping = new Dictionary<Tuple<ProductTypeEnum, ServiceNameEnum>, string>();
    }
}
