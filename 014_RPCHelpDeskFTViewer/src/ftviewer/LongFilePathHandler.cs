using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization; // Added for InvariantCulture
using System.Threading.Tasks;

namespace ObbeZa
{
    /// <summary>
    /// Static wrappers over kernel32 file calls that accept paths beyond the classic length limit
    /// and UNC paths. Most methods share one normalization: a path not already starting with \\?\
    /// gets a prefix. "C:\a\b.txt" becomes "\\?\C:\a\b.txt". "\\srv\share\b.txt" becomes
    /// "\\?\UNC\srv\share\b.txt", since Substring(1) drops one of the two leading backslashes. With
    /// the prefix Windows skips its own path normalization, so inputs must be absolute, use
    /// backslashes and contain no "." or ".." segments. Methods report failure through their return
    /// value and errorMessage rather than throwing, and most also log through RPCFTLog.
    /// </summary>
    internal class LongFilePathHandler
    {
        /// <summary>
        /// SetLastError = true on these imports is what lets Marshal.GetLastWin32Error return the
        /// failing call's own code. The code must be read before any other such call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetFileInformationByHandle(
            IntPtr hFile,
            out BY_HANDLE_FILE_INFORMATION lpFileInformation);


        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetFileAttributesW(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateDirectoryW(string lpPathName, IntPtr lpSecurityAttributes);
        /// <summary>
        /// This overload takes IntPtr for the creation and access times, so IntPtr.Zero passes NULL
        /// and those times stay unchanged.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetFileTime(
                   IntPtr hFile,
                   IntPtr lpCreationTime,
                   IntPtr lpLastAccessTime,
                   ref FILETIME lpLastWriteTime);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetFileAttributesW(
            string lpFileName,
            uint dwFileAttributes);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DeleteFileW(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileW(
            string lpExistingFileName,
            string lpNewFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CopyFileW(
            string lpExistingFileName,
            string lpNewFileName,
            bool bFailIfExists);

        /// <summary>
        /// This overload passes all three times by reference and is used whenever any time is
        /// supplied.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetFileTime(
            IntPtr hFile,
            ref FILETIME lpCreationTime,
            ref FILETIME lpLastAccessTime,
            ref FILETIME lpLastWriteTime);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool RemoveDirectoryW(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FlushFileBuffers(IntPtr hFile);

        /// <summary>
        /// These values mirror the Win32 header constants and go straight into the calls; changing
        /// one changes the native request.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint GENERIC_WRITE = 0x40000000;




        /// <summary>Retrieves detailed information about a file or directory using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths.</summary>
        /// <param name="filePath">The full path to the file or directory. Can be a regular path (e.g., "C:\folder\file.txt"), a UNC path.</param>
        /// <param name="details">Extended file information containing file size, timestamps (LMD, creation, last access), attributes, and type (file/directory).</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including file paths and error codes.</param>
        /// <returns>True if file information is retrieved successfully; false if the file doesn't exist, requires absolute paths, or an error occurs.</returns>
        public static bool GetLongFileItemDetailsFileInfo(string filePath, out ExtendedFileInfo details, out string errorMessage)
        {
            // A null filePath throws in StartsWith, and the catch below turns that into a false
            // return. This method does not log; errors reach the caller only through errorMessage.
            details = null;
            errorMessage = string.Empty;

            try
            {
                // Normalize path: prepend \\?\ for long paths or UNC paths
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                // The limit is checked after the prefix is added, so the prefix counts. A
                // 32,764-character local path becomes 32,768 characters and is rejected.
                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    return false;
                }

                // Extract file/folder name from original filePath
                string fileOrFolderNameOnly = Path.GetFileName(filePath);

                // Use FileInfo for paths ≤ 248 characters (optimized path)
                if (normalizedPath.Length <= 248 && !normalizedPath.StartsWith(@"\\"))
                {
                    try
                    {
                        var fileInfo = new FileInfo(normalizedPath);
                        if (fileInfo.Exists)
                        {
                            bool isDirectory = fileInfo.Attributes.HasFlag(FileAttributes.Directory);
                            details = new ExtendedFileInfo
                            {
                                FilePath = filePath,
                                LongFilePath = normalizedPath,
                                FileName = fileOrFolderNameOnly,
                                Size = fileInfo.Length,
                                LastWriteTime = fileInfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                Type = isDirectory ? 1 : 0,
                                CreationTime = fileInfo.CreationTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                LastAccessTime = fileInfo.LastAccessTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                                FileAttributes = (uint)fileInfo.Attributes,
                                IsDirectory = isDirectory
                            };
                            return true;
                        }
                    }
                    catch (PathTooLongException) { } // Fall through to Win32 API
                }

                // Win32 API for long paths or UNC paths
                IntPtr handle = CreateFileW(
                    normalizedPath,
                    GENERIC_READ,
                    FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_FLAG_BACKUP_SEMANTICS,
                    IntPtr.Zero);

                // CreateFileW signals failure with INVALID_HANDLE_VALUE (-1); zero is rejected as
                // well. FILE_FLAG_BACKUP_SEMANTICS is what lets this call open a directory, so one
                // call serves files and folders. Read and write sharing let it open files that
                // others already hold open for writing.
                if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CreateFileW failed with error code {error} for path: {normalizedPath}";
                    return false;
                }

                try
                {
                    if (!GetFileInformationByHandle(handle, out var fileInfo))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"GetFileInformationByHandle failed with error code {error} for path: {normalizedPath}";
                        return false;
                    }

                    // Each FILETIME's two halves are joined into one 64-bit count of UTC ticks and
                    // shown in local time. The fixed format with invariant culture always gives
                    // '/' and ':' separators. This is the shape CreateEmptyFileWithLmd parses
                    // back.
                    DateTime lastWriteTime = DateTime.FromFileTimeUtc(((long)fileInfo.ftLastWriteTime.dwHighDateTime << 32) + fileInfo.ftLastWriteTime.dwLowDateTime).ToLocalTime();
                    DateTime creationTime = DateTime.FromFileTimeUtc(((long)fileInfo.ftCreationTime.dwHighDateTime << 32) + fileInfo.ftCreationTime.dwLowDateTime).ToLocalTime();
                    DateTime lastAccessTime = DateTime.FromFileTimeUtc(((long)fileInfo.ftLastAccessTime.dwHighDateTime << 32) + fileInfo.ftLastAccessTime.dwLowDateTime).ToLocalTime();
                    // The directory bit drives both Type (1 directory, 0 file) and IsDirectory.
                    // Size joins its halves the same way: high 1 and low 5 give 4294967301.
                    bool isDirectory = (fileInfo.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0;

                    // Create details object with original filePath and extracted fileOrFolderNameOnly
                    details = new ExtendedFileInfo
                    {
                        FilePath = filePath,
                        LongFilePath = normalizedPath,
                        FileName = fileOrFolderNameOnly,
                        Size = ((long)fileInfo.nFileSizeHigh << 32) | fileInfo.nFileSizeLow,
                        LastWriteTime = lastWriteTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        Type = isDirectory ? 1 : 0,
                        CreationTime = creationTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        LastAccessTime = lastAccessTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        FileAttributes = fileInfo.dwFileAttributes,
                        IsDirectory = isDirectory
                    };
                    return true;
                }
                finally
                {
                    // Once the handle is open it is closed on every path, including the early
                    // false return.
                    CloseHandle(handle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetLongFileItemDetailsFileInfo: {ex}";
                return false;
            }
        }



        /// <summary>
        /// Returns the full paths of plain files directly in directoryPath. Each name must contain
        /// one of the two log-file stems (ordinal, case-sensitive) and have a .txt extension in any
        /// case. Subdirectories are not searched. Every failure is logged, and the list collected
        /// so far is returned, never null.
        /// </summary>
        public static List<string> GetFilteredFiles(string directoryPath)
        {
            List<string> result = new List<string>();
            string errorMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(directoryPath))
                {
                    RPCFTLog.WriteLogFile("E @ GetFilteredFiles: Directory path is null or empty");
                    return result;
                }

                // Normalize directory path
                string normalizedPath = directoryPath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }
                if (!normalizedPath.EndsWith(@"\"))
                {
                    normalizedPath += @"\";
                }

                // List all files and directories
                IntPtr findHandle = FindFirstFileW(normalizedPath + @"*.*", out WIN32_FIND_DATA findData);
                // "*.*" matches every entry, including names without a dot.
                if (findHandle == IntPtr.Zero || findHandle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"FindFirstFileW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilteredFiles: " + errorMessage);
                    return result;
                }

                try
                {
                    // A continue inside do/while goes to the while condition, so skipping "." and
                    // ".." still advances the enumeration.
                    do
                    {
                        // Skip . and .. entries
                        if (findData.cFileName == "." || findData.cFileName == "..")
                            continue;
                        // The path is built from the caller's directoryPath, not the prefixed one,
                        // so returned paths keep the caller's form. GetLongFileItemDetailsFileInfo
                        // adds the prefix itself.
                        string filePath = directoryPath.TrimEnd('\\') + "\\" + findData.cFileName; // Use original path for GetFileDetails

                        // Get file details
                        if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(filePath, out var details, out errorMessage))
                        {
                            // Check if it's a file (not directory) and has .txt extension
                            if (details.Type == 0 &&
                                (details.FileName.Contains("RPCFTlogfile_" )|| details.FileName.Contains("RPCFTPrinterlogfile_")) && 
                                Path.GetExtension(details.FileName).Equals(".txt", StringComparison.OrdinalIgnoreCase))
                            {
                                result.Add(details.FilePath);
                                
                            }
                        }
                        else
                        {
                            // A failed entry is logged and skipped, and enumeration continues.
                            RPCFTLog.WriteLogFile($"E @ GetFilteredFiles: Failed to get details for {filePath}: {errorMessage}");
                        }
                    } while (FindNextFileW(findHandle, out findData));
                }
                finally
                {
                    FindClose(findHandle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetFilteredFiles: {ex}";
                RPCFTLog.WriteLogFile("E @ GetFilteredFiles: " + ex.ToString());
            }

            return result;
        }
        /// <summary>Determines whether a path exists and whether it is a file or a directory, using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths</summary>
        /// <param name="filePath">The full path to the file or directory. Can be a regular path (e.g., "C:\folder\file.txt"), a UNC path
        /// Must be an absolute path; relative paths (e.g., "subfolder\file.txt") are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including file paths and error codes.</param>
        /// <returns>FileExists or DirectoryExists if the path exists; DoesNotExist if the attributes cannot be read; Error if the path is invalid or an error occurs.</returns>

        public static PathStatus LongPathFileStatus(string filePath, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    return PathStatus.Error;
                }

                // Normalize path: prepend \\?\ for long paths or UNC paths
                string normalizedPath = filePath;
                // Input that already starts with \\?\ passes through unchanged, so callers that
                // normalized first get no double prefix.
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    return PathStatus.Error;
                }

