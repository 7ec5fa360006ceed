/*
 * Keeps an ordered list of path strings with a read cursor. add appends, get returns the item at
 * the cursor and moves the cursor on, goto_beginning rewinds the cursor, and clear_list empties
 * the list and resets the cursor. The path and mode fields are only stored by the methods shown.
 */
using System;
using System.Collections.Generic;

class CArchiveList
{
    private string m_strPath;
    private arcList_mode m_fmode;
    private bool m_bListUsed;
    private int m_nIndex;
    /// <summary>
    /// Public, so callers can change items directly without moving the cursor.
    /// </summary>
    public List<String> m_strList = new List<String>();
    public CArchiveList()
    {
        m_strPath = String.Empty; m_fmode = arcList_mode.arc_none; m_bListUsed = true; m_nIndex = 0;
        m_strList = new List<string>();
    }
    public CArchiveList(string strPath, arcList_mode fmode)
    {
        m_strPath = strPath; m_fmode = fmode; m_bListUsed = true; m_nIndex = 0;
        m_strList = new List<string>();
    }

    public int add(string strItem)
    {
        if (m_bListUsed == true)
        {
            m_strList.Add(strItem);
        }
        return 1;
    }

    public int clear_list()
    {
        if (m_bListUsed == true)
        {
            if (m_strList.Count > 0)
            {
                m_strList.Clear(); m_nIndex = 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns 1 and advances the cursor while an item remains, otherwise 0 with strPath left as
    /// passed in; with two items, the third call returns 0.
    /// </summary>
    public int get(ref string strPath)
    {
        int nRet = 0;
        if (m_bListUsed == true)
        {
            if (m_nIndex < m_strList.Count)
            {
                strPath = m_strList[m_nIndex];
                m_nIndex++;
                nRet = 1;
            }
        }
        return nRet;
    }

    public int goto_beginning()
    {
        if (m_bListUsed == true)
        {
            m_nIndex = 0;
        }
        return 1;
    }
    public int SetPath(string strPath)
    {
        m_strPath = strPath;
        return 1;
    }
    public int set_mode(arcList_mode fmode)
    {
        m_fmode = fmode;
        return 1;
    }
}
