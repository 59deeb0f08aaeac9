using System.Runtime.InteropServices;
using System.Text;

namespace SyveNor
{
    internal static class WindowsNativeAPI
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);
    }
}
