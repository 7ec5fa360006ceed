/*
 * Splits an enumerated list of files and folders into entries missing locally and entries that
 * already exist, consuming the working list from its head. A missing folder pulls every entry
 * under it into the transfer set without checking them; an existing folder has the entries after
 * it checked one by one. The output lists are split by type only after the working list is empty,
 * and a set App.H2VStop ends early without replacing either ref argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalleRix
{
    public class Existence
    {
        public List<TransferFileDetails> fileFolderList;
        public List<TransferFileDetails> filesToTransfer;
        public List<TransferFileDetails> existsList;
        public List<TransferFileDetails> FolderList;

        public Existence()
        {
            fileFolderList = new List<TransferFileDetails>();
            existsList = new List<TransferFileDetails>();
            FolderList = new List<TransferFileDetails>();
            filesToTransfer = new List<TransferFileDetails>();
        }

        public void ExistingFiles(ref List<TransferFileDetails> h2vtransferfiles, ref List<TransferFileDetails> ExistingFiles)
        {
            // The working list is the caller's own list, so removals shrink it too, until
            // AddFilesInFolder replaces it with a new list.
            fileFolderList = h2vtransferfiles;

            for (int i = 0; i < fileFolderList.Count(); i++)
            {
                if (!App.H2VStop)
                {
                    CheckExistence(fileFolderList[i]);
                    // CheckExistence removes the entry it is given, so stepping back keeps i at 0
                    // and the loop runs until the list is empty.
                    i--;
                }
                else
                {
                    return;
                }
            }

            // Entries whose type is neither 0 nor 1 are checked as files but end up in neither
            // output list.
            FolderList = filesToTransfer.Where(x => x.type == 1).ToList();
            h2vtransferfiles = filesToTransfer.Where(x => x.type == 0).ToList();
            ExistingFiles = existsList;
        }

        public void CheckExistence(TransferFileDetails item)
        {
            string fileLocation = item.filepath;
            bool isDirectory = false;

            if (item.type == 1)
            {
                isDirectory = true;
            }

            if (isDirectory)
            {
                if (!Directory.Exists(fileLocation))
                {
                    filesToTransfer.Add(item);
                    fileFolderList.Remove(item);

                    AddFilesInFolder(fileLocation);
                    return;
                }
                else
                {
                    fileFolderList.Remove(item);
                    CheckFilesInFolder(fileLocation);
                    return;
                }
            }
            else
            {
                if (!File.Exists(fileLocation))
                {
                    filesToTransfer.Add(item);
                    fileFolderList.Remove(item);
                    return;
                }
                else
                {
                    existsList.Add(item);
                    fileFolderList.Remove(item);
                }
            }
        }

        public void AddFilesInFolder(string folderPath)
        {
            // The trailing separator keeps siblings out: for "C:\a", "C:\ab\x.txt" does not start
            // with "C:\a\" and stays in the working list.
            string folderPrefix = folderPath != null && !folderPath.EndsWith(@"\") ? folderPath + @"\" : folderPath;
            List<TransferFileDetails> FilesToAdd = fileFolderList.Where(x => x.filepath.StartsWith(folderPrefix)).ToList();
            filesToTransfer.AddRange(FilesToAdd);
            fileFolderList = fileFolderList.Except(FilesToAdd).ToList();
        }

        public void CheckFilesInFolder(string folderPath)
        {
            bool foundDirectory = false;
            for (int i = 0; i < fileFolderList.Count(); i++)
            {
                if (!App.H2VStop)
                {
                    // Entries before the first match are skipped; once matches start, the first
                    // non-matching entry ends the scan, so this relies on a folder's children
                    // following it contiguously.
                    if (fileFolderList[i].filepath.StartsWith(folderPath))
                    {
                        foundDirectory = true;
                        CheckExistence(fileFolderList[i]);
                        // The recursive check removed the current entry, so i steps back to read
                        // the entry that moved into its place.
                        i--;
                    }
                    else if (foundDirectory)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }
}
