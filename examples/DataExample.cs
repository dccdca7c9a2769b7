/*
 * Prints StorageHelp's help file name and topic values, then the Vista warning text in brackets so
 * that an empty message still shows as []. It takes no arguments and always returns 0.
 */
using System;
using PrideNia.Data;

namespace PrideNia.Examples
{
	/// <summary>PrideNia.Data: the help file name and topics, and the Vista message.</summary>
	public static class DataExample
	{
		public static int Run(string[] args)
		{
			Console.WriteLine("HelpName: " + StorageHelp.HelpName);
			Console.WriteLine("Main: " + StorageHelp.Main);
			Console.WriteLine("RegistFile: " + StorageHelp.RegistFile);
			Console.WriteLine("SearchData: " + StorageHelp.SearchData);
			Console.WriteLine("ServerSetting: " + StorageHelp.ServerSetting);
			Console.WriteLine("Vista message: [" + VistaCapable.GetVistaWarningMessage() + "]");
			return 0;
		}
	}
}
