/*
 * Runs the same file scan as DirectoryIterator, with the same settings, callbacks and result
 * shape. Each root path, however, is enumerated by a FindFile object from CSharpTest.Net.IO
 * instead of by recursive Directory calls. The synchronous overload and the worker thread started
 * by the asynchronous overload both reset the shared fields and then call ScanForFiles once per
 * root. In ScanForFiles, the FileFound handler filters and groups the files, and the
 * FindFilesException handler records the paths that failed. Cancellation is polled inside
 * FileFound and stops the current enumeration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CSharpTest.Net.IO;

namespace SyveNor
{
    public class DirectoryIteratorNM
    {
        //properties supplied to start a new scan operation
        private volatile bool m_Includesubdirectories = true;
        /// <summary>
        /// Set by CancelThread and polled inside the FileFound handler.
        /// </summary>
        private volatile bool m_DropFilesCancelRequested;
        private volatile List<string> m_KnowExtensions;
        private volatile Exception m_Error;


        //call back provided from the main thread and invoked by the worker thread
        private volatile FileVerificatonCallBack m_CallbacForFileFound;
        private volatile ProgressCallBack m_ProgressCallBack;
        /// <summary>
        /// Uses DirectoryIterator's completion delegate and result enum, so both scanners report
        /// the same way.
        /// </summary>
        private volatile DirectoryIterator.CompletionCallBack m_CompletionCallBack;


        //Array of folders to scan
        private volatile string[] m_DirListForAsync;

        /// <summary>
        /// Filled by the FindFilesException handler, keyed by the path that the event reports.
        /// </summary>
        private volatile Dictionary<string, Exception>
                    m_NotAccessibleDirectories =
                    new Dictionary<string, Exception>();

        private volatile Dictionary<string, List<string>>
                    m_FoundFiles =
                    new Dictionary<string, List<string>>();
        /// <summary>
        /// Time of the last progress report, used with the 500 ms default below to throttle
        /// progress callbacks.
        /// </summary>
        private DateTime m_lastTimeRefreshed = DateTime.Now;

        private volatile int m_ProgressUpdateCallBackFrequency = 500;
        private volatile DirectoryIterator.ScanForFilesResults m_AsynchResult = DirectoryIterator.ScanForFilesResults.OK;

        public void CancelThread()
        {
            m_DropFilesCancelRequested = true;
        }

        /// <summary>
        /// Returns at once after starting a worker thread. Results are reported through
        /// CompletionCallback, which runs on that worker thread.
        /// </summary>
        public void ScanForFilesInFolders(string[] DirectoriesToScan,
             bool Includesubdirectories, List<string> ExtensionList,
             FileVerificatonCallBack CallbacForFileFound,
            ProgressCallBack ProgressCallBack,
            DirectoryIterator.CompletionCallBack CompletionCallback)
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
            m_DirListForAsync = DirectoriesToScan;
            Thread workerThread = new Thread(StartAsync);
            workerThread.Start();
        }

        private void StartAsync()
        {
            try
            {
                m_AsynchResult = DirectoryIterator.ScanForFilesResults.OK;
                if (m_DirListForAsync == null) return;

                foreach (var dirPath in m_DirListForAsync)
                    ScanForFiles(dirPath);

            }
            catch (Exception ex)
            {
                m_AsynchResult = DirectoryIterator.ScanForFilesResults.Error;
                m_Error = ex;
            }

            // After a cancellation, the remaining roots still get a ScanForFiles call, but the
            // FileFound handler cancels on their first entry. The overall outcome is set to
            // UserCancelled here.
            if (m_DropFilesCancelRequested)
                m_AsynchResult = DirectoryIterator.ScanForFilesResults.UserCancelled;

            m_CompletionCallBack?.Invoke(m_FoundFiles, m_NotAccessibleDirectories, m_AsynchResult, m_Error);
        }


        /// <summary>
        /// A null root list returns OK with all three outputs set to null rather than to empty
        /// dictionaries. Listing failures go into NotScannedFolders and do not change the OK
        /// result.
        /// </summary>
        public DirectoryIterator.ScanForFilesResults ScanForFilesInFolders(string[] DirectoriesToScan,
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
            try
            {
                if (DirectoriesToScan == null)
                {
                    FoundFiles = null; ExecutionError = null; NotScannedFolders = null;
                    return DirectoryIterator.ScanForFilesResults.OK;
                }

                foreach (var dirPath in DirectoriesToScan)
                    ScanForFiles(dirPath);

            }
            catch (Exception ex)
            {
                m_Error = ex;
            }

            FoundFiles = m_FoundFiles;
            NotScannedFolders = m_NotAccessibleDirectories;
            ExecutionError = m_Error;
            if (m_Error != null) { return DirectoryIterator.ScanForFilesResults.Error; }
            return DirectoryIterator.ScanForFilesResults.OK;
        }


        /// <summary>
        /// Enumerates one root with the "*" pattern and passes the include-subdirectories setting
        /// to FindFile, so that FindFile, not this method, decides how deep to go.
        /// </summary>
        private void ScanForFiles(string directory)
        {
            if (directory == null)
                return; //not expecting this one

            var ff = new FindFile(directory, "*", m_Includesubdirectories, true, true);
            ff.RaiseOnAccessDenied = false;
            // With exceptions passed as events, failures reach the FindFilesException handler
            // below and are recorded.
            ff.PassExceptionAsEvent = true;
            long counter = 0;
            long exceptionCount = 0;
            ff.FindFilesException += (o, e) =>
            {
                m_NotAccessibleDirectories[e.Path] = e.RaisedException;
            };

            // The handler runs for directories as well as files. Setting CancelEnumeration does
            // not return, so the current entry is still filtered and may still be collected.
            ff.FileFound += (o, e) =>
            {
                if (m_DropFilesCancelRequested)
                {
                    m_AsynchResult = DirectoryIterator.ScanForFilesResults.UserCancelled;
                    e.CancelEnumeration = true;
                }

                if (e.IsDirectory)
                    return;
                string path = e.FullPath;
                bool fileIsCandidate = true;
                if (m_KnowExtensions != null)
                {
                    // Lowercased so that the extension matches list entries in the same format
                    // that DirectoryIterator uses.
                    var ext = e.Extension.ToLower();
                    if (!m_KnowExtensions.Contains(ext)) fileIsCandidate = false;
                }

                if (fileIsCandidate && (m_CallbacForFileFound != null))
                {
                    if (!m_CallbacForFileFound(path)) fileIsCandidate = false;
                }

                if (fileIsCandidate)
                {
                    // Groups the file by its parent directory, giving the same result layout as
                    // DirectoryIterator.
                    string dir = System.IO.Path.GetDirectoryName(path);
                    if (m_FoundFiles.ContainsKey(dir))
                    { m_FoundFiles[dir].Add(System.IO.Path.GetFileName(path)); }
                    else
                        m_FoundFiles.Add(dir, new List<string> { System.IO.Path.GetFileName(path) });
                }

                // Every file seen, whether accepted or not, can trigger a progress report, at most
                // once per interval.
                var callBack = m_ProgressCallBack;

                if (callBack != null)
                {
                    if (DateTime.Now.Subtract(m_lastTimeRefreshed).TotalMilliseconds > m_ProgressUpdateCallBackFrequency)
                    {
                        m_lastTimeRefreshed = DateTime.Now;
                        m_ProgressCallBack(path);
                    }
                }

            };

            var sw = Stopwatch.StartNew();

            ff.Find();

            // Writes a timing summary to the console for each root scanned.
            Console.WriteLine("Found : " + counter + " exceptions  " + exceptionCount + " in " + sw.Elapsed.TotalSeconds + " seconds");
        }
        /// <summary>
        /// Has the same signature as DirectoryIterator's delegate but is a separate type, so a
        /// DirectoryIterator.FileVerificatonCallBack value cannot be passed here without
        /// conversion.
        /// </summary>
        public delegate bool FileVerificatonCallBack(string FileName);

        public delegate void ProgressCallBack(string FileName);
    }
}
