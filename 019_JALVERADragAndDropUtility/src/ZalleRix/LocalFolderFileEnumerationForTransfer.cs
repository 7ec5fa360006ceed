/*
 * Builds TransferFileDetails records for a set of local paths and everything beneath them: path,
 * size, last-write time as text, and type 1 for folders or 0 for files. Callers load the paths
 * with Init_input_list, then either take all records at once from GetEnumData or take pages of a
 * chosen size from GetNextSet. Both routes emit the input items first and then walk the folders
 * held in m_folder_queue, appending each subfolder they meet so deeper levels are reached without
 * recursion. The paging methods keep a Win32 find handle and its parent path in fields, so a page
 * can stop mid-folder and resume there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using static ZalleRix.Win32API.DirEnumerator;
using ZalleRix.CommonClasses;

namespace ZalleRix
{
    class LocalFolderFileEnumerationForTransfer
    {
        /// <summary>
        /// Resets the paging state. The find handle becomes -1, the value every method compares
        /// against to mean no open search. The parent path is emptied and a fresh folder queue is
        /// created. m_filelst is not touched here; the constructor and Init_input_list create it.
        /// </summary>
        private void Init(int versionostype)
        {
            m_hFindFile = new IntPtr(-1);
            m_lpFindFileData = new WIN32_FIND_DATA();
            m_strParentPath = String.Empty;
            m_bNextItem = false;
            m_folder_queue = new CArchiveList();
            this.VersionOsType = versionostype;
        }

        /// <summary>
        /// Returns true for the '.' and '..' entries that every directory search yields, so the
        /// paging methods skip them instead of queuing the folder itself or its parent.
        /// </summary>
        private bool BasicFilter(string strItem)
        {
            bool ret = false;
            if (strItem == ".")
            {
                ret = true;
            }
            else if (strItem == "..")
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Starts with an empty input list, so GetEnumData and GetNextSet produce nothing until
        /// Init_input_list supplies paths.
        /// </summary>
        public LocalFolderFileEnumerationForTransfer(int versionostype)
        {
            Init(versionostype);
            m_filelst = new CArchiveList();
        }

        /// <summary>
        /// Finalizer that empties both lists when the object is collected.
        /// </summary>
        ~LocalFolderFileEnumerationForTransfer()
        {
            if (m_filelst != null)
                m_filelst.clear_list();
            if (m_folder_queue != null)
                m_folder_queue.clear_list();
        }

        /// <summary>
        /// Copies every path from the caller's list into a new m_filelst, replacing any earlier
        /// input. It then rewinds the caller's list with goto_beginning so that list can be read
        /// again from its start.
        /// </summary>
        public void Init_input_list(ref CArchiveList arcLst)
        {
            m_filelst = new CArchiveList();
            string strTemp = String.Empty;
            while (arcLst.get(ref strTemp) == 1)
            {
                m_filelst.add(strTemp);
            }
            arcLst.goto_beginning();
        }

        /// <summary>
        /// Lists every input path, then the contents of each input folder and their subfolders,
        /// appending records to arrOutput. Top-level files are measured with FileInfo; entries
        /// found inside folders use the Win32 search data. The return is the field i, which both
        /// this loop and GetFilesAndFolderEnum increment, so it counts every record added. 0 is
        /// returned as soon as App.stopFT is seen.
        /// </summary>
        public int GetEnumData(ref List<TransferFileDetails> arrOutput)
        {
            if (App.TestingLogEnable)
                RPCViewerDnDLog.WriteLogFile("### File Enumaration Start");

            string strtmp = string.Empty;

            TransferFileDetails item_info = new TransferFileDetails();

            while (m_filelst.get(ref strtmp) == 1)
            {
                if (!App.stopFT)
                {
                    // Input folders are both reported and queued, so the second loop lists their
                    // contents; anything that is not an existing folder is treated as a file.
                    if (Directory.Exists(strtmp))
                    {
                        m_folder_queue.add(strtmp);
                        item_info = GetFolderItemDetails(strtmp);
                        arrOutput.Add(item_info);
                        i++;
                    }
                    else
                    {
                        item_info = GetFileItemDetailsFileInfo(strtmp);
                        arrOutput.Add(item_info);
                        i++;
                    }
                }
                else
                {
                    return 0;
                }                 
            }

            // Drains the folder queue. GetFilesAndFolderEnum appends each subfolder it meets to
            // this same queue, so the loop keeps reading until no level below has unread folders.
            while (m_folder_queue.get(ref strtmp) == 1)
            {
                if (!App.stopFT)
                    GetFilesAndFolderEnum(strtmp, ref arrOutput);
                else
                {
                    return 0;
                }
            }

            if (App.TestingLogEnable)
                RPCViewerDnDLog.WriteLogFile("### File Enumaration End");

            return i;
        }

        /// <summary>
        /// Adds one record per entry directly inside folderPath, skipping '.' and '..', and queues
        /// every subdirectory for the caller's loop. The search pattern is the folder plus \*. The
        /// handle is closed in finally whenever FindFirstFileW did not return -1. The loop also
        /// ends once App.stopFT is set, leaving the rest of the folder unlisted.
        /// </summary>
        private void GetFilesAndFolderEnum(string folderPath, ref List<TransferFileDetails> FileDetails )
        {
            IntPtr fileHandle = new IntPtr(-1), dirHandle = new IntPtr(-1);

            WIN32_FIND_DATAW findData;

            string findPath = folderPath + "\\*";
            try
            {
                dirHandle = Win32API.DirEnumerator.FindFirstFileW(findPath, out findData);
                if (dirHandle != fileHandle)
                {
                    do
                    {
                        // In a do-while, continue jumps to the loop condition, so a skipped entry
                        // still advances the search through FindNextFile.
                        if (findData.cFileName == "." || findData.cFileName == "..") continue;
                        {
                            bool isDirectory = (findData.dwFileAttributes & FileAttributes.Directory) != 0;

                            // Adds a backslash only when the folder path lacks one, so a root like
                            // C:\ gives C:\name, not C:\\name.
                            string fullPathData = folderPath + (folderPath.EndsWith(@"\") ? "" : @"\") + findData.cFileName;
                            TransferFileDetails temp = new TransferFileDetails();
                            if (isDirectory)
                            {
                                // The queued path has no trailing backslash, while the reported
                                // path gets one, matching how GetFolderItemDetails marks folder
                                // records.
                                m_folder_queue.add(fullPathData);
                                if (!fullPathData.EndsWith(@"\"))
                                    fullPathData += @"\";
                                temp.filepath = fullPathData;
                                temp.size = (long)(0);
                                temp.lmd = "0";
                                temp.type = 1;
                            }
                            else
                            {
                                temp.filepath = fullPathData;
                                // The low size word is read as a signed value; when it is
                                // negative, adding 2^32 restores its unsigned meaning, so -1
                                // becomes 4294967295. A positive high word then adds its multiple
                                // of 2^32.
                                long iLargeInt = findData.nFileSizeLow;
                                if (findData.nFileSizeLow < 0)
                                    iLargeInt += 4294967296; //(2 ^ 32)

                                if (findData.nFileSizeHigh > 0)
                                    iLargeInt += findData.nFileSizeHigh * 4294967296; //(2 ^ 32)                                
                                temp.size = iLargeInt;
                                // Joins the two FILETIME halves into one 64-bit tick count,
                                // casting the low half to uint so a set top bit is not
                                // sign-extended. FromFileTime gives local time, printed in the
                                // same invariant MM/dd/yyyy HH:mm:ss form that
                                // GetFileItemDetailsFileInfo uses.
                                long converteddate = (((long)findData.ftLastWriteTime.dwHighDateTime) << 32);
                                temp.lmd = (DateTime.FromFileTime(converteddate + (uint)findData.ftLastWriteTime.dwLowDateTime)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                temp.type = 0;
                            }
                            FileDetails.Add(temp);
                            i++;
                        }
                    } while (Win32API.DirEnumerator.FindNextFile(dirHandle, out findData) && !App.stopFT);
                    
                }
            }
            finally
            {
                if (dirHandle != fileHandle)
                    Win32API.DirEnumerator.FindClose(dirHandle);
            }

        }

        /// <summary>
        /// Opens a search on strParentPath and returns 1 with its first entry other than '.' and
        /// '..'. It returns 0 when the path is not a folder, nothing is found, or App.stopFT is
        /// set. On success the handle, entry buffer and parent path stay in fields with m_bNextItem
        /// true, so GetNextItem can continue the same search. When the folder has no real entries,
        /// the handle is closed and reset to -1. A subfolder found as the first entry is queued.
        /// </summary>
        public int GetFirstItem(string strParentPath, ref TransferFileDetails sfileinfoitem)
        {
            int iOut = 1;
            sfileinfoitem = new TransferFileDetails();
            // The trailing backslash is needed because entry names are appended straight onto
            // m_strParentPath; Last() throws on an empty string.
            if (strParentPath.Last() != '\\')
                strParentPath += '\\';
            if (Directory.Exists(strParentPath))
            {
                m_strParentPath = strParentPath;
                strParentPath += "*.*";
                m_hFindFile = Win32API.DirEnumerator.FindFirstFile(strParentPath, ref m_lpFindFileData);
                IntPtr hHandle = new IntPtr(-1);
                if (m_hFindFile != hHandle)
                {
                    bool bFoundItem = false;
                    do
                    {
                        if (!App.stopFT)
                        {
                            if (!BasicFilter(m_lpFindFileData.cFileName))
                            {


                                string strRealPath = m_strParentPath + m_lpFindFileData.cFileName;
                                bFoundItem = true;
                                if (Directory.Exists(strRealPath))
                                {
                                    m_folder_queue.add(strRealPath);
                                    sfileinfoitem = GetFolderItemDetails(strRealPath);
                                }
                                else
                                {
                                    sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, strRealPath);
                                }
                            }
                        }
                        else
                            return 0;
                    } while (!bFoundItem && Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData));
                    // Reached when the search ran out of entries; the handle is reset to -1 only
                    // if FindClose reports success.
                    if (!bFoundItem)
                    {
                        iOut = 0;
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile))
                            m_hFindFile = hHandle;
                    }
                }
                else
                    iOut = 0;
            }
            else
                iOut = 0;

            if (iOut == 1)
                m_bNextItem = true;
            else
            {
                m_bNextItem = false;
                m_strParentPath = String.Empty;
            }
            return iOut;
        }

        /// <summary>
        /// Returns 1 with the next real entry of the search opened by GetFirstItem, queuing any
        /// subfolder it returns. When the search is exhausted it closes the handle and clears
        /// m_bNextItem and the parent path, so later calls return 0 until GetFirstItem opens
        /// another folder. Without a prior successful GetFirstItem, m_bNextItem is false and 0
        /// comes back at once.
        /// </summary>
        public int GetNextItem(ref TransferFileDetails sfileinfoitem)
        {
            int iOut = 1;
            sfileinfoitem = new TransferFileDetails();
            if (m_bNextItem)
            {
                IntPtr hHandle = new IntPtr(-1);
                if (m_hFindFile != hHandle)
                {
                    bool bFoundItem = false;
                    while (!bFoundItem && Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData))
                    {
                        if (!App.stopFT)
                        {
                            if (BasicFilter(m_lpFindFileData.cFileName))
                                continue;
                            string strRealPath = m_strParentPath + m_lpFindFileData.cFileName;
                            bFoundItem = true;
                            if (Directory.Exists(strRealPath))
                            {
                                m_folder_queue.add(strRealPath);
                                sfileinfoitem = GetFolderItemDetails(strRealPath);
                            }
                            else
                            {
                                sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, strRealPath);
                            }
                        }
                        else
                            return 0;
                    }
                    if (!bFoundItem)
                    {
                        iOut = 0;
                        m_bNextItem = false;
                        m_strParentPath = String.Empty;
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile))
                            m_hFindFile = hHandle;
                    }
                }
                else
                    iOut = 0;
            }
            else
                iOut = 0;
            return iOut;
        }

        /// <summary>
        /// Fills arrOutput with at most nSetMaxSize records and returns how many it added, or 0 if
        /// App.stopFT is seen. It takes input paths first, then continues any search left open by
        /// the previous call, then opens queued folders in turn. Example with nSetMaxSize 3 and two
        /// inputs, one a folder holding five files: this call returns both inputs plus the folder's
        /// first file. The next call finds the input list empty and continues the open search with
        /// three more files.
        /// </summary>
        public int GetNextSet(ref List<TransferFileDetails> arrOutput, int nSetMaxSize)
        {
            int item_counter = 0;
            string strTemp = String.Empty;
            TransferFileDetails item_info = new TransferFileDetails();

            while (item_counter < nSetMaxSize)
            {
                if (m_filelst.get(ref strTemp) != 1)
                    break;
                else
                {
                    if (!App.stopFT)
                    {
                        item_counter++;
                        if (Directory.Exists(strTemp))
                        {
                            m_folder_queue.add(strTemp);
                            item_info = GetFolderItemDetails(strTemp);
                            arrOutput.Add(item_info);
                        }
                        else
                        {
                            item_info = GetFileItemDetailsFileInfo(strTemp);
                            arrOutput.Add(item_info);
                        }
                    }
                    else
                        return 0;
                }
            }
            // Resumes the search kept open in the fields; GetNextItem returns 0 immediately when
            // none is open.
            if (item_counter < nSetMaxSize)
            {
                while (item_counter < nSetMaxSize && GetNextItem(ref item_info) == 1)
                {
                    if (!App.stopFT)
                    {
                        arrOutput.Add(item_info);
                        item_counter++;
                    }
                    else
                        return 0;
                }
            }

            if (item_counter < nSetMaxSize)
            {
                // Each queued folder is opened with GetFirstItem; an empty folder returns 0 and
                // the loop moves to the next one. If the page fills mid-folder, that search stays
                // open for the next call.
                while (item_counter < nSetMaxSize && m_folder_queue.get(ref strTemp) == 1)
                {
                    if (!App.stopFT)
                    {
                        if (GetFirstItem(strTemp, ref item_info) == 1)
                        {
                            arrOutput.Add(item_info);
                            item_counter++;
                            while (item_counter < nSetMaxSize && GetNextItem(ref item_info) == 1)
                            {
                                arrOutput.Add(item_info);
                                item_counter++;
                            }
                        }
                    }
                    else
                        return 0;
                }
            }
            return item_counter;
        }

        /// <summary>
        /// Folder records end in a backslash and carry size 0, last-modified text "0" and type 1.
        /// </summary>
        private TransferFileDetails GetFolderItemDetails(string FolderPath)
        {
            TransferFileDetails temp = new TransferFileDetails();

            try
            {
                if (!FolderPath.EndsWith(@"\"))
                    FolderPath += @"\";
                temp.filepath = FolderPath;
                temp.size = (long)(0);
                temp.lmd = "0";
                temp.type = 1;
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("E @ GetFolderItemDetails : " + e.ToString());
            }
            return temp;
        }

        /// <summary>
        /// Reads size and last-write time through FileInfo for a top-level input path. If any step
        /// throws, the error is logged and the record is returned with only the fields assigned
        /// before the failure, and the caller still adds it.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsFileInfo(string FilePath)
        {
            TransferFileDetails temp = new TransferFileDetails();

            try
            {
                FileInfo iDetails = new FileInfo(FilePath);
                temp.filepath = FilePath;
                temp.size = iDetails.Length;
                temp.lmd = iDetails.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                temp.type = 0;
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("E @ GetFileItemDetailsFileInfo : " + e.ToString());
            }
            return temp;
        }

        /// <summary>
        /// Builds a file record from search data already in hand, with no further disk query; size
        /// and time are decoded as in GetFilesAndFolderEnum.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsWin32(WIN32_FIND_DATA Win32FileItem, string FilePath)
        {
            TransferFileDetails temp = new TransferFileDetails();

            try
            {
                temp.filepath = FilePath;
                long iLargeInt = Win32FileItem.nFileSizeLow;
                if (Win32FileItem.nFileSizeLow < 0)
                    iLargeInt += 4294967296; //(2 ^ 32)

                if (Win32FileItem.nFileSizeHigh > 0)
                    iLargeInt += Win32FileItem.nFileSizeHigh * 4294967296; //(2 ^ 32)
                temp.size = iLargeInt;
                long converteddate = (((long)Win32FileItem.ftLastWriteTime.dwHighDateTime) << 32);
                temp.lmd = (DateTime.FromFileTime(converteddate + (uint)Win32FileItem.ftLastWriteTime.dwLowDateTime)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                temp.type = 0;
            }
            catch (Exception e)
            {
                RPCViewerDnDLog.WriteLogFile("E @ GetFileItemDetailsWin32 : " + e.ToString());
            }
            return temp;
        }

        /// <summary>
        /// Folder path, with trailing backslash, of the search that GetNextItem continues; empty
        /// when none is open.
        /// </summary>
        private string m_strParentPath;
        /// <summary>
        /// True only between a successful GetFirstItem and the GetNextItem call that exhausts that
        /// search.
        /// </summary>
        private bool m_bNextItem;
        private CArchiveList m_filelst;
        /// <summary>
        /// Folders waiting to be listed. GetEnumData and GetNextSet read it, and every method that
        /// meets a folder appends to it.
        /// </summary>
        private CArchiveList m_folder_queue;
        /// <summary>
        /// -1 when no search is open; otherwise the handle GetNextItem advances.
        /// </summary>
        private IntPtr m_hFindFile;
        private WIN32_FIND_DATA m_lpFindFileData;
        
        int VersionOsType;
        /// <summary>
        /// Running count of records from GetEnumData and GetFilesAndFolderEnum, returned by
        /// GetEnumData.
        /// </summary>
        int i;


    }
}
