/*
 * Prints the registry's database, machine and SQL instance names. Then, for Local and Server, it
 * prints each connection string and whether clsAdoOdcConnection hands back a connection; "none"
 * means GetSqlConnection returned null, the case the coordination methods report as -1.
 */
using System;
using PrideNia.ConnectInfo;
using PrideNia.Data;

namespace PrideNia.Examples
{
	/// <summary>PrideNia.ConnectInfo: the registry settings and the Local and Server connection strings.</summary>
	public static class ConnectInfoExample
	{
		public static int Run(string[] args)
		{
			OpRegistry reg = new OpRegistry();
			Console.WriteLine("DB: " + reg.DbName);
			Console.WriteLine("Machine: " + reg.MachineName);
			Console.WriteLine("SQLInstance: " + reg.SQLInstance);
			foreach (FixedType.Location location in new[] { FixedType.Location.Local, FixedType.Location.Server })
			{
				clsAdoOdcConnection con = new clsAdoOdcConnection(location);
				Console.WriteLine(location + ": " + con.GetConnectionString(location));
				Console.WriteLine(location + " connection: " + (con.GetSqlConnection() == null ? "none" : "set"));
			}
			return 0;
		}
	}
}
