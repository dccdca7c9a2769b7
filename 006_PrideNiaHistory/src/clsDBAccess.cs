/*
 * Builds SQL Server connection strings from registry settings and offers two lookups on dbc_user.
 * The constructor reads the database name and SQL login credentials under HKEY_LOCAL_MACHINE, then
 * the server machine and instance under HKEY_CURRENT_USER. GetConnectionString formats these
 * either for the configured server (target 1) or for the local machine. The lookups use a
 * connection the caller supplies and opens.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.Win32;

/// 【履歴ﾗｲﾌﾞﾗﾘ】
namespace PrideNia.History
{
	/// <summary>
	/// 【共通:DB接続ｸﾗｽ】
	/// </summary>
	public class clsDBAccess
	{
		/// <summary>
		/// The same key path is read under both LocalMachine and CurrentUser.
		/// </summary>
		private const string REGKEY_DBSETTINGS = @"Software\MIVOLIX\i-Space\DBSettings";
		private const string ODC_CONNECTIONSTRING1 = "data source = ";
		private const string ODC_CONNECTIONSTRING2 = ";initial catalog = ";
		private const string ODC_CONNECTIONSTRING3 = ";integrated security=SSPI;persist security info=False;workstation id=";
		private const string ODC_CONNECTIONSTRING4 = ";packet size=4096";

		private string m_szMachine;
		private string m_szDB;
		private string m_szInstance;

		private string m_szUser;
		private string m_szPassword;

		public clsDBAccess()
		{
			// This read has no try, so a failure here leaves the constructor by exception, while
			// the CurrentUser read below falls back to empty values.
			RegistryKey wKey = Registry.LocalMachine.OpenSubKey(REGKEY_DBSETTINGS);
			m_szDB = (string)wKey.GetValue("DB", "PRIDENIA");
			m_szUser = (string)wKey.GetValue("User", "");
			m_szPassword = (string)wKey.GetValue("Password", "");
			wKey.Close();
			// The "DB" default only covers a missing value, so this triggers when the value exists
			// but is empty. Application.Exit returns, so the constructor goes on with the
			// remaining reads.
			if (m_szDB.Length == 0)
			{
				string wstr = "レジストリ「DB」が取得できませんでした。";
				MessageBox.Show(wstr, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				Application.Exit();
			}
			try
			{
				wKey = Registry.CurrentUser.OpenSubKey(REGKEY_DBSETTINGS);
				m_szMachine = (string)wKey.GetValue("Machine", "");
				m_szInstance = (string)wKey.GetValue("SQLInstance", "");
				wKey.Close();
			}
			catch
			{
				m_szMachine = "";
				m_szInstance = "";
			}
		}

		public string GetConnectionString(int nConnectTo)
		{
			string szRet;
			if (nConnectTo == 1)
			{
				// Without an instance the data source is the bare machine name, e.g. SV01; with
				// instance INST it becomes "SV01\INST".
				if (m_szInstance.Length == 0)
				{
					szRet = string.Format(
						"pooling=false;workstation id={0};packet size=4096;user id={1};data source={2};persist security info=True;initial catalog={3};password=\"{4}\"",
						m_szMachine, m_szUser, m_szMachine, m_szDB, m_szPassword);
				}
				else
				{
					szRet = string.Format(
						"pooling=false;workstation id={0};packet size=4096;user id={1};data source=\"{2}\\{3}\";persist security info=True;initial catalog={4};password=\"{5}\"",
						m_szMachine, m_szUser, m_szMachine, m_szInstance, m_szDB, m_szPassword);
				}
			}
			else
			{
				// Any target other than 1 uses this computer's name with a fixed instance name,
				// ignoring the registry's machine and instance.
				szRet = string.Format(
					"pooling=false;workstation id={0};packet size=4096;user id={1};data source=\"{2}\\{3}\";persist security info=True;initial catalog={4};password=\"{5}\"",
							Environment.MachineName, m_szUser, Environment.MachineName, "MIVOLIX", m_szDB, m_szPassword);
			}
			return szRet;
		}

		public DataSet GetUser(SqlConnection sqlCon)
		{
			SqlDataAdapter sd = new SqlDataAdapter();
			DataSet wDs = new DataSet();
			string wSql = "select us_id, rtrim(us_name) as us_nm from dbc_user order by us_name";
			SqlCommand wSqlCmd = new SqlCommand(wSql, sqlCon);
			sd.SelectCommand = wSqlCmd;
			sd.Fill(wDs, "dbc_user");
			return wDs;
		}

		public int GetUserID(string szUser, SqlConnection sqlCon, SqlTransaction tran)
		{
			// Only users with us_flag = 1 are matched.
			string wSql = "select us_id from dbc_user where us_name = @us_name and us_flag = 1";
			SqlCommand wSqlCmd = new SqlCommand(wSql, sqlCon);
			if (tran != null)
			{
				wSqlCmd.Transaction = tran;
			}
			wSqlCmd.Parameters.Add("@us_name", SqlDbType.Char);
			wSqlCmd.Parameters[0].Value = szUser;
			try
			{
				var ret = wSqlCmd.ExecuteScalar();
				if (DBNull.Value.Equals(ret))
				{
					return 0;
				}
				else
				{
					// The query runs a second time here. With no matching row, ExecuteScalar gives
					// null, which Convert.ToInt32 turns into 0.
					return Convert.ToInt32(wSqlCmd.ExecuteScalar());
				}
			}
			catch (SqlException e)
			{
				string wErrMsg = string.Format("内部エラーが発生しました。\nGetUserID({0})", e.Message);
				MessageBox.Show(wErrMsg, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				// Application.Exit returns, so control still falls through to return 0.
				Application.Exit();
			}
			return 0;
		}

	}
}
