// Stand-in for RecentFileListLib (Common.RecentFileList), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// A "Recent Files" menu whose entries are the most recently used files, newest first. The
    /// list is kept between runs in a text file in the user's application-data folder, one path
    /// a line.
    /// </summary>
    public class RecentFileList : MenuItem
    {
        /// <summary>
        /// Sent with MenuClick: the full path of the chosen entry.
        /// </summary>
        public class MenuClickEventArgs : EventArgs
        {
            public MenuClickEventArgs(string filepath)
            {
                Filepath = filepath;
            }

            /// <summary>
            /// The full path of the file.
            /// </summary>
            public string Filepath { get; private set; }
        }

        private readonly string _storePath;
        private readonly List<string> _files = new List<string>();
        private int _maxNumberOfFiles = 9;
        private int _maxPathLength = 50;

        /// <summary>
        /// Raised when an entry is clicked.
        /// </summary>
        public event EventHandler<MenuClickEventArgs> MenuClick;

        public RecentFileList()
        {
            Header = "Recent _Files";
            string appName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
            _storePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, "RecentFiles.txt");
            if (File.Exists(_storePath))
            {
                foreach (string line in File.ReadAllLines(_storePath))
                {
                    if (line.Length > 0)
                    {
                        _files.Add(line);
                    }
                }
            }
            ShowFiles();
        }

        /// <summary>
        /// How many files the list keeps.
        /// </summary>
        public int MaxNumberOfFiles
        {
            get { return _maxNumberOfFiles; }
            set
            {
                _maxNumberOfFiles = value;
                ShowFiles();
            }
        }

        /// <summary>
        /// Longest path shown in an entry; longer paths are shortened at the front.
        /// </summary>
        public int MaxPathLength
        {
            get { return _maxPathLength; }
            set
            {
                _maxPathLength = value;
                ShowFiles();
            }
        }

        /// <summary>
        /// Puts the file first in the list (moving it if it is already there), drops the oldest
        /// beyond MaxNumberOfFiles and saves the list.
        /// </summary>
        public void InsertFile(string filepath)
        {
            _files.RemoveAll(f => string.Equals(f, filepath, StringComparison.OrdinalIgnoreCase));
            _files.Insert(0, filepath);
            ShowFiles();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_storePath));
            File.WriteAllLines(_storePath, _files);
        }

        private void ShowFiles()
        {
            if (_files.Count > _maxNumberOfFiles)
            {
                _files.RemoveRange(_maxNumberOfFiles, _files.Count - _maxNumberOfFiles);
            }

            Items.Clear();
            for (int i = 0; i < _files.Count; i++)
            {
                string filepath = _files[i];
                var entry = new MenuItem();

                // "_" marks an access key in a header, so underscores in the path are doubled.
                entry.Header = "_" + (i + 1) + " " + Shorten(filepath).Replace("_", "__");
                entry.Click += (s, e) => MenuClick?.Invoke(this, new MenuClickEventArgs(filepath));
                Items.Add(entry);
            }
            IsEnabled = _files.Count > 0;
        }

        private string Shorten(string filepath)
        {
            if (filepath.Length <= _maxPathLength || _maxPathLength <= 3)
            {
                return filepath;
            }
            return "..." + filepath.Substring(filepath.Length - (_maxPathLength - 3));
        }
    }
}
