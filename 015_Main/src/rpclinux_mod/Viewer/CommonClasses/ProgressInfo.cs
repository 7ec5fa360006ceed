namespace ZalleRix.CommonClasses
{
    // Class to hold the progress information
    public class ProgressInfo
    {
        
        private long m_total_no_files; // Count of total no of files
        private long m_no_of_files_complete; // No of files completed
        private long m_total_size; // Total size of the operation
        private long m_completed_size; // Size that is completed so far
        private long m_cur_file_completed_size1; // Size that is completed so far, for the file in progress part1
        private long m_cur_file_completed_size2; // Size that is completed so far, for the file in progress part2
        private string m_strCurrentPath1; // Path of the file in progress
        private string m_strCurrentPath2; // Path of the file in progress

        public ProgressInfo():base()
        {
            SetNull();
        }

        private void SetNull()
        {
            m_total_no_files = 0;
            m_no_of_files_complete = 0;
            m_total_size = 0;
            m_completed_size = 0;
            m_cur_file_completed_size1 = 0;
            m_cur_file_completed_size2 = 0;
            m_strCurrentPath1 = string.Empty;
            m_strCurrentPath2 = string.Empty;
        }

        public void add_to_total_size(long lSize) { m_total_size += lSize; }

        /// <summary>
        /// Use either this or the current-file counters followed by a fold for the same bytes;
        /// doing both counts them twice.
        /// </summary>
        public void add_to_completed_size(long lSize) { m_completed_size += lSize; }

        public void add_to_cur_file1_size(long lSize) { m_cur_file_completed_size1 += lSize; }

        public void add_to_cur_file2_size(long lSize) { m_cur_file_completed_size2 += lSize; }

        /// <summary>
        /// Moves the file's partial count into the overall total and zeroes it, so those bytes are
        /// not counted twice. For example, completed 500 and part1 200 become completed 700 and
        /// part1 0.
        /// </summary>
        public void add_cur_file1_size_to_completed_size()
        {
            m_completed_size += m_cur_file_completed_size1;
            m_cur_file_completed_size1 = 0;
        }

        public void add_cur_file2_size_to_completed_size()
        {
            m_completed_size += m_cur_file_completed_size2;
            m_cur_file_completed_size2 = 0;
        }

        public long get_total_files() { return m_total_no_files; }

        public long get_total_size() { return m_total_size; }

        public void inc_completed_files(long lFileCount = 1) { m_no_of_files_complete += lFileCount; }

        /// <summary>
        /// Overwrites rather than adds. The default 0 discards partial progress without moving it
        /// into the completed size.
        /// </summary>
        public void set_cur_file1_size(long lSize = 0) { m_cur_file_completed_size1 = lSize; }

        public void set_cur_file2_size(long lSize = 0) { m_cur_file_completed_size2 = lSize; }

        public void set_cur_file1_path(string strPath) { m_strCurrentPath1 = strPath; }

        public void set_cur_file2_path(string strPath) { m_strCurrentPath2 = strPath; }

        public void inc_total_files(long lFileCount = 1) { m_total_no_files += lFileCount; }

    }
}
