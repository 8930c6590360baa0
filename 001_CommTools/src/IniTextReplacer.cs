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
        /// Replaces every %Name% in each [Script] value with the matching value and writes one line
        /// per script key, in section order. Logs and returns without writing if the file is
        /// missing or the count of values differs.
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

            // GetVariableNames returns null when it fails, for example when there is no [Variable]
            // section.
            if(variableNames.Count != variableValues.Length)
            {
                LanrizoLogger.Log(LogLevel.Error, "variableValues.Length is incorrect.");
                return;
            }

            for(int i = 0; i < variableNames.Count; i++)
            {
                LanrizoLogger.Log(LogLevel.Info, variableNames[i] + " = " + variableValues[i]);
            }

            var scriptSection = new IniTable(refIniPath)["Script"];
            var scriptLines = new List<string>();
            string newScriptLine;
            int j;

            foreach (var scriptLine in scriptSection)
            {
                newScriptLine = scriptLine.Value;
                for (j = 0; j < variableNames.Count; j++)
                {
                    newScriptLine = newScriptLine.Replace("%" + variableNames[j] + "%", variableValues[j].ToString());
                }

                scriptLines.Add(newScriptLine);
            }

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
        /// Returns the utility's exit code, or -1 if it could not be started. The script file is
        /// only removed on success and only when its path was the default one.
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
                // The default script path puts ".txt" after the template path, e.g. "a.ini" gives
                // "a.ini.txt".
                saveScriptPath = refIniPath + ".txt";
            }

            Create(refIniPath, variableValues, saveScriptPath);
            LanrizoLogger.Log(LogLevel.Info, "WriteFileToLog(filePath=" + saveScriptPath + ")" + Environment.NewLine + File.ReadAllText(saveScriptPath));

            // start diskpart
            var exitCode = RunSync("diskpart", "/s \"" + saveScriptPath + "\"", createNoWindow);
            
            // end
            if (exitCode == 0)
            {
                if (saveScriptPath == refIniPath + ".txt")
                {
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

        private static int RunSync(string fileName, string arguments = "", bool createNoWindow = false)
        {
            LanrizoLogger.Log(LogLevel.Info, "RunSync(" + fileName + ", " + arguments + ", " + createNoWindow + ")");
            string stdOut = string.Empty;
            string errOut = string.Empty;
            int exitCode = -1;

            var process = new Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;

            // Output is captured only when no window is shown; otherwise the child writes to the
            // inherited console.
            if (createNoWindow)
            {
                process.StartInfo.CreateNoWindow = createNoWindow;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                try
                {
                    process.Start();
                    // Standard output is read to the end before standard error, so a child writing
                    // a lot to standard error can stall both processes.
                    stdOut = process.StandardOutput.ReadToEnd();
                    errOut = process.StandardError.ReadToEnd();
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

            LanrizoLogger.Log(LogLevel.Info, "RunSync_ExitCode=" + exitCode);
            LanrizoLogger.Log(LogLevel.Info, "RunSync_Output=" + stdOut);
            LanrizoLogger.Log(LogLevel.Info, "RunSync_Error=" + errOut);
            return exitCode;
        }
    }
}
