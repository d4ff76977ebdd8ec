// Stand-in for the obfuscator's string table (CWthX4iNXlSXACSEIN.StringTable). The real table
// holds the program's hidden strings; this one holds none and answers an empty string for every
// number, so France to Japan fall back to the invariant culture, the launch separator is empty
// and Resources2's resource name is empty.
namespace CWthX4iNXlSXACSEIN
{
    internal static class StringTable
    {
        /// <summary>
        /// Returns the string stored under the given number: always empty here.
        /// </summary>
        internal static string Aj7Vt3iPH(int number)
        {
            return string.Empty;
        }
    }
}
