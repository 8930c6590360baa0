/*
 * Covers IniTable and KeyValuePairs, which read INI text into sections and keys looked up without
 * regard to case and write it back. It also covers IniTextReplacer, which fills the %Name%
 * placeholders in [Script] lines from the names listed under [Variable].
 */
using CommTools;
using System.IO;
using Xunit;

namespace Tests
{
    public class IniTests
    {
        /// <summary>
        /// Holds a comment, double- and single-quoted values, an empty value, a section without
        /// keys, a line without '=' and a header with a trailing space.
        /// </summary>
        const string Sample = "; comment\n[Main]\nName = \"  spaced  \"\nPath='C:\\x'\nEmpty=\n[EmptySec]\nstray line\n[Other] \nKey=1\n";

        [Fact]
        public void ReadModifyWriteRoundTrip()
        {
            using (var dir = new TempDir())
            {
                string path = dir.File("a.ini", Sample);
                var table = new IniTable(path);

                // Section and key lookups ignore case, and outer quotes are stripped while the
                // spaces inside stay.
                Assert.Equal("  spaced  ", table["main"]["NAME"]);
                Assert.Equal(@"C:\x", table["Main", "Path"]);
                Assert.Equal(new[] { "Main", "EmptySec", "Other" }, table.Sections);
                Assert.True(table.ContainsKey("key"));
                Assert.True(table.TryGetValue("other", out KeyValuePairs other) && other["Key"] == "1");
                Assert.False(table.TryGetValue("Key", out _));   // a key is no section, and none is added

                table["Other"]["New"] = "v";
                string copy = dir.File("b.ini");
                Assert.True(table.WriteToFile(copy));

                // Writing keeps the comment and the stray line, drops spaces around '=' and after
                // [Other], and writes the single-quoted path bare. Only the value with spaces gets
                // double quotes back.
                Assert.Equal(new[] { "; comment", "[Main]", "Name=\"  spaced  \"", @"Path=C:\x", "Empty=", "[EmptySec]", "stray line", "[Other]", "Key=1", "New=v" },
                             File.ReadAllLines(copy));
                Assert.Equal("v", IniTable.GetValue(copy, "other", "NEW"));

                // Section names are trimmed, so " " and "" name the same section.
                table[" "]["k"] = "v";   // a section with an empty name keeps its keys too
                Assert.Equal("v", table[""]["k"]);
            }
        }

        [Fact]
        public void GetValueGivesNullForWhatIsMissingAndEmptyForAnEmptyValue()
        {
            using (var dir = new TempDir())
            {
                string path = dir.File("a.ini", Sample);
                Assert.Equal("", IniTable.GetValue(path, "Main", "Empty"));
                Assert.Null(IniTable.GetValue(path, "Main", "Missing"));
                Assert.Null(IniTable.GetValue(path, "Nowhere", "Key"));
                Assert.Null(IniTable.GetValue(dir.File("none.ini"), "Main", "Name"));
            }
        }

        [Fact]
        public void KeyValuePairsReadsMissingKeysAsEmptyAndTrimsIndexerKeys()
        {
            var pairs = new KeyValuePairs();
            // The indexer trims keys and ignores case. A missing key reads as "" instead of
            // throwing, and Remove matches the key case-insensitively.
            pairs[" Key "] = "1";
            Assert.Equal("1", pairs["KEY"]);
            Assert.Equal("", pairs["other"]);
            Assert.True(pairs.Remove(new System.Collections.Generic.KeyValuePair<string, string>("key", "1")));
            Assert.Empty(pairs);
        }

        const string Template = "[Variable]\nDisk=\nLetter=\nFixed=yes\n[Script]\n1=select disk %Disk%\n2=assign letter=%Letter%\n3=rem %Fixed%\n";

        [Fact]
        public void TemplateFillsItsScript()
        {
            using (var dir = new TempDir())
            {
                string template = dir.File("t.ini", Template);
                // Fixed already has a value, so only Disk and Letter are listed, and %Fixed% is
                // left literal in the script.
                Assert.Equal(new[] { "Disk", "Letter" }, IniTextReplacer.GetVariableNames(template));

                string script = dir.File("t.txt");
                IniTextReplacer.Create(template, new object[] { 2, "S" }, script);
                Assert.Equal(new[] { "select disk 2", "assign letter=S", "rem %Fixed%" }, File.ReadAllLines(script));
            }
        }
    }
}
