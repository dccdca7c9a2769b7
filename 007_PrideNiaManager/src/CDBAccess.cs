/*
 * Reads the database name, login, server and instance from the registry at construction, builds
 * SQL Server connection strings from them, and runs parameterized lookups against the space,
 * master, task, user, application and document tables. A caller must build a connection from
 * GetConnectionString, open it and hand it in through Connection before calling any query method,
 * because every command is created on that shared m_sqlCon. Methods that take a SqlTransaction
 * enlist their command in it, so they can run inside a caller's transaction on the same
 * connection. Scalar and reader lookups return 0, -1 or an empty string when no row matches.
 * DataSet fills catch errors with a warning box and return whatever was filled; two of them let
 * thread aborts pass.
 */
using System;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace PrideNia.Manager
{
	public class CDBAccess
	{
		/// <summary>
		/// The constructor opens this same subkey path under both HKLM and HKCU.
		/// </summary>
		private const string REGKEY_DBSETTINGS = "Software\\MIVOLIX\\i-Space\\DBSettings";
		private const string ODC_CONNECTIONSTRING1 = "data source = ";
		private const string ODC_CONNECTIONSTRING2 = ";initial catalog = ";
		private const string ODC_CONNECTIONSTRING3 = ";integrated security=SSPI;persist security info=False;workstation id=";
		private const string ODC_CONNECTIONSTRING4 = ";packet size=4096";
		/// <summary>
		/// Stays null until Connection is set. Every query method builds its command on it.
		/// </summary>
		private SqlConnection m_sqlCon;
		/// <summary>
		/// Empty when the HKCU key or value is missing, which leaves GetConnectionString(1) with an
		/// empty data source.
		/// </summary>
		private string m_szMachine;
		private string m_szDB;
		private string m_szInstance;
		private string m_szUser;
		private string m_szPassword;

		/// <summary>
		/// The DB name and the login come from HKLM, with "PRIDENIA" as the DB default when the value is absent.
		/// The HKLM key itself must exist. Machine and instance come from HKCU. A missing HKCU key
		/// is caught, and both fall back to empty.
		/// </summary>
		public CDBAccess()
		{
			RegistryKey objReg = Registry.LocalMachine.OpenSubKey(REGKEY_DBSETTINGS);
			// GetValue's default applies only when the value is absent. A value that is present
			// but empty yields an empty string, which the length check below catches.
			m_szDB = (string)objReg.GetValue("DB", "PRIDENIA");
			m_szUser = (string)objReg.GetValue("User", "");
			m_szPassword = (string)objReg.GetValue("Password", "");
			objReg.Close();
			// PRIDENIAという名称のDBではなくレジストリからのDB名を使用するように変更する。
			if ( m_szDB.Length == 0 )
			{
				string szErr = "レジストリ「DB」が取得できませんでした。";
				MessageBox.Show(szErr, "MIVOLIX エラー", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				// Application.Exit only asks the message loops to close and then returns, so
				// construction carries on past this block.
				Application.Exit();
			}

			try
			{
				// OpenSubKey returns null when the key is missing. GetValue on null then throws,
				// and the catch turns that into empty machine and instance values.
				objReg = Registry.CurrentUser.OpenSubKey(REGKEY_DBSETTINGS);
				m_szMachine = (string) objReg.GetValue("Machine", "");
				m_szInstance = (string) objReg.GetValue("SQLInstance", "");
				objReg.Close();
			}
			catch
			{
				m_szMachine = "";
				m_szInstance = "";
			}
		}

		/// <summary>
		/// Returns the highest mg_accs among the user's groups on this master within the space,
		/// e.g. groups holding 1 and 3 give 3. MAX over no matching rows still yields one row
		/// holding NULL, and ExecuteScalar returns that as DBNull, which maps to 0.
		/// </summary>
		public int GetMasterAccess(int nSp_id, int nUserID, int nMasterID, SqlTransaction tran)
		{
			string szSql = 	"select max(mg_accs) from dbc_master_group, dbc_master " +
							"where master_sp_id = @master_sp_id and master_id = @master_id " +
							"and master_id = mg_master_id " +
							" and mg_gp_id in (select ug_gp_id from dbc_user_group where ug_us_id = @ug_us_id)";//グループ変更

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@master_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@master_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@ug_us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSp_id;
			cmd.Parameters[1].Value = nMasterID;
			cmd.Parameters[2].Value = nUserID;
			object comresult = cmd.ExecuteScalar();
			if (System.DBNull.Value.Equals(comresult))
			{
				return 0;
			}
			else
			{
				return(System.Convert.ToInt32(cmd.ExecuteScalar()));
			}
		}

		public SqlConnection Connection
		{
			set
			{
				m_sqlCon = value;
			}
		}

		/// <summary>
		/// accs is pasted into the SQL text as is, so it must be a whole comparison such as "&gt;=
		/// 2"; the user ID stays a parameter. The result holds each space for which at least one of
		/// the user's groups has a matching sg_accs, ordered by trimmed name.
		/// </summary>
		public System.Data.DataSet GetSpaceByUserID(int nUserID, string accs)
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();
			//グループ対応・・・自分のグループに属する先のみ
			string szSql = 
				"select sp_id, sp_name, sp_localpath, sp_sharename from dbc_space where" + 
				" sp_id in (select distinct sg_sp_id from dbc_space_group where" +
				" sg_accs {0} and" + 
				" sg_gp_id in (select ug_gp_id from dbc_user_group where ug_us_id = @ug_us_id))" + 
				" order by rtrim(sp_name) ";
			szSql = String.Format(szSql, accs);
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@ug_us_id", System.Data.SqlDbType.Int);
			ada.SelectCommand = cmd;
			cmd.Parameters[0].Value = nUserID;

			try
			{
				// After a failure the warning is shown and the returned DataSet may lack the
				// dbc_space table.
				ada.Fill(ds, "dbc_space");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		/// <summary>
		/// Returns an empty string when no master has the ID. The reader holds the shared
		/// connection until Close.
		/// </summary>
		public string GetMasterName(int nMasterID)
		{
			string szMasterName = "";

			string szSql = 
				"select master_name from dbc_master where master_id = @master_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@master_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nMasterID;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				szMasterName = dr["master_name"].ToString();
			}
			dr.Close();
			return szMasterName;
		}

		/// <summary>
		/// Finds masters in the space whose am_fax ends with the number stripped of hyphens (LIKE
		/// '%' + digits), e.g. "03-1234-5678" searches for am_fax ending in "0312345678". A match
		/// is returned only when the user's access on it is 2 or more. Otherwise, or when nothing
		/// matches, the space's 未設定 master is tried under the same threshold, and 0 results if that
		/// fails too.
		/// </summary>
		internal int GetMasterIDByFaxNumber(string szFaxNumber, int nSpaceID, int nUserID)
		{
			int nRet = 0;

			string szSql = 
				"select master_id, master_cd, master_name from dbc_master, dbc_attribute_master where " +
				"master_sp_id = @master_sp_id and master_id = am_master_id " +
				"and am_fax like '%' + @am_fax";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@master_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@am_fax", System.Data.SqlDbType.NVarChar);
			cmd.Parameters[0].Value = nSpaceID;
			cmd.Parameters[1].Value = CutFaxNumberHyphen(szFaxNumber);
			SqlDataReader dr = cmd.ExecuteReader();
			int nCount = 0;
			while (dr.Read())
			{
				nCount++;
				// When several masters match, nRet keeps the first row's ID and reading stops at
				// the second row.
				if (nCount == 2)
				{
					break;
				}
				else
				{
					nRet = System.Convert.ToInt32(dr["master_id"].ToString());
				}
			}
			dr.Close();
			if (nRet != 0)
			{
				int nAccess = GetMasterAccess(nSpaceID, nUserID, nRet, null);
				// On integers, "> 1" here and "< 2" below are the same threshold: an access of 2
				// or more passes.
				if (nAccess > 1)
				{
					return nRet;
				}
				nRet = 0;
			}

			if (nRet == 0)
			{
				// If the space has no 未設定 master, nRet is 0 here, and the access check then leaves
				// the result at 0 whichever way it comes out.
				nRet = GetMasterMisettei(nSpaceID, null);
				int nAccess = GetMasterAccess(nSpaceID, nUserID, nRet, null);
				if (nAccess < 2)
				{
					nRet = 0;
				}

			}

			return nRet;
		}

		/// <summary>
		/// Returns an empty string when no task has the ID.
		/// </summary>
		public string GetTaskName(int nTaskId)
		{
			string szTaskName = "";

			string szSql = 
				"select tk_tasknm from dbc_task where tk_id = @tk_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@tk_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nTaskId;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				szTaskName = dr["tk_tasknm"].ToString();
			}
			dr.Close();
			return szTaskName;
		}

		/// <summary>
		/// Lists all users, including any whose us_flag is not 1 (GetUserID would not find those),
		/// sorted by trimmed name.
		/// </summary>
		public System.Data.DataSet GetUser()
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();

			string szSql = 
				"select us_id, us_name from dbc_user order by rtrim(us_name)";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			ada.SelectCommand = cmd;

			try
			{
				ada.Fill(ds, "dbc_user");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		/// <summary>
		/// Only sp_localpath and sp_sharename are right-trimmed in SQL; sp_name comes back as
		/// stored.
		/// </summary>
		public System.Data.DataSet GetSpaceByID(int nSpID, SqlTransaction tran)
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();
			string szSql = 
				"select sp_name, rtrim(sp_localpath) sp_localpath, rtrim(sp_sharename) sp_sharename " +
				" from dbc_space where sp_id = @sp_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpID;

			ada.SelectCommand = cmd;

			try
			{
				// The filled table is named "dbc_user", so readers of the result must use that
				// name, even though the columns come from dbc_space.
				ada.Fill(ds, "dbc_user");
			}
			// EntryDir's 中断 aborts its worker thread, also in here: that abort goes on up, with no message box.
			catch(Exception ex) when (!(ex is System.Threading.ThreadAbortException))
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		/// <summary>
		/// Returns the applications linked to the extension through dbc_extension. szExt is
		/// compared by SQL equality, so whether a leading dot or letter case matters depends on the
		/// stored data and the collation.
		/// </summary>
		internal System.Data.DataSet GetApKanri(string szExt, SqlTransaction tran)
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();

			string szSql = 
				"select ap_id, ap_name from dbc_apkanri, dbc_extension where ap_id = ext_ap_id " +
				"and ext_name = @ext_name";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@ext_name", System.Data.SqlDbType.NVarChar);
			cmd.Parameters[0].Value = szExt;
			ada.SelectCommand = cmd;

			try
			{
				ada.Fill(ds, "dbc_apkanri");
			}
			catch(Exception ex) when (!(ex is System.Threading.ThreadAbortException))
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		public System.Data.DataSet GetProdInfo(string szCode, SqlTransaction tran)
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();

			string szSql = 
				"select * from dbc_prodinfo where pi_code = @pi_code";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@pi_code", System.Data.SqlDbType.NVarChar);
			// A null code becomes an empty string, so the query compares pi_code against '' and
			// not NULL.
			cmd.Parameters[0].Value = szCode ?? "";
			ada.SelectCommand = cmd;

			try
			{
				ada.Fill(ds, "dbc_prodinfo");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}
		/// <summary>
		/// Lists every application with its name right-trimmed and sorted, in a table named like
		/// the one in the overload that filters by extension.
		/// </summary>
		public System.Data.DataSet GetApKanri()
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();

			string szSql = 
				"select ap_id, rtrim(ap_name) ap_name from dbc_apkanri order by rtrim(ap_name)";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			ada.SelectCommand = cmd;

			try
			{
				ada.Fill(ds, "dbc_apkanri");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		/// <summary>
		/// Returns the stored master list for this space and user, or an empty string when there is
		/// no row. TrimEnd(null) strips trailing white space.
		/// </summary>
		internal string GetRecentlyMaster(int nSpID, int nUser, SqlTransaction tran)
		{
			string szMasterList = "";

			string szSql = 
				"select rm_masterlist from dbc_rsmaster where rm_sp_id = @rm_sp_id and rm_us_id = @rm_us_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@rm_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@rm_us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpID;
			cmd.Parameters[1].Value = nUser;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				szMasterList = dr["rm_masterlist"].ToString().TrimEnd(null);
			}
			dr.Close();
			return szMasterList;
		}

		/// <summary>
		/// Works like GetRecentlyMaster, but reads the task list from dbc_rstask.
		/// </summary>
		internal string GetRecentlyTask(int nSpID, int nUser, SqlTransaction tran)
		{
			string szTaskList = "";

			string szSql = 
				"select rt_tasklist from dbc_rstask where rt_sp_id = @rt_sp_id and rt_us_id = @rt_us_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@rt_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@rt_us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpID;
			cmd.Parameters[1].Value = nUser;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				szTaskList = dr["rt_tasklist"].ToString().TrimEnd(null);
			}
			dr.Close();
			return szTaskList;
		}


		/// <summary>
		/// Only users with us_flag = 1 are found. With no matching row ExecuteScalar returns null
		/// rather than DBNull, and Convert.ToInt32(null) is 0, so both cases give 0.
		/// </summary>
		public int GetUserID(string szUser, SqlTransaction tran)
		{
			string szSql = 
				"select us_id from dbc_user where us_name = @us_name and us_flag = 1";

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@us_name", System.Data.SqlDbType.NVarChar);
			cmd.Parameters[0].Value = szUser;
			object comresult = cmd.ExecuteScalar();
			if (System.DBNull.Value.Equals(comresult))
			{
				return 0;
			}
			else
			{
				return(System.Convert.ToInt32(cmd.ExecuteScalar()));
			}
		}

		/// <summary>
		/// Returns an empty string when the ID is unknown. us_flag is not checked and the name is
		/// not trimmed.
		/// </summary>
		public string GetUserName(int nUserID)
		{
			string szUserName = "";

			string szSql = 
				"select us_name from dbc_user where us_id = @us_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nUserID;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				szUserName = dr["us_name"].ToString();
			}
			dr.Close();
			return szUserName;
		}

		/// <summary>
		/// Returns sg_gp_id and sg_accs for every group row of the space. tran is assigned
		/// directly, so null leaves the command outside any transaction.
		/// </summary>
		internal System.Data.DataSet GetAccessSpaceGroup(int nSpaceID, int nUserID, SqlTransaction tran)
		{
			SqlDataAdapter ada = new SqlDataAdapter();
			System.Data.DataSet ds = new System.Data.DataSet();
			string szSql = "select sg_gp_id, sg_accs from dbc_space_group where " +
							"sg_sp_id = @sg_sp_id";

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Transaction = tran ;
			cmd.Parameters.Add("@sg_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@ug_us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpaceID;
			cmd.Parameters[1].Value = nUserID;

			ada.SelectCommand = cmd;

			try
			{
				ada.Fill(ds, "dbc_space_group");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			return ds;
		}

		/// <summary>
		/// Needs an exact match on code, name and space. Returns the first row's ID, or 0 when
		/// there is none.
		/// </summary>
		internal int GetMasterID(string szCode, string szName, int nSpaceID, SqlTransaction tran)
		{
			int nRet = 0;

			string szSql = 
				"select master_id from dbc_master where " +
				"master_cd = @master_cd and master_name = @master_name and " +
				"master_sp_id = @master_sp_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@master_cd", System.Data.SqlDbType.NVarChar);
			cmd.Parameters.Add("@master_name", System.Data.SqlDbType.NVarChar);
			cmd.Parameters.Add("@master_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = szCode;
			cmd.Parameters[1].Value = szName;
			cmd.Parameters[2].Value = nSpaceID;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				nRet = System.Convert.ToInt32(dr["master_id"].ToString());
			}
			dr.Close();

			return nRet;
		}

		/// <summary>
		/// A nonzero nSubID is formatted into the SQL as a number, e.g. 7 gives "tk_subid = 7". A
		/// value of 0 instead selects tasks whose tk_subid is NULL, so a stored sub-ID of 0 is
		/// never matched by this method.
		/// </summary>
		internal int GetTaskID(string szName, int nSubID, int nSpaceID, SqlTransaction tran)
		{
			int nRet = 0;

			//EPSON共通
			string szSql1 = 
				"select tk_id from dbc_task where " +
				"tk_tasknm = @tk_tasknm and " +
				"tk_sp_id = @tk_sp_id and tk_subid = {0}";
			string szSql2 =
				"select tk_id from dbc_task where " +
				"tk_tasknm = @tk_tasknm and " +
				"tk_sp_id = @tk_sp_id and tk_subid is null";

			string szSql = "";

			if (nSubID == 0)
			{
				// 2015/10/15_タスク細区分Onlyスペースで、タスク細区分に0をセットしてるなら"is null"の対象にしたい。
				szSql = szSql2;
			}
			else
			{
				szSql = String.Format(szSql1, nSubID);
			}

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@tk_tasknm", System.Data.SqlDbType.NVarChar);
			cmd.Parameters.Add("@tk_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = szName;
			cmd.Parameters[1].Value = nSpaceID;
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				nRet = System.Convert.ToInt32(dr["tk_id"].ToString());
			}
			dr.Close();

			return nRet;
		}

		/// <summary>
		/// -1 means none of the user's groups has a row for the space. When several groups have
		/// rows, the first row read decides, and the query sets no order. GetMasterAccess, by
		/// contrast, takes the maximum.
		/// </summary>
		internal int GetSpaceAccess(int nSpaceID, int nUserID)
		{
			int nAccs = -1;

			string szSql = "select sg_accs from dbc_space_group where " +
						"sg_sp_id = @sg_sp_id and " +
						"sg_gp_id in (select ug_gp_id from dbc_user_group where ug_us_id = @ug_us_id)";

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@sg_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@ug_us_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpaceID;
			cmd.Parameters[1].Value = nUserID;

			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				nAccs = System.Convert.ToInt32(dr["sg_accs"].ToString());
			}
			dr.Close();

			return nAccs;
		}

		/// <summary>
		/// With nConnectTo 1, the registry server is used. An empty instance connects to the
		/// default instance. Otherwise the data source is quoted, e.g. Machine "SRV01" with
		/// instance "SQL1" gives data source="SRV01\SQL1". Any other value connects to the local
		/// machine's "MIVOLIX" instance. With pooling=false, every open creates a new physical
		/// connection.
		/// </summary>
		public string GetConnectionString(int nConnectTo)
		{
			string szConnect;
			if (nConnectTo == 1)
			{
				if (m_szInstance.Length == 0)
				{
					// With persist security info=True, the password stays readable in
					// SqlConnection.ConnectionString after the connection opens.
					szConnect = "pooling=false;packet size=4096;user id={0};data source={1};persist security info=True;initial catalog={2};password=\"{3}\"";
					szConnect = String.Format(szConnect, m_szUser, m_szMachine, m_szDB, m_szPassword);
				}
				else
				{
					szConnect = "pooling=false;packet size=4096;user id={0};data source=\"{1}\\{2}\";persist security info=True;initial catalog={3};password=\"{4}\"";
					szConnect = String.Format(szConnect, m_szUser, m_szMachine, m_szInstance, m_szDB, m_szPassword);
				}
			}
			else
			{
				szConnect = "pooling=false;packet size=4096;user id={0};data source=\"{1}\\{2}\";persist security info=True;initial catalog={3};password=\"{4}\"";
				// Environment.MachineName is this computer's NetBIOS name. The HKCU Machine value
				// plays no part in this branch.
				szConnect = String.Format(szConnect, m_szUser, System.Environment.MachineName, "MIVOLIX", m_szDB, m_szPassword);
			}
			return szConnect;
		}

		/// <summary>
		/// Returns the HKCU Machine value, which is empty when it was unset.
		/// </summary>
		public string ServerName
		{
			get
			{
				return m_szMachine;
			}
		}

		/// <summary>
		/// nType 0 looks up the send definition task, and any other value looks up the receive one.
		/// Only tasks of the space with a NULL tk_subid qualify, and 0 means none was found.
		/// </summary>
		public int GetTaskFax(int nType, int nSpaceID, SqlTransaction tran)
		{
			int nTask = 0;
			string szSql = "select tk_id from dbc_task where tk_subid is null " +
							"and tk_sp_id = @tk_sp_id and tk_tasknm = @tk_tasknm";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Transaction = tran;
			cmd.Parameters.Add("@tk_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters.Add("@tk_tasknm", System.Data.SqlDbType.NVarChar);
			cmd.Parameters[0].Value = nSpaceID;
			if (nType == 0)
			{
				cmd.Parameters[1].Value = "Fax送信システム定義";
			}
			else
			{
				cmd.Parameters[1].Value = "Fax受信システム定義";
			}
			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				nTask = System.Convert.ToInt32(dr["tk_id"].ToString());
			}
			dr.Close();

			return nTask;
		}

		/// <summary>
		/// Returns the ID of the master named 未設定 in the space, or 0 when there is none.
		/// GetMasterIDByFaxNumber falls back to this master.
		/// </summary>
		public int GetMasterMisettei(int nSpaceID, SqlTransaction tran)
		{
			int nMaster = 0;
			string szSql = "select master_id from dbc_master where " +
				"master_sp_id = @master_sp_id and master_name ='未設定'";

			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			cmd.Parameters.Add("@master_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpaceID;

			SqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				nMaster = System.Convert.ToInt32(dr["master_id"].ToString());
			}
			dr.Close();
			return nMaster;
		}

		/// <summary>
		/// Removes only '-' characters, so spaces, parentheses and '+' remain, e.g. "(03)
		/// 1234-5678" gives "(03) 12345678". A null input throws on Length.
		/// </summary>
		private string CutFaxNumberHyphen(string szFaxNumber)
		{
			string szRet = "";
			for (int ii=0; ii<szFaxNumber.Length; ii++)
			{
				string szNum = szFaxNumber.Substring(ii,1);
				if (!szNum.Equals("-"))
				{
					szRet += szNum;
				}
			}
			return szRet;
		}

		/// <summary>
		/// Counts every task in the space, whatever its sub-ID. count(*) never yields NULL, so the
		/// scalar is converted directly.
		/// </summary>
		internal int GetTaskCount(int nSpaceID)
		{
			string szSql = 
				"select count(*) from dbc_task where tk_sp_id = @tk_sp_id";
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			cmd.Parameters.Add("@tk_sp_id", System.Data.SqlDbType.Int);
			cmd.Parameters[0].Value = nSpaceID;
			int nCount = System.Convert.ToInt32(cmd.ExecuteScalar());
			return nCount;
		}


		//
		//登録できてる帳票の数を取得する・・広く使われてるところには拡張しない
		//
		public int GetDocumentCount(SqlTransaction tran)
		{
			//削除フラグを持つようになったので
			string szSql = "select count(*) from dbc_know where kw_del_flag = 0";

			//2006/05/12 検索文生成に、sort_oderの元となる帳票数をカウント
			SqlCommand cmd = new SqlCommand(szSql, m_sqlCon);
			if (tran != null)
			{
				cmd.Transaction = tran;
			}
			// Counts only rows with kw_del_flag = 0, across all spaces, since the query has no
			// space filter.
			int nDocCount = System.Convert.ToInt32(cmd.ExecuteScalar());
			

			return nDocCount;

		}    
	}
}
