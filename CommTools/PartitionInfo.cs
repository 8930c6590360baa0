/*
 * Reads disk partitions and their logical drives through WMI for one physical disk.
 * PartitionInfoList enumerates every Win32_LogicalDiskToPartition association on the machine. It
 * opens each association's partition to compare its DiskIndex, and builds a PartitionInfo from the
 * partition and logical-disk paths of each match. Because only these associations are walked, a
 * partition with no logical disk never enters the list. PartitionInfo can also be built from a
 * disk index, partition index and drive letter. It holds both WMI objects for later property reads
 * by name and stores all sizes in megabytes.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace CommTools
{
	public class PartitionInfoList : List<PartitionInfo>
	{
		/// <summary>
		/// 取得此電腦內某硬碟的所有分割區。
		/// </summary>
		public PartitionInfoList(uint diskIndex)
		{
			// The query is not filtered by disk, so every association on the machine is fetched
			// and the disk index is checked in code below.
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_LogicalDiskToPartition")))
			using (ManagementObjectCollection collection = searcher.Get())
			foreach (ManagementObject association in collection)
			{
				// Antecedent holds the partition's WMI path and Dependent the logical disk's; the
				// partition is opened only to read its DiskIndex for the comparison.
				ManagementObject diskPartition = new ManagementObject(association["Antecedent"].ToString());
				if (Convert.ToUInt32(diskPartition[PartitionInfo.WmiDiskPartition.DiskIndex.ToString()]) == diskIndex)
					this.Add(new PartitionInfo(association["Antecedent"].ToString(), association["Dependent"].ToString()));
			}
		}

		/// <summary>
		/// 直接把PartitionInfo內的資料列出來。
		/// </summary>
		public void ShowPartitionInfoList()
		{
			foreach (PartitionInfo partitionInfo in this)
			{
				partitionInfo.ShowPartitionInfo();
			}
		}

		/// <summary>
		/// 示範，抓取instance內特定的性質。
		/// </summary>
		public static void ShowAllPartitions()
		{
			// Writes the raw Antecedent and Dependent path strings of every association, separated
			// by a "-" line, without opening either object.
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_LogicalDiskToPartition")))
			using (ManagementObjectCollection collection = searcher.Get())
			foreach (ManagementObject oneItem in collection)
			{
				Console.WriteLine(oneItem["Antecedent"].ToString());
				Console.WriteLine(oneItem["Dependent"].ToString());
				Console.WriteLine("-");
			}
		}
	}
	/// <summary>
	/// 硬碟分割區的類別，功能：在此類別內取得硬碟分割區資料。
	/// </summary>
	public class PartitionInfo
	{
		public ManagementObject				DiskPartition;
		public ManagementObject									LogicalDisk;
		/// <summary>
		/// 目前分割區所屬的硬碟index。
		/// </summary>
		public uint						DiskIndex { get; set; }
		/// <summary>
		/// 分割區的index。
		/// </summary>
		public uint PartitionIndex { get; set; }
		/// <summary>
		/// 分割區的卷標。
		/// </summary>
		public string VolumeName { get; set; }
		/// <summary>
		/// 分割區代號(英文)。
		/// </summary>
		public string PartitionLetter { get; set; }
		/// <summary>
		/// 分割區大小。
		/// </summary>
		public ulong PartitionSize { get; set; }
		/// <summary>
		/// 分割區的類型。
		/// </summary>
		public string PartitionType { get; set; }
		/// <summary>
		/// 開機分割區。
		/// </summary>
		public bool BootPartition { get; set; }
		/// <summary>
		/// 基本分割區。
		/// </summary>
		public bool PrimaryPartition { get; set; }
		/// <summary>
		/// 檔案系統。
		/// </summary>
		public string FileSystem { get; set; }
		/// <summary>
		/// 邏輯磁碟大小。
		/// </summary>
		public ulong LogicalPartitionSize { get; set; }
		/// <summary>
		/// 可用容量。
		/// </summary>
		public ulong PartitionFreeSize { get; set; }

		//建構式。
		/// <summary>
		/// 用來取得硬碟某分割區的資訊
		/// </summary>
		/// <param name="diskIndex">硬碟編號</param>
		/// <param name="partitionIndex">分割區編號</param>
		/// <param name="letter">分割區磁碟代號(encase case sensitive, eg:"C")</param>
		public PartitionInfo(uint diskIndex, uint partitionIndex, string letter)
		{
			//用來建立查詢對象。
			try
			{
				// The WMI key has the form "Disk #0, Partition #1" for diskIndex 0 and
				// partitionIndex 1.
				DiskPartition = new ManagementObject($"Win32_DiskPartition.DeviceID=\"Disk #{diskIndex}, Partition #{partitionIndex}\"");
				DiskIndex = Convert.ToUInt32(DiskPartition[WmiDiskPartition.DiskIndex.ToString()]);
				PartitionIndex = Convert.ToUInt32(DiskPartition[WmiDiskPartition.Index.ToString()]);
				// Size arrives in bytes and is stored in whole megabytes, as are
				// LogicalPartitionSize and PartitionFreeSize below.
				PartitionSize = Convert.ToUInt64(DiskPartition[WmiDiskPartition.Size.ToString()]) / 1024 / 1024;
				PartitionType = Convert.ToString(DiskPartition[WmiDiskPartition.Type.ToString()]);
				// Convert.ToBoolean turns a null property into false.
				BootPartition = Convert.ToBoolean(DiskPartition[WmiDiskPartition.BootPartition.ToString()]);
				PrimaryPartition = Convert.ToBoolean(DiskPartition[WmiDiskPartition.PrimaryPartition.ToString()]);
			}
			catch
			{
				// The failure is only logged and construction goes on, so the logical-disk half
				// below still runs even when the partition half failed.
				LanrizoLogger.Log(LogLevel.Fatal, $"{this} : Can't get the PartitionInfo({diskIndex}, {partitionIndex}, {letter})");
			}
			//用來建立查詢對象。
			try
			{
				// A bare letter such as "C" gets a colon appended to form the key "C:"; any longer
				// value, such as "C:", is used as given.
				if (letter.Length == 1)
					LogicalDisk = new ManagementObject(new ManagementPath($"Win32_LogicalDisk.DeviceID=\"{letter}:\""));
				else
					LogicalDisk = new ManagementObject(new ManagementPath($"Win32_LogicalDisk.DeviceID=\"{letter}\""));

				VolumeName = Convert.ToString(LogicalDisk[WmiLogicalDisk.VolumeName.ToString()]);
				PartitionLetter = Convert.ToString(LogicalDisk[WmiLogicalDisk.DeviceID.ToString()]);
				// This is the size reported by Win32_LogicalDisk, read separately from
				// PartitionSize, which comes from Win32_DiskPartition.
				LogicalPartitionSize = Convert.ToUInt64(LogicalDisk[WmiLogicalDisk.Size.ToString()]) / 1024 / 1024;
				PartitionFreeSize = Convert.ToUInt64(LogicalDisk[WmiLogicalDisk.FreeSpace.ToString()]) / 1024 / 1024;
				FileSystem = Convert.ToString(LogicalDisk[WmiLogicalDisk.FileSystem.ToString()]);
			}
			catch
			{
				// As with the first block, properties not yet assigned keep their defaults: 0,
				// null or false.
				LanrizoLogger.Log(LogLevel.Fatal, $"{this} : Can't get the PartitionInfo( {letter})");
			}




		}

		/// <summary>
		/// 用來取得硬碟某分割區的資訊
		/// </summary>
		/// <param name="diskPartitionPath">Instance的Antecedent路徑</param>
		/// <param name="logicalDiskPath">Instance的Dependent路徑</param>
		public PartitionInfo(string diskPartitionPath, string logicalDiskPath)
		{
			//用來建立查詢對象。
			try
			{
				// Both paths are opened first, so a bad path leaves every property at its default.
				// This constructor fills only the index, size, type, volume name and letter
				// fields. BootPartition, PrimaryPartition, FileSystem, LogicalPartitionSize and
				// PartitionFreeSize stay at their defaults.
				DiskPartition = new ManagementObject(diskPartitionPath);
				LogicalDisk = new ManagementObject(logicalDiskPath);
				DiskIndex = Convert.ToUInt32(DiskPartition[WmiDiskPartition.DiskIndex.ToString()]);
				PartitionIndex = Convert.ToUInt32(DiskPartition[WmiDiskPartition.Index.ToString()]);
				PartitionSize = Convert.ToUInt64(DiskPartition[WmiDiskPartition.Size.ToString()]) / 1024 / 1024;
				PartitionType = Convert.ToString(DiskPartition[WmiDiskPartition.Type.ToString()]);
				VolumeName = Convert.ToString(LogicalDisk[WmiLogicalDisk.VolumeName.ToString()]);
				PartitionLetter = Convert.ToString(LogicalDisk[WmiLogicalDisk.DeviceID.ToString()]);
			}
			catch
			{
				LanrizoLogger.Log(LogLevel.Fatal, $"{this} : Can't get the PartitionInfo by paths.");
			}
		}

		/// <summary>
		/// 硬碟分割區物件的原生參數。
		/// </summary>
		public enum WmiDiskPartition
		{
			/// <summary>
			/// As with the disk enum, only the names are used, as WMI property names through
			/// ToString(); the numbers do not take part in any lookup.
			/// </summary>
			Access = 0,
			Availability = 1,
			BlockSize = 2,
			Bootable = 3,
			BootPartition = 4,
			Caption = 5,
			ConfigManagerErrorCode = 6,
			ConfigManagerUserConfig = 7,
			CreationClassName = 8,
			Description = 9,
			DeviceID = 10,
			DiskIndex = 11,
			ErrorCleared = 12,
			ErrorDescription = 13,
			ErrorMethodology = 14,
			HiddenSectors = 15,
			Index = 16,
			InstallDate = 17,
			LastErrorCode = 18,
			Name = 19,
			NumberOfBlocks = 20,
			PNPDeviceID = 21,
			PowerManagementCapabilities_array = 22,
			PowerManagementSupported = 23,
			PrimaryPartition = 24,
			Purpose = 25,
			RewritePartition = 26,
			Size = 27,
			StartingOffset = 28,
			Status = 29,
			StatusInfo = 30,
			SystemCreationClassName = 31,
			SystemName = 32,
			Type = 33
		}

		/// <summary>
		/// 邏輯磁碟物件的原生參數。
		/// </summary>
		public enum WmiLogicalDisk
		{
			/// <summary>
			/// Only the names are used, each passed through ToString() as a Win32_LogicalDisk
			/// property name.
			/// </summary>
			Access = 0,
			Availability = 1,
			BlockSize = 2,
			Caption = 3,
			Compressed = 4,
			ConfigManagerErrorCode = 5,
			ConfigManagerUserConfig = 6,
			CreationClassName = 7,
			Description = 8,
			DeviceID = 9,
			DriveType = 10,
			ErrorCleared = 11,
			ErrorDescription = 12,
			ErrorMethodology = 13,
			FileSystem = 14,
			FreeSpace = 15,
			InstallDate = 16,
			LastErrorCode = 17,
			MaximumComponentLength = 18,
			MediaType = 19,
			Name = 20,
			NumberOfBlocks = 21,
			PNPDeviceID = 22,
			PowerManagementCapabilities_array = 23,
			PowerManagementSupported = 24,
			ProviderName = 25,
			Purpose = 26,
			QuotasDisabled = 27,
			QuotasIncomplete = 28,
			QuotasRebuilding = 29,
			Size = 30,
			Status = 31,
			StatusInfo = 32,
			SupportsDiskQuotas = 33,
			SupportsFileBasedCompression = 34,
			SystemCreationClassName = 35,
			SystemName = 36,
			VolumeDirty = 37,
			VolumeName = 38,
			VolumeSerialNumber = 39
		}

		/// <summary>
		/// 取出硬碟分割區參數。
		/// </summary>
		public string GetProperty(WmiDiskPartition property)
		{
			try
			{
				// Any failure, including a null value or a DiskPartition left null by a failed
				// constructor, is logged and returns null.
				return DiskPartition[property.ToString()].ToString();
			}
			catch (Exception)
			{
				LanrizoLogger.Log(LogLevel.Warn, $"{this} : Can't get the property\"{property}\" of partition.");
				return null;
			}
		}

		/// <summary>
		/// 取出邏輯磁碟參數。
		/// </summary>
		public string GetProperty(WmiLogicalDisk property)
		{
			try
			{
				// Any failure, including a null value or a LogicalDisk left null by a failed
				// constructor, is logged and returns null.
				return LogicalDisk[property.ToString()].ToString();
			}
			catch (Exception)
			{
				LanrizoLogger.Log(LogLevel.Warn, $"{this} : Can't get the property\"{property}\" of partition.");
				return null;
			}
		}


		/// <summary>
		/// 直接把PartitionInfo內的資料列出來。
		/// </summary>

		public void ShowPartitionInfo()
		{
			// Prints a subset of the fields, with Size being the partition size in megabytes
			// rather than the logical-disk size.
			Console.WriteLine("=====================PartitionInfo======================");
			Console.WriteLine("DiskIndex: " + DiskIndex);
			Console.WriteLine("PartitionIndex: " + PartitionIndex);
			Console.WriteLine("Label: " + VolumeName);
			Console.WriteLine("Letter: " + PartitionLetter);
			Console.WriteLine("Size: " + PartitionSize + " MB");
			Console.WriteLine("Type: " + PartitionType);
			Console.WriteLine("========================================================");
		}

	}
}
