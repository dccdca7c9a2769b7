/*
 * Records, reads and trims a user activity log kept in the SQL Server table dbc_history, and
 * manages a side table, dbc_history_export, whose rows are read for export. Every method builds
 * its SQL text and binds it to the one connection given to the constructor, and most attach a
 * transaction the caller supplies, so the caller opens the connection and decides whether to
 * commit or roll back. Errors are shown to the user in a message box and reported as false, null
 * or an empty DataSet rather than thrown, although some Select overloads let non-SQL exceptions
 * through. After writing a Connect record, the first two Insert overloads also drop the foreign
 * key from history rows to dbc_user if it exists. Delete keeps only the last KEEPDAYS days of
 * rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace PrideNia.History
{
	/// <summary>
	/// 【履歴:履歴処理用 ADOクラス】
	/// </summary>
	public class clsAdoHistory
	{
		/// <summary>
		/// Retention window for Delete: rows dated before today minus this many days are removed.
		/// </summary>
		private const int KEEPDAYS = 50;	//保存日数[日]


		/// <summary>
		/// The single connection every command uses; nothing here opens or closes it, so it must
		/// already be open where a transaction is begun or attached.
		/// </summary>
		private SqlConnection m_sqlCon;		//DB接続クラス
		/// <summary>
		/// Set from KEEPDAYS in the constructor and read only by Delete.
		/// </summary>
		private int m_keepdays;				//保存日数

		/// <summary>
		/// Written to hi_status as the integer value (the parameter is typed Int), so renumbering a
		/// member changes the meaning of rows already stored.
		/// </summary>
		public enum Status
		{
			Connect = 0,			/* 接続 */
			Close = 1,				/* 切断 */
			Delete = 2,				/* 削除 */
			Dispose = 3,			/* 破棄 */
			Entry = 4,				/* 新規登録 */
			EditStart = 5,			/* 編集開始 */
			EditEnd = 6,			/* 編集終了 */
			EditCancel = 7,			/* 編集中止 */
			Extract = 8,			/* 絞込み */
			Inspect = 9,			/* 照合 */
			Mail = 10,				/* メール */
			Indicate = 11,			/* 表示 */
			Print = 12,				/* 印刷 */
			Export = 13,			/* ダウンロード */
		}

		#region プロパティ処理
		#endregion

		#region 関数処理
		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		/// <param name="sqlCon">接続クラス</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
		public clsAdoHistory(SqlConnection sqlCon)
		{
			// Only the reference is kept; the caller still owns the connection's lifetime.
			m_sqlCon = sqlCon;
			m_keepdays = KEEPDAYS;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Insert関数】
		/// </summary>
		/// <param name="usid">usid</param>
		/// <param name="status">status</param>
		/// <param name="sqlTran">トランザクション</param>
		/// <returns>成功/失敗</returns>
		public bool Insert(int usid, Status status, SqlTransaction sqlTran)
		{
			string wSql = "";
			/************************************************/
			/* INSERT INTO dbc_history.hi_us_id             */
			/* hi_date dbc_history.hi_date                  */
			/* hi_status dbc_history.hi_status              */
			/************************************************/
			wSql = "INSERT INTO dbc_history ";
			wSql += "(hi_us_id, hi_date, hi_status) ";
			wSql += "VALUES ";
			// GETDATE() stamps the row with the server clock, not the client's.
			wSql += "(@usid, GETDATE(), @status)";
			SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
			wCommand.Parameters.Add("@usid", System.Data.SqlDbType.Int);
			wCommand.Parameters["@usid"].Value = usid;
			wCommand.Parameters.Add("@status", System.Data.SqlDbType.Int);
			// The enum goes into an Int parameter, so it is stored as its number; Status.Print,
			// for example, is stored as 12.
			wCommand.Parameters["@status"].Value = status;
			// When the connection has a pending local transaction, SqlClient requires each command
			// to carry it; this also makes the insert commit or roll back together with the
			// caller's other work.
			wCommand.Transaction = sqlTran;
			try
			{
				wCommand.ExecuteNonQuery();
			}
			catch (System.Threading.ThreadAbortException)
			{
				/* 処理なし */
			}
			catch (Exception e)
			{
				// Returning here skips the constraint step, so a failed Connect insert leaves the
				// foreign key in place.
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			// Only a Connect record triggers the drop, and it runs after the insert, so that
			// insert is still checked against dbc_user if the key exists.
			if (status.Equals(Status.Connect) == true)//log in後の最初の履歴で外部キーを解除
			{
				// The sysobjects check (type 'F' is a foreign key) turns the drop into a no-op
				// once the key is gone, so later Connect records don't fail on it.
				wSql = "IF EXISTS ( SELECT * FROM sysobjects WHERE name = 'FK_dbc_history_dbc_user' AND type = 'F') ";
				wSql += "ALTER TABLE dbc_history DROP CONSTRAINT FK_dbc_history_dbc_user ";
				SqlCommand wCommand1 = new SqlCommand(wSql, m_sqlCon);
				// Runs in the caller's transaction, so a rollback by the caller also restores the
				// constraint.
				wCommand1.Transaction = sqlTran;
				try
				{
					// Any error from the drop is ignored, and the method still returns true; the
					// result reflects only the insert.
					wCommand1.ExecuteNonQuery();
				}
				catch (System.Threading.ThreadAbortException)
				{
					// 処理なし
				}
				catch (Exception)
				{
					// 処理なし
				}
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Insert関数】
		/// </summary>
		/// <param name="usid">usid</param>
		/// <param name="status">status</param>
		/// <param name="contents">contents</param>
		/// <param name="sqlTran">トランザクション</param>
		/// <returns>成功/失敗</returns>
		public bool Insert(int usid, Status status, string contents, SqlTransaction sqlTran)
		{
			// Same flow as the three-argument Insert, with contents also stored in hi_contents,
			// including the constraint drop after a Connect record.
			string wSql = "";
			/****************************************************/
			/* INSERT INTO dbc_history.hi_us_id                 */
			/* hi_date dbc_history.hi_date                      */
			/* hi_status dbc_history.hi_status                  */
			/* hi_contents dbc_history.hi_contents              */
			/****************************************************/
			wSql = "INSERT INTO dbc_history ";
			wSql += "(hi_us_id, hi_date, hi_status, hi_contents) ";
			wSql += "VALUES ";
			wSql += "(@usid, GETDATE(), @status, @contents)";
			SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
			wCommand.Parameters.Add("@usid", System.Data.SqlDbType.Int);
			wCommand.Parameters["@usid"].Value = usid;
			wCommand.Parameters.Add("@status", System.Data.SqlDbType.Int);
			wCommand.Parameters["@status"].Value = status;
			// No size is given, so SqlClient takes the size from the value; a null string sends no
			// value for @contents, which makes the command fail and the method return false.
			wCommand.Parameters.Add("@contents", System.Data.SqlDbType.NVarChar);
			wCommand.Parameters["@contents"].Value = contents;
			wCommand.Transaction = sqlTran;
			try
			{
				wCommand.ExecuteNonQuery();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}

			if (status.Equals(Status.Connect) == true)//log in後の最初の履歴で外部キーを解除
			{
				wSql = "IF EXISTS ( SELECT * FROM sysobjects WHERE name = 'FK_dbc_history_dbc_user' AND type = 'F') ";
				wSql += "ALTER TABLE dbc_history DROP CONSTRAINT FK_dbc_history_dbc_user ";
				SqlCommand wCommand1 = new SqlCommand(wSql, m_sqlCon);
				wCommand1.Transaction = sqlTran;
				try
				{
					wCommand1.ExecuteNonQuery();
				}
				catch (System.Threading.ThreadAbortException)
				{
					// 処理なし
				}
				catch (Exception)
				{
					// 処理なし
				}
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Insert関数】
		/// </summary>
		/// <param name="usid">usid</param>
		/// <param name="status">status</param>
		/// <param name="contents">contents</param>
		/// <param name="sqlTran">トランザクション</param>
		/// <param name="nConnectTo">書込先</param>
		/// <returns>成功/失敗</returns>
		public bool Insert(int usid, Status status, string contents, SqlTransaction sqlTran, int nConnectTo)
		{
			// Writes only when nConnectTo is 1; any other value skips the insert and still returns
			// true, so callers can't tell skipped from written. This overload never drops the
			// foreign key, even for Connect.
			if (nConnectTo == 1)
			{
				string wSql = "";
				/****************************************************/
				/* INSERT INTO dbc_history.hi_us_id                 */
				/* hi_date dbc_history.hi_date                      */
				/* hi_status dbc_history.hi_status                  */
				/* hi_contents dbc_history.hi_contents              */
				/****************************************************/
				wSql = "INSERT INTO dbc_history ";
				wSql += "(hi_us_id, hi_date, hi_status, hi_contents) ";
				wSql += "VALUES ";
				wSql += "(@usid, GETDATE(), @status, @contents)";
				SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
				wCommand.Parameters.Add("@usid", System.Data.SqlDbType.Int);
				wCommand.Parameters["@usid"].Value = usid;
				wCommand.Parameters.Add("@status", System.Data.SqlDbType.Int);
				wCommand.Parameters["@status"].Value = status;
				wCommand.Parameters.Add("@contents", System.Data.SqlDbType.NVarChar);
				wCommand.Parameters["@contents"].Value = contents;
				wCommand.Transaction = sqlTran;
				try
				{
					wCommand.ExecuteNonQuery();
				}
				catch (System.Threading.ThreadAbortException)
				{
					// 処理なし
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Delete関数】
		/// </summary>
		/// <param name="sqlTran">トランザクション</param>
		/// <param name="nConnectTo">削除先</param>
		/// <returns>成功/失敗</returns>
		public bool Delete(SqlTransaction sqlTran, int nConnectTo)
		{
			// Any nConnectTo other than 0 deletes nothing and returns true.
			if (nConnectTo == 0)//DataGateway
			{
				string wSql = "";
				/************************************************/
				/* DELETE FROM dbc_history *ALL*                */
				/* WHERE hi_date < 現在日付-50日            */
				/* 					*/
				/************************************************/
				wSql = "DELETE FROM dbc_history WHERE ";
				// Style 112 renders dates as yyyymmdd, so both sides compare as equal-width digit
				// strings by calendar day, ignoring time. For a run on day D with 50 days kept, a
				// row from D-50 at 23:59 stays, and one from D-51 is deleted.
				wSql += "CONVERT(char, hi_date, 112) < CONVERT(char, DATEADD(Day, @days, GETDATE()), 112) ";
				SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
				int wDays = 0;
				// Negated so that DATEADD moves back in time: 50 becomes -50.
				wDays = -1 * m_keepdays;
				wCommand.Parameters.Add("@days", System.Data.SqlDbType.Int);
				wCommand.Parameters["@days"].Value = wDays;
				wCommand.Transaction = sqlTran;
				try
				{
					wCommand.ExecuteNonQuery();
				}
				catch (System.Threading.ThreadAbortException)
				{
					// 処理なし
				}
				catch (Exception e)
				{
					MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:SELECT関数】
		/// </summary>
		/// <param name="usid">usid</param>
		/// <returns>成功/失敗</returns>
		public DataSet Select(int usid)
		{
			SqlDataAdapter sad = new SqlDataAdapter();
			DataSet ds = new DataSet();

			string sql = "";
			/************************************************/
			/* SELECT dbc_user.us_name, hi_date, hi_status	*/
			/*  FROM dbc_history, dbc_user			*/
			/* WHERE hi_us_id = us_id				*/
			/*   AND hi_us_id = usid」など			*/
			/* ORDER BY hi_date DESC				*/
			/************************************************/
			sql = "SELECT ISNULL(us_name,hi_us_id) AS us_name, hi_date, hi_status, hi_contents ";
			sql += "FROM dbc_history LEFT JOIN dbc_user ON hi_us_id = us_id ";
			// usid 0 means every user, so no WHERE clause is added.
			if (usid != 0)
			{	//ユーザIDが0(ユーザ指定なし)でない場合…
				// usid is an int, so the appended text is only digits and an optional sign.
				sql += "WHERE hi_us_id = " + (usid);
			}
			sql += " ORDER BY hi_date DESC";

			SqlCommand mCommand = new SqlCommand(sql, m_sqlCon);
			try
			{
				// Begins its own transaction on m_sqlCon, so the connection must be open with no
				// transaction pending; it is committed after Fill succeeds.
				mCommand.Transaction = m_sqlCon.BeginTransaction();
				sad.SelectCommand = mCommand;
				sad.Fill(ds, "history");
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (SqlException e)
			{
				// Only SqlException is caught here: it rolls back and returns the empty or partly
				// filled DataSet, never null. Other exceptions, such as from BeginTransaction,
				// reach the caller.
				if (mCommand.Transaction != null)
					mCommand.Transaction.Rollback();
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return ds;
			}
			mCommand.Transaction.Commit();
			return ds;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:SELECT関数】
		/// </summary>
		/// <param name="wstring">Where文字列</param>
		/// <returns>成功/失敗</returns>
		public DataSet Select(String wstring)
		{
			SqlDataAdapter sad = new SqlDataAdapter();
			DataSet ds = new DataSet();

			string sql = "";
			/************************************************/
			/* SELECT dbc_user.us_name, hi_date, hi_status	*/
			/*  FROM dbc_history, dbc_user			*/
			/* WHERE hi_us_id = us_id				*/
			/*   AND hi_us_id = usid」など			*/
			/* ORDER BY hi_date DESC				*/
			/************************************************/
			sql = "SELECT ISNULL(us_name,hi_us_id) AS us_name, hi_date, hi_status, hi_contents ";
			sql += "FROM dbc_history LEFT JOIN dbc_user ON hi_us_id = us_id ";
			// wstring is inserted verbatim between the join and ORDER BY, so it must be empty or a
			// complete clause starting with WHERE, e.g. "WHERE hi_status = 12".
			sql += wstring;
			sql += " ORDER BY hi_date DESC";

			// No transaction is attached, so this overload fits a connection with no local
			// transaction pending.
			SqlCommand mCommand = new SqlCommand(sql, m_sqlCon);
			try
			{
				sad.SelectCommand = mCommand;
				sad.Fill(ds, "history");
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (SqlException e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				// Unlike Select(int), returns null on SqlException, so callers must check for
				// null; other exceptions propagate.
				return null;
			}
			return ds;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:SELECT関数】
		/// </summary>
		/// <param name="SqlTran">transaction</param>
		/// <returns>成功/失敗</returns>
		public DataSet Select(SqlTransaction SqlTran)
		{
			// Reads every history row, newest first, inside the caller's transaction; any
			// exception gives null.
			SqlDataAdapter sad = new SqlDataAdapter();
			DataSet ds = new DataSet();

			string sql = "";
			/************************************************/
			/* SELECT dbc_user.us_name, hi_date, hi_status	*/
			/*  FROM dbc_history, dbc_user			*/
			/* WHERE hi_us_id = us_id				*/
			/*   AND hi_us_id = usid」など			*/
			/* ORDER BY hi_date DESC				*/
			/************************************************/
			sql = "SELECT ISNULL(us_name,hi_us_id) AS us_name, hi_date, hi_status, hi_contents ";
			sql += "FROM dbc_history LEFT JOIN dbc_user ON hi_us_id = us_id ";
			sql += "ORDER BY hi_date DESC";

			SqlCommand mCommand = new SqlCommand(sql, m_sqlCon);
			try
			{
				mCommand.Transaction = SqlTran;
				sad.SelectCommand = mCommand;
				sad.Fill(ds, "history");
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return null;
			}

			return ds;
		}



		/// <summary>
		/// 【履歴ｸﾗｽ:Create Export】
		/// </summary>
		/// <param name="SqlTran">transaction</param>
		/// <returns>成功/失敗</returns>
		public bool CreateExport(SqlTransaction SqlTran)
		{
			// LOCK_TIMEOUT 0 makes any lock wait fail at once with an error, which ends in the
			// message box and false. The setting stays on the session, so later commands on this
			// connection inherit it.
			string wSql = "SET LOCK_TIMEOUT 0 ";
			// Creates the table only when it is missing. Its hi_contents is fixed-length
			// nchar(152), so shorter stored text comes back padded with spaces.
			wSql += "IF NOT EXISTS ( SELECT * FROM sysobjects WHERE name = 'dbc_history_export' AND type = 'U') ";
			wSql += "CREATE TABLE dbc_history_export ";
			wSql += "(hi_us_id int,";
			wSql += " hi_date datetime,";
			wSql += " hi_status int,";
			wSql += " hi_contents nchar(152) NULL)";
			SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
			wCommand.Transaction = SqlTran;

			try
			{
				wCommand.ExecuteNonQuery();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Export Delete】
		/// </summary>
		/// <param name="SqlTran">transaction</param>
		/// <returns>成功/失敗</returns>
		public bool DeleteExport(SqlTransaction SqlTran)
		{
			string wSql = "SET LOCK_TIMEOUT 0 ";
			// Removes all rows but keeps the table, so CreateExport need not run again.
			wSql += "DELETE FROM dbc_history_export ";
			SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
			wCommand.Transaction = SqlTran;

			try
			{
				wCommand.ExecuteNonQuery();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:Export SELECT関数】
		/// </summary>
		/// <param name="SqlTran">transaction</param>
		/// <returns>成功/失敗</returns>
		public DataSet SelectEx(SqlTransaction SqlTran)
		{
			SqlDataAdapter sad = new SqlDataAdapter();
			DataSet ds = new DataSet();

			string sql = "";
			/************************************************/
			/* SELECT dbc_user.us_name, hi_date, hi_status	*/
			/*  FROM dbc_history_export, dbc_user		*/
			/* WHERE hi_us_id = us_id				*/
			/* ORDER BY hi_date DESC				*/
			/************************************************/
			sql = "SELECT ISNULL(us_name,hi_us_id) AS us_name, hi_date, hi_status, hi_contents ";
			// TABLOCK with HOLDLOCK takes a shared lock on the whole export table and holds it
			// until the caller's transaction ends, so writers to it wait, or fail at once under
			// lock timeout 0. Rows fill the DataSet table "historyEx".
			sql += "FROM dbc_history_export WITH (TABLOCK,HOLDLOCK) LEFT JOIN dbc_user ON hi_us_id = us_id ";
			sql += "ORDER BY hi_date DESC";

			SqlCommand mCommand = new SqlCommand(sql, m_sqlCon);
			try
			{
				mCommand.Transaction = SqlTran;
				sad.SelectCommand = mCommand;
				sad.Fill(ds, "historyEx");
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return null;
			}

			return ds;
		}

		/// <summary>
		/// 【履歴ｸﾗｽ:テーブル リネーム】
		/// </summary>
		/// <param name="TableName">source</param>
		/// <param name="NewTableName">dest</param>
		/// <param name="SqlTran">transaction</param>
		/// <returns>成功/失敗</returns>
		public bool Rename(String TableName, String NewTableName, SqlTransaction SqlTran)
		{
			string mObj = "object";
			string wSql = "";
			// sp_rename with object type 'object' renames a table; both names go in as parameters,
			// e.g. Rename("a", "b", tran) renames table a to b in the caller's transaction.
			wSql = "EXEC sp_rename @tablename, @newtablename, @object ";
			SqlCommand wCommand = new SqlCommand(wSql, m_sqlCon);
			wCommand.Parameters.Add("@tablename", System.Data.SqlDbType.NVarChar);
			wCommand.Parameters["@tablename"].Value = TableName;
			wCommand.Parameters.Add("@newtablename", System.Data.SqlDbType.NVarChar);
			wCommand.Parameters["@newtablename"].Value = NewTableName;
			wCommand.Parameters.Add("@object", System.Data.SqlDbType.VarChar);
			wCommand.Parameters["@object"].Value = mObj;
			wCommand.Transaction = SqlTran;

			try
			{
				wCommand.ExecuteNonQuery();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return false;
			}
			return true;
		}
		#endregion
	}

}
