using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PrideNia.Manager;

namespace PrideNia.Examples
{
	/// <summary>
	/// PrideNia.Manager as the Document Storage program uses it: EntryDir registers a folder tree into FileBox 3 経理部,
	/// MasterTaskTree picks a task of 営業部, MsgDelete asks about the source file, DBEntry registers a fax and adds a master.
	/// A timer plays the user: it fills the dialogs, clicks their buttons and answers (and prints) the message boxes.
	/// </summary>
	public static class ManagerExample
	{
		private static Action<Form> step;

		public static int Run(string[] args)
		{
			Timer user = new Timer { Interval = 200 };
			user.Tick += delegate { Play(); };
			user.Start();
			Form main = new Form { Text = "Document Storage", Width = 640, Height = 480 };
			main.Show();

			// EntryDir: 見積 (with 回答 below it) and 請求 become tasks.
			string src = Path.Combine(Path.GetTempPath(), "pn-import");
			if (Directory.Exists(src))
				Directory.Delete(src, true);
			Directory.CreateDirectory(Path.Combine(src, "見積/回答"));
			Directory.CreateDirectory(Path.Combine(src, "請求"));
			File.WriteAllText(Path.Combine(src, "見積/見積書.txt"), "見積");
			new Bitmap(40, 30).Save(Path.Combine(src, "見積/写真.jpg"), ImageFormat.Jpeg);
			File.WriteAllText(Path.Combine(src, "見積/回答/回答書.txt"), "回答");
			File.WriteAllText(Path.Combine(src, "請求/請求書.csv"), "1,2");
			EntryDir entryDir = new EntryDir { DBConnectTo = 0, SelectedSpace = 3 };
			step = f => { f.Controls.Find("txtDir", true)[0].Text = src; Click(f, "btnOK"); };
			entryDir.ShowDialog(main);

			SqlConnection con = new SqlConnection(new CDBAccess().GetConnectionString(0));
			con.Open();
			Query(con, "EntryDir's tasks", "SELECT tk_id, tk_tasknm, tk_subid FROM dbc_task WHERE tk_sp_id = 3 ORDER BY tk_id");
			Query(con, "EntryDir's documents", "SELECT kw_name, kw_tk_id, kw_master_id, file_name, file_thumbnail_flag FROM dbc_know, dbc_file WHERE kw_file_id = file_id AND kw_sp_id = 3 ORDER BY kw_id");
			foreach (string file in Directory.GetFiles(Path.Combine(Setup.StorageRoot, "Local/keiri"), "*", SearchOption.AllDirectories))
				Console.WriteLine("  stored: " + file);

			// MasterTaskTree: the masters of 営業部 that the login user's groups hold with mg_accs > 1; the user picks 見積回答.
			MasterTaskTree tree = new MasterTaskTree { Connection = con, Accs = "> 1", Type = MasterTaskTree.ListType.Task, MasterID = 2 };
			step = f =>
			{
				TreeView view = (TreeView)f.Controls.Find("treeTask", true)[0];
				foreach (TreeNode master in view.Nodes)
					Console.WriteLine("  master " + master.Text + ": " + string.Join(", ", master.Nodes.Cast<TreeNode>().Select(t => t.Text + "(" + string.Join(", ", t.Nodes.Cast<TreeNode>().Select(s => s.Text)) + ")")));
				view.SelectedNode = view.SelectedNode.Nodes[0].Nodes[0];
				Click(f, "btnOK");
			};
			Console.WriteLine("MasterTaskTree: " + tree.ShowDialog(main, 1, 1) + ", SelectedMasterID " + tree.SelectedMasterID + ", SelectedTaskID " + tree.SelectedTaskID);

			// MsgDelete: the user ticks "apply to later files" and answers はい.
			MsgDelete msg = new MsgDelete { FileName = Path.Combine(src, "見積/見積書.txt") };
			step = f => { ((CheckBox)f.Controls.Find("checkDeleteNext", true)[0]).Checked = true; Click(f, "button1"); };
			Console.WriteLine("MsgDelete: " + msg.ShowDialog(main) + ", checkDelete " + msg.checkDelete);

			// DBEntry: a received fax (a TIFF) into 営業部 under 顧客, then a new master with its groups.
			string fax = Path.Combine(src, "fax0001.tif");
			new Bitmap(200, 280).Save(fax, ImageFormat.Tiff);
			SqlTransaction tran = con.BeginTransaction();
			DBEntry entry = new DBEntry { Connection = con, Transaction = tran, ConnectTo = 0, SpaceID = 1, MasterID = 2, UserID = 1,
				DataFullPath = fax, DataName = "受信Fax", FaxJobID = "JOB-0001", FaxNumber = "03-1234-5678", FaxType = 1,
				FaxDate = new DateTime(2024, 4, 1, 9, 30, 0), FaxPages = 1, FaxStatus = "OK" };
			entry.Insert(true);
			int masterId = 0;
			Console.WriteLine("InsertMaster C02 新規顧客: " + entry.InsertMaster("C02", "新規顧客", 1, ref masterId) + ", id " + masterId);
			entry.InsertMasterGroup(masterId, 1, 1);
			Console.WriteLine("InsertTask 納品 under 見積: " + entry.InsertTask("納品", 1, 1));
			Console.WriteLine("EntryApp pdf: " + entry.EntryApp("pdf"));
			tran.Commit();
			Console.WriteLine("fax stored: " + entry.TargetFullPath);
			Query(con, "the fax", "SELECT kw_name, kw_tk_id, kw_master_id, fx_job_id, fx_faxnum, fx_pages, file_thumbnail_flag FROM dbc_know, dbc_fax, dbc_file WHERE kw_fx_id = fx_id AND kw_file_id = file_id");
			Query(con, "master groups of " + masterId, "SELECT mg_gp_id, mg_accs FROM dbc_master_group WHERE mg_master_id = @p0", masterId);
			Query(con, "applications", "SELECT ap_id, ap_name, ext_name FROM dbc_apkanri, dbc_extension WHERE ap_id = ext_ap_id ORDER BY ap_id");
			Query(con, "recently used", "SELECT rm_masterlist, rt_tasklist FROM dbc_rsmaster, dbc_rstask WHERE rm_sp_id = rt_sp_id AND rm_us_id = rt_us_id");
			con.Close();
			user.Dispose();
			main.Dispose();
			// Mono finalizes the message boxes' forms at exit, after GDI+ has shut down, and crashes there: finalize them now.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			return 0;
		}

		/// <summary>The user's turn: message boxes are printed and answered with their first button; a new dialog gets its step.</summary>
		private static void Play()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (f.GetType().Name == "MessageBoxForm")
				{
					Console.WriteLine("message: " + Field(f, "msgbox_text"));
					((Button[])Field(f, "buttons")).First(b => b != null).PerformClick();
				}
				else if (step != null && f.Visible && f.Modal)
				{
					Action<Form> s = step;
					step = null;
					s(f);
				}
			}
		}

		private static object Field(Form f, string name)
		{
			return f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
		}

		private static void Click(Form f, string button)
		{
			((Button)f.Controls.Find(button, true)[0]).PerformClick();
		}

		private static void Query(SqlConnection con, string title, string sql, params object[] values)
		{
			Console.WriteLine(title + ":");
			SqlCommand cmd = new SqlCommand(sql, con);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			using (SqlDataReader r = cmd.ExecuteReader())
				while (r.Read())
					Console.WriteLine("  " + string.Join(" | ", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString().Trim())));
		}
	}
}
