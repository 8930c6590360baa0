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
    /// BellaTo's style and language dictionaries, read as XML (WPF does not run here): every key
    /// the portal asks for is there and of the kind it casts to.
    /// </summary>
    public class BellaToResourceTests
    {
        static readonly string Project = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_BellaTo");
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Each key with the kind it is: "Style:Image", "Style:Button", "ImageBrush", "String"...</summary>
        static Dictionary<string, string> Kinds(string file)
        {
            var elements = XDocument.Load(Path.Combine(Project, file)).Root.Elements().Where(e => e.Attribute(X + "Key") != null)
                                    .ToDictionary(e => e.Attribute(X + "Key").Value);
            return elements.ToDictionary(e => e.Key, e => e.Value.Name.LocalName == "Style" ? "Style:" + (string)e.Value.Attribute("TargetType") : e.Value.Name.LocalName);
        }

        static IEnumerable<string> Pairs(params string[] prefixes) => prefixes.SelectMany(p => new[] { p + "on", p + "off" });

        static readonly string[] Images = new[] { "Logo", "Logo_Kitty", "Connection", "Connection_HelloKitty",
                "AlririoDriveTile1", "AlririoDriveTile2", "AlririoDriveTile3", "StyleQRCode", "StyleQRCode_China", "img_PageOn", "img_PageOn_Pink", "img_PageOn_Blue" }
            .Concat(Pairs("Dorrilix_", "Dorrilix_HelloKitty_", "Dorrilix_Batman_", "Dorrilix_Bianco_", "Remote_", "Remote_HelloKitty_", "Connect_", "Connect_HelloKitty_",
                          "CareCenter_", "Raidsetup_", "Abmedia_", "Abmusic_", "Abphoto_"))
            .Concat(new[] { "SmartControlTile1", "SmartControlTile2" }.SelectMany(t => new[] { t, t + "_HelloKitty", t + "_Batman", t + "_Bianco" }))
            .ToArray();

        static readonly string[] Buttons = { "SettingSmall", "SettingSmall_Kitty", "CloseWindow", "CloseWindow_pink", "CloseWindowSmall", "CloseWindowSmall_Pink",
            "Minimize_Small", "Minimize_Small_Pink", "Minimize_Large", "Minimize_Large_Pink", "StyleBtnGeneral", "StyleBtnGeneral_HelloKitty",
            "SmartControlTileLeftArrow", "SmartControlTileLeftArrow_pink", "SmartControlTileRightArrow", "SmartControlTileRightArrow_pink" };

        static readonly string[] Brushes = { "img_LoadingWndBG", "img_LoadingWndBG_HelloKitty", "Waiting_Black_32", "Waiting_Black_24", "Waiting_Black_20", "Waiting_White_24" };

        static readonly string[] Strings = { "MUI_Mobile", "MUI_Connected", "MUI_Disconnected", "MUI_SCPage1", "MUI_SCPage2", "MUI_SCPage3", "MUI_SetAsAlririoDrive",
            "MUI_AlririoDriveDesc", "MUI_AlririoDriveSet", "MUI_AlririoDriveSetTitle", "MUI_AlririoDriveUnSet", "MUI_AlririoDriveUnSetTitle",
            "MUI_AlririoDriveInfo1", "MUI_AlririoDriveInfo2", "MUI_AlririoDriveInfo3", "MUI_BTInvisible", "MUI_BTInvisibleDesc", "MUI_BTRequired",
            "MUI_BTRequiredDesc1", "MUI_BTRequiredDesc2", "MUI_MakeVisible", "MUI_TurnOn", "MUI_Cancel" };

        [Fact]
        public void EveryKeyIsThereOfItsKind()
        {
            var style = Kinds("Resource/Style/AlririoStyle_96.xaml");
            var text = Kinds("Resource/MUI/en.xaml");
            Assert.All(Images, k => Assert.Equal("Style:Image", style.TryGetValue(k, out string kind) ? kind : "missing " + k));
            Assert.All(Buttons, k => Assert.Equal("Style:Button", style.TryGetValue(k, out string kind) ? kind : "missing " + k));
            Assert.All(Brushes, k => Assert.Equal("ImageBrush", style.TryGetValue(k, out string kind) ? kind : "missing " + k));
            Assert.All(Strings, k => Assert.Equal("String", text.TryGetValue(k, out string kind) ? kind : "missing " + k));
        }

        [Fact]
        public void EveryKeyTheCodeNamesIsDefined()
        {
            var keys = new HashSet<string>(Kinds("Resource/Style/AlririoStyle_96.xaml").Keys.Concat(Kinds("Resource/MUI/en.xaml").Keys));
            var named = Directory.GetFiles(Path.Combine(Project, "src"), "*.cs")
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"FindResource\(""([^""]+)""\)").Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToList();
            Assert.NotEmpty(named);
            Assert.DoesNotContain(named, k => !keys.Contains(k));
        }

        [Fact]
        public void TheTextCarriesTheTokensTheCodeReplaces()
        {
            var text = XDocument.Load(Path.Combine(Project, "Resource/MUI/en.xaml")).Root.Elements().ToDictionary(e => e.Attribute(X + "Key").Value, e => e.Value);
            string desc = text["MUI_AlririoDriveDesc"];
            Assert.InRange(desc.IndexOf("{0}"), 0, desc.IndexOf("{1}"));
            Assert.Contains("%www.alririo.com/Acerdrive%", text["MUI_AlririoDriveInfo1"]);
            Assert.Contains("%Alririo Drive%", text["MUI_AlririoDriveInfo2"]);
            Assert.Contains("%AppName%", text["MUI_SCPage3"]);
            Assert.Contains("%Dorrilix One%", text["MUI_SCPage1"]);
        }

        [Fact]
        public void ThePlaceholderImageIsShippedAsAResource()
        {
            string style = File.ReadAllText(Path.Combine(Project, "Resource/Style/AlririoStyle_96.xaml"));
            string image = Regex.Match(style, @"component/([^""]+\.png)").Groups[1].Value;
            Assert.True(File.Exists(Path.Combine(Project, image)), image);
            Assert.Contains("<Resource Include=\"" + image.Replace('/', '\\') + "\"", File.ReadAllText(Path.Combine(Project, "BellaTo.csproj")));
        }
    }
}
