namespace SyveNor
{
    public enum SysKinds
    {
        Win16,
        Win32,
        Mac,
        Win64,
        Unknown
    }
}
