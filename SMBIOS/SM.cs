/*
 * Reads the raw SMBIOS table from the local machine's WMI service and parses its system
 * information (type 1) and memory device (type 17) structures into string dictionaries. The
 * constructor first seeds per-type counters, then fetches the table bytes and hands them to
 * Parsing. Parsing walks the table one structure at a time, shifting the buffer left after each
 * one so the current structure always starts at index 0. Each parsed structure becomes a
 * dictionary keyed by _SystemInfo or _MemeryDevice values, with string numbers swapped for the
 * strings GetString reads. Callers read the results through the two GetSMInfo overloads, which
 * rely on the counters and SMdata staying in step.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Text;

namespace SMBIOS
{
    public class SM
    {
        /// <summary>
        /// Count of parsed structures per SMBIOS type, seeded with keys 0 to 42. Parsing increments
        /// only keys 1 and 17, and GetSMInfo(type, field) uses the count as its loop bound.
        /// </summary>
        Dictionary<int, int> Number_of_Device = new Dictionary<int, int>();
        /// <summary>
        /// The order matters: Parsing increments existing keys of Number_of_Device. Without
        /// Init_Num_Dev first, the first increment would throw KeyNotFoundException, the catch in
        /// ReadSMBIOSTable would absorb it, and parsing would stop.
        /// </summary>
        public SM()
        {
            Init_Num_Dev();
            ReadSMBIOSTable();
        }
        /// <summary>
        /// Maps an SMBIOS type to one dictionary per parsed structure, kept in table order. Parsing
        /// adds only keys 1 and 17. If reading fails before Parsing runs, the map stays empty.
        /// </summary>
        private Dictionary<int, List<Dictionary<int, string>>> SMdata = new Dictionary<int, List<Dictionary<int, string>>>();
        /// <summary>
        /// These values are compared against the first byte of each structure, which holds its
        /// SMBIOS type number, and they are also the keys of SMdata and Number_of_Device.
        /// </summary>
        public enum _SMBIOS
        {
            BIOS_Info, // Information
            Sys_Info,
            MemoryDevice = 17
        }
        /// <summary>
        /// Creates 43 zero counters, for keys 0 through 42 inclusive.
        /// </summary>
        private void Init_Num_Dev()
        {
            for (int i = 0; i <= 42; i++)
                Number_of_Device.Add(i, 0);
        }

        /// <summary>
        /// These values are dictionary keys inside each system information entry, not byte offsets.
        /// For example, the UUID value is assembled from bytes 8 to 23 but is stored under key 8.
        /// </summary>
        public enum _SystemInfo
        {
            Type = 1,
            Length = 2,
            Handle = 3,
            Manufacturer = 4,
            ProductName = 5,
            Version = 6,
            SerialNumber = 7,
            UUID = 8,
            WakeupType = 9,
            SKUnumber = 10,
            Family = 11,
        }
        /// <summary>
        /// Values run from 1 (Type) to 22 (ClockSpeed) through implicit increments and serve as
        /// dictionary keys. They do not match byte offsets: DeviceLocator is key 11 but is read
        /// from byte 16.
        /// </summary>
        public enum _MemeryDevice
        {
            Type = 1, // 1 byte unsigned integer
            Length, // 1 byte
            Handle, // 2 bytes
            PhysicalArrayHandle,
            ErorInformationHandle,
            TotalWidth, // (Total Width : data + ecc) 2 bytes
            DataWidth, // 2 bytes
            Size,
            FormFactor, // 1 byte
            DeviceSet,
            DeviceLocator, // size : 1 string
            BankLocator, // 1 string
            MemoryType, // 1 byte
            TypeDetail, // 2 bytes
            Speed,
            Manufacturer, // 1 string
            SerialNumber, // 1 string
            AssetTag, // 1 string
            PartNumber, // 1 string
            Attributes,
            ExtendedSize,
            ClockSpeed, // 2 bytes
        }

        /// <summary>
        /// Exceptions from connecting, querying or parsing are written to the console and
        /// swallowed, so the constructor still returns, possibly with empty or partial data.
        /// </summary>
        private void ReadSMBIOSTable()
        {
            try
            {
                ConnectionOptions connection = new ConnectionOptions();
                connection.Impersonation = ImpersonationLevel.Impersonate;
                connection.EnablePrivileges = true;
                // Targets the root\wmi namespace on the local machine. The raw SMBIOS class lives
                // there, not in the default root\cimv2 namespace.
                ManagementScope scope = new ManagementScope(@"\\.\root\wmi", connection);
                scope.Connect();
                WqlObjectQuery query = new WqlObjectQuery("select * from MSSMBios_RawSMBiosTables");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                int lenSMBIOSData = 0;
                // Takes the Size property of the first non-null result only.
                foreach (ManagementObject queryObj in searcher.Get()) // All of System byte Array
                {
                    if (queryObj != null)
                    {
                        lenSMBIOSData = Convert.ToInt32(queryObj.Properties["Size"].Value.ToString());
                        break;
                    }
                }
                // A size of zero, or a query that returns no objects, skips parsing entirely.
                // GetSMInfo(type, field) then returns empty lists, and GetSMInfo(type) throws
                // KeyNotFoundException.
                if (lenSMBIOSData > 0)
                {
                    byte[] aSMBIOSData = new byte[lenSMBIOSData];
                    // Calling Get() again runs the query a second time, this time to take the
                    // SMBiosData byte array from the first non-null result.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                           if (queryObj != null)
                        {
                            aSMBIOSData = queryObj.Properties["SMBiosData"].Value as byte[];
                            break;
                        }
                    }
                    Parsing(aSMBIOSData, lenSMBIOSData);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : " + e);
            }
        }
        /// <summary>
        /// len counts the table bytes consumed so far, and the loop ends once it reaches size. Each
        /// pass handles the structure at index 0 and then shifts it out of the buffer.
        /// </summary>
        private void Parsing(byte[] aSMBIOSData, int size)
        {
            List<Dictionary<int, string>> systemData = new List<Dictionary<int, string>>();
            List<Dictionary<int, string>> memoryData = new List<Dictionary<int, string>>();
            int len = 0;
            while (len < size)
            {
                byte type = aSMBIOSData[0];
                byte length = aSMBIOSData[1];
                byte[] aleftSMBIOSData = new byte[size + 1];
                // Copies everything after the formatted part into a scratch buffer, so the scan
                // below starts at the first byte of the string set.
                Array.Copy(aSMBIOSData, length, aleftSMBIOSData, 0, size - length);
                int consumed = 0;
                // The string set ends at the first pair of zero bytes. A structure with no strings
                // has the pair right away at i = 0: a formatted length of 27 then consumes 27 + 0
                // + 2 = 29 bytes.
                for (int i = 0; true; i++)
                {
                    if (aleftSMBIOSData[i] == 00 && aleftSMBIOSData[i + 1] == 00)
                    {
                        len = len + length + i + 2;
                        // The size of the structure: a formatted length of 27 with 20 string
                        // bytes before the double zero gives 27 + 20 + 2 = 49.
                        consumed = length + i + 2;
                        break;
                    }
                }
                // Only types 1 and 17 are decoded. Any other structure is skipped, with only its
                // size consumed.
                if ((int)_SMBIOS.Sys_Info == aSMBIOSData[0])
                {
                    Dictionary<int, string> INFO_SYS = new Dictionary<int, string>();
                    // Holds the first six strings of the string set, in order.
                    string[] type1 = new string[6];
                    string uuid = string.Empty;
                    INFO_SYS.Add((int)_SystemInfo.Type, aSMBIOSData[0].ToString());
                    INFO_SYS.Add((int)_SystemInfo.Length, aSMBIOSData[1].ToString());
                    // The two upper zero bytes make ToInt32 return the 16-bit handle as a
                    // non-negative number. On a little-endian machine, bytes 0x00, 0x01 give 256.
                    byte[] temp = { aSMBIOSData[2], aSMBIOSData[3], 0, 0 };
                    INFO_SYS.Add((int)_SystemInfo.Handle, BitConverter.ToInt32(temp, 0).ToString());
                    // These four entries hold string numbers for now and are replaced by the
                    // strings themselves further down.
                    INFO_SYS.Add((int)_SystemInfo.Manufacturer, aSMBIOSData[4].ToString());
                    INFO_SYS.Add((int)_SystemInfo.ProductName, aSMBIOSData[5].ToString());
                    INFO_SYS.Add((int)_SystemInfo.Version, aSMBIOSData[6].ToString());
                    INFO_SYS.Add((int)_SystemInfo.SerialNumber, aSMBIOSData[7].ToString());
                    // Each byte is written as its decimal value, separated by spaces, with '-'
                    // between groups. The first three groups are written in reversed byte order:
                    // bytes 8 to 11 holding 1, 2, 3, 4 become "4 3 2 1".
                    uuid += aSMBIOSData[11].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[10].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[9].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[8].ToString();
                    uuid += '-';
                    uuid += aSMBIOSData[13].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[12].ToString();
                    uuid += '-';
                    uuid += aSMBIOSData[15].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[14].ToString();
                    uuid += '-';
                    uuid += aSMBIOSData[16].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[17].ToString();
                    uuid += '-';
                    uuid += aSMBIOSData[18].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[19].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[20].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[21].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[22].ToString();
                    uuid += " ";
                    uuid += aSMBIOSData[23].ToString();

                    INFO_SYS.Add((int)_SystemInfo.UUID, uuid);
                    INFO_SYS.Add((int)_SystemInfo.WakeupType, aSMBIOSData[24].ToString());
                    // SKU number and family are string numbers as well, and are resolved below.
                    INFO_SYS.Add((int)_SystemInfo.SKUnumber, aSMBIOSData[25].ToString());
                    INFO_SYS.Add((int)_SystemInfo.Family, aSMBIOSData[26].ToString());
                    // The string set starts right after the formatted part. start and end are
                    // shared across calls so each GetString call returns the next string in the
                    // set.
                    int start = length; int end = length;
                    // Successive calls return successive strings because end carries over between
                    // calls. So type1[n - 1] is the nth string of the set.
                    type1[0] = GetString(aSMBIOSData[16], aSMBIOSData, ref start, ref end);
                    type1[1] = GetString(aSMBIOSData[17], aSMBIOSData, ref start, ref end);
                    for (int i = 0; i < 4; i++)
                        type1[i + 2] = GetString(aSMBIOSData[i + 23], aSMBIOSData, ref start, ref end);
                    // A string number from 1 to 6 picks type1[number - 1], so a Manufacturer byte
                    // of 1 becomes type1[0]. Zero means no string and is stored as "EMPTY".
                    INFO_SYS[(int)_SystemInfo.Manufacturer] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Manufacturer]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Manufacturer]) - 1] : "EMPTY";
                    INFO_SYS[(int)_SystemInfo.ProductName] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.ProductName]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.ProductName]) - 1] : "EMPTY";
                    INFO_SYS[(int)_SystemInfo.Version] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Version]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Version]) - 1] : "EMPTY";
                    INFO_SYS[(int)_SystemInfo.SerialNumber] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.SerialNumber]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.SerialNumber]) - 1] : "EMPTY";
                    INFO_SYS[(int)_SystemInfo.SKUnumber] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.SKUnumber]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.SKUnumber]) - 1] : "EMPTY";
                    INFO_SYS[(int)_SystemInfo.Family] = Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Family]) != 0
                        ? type1[Convert.ToInt32(INFO_SYS[(int)_SystemInfo.Family]) - 1] : "EMPTY";
                    // This count must move together with systemData, because GetSMInfo(type, field)
                    // uses it as the upper bound when it indexes the list.
                    Number_of_Device[(int)_SMBIOS.Sys_Info]++;
                    systemData.Add(INFO_SYS);
                }
                else if ((int)_SMBIOS.MemoryDevice == aSMBIOSData[0])
                {
                    Dictionary<int, string> INFO_MEMORY = new Dictionary<int, string>();
                    // Holds the first six strings of this structure's string set, in order.
                    string[] type17 = new string[6];
                    INFO_MEMORY.Add((int)_MemeryDevice.Type, aSMBIOSData[0].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.Length, aSMBIOSData[1].ToString());
                    // temp is reused for every 2-byte field below. Only its first two bytes are
                    // overwritten, so bytes 2 and 3 stay zero and each value is read as an
                    // unsigned 16-bit number.
                    byte[] temp = { aSMBIOSData[2], aSMBIOSData[3], 0, 0 };
                    INFO_MEMORY.Add((int)_MemeryDevice.Handle, BitConverter.ToInt32(temp, 0).ToString());
                    temp[0] = aSMBIOSData[4]; temp[1] = aSMBIOSData[5];
                    INFO_MEMORY.Add((int)_MemeryDevice.PhysicalArrayHandle, BitConverter.ToInt32(temp, 0).ToString());
                    temp[0] = aSMBIOSData[6]; temp[1] = aSMBIOSData[7];
                    INFO_MEMORY.Add((int)_MemeryDevice.ErorInformationHandle, BitConverter.ToInt32(temp, 0).ToString());
                    temp[0] = aSMBIOSData[8]; temp[1] = aSMBIOSData[9];
                    INFO_MEMORY.Add((int)_MemeryDevice.TotalWidth, BitConverter.ToInt32(temp, 0).ToString());
                    temp[0] = aSMBIOSData[10]; temp[1] = aSMBIOSData[11];
                    INFO_MEMORY.Add((int)_MemeryDevice.DataWidth, BitConverter.ToInt32(temp, 0).ToString());
                    temp[0] = aSMBIOSData[12]; temp[1] = aSMBIOSData[13];
                    INFO_MEMORY.Add((int)_MemeryDevice.Size, BitConverter.ToInt32(temp, 0).ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.FormFactor, aSMBIOSData[14].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.DeviceSet, aSMBIOSData[15].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.DeviceLocator, aSMBIOSData[16].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.BankLocator, aSMBIOSData[17].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.MemoryType, aSMBIOSData[18].ToString());
                    temp[0] = aSMBIOSData[19]; temp[1] = aSMBIOSData[20];
                    // Shown as four hex digits after "0x". Bytes 0x80, 0x00 give "0x0080" on a
                    // little-endian machine.
                    var typedetail = "0x" + string.Format("{0:X4}", BitConverter.ToInt32(temp, 0));
                    INFO_MEMORY.Add((int)_MemeryDevice.TypeDetail, typedetail);
                    temp[0] = aSMBIOSData[21]; temp[1] = aSMBIOSData[22];
                    INFO_MEMORY.Add((int)_MemeryDevice.Speed, BitConverter.ToInt32(temp, 0).ToString());
                    // Offsets 23 to 26 hold string numbers that are resolved further down, along
                    // with the locators at 16 and 17.
                    INFO_MEMORY.Add((int)_MemeryDevice.Manufacturer, aSMBIOSData[23].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.SerialNumber, aSMBIOSData[24].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.AssetTag, aSMBIOSData[25].ToString());
                    INFO_MEMORY.Add((int)_MemeryDevice.PartNumber, aSMBIOSData[26].ToString());
                    // The later fields are there only when the formatted length holds them.
                    if (length > 27)
                        INFO_MEMORY.Add((int)_MemeryDevice.Attributes, aSMBIOSData[27].ToString());
                    // The 4-byte extended size occupies bytes 28 to 31, so the formatted length
                    // must be at least 32. Clock speed at bytes 32 to 33 needs at least 34.
                    if (length > 31)
                        INFO_MEMORY.Add((int)_MemeryDevice.ExtendedSize, BitConverter.ToUInt32(aSMBIOSData, 28).ToString());
                    if (length > 33)
                    {
                        temp[0] = aSMBIOSData[32]; temp[1] = aSMBIOSData[33];
                        INFO_MEMORY.Add((int)_MemeryDevice.ClockSpeed, BitConverter.ToInt32(temp, 0).ToString());
                    }
                    // The string set of this structure is read from its formatted length onward.
                    int start = length; int end = length;
                    // Each call takes the next string from the set, so type17[n - 1] is the nth
                    // string.
                    type17[0] = GetString(aSMBIOSData[16], aSMBIOSData, ref start, ref end);
                    type17[1] = GetString(aSMBIOSData[17], aSMBIOSData, ref start, ref end);
                    for (int i = 0; i < 4; i++)
                        type17[i + 2] = GetString(aSMBIOSData[i + 23], aSMBIOSData, ref start, ref end);
                    // For example, a DeviceLocator byte of 2 becomes type17[1], and a byte of 0
                    // becomes "EMPTY".
                    INFO_MEMORY[(int)_MemeryDevice.DeviceLocator] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.DeviceLocator]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.DeviceLocator]) - 1] : "EMPTY";
                    INFO_MEMORY[(int)_MemeryDevice.BankLocator] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.BankLocator]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.BankLocator]) - 1] : "EMPTY";
                    INFO_MEMORY[(int)_MemeryDevice.Manufacturer] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.Manufacturer]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.Manufacturer]) - 1] : "EMPTY";
                    INFO_MEMORY[(int)_MemeryDevice.SerialNumber] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.SerialNumber]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.SerialNumber]) - 1] : "EMPTY";
                    INFO_MEMORY[(int)_MemeryDevice.AssetTag] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.AssetTag]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.AssetTag]) - 1] : "EMPTY";
                    INFO_MEMORY[(int)_MemeryDevice.PartNumber] = Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.PartNumber]) != 0 ? type17[Convert.ToInt32(INFO_MEMORY[(int)_MemeryDevice.PartNumber]) - 1] : "EMPTY";
                    // This count has to stay equal to the length of memoryData, because
                    // GetSMInfo(type, field) indexes the list up to it.
                    Number_of_Device[(int)_SMBIOS.MemoryDevice]++;
                    memoryData.Add(INFO_MEMORY);
                }
                // Shifts the table left by the size of the structure just read, so index 0 is
                // the start of the following structure.
                Array.Copy(aSMBIOSData, consumed, aSMBIOSData, 0, size - consumed);
            }
            // Both keys are always added once parsing finishes, even when no structure of that
            // type was found, in which case the list is empty.
            SMdata.Add((int)_SMBIOS.Sys_Info, systemData);
            SMdata.Add((int)_SMBIOS.MemoryDevice, memoryData);

        }


        /// <summary>
        /// Reads the zero-terminated string beginning at end. It sets start to that position,
        /// advances end to the terminator, decodes the bytes between as UTF-8, and leaves end one
        /// past the terminator for the next call. With bytes "AB\0CD\0", two calls return "AB" and
        /// then "CD". Empty input at end returns an empty string.
        /// </summary>
        private string GetString(int index, byte[] aSMBIOSData, ref int start, ref int end)
        {
            start = end;
            while (aSMBIOSData[end] != 0)
                end++;
            byte[] name = new byte[end - start];
            for (int i = 0; i < end - start; i++)
                name[i] = aSMBIOSData[start + i];
            end++;
            return Encoding.UTF8.GetString(name, 0, name.Length);

        }
        /// <summary>
        /// type is a table type and field is a field key from the matching enum. It returns one
        /// string per parsed structure, in table order. A type with a count of zero returns an
        /// empty list without touching SMdata.
        /// </summary>
        public List<string> GetSMInfo(int type, int field)
        {
            // A type outside 0 to 42 throws KeyNotFoundException from Number_of_Device. Asking for
            // an optional memory field such as ClockSpeed throws when any listed structure lacks
            // that key.
            List<string> strlist = new List<string>();
            for (int i = 0; i < Number_of_Device[type]; i++)
                strlist.Add(SMdata[type][i][field]);
            return strlist;
        }
        /// <summary>
        /// Returns the stored list object itself, so changes made by the caller alter SMdata. Types
        /// other than 1 and 17, or any type after a failed read, throw KeyNotFoundException.
        /// </summary>
        public List<Dictionary<int, string>> GetSMInfo(int type)
        {
            return SMdata[type];
        }
    }
}
