/*
 * Tests for the history library against two seeded databases: local (connect-to 0) and server (1).
 * The constructor runs Setup before each test, because xUnit builds a new instance per test, so
 * every test starts from the same seed. The helpers open a connection with clsDBAccess's string
 * and run scalar SQL with positional parameters @p0, @p1 and so on. They also count rows, check
 * for the history foreign key, and bulk-insert dated records. Each test runs once per database,
 * and the differences the assertions expect, such as the fifth-argument insert and the age cutoff,
 * show how the two databases are treated.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrideNia.Examples;
using PrideNia.History;
using Xunit;
using Status = PrideNia.History.clsAdoHistory.Status;

namespace PrideNia.Tests
{
	/// <summary>006 PrideNia.History on the seeded local (nConnectTo 0) and server (1) databases: users 1 login user, 2 山田, 3 佐藤.</summary>
	public class HistoryTests : IDisposable
	{
		/// <summary>
		/// This first deletes history rows whose user no longer exists, because adding the
		/// constraint fails while such rows remain (an earlier loop inserts rows for user 99). The
		/// constraint is added only when it is absent, so the batch can run again and again.
		/// </summary>
		private const string AddForeignKey = "DELETE FROM dbc_history WHERE hi_us_id NOT IN (SELECT us_id FROM dbc_user) IF NOT EXISTS (SELECT * FROM sysobjects WHERE name = 'FK_dbc_history_dbc_user' AND type = 'F') "
			+ "ALTER TABLE dbc_history ADD CONSTRAINT FK_dbc_history_dbc_user FOREIGN KEY (hi_us_id) REFERENCES dbc_user (us_id)";
		private readonly MessageBoxes boxes = new MessageBoxes();

		public HistoryTests()
		{
			Setup.Run(new string[0]);
		}

		public void Dispose()
		{
			boxes.Dispose();
		}

		private static SqlConnection Open(int nConnectTo)
		{
			// nConnectTo picks the database: 0 is local, 1 is server.
			SqlConnection con = new SqlConnection(new clsDBAccess().GetConnectionString(nConnectTo));
			con.Open();
			return con;
		}

		private static object Sql(SqlConnection con, string sql, params object[] values)
		{
			SqlCommand cmd = new SqlCommand(sql, con);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			return cmd.ExecuteScalar();
		}

		private static int Count(SqlConnection con, string table = "dbc_history")
		{
			// The table name is joined into the SQL, so only constant names are passed.
			return (int)Sql(con, "SELECT COUNT(*) FROM " + table);
		}

		private static bool ForeignKey(SqlConnection con)
		{
			// In sysobjects, type 'F' marks a foreign key constraint.
			return (int)Sql(con, "SELECT COUNT(*) FROM sysobjects WHERE name = 'FK_dbc_history_dbc_user' AND type = 'F'") == 1;
		}

		/// <summary>count records of user 1 dated days from now, in one statement (a cross join of five digit lists).</summary>
		private static void AddRecords(SqlConnection con, int count, int days)
		{
			string digits = "(VALUES (0),(1),(2),(3),(4),(5),(6),(7),(8),(9))";
			// The five cross-joined digit lists give 100000 rows numbered 0 to 99999 by a + 10b +
			// 100c + 1000d + 10000e. Keeping those below count gives exactly count rows; for count
			// 30001 that is numbers 0 to 30000. Each row gets user 1 and status 4.
			Sql(con, "INSERT INTO dbc_history (hi_us_id, hi_date, hi_status) SELECT 1, DATEADD(day, @p0, GETDATE()), 4 FROM "
				+ digits + " a(n) CROSS JOIN " + digits + " b(n) CROSS JOIN " + digits + " c(n) CROSS JOIN " + digits + " d(n) CROSS JOIN "
				+ digits + " e(n) WHERE a.n + 10 * b.n + 100 * c.n + 1000 * d.n + 10000 * e.n < @p1", days, count);
		}

		private static string[] Names(DataSet ds)
		{
			// Names are trimmed and sorted so fixed-width padding and row order don't matter.
			return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["us_name"].ToString().Trim()).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void ProgramWritesListsDeletesAndExportsHistory()
		{
			clsDBAccess db = new clsDBAccess();
			for (int to = 0; to < 2; to++)
				using (SqlConnection con = Open(to))
				{
					// Both databases hold the three seeded users, and the login user's name maps
					// to id 1.
					Assert.Equal(new[] { "佐藤", "山田", Environment.UserName }.OrderBy(n => n), db.GetUser(con).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["us_nm"]).OrderBy(n => n));
					int usid = db.GetUserID(Environment.UserName, con, null);
					Assert.Equal(1, usid);
					clsAdoHistory history = new clsAdoHistory(con);
					// Every call gets the same transaction; commands on a connection with an open
					// transaction must use it.
					SqlTransaction tran = con.BeginTransaction();
					Assert.True(history.Insert(usid, Status.Connect, tran));
					Assert.True(history.Insert(usid, Status.Entry, "見積書.txt", tran));
					// Local keeps 2 of the 3 inserts and the server 3. The other test shows the
					// five-argument Insert adds a row only when connected to the server, and
					// Delete here has no old rows to remove.
					Assert.True(history.Insert(usid, Status.Print, "見積書.txt", tran, to));
					Assert.True(history.Delete(tran, to));
					Assert.Equal(2 + to, history.Select(tran).Tables[0].Rows.Count);
					// CreateExport followed by DeleteExport leaves the export table that SelectEx
					// reads empty.
					Assert.True(history.CreateExport(tran));
					Assert.True(history.DeleteExport(tran));
					Assert.Empty(history.SelectEx(tran).Tables[0].Rows);
					tran.Commit();
					// Select(string) takes a WHERE clause and returns rows joined with the user
					// name as us_name.
					DataRow entry = history.Select("WHERE hi_status = 4").Tables[0].Rows[0];
					Assert.Equal(Environment.UserName + "|4|見積書.txt", entry["us_name"].ToString().Trim() + "|" + entry["hi_status"] + "|" + entry["hi_contents"].ToString().Trim());
					// Select(int) limits rows to one user; Select(0) below returns every user's
					// rows.
					Assert.Equal(2 + to, history.Select(usid).Tables[0].Rows.Count);
				}
			Assert.False(new clsAdoHistorySv().SvHistoryMaxOver());
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void ConnectionStringTakesTheLoginFromTheRegistry()
		{
			// Only Password is written, to show GetConnectionString(1) reads it from DBSettings.
			Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\MIVOLIX\i-Space\DBSettings").SetValue("Password", "pn-secret");
			Assert.Contains("password=\"pn-secret\"", new clsDBAccess().GetConnectionString(1));
		}

		[Fact]
		public void ConnectDropsTheForeignKeyThatRefusesUnknownUsers()
		{
			for (int to = 0; to < 2; to++)
				using (SqlConnection con = Open(to))
				{
					clsAdoHistory history = new clsAdoHistory(con);
					for (int form = 0; form < 2; form++)
					{
						// Each pass restores the constraint. User 1 is accepted while user 99 is
						// refused with a FOREIGN KEY message. A Connect insert in either overload
						// then drops the constraint, after which user 99 is accepted. That makes
						// two passes times two databases, four messages in all.
						Sql(con, AddForeignKey);
						Assert.True(history.Insert(1, Status.Entry, "見積書.txt", null));
						Assert.False(history.Insert(99, Status.Entry, null));
						Assert.True(ForeignKey(con));
						Assert.True(form == 0 ? history.Insert(1, Status.Connect, null) : history.Insert(1, Status.Connect, "", null));
						Assert.False(ForeignKey(con));
						Assert.True(history.Insert(99, Status.Entry, null));
					}
					// A Connect insert after the constraint is gone still succeeds.
					Assert.True(history.Insert(1, Status.Connect, null));
				}
			Assert.Equal(4, boxes.Texts.Count);
			Assert.All(boxes.Texts, t => Assert.Contains("FOREIGN KEY", t));
		}

		[Fact]
		public void SelectNamesTheUserOrTheIdOnceTheUserIsGone()
		{
			clsDBAccess db = new clsDBAccess();
			for (int to = 0; to < 2; to++)
				using (SqlConnection con = Open(to))
				{
					clsAdoHistory history = new clsAdoHistory(con);
					history.Insert(1, Status.Connect, null);
					history.Insert(2, Status.Entry, "見積書.txt", null);
					history.Insert(3, Status.Indicate, "見積書.txt", null);
					Assert.Equal(3, db.GetUserID("佐藤", con, null));
					// Once user 3 is deleted, GetUserID gives 0 for the name, and history rows of
					// that user show the id "3" where the name was.
					Sql(con, "DELETE FROM dbc_user WHERE us_id = @p0", 3);
					Assert.Equal(0, db.GetUserID("佐藤", con, null));
					Assert.Equal(new[] { "3" }, Names(history.Select(3)));
					Assert.Equal(new[] { "3", "山田", Environment.UserName }.OrderBy(n => n), Names(history.Select(0)));
					Assert.Equal(new[] { "3", "山田" }, Names(history.Select("WHERE hi_us_id > 1")));
					Assert.Equal(new[] { "3", "山田", Environment.UserName }.OrderBy(n => n), Names(history.Select((SqlTransaction)null)));
					history.CreateExport(null);
					history.DeleteExport(null);
					// Rows are copied straight into the export table so SelectEx can be checked
					// with both a known user and a missing one.
					Sql(con, "INSERT INTO dbc_history_export SELECT * FROM dbc_history WHERE hi_us_id > 1");
					Assert.Equal(new[] { "3", "山田" }, Names(history.SelectEx(null)));
					// A bad column gives null and a message naming it, once per database.
					Assert.Null(history.Select("WHERE no_such_column = 1"));
				}
			Assert.Equal(2, boxes.Texts.Count);
			Assert.All(boxes.Texts, t => Assert.Contains("no_such_column", t));
		}

		[Fact]
		public void OnlyTheLocalDeleteRemovesRecordsPastFiftyDaysAndOnlyTheServerTakesTheFifthInsert()
		{
			for (int to = 0; to < 2; to++)
				using (SqlConnection con = Open(to))
				{
					// One record each at 51, 50 and 49 days ago and one now.
					foreach (int days in new[] { -51, -50, -49, 0 })
						AddRecords(con, 1, days);
					clsAdoHistory history = new clsAdoHistory(con);
					// Local removes only the 51-day record, leaving 3, and none older than 1212
					// hours (50.5 days) remains; the server keeps all 4, including that record.
					Assert.True(history.Delete(null, to));
					Assert.Equal(new[] { 3, 4 }[to], Count(con));
					Assert.Equal(to == 0 ? 0 : 1, (int)Sql(con, "SELECT COUNT(*) FROM dbc_history WHERE hi_date < DATEADD(hour, -1212, GETDATE())"));
					// The five-argument Insert leaves the local count at 3 and raises the server's
					// from 4 to 5.
					Assert.True(history.Insert(1, Status.Print, "見積書.txt", null, to));
					Assert.Equal(new[] { 3, 5 }[to], Count(con));
				}
			Assert.Empty(boxes.Texts);
		}

		[Fact]
		public void SvHistoryMaxOverIsTrueOnlyPast30000ServerRecords()
		{
			// Local rows never count: 30001 of them still give false.
			using (SqlConnection local = Open(0))
				AddRecords(local, 30001, 0);
			Assert.False(new clsAdoHistorySv().SvHistoryMaxOver());
			using (SqlConnection server = Open(1))
			{
				AddRecords(server, 30000, 0);
				Assert.False(new clsAdoHistorySv().SvHistoryMaxOver());
				// 30000 server rows give false, and one more insert makes 30001 and true, so the
				// limit is more than 30000 server records.
				new clsAdoHistory(server).Insert(1, Status.Connect, null);
				Assert.Equal(30001, Count(server));
			}
			Assert.True(new clsAdoHistorySv().SvHistoryMaxOver());
		}
	}
}
