using System.Text;

namespace SyveNor
{
    public static class Utils
    {
        static Utils()
        {
            // the Windows code pages (1252, 932, ...) are only known once this provider is registered
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static string CodePageToUNICODE(byte[] bytes, int codePage)
        {
            return Encoding.GetEncoding(codePage).GetString(bytes);
        }
    }
}
