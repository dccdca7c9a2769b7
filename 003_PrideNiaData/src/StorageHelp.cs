/*
 * Supplies help-file locations: HelpName builds the path of the compiled help file from a registry
 * install directory, and each other property returns a fixed page name inside that file. Callers
 * are expected to pair HelpName with one of the page properties to open a topic.
 */
using Microsoft.Win32;
using System.IO;
namespace PrideNia.Data
{
	public class StorageHelp
	{
		public static string HelpName
		{
			get
			{
				// The key is opened read-only under HKLM. If either the key or the LocalInstallDir
				// value is missing, the bare, relative file name is returned instead of a full
				// path.
				RegistryKey RK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\MIVOLIX\i-Space");
				if (RK == null)
					return "DocumentStorage.chm";
				// The cast expects a string value. A value stored with another registry type would
				// throw InvalidCastException here, before Close runs.
				string appExe = (string)RK.GetValue("LocalInstallDir");
				RK.Close();
				if (appExe == null)
					return "DocumentStorage.chm";

				// For example, an install directory of C:\App gives C:\App\DocumentStorage.chm.
				return System.IO.Path.Combine(appExe, "DocumentStorage.chm");
			}
		}
		/// <summary>
		/// Several topics share a page. For example, UserSetting, UserGroupSetting, HistoryInfo and
		/// TaskTemplate all return 2-7.htm, and RegistFile and GetOffirioScanData both return
		/// 4-1.htm.
		/// </summary>
		public static string Main { get { return "1-1.htm"; } }
		public static string RegistFile { get { return "4-1.htm"; } }
		public static string GetOffirioScanData { get { return "4-1.htm"; } }
		public static string SearchData { get { return "4-10.htm"; } }
		public static string EditComment { get { return "4-9.htm"; } }
		public static string ServerSetting { get { return "2-1.htm"; } }
		public static string EnvSetting { get { return "2-2.htm"; } }
		public static string WatchFolderSetting { get { return "2-3.htm"; } }
		public static string ScannerSetting { get { return "2-4.htm"; } }
		public static string ScanComposerSetting { get { return "2-5.htm"; } }
		public static string DocumentBrowserSetting { get { return "2-5.htm"; } }
		public static string ApplicationCoordinateSetting { get { return "2-6.htm"; } }
		public static string UserSetting { get { return "2-7.htm"; } }
		public static string UserGroupSetting { get { return "2-7.htm"; } }
		public static string HistoryInfo { get { return "2-7.htm"; } }
		public static string TaskTemplate { get { return "2-7.htm"; } }
		public static string InspectData { get { return "6-1.htm"; } }
		public static string NewCabinet { get { return "3-2.htm"; } }
		public static string Import { get { return "9-1.htm"; } }
		public static string Export { get { return "9-1.htm"; } }
		public static string NewMaster { get { return "3-2.htm"; } }
		public static string ImportMaster { get { return "3-2.htm"; } }
		public static string NewTask { get { return "3-2.htm"; } }
		public static string AccessSetting { get { return "3-3.htm"; } }
		public static string ApplicationSetting { get { return "3-2.htm"; } }
	}
}
