/*
 * Reads and writes key/value settings in a Windows INI file through the kernel32 private-profile
 * functions. The constructor fixes the file path once from the requested name, the product type
 * and the running assembly's folder, and every later call uses that path. The delete and exists
 * helpers are built on the read and write calls.
 */
#region Using...
using System.Runtime.InteropServices;
using System.Text;
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;

#endregion

namespace LordeFen
{
    #region Class: IniFile

    internal class IniFile
    {
        private string Path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default,
            StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// Section used by every call that is given a null section.
        /// </summary>
        private string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        public IniFile(string IniPath)
        {
            // Folder of the executing assembly
            string strExePath = Assembly.GetExecutingAssembly().Location;
            // Keeps the trailing backslash so the folder joins directly. With no backslash,
            // LastIndexOf gives -1 and the result is empty.
            string strEXEPath = strExePath.Substring(0, strExePath.LastIndexOf("\\") + 1);

            if (IniPath == "RPCSettings.ini" && ProductInfo.ProductType == ProductTypeEnum.HelpDeskViewer)
            {
                // Adds a separator only when it is missing: a data path of X:\Data gives
                // X:\Data\RPCSettings.ini.
                if (App.dataPath.EndsWith("\\"))
                    Path = App.dataPath + IniPath;
                else
                    Path = App.dataPath + "\\" + IniPath;
            }
            else if (IniPath == "RPCSettings.ini")
            {
                //This is for viewer when we remove service and do not close viewer. During upgrade viewer exe of new build is running and reads data folder path as previous one
                string strCommonAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string folderNameToBeAppended;
                // The host folder name is tested before the viewer-only one. The full-suite name
                // is used when the assembly folder contains neither.
                if (strEXEPath.Contains(SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.Host)))
                    folderNameToBeAppended = SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.Host);
                else if (strEXEPath.Contains(SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly)))
                    folderNameToBeAppended = SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.ViewerOnly);
                else
                    folderNameToBeAppended = SetupProductTypeMapping.GetInstance.GetFolderFileName(SetupTypeEnum.FullSuite);

                Path = System.IO.Path.Combine(strCommonAppDataFolderPath, folderNameToBeAppended, IniPath);
            }

            else {
                // Any other requested name is ignored, and the path points at Path.INI beside the
                // assembly.
                Path = System.IO.Path.Combine(strEXEPath, "Path.INI");
            }
        }

        public IniFile()
        {
            string strComaonAppDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            Path = strComaonAppDataFolderPath + @"\iDrive360\IBCOMMON\brivedor.ini";

        }

        public string Read(string Key, string Section)
        {
            // A missing key returns an empty string because that is the default passed in. Longer
            // values are cut to the buffer size.
            var RetVal = new StringBuilder(102400);
            GetPrivateProfileString(Section ?? EXE, Key, "", RetVal, 102400, Path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section ?? EXE, Key, Value, Path);
        }

        public void DeleteKey(string Key, string Section)
        {
            // A null value makes WritePrivateProfileString remove the key.
            Write(Key, null, Section ?? EXE);
        }

        public void DeleteSection(string Section)
        {
            // A null key removes the whole section.
            Write(null, null, Section ?? EXE);
        }

        public bool KeyExists(string Key, string Section)
        {
            // A key that exists with an empty value also reports false.
            return Read(Key, Section).Length > 0;
        }
    }

    #endregion
}
