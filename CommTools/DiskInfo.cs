//Ref: https://msdn.microsoft.com/en-us/library/aa393652(v=vs.85).aspx

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace CommTools
{
	/// <summary>
	/// Builds the list from one WMI query over Win32_DiskDrive; each match only supplies its Index,
	/// and a separate DiskInfo then opens that drive again by its PHYSICALDRIVE path and reads its
	/// own properties.
	/// </summary>
	public class DiskInfoList : List<DiskInfo>
	{
		/// <summary>
		/// 取得此電腦內的所有硬碟。
		/// </summary>
		public DiskInfoList(bool isOnlyInternalDisk)
		{

			// The LIKE pattern uses % as a wildcard, so with isOnlyInternalDisk a MediaType such
			// as "Fixed hard disk media" matches, while removable or external media do not.
			WqlObjectQuery objQuery;
			if (isOnlyInternalDisk)
				objQuery = new WqlObjectQuery("select * from Win32_DiskDrive where (MediaType LIKE \"Fixed%hard%disk%media\")");
			else
				objQuery = new WqlObjectQuery("select * from Win32_DiskDrive");

			// 執行搜尋
			// 搜尋到的硬碟，加入此class，到Disks這個List內。
			using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(objQuery))
			using (ManagementObjectCollection objCollection = objSearcher.Get())
			foreach (ManagementObject diskDrive in objCollection)
				using (diskDrive)
					this.Add(new DiskInfo(Convert.ToUInt32(diskDrive[DiskInfo.WmiDiskDrive.Index.ToString()])));
		}

		/// <summary>
		/// 直接把DiskInfo內的資料列出來。
		/// </summary>

		public void ShowDiskInfoList()
		{
			// Prints each disk in list order through ShowConsole, so only the fields ShowConsole
			// writes appear.
			foreach (DiskInfo diskInfo in this)
			{
				diskInfo.ShowConsole();
			}
		}

		/// <summary>
		/// 用Search的方式取得，此電腦硬碟之資訊。
		/// </summary>
		/// <param name="isOnlyInternalDisk"></param>
		public static void ShowAllDisks(bool isOnlyInternalDisk)
		{
			WqlObjectQuery objQuery;
			// Runs the same query as the list constructor but writes each drive object's
			// ToString() text instead of building DiskInfo entries.
			if (isOnlyInternalDisk)
				objQuery = new WqlObjectQuery("select * from Win32_DiskDrive where (MediaType LIKE \"Fixed%hard%disk%media\")");
			else
				objQuery = new WqlObjectQuery("select * from Win32_DiskDrive");

			// 搜尋硬碟
			// 搜尋到硬碟，把硬碟資料列出來。
			using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(objQuery))
			using (ManagementObjectCollection objCollection = objSearcher.Get())
			foreach (ManagementObject diskDrive in objCollection)
				Console.WriteLine(diskDrive);
		}
	}

	/// <summary>
	/// 硬碟的類別，功能：在此類別內取得硬碟資料。
	/// </summary>
	public class DiskInfo
	{
		/// <summary>
		/// Kept after construction so GetProperty can read any further property by name; it stays
		/// null if the path could not be opened.
		/// </summary>
		public ManagementObject			Disk;
		public uint									Index				{ get; set; }
		public uint									PartitionCount		{ get; set; }
		public ulong								Size				{ get; set; }
		public bool									IsGpt				{ get; set; }

		public string								DeviceID			{ get; set; }
		public string								Model				{ get; set; }
		public string								Name				{ get; set; }
		public string								Caption				{ get; set; }
		public MediaType							Type				{ get; set; }

		//建構式。
		public DiskInfo(uint diskIndex)
		{
			//用來建立查詢對象。
			try
			{
				// Use the path of disk to create a management object.
				Disk				= new ManagementObject($@"Win32_DiskDrive.DeviceId='\\.\PHYSICALDRIVE{diskIndex}'");
				Index				= Convert.ToUInt32(Disk[WmiDiskDrive.Index.ToString()]);
				PartitionCount		= Convert.ToUInt32(Disk[WmiDiskDrive.Partitions.ToString()]);
				// WMI reports Size in bytes, so two divisions by 1024 store whole megabytes:
				// 500107862016 bytes gives 476940 MB.
				Size				= Convert.ToUInt64(Disk[WmiDiskDrive.Size.ToString()]) / 1024 / 1024;
				// Convert.ToString turns a null Signature into an empty string, so IsGpt is true
				// exactly when the drive reports no Signature value.
				IsGpt				= Convert.ToString(Disk[WmiDiskDrive.Signature.ToString()]) == string.Empty;

				DeviceID			= Convert.ToString(Disk[WmiDiskDrive.DeviceID.ToString()]);
				Model				= Convert.ToString(Disk[WmiDiskDrive.Model.ToString()]);
				Name				= Convert.ToString(Disk[WmiDiskDrive.Name.ToString()]);
				Caption				= Convert.ToString(Disk[WmiDiskDrive.Caption.ToString()]);

				// Spaces are removed and the parse ignores case, so "Fixed hard disk media"
				// becomes "Fixedharddiskmedia" and matches FixedHardDiskMedia; a null or unlisted
				// value falls back to Unknown.
				if (Enum.TryParse(Convert.ToString(Disk[WmiDiskDrive.MediaType.ToString()]).Replace(" ", ""), true, out MediaType type))
					Type = type;
				else
					Type = MediaType.Unknown;
			}
			catch
			{
				// Any failure is only logged, so properties not yet set keep their defaults: 0,
				// null, false, and Type as ExternalHardDiskMedia, the enum's zero value.
				LanrizoLogger.Log(LogLevel.Fatal, $"{this} : Index[{diskIndex}] disk can't be read.");
			}
		}

		/// <summary>
		/// 媒體類型的原生參數
		/// </summary>
		public enum MediaType
		{
			ExternalHardDiskMedia,
			RemovableMedia,
			Floppy,
			FixedHardDiskMedia,
			Unknown,
		}

		/// <summary>
		/// 用來用做WMI物件取硬碟參數的Enum。
		/// MSDN官方說明文件。
		/// Ref: https://msdn.microsoft.com/en-us/library/aa393652(v=vs.85).aspx
		/// </summary>
		public enum WmiDiskDrive
		{
			/// <summary>
			/// Only the member names matter here: each is passed through ToString() as the WMI
			/// property name, so renaming a member reads a different property, while the numbers
			/// play no part in these lookups.
			/// </summary>
			Availability = 0,
			BytesPerSector = 1,
			Capabilities_array = 2,
			CapabilityDescriptions_array = 3,
			Caption = 4,
			CompressionMethod = 5,
			ConfigManagerErrorCode = 6,
			ConfigManagerUserConfig = 7,
			CreationClassName = 8,
			DefaultBlockSize = 9,
			Description = 10,
			DeviceID = 11,
			ErrorCleared = 12,
			ErrorDescription = 13,
			ErrorMethodology = 14,
			FirmwareRevision = 15,
			Index = 16,
			InstallDate = 17,
			InterfaceType = 18,
			LastErrorCode = 19,
			Manufacturer = 20,
			MaxBlockSize = 21,
			MaxMediaSize = 22,
			MediaLoaded = 23,
			MediaType = 24,
			MinBlockSize = 25,
			Model = 26,
			Name = 27,
			NeedsCleaning = 28,
			NumberOfMediaSupported = 29,
			Partitions = 30,
			PNPDeviceID = 31,
			PowerManagementCapabilities_array = 32,
			PowerManagementSupported = 33,
			SCSIBus = 34,
			SCSILogicalUnit = 35,
			SCSIPort = 36,
			SCSITargetId = 37,
			SectorsPerTrack = 38,
			SerialNumber = 39,
			Signature = 40,
			Size = 41,
			Status = 42,
			StatusInfo = 43,
			SystemCreationClassName = 44,
			SystemName = 45,
			TotalCylinders = 46,
			TotalHeads = 47,
			TotalSectors = 48,
			TotalTracks = 49,
			TracksPerCylinder = 50
		}

		/// <summary>
		/// 取出硬碟參數。
		/// </summary>
		public string GetProperty(WmiDiskDrive property)
		{
			try
			{
				// Any failure, including a null property value, is logged and returns null.
				return Disk[property.ToString()].ToString();
			}
			catch (Exception)
			{
				LanrizoLogger.Log(LogLevel.Warn, $"{this} : Can't get the property\"{property}\" of disk.");
				return null;
			}
		}


		//覆寫類別內容，只有把Index、Size和Model列出來。
		public override string ToString()
		{
			// Size is already in megabytes, so dividing once more gives whole gigabytes: 476940 MB
			// shows as 465GB.
			return $"{Index}: {Model} ({Size / 1024}GB)";
		}

		//直接把DiskInfo內的資料列出來。
		public void ShowConsole()
		{
			Console.WriteLine("========================DiskInfo========================");
			Console.WriteLine("Index: " + Index);
			Console.WriteLine("PartitionCount: " + PartitionCount);
			Console.WriteLine("Size: " + Size + " MB");
			Console.WriteLine("IsGpt: " + IsGpt);

			Console.WriteLine("DeviceID: " + DeviceID);
			Console.WriteLine("ModelName: " + Model);
			Console.WriteLine("========================================================");
		}

	}
}
