/*
 * Feeds SM raw SMBIOS tables built by hand through the WMI repository file named by
 * WMI_REPOSITORY, then checks what GetSMInfo extracts. Structure lays out one structure as a
 * header, the formatted bytes and a string set. Read joins the structures, writes them as the
 * SMBiosData of MSSMBios_RawSMBiosTables, and only then constructs SM. GetSMInfo(type) gives one
 * field dictionary per structure of that type, and GetSMInfo(type, field) gives that field's value
 * from each of them in table order.
 */
using SMBIOS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>SM over raw SMBIOS tables laid out as firmware writes them, served by the WMI stand-in.</summary>
    public class SmbiosTests : IDisposable
    {
        readonly TempDir _dir = new TempDir();

        public void Dispose()
        {
            // Cleared so that SM instances created later do not read this test's file.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            _dir.Dispose();
        }

        /// <summary>One structure: header, the formatted bytes after it, then its string set.</summary>
        static byte[] Structure(byte type, byte length, ushort handle, byte[] formatted, params string[] strings)
        {
            // The header is the type, the length, then the handle in little-endian order, low byte
            // first.
            var bytes = new List<byte> { type, length, (byte)handle, (byte)(handle >> 8) };
            bytes.AddRange(formatted);
            // The length byte must count the header plus the formatted bytes, so a table below
            // whose lengths disagree fails here, at build time.
            Assert.Equal(length, bytes.Count);
            foreach (string s in strings)
            {
                bytes.AddRange(Encoding.UTF8.GetBytes(s));
                bytes.Add(0);
            }
            // A structure without strings still has to end in two zero bytes: this extra 0 plus
            // the final one. With strings, the last string's terminator plus the final 0 make the
            // pair.
            if (strings.Length == 0) bytes.Add(0);
            bytes.Add(0);
            return bytes.ToArray();
        }

        static readonly byte[] Bios = Structure(0, 0x12, 0, new byte[] { 1, 2, 0, 0xE8, 3, 0x0F, 0, 0, 0, 0, 0, 0, 0, 0 }, "Vendor", "1.0", "01/01/2024");
        static readonly byte[] System = Structure(1, 0x1B, 1, new byte[] { 1, 2, 3, 4,
            0x78, 0x56, 0x34, 0x12, 0x34, 0x12, 0x78, 0x56, 1, 2, 3, 4, 5, 6, 7, 8, 6, 5, 6 },
            "Acme", "Box 9", "v2", "SN123", "SKU-7", "Family X");
        static readonly byte[] Dimm1 = Structure(17, 0x22, 0x11, new byte[] { 0x10, 0, 0xFE, 0xFF, 72, 0, 64, 0, 0x00, 0x20, 0x09, 0, 1, 2, 0x1A, 0x80, 0,
            0x60, 0x09, 3, 4, 0, 5, 2, 0, 0, 0, 0, 0x60, 0x09 }, "DIMM A", "BANK 0", "Hynix", "S1", "PART-A");
        static readonly byte[] Dimm2 = Structure(17, 0x28, 0x12, new byte[] { 0x10, 0, 0xFE, 0xFF, 64, 0, 64, 0, 0xFF, 0x7F, 0x0D, 0, 1, 0, 0x1A, 0x80, 0,
            0x80, 0x0C, 2, 0, 0, 3, 2, 0, 0x80, 0, 0, 0x80, 0x0C, 0xB0, 0x04, 0xB0, 0x04, 0xB0, 0x04 }, "DIMM B", "Samsung", "PART-B");
        static readonly byte[] Dimm3 = Structure(17, 0x1C, 0x13, new byte[] { 0x10, 0, 0xFE, 0xFF, 64, 0, 64, 0, 0x00, 0x10, 0x09, 0, 1, 0, 0x18, 0x80, 0,
            0x40, 0x06, 0, 0, 0, 2, 1 }, "DIMM C", "PART-C");
        /// <summary>
        /// Type 127, with length 4 and no strings, closes the table.
        /// </summary>
        static readonly byte[] End = Structure(127, 4, 0xFFFF, new byte[0]);

        SM Read(params byte[][] structures)
        {
            byte[] table = structures.SelectMany(s => s).ToArray();
            // The bytes are written as space-separated hex pairs after "bytes:", and Size gives
            // the table length in bytes.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", _dir.File("wmi.txt", string.Join("\n",
                @"[root\wmi:MSSMBios_RawSMBiosTables]", @"InstanceName=ACPI\PNP0C14\0_0", "Size=" + table.Length,
                "SMBiosData=bytes:" + BitConverter.ToString(table).Replace("-", " "), "")));
            return new SM();
        }

        /// <summary>
        /// Picks one field's value from the n-th structure of the type, where n = 0 is the first in
        /// the table.
        /// </summary>
        static string Field(SM sm, int type, int field, int n = 0) => sm.GetSMInfo(type, field)[n];

        [Fact]
        public void ReadsSystemAndMemoryDevices()
        {
            SM sm = Read(Bios, System, Dimm1, Dimm2, End);
            Assert.Equal(new[] { "Acme", "Box 9", "v2", "SN123", "SKU-7", "Family X" },
                         new[] { SM._SystemInfo.Manufacturer, SM._SystemInfo.ProductName, SM._SystemInfo.Version, SM._SystemInfo.SerialNumber, SM._SystemInfo.SKUnumber, SM._SystemInfo.Family }
                             .Select(f => Field(sm, 1, (int)f)));
            // Values come back as decimal strings, one per memory device, in table order.
            Assert.Equal(new[] { "8192", "32767" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.Size));
            Assert.Equal(new[] { "0", "32768" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.ExtendedSize));
            Assert.Equal(new[] { "2400", "3200" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.ClockSpeed));
            Assert.Equal(new[] { "2", "2" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.Attributes));
            Assert.Equal(new[] { "PART-A", "PART-B" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.PartNumber));
            // With only the type, GetSMInfo gives one dictionary per structure: here one system
            // structure and two memory devices.
            Assert.Single(sm.GetSMInfo(1));
            Assert.Equal(2, sm.GetSMInfo(17).Count);
            // Length and Handle come from the header, so the 0x1B length reads as 27.
            Assert.Equal("27", Field(sm, 1, (int)SM._SystemInfo.Length));
            Assert.Equal("1", Field(sm, 1, (int)SM._SystemInfo.Handle));
            // The UUID is written as decimal bytes, with spaces inside a group and '-' between
            // groups.
            Assert.Equal("18 52 86 120-18 52-86 120-1 2-3 4 5 6 7 8", Field(sm, 1, (int)SM._SystemInfo.UUID));
            Assert.Equal("6", Field(sm, 1, (int)SM._SystemInfo.WakeupType));

            var dimm1 = sm.GetSMInfo(17)[0];
            // A string field that has no string reads as "EMPTY", not null.
            Assert.Equal(new[] { "DIMM A", "BANK 0", "Hynix", "S1", "EMPTY", "PART-A" },
                         new[] { SM._MemeryDevice.DeviceLocator, SM._MemeryDevice.BankLocator, SM._MemeryDevice.Manufacturer, SM._MemeryDevice.SerialNumber, SM._MemeryDevice.AssetTag, SM._MemeryDevice.PartNumber }
                             .Select(f => dimm1[(int)f]));
            Assert.Equal("0x0080", dimm1[(int)SM._MemeryDevice.TypeDetail]);
            Assert.Equal("2400", dimm1[(int)SM._MemeryDevice.Speed]);
            Assert.Equal("65534", dimm1[(int)SM._MemeryDevice.ErorInformationHandle]);

            var dimm2 = sm.GetSMInfo(17)[1];
            // DIMM B has fewer strings than DIMM A, so more of its string fields read as "EMPTY".
            Assert.Equal(new[] { "40", "18", "DIMM B", "EMPTY", "Samsung", "EMPTY", "EMPTY", "PART-B" },
                         new[] { SM._MemeryDevice.Length, SM._MemeryDevice.Handle, SM._MemeryDevice.DeviceLocator, SM._MemeryDevice.BankLocator, SM._MemeryDevice.Manufacturer, SM._MemeryDevice.SerialNumber, SM._MemeryDevice.AssetTag, SM._MemeryDevice.PartNumber }
                             .Select(f => dimm2[(int)f]));
        }

        [Fact]
        public void ATableWithoutMemoryGivesEmptyLists()
        {
            SM noMemory = Read(Bios, System, End);
            // Without any type 17 structure, both forms return empty lists instead of throwing.
            Assert.Empty(noMemory.GetSMInfo(17));
            Assert.Empty(noMemory.GetSMInfo(17, (int)SM._MemeryDevice.PartNumber));
            Assert.Single(noMemory.GetSMInfo(1));
        }

        [Fact]
        public void AFirstAndAShortStructureAreRead()
        {
            // Dimm3 comes first and is shorter (0x1C) than the others, so fields past its length
            // are missing from its dictionary instead of being filled with a default.
            SM sm = Read(Dimm3, Dimm1, End);
            Assert.Equal(new[] { "PART-C", "PART-A" }, sm.GetSMInfo(17, (int)SM._MemeryDevice.PartNumber));
            var dimm3 = sm.GetSMInfo(17)[0];
            Assert.Equal("1", dimm3[(int)SM._MemeryDevice.Attributes]);
            Assert.False(dimm3.ContainsKey((int)SM._MemeryDevice.ExtendedSize) || dimm3.ContainsKey((int)SM._MemeryDevice.ClockSpeed));
        }
    }
}
