/*
 * Tests the Manager library as the Document Storage program drives it. DBEntry registers documents
 * into the database and the FileBox storage folders; the EntryDir dialog registers whole folder
 * trees; MasterTaskTree is the picker dialog and MsgDelete the delete question. The constructor
 * runs Setup and opens a local connection that stays open for the test. The tran field holds the
 * transaction Entry starts, so the Sql helper can enlist its queries in it before the test commits
 * or rolls back. Dialog tests queue the user's clicks with User before ShowDialog, find controls
 * by name with C, and compare the captured message box texts.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PrideNia.Examples;
using PrideNia.Manager;
using Xunit;

namespace PrideNia.Tests
{
	/// <summary>
	/// 007 PrideNia.Manager as the Document Storage program calls it, on the seed: FileBoxes 1 営業部 (masters 1 未設定, 2 顧客,
	/// 3 役員; tasks 1 見積 > 2 見積回答, 3 and 4 fax definitions) and 3 経理部 (master 5 未設定, fax definition tasks 6 and 7).
	/// </summary>
	public class ManagerTests : IDisposable
	{
		/// <summary>
		/// A fresh temporary folder per instance for source files; Dispose deletes it.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pn-manager-" + Guid.NewGuid().ToString("N"));
		private readonly MessageBoxes boxes = new MessageBoxes();
		/// <summary>
		/// Opened in the constructor and closed in Dispose, so the local database is shared by
		/// every step of one test.
		/// </summary>
		private readonly SqlConnection local;
		/// <summary>
		/// Set by Entry, or directly in a test; Sql uses it only for commands on the same
		/// connection.
		/// </summary>
		private SqlTransaction tran;
		/// <summary>
		/// The owner form for the ShowDialog overloads that take one; Dispose disposes it.
		/// </summary>
		private readonly Form owner = new Form();

		public ManagerTests()
		{
			Setup.Run(new string[0]);
			local = Open(0);
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			boxes.Dispose();
			// The flag is static, so it is reset here after the EntryDir test turns it on.
			Control.CheckForIllegalCrossThreadCalls = false;
			owner.Dispose();
			local.Close();
			Directory.Delete(dir, true);
		}

		private static SqlConnection Open(int connectTo)
		{
			SqlConnection con = new SqlConnection(new CDBAccess().GetConnectionString(connectTo));
			con.Open();
			return con;
		}

		/// <summary>The first column of the rows, trimmed and joined by commas (or the value itself for one non-text value).</summary>
		private object Sql(SqlConnection con, string sql, params object[] values)
		{
			// SqlClient refuses a command on a connection with a pending transaction unless the
			// command carries it. Commands on another connection must not carry it.
			SqlCommand cmd = new SqlCommand(sql, con, tran != null && tran.Connection == con ? tran : null);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			using (SqlDataReader r = cmd.ExecuteReader())
			{
				var rows = new System.Collections.Generic.List<object>();
				while (r.Read())
					rows.Add(r[0] is string ? ((string)r[0]).Trim() : r[0]);
				// A single non-text value comes back as itself: COUNT gives an int and a bit
				// column gives a bool. Anything else is joined, so two rows "2" and "2" give
				// "2,2", one text row gives that text, and no rows give "".
				return rows.Count == 1 && !(rows[0] is string) ? rows[0] : string.Join(",", rows);
			}
		}

		private string MakeFile(string name, string text = "x")
		{
			string path = Path.Combine(dir, name);
			// Names may include subfolders such as "import/見積/回答/回答書.txt", which are created
			// first.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		private string MakeImage(string name, int width, int height, ImageFormat format)
		{
			string path = MakeFile(name);
			new Bitmap(width, height).Save(path, format);
			return path;
		}

		private static T C<T>(Form form, string name) where T : Control
		{
			// Find with searchAll true also looks inside nested containers; [0] throws if no
			// control has the name.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>The user's part: a timer started before ShowDialog runs act once the dialog is up (once when ready says so).</summary>
		private static void User(Action act, Func<bool> ready = null)
		{
			// A WinForms timer ticks on this thread's message loop, and ShowDialog runs that loop,
			// so act runs while the dialog is up. Without ready, act runs once after 300 ms; with
			// ready, the timer checks every 20 ms until it returns true.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = ready == null ? 300 : 20 };
			timer.Tick += delegate
			{
				if (!timer.Enabled || ready != null && !ready())
					return;
				// The timer is disposed before act, because act may open message boxes whose loops
				// would otherwise deliver more ticks and run act again.
				timer.Dispose();
				act();
			};
			timer.Start();
		}

		private DBEntry Entry(SqlConnection con, string file, int space = 1, int master = 2, int task = 1)
		{
			// The transaction is kept in tran for Sql; the caller must commit or roll it back.
			tran = con.BeginTransaction();
			return new DBEntry { Connection = con, Transaction = tran, ConnectTo = 0, SpaceID = space, MasterID = master,
				TaskID = task, UserID = 2, DataFullPath = file, DataName = Path.GetFileNameWithoutExtension(file), Comment = "" };
		}

		// ---- DBEntry ----

		[Fact]
		public void DBEntryRegistersADocument()
		{
			tran = local.BeginTransaction();
			DBEntry entry = new DBEntry { Connection = local, Transaction = tran, ConnectTo = 0, SpaceID = 1, MasterID = 2, TaskID = 2, UserID = 2,
				DataFullPath = MakeFile("見積書.txt", "見積"), DataName = "見積書", Comment = "至急" };
			// One Insert copies the file into FileBox 1's folder Local/eigyo and writes the
			// document row: name, comment, master 2, task 2, user 2, space 1, application 1. It
			// also writes the recently used lists, a dbc_file row for the copy's name and an
			// edit-mode row for user 1.
			entry.Insert(true);
			tran.Commit();

			Assert.Equal("見積", File.ReadAllText(entry.TargetFullPath));
			// The stored copy's folder is the FileBox's folder under the local storage root.
			Assert.Equal(Path.Combine(Setup.StorageRoot, "Local/eigyo"), Path.GetDirectoryName(entry.TargetFullPath.Replace('\\', '/')));
			Assert.Equal("見積書|至急|2|2|2|1|1", Sql(local, "SELECT CONCAT(rtrim(kw_name), '|', kw_comment, '|', kw_master_id, '|', kw_tk_id, '|', kw_us_id, '|', kw_sp_id, '|', kw_ap_id) FROM dbc_know"));
			Assert.Equal("2,2", Sql(local, "SELECT rm_masterlist FROM dbc_rsmaster UNION ALL SELECT rt_tasklist FROM dbc_rstask"));
			Assert.Equal(Path.GetFileName(entry.TargetFullPath.Replace('\\', '/')), Sql(local, "SELECT file_name FROM dbc_file"));
			Assert.Equal(1, Sql(local, "SELECT COUNT(*) FROM dbc_editmode WHERE ed_us_id = 1 AND ed_flag = 0"));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void FaxGoesUnderItsDefinitionTaskOnceAndImagesGetThumbnails()
		{
			// A 200x400 picture checks the thumbnail's scale.
			string fax = MakeImage("fax.tif", 200, 400, ImageFormat.Tiff);
			for (int i = 0; i < 2; i++)
			{
				DBEntry entry = Entry(local, fax);
				entry.FaxJobID = "JOB-1";
				entry.FaxNumber = "03-1234-5678";
				entry.FaxType = 1;
				entry.FaxDate = new DateTime(2024, 4, 1, 9, 30, 0);
				entry.FaxPages = 3;
				if (i == 0)
				{
					entry.Insert(false);
					tran.Commit();
					// The thumbnail is a .bmp with the stored file's base name in an Image
					// subfolder. Its longer side becomes 96 and the ratio is kept, so 200x400
					// gives 48x96; below, 40x30 grows to 96x72.
					string bmp = Path.Combine(Setup.StorageRoot, "Local/eigyo/Image", Path.GetFileNameWithoutExtension(entry.TargetFullPath.Replace('\\', '/')) + ".bmp");
					using (Image thumbnail = Image.FromFile(bmp))
						Assert.Equal(new Size(48, 96), thumbnail.Size);
					continue;
				}
				// The second entry of the same fax job (another user's) is refused; the caller rolls back.
				ManagerException e = Assert.Throws<ManagerException>(() => entry.Insert(false));
				Assert.Equal(ManagerException.enumReason.DiplicateFaxEntry, e.Reason);
				tran.Rollback();
			}
			// The fax document goes under task 4, a fax definition task of FileBox 1, although
			// Entry passed task 1.
			Assert.Equal("4|JOB-1|03-1234-5678|3", Sql(local, "SELECT CONCAT(kw_tk_id, '|', rtrim(fx_job_id), '|', rtrim(fx_faxnum), '|', fx_pages) FROM dbc_know, dbc_fax WHERE kw_fx_id = fx_id"));
			Assert.Equal(new DateTime(2024, 4, 1, 9, 30, 0), Sql(local, "SELECT fx_datetime FROM dbc_fax"));
			Assert.Equal(true, Sql(local, "SELECT fx_flag FROM dbc_fax"));
			Assert.Equal(true, Sql(local, "SELECT file_thumbnail_flag FROM dbc_file"));
			Assert.Equal(1, Sql(local, "SELECT COUNT(*) FROM dbc_know"));
		}

		[Fact]
		public void DuplicatesGiveTheExistingIdsAndNewApplicationsAreNumbered()
		{
			// An empty file path is enough here: only the database methods are used.
			DBEntry entry = Entry(local, "");
			int id = 0;
			// InsertMaster returns true and the new id through ref when the code and name are new.
			// When they already exist, it returns false with the existing id.
			Assert.True(entry.InsertMaster("C02", "新規", 1, ref id));
			entry.InsertMasterGroup(id, 1, 1);
			int again = 0;
			Assert.False(entry.InsertMaster("C02", "新規", 1, ref again));
			Assert.Equal(id, again);
			// InsertMasterGroup gives each of groups 1, 2 and 3 its own access value for the new
			// master.
			Assert.Equal("1:4,2:3,3:1", string.Join(",", Enumerable.Range(1, 3).Select(g => g + ":" + Sql(local, "SELECT mg_accs FROM dbc_master_group WHERE mg_master_id = @p0 AND mg_gp_id = @p1", id, g))));

			// InsertTask takes a name and a parent task id (0 for top level) and returns the
			// existing id when that name already sits under that parent, so repeat calls give the
			// same id.
			Assert.Equal(1, entry.InsertTask("見積", 0, 1));
			Assert.Equal(2, entry.InsertTask("見積回答", 1, 1));
			int task = entry.InsertTask("見積回答", 2, 1);
			Assert.Equal(task, entry.InsertTask("見積回答", 2, 1));
			Assert.Equal(1, entry.EntryApp("TXT"));

			// A PDFファイル application with no extension already exists. EntryApp("pdf") then creates
			// a new application named "PDFファイル(1)" and links the extension. After that link is
			// deleted, the next call adds "PDFファイル(2)". "doc" gets plain "DOCファイル" because that
			// name is free.
			Sql(local, "INSERT INTO dbc_apkanri (ap_name) VALUES (N'PDFファイル')");
			int pdf = entry.EntryApp("pdf");
			Assert.Equal(pdf, entry.EntryApp("pdf"));
			Sql(local, "DELETE FROM dbc_extension WHERE ext_name = 'pdf'");
			int pdf2 = entry.EntryApp("pdf");
			Assert.Equal("PDFファイル(1)", Sql(local, "SELECT ap_name FROM dbc_apkanri WHERE ap_id = @p0", pdf));
			Assert.Equal("PDFファイル(2)", Sql(local, "SELECT ap_name FROM dbc_apkanri, dbc_extension WHERE ap_id = ext_ap_id AND ext_name = 'pdf' AND ap_id = @p0", pdf2));
			Assert.Equal("DOCファイル", Sql(local, "SELECT ap_name FROM dbc_apkanri WHERE ap_id = @p0", entry.EntryApp("doc")));
			tran.Commit();
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void RecentlyUsedKeepsTheLastFiveAndThumbnailsAreRewritten()
		{
			DBEntry entry = Entry(local, "");
			// Each update moves the current id to the front, drops its earlier place and keeps
			// five. 1,2,3 gives 3,2,1; 2 gives 2,3,1; 4 gives 4,2,3,1; 5 gives 5,4,2,3,1; 6 gives
			// 6,5,4,2,3. The task list follows with n+10.
			foreach (int n in new[] { 1, 2, 3, 2, 4, 5, 6 })
			{
				entry.MasterID = n;
				entry.TaskID = n + 10;
				entry.UpdateRecently();
			}
			tran.Commit();
			Assert.Equal("6,5,4,2,3", Sql(local, "SELECT rm_masterlist FROM dbc_rsmaster WHERE rm_sp_id = 1 AND rm_us_id = 1"));
			Assert.Equal("16,15,14,12,13", Sql(local, "SELECT rt_tasklist FROM dbc_rstask WHERE rt_sp_id = 1 AND rt_us_id = 1"));

			entry = Entry(local, MakeImage("写真.jpg", 40, 30, ImageFormat.Jpeg));
			entry.Insert(false);
			tran.Commit();
			string stored = entry.TargetFullPath.Replace('\\', '/');
			long fileId = (long)Sql(local, "SELECT file_id FROM dbc_file");
			string bmp = Path.Combine(Path.GetDirectoryName(stored), "Image", Path.GetFileNameWithoutExtension(stored) + ".bmp");
			using (Image thumbnail = Image.FromFile(bmp))
				Assert.Equal(new Size(96, 72), thumbnail.Size);

			// The stored copy is replaced by a 300x600 picture; UpdateThumbnail needs only
			// Connection and rewrites the .bmp as 48x96.
			new Bitmap(300, 600).Save(stored, ImageFormat.Jpeg);
			entry = new DBEntry { Connection = local };
			entry.UpdateThumbnail(stored, fileId);
			using (Image thumbnail = Image.FromFile(bmp))
				Assert.Equal(new Size(48, 96), thumbnail.Size);
			// A stored file that is not a picture clears file_thumbnail_flag without showing a
			// message.
			File.WriteAllText(stored, "not a picture");
			entry.UpdateThumbnail(stored, fileId);
			Assert.Equal(false, Sql(local, "SELECT file_thumbnail_flag FROM dbc_file"));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void AMissingStorageFolderIsReported()
		{
			// With FileBox 2's folder deleted, Insert throws TragetFolderNotFound, and the message
			// names the folder under the storage root.
			Directory.Delete(Path.Combine(Setup.StorageRoot, "Local/somu"));
			DBEntry entry = Entry(local, MakeFile("a.txt"), 2, 4, 5);
			ManagerException e = Assert.Throws<ManagerException>(() => entry.Insert(false));
			Assert.Equal(ManagerException.enumReason.TragetFolderNotFound, e.Reason);
			Assert.StartsWith("データ格納フォルダ「" + Setup.StorageRoot, e.Message);
		}

		// ---- EntryDir ----

		private void Tree()
		{
			// Six files: EntryDir registers four of them, skipping the top-level root.txt and the
			// extensionless README. Each subfolder becomes a task and 回答 becomes a child of 見積.
			MakeFile("import/root.txt");
			MakeFile("import/見積/見積書.txt");
			MakeImage("import/見積/写真.jpg", 40, 30, ImageFormat.Jpeg);
			MakeFile("import/見積/README");
			MakeFile("import/見積/回答/回答書.txt");
			MakeFile("import/請求/請求書.csv");
		}

		[Fact]
		public void EntryDirRegistersAFolderTree()
		{
			Tree();
			// The worker thread leaves the dialog's controls and boxes to the dialog's thread.
			Control.CheckForIllegalCrossThreadCalls = true;
			// FileBox 3 has only fax definition tasks and master 5, so the tree's documents go
			// under master 5.
			EntryDir form = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			User(() => { C<TextBox>(form, "txtDir").Text = Path.Combine(dir, "import"); C<Button>(form, "btnOK").PerformClick(); });
			form.ShowDialog();

			Assert.Equal(new[] { "4個のファイルを登録しました。" }, boxes.Texts);
			Assert.Equal("見積/", Sql(local, "SELECT CONCAT(rtrim(a.tk_tasknm), '/', rtrim(b.tk_tasknm)) FROM dbc_task a LEFT JOIN dbc_task b ON b.tk_id = a.tk_subid WHERE a.tk_sp_id = 3 AND a.tk_tasknm = N'見積'"));
			Assert.Equal("回答/見積", Sql(local, "SELECT CONCAT(rtrim(a.tk_tasknm), '/', rtrim(b.tk_tasknm)) FROM dbc_task a JOIN dbc_task b ON b.tk_id = a.tk_subid WHERE a.tk_sp_id = 3"));
			Assert.Equal("写真,回答書,見積書,請求書", Sql(local, "SELECT kw_name FROM dbc_know WHERE kw_master_id = 5 AND kw_sp_id = 3 ORDER BY kw_name"));
			Assert.Equal("見積", Sql(local, "SELECT tk_tasknm FROM dbc_know JOIN dbc_task ON tk_id = kw_tk_id WHERE kw_name = N'写真'"));
			string keiri = Path.Combine(Setup.StorageRoot, "Local/keiri");
			Assert.Equal(4, Directory.GetFiles(keiri).Length);
			// Only the JPEG gets a thumbnail.
			Assert.Single(Directory.GetFiles(Path.Combine(keiri, "Image"), "*.bmp"));
		}

		[Fact]
		public void EntryDirWarnsBeforeItStartsAndStopsWhenAFileFails()
		{
			MakeFile("flat/a.txt");
			Tree();
			boxes.Answer = DialogResult.Cancel; // the No button of Mono's message box (it returns No)
			EntryDir form = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			User(() =>
			{
				TextBox folder = C<TextBox>(form, "txtDir");
				Button ok = C<Button>(form, "btnOK");
				// Four invalid folders in turn: an empty path, a missing one, one with no
				// subfolder and the storage folder itself. Then FileBox 1 is refused because it
				// already has tasks; each gives its own message.
				foreach (string path in new[] { "", Path.Combine(dir, "none"), Path.Combine(dir, "flat"), Path.Combine(Setup.StorageRoot, "Local") })
				{
					folder.Text = path;
					ok.PerformClick();
				}
				folder.Text = Path.Combine(dir, "import");
				ComboBox space = C<ComboBox>(form, "comboSpace");
				space.SelectedValue = 1;
				ok.PerformClick();
				// 経理部's storage folder is gone: the first file fails, and No to going on stops the run.
				space.SelectedValue = 3;
				Directory.Delete(Path.Combine(Setup.StorageRoot, "Local/keiri"));
				ok.PerformClick();
			});
			form.ShowDialog();

			Assert.Equal(new[] { "フォルダが指定されていません。", "指定されたフォルダが存在しません。", "指定されたフォルダには、登録するフォルダが含まれていません。",
				"指定されたFileBoxのデータフォルダを含むフォルダは指定できません。", "指定されたFileBoxには、業務が設定されているため、一括登録は実行できません。",
				"ファイルの登録でエラーが発生しました。\n\nデータ格納フォルダ「" + Path.Combine(Setup.StorageRoot, "Local/keiri/") + "」が見つかりません。\n\nこのファイルの登録はスキップされます。\n\nファイルの登録を続けますか？",
				"0個のファイルを登録しました。" }, boxes.Texts);
			// The failed first file and the No answer leave no documents.
			Assert.Equal(0, Sql(local, "SELECT COUNT(*) FROM dbc_know"));
			// Only the first folder's task: the run stopped there.
			Assert.Equal(3, Sql(local, "SELECT COUNT(*) FROM dbc_task WHERE tk_sp_id = 3"));
		}

		[Fact]
		public void EntryDirWantsAFileBoxAndStopsWhenATaskFails()
		{
			// A folder name longer than the 40 characters of a task name.
			MakeFile("long/" + new string('業', 41) + "/a.txt");
			// Out of every group, the login user has no FileBox to pick.
			Sql(local, "DELETE FROM dbc_user_group WHERE ug_us_id = 1");
			EntryDir form = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			User(() => { C<Button>(form, "btnOK").PerformClick(); form.Close(); });
			form.ShowDialog();
			Sql(local, "INSERT INTO dbc_user_group (ug_us_id, ug_gp_id) VALUES (1, 1), (1, 2)");
			form = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			User(() => { C<TextBox>(form, "txtDir").Text = Path.Combine(dir, "long"); C<Button>(form, "btnOK").PerformClick(); });
			form.ShowDialog();

			// Only each message's first line is compared; the task error's detail holds the
			// database's truncation text.
			Assert.Equal(new[] { "FileBoxが選択されていません。", "業務の登録でエラーが発生しました。", "0個のファイルを登録しました。" }, boxes.Texts.Select(t => t.Split('\n')[0]));
			Assert.Contains("String or binary data would be truncated.", boxes.Texts[1]);
			// The failed task leaves FileBox 3 with only its two seeded tasks.
			Assert.Equal(2, Sql(local, "SELECT COUNT(*) FROM dbc_task WHERE tk_sp_id = 3"));
		}

		[Fact]
		public void EntryDirOnTheServerGoesOnAfterNoAndStopsAfterYes()
		{
			// 300 files keep the worker busy long enough for the three steps below.
			for (int i = 0; i < 300; i++)
				MakeFile("many/束/" + i + ".txt");
			EntryDir form = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			User(() =>
			{
				// Registering to the server database stores copies under Server/keiri.
				C<RadioButton>(form, "radioServer").Checked = true;
				C<TextBox>(form, "txtDir").Text = Path.Combine(dir, "many");
				C<Button>(form, "btnOK").PerformClick();
				Label msg = C<Label>(form, "lblMsg");
				Button cancel = C<Button>(form, "btnCancel");
				// Each step once the worker has registered another file.
				var steps = new System.Collections.Generic.Queue<Action>(new Action[]
				{
					() => { boxes.Answer = DialogResult.Cancel; cancel.PerformClick(); }, // 中断, いいえ: the worker goes on
					() => form.Close(), // the close box asks too; いいえ keeps the dialog open
					() => { boxes.Answer = DialogResult.Yes; cancel.PerformClick(); }, // 中断, はい
				});
				string shown = "";
				Action step = null;
				// Each step waits until lblMsg differs from the text saved after the previous
				// step, meaning the worker registered another file, then runs and chains the next
				// step.
				step = () => User(() => { steps.Dequeue()(); shown = msg.Text; if (steps.Count > 0) step(); }, () => msg.Text != shown);
				step();
			});
			form.ShowDialog();
			// The stopped worker ends without another message box.
			Thread worker = (Thread)typeof(EntryDir).GetField("m_entryThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			while (worker.IsAlive)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}

			Assert.Equal(Enumerable.Repeat("登録処理を中断します。", 3), boxes.Texts);
			using (SqlConnection server = Open(1))
			{
				int count = (int)Sql(server, "SELECT COUNT(*) FROM dbc_know WHERE kw_sp_id = 3");
				// The run stops part way, so between 1 and 299 documents. The folder may hold one
				// file more than the records.
				Assert.InRange(count, 1, 299);
				Assert.InRange(Directory.GetFiles(Path.Combine(Setup.StorageRoot, "Server/keiri")).Length, count, count + 1);
			}
			// The local FileBox 3 keeps its two seeded tasks, since the folder's task went only to
			// the server database.
			Assert.Equal(2, Sql(local, "SELECT COUNT(*) FROM dbc_task WHERE tk_sp_id = 3"));
		}

		// ---- MasterTaskTree ----

		private MasterTaskTree Tree(string accs, MasterTaskTree.ListType type, int masterId)
		{
			// Accs is passed as given; Type decides whether the dialog wants a task or a master.
			return new MasterTaskTree { Connection = local, Accs = accs, Type = type, MasterID = masterId };
		}

		private static string Nodes(TreeNodeCollection nodes)
		{
			// A tree is written as "a(b(c)),d": children go in brackets after their parent.
			return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Nodes(n.Nodes) + ")" : "")));
		}

		[Fact]
		public void MasterTaskTreePicksATask()
		{
			MasterTaskTree form = Tree("> 1", MasterTaskTree.ListType.Task, 2);
			User(() =>
			{
				TreeView view = C<TreeView>(form, "treeTask");
				// The dialog opens with master 顧客 (id 2) selected; its first task's first child is
				// task 2.
				view.SelectedNode = view.SelectedNode.Nodes[0].Nodes[0];
				C<Button>(form, "btnOK").PerformClick();
			});
			Assert.Equal(DialogResult.OK, form.ShowDialog(owner, 1, 1));
			Assert.Equal(2, form.SelectedMasterID);
			Assert.Equal(2, form.SelectedTaskID);
		}

		[Fact]
		public void MasterTaskTreeListsTheUsersMastersAndWantsATask()
		{
			string listed = null;
			bool open = false;
			MasterTaskTree form = Tree("> 0", MasterTaskTree.ListType.Task, 2);
			User(() =>
			{
				TreeView view = C<TreeView>(form, "treeTask");
				// With "> 0" and these arguments only 未設定 and 顧客 are listed, each with its task
				// tree, and 顧客 starts selected and expanded.
				listed = Nodes(view.Nodes) + " " + view.SelectedNode.Text + " " + view.SelectedNode.IsExpanded;
				C<Button>(form, "btnOK").PerformClick();
				// In Task mode, OK with a master selected shows a message and leaves the dialog
				// open.
				open = form.Visible;
				C<Button>(form, "btnCancel").PerformClick();
			});
			Assert.Equal(DialogResult.Cancel, form.ShowDialog(owner, 1, 2));
			Assert.Equal("未設定(見積(見積回答)),顧客(見積(見積回答)) 顧客 True", listed);
			Assert.Equal(new[] { "業務が選択されていません。" }, boxes.Texts);
			Assert.True(open);

			form = Tree("> 0", MasterTaskTree.ListType.Master, 3);
			User(() => { listed = Nodes(C<TreeView>(form, "treeTask").Nodes); C<Button>(form, "btnOK").PerformClick(); });
			// In Master mode with these arguments all three masters are listed. OK takes the
			// selected master, id 3 here, and leaves the task id 0.
			Assert.Equal(DialogResult.OK, form.ShowDialog(owner, 1, 1));
			Assert.Equal("役員(見積(見積回答)),未設定(見積(見積回答)),顧客(見積(見積回答))", listed);
			Assert.Equal(3, form.SelectedMasterID);
			Assert.Equal(0, form.SelectedTaskID);
			Assert.Single(boxes.Texts);
		}

		// ---- MsgDelete ----

		[Fact]
		public void MsgDeleteGivesTheAnswerAndCheckDelete()
		{
			foreach (bool yes in new[] { true, false })
			{
				// FileName is shown in textBox1; button1 answers Yes and button2 No, and
				// checkDelete afterwards holds the check box's state.
				MsgDelete form = new MsgDelete { FileName = "/tmp/見積書.txt" };
				string shown = null;
				User(() =>
				{
					shown = C<TextBox>(form, "textBox1").Text;
					C<CheckBox>(form, "checkDeleteNext").Checked = yes;
					C<Button>(form, yes ? "button1" : "button2").PerformClick();
				});
				Assert.Equal(yes ? DialogResult.Yes : DialogResult.No, form.ShowDialog(owner));
				Assert.Equal(yes, form.checkDelete);
				Assert.Equal("/tmp/見積書.txt", shown);
			}
		}
	}
}
