/*
 * For the local and then the server database, lists the users and looks up the current Windows
 * user's id. It plants a 60-day-old history record, then inserts, selects and deletes history
 * records and builds the export table inside one transaction. After committing, it selects again
 * outside the transaction. Finally it prints the server's record-count check.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PrideNia.History;

namespace PrideNia.Examples
{
	/// <summary>PrideNia.History: history records on the local (nConnectTo 0) and the server (1) database, the export table,
	/// the server's 30000-record check and clsDBAccess's connection strings and users.</summary>
	public static class HistoryExample
	{
		public static int Run(string[] args)
		{
			clsDBAccess db = new clsDBAccess();
			// to doubles as nConnectTo: 0 is the local database and 1 the server.
			for (int to = 0; to < 2; to++)
			{
				Console.WriteLine((to == 0 ? "Local" : "Server") + ": " + db.GetConnectionString(to));
				SqlConnection con = new SqlConnection(db.GetConnectionString(to));
				con.Open();
				foreach (DataRow user in db.GetUser(con).Tables[0].Rows)
					Console.WriteLine("  user " + user["us_id"] + " " + user["us_nm"]);
				int usid = db.GetUserID(Environment.UserName, con, null);
				Console.WriteLine("  GetUserID(" + Environment.UserName + "): " + usid);

				// A record left from 60 days ago, for Delete to remove on the local database.
				SqlCommand old = new SqlCommand("INSERT INTO dbc_history (hi_us_id, hi_date, hi_status) VALUES (@us, DATEADD(day, -60, GETDATE()), @st)", con);
				old.Parameters.AddWithValue("@us", usid);
				old.Parameters.AddWithValue("@st", (int)clsAdoHistory.Status.Close);
				old.ExecuteNonQuery();

				clsAdoHistory history = new clsAdoHistory(con);
				// Calls made inside the transaction are given tran so that they join it.
				// Select(usid) and Select(string) run only after Commit.
				SqlTransaction tran = con.BeginTransaction();
				Console.WriteLine("  Insert Connect: " + history.Insert(usid, clsAdoHistory.Status.Connect, tran));
				Console.WriteLine("  Insert Entry 見積書.txt: " + history.Insert(usid, clsAdoHistory.Status.Entry, "見積書.txt", tran));
				// The last argument picks the database as nConnectTo does, matching the loop's
				// current connection.
				Console.WriteLine("  Insert Print 見積書.txt, nConnectTo " + to + ": " + history.Insert(usid, clsAdoHistory.Status.Print, "見積書.txt", tran, to));
				Print("Select(transaction)", history.Select(tran));
				Console.WriteLine("  Delete, nConnectTo " + to + ": " + history.Delete(tran, to));
				Print("Select(transaction) after Delete", history.Select(tran));
				Console.WriteLine("  CreateExport: " + history.CreateExport(tran) + ", DeleteExport: " + history.DeleteExport(tran));
				Print("SelectEx", history.SelectEx(tran));
				tran.Commit();
				Print("Select(" + usid + ")", history.Select(usid));
				Print("Select(WHERE hi_status = 4)", history.Select("WHERE hi_status = 4"));
				con.Close();
			}
			Console.WriteLine("SvHistoryMaxOver: " + new clsAdoHistorySv().SvHistoryMaxOver());
			return 0;
		}

		/// <summary>
		/// Prints a count and one line per row of the first table. It trims us_name and hi_contents
		/// and shows hi_status by its clsAdoHistory.Status name, so a row with status Print shows
		/// "Print".
		/// </summary>
		private static void Print(string title, DataSet ds)
		{
			DataTable table = ds.Tables[0];
			Console.WriteLine("  " + title + ": " + table.Rows.Count + " record(s)");
			foreach (DataRow row in table.Rows)
				Console.WriteLine("    " + row["us_name"].ToString().Trim() + " " + ((DateTime)row["hi_date"]).ToString("yyyy-MM-dd HH:mm:ss")
					+ " " + (clsAdoHistory.Status)row["hi_status"] + " " + row["hi_contents"].ToString().Trim());
		}
	}
}
