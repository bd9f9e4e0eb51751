/*
 * Parses the program's arguments into static flags and URL lists, which other code reads after
 * Parse returns. Each call first resets all four fields, so a later Parse replaces earlier results
 * rather than adding to them.
 */
using System;
using System.Collections.Generic;

namespace MediaSuite.Core
{
    /// <summary>
    /// What the program was started with: -settings, -shop, -convert URL or a bare URL (videos),
    /// -audio URL.
    /// </summary>
    public static class CommandLineParser
    {
        public static bool ShowSettings;
        public static bool ShowShop;
        public static List<string> ConvertUrls = new List<string>();
        public static List<string> AudioUrls = new List<string>();

        public static void Parse(string[] args)
        {
            ShowSettings = false;
            ShowShop = false;
            ConvertUrls = new List<string>();
            AudioUrls = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (string.Equals(arg, "-settings", StringComparison.OrdinalIgnoreCase))
                {
                    ShowSettings = true;
                }
                else if (string.Equals(arg, "-shop", StringComparison.OrdinalIgnoreCase))
                {
                    ShowShop = true;
                }
                else if (string.Equals(arg, "-convert", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    // The pre-increment takes the next argument as the URL whatever it is, so
                    // "-convert -shop" adds "-shop" as a URL. A trailing "-convert" with nothing
                    // after it falls through to the last branch and is dropped.
                    ConvertUrls.Add(args[++i]);
                }
                else if (string.Equals(arg, "-audio", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    AudioUrls.Add(args[++i]);
                }
                else if (!arg.StartsWith("-"))
                {
                    // Any other argument that starts with a dash, such as an unknown option, is
                    // ignored.
                    ConvertUrls.Add(arg);
                }
            }
        }
    }
}
