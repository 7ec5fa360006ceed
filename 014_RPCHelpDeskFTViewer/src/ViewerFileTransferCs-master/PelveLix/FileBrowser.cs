/*
 * Supplies the item model and a size converter for a WPF file browser list. FolderItem raises
 * PropertyChanged from most of its setters so bound views refresh. Its ModifiedDate setter derives
 * three sort keys from the item's state at that moment, prefixing each with a digit that sets
 * folders apart from files. Because of that, isFolder, bishostLinux, Size and Folder need to be
 * set before ModifiedDate. SizeFormatter turns a byte count given as text into a B, KB, MB or GB
 * label and converts one way only.
 */
namespace ObbeZa
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Globalization;

    public class FolderItem : INotifyPropertyChanged
    {
        public string _folder = string.Empty;
        public string _displayName = string.Empty;
        public string _path = string.Empty;
        public string _modifiedDate = string.Empty;
        public string _size = string.Empty;
        /// <summary>
        /// Selects the month/day/year parse in the ModifiedDate setter; it is read only there, so
        /// it must be set before ModifiedDate.
        /// </summary>
        public bool bishostLinux = false;

        private long _sizeInBytes = 0;
        public bool _isFolder = false;
        private ImageSource _image;
        public int nType = 0;

        public FolderItem()
        {
            // The size key starts at 0 and stays there when Size is empty or not a whole number.
            this.SizeforSort = 0;
        }

        public string Folder
        {
            get
            {
                return _folder;
            }
            set
            {
                _folder = value;
                // When hostOsType is "1", the name is shown unchanged. Otherwise colons are
                // dropped from names longer than two characters, so "C:" stays as is while
                // "C:\Users" shows as "C\Users".
                if (App.hostOsType == "1")
                {
                    this.DisplayName = _folder;
                }
                else if (_folder.Contains(":") && _folder.Length > 2)
                {
                    this.DisplayName = _folder.Replace(":", "");
                }
                else
                {
                    this.DisplayName = _folder;
                }
                NotifyPropertyChanged("Folder");
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // Because of Trim the value must not be null; leading and trailing spaces never
                // reach the view.
                string trimString = value.Trim();
                _displayName = trimString;
                NotifyPropertyChanged("DisplayName");
            }
        }

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                NotifyPropertyChanged("Path");
            }
        }

        public string ModifiedDate
        {
            get
            {
                return _modifiedDate;
            }
            set
            {
                // The value must be non-null because of Trim; the trimmed text is stored and
                // announced before any sort key is derived.
                string trimString = value.Trim();
                _modifiedDate = trimString;
                NotifyPropertyChanged("ModifiedDate");
                try
                {
                    // Folders and files take the same steps with different prefixes: 1 for date
                    // and size and 0 for name on folders, 2 and 1 on files.
                    if (isFolder)
                    {
                        if (!string.IsNullOrEmpty(this.ModifiedDate))
                        {
                            string modifiedDate = this.ModifiedDate.Trim();
                            if (bishostLinux)
                            {
                                // Linux text is read as MM/dd/yyyy HH:mm:ss. Splitting on '/'
                                // leaves year and time in the third part, which is split on
                                // whitespace and then on ':'. The result is rewritten in sortable
                                // ISO form for TryParse below. Text in another shape throws here,
                                // and the outer catch ends the setter, leaving all three sort keys
                                // as they were.
                                string[] oldDatestr = this.ModifiedDate.Trim().Split('/');
                                string[] stringdateandtime = oldDatestr[2].Split(null);
                                string[] timeestr = stringdateandtime[1].Split(':');
                                DateTime current_date = new DateTime(Convert.ToInt32(stringdateandtime[0]), Convert.ToInt32(oldDatestr[0]), Convert.ToInt32(oldDatestr[1]), Convert.ToInt32(timeestr[0]), Convert.ToInt32(timeestr[1]), Convert.ToInt32(timeestr[2]));
                                modifiedDate = current_date.ToString("s", CultureInfo.InvariantCulture);
                            }
                            try
                            {
                                DateTime outDate;
                                if (DateTime.TryParse(modifiedDate, out outDate))
                                {
                                    // Ticks get a leading 1, e.g. 638000000000000000 ticks becomes
                                    // 1638000000000000000, so at equal tick length a folder key is
                                    // below any file key. A failed TryParse leaves
                                    // ModifiedDateSort unchanged.
                                    string dateStr1 = string.Format("1{0}", outDate.Ticks);
                                    this.ModifiedDateSort = Convert.ToUInt64(dateStr1);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }

                        try
                        {
                            if (!string.IsNullOrEmpty(this.Size))
                            {
                                // Trimming goes through the Size setter, so it also raises a Size
                                // change.
                                this.Size = this.Size.Trim();
                                // Size "2048" gives 12048. Text that is not a whole number makes
                                // ToUInt64 throw; the catch skips it and SizeforSort keeps its old
                                // value.
                                string dateStr1 = string.Format("1{0}", this.Size);
                                this.SizeforSort = Convert.ToUInt64(dateStr1);
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        // Folder names get a leading 0 and file names a leading 1, so a string
                        // sort on this key lists folders first.
                        this.DisplayNameSort = "0" + this._folder;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(this.ModifiedDate))
                        {
                            string modifiedDate = this.ModifiedDate.Trim();
                            if (bishostLinux)
                            {
                                string[] oldDatestr = this.ModifiedDate.Trim().Split('/');
                                string[] stringdateandtime = oldDatestr[2].Split(null);
                                string[] timeestr = stringdateandtime[1].Split(':');
                                DateTime current_date = new DateTime(Convert.ToInt32(stringdateandtime[0]), Convert.ToInt32(oldDatestr[0]), Convert.ToInt32(oldDatestr[1]), Convert.ToInt32(timeestr[0]), Convert.ToInt32(timeestr[1]), Convert.ToInt32(timeestr[2]));
                                modifiedDate = current_date.ToString("s", CultureInfo.InvariantCulture);
                            }
                            try
                            {
                                DateTime outDate;
                                if (DateTime.TryParse(modifiedDate, out outDate))
                                {
                                    // Same as the folder case with prefix 2, e.g.
                                    // 638000000000000000 ticks becomes 2638000000000000000.
                                    string dateStr1 = string.Format("2{0}", outDate.Ticks);
                                    this.ModifiedDateSort = Convert.ToUInt64(dateStr1);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }

                        try
                        {
                            if (!string.IsNullOrEmpty(this.Size))
                            {
                                this.Size = this.Size.Trim();
                                // Size "2048" gives 22048 for a file.
                                string dateStr1 = string.Format("2{0}", this.Size);
                                this.SizeforSort = Convert.ToUInt64(dateStr1);
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        this.DisplayNameSort = "1" + this._folder;
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Byte count kept apart from the Size text; nothing in this class keeps the two in step.
        /// </summary>
        public long SizeInBytes
        {
            get
            {
                return _sizeInBytes;
            }
            set
            {
                _sizeInBytes = value;
                NotifyPropertyChanged("SizeInBytes");
            }
        }

        /// <summary>
        /// These sort keys are set only by the ModifiedDate setter and raise no change
        /// notification.
        /// </summary>
        public string DisplayNameSort { get; set; }

        public ulong ModifiedDateSort { get; set; }

        public ulong SizeforSort { get; set; }

        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;

                NotifyPropertyChanged("Size");
            }
        }

        public bool isFolder
        {
            get
            {
                return _isFolder;
            }
            set
            {
                _isFolder = value;
                NotifyPropertyChanged("isFolder");
            }
        }

        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
                NotifyPropertyChanged("Image");
            }
        }

        public bool IsEncryptedDrive { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SizeFormatter : IValueConverter
    {
        public object Convert(object value, Type typeName, object parameter, CultureInfo language)
        {
            string convertedSize = string.Empty;
            // Null or empty input gives an empty string; "0 bytes" and "NA" pass through
            // unchanged.
            if (value != null && value as string != "")
            {
                if (value as string == "0 bytes")
                {
                    convertedSize = value.ToString();
                }
                else if (value as string != "NA")
                {
                    // Any other text must be a number in the current culture's format, since
                    // ToDecimal throws on anything else.
                    decimal size = System.Convert.ToDecimal(value);
                    if (size < 1024)
                    {
                        convertedSize = Math.Round(size, 2) + " B";
                    }
                    else if ((size / 1024) < 1023)
                    {
                        convertedSize = Math.Round(size / 1024, 2) + " KB";
                    }
                    else if ((size / 1048576) < 1023)
                    {
                        convertedSize = Math.Round((size / 1024) / 1024, 2) + " MB";
                    }
                    else
                    {
                        // Sizes of about 1023 MB and up show in GB, e.g. 3221225472 bytes gives "3
                        // GB".
                        convertedSize = Math.Round(size / 1073741824, 2) + " GB";
                    }
                }
                else
                {
                    convertedSize = "NA";
                }
            }

            return convertedSize;
        }

        public object ConvertBack(object value, Type typeName, object parameter, CultureInfo language)
        {
            // Only one-way display binding is supported; converting back throws.
            throw new NotSupportedException();
        }
    }
}
