using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using Infragistics.Win.UltraWinGrid;
using PrideNia.AdoReadData;
using PrideNia.ConnectInfo;
using PrideNia.Data;
using PrideNia.Manager;

namespace PrideNia.Examples
{
	/// <summary>
	/// PrideNia.AdoReadData: registers a few documents and a fax as DBEntry does, checks one out and puts one
	/// in the trash as the program does, then builds the explorer's lists with clsAdoDataList, puts the
	/// thumbnails on grid rows and prints clsAdoDataInfo's look-ups for a document.
	/// </summary>
	public static class AdoReadDataExample
	{
		public static SqlConnection Local() { return new clsAdoOdcConnection(FixedType.Location.Local).GetSqlConnection(); }

		/// <summary>Registers a file (a received fax when faxJob is given) through DBEntry.Insert in a transaction.</summary>
		public static void Register(SqlConnection con, string file, int space, int master, int task, int user, string faxJob = null)
		{
			con.Open();
			SqlTransaction tran = con.BeginTransaction();
			DBEntry entry = new DBEntry { Connection = con, Transaction = tran, ConnectTo = 0, DataName = Path.GetFileNameWithoutExtension(file),
				DataFullPath = file, DataContent_Type = Path.GetExtension(file).Substring(1), SpaceID = space, MasterID = master, TaskID = task, UserID = user };
			if (faxJob != null) { entry.FaxJobID = faxJob; entry.FaxType = 1; entry.FaxNumber = "0312345678"; entry.FaxPages = 1; }
			entry.Insert(false);
			tran.Commit();
			con.Close();
		}

		/// <summary>What the program's own commands write: a check-out, a deletion into the trash, an update record.</summary>
		public static void Execute(SqlConnection con, string sql, params object[] values)
		{
			SqlCommand command = new SqlCommand(sql, con);
			for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
			con.Open();
			command.ExecuteNonQuery();
			con.Close();
		}

