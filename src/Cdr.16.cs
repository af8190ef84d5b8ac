namespace BriveVo
{
    internal static partial class Cdr
    {
    }
}
