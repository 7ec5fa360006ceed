/*
 * Keeps an ordered list of strings that callers fill with add and read back one at a time with
 * get. A shared cursor records the next item to return; goto_beginning rewinds it and clear_list
 * empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalleRix.CommonClasses
{
    enum arcList_mode {
      arc_none = 0,
      arc_read = 1,
      arc_write = 2 };
  public class CArchiveList
  {
    public List<string> m_strList = new List<string>();
    private string m_strPath;
    private bool m_bListUsed;
    private int m_nIndex;
    public CArchiveList()
    {
      m_strPath = string.Empty;
      m_bListUsed = true;
      m_nIndex = 0;
      m_strList = new List<string>();
    }
    public int add(string strItem) {
      if (m_bListUsed)
      {
        m_strList.Add(strItem);
      }
      return 1;
  }

    public int clear_list()
    {
      if (m_bListUsed)
      {
        if (m_strList.Count > 0)
        {
          m_strList.Clear();
          // Without this reset, get would skip the first items added after the clear.
          m_nIndex = 0;
        }
      }
      return 1;
    }
    /// <summary>
    /// Returns 1 and the item at the cursor through strPath, then advances the cursor. Once every
    /// item has been read, it returns 0 and leaves strPath unchanged.
    /// </summary>
    public int get(ref string strPath)
    {
      int nRetval = 0;
      if (m_bListUsed)
      {
        if (m_nIndex < m_strList.Count)
        {
          strPath = m_strList[m_nIndex];
          m_nIndex++;
          nRetval = 1;
        }
      }
      return nRetval;
    }

    public int goto_beginning()
    {
      if (m_bListUsed)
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
}
}