		/// <summary>Registers the example documents in /tmp/PrideNia/in: kw_id 1 見積書 (顧客), 2 写真 (未設定, a picture),
		/// 3 役員会 (役員), 4 庶務規程 (総務部) and 5 受信Fax (a received fax under 顧客), all by the login user but 2 and 5 (山田)
		/// and 4 (佐藤); 1 was last written in April 2023 and is checked out by the login user,
		/// 4 is in the trash, file 1 has an update record of 山田.</summary>
		public static void RegisterDocuments(SqlConnection con, int loginUser)
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PrideNia", "in")).FullName;
			Func<string, string> text = name => { string p = Path.Combine(dir, name); File.WriteAllText(p, name + " の内容"); return p; };
			string photo = Path.Combine(dir, "写真.jpg");
			using (Bitmap bitmap = new Bitmap(120, 80)) { using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue); bitmap.Save(photo, System.Drawing.Imaging.ImageFormat.Jpeg); }
			string quote = text("見積書.txt");
			File.SetLastWriteTime(quote, new DateTime(2023, 4, 10, 10, 0, 0));
			Register(con, quote, 1, 2, 1, loginUser);
			Register(con, photo, 1, 1, 2, 2);
			Register(con, text("役員会.txt"), 1, 3, 1, loginUser);
			Register(con, text("庶務規程.txt"), 2, 4, 5, 3);
			Register(con, text("受信Fax.txt"), 1, 2, 0, 2, "JOB-0001");
			Execute(con, "update dbc_editmode set ed_flag = 1, ed_us_id = @p0, ed_edit_path = @p1 where ed_kw_id = 1", loginUser, "/tmp/見積書.txt");
			Execute(con, "update dbc_know set kw_del_flag = 1 where kw_id = 4");
			Execute(con, "insert into dbc_file_date (date_file_id, date_us_id, date_date) values (1, 2, @p0)", new DateTime(2024, 5, 1, 9, 30, 0));
		}

		/// <summary>One explorer list: the mode flags, the check-out user, CreateSqlCommand, then the selection; prints GetDataView's rows.</summary>
		public static clsAdoDataList Show(SqlConnection con, string title, bool fax, bool checkOut, bool dust, Action<clsAdoDataList> select, int checkOutUser = 0)
		{
			clsAdoDataList list = new clsAdoDataList(con, fax, checkOut, dust);
			list.CheckOutUserID = checkOutUser;
			list.ThumbnailFlag = true;
			list.CreateSqlCommand();
			select(list);
			Console.WriteLine(title + ":");
			foreach (DataRowView row in list.GetDataView)
				Console.WriteLine("  " + string.Join(" | ", new[] { "bi_kw_id", "kw_name", fax ? "fx_faxnum" : "master_name", fax ? "fx_date" : "create_user", "file_size" }
					.Select(c => row[c].ToString().Trim().Replace("\n", " "))));
			return list;
		}

		public static int Run(string[] args)
		{
			SqlConnection con = Local();
			con.Open();
			int login = new clsAdoDataInfo(con, FixedType.Location.Local).GetUserID(Environment.UserName);
			con.Close();
			RegisterDocuments(con, login);

			DataView all = Show(con, "Private, all (login user)", false, false, false, l => l.AllData(login)).GetDataView;
			Console.WriteLine("  editable columns: " + string.Join(", ", all.Table.Columns.Cast<DataColumn>().Where(c => !c.ReadOnly).Select(c => c.ColumnName + (c.MaxLength > 0 ? "(" + c.MaxLength + ")" : ""))));
			Show(con, "Private, all (山田)", false, false, false, l => l.AllData(2));
			Show(con, "Private, space 営業部, task 見積", false, false, false, l => l.ByTask(login, 1, 1));
			Show(con, "Private, space 営業部, application テキストファイル", false, false, false, l => l.ByApp(login, 1, 1));
			Show(con, "Private, space 営業部, staff 山田", false, false, false, l => l.ByStaff(login, 1, 2));
			Show(con, "Private, master 顧客, 2023", false, false, false, l => l.ByMasterYear(login, 2, 2023));
			Show(con, "Check-out of the login user", false, true, false, l => l.AllData(login), login);
			Show(con, "Trash", false, false, true, l => l.AllData(login));
			Show(con, "Fax, all", true, false, false, l => l.MakeAllFaxData(login));
			Show(con, "Fax, master 顧客, received", true, false, false, l => l.MakeFaxDataByMasterFax(2, true));

			// Grid rows with thumbnails, as the explorer shows them.
			clsAdoDataInfo info = new clsAdoDataInfo(con, FixedType.Location.Local);
			foreach (DataRowView row in all)
			{
				UltraGridRow gridRow = new UltraGridRow(row.Row);
				info.AddThumbnail(gridRow);
				Image image = gridRow.Cells["thumbnail"].Appearance.Image;
				Console.WriteLine("AddThumbnail " + row["kw_name"] + ": " + (image == null ? "none" : image.Width + "x" + image.Height + ", "
					+ ((byte[])row["thumbnail"]).Length + " bytes in the row's thumbnail column"));
			}

			// Look-ups for document 1 (checked out by the login user).
			Console.WriteLine("GetFilePath(1): " + info.GetFilePath(1, FixedType.Location.Local));
			Console.WriteLine("GetKnowName(1): " + info.GetKnowName(1));
			foreach (DataRow row in info.GetFileUpdateInfo(1).Rows)
				Console.WriteLine("GetFileUpdateInfo(1): " + row["date_date"] + " " + row["us_name"]);
			Console.WriteLine("CheckOut(1): " + info.CheckOut(1) + ", CheckOutByUser: " + info.CheckOutByUser(1, login) + ", CheckOutByOtherUser: " + info.CheckOutByOtherUser(1, login));
			Console.WriteLine("GetAccessLevel(1) login user: " + info.GetAccessLevel(1, login) + ", 佐藤: " + info.GetAccessLevel(1, 3));
			Console.WriteLine("GetAccessLevelToSpace(1) 山田: " + info.GetAccessLevelToSpace(1, 2) + ", GetAccessLevelToMaster(3) 山田: " + info.GetAccessLevelToMaster(3, 2));
			Console.WriteLine("adminGroupUser login user: " + info.adminGroupUser(login) + ", 山田: " + info.adminGroupUser(2));

			// The readable masters.
			clsCheckAccessLevel access = new clsCheckAccessLevel(con);
			Console.WriteLine("MakeStringAbleToReadMaster 佐藤: " + access.MakeStringAbleToReadMaster(3) + ", 山田 in 営業部: " + access.MakeStringAbleToReadMaster(2, 1));
			access.MakeMasterCheckOutView(login, 1);
			Console.WriteLine("MakeMasterCheckOutView: " + string.Join(", ", access.GetDataView.Cast<DataRowView>().Select(r => r["master_name"])));
			return 0;
		}
	}
}
