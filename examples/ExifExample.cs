/*
 * Reads the JPEG at args[0] with ExifInfo and prints the result code. It then prints every
 * property read as a string, skipping empty ones, and returns the result code as the exit code.
 */
using System;
using JalviVio;

namespace PrideNia.Examples
{
	/// <summary>JalviVio: print a JPEG's EXIF lines.</summary>
	public static class ExifExample
	{
		// args: jpeg
		public static int Run(string[] args)
		{
			ExifInfo exif = new ExifInfo();
			int ret = exif.GetExifInfo(args[0]);
			Console.WriteLine("GetExifInfo: " + ret);
			foreach (System.Reflection.PropertyInfo p in typeof(ExifInfo).GetProperties())
			{
				string line = (string)p.GetValue(exif);
				if (line != "")
					Console.WriteLine(line);
			}
			return ret;
		}
	}
}
