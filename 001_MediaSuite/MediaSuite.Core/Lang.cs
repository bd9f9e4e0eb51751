namespace MediaSuite.Core
{
    /// <summary>
    /// The program ships no string table, so every key is its own text.
    /// </summary>
    public static class Lang
    {
        public static string GetText(string key)
        {
            return key;
        }
    }
}
