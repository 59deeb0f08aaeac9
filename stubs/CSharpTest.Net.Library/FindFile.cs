// Stand-in for FindFile of the package CSharpTest.Net.Library, which the NuGet registry here does not
// serve. It holds only what SyveNor's DirectoryIteratorNM calls, and walks the folders with System.IO.
using System;
using System.IO;
using System.IO.Enumeration;

namespace CSharpTest.Net.IO
{
    public class FileFoundEventArgs : EventArgs
    {
        internal FileFoundEventArgs(FileSystemInfo entry)
        {
            FullPath = entry.FullName;
            Extension = entry.Extension;
            IsDirectory = entry is DirectoryInfo;
        }

        public string FullPath { get; private set; }
        public string Extension { get; private set; }
        public bool IsDirectory { get; private set; }
        public bool CancelEnumeration { get; set; }
    }

    public class FindFilesErrorEventArgs : EventArgs
    {
        internal FindFilesErrorEventArgs(string path, Exception raisedException)
        {
            Path = path;
            RaisedException = raisedException;
        }

        public string Path { get; private set; }
        public Exception RaisedException { get; private set; }
    }

    public class FindFile
    {
        private readonly string m_RootDirectory;
        private readonly string m_FilePattern;
        private readonly bool m_Recursive;
        private readonly bool m_IncludeFolders;
        private readonly bool m_IncludeFiles;

        public FindFile(string rootDirectory, string filePattern, bool recursive, bool includeFolders, bool includeFiles)
        {
            m_RootDirectory = rootDirectory;
            m_FilePattern = filePattern;
            m_Recursive = recursive;
            m_IncludeFolders = includeFolders;
            m_IncludeFiles = includeFiles;
        }

        public bool RaiseOnAccessDenied { get; set; }

        public bool PassExceptionAsEvent { get; set; }

        public event EventHandler<FileFoundEventArgs> FileFound;

        public event EventHandler<FindFilesErrorEventArgs> FindFilesException;

        public void Find()
        {
            Walk(m_RootDirectory);
        }

        // Returns false once a FileFound handler has cancelled the enumeration.
        private bool Walk(string directory)
        {
            FileSystemInfo[] entries;
            try
            {
                entries = new DirectoryInfo(directory).GetFileSystemInfos();
            }
            catch (Exception ex)
            {
                if (PassExceptionAsEvent)
                {
                    FindFilesException?.Invoke(this, new FindFilesErrorEventArgs(directory, ex));
                    return true;
                }
                if (ex is UnauthorizedAccessException && !RaiseOnAccessDenied)
                {
                    return true;
                }
                throw;
            }

            foreach (FileSystemInfo entry in entries)
            {
                bool isDirectory = entry is DirectoryInfo;
                if ((isDirectory ? m_IncludeFolders : m_IncludeFiles)
                    && FileSystemName.MatchesSimpleExpression(m_FilePattern, entry.Name))
                {
                    FileFoundEventArgs args = new FileFoundEventArgs(entry);
                    FileFound?.Invoke(this, args);
                    if (args.CancelEnumeration)
                    {
                        return false;
                    }
                }
                if (isDirectory && m_Recursive && !Walk(entry.FullName))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
