/*
 * Prepares the machine for the examples and tests in three steps: registry values under the
 * i-Space keys, an empty folder tree per location, then seed.sql run against both the local and
 * the server database. The seed text is read once, with its placeholders filled in, and runs
 * unchanged on both connections.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using PrideNia.ConnectInfo;
using PrideNia.Data;

namespace PrideNia.Examples
{
	/// <summary>
	/// What the installer and the administrator leave on the host's machine: the registry values pointing
	/// at this machine, the FileBoxes' folders, and seed.sql loaded into the local and the server database.
	/// </summary>
	public static class Setup
	{
		public const string DbName = "PrideNia";
		// The database login, the one that stubs/SqlServer/settings.json accepts.
		public const string DbUser = "MIVOLIX_PrideNiaUser";
		public const string DbPassword = "YOUR_DB_PASSWORD";
		public static readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "PrideNia");

		public static int Run(string[] args)
		{
			RegistryKey settings = Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space\DBSettings");
			settings.SetValue("DB", DbName);
			settings.SetValue("User", DbUser);
			settings.SetValue("Password", DbPassword);
			Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space").SetValue("LocalInstallDir", AppDomain.CurrentDomain.BaseDirectory);
			OpRegistry registry = new OpRegistry();
			registry.MachineName = "localhost";
			registry.SQLInstance = "";

			// Deleting first means each run starts with no files stored by earlier runs.
			if (Directory.Exists(StorageRoot))
				Directory.Delete(StorageRoot, true);
			foreach (string folder in new[] { "Local/eigyo", "Local/somu", "Local/keiri", "Server/eigyo", "Server/somu", "Server/keiri" })
				Directory.CreateDirectory(Path.Combine(StorageRoot, folder));

			// The placeholders take StorageRoot without a trailing '/' and the current Windows
			// user name, the same name AdoReadDataExample passes to GetUserID.
			string seed = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql"))
				.Replace("$(StorageRoot)", StorageRoot.TrimEnd('/'))
				.Replace("$(LoginUser)", Environment.UserName);
			foreach (FixedType.Location location in new[] { FixedType.Location.Local, FixedType.Location.Server })
			{
				SqlConnection con = new clsAdoOdcConnection(location).GetSqlConnection();
				con.Open();
				// GO is a batch separator, not SQL, so SqlCommand cannot run it. Multiline makes ^
				// and $ match each line. Blank pieces, such as the one after a final GO, are
				// skipped.
				foreach (string batch in Regex.Split(seed, @"^GO\s*$", RegexOptions.Multiline))
					if (batch.Trim() != "")
						new SqlCommand(batch, con).ExecuteNonQuery();
				con.Close();
				Console.WriteLine(location + " database seeded: " + con.DataSource + " " + con.Database);
			}
			return 0;
		}
	}
}
