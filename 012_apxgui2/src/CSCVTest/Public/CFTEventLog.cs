/*
 * Collects event strings under a lock and lets one consumer poll for them. Add appends an item and
 * sets the flag, Wait_for_event sleeps in 2-second steps until the flag is set, and GetEventList
 * moves all pending items out and clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

class CFTEventLog
{
    private bool m_bevent_flag;
    private List<string> m_strList;
    private readonly object m_lock = new object();

    public CFTEventLog()
    {
        m_bevent_flag = false;
        m_strList = new List<string>();
    }
    ~CFTEventLog()
    {
        if(m_strList != null)
        {
            m_strList.Clear();
            m_strList = null;
        }
    }

    public void Add(string strItem)
    {
        lock (m_lock)
        {
            m_strList.Add(strItem);
            m_bevent_flag = true;
        }
    }
    /// <summary>
    /// Blocks the caller with no timeout and returns true only after the flag is set, up to about
    /// two seconds after an Add.
    /// </summary>
    public bool Wait_for_event()
    {
        while(m_bevent_flag == false)
        {
            Thread.Sleep(2000);
        }
        return true;
    }

    /// <summary>
    /// Returns 1 when items were moved and -1 when none were pending; the output list is cleared
    /// first, so it ends empty on -1.
    /// </summary>
    public int GetEventList(ref List<string> evtOutLst)
    {
        int nRet = 1;
        evtOutLst.Clear(); 

        lock (m_lock)
        {
        if (m_strList != null)
        {
            if (m_strList.Count() > 0)
            {
                foreach(string strExtItem in m_strList)
                {
                    evtOutLst.Add(strExtItem);
                }
                m_strList.Clear();
            }
            else
            {
                nRet = -1;
            }
        }
        else
        {
            nRet = -1;
        }

        // The flag is cleared even when nothing was pending, so the next Wait_for_event waits for
        // a new Add.
        m_bevent_flag = false;
        }

        return nRet;
    }
}
