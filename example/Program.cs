using System;
using System.IO;
using SyveNor;

// Reads each file named on the command line as a compressed VBA "dir" stream and prints its project fields.
static class Program
{
    static void Main(string[] args)
    {
        foreach (string path in args)
        {
            byte[] compressed = File.ReadAllBytes(path);
            byte[] decoded = new Decompression().Decompress(compressed, compressed.Length);
            if (decoded == null)
            {
                Console.WriteLine(path + ": not a compressed container");
                continue;
            }

            DecodedDirStream dir = DirStreamParser.ParseDecodedDirStream(decoded);
            Console.WriteLine(path + ":");
            Console.WriteLine("  Name:         " + dir.ProjectName);
            Console.WriteLine("  Doc string:   " + dir.ProjectDocString);
            Console.WriteLine("  Code page:    " + dir.CodePage);
            Console.WriteLine("  System kind:  " + dir.SysKind);
            Console.WriteLine("  Version:      " + dir.VersionMajor + "." + dir.VersionMinor);
            Console.WriteLine("  Help file:    " + dir.ProjectHelpPath1);
            Console.WriteLine("  Help context: " + dir.HelpContext);
            Console.WriteLine("  Constants:    " + dir.ProjectConstants);
        }
    }
}
