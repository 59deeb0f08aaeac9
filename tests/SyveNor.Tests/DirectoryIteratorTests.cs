using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SyveNor.Tests
{
    // A tree of root/{a.txt, b.log, c.dat} and root/sub/{d.txt, e.log}, removed after each test.
    public sealed class FolderTree : IDisposable
    {
        public FolderTree()
        {
            Root = Path.Combine(Path.GetTempPath(), "SyveNor.Tests." + Guid.NewGuid().ToString("N"));
            Sub = Path.Combine(Root, "sub");
            Directory.CreateDirectory(Sub);
            foreach (string file in new[] { "a.txt", "b.log", "c.dat", "sub/d.txt", "sub/e.log" })
            {
                File.WriteAllText(Path.Combine(Root, file), file);
            }
        }

        public string Root { get; private set; }
        public string Sub { get; private set; }
        public List<string> Extensions { get { return new List<string> { ".txt", ".log" }; } }

        public static bool NotB(string fileName)
        {
            return Path.GetFileName(fileName) != "b.log";
        }

        public static string Listing(Dictionary<string, List<string>> found)
        {
            return string.Join(" ", found.OrderBy(p => p.Key).Select(p => Path.GetFileName(p.Key) + ":" + string.Join(",", p.Value.OrderBy(f => f))));
        }

        public string Expected(bool withSubfolder)
        {
            string root = Path.GetFileName(Root) + ":a.txt";
            return withSubfolder ? root + " sub:d.txt,e.log" : root;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    // Each test runs through DirectoryIterator and, with throughFindFile, through DirectoryIteratorNM.
    public class DirectoryIteratorTests
    {
        private static Dictionary<string, List<string>> Scan(bool throughFindFile, string[] folders, bool subfolders,
            FolderTree tree, out Dictionary<string, Exception> notScanned)
        {
            Dictionary<string, List<string>> found;
            Exception error;
            object iterator = throughFindFile ? new DirectoryIteratorNM() : new DirectoryIterator();
            Assert.Equal(DirectoryIterator.ScanForFilesResults.OK,
                Scan(iterator, folders, subfolders, tree, FolderTree.NotB, out found, out notScanned, out error));
            Assert.Null(error);
            return found;
        }

        private static DirectoryIterator.ScanForFilesResults Scan(object iterator, string[] folders, bool subfolders, FolderTree tree,
            Func<string, bool> accept, out Dictionary<string, List<string>> found, out Dictionary<string, Exception> notScanned,
            out Exception error)
        {
            DirectoryIteratorNM iteratorNM = iterator as DirectoryIteratorNM;
            return iteratorNM != null
                ? iteratorNM.ScanForFilesInFolders(folders, subfolders, tree.Extensions, f => accept(f), null,
                    out found, out notScanned, out error)
                : ((DirectoryIterator)iterator).ScanForFilesInFolders(folders, subfolders, tree.Extensions, f => accept(f), null,
                    out found, out notScanned, out error);
        }

        // Starts a scan of the whole tree on a worker thread; with cancel, the first file found cancels it.
        private static void Start(bool throughFindFile, FolderTree tree, bool cancel, DirectoryIterator.CompletionCallBack completion)
        {
            if (throughFindFile)
            {
                DirectoryIteratorNM iterator = new DirectoryIteratorNM();
                iterator.ScanForFilesInFolders(new[] { tree.Root }, true, tree.Extensions,
                    f => { if (cancel) iterator.CancelThread(); return FolderTree.NotB(f); }, null, completion);
            }
            else
            {
                DirectoryIterator iterator = new DirectoryIterator();
                iterator.ScanForFilesInFolders(new[] { tree.Root }, true, tree.Extensions,
                    f => { if (cancel) iterator.CancelThread(); return FolderTree.NotB(f); }, null, completion);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Scans_synchronously_with_and_without_subfolders(bool throughFindFile)
        {
            using (FolderTree tree = new FolderTree())
            {
                Dictionary<string, Exception> notScanned;
                string missing = tree.Root + "-missing";

                Dictionary<string, List<string>> found = Scan(throughFindFile, new[] { tree.Root, missing }, true, tree, out notScanned);
                Assert.Equal(tree.Expected(true), FolderTree.Listing(found));
                // DirectoryIterator passes over a folder that does not exist; FindFile reports it
                Assert.Equal(throughFindFile ? new[] { missing } : new string[0], notScanned.Keys);

                found = Scan(throughFindFile, new[] { tree.Root }, false, tree, out notScanned);
                Assert.Equal(tree.Expected(false), FolderTree.Listing(found));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Scans_again_on_the_same_instance_from_a_clean_start(bool throughFindFile)
        {
            using (FolderTree tree = new FolderTree())
            {
                object iterator = throughFindFile ? new DirectoryIteratorNM() : new DirectoryIterator();
                Dictionary<string, List<string>> found;
                Dictionary<string, Exception> notScanned;
                Exception error;

                // the callback fails on the subfolder's d.txt, after the root's a.txt is found
                Assert.Equal(DirectoryIterator.ScanForFilesResults.Error, Scan(iterator, new[] { tree.Root }, true, tree,
                    f => { if (Path.GetFileName(f) == "d.txt") throw new IOException("unreadable"); return FolderTree.NotB(f); },
                    out found, out notScanned, out error));
                Assert.Equal("unreadable", error.Message);

                Assert.Equal(DirectoryIterator.ScanForFilesResults.OK, Scan(iterator, new[] { tree.Root }, true, tree, FolderTree.NotB,
                    out found, out notScanned, out error));
                Assert.Null(error);
                Assert.Equal(tree.Expected(true), FolderTree.Listing(found));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Scans_on_a_worker_thread_and_cancels(bool throughFindFile)
        {
            using (FolderTree tree = new FolderTree())
            {
                Dictionary<string, List<string>> found = null;
                DirectoryIterator.ScanForFilesResults result = 0;
                ManualResetEventSlim done = new ManualResetEventSlim();
                DirectoryIterator.CompletionCallBack completion = (files, notScanned, asynchResult, error) =>
                {
                    found = files;
                    result = asynchResult;
                    done.Set();
                };

                Start(throughFindFile, tree, false, completion);
                Assert.True(done.Wait(10000));
                Assert.Equal(DirectoryIterator.ScanForFilesResults.OK, result);
                Assert.Equal(tree.Expected(true), FolderTree.Listing(found));

                done.Reset();
                Start(throughFindFile, tree, true, completion);
                Assert.True(done.Wait(10000));
                Assert.Equal(DirectoryIterator.ScanForFilesResults.UserCancelled, result);
            }
        }
    }
}
