/*
 * Gathers facts about the machine and the current user: screen DPI through GDI, the OEM brand from
 * the registry or WMI, the installed version from an uninstall registry entry, the last logged-on
 * user name, and membership in the Administrators group from the token's group SIDs. Instance
 * methods are reached through a lazily created singleton, which also holds a launch flag that
 * startup code sets and other code reads back. The DPI, admin and user-name properties are static
 * and need no instance. CheckBrand and LastLoginUserName log failures and return fallback values
 * instead of throwing.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using LogDebug;

namespace BellaTo
{
    public class CheckEnvironment
    {
        #region Field

        public const int SECURITY_NULL_SID_AUTHORITY = 0;
        public const int SECURITY_WORLD_SID_AUTHORITY = 1;
        public const int SECURITY_LOCAL_SID_AUTHORITY = 2;
        public const int SECURITY_CREATOR_SID_AUTHORITY = 3;
        public const int SECURITY_NT_AUTHORITY = 5;

        /// <summary>
        /// Sub-authorities of the built-in Administrators alias; together with NT authority 5 they
        /// form the SID that IsAdmin compares each token group against.
        /// </summary>
        public const int SECURITY_BUILTIN_DOMAIN_RID = 32;
        public const int DOMAIN_ALIAS_RID_ADMINS = 544;

        /// <summary>
        /// Six bytes marshalled inline, as the Windows SID identifier authority expects; the value
        /// is big-endian, so a small authority number goes in the last byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SID_IDENTIFIER_AUTHORITY
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] value;
        }

        /// <summary>
        /// Passed straight to GetTokenInformation, so the numbering must follow the Windows
        /// enumeration: TokenUser is 1 and each following member counts up by one, making
        /// TokenGroup 2.
        /// </summary>
        public enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroup,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin,
        }

        /// <summary>
        /// One entry of the token's group array, read from unmanaged memory with PtrToStructure.
        /// Its marshalled size is the step between entries: 16 bytes in a 64-bit process (8-byte
        /// pointer, 4-byte int, 4 bytes padding) and 8 in a 32-bit one.
        /// </summary>
        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }
        /// <summary>
        /// IsAdmin uses this only through Marshal.OffsetOf, to find where the group entries start
        /// after the count.
        /// </summary>
        public struct TOKEN_GROUPS
        {
            public UInt32 GroupCount;
            public SID_AND_ATTRIBUTES[] Groups;
        }

        /// <summary>
        /// Cache for LastLoginUserName; null until a name is found, and kept once it is non-empty.
        /// </summary>
        private static string lastLoginUserName;
        #endregion

        #region for dpix/y
        // for dpix/y
        // in dll gdi32.dll
        // 此函数从指定的设备上下文返回特定于设备的信息,DC句柄
        [DllImport("gdi32.dll", CharSet = CharSet.None)]
        public static extern Int32 GetDeviceCaps(IntPtr hdc, Int32 Index);
        //此函数返回显示设备句柄
        [DllImport("user32.dll", CharSet = CharSet.None)]
        public static extern IntPtr GetDC(IntPtr Hwnd);

        #endregion

        #region isAmin Method

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool AllocateAndInitializeSid(
        ref CheckEnvironment.SID_IDENTIFIER_AUTHORITY pIdentifierAuthority,
        byte nSubAuthorityCount,
        int dwSubAuthority0, int dwSubAuthority1,
        int dwSubAuthority2, int dwSubAuthority3,
        int dwSubAuthority4, int dwSubAuthority5,
        int dwSubAuthority6, int dwSubAuthority7,
        out IntPtr pSid);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool IsValidSid(IntPtr pSid);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern bool EqualSid(IntPtr pSid1, IntPtr pSid2);

        [DllImport("Advapi32.dll", SetLastError = true)]
        public static extern IntPtr FreeSid(IntPtr pSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass, IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);
        #endregion

        #region sigleton implementation
        public static CheckEnvironment Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock after the first call, and
                // the inner test stops a thread that waited on the lock from creating a second
                // instance.
                if (_pCheckEnvironment == null)
                {
                    bool lockTaken = false;
                    try
                    {
                        // lockTaken is set only when Enter really acquires the monitor, so the
                        // finally block never releases a lock it does not hold.
                        System.Threading.Monitor.Enter(_pInstanceLock, ref lockTaken);

                        if (_pCheckEnvironment == null)
                            _pCheckEnvironment = new CheckEnvironment();
                    }
                    finally
                    {
                        if (lockTaken) System.Threading.Monitor.Exit(_pInstanceLock);
                    }
                }

                return _pCheckEnvironment;
            }
        }
        #endregion

        #region property
        private string _strPluginType = string.Empty;

        /// <summary>
        /// Launch flag, false until SetAPPLaunchStatus is called from the startup arguments.
        /// </summary>
        private bool _bAPPLaunch;


        /// <summary>
        /// 檢查螢幕解析度96/120/144/192
        /// </summary>
        public static double GetDpiX
        {
            get
            {
                // Raw horizontal pixels per logical inch of the whole screen's DC (GetDC with a
                // zero handle), not rounded to a step as CheckDPI does.
                return GetDeviceCaps(GetDC(IntPtr.Zero), LOGPIXELSX);
            }
        }

        public static double GetDpiY
        {
            get
            {
                return GetDeviceCaps(GetDC(IntPtr.Zero), LOGPIXELSY);
            }
        }
        
        public CheckEnvironment()
        {
            
        }

        /// <summary>
        /// Rounds the horizontal DPI up to the next supported step of 96, 120, 144 or 192, which
        /// LoadResource uses to pick a style file. For example 110 becomes 120, 144 stays 144, 168
        /// becomes 192, anything above 192 such as 240 is capped at 192, and anything at or below
        /// 96 gives 96.
        /// </summary>
        public int CheckDPI()
        {
            IntPtr me = GetDC(IntPtr.Zero);
            double myDpiX = GetDeviceCaps(me, LOGPIXELSX);

            int iDpi = 96;
            if (myDpiX <= 96)
            {
                iDpi = 96;
            }
            else if (myDpiX <= 120 && myDpiX > 96)
            {
                iDpi = 120;
            }
            else if (myDpiX <= 144 && myDpiX > 120)
            {
                iDpi = 144;
            }
            else if (myDpiX <= 192 && myDpiX > 144)
            {
                iDpi = 192;
            }
            else
            {
                iDpi = 192;
            }

            return iDpi;
        }

        /// <summary>
        /// Tries a string Brand value under the Wow6432Node OEM key, then under the native key; if
        /// neither gives a non-empty string, the Manufacturer from the WMI Win32_ComputerSystem
        /// query is used, and if that is empty or fails too, the built-in fallback brand is
        /// returned, so the result is never empty.
        /// </summary>
        public string CheckBrand()
        {
            string strBrand = string.Empty;

            RegistryKey localMachine = null;
            try
            {
                localMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                // A missing key makes OpenSubKey return null, so GetValue is skipped and the
                // second key is tried; a value that is not a string, such as a DWORD, counts as
                // missing too.
                object brand = localMachine != null ? localMachine.GetValue("Brand") : null;
                if (brand != null && brand is string)
                {
                    localMachine.Close();
                    strBrand = (string)brand;
                }
                else
                {
                    localMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                    brand = localMachine != null ? localMachine.GetValue("Brand") : null;
                    if (brand != null && brand is string)
                    {
                        localMachine.Close();
                        strBrand = (string)brand;
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors are only logged; strBrand stays empty, so the WMI query below
                // still runs.
                LogDebug.Log.w(NAME + "[CheckBrand] read registry fail.",ex);
            }

            if (string.IsNullOrEmpty(strBrand))
            {
                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                    using (ManagementObjectCollection oCollection = searcher.Get())
                    foreach (ManagementObject oManagement in oCollection)
                    {
                        try
                        {

                            if (oManagement.GetPropertyValue("Manufacturer") != null)
                            {
                                strBrand = oManagement["Manufacturer"].ToString();
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failure on one object sets the fallback brand, but a later object
                            // with a readable Manufacturer still overwrites it.
                            strBrand = "Alririo";
                            LogDebug.Log.e("[Check WMI] Exception on read: " + oManagement.GetPropertyValue("Manufacturer"),ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    strBrand = "Alririo";
                    LogDebug.Log.e("[Check WMI] Query WMI Brand information. ",ex);
                }
            }
            if (string.IsNullOrEmpty(strBrand))
            {
                strBrand = "Alririo";
            }

            return strBrand;
        }

        /// <summary>
        /// Reads DisplayVersion of the uninstall entry for the GUID, first under Wow6432Node and
        /// then under the native Software path, and returns an empty string when neither has it.
        /// With a null default, Registry.GetValue returns null both for a missing value and for a
        /// missing key, so one null test covers both cases.
        /// </summary>
        public string GetAppVersion()
        {
            string strAppVersion = string.Empty;
            #region Get AppVersion
            object oAppVersion = null;
            string rootKey64 = "HKEY_LOCAL_MACHINE";
            string subKey64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{CD0ADB6F-8605-4102-BD68-9A365A652446}";
            string regKey64 = rootKey64 + "\\" + subKey64;
            oAppVersion = Microsoft.Win32.Registry.GetValue(regKey64, "DisplayVersion", null);
            if (oAppVersion != null)
            {
                strAppVersion = Convert.ToString(oAppVersion);
            }
            if (oAppVersion == null) // because of single.exe path is 32 bit.
            {
                string rootKey32 = "HKEY_LOCAL_MACHINE";
                string subKey32 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{CD0ADB6F-8605-4102-BD68-9A365A652446}";
                string regKey32 = rootKey32 + "\\" + subKey32;
                oAppVersion = Microsoft.Win32.Registry.GetValue(regKey32, "DisplayVersion", null);
                if (oAppVersion != null)
                {
                    strAppVersion = Convert.ToString(oAppVersion);
                }
            }
            #endregion
            return strAppVersion;
        }
        #region Static const variable
        /// <summary>
        /// GetDeviceCaps indices for pixels per logical inch along the screen's width and height.
        /// </summary>
        const int LOGPIXELSX = 88;
        const int LOGPIXELSY = 90;

        //process name
        private static string _strAssemblyName = "BellaTo";
        //my application name
        public static string AssemblyName
        {
            // Also used as the process name that HandleSingleInstance searches for and as the
            // assembly part of the pack URIs in LoadResource.
            get
            {
                return _strAssemblyName;
            }
        }
        //for LOG use
        private const string NAME = "[CheckEnvironment] ";

        private const String GUID = "{CD0ADB6F-8605-4102-BD68-9A365A652446}";
        #endregion


        private static CheckEnvironment _pCheckEnvironment = null;
        private static object _pInstanceLock = new object();

        public static bool IsAdmin
        {
            get
            {
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    UInt32 dwSize = 0;
                    bool bResult = false;
                    // With a null buffer and length 0 this call is expected to fail; it only
                    // writes the required buffer size into dwSize, which sizes the allocation
                    // below and the second call.
                    bResult = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroup, IntPtr.Zero, dwSize, out dwSize);
                    IntPtr TokenInformation = Marshal.AllocHGlobal((int)dwSize);

                    // Builds the Administrators SID: NT authority 5 in the last of the six bytes,
                    // and a count of 2 so only the sub-authorities 32 and 544 are used and the six
                    // zeros are ignored.
                    SID_IDENTIFIER_AUTHORITY NT_AUTHORITY = new SID_IDENTIFIER_AUTHORITY();
                    NT_AUTHORITY.value = new byte[6];
                    NT_AUTHORITY.value[5] = SECURITY_NT_AUTHORITY;
                    IntPtr pAdministratorsGroup = IntPtr.Zero;
                    AllocateAndInitializeSid(ref NT_AUTHORITY, 2,
                        SECURITY_BUILTIN_DOMAIN_RID,
                        DOMAIN_ALIAS_RID_ADMINS,
                        0, 0, 0, 0, 0, 0,
                        out pAdministratorsGroup);

                    // If the SID could not be built, the token is never read and the property
                    // returns false.
                    if (IsValidSid(pAdministratorsGroup))
                    {
                        bResult = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroup, TokenInformation, dwSize, out dwSize);


                        if (bResult)
                        {
                            // The filled buffer starts with the group count as a 32-bit integer;
                            // the entries follow at the offset of Groups, and each pass moves the
                            // pointer on by one marshalled SID_AND_ATTRIBUTES.
                            UInt32 GroupCount = (UInt32)Marshal.ReadInt32(TokenInformation);
                            IntPtr pSidAndAttribute = (IntPtr)(TokenInformation.ToInt64() + Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups").ToInt64());
                            for (UInt32 i = 0; i < GroupCount; i++)
                            {
                                SID_AND_ATTRIBUTES sidAndAttribute = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(pSidAndAttribute, typeof(SID_AND_ATTRIBUTES));
                                // The first entry equal to the Administrators SID ends the walk
                                // with true, after the SID and the token buffer are released. The
                                // Attributes flags are not examined, so any listed group that
                                // matches counts.
                                if (IsValidSid(sidAndAttribute.Sid) &&
                                EqualSid(sidAndAttribute.Sid, pAdministratorsGroup))
                                {
                                    FreeSid(pAdministratorsGroup);
                                    Marshal.FreeHGlobal(TokenInformation);
                                    return true;
                                }
                                pSidAndAttribute = (IntPtr)(pSidAndAttribute.ToInt64() + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only a non-empty name is cached, so an empty result makes the next call read the
        /// registry again. The default registry view is tried first, then the 32-bit view, then the
        /// 64-bit view.
        /// </summary>
        public static string LastLoginUserName
        {
            get
            {
                if (lastLoginUserName != null && lastLoginUserName != String.Empty)
                {
                    return lastLoginUserName;
                }
                object objLastLoggedOnUserName = null;
                try
                {
                    // If the LogonUI key is absent, OpenSubKey returns null and GetValue throws;
                    // the catch turns that into null so the next registry view is tried.
                    RegistryKey r = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI");
                    objLastLoggedOnUserName = r.GetValue(@"LastLoggedOnSAMUser");
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::LastLoginUserName()", ex);
                    objLastLoggedOnUserName = null;
                }
                if (objLastLoggedOnUserName == null)
                {
                    try
                    {
                        ///返回指定hive key的base key
                        ///在32位系统上，在64位程序与32位程序里都可以读取到 HKEY_LOCAL_MACHINE\Software\ 与 HKEY_LOCAL_MACHINE\Software\Wow6432Node下的key, value
                        ///在64位系统上，64位程序可读取 HKEY_LOCAL_MACHINE\Software\, HKEY_LOCAL_MACHINE\Software\Wow6432Node下的key, value, 32位程序只可读取HKEY_LOCAL_MACHINE\Software\Wow6432Node下的key, value
                        ///                                              相对的RegistryView.Registry64对应于 Software\, RegistryView.Registry32 对应于 Software\Wow6432Node
                        objLastLoggedOnUserName = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI").GetValue(@"LastLoggedOnSAMUser");
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::LastLoginUserName()", ex);
                        objLastLoggedOnUserName = null;
                    }
                }
                if (objLastLoggedOnUserName == null)
                {
                    try
                    {
                        objLastLoggedOnUserName = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI").GetValue(@"LastLoggedOnSAMUser");
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::LastLoginUserName()", ex);
                        objLastLoggedOnUserName = null;
                    }
                }
                try
                {
                    // The stored value is lowercased, trimmed and split on backslashes; the second
                    // part is used, or the first when there is no second part or it is empty. For
                    // example "PC\User1" gives "user1", "User2" gives "user2" and "DOMAIN\" gives
                    // "domain". App.IsAdmin compares this result with the lowercased current user
                    // name.
                    if (objLastLoggedOnUserName != null)
                    {
                        //Windows10 & 8 (Domain User)=> "domain( capital) \ userName( small or capital )"或者"User_PC( capital) \ user( small or capital)"
                        //Windows10 & 8 (Local User)=> "pc-name( small or capital)"
                        string[] nameParts = objLastLoggedOnUserName.ToString().ToLower().Trim().Split(new Char[] { '\\' });
                        lastLoginUserName = nameParts.Length > 1 ? nameParts[1] : String.Empty;
                        if (lastLoginUserName == null || lastLoginUserName == String.Empty)
                        {
                            lastLoginUserName = nameParts[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parsing error leaves an empty name, which is not cached, so the next call
                    // reads the registry again.
                    lastLoginUserName = String.Empty;
                    LogDebug.Log.d("LiveUpdater.UpdaterEnvironment::LastLoginUserName()", ex);
                }

                // When no registry view yields a value, the existing cache content is returned:
                // null on a first failing call, or an empty string after an earlier parsing error.
                return lastLoginUserName;
            }
        }

        public bool GetAPPLaunchStatus()
        {
            return _bAPPLaunch;
        }

        public void SetAPPLaunchStatus(bool isAPPLaunch)
        {
            _bAPPLaunch = isAPPLaunch;
        }
        #endregion
    }
}
