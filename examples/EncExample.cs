using System;
using System.IO;
using PrideNiaEnc;

namespace PrideNia.Examples
{
	/// <summary>PrideNiaEnc: encrypt a file with a 4-digit key, decrypt it back, register and remove the .enc association.</summary>
	public static class EncExample
	{
		// args: file key [folder to decrypt into]
		public static int Run(string[] args)
		{
			string encFile = EncrptDecrpt.EncryptFile(args[0], args[1]);
			Console.WriteLine("encrypted: " + encFile);
			if (encFile == null)
				return 1;
			string outDir = args.Length > 2 ? args[2] : Path.GetDirectoryName(Path.GetFullPath(args[0]));
			string plainFile = EncrptDecrpt.DecryptFile(encFile, args[1], outDir);
			Console.WriteLine("decrypted: " + plainFile);
			EntExtent.EntryExtention();
			Console.WriteLine(".enc association: " + Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(".enc")?.GetValue(""));
			EntExtent.DelExtention();
			Console.WriteLine(".enc association removed: " + (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(".enc") == null));
			return plainFile == null ? 1 : 0;
		}
	}
}
