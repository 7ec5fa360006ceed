/*
 * Holds shared state and native data layouts for moving files between a viewer and a host, along
 * with a few small helpers. The static flags, lock objects, listing cache and current path live on
 * the Browser class, so every window and thread sees the same values. The sequential classes and
 * structs fix the byte layout of their messages, and each string is stored in a fixed in-place
 * buffer rather than as a pointer. The helpers are a lazily created singleton that reads the
 * logged-on user through WMI, a timer-based debouncer, and a converter that turns a byte count
 * into a B, KB, MB or GB label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        #region File Transfer Code

        /// <summary>
        /// Static, so the value is shared by every Browser instance rather than kept per window.
        /// </summary>
        public static bool ViewerToHost = false;
        public static bool HostToViewer = false;
        public static bool bCloseFT = false;

        /// <summary>
        /// Each field marshals as a pointer to a null-terminated ANSI string, unlike the fixed
        /// in-place buffers used by the other layouts here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        /// <summary>
        /// Holds the same fields as HtoVStruct, but it has no layout attribute and no length caps
        /// on its strings.
        /// </summary>
        public class HostFileDetails
        {
            public int nType;
            public String m_name;
            public String lsize;
            public String m_lmd;
            public String m_FullPath;
        };

        /// <summary>
        /// One static object, so code that locks on it is serialized across all instances and
        /// threads.
        /// </summary>
        public static readonly object _lockObject = new object();

        public static int RPC_FT_H_OSTYPE = 0;

        /// <summary>
        /// No CharSet is given, so the layout defaults to ANSI: each ByValTStr field takes exactly
        /// SizeConst bytes in place, and a longer string is cut to fit its buffer along with a
        /// terminating null. Reordering fields or changing a SizeConst shifts every later offset
        /// and the total size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class HostDiscovery
        {
            public int m_msgType;
            public int m_ViewerType;
            public int m_port;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String m_hostIP;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String m_userName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_hostDesc;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_firstName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_hostOsname;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_hostOspass;

            public int m_WinAutoLogin;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public String m_LocalIP;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public String m_EmailID;

            public int m_allowDenySupport;

            public int m_reconnect;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String m_proxyTopic;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
            public String m_viewerToken;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public String m_viewer_u_desc;
        };

        /// <summary>
        /// Marshals as a 4-byte command followed by a 256-byte path buffer, 260 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class VtoHStruct
        {
            public int nCommand;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_filePath;
        };

        /// <summary>
        /// Marshals as a 4-byte type followed by ANSI buffers of 256, 20, 256 and 256 bytes, so the
        /// size text holds at most 19 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class HtoVStruct
        {
            public int nType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public String lsize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_lmd;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_FullPath;
        };
        public class Machine
        {
            private static Machine _machine;

            private  Machine() { }

            private static Object _classLocker = new Object();

            /// <summary>
            /// The outer null test skips the lock once the instance exists. The inner test stops
            /// two threads that both passed the outer test from each creating an instance.
            /// </summary>
            public static Machine getInstance()
            {
                if(_machine == null)
                {
                    lock(_classLocker)
                    {
                        if(_machine == null)
                        {
                            _machine = new Machine();
                        }
                    }
                }


                return _machine;

            }
            
            public string getUsername()
            {
                string user = null;
                try
                {
                    { 
                        ManagementScope scope = new ManagementScope("\\\\.\\root\\cimv2");
                        scope.Connect();
                        ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                        // If several objects came back, the last one's UserName wins.
                        foreach (ManagementObject mo in searcher.Get())
                        {
                            user = mo["UserName"].ToString();
                        }
                        string[] words = user.Split('\\');
                        user = words[words.Length - 1];
                    }
                }
                catch (Exception)
                {
                    // Reached on any failure. This includes a null UserName, which makes ToString
                    // throw, and an empty result, which leaves user null so Split throws. Either
                    // way callers get "SYSTEM" rather than null.
                    user = "SYSTEM";
                }
                
                return user;
            }
        }
       
        public class Error
        {
            public string description { get; set; }
        }
        public class RootObject
        {
            public string status { get; set; }
            public int code { get; set; }
            public int errorsCount { get; set; }
            public List<Error> errors { get; set; }
        }

        /// <summary>
        /// Runs an action only after calls stop arriving for the given interval. With a 300 ms
        /// interval, calls at 0 ms and 200 ms produce a single run at about 500 ms.
        /// </summary>
        public class DebounceDispatcher
        {
            private DispatcherTimer timer;

            /// <summary>
            /// The default ApplicationIdle priority delays the tick until the dispatcher has no
            /// other work, so the action can run later than the interval.
            /// </summary>
            public void Debounce(int interval,
                    Action<object> action,
                    object param = null,
                    DispatcherPriority priority = DispatcherPriority.ApplicationIdle,
                    System.Windows.Threading.Dispatcher disp = null
                )
            {
                // Stopping the pending timer is what resets the countdown; without this, every
                // call would eventually fire its own action.
                timer?.Stop();
                timer = null;

                // Falls back to the calling thread's dispatcher, so the action runs on that
                // thread, which must be pumping its dispatcher for the tick to happen.
                if (disp == null)
                    disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                // timer is recreated for each event and effectively
                // resets the timeout. Action only fires after timeout has fully
                // elapsed without other events firing in between
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), 
                         priority, (s, e) =>
                {
                    // Stopping and clearing the timer before invoking means each timer fires at
                    // most once. The null test makes a tick arriving after the field was cleared
                    // do nothing.
                    if (timer == null)
                        return;

                    timer?.Stop();
                    timer = null;
                    action.Invoke(param);
                }, disp);
                    timer.Start();
            }

            DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);
        }
        public struct FileAttributeStruct
        {
            public int type;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String name;
            public long size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String date;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String FullPath;
        };
        public struct RenameStructure {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string oldName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string newName;
        }
       
        /// <summary>
        /// C# structs are sequential by default. With ANSI marshalling, szCSDVersion is a 128-byte
        /// in-place buffer, and the Win32 API expects dwOSVersionInfoSize to be set to the
        /// marshalled size before the call.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Static, so all windows share one cache. Dictionary.Add throws on a duplicate key, while
        /// the indexer overwrites the existing entry.
        /// </summary>
        public static Dictionary<string, List<string>> RightListingCache = new Dictionary<string, List<string>>();

        public static string CurentPath = string.Empty;

        /// <summary>
        /// The file size is split into two 32-bit halves, combined as high × 4294967296 plus low
        /// read as unsigned. For example, high 1 and low 0 gives 4294967296 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATAW
        {
            public FileAttributes dwFileAttributes;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            internal System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwReserved0;
            public int dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }
        
        private delegate System.Windows.Point GetPositionDelegate(IInputElement element);
        /// <summary>
        /// A separate lock from _lockObject, so holding one does not block code that holds the
        /// other.
        /// </summary>
        public static readonly object _lockObject_size = new object();
        private delegate void NoArgDelegate();
       
        #endregion
    }

    public class SizeFormatter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The value is treated as a byte count despite the variable name. Null and "" give an
        /// empty label, and "NA" passes through unchanged. Any other value goes to decimal
        /// conversion, including a non-string number, because the as-cast yields null and passes
        /// both tests. Non-numeric text throws.
        /// </summary>
        public object Convert(object value, Type typeName, object parameter, System.Globalization.CultureInfo language)
        {
            string size = string.Empty;

            if (value != null)
            {
                if(value as String != "")
                {
                    if (value as String != "NA")
                    {
                        decimal sizeInMB = System.Convert.ToDecimal(value);

                        // Each step divides by 1024 again, so 1536 becomes "1.5 KB". Results are
                        // rounded to two places with Math.Round's default to-even rule and
                        // formatted in the current culture rather than the language argument.
                        if (sizeInMB < 1024)
                            size = string.Format("{0} B", Math.Round(sizeInMB, 2));
                        else if ((sizeInMB / 1024) < 1023)
                            size = string.Format("{0} KB", Math.Round(sizeInMB / 1024, 2));
                        else if ((sizeInMB / 1024 / 1024) < 1023)
                            size = string.Format("{0} MB", Math.Round((sizeInMB / 1024 / 1024), 2));
                        else
                            size = string.Format("{0} GB", Math.Round((sizeInMB / 1024 / 1024 / 1024), 2));
                    }
                    else
                    {
                        size = string.Format("NA");
                    }
                }
            }

            return size;
        }

        public object ConvertBack(object value, Type typeName, object parameter, System.Globalization.CultureInfo language)
        {
            // Conversion runs only toward text, so two-way bindings through this converter throw
            // when they write back.
            throw new NotSupportedException();
        }
        #endregion
    }
}