                // Use Win32 API for long paths or UNC paths
                uint attributes = GetFileAttributesW(normalizedPath);
                // Every GetFileAttributesW failure maps to DoesNotExist whatever its code, so
                // access denied reads the same as a missing path. The code appears only in
                // errorMessage. Error is kept for null or empty input, over-length paths and
                // exceptions.
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                    return PathStatus.DoesNotExist;
                }

                return (attributes & FILE_ATTRIBUTE_DIRECTORY) != 0 ? PathStatus.DirectoryExists : PathStatus.FileExists;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in LongPathFileExists: {ex}";
                RPCFTLog.WriteLogFile("E @ LongPathFileExists: " + ex.ToString());
                return PathStatus.Error;
            }
        }

        /// <summary>Creates an empty file of size 0 at the specified path and sets its LMD timestamp using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters).</summary>
        /// <param name="filePath">The full path to the file to be created. Can be a regular path (e.g., "C:\folder\file.txt") or a UNC path
        /// Must be absolute; relative paths are not supported.</param>
        /// <param name="lmdFileReceived">The timestamp to set as the file's LMD, in MM/dd/yyyy HH:mm:ss format (e.g., "06/02/2025 19:24:13").</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including file path and error code.</param>
        /// <returns>True if the file is created and timestamp set successfully; false if parent directories are missing or an error occurs.</returns>

        public static bool CreateEmptyFileWithLmd(string filePath, string lmdFileReceived, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Ensure parent directory exists
                string parentDir = GetLongPathDirectoryName(filePath, out errorMessage);
                // A null or empty parent, as for a name with no separator, skips directory
                // creation, and the create is attempted anyway.
                if (!string.IsNullOrEmpty(parentDir) && !CreateLongPathDirectories(parentDir, out errorMessage))
                {
                    RPCFTLog.WriteLogFile("E @ CreateEmptyFile: Failed to create parent directory: " + errorMessage);
                    return false;
                }

                // Normalize path: prepend \\?\ for long paths or UNC paths
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                // CREATE_ALWAYS truncates an existing file to zero length, so the result is empty
                // whether or not the file existed.
                IntPtr fileHandle = CreateFileW(
                    normalizedPath,
                    GENERIC_WRITE,
                    FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero,
                    CREATE_ALWAYS,
                    FILE_ATTRIBUTE_NORMAL,
                    IntPtr.Zero);

                if (fileHandle == IntPtr.Zero || fileHandle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CreateFileW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ CreateEmptyFile: " + errorMessage);
                    return false;
                }

                try
                {
                    DateTime lmdDateTime;
                    try
                    {
                        // Manual parse of "MM/dd/yyyy HH:mm:ss". Splitting on '/' gives month, day
                        // and "yyyy HH:mm:ss". That last part split on ' ' gives the year and
                        // "HH:mm:ss", and splitting on ':' gives hour, minute and second. A
                        // missing part, a non-number or an out-of-range value throws and falls to
                        // the catch.
                        string[] dateTimeParts = lmdFileReceived.Split('/');
                        string[] timeParts = dateTimeParts[2].Split(' ');
                        string[] subTime = timeParts[1].Split(':');
                        lmdDateTime = new DateTime(
                            int.Parse(timeParts[0]),
                            int.Parse(dateTimeParts[0]),
                            int.Parse(dateTimeParts[1]),
                            int.Parse(subTime[0]),
                            int.Parse(subTime[1]),
                            int.Parse(subTime[2]));
                    }
                    catch
                    {
                        // If this parse also throws, the outer catch returns false. By then the
                        // file has been created or truncated to zero bytes, and it stays behind.
                        lmdDateTime = DateTime.Parse(lmdFileReceived, CultureInfo.InvariantCulture);
                    }

                    // lmdDateTime has Unspecified kind, so ToFileTime treats it as local time and
                    // converts it to UTC. The 64-bit result is split into two 32-bit halves, low
                    // half first.
                    long fileTime = lmdDateTime.ToFileTime();
                    FILETIME lmd = new FILETIME
                    {
                        dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF),
                        dwHighDateTime = (uint)(fileTime >> 32)
                    };

                    // This overload passes NULL for the creation and last-access times, which
                    // SetFileTime leaves unchanged; only the last write time is set.
                    if (!SetFileTime(fileHandle, IntPtr.Zero, IntPtr.Zero, ref lmd))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"SetFileTime failed with error code {error} for path: {normalizedPath}";
                        RPCFTLog.WriteLogFile("E @ CreateEmptyFile: " + errorMessage);
                        return false;
                    }

                    return true;
                }
                finally
                {
                    CloseHandle(fileHandle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in CreateEmptyFileWithLmd: {ex}";
                RPCFTLog.WriteLogFile("E @ CreateEmptyFile: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Retrieves the directory path from a given path (file or directory) using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths.</summary>
        /// <param name="path">The full path to a file or directory (e.g., "C:\folder\file.txt" or "C:\folder"). Can be a regular path, a UNC path
        /// Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including path and error details.</param>
        /// <returns>The directory path, or null if the input is invalid or no valid parent directory exists.</returns>

        public static string GetLongPathDirectoryName(string path, out string errorMessage)
        {
            // Purely textual; nothing touches the disk. Both separators are accepted, and the
            // parent comes back in the same prefix form as the input.
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    errorMessage = "Path is null or empty";
                    return null;
                }

                string originalPath = path;
                bool isUnc = false;
                bool hasLongPrefix = false;

                // Normalize path: remove \\?\ or \\?\UNC\ prefix
                if (originalPath.StartsWith(@"\\?\"))
                {
                    // "\\?\UNC\srv\share\f.txt" is reduced to "\\srv\share\f.txt" for the split,
                    // and the prefix is put back below.
                    hasLongPrefix = true;
                    originalPath = originalPath.Substring(4); // Remove \\?\
                    if (originalPath.StartsWith(@"UNC\"))
                    {
                        isUnc = true;
                        originalPath = originalPath.Substring(4); // Remove UNC\
                        originalPath = @"\\" + originalPath; // Restore UNC prefix
                    }
                }

                // Remove trailing backslashes for directories
                originalPath = originalPath.TrimEnd('\\', '/');

                // Find last backslash/forward slash
                int lastSeparator = originalPath.LastIndexOfAny(new[] { '\\', '/' });
                // An index of -1 (no separator, as in "C:" or "f.txt") or 0 (only a leading
                // separator) gives null. "C:\f.txt" gives "C:" with no trailing backslash.
                if (lastSeparator <= 0)
                {
                    return null; // No parent directory (e.g., "C:" or "\\server\share")
                }

                string parentPath = originalPath.Substring(0, lastSeparator);

                // Restore prefixes
                if (hasLongPrefix)
                {
                    if (isUnc)
                    {
                        // A parent of "\\srv\share" becomes "\\?\UNC\srv\share".
                        parentPath = parentPath.StartsWith(@"\\") ? @"\\?\UNC" + parentPath.Substring(1) : @"\\?\UNC\" + parentPath;
                    }
                    else
                    {
                        parentPath = @"\\?\" + parentPath;
                    }
                }

                // Validate length
                if (parentPath.Length > 32767)
                {
                    errorMessage = $"Parent path length exceeds maximum allowed (32,767 characters): {parentPath.Length}";
                    return null;
                }

                return parentPath;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetLongPathDirectoryName: {ex}";
                return null;
            }
        }

        /// <summary>Retrieves the most immediate parent directory of a given path using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths.</summary>
        /// <param name="path">The full path to a file or directory (e.g., "C:\folder\subfolder\file.txt" or "\\server\share\folder"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including path details.</param>
        /// <returns>The most immediate parent directory path, or null if the input is invalid or no valid parent exists; returns null for root paths (e.g., "C:\" or "\\server\share\").</returns>


        public static string GetLongPathParentDirectoryName(string path, out string errorMessage)
        {
            // Also textual, and it has no catch of its own. Only backslashes count as separators.
            // Unprefixed paths of 248 characters or more gain the prefix, so the result can differ
            // in form from the input.
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(path))
            {
                errorMessage = "Path is null or empty";
                return null;
            }

            // Normalize: remove trailing backslashes
            string normalizedPath = path.TrimEnd('\\');

            // Detect UNC and long paths
            bool isUnc = normalizedPath.StartsWith(@"\\?\UNC\") || (normalizedPath.StartsWith(@"\\") && !normalizedPath.StartsWith(@"\\?\"));
            if (!normalizedPath.StartsWith(@"\\?\") && normalizedPath.Length >= 248)
            {
                normalizedPath = isUnc ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
            }

            // Find root end index
            int rootEndIndex = 0;
            if (normalizedPath.StartsWith(@"\\?\UNC\"))
            {
                rootEndIndex = 8; // After \\?\UNC\
            }
            else if (normalizedPath.StartsWith(@"\\?\"))
            {
                rootEndIndex = 4; // After \\?\
            }
            else if (isUnc)
            {
                // For plain UNC the root ends after "\\srv\", so "\\srv\share" gives null and
                // "\\srv\share\a" gives "\\srv\share".
                int uncShareEndIndex = normalizedPath.IndexOf('\\', 2);
                rootEndIndex = uncShareEndIndex >= 0 ? uncShareEndIndex + 1 : normalizedPath.Length;
            }
            else
            {
                // For "C:\a" the root ends after "C:\", at index 3.
                rootEndIndex = normalizedPath.IndexOf('\\') >= 0 ? normalizedPath.IndexOf('\\') + 1 : normalizedPath.Length;
            }

            // Find last backslash
            int lastBackslash = normalizedPath.LastIndexOf('\\');
            // "C:\a\b" gives "C:\a". "C:\a" gives null, since its only backslash sits at the root.
            // For prefixed paths the root is just the prefix: "\\?\C:\a" gives "\\?\C:", and only
            // "\\?\C:" gives null. "\\?\UNC\srv\share" gives "\\?\UNC\srv".
            if (lastBackslash <= rootEndIndex)
            {
                return null;
            }

            return normalizedPath.Substring(0, lastBackslash);
        }

        /// <summary>Creates a directory and all parent directories in the specified long path if they do not exist.
        /// Handles paths that exceed MAX_PATH (260 characters).</summary>
        /// <param name="directoryPath">The full path to the directory and its parents to create (e.g., "C:\folder\subfolder"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including directory path and error code.</param>
        /// <returns>True if all directories are created or already exist; false if an error occurs (e.g., invalid path, permission denied).</returns>

        public static bool CreateLongPathDirectories(string directoryPath, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                    return false;
                }

                // Normalize path
                string normalizedPath = directoryPath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                    return false;
                }

                if (App.TestingLogEnable) RPCFTLog.WriteLogFile($"CreateLongPathDirectories: normalised file path {normalizedPath}");

                // Collect paths to create
                List<string> pathsToCreate = new List<string>();
                // "C:\x\y" normalizes to "\\?\C:\x\y". Parents are taken until none is left,
                // collecting "\\?\C:\x\y" and "\\?\C:\x"; "\\?\C:" itself is never added.
                // Reversed, they are created outermost first, because CreateDirectoryW makes only
                // one level. For UNC input the share level "\\?\UNC\srv\share" is also in the
                // list.
                string currentPath = normalizedPath;
                while (!string.IsNullOrEmpty(currentPath))
                {
                    // errorMessage is overwritten on each pass, and the last call normally leaves
                    // it empty.
                    string parentPath = GetLongPathParentDirectoryName(currentPath, out errorMessage);
                    if (string.IsNullOrEmpty(parentPath))
                    {
                        break;
                    }
                    pathsToCreate.Add(currentPath);
                    currentPath = parentPath;
                    if (App.TestingLogEnable) RPCFTLog.WriteLogFile($"CreateLongPathDirectories: adding path {currentPath}");
                }
                pathsToCreate.Reverse(); // Create top-down

                // Create directories
                foreach (string path in pathsToCreate)
                {
                    // An existing directory is skipped, so repeated calls succeed; an existing
                    // file at any level fails. Directories made before a failure stay in place.
                    uint attributes = GetFileAttributesW(path);
                    if (attributes == INVALID_FILE_ATTRIBUTES)
                    {
                        if (!CreateDirectoryW(path, IntPtr.Zero))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"CreateDirectoryW failed with error code {error} for path: {path}";
                            RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                            return false;
                        }
                    }
                    else if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                    {
                        errorMessage = $"Path exists but is not a directory: {path}";
                        RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + errorMessage);
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in CreateLongPathDirectories: {ex}";
                RPCFTLog.WriteLogFile("E @ CreateLongPathDirectories: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Opens a file stream using long path support to handle paths exceeding MAX_PATH (260 characters).
        /// Provides access to file operations such as reading, writing, or truncating, with configurable sharing and mode.</summary>
        /// <param name="filePath">The full path to the file (e.g., "C:\folder\file.txt"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="mode">The file mode indicating how to open the file (e.g., Open, Create, Truncate). Truncate opens and clears existing content.</param>
        /// <param name="access">The file access mode (e.g., Read, Write, ReadWrite).</param>
        /// <param name="share">The file sharing mode (e.g., None, Read, Write).</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including file path and error code.</param>
        /// <returns>A FileStream object for file operations, or null if the file cannot be opened (e.g., invalid path, file already exists with CreateNew, permission denied).</returns>

        public static FileStream OpenFileStream(string filePath, FileMode mode, FileAccess access, FileShare share, out string errorMessage)
        {
            // The caller owns the returned stream. The SafeFileHandle owns the native handle, so
            // disposing the stream closes it.
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    RPCFTLog.WriteLogFile("E @ OpenFileStream: " + errorMessage);
                    return null;
                }

                // Normalize path
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ OpenFileStream: " + errorMessage);
                    return null;
                }

                // Map FileAccess to Win32 flags
                uint desiredAccess = 0;
                if ((access & FileAccess.Read) != 0)
                    desiredAccess |= GENERIC_READ;
                if ((access & FileAccess.Write) != 0)
                    desiredAccess |= GENERIC_WRITE;

                // Map FileShare to Win32 flags
                uint shareMode = 0;
                // FileShare.Delete and FileShare.Inheritable have no mapping here and are dropped.
                if ((share & FileShare.Read) != 0)
                    shareMode |= FILE_SHARE_READ;
                if ((share & FileShare.Write) != 0)
                    shareMode |= FILE_SHARE_WRITE;

                // Map FileMode to Win32 creation disposition
                uint creationDisposition = 0;
                // CreateNew fails if the file exists. OpenOrCreate and Append open the file or
                // create it. Create and Truncate both use CREATE_ALWAYS, which empties an existing
                // file and creates a missing one.
                switch (mode)
                {
                    case FileMode.CreateNew:
                        creationDisposition = 1; // CREATE_NEW
                        break;
                    case FileMode.Create:
                        creationDisposition = CREATE_ALWAYS;
                        break;
                    case FileMode.Open:
                        creationDisposition = OPEN_EXISTING;
                        break;
                    case FileMode.OpenOrCreate:
                        creationDisposition = 4; // OPEN_ALWAYS
                        break;
                    case FileMode.Truncate:
                        creationDisposition = CREATE_ALWAYS; // Truncates existing file
                        break;
                    case FileMode.Append:
                        creationDisposition = 4; // OPEN_ALWAYS (simulate append)
                        break;
                }

                // Open file handle
                IntPtr handle = CreateFileW(
                    normalizedPath,
                    desiredAccess,
                    shareMode,
                    IntPtr.Zero,
                    creationDisposition,
                    FILE_ATTRIBUTE_NORMAL,
                    IntPtr.Zero);

                if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"CreateFileW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ OpenFileStream: " + errorMessage);
                    return null;
                }

                // Wrap handle in SafeFileHandle and create FileStream
                var safeHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, true);
                // The handle is opened without FILE_FLAG_OVERLAPPED, which matches this
                // constructor's synchronous default. access must not ask for more than the rights
                // requested above.
                FileStream fileStream = new FileStream(safeHandle, access);
                // Append is emulated by one seek to the end after opening.
                if (mode == FileMode.Append)
                    fileStream.Seek(0, SeekOrigin.End);

                return fileStream;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in OpenFileStream: {ex}";
                RPCFTLog.WriteLogFile("E @ OpenFileStream: " + ex.ToString());
                return null;
            }
        }






        /// <summary>Sets the file attributes of a file to FILE_ATTRIBUTE_NORMAL, clearing other attributes like read-only or hidden.
        /// Supports long paths prefixed with \\?\ or UNC paths.</summary>
        /// <param name="filePath">The full path to the file (e.g., "C:\folder\file.txt"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including file path and error code.</param>
        /// <returns>True if the attributes are set successfully; false if an error occurs (e.g., invalid path, file not found, permission denied).</returns>
        public static bool SetFileAttributesNormal(string filePath, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                // Normalize path
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                // FILE_ATTRIBUTE_NORMAL is valid only on its own, so this replaces every
                // attribute, including read-only, hidden, system and archive.
                if (!SetFileAttributesW(normalizedPath, FILE_ATTRIBUTE_NORMAL))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"SetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ SetFileAttributesNormal: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Exception in SetFileAttributesNormal: " + ex.Message;
                RPCFTLog.WriteLogFile("E @ SetFileAttributesNormal: " + ex.ToString());
                return false;
            }
        }

        /// Deletes a file for a given path using long path support
        /// <param name="filePath">The path to the file to be deleted. Cannot be null, empty, or a directory.
        /// Can be a regular path (e.g., "C:\folder\file.txt") or a UNC path
        /// Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the deletion fails, including path if successful.</param>
        /// <returns>True if the file is deleted successfully; false if the file doesn't exist or an error occurs.</returns>

        public static bool DeleteFile(string filePath, out string errorMessage)
        {
            // A null filePath throws in StartsWith, and the catch returns false.
            errorMessage = string.Empty;

            try
            {
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }
                // DeleteFileW fails on directories and on read-only files, and
                // SetFileAttributesNormal can clear read-only first. There is no existence check:
                // a missing file fails here with its Win32 code.
                if (!DeleteFileW(normalizedPath))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"DeleteFileW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteFile: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Exception in DeleteFile: " + ex.Message;
                RPCFTLog.WriteLogFile("E @ DeleteFile: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Moves a directory and its contents using long path support</summary>
        /// <param name="sourceDirName">The path to the source directory to move. Must be an existing directory. Can be a regular path (e.g., "C:\folder\subfolder") or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="destDirName">The path to the destination directory. Must not exist. Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the move fails, including paths and error codes.</param>
        /// <returns>True if the directory is moved successfully; false if the source doesn't exist, destination exists, or an error occurs.</returns>
        public static bool MoveLongPathDirectory(string sourceDirName, string destDirName, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(sourceDirName) || string.IsNullOrEmpty(destDirName))
                {
                    errorMessage = "Source or destination directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Check if paths are long or UNC to prepend \\?\
                bool isLongPath = sourceDirName.Length > 248 || destDirName.Length > 248 || sourceDirName.StartsWith(@"\\") || destDirName.StartsWith(@"\\");
                string normalizedSource = sourceDirName;
                string normalizedDest = destDirName;

                // If either path is long or UNC, both get the prefix together.
                if (isLongPath)
                {
                    if (!normalizedSource.StartsWith(@"\\?\"))
                        normalizedSource = normalizedSource.StartsWith(@"\\") ? @"\\?\UNC" + normalizedSource.Substring(1) : @"\\?\" + normalizedSource;
                    if (!normalizedDest.StartsWith(@"\\?\"))
                        normalizedDest = normalizedDest.StartsWith(@"\\") ? @"\\?\UNC" + normalizedDest.Substring(1) : @"\\?\" + normalizedDest;
                }

                if (normalizedSource.Length > 32767 || normalizedDest.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): Source: {normalizedSource.Length}, Dest: {normalizedDest.Length}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify source directory exists
                PathStatus sourceStatus = LongPathFileStatus(normalizedSource, out errorMessage);
                // LongPathFileStatus adds the prefix on its own, so these checks use the long form
                // even when the move itself does not.
                if (sourceStatus != PathStatus.DirectoryExists)
                {
                    errorMessage = $"Source is not an existing directory: {sourceDirName}. Error: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify destination does not exist (moveFileW would handle this, but we preserve .NET behavior)
                PathStatus destStatus = LongPathFileStatus(normalizedDest, out errorMessage);
                // Only an existing file or directory blocks the move. DoesNotExist and Error go
                // ahead, leaving MoveFileW or Directory.Move to report any failure.
                if (destStatus == PathStatus.DirectoryExists || destStatus == PathStatus.FileExists)
                {
                    errorMessage = $"Destination already exists: {destDirName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                // If neither path is long nor UNC, use .NET API for equivalent behavior
                if (!isLongPath)
                {
                    try
                    {
                        // Remove \\?\ prefix for .NET API compatibility
                        string dotNetSource = normalizedSource.StartsWith(@"\\?\") ? normalizedSource.Substring(4) : normalizedSource;
                        string dotNetDest = normalizedDest.StartsWith(@"\\?\") ? normalizedDest.Substring(4) : normalizedDest;
                        Directory.Move(dotNetSource, dotNetDest);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to move directory using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                        return false;
                    }
                }

                // Use MoveFileW for long or UNC paths
                if (!MoveFileW(normalizedSource, normalizedDest))
                {
                    // MoveFileW without flags moves a directory only within one volume, so a
                    // cross-volume directory move fails here with its Win32 code.
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"MoveFileW failed with error code {error} for source: {sourceDirName} to dest: {destDirName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in MoveLongPathDirectory: {ex}";
                RPCFTLog.WriteLogFile("E @ MoveLongPathDirectory: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Sets file attributes and timestamps (creation, last access, last write) on a file.</summary>
        /// <param name="filePath">The path to the file. Must not be a directory.</param>
        /// <param name="fileAttributes">Optional file attributes (e.g., ReadOnly, Hidden). Left unchanged if null.</param>
        /// <param name="creationTime">Optional creation time. Left unchanged if null.</param>
        /// <param name="lastAccessTime">Optional last access time. Left unchanged if null.</param>
        /// <param name="lastWriteTime">Optional last write time. Left unchanged if null.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails.</param>
        /// <returns>True if the attributes and timestamps are set successfully; false if an error occurs.</returns>
        public static bool SetLongPathFileProperties(
    string filePath,
    uint? fileAttributes,
    DateTime? creationTime,
    DateTime? lastAccessTime,
    DateTime? lastWriteTime,
    out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    errorMessage = "File path is null or empty";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Normalize path
                string normalizedPath = filePath;
                if (!normalizedPath.StartsWith(@"\\?\"))
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Verify path is a file (not directory)
                uint attributes = GetFileAttributesW(normalizedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }
                // Directories are refused; only files reach the attribute and timestamp steps.
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                {
                    errorMessage = $"Path is a directory, not a file: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                    return false;
                }

                // Set file attributes
                if (fileAttributes.HasValue)
                {
                    uint attrValue = fileAttributes.Value;
                    // definedMask is the OR of every FileAttributes member; a value with any bit
                    // outside it is rejected before the native call.
                    uint definedMask = Enum.GetValues(typeof(FileAttributes)).Cast<FileAttributes>().Aggregate(0u, (m, a) => m | (uint)a);
                    if ((attrValue & ~definedMask) != 0 && attrValue != FILE_ATTRIBUTE_NORMAL)
                    {
                        errorMessage = $"Invalid file attributes value: {attrValue}";
                        RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                        return false;
                    }

                    // Attributes are applied before the timestamps. If they include read-only, the
                    // GENERIC_WRITE open below then fails. The method returns false with the new
                    // attributes already on the file.
                    if (!SetFileAttributesW(normalizedPath, attrValue))
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"SetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                        RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                        return false;
                    }
                }

                // Set timestamps
                if (creationTime.HasValue || lastAccessTime.HasValue || lastWriteTime.HasValue)
                {
                    // Open file handle with write access
                    IntPtr handle = CreateFileW(
                        normalizedPath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    if (handle == IntPtr.Zero || handle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for path: {normalizedPath}";
                        RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                        return false;
                    }

                    try
                    {
                        FILETIME creation = new FILETIME();
                        FILETIME lastAccess = new FILETIME();
                        FILETIME lastWrite = new FILETIME();

                        if (creationTime.HasValue)
                        {
                            // ToUniversalTime treats an Unspecified kind as local and leaves a Utc
                            // value unchanged, so ToFileTime applies no second shift.
                            DateTime utcTime = creationTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            creation.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            creation.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastAccessTime.HasValue)
                        {
                            DateTime utcTime = lastAccessTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastAccess.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastAccess.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (lastWriteTime.HasValue)
                        {
                            DateTime utcTime = lastWriteTime.Value.ToUniversalTime();
                            long fileTime = utcTime.ToFileTime();
                            lastWrite.dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                            lastWrite.dwHighDateTime = (uint)(fileTime >> 32);
                        }

                        if (!SetFileTime(handle, ref creation, ref lastAccess, ref lastWrite))
                        {
                            int error = Marshal.GetLastWin32Error();
                            errorMessage = $"SetFileTime failed with error code {error} for path: {normalizedPath}";
                            RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + errorMessage);
                            return false;
                        }
                    }
                    finally
                    {
                        CloseHandle(handle);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in SetLongPathFileProperties: {ex}";
                RPCFTLog.WriteLogFile("E @ SetLongPathFileProperties: " + ex.ToString());
                return false;
            }
        }





        /// <summary>Retrieves the file names in the specified directory using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths.</summary>
        /// <param name="directoryPath">The full path to the directory (e.g., "I:\ftData\recv\from_190125_111111"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="filePaths">List of full file and dir paths returned; empty if the directory has no files or the directory doesn't exist.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including directory path and error code.</param>
        /// <returns>True if the file list is retrieved successfully; false if the directory doesn't exist or an error occurs.</returns>
        public static bool GetFilesAndDirectories(string directoryPath, out List<string> filePaths, out List<string> directoryPaths, out string errorMessage)
        {
            filePaths = new List<string>();
            directoryPaths = new List<string>();
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Normalize path
                string normalizedPath = directoryPath;
                bool isUnc = false;
                // isUnc is also set for long local paths and selects the Win32 enumeration below.
                // Entries are then built from normalizedPath, so they carry the \\?\ form. The
                // Directory.GetFiles branch returns paths in the caller's form.
                if (normalizedPath.Length > 248 || normalizedPath.StartsWith(@"\\"))
                {
                    isUnc = true;
                    if (!normalizedPath.StartsWith(@"\\?\"))
                    {
                        normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                    }
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // Verify directory exists
                uint attributes = GetFileAttributesW(normalizedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                // If not a long or UNC path, use .NET API
                if (!isUnc)
                {
                    try
                    {
                        // Remove \\?\ prefix for .NET API compatibility
                        string dotNetPath = normalizedPath.StartsWith(@"\\?\") ? normalizedPath.Substring(4) : normalizedPath;

                        // Split file and directory paths
                        filePaths = Directory.GetFiles(dotNetPath).ToList();
                        directoryPaths = Directory.GetDirectories(dotNetPath).ToList();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to get files and directories using .NET APIs: {ex}";
                        RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                        return false;
                    }
                }

                // Prepare search pattern
                string searchPath = normalizedPath.EndsWith(@"\") ? normalizedPath + "*" : normalizedPath + @"\*";
                WIN32_FIND_DATA findData;
                IntPtr findHandle = FindFirstFileW(searchPath, out findData);
                if (findHandle == IntPtr.Zero || findHandle.ToInt64() == -1)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"FindFirstFileW failed with error code {error} for path: {searchPath}";
                    RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                    return false;
                }

                try
                {
                    // A continue inside do/while jumps to the while condition, so FindNextFileW
                    // still advances past "." and "..".
                    do
                    {
                        // Skip "." and ".."
                        if (findData.cFileName == "." || findData.cFileName == "..")
                            continue;

                        // Construct full path
                        string fullPath = normalizedPath.EndsWith(@"\") ? normalizedPath + findData.cFileName : normalizedPath + @"\" + findData.cFileName;
                        // Only the directory attribute bit decides the list; every other entry
                        // goes into filePaths whatever its other attributes.
                        if ((findData.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0)
                        {
                            directoryPaths.Add(fullPath);
                        }
                        else
                        {
                            filePaths.Add(fullPath);
                        }
                    } while (FindNextFileW(findHandle, out findData));

                    // Read this straight after FindNextFileW returns false, before any other call
                    // that sets the last error. Any code other than no-more-files returns false,
                    // and the entries gathered so far stay in both out lists.
                    int lastError = Marshal.GetLastWin32Error();
                    if (lastError != 0x12) // ERROR_NO_MORE_FILES
                    {
                        errorMessage = $"FindNextFileW failed with error code {lastError} for path: {searchPath}";
                        RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + errorMessage);
                        return false;
                    }

                    return true;
                }
                finally
                {
                    FindClose(findHandle);
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in GetFilesAndDirectories: {ex}";
                RPCFTLog.WriteLogFile("E @ GetFilesAndDirectories: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Deletes a directory and its contents using long path support. 
        /// Optionally deletes contents recursively. 
        /// Handles paths that exceed MAX_PATH (260 characters)</summary>
        /// <param name="directoryPath">The full path to the directory to delete (e.g., "C:\folder\subfolder"). Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="recursive">If true, deletes the directory and all its contents (files and subdirectories); if false, deletes only an empty directory.</param>
        /// <param name="errorMessage">Detailed error message if the deletion fails, including directory path.</param>
        /// <returns>True if the directory is deleted; false if the directory doesn't exist, is not empty (when recursive is false) or an error occurs.</returns>
        public static bool DeleteLongPathDirectory(string directoryPath, bool recursive, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(directoryPath))
                {
                    errorMessage = "Directory path is null or empty";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Normalize path
                string normalizedPath = directoryPath;
                // Unlike most methods here, only paths over 248 characters or UNC paths get the
                // prefix; shorter local paths are passed as given.
                if (directoryPath.Length > 248 || directoryPath.StartsWith(@"\\"))
                {
                    if (!normalizedPath.StartsWith(@"\\?\"))
                    {
                        normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                    }
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Verify directory exists
                uint attributes = GetFileAttributesW(normalizedPath);
                if (attributes == INVALID_FILE_ATTRIBUTES)
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"GetFileAttributesW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0)
                {
                    errorMessage = $"Path is not a directory: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                // Handle recursive deletion
                if (recursive)
                {
                    // Get all files and directories using Win32 API
                    if (!GetFilesAndDirectories(normalizedPath, out var filePaths, out var directoryPaths, out errorMessage))
                    {
                        RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                        return false;
                    }

                    // Delete files in parallel to avoid blocking
                    List<string> fileDeleteErrors = new List<string>();
                    // Every file is attempted even after one fails, and the errors are reported
                    // together. List is not thread-safe, so additions go through the lock. A
                    // read-only file makes DeleteFileW fail, which fails the whole deletion before
                    // any subdirectory is touched.
                    Parallel.ForEach(filePaths, file =>
                    {
                        if (!DeleteFile(file, out string fileError))
                        {
                            lock (fileDeleteErrors)
                            {
                                fileDeleteErrors.Add($"E @ DeleteLongPathFile ({file}): {fileError}");
                            }
                        }
                    });


                    if (fileDeleteErrors.Any())
                    {
                        errorMessage = string.Join("; ", fileDeleteErrors);
                        RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                        return false;
                    }

                    // Delete subdirectories recursively
                    foreach (var subDir in directoryPaths)
                    {
                        // Subdirectories are removed one at a time, depth first. The first failure
                        // stops the walk and leaves the remaining subdirectories and this
                        // directory in place. The paths come from GetFilesAndDirectories, so they
                        // carry the \\?\ prefix whenever this directory's path did.
                        if (!DeleteLongPathDirectory(subDir, true, out string subDirError))
                        {
                            errorMessage = subDirError;
                            RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                            return false;
                        }
                    }
                }

                // Delete directory (empty after recursive deletion, or only directory if non-recursive)
                IntPtr flushHandle = CreateFileW(normalizedPath, GENERIC_WRITE, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
                // Directory handles need backup semantics. The handle is flushed and closed before
                // RemoveDirectoryW, so this method holds no handle on the directory it removes. A
                // failed open or flush is ignored and the removal is still attempted.
                if (flushHandle != IntPtr.Zero && flushHandle.ToInt64() != -1)
                {
                    FlushFileBuffers(flushHandle);
                    CloseHandle(flushHandle);
                }


                // When recursive is false, RemoveDirectoryW fails on a directory that still has
                // entries, and its code lands in errorMessage.
                if (!RemoveDirectoryW(normalizedPath))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"RemoveDirectoryW failed with error code {error} for path: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in DeleteLongPathDirectory: {ex}";
                RPCFTLog.WriteLogFile("E @ DeleteLongPathDirectory: " + ex.ToString());
                return false;
            }
        }


        /// <summary>Determines whether the specified file or directory path is writable using long path support.</summary>
        /// <param name="path">The path to check. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the operation fails, including path details.</param>
        /// <returns>True if the path is writable, or false if not.</returns>
        public static bool IsPathWritable(string path, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    errorMessage = "Path is null or empty";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                // Normalize path
                string normalizedPath = path;
                if (!normalizedPath.StartsWith(@"\\?\"))
                {
                    normalizedPath = normalizedPath.StartsWith(@"\\") ? @"\\?\UNC" + normalizedPath.Substring(1) : @"\\?\" + normalizedPath;
                }

                if (normalizedPath.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): {normalizedPath.Length}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                // normalizedPath is already prefixed, so LongPathFileStatus uses it unchanged.
                PathStatus status = LongPathFileStatus(normalizedPath, out errorMessage);
                // This line is logged on every call, not only on failure.
                RPCFTLog.WriteLogFile($"@IsPathWritable : PAthStatus {status} Normalizedpath {normalizedPath}");
                if (status == PathStatus.DoesNotExist)
                {
                    errorMessage = $"Path does not exist: {normalizedPath}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }
                if (status == PathStatus.Error)
                {
                    errorMessage = $"Error checking path status: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                    return false;
                }

                if (status == PathStatus.DirectoryExists)
                {
                    // Test write access by attempting to create a temporary file
                    string tempFileName = "test_" + Guid.NewGuid().ToString("N") + ".txt";
                    // The probe name is "test_", then the Guid as 32 hex digits ("N" format), then
                    // ".txt".
                    string tempFilePath = normalizedPath.EndsWith(@"\") ? normalizedPath + tempFileName : normalizedPath + @"\" + tempFileName;
                    IntPtr tempFileHandle = CreateFileW(
                        tempFilePath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        CREATE_ALWAYS,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    if (tempFileHandle == IntPtr.Zero || tempFileHandle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for temp file: {tempFilePath}";
                        RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                        return false;
                    }

                    // The return value is fixed before the finally block runs the cleanup.
                    try
                    {
                        return true;
                    }
                    finally
                    {
                        // The handle is closed before DeleteFileW. It was opened without
                        // FILE_SHARE_DELETE, so deleting it while open would fail. The delete
                        // result is ignored, so a failed cleanup still reports the directory as
                        // writable.
                        CloseHandle(tempFileHandle);
                        DeleteFileW(tempFilePath);
                    }
                }
                else if (status == PathStatus.FileExists)
                {
                    // Test write access by opening file with write access
                    IntPtr fileHandle = CreateFileW(
                        normalizedPath,
                        GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        OPEN_EXISTING,
                        FILE_ATTRIBUTE_NORMAL,
                        IntPtr.Zero);

                    // Opens with OPEN_EXISTING and writes nothing, so the file is neither
                    // truncated nor changed. A read-only file, or one another process holds
                    // without write sharing, fails here.
                    if (fileHandle == IntPtr.Zero || fileHandle.ToInt64() == -1)
                    {
                        int error = Marshal.GetLastWin32Error();
                        errorMessage = $"CreateFileW failed with error code {error} for file: {normalizedPath}";
                        RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                        return false;
                    }

                    try
                    {
                        return true;
                    }
                    finally
                    {
                        CloseHandle(fileHandle);
                    }
                }

                errorMessage = $"Unknown path status for: {normalizedPath}";
                RPCFTLog.WriteLogFile("E @ IsPathWritable: " + errorMessage);
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = "accessdeneid";
                RPCFTLog.WriteLogFile("Dir: " + path + " doesn't have write permissions");
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = "unknown";
                RPCFTLog.WriteLogFile("E @ IsPathWritable: " + ex.ToString());
                return false;
            }

        }



        /// <summary>Moves a file using long path support.
        /// Handles paths that exceed MAX_PATH (260 characters) and UNC paths.</summary>
        /// <param name="sourceFileName">The path to the source file to move. Must be an existing file. Can be a regular path (e.g., "C:\folder\file.txt") or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="destFileName">The path to the destination file. Must not exist. Can be a regular path or a UNC path. Must be absolute; relative paths are not supported.</param>
        /// <param name="errorMessage">Detailed error message if the move fails, including paths and error codes.</param>
        /// <returns>True if the file is moved successfully; false if the source doesn't exist, destination exists, or an error occurs.</returns>
        public static bool MoveLongPathFile(string sourceFileName, string destFileName, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(sourceFileName) || string.IsNullOrEmpty(destFileName))
                {
                    errorMessage = "Source or destination file path is null or empty";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Check if paths are long or UNC to prepend \\?\
                bool isLongPath = sourceFileName.Length > 248 || destFileName.Length > 248 || sourceFileName.StartsWith(@"\\") || destFileName.StartsWith(@"\\");
                string normalizedSource = sourceFileName;
                string normalizedDest = destFileName;

                if (isLongPath)
                {
                    if (!normalizedSource.StartsWith(@"\\?\"))
                        normalizedSource = normalizedSource.StartsWith(@"\\") ? @"\\?\UNC" + normalizedSource.Substring(1) : @"\\?\" + normalizedSource;
                    if (!normalizedDest.StartsWith(@"\\?\"))
                        normalizedDest = normalizedDest.StartsWith(@"\\") ? @"\\?\UNC" + normalizedDest.Substring(1) : @"\\?\" + normalizedDest;
                }

                if (normalizedSource.Length > 32767 || normalizedDest.Length > 32767)
                {
                    errorMessage = $"Path length exceeds maximum allowed (32,767 characters): Source: {normalizedSource.Length}, Dest: {normalizedDest.Length}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify source file exists
                PathStatus sourceStatus = LongPathFileStatus(normalizedSource, out errorMessage);
                // A directory source gets its own message; a missing source keeps the status error
                // text.
                if (sourceStatus != PathStatus.FileExists)
                {
                    errorMessage = sourceStatus == PathStatus.DirectoryExists ? $"Source is a directory, not a file: {sourceFileName}" : $"Source file does not exist: {sourceFileName}. Error: {errorMessage}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // Verify destination does not exist (MoveFileW would handle this, but we preserve .NET behavior)
                PathStatus destStatus = LongPathFileStatus(normalizedDest, out errorMessage);
                // Only an existing file or directory blocks the move; DoesNotExist and Error
                // proceed.
                if (destStatus == PathStatus.DirectoryExists || destStatus == PathStatus.FileExists)
                {
                    errorMessage = $"Destination already exists: {destFileName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                // If neither path is long nor UNC, use .NET API for equivalent behavior
                if (!isLongPath)
                {
                    try
                    {
                        // File.Move receives the caller's original paths and refuses an existing
                        // destination, as the check above does.
                        File.Move(sourceFileName, destFileName);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        errorMessage = $"Failed to move file using .NET API: {ex}";
                        RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                        return false;
                    }
                }

                // Use MoveFileW for long or UNC paths
                if (!MoveFileW(normalizedSource, normalizedDest))
                {
                    int error = Marshal.GetLastWin32Error();
                    errorMessage = $"MoveFileW failed with error code {error} for source: {sourceFileName} to dest: {destFileName}";
                    RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + errorMessage);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = $"Exception in MoveLongPathFile: {ex}";
                RPCFTLog.WriteLogFile("E @ MoveLongPathFile: " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Field order matches Win32 FILETIME, low 32 bits first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        }

        /// <summary>
        /// Layout and CharSet.Unicode must match what FindFirstFileW and FindNextFileW write.
        /// cFileName and cAlternateFileName are inline buffers of 260 and 14 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            /// <summary>
            /// The size is stored high half first, the opposite of FILETIME.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// C# structs are sequential by default, so the declared order is the native order and must
        /// match GetFileInformationByHandle's output.
        /// </summary>
        private struct BY_HANDLE_FILE_INFORMATION
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint dwVolumeSerialNumber;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint nNumberOfLinks;
            public uint nFileIndexHigh;
            public uint nFileIndexLow;
        }
    }
}
