/*
 * Wraps DISM calls for one WIM file: applying an image index to a folder, mounting indexes into
 * folders, unmounting them with commit or discard, and running DISM's mount cleanup. Each DISM
 * call goes through CommUtils.RunDism, and a nonzero return becomes an exception. Mount records
 * each mounted index in _mountTable. Unmount, UnmountAll, GetDirectory and GetFile accept only
 * indexes found there, so an index must be mounted before its files can be reached. Dispose
 * unmounts everything and then runs cleanup, while the finalizer only unmounts.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Principal;

namespace CommTools
{
    // Wim 文件管理类
    public class WimFile : IDisposable
    {
        /// <summary>
        /// One mounted image index: where it sits, whether Mount created that folder and so must
        /// remove it again, and whether it is read-only, so that its changes are discarded.
        /// </summary>
        public class MountInfo
        {
            public string MountDir { get; set; }
            public uint MountIndex { get; set; }
            public bool isDirectoryCreated { get; set; }
            public bool isReadOnly { get; set; }

            public MountInfo(string mountDir, uint mountIndex, bool isDirectoryCreated = false, bool isReadOnly = false)
            {
                this.MountDir = mountDir;
                this.MountIndex = mountIndex;
                this.isDirectoryCreated = isDirectoryCreated;
                this.isReadOnly = isReadOnly;
            }
        }

        #region Private Member

        // wim文件的路径
        private string _wimFilePath;
        public string WimFilePath
        {
            get { return _wimFilePath; }
            private set { _wimFilePath = value; }
        }

        // 挂载点 <挂载索引, 挂载信息>
        private Hashtable _mountTable;

        // 资源销毁的标记
        private bool _disposed;
        #endregion

        #region Public Method

        /// <summary>
        /// The path must name an existing file; otherwise SetWimFile throws and no object is
        /// created.
        /// </summary>
        public WimFile(string wimFilePath = null)
        {
            _mountTable = new Hashtable();
            SetWimFile(wimFilePath);
        }
        /// <summary>
        /// The finalizer calls DISM through UnmountAll; a failure there is passed over, since an
        /// exception on the finalizer thread would end the process.
        /// </summary>
        ~WimFile()
        {
            try
            {
                UnmountAll();
            }
            catch
            {
            }
        }

        // 设置 wim 文件
        public void SetWimFile(string wimFilePath)
        {
            // File.Exists is false for null or empty paths, so those are rejected here as well.
            // _wimFilePath is only ever set to a path that existed when it was set.
            if (!File.Exists(wimFilePath))
                throw new FileNotFoundException("The wim file '" + wimFilePath + "' doesn't exist.", wimFilePath);

            _wimFilePath = wimFilePath;
        }

        // 应用镜像到目标目录
        public void Apply(string applyDir, uint index = 1)
        {
            if (string.IsNullOrEmpty(_wimFilePath))
                throw new Exception("The wim file path has not been set.");

            if (string.IsNullOrEmpty(applyDir))
                throw new ArgumentNullException("applyDir", "The applyDir cannot be null.");

            bool isCreated = false;
            // The full path is used both for DISM and in the error message, so a relative applyDir
            // resolves against the current directory.
            applyDir = Path.GetFullPath(applyDir);
            if (!Directory.Exists(applyDir))
            {
                Directory.CreateDirectory(applyDir);
                isCreated = true;
            }

            string[] options =
            {
                "/Apply-Image",
                "/ImageFile:\"" + this.WimFilePath + "\"",
                "/Index:" + index,
                "/ApplyDir:\"" + applyDir + "\""
            };

            // Any nonzero return is failure. The message shows the code as eight hex digits, e.g.
            // 2 becomes 00000002.
            int retVal = CommUtils.RunDism(options, true);

            if (retVal != 0)
            {
                // A failing cleanup is passed over, so the folder is still removed and the apply
                // error code is the one reported.
                try { Cleanup(); } catch { }

                // The delete is recursive because a failed apply may have left files behind. Only
                // a folder this call created is removed.
                if (isCreated)
                    Directory.Delete(applyDir, true);

                throw new Exception("Failed applying '" + 
                                    this._wimFilePath + 
                                    "' (index=" + index + ") to '" + applyDir + "'" + 
                                    " (DISM: " + retVal.ToString("X8") + ").");
            }
        }

        // 挂载镜像，默认非只读，可修改
        public void Mount(string mountDir, uint mountIndex = 1, bool isReadOnly = false)
        {
            if (string.IsNullOrEmpty(_wimFilePath))
                throw new Exception("The wim file path has not been set.");

            bool isCreated = false;
            mountDir = Path.GetFullPath(mountDir);
            string diskName = Path.GetPathRoot(mountDir);
            // The drive root is checked first, so a missing drive gives DriveNotFoundException
            // rather than a failure while creating the folder.
            if (!Directory.Exists(diskName))
                throw new DriveNotFoundException("No such disk '" + diskName + "'.");

            if (!Directory.Exists(mountDir))
            {
                Directory.CreateDirectory(mountDir);
                isCreated = true;
            }

            string[] options =
            {
                "/Mount-Wim",
                "/WimFile:\"" + this.WimFilePath + "\"",
                "/index:" + mountIndex,
                "/MountDir:\"" + mountDir + "\"",
                isReadOnly ? "/ReadOnly" : null
            };

            int retVal = CommUtils.RunDism(options, true);

            if (retVal != 0)
            {
                // As in Apply, a failing cleanup does not hide the mount error.
                try { Cleanup(); } catch { }

                // This delete is not recursive, so it removes the folder only if it is empty.
                if (isCreated)
                    Directory.Delete(mountDir);

                throw new Exception("Failed mounting '" + WimFilePath + "' (index=" + mountIndex + ") to '" + mountDir + "'. " +
                                    "(DISM: " + retVal.ToString("X8") + ").");
            }
            //mountIndex 内置于[] Hashtable , 用于检查是否挂载
            _mountTable[mountIndex] = new MountInfo(mountDir, mountIndex, isCreated, isReadOnly);
        }

        // 卸载所有镜像
        public void UnmountAll()
        {
            if (_mountTable.Count == 0)
                return;

            // Keys are copied to an array first because Unmount removes entries, and changing a
            // Hashtable while enumerating its Keys would throw. If one Unmount throws, the
            // remaining indexes stay mounted and tracked.
            uint[] mountIndexs = new uint[_mountTable.Count];
            _mountTable.Keys.CopyTo(mountIndexs, 0);
            foreach (uint index in mountIndexs)
                Unmount(index);
        }

        // 卸载镜像
        // Unmount(1);
        // Unmount(2);
        public void Unmount(uint mountIndex)
        {
            if (!_mountTable.ContainsKey(mountIndex))
                throw new ArgumentException("Unmount failed. The index=" + mountIndex + " hasn't been mounted yet.", mountIndex.ToString());

            MountInfo mountInfo = _mountTable[mountIndex] as MountInfo;
            // A writable mount commits its changes to the image and a read-only one discards
            // them; a DISM failure throws before the entry is removed, so it stays tracked.
            UnmountDir(mountInfo.MountDir, !mountInfo.isReadOnly);

            _mountTable.Remove(mountIndex);

            // Only a folder that Mount created is deleted, and only after DISM has released it.
            if (mountInfo.isDirectoryCreated)
                Directory.Delete(mountInfo.MountDir, true);
        }

        private void UnmountDir(string mountDir, bool commit)
        {
            if (string.IsNullOrEmpty(_wimFilePath))
                throw new Exception("The wim file path has not been set.");

            if (string.IsNullOrEmpty(mountDir))
                throw new ArgumentException("Mount directory is either null or empty string.", "mountDir");


            // /commit writes the mounted changes back into the WIM file; /discard drops them.
            string[] options = { "/Unmount-Wim", "/MountDir:\"" + mountDir + "\"", commit ? "/commit" : "/discard" };
            int retVal = CommUtils.RunDism(options, true);

            if (retVal != 0)
                throw new Exception("Unmount folder '" + mountDir + "' failed.");
        }

        // 清除虚拟路径
        public void Cleanup()
        {
            // Not tied to this file or to _mountTable. Apply and Mount call it after a failed DISM
            // run, and Dispose calls it after unmounting.
            string[] options = { "/Cleanup-Wim" };
            if (CommUtils.RunDism(options, true) != 0)
                throw new Exception("Failed on Dism cleanup process.");
        }

        // 获得指定镜像中的某个虚拟路径下的文件夹对象
        // GetDirectory("windows\\SYSTEM32\\CONFIG", 1);
        // GetDirectory("windows\\SYSTEM32\\CONFIG", 2);
        public DirectoryInfo GetDirectory(string virtualPath = ".", uint mountIndex = 1)
        {
            if (string.IsNullOrEmpty(_wimFilePath))
                throw new Exception("The wim file path has not been set.");

            if (!_mountTable.ContainsKey(mountIndex))
                throw new ArgumentException("GetDirectory failed. The index=" + mountIndex + " hasn't been mounted yet.", mountIndex.ToString());

            // virtualPath is relative to the mount folder, and the default "." gives the mount
            // folder itself. A path that does not exist gives null rather than an exception.
            string localPath = Path.GetFullPath(Path.Combine((_mountTable[mountIndex] as MountInfo).MountDir, virtualPath));
            if (!Directory.Exists(localPath)) return null;

            return new DirectoryInfo(localPath);
        }


        // 获得指定镜像中的某个虚拟路径下的文件对象
        // GetFile("windows\\SYSTEM32\\CONFIG\\system", 1);
        // GetFile("windows\\SYSTEM32\\CONFIG\\setup", 2);
        public FileInfo GetFile(string virtualPath, uint mountIndex = 1)
        {
            if (string.IsNullOrEmpty(_wimFilePath))
                throw new Exception("The wim file path has not been set.");

            if (!_mountTable.ContainsKey(mountIndex))
                throw new ArgumentException("GetFile failed. The index=" + mountIndex + " hasn't been mounted yet.", mountIndex.ToString());

            // Same resolution as GetDirectory, but it checks for a file, so a folder at that path
            // also gives null.
            string localPath = Path.GetFullPath(Path.Combine((_mountTable[mountIndex] as MountInfo).MountDir, virtualPath));
            if (!File.Exists(localPath)) return null;

            return new FileInfo(localPath);
        }
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            // Reached only if Dispose(true) finished without throwing. It then stops the finalizer
            // from unmounting a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the explicit Dispose path calls DISM and clears the table. If UnmountAll or
                // Cleanup throws, the table stays and _disposed remains false, so a later Dispose
                // tries again.
                if (disposing)
                {
                    UnmountAll();
                    Cleanup();
                    _mountTable.Clear();
                    _mountTable = null;
                }
            }
            // Set even when disposing is false, so any later Dispose call skips the unmount and
            // cleanup.
            _disposed = true;
        }
        #endregion
    }
}
