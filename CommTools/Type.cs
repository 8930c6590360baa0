/*
 * Declares shared enumerations and one delegate, with no logic. ProcessCallback receives a
 * Process. The enums cover exception display options, file-system and partition kinds, log
 * operation results, log file types and levels, encryption results, Windows versions, copy
 * behaviour for existing targets and partition drive letters.
 */
using System.Diagnostics;

namespace CommTools
{
    // ProcessCallback: 执行的进程处理委托 
    public delegate void ProcessCallback(Process process);

    /// <summary>
    /// Each value is a distinct power of two, so options can be combined with bitwise OR; for
    /// example ShowMessage | ShowMethod gives 5.
    /// </summary>
    public enum ExceptionShowOption
    {
        ShowMessage = 1,
        ShowSource = 2,
        ShowMethod = 4,
        ShowExceptionType = 8,
        ShowStackTrace = 16
    }

    //FileSystemType: 磁盘分区的文件系统需求
    public enum FileSystemType
    {
        FAT32,
        NTFS,
        Unknown
    }

    public enum PartitionType
    {
        Normal,
        ESP,
        MSR,
        Recovery,
        iRST,
    }

    //LogReturnCode: 日志操作返回的代码
    public enum LogReturnCode
    {
        /// <summary>
        /// Success is declared first, so it is this enum's default value 0.
        /// </summary>
        Success,
        IOError,
        FileNotExist,
        NotInitialized,
        ParameterError,
        UnknownError
    }

    public enum LogType
    {
        //日志将写到单一文件中,仅在程序重启时创建新的日志
        LogDaily,

        //日志将写到单一文件中, 当到达指定大小时重建新文件
        LogFileSize,

        //日志根据指定的日期执行日志滚动更新, 一但重启或到时间，、旧的日志文件将作为备份
        LogDailyRolling,

        //日志根据指定的大小执行日志滚动更新,一但重启或到达大小，旧的日志文件将作为备份
        LogFileSizeRolling
    }

    public enum CryptResult
    {
        //加解密及保存秘钥成功
        CryptSuccess,

        //加密失败
        CryptEncryptFail,

        //解密失败
        CryptDecryptFail,

        //保存秘钥失败
        CryptSaveFail,

        //打开保存秘钥的文件失败
        CryptOpenFail,

        //获取CSP上下文失败
        CryptAcquirecontextFail,

        //创建hash失败
        CryptCreatehashFail,

        //hash数据失败
        CryptHashdataFail,

        //通过hash导出秘钥失败
        CryptDerivekeyFail,

        //无效参数
        CryptInvalidParameter
    }

    public enum WindowsOS
    {
        WindowsNT3,
        WindowsNT4,
        Windows95,
        Windows98,
        Windows98SE,
        WindowsME,
        Windows2000,
        WindowsXP,
        WindowsVista,
        Windows7,
        Windows8,
        Windows81,
        Unknown
    }

    // LogLevel: 日志级别, 由低到高; Off 表示不记录任何日志
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        /// <summary>
        /// Off is declared after Fatal and has the highest value, 6.
        /// </summary>
        Off
    }

    // CopyMethod: 目标文件已存在时的复制方式
    public enum CopyMethod
    {
        Overwrite,
        SkipIfExisted,
        CopyIfNewerOrNotExist
    }

    // DriveLetter: 分区的盘符, None 表示不分配, Auto 表示自动分配
    public enum DriveLetter
    {
        None,
        Auto,
        /// <summary>
        /// None and Auto take 0 and 1, so letters start at 2: A is 2 and C is 4.
        /// </summary>
        A, B, C, D, E, F, G, H, I, J, K, L, M,
        N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }
}
