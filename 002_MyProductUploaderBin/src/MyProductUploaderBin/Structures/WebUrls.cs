namespace LordeFen
{
    public  enum WebUrlEnum
    {
        DownloadVcredistx64,
        DownloadVcredistx86,
        DownloadRpcApp64,
        DownloadRpcApp86 ,
        DownloadAvcodec59,
        DownloadAvfilter8,
        DownloadAvformat59,
        DownloadDllzip,
        DownloadDrivers64,
        DownloadDrivers86,
        S3BucketUrl ,
        S3ResourceAddUrl,
        S3HdBucketUrl ,
        S3HdResourceAddUrl 
        
    }

}
