/*
 * Exercises CommUtils' process helpers, Reboot, ExecuteFromIni and the Systeminfo report on a host
 * where bash and chmod run directly. Recorded captures what the shutdown or wpeutil programs write
 * to the file named by STUB_RECORD_FILE, with PATH optionally replaced for the call. Serve runs a
 * short-lived HTTP server over a folder for the download steps, and Sections builds the numbered
 * Run_ sections that ExecuteFromIni walks through. Reported and Listed parse Systeminfo.CmdOutput
 * on their own, so the parsed properties can be compared against the raw text.
 */
using CommTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ProcessTests
    {
        /// <summary>The requests the shutdown and wpeutil stand-ins recorded during <paramref name="action"/>.</summary>
        static string Recorded(Action action, string path = null)
        {
            using (var dir = new TempDir())
            {
                string record = dir.File("record.log");
                // PATH is saved even when no replacement is given, so the finally block can always
                // write it back.
                string oldPath = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("STUB_RECORD_FILE", record);
                if (path != null) Environment.SetEnvironmentVariable("PATH", path);
                try
                {
                    action();
                    // Polls for up to 100 × 50 ms = 5 seconds, because the recording program may
                    // finish after action returns. If the file never appears, ReadAllText throws
                    // and the test fails.
                    for (int i = 0; i < 100 && !File.Exists(record); i++) Thread.Sleep(50);
                    return File.ReadAllText(record).Trim();
                }
                finally
                {
                    // Runs even when action or the read throws, so a replaced PATH or the record
                    // variable never carries into later tests.
                    Environment.SetEnvironmentVariable("PATH", oldPath);
                    Environment.SetEnvironmentVariable("STUB_RECORD_FILE", null);
                }
            }
        }

        [Fact]
        public void RunProcessGivesTheExitCodeAndTheOutput()
        {
            // The child's exit code is returned as it is. The out overload captures stdout and
            // stderr separately, each with its trailing newline, hence the Trim.
            Assert.Equal(3, CommUtils.RunProcess("bash", "-c \"exit 3\""));
            Assert.Equal(0, CommUtils.RunProcess("bash", out string output, out string error, "-c \"echo out; echo err >&2\""));
            Assert.Equal("out", output.Trim());
            Assert.Equal("err", error.Trim());
            // A whitespace-only file name throws ArgumentNullException instead of starting
            // anything.
            Assert.Throws<ArgumentNullException>(() => CommUtils.RunProcess(" "));
        }

        [Fact]
        public void RunProcessWithoutWaitingHandsTheProcessToTheCallback()
        {
            Process started = null;
            // The test expects the callback to have run by the time the call returns, since
            // started is used at once without waiting.
            CommUtils.RunProcessWithoutWaiting("bash", "-c \"exit 4\"", callback: p => started = p);
            Assert.True(started.WaitForExit(10000));
            Assert.Equal(4, started.ExitCode);
        }

        [Fact]
        public void RunCommandGoesThroughCmd()
        {
            using (var dir = new TempDir())
            {
                // The command runs through a shell, so the redirection works, and workingDirectory
                // decides where out.txt is written.
                Assert.Equal(0, CommUtils.RunCommand("echo hi > out.txt", workingDirectory: dir.Path));
                Assert.Equal("hi", File.ReadAllText(dir.File("out.txt")).Trim());
                Assert.Equal(5, CommUtils.RunCommand("exit 5"));
                Assert.Throws<ArgumentNullException>(() => CommUtils.RunCommand(""));
            }
        }

        [Fact]
        public void RebootReachesShutdown()
        {
            // Never let the machine's own shutdown take the call.
            Assert.Contains("Stand-in", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("PATH").Split(':')[0], "shutdown")));
            // With no arguments Reboot asks for an immediate restart; the second call shows that
            // true adds /f and the number becomes the /t delay.
            Assert.Equal("shutdown /r /t 0", Recorded(() => CommUtils.Reboot()));
            Assert.Equal("shutdown /r /t 30 /f", Recorded(() => CommUtils.Reboot(true, 30)));
        }

        [Fact]
        public void RebootFallsBackToWpeutilWithoutShutdown()
        {
            using (var dir = new TempDir())
            {
                // Walks up four folder levels from the test output folder to reach stubs/bin.
                string wpeutil = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin/wpeutil");
                File.Copy(wpeutil, dir.File("wpeutil"));
                // chmod makes the copy executable, so it can be found and run from PATH.
                CommUtils.RunProcess("chmod", "+x " + dir.File("wpeutil"));
                // The PATH holds only the copy's folder, /usr/bin and /bin, so no shutdown is
                // found and Reboot falls back to wpeutil.
                Assert.Equal("wpeutil reboot", Recorded(() => CommUtils.Reboot(), dir.Path + ":/usr/bin:/bin"));
            }
        }

        /// <summary>Serves the files of <paramref name="root"/> on 127.0.0.1 while <paramref name="action"/> runs.</summary>
        static void Serve(string root, Action<string> action)
        {
            // Next excludes its upper bound, so the port is between 20000 and 39999.
            int port = new Random().Next(20000, 40000);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var server = new Thread(() =>
                {
                    try
                    {
                        // GetContext blocks until a request comes; once listener.Stop is called it
                        // throws, and the empty catch ends the thread quietly.
                        while (listener.IsListening)
                        {
                            var ctx = listener.GetContext();
                            // The request path, without its leading slash, is taken relative to
                            // root, so /tool.sh serves root/tool.sh; any file that does not exist
                            // gets a 404.
                            string file = Path.Combine(root, ctx.Request.Url.AbsolutePath.TrimStart('/'));
                            if (File.Exists(file))
                            {
                                byte[] body = File.ReadAllBytes(file);
                                ctx.Response.OutputStream.Write(body, 0, body.Length);
                            }
                            else ctx.Response.StatusCode = 404;
                            ctx.Response.Close();
                        }
                    }
                    catch { }
                }) { IsBackground = true };
                // The server thread is a background thread, so a thread still blocked in
                // GetContext cannot keep the process alive.
                server.Start();
                action($"http://127.0.0.1:{port}");
                // Stop runs only when action returns normally; otherwise disposing the listener at
                // the end of the using block shuts it down.
                listener.Stop();
            }
        }

        static IniTable Sections(params string[] sections)
        {
            var ini = new IniTable();
            // Each argument becomes one section numbered from 1 with three digits, such as
            // Run_001. Each '|'-separated pair sets one key, and the value is everything after the
            // first '=', so a value may itself contain '='. For example, "ExecFile=bash|Param=-c
            // true" as the second argument gives Run_002 with Param "-c true".
            for (int i = 0; i < sections.Length; i++)
                foreach (string pair in sections[i].Split('|'))
                    ini["Run_" + (i + 1).ToString("D3")][pair.Split('=')[0]] = pair.Substring(pair.IndexOf('=') + 1);
            return ini;
        }

        [Fact]
        public void ExecuteFromIniDownloadsThenRuns()
        {
            using (var web = new TempDir())
            using (var dir = new TempDir())
            {
                File.WriteAllText(Path.Combine(web.Path, "tool.sh"), "echo \"$1\" > \"$2\"\n");
                Serve(web.Path, url =>
                {
                    // The first section downloads tool.sh from the server into %DIR% and creates
                    // %DIR%/made. It then runs the script with bash, which writes "ran" into
                    // made/out.txt, and deletes the downloaded file. The second section only runs
                    // a command that succeeds.
                    var ini = Sections(
                        $"DownloadFromServer={url}|DownloadFromFile=%FILE%|DownloadTo=%DIR%|DownloadFileName=tool.sh|CreateDir=%DIR%/made|ExecFile=bash|Param=%DIR%/tool.sh ran %DIR%/made/out.txt|DeleteAfterExec=true",
                        "ExecFile=bash|Param=-c true");
                    var map = new Dictionary<string, string> { { "%DIR%", dir.Path }, { "%FILE%", "tool.sh" } };
                    // The map replaces the %DIR% and %FILE% tokens in the values, and a result of
                    // 0 means that no section failed.
                    Assert.Equal(0, CommUtils.ExecuteFromIni(ini, "Run", map));
                });
                Assert.Equal("ran", File.ReadAllText(dir.File("made/out.txt")).Trim());
                Assert.False(File.Exists(dir.File("tool.sh")));
            }
        }

        [Fact]
        public void ExecuteFromIniNamesTheFirstFailingSection()
        {
            using (var web = new TempDir())
            using (var dir = new TempDir())
            {
                Serve(web.Path, url =>
                {
                    var map = new Dictionary<string, string> { { "%DIR%", dir.Path } };
                    // The result is the number of the first failing section: section 2 runs false,
                    // so the result is 2. A download that the server answers with 404 fails the
                    // only section, giving 1.
                    Assert.Equal(2, CommUtils.ExecuteFromIni(Sections("ExecFile=true", "ExecFile=false", "ExecFile=true"), "Run", map));
                    Assert.Equal(1, CommUtils.ExecuteFromIni(Sections($"DownloadFromServer={url}|DownloadFromFile=missing|DownloadTo=%DIR%|DownloadFileName=m"), "Run", map));
                });
            }
        }

        /// <summary>The value after "label:" on the report's line that holds it.</summary>
        static string Reported(string label)
        {
            // Single fails the test when the label is on no line or on more than one. Searching
            // for the whole label handles labels such as "Virtual Memory: Max Size", which contain
            // a colon of their own.
            string line = Systeminfo.CmdOutput.Single(l => l.Contains(label + ":"));
            return line.Substring(line.IndexOf(label + ":") + label.Length + 1).Trim();
        }

        /// <summary>The "[nn]: item" entries under "label:", in the value column; detail lines further in are not entries.</summary>
        static IEnumerable<string> Listed(string label) =>
            Systeminfo.CmdOutput.SkipWhile(l => !l.StartsWith(label + ":")).Skip(1).TakeWhile(l => l.StartsWith(" "))
                .Where(l => l.StartsWith(new string(' ', 27) + "[")).Select(l => l.Substring(l.IndexOf("]: ") + 3));

        [Fact]
        public void SysteminfoReadsTheReport()
        {
            // Systeminfo keeps the command's exit code, its stderr and its stdout lines; the
            // comparisons below parse the same CmdOutput lines independently.
            Assert.Equal(0, Systeminfo.CmdExitCode);
            Assert.Empty(Systeminfo.CmdError);
            // The host name is compared without regard to case.
            Assert.Equal(Environment.MachineName, Systeminfo.Host_Name, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(Reported("Total Physical Memory"), Systeminfo.Total_Physical_Memory);
            Assert.Equal(Reported("Virtual Memory: Max Size"), Systeminfo.Virtual_Memory_Max_Size);
            // Processors and Network_Cards hold only the "[nn]: " entries, so the more deeply
            // indented detail lines must not appear in them.
            Assert.Equal(Listed("Processor(s)"), Systeminfo.Processors);
            Assert.Equal(Listed("Network Card(s)"), Systeminfo.Network_Cards);
            Assert.Equal(Reported("VM Monitor Mode Extensions"), Systeminfo.Hyper_V_Requirements.VM_Monitor_Mode_Extensions);
            Assert.Equal(Reported("Data Execution Prevention Available"), Systeminfo.Hyper_V_Requirements.Data_Execution_Prevention_Available);
        }

        [Fact]
        public void SysteminfoWritesItsFile()
        {
            using (var dir = new TempDir())
            {
                // Both files go into a sub folder that does not exist yet, so WriteToFile has to
                // create it.
                string ini = dir.File("sub/info.ini"), raw = dir.File("sub/info.txt");
                // The default output is an INI file with a Systeminfo section, in which list
                // entries are stored as Name[index] keys.
                Systeminfo.WriteToFile(ini);
                Assert.Equal(Systeminfo.OS_Name, IniTable.GetValue(ini, "Systeminfo", "OS_Name"));
                Assert.Equal(Systeminfo.Processors[0], IniTable.GetValue(ini, "Systeminfo", "Processors[0]"));
                // Passing false writes the raw report lines instead, exactly as CmdOutput holds
                // them.
                Systeminfo.WriteToFile(raw, false);
                Assert.Equal(Systeminfo.CmdOutput, File.ReadAllLines(raw));
            }
        }
    }
}
