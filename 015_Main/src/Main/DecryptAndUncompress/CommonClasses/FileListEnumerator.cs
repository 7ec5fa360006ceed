/*
 * Walks directory trees through the Win32 FindFirstFile/FindNextFile API and hands out entries in
 * batches. Each batch first drains the copied input list. It then continues any directory search
 * left open by the previous batch, then takes folders from m_folder_queue and lists each one.
 * Every subfolder met along the way is queued, so nested folders are listed on later passes. All
 * of this runs on one shared search handle and find-data buffer, so GetNextSet (paths) and
 * GetNextSetInfo (sizes) consume the same traversal if mixed on one instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalleRix.CommonClasses
{
    using DirEnumeratorAPI = ZalleRix.Win32API.DirEnumerator;
    class FileListEnumerator
    {
        /// <summary>
        /// The folder being searched, with a trailing backslash. It is reset to empty when its
        /// search ends or fails to start.
        /// </summary>
        string m_strParentPath;
        /// <summary>
        /// True while the open search may still return entries. The next-item methods return 0 at
        /// once when it is false.
        /// </summary>
        bool m_bNextItem;
        CArchiveList m_filelst;
        /// <summary>
        /// Folders found but not yet listed. The third loop of GetNextSet and GetNextSetInfo
        /// expands them.
        /// </summary>
        CArchiveList m_folder_queue;

        /// <summary>
        /// -1 (INVALID_HANDLE_VALUE) means that no search is open.
        /// </summary>
        IntPtr m_hFindFile;
        /// <summary>
        /// Every search step writes into this one buffer, and each FindNextFile call overwrites it.
        /// </summary>
        DirEnumeratorAPI.WIN32_FIND_DATA m_lpFindFileData;

        private void Init()
        {
            m_hFindFile = new IntPtr(-1);
            m_lpFindFileData = new DirEnumeratorAPI.WIN32_FIND_DATA();
            m_strParentPath = string.Empty;
            m_bNextItem = false;
            m_folder_queue = new CArchiveList();
        }

         /// <summary>
         /// Joins the two 32-bit halves of the size. For example, nFileSizeHigh 1 and nFileSizeLow
         /// 5 give (1 &lt;&lt; 32) | 5 = 4294967301.
         /// </summary>
         private long Calculate_FileSize(ref DirEnumeratorAPI.WIN32_FIND_DATA FindFileData)
        {
            long res = 0;
            if (FindFileData.nFileSizeHigh == 0)
            {
                res = (long)FindFileData.nFileSizeLow;
            }
            else
            {
                res = ((long)FindFileData.nFileSizeHigh << 32) | (long)FindFileData.nFileSizeLow;
            }
            return res;
        }
         
         /// <summary>
         /// Drops the . and .. entries that directory listings return. Without this, the walk would
         /// queue the folder itself and its parent again and never finish.
         /// </summary>
         private bool BasicFilter(string strItem)
        {
            bool bIsFiltered = false;
            if (strItem == ".")
            {
                bIsFiltered = true;
            }
            else if (strItem == "..")
            {
                bIsFiltered = true;
            }
            return bIsFiltered;
        }

         public FileListEnumerator(ref CArchiveList arcLst)
        {
            Init();
            Init_input_list(ref arcLst);
        }

        /// <summary>
        /// Starts with an empty input list, so batches yield nothing until Init_input_list supplies
        /// entries or GetFirstItem opens a search.
        /// </summary>
        public FileListEnumerator()
        {
            Init();
            m_filelst = new CArchiveList();
        }
    
        /// <summary>
        /// Reads every entry of arcLst into a new list, then rewinds arcLst with goto_beginning so
        /// the caller can read it again from the start.
        /// </summary>
        public void Init_input_list(ref CArchiveList arcLst)
        {
            m_filelst = new CArchiveList();
            string oldF = string.Empty;
            while (arcLst.get(ref oldF) == 1)
            {
                m_filelst.add(oldF);
            }
            arcLst.goto_beginning();
        }
        //get first item in 
        public int GetFirstItem(string strParentPath, ref string strFirstIem)
        {
            int rc = 1;


            // Last() throws InvalidOperationException on an empty path. A missing trailing
            // backslash is added so entry names can be appended directly.
            if (strParentPath.Last() != '\\')
            {
                strParentPath += "\\";
            }

            if (Directory.Exists(strParentPath))
            {
                m_strParentPath = strParentPath;

                strParentPath += "*.*";

                // The "*.*" pattern lists every entry of the folder, including . and ..
                m_hFindFile = DirEnumeratorAPI.FindFirstFile(strParentPath, ref m_lpFindFileData);

                if (m_hFindFile != new IntPtr(-1))
                {
                    bool bSkip = false;
                    bool bFirst = true;
                    // bFirst lets the entry already returned by FindFirstFile be checked before
                    // FindNextFile is called. The loop ends at the first entry that is not . or ..
                    while (!bSkip && (bFirst || DirEnumeratorAPI.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                    {
                        bFirst = false;
                        if (!BasicFilter(m_lpFindFileData.cFileName))
                        {
                            strFirstIem = m_strParentPath + m_lpFindFileData.cFileName;
                            bSkip = true;
                            if (Directory.Exists(strFirstIem))
                            {
                                // Subfolders are queued rather than entered, so the current folder
                                // is listed to its end before the walk descends.
                                m_folder_queue.add(strFirstIem);
                            }
                        }
                    }

                    // A folder that holds only . and .. returns 0, and its handle is closed here.
                    if (!bSkip)
                    {
                        rc = 0;
                        if (DirEnumeratorAPI.FindClose(m_hFindFile))
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                    }
                }
                else
                {
                    rc = 0;
                }
            }
            else
            {
                rc = 0;
            }

            // On success the handle stays open so GetNextItem can continue the same folder.
            if (rc == 1)
            {
                m_bNextItem = true;
            }
            else
            {
                m_bNextItem = false;
                m_strParentPath = string.Empty;
            }
            return rc;
        }

        public int GetNextItem(ref string strNextItem)
        {
            int rc = 1;

            // Cleared first, so a 0 result always leaves an empty string.
            strNextItem = string.Empty;

            if (m_bNextItem)
            {
                if (m_hFindFile != new IntPtr(-1))
                {
                    bool bSkip = false;
                    while (!bSkip && DirEnumeratorAPI.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                    {
                        if (BasicFilter(m_lpFindFileData.cFileName))
                        {
                            continue;
                        }
                        strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                        bSkip = true;
                        if (Directory.Exists(strNextItem))
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }

                    // A failing FindNextFile marks the end of the folder. The state is reset and
                    // the handle closed, so the next GetFirstItem starts clean.
                    if (!bSkip)
                    {
                        rc = 0;
                        m_bNextItem = false;
                        m_strParentPath = string.Empty;
                        if (DirEnumeratorAPI.FindClose(m_hFindFile))
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                    }
                }
                else
                {
                    rc = 0;
                }
            }
            else
            {
                rc = 0;
            }
            return rc;
        }

        /// <summary>
        /// Appends up to nSetMaxSize paths to arrOutput without clearing it and returns how many
        /// were added. Example: the limit is 100 and there are three input paths, one of them a
        /// folder with 150 entries. The first call adds the 3 paths, then 1 entry from GetFirstItem
        /// and 96 from GetNextItem. The next call resumes that folder in the second loop and
        /// returns its remaining 53 entries.
        /// </summary>
        public int GetNextSet(ref List<string> arrOutput, int nSetMaxSize = 100)
        {
            int nHowManyAdded = 0;
            string strFile = string.Empty;
            string strTmp = string.Empty;
            // Input paths are emitted as they are. Folders among them are only queued, to be
            // listed in the third loop.
            while (nHowManyAdded < nSetMaxSize && m_filelst.get(ref strFile) == 1)
            {
                arrOutput.Add(strFile);
                nHowManyAdded++;

                if (Directory.Exists(strFile))
                {
                    m_folder_queue.add(strFile);
                }
            }

            // Continues a folder whose listing hit the limit in the previous call. It returns 0 at
            // once when no search is open.
            while (nHowManyAdded < nSetMaxSize && 1 == GetNextItem(ref strTmp))
            {
                arrOutput.Add(strTmp);
                nHowManyAdded++;    
            }

            while (nHowManyAdded < nSetMaxSize && m_folder_queue.get(ref strFile) == 1)
            {
                // An empty or missing folder returns 0 and is skipped without adding anything.
                if (1 == GetFirstItem(strFile, ref strTmp))
                {
                    arrOutput.Add(strTmp);
                    nHowManyAdded++;

                    while (nHowManyAdded < nSetMaxSize && 1 == GetNextItem(ref strTmp))
                    {
                        arrOutput.Add(strTmp);
                        nHowManyAdded++;
                    }
                }
            }
            return nHowManyAdded;
        }

        //get file size from find data struct
        public int GetFirstItemInfo(string strParentPath, ref long lFileSize)
        {
            // Follows the same walk as GetFirstItem, but reports the size of the first entry
            // instead of its path. lFileSize stays 0 when the method returns 0.
            int rc = 1;
            string strFirstIem = string.Empty; 
            lFileSize = 0;

            if (strParentPath.Last() != '\\')
            {
                strParentPath += "\\";
            }

            if (Directory.Exists(strParentPath))
            {
                m_strParentPath = strParentPath;

                strParentPath += "*.*";

                m_hFindFile = DirEnumeratorAPI.FindFirstFile(strParentPath, ref m_lpFindFileData);

                if (m_hFindFile != new IntPtr(-1))
                {
                    bool bSkip = false;
                    bool bFirst = true;
                    while (!bSkip && (bFirst || DirEnumeratorAPI.FindNextFile(m_hFindFile, ref m_lpFindFileData)))
                    {
                        bFirst = false;
                        if (!BasicFilter(m_lpFindFileData.cFileName))
                        {
                            strFirstIem = m_strParentPath + m_lpFindFileData.cFileName;
                            lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                            bSkip = true;
                            if (Directory.Exists(strFirstIem))
                            {
                                m_folder_queue.add(strFirstIem);
                            }
                        }
                    }

                    if (!bSkip)
                    {
                        rc = 0;
                        if (DirEnumeratorAPI.FindClose(m_hFindFile))
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                    }
                }
                else
                {
                    rc = 0;
                }
            }
            else
            {
                rc = 0;
            }

            if (rc == 1)
            {
                m_bNextItem = true;
            }
            else
            {
                m_bNextItem = false;
                m_strParentPath = string.Empty;
            }
            return rc;
        }

        /// <summary>
        /// Mirrors GetNextItem but reports the next entry's size. Subfolders met here are still
        /// queued for later listing.
        /// </summary>
        public int GetNextItemInfo(ref long lFileSize)
        {
            int rc = 1;
            string strNextItem = string.Empty;
            lFileSize = 0;
            if (m_bNextItem)
            {
                if (m_hFindFile != new IntPtr(-1))
                {
                    bool bSkip = false;
                    while (!bSkip && DirEnumeratorAPI.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                    {
                        if (BasicFilter(m_lpFindFileData.cFileName))
                        {
                            continue;
                        }
                        strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                        lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                        bSkip = true;
                        if (Directory.Exists(strNextItem))
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }

                    if (!bSkip)
                    {
                        rc = 0;
                        m_bNextItem = false;
                        m_strParentPath = string.Empty;
                        if (DirEnumeratorAPI.FindClose(m_hFindFile))
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                    }
                }
                else
                {
                    rc = 0;
                }
            }
            else
            {
                rc = 0;
            }
            return rc;
        }

        /// <summary>
        /// FindFirstFile on an exact file path returns that file's own find data. The size stays 0
        /// if the file is missing or the search fails.
        /// </summary>
        private long GetFileSize(string strFilePath)
        {
            long lFileSize = 0;
            if (File.Exists(strFilePath))
            {
                IntPtr hFindFile = new IntPtr(-1);
                DirEnumeratorAPI.WIN32_FIND_DATA lpFindFileData = new DirEnumeratorAPI.WIN32_FIND_DATA();
                hFindFile = DirEnumeratorAPI.FindFirstFile(strFilePath, ref lpFindFileData);

                if (hFindFile != new IntPtr(-1))
                {
                    lFileSize = Calculate_FileSize(ref lpFindFileData);
                    if (DirEnumeratorAPI.FindClose(hFindFile))
                    {
                        hFindFile = new IntPtr(-1);
                    }
                }
            }
            return lFileSize;
        }

        /// <summary>
        /// Counts entries and sums sizes over the same batches GetNextSet would return, with a
        /// default limit of 1000. Folders count toward the total but add only the size their find
        /// data reports, and folders from the input list add no size. lFileCount is set to the same
        /// value that is returned.
        /// </summary>
        public int GetNextSetInfo(ref long lFileCount, ref long lSetSize, int nSetMaxSize = 1000)
        {
            int nHowManyAdded = 0;
            string strFile = string.Empty;
            string strTmp = string.Empty;

            lFileCount = 0;
            lSetSize = 0;
            long lFileSize = 0;


            while (nHowManyAdded < nSetMaxSize && m_filelst.get(ref strFile) == 1)
            {
                nHowManyAdded++;

                if (Directory.Exists(strFile))
                {
                    m_folder_queue.add(strFile);
                }
                else
                {
                    // Input files are measured with a separate local search, so the shared handle
                    // of a listing left open by an earlier call is not disturbed.
                    lFileSize = GetFileSize(strFile);
                    lSetSize += lFileSize;
                }
            }

            while (nHowManyAdded < nSetMaxSize && 1 == GetNextItemInfo(ref lFileSize))
            {
                lSetSize += lFileSize;               
                nHowManyAdded++;
            }

            while (nHowManyAdded < nSetMaxSize && m_folder_queue.get(ref strFile) == 1)
            {
                if (1 == GetFirstItemInfo(strFile, ref lFileSize))
                {
                    lSetSize += lFileSize;
                    nHowManyAdded++;

                    while (nHowManyAdded < nSetMaxSize && 1 == GetNextItemInfo(ref lFileSize))
                    {
                        lSetSize += lFileSize;
                        nHowManyAdded++;
                    }
                }
            }

            lFileCount = nHowManyAdded;
            return nHowManyAdded;
        }
    }
}
