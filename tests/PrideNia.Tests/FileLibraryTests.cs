/*
 * Tests for the libraries that only touch files and the registry. They cover encrypting and
 * decrypting files with four-digit keys, the .enc file association, reading Exif lines from JPEGs,
 * finding ids and root kinds in a node tree, building connection strings from registry settings,
 * and finding the help file. Each test instance gets its own temporary folder, created in the
 * constructor and removed with its contents in Dispose. A MessageBoxes instance gathers the text
 * of every box the libraries show, so each test checks both the return values and exactly which
 * messages appeared, in order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using JalviVio;
using Microsoft.Win32;
using PrideNia.ConnectInfo;
using PrideNia.Data;
using PrideNia.Examples;
using PrideNia.Tree;
using PrideNiaEnc;
using Xunit;

namespace PrideNia.Tests
{
	/// <summary>The libraries that work on files and the registry alone: 004, 005, 008, 002, 003.</summary>
	public class FileLibraryTests : IDisposable
	{
		/// <summary>
		/// A Guid in "N" form gives every instance its own folder, so tests never see each other's
		/// files.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pn-tests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Texts lists, in the order shown, the message boxes raised while the test runs; disposing
		/// it in Dispose ends the capture.
		/// </summary>
		private readonly MessageBoxes boxes = new MessageBoxes();

		public FileLibraryTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			boxes.Dispose();
			// A recursive delete, so subfolders such as "out" and any files a test leaves go too.
			Directory.Delete(dir, true);
		}

		private string MakeFile(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void EncryptThenDecryptGivesBackTheBytesAndName()
		{
			// A non-ASCII name and body check that both the bytes and the file name survive the
			// round trip.
			string plain = MakeFile("見積書.txt", "機密の内容 0123456789");
			// EncryptFile writes a separate .enc file and returns its path; the plain file stays
			// and is compared later.
			string enc = EncrptDecrpt.EncryptFile(plain, "4321");
			Assert.EndsWith(".enc", enc);
			Assert.NotEqual(File.ReadAllBytes(plain), File.ReadAllBytes(enc));
			string outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

			// The name kept inside the encrypted file decides the output name, not the .enc file's
			// own name.
			string back = EncrptDecrpt.DecryptFile(enc, "4321", outDir);

			// Backslashes are turned into slashes so the library's returned path compares equal to
			// one built by Path.Combine here.
			Assert.Equal(Path.Combine(outDir, "見積書.txt"), back.Replace('\\', '/'));
			Assert.Equal(File.ReadAllBytes(plain), File.ReadAllBytes(back.Replace('\\', '/')));
			Assert.Empty(boxes.Texts);
			File.Delete(enc);
		}

		[Fact]
		public void WrongOrMalformedKeysAreRefused()
		{
			string plain = MakeFile("a.txt", "x");
			// A key must be exactly four digits: a letter or a fifth digit both give null and the
			// same digit-key message.
			Assert.Null(EncrptDecrpt.EncryptFile(plain, "12a4"));
			Assert.Null(EncrptDecrpt.EncryptFile(plain, "12345"));
			string enc = EncrptDecrpt.EncryptFile(plain, "1111");

			// A wrong key gives null and a different message; so does decrypting a file that was
			// never encrypted, and encrypting a missing file, each with its own message.
			Assert.Null(EncrptDecrpt.DecryptFile(enc, "2222", dir));
			Assert.Null(EncrptDecrpt.DecryptFile(plain, "1111", dir));
			Assert.Null(EncrptDecrpt.EncryptFile(Path.Combine(dir, "none.txt"), "1111"));

			// Texts keeps call order, so the first three entries belong to the three key refusals
			// and entries 3 and 4 to the two file errors.
			Assert.Equal(new[] { "パスワードは数字４桁で入力してください。", "パスワードは数字４桁で入力してください。", "パスワードが間違っています。" }, boxes.Texts.GetRange(0, 3));
			Assert.StartsWith("暗号化されているファイルではありません。", boxes.Texts[3]);
			Assert.StartsWith("指定のファイルが見つかりません。", boxes.Texts[4]);
			File.Delete(enc);
		}

		[Fact]
		public void ALongNameComesBackAndALockedFileIsRefused()
		{
			// 70 characters make more than 255 characters of Base64 for the name kept in the file.
			string name = new string('見', 70) + ".txt";
			// The name is 74 characters in all, so the name kept in the file can be long and must
			// still come back whole.
			string enc = EncrptDecrpt.EncryptFile(MakeFile(name, "x"), "4321");
			string back = EncrptDecrpt.DecryptFile(enc, "4321", Directory.CreateDirectory(Path.Combine(dir, "out")).FullName);
			Assert.Equal(name, Path.GetFileName(back.Replace('\\', '/')));
			Assert.Empty(boxes.Texts);

			// FileShare.None holds the only handle, so DecryptFile cannot open the file; it
			// returns null and shows exactly one message.
			using (new FileStream(enc, FileMode.Open, FileAccess.Read, FileShare.None))
				Assert.Null(EncrptDecrpt.DecryptFile(enc, "4321", dir));
			Assert.Single(boxes.Texts);
			File.Delete(enc);
		}

		[Fact]
		public void EncAssociationIsRegisteredAndRemoved()
		{
			// This needs write access to HKEY_CLASSES_ROOT. The default value of .enc must equal
			// Application.ProductName, and DelExtention must delete the whole .enc key, not just
			// empty it.
			EntExtent.EntryExtention();
			string keyname = Application.ProductName;
			Assert.Equal(keyname, Registry.ClassesRoot.OpenSubKey(".enc").GetValue(""));

			EntExtent.DelExtention();

			Assert.Null(Registry.ClassesRoot.OpenSubKey(".enc"));
		}

		[Fact]
		public void ExifLinesAreReadFromAJpeg()
		{
			ExifInfo exif = new ExifInfo();
			// GetExifInfo returns 0 on success and fills each property with a ready-made
			// "label:value" line; a tag missing from the file leaves its property as "".
			Assert.Equal(0, exif.GetExifInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "exif.jpg")));
			Assert.Equal("メーカー名:TestMaker", exif.Make);
			Assert.Equal("機種名:M-1", exif.Model);
			Assert.Equal("ISO:200", exif.ISOSpeedRatings);
			Assert.Equal("絞り:F2.8", exif.FNumber);
			Assert.Equal("シャッター速度:1/100秒", exif.ExposureTime);
			Assert.Equal("", exif.Copyright);
			// A second file is read into the same instance to check the line for the lens's
			// maximum aperture.
			exif.GetExifInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "aperture.jpg"));
			Assert.Equal("レンズ最小Ｆ値:F2.8", exif.MaxApertureValue);

			// A file with a .jpg name but text content gives -1.
			Assert.Equal(-1, new ExifInfo().GetExifInfo(MakeFile("not-an-image.jpg", "text")));
		}

		[Fact]
		public void TreeSearchesAndRootChecks()
		{
			// The tree is LocalSpace 0 > Space 3 > Master 5 > Task 6 > Task 7; TreeExample.Node
			// takes text, type, id and child nodes.
			TreeNode task = TreeExample.Node("子業務", FixedType.Node.Task, 7);
			TreeNode master = TreeExample.Node("顧客", FixedType.Node.Master, 5, TreeExample.Node("業務", FixedType.Node.Task, 6, task));
			TreeNode root = TreeExample.Node("ローカル", FixedType.Node.LocalSpace, 0, TreeExample.Node("営業部", FixedType.Node.Space, 3, master));
			new TreeView().Nodes.Add(root);
			clsTreeNode tree = new clsTreeNode();

			// SearchedNode stays null until SelectNodeChild searches down from a node for a type
			// and id and stores the hit there; SelectNodeParent instead walks upward and returns
			// what it finds.
			Assert.Null(tree.SearchedNode);
			tree.SelectNodeChild(root, FixedType.Node.Master, 5);
			Assert.Same(master, tree.SearchedNode);
			Assert.Same(master, tree.SelectNodeParent(task, FixedType.Node.Master));
			// Each Get...IdByNode gives the id of the nearest node of that kind at or above the
			// node. With none, it gives 0: root has no Space above it, and the tree has no staff
			// node.
			Assert.Equal(3, tree.GetSpaceIdByNode(task));
			Assert.Equal(0, tree.GetSpaceIdByNode(root));
			Assert.Equal(5, tree.GetMasterIdByNode(task));
			Assert.Equal(7, tree.GetTaskIdByNode(task));
			Assert.Equal(0, tree.GetStaffIdByNode(task));
			Assert.True(tree.RootNodeIsLocal(task));
			Assert.True(tree.RootNodeIsServerOrLocal(task));
			Assert.False(tree.RootNodeIsServer(task));
			// The expected false shows this check does not count the Task nodes below master.
			Assert.False(tree.ExistNodeType(master, FixedType.Node.Task));
			// A backslash in a node's text does not change the lookup, so ids come from node types
			// and not from the text path.
			master.Text = "顧客\\東京";
			Assert.Equal(3, tree.GetSpaceIdByNode(task));

			// For each special root kind, a file node under it must count as either check-out or
			// dust box, and as either server or local. It never counts as server-or-local, which
			// the LocalSpace root did.
			foreach (var kind in new[] { FixedType.Node.CheckOutServer, FixedType.Node.CheckOutLocal, FixedType.Node.ServerDust, FixedType.Node.LocalDust })
			{
				TreeNode file = TreeExample.Node("file", FixedType.Node.Dammy, 1);
				new TreeView().Nodes.Add(TreeExample.Node("root", kind, 0, file));
				bool checkOut = kind == FixedType.Node.CheckOutServer || kind == FixedType.Node.CheckOutLocal;
				bool server = kind == FixedType.Node.CheckOutServer || kind == FixedType.Node.ServerDust;
				Assert.Equal(checkOut, tree.RootNodeIsCheckOut(file));
				Assert.Equal(!checkOut, tree.RootNodeIsDustBox(file));
				Assert.Equal(server, tree.RootNodeIsServer(file));
				Assert.Equal(!server, tree.RootNodeIsLocal(file));
				Assert.False(tree.RootNodeIsServerOrLocal(file));
			}
		}

		[Fact]
		public void ConnectionStringsComeFromTheRegistry()
		{
			// Writing under HKEY_LOCAL_MACHINE needs administrator rights; these keys are not
			// removed afterwards.
			RegistryKey settings = Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space\DBSettings");
			settings.SetValue("DB", "PrideNiaTest");
			settings.SetValue("User", "pn_tester");
			settings.SetValue("Password", "pn-secret");
			// Values set through OpRegistry reach connections made later, so it evidently stores
			// them where clsAdoOdcConnection reads them.
			OpRegistry reg = new OpRegistry();
			reg.MachineName = "dbhost";
			reg.SQLInstance = "";
			clsAdoOdcConnection server = new clsAdoOdcConnection(FixedType.Location.Server);
			// With an empty instance the data source is the host alone; with instance "SV" it
			// becomes the quoted host\SV.
			Assert.Contains("data source=dbhost;", server.GetConnectionString(FixedType.Location.Server));
			Assert.Contains("initial catalog=PrideNiaTest;", server.GetSqlConnection().ConnectionString);

			reg.SQLInstance = "SV";
			Assert.Contains("data source=\"dbhost\\SV\";", new clsAdoOdcConnection(FixedType.Location.Server).GetSqlConnection().ConnectionString);
			// The Local location ignores MachineName and uses this machine's name with a fixed
			// instance name, plus the user and password from DBSettings.
			string local = new clsAdoOdcConnection(FixedType.Location.Local).GetSqlConnection().ConnectionString;
			Assert.Contains("data source=\"" + Environment.MachineName + "\\MIVOLIX\";", local);
			Assert.Contains("user id=pn_tester;", local);
			Assert.Contains("password=\"pn-secret\"", local);

			// An empty MachineName gives a null connection and an empty string, and shows no
			// message box.
			reg.MachineName = "";
			Assert.Null(new clsAdoOdcConnection(FixedType.Location.Server).GetSqlConnection());
			Assert.Equal("", new clsAdoOdcConnection(FixedType.Location.Server).GetConnectionString(FixedType.Location.Server));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void HelpFileAndVistaMessage()
		{
			// The current LocalInstallDir is kept so it can be put back after the test changes it.
			RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space");
			object installDir = key.GetValue("LocalInstallDir");
			key.DeleteValue("LocalInstallDir", false);
			// Without LocalInstallDir, HelpName is the bare file name; with it, the name is joined
			// to that folder.
			Assert.Equal("DocumentStorage.chm", StorageHelp.HelpName);
			key.SetValue("LocalInstallDir", dir);
			Assert.Equal(Path.Combine(dir, "DocumentStorage.chm"), StorageHelp.HelpName);
			if (installDir != null)
				key.SetValue("LocalInstallDir", installDir);
			Assert.Equal("4-1.htm", StorageHelp.GetOffirioScanData);
			// The test expects an empty warning on the system it runs on.
			Assert.Equal("", VistaCapable.GetVistaWarningMessage());
		}
	}
}
