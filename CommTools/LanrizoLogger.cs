/*
 * Writes timestamped, levelled text lines to log files and manages those files in one folder.
 * Initialize resolves the path, lists existing files that match "<name>*<ext>", opens a file
 * through SetNewFilePath and trims the list with RemoveLog, and it must succeed before Log writes
 * anything. Each Log call formats its line outside the lock. Inside the lock it asks RollingFile
 * whether the LogType needs a new file, then writes. RemoveLog deletes the files with the oldest
 * creation time until no more than _fileCount remain, and SetParameter changes that count and the
 * size threshold.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CommTools
{
    /// <summary>
    /// Static logger: one active file per process, selected by Initialize and swapped by
    /// RollingFile according to LogType. Rolling and the WriteLine in Log are done under _locker;
    /// initialising is not.
    /// </summary>
    public static class LanrizoLogger
    {
        /// <summary>
        /// Messages below this level are dropped. Off disables writing, and when passed to
        /// Initialize it also skips opening any file.
        /// </summary>
        private static LogLevel _logLevel = LogLevel.Debug;                   // 記錄log的Level
        private static LogType _logType = LogType.LogFileSize;               // Log模式
        private static UInt64 _fileCount = 10;                               // Log筆數
        /// <summary>
        /// The default size threshold for a size-based roll is 1 * 1024 * 1024 = 1048576 bytes.
        /// </summary>
        private static UInt64 _fileMaxSize = 1 * 1024 * 1024;                     // Max Log Size(Bytes)
        private static string _filePath = "";                                // Log的路徑檔名      
        private static bool _isInitialized = false;                          // 是否已經初始化
        private static bool _recordMethodName = true;
        private static string _logFolder = null;                             // Log的路徑
        private static string _fileNameWithoutExtension = null;              // Log的檔名(不含副檔名)
        private static string _fileExtension = null;                         // 檔案的副檔名
        private static StreamWriter _fileWriterObject = null;                // Log Streamwriter Object
        private static Object _locker = new Object();                        // 多執行緒lock用
        /// <summary>
        /// Paths this logger knows of: the files found by Initialize plus each file it opens.
        /// RemoveLog counts and trims this list.
        /// </summary>
        private static ArrayList _logFileList = null;                        // Log檔案資訊
        /// <summary>
        /// Starts at load time and is updated after each write. The daily modes roll when its date
        /// differs from today's date.
        /// </summary>
        private static DateTime _lastLogDate = DateTime.Now;                 // 最後一次Log檔案的時間
        /// <summary>
        /// Formatted lines longer than 10240 characters are cut to that length, and the header
        /// counts toward it.
        /// </summary>
        private const UInt64 _maxLogLength = 1024 * 10;                      // 訊息字串的 Max length

        public static string LastErrorMessage;
        public static string FilePath { get { return string.IsNullOrEmpty(_filePath) ? string.Empty : _filePath; } }

        public static LogReturnCode Initialize(
            string filePath,
            LogLevel logLevel = LogLevel.Debug,
            LogType logType = LogType.LogFileSize,
            Boolean appendDateTime = true,
            Boolean recordMethodName = true)
        {
            LogReturnCode ret;
            LastErrorMessage = "";

            // 若先前有初始化，需先結束前次初始化
            if (_isInitialized == true)
            {
                // A repeated Initialize first closes the previous writer. If closing fails, its
                // return code is passed on and nothing new is set up.
                ret = UnInitialize();
                if (ret != LogReturnCode.Success)
                {
                    LastErrorMessage = "";
                    return ret;
                }
            }

            // 參數check
            if (string.IsNullOrWhiteSpace(filePath))
            {
                LastErrorMessage = "Please specify log file path.";
                return LogReturnCode.ParameterError;
            }

            // 初始直接帶入參數初始
            _fileWriterObject = null;
            // Relative paths are resolved against the current directory once here, so later rolls
            // stay in the same folder.
            _filePath = Path.GetFullPath(filePath);
            _logLevel = logLevel;
            _logType = logType;
            _recordMethodName = recordMethodName;

            // 取出參數
            try
            {
                _logFolder = Path.GetDirectoryName(_filePath);
                _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_filePath);
                _fileExtension = Path.GetExtension(_filePath);
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message + "\r\nFailed getting file path.";
                return LogReturnCode.ParameterError;
            }
            if (_logFolder == null || _fileNameWithoutExtension == null || _fileExtension == null)
                return LogReturnCode.UnknownError;


            // 若為Off則不需Write也不需初始化
            if (_logLevel == LogLevel.Off)
                return LogReturnCode.Success;

            _logFileList = new ArrayList();

            // 創建目錄(設定檔)
            // 取得目錄下的所有 Log File
            try
            {
                if (!Directory.Exists(_logFolder))
                    Directory.CreateDirectory(_logFolder);
                // Existing files with the same stem and extension count toward _fileCount. For
                // "C:\logs\app.log" the pattern is "app*.log".
                var allFile = Directory.EnumerateFiles(_logFolder, _fileNameWithoutExtension + "*" + _fileExtension);
                foreach (var sfile in allFile)
                    _logFileList.Add(sfile);
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message + "\r\nFailed creating folder or enumerable files.";
                return LogReturnCode.IOError;
            }

            // Initialize成功
            _isInitialized = true;

            // 產生log file
            ret = SetNewFilePath(appendDateTime);
            // The flag is set before SetNewFilePath because that method refuses to run without it.
            // If opening fails, the flag stays set with no writer, and Log then returns
            // FileNotExist.
            if (ret != LogReturnCode.Success)
            {
                LastErrorMessage += "\r\nFailed setting new path.";
                return ret;
            }

            // 當檔案數超過 fileCount 時則刪除檔案
            RemoveLog();

            // Trimming runs here with the _fileCount in effect at this point, so SetParameter must
            // come before Initialize to change the first trim.
            return LogReturnCode.Success;
        }

        public static LogReturnCode UnInitialize()
        {
            LastErrorMessage = "";
            // When not initialised this does nothing and returns Success. _logFileList and the
            // path fields are kept either way.
            if (_isInitialized == false) return LogReturnCode.Success;
            try
            {
                if (_fileWriterObject != null)
                {
                    _fileWriterObject.Flush();
                    _fileWriterObject.Close();
                    _fileWriterObject = null;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return LogReturnCode.IOError;
            }

            _isInitialized = false;
            return LogReturnCode.Success;
        }

        /// <summary>
        /// Nothing is checked or applied here. RollingFile and RemoveLog read these values later,
        /// so they affect the next roll or trim, not the current file.
        /// </summary>
        public static LogReturnCode SetParameter(UInt64 fileCount, UInt64 fileMaxSize)
        {
            LastErrorMessage = "";
            _fileCount = fileCount;
            _fileMaxSize = fileMaxSize;
            return LogReturnCode.Success;
        }

        public static LogReturnCode Log(LogLevel logLevel, string functionName, string message)
        {
            LastErrorMessage = "";

            if (_isInitialized == false) return LogReturnCode.NotInitialized;
            if (_fileWriterObject == null) return LogReturnCode.FileNotExist;
            // Levels compare as ordered enum values. A call below the configured level returns
            // Success without writing.
            if (_logLevel == LogLevel.Off || logLevel < _logLevel)  // logLevel < _logLevel 則表示為低等級的log
                return LogReturnCode.Success;

            message = message ?? string.Empty;

            // 將訊息和一些常用資訊填入String中
            string str = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff\t[") +
                Thread.CurrentThread.ManagedThreadId.ToString("X4") + "]\t<" +
                logLevel.ToString() + ">\t";

            if (string.IsNullOrEmpty(functionName))
                str = str + message;
            else
                str = str + "[" + functionName + "]\t" + message;

            // 若字串長度超過10240則截斷
            if (str.Length > (int)_maxLogLength)
                str = str.Substring(0, (int)_maxLogLength);

            // 寫入檔案
            var lockTaken = false;
            try
            {
                // Formatting happens before the lock, so only the roll check and the write run one
                // thread at a time.
                Monitor.Enter(_locker, ref lockTaken);
                // Rolling the log file. It runs under the lock, so only one thread replaces
                // _fileWriterObject and no other thread writes to the one it closes.
                LogReturnCode ret = RollingFile();
                if (ret != LogReturnCode.Success)
                    return ret;

                // AutoFlush, set when the writer is opened, pushes each line to disk right away.
                // This keeps the size that RollingFile reads up to date.
                _fileWriterObject.WriteLine(str);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(_locker);
            }

            // 記錄最後一次Log的時間
            _lastLogDate = DateTime.Now;

            return LogReturnCode.Success;
        }

        /// <summary>
        /// Finds the first stack frame whose declaring type name is not LanrizoLogger, which is the
        /// caller even when it comes through the LogXxx wrappers.
        /// </summary>
        public static LogReturnCode Log(LogLevel logLevel, string message)
        {
            // Returning early here avoids walking the stack when nothing could be written.
            if (_isInitialized == false) return LogReturnCode.NotInitialized;

            // 若有設定記錄method name則取出method名稱
            string prefix = null;
            if (_recordMethodName)
            {
                prefix = "UnknownMethod";

                // 取得呼叫端的 Class Name
                StackTrace stackTrace = new System.Diagnostics.StackTrace(false);
                StackFrame stackFrame = null;
                // Frame 0 is this method, and when the call comes through LogInfo or another
                // wrapper that frame is skipped too. So when Program.Main calls LogInfo, the
                // prefix becomes "Program.Main()".
                for (int i = 0; i < stackTrace.FrameCount; i++)
                {
                    stackFrame = stackTrace.GetFrame(i);
                    // Compared by simple type name, so a caller class in another namespace that is
                    // also named LanrizoLogger is skipped as well.
                    if (stackFrame.GetMethod().DeclaringType.Name.CompareTo(typeof(LanrizoLogger).Name) != 0)
                        break;
                    stackFrame = null;
                }
                // If every frame belongs to LanrizoLogger, stackFrame ends as null and the prefix
                // stays "UnknownMethod". With _recordMethodName false the prefix is null, and the
                // line has no method part.
                if (stackFrame != null)
                    prefix = stackFrame.GetMethod().DeclaringType.Name + "." + stackFrame.GetMethod().Name + "()";
            }

            return Log(logLevel, prefix, message);
        }

        /// <summary>
        /// The wrappers only fix the level, and the method name comes from the stack walk in Log.
        /// </summary>
        public static LogReturnCode LogTrace(string message)
        {
            return Log(LogLevel.Trace, message);
        }

        public static LogReturnCode LogInfo(string message)
        {
            return Log(LogLevel.Info, message);
        }

        public static LogReturnCode LogWarn(string message)
        {
            return Log(LogLevel.Warn, message);
        }

        public static LogReturnCode LogError(string message)
        {
            return Log(LogLevel.Error, message);
        }

        public static LogReturnCode LogFatal(string message)
        {
            return Log(LogLevel.Fatal, message);
        }

        public static LogLevel GetLogLevel()
        {
            return _logLevel;
        }

        private static LogReturnCode RemoveLog()
        {
            LastErrorMessage = "";
            if (_isInitialized == false)
                return LogReturnCode.NotInitialized;
            // Loops while the list holds more than _fileCount paths. With _fileCount 10 and 12
            // known files, the two with the earliest creation time are deleted.
            for (; (UInt64)_logFileList.Count > _fileCount; )
            {
                // 檔案超過則刪除list中最舊的檔案
                string deleteFileName = null;
                foreach (var file in _logFileList)
                {
                    // Get the oldest file.
                    try
                    {
                        // A failure reading any creation time, or deleting, stops the trim with
                        // IOError and leaves the rest of the list as it is.
                        if ((deleteFileName == null) || File.GetCreationTimeUtc((string)file) < File.GetCreationTimeUtc(deleteFileName))
                        {
                            deleteFileName = (string)file;
                        }
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message;
                        return LogReturnCode.IOError;
                    }
                }

                // Delete the oldest file. 
                if (deleteFileName != null)
                {
                    try
                    {
                        File.Delete(deleteFileName);
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message;
                        return LogReturnCode.IOError;
                    }

                    // Removing the path after deleting the file lets the count fall toward
                    // _fileCount and end the loop.
                    _logFileList.Remove(deleteFileName);
                }
            }

            return LogReturnCode.Success;
        }

        private static LogReturnCode RollingFile()
        {
            LastErrorMessage = "";
            if (_isInitialized == false)
                return LogReturnCode.NotInitialized;
            if (_fileWriterObject == null)
                return LogReturnCode.FileNotExist;
            // Get the current log file size.
            long fileSize = (new FileInfo(_filePath)).Length;

            try
            {
                switch (_logType)
                {
                    // Daily(每日) Rolling 當日誌事件筆數過多時，一天內會產生多個檔案。
                    case LogType.LogDaily:
                        // LogDaily: when the date of the last write differs from today, a new
                        // timestamped file is opened. The file just closed is then deleted and
                        // dropped from the list.
                        if (_lastLogDate.Date != DateTime.Now.Date)
                        {
                            string deletedFile = _filePath;
                            LogReturnCode retCode = SetNewFilePath();
                            if (retCode != LogReturnCode.Success)
                                return retCode;

                            _logFileList.Remove(deletedFile);
                            try
                            {
                                File.Delete(deletedFile);
                            }
                            catch (Exception ex)
                            {
                                LastErrorMessage = ex.Message;
                                return LogReturnCode.IOError;
                            }
                        }
                        break;

                    // (依檔案大小) Rolling 當單一檔案達到某個大小後再產生新的log檔案。但不一定是當天產生的。
                    case LogType.LogFileSize:
                        // LogFileSize: once the file reaches _fileMaxSize bytes (1048576 by
                        // default), a new file is opened and the previous one is deleted the same
                        // way. So both of these modes keep no earlier file after a roll.
                        if (fileSize >= (long)_fileMaxSize)
                        {
                            string deletedFile = _filePath;
                            LogReturnCode retCode = SetNewFilePath();
                            if (retCode != LogReturnCode.Success)
                                return retCode;

                            _logFileList.Remove(deletedFile);
                            try
                            {
                                File.Delete(deletedFile);
                            }
                            catch (Exception ex)
                            {
                                LastErrorMessage = ex.Message;
                                return LogReturnCode.IOError;
                            }
                        }
                        break;

                    // 每日Rolling 當(1)當日誌事件筆數過多時，一天內會產生多個檔案(2)移除超過fileCount的檔案
                    case LogType.LogDailyRolling:
                        // The Rolling variants keep the previous file and call RemoveLog instead,
                        // so up to _fileCount files remain.
                        if (_lastLogDate.Date != DateTime.Now.Date)
                        {
                            LogReturnCode retCode = SetNewFilePath();
                            if (retCode != LogReturnCode.Success)
                                return retCode;
                            retCode = RemoveLog();
                            if (retCode != LogReturnCode.Success)
                                return retCode;
                        }
                        break;

                    // (依檔案大小)Rolling 當(1)當單一檔案達到某個大小後再產生新的log檔案。但不一定是當天產生的。(2)移除超過fileCount的檔案
                    case LogType.LogFileSizeRolling:
                        if (fileSize >= (long)_fileMaxSize)
                        {
                            LogReturnCode retCode = SetNewFilePath();
                            if (retCode != LogReturnCode.Success)
                                return retCode;
                            retCode = RemoveLog();
                            if (retCode != LogReturnCode.Success)
                                return retCode;
                        }
                        break;

                    // Any other LogType value makes every Log call return UnknownError without
                    // writing.
                    default:
                        return LogReturnCode.UnknownError;
                }
            }
            catch
            {
                // Exceptions from the switch are reported as IOError, and LastErrorMessage is not
                // set.
                return LogReturnCode.IOError;
            }
            return LogReturnCode.Success;
        }

        private static LogReturnCode SetNewFilePath(Boolean appendDateTime = true)
        {
            LastErrorMessage = "";
            if (_isInitialized == false)
                return LogReturnCode.NotInitialized;

            // The old writer is closed first. A failure while closing is ignored and the new file
            // is still opened.
            if (_fileWriterObject != null)
            {
                try
                {
                    _fileWriterObject.Close();
                }
                catch
                {
                    // 不用處理, 檔案若Open失敗則會1)重新設定2)關閉舊檔案
                }
            }

            // The writer opens in append mode, so an existing file with the same name is extended,
            // not truncated.
            try
            {
                // Rolls always pass true, so each new name is unique to the millisecond, as in
                // "app_<yyyy_MM_dd_HH_mm_ss_fff>.log". Only Initialize can pass false, which
                // reuses the fixed name.
                if (appendDateTime == true)
                {
                    // 1.Append current time to file name.　_yyyy_MM_dd_HH_mm_ss_fff
                    _filePath = Path.Combine(_logFolder, string.Concat(_fileNameWithoutExtension, "_", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"), _fileExtension));
                }
                else
                {
                    _filePath = Path.Combine(_logFolder, string.Concat(_fileNameWithoutExtension, _fileExtension));
                }

                // 2.Create new file / Open file
                _fileWriterObject = new StreamWriter(_filePath, true);
                _fileWriterObject.AutoFlush = true;      // 自動輸出不用每次手動Flush
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return LogReturnCode.IOError;
            }

            // 3.Record FileName
            _logFileList.Add(_filePath);
            return LogReturnCode.Success;
        }
    }
}
