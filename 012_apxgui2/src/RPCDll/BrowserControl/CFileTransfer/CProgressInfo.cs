// Totals of one viewer-to-host transfer (file count and bytes), filled while the input list is enumerated
internal class CProgressInfo
{
    private long m_total_no_files; // Count of total no of files
    private long m_total_size; // Total size of the operation

    public void inc_total_files(long lFileCount = 1) { m_total_no_files += lFileCount; }
    public void add_to_total_size(long lSize) { m_total_size += lSize; }
    public long get_total_files() { return m_total_no_files; }
    public long get_total_size() { return m_total_size; }
}
