/*
 * Plain data holders with no behaviour: a per-file record (filepath, size, lmd, type), two
 * wrappers that pair a status string with a list of such records, and an error payload with a
 * status, a code and a list of descriptions.
 */
using System.Net.Sockets;
using System.Collections.Generic;


namespace ZalleRix
{
    public class TransferFileDetails 
    {
        public string filepath;
        public long size;
        public string lmd;
        public int type;
    }
    public class H2VEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<TransferFileDetails> h2v_items_details { get; set; }
    }
    public class V2HEnumItemsInfoWithStatus
    {
        public string status { get; set; }
        public List<TransferFileDetails> v2h_items_details_for_existence_check { get; set; }
        
    }

    public class WEBAPIExecptionClass
    {
        public string status { get; set; }
        public int code { get; set; }
        /// <summary>
        /// Kept as its own field; nothing here ties it to errors.Count.
        /// </summary>
        public int errorsCount { get; set; }
        public List<WebAPIExecptionError> errors { get; set; }
    }
    public class WebAPIExecptionError
    {
        public string description { get; set; }
    }
}
