using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BellaTo: its style and language dictionaries, read as XML (WPF does not run here), and the
    /// system tile's storage estimate, whose class runs here without WPF.
    /// </summary>
    public class BellaToTests : IDisposable
    {
        static readonly string Project = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../BellaTo");
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        readonly TempDir _dir = new TempDir();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            _dir.Dispose();
        }

        /// <summary>Each key with the kind it is: "Style:Image", "Style:Button", "ImageBrush", "String"...</summary>
        static Dictionary<string, string> Kinds(string file) =>
            XDocument.Load(Path.Combine(Project, file)).Root.Elements().Where(e => e.Attribute(X + "Key") != null)
                     .ToDictionary(e => e.Attribute(X + "Key").Value, e => e.Name.LocalName == "Style" ? "Style:" + (string)e.Attribute("TargetType") : e.Name.LocalName);

        /// <summary>The element type of a name: from the page's XAML, else from its declaration in the code.</summary>
        static string TypeOf(string file, string code, string name)
        {
            string xaml = Path.ChangeExtension(file, null);
            var element = File.Exists(xaml) ? XDocument.Load(xaml).Descendants().FirstOrDefault(e => (string)e.Attribute(X + "Name") == name) : null;
            return element?.Name.LocalName ?? Regex.Match(code, @"\b(\w+)\s+" + name + @"\b").Groups[1].Value;
        }

        [Fact]
        public void EveryKeyTheCodeAndTheXamlNameIsDefinedOfItsKind()
        {
            var defined = Kinds("Resource/Style/AlririoStyle_96.xaml").Concat(Kinds("Resource/MUI/en.xaml")).ToDictionary(p => p.Key, p => p.Value);
            var needed = new List<(string Key, string Kind)>();
            foreach (string file in Directory.GetFiles(Project, "*.cs"))
            {
                string code = File.ReadAllText(file);
                // Named outright: the cast or the target says what the key must be.
                foreach (Match m in Regex.Matches(code, @"(?:(\w+)\.\w+\s*=\s*)?(?:\((\w+)\))?\s*[\w.]*FindResource\(""(\w+)""\)(?:\s*as\s+(\w+))?"))
                    needed.Add((m.Groups[3].Value, m.Groups[2].Value == "Style" ? "Style:" + TypeOf(file, code, m.Groups[1].Value)
                                                  : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[4].Success ? m.Groups[4].Value : "String"));
                // Text keys handed on in variables (warnings, titles).
                needed.AddRange(Regex.Matches(code, @"""(MUI_\w+)""").Cast<Match>().Select(m => (m.Groups[1].Value, "string")));
                // Image styles handed on: tile pictures and page markers.
                needed.AddRange(Regex.Matches(code, @"new \w+PlgInfo\([^,]+,\s*""(\w+)""|\.Initialize\([^;]*""(\w+)""\);").Cast<Match>()
                                     .Select(m => (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, "Style:Image")));
                // Built at run time: a launcher's icon prefix + "on"/"off", a status picture + "_on"/"_off".
                foreach (Match m in Regex.Matches(code, @"new APPLanchPlg\([^;]*?@?""(\w+_)""|iconImg = ""(\w+_)"""))
                    needed.AddRange(new[] { "on", "off" }.Select(s => ((m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) + s, "Style:Image")));
                foreach (Match m in Regex.Matches(code, @"ModifyStatusValue\(this\.(\w+), \w+\.Data, ""(\w+)""\)"))
                    needed.AddRange(new[] { "_on", "_off" }.Select(s => (m.Groups[2].Value + s, "Style:" + TypeOf(file, code, m.Groups[1].Value))));
            }
            // Keys the XAML itself names.
            foreach (string xaml in Directory.GetFiles(Project, "*.xaml", SearchOption.AllDirectories))
                needed.AddRange(Regex.Matches(File.ReadAllText(xaml), @"\{(?:Static|Dynamic)Resource (\w+)\}").Cast<Match>().Select(m => (m.Groups[1].Value, "")));

            Assert.Subset(new HashSet<(string, string)>(needed), new HashSet<(string, string)> { ("MUI_BTRequired", "string"), ("SmartControlTile2_Bianco", "Style:Image"),
                ("img_PageOn_Blue", "Style:Image"), ("Abmusic_off", "Style:Image"), ("Connect_HelloKitty_off", "Style:Image") });
            Assert.All(needed.Distinct(), n =>
            {
                Assert.True(defined.TryGetValue(n.Key, out string kind), "missing " + n.Key);
                Assert.True(kind.StartsWith(n.Kind, StringComparison.OrdinalIgnoreCase) || (n.Kind == "Brush" && kind.EndsWith("Brush")), n.Key + " is " + kind + ", used as " + n.Kind);
            });
        }

        [Fact]
        public void StorageIsEstimatedOverTheFixedDisksOnly()
        {
            const string Host = @"\\PC\root\cimv2:";
            // The removable disk's "E:" is no drive here, so reading it would throw; the fixed disks
            // both hold this machine's root ("/" is Mono's drive name).
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _dir.File("wmi.txt", string.Join("\n", new[] { 0, 1, 2 }.SelectMany(i => new[] {
                @"[root\cimv2:Win32_DiskDrive]", "Index=" + i, @"DeviceID=\\.\PHYSICALDRIVE" + i, "MediaType=" + (i == 1 ? "Removable Media" : "Fixed hard disk media"),
                @"[root\cimv2:Win32_DiskPartition]", $"DeviceID=Disk #{i}, Partition #0", "DiskIndex=" + i, "Index=0",
                @"[root\cimv2:Win32_LogicalDisk]", "DeviceID=" + (i == 1 ? "E:" : "/" + i),
                @"[root\cimv2:Win32_LogicalDiskToPartition]", $"Antecedent={Host}Win32_DiskPartition.DeviceID=\"Disk #{i}, Partition #0\"",
                $"Dependent={Host}Win32_LogicalDisk.DeviceID=\"{(i == 1 ? "E:" : "/" + i)}\"" })) + "\n"));

            Type type = Type.GetType("BellaTo.EstimateStorage, BellaTo", true);
            object storage = Activator.CreateInstance(type);
            long Read(string name) => Convert.ToInt64(type.GetProperty(name).GetValue(storage));

            var root = new DriveInfo("/");
            long total = root.TotalSize >> 30, used = total - (root.TotalFreeSpace >> 30);
            Assert.Equal(2 * total, Read("TotalSize"));
            Assert.InRange(Read("OccupySize"), 2 * used - 2, 2 * used + 2);
            Assert.Equal(Math.Round(100.0 * Read("OccupySize") / Read("TotalSize")), Read("OccupyPercent"));
        }
    }
}
