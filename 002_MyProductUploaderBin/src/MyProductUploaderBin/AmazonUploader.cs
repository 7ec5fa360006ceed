using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using System;
using System.Reflection;
using System.Windows.Forms;
namespace LordeFen
{
    public class AmazonUploader
    {
        IAmazonS3 client ;
        public AmazonUploader (string accessKeyID , string secretAccessKey , string region)
        {
            RegionEndpoint regendpoint = null ;
            foreach (FieldInfo f in typeof(RegionEndpoint).GetFields())
            {
                if (f.Name.ToLower() == (region.ToLower().Replace ("-","")))
                {

                    try
                    {
                        regendpoint = (RegionEndpoint)f.GetValue(f);
                    }
                    catch
                    {
                    }
                    break;
                }
            }

            if (regendpoint != null)
            {
                this.client = new AmazonS3Client(accessKeyID,secretAccessKey, regendpoint);
            }
        }


          public bool sendFileToS3(string localFilePath, string fileNameInS3, string bucketName, string subDirectoryInBucket = "")
        {
            try
            {
                // create an instance of TransferUtility
                TransferUtility fileTransferUtility = new TransferUtility(client);

                // initialize the transfer request.
                TransferUtilityUploadRequest fileTransferUtilityRequest = new TransferUtilityUploadRequest();

                fileTransferUtilityRequest.BucketName = bucketName ;

                fileTransferUtilityRequest.Key = subDirectoryInBucket + "/" + fileNameInS3;
                fileTransferUtilityRequest.FilePath = localFilePath;

                // initialize the upload
                fileTransferUtility.Upload(fileTransferUtilityRequest);

                return true;

            }
            catch (Exception exp)
            {
                Log.WriteErrorLog("Screen shot upload failed [" + exp.ToString() + "]" );
                return false;
            }
        }

        public static string AddDoubleQuotes(string value)
        {
            return "\"" + value + "\"";
        }
    }


}
