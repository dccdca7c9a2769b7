/*
 * Serves the view's data requests. Each DS_ method picks the Local or Server database from Svr and
 * opens its own connection through clsAdoOdcConnection. It then either reads file boxes
 * (dbc_space), masters, tasks and users into FileBox, Master and User objects that
 * RWViewCollection writes to filePath, or creates a master or task. Creation runs in a fixed
 * order: connection check (-1), admin check (-2), input and duplicate check (-10 to -13), then the
 * insert, which returns the new id. The check and insert methods share one SqlConnection and each
 * opens and closes it itself, so it must be closed between them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using PrideNia;
using static PrideNia.Data.FixedType;
using PrideNia.ConnectInfo;
using PrideNia.Manager;
using PrideNia.AdoReadData;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace MIVOLIX.PrideNia.Coordination
{
	[Guid("CA8D2C1D-BCA7-4087-9FA0-338E85C39CEB")]
	public class ViewInfo : IViewInfo
	{
		/// <summary>
		/// Reports 0 for the local space and 1 for the server space, judged only by the registry
		/// machine name. Only an empty name gives 0, so any other value, null included, gives 1.
		/// </summary>
		public int DS_Environment()
		{
			//レジストリからSVRの接続情報を取得
			OpRegistry OP = new OpRegistry();
			string strServer = OP.MachineName;

			//通常スペースへの接続
			if(strServer == "")
			{
				return 0;
			}
			//サーバスペースへの接続
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// Returns -1 when no connection can be made, otherwise whatever GetAccessLevelToMaster
		/// reports for this master and user.
		/// </summary>
		public int DS_MasterAccessLevel(bool Svr,int intMasterID,int intUserID)
		{
			clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(ConvertEnvironment(Svr));
			SqlConnection sqlCon = adoOdc.GetSqlConnection();
			if(sqlCon == null)
				return -1;
			clsAdoDataInfo AdoDataInfo = new clsAdoDataInfo(sqlCon,ConvertEnvironment(Svr));
			return AdoDataInfo.GetAccessLevelToMaster(intMasterID,intUserID);
		}

		/// <summary>
		/// Builds the whole tree: one query for the user's file boxes, then one for masters and one
		/// for tasks per box, each on a new connection, so 3 boxes cost 7 queries. Users stays the
		/// empty collection FileBox starts with. Returns 0, and any failure comes out as an
		/// exception.
		/// </summary>
		public int DS_GetAllList(string filePath,bool Svr,int intUserID)
		{
			FileBoxes fileBoxes = this.GetFileBoxes(Svr,intUserID);
			foreach(FileBox fileBox in fileBoxes)
			{
				// ID was read as int and stored as uint, so casting it back gives the sp_id the
				// query returned.
				fileBox.Masters = this.GetMasters(Svr,(int)fileBox.ID,intUserID);
				fileBox.Tasks = this.GetTasks(Svr,(int)fileBox.ID);
			}
			RWViewCollection.SaveXmlFileBoxes(filePath,fileBoxes);
			return 0;
		}

		/// <summary>
		/// Writes only the boxes, so their Masters and Tasks stay the empty collections FileBox
		/// creates.
		/// </summary>
		public int DS_GetFileBoxList(string filePath,bool Svr,int intUserID)
		{
			FileBoxes fileBoxes = this.GetFileBoxes(Svr,intUserID);
			RWViewCollection.SaveXmlFileBoxes(filePath,fileBoxes);
			return 0;
		}

		public int DS_GetMasterList(string filePath,bool Svr,int intFileBoxID,int intUserID)
		{
			Masters masters = this.GetMasters(Svr,intFileBoxID,intUserID);
			RWViewCollection.SaveXmlMasters(filePath,masters);
			return 0;
		}

		public int DS_GetTaskList(string filePath,bool Svr,int intFileBoxID)
		{
			Tasks tasks = this.GetTasks(Svr,intFileBoxID);
			RWViewCollection.SaveXmlTasks(filePath,tasks);
			return 0;
		}

		public int DS_GetUserList(string filePath,bool Svr)
		{
			Users users = this.GetUsers(Svr);
			RWViewCollection.SaveXmlUsers(filePath,users);
			return 0;
		}

		/// <summary>
		/// Maps the Svr flag taken by every DS_ method to the connection Location: true is Server,
		/// false is Local.
		/// </summary>
		public Location ConvertEnvironment(bool Svr)
		{
			if(Svr)
				return Location.Server;
			else 
				return Location.Local;
		}

		/// <summary>
		/// Lists the spaces the user reaches through any of their groups with sg_accs above 1,
		/// sorted by name. Distinct keeps a space reached through two groups to one entry: a user
		/// in groups 10 and 11 that both have access 2 to space 3 gets space 3 once.
		/// </summary>
		private FileBoxes GetFileBoxes(bool Svr,int intUserID)
		{
			SqlDataAdapter sqlDa = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			string sql = "select distinct sp_id, rtrim(sp_name) sp_name from dbc_space, dbc_space_group where sp_id = sg_sp_id and sg_accs > 1 and sg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID) order by sp_name";
			try
			{
				clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));
				SqlConnection sqlCon = adoOdc.GetSqlConnection();
				// A null connection is not checked here and surfaces as an exception from Fill,
				// which opens the connection itself if it is closed and closes it again
				// afterwards.
				sqlDa.SelectCommand = new SqlCommand(sql,sqlCon);
				sqlDa.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				sqlDa.SelectCommand.Parameters["@UserID"].Value = intUserID;
				sqlDa.Fill(dataSet,"Spaces");
				FileBoxes fileBoxes = new FileBoxes();
				foreach(DataRow dr in dataSet.Tables["Spaces"].Rows)
				{
					// sp_id is read as a signed int and cast to uint, so a negative id would wrap
					// to a large value, for example -1 becomes 4294967295.
					fileBoxes.Add(new FileBox((uint)(int)dr["sp_id"],(string)dr["sp_name"]));
				}
				return(fileBoxes);
			}
			catch(Exception e)
			{
				throw(e);
			}
		}

		/// <summary>
		/// Same pattern as GetFileBoxes, but for the masters of one space. A master is listed when
		/// one of the user's groups has mg_accs above 1 in dbc_master_group, the table SetMaster
		/// fills from the space's groups.
		/// </summary>
		private Masters GetMasters(bool Svr,int intFileBoxID,int intUserID)
		{
			SqlDataAdapter sqlDa = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			string sql = "select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group where master_id = mg_master_id and master_sp_id = @SpaceID and mg_accs > 1 and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID) order by master_name";
			try
			{
				clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));
				SqlConnection sqlCon = adoOdc.GetSqlConnection();
				sqlDa.SelectCommand = new SqlCommand(sql,sqlCon);
				sqlDa.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				sqlDa.SelectCommand.Parameters["@UserID"].Value = intUserID;
				sqlDa.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				sqlDa.SelectCommand.Parameters["@SpaceID"].Value = intFileBoxID;
				sqlDa.Fill(dataSet,"Masters");
				Masters masters = new Masters();
				foreach(DataRow dr in dataSet.Tables["Masters"].Rows)
				{
					masters.Add(new Master((uint)(int)dr["master_id"],(string)dr["master_name"]));
				}
				return(masters);
			}
			catch(Exception e)
			{
				throw(e);
			}
		}

		/// <summary>
		/// Lists every task of the space, whatever the user, so no user id is taken.
		/// </summary>
		private Tasks GetTasks(bool Svr,int intFileBoxID)
		{
			SqlDataAdapter sqlDa = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			string sql = "select tk_id, tk_subid, rtrim(tk_tasknm) tk_tasknm from dbc_task where tk_sp_id = @SpaceID order by tk_tasknm";
			try
			{
				clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));
				SqlConnection sqlCon = adoOdc.GetSqlConnection();
				sqlDa.SelectCommand = new SqlCommand(sql,sqlCon);
				sqlDa.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				sqlDa.SelectCommand.Parameters["@SpaceID"].Value = intFileBoxID;
				sqlDa.Fill(dataSet,"Tasks");
				Tasks tasks = new Tasks();
				uint ta_subid;
				foreach(DataRow dr in dataSet.Tables["Tasks"].Rows)
				{
					// A NULL tk_subid is reported as 0, matching SetTask, which stores 0 as NULL.
					ta_subid = 0;
					if(dr["tk_subid"] != System.DBNull.Value)
					{
						ta_subid = (uint)(Int32)dr["tk_subid"];
					}
					//FAX送受信システムは除く
					if((string)dr["tk_tasknm"] != "Fax送信システム定義" & (string)dr["tk_tasknm"] != "Fax受信システム定義")
					{
						// The two fax definition tasks are left out of every list; the match is on
						// the trimmed name exactly.
						tasks.Add(new Task((uint)(int)dr["tk_id"],ta_subid,(string)dr["tk_tasknm"]));
					}
				}
				return(tasks);
			}
			catch(Exception e)
			{
				throw(e);
			}
		}

		/// <summary>
		/// Lists all users sorted by name, with no access filter.
		/// </summary>
		private Users GetUsers(bool Svr)
		{
			SqlDataAdapter sqlDa = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			string sql = "select us_id, rtrim(us_name) us_name from dbc_user order by us_name";
			try
			{
				clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));
				SqlConnection sqlCon = adoOdc.GetSqlConnection();
				sqlDa.SelectCommand = new SqlCommand(sql,sqlCon);
				sqlDa.Fill(dataSet,"Users");
				Users users = new Users();
				foreach(DataRow dr in dataSet.Tables["Users"].Rows)
				{
					users.Add(new User((uint)(int)dr["us_id"],(string)dr["us_name"]));
				}
				return(users);
			}
			catch(Exception e)
			{
				throw(e);
			}
		}

		/// <summary>
		/// ユーザIDの管理者判定
		/// </summary>
		/// <param name="intUserID"></param>
		/// <returns></returns>
		public int DS_AdminGroupUser(int intUserID,bool Svr)
		{
			// Gives 1 when adminGroupUser accepts the user, otherwise 0. The connection is not
			// checked for null here; DS_SetMaster and DS_SetTask check their own connection before
			// calling this.
			clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));	
			SqlConnection sqlCon = adoOdc.GetSqlConnection();
			clsAdoDataInfo AdoDataInfo = new clsAdoDataInfo(sqlCon,this.ConvertEnvironment(Svr));

			if(AdoDataInfo.adminGroupUser(intUserID))
				return 1;
			else 
				return 0;
		}

		/// <summary>
		/// マスタの新規作成
		/// </summary>
		public int DS_SetMaster(string masterName,bool Svr,int intFileBoxID,int intUserID)
		{
			// Trimming comes before the checks, so a name of only spaces fails as empty (-10) and
			// the length limit counts the trimmed name. A null name throws here.
			masterName = masterName.Trim();

			//オブジェクト生成
			clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));	
			SqlConnection sqlCon = adoOdc.GetSqlConnection();
			if(sqlCon == null)
				return -1;

			//管理者権限の最終チェック
			if(DS_AdminGroupUser(intUserID,Svr) != 1)
			{
				// Non-admins get -2 before any input is checked. The admin check uses a connection
				// of its own, not sqlCon.
				return -2;
			}
			
			//文字数チェック
			if(this.CheckMaster(masterName,"",intFileBoxID,intUserID,sqlCon) != 0)
			{
				// The check runs a second time just to get its code, so the duplicate query is
				// executed twice on failure.
				return this.CheckMaster(masterName,"",intFileBoxID,intUserID,sqlCon);
			}

			//マスターを設定（登録）する
			return this.SetMaster(masterName,"",intFileBoxID,"",sqlCon);
		}

		/// <summary>
		/// マスターの登録時の入力の文字数チェックを行う。
		/// </summary>
		/// <param name="masterName"></param>
		/// <param name="masterCode"></param>
		/// <param name="intFileBoxID"></param>
		/// <param name="intUserID"></param>
		/// <param name="sqlCon"></param>
		/// <returns></returns>
		private int CheckMaster(string masterName,string masterCode,int intFileBoxID,int intUserID,SqlConnection sqlCon)
		{
			//Master名の空白
			if(masterName == "")
			{
				return -10;
			}
			//Master名の禁止文字
			if(masterName.IndexOf("\\") != -1)
			{
				// Only a backslash is forbidden in master names; CheckTask forbids more characters
				// in task names.
				return -11;
			}
			//Master名の文字数
			if(masterName.Length > 40)
			{
				// Length counts UTF-16 chars, so a name of 40 kanji passes and one of 41 gives
				// -12.
				return -12;
			}


			try
			{
				// A duplicate is a master with the same name and code in the same space.
				// DS_SetMaster always passes an empty code, so in practice the name decides.
				string strSql ="select count(*) from dbc_master where master_name=@master_name and master_cd=@master_code and master_sp_id=@master_sp_id";
				SqlCommand cmd = new SqlCommand(strSql,sqlCon);
				cmd.Parameters.Add("@master_name",SqlDbType.Char);
				cmd.Parameters.Add("@master_code",SqlDbType.Char);
				cmd.Parameters.Add("@master_sp_id",SqlDbType.Int);
				cmd.Parameters["@master_name"].Value = masterName;
				cmd.Parameters["@master_code"].Value = masterCode;
				cmd.Parameters["@master_sp_id"].Value = intFileBoxID;

				// The connection is opened here and closed on every path out, because SetMaster
				// opens it again and SqlConnection.Open throws on a connection that is already
				// open.
				sqlCon.Open();
				int intCount = Convert.ToInt32(cmd.ExecuteScalar());

				//重複するデータがあるかどうか?
				if(intCount > 0)
				{
					if(sqlCon.State == ConnectionState.Open)
						sqlCon.Close();

					return -13;
				}

				sqlCon.Close();
			}
			catch(Exception e)
			{
				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();

				throw(e);
			}
			// 0 means the name passed every check and SetMaster may insert it.
			return 0;
		}

		/// <summary>
		/// Mastrを設定（登録、修正）する。
		/// </summary>
		/// <param name="masterName"></param>
		/// <param name="masterCode"></param>
		/// <param name="intFileBoxID"></param>
		/// <param name="masterInfo"></param>
		/// <param name="sqlCon"></param>
		/// <returns></returns>
		private int SetMaster(string masterName,string masterCode,int intFileBoxID,string masterInfo,SqlConnection sqlCon)
		{
			// Inserts the master, reads its new id and gives it the same group access rows the
			// space has, all in one transaction. A failure in any step rolls back the master row
			// together with its group rows. Returns the new master_id.
			int intMasterID = 0;
			sqlCon.Open();
			// Every command below is given sqlTran, since SqlClient rejects a command without it
			// on a connection that has a pending local transaction.
			SqlTransaction sqlTran = sqlCon.BeginTransaction();
			try
			{
				//マスター情報を登録 
				string strSql ="insert into dbc_master(master_cd,master_name,master_sp_id,master_info) values (@master_code,@master_name,@master_sp_id,@master_info)";

				SqlCommand cmd = new SqlCommand(strSql,sqlCon);
				cmd.Parameters.Add("@master_code",SqlDbType.Char);
				cmd.Parameters.Add("@master_name",SqlDbType.Char);
				cmd.Parameters.Add("@master_sp_id",SqlDbType.Int);
				cmd.Parameters.Add("@master_info",SqlDbType.Char);
				cmd.Parameters["@master_code"].Value = masterCode;
				cmd.Parameters["@master_name"].Value = masterName;
				cmd.Parameters["@master_sp_id"].Value = intFileBoxID;
				cmd.Parameters["@master_info"].Value = masterInfo;
				cmd.Transaction = sqlTran;
				cmd.ExecuteNonQuery();

				//マスターIDを取得する
				string strSqlMasterID ="select @@identity";
				SqlCommand cmdMasterID = new SqlCommand(strSqlMasterID,sqlCon);
				cmdMasterID.Transaction = sqlTran;
				// @@identity is read on the same connection right after the insert, so it holds
				// the master_id just generated. It comes back as a decimal, hence Convert.ToInt32.
				intMasterID = Convert.ToInt32(cmdMasterID.ExecuteScalar());

				//このスペースの権限をマスターに与える
				string strSql2 = "select sg_gp_id,sg_accs from dbo.dbc_space_group where sg_sp_id = @sg_sp_id";

				// Copies each space group's access level to the new master. Space 3 with group 10
				// at access 2 and group 11 at access 1 gives two dbc_master_group rows with those
				// pairs, so GetMasters then shows the master to members of group 10 only.
				SqlDataAdapter sqlDa2 = new SqlDataAdapter(strSql2,sqlCon);
				sqlDa2.SelectCommand.Parameters.Add("@sg_sp_id",SqlDbType.Int);
				sqlDa2.SelectCommand.Parameters["@sg_sp_id"].Value = intFileBoxID;
				sqlDa2.SelectCommand.Transaction = sqlTran;
			
				DataSet ds2 = new DataSet();
				sqlDa2.Fill(ds2, "FileBoxGroup");

				foreach(DataRow dr in ds2.Tables["FileBoxGroup"].Rows)
				{	
					//マスター所属グループ情報を登録 
					string strSql3 ="insert into dbo.dbc_master_group(mg_master_id,mg_gp_id,mg_accs) values (@mg_master_id,@mg_gp_id,@mg_accs)";

					SqlCommand cmd3 = new SqlCommand(strSql3,sqlCon);
					cmd3.Parameters.Add("@mg_master_id",SqlDbType.Int);
					cmd3.Parameters.Add("@mg_gp_id",SqlDbType.Int);
					cmd3.Parameters.Add("@mg_accs",SqlDbType.Int);
					cmd3.Parameters["@mg_master_id"].Value = intMasterID;
					cmd3.Parameters["@mg_gp_id"].Value = dr["sg_gp_id"];
					cmd3.Parameters["@mg_accs"].Value = dr["sg_accs"];
					cmd3.Transaction = sqlTran;
					cmd3.ExecuteNonQuery();
				}							

				// Close comes after Commit. On failure the catch rolls back first and closes only
				// if the connection is still open.
				sqlTran.Commit();
				sqlCon.Close();
			}
			catch(Exception e)
			{
				sqlTran.Rollback();

				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();

				throw(e);
			}

			return intMasterID;
		}

		/// <summary>
		/// タスクの新規作成
		/// </summary>
		public int DS_SetTask(string taskName,int intTaskSubID,bool Svr,int intFileBoxID,int intUserID)
		{
			// As for masters, trimming comes first, so a blank name gives -10 and the trimmed
			// length is what gets checked.
			taskName = taskName.Trim();

			//オブジェクト生成
			clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(this.ConvertEnvironment(Svr));	
			SqlConnection sqlCon = adoOdc.GetSqlConnection();
			if(sqlCon == null)
				return -1;

			//管理者権限の最終チェック
			if(DS_AdminGroupUser(intUserID,Svr) != 1)
			{
				return -2;
			}
			
			//文字数チェック
			if(this.CheckTask(taskName,intTaskSubID,intFileBoxID,intUserID,sqlCon) != 0)
			{
				// As in DS_SetMaster, the check is run a second time to return its code.
				return this.CheckTask(taskName,intTaskSubID,intFileBoxID,intUserID,sqlCon);
			}

			//タスクを設定（登録,修正）する
			return this.SetTask(taskName,"",intTaskSubID,intFileBoxID,sqlCon);
		}

		/// <summary>
		/// タスクの登録時の入力の文字数チェックを行う。
		/// </summary>
		/// <param name="taskName"></param>
		/// <param name="intTaskSubID"></param>
		/// <param name="intFileBoxID"></param>
		/// <param name="intUserID"></param>
		/// <param name="sqlCon"></param>
		/// <returns></returns>
		private int CheckTask(string taskName,int intTaskSubID,int intFileBoxID,int intUserID,SqlConnection sqlCon)
		{
			//タスク名の空白
			if(taskName == "")
			{
				return -10;
			}
			//タスク名の禁止文字
			if(taskName.IndexOfAny(new char[]{'\\','/',':',',',';','*','?','"','<','>','|'}) != -1)
			{
				// Any of \ / : , ; * ? " < > | in the name gives -11, e.g. "見積/2".
				return -11;
			}
			//タスク名の文字数
			if(taskName.Length > 40)
			{
				// Same 40-char limit as master names.
				return -12;
			}


			try
			{
				// ISNULL maps a NULL sub id to 0, so a sub id of 0 matches tasks stored with NULL.
				string strSql ="select count(*) from dbc_task where tk_tasknm=@Task_nm and ISNULL(tk_subid,0)=@Task_subid and tk_sp_id=@Space_id";
				SqlCommand cmd = new SqlCommand(strSql,sqlCon);
				// All three parameters are declared Char, the sub id and space id included; SQL
				// Server converts them when comparing with the int columns.
				cmd.Parameters.Add("@Task_nm",SqlDbType.Char);
				cmd.Parameters.Add("@Task_subid",SqlDbType.Char);
				cmd.Parameters.Add("@Space_id",SqlDbType.Char);
				cmd.Parameters["@Task_nm"].Value = taskName;
				cmd.Parameters["@Task_subid"].Value = intTaskSubID;
				cmd.Parameters["@Space_id"].Value = intFileBoxID;

				// Opened and closed here for the same reason as in CheckMaster: SetTask opens
				// sqlCon again.
				sqlCon.Open();
				int intCount = Convert.ToInt32(cmd.ExecuteScalar());

				//重複するデータがあるかどうか?
				if(intCount > 0)
				{
					if(sqlCon.State == ConnectionState.Open)
						sqlCon.Close();

					return -13;
				}

				sqlCon.Close();
			}
			catch(Exception e)
			{
				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();

				throw(e);
			}
			return 0;
		}

		/// <summary>
		/// Taskを設定（登録、修正）する。
		/// </summary>
		/// <param name="taskName"></param>
		/// <param name="taskMemo"></param>
		/// <param name="intTaskSubID"></param>
		/// <param name="intFileBoxID"></param>
		/// <param name="sqlCon"></param>
		/// <returns></returns>
		private int SetTask(string taskName,string taskMemo,int intTaskSubID,int intFileBoxID,SqlConnection sqlCon)
		{
			// Inserts the task in a transaction and returns its new tk_id from @@identity, as
			// SetMaster does for masters. Unlike SetMaster, it copies no group rows.
			int intTaskID = 0;
			sqlCon.Open();
			SqlTransaction sqlTran = sqlCon.BeginTransaction();
			
			try
			{
				//登録 
				string strSql ="insert into dbo.dbc_task(tk_subid,tk_tasknm,tk_memo,tk_sp_id) values (@Task_subid,@Task_name,@Task_memo,@Space_id)";

				SqlCommand cmd = new SqlCommand(strSql,sqlCon);
				cmd.Parameters.Add("@Task_subid",SqlDbType.Int);
				cmd.Parameters.Add("@Task_name",SqlDbType.Char);
				cmd.Parameters.Add("@Task_memo",SqlDbType.Char);
				cmd.Parameters.Add("@Space_id",SqlDbType.Int);
				if(intTaskSubID == 0)
				{
					cmd.Parameters["@Task_subid"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@Task_subid"].Value = intTaskSubID;
				}
				cmd.Parameters["@Task_name"].Value = taskName;
				// DS_SetTask always passes an empty memo.
				cmd.Parameters["@Task_memo"].Value = taskMemo;
				cmd.Parameters["@Space_id"].Value = intFileBoxID;
				cmd.Transaction = sqlTran;
				cmd.ExecuteNonQuery();

				//タスクIDを取得する
				string strSqlTaskID ="select @@identity";
				SqlCommand cmdTaskID = new SqlCommand(strSqlTaskID,sqlCon);
				cmdTaskID.Transaction = sqlTran;
				intTaskID = Convert.ToInt32(cmdTaskID.ExecuteScalar());

				sqlTran.Commit();
				sqlCon.Close();
			}
			catch(Exception e)
			{
				sqlTran.Rollback();

				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();

				throw(e);
			}

			return intTaskID;
		}
	}

	/// <summary>
	/// Holds one space with its masters, tasks and users. The collections start empty, never null,
	/// so a box that only GetFileBoxes filled still has empty lists. ViewInfo never sets Users.
	/// </summary>
	public class FileBox
	{
		private uint _id = 0;
		private string _name = "";
		private Masters _masters = new Masters();
		private Users _users = new Users();
		private Tasks _tasks = new Tasks();

		public FileBox()
		{
		}
		public FileBox(uint id,string name)
		{
			this._id = id;
			this._name = name;
		}
		public uint ID
		{
			get { return this._id; }
			set { this._id = value; }
		}
      
		public string Name
		{
			get { return this._name; }
			set { this._name = value; }
		}

		public Masters Masters
		{
			get { return this._masters; }
			set { this._masters = value; }
		}

		public Tasks Tasks
		{
			get { return this._tasks; }
			set { this._tasks = value; }
		}

		public Users Users
		{
			get { return this._users; }
			set { this._users = value; }
		}
	}

	/// <summary>
	/// An id and name pair read from dbc_master; User below has the same shape for dbc_user.
	/// </summary>
	public class Master
	{
		private uint _id = 0;
		private string _name = "";

		public Master()
		{
		}
		public Master(uint id,string name)
		{
			this._id = id;
			this._name = name;
		}
		public uint ID
		{
			get { return this._id; }
			set { this._id = value; }
		}
      
		public string Name
		{
			get { return this._name; }
			set { this._name = value; }
		}
	}

	public class User
	{
		private uint _id = 0;
		private string _name = "";

		public User()
		{
		}
		public User(uint id,string name)
		{
			this._id = id;
			this._name = name;
		}
		public uint ID
		{
			get { return this._id; }
			set { this._id = value; }
		}
      
		public string Name
		{
			get { return this._name; }
			set { this._name = value; }
		}
	}
}
