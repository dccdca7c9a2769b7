/*
 * Drives ViewInfo and DataEntry as the OCR application calls them, on the seeded local and server
 * databases. The list methods write XML files into a per-test temporary folder, and the tests load
 * these back with RWViewCollection or XmlSerializer. The Set and entry methods return a new id or
 * 0 on success and a negative code on refusal, and Scalar then checks the rows they leave in
 * either database. Clearing OpRegistry.MachineName stands for "no server", so tests do it last,
 * after the local checks.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIVOLIX.PrideNia.Coordination;
using PrideNia.ConnectInfo;
using PrideNia.Data;
using PrideNia.Examples;
using Xunit;

namespace PrideNia.Tests
{
	/// <summary>009 Coordination as the OCR application calls it: ViewInfo and DataEntry on the seeded databases.</summary>
	public class CoordinationTests : IDisposable
	{
		private readonly ViewInfo view = new ViewInfo();
		/// <summary>
		/// A new folder for each test instance, deleted with its contents in Dispose.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pn-coord-" + Guid.NewGuid().ToString("N"));
		private readonly MessageBoxes boxes = new MessageBoxes();

		public CoordinationTests()
		{
			Setup.Run(new string[0]);
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			boxes.Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A fresh connection to the chosen database is opened for each query and is closed even
		/// when the command throws.
		/// </summary>
		public static object Scalar(bool svr, string sql)
		{
			SqlConnection con = new clsAdoOdcConnection(svr ? FixedType.Location.Server : FixedType.Location.Local).GetSqlConnection();
			con.Open();
			try { return new SqlCommand(sql, con).ExecuteScalar(); }
			finally { con.Close(); }
		}

		private string Xml(string name)
		{
			return Path.Combine(dir, name);
		}

		private static T Load<T>(string path)
		{
			using (FileStream stream = File.OpenRead(path))
				return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
		}

		private static string[] Names(System.Collections.IEnumerable items)
		{
			// Reflection reads the Name property, so one helper serves boxes, masters, tasks,
			// users and the masters and tasks nested in a box. Sorting makes the checks
			// independent of the output order.
			return items.Cast<object>().Select(i => (string)i.GetType().GetProperty("Name").GetValue(i)).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void EnvironmentTellsWhetherAServerIsSet()
		{
			Assert.Equal(1, view.DS_Environment());
			new OpRegistry().MachineName = "";
			// DS_Environment gives 1 while a server machine name is set and 0 once it is cleared.
			Assert.Equal(0, view.DS_Environment());
		}

		[Fact]
		public void FileBoxListHoldsTheBoxesTheUsersGroupsMayUse()
		{
			// User 2 gets the two boxes of that user's groups, user 1 (administrator) gets all
			// three, and user 3 gets an empty list.
			Assert.Equal(0, view.DS_GetFileBoxList(Xml("b.xml"), false, 2));
			FileBoxes boxes = RWViewCollection.LoadXmlFileBoxes(Xml("b.xml"));
			Assert.Equal(new[] { "営業部", "経理部" }, Names(boxes));
			Assert.Equal(1u, boxes[0].ID);
			view.DS_GetFileBoxList(Xml("b.xml"), true, 1);
			Assert.Equal(3, RWViewCollection.LoadXmlFileBoxes(Xml("b.xml")).Count);
			view.DS_GetFileBoxList(Xml("b.xml"), true, 3);
			Assert.Empty(RWViewCollection.LoadXmlFileBoxes(Xml("b.xml")));
		}

		[Fact]
		public void MasterListHoldsTheMastersTheUserMayUse()
		{
			Assert.Equal(0, view.DS_GetMasterList(Xml("m.xml"), true, 1, 2));
			Assert.Equal(new[] { "未設定", "顧客" }, Names(Load<Masters>(Xml("m.xml"))));
			view.DS_GetMasterList(Xml("m.xml"), false, 1, 1);
			Assert.Equal(3, Load<Masters>(Xml("m.xml")).Count);
		}

		[Fact]
		public void TaskListLeavesTheFaxDefinitionTasksOut()
		{
			Assert.Equal(0, view.DS_GetTaskList(Xml("t.xml"), false, 1));
			Tasks tasks = Load<Tasks>(Xml("t.xml"));
			Assert.Equal(new[] { "見積", "見積回答" }, Names(tasks));
			// SubID is 0 for the top-level task and 1 for 見積回答, which is filed under task 1.
			Assert.Equal(new uint[] { 0, 1 }, tasks.Cast<Task>().OrderBy(t => t.ID).Select(t => t.SubID).ToArray());
		}

		[Fact]
		public void UserListHoldsAllUsers()
		{
			Assert.Equal(0, view.DS_GetUserList(Xml("u.xml"), true));
			Assert.Equal(new[] { Environment.UserName, "佐藤", "山田" }.OrderBy(n => n), Names(Load<Users>(Xml("u.xml"))));
		}

		[Fact]
		public void AllListHoldsBoxesWithTheirMastersAndTasks()
		{
			Assert.Equal(0, view.DS_GetAllList(Xml("a.xml"), false, 2));
			FileBox box = RWViewCollection.LoadXmlFileBoxes(Xml("a.xml")).Cast<FileBox>().Single(b => b.ID == 1);
			Assert.Equal(new[] { "未設定", "顧客" }, Names(box.Masters));
			Assert.Equal(new[] { "見積", "見積回答" }, Names(box.Tasks));
		}

		[Fact]
		public void MasterAccessLevelIsTheHighestOfTheUsersGroups()
		{
			// The result is the highest level among the user's groups, and 0 when no group has a
			// right.
			Assert.Equal(4, view.DS_MasterAccessLevel(false, 2, 1));
			Assert.Equal(3, view.DS_MasterAccessLevel(true, 2, 2));
			Assert.Equal(0, view.DS_MasterAccessLevel(false, 3, 2));
		}

		[Fact]
		public void AdminGroupUserIsAMemberOfGroupOne()
		{
			Assert.Equal(1, view.DS_AdminGroupUser(1, true));
			Assert.Equal(0, view.DS_AdminGroupUser(2, false));
		}

		[Fact]
		public void SetMasterStoresTheMasterWithTheBoxsGroupRights()
		{
			// The name is trimmed before it is stored. The id is 6 after the five seeded masters,
			// and the master goes to the server database only, so the local count is 0.
			int id = view.DS_SetMaster(" 取引先 ", true, 1, 1);
			Assert.Equal(6, id);
			Assert.Equal("取引先", ((string)Scalar(true, "select master_name from dbc_master where master_id = 6")).TrimEnd());
			// One weighted sum checks all group and level pairs copied from the box at once.
			Assert.Equal(13, Convert.ToInt32(Scalar(true, "select sum(mg_gp_id * mg_accs) from dbc_master_group where mg_master_id = 6")));
			Assert.Equal(0, Scalar(false, "select count(*) from dbc_master where master_id = 6"));
		}

		[Fact]
		public void SetMasterAndSetTaskRefusals()
		{
			// Refusal codes: -2 for a user without the right, -10 for a blank name, -11 for a path
			// separator, -12 for more than 40 characters and -13 for a name already in use. For
			// tasks the name only has to be unique under the same parent.
			Assert.Equal(-2, view.DS_SetMaster("新規", false, 1, 2));
			Assert.Equal(-10, view.DS_SetMaster("  ", false, 1, 1));
			Assert.Equal(-11, view.DS_SetMaster("a\\b", false, 1, 1));
			Assert.Equal(-12, view.DS_SetMaster(new string('長', 41), false, 1, 1));
			Assert.Equal(-13, view.DS_SetMaster("未設定", false, 1, 1));
			Assert.Equal(-2, view.DS_SetTask("新規", 0, false, 1, 3));
			Assert.Equal(-10, view.DS_SetTask("", 0, false, 1, 1));
			Assert.Equal(-11, view.DS_SetTask("a/b", 0, false, 1, 1));
			Assert.Equal(-12, view.DS_SetTask(new string('長', 41), 0, false, 1, 1));
			Assert.Equal(-13, view.DS_SetTask("見積回答", 1, false, 1, 1));
			Assert.Equal(-13, view.DS_SetTask("見積", 0, false, 1, 1));
			// The refusals leave the 5 seeded masters and 7 seeded tasks untouched.
			Assert.Equal(5, Scalar(false, "select count(*) from dbc_master"));
			Assert.Equal(7, Scalar(false, "select count(*) from dbc_task"));
			new OpRegistry().MachineName = "";
			// Asking for the server when no server is set gives -1.
			Assert.Equal(-1, view.DS_SetMaster("新規", true, 1, 1));
			Assert.Equal(-1, view.DS_SetTask("新規", 0, true, 1, 1));
		}

		[Fact]
		public void SetTaskStoresTheTaskUnderItsParent()
		{
			// The same name is accepted under parent 0, since the -13 above was under parent 1.
			// Parent 0 is stored as NULL, while a real parent id such as 1 is stored as is.
			Assert.Equal(8, view.DS_SetTask("見積回答", 0, false, 1, 1));
			Assert.Equal(DBNull.Value, Scalar(false, "select tk_subid from dbc_task where tk_id = 8"));
			Assert.Equal(9, view.DS_SetTask("再見積", 1, false, 1, 1));
			Assert.Equal(1, Scalar(false, "select tk_subid from dbc_task where tk_id = 9"));
		}

		/// <summary>
		/// Writes an entry file for master 2, task 1 and user 1 and returns its path; DS_DataEntry
		/// reads its input only from that file.
		/// </summary>
		private string Entry(bool server, string file, string dataName = "", bool encryption = false, string key = "", int box = 1)
		{
			EntryData data = new EntryData(server, dataName, file, "", new FileBox((uint)box, ""), new Master(2, ""), new Task(1, 0, ""), new User(1, ""), encryption, key);
			RWEntryData.SaveXmlEntryData(Xml("entry.xml"), data);
			return Xml("entry.xml");
		}

		[Fact]
		public void DataEntryRegistersAPictureWithItsThumbnailAndExifComment()
		{
			string jpg = Path.Combine(dir, "scan.jpg");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "exif.jpg"), jpg);

			// With no data name given, the file name without extension ("scan") becomes the name.
			// The EXIF maker and model head the comment, and a .bmp thumbnail goes into an Image
			// subfolder. A local entry writes no server history.
			Assert.Equal(0, new DataEntry().DS_DataEntry(Entry(false, jpg)));

			Assert.Equal("scan", ((string)Scalar(false, "select kw_name from dbc_know where kw_id = 1")).TrimEnd());
			Assert.StartsWith("メーカー名:TestMaker\r\n機種名:M-1\r\n", (string)Scalar(false, "select kw_comment from dbc_know"));
			Assert.Equal(true, Scalar(false, "select file_thumbnail_flag from dbc_file where file_id = 1"));
			Assert.Equal(1, Scalar(false, "select count(*) from dbc_editmode where ed_kw_id = 1"));
			string stored = ((string)Scalar(false, "select file_name from dbc_file")).TrimEnd();
			string folder = Path.Combine(Setup.StorageRoot, "Local", "eigyo");
			Assert.Equal(File.ReadAllBytes(jpg), File.ReadAllBytes(Path.Combine(folder, stored)));
			Assert.True(File.Exists(Path.Combine(folder, "Image", Path.ChangeExtension(stored, ".bmp"))));
			Assert.Equal(0, Scalar(true, "select count(*) from dbc_history"));
		}

		[Fact]
		public void DataEntryOnTheServerEncryptsAndWritesTheHistory()
		{
			string txt = Path.Combine(dir, "memo.txt");
			File.WriteAllText(txt, "議事録");

			Assert.Equal(0, new DataEntry().DS_DataEntry(Entry(true, txt, "議事録", true, "1234")));

			string stored = ((string)Scalar(true, "select file_name from dbc_file")).TrimEnd();
			// The stored file gets the .enc suffix, while the content type keeps the original
			// extension "txt".
			Assert.EndsWith(".enc", stored);
			Assert.Equal("txt", ((string)Scalar(true, "select file_content_type from dbc_file")).TrimEnd());
			string back = PrideNiaEnc.EncrptDecrpt.DecryptFile(Path.Combine(Setup.StorageRoot, "Server", "eigyo", stored), "1234", dir);
			// Backslashes in the returned path are turned into forward slashes before the file is
			// read.
			Assert.Equal("議事録", File.ReadAllText(back.Replace('\\', '/')));
			Assert.Equal("顧客:見積:議事録", ((string)Scalar(true, "select hi_contents from dbc_history where hi_status = 4 and hi_us_id = 1")).TrimEnd());
			Assert.Equal(0, Scalar(false, "select count(*) from dbc_know"));
		}

		[Fact]
		public void DataEntryRefusalsRegisterNothing()
		{
			string txt = Path.Combine(dir, "memo.txt");
			File.WriteAllText(txt, "x");
			File.WriteAllText(Path.Combine(dir, "noext"), "x");
			File.WriteAllText(Path.Combine(dir, "dot."), "x");
			DataEntry entry = new DataEntry();
			// run saves the entry file, then passes its path to DS_DataEntry.
			Func<EntryData, int> run = data => { RWEntryData.SaveXmlEntryData(Xml("e.xml"), data); return entry.DS_DataEntry(Xml("e.xml")); };
			// make starts from an entry that would succeed and changes one thing, so each code
			// below comes from that change alone.
			Func<Action<EntryData>, EntryData> make = change =>
			{
				EntryData data = new EntryData(false, "", txt, "", new FileBox(1, ""), new Master(2, ""), new Task(1, 0, ""), new User(1, ""), false, "");
				change(data);
				return data;
			};

			// A missing entry file gives -1. Then come -11 for an empty path, -12 for a missing
			// file, -13 for no extension or a trailing dot, -14 for a colon in the name, -15 for
			// more than 40 characters and -16 for a comment over 200 characters. Empty box,
			// master, task and user give -17 to -20, and a key with a letter gives -21.
			Assert.Equal(-1, entry.DS_DataEntry(Xml("none.xml")));
			Assert.Equal(-11, run(make(d => d.FilePath = "")));
			Assert.Equal(-12, run(make(d => d.FilePath = Path.Combine(dir, "none.txt"))));
			Assert.Equal(-13, run(make(d => d.FilePath = Path.Combine(dir, "noext"))));
			Assert.Equal(-13, run(make(d => d.FilePath = Path.Combine(dir, "dot."))));
			Assert.Equal(-14, run(make(d => d.DataName = "a:b")));
			Assert.Equal(-15, run(make(d => d.DataName = new string('名', 41))));
			Assert.Equal(-16, run(make(d => d.Comment = new string('c', 201))));
			Assert.Equal(-17, run(make(d => d.FileBox = new FileBox())));
			Assert.Equal(-18, run(make(d => d.Master = new Master())));
			Assert.Equal(-19, run(make(d => d.Task = new Task())));
			Assert.Equal(-20, run(make(d => d.User = new User())));
			Assert.Equal(-21, run(make(d => { d.Encryption = true; d.EncryptionKey = "12a4"; })));
			// Removing the box's local folder makes an otherwise valid entry fail with -30.
			Directory.Delete(Path.Combine(Setup.StorageRoot, "Local", "eigyo"), true);
			Assert.Equal(-30, run(make(d => { })));
			// The server setting is cleared only now, because all the earlier local checks still
			// need it. A server entry then gives -10.
			new OpRegistry().MachineName = "";
			Assert.Equal(-10, run(make(d => d.Server = true)));

			// None of the refused entries leaves a row in either table, and none shows a box.
			Assert.Equal(0, Scalar(false, "select count(*) from dbc_know"));
			Assert.Equal(0, Scalar(false, "select count(*) from dbc_file"));
			Assert.Empty(boxes.Texts);
		}
	}
}
