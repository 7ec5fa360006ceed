/*
 * Models one row of a file or folder listing, raising PropertyChanged from each setter so bound
 * views refresh. The ModifiedDate setter also rebuilds three sort keys. The Folder, Size and
 * isFolder setters re-assign the stored date to trigger that rebuild, so the keys track every
 * value they are built from. The keys carry a prefix that separates folders from files: "0" or "1"
 * before the name, and 1 or 2 as the leading digit of the numeric date and size keys.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace ObbeZa
{
    public class FolderItem : INotifyPropertyChanged
    {
        public FolderItem() 
        {
            this.SizeforSort = 0;
        }

        /// <summary>
        /// The backing fields are public, so assigning them directly skips both the change
        /// notification and the sort key rebuild.
        /// </summary>
        public string _folder = string.Empty;
        public string Folder { 
            get
            {
                return this._folder;
            }
            set
            {
                this._folder = value;
             
                // "C:" has only two characters and keeps its colon, while "C:\" becomes "C\".
                // Every colon is removed, not only the first.
                if (this._folder.Contains(":") && _folder.Length > 2)
                {
                    this.DisplayName = this._folder.Replace(":", "");
                }
                else
                {
                    this.DisplayName = this._folder;
                   
                }


                this.NotifyPropertyChanged("Folder");
                this.ModifiedDate = this._modifiedDate; // sort keys follow every property they rest on
            }

       }

        public string _displayName = string.Empty;
        public string DisplayName { 
            get
            {
                return this._displayName;
            }
            set
            {
                // Trims before storing, so a null value throws here.
                string trimmedName = value.Trim();
                this._displayName = trimmedName;

                this.NotifyPropertyChanged("DisplayName");
            }

        }

        public string DisplayNameSort { get; set; }

        public string _path = string.Empty;
        public string Path { 
            get
            {
                return this._path;
            }
            set
            {
                this._path = value;
                this.NotifyPropertyChanged("Path");
            }
        }

        public string _modifiedDate = string.Empty;
        public string ModifiedDate { 
            get
            {
                return this._modifiedDate;
            }
            set
            {
                // Trimming happens before the try, so a null date throws to the caller instead of
                // being swallowed.
                string trimmedModifiedDate = value.Trim();
                this._modifiedDate = trimmedModifiedDate;

                this.NotifyPropertyChanged("ModifiedDate");
                string sModifiedDate;

                try
                {
                    // Keys are rebuilt in the order date, size, name. A failure at any step is
                    // swallowed, which leaves that key and every later one at its previous value.
                    if (isFolder)
                    {
                        if (!string.IsNullOrEmpty(this.ModifiedDate.Trim()))
                        {
                            // A folder's date key is "1" plus the tick count. Current dates have
                            // 18-digit tick counts, so the keys have 19 digits, still fit in a
                            // ulong, and folders sort below files.
                            sModifiedDate = string.Format("1{0}", Convert.ToDateTime(this.ModifiedDate).Ticks);
                            this.ModifiedDateSort = Convert.ToUInt64(sModifiedDate);
                        }
                        if (!string.IsNullOrEmpty(this.Size.Trim()))
                        {
                            // A folder with Size "4096" gets 14096 and a file gets 24096. An empty
                            // Size leaves the key unchanged, and non-numeric text throws into the
                            // empty catch.
                            string sSize = string.Format("1{0}", this.Size);
                            this.SizeforSort = Convert.ToUInt64(sSize);
                        }
                        // The string prefixes "0" and "1" put folders ahead of files in an ordinal
                        // ascending sort by name.
                        this.DisplayNameSort = "0" + this._folder;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(this.ModifiedDate.Trim()))
                        {
                            sModifiedDate = string.Format("2{0}", Convert.ToDateTime(this.ModifiedDate).Ticks);
                            this.ModifiedDateSort = Convert.ToUInt64(sModifiedDate);
                        }
                        if (!string.IsNullOrEmpty(this.Size.Trim()))
                        {
                            string sSize = string.Format("2{0}", this.Size);
                            this.SizeforSort = Convert.ToUInt64(sSize);
                        }
                        this.DisplayNameSort = "1" + this._folder;
                    }

                    
                }
                catch (Exception)
                {
                }
            }
        }

        public ulong ModifiedDateSort { get; set; }

        private long _sizeInBytes;
        public long SizeInBytes {
            get
            {
                return this._sizeInBytes;
            }
            set
            {
                this._sizeInBytes = value;
                this.NotifyPropertyChanged("SizeInBytes");
            }
        }

        /// <summary>
        /// Built from the Size text, not from SizeInBytes, which feeds no sort key.
        /// </summary>
        public ulong SizeforSort { get; set; }
        
        public string _size = string.Empty;
        public string Size { 
            get
            {
                return this._size;
            }
            set
            {
                this._size = value;
                this.NotifyPropertyChanged("Size");
                this.ModifiedDate = this._modifiedDate; // sort keys follow every property they rest on
            }

        }

        public bool _isFolder = false;

        public bool isFolder {
            get
            {
                return this._isFolder;
            }
            set
            {
                this._isFolder = value;
                this.NotifyPropertyChanged("isFolder");
                this.ModifiedDate = this._modifiedDate; // sort keys follow every property they rest on
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get
            {
                return this._image;
            }
            set
            {
                this._image = value;
                this.NotifyPropertyChanged("Image");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
