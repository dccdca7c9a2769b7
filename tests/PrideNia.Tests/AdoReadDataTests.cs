/*
 * Checks the document list, document information and master access queries against the seeded
 * databases plus the five example documents. Each test builds clsAdoDataList, clsAdoDataInfo or
 * clsCheckAccessLevel on one local connection and compares the rows it gets with the ownership,
 * masters and modes listed below. From those results the master ids work out as 1 未設定, 2 顧客, 3 役員
 * and 4 総務部. Every test expects boxes.Texts to stay empty, except where a failure is forced on
 * purpose and the number of boxes is counted.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using PrideNia.AdoReadData;
using PrideNia.Data;
using PrideNia.Examples;
using PrideNia.Manager;
using Xunit;

namespace PrideNia.Tests
{
	/// <summary>001 AdoReadData over the seed plus the example's documents (AdoReadDataExample.RegisterDocuments):
	/// kw 1 見積書 (顧客, checked out), 2 写真 (未設定, 山田's picture), 3 役員会 (役員), 4 庶務規程 (総務部, trash),
	/// 5 受信Fax (顧客, 山田's received fax). Users: 1 login (administrator), 2 山田 (営業), 3 佐藤 (閲覧).</summary>
	public class AdoReadDataTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so this field and the constructor's seeding
		/// and registration are set up again before each one.
		/// </summary>
		private readonly MessageBoxes boxes = new MessageBoxes();
		private readonly SqlConnection con;

		public AdoReadDataTests()
		{
			// Seeding runs first; the connection from Local and the document registration come
			// after it.
			Setup.Run(new string[0]);
			con = AdoReadDataExample.Local();
			AdoReadDataExample.RegisterDocuments(con, 1);
		}

		/// <summary>
		/// Tests that open con also close it themselves, so only boxes is disposed here.
		/// </summary>
		public void Dispose()
		{
			boxes.Dispose();
		}

		/// <summary>The list's kw ids, as the explorer builds it: mode flags, CheckOutUserID, CreateSqlCommand, a selection.</summary>
		private string Ids(bool fax, bool checkOut, bool dust, Action<clsAdoDataList> select, int checkOutUser = 1)
		{
			clsAdoDataList list = new clsAdoDataList(con, fax, checkOut, dust);
			list.CheckOutUserID = checkOutUser;
			list.CreateSqlCommand();
			select(list);
			return list.GetDataView == null ? null : string.Join(",", list.GetDataView.Cast<DataRowView>().Select(r => r["bi_kw_id"]));
		}

		private string Masters(clsCheckAccessLevel access)
		{
			// The ids are sorted, so the result does not depend on the row order of the view, and
			// it is "" for an empty view.
			return string.Join(",", access.GetDataView.Cast<DataRowView>().Select(r => (int)r["master_id"]).OrderBy(i => i));
		}

		[Fact]
		public void DocumentListShowsTheReadableDocumentsInAnEditableView()
		{
			clsAdoDataList list = new clsAdoDataList(con, false, false, false);
			list.ThumbnailFlag = true;
			list.CreateSqlCommand();
			// User 1 gets kw 1, 2 and 3: kw 4 is in the trash and kw 5 is a fax, so both stay out
			// of the normal list.
			list.AllData(1);

			DataView view = list.GetDataView;
			Assert.Equal(new long[] { 1, 2, 3 }, view.Cast<DataRowView>().Select(r => (long)r["bi_kw_id"]));
			Assert.Equal(new[] { "見積書", "顧客", "見積", "テキストファイル", "1 KB" }, new[] { "kw_name", "master_name", "tk_tasknm", "ap_name", "file_size" }.Select(c => view[0][c]));
			// User 1's name is the login name, so the check-out column shows Environment.UserName.
			Assert.Equal(Environment.UserName, view[0]["check_out_user"]);
			Assert.Equal(new[] { "kw_del_flag", "kw_name", "kw_comment", "thumbnail" }, view.Table.Columns.Cast<DataColumn>().Where(c => !c.ReadOnly).Select(c => c.ColumnName));
			Assert.Equal(typeof(byte[]), view.Table.Columns["thumbnail"].DataType);
			Assert.Equal(40, view.Table.Columns["kw_name"].MaxLength);
			Assert.Equal(200, view.Table.Columns["kw_comment"].MaxLength);
			Assert.False(view.AllowDelete);
			// Reading GetDataView again returns the same instance, not a new view.
			Assert.Same(view, list.GetDataView);
			// User 2 loses kw 3, whose master 役員 that user may not read.
			Assert.Equal("1,2", Ids(false, false, false, l => l.AllData(2)));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void DocumentInformationAndThumbnail()
		{
			clsAdoDataInfo info = new clsAdoDataInfo(con, FixedType.Location.Local);
			string stored = info.GetFilePath(1, FixedType.Location.Local);
			Assert.True(File.Exists(stored));
			// The server path keeps the stored file name of the local copy and sits under the
			// Server/eigyo folder of the storage root.
			Assert.Equal(Path.Combine(Setup.StorageRoot, "Server", "eigyo", Path.GetFileName(stored)), info.GetFilePath(1, FixedType.Location.Server));
			Assert.Equal("見積書", info.GetKnowName(1));
			DataRow update = info.GetFileUpdateInfo(1).Rows.Cast<DataRow>().Single();
			Assert.Equal("2024/05/01 09:30:00 山田", update["date_date"] + " " + update["us_name"]);
			Assert.True(info.CheckOut(1));
			Assert.Equal(4, info.GetAccessLevel(1, 1));

			clsAdoDataList list = new clsAdoDataList(con, false, false, false);
			list.ThumbnailFlag = true;
			list.CreateSqlCommand();
			list.ByMaster(1);
			UltraGridRow row = new UltraGridRow(list.GetDataView[0].Row);
			info.AddThumbnail(row);
			Assert.Equal(new System.Drawing.Size(96, 64), row.Cells["thumbnail"].Appearance.Image.Size);
			// AddThumbnail also puts the thumbnail bytes into the bound row, and their length
			// matches the file at GetThumbnailPath(1, 2).
			Assert.Equal(new FileInfo(info.GetThumbnailPath(1, 2)).Length, ((byte[])list.GetDataView[0]["thumbnail"]).Length);
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void ReadableMastersAndTheirFilterText()
		{
			clsCheckAccessLevel access = new clsCheckAccessLevel(con);
			// The view stays null until one of the Make…View methods has run.
			Assert.Null(access.GetDataView);
			access.MakeMasterView(2, 1);
			Assert.Equal("1,2", Masters(access));
			Assert.Equal("(kw_master_id = '1' or kw_master_id = '2')", access.MakeStringAbleToReadMaster(3));
			Assert.Equal("(kw_master_id = '1' or kw_master_id = '2')", access.MakeStringAbleToReadMaster(2, 1));
			Assert.Empty(boxes.Texts);
			// The server is down: the master query fails (a box), and no master is readable.
			clsCheckAccessLevel down = new clsCheckAccessLevel(new SqlConnection(new SqlConnectionStringBuilder(con.ConnectionString) { DataSource = "127.0.0.1,1", ConnectTimeout = 2 }.ConnectionString));
			Assert.Equal("(kw_master_id = '0')", down.MakeStringAbleToReadMaster(1));
			Assert.Equal("(kw_master_id = '0')", down.MakeStringAbleToReadMaster(1, 1));
			Assert.Equal(2, boxes.Texts.Count);
		}

		[Fact]
		public void CheckOutStateAccessLevelsAndAdministrators()
		{
			clsAdoDataInfo info = new clsAdoDataInfo(con, FixedType.Location.Local);
			// kw 1 is checked out by user 1, so it counts as the user's own for user 1 and as
			// another user's for user 2.
			Assert.Equal(new[] { true, true, false }, new[] { info.CheckOut(1), info.CheckOutByUser(1, 1), info.CheckOutByOtherUser(1, 1) });
			Assert.Equal(new[] { false, true }, new[] { info.CheckOutByUser(1, 2), info.CheckOutByOtherUser(1, 2) });
			Assert.Equal(new[] { false, false, false }, new[] { info.CheckOut(3), info.CheckOutByUser(3, 1), info.CheckOutByOtherUser(3, 1) });
			// An unknown kw id gives false rather than an error.
			Assert.False(info.CheckOutByOtherUser(99, 1));
			// Access levels run from 4 for the administrator down to 0 for no access, and an
			// unknown kw id also gives 0.
			Assert.Equal(new[] { 4, 0, 1, 0 }, new[] { info.GetAccessLevel(3, 1), info.GetAccessLevel(3, 2), info.GetAccessLevel(1, 3), info.GetAccessLevel(99, 1) });
			Assert.Equal(new[] { 4, 3, 1, 0 }, new[] { info.GetAccessLevelToSpace(1, 1), info.GetAccessLevelToSpace(1, 2), info.GetAccessLevelToSpace(1, 3), info.GetAccessLevelToSpace(2, 3) });
			Assert.Equal(new[] { 4, 3, 0, 0 }, new[] { info.GetAccessLevelToMaster(1, 1), info.GetAccessLevelToMaster(1, 2), info.GetAccessLevelToMaster(3, 2), info.GetAccessLevelToMaster(3, 3) });
			Assert.Equal(new[] { true, false }, new[] { info.adminGroupUser(1), info.adminGroupUser(2) });
			// The root node's kind decides the result: a Space child under a LocalSpace or
			// ServerDust root counts as administrator ground, but not under a Space root.
			Func<FixedType.Node, bool> admin = kind => info.adminGroupUser(TreeExample.Node("root", kind, 0, TreeExample.Node("営業部", FixedType.Node.Space, 1)).Nodes[0]);
			Assert.Equal(new[] { true, true, false }, new[] { admin(FixedType.Node.LocalSpace), admin(FixedType.Node.ServerDust), admin(FixedType.Node.Space) });
			con.Open();
			// SqlClient rejects a command on a connection with a pending local transaction unless
			// the command carries that transaction. This line therefore checks that adminGroupUser
			// uses info.Transaction.
			info.Transaction = con.BeginTransaction();
			Assert.True(admin(FixedType.Node.LocalSpace));
			con.Close();
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void MasterViewsOfCheckOutTrashStaffAndApplication()
		{
			clsCheckAccessLevel access = new clsCheckAccessLevel(con);
			// The mode views list only masters that have matching documents: checked-out kw 1
			// gives master 2, trashed kw 4 gives master 4, and a user without check-outs gets "".
			access.MakeMasterCheckOutView(1, 1);
			Assert.Equal("2", Masters(access));
			access.MakeMasterDustView(2, 2);
			Assert.Equal("4", Masters(access));
			access.MakeMasterStaffView(1, 1, 1);
			Assert.Equal("2,3", Masters(access));
			access.MakeMasterStaffView(2, 1, 1);
			Assert.Equal("2", Masters(access));
			access.MakeMasterCheckOutStaffView(1, 1, 1);
			Assert.Equal("2", Masters(access));
			access.MakeMasterCheckOutStaffView(1, 2, 1);
			Assert.Equal("", Masters(access));
			access.MakeMasterDustStaffView(1, 3, 2);
			Assert.Equal("4", Masters(access));
			access.MakeMasterAppView(2, 1, 1);
			Assert.Equal("2", Masters(access));
			access.MakeMasterCheckOutAppView(1, 1, 1);
			Assert.Equal("2", Masters(access));
			access.MakeMasterDustAppView(1, 1, 2);
			Assert.Equal("4", Masters(access));
			access.MakeMasterDustAppView(3, 1, 2);
			Assert.Equal("", Masters(access));
			// The filter also falls back to master id 0 when the user may read nothing or the user
			// id is unknown.
			Assert.Equal("(kw_master_id = '0')", access.MakeStringAbleToReadMaster(3, 2));
			Assert.Equal("(kw_master_id = '0')", access.MakeStringAbleToReadMaster(99));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void EverySelectionOfThePrivateListNamesItsDocuments()
		{
			Assert.Equal("1,2,3", Ids(false, false, false, l => l.BySpace(1, 1)));
			Assert.Equal("1,2", Ids(false, false, false, l => l.BySpace(3, 1)));
			// User 2 has no rights in space 1, so the list is empty rather than null.
			Assert.Equal("", Ids(false, false, false, l => l.BySpace(1, 2)));
			Assert.Equal("1,3", Ids(false, false, false, l => l.ByTask(1, 1, 1)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByTask(2, 1, 1)));
			Assert.Equal("1,3", Ids(false, false, false, l => l.ByApp(1, 1, 1)));
			Assert.Equal("2", Ids(false, false, false, l => l.ByStaff(1, 1, 2)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByMaster(2)));
			Assert.Equal("2", Ids(false, false, false, l => l.ByMasterTask(1, 2)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByMasterApp(2, 1)));
			Assert.Equal("3", Ids(false, false, false, l => l.ByMasterStaff(3, 1)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByMasterTaskStaff(2, 1, 1)));
			Assert.Equal("3", Ids(false, false, false, l => l.ByAppMasterTask(1, 3, 1)));
			// Adding staff 2 to a selection that alone yields kw 3 leaves no match, because every
			// filter narrows the same query.
			Assert.Equal("", Ids(false, false, false, l => l.ByAppMasterTaskStaff(1, 3, 1, 2)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByMasterYear(1, 2, 2023)));
			Assert.Equal("", Ids(false, false, false, l => l.ByMasterYear(1, 2, 2024)));
			Assert.Equal("1", Ids(false, false, false, l => l.ByMasterYearMonth(1, 2, 2023, 4)));
			Assert.Equal("", Ids(false, false, false, l => l.ByMasterYearMonth(1, 2, 2023, 5)));
			Assert.Equal("", Ids(false, false, false, l => l.ByMasterYear(2, 3, DateTime.Now.Year)));
			Assert.Equal("", Ids(false, false, false, l => l.ByMasterYearMonth(2, 3, DateTime.Now.Year, DateTime.Now.Month)));
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void CheckOutTrashAndFaxModesKeepToTheirDocuments()
		{
			Assert.Equal("1", Ids(false, true, false, l => l.AllData(1)));
			// With CheckOutUserID set to 2, the check-out list is empty, since kw 1 is held by
			// user 1.
			Assert.Equal("", Ids(false, true, false, l => l.AllData(1), 2));
			Assert.Equal("1", Ids(false, true, false, l => l.BySpace(1, 1)));
			Assert.Equal("4", Ids(false, false, true, l => l.AllData(2)));
			// User 3 may not read master 4, so the trash list is empty for that user.
			Assert.Equal("", Ids(false, false, true, l => l.AllData(3)));
			Assert.Equal("4", Ids(false, false, true, l => l.ByStaff(1, 2, 3)));
			Assert.Equal("5", Ids(true, false, false, l => l.MakeAllFaxData(1)));
			Assert.Equal("5", Ids(true, false, false, l => l.MakeFaxDataBySpace(2, 1)));
			Assert.Equal("", Ids(true, false, false, l => l.MakeFaxDataBySpace(1, 2)));
			Assert.Equal("5", Ids(true, false, false, l => l.MakeFaxDataByMaster(2)));
			Assert.Equal("5", Ids(true, false, false, l => l.MakeFaxDataByMasterFax(2, true)));
			Assert.Equal("", Ids(true, false, false, l => l.MakeFaxDataByMasterFax(2, false)));
			Assert.Equal("5", Ids(true, false, false, l => l.MakeFaxDataByMasterFaxStaff(2, true, 2)));
			Assert.Equal("", Ids(true, false, false, l => l.MakeFaxDataByMasterFaxStaff(2, true, 1)));
			// Fax lists combined with the check-out or trash flag stay empty until kw 5 gets an
			// edit-mode flag or its delete flag.
			Assert.Equal("", Ids(true, true, true, l => l.MakeAllFaxData(1)));
			Assert.Equal("", Ids(true, false, true, l => l.MakeAllFaxData(1)));
			AdoReadDataExample.Execute(con, "update dbc_editmode set ed_flag = 1 where ed_kw_id = 5");
			Assert.Equal("5", Ids(true, true, true, l => l.MakeAllFaxData(1)));
			AdoReadDataExample.Execute(con, "update dbc_know set kw_del_flag = 1 where kw_id = 5");
			Assert.Equal("5", Ids(true, false, true, l => l.MakeAllFaxData(1)));
			Assert.Equal("", Ids(true, false, false, l => l.MakeAllFaxData(1)));
			// Trashing the fax kw 5 does not bring it into the non-fax trash list; that list still
			// shows only kw 4.
			Assert.Equal("4", Ids(false, false, true, l => l.AllData(1)));
			Assert.Empty(boxes.Texts);
			// A non-fax selection on a fax-mode list fails. It leaves no view, so Ids returns
			// null, and it shows exactly one box.
			Assert.Null(Ids(true, false, false, l => l.ByApp(1, 1, 1)));
			Assert.Single(boxes.Texts);
		}

		[Fact]
		public void DocumentsSharingAFileAreFound()
		{
			clsAdoDataInfo info = new clsAdoDataInfo(con, FixedType.Location.Local);
			Assert.False(info.ExistRefferingToSameFile(1));
			string file = Path.Combine(Setup.StorageRoot, "in", "共有.txt");
			File.WriteAllText(file, "共有");
			con.Open();
			SqlTransaction tran = con.BeginTransaction();
			// Both inserts register the same source file in one transaction, which is committed
			// before info queries on the closed connection. The new documents take kw 6 and 7,
			// after the five example documents.
			DBEntry entry = new DBEntry { Connection = con, Transaction = tran, DataName = "共有", DataFullPath = file, SpaceID = 1, MasterID = 1, TaskID = 1, UserID = 1 };
			entry.Insert(false);
			entry.Insert(false);
			tran.Commit();
			con.Close();
			Assert.Equal(info.GetFileName(6), info.GetFileName(7));
			Assert.True(info.ExistRefferingToSameFile(6));
			// kw 2 has a stored file of its own, so no other document refers to it.
			Assert.False(info.ExistRefferingToSameFile(2));
			Assert.Empty(boxes.Texts);
		}
	}
}
