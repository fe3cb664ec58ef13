/*
 * Declares shared contracts with no behaviour of their own: a logging callback with its severity
 * scale, string constants for notification actions and images, and a value struct of
 * machine-information fields.
 */
using System.Collections;
using System.Diagnostics;
using System.Management;

namespace CyviMex.Common
{
	public delegate void LogCallback(LogLevel logLevel, string message);

	/// <summary>
	/// Numbering follows declaration order, from Critical 0 to All 6, so reordering or inserting
	/// members shifts every later value.
	/// </summary>
	public enum LogLevel
	{
		Critical,
		Error,
		Warning,
		Info,
		Debug,
		Debug2,
		All,
	};

	/// <summary>
	/// As const fields, these strings are compiled into each caller, so changing one means
	/// rebuilding those callers.
	/// </summary>
	public static class NotificationActionTypes
	{
		public const string Page = "page";
		public const string Web = "web";
		public const string Folder = "folder";
		public const string Error = "error";
	}

	public static class NotificationImageTypes
	{
		public const string Video = "video";
		public const string Music = "music";
		public const string Radio = "radio";
		public const string Library = "library";
		public const string Setting = "setting";
		public const string Infomation = "infomation";
		public const string Update = "update";
		public const string Question = "question";
	}

	#region PCInfos

	public struct PCInfos
	{
		public string OSName;
		public string OSVersion;
		public string OSLanguage;
		public string SystemDrive;
		public string OSBit;
		public string CSDVersion;
		public string CPUName;
		public string MemoryVisibleSize;
		public string MemoryVirtualSize;
		public string MemoryType;
		/// <summary>
		/// This is an untyped list, and copying a PCInfos copies only this reference, so both
		/// copies share one list.
		/// </summary>
		public ArrayList HDDs;
		public string MBManufacturer;
		public string MBProduct;
		public string GPUName;
		public string GPUDriverVersion;
		public string GPURam;
		public string SoundManufacturer;
		public string SoundProductName;
		public string PhysicalAddress;
	}

	#endregion
}
