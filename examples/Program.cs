/*
 * Dispatches on the first argument to one example's Run, passes it the remaining arguments and
 * returns its result as the exit code. An unknown or missing name prints usage to standard error
 * and returns 2. For example, "Examples.exe JalviVio photo.jpg" runs ExifExample with args[0] set
 * to "photo.jpg".
 */
using System;
using System.Linq;

namespace PrideNia.Examples
{
	/// <summary>
	/// Runs one library's example: the first argument names the library, the rest go to its example.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			string[] rest = args.Skip(1).ToArray();
			switch (args.Length > 0 ? args[0] : "")
			{
				case "PrideNiaEnc": return EncExample.Run(rest);
				case "JalviVio": return ExifExample.Run(rest);
				case "PrideNia.Tree": return TreeExample.Run(rest);
				case "PrideNia.ConnectInfo": return ConnectInfoExample.Run(rest);
				case "PrideNia.Data": return DataExample.Run(rest);
				case "PrideNia.History": return HistoryExample.Run(rest);
				case "MIVOLIX.PrideNia.Coordination": return CoordinationExample.Run(rest);
				case "PrideNia.AdoReadData": return AdoReadDataExample.Run(rest);
				case "PrideNia.Manager": return ManagerExample.Run(rest);
				case "Setup": return Setup.Run(rest);
			}
			Console.Error.WriteLine("usage: Examples.exe <library name|Setup> [arguments]");
			return 2;
		}
	}
}
