/*
 * Checks whether the server's dbc_history table holds more than 30000 rows, using a connection of
 * its own built from clsDBAccess target 1. SvHistoryMaxOver opens that connection, counts the rows
 * inside a short transaction it begins and commits, and closes the connection again. Any failure
 * along the way answers false, the same as "not over".
 */
using System;
using System.Data.SqlClient;

namespace PrideNia.History
{
	/// <summary>
	/// 【履歴:履歴処理用 ADOクラス 出力：サーバー】
	/// </summary>
	public class clsAdoHistorySv
	{
		private SqlConnection m_sqlCon;		//DB接続クラス

		#region 関数処理

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public clsAdoHistorySv()
		{
			this.m_sqlCon = new SqlConnection();
			clsDBAccess clsdbaccess = new clsDBAccess();
			// Target 1 builds the connection string from the registry's machine and instance
			// settings.
			m_sqlCon.ConnectionString = clsdbaccess.GetConnectionString(1);
		}

		/// <summary>
		/// サーバー側の履歴件数オーバーチェック
		/// </summary>
		/// <returns>True：30000件オーバー、　False：30000件未満</returns>
		public bool SvHistoryMaxOver()
		{
			try
			{
				m_sqlCon.Open();
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception)
			{
				return false;
			}
			int iMax = 0;

			string sql = "";
			sql = "SELECT COUNT(*) FROM dbc_history ";

			SqlCommand mCommand = new SqlCommand(sql, m_sqlCon);
			try
			{
				mCommand.Transaction = m_sqlCon.BeginTransaction();
				iMax = Convert.ToInt32(mCommand.ExecuteScalar());
			}
			catch (System.Threading.ThreadAbortException)
			{
				// 処理なし
			}
			catch (Exception)
			{
				if (mCommand.Transaction != null)
					mCommand.Transaction.Rollback();
				m_sqlCon.Close();
				return false;
			}
			mCommand.Transaction.Commit();
			m_sqlCon.Close();
			// Strictly greater, so exactly 30000 rows returns false.
			if (iMax > 30000)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion
	}

}
