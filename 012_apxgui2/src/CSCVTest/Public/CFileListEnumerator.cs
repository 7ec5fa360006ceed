/*
 * Walks file system trees through the Win32 FindFirstFile and FindNextFile calls and returns
 * paths, or counts and sizes, in batches. A batch first drains a copy of the starting paths, then
 * continues the directory scan left open by the previous batch, then takes queued folders one at a
 * time and scans each. Every folder met along the way is queued, so the walk goes breadth-first
 * across calls. The open find handle, the current parent path and m_bNextItem are shared state:
 * GetFirstItem or GetFirstItemInfo must open a scan before GetNextItem or GetNextItemInfo can
 * continue it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Win32API;

class CFileListEnumerator
{
    /// <summary>
    /// Parent path with a trailing backslash, put in front of each returned name; empty when no
    /// scan is open.
    /// </summary>
    private string m_strParentPath;
    /// <summary>
    /// True while the scan opened by a GetFirst call may still have entries to return.
    /// </summary>
    private bool m_bNextItem;
    private CArchiveList m_filelst;
    /// <summary>
    /// Folders found but not yet scanned, read in the order they were added; nothing here rewinds
    /// its cursor, so each queued folder is taken once.
    /// </summary>
    private CArchiveList m_folder_queue;
    /// <summary>
    /// Handle of the open directory scan; -1 means that no scan is open.
    /// </summary>
    private IntPtr m_hFindFile;
    /// <summary>
    /// Find-data buffer reused by every scan step; the Info methods read sizes from it.
    /// </summary>
    private Win32API.DirEnumerator.WIN32_FIND_DATA m_lpFindFileData;
    /// <summary>
    /// Initialize Function for all constructors.
    /// </summary>
    private void Init()
    {
        m_hFindFile = new IntPtr(-1);
        m_lpFindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();
        m_strParentPath = String.Empty;
        m_bNextItem = false;
        m_folder_queue = new CArchiveList();
    }
    /// <summary>
    /// WIN32_FIND_DATA에 들어있는 파일 크기관련 멤버를 읽어서 실제 값을 산출함. 
    /// </summary>
    /// <param name="FindFileData"></param>
    /// <returns></returns>
    private long Calculate_FileSize(ref Win32API.DirEnumerator.WIN32_FIND_DATA FindFileData)
    {
        long nRet = 0;

        if (FindFileData.nFileSizeHigh == 0)
        {
            nRet = FindFileData.nFileSizeLow;
        }
        else
        {
            // Joins the two 32-bit halves: a high part of 1 and a low part of 5 give 2^32 + 5 =
            // 4294967301.
            nRet = ((long)FindFileData.nFileSizeHigh << 32) | (FindFileData.nFileSizeLow);
        }
        
        return nRet;
    }
    /// <summary>
    /// Returns true for the "." and ".." entries so that the scans skip them.
    /// </summary>
    private bool BasicFilter(string strItem)
    {
        bool nRet = false;
        //1. "." directory filtering
        if (strItem == ".") { nRet = true; }

        //2. ".." directory filtering
        if (strItem == "..") { nRet = true; }

        return nRet;
    }

    /// <summary>
    /// Sizes one existing file through its own find handle, which is closed before returning; a
    /// missing path or a directory gives 0.
    /// </summary>
    private long GetFileSize(string strFilePath)
    {
        long nRet = 0;
        if (File.Exists(strFilePath) == true)
        {
            IntPtr hFindFile = new IntPtr(-1);
            Win32API.DirEnumerator.WIN32_FIND_DATA FindFileData = new Win32API.DirEnumerator.WIN32_FIND_DATA();
            hFindFile = Win32API.DirEnumerator.FindFirstFile(strFilePath, ref FindFileData);
            if (hFindFile != (IntPtr)(-1))
            {
                nRet = Calculate_FileSize(ref FindFileData);
                if (Win32API.DirEnumerator.FindClose(hFindFile) == true)
                {
                    hFindFile = new IntPtr(-1);
                }
            } 
        }
        return nRet;
    }
    public CFileListEnumerator(ref CArchiveList arcLst)
    {
        Init();
        Init_input_list(ref arcLst);
    }
    public CFileListEnumerator()
    {
        Init();
        m_filelst = new CArchiveList();
    }
    ~CFileListEnumerator()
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
    /// Copies the caller's list from its current cursor, so items it has already read are not
    /// copied, then rewinds it so the caller can read it again.
    /// </summary>
    public void Init_input_list(ref CArchiveList arcLst)
    {
        m_filelst = new CArchiveList();
        String strCurPath = String.Empty;

        while (arcLst.get(ref strCurPath) == 1)
        {
            m_filelst.add(strCurPath);
        }

        arcLst.goto_beginning();
    }
    
    /// <summary>
    /// GetFirstItem function returns the first item only,.
    /// </summary>
    /// <param name="strParentPath"></param>
    /// <param name="strFirstIem"></param>
    /// <returns></returns>
    public int GetFirstItem(string strParentPath, ref string strFirstIem)
    {
        int nRet = 1; //success.
        // Adds the trailing backslash that the search pattern and the returned paths rely on;
        // Last() throws on an empty string.
        if(strParentPath.Last() != '\\')
        {
            strParentPath = strParentPath + "\\";
        }
        if (Directory.Exists(strParentPath) == true)
        {
            m_strParentPath = strParentPath;
            strParentPath = strParentPath + "*.*";
            m_hFindFile = Win32API.DirEnumerator.FindFirstFile(strParentPath, ref m_lpFindFileData);

            if (m_hFindFile != (IntPtr)(-1))
            {
                bool bIterationFlag = false;
                bool bFirstEntry = true; // FindFirstFile already read the first entry (a drive root has no "." before it)
                
                while (bIterationFlag == false)
                {
                    // The first pass uses the entry that FindFirstFile already filled in; later
                    // passes fetch the next entry.
                    if (bFirstEntry || Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData) == true)
                    {
                        bFirstEntry = false;
                        if (BasicFilter(m_lpFindFileData.cFileName) == false)
                        {
                            // Returns the first entry other than . and ..; a folder is also queued
                            // so its contents are walked later.
                            strFirstIem = m_strParentPath + m_lpFindFileData.cFileName;
                            bIterationFlag = true;
                            if (Directory.Exists(strFirstIem) == true)
                            {
                                m_folder_queue.add(strFirstIem);
                            }
                        }
                    }
                    else
                    {
                        nRet = 0;// Fail to find item, Blank folder.
                        // The handle is closed when the scan finds nothing, so later GetNextItem
                        // calls return 0.
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true)
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                        break;
                    }
                }
            }
            else
            {
                nRet = 0;
            }
        }
        else
        {
            nRet = 0;
        }
        // On success GetNextItem may continue this scan; on any failure the enumerator is reset to
        // having no scan open.
        if (nRet == 1)
        {
            m_bNextItem = true;
        }
        else
        { 
            m_bNextItem = false;
            m_strParentPath = String.Empty;
        }
        
        return nRet;
    }
    
    /// <summary>
    /// GetNextItem function returns the item even though the item does not exist.
    /// </summary>
    /// <param name="strNextItem"></param>
    /// <returns></returns>
    public int GetNextItem(ref string strNextItem)
    {
        int nRet = 1; //success.
        strNextItem = String.Empty;
        if (m_bNextItem == true)
        {
            if (m_hFindFile != (IntPtr)(-1))
            {
                bool bIterationFlag = false;
                
                while (bIterationFlag == false)
                {
                    if (Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData) == true)
                    {
                        // continue fetches the next entry without returning anything.
                        if (BasicFilter(m_lpFindFileData.cFileName) == true) { continue; }
                        strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                        bIterationFlag = true;
                        if (Directory.Exists(strNextItem) == true)
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }
                    else
                    {
                        nRet = 0;
                        m_bNextItem = false;
                        m_strParentPath = String.Empty;
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true)
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                        break;
                    }
                }
            }
            else
            { 
                nRet = 0; 
            }
        }
        else
        { 
            nRet = 0; 
        }
        return nRet;
    }
    /// <summary>
    /// To speed up getting item.
    /// </summary>
    /// <param name="arrOutput"></param>
    /// <param name="nSetMaxSize"></param>
    /// <returns></returns>
    public int GetNextSet(ref List<string> arrOutput, int nSetMaxSize = 100)
    {
        // nRet counts the items added; arrOutput is appended to and never cleared here.
        int nRet = 0;
        string strFromFile = String.Empty; string strFromFolder = String.Empty;
        //Retrieve items
        while(nRet < nSetMaxSize)
        {
            if(m_filelst.get(ref strFromFile) == 1)
            {
                arrOutput.Add(strFromFile);
                nRet++;
                if (Directory.Exists(strFromFile) == true)
                {
                    m_folder_queue.add(strFromFile);
                }
            }
            else { break; }
        }
        // Continues a scan left open by an earlier call. With a limit of 3 and a start list
        // holding only folder C:\a, whose entries come back as x, y, z, the first loop returns
        // C:\a and queues it, this loop finds no open scan, and the next loop opens C:\a and
        // returns x and y. z stays in the open scan and comes out here on the next call.
        while (nRet < nSetMaxSize)
        {
            if (GetNextItem(ref strFromFolder) == 1)
            {
                arrOutput.Add(strFromFolder);
                nRet++;
            }
            else
            {
                break;
            }
        }
        
        // Retrieve child items
        while(nRet < nSetMaxSize && m_folder_queue.get(ref strFromFile) == 1)
        {
            if (GetFirstItem(strFromFile, ref strFromFolder) == 1)
            {
                arrOutput.Add(strFromFolder);
                nRet++;
                // Stopping at the limit leaves the handle open for the next call's second loop.
                while (nRet < nSetMaxSize && GetNextItem(ref strFromFolder) == 1)
                {
                    arrOutput.Add(strFromFolder);
                    nRet++;
                }
            }
        }
        return nRet;
    }
    /// <summary>
    /// Walks the same way as GetFirstItem but reports the first entry's size instead of its path,
    /// read from that entry's find data, folders included.
    /// </summary>
    public int GetFirstItemInfo(string strParentPath, ref long lFileSize)
    {
        int nRet = 1; //success.
        string strItem = String.Empty;
        lFileSize = 0;
        if (strParentPath.Last() != '\\')
        {
            strParentPath = strParentPath + "\\";
        }
        if (Directory.Exists(strParentPath) == true)
        {
            m_strParentPath = strParentPath;
            strParentPath = strParentPath + "*.*";
            m_hFindFile = Win32API.DirEnumerator.FindFirstFile(strParentPath, ref m_lpFindFileData);

            if (m_hFindFile != (IntPtr)(-1))
            {
                bool bIterationFlag = false;
                bool bFirstEntry = true; // FindFirstFile already read the first entry (a drive root has no "." before it)
                while (bIterationFlag == false)
                {
                    if (bFirstEntry || Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData) == true)
                    {
                        bFirstEntry = false;
                        if (BasicFilter(m_lpFindFileData.cFileName) == false)
                        {
                            strItem = m_strParentPath + m_lpFindFileData.cFileName;
                            lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                            bIterationFlag = true;
                            if (Directory.Exists(strItem) == true) { m_folder_queue.add(strItem); }
                        }
                    }
                    else
                    {
                        nRet = 0;
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true){ m_hFindFile = new IntPtr(-1);}
                        break;
                    }
                }
            }
            else { nRet = 0;}
        }
        else { nRet = 0; }

        if(nRet == 1)
        {
            m_bNextItem = true;
        }
        else
        {
            m_bNextItem = false;
            m_strParentPath = String.Empty;
        }
        return nRet;
    }
    /// <summary>
    /// Size version of GetNextItem; lFileSize is 0 whenever 0 is returned.
    /// </summary>
    public int GetNextItemInfo(ref long lFileSize)
    {
        int nRet = 1; //success.
        string strNextItem = String.Empty;
        lFileSize = 0;
        
        if (m_bNextItem == true)
        {
            if (m_hFindFile != (IntPtr)(-1))
            {
                bool bIterationFlag = false;
                while (bIterationFlag == false)
                {
                    if (Win32API.DirEnumerator.FindNextFile(m_hFindFile, ref m_lpFindFileData) == true)
                    {
                        if (BasicFilter(m_lpFindFileData.cFileName) == true) { continue; }
                        strNextItem = m_strParentPath + m_lpFindFileData.cFileName;
                        lFileSize = Calculate_FileSize(ref m_lpFindFileData);
                        bIterationFlag = true;
                        if (Directory.Exists(strNextItem) == true)
                        {
                            m_folder_queue.add(strNextItem);
                        }
                    }
                    else
                    {
                        nRet = 0;
                        m_bNextItem = false;
                        m_strParentPath = String.Empty;
                        if (Win32API.DirEnumerator.FindClose(m_hFindFile) == true)
                        {
                            m_hFindFile = new IntPtr(-1);
                        }
                        break;
                    }
                }
            }
            else { nRet = 0;}
        }
        else { nRet = 0;}
        return nRet;
    }
    /// <summary>
    /// Counts entries and sums their sizes in the same three stages as GetNextSet, without building
    /// a path list; lFileCount always equals the return value.
    /// </summary>
    public int GetNextSetInfo(ref long lFileCount, ref long lSetSize, int nSetMaxSize = 1000)
    {
        int nRet = 0;
        
        string strFromFile = String.Empty; string strFromFolder = String.Empty;
        lFileCount = 0; lSetSize = 0; long lTempFileSize = 0;
        
        //Retrieve items
        while (nRet < nSetMaxSize)
        {
            if (m_filelst.get(ref strFromFile) == 1)
            {
                ++nRet;
                // Starting-list folders count as entries but are only queued; files are sized
                // through a separate find, and a missing path still counts but adds 0.
                if (Directory.Exists(strFromFile) == true)
                {
                    m_folder_queue.add(strFromFile);
                }
                else
                {
                    lTempFileSize = GetFileSize(strFromFile);
                    lSetSize += lTempFileSize;
                }
            }
            else { break; }
        }
        // Returning at the limit leaves the open scan and the folder queue for the next call.
        if (nRet >= nSetMaxSize)
        {
            lFileCount = nRet;
            return nRet;
        }
        while (nRet < nSetMaxSize)
        {
            if (GetNextItemInfo(ref lTempFileSize) == 1)
            {
                lSetSize += lTempFileSize;
                nRet++;
            }
            else
            {
                break;
            }
        }
        if (nRet >= nSetMaxSize)
        {
            lFileCount = nRet;
            return nRet;
        }
        // Retrieve child items
        while (nRet < nSetMaxSize && m_folder_queue.get(ref strFromFile) == 1)
        {
            if (GetFirstItemInfo(strFromFile, ref lTempFileSize) == 1)
            {
                lSetSize += lTempFileSize;
                ++nRet;
                while (nRet < nSetMaxSize && GetNextItemInfo(ref lTempFileSize) == 1)
                {
                    lSetSize += lTempFileSize;
                    nRet++;
                }
            }
        }
        lFileCount = nRet;
        return nRet;
    }
}
