/*
 * Reads single values and small tables about spaces, files, knowledge entries, tasks, users and
 * access rights from a SQL Server database through ADO.NET, for a WinForms client. The constructor
 * takes an existing SqlConnection and a location. The location picks which machine name appears in
 * warning messages, and through connectTo it picks whether paths come from local-folder columns or
 * share-name columns. Callers may set Transaction so that the adapter-based queries join an open
 * transaction on that connection. Most lookups build a parameterized SELECT, fill a fresh DataSet
 * and accept a result only when the row count matches; on failure they show a warning box and
 * return a default instead of throwing. AddThumbnail combines these lookups to put a picture or a
 * file icon into an UltraGrid row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using PrideNia.Data;
using PrideNia.ConnectInfo;
using PrideNia.Tree;
using Infragistics.Win.UltraWinGrid;

namespace PrideNia.AdoReadData
{
	/// <summary>
	/// An instance holds one connection, an optional transaction and a location. Every lookup
	/// except adminGroupUser(TreeNode) and GetUserID(String, SqlConnection) runs on that
	/// connection. The caller owns the connection, and the shown code never opens or closes it, so
	/// each adapter Fill opens and closes it itself when it is closed.
	/// </summary>
	public class clsAdoDataInfo
	{
		//データベースに接続
		private SqlConnection conDataInfo;
		/// <summary>
		/// Optional transaction set through Transaction. When it is not null, each adapter query
		/// assigns it to its command, because SqlClient refuses to run a command on a connection
		/// with a pending local transaction unless the command carries that transaction.
		/// </summary>
		private SqlTransaction tranDataInfo;
		/// <summary>
		/// Machine name shown in brackets in the warning messages, so the user can tell which
		/// database failed. The constructor sets it from the local PC for Local and from OpRegistry
		/// otherwise, and adminGroupUser(TreeNode) overwrites it for the node it checks.
		/// </summary>
		private String strMachineName = "";

		/// <summary>
		/// This defaults to Local until the constructor sets it. GetThumbnailPath
		/// and AddThumbnail resolve their paths by this location.
		/// </summary>
		private PrideNia.Data.FixedType.Location connectTo = PrideNia.Data.FixedType.Location.Local;

		// clsAdoDataListから渡されたSQLを保持
		private String strSelectAllDataSentence = "";

		//コンストラクタ
		public clsAdoDataInfo(SqlConnection oSqlConnection, PrideNia.Data.FixedType.Location oLocation)
		{
			// Stored before the try, so the path lookups know the location even if reading the
			// machine name fails below.
			connectTo = oLocation;
			//接続
			try
			{
				//ローカルDB：ローカルフォルダ操作用
				//リモートDB：サーバフォルダ操作用
				conDataInfo = oSqlConnection;
				// Only Local reads the machine name from the environment; Server and any other
				// location value read it from OpRegistry.
				if (oLocation == PrideNia.Data.FixedType.Location.Local)
				{
					//ローカルDB ⇒ ローカルPC名を取得
					strMachineName = System.Environment.MachineName;
				}
				else
				{
					//リモートDB ⇒ サーバ名を取得
					PrideNia.ConnectInfo.OpRegistry cOpRegistry = new PrideNia.ConnectInfo.OpRegistry();
					strMachineName = cOpRegistry.MachineName;
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				// A thread abort is passed on rather than shown, so a stopping worker thread does
				// not turn into a message box.
				throw (se);
			}
			catch (Exception se)
			{
				// Any other failure is only shown. The instance is still created, with
				// strMachineName left as the empty string.
				MessageBox.Show(se.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		// DBトランザクション プロパティ
		public SqlTransaction Transaction
		{
			// Write-only, with no getter, so callers must track the transaction themselves.
			// Setting null makes later queries run outside any transaction.
			set
			{
				tranDataInfo = value;
			}
		}

		// clsAdoDataList プロパティ
		public String clsAdoDataList_SelectAllDataSentence
		{
			set
			{
				strSelectAllDataSentence = value;
			}
		}

		/// <summary>
		/// Returns the folder of a space: the local path column for Local, the share name for
		/// Server. It returns null for any other location, for a missing space, or on error.
		/// </summary>
		public String GetSpacePath(Int32 intSpaceID, PrideNia.Data.FixedType.Location oLocation)
		{
			String strSpacePath;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strSpacePath = null;
			String strSelectSpacePath;
			try
			{
				// rtrim removes trailing blanks, such as the padding of fixed-width char columns,
				// so the values can be combined into paths without stray spaces.
				strSelectSpacePath = "select rtrim(sp_localpath) sp_localpath, rtrim(sp_sharename) sp_sharename from dbc_space where sp_id = @SpaceID";
				adapter.SelectCommand = new SqlCommand(strSelectSpacePath, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				// Fill returns the number of rows added. Only exactly one row is accepted, so an
				// unknown space ID leaves the result null.
				Int32 intReturn = adapter.Fill(dataSet, "SpacePath");
				if (intReturn == 1)
				{
					if (oLocation == PrideNia.Data.FixedType.Location.Local)
					{
						// A NULL in this column makes the cast throw InvalidCastException, which
						// the catch below reports and turns into a null result.
						strSpacePath = (String)dataSet.Tables["SpacePath"].Rows[0]["sp_localpath"];
					}
					else if (oLocation == PrideNia.Data.FixedType.Location.Server)
					{
						strSpacePath = (String)dataSet.Tables["SpacePath"].Rows[0]["sp_sharename"];
					}
				}
			}
			catch (Exception se)
			{
				// Failures, including SQL errors and bad casts, are shown as a warning naming the
				// machine from the constructor. The method then returns whatever strSpacePath
				// held, which is null.
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strSpacePath;
		}

		/// <summary>
		/// Returns the trimmed sp_masternm of a space, or null when the space is missing, the
		/// column is NULL, or the query fails. Unlike GetSpaceName, a miss gives null and not an
		/// empty string.
		/// </summary>
		public String GetSpaceMasterName(Int32 intSpaceID)
		{
			String strSpaceMasterName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strSpaceMasterName = null;
			String strSelectSpaceMasterName;
			try
			{
				strSelectSpaceMasterName = "select rtrim(sp_masternm) sp_masternm from dbc_space where sp_id = @SpaceID";
				adapter.SelectCommand = new SqlCommand(strSelectSpaceMasterName, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "SpaceMasterName");
				if (intReturn == 1)
				{
					// Checking DBNull first keeps a NULL column away from the cast, so it yields
					// null instead of an error message.
					if (dataSet.Tables["SpaceMasterName"].Rows[0]["sp_masternm"] != System.DBNull.Value)
					{
						strSpaceMasterName = (String)dataSet.Tables["SpaceMasterName"].Rows[0]["sp_masternm"];
					}
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strSpaceMasterName;
		}

		/// <summary>
		/// Builds a full file path for a knowledge entry from its space folder and stored file
		/// name, joining dbc_know to its file and space rows. Example: sp_localpath 'D:\S1' and
		/// file_name 'plan.xlsx' give 'D:\S1\plan.xlsx' for Local. Server uses sp_sharename
		/// instead. Other locations, missing entries and errors give null.
		/// </summary>
		public String GetFilePath(Int64 longKnowID, PrideNia.Data.FixedType.Location oLocation)
		{
			String strFilePath;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strFilePath = null;
			String strSelectFilePath;
			try
			{
				strSelectFilePath = "select file_id, kw_id, rtrim(file_name) file_name, rtrim(sp_localpath) sp_localpath, rtrim(sp_sharename) sp_sharename from dbc_file, dbc_know, dbc_space where file_id = kw_file_id and sp_id = kw_sp_id and kw_id = @KnowID";
				adapter.SelectCommand = new SqlCommand(strSelectFilePath, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				// A knowledge ID that matches no row, or more than one joined row, fails the count
				// check and leaves the result null.
				Int32 intReturn = adapter.Fill(dataSet, "FilePath");
				if (intReturn == 1)
				{
					if (oLocation == PrideNia.Data.FixedType.Location.Local)
					{
						strFilePath = Path.Combine((String)dataSet.Tables["FilePath"].Rows[0]["sp_localpath"],
													(String)dataSet.Tables["FilePath"].Rows[0]["file_name"]);
					}
					if (oLocation == PrideNia.Data.FixedType.Location.Server)
					{
						strFilePath = Path.Combine((String)dataSet.Tables["FilePath"].Rows[0]["sp_sharename"],
													(String)dataSet.Tables["FilePath"].Rows[0]["file_name"]);
					}
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strFilePath;
		}

		/// <summary>
		/// Returns the edit path recorded in dbc_editmode for a knowledge entry. It returns null
		/// when there is no edit row, the path is NULL, the join yields more than one row, or the
		/// query fails.
		/// </summary>
		public String GetCheckOutFilePath(Int64 longKnowID)
		{
			String strCheckOutFilePath;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strCheckOutFilePath = null;
			String strSelectCheckOutFilePath;
			try
			{
				strSelectCheckOutFilePath = @"
select file_id, kw_id, rtrim(ed_edit_path) ed_edit_path
from dbc_file, dbc_know, dbc_editmode
where file_id = kw_file_id and kw_id = ed_kw_id and kw_id = @KnowID
";
				adapter.SelectCommand = new SqlCommand(strSelectCheckOutFilePath, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FilePath");
				if (intReturn == 1)
				{
					if (dataSet.Tables["FilePath"].Rows[0]["ed_edit_path"] != System.DBNull.Value)
					{
						strCheckOutFilePath = (String)dataSet.Tables["FilePath"].Rows[0]["ed_edit_path"];
					}
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strCheckOutFilePath;
		}

		/// <summary>
		/// Returns the trimmed stored file name of a knowledge entry, or null when the entry is
		/// missing or the query fails. A null here makes GetThumbnailPath return null.
		/// </summary>
		public String GetFileName(Int64 longKnowID)
		{
			String strFileName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strFileName = null;
			String strSelectFileName;
			try
			{
				strSelectFileName = "select rtrim(file_name) file_name from dbc_file, dbc_know where file_id = kw_file_id and kw_id = @KnowID";
				adapter.SelectCommand = new SqlCommand(strSelectFileName, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FileName");
				if (intReturn == 1)
				{
					strFileName = (String)dataSet.Tables["FileName"].Rows[0]["file_name"];
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strFileName;
		}

		/// <summary>
		/// サムネイルパスを取得する
		/// </summary>
		/// <param name="intSpaceID">スペースID</param>
		/// <param name="longKnowID">knowledgeID</param>
		/// <returns>サムネイルパス</returns>
		public String GetThumbnailPath(Int32 intSpaceID, Int64 longKnowID)
		{
			try
			{
				// Both lookups use the location held in connectTo. If the space path is null,
				// Path.Combine throws ArgumentNullException and the catch returns null. Errors
				// inside the lookups have already shown their own message boxes by then.
				String strThumbnailPathFull = Path.Combine(GetSpacePath(intSpaceID, connectTo), "Image");
				// The thumbnail keeps the file's name, swaps its extension to .bmp and sits in an
				// Image subfolder. Example: space folder 'D:\S1' and file 'plan.xlsx' give
				// 'D:\S1\Image\plan.bmp'. A null file name makes ChangeExtension return null and
				// Combine throw, so the result is again null.
				strThumbnailPathFull = Path.Combine(strThumbnailPathFull, Path.ChangeExtension(GetFileName(longKnowID), ".bmp"));
				return (strThumbnailPathFull);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Knowledge名を取得する
		/// </summary>
		/// <param name="longKnowID">knowledgeID</param>
		/// <returns>Knowledge名</returns>
		public String GetKnowName(Int64 longKnowID)
		{
			String strKnowName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strKnowName = null;
			String strSelectKnowName;
			try
			{
				// A missing entry leaves the result null. A NULL kw_name fails the cast and is
				// reported as an error, which also returns null.
				strSelectKnowName = "select rtrim(kw_name) kw_name from dbc_know where kw_id = @KnowID";
				adapter.SelectCommand = new SqlCommand(strSelectKnowName, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "KnowName");
				if (intReturn == 1)
				{
					//戻り値取得
					strKnowName = (String)dataSet.Tables["KnowName"].Rows[0]["kw_name"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strKnowName;
		}

		/// <summary>
		/// ファイル更新日と更新者を取得する
		/// </summary>
		/// <param name="longFileID">ファイルID</param>
		/// <returns>日付・更新者リスト</returns>
		public DataTable GetFileUpdateInfo(Int64 longFileID)
		{
			// Unlike the single-value lookups, this makes no row-count check. The table holds one
			// row per update record joined to its user, and it may be empty.
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectFileUpdateInfo;
			try
			{
				// Style 120 gives 'yyyy-mm-dd hh:mi:ss', and replacing '-' with '/' turns it into
				// 'yyyy/mm/dd hh:mi:ss'. rtrim drops the padding left by converting to char with
				// no length.
				strSelectFileUpdateInfo = @"
select file_id,
replace(rtrim(convert(char, date_date, 120)), '-', '/') date_date,
rtrim(us_name) us_name
from dbc_file, dbc_file_date, dbc_user
where file_id = date_file_id and date_us_id = us_id and file_id = @FileID";
				adapter.SelectCommand = new SqlCommand(strSelectFileUpdateInfo, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@FileID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@FileID"].Value = longFileID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "FileUpdateInfo");
				//戻り値取得
				return dataSet.Tables["FileUpdateInfo"];
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Reached only after an error has been shown, so callers must handle a null table.
			return null;
		}

		/// <summary>
		/// チェックアウトされているかどうかを取得する
		/// </summary>
		/// <param name="longKnowID">knowledgeID</param>
		/// <returns>チェックアウト状態</returns>
		public Boolean CheckOut(Int64 longKnowID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectFileData;
			try
			{
				// Wraps the list query from clsAdoDataList as a derived table and narrows it to
				// one knowledge ID, so the checkout flag comes from the same column set the list
				// uses. The list text is concatenated into the SQL, while the ID is still passed
				// as a parameter.
				strSelectFileData = @"
select * from (" + clsAdoDataList.SelectAllDataSentence + @") as all_datalist
where ai_kw_id = @KnowID order by file_id";
				adapter.SelectCommand = new SqlCommand(strSelectFileData, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FileData");
				// Only a single matching row is read; no row or several rows end the method at
				// false. A NULL ed_flag fails the Boolean cast, which is reported and also ends in
				// false.
				if (intReturn == 1)
				{
					//戻り値取得
					return (Boolean)dataSet.Tables["FileData"].Rows[0]["ed_flag"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return false;
		}

		/// <summary>
		/// ログイン者がチェックアウトしているかどうかを取得する
		/// </summary>
		/// <param name="longKnowID">knowledgeID</param>
		/// <param name="intLoginUserID">ログインユーザID</param>
		/// <returns>true：チェックアウト中[ログイン者]　false：チェックアウト中[ログイン者以外]または"チェックアウトされていない"</returns>
		public Boolean CheckOutByUser(Int64 longKnowID, Int32 intLoginUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectFileData;
			try
			{
				strSelectFileData = @"
select * from (" + clsAdoDataList.SelectAllDataSentence + @") as all_datalist
where ai_kw_id = @KnowID order by file_id";
				adapter.SelectCommand = new SqlCommand(strSelectFileData, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FileData");
				if (intReturn == 1)
				{
					//戻り値取得
					Boolean edFlag = (Boolean)dataSet.Tables["FileData"].Rows[0]["ed_flag"];
					Int32 edUserId = (Int32)dataSet.Tables["FileData"].Rows[0]["ed_us_id"];
					// True only when the entry is checked out and the editor's ID equals the login
					// ID. Example: ed_flag true with ed_us_id 7 gives true for login 7 and false
					// for login 8. A NULL ed_us_id fails the cast and ends in false after a
					// warning.
					if (edFlag == true && edUserId == intLoginUserID)
					{
						return true;
					}
					return false;
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return false;
		}

		/// <summary>
		/// ログイン者以外がチェックアウトしているかどうかを取得する
		/// </summary>
		/// <param name="longKnowID">knowledgeID</param>
		/// <param name="intLoginUserID">ログインユーザID</param>
		/// <returns>true：チェックアウト中[ログイン者以外]　false：チェックアウト中[ログイン者]または"チェックアウトされていない"</returns>
		public Boolean CheckOutByOtherUser(Int64 longKnowID, Int32 intLoginUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();

			String strSelectFileData;
			try
			{
				strSelectFileData = @"
select * from (" + clsAdoDataList.SelectAllDataSentence + @") as all_datalist
where ai_kw_id = @KnowID order by file_id";
				adapter.SelectCommand = new SqlCommand(strSelectFileData, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FileData");
				if (intReturn == 1)
				{
					//戻り値取得
					Boolean edFlag = (Boolean)dataSet.Tables["FileData"].Rows[0]["ed_flag"];
					Int32 edUserId = (Int32)dataSet.Tables["FileData"].Rows[0]["ed_us_id"];
					// Mirror of CheckOutByUser: with ed_flag true and ed_us_id 7, login 8 gets
					// true and login 7 gets false. An entry that is not checked out gives false
					// for everyone.
					if (edFlag == true && edUserId != intLoginUserID)
					{
						return true;
					}
					return false;
				}
				return false;
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Reached only after an exception has been shown, and it returns true, so a failed
			// lookup reports the entry as checked out by someone else. When no matching row is
			// found, the method returns false earlier.
			return true;
		}

		/// <summary>
		/// アクセスレベル取得
		/// </summary>
		/// <param name="longKnowID">knowledgeID</param>
		/// <param name="intUserID">ユーザID</param>
		/// <returns>アクセスレベル</returns>
		public Int32 GetAccessLevel(Int64 longKnowID, Int32 intUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			Int32 intLevel = 0;
			// The list query is split around the concatenation, and the closing part is appended
			// inside the try. The resulting SQL matches the text built by the checkout checks.
			String strSelectFileData = @"
select * from (" + clsAdoDataList.SelectAllDataSentence;
			String strAddData = ") as all_datalist where ai_kw_id = @KnowID order by file_id";
			try
			{
				strSelectFileData += strAddData;
				adapter.SelectCommand = new SqlCommand(strSelectFileData, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@KnowID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@KnowID"].Value = longKnowID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "FileData");
				if (intReturn == 1)
				{
					// The entry's master ID is read from the list row, and the level comes from
					// the master's group grants. The level stays zero when the entry is not found
					// or on error. GetAccessLevelToMaster runs its own query and shows its own
					// warning on failure.
					Int32 intMasterID = (Int32)dataSet.Tables["FileData"].Rows[0]["kw_master_id"];
					intLevel = GetAccessLevelToMaster(intMasterID, intUserID);
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return intLevel;
		}

		public Int32 GetAccessLevelToSpace(Int32 intSpaceID, Int32 intLoginUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectSpaceGroup;
			try
			{
				// Collects the distinct access values that the user's groups are granted on the
				// space, sorted ascending. Example: groups granting 1, 3 and 3 give the rows 1 and
				// 3.
				strSelectSpaceGroup = @"
select distinct sg_accs from dbc_space_group
where sg_sp_id = @SpaceID and
sg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID)
order by sg_accs";
				adapter.SelectCommand = new SqlCommand(strSelectSpaceGroup, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				adapter.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@UserID"].Value = intLoginUserID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "AccessLevel");
				if (dataSet.Tables["AccessLevel"].Rows.Count > 0)
				{
					// The last row holds the largest value, so the user gets the highest grant
					// among their groups; the example above returns 3. No grant at all, or an
					// error, returns 0.
					return (Int32)dataSet.Tables["AccessLevel"].Rows[dataSet.Tables["AccessLevel"].Rows.Count - 1]["sg_accs"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return 0;
		}

		public Int32 GetAccessLevelToMaster(Int32 intMasterID, Int32 intLoginUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectMasterGroup;
			try
			{
				// Same scheme as GetAccessLevelToSpace, applied to master grants: distinct values
				// sorted ascending, with the last row taken as the highest.
				strSelectMasterGroup = @"
select distinct mg_accs from dbc_master_group
where mg_master_id = @MasterID and
mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID)
order by mg_accs";
				adapter.SelectCommand = new SqlCommand(strSelectMasterGroup, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				adapter.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@UserID"].Value = intLoginUserID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "AccessLevel");
				if (dataSet.Tables["AccessLevel"].Rows.Count > 0)
				{
					// Example: grants 2 and 5 from two of the user's groups give 5. A NULL mg_accs
					// fails the cast and is reported, which gives 0.
					return (Int32)dataSet.Tables["AccessLevel"].Rows[dataSet.Tables["AccessLevel"].Rows.Count - 1]["mg_accs"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return 0;
		}

		/// <summary>
		/// 指定ユーザが属するグループの中に“Administratorsグループ”が存在するかどうかを取得する
		/// </summary>
		/// <param name="intUserID">ユーザID</param>
		/// <returns>true：Administratorsグループに属する</returns>
		public bool adminGroupUser(Int32 intUserID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectMasterGroup;
			try
			{
				// Group ID 1 is matched directly in the query. Any row for the user means
				// membership, while no row or an error gives false.
				strSelectMasterGroup = @"
select ug_us_id, ug_gp_id from dbc_user_group
where ug_gp_id = 1 and ug_us_id = @UserID";
				adapter.SelectCommand = new SqlCommand(strSelectMasterGroup, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "AdminGroup");
				if (dataSet.Tables["AdminGroup"].Rows.Count != 0)
				{
					return true;
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return false;
		}

		/// <summary>
		/// ログインユーザが属するグループの中に“Administratorsグループ”が存在するかどうかを取得する
		/// </summary>
		/// <param name="tn">接続先を判定するツリーノード</param>
		/// <returns>true：Administratorsグループに属する</returns>
		public bool adminGroupUser(TreeNode tn)
		{
			// This local variable shadows the instance field, so the check runs on a connection
			// chosen by the tree node and leaves the instance connection untouched.
			SqlConnection conDataInfo = new SqlConnection();
			clsTreeNode clsTreeNode = new clsTreeNode();
			// The root of the node decides Local or Server. A node that is neither returns false
			// before any query or message.
			if (clsTreeNode.RootNodeIsLocal(tn))
			{
				clsAdoOdcConnection clsAdoOdcConnection = new clsAdoOdcConnection(PrideNia.Data.FixedType.Location.Local);
				// A null connection from clsAdoOdcConnection ends the check with false without
				// showing anything.
				if (clsAdoOdcConnection.GetSqlConnection() == null)
				{
					return false;
				}
				conDataInfo = clsAdoOdcConnection.GetSqlConnection();
				// Overwrites the instance machine name, so later warning messages from this
				// instance name this location and not the constructor's.
				strMachineName = System.Environment.MachineName;
			}
			else if (clsTreeNode.RootNodeIsServer(tn))
			{
				clsAdoOdcConnection clsAdoOdcConnection = new clsAdoOdcConnection(PrideNia.Data.FixedType.Location.Server);
				if (clsAdoOdcConnection.GetSqlConnection() == null)
				{
					return false;
				}
				conDataInfo = clsAdoOdcConnection.GetSqlConnection();
				PrideNia.ConnectInfo.OpRegistry cOpRegistry = new PrideNia.ConnectInfo.OpRegistry();
				strMachineName = cOpRegistry.MachineName;
			}
			else
			{
				return false;
			}
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectMasterGroup;
			try
			{
				strSelectMasterGroup = @"
select ug_us_id, ug_gp_id from dbc_user_group
where ug_gp_id = 1 and ug_us_id = @UserID";
				// Opened explicitly because GetUserID uses ExecuteScalar, which needs an open
				// connection. While it is open, Fill also leaves it open, and the finally block
				// closes it on every path.
				conDataInfo.Open();
				// The current Windows account name is looked up in dbc_user. An unknown or
				// inactive name gives 0, and the group query then matches only a user-group row
				// with user ID 0.
				Int32 intUserID = GetUserID(Environment.UserName, conDataInfo);
				adapter.SelectCommand = new SqlCommand(strSelectMasterGroup, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				// tranDataInfo belongs to the instance connection, so it is attached only when it
				// belongs to this separate connection too.
				if (tranDataInfo != null && tranDataInfo.Connection == conDataInfo)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "AdminGroup");
				if (dataSet.Tables["AdminGroup"].Rows.Count != 0)
				{
					return true;
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				conDataInfo.Close();
			}

			return false;
		}

		/// <summary>
		/// 同一ファイル参照しているknowledgeが存在するか
		/// </summary>
		/// <param name="longFileID">ファイルID</param>
		/// <returns>TRUE：存在する　FALSE：存在しない</returns>
		public Boolean ExistRefferingToSameFile(Int64 longFileID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strSelectKnowRecords;
			try
			{
				// Example: one row means only the entry being deleted uses the file, which gives
				// false; two rows mean another entry shares it, which gives true. An error also
				// gives false.
				strSelectKnowRecords = "select kw_id, kw_name from dbc_know where kw_file_id = @FileID";
				adapter.SelectCommand = new SqlCommand(strSelectKnowRecords, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@FileID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@FileID"].Value = longFileID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "KnowRows");
				if (dataSet.Tables["KnowRows"].Rows.Count > 1)
				{
					//1つを超えれば存在すると判断（削除対象のknowledgeが最低でも存在するため）
					return true;
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return false;
		}

		/// <summary>
		/// マスター情報を取得する
		/// </summary>
		/// <param name="intMasterID">マスターID</param>
		/// <returns>マスター情報</returns>
		public String GetMasterInfo(Int32 intMasterID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strGetMasterInfo = "";
			String strSelectMasterInfo = "select master_info from dbc_master where master_id = @MasterID";
			try
			{
				adapter.SelectCommand = new SqlCommand(strSelectMasterInfo, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "MasterInfo");
				// Exactly one row with a non-NULL master_info fills the result. A missing master,
				// a NULL value or an error all return the empty string set above.
				if (dataSet.Tables["MasterInfo"].Rows.Count == 1)
				{
					if (dataSet.Tables["MasterInfo"].Rows[0]["master_info"] != System.DBNull.Value)
					{
						strGetMasterInfo = (String)dataSet.Tables["MasterInfo"].Rows[0]["master_info"];
					}
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strGetMasterInfo;
		}

		/// <summary>
		/// タスクメモを取得する
		/// </summary>
		/// <param name="intTaskID">タスクID</param>
		/// <returns>タスクメモ</returns>
		public String GetTaskMemo(Int32 intTaskID)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			String strTaskMemo = "";
			String strSelectTaskMemo = "select tk_memo from dbc_task where tk_id = @TaskID";
			try
			{
				adapter.SelectCommand = new SqlCommand(strSelectTaskMemo, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@TaskID"].Value = intTaskID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				adapter.Fill(dataSet, "TaskMemo");
				// Same rule as GetMasterInfo: one row with a non-NULL memo is returned, and
				// anything else, including an error, gives the empty string.
				if (dataSet.Tables["TaskMemo"].Rows.Count == 1)
				{
					if (dataSet.Tables["TaskMemo"].Rows[0]["tk_memo"] != System.DBNull.Value)
					{
						strTaskMemo = (String)dataSet.Tables["TaskMemo"].Rows[0]["tk_memo"];
					}
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strTaskMemo;
		}

		/// <summary>
		/// スペース名を取得する
		/// </summary>
		/// <param name="spaceId">スペースID</param>
		/// <returns>スペース名</returns>
		public String GetSpaceName(Int32 spaceId)
		{
			String strSpaceName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strSpaceName = "";
			String strSelectMyMaster;
			try
			{
				// A missing space or an error returns the empty string. A NULL sp_name fails the
				// cast and is reported, which also gives the empty string.
				strSelectMyMaster = "select rtrim(sp_name) as sp_name from dbc_space where sp_id = @SpaceID";
				adapter.SelectCommand = new SqlCommand(strSelectMyMaster, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@SpaceID"].Value = spaceId;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "SpaceName");
				if (intReturn == 1)
				{
					strSpaceName = (String)dataSet.Tables["SpaceName"].Rows[0]["sp_name"];
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strSpaceName;
		}

		/// <summary>
		/// マスタ名を取得する
		/// </summary>
		/// <param name="masterId">マスターID</param>
		/// <returns>マスター名</returns>
		public String GetMasterName(Int32 masterId)
		{
			String strMasterName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strMasterName = "";
			String strSelectMyMaster;
			try
			{
				// A missing master or an error gives the empty string. A thread abort is rethrown
				// instead of being shown.
				strSelectMyMaster = "select rtrim(master_name) as master_name from dbc_master where master_id = @MasterID";
				adapter.SelectCommand = new SqlCommand(strSelectMyMaster, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@MasterID"].Value = masterId;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "MasterName");
				if (intReturn == 1)
				{
					strMasterName = (String)dataSet.Tables["MasterName"].Rows[0]["master_name"];
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strMasterName;
		}

		/// <summary>
		/// タスク名を取得する
		/// </summary>
		/// <param name="taskId">タスクID</param>
		/// <returns>タスク名</returns>
		public String GetTaskName(Int32 taskId)
		{
			String strTaskName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strTaskName = "";
			String strSelectMyTask;
			try
			{
				// The trimmed tk_tasknm is aliased to task_name, which is the column read below. A
				// missing task or an error gives the empty string.
				strSelectMyTask = "select rtrim(tk_tasknm) as task_name from dbc_task where tk_id = @TaskID";
				adapter.SelectCommand = new SqlCommand(strSelectMyTask, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@TaskID"].Value = taskId;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "TaskName");
				if (intReturn == 1)
				{
					strTaskName = (String)dataSet.Tables["TaskName"].Rows[0]["task_name"];
				}
			}
			catch (System.Threading.ThreadAbortException se)
			{
				throw (se);
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strTaskName;
		}

		/// <summary>
		/// ユーザIDを取得する
		/// </summary>
		/// <param name="szUser">ユーザ名</param>
		/// <returns>ユーザID</returns>
		public Int32 GetUserID(String szUser)
		{
			Int32 nRetValue = 0;
			String strSelect =
				"select us_id from dbc_user where us_name = @UserName and us_flag = 1";
			// Runs on the instance connection, which must already be open, because ExecuteScalar
			// does not open it.
			SqlCommand cmdSelect = new SqlCommand(strSelect, conDataInfo);
			cmdSelect.Parameters.Add("@UserName", SqlDbType.NChar);
			cmdSelect.Parameters["@UserName"].Value = szUser;
			try
			{
				Object intRes = cmdSelect.ExecuteScalar();
				// ExecuteScalar gives null when no active user has the name, which passes this
				// check, and Convert.ToInt32 then turns null into 0. A found ID is read by a
				// second ExecuteScalar call. Example: a name with us_id 12 and us_flag 1 gives 12,
				// while an unknown name gives 0.
				if (!System.DBNull.Value.Equals(intRes))
				{
					nRetValue = Convert.ToInt32(cmdSelect.ExecuteScalar());
				}
			}
			catch (System.Data.SqlClient.SqlException se)
			{
				// Only SqlException is caught and shown; other errors, such as
				// InvalidOperationException from a closed connection, reach the caller.
				String strMsg = String.Format("内部エラーが発生しました。\nGetUserID({0})", se.Message);
				MessageBox.Show(strMsg, "Document Storage エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return (nRetValue);
		}

		/// <summary>
		/// ユーザIDを取得する
		/// </summary>
		/// <param name="szUser">ユーザ名</param>
		/// <param name="oSqlConnection">接続</param>
		/// <returns>ユーザID</returns>
		public Int32 GetUserID(String szUser, SqlConnection oSqlConnection)
		{
			Int32 nRetValue = 0;
			String strSelect =
				"select us_id from dbc_user where us_name = @UserName and us_flag = 1";
			// Same lookup as GetUserID(String), but on the connection passed in, which
			// adminGroupUser(TreeNode) opens beforehand. The caller owns opening and closing it.
			SqlCommand cmdSelect = new SqlCommand(strSelect, oSqlConnection);
			cmdSelect.Parameters.Add("@UserName", SqlDbType.NChar);
			cmdSelect.Parameters["@UserName"].Value = szUser;
			try
			{
				Object intRes = cmdSelect.ExecuteScalar();
				if (!System.DBNull.Value.Equals(intRes))
				{
					nRetValue = Convert.ToInt32(cmdSelect.ExecuteScalar());
				}
			}
			catch (System.Data.SqlClient.SqlException se)
			{
				String strMsg = String.Format("内部エラーが発生しました。\nGetUserID({0})", se.Message);
				MessageBox.Show(strMsg, "Document Storage エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return (nRetValue);
		}


		/// <summary>
		/// ユーザ名を取得する
		/// </summary>
		/// <param name="userId">ユーザID</param>
		/// <returns>ユーザ名</returns>
		public String GetUserName(Int32 userId)
		{
			String strUserName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strUserName = "";
			String strSelectMyUser;
			try
			{
				// Looks up by ID without the us_flag filter used by GetUserID, so inactive users
				// still resolve to a name. No row or an error returns the empty string.
				strSelectMyUser = "select rtrim(us_name) as us_name from dbc_user where us_id = @UserID";
				adapter.SelectCommand = new SqlCommand(strSelectMyUser, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@UserID"].Value = userId;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "UserName");
				if (intReturn == 1)
				{
					strUserName = (String)dataSet.Tables["UserName"].Rows[0]["us_name"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strUserName;
		}

		/// <summary>
		/// 拡張子名を取得する
		/// </summary>
		/// <param name="intAppID">アプリケーションID</param>
		/// <returns>拡張子名</returns>
		public String GetExtName(Int32 intAppID)
		{
			String strGetExtName;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strGetExtName = "";
			String strSelectMyExtension;
			try
			{
				// Joins knowledge entries to extensions by application ID, and distinct turns many
				// entries of one application into one row. An application with two different
				// extensions, or with no knowledge entry, fails the single-row check and returns
				// the empty string.
				strSelectMyExtension = "select distinct rtrim(ext_name) as ext_name from dbc_know, dbc_extension where kw_ap_id = ext_ap_id and kw_ap_id = @AppID";
				adapter.SelectCommand = new SqlCommand(strSelectMyExtension, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@AppID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@AppID"].Value = intAppID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "Extension");
				if (intReturn == 1)
				{
					strGetExtName = (String)dataSet.Tables["Extension"].Rows[0]["ext_name"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strGetExtName;
		}

		/// <summary>
		/// 拡張子からアプリケーションIDを取得する
		/// </summary>
		/// <param name="strExtension">拡張子名</param>
		/// <returns>アプリケーションID</returns>
		public Int32 GetAppID(String strExtension)
		{
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			Int32 intAppID = 0;
			String strSelectAppID;
			try
			{
				// Exactly one extension row gives its ext_ap_id. An unknown extension, an
				// extension listed more than once, or an error gives 0.
				strSelectAppID = "select ext_ap_id from dbc_extension where ext_name = @Extension";
				adapter.SelectCommand = new SqlCommand(strSelectAppID, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@Extension", SqlDbType.NChar);
				adapter.SelectCommand.Parameters["@Extension"].Value = strExtension;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "AppID");
				if (intReturn == 1)
				{
					intAppID = (Int32)dataSet.Tables["AppID"].Rows[0]["ext_ap_id"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return intAppID;
		}

		/// <summary>
		/// ファイルのコンテンツタイプを取得する
		/// </summary>
		/// <param name="longFileID">ファイルID</param>
		/// <returns>コンテンツタイプ</returns>
		public String GetFileContentType(Int64 longFileID)
		{
			String strContentType;
			SqlDataAdapter adapter = new SqlDataAdapter();
			DataSet dataSet = new DataSet();
			strContentType = "";
			String strSelectContentType;
			try
			{
				// distinct folds duplicate rows for the file into one. No row, several distinct
				// values or an error return the empty string, and a NULL value fails the cast and
				// is reported.
				strSelectContentType = "select distinct rtrim(file_content_type) as file_content_type from dbc_file where file_id = @FileID";
				adapter.SelectCommand = new SqlCommand(strSelectContentType, conDataInfo);
				adapter.SelectCommand.Parameters.Add("@FileID", SqlDbType.BigInt);
				adapter.SelectCommand.Parameters["@FileID"].Value = longFileID;
				if (tranDataInfo != null)
				{
					// DBトランザクション付加
					adapter.SelectCommand.Transaction = tranDataInfo;
				}
				Int32 intReturn = adapter.Fill(dataSet, "ContentType");
				if (intReturn == 1)
				{
					strContentType = (String)dataSet.Tables["ContentType"].Rows[0]["file_content_type"];
				}
			}
			catch (Exception se)
			{
				String strErrMessage = String.Format("{0}(サーバ名：{1})", se.Message, this.strMachineName);
				MessageBox.Show(strErrMessage, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			return strContentType;
		}
		/// <summary>
		/// サムネイルを追加する
		/// </summary>
		/// <param name="oUltraGridRow">対象の行</param>
		public void AddThumbnail(UltraGridRow oUltraGridRow)
		{
			try
			{
				// Any error in the row, including from the lookups, ends the method silently
				// through the catch below. Lookup errors may already have shown their own warning
				// boxes.
				Int32 intSpaceID = 0;
				Int64 longKnowID = 0;
				// The grid row must carry kw_sp_id as Int32, bi_kw_id as Int64 and
				// file_thumbnail_flag as Boolean. A missing column, a NULL or another type throws,
				// and the row keeps its current image.
				intSpaceID = (Int32)oUltraGridRow.Cells["kw_sp_id"].Value;
				longKnowID = (Int64)oUltraGridRow.Cells["bi_kw_id"].Value;
				// A zero ID in either cell skips the row without any lookup.
				if (intSpaceID != 0 && longKnowID != 0)
				{
					// Rows flagged as having a thumbnail show the stored .bmp from the space's
					// Image folder; other rows show an icon for the file itself.
					if ((Boolean)oUltraGridRow.Cells["file_thumbnail_flag"].Value)
					{
						String strFilePath = GetThumbnailPath(intSpaceID, longKnowID);
						// File.Exists returns false for a null path, so a failed GetThumbnailPath
						// leaves the cell without a new image.
						if (File.Exists(strFilePath))
						{
							FileStream objFileStream = new FileStream(strFilePath, FileMode.Open, FileAccess.Read);
							// GDI+ can need the source stream for the image's lifetime, so the image
							// is read from a copy in memory that stays with it, and the file is closed.
							MemoryStream objMemoryStream = new MemoryStream();
							objFileStream.CopyTo(objMemoryStream);
							objFileStream.Close();
							oUltraGridRow.Cells["thumbnail"].Appearance.Image = Image.FromStream(objMemoryStream);
							oUltraGridRow.Update();
						}
					}
					else
					{
						// Uses the location held in connectTo for the file path. A null path from
						// GetFilePath fails File.Exists, so nothing is drawn.
						String strFilePath = GetFilePath(longKnowID, connectTo);
						if (File.Exists(strFilePath))
						{
							ImgIcon oImgIcon = new ImgIcon();
							Icon icon = oImgIcon.GetFile(strFilePath, 0);
							ImageList objImageList = new ImageList();
							// The icon is added to a 32 by 32 ImageList, which renders it as a
							// bitmap of that size. Images[0] is that bitmap, and it is assigned to
							// the cell.
							objImageList.ImageSize = new Size(32, 32);
							objImageList.Images.Add(icon);
							if (objImageList.Images[0] != null)
							{
								oUltraGridRow.Cells["thumbnail"].Appearance.Image = objImageList.Images[0];
								oUltraGridRow.Update();
							}
						}
					}
				}
			}
			catch
			{
				return; //マルチスレッド中止など
			}
		}

	}
}
