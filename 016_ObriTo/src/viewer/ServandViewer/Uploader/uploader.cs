/*
 * Declares uploaderDetails, an internal class with only fields, which groups bucket and identity
 * ID strings with an AmazonUploader reference.
 */
using System.IO.Compression;
using System.Windows;
using System.Web;
using System.Web.Script.Serialization;
using System.Timers;
using System.Security.Cryptography;
using Microsoft.Win32;
using ObriTo;
using System.Management;
using WebSocketSharp;
using System.Windows.Threading;
using LordeFen;
using System.Net.NetworkInformation;

namespace ObriTo
{
    class uploaderDetails
    {
        public string bucketID, identityID;
        public AmazonUploader AUL;
    }
}
