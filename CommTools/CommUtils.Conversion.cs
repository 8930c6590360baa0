/*
 * Rewrites strings: two helpers replace characters the platform disallows in file or path names,
 * one expands path placeholders and then applies caller-supplied replacements, and a pair adds or
 * removes a backslash before characters in a fixed set. The methods share no state, and the static
 * ones return null for null input.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CommTools
{
    public partial class CommUtils
    {
        public static string ConvertInvalidFileName(string fileName, char replacement = ' ')
        {
            if (fileName == null) return null;

            char[] invalidChars = Path.GetInvalidFileNameChars();

            // Each disallowed character is replaced in its own pass, so with the default
            // replacement "a:b" on Windows becomes "a b".
            foreach (char invalidChar in invalidChars)
                fileName = fileName.Replace(invalidChar, replacement);

            return fileName;
        }

        public static string ConvertInvalidPathName(string pathName, char replacement = ' ')
        {
            if (pathName == null) return null;

            char[] invalidChars = Path.GetInvalidPathChars();

            foreach (char invalidChar in invalidChars)
                pathName = pathName.Replace(invalidChar, replacement);

            return pathName;
        }

        public static string ConvertPath(string path, Dictionary<string, string> replaceTable = null)
        {
            if (path == null) return null;

            path = path.Replace("%RELATIVE_PATH%", ".");
            // This is the folder of the assembly holding this code, not the working directory that
            // "." refers to.
            path = path.Replace("%APPLICATION_PATH%", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            if (replaceTable != null)
            {
                // Entries run after the built-in placeholders, in dictionary order, so a later key
                // can match an earlier entry's output.
                foreach (KeyValuePair<string, string> entry in replaceTable)
                    path = path.Replace(entry.Key, entry.Value);
            }

            return path;
        }

        public string AddSlashes(string inputText)
        {
            // $0 is the whole match, so one backslash goes before each listed character.
            string outputText = Regex.Replace(inputText, @"[\000\010\011\012\015\032\042\047\134\140]", "\\$0");
            return outputText;
        }

        public string StripSlashes(string inputText)
        {
            // Only group 2 is kept, which drops the backslash that AddSlashes inserted.
            string outputText = Regex.Replace(inputText, @"(\\)([\000\010\011\012\015\032\042\047\134\140])", "$2");
            return outputText;
        }
    }
}
