/*
 * Runs the Windows systeminfo command once through a hidden cmd.exe and keeps its output lines,
 * error lines and exit code in static fields. It then exposes single entries as string or list
 * properties. The first read of CmdOutput, CmdError or CmdExitCode starts the run. Every other
 * property reads through CmdOutput, so it can start the same run and otherwise only parses the
 * cached lines. GetSingleData returns the text after a label's colon, and GetListData gathers the
 * numbered entries under a counted heading. WriteToFile saves either all parsed values as one INI
 * section or the raw output lines.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace CommTools
{
    public class Systeminfo
    {
        #region Hyper-V requirements

        public static class Hyper_V_Requirements
        {
            /// <summary>
            /// GetSingleData matches only at the start of a trimmed line, and this requirement
            /// shares its line with the heading. That is why this key includes the heading text and
            /// its spacing exactly; the later keys stand alone.
            /// </summary>
            public static string VM_Monitor_Mode_Extensions { get { return GetSingleData("Hyper-V Requirements:      VM Monitor Mode Extensions"); } }
            public static string Virtualization_Enabled_In_Firmware { get { return GetSingleData("Virtualization Enabled In Firmware"); } }
            public static string Second_Level_Address_Translation { get { return GetSingleData("Second Level Address Translation"); } }
            public static string Data_Execution_Prevention_Available { get { return GetSingleData("Data Execution Prevention Available"); } }
        }

        #endregion
        #region Private property

        /// <summary>
        /// int.MaxValue marks that the command has not run yet. Any real exit code, 0 included,
        /// replaces it, so the command runs from here only while this value is still in place.
        /// </summary>
        static int _CmdExitCode = int.MaxValue;

        #endregion
        #region Property

        /// <summary>
        /// Both lists stay null until RunSysteminfoCmd assigns them, and a null list is what makes
        /// the getters below start the run. After that, the same list objects are returned on every
        /// read.
        /// </summary>
        static List<string> _CmdOutput;
        static List<string> _CmdError;
        public static List<string> CmdOutput
        {
            get
            {
                if (_CmdOutput != null)
                    return _CmdOutput;

                // One run fills _CmdOutput, _CmdError and _CmdExitCode together, so a later read
                // of any of the three properties finds its field already set.
                RunSysteminfoCmd();
                return _CmdOutput;
            }
        }
        public static List<string> CmdError
        {
            get
            {
                if (_CmdError != null)
                    return _CmdError;

                RunSysteminfoCmd();
                return _CmdError;
            }
        }
        public static int CmdExitCode
        {
            get
            {
                if (_CmdExitCode != int.MaxValue)
                    return _CmdExitCode;

                RunSysteminfoCmd();
                return _CmdExitCode;
            }
        }

        /// <summary>
        /// Each getter rescans the cached lines on every read, and a label missing from the output
        /// gives an empty string. Labels that contain a colon, such as Virtual Memory: Max Size,
        /// still work because the whole label plus its own trailing colon is removed.
        /// </summary>
        public static string Host_Name { get { return GetSingleData("Host Name"); } }
        public static string OS_Name { get { return GetSingleData("OS Name"); } }
        public static string OS_Version { get { return GetSingleData("OS Version"); } }
        public static string OS_Manufacturer { get { return GetSingleData("OS Manufacturer"); } }
        public static string OS_Configuration { get { return GetSingleData("OS Configuration"); } }
        public static string OS_Build_Type { get { return GetSingleData("OS Build Type"); } }
        public static string Registered_Owner { get { return GetSingleData("Registered Owner"); } }
        public static string Registered_Organization { get { return GetSingleData("Registered Organization"); } }
        public static string Product_ID { get { return GetSingleData("Product ID"); } }
        public static string Original_Install_Date { get { return GetSingleData("Original Install Date"); } }
        public static string System_Boot_Time { get { return GetSingleData("System Boot Time"); } }
        public static string System_Manufacturer { get { return GetSingleData("System Manufacturer"); } }
        public static string System_Model { get { return GetSingleData("System Model"); } }
        public static string System_Type { get { return GetSingleData("System Type"); } }
        /// <summary>
        /// Each read builds a new list from the entries under the counted heading. The list is
        /// empty if the heading is missing or its count is 0.
        /// </summary>
        public static List<string> Processors { get { return GetListData("Processor(s)"); } }
        public static string BIOS_Version { get { return GetSingleData("BIOS Version"); } }
        public static string Windows_Directory { get { return GetSingleData("Windows Directory"); } }
        public static string System_Directory { get { return GetSingleData("System Directory"); } }
        public static string Boot_Device { get { return GetSingleData("Boot Device"); } }
        public static string System_Locale { get { return GetSingleData("System Locale"); } }
        public static string Input_Locale { get { return GetSingleData("Input Locale"); } }
        public static string Time_Zone { get { return GetSingleData("Time Zone"); } }
        public static string Total_Physical_Memory { get { return GetSingleData("Total Physical Memory"); } }
        public static string Available_Physical_Memory { get { return GetSingleData("Available Physical Memory"); } }
        public static string Virtual_Memory_Max_Size { get { return GetSingleData("Virtual Memory: Max Size"); } }
        public static string Virtual_Memory_Available { get { return GetSingleData("Virtual Memory: Available"); } }
        public static string Page_File_Locations { get { return GetSingleData("Page File Location(s)"); } }
        public static string Domain { get { return GetSingleData("Domain"); } }
        public static string Logon_Server { get { return GetSingleData("Logon Server"); } }
        public static List<string> Hotfixs { get { return GetListData("Hotfix(s)"); } }
        public static List<string> Network_Cards { get { return GetListData("Network Card(s)"); } }

        #endregion
        #region Public

        /// <summary>
        /// Every property read below goes through CmdOutput, so writing the file is also what runs
        /// the command if nothing has done so yet.
        /// </summary>
        public static void WriteToFile(string FilePath, bool AsIniFormat = true)
        {
            string directory = Path.GetDirectoryName(FilePath);
            // GetDirectoryName gives an empty string for a bare file name; then nothing is created
            // and the file lands in the current directory.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            if (File.Exists(FilePath))
                File.Delete(FilePath);

            // With AsIniFormat false, the raw output lines are written unchanged instead,
            // including lines no property reads.
            if (AsIniFormat)
                using (StreamWriter SW = new StreamWriter(FilePath))
                {
                    // The section header is the declaring type's name, [Systeminfo]. Keys are the
                    // property names, and list entries carry their position, e.g. Processors[0]
                    // for the first processor entry.
                    SW.WriteLine("[" + MethodBase.GetCurrentMethod().DeclaringType.Name + "]");
                    
                    SW.WriteLine("Host_Name = " + Host_Name);
                    SW.WriteLine("OS_Name = " + OS_Name);
                    SW.WriteLine("OS_Version = " + OS_Version);
                    SW.WriteLine("OS_Manufacturer = " + OS_Manufacturer);
                    SW.WriteLine("OS_Configuration = " + OS_Configuration);
                    SW.WriteLine("OS_Build_Type = " + OS_Build_Type);
                    SW.WriteLine("Registered_Owner = " + Registered_Owner);
                    SW.WriteLine("Registered_Organization = " + Registered_Organization);
                    SW.WriteLine("Product_ID = " + Product_ID);

                    SW.WriteLine("Original_Install_Date = " + Original_Install_Date);
                    SW.WriteLine("System_Boot_Time = " + System_Boot_Time);
                    SW.WriteLine("System_Manufacturer = " + System_Manufacturer);
                    SW.WriteLine("System_Model = " + System_Model);
                    SW.WriteLine("System_Type = " + System_Type);
                    for (int i = 0; i < Processors.Count; i++)
                        SW.WriteLine("Processors[" + i + "] = " + Processors[i]);

                    SW.WriteLine("BIOS_Version = " + BIOS_Version);
                    SW.WriteLine("Windows_Directory = " + Windows_Directory);
                    SW.WriteLine("System_Directory = " + System_Directory);
                    SW.WriteLine("Boot_Device = " + Boot_Device);
                    SW.WriteLine("System_Locale = " + System_Locale);
                    SW.WriteLine("Input_Locale = " + Input_Locale);
                    SW.WriteLine("Time_Zone = " + Time_Zone);

                    SW.WriteLine("Total_Physical_Memory = " + Total_Physical_Memory);
                    SW.WriteLine("Available_Physical_Memory = " + Available_Physical_Memory);
                    SW.WriteLine("Virtual_Memory_Max_Size = " + Virtual_Memory_Max_Size);
                    SW.WriteLine("Virtual_Memory_Available = " + Virtual_Memory_Available);
                    SW.WriteLine("Page_File_Locations = " + Page_File_Locations);

                    SW.WriteLine("Domain = " + Domain);
                    SW.WriteLine("Logon_Server = " + Logon_Server);

                    for (int i = 0; i < Hotfixs.Count; i++)
                        SW.WriteLine("Hotfixs[" + i + "] = " + Hotfixs[i]);

                    for (int i = 0; i < Network_Cards.Count; i++)
                        SW.WriteLine("Network_Cards[" + i + "] = " + Network_Cards[i]);

                    SW.WriteLine("Hyper_V_Requirements.VM_Monitor_Mode_Extensions = " + Hyper_V_Requirements.VM_Monitor_Mode_Extensions);
                    SW.WriteLine("Hyper_V_Requirements.Virtualization_Enabled_In_Firmware = " + Hyper_V_Requirements.Virtualization_Enabled_In_Firmware);
                    SW.WriteLine("Hyper_V_Requirements.Second_Level_Address_Translation = " + Hyper_V_Requirements.Second_Level_Address_Translation);
                    SW.WriteLine("Hyper_V_Requirements.Data_Execution_Prevention_Available = " + Hyper_V_Requirements.Data_Execution_Prevention_Available);
                }
            else
                File.WriteAllLines(FilePath, CmdOutput);

        }

        #endregion
        #region Private method

        private static void RunSysteminfoCmd()
        {
            try
            {
                // Fresh lists are assigned before the process starts so the handlers always have a
                // list to add to. From this point the getters also treat the run as done.
                _CmdOutput = new List<string>();
                _CmdError = new List<string>();

                ProcessStartInfo ProStartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process Pro = new Process() { StartInfo = ProStartInfo })
                {
                    Pro.Start();
                    Pro.StandardInput.WriteLine("chcp 437");
                    Pro.StandardInput.WriteLine("systeminfo.exe");
                    // Standard input stays open, so without exit cmd would wait for more commands
                    // after systeminfo and WaitForExit would not return.
                    Pro.StandardInput.WriteLine("exit");

                    // The handlers are attached before reading starts. Output produced in the
                    // meantime waits in the pipe, so no line is lost.
                    Pro.OutputDataReceived += new DataReceivedEventHandler(OutputDataHandler);
                    Pro.ErrorDataReceived += new DataReceivedEventHandler(ErrorDataHandler);

                    Pro.BeginOutputReadLine();
                    Pro.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits until both redirected streams reach
                    // their end, so the lists are complete when it returns.
                    Pro.WaitForExit();

                    // This overwrites the int.MaxValue marker, so CmdExitCode will not start
                    // another run.
                    _CmdExitCode = Pro.ExitCode;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Called once per output line on a background thread; a null Data marks the end of the
        /// stream and is not stored.
        /// </summary>
        private static void OutputDataHandler(Object process, DataReceivedEventArgs outputData)
        {
            if (outputData.Data != null)
                _CmdOutput.Add(outputData.Data);
        }
        /// <summary>
        /// Same as OutputDataHandler, for standard error.
        /// </summary>
        private static void ErrorDataHandler(Object process, DataReceivedEventArgs ErrorData)
        {
            if (ErrorData.Data != null)
                _CmdError.Add(ErrorData.Data);
        }
        /// <summary>
        /// The match is tested on the trimmed line, but the result comes from the untrimmed one,
        /// with label plus colon removed and the rest trimmed. E.g. "Host Name:   PC01" with label
        /// "Host Name" gives "PC01". The first line that starts with the label wins.
        /// </summary>
        private static string GetSingleData(string propertyName)
        {
            foreach (string line in CmdOutput)
                if (line.Trim().IndexOf(propertyName) == 0)
                    return line.Replace(propertyName + ":", "").Trim();

            return String.Empty;
        }
        private static List<string> GetListData(string propertyName)
        {
            List<string> lists = new List<string>();
            int listCount = 0;

            for (int i = 0; i < CmdOutput.Count; i++)
            {
                // Unlike GetSingleData, the heading must start at column 0 of the raw line. The
                // count is the first word after the colon: "Processor(s):   2 Processor(s)
                // Installed." gives 2. A non-numeric word there makes Convert.ToInt32 throw.
                if (CmdOutput[i].IndexOf(propertyName) == 0)
                    listCount = Convert.ToInt32(CmdOutput[i].Replace(propertyName + ":", "").Trim().Split(' ')[0]);

                // A heading with count 0 leaves listCount at 0, so scanning goes on and the empty
                // list at the end is returned.
                if (listCount > 0)
                {
                    // Reads on until listCount entries are found; fewer entries than the count
                    // left makes CmdOutput[i + j] throw.
                    for (int j = 1, k = 1, column = -1; k <= listCount; j++)
                    {
                        string[] strs = CmdOutput[i + j].Split(':');
                        // Entries are matched by a two-digit marker, so the third expects "[03]",
                        // at the column of the first one; detail lines between them, such as a
                        // network card's numbered addresses further in, are skipped.
                        if (strs.Length > 0 && strs[0].Trim() == "[" + String.Format("{0:00}", k) + "]" && (column < 0 || CmdOutput[i + j].IndexOf('[') == column))
                        {
                            column = CmdOutput[i + j].IndexOf('[');
                            // Removes the marker and its colon before trimming, so "[01]: value"
                            // becomes "value".
                            lists.Add(CmdOutput[i + j].Replace("[" + String.Format("{0:00}", k) + "]:", "").Trim());
                            k++;
                        }
                    }

                    // Only the first heading with a positive count is read; the rest of the output
                    // is not scanned.
                    return lists;
                }
            }

            return lists;
        }

        #endregion
    }
}
