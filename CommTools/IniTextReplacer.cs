/*
 * Builds Diskpart scripts from a template INI and runs them. The template's [Variable] section
 * names the placeholders, and its [Script] section holds script lines with %Name% markers. Create
 * swaps in values matched to the names by position and writes the lines to a file. RunDiskpart
 * calls Create, runs Diskpart on the result through RunSync and logs the outcome.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace CommTools
{
    public class IniTextReplacer
    {
        /// <summary>
        /// 取得以 iniPath 為 inifile 的變數名稱清單
        /// </summary>
        public static List<string> GetVariableNames(string refIniPath)
        {
            try
            {
                var iniFile = new IniTable(refIniPath);
                var variableSection = iniFile["Variable"];
                var variableNames = new List<string>();

                foreach (var variableName in variableSection)
                {
                    if (variableName.Value == string.Empty)
                    {
                        variableNames.Add(variableName.Key);
                    }
                }

                return variableNames;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logs and returns without writing a file if the template is missing or the value count
        /// differs from the name count.
        /// </summary>
        public static void Create(string refIniPath, object[] variableValues, string saveFilePath)
        {
            string variableValuesString = string.Empty;
            foreach(var variableValue in variableValues)
            {
                variableValuesString += "\"" + variableValue.ToString() + "\" ";
            }

            LanrizoLogger.Log(LogLevel.Info, "CreateFile(" + refIniPath + ", " + variableValuesString + ", " + saveFilePath + ") start");
            if(!File.Exists(refIniPath))
            {
                LanrizoLogger.Log(LogLevel.Error, "IniPath=" + refIniPath + " is not exist.");
                return;
            }

            var variableNames = GetVariableNames(refIniPath);

            // GetVariableNames returns null when it fails; a template without a [Variable]
            // section gives no names.
            if(variableNames == null || variableNames.Count != variableValues.Length)
            {
                LanrizoLogger.Log(LogLevel.Error, "variableValues.Length is incorrect.");
                return;
            }

            for(int i = 0; i < variableNames.Count; i++)
            {
                LanrizoLogger.Log(LogLevel.Info, variableNames[i] + " = " + variableValues[i]);
            }

            // The template is read a second time. Keys of [Script] are ignored, and only the
            // values become script lines.
            var scriptSection = new IniTable(refIniPath)["Script"];
            var scriptLines = new List<string>();
            string newScriptLine;
            int j;

            foreach (var scriptLine in scriptSection)
            {
                newScriptLine = scriptLine.Value;
                for (j = 0; j < variableNames.Count; j++)
                {
                    // Names are applied one after another; e.g. name Disk with value 1 turns
                    // "select disk=%Disk%" into "select disk=1". A value that contains %Other% can
                    // be replaced again if Other comes later.
                    newScriptLine = newScriptLine.Replace("%" + variableNames[j] + "%", variableValues[j].ToString());
                }

                scriptLines.Add(newScriptLine);
            }

            // StreamWriter overwrites any existing file at saveFilePath.
            using (StreamWriter writer = new StreamWriter(saveFilePath))
            {
                foreach (var scriptLine in scriptLines)
                {
                    writer.WriteLine(scriptLine);
                    LanrizoLogger.Log(LogLevel.Info, "scriptLine(" + scriptLine + ")");
                }
            }
            LanrizoLogger.Log(LogLevel.Info, "CreateFile(" + refIniPath + ", " + variableValuesString + ", " + saveFilePath + ") end");
        }

        /// <summary>
        /// Returns the utility's exit code, or -1 if it could not be started or no script was
        /// made. The script file is only removed on success and only when its path was the
        /// default one.
        /// </summary>
        public static int RunDiskpart(string refIniPath, object[] variableValues, string saveScriptPath = "", bool createNoWindow = false)
        {
            string variableValuesString = string.Empty;
            foreach (var variableValue in variableValues)
            {
                variableValuesString += "\"" + variableValue.ToString() + "\" ";
            }

            LanrizoLogger.Log(LogLevel.Info, "RunDiskpartByIni(" + refIniPath + ", " + variableValuesString + ", " + saveScriptPath + ") start");
            if (string.IsNullOrWhiteSpace(saveScriptPath))
            {
                // E.g. a template disk.ini gives the script disk.ini.txt beside it.
                saveScriptPath = refIniPath + ".txt";
            }

            // A script left by an earlier run goes first, so a template that makes none runs
            // nothing.
            File.Delete(saveScriptPath);
            Create(refIniPath, variableValues, saveScriptPath);
            // Create returns nothing, so a missing file is the only sign that it rejected the
            // template or values.
            if (!File.Exists(saveScriptPath))
                return -1;
            // The whole script is logged before it runs.
            LanrizoLogger.Log(LogLevel.Info, "WriteFileToLog(filePath=" + saveScriptPath + ")" + Environment.NewLine + File.ReadAllText(saveScriptPath));

            // start diskpart
            var exitCode = RunSync("diskpart", "/s \"" + saveScriptPath + "\"", createNoWindow);
            
            // end
            if (exitCode == 0)
            {
                if (saveScriptPath == refIniPath + ".txt")
                {
                    // A failed delete is ignored because the run itself succeeded.
                    try
                    {
                        File.Delete(saveScriptPath);
                    }
                    catch
                    { 
                        // ignore any exception
                    }
                     
                }
            }
            else
            {
                LanrizoLogger.Log(LogLevel.Error, "RunDiskpartByIni(" + refIniPath + ", " + variableValuesString + ", " + saveScriptPath + "), exitCode=" + exitCode);
            }
            return exitCode;
        }

        /// <summary>
        /// Runs a program, waits for it to exit and returns its exit code. With createNoWindow both
        /// output streams are captured for the log. Without it the program uses its own console,
        /// and the logged output and error stay empty unless starting fails.
        /// </summary>
        private static int RunSync(string fileName, string arguments = "", bool createNoWindow = false)
        {
            LanrizoLogger.Log(LogLevel.Info, "RunSync(" + fileName + ", " + arguments + ", " + createNoWindow + ")");
            string stdOut = string.Empty;
            string errOut = string.Empty;
            // Stays -1 if Start or WaitForExit throws.
            int exitCode = -1;

            var process = new Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;

            if (createNoWindow)
            {
                process.StartInfo.CreateNoWindow = createNoWindow;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                try
                {
                    process.Start();
                    // Standard error is read while standard output is, so a child writing a lot
                    // to either cannot stall both processes.
                    var errTask = process.StandardError.ReadToEndAsync();
                    stdOut = process.StandardOutput.ReadToEnd();
                    errOut = errTask.Result;
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                catch (Exception ex)
                {
                    errOut += "Exception: " + ex.Message;
                }
            }
            else
            {
                process.StartInfo.CreateNoWindow = createNoWindow;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardError = false;
                try
                {
                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                catch (Exception ex)
                {
                    errOut += "Exception: " + ex.Message;
                }
            }

            // Disposed on both paths before the results are logged.
            process.Dispose();
            LanrizoLogger.Log(LogLevel.Info, "RunSync_ExitCode=" + exitCode);
            LanrizoLogger.Log(LogLevel.Info, "RunSync_Output=" + stdOut);
            LanrizoLogger.Log(LogLevel.Info, "RunSync_Error=" + errOut);
            return exitCode;
        }
    }
}
