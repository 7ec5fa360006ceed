/*
 * Builds the list of local files and folders to send for one transfer, turning each path into a
 * TransferFileDetails record with path, size, last-write time and a type flag (0 for a file, 1 for
 * a folder). Input paths are copied into m_filelst. Folders found there or inside other folders
 * are appended to m_folder_queue and expanded later, so the walk goes level by level. GetEnumData
 * returns everything in one pass, while GetNextSet hands out bounded batches and keeps the input
 * cursor, the folder queue and an open find handle between calls. Enumeration checks App.GetstopFT
 * for this transfer's index between items and ends early once it reports a stop.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
//using RPCFT.Common;
using System.Runtime.InteropServices;
using System.Globalization;
using static ObbeZa.FileTransferMainUI;


#endregion

namespace ObbeZa
{
    /// <summary>
    /// Holds cursor state across calls, so one instance serves one transfer and its methods must be
    /// called in sequence, not concurrently.
    /// </summary>
    class LocalFolderFileEnumerationForTransfer
    {
        /// <summary>
        /// Folder being read through m_hFindFile, always ending in a backslash; entry names are
        /// appended to it to form full paths, and it is cleared when that folder runs out.
        /// </summary>
        String
            m_strParentPath;

        /// <summary>
        /// True while m_hFindFile still has entries to read, so GetNextItem knows it may call
        /// FindNextFile; set by GetFirstItem and cleared once the folder is exhausted.
        /// </summary>
        Boolean
            m_bNextItem;

        /// <summary>
        /// m_filelst holds the caller's input paths; m_folder_queue collects every folder seen, so
        /// its contents are listed after the current level is done.
        /// </summary>
        CArchiveList
            m_filelst,
            m_folder_queue;


        /// <summary>
        /// Open find handle shared by GetFirstItem and GetNextItem, or -1 (INVALID_HANDLE_VALUE)
        /// when no folder is being read.
        /// </summary>
        IntPtr
            m_hFindFile;

        /// <summary>
        /// Buffer that each FindFirstFile or FindNextFile call overwrites with the current entry's
        /// name, size and times.
        /// </summary>
        Win32API.DirEnumerator.WIN32_FIND_DATA
             m_lpFindFileData;

        int VersionOsType;
        /// <summary>
        /// i counts records added by GetEnumData and GetFilesAndFolderEnum, and nothing in the
        /// class resets it; itansferindex is the key passed to App.GetstopFT.
        /// </summary>
        int i = 0, itansferindex;

        #region Auxiliary methods

        /// <summary>
        /// Puts the cursor into its idle state: no open handle, no current folder, no pending next
        /// item and an empty folder queue.
        /// </summary>
        private void Init(int versionostype)
        {
            m_hFindFile = new IntPtr(-1);
            m_lpFindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();

            m_strParentPath = String.Empty;
            m_bNextItem = false;

            m_folder_queue = new CArchiveList();

            VersionOsType = versionostype;
        }

        /// <summary>
        /// Returns true for the "." and ".." entries that every find listing includes, so callers
        /// skip them instead of walking back up the tree.
        /// </summary>
        private Boolean BasicFilter(String strItem)
        {
            Boolean bFiltered = false;

            if (strItem == ".")
            {
                bFiltered = true;
            }
            else
                 if (strItem == "..")
            {
                bFiltered = true;
            }

            return bFiltered;
        }
        /// <summary>
        /// Starts with an empty input list; Init_input_list must fill it before either enumeration
        /// method produces anything.
        /// </summary>
        public LocalFolderFileEnumerationForTransfer(int versionostype, int  index)
        {
            Init(versionostype);
            m_filelst = new CArchiveList();
            itansferindex = index;
        }

        /// <summary>
        /// Empties both lists when the object is collected; the find handle is not touched here.
        /// </summary>
        ~LocalFolderFileEnumerationForTransfer()
        {
            if (m_filelst != null)
            {
                m_filelst.clear_list();
            }
            if (m_folder_queue != null)
            {
                m_folder_queue.clear_list();
            }
        }
        /// <summary>
        /// Replaces m_filelst with a copy of the entries read from arcLst while get reports 1.
        /// </summary>
        public void Init_input_list(ref CArchiveList arcLst)
        {
            m_filelst = new CArchiveList();
            String strItem = string.Empty;
            while (arcLst.get(ref strItem) == 1)
            {
                m_filelst.add(strItem);
            }
            // Rewinds the caller's list so it can be read again after the copy.
            arcLst.goto_beginning();
        }


        /// <summary>
        /// Lists every input path and then, recursively, the contents of each folder, adding all
        /// records to arrOutput. Returns the running count i, or 0 if a stop is requested, though
        /// records already added stay in arrOutput.
        /// </summary>
        public int GetEnumData(ref List<TransferFileDetails> arrOutput)
        {
            RPCFTLog.WriteLogFile("### File Enumaration Start");
            String strItem = String.Empty;
            TransferFileDetails itemdetail = new TransferFileDetails(); ;
            string strDirectoryPath = string.Empty;

            while (m_filelst.get(ref strItem) == 1)
            {
                // Checked before each input path so a stop takes effect between items.
                if (!App.GetstopFT(itansferindex))
                {
                    // Input folders are queued for expansion and recorded as folder entries;
                    // anything else is looked up by path through GetFileItemDetailsFileInfo.
                    if (LongFilePathHandler.LongPathFileStatus(strItem, out strDirectoryPath) == PathStatus.DirectoryExists)
                    {
                        m_folder_queue.add(strItem);
                        itemdetail = GetFolderItemDetails(strItem); //hte folder case is handled seperately
                        arrOutput.Add(itemdetail);
                        i++;
                    }
                    else
                    {
                        itemdetail = GetFileItemDetailsFileInfo(strItem);
                        arrOutput.Add(itemdetail);
                        i++;
                    }
                }
                else
                {
                    return 0;
                }
            }
            // GetFilesAndFolderEnum appends subfolders to this same queue while it is being
            // drained, so the loop keeps running until no deeper folder remains.
            while (m_folder_queue.get(ref strItem) == 1)
            {
                if (!App.GetstopFT(itansferindex))
                {
                    GetFilesAndFolderEnum(strItem, ref arrOutput);
                }
                else
                {
                    return 0;
                }
            }
            RPCFTLog.WriteLogFile("### File Enumaration End");
            return i;
        }

        /// <summary>
        /// Reads one folder with FindFirstFileW/FindNextFile, adding a record for each entry to
        /// FileDetails and queuing each subfolder in m_folder_queue. It builds file records
        /// straight from the find data instead of querying each file again.
        /// </summary>
        private void GetFilesAndFolderEnum(string folderPath, ref List<TransferFileDetails> FileDetails)
        {
            IntPtr HANDLE_FIND_FIRST_FILE_INVALID_HANDLE_VALUE = new IntPtr(-1); //INVALID_HANDLE_VALUE defined in winbase.h
            WIN32_FIND_DATAW w32FindData;
            IntPtr handle_find_first_file = HANDLE_FIND_FIRST_FILE_INVALID_HANDLE_VALUE;
            string strFilePath;
            string strFolderPath1 = string.Empty;
            try
            {

                // Adds the wildcard with exactly one separator: "C:\data" gives "C:\data\*" and
                // "C:\" gives "C:\*".
                string serachpath = folderPath + (folderPath.EndsWith(@"\") ? "*" : @"\*");
                handle_find_first_file = FileTransferMainUI.FindFirstFileW(CommonEnum.GetInstance.NormalizeFilePath(serachpath), out w32FindData);
                // The first entry comes from FindFirstFileW, so a do-while handles it before
                // asking for the next; the loop also ends as soon as a stop is requested.
                if (handle_find_first_file != HANDLE_FIND_FIRST_FILE_INVALID_HANDLE_VALUE)
                {
                    //iterate through our directory until we've got all our file names
                    do
                    {
                        if (!(w32FindData.cFileName == "." || w32FindData.cFileName == ".."))
                        {
                            strFilePath = folderPath + (folderPath.EndsWith(@"\") ? "" : @"\")
                                + w32FindData.cFileName;
                               
                            TransferFileDetails itemdetail = new TransferFileDetails();

                            // Subfolders are queued and recorded with a trailing backslash, size 0
                            // and "0" as date, matching GetFolderItemDetails.
                            if (LongFilePathHandler.LongPathFileStatus(strFilePath, out strFolderPath1) == PathStatus.DirectoryExists)
                            {
                                m_folder_queue.add(strFilePath);
                                if (!strFilePath.EndsWith(@"\"))
                                {
                                    strFilePath += @"\";
                                }

                                itemdetail.filepath = strFilePath;
                                itemdetail.size = 0;
                                itemdetail.lmd = "0";
                                itemdetail.type = 1;
                            }
                            else
                            {
                                itemdetail.filepath = strFilePath;
                                // nFileSizeLow is read as signed, so a negative value is moved
                                // back into the unsigned range: -1 becomes 4294967295.
                                long fileSize = w32FindData.nFileSizeLow;
                                if (w32FindData.nFileSizeLow < 0)
                                {
                                    fileSize = fileSize + 4294967296;
                                }
                              
                                // The high part counts units of 2^32 bytes: high 1 and low 16 give
                                // 4294967312.
                                if (w32FindData.nFileSizeHigh > 0)
                                {
                                    fileSize = fileSize + (w32FindData.nFileSizeHigh * 4294967296);
                                }
                                itemdetail.size = fileSize;
                                // Builds the 64-bit FILETIME from its two halves; casting the low
                                // half to uint stops a set top bit from being sign-extended into
                                // the high half. FromFileTime gives local time, written in a fixed
                                // invariant format.
                                long highDateTim = w32FindData.ftLastWriteTime.dwHighDateTime;
                                highDateTim = highDateTim << 32;
                                itemdetail.lmd = DateTime.FromFileTime(highDateTim + (uint)w32FindData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                itemdetail.type = 0;
                            }
                            FileDetails.Add(itemdetail);
                            i++;
                        }
                    } while (FileTransferMainUI.FindNextFile(handle_find_first_file, out w32FindData) == true && !App.GetstopFT(itansferindex));
                }
                else
                {
                    // When the folder can't be opened, nothing is added and the Win32 error code
                    // is logged with the search path.
                    var w32Error = Marshal.GetLastWin32Error();
                    RPCFTLog.WriteLogFile(string.Format("Find first file failed with error code {0} for Path {1}", w32Error, serachpath));
                }
            }
            finally
            {
                // The handle is closed on both normal exit and exception, and only if
                // FindFirstFileW returned a valid one.
                if (handle_find_first_file != HANDLE_FIND_FIRST_FILE_INVALID_HANDLE_VALUE) FileTransferMainUI.FindClose(handle_find_first_file);
            }
        }

        /// <summary>
        /// Opens strParentPath for step-by-step reading and returns its first real entry in
        /// sfileinfoitem, with 1 as status. On success the handle stays open in m_hFindFile for
        /// GetNextItem. It returns 0 if the path is not a folder, can't be opened, holds only "."
        /// and "..", or a stop is requested.
        /// </summary>
        public int GetFirstItem(String strParentPath, ref TransferFileDetails sfileinfoitem)
        {
            int iStatus = 1;
            sfileinfoitem = new TransferFileDetails();
            // Calling Last() needs a non-empty path; an empty string throws here.
            if ((strParentPath.Last() != '\\'))
            {
                strParentPath = strParentPath + @"\";
            }
            string strFilePath = string.Empty;
            if (LongFilePathHandler.LongPathFileStatus(strParentPath, out strFilePath) == PathStatus.DirectoryExists)
            {
                m_strParentPath = strParentPath;
                // m_strParentPath is saved before the wildcard is added, so entry paths are built
                // from the bare folder path.
                strParentPath = strParentPath + @"*.*";


                string NormalizedFilePath = CommonEnum.GetInstance.NormalizeFilePath(strParentPath);
                m_hFindFile = Win32API.DirEnumerator.FindFirstFile(NormalizedFilePath, ref m_lpFindFileData);
                IntPtr h_find_first_file_invalid_handle_value = new IntPtr(-1);
                if (m_hFindFile != h_find_first_file_invalid_handle_value)
                {
                    Boolean bItemFound = false;

                    Boolean bFirstEntry = true;
                    // bFirstEntry makes the first pass use the data FindFirstFile already filled
                    // in, and FindNextFile is called only on later passes.
                    while (!(bItemFound) && (bFirstEntry || Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData) == true))
                    {
                        bFirstEntry = false;
                        if (!App.GetstopFT(itansferindex))
                        {
                            if (!BasicFilter(m_lpFindFileData.cFileName))
                            {
                                String strPropoerItemPath = m_strParentPath +
                                      m_lpFindFileData.cFileName;

                                bItemFound = true;


                               
                                if (LongFilePathHandler.LongPathFileStatus(strPropoerItemPath, out strFilePath) == PathStatus.DirectoryExists)
                                {
                                    m_folder_queue.add(strPropoerItemPath);
                                    sfileinfoitem = GetFolderItemDetails(strPropoerItemPath);
                                }
                                else
                                {
                                    sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, strPropoerItemPath);
                                }
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    // An empty folder's handle is closed here, so GetNextItem is never started on
                    // it.
                    if (!bItemFound)
                    {
                        iStatus = 0;

                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true)
                        {
                            m_hFindFile = h_find_first_file_invalid_handle_value;
                        }
                    }
                }
                else
                {
                    iStatus = 0;
                }
            }
            else
            {
                iStatus = 0;
            }

            // Only a found item leaves the cursor open; otherwise the parent path is cleared as
            // well.
            if (iStatus == 1) //ITEM_FOUND
            {
                m_bNextItem = true;
            }
            else // NO_MORE_ITEMS,
            {
                m_bNextItem = false;
                m_strParentPath = String.Empty;
            }

            return iStatus;
        }
        /// <summary>
        /// Returns the next real entry of the folder opened by GetFirstItem, queuing subfolders as
        /// it goes. When the listing ends it closes the handle and clears the cursor, so later
        /// calls return 0 until GetFirstItem opens another folder.
        /// </summary>
        public int GetNextItem(ref TransferFileDetails sfileinfoitem)
        {
            int iStatus = 1;
            sfileinfoitem = new TransferFileDetails();
            // Both the flag and a valid handle are required; either one missing gives 0 with no
            // Win32 call.
            if (m_bNextItem)
            {
                IntPtr h_find_first_file_invalid_handle_value = new IntPtr(-1);
                if (m_hFindFile != h_find_first_file_invalid_handle_value)
                {
                    Boolean bItemFound = false;
                    string strFilePath = string.Empty;
                    // Unlike GetFirstItem, every pass calls FindNextFile, because the entry
                    // already in the buffer was returned earlier.
                    while (!(bItemFound) && (Win32API.DirEnumerator.FindNextFile(m_hFindFile,
                                          ref m_lpFindFileData) == true))
                    {

                        if (!App.GetstopFT(itansferindex))
                        {
                            if (BasicFilter(m_lpFindFileData.cFileName))
                            {
                                continue;
                            }

                            String strPropoerItemPath = m_strParentPath +
                                  m_lpFindFileData.cFileName;

                            bItemFound = true;

                            if (LongFilePathHandler.LongPathFileStatus(strPropoerItemPath, out strFilePath) == PathStatus.DirectoryExists)
                            {
                                m_folder_queue.add(strPropoerItemPath);
                                sfileinfoitem = GetFolderItemDetails(strPropoerItemPath);
                            }
                            else
                            {
                                sfileinfoitem = GetFileItemDetailsWin32(m_lpFindFileData, strPropoerItemPath);
                            }

                        }
                        else
                        {
                            return 0;
                        }
                    }
                    // The listing is exhausted, so the cursor goes back to idle before the handle
                    // is closed.
                    if (!bItemFound)
                    {
                        iStatus = 0;

                        m_bNextItem = false;
                        m_strParentPath = String.Empty;

                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true)
                        {
                            m_hFindFile = h_find_first_file_invalid_handle_value;
                        }
                    }
                }
                else
                {
                    iStatus = 0;
                }
            }
            else
            {
                iStatus = 0;
            }

            return iStatus;
        }

        /// <summary>
        /// Adds up to nSetMaxSize records to arrOutput and returns how many. It returns 0 both when
        /// nothing is left and when a stop is requested. It draws first from remaining input paths,
        /// then from the folder left open by the previous call, then from queued folders. With a
        /// limit of 3 and inputs "C:\a" (a folder) and "C:\f.txt", the first call returns "C:\a\",
        /// "C:\f.txt" and the first entry of C:\a, and the next call resumes C:\a.
        /// </summary>
        public int GetNextSet(ref List<TransferFileDetails> arrOutput, int nSetMaxSize)
        {
            int nLstCount = 0;
            String strItem = String.Empty;
            string strFilePath = string.Empty;
            TransferFileDetails itemdetail = new TransferFileDetails();
            while (nLstCount < nSetMaxSize && m_filelst.get(ref strItem) == 1)
            {
                if (!App.GetstopFT(itansferindex))
                {
                    nLstCount++;
                    if (LongFilePathHandler.LongPathFileStatus(strItem, out strFilePath) == PathStatus.DirectoryExists)
                    {
                        m_folder_queue.add(strItem);
                        itemdetail = GetFolderItemDetails(strItem);//the folder case is handled seperately
                        arrOutput.Add(itemdetail);
                    }
                    else
                    {
                        itemdetail = GetFileItemDetailsFileInfo(strItem);
                        arrOutput.Add(itemdetail);
                    }
                }
                else
                {
                    return 0;
                }
            }
            // A full batch returns at once, leaving the input cursor where it is for the next
            // call.
            if (nLstCount >= nSetMaxSize) // SETSIZE is full
            {
                return nLstCount;
            }


            // Finishes the folder left open by the previous call before a new one is taken from
            // the queue, so no entries are skipped.
            while (nLstCount < nSetMaxSize && GetNextItem(ref itemdetail) == 1)
            {
                if (!App.GetstopFT(itansferindex))
                {
                    arrOutput.Add(itemdetail);
                    nLstCount++;
                }
                else
                {
                    return 0;
                }
            }
            if (nLstCount >= nSetMaxSize) // SETSIZE is full
            {
                return nLstCount;
            }

            // Each dequeued folder is opened and read until the batch fills; if it is not
            // finished, its handle stays open for the next call to continue.
            while (nLstCount < nSetMaxSize && m_folder_queue.get(ref strItem) == 1)
            {
                if (!App.GetstopFT(itansferindex))
                {
                    if (GetFirstItem(strItem, ref itemdetail) == 1)
                    {
                        arrOutput.Add(itemdetail);
                        nLstCount++;

                        //Retrieving for current folder
                        while (nLstCount < nSetMaxSize && GetNextItem(ref itemdetail) == 1)
                        {
                            arrOutput.Add(itemdetail);
                            nLstCount++;
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }
            return nLstCount;
        }

        #region 20 Sept 2014[Utility Functions]
        /// <summary>
        /// Builds a folder record: trailing backslash, size 0, date "0" and type 1. Any exception
        /// is logged and the record is returned as far as it was filled.
        /// </summary>
        private TransferFileDetails GetFolderItemDetails(string FolderPath)
        {
            TransferFileDetails sFileInfoDetail = new TransferFileDetails();
            try
            {
                if (!FolderPath.EndsWith(@"\"))
                {
                    FolderPath += @"\";
                }
                sFileInfoDetail.filepath = FolderPath;
                sFileInfoDetail.size = 0;
                sFileInfoDetail.lmd = "0";
                sFileInfoDetail.type = 1;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFolderItemDetails : " + ex.ToString());
            }
            return sFileInfoDetail;

        }
        /// <summary>
        /// Looks up a single path through LongFilePathHandler and copies path, size, date and type
        /// from its result. On failure or exception it logs and returns an empty record, which
        /// callers still add to their output.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsFileInfo(string strFilePath)
        {
            TransferFileDetails sFileInfoDetail = new TransferFileDetails();
            string strErrorMessage = string.Empty;
            try
            {
                ExtendedFileInfo sExtendedInfo;


                if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(strFilePath, out sExtendedInfo, out strErrorMessage))
                {
                    sFileInfoDetail.filepath = sExtendedInfo.FilePath;
                    sFileInfoDetail.size = sExtendedInfo.Size;
                    sFileInfoDetail.lmd = sExtendedInfo.LastWriteTime;
                    sFileInfoDetail.type = sExtendedInfo.Type;
                }
                else
                {
                    RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo:error message:" + strErrorMessage);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFileItemDetailsFileInfo : " + ex.ToString());
            }
            return sFileInfoDetail;
        }
        /// <summary>
        /// Builds a file record from find data already read, using the same size and date
        /// arithmetic as GetFilesAndFolderEnum, so no second query of the file is needed.
        /// </summary>
        private TransferFileDetails GetFileItemDetailsWin32(Win32API.DirEnumerator.WIN32_FIND_DATA Win32FileItem, string FilePath)
        {
            TransferFileDetails sFileInfoDetail = new TransferFileDetails();
            try
            {
                sFileInfoDetail.filepath = FilePath;


                long fileSize = Win32FileItem.nFileSizeLow;
                // A negative low half is moved into the unsigned range before the high half is
                // added, as in GetFilesAndFolderEnum.
                if (Win32FileItem.nFileSizeLow < 0)
                {
                    fileSize = fileSize + 4294967296;
                }                
                if (Win32FileItem.nFileSizeHigh > 0)
                {
                    fileSize = fileSize + (Win32FileItem.nFileSizeHigh * 4294967296);
                }
                sFileInfoDetail.size = fileSize;                
                // Joins the FILETIME halves, with the uint cast keeping the low half unsigned, and
                // writes local time as "MM/dd/yyyy HH:mm:ss".
                long highDateTim = Win32FileItem.ftLastWriteTime.dwHighDateTime;
                highDateTim = highDateTim << 32;
                sFileInfoDetail.lmd = DateTime.FromFileTime(highDateTim + (uint)Win32FileItem.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                sFileInfoDetail.type = 0;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetFileItemDetailsWin32 : " + ex.ToString());
            }
            return sFileInfoDetail;
        }
        #endregion

        #endregion

    }
}
