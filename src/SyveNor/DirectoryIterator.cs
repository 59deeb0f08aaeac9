/*
 * Walks a list of directories and files recursively and collects the files whose lowercased
 * extension is in an optional list and that an optional caller predicate accepts, grouping them by
 * parent directory. One overload runs the walk synchronously and returns the results through out
 * parameters. The other starts a worker thread whose StartAsync runs the same walk and then
 * reports through a completion callback. Both overloads reset the shared per-scan fields before
 * DropFiles recurses, so an instance should run one scan at a time. Directories that cannot be
 * listed are recorded with their exception, and the scan goes on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;

namespace SyveNor
{
    public class DirectoryIterator
    {
        //properties supplied to start a new scan operation
        private volatile bool m_Includesubdirectories = true;
        /// <summary>
        /// Set by CancelThread from another thread and polled by DropFiles before each entry. It is
        /// volatile so that the scanning thread sees the change.
        /// </summary>
        private volatile bool m_DropFilesCancelRequested;
        /// <summary>
        /// Entries are compared against the lowercased result of Path.GetExtension, so they need
        /// the leading dot and lowercase letters, for example ".txt". A null list accepts every
        /// extension.
        /// </summary>
        private volatile List<string> m_KnowExtensions;
        private volatile Exception m_Error;
        
        //call back provided from the main thread and invoked by the worker thread
        private volatile FileVerificatonCallBack m_CallbacForFileFound;
        private volatile ProgressCallBack m_ProgressCallBack;
        private volatile CompletionCallBack m_CompletionCallBack;
        
        //Array of folders to scan
        private volatile string[] m_DirListForAsync;

        [Flags]
        public enum ScanForFilesResults
        {OK = 1,
            UserCancelled =2,
            Error = 3}

        //shared variables and properties (used by sync and async operations)
        private volatile Dictionary<string, Exception>
                    m_NotAccessibleDirectories =
                    new Dictionary<string, Exception>();

        /// <summary>
        /// Keyed by the directory path from Path.GetDirectoryName. Each value lists the bare names
        /// of the files accepted in that directory.
        /// </summary>
        private volatile Dictionary<string, List<string>>
                    m_FoundFiles =
                    new Dictionary<string, List<string>>();
        /// <summary>
        /// Time of the last progress report. DropFiles compares it with the current time to
        /// throttle progress callbacks.
        /// </summary>
        private DateTime m_lastTimeRefreshed = DateTime.Now;
        /// <summary>
        /// Recursion depth of DropFiles. It is 1 while the caller's top-level list is processed,
        /// and deeper calls only descend into directories when subdirectories are included.
        /// </summary>
        private volatile int m_DropFilesDirLevel;
        /// <summary>
        /// Minimum gap, in milliseconds, between two progress callbacks.
        /// </summary>
        private volatile int m_ProgressUpdateCallBackFrequency = 500;
        private volatile ScanForFilesResults m_AsynchResult = ScanForFilesResults.OK;

        /// <summary>
        /// The walk stops at the next entry it checks. The asynchronous path then reports
        /// UserCancelled with whatever was collected up to that point.
        /// </summary>
        public void CancelThread()
        {
            m_DropFilesCancelRequested = true;
        }

        /// <summary>
        /// Stores the settings, clears the results of any earlier scan and starts a new thread,
        /// then returns at once. Results arrive through CompletionCallback, which runs on the
        /// worker thread and not on the caller's thread.
        /// </summary>
        public void ScanForFilesInFolders(string[] DirectoriesToScan,
             bool Includesubdirectories, List<string> ExtensionList,
             FileVerificatonCallBack CallbacForFileFound,
            ProgressCallBack ProgressCallBack,
            CompletionCallBack CompletionCallback)
        {
            m_Includesubdirectories = Includesubdirectories;
            m_KnowExtensions = ExtensionList;
            m_CallbacForFileFound = CallbacForFileFound;
            m_ProgressCallBack = ProgressCallBack;
            m_CompletionCallBack = CompletionCallback;
            m_DropFilesCancelRequested = false;
            m_Error = null;
            m_FoundFiles = new Dictionary<string, List<string>>();
            m_NotAccessibleDirectories = new Dictionary<string, Exception>();
            m_DropFilesDirLevel = 0;
            m_DirListForAsync = DirectoriesToScan;
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // the scan finishes.
            Thread workerThread = new Thread(StartAsync);
            workerThread.Start();
        }

        private void StartAsync()
        {
            try
            {
                m_AsynchResult = ScanForFilesResults.OK;
                DropFiles(m_DirListForAsync);
            }
            catch (Exception ex)
            {
                m_AsynchResult = ScanForFilesResults.Error;
                m_Error = ex;
            }
            // Cancellation takes precedence over both OK and Error, because DropFiles returns
            // quietly when it sees the flag.
            if (m_DropFilesCancelRequested) { m_AsynchResult = ScanForFilesResults.UserCancelled; }
            // With a null completion callback the results of the scan are not delivered anywhere.
            m_CompletionCallBack?.Invoke(m_FoundFiles, m_NotAccessibleDirectories, m_AsynchResult, m_Error);
        }


        /// <summary>
        /// Returns Error only when an exception escapes DropFiles. Per-directory listing failures
        /// go into NotScannedFolders and still give OK, and a cancelled scan also returns OK with
        /// partial results.
        /// </summary>
        public ScanForFilesResults ScanForFilesInFolders(string[] DirectoriesToScan,
                     bool Includesubdirectories, List<string> ExtensionList,
                     FileVerificatonCallBack CallbacForFileFound,
                     ProgressCallBack ProgressCallBack,
                    out Dictionary<string, List<string>> FoundFiles,
                    out Dictionary<string, Exception> NotScannedFolders,
                    out Exception ExecutionError)
        {
            m_Includesubdirectories = Includesubdirectories;
            m_KnowExtensions = ExtensionList;
            m_CallbacForFileFound = CallbacForFileFound;
            m_ProgressCallBack = ProgressCallBack;
            m_DropFilesCancelRequested = false;
            m_Error = null;
            m_FoundFiles = new Dictionary<string, List<string>>();
            m_NotAccessibleDirectories = new Dictionary<string, Exception>();
            m_DropFilesDirLevel = 0;
            try
            {
                DropFiles(DirectoriesToScan);
            }
            catch (Exception ex)
            {
                m_Error = ex;
            }

            FoundFiles = m_FoundFiles;
            NotScannedFolders = m_NotAccessibleDirectories;
            ExecutionError = m_Error;
            if (m_Error != null) { return ScanForFilesResults.Error; }
            return ScanForFilesResults.OK;
        }

        /// <summary>
        /// An entry is handled as a directory if it exists as one and the depth rule allows it;
        /// otherwise it is handled as a file. For example, scanning C:\a without subdirectories:
        /// depth 1 passes C:\a's files back in at depth 2, where they are collected. Its
        /// subdirectories are then passed in at depth 2, where they fail the depth test and
        /// File.Exists, so they are skipped.
        /// </summary>
        private void DropFiles(string[] DirectoriesOrFilesToScan)
        {
            if (DirectoriesOrFilesToScan == null) { return; }
            m_DropFilesDirLevel++;
            foreach (string dirPath in DirectoriesOrFilesToScan)
            {
                // Checked once per entry. After an inner call returns, each enclosing loop sees
                // the same flag at its next entry and returns too.
                if (m_DropFilesCancelRequested) { m_AsynchResult = ScanForFilesResults.UserCancelled; return; }
                if (m_DropFilesDirLevel == 1 || m_Includesubdirectories)
                {
                    if (Directory.Exists(dirPath))
                    {
                        string[] files = null;
                        try
                        {
                            // Paths of 220 characters or more are listed through a shortened form
                            // written into a 248-character buffer. The returned file paths use
                            // that form, so the FoundFiles keys for such directories differ from
                            // the long path.
                            if (dirPath.Length >= 220)
                            {
                                //switch to short path, as in C# framework there is 256 char path length limitation (FW 4.0).

                                //get a short path, not going to do a reverse transition
                                StringBuilder retShortPath = new StringBuilder(248);
                                WindowsNativeAPI.GetShortPathName(dirPath, retShortPath, retShortPath.Capacity);
                                files = Directory.GetFiles(retShortPath.ToString());
                            }
                            else
                            {
                                files = Directory.GetFiles(dirPath);
                            }


                        }
                        catch (Exception ex)
                        {
                            // A failure to list the files still lets the code try the
                            // subdirectories. If listing the subdirectories also fails, that
                            // exception overwrites this one under the same key.
                            m_NotAccessibleDirectories[dirPath] = ex;

                        }
                        if (files != null)
                        {
                            DropFiles(files);
                        }

                        string[] dirs = null;
                        try
                        {
                            dirs = Directory.GetDirectories(dirPath);
                        }
                        catch (Exception ex)
                        {
                            m_NotAccessibleDirectories[dirPath] = ex;
                        }

                        if (dirs != null)
                        {
                            DropFiles(dirs);
                        }
                        // Skips the file test for an entry that was already handled as a
                        // directory.
                        continue;
                    }
                }

                // Reached for files and for directories skipped by the depth rule. Those
                // directories, and paths that no longer exist, fail this test and are ignored.
                if (File.Exists(dirPath))
                {
                    bool FileIsCandidate = true;
                    if (m_KnowExtensions != null)
                    {
                        string ext = Path.GetExtension(dirPath).ToLower();
                        if (!m_KnowExtensions.Contains(ext)) { FileIsCandidate = false; }
                    }
                    // The caller's predicate runs only for files that pass the extension filter,
                    // and it runs on the scanning thread.
                    if (FileIsCandidate && (m_CallbacForFileFound != null))
                    {
                        if (!m_CallbacForFileFound(dirPath)) { FileIsCandidate = false; }
                    }

                    if (FileIsCandidate)
                    {
                        string path = Path.GetDirectoryName(dirPath);
                        if (m_FoundFiles.ContainsKey(path))
                        { m_FoundFiles[path].Add(Path.GetFileName(dirPath)); }
                        else
                        {
                            m_FoundFiles.Add(path, new List<string> { Path.GetFileName(dirPath) });
                        }
                    }

                    // Progress is reported for every file seen, whether accepted or not, at most
                    // once per interval. With the 500 ms default, a file seen 300 ms after the
                    // last report is not reported, while one seen at 600 ms is reported and
                    // restarts the timer.
                    ProgressCallBack CallBack = m_ProgressCallBack;

                    if (CallBack != null)
                    {
                        if (DateTime.Now.Subtract(m_lastTimeRefreshed).TotalMilliseconds > m_ProgressUpdateCallBackFrequency)
                        {
                            m_lastTimeRefreshed = DateTime.Now;
                            m_ProgressCallBack(dirPath);
                        }
                    }
                }
            }
            m_DropFilesDirLevel--;

        }

        /// <summary>
        /// Receives the collected files, the directories that failed, the outcome and any exception
        /// that escaped the walk.
        /// </summary>
        public delegate void CompletionCallBack(Dictionary<string, List<string>> FoundFiles,
                                                Dictionary<string, Exception> NotAccessibleDirectories,
                                                ScanForFilesResults asynchResult,
                                                Exception ErrorInfo);

        /// <summary>
        /// Returns false to exclude a file that has already passed the extension filter.
        /// </summary>
        public delegate bool FileVerificatonCallBack(string FileName);

        public delegate void ProgressCallBack(string FileName);

    }
}
