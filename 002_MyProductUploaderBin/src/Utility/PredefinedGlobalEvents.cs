/*
 * Builds the names of machine-wide Windows named events as "Global\" plus a shared prefix plus a
 * fixed suffix, through one lazily created instance. The prefix starts as "RPC", and
 * ReadGlobalEventPrefix may replace it from an INI file. Each name is recomputed on every read, so
 * call that method before reading any name that a caller keeps.
 */
namespace LordeFen
{
    public class PredefinedGlobalEvents
    {
        private static object _lockPredefinedGlobalEventsObject = new object();
        private static PredefinedGlobalEvents instance = null;

        /// <summary>
        /// Static and mutable: ReadGlobalEventPrefix overwrites it, and every event-name property
        /// reads it anew.
        /// </summary>
        public static string PrefixForGlobalEvents = "RPC";

        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        if (instance == null)
                        {
                            instance = new PredefinedGlobalEvents();
                        }
                    }    
                }

                return instance;
            }
        }
        public void ReadGlobalEventPrefix()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string eventPrefix = ini.Read("EventPrefix", "General Settings");
            Log.WriteErrorLog("eventPrefix : " + eventPrefix);
            // An empty or missing value keeps the current prefix.
            if (!string.IsNullOrEmpty(eventPrefix))
            {
                PrefixForGlobalEvents = eventPrefix;
            }
        }

        /// <summary>
        /// With the default prefix this yields Global\RPCavfilterEventDcompleted.
        /// </summary>
        public string EVENT_AVFILTER_EVENT_DCOMPLETED => @"Global\" + PrefixForGlobalEvents + "avfilterEventDcompleted";
        public string EVENT_AVFORMAT_EVENT_DCOMPLETED => @"Global\" + PrefixForGlobalEvents + "avformatEventDcompleted";
        public string EVENT_AVCODE_EVENT_DCOMPLETED => @"Global\" + PrefixForGlobalEvents + "avcodeEventDcompleted";
        public string EVENT_RPC_ZIP_DOWNLOAD_AGAIN => @"Global\" + PrefixForGlobalEvents + "RPCZipDownloadAgain";
        public string EVENT_TO_SUITE_VM_MODIFIED => @"Global\" + PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";

    }
}
