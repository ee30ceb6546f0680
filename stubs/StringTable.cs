// Stand-in for the program's hidden string table: its encoded data is not part of the source,
// so no string is decoded and none is written in plain text; every number gives an empty string.
namespace DOCXMigrator
{
    internal static class StringTable
    {
        public static string Get(int id)
        {
            return string.Empty;
        }
    }
}
