/*
 * Tests run the registration program's Main through reflection after setting or removing the
 * install-directory registry value, then check the message boxes shown and the batch file left in
 * the temp folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace PrideNia.Tests
{
	/// <summary>010 YndDsReg started as a user starts it: its Main, with its message boxes answered.</summary>
	public class YndDsRegTests
	{
		/// <summary>
		/// Both tests delete this path first so that a batch left by an earlier run can't affect
		/// the checks.
		/// </summary>
		private static readonly string Batch = Path.Combine(Path.GetTempPath(), "MIVOLIX.PrideNia.Coordination.dll.bat");

		private static void RunMain()
		{
			MethodInfo main = typeof(YndDsReg.CRegistDsModule).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			try
			{
				main.Invoke(null, null);
			}
			catch (TargetInvocationException e)
			{
				// Rethrowing the inner exception lets Assert.Throws see the Win32Exception itself,
				// not the reflection wrapper.
				throw e.InnerException;
			}
		}

		[Fact]
		public void WritesTheShiftJisRegAsmBatchWhenDocumentStorageIsInstalled()
		{
			Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space").SetValue("LocalInstallDir", Path.GetTempPath());
			File.Delete(Batch);
			using (MessageBoxes boxes = new MessageBoxes())
			{
				// The last step hands the batch to the Windows command processor, which this machine lacks.
				Assert.Throws<Win32Exception>(() => RunMain());
				Assert.StartsWith("Document Storageへデータを転送するための初期設定を行います。", boxes.All);
				Assert.Single(boxes.Texts);
			}
			// Decoded as Shift-JIS so that the Japanese echo line compares as the assertion
			// expects.
			string batch = File.ReadAllText(Batch, Encoding.GetEncoding("shift-jis"));
			File.Delete(Batch);
			Assert.StartsWith("@echo Document Storage へデータを転送するための初期設定を行ないます。", batch);
			Assert.Contains("RegAsm.exe\" /n \"", batch);
			Assert.Contains("MIVOLIX.PrideNia.Coordination.dll\"", batch);
			Assert.EndsWith(":END" + Environment.NewLine, batch);
		}

		[Fact]
		public void StopsWhenDocumentStorageIsNotInstalled()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space");
			object installDir = key.GetValue("LocalInstallDir");
			// False makes the delete succeed even when the value is absent; the saved value is
			// restored after Main.
			key.DeleteValue("LocalInstallDir", false);
			File.Delete(Batch);
			using (MessageBoxes boxes = new MessageBoxes())
			{
				RunMain();
				if (installDir != null)
					key.SetValue("LocalInstallDir", installDir);
				// The notice at index 1 is the second box, shown after the opening one.
				Assert.Equal(2, boxes.Texts.Count);
				Assert.StartsWith("Document Storageがインストールされていません。", boxes.Texts[1]);
			}
			Assert.False(File.Exists(Batch));
		}
	}
}
