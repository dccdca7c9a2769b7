/*
 * Registers one document in a SQL Server database and copies it into a space's storage folder.
 * Callers first set the connection, transaction, space, user, task, master, path and optional fax
 * fields through the setters, then call Insert. Insert adds a fax row if needed, then file,
 * knowledge and edit-mode rows, resolves the target folder, copies the file and, for images or
 * PDFs, saves a BMP thumbnail whose longer side is at most 96 pixels. Every command shares
 * m_sqlCon and m_tran. A method that finds the connection closed opens it and closes it again
 * before returning. Several inserts treat SQL Server error 2601 (duplicate key in a unique index)
 * as an expected outcome.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Microsoft.Win32;
using Acrobat;
using JalviVio;

namespace PrideNia.Manager
{
	/// <summary>
	/// Holds the state of one pending registration. Connection must be set before any database
	/// method runs, because the constructor leaves m_sqlCon null and reading m_sqlCon.State would
	/// throw NullReferenceException.
	/// </summary>
	public class DBEntry
	{
		const int MAX_DOCUMENT = 2000;
		/// <summary>
		/// Caps each recently-used list written by UpdateRecently: after the current ID, at most
		/// four earlier IDs are kept.
		/// </summary>
		const int MAX_ITEM     = 5;
		const string STR_APP_UNDEF = "未設定";
		private const string REGISTRY_KEYAdobe6 = @"Software\Adobe\Adobe Acrobat\6.0\InstallPath";
		private const string REGISTRY_KEYAdobe7	= @"Software\Adobe\Adobe Acrobat\7.0\InstallPath";
		private const string REGISTRY_KEYAdobe8	= @"Software\Adobe\Adobe Acrobat\8.0\InstallPath";
		/// <summary>
		/// Current-user registry key whose integer values choose which Exif fields go into an
		/// automatic JPEG comment. A value of 1 includes the field.
		/// </summary>
		private const string REGKEY_SETTINGS = @"Software\MIVOLIX\i-Space\Settings\Exif";
		private SqlConnection   m_sqlCon;	//	コネクション
		private	CDBAccess		m_clsDB;
		private SqlTransaction	m_tran;		//  トランザクション
		/// <summary>
		/// CreateTargetPath reads sp_localpath when this is 0 and sp_sharename for any other value.
		/// </summary>
		private	int				m_nConnectTo;
		private string			m_szServerName;
		private string			m_szDataFullPath;	//  登録する文書のファイルのフルパス
		private string			m_szDataContent_Type;	//  登録する文書の拡張子
		private	int				m_nAplId;
		private int				m_nSpaceID;
		private	string			m_szDataName;		//  登録する文書の文書名
		private	string			m_szComment;		//  登録する文書の注釈
		private	int				m_nUserID;
		private int				m_nTaskID;
		private int				m_nMasterID;
		private string			m_szTargetFullPath;
		private int				m_nFaxType;			//  ファックスの文書種別
		private DateTime		m_FaxDate;			//  ファックスの受信日時
		private string			m_szFaxJobID;		//  ファックスのジョブID
		private string			m_szFaxNumber;		//	ファックスの番号
		private string			m_szFaxStatus;		//	ファックスのステータス
		private int				m_nFaxPages;		//  ファックスのページ数
		private	int				m_nFaxRetry;		//	ファックスのリトライ回数
		private	CAcroApp		mApp;
		/// <summary>
		/// The path and file ID from the last InsertFileAndKnowAndEdit call. When the same
		/// DataFullPath is registered again, the existing dbc_file row is reused instead of
		/// inserting and copying a second file.
		/// </summary>
		private	string			m_szSaveFullPath;
		private	long			m_nSaveFileID;

    //--------------------------------------------
    // コンストラクタ
    //--------------------------------------------
		public DBEntry()
		{
			// m_clsDB receives the connection only later, when the Connection setter runs.
			m_clsDB			= new CDBAccess();
			m_szComment		= "";
			m_szDataName	= "";
			m_szFaxNumber	= "";
			m_szFaxStatus	= "";
			m_szFaxJobID	= "";
			m_szDataContent_Type = "";
			// The fax date defaults to midnight of the current day until FaxDate is set.
			m_FaxDate		= DateTime.Today;
		}

    //--------------------------------------------
    // ドキュメント用マスタ登録
    // 引数  szCode マスタコード
    //       szName マスタ名
    //       nSpaceID スペースID
    // 戻り値 bool 成功失敗
    // return  nMasterID マスタID
    //--------------------------------------------
		public bool InsertMaster(string szCode, string szName, int nSpaceID, ref int nMasterID)
		{
			// bCondNow records whether this method opened the connection, so it closes only what
			// it opened and leaves a caller's open connection alone.
			bool				bCondNow = false;
			if( m_sqlCon.State == ConnectionState.Closed )
			{
				m_sqlCon.Open();
				bCondNow = true;
			}
			bool				rc;
			string				Selectcmd;
			SqlCommand			sqlcmdInsert;
			rc = true;
			Selectcmd			= "insert into dbc_master (master_cd,"
								+ " master_name, master_sp_id)"
								+ " values (@master_cd, @master_name,"
								+ " @master_sp_id)";					
			sqlcmdInsert		= new SqlCommand(Selectcmd,m_sqlCon);
			sqlcmdInsert.Transaction = m_tran;
			sqlcmdInsert.Parameters.Add("@master_cd", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@master_name", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@master_sp_id", SqlDbType.Int);
			sqlcmdInsert.Parameters[0].Value	= szCode;
			sqlcmdInsert.Parameters[1].Value	= szName;
			sqlcmdInsert.Parameters[2].Value	= nSpaceID;
			try
			{
				sqlcmdInsert.ExecuteNonQuery();
			}
			catch(SqlException Ex)
			{
				// A duplicate master is not an error here. rc becomes false and the existing
				// master's ID is still looked up below.
				if (Ex.Number == 2601)
				{
					rc = false;
				}
				else
				{
					throw Ex;
				}
			}
			// The ID is read back by code, name and space in both the inserted and the duplicate
			// case, so nMasterID is filled either way.
			nMasterID			= m_clsDB.GetMasterID(szCode, szName, nSpaceID, m_tran);
			if( bCondNow )
			{
				m_sqlCon.Close();
			}
			return rc;
		}

    //--------------------------------------------
    // マスタのアクセスグループ登録
    // 引数  nMasterID マスタID
    //       nSpaceID スペースID
    //       nUserID 新規ユーザーID
    // 戻り値 なし
    //--------------------------------------------
    public void InsertMasterGroup(long nMasterID, int nSpaceID, int nUserID)
    {
      // This method does not open the connection, so the caller must already have it open. It
      // copies the space's access groups for this user onto the new master.
      DataSet DS	= m_clsDB.GetAccessSpaceGroup(nSpaceID,
                      nUserID, m_tran);

      string Selectcmd = "insert into dbc_master_group (mg_master_id,"
                       + " mg_gp_id, mg_accs)"
                       + " values (@mg_master_id, @mg_gp_id, @mg_accs)";

      SqlCommand sqlcmdInsert = new SqlCommand(Selectcmd, m_sqlCon);
      sqlcmdInsert.Transaction = m_tran;
      sqlcmdInsert.Parameters.Add("@mg_master_id", SqlDbType.Int);
      sqlcmdInsert.Parameters.Add("@mg_gp_id", SqlDbType.Int);
      sqlcmdInsert.Parameters.Add("@mg_accs", SqlDbType.Int);

      // One dbc_master_group row is inserted per access group row. An empty table inserts nothing.
      foreach (DataRow Row in DS.Tables[0].Rows) //グループ作成
        {
          sqlcmdInsert.Parameters[0].Value	= nMasterID;
          sqlcmdInsert.Parameters[1].Value	= Row["sg_gp_id"];
          // sg_accs is converted through its text form. A non-numeric value throws
          // FormatException.
          sqlcmdInsert.Parameters[2].Value
                    = Convert.ToInt16(Row["sg_accs"].ToString());
          sqlcmdInsert.ExecuteNonQuery();
        }
    }

    //--------------------------------------------
    // 案件登録
    // 引数  szName 案件名
    //       nSubID 上位案件ID
    // 戻り値 int 案件ID
    //--------------------------------------------
		public int InsertTask(string szName, int nSubID, int nSpaceID)
		{
			bool				bCondNow = false;
			if( m_sqlCon.State == ConnectionState.Closed )
			{
				m_sqlCon.Open();
				bCondNow = true;
			}

			SqlCommand			sqlcmdInsert;
			string				Selectcmd;
			string				Selectcmd1;

			Selectcmd			= "insert into dbc_task (tk_tasknm, tk_sp_id) values (@tk_name, @tk_sp_id)";
			Selectcmd1			= "insert into dbc_task (tk_tasknm, tk_sp_id, tk_subid) values (@tk_name, @tk_sp_id, @tk_subid)";
			// A task with nSubID 0 is top-level, so the tk_subid column is left out of the insert
			// entirely rather than set to 0.
			if (nSubID == 0)
			{
				sqlcmdInsert	= new SqlCommand(Selectcmd, m_sqlCon);
			}
			else
			{
				sqlcmdInsert	= new SqlCommand(Selectcmd1, m_sqlCon);
			}
			sqlcmdInsert.Transaction	= m_tran;
			sqlcmdInsert.Parameters.Add("@tk_name", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@tk_sp_id", SqlDbType.Int);
			// The third parameter exists only for subtasks. Parameters[2] is used under the same
			// condition.
			if (nSubID != 0)
			{
				sqlcmdInsert.Parameters.Add("@tk_subid", SqlDbType.Int);
			}
			sqlcmdInsert.Parameters[0].Value	= szName;
			sqlcmdInsert.Parameters[1].Value	= nSpaceID;
			if (nSubID != 0)
			{
				sqlcmdInsert.Parameters[2].Value	= nSubID;
			}
			try
			{
				sqlcmdInsert.ExecuteNonQuery();
			}
			catch(SqlException Ex)
			{
				// A duplicate task name is swallowed. The ID lookup below then returns the
				// existing task.
				if (Ex.Number != 2601)
				{
					throw Ex;
				}
			}
			if( bCondNow )
			{
				m_sqlCon.Close();
			}
			// GetTaskID is called with the same name, parent and space in both the inserted and
			// the duplicate case.
			return m_clsDB.GetTaskID(szName, nSubID, nSpaceID, m_tran);
		}

    //----------------------------------------------
    // ファイル、ナレッジ、編集モード情報登録
    // 引数  nFaxID ファックスID
    // 戻り値 long ファイルID
    // return  szTargetFileName 登録先のファイル名
    // return  szTargetName 登録先の保存ファイル名
    // return  nKnowID ナレッジID
    //----------------------------------------------
		private long InsertFileAndKnowAndEdit(long nFaxID,
							ref string szTargetFileName,
							ref string szTargetName, ref long nKnowID)
		{
			// Returns the new file ID, or -1 when the previous call's file row is reused. Through
			// the ref parameters it yields the stored file name, the thumbnail base name and the
			// new knowledge ID.
			long				nFileID;
			long				nOut;

			SqlCommand			sqlcmdInsert;
			string				Selectcmd;

			nOut		= -1;

			FileInfo    finfo       = new FileInfo(m_szDataFullPath);
			DateTime    dtime;
			dtime					= DateTime.Now;
			// The stored name is a timestamp prefix plus the file ID plus the extension. For
			// example, file ID 57 and ".pdf" give "<prefix>57.pdf" as szTargetFileName and
			// "<prefix>57" as szTargetName.
			szTargetFileName		= dtime.ToString("yyyyMMdd_HHmmss_");
			// Substring(1) drops the leading dot. A path with no extension has an empty Extension,
			// so Substring(1) throws ArgumentOutOfRangeException.
			m_nAplId				= EntryApp(finfo.Extension.Substring(1));

			// @@identity returns the last identity value created on this connection. The same
			// command is run right after the file insert and again after the knowledge insert, so
			// each read must follow its own insert directly.
			string		Selectcmd1	= "select @@identity";
			SqlCommand	sqlcmdLast	= new SqlCommand(Selectcmd1, m_sqlCon);
			sqlcmdLast.Transaction	= m_tran;
			// If the same path as the last call is registered again, the file insert and rename
			// are skipped and m_nSaveFileID is reused.
			if (m_szDataFullPath.Equals(m_szSaveFullPath) == false)
			{
				Selectcmd		= "insert into dbc_file (file_name, file_content_type, file_size, file_create, file_update, file_thumbnail_flag) values (@file_name, @file_content_type, @file_size, @file_create, @file_update, @file_thumbnail_flag)";
				sqlcmdInsert	= new SqlCommand(Selectcmd, m_sqlCon);
				sqlcmdInsert.Transaction	= m_tran;
				sqlcmdInsert.Parameters.Add("@file_name", SqlDbType.Char);
				sqlcmdInsert.Parameters.Add("@file_content_type", SqlDbType.Char);
				sqlcmdInsert.Parameters.Add("@file_size", SqlDbType.Int);
				sqlcmdInsert.Parameters.Add("@file_create", SqlDbType.DateTime);
				sqlcmdInsert.Parameters.Add("@file_update", SqlDbType.DateTime);
				sqlcmdInsert.Parameters.Add("@file_thumbnail_flag", SqlDbType.Bit);
				// This is a placeholder name. The real name embeds the identity value, which is
				// known only after the insert, so the update below rewrites it.
				sqlcmdInsert.Parameters[0].Value	= szTargetFileName;

				// An explicit content type overrides the extension in file_content_type and is
				// also registered through EntryApp. m_nAplId still keeps the application ID found
				// for the file's extension.
				if( m_szDataContent_Type != "" )
				{
					sqlcmdInsert.Parameters[1].Value	= m_szDataContent_Type;
					EntryApp( m_szDataContent_Type );
				}
				else
				{
					sqlcmdInsert.Parameters[1].Value	= finfo.Extension.Substring(1);
				}

				sqlcmdInsert.Parameters[2].Value	= finfo.Length;
				// DateTime parameters get formatted strings, so both timestamps are stored at
				// minute precision.
				sqlcmdInsert.Parameters[3].Value	= DateTime.Now.ToString("yyyy/MM/dd HH:mm");
				sqlcmdInsert.Parameters[4].Value	= finfo.LastWriteTime.ToString("yyyy/MM/dd HH:mm");
				// The initial thumbnail flag comes from IsImage. Insert later overwrites it with
				// the real outcome through UpdateThumbnailFlag.
				sqlcmdInsert.Parameters[5].Value = IsImage(m_szDataFullPath);
				sqlcmdInsert.ExecuteNonQuery();

				nFileID		= Convert.ToInt64(sqlcmdLast.ExecuteScalar());
				m_nSaveFileID = nFileID;

				szTargetName			= szTargetFileName + nFileID.ToString();
				szTargetFileName		= szTargetFileName + nFileID.ToString() + finfo.Extension;

				Selectcmd			= "update dbc_file set file_name= @file_name where file_id = @file_id";
				sqlcmdInsert		= new SqlCommand(Selectcmd, m_sqlCon);
				sqlcmdInsert.Transaction	= m_tran;
				sqlcmdInsert.Parameters.Add("@file_name", SqlDbType.Char);
				sqlcmdInsert.Parameters.Add("@file_id", SqlDbType.Int);
				sqlcmdInsert.Parameters[0].Value	= szTargetFileName;
				sqlcmdInsert.Parameters[1].Value	= nFileID;
				sqlcmdInsert.ExecuteNonQuery();
				nOut		= nFileID;
			}
			else
			{
				// In the reuse case the knowledge row points at the earlier file and nOut stays
				// -1, so Insert copies nothing.
				nFileID		= m_nSaveFileID;
				nOut		= -1;
			}
			string				szComment;
			szComment			= "";
			// An automatic comment is built only when no comment was set, and only for .jpg or
			// .jpeg files whose Exif data reads with result 0.
			if (m_szComment.Length == 0)
			{
				if (m_szDataFullPath.Length != 0)
				{
					if(finfo.Extension.ToLower().Equals(".jpeg")
						|| finfo.Extension.ToLower().Equals(".jpg"))
					{
						ExifInfo		ExInfo;
						ExInfo		= new ExifInfo();
						int				rc;
						rc			= ExInfo.GetExifInfo(m_szDataFullPath);
						if (rc == 0)
						{
							int				iMake, iModel,
											iMaxApertureValue,
											iFocalLength,
											iExposureTime,
											iFNumber,
											iExposureBiasValue,
											iISOSpeedRatings,
											iFlash,
											iSubjectDistance,
											iLightSource,
											iMeteringMode,
											iExposureProgram,
											iSceneType,
											iDateTime,
											iUserComment,
											iArtist,
											iCopyright,
											iSoftware;
							// Every field defaults to included, so all Exif fields are used when
							// the settings key is missing.
							iMake			= 1;
							iModel			= 1;
							iMaxApertureValue = 1;
							iFocalLength	= 1;
							iExposureTime	= 1;
							iFNumber		= 1;
							iExposureBiasValue	= 1;
							iISOSpeedRatings	= 1;
							iFlash			= 1;
							iSubjectDistance	= 1;
							iLightSource	= 1;
							iMeteringMode	= 1;
							iExposureProgram	= 1;
							iSceneType		= 1;
							iDateTime		= 1;
							iUserComment	= 1;
							iArtist			= 1;
							iCopyright		= 1;
							iSoftware		= 1;

							try
							{
								// If the key is missing, OpenSubKey returns null and the next line
								// throws. A non-integer value fails the cast. The empty catch
								// keeps values already read and the default 1 for the rest.
								RegistryKey keySettings		= Registry.CurrentUser.OpenSubKey(REGKEY_SETTINGS);
								iMake						= (int)keySettings.GetValue("Make",1);
								iModel						= (int)keySettings.GetValue("Model",1);
								iMaxApertureValue			= (int)keySettings.GetValue("MaxApertureValue",1);
								iFocalLength				= (int)keySettings.GetValue("FocalLength",1);
								iExposureTime				= (int)keySettings.GetValue("ExposureTime",1);
								iFNumber					= (int)keySettings.GetValue("FNumber",1);
								iExposureBiasValue			= (int)keySettings.GetValue("ExposureBiasValue",1);
								iISOSpeedRatings			= (int)keySettings.GetValue("ISOSpeedRatings",1);
								iFlash						= (int)keySettings.GetValue("Flash",1);
								iSubjectDistance			= (int)keySettings.GetValue("SubjectDistance",1);
								iLightSource				= (int)keySettings.GetValue("LightSource",1);
								iMeteringMode				= (int)keySettings.GetValue("MeteringMode",1);
								iExposureProgram			= (int)keySettings.GetValue("ExposureProgram",1);
								iSceneType					= (int)keySettings.GetValue("SceneType",1);
								iDateTime					= (int)keySettings.GetValue("DateTime",1);
								iUserComment				= (int)keySettings.GetValue("UserComment",1);
								iArtist						= (int)keySettings.GetValue("Artist",1);
								iCopyright					= (int)keySettings.GetValue("Copyright",1);
								iSoftware					= (int)keySettings.GetValue("Software",1);
								keySettings.Close();
							}
							catch{}
							// Each enabled field is appended followed by CRLF. Software comes last
							// with no separator.
							if (iMake == 1)
							{
								szComment			= ExInfo.Make + "\r\n";
							}
							if (iModel == 1)
							{
								szComment			= szComment + ExInfo.Model + "\r\n";
							}
							if (iMaxApertureValue == 1)
							{
								szComment			= szComment + ExInfo.MaxApertureValue + "\r\n";
							}
							if (iFocalLength == 1)
							{
								szComment			= szComment + ExInfo.FocalLength + "\r\n";
							}
							if (iExposureTime == 1)
							{
								szComment			= szComment + ExInfo.ExposureTime + "\r\n";
							}
							if (iFNumber == 1)
							{
								szComment			= szComment + ExInfo.FNumber + "\r\n";
							}
							if (iExposureBiasValue == 1)
							{
								szComment			= szComment + ExInfo.ExposureBiasValue + "\r\n";
							}
							if (iISOSpeedRatings == 1)
							{
								szComment			= szComment + ExInfo.ISOSpeedRatings + "\r\n";
							}
							if (iFlash == 1)
							{
								szComment			= szComment + ExInfo.Flash + "\r\n";
							}
							if (iSubjectDistance == 1)
							{
								szComment			= szComment + ExInfo.SubjectDistance + "\r\n";
							}
							if (iLightSource == 1)
							{
								szComment			= szComment + ExInfo.LightSource + "\r\n";
							}
							if (iMeteringMode == 1)
							{
								szComment			= szComment + ExInfo.MeteringMode + "\r\n";
							}
							if (iExposureProgram == 1)
							{
								szComment			= szComment + ExInfo.ExposureProgram + "\r\n";
							}
							if (iSceneType == 1)
							{
								szComment			= szComment + ExInfo.SceneType + "\r\n";
							}
							if (iDateTime == 1)
							{
								szComment			= szComment + ExInfo.DateTime + "\r\n";
							}
							if (iUserComment == 1)
							{
								szComment			= szComment + ExInfo.UserComment + "\r\n";
							}
							if (iArtist == 1)
							{
								szComment			= szComment + ExInfo.Artist + "\r\n";
							}
							if (iCopyright == 1)
							{
								szComment			= szComment + ExInfo.Copyright + "\r\n";
							}
							if (iSoftware == 1)
							{
								szComment			= szComment + ExInfo.Software;
							}
							// The built comment is cut to its first 200 characters.
							if (szComment.Length > 200)
							{
								szComment			= szComment.Substring(0, 200);
							}
						}
					}
				}
			}
			// If no Exif comment was produced, the user's comment is used, which may itself be
			// empty.
			if (szComment == "")
			{
				szComment			= m_szComment;
			}
			int					iUsID;
			long				iTkID;
			Selectcmd		= "insert into dbc_know (kw_name, kw_comment, kw_del_flag, kw_ap_id, kw_us_id, kw_tk_id, kw_master_id, kw_file_id, kw_sp_id, kw_fx_id) values (@kw_name, @kw_comment, @kw_del_flag, @kw_ap_id, @kw_us_id, @kw_tk_id, @kw_master_id, @kw_file_id, @kw_sp_id, @kw_fx_id)";
			sqlcmdInsert		= new SqlCommand(Selectcmd, m_sqlCon);
			sqlcmdInsert.Transaction	= m_tran;
			sqlcmdInsert.Parameters.Add("@kw_name", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@kw_comment", SqlDbType.VarChar);
			sqlcmdInsert.Parameters.Add("@kw_del_flag", SqlDbType.Bit);
			sqlcmdInsert.Parameters.Add("@kw_ap_id", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@kw_us_id", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@kw_tk_id", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@kw_master_id", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@kw_file_id", SqlDbType.BigInt);
			sqlcmdInsert.Parameters.Add("@kw_sp_id", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@kw_fx_id", SqlDbType.Int);
			sqlcmdInsert.Parameters[0].Value	= m_szDataName;
			sqlcmdInsert.Parameters[1].Value	= szComment;
			sqlcmdInsert.Parameters[2].Value	= 0;
			sqlcmdInsert.Parameters[3].Value	= m_nAplId;
			// A user ID of 0 means the user is looked up by the Windows logon name.
			if (m_nUserID == 0)
			{
				iUsID		= m_clsDB.GetUserID(Environment.UserName,m_tran);
				sqlcmdInsert.Parameters[4].Value	= iUsID;
			}
			else
			{
				sqlcmdInsert.Parameters[4].Value	= m_nUserID;
			}
			// For a fax, the task comes from GetTaskFax by fax type and space instead of
			// m_nTaskID, and kw_fx_id carries the fax row ID. Otherwise kw_fx_id is NULL.
			if (m_szFaxJobID.Length == 0)
			{
				sqlcmdInsert.Parameters[5].Value	= m_nTaskID;
			}
			else
			{
				iTkID		= m_clsDB.GetTaskFax(m_nFaxType, m_nSpaceID, m_tran);
				sqlcmdInsert.Parameters[5].Value	= iTkID;
			}
			sqlcmdInsert.Parameters[6].Value	= m_nMasterID;
			sqlcmdInsert.Parameters[7].Value	= nFileID;
			sqlcmdInsert.Parameters[8].Value	= m_nSpaceID;
			if (m_szFaxJobID.Length == 0)
			{
				sqlcmdInsert.Parameters[9].Value	= DBNull.Value;
			}
			else
			{
				sqlcmdInsert.Parameters[9].Value	= nFaxID;
			}
			sqlcmdInsert.ExecuteNonQuery();
			
			// 永続ID取得
			nKnowID			= Convert.ToInt64(sqlcmdLast.ExecuteScalar());

      // 編集モード挿入
      string Selectcmd2
				= "insert into dbc_editmode (ed_flag, ed_date, ed_us_id, ed_kw_id)"
        + " values (@ed_flag, @ed_date, @ed_us_id, @ed_kw_id)";

      SqlCommand sqlcmdInsert2
					= new SqlCommand(Selectcmd2, m_sqlCon);
			sqlcmdInsert2.Transaction
					= m_tran;
			sqlcmdInsert2.Parameters.Add("@ed_flag", SqlDbType.Bit);
			sqlcmdInsert2.Parameters.Add("@ed_date", SqlDbType.DateTime);
			sqlcmdInsert2.Parameters.Add("@ed_us_id", SqlDbType.Int);
			sqlcmdInsert2.Parameters.Add("@ed_kw_id", SqlDbType.Int);
			sqlcmdInsert2.Parameters[0].Value
					= 0;
			sqlcmdInsert2.Parameters[1].Value
					= DateTime.Now.ToString("yyyy/MM/dd HH:mm");
      // The edit-mode row always takes its user from the Windows logon name, even when UserID was
      // set explicitly.
      sqlcmdInsert2.Parameters[2].Value
          = m_clsDB.GetUserID(Environment.UserName,m_tran);
			sqlcmdInsert2.Parameters[3].Value
					= nKnowID;
			sqlcmdInsert2.ExecuteNonQuery();

			// This is saved only after all inserts succeed, so a failed call does not turn on the
			// reuse path for its file.
			m_szSaveFullPath	= m_szDataFullPath;

			return nOut;
		}

    //--------------------------------------------
    // アプリケーション管理登録
    // 引数  szExtention ファイルの拡張子
    // 戻り値 int アプリケーションID
    //--------------------------------------------
		public int EntryApp(string szExtention)
		{
			// Returns the application ID mapped to the extension. When none exists, it creates a
			// uniquely named dbc_apkanri row, reads its identity and maps the extension to it in
			// dbc_extension.
			DataSet				ds;
			DataRow				dr;

			ds			= m_clsDB.GetApKanri(szExtention, m_tran);
			if (ds.Tables[0].Rows.Count != 0)
			{
				dr		= ds.Tables[0].Rows[0];
				return Convert.ToInt32(dr["ap_id"].ToString());
			}
    
      //アプリケーション管理の登録部分
			SqlCommand			sqlcmdInsert;
			string				Selectcmd;
			Selectcmd			= "insert into dbc_apkanri (ap_name) values (@ap_name)";
			sqlcmdInsert		= new SqlCommand(Selectcmd, m_sqlCon);
			sqlcmdInsert.Transaction	= m_tran;
			sqlcmdInsert.Parameters.Add("@ap_name", SqlDbType.Char);
			bool				OK;
			OK					= false;
			// The loop body runs once: any SqlException is rethrown, and success reaches the
			// break.
			while (OK != true)
			{
				try
				{
					// MakeApName picks a name not yet in dbc_apkanri at the time of the check.
					sqlcmdInsert.Parameters[0].Value	= MakeApName(szExtention);
					sqlcmdInsert.ExecuteNonQuery();
				}
				catch(SqlException Ex)
				{
					if (Ex.Number != 2601)
					{
						throw Ex;
					}
					else
					{
						throw Ex;
					}
				}
				break;
			}
			string				strIDCmd;
			strIDCmd			= "select @@identity";
			SqlCommand			cmdID;
			cmdID				= new SqlCommand(strIDCmd, m_sqlCon);
			cmdID.Transaction	= m_tran;
			int					iApId;
			iApId				= Convert.ToInt32(cmdID.ExecuteScalar());

      //拡張子の登録
			string				Selectcmd1;
			Selectcmd1			= "insert into dbc_extension (ext_name, ext_ap_id) values (@ext_name, @ext_ap_id)";
			SqlCommand			sqlcmdInsert1;
			sqlcmdInsert1		= new SqlCommand(Selectcmd1, m_sqlCon);
			sqlcmdInsert1.Parameters.Add("@ext_ap_id", SqlDbType.Int);
			sqlcmdInsert1.Parameters.Add("@ext_name", SqlDbType.Char);
			sqlcmdInsert1.Transaction	= m_tran;
			sqlcmdInsert1.Parameters[0].Value	= iApId;
			sqlcmdInsert1.Parameters[1].Value	= szExtention;
			try
			{
				sqlcmdInsert1.ExecuteNonQuery();
			}
			catch(SqlException Ex)
			{
				// A duplicate extension means a mapping appeared after the first lookup. The
				// application row just added is deleted and the existing mapping's ID is returned.
				// If the lookup still finds nothing, ManagerException with ExtAppUnmatch is
				// thrown.
				if (Ex.Number == 2601)
				{
					string Selectcmd2;
					Selectcmd2		= "delete from dbc_apkanri where ap_id = @ap_id ";
					SqlCommand sqlcmdDelete;
					sqlcmdDelete	= new SqlCommand(Selectcmd2, m_sqlCon);
					sqlcmdDelete.Parameters.Add("@ap_id", SqlDbType.Int);
					sqlcmdDelete.Transaction		= m_tran;
					sqlcmdDelete.Parameters[0].Value	= iApId;
					sqlcmdDelete.ExecuteNonQuery();

					ds	= m_clsDB.GetApKanri(szExtention, m_tran);
					if (ds.Tables[0].Rows.Count != 0)
					{
						dr	= ds.Tables[0].Rows[0];
						return Convert.ToInt32(dr["ap_id"].ToString());
					}
					else
					{
						string	szErrMsg;
						szErrMsg	= String.Format("拡張子[{0}]とアプリケーション管理が不整合です。", szExtention);
						ManagerException		cEx;
						cEx		= new ManagerException(szErrMsg);
						cEx.Reason	= ManagerException.enumReason.ExtAppUnmatch;
						throw cEx;
					}

				}
				else
				{
					throw Ex;
				}
			}
			return iApId;
		}

		/// <summary>
		/// Returns 1 for .bmp, .jpeg, .jpg, .tif and .tiff in any letter case. A .pdf returns 1 if
		/// a same-named .jpg or .tif exists in the temp folder, or if any of the three Acrobat
		/// install keys exists. Everything else, and any registry exception, returns 0.
		/// </summary>
		public int IsImage( string fullPath )
		{
			FileInfo    finfo       = new FileInfo(fullPath);
			if(finfo.Extension.ToLower().Equals(".bmp")
				|| finfo.Extension.ToLower().Equals(".jpeg")
				|| finfo.Extension.ToLower().Equals(".jpg")
				|| finfo.Extension.ToLower().Equals(".tif")
				|| finfo.Extension.ToLower().Equals(".tiff"))
			{
				return 1;
			}

			if(finfo.Extension.ToLower().Equals(".pdf"))
			{
				if( File.Exists(Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".jpg")) return 1;
				if( File.Exists(Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".tif")) return 1;
				try
				{
					RegistryKey rkAdobe6 = Registry.LocalMachine.OpenSubKey(REGISTRY_KEYAdobe6);
					RegistryKey rkAdobe7 = Registry.LocalMachine.OpenSubKey(REGISTRY_KEYAdobe7);
					RegistryKey rkAdobe8 = Registry.LocalMachine.OpenSubKey(REGISTRY_KEYAdobe8);

					if (rkAdobe6 == null && rkAdobe7 == null && rkAdobe8 == null)
					{
						return 0;
					}
					else
					{
						return 1;
					}
				}
				catch
				{
					return 0;
				}
			}

			return 0;
		}

    //--------------------------------------------
    // アプリケーション管理，拡張子での重複回避処理
    // 引数  strExtension ファイルの拡張子
    // 戻り値 string ファイルの拡張子＋ファイル
    //--------------------------------------------
		private string MakeApName(string strExtension)
		{
			// Builds the upper-cased extension plus "ファイル". If that name is taken, it tries
			// numbered forms until one is free. For example, "pdf" yields "PDFファイル", then
			// "PDFファイル(1)", then "PDFファイル(2)".
			string				strOut;
			int					i;

			const string		strSelectCmd = "select count(*) from dbc_apkanri where ap_name = @ap_name";
			strOut		= "";
			i			= 1;
			strOut		= strExtension.ToUpper() + "ファイル";
			SqlCommand  sqlCom		= new SqlCommand(strSelectCmd, m_sqlCon);
			sqlCom.Transaction		= m_tran;
			sqlCom.Parameters.Add("@ap_name", SqlDbType.Char);
			sqlCom.Parameters[0].Value	= strOut;
			int			Count;
			// count(*) comes back as an int, so the direct cast holds.
			Count		= (int)sqlCom.ExecuteScalar();
			if (Count == 0)
			{
				return strOut;
			}
			while (Count != 0)
			{
				strOut		= String.Format("{0}({1})", (strExtension.ToUpper() + "ファイル"), i.ToString());
				sqlCom		= new SqlCommand(strSelectCmd,m_sqlCon);
				sqlCom.Transaction		= m_tran;
				sqlCom.Parameters.Add("@ap_name", SqlDbType.Char);
				sqlCom.Parameters[0].Value	= strOut;
				Count		= (int)sqlCom.ExecuteScalar();
				if (Count == 0)
				{
					return strOut;
				}
				i++;
			}
			return strOut;
		}

    //--------------------------------------------
    // ファックス情報挿入
    // 戻り値 long ファックスID
    //--------------------------------------------
		private long InsertFax()
		{
			// Writes the fax row from the fax fields and returns its identity. fx_datetime is
			// stored at minute precision and fx_date holds the date only. Insert turns a
			// duplicate-key error from here into DiplicateFaxEntry.
			string				Selectcmd;
			SqlCommand			sqlcmdInsert;
			long				IDOut;
			Selectcmd			= "insert into dbc_fax (fx_flag, fx_datetime, fx_job_id, fx_faxnum, fx_status, fx_pages, fx_retry, fx_date) values (@fx_flag, @fx_datetime, @fx_job_id, @fx_faxnum, @fx_status, @fx_pages, @fx_retry, @fx_date)";
			sqlcmdInsert		= new SqlCommand(Selectcmd, m_sqlCon);
			sqlcmdInsert.Transaction	= m_tran;
			sqlcmdInsert.Parameters.Add("@fx_flag", SqlDbType.Bit);
			sqlcmdInsert.Parameters.Add("@fx_datetime", SqlDbType.DateTime);
			sqlcmdInsert.Parameters.Add("@fx_job_id", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@fx_faxnum", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@fx_status", SqlDbType.Char);
			sqlcmdInsert.Parameters.Add("@fx_pages", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@fx_retry", SqlDbType.Int);
			sqlcmdInsert.Parameters.Add("@fx_date", SqlDbType.DateTime);
			sqlcmdInsert.Parameters[0].Value	= m_nFaxType;
			sqlcmdInsert.Parameters[1].Value	= m_FaxDate.ToString("yyyy/MM/dd HH:mm");
			sqlcmdInsert.Parameters[2].Value	= m_szFaxJobID;
			sqlcmdInsert.Parameters[3].Value	= m_szFaxNumber;
			sqlcmdInsert.Parameters[4].Value	= m_szFaxStatus;
			sqlcmdInsert.Parameters[5].Value	= m_nFaxPages;
			sqlcmdInsert.Parameters[6].Value	= m_nFaxRetry;
			sqlcmdInsert.Parameters[7].Value	= m_FaxDate.ToString("yyyy/MM/dd");
			sqlcmdInsert.ExecuteNonQuery();

			string strIDCmd			= "select @@identity";
			SqlCommand cmdID		= new SqlCommand(strIDCmd, m_sqlCon);
			cmdID.Transaction		= m_tran;
			IDOut					= Convert.ToInt64(cmdID.ExecuteScalar());

			return IDOut;
		}

    /// <summary>
    /// ドキュメントのフルパス
    /// </summary>
		public string DataFullPath
		{
			set
			{
				m_szDataFullPath = value;
			}
		}

    /// <summary>
    /// ドキュメントの Content_Type
    /// </summary>
    public string DataContent_Type
    {
      set
      {
        m_szDataContent_Type = value;
      }
    }

    /// <summary>
    /// ドキュメントのファイル名
    /// </summary>
		public string DataName
		{
			set
			{
				// Names longer than 40 characters are cut to the first 40. A null value throws
				// NullReferenceException here.
				if (value.Length > 40)
				{
					value		= value.Substring(0, 40);
				}
				m_szDataName	= value;
			}
		}
    
    /// <summary>
    /// ドキュメントのファイル名 取得
    /// </summary>
    public string GetDataName()
    {
      return m_szDataName;
    }

    /// <summary>
    /// ドキュメントの注釈
    /// </summary>
		public string Comment
		{
			set
			{
				m_szComment = value;
			}
		}


    //--------------------------------------------
    // 登録バッチ用
    //--------------------------------------------
	/// <summary>
	/// 登録
	/// </summary>
	/// <param name="bUpdateRecently">最近使用したマスタ、案件を更新？</param>
		public void Insert(bool bUpdateRecently)
		{
			// Runs the whole registration in this order: optional fax row, database rows, target
			// path, optional recently-used update, then file copy and thumbnail.
			string szTargetFileName = "";
			string szTargetName = "";

			bool bCondNow = false;
			if( m_sqlCon.State == ConnectionState.Closed )
			{
				m_sqlCon.Open();
				bCondNow = true;
			}

			string szTargetPath = "";
			string szTargetImagePath = "";
			string				strErrMsg;
			long				nOut;
			long				nKnowID;
			long				nFaxID;
			nFaxID			= 0;
			nKnowID			= 0;
			// A non-empty FaxJobID turns the call into a fax registration. The fax row comes first
			// so its ID can go into the knowledge row.
			if (m_szFaxJobID.Length != 0)
			{
				try
				{
					nFaxID		= InsertFax();
				}
				catch(SqlException Ex)
				{
					if (Ex.Number == 2601)
					{
						strErrMsg	= "このFax文書は既に他のユーザーによって登録されています。\n登録できません。";
						ManagerException		cEx;
						cEx			= new ManagerException(strErrMsg);
						cEx.Reason	= ManagerException.enumReason.DiplicateFaxEntry;
						throw cEx;
					}
					else
					{
						throw Ex;
					}
				}
			}
			nOut			=  InsertFileAndKnowAndEdit(nFaxID, ref szTargetFileName, ref szTargetName, ref nKnowID);

			// CreateTargetPath runs after the rows are written. If the folder is missing, its
			// exception leaves those rows pending in m_tran.
			CreateTargetPath(szTargetFileName,szTargetName,ref szTargetPath,ref szTargetImagePath);

			if( bUpdateRecently )
			{
				UpdateRecently();
			}

			// Only a newly inserted file row gets a copy and thumbnail. The reuse case returns -1
			// and skips both, and TargetFullPath keeps its previous value.
			if (nOut != -1)
			{
				FileInfo fi = new FileInfo( m_szDataFullPath );
				m_szTargetFullPath = szTargetPath;
				// CopyTo without overwrite throws IOException if the target name already exists.
				fi.CopyTo(szTargetPath);

					// The flag is set to 1 when a thumbnail was saved and to 0 when none could be
					// made. Files that are not images keep the flag from the insert.
					if (IsImage(m_szDataFullPath) == 1)
					{
						Image cImage = GetThumbnail(m_szDataFullPath);
						if( cImage != null )
						{
							cImage.Save( szTargetImagePath , System.Drawing.Imaging.ImageFormat.Bmp );
							cImage.Dispose();
							UpdateThumbnailFlag(nOut,1);
						}else{
							UpdateThumbnailFlag(nOut,0);
						}
					}
			}
			if (bCondNow == true)
			{
				m_sqlCon.Close();
			}
		}

    //--------------------------------------------
    // ドキュメント格納先フルパス決定
    // 引数  szTargetFileName ファイル名
    //       szTargetName サムネイル名
    // 戻り値 string フルパス
    //--------------------------------------------
    private string CreateTargetPath(string szTargetFileName, string szTargetName, ref string szTargetPath, ref string szTargetImagePath)
    {
      // Rows[0] throws if the space ID has no row. TrimEnd removes the trailing blanks that char
      // columns are padded with.
      DataSet DataSetSp = m_clsDB.GetSpaceByID(m_nSpaceID, m_tran);

      if (m_nConnectTo == 0)
      {
        szTargetPath = DataSetSp.Tables[0].Rows[0]["sp_localpath"].ToString().TrimEnd();
      }
      else
      {
        szTargetPath = DataSetSp.Tables[0].Rows[0]["sp_sharename"].ToString().TrimEnd();
      }

      // A missing target folder is reported as ManagerException with TragetFolderNotFound instead
      // of failing later in CopyTo.
      if (!Directory.Exists(szTargetPath))
      {
        string				strErrMsg;
        strErrMsg = String.Format("データ格納フォルダ「{0}」が見つかりません。", szTargetPath);
        ManagerException		cEx;
        cEx = new ManagerException(strErrMsg);
        cEx.Reason = ManagerException.enumReason.TragetFolderNotFound;
        throw cEx;
      }

      // Thumbnails go into an Image subfolder, created on demand. The result is "<folder>\<stored
      // name>" for the file and "<folder>\Image\<szTargetName>.bmp" for the thumbnail.
      szTargetImagePath = szTargetPath;
      DirectoryInfo di = new DirectoryInfo(szTargetPath + @"\Image");
      if (!di.Exists) di.Create();

      szTargetPath = szTargetPath + @"\" + szTargetFileName;
      szTargetImagePath = Path.Combine(szTargetImagePath, "Image", szTargetName + ".bmp");

      return szTargetPath;
    }

		private Image Prive_GetThumbnail( string fullPath )
		{
			// Loads the image directly. If that throws, it copies the file to fullPath + "~~",
			// loads the copy and deletes it afterwards. Returns null if the copy cannot be loaded
			// either.
			FileInfo    finfo       = new FileInfo(fullPath);
			Image cImage = null;
			string tmFilename = "";
			try
			{
				cImage = new Bitmap(fullPath,true);
			}catch{
				tmFilename  = fullPath + "~~";
				FileInfo tmpfi = new FileInfo(tmFilename);
				tmpfi.Delete();
				finfo.CopyTo(tmFilename);
				try
				{
					cImage = new Bitmap(tmFilename, true);
				}catch{
					tmpfi.Delete();
					return null;
				}
			}
			int dwidth = cImage.Size.Width;
			int dheight = cImage.Size.Height;
			double dmagni;

			// The longer side is scaled to 96 and the ratio is kept. 400x300 gives factor 0.24, so
			// 96x72. 1000x5 gives a height of 0.48, which truncates to 0 and is raised to 1.
			if( dheight > dwidth )
			{
				dmagni = 96.0 / dheight;
				dwidth = (int)(dwidth * dmagni);
				dheight = 96;
				if( dwidth == 0 ) dwidth = 1;
			}else{
				dmagni = 96.0 / dwidth;
				dheight = (int)(dheight * dmagni);
				dwidth = 96;
				if( dheight == 0 ) dheight = 1;
			}
			Image thm = new Bitmap( cImage,dwidth,dheight);
			cImage.Dispose();
			if( tmFilename.Length != 0 )
			{
				finfo = new FileInfo(tmFilename);
				finfo.Delete();
			}
			return thm;
		}

		public Image GetThumbnail( string fullPath )
		{
			// Image extensions go to Prive_GetThumbnail. For a PDF, a same-named .jpg or .tif in
			// the temp folder is preferred. Otherwise Acrobat renders page 0 through the
			// clipboard. Any other extension returns null.
			FileInfo    finfo       = new FileInfo(fullPath);
			if(finfo.Extension.ToLower().Equals(".bmp")
				|| finfo.Extension.ToLower().Equals(".jpeg")
				|| finfo.Extension.ToLower().Equals(".jpg")
				|| finfo.Extension.ToLower().Equals(".tif")
				|| finfo.Extension.ToLower().Equals(".tiff"))
			{
				return Prive_GetThumbnail( fullPath );
			}
			if(finfo.Extension.ToLower().Equals(".pdf"))
			{
				if( File.Exists(Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".jpg"))
				{
					return Prive_GetThumbnail( Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".jpg" );
				}
				if( File.Exists(Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".tif"))
				{
					return Prive_GetThumbnail( Path.GetTempPath() + Path.GetFileNameWithoutExtension(fullPath) + ".tif" );
				}

				try
				{
					Bitmap cBitmap;
					cBitmap					= null;
					mApp					= new AcroAppClass();
					CAcroPDDoc	pPDDoc;
					pPDDoc					= new AcroPDDocClass();
					CAcroPDPage	pPDPage;
					if (((CAcroPDDoc)pPDDoc).Open(fullPath) == true)
					{
						pPDPage			= (CAcroPDPage)pPDDoc.AcquirePage(0);
						CAcroPoint			pPoint;

						pPoint			= (CAcroPoint)pPDPage.GetSize();
						CAcroRect			cSource;
						cSource			= new AcroRectClass();
						cSource.Left	=0;
						cSource.right	= pPoint.x;
						cSource.Top		= 0;
						cSource.bottom	= pPoint.y;
						System.Windows.Forms.Clipboard.GetDataObject();
						// The whole first page, from (0,0) to its size, is copied to the clipboard
						// at 100% zoom. The result is read back as a Windows Forms bitmap.
						pPDPage.CopyToClipboard(cSource, 0, 0, 100);
						System.Windows.Forms.IDataObject cDataObj = System.Windows.Forms.Clipboard.GetDataObject();
						if (cDataObj.GetDataPresent(System.Windows.Forms.DataFormats.Bitmap))
						{
							cBitmap = (Bitmap)cDataObj.GetData(System.Windows.Forms.DataFormats.Bitmap);

							int dwidth = cBitmap.Size.Width;
							int dheight = cBitmap.Size.Height;
							double dmagni;
							// This uses the same 96-pixel scaling as Prive_GetThumbnail, but
							// without the minimum of 1, so an extremely thin page can give a zero
							// dimension.
							if( dheight > dwidth )
							{
								dmagni = 96.0 / dheight;
								dwidth = (int)(dwidth * dmagni);
								dheight = 96;
							}else{
								dmagni = 96.0 / dwidth;
								dheight = (int)(dheight * dmagni);
								dwidth = 96;
							}
							// The thumbnail is made before cleanup, because cBitmap is disposed
							// just below.
							Image cImage = cBitmap.GetThumbnailImage(dwidth, dheight, null, new System.IntPtr());
							try
							{
								// COM wrappers are released and Acrobat is hidden and exited.
								// Exceptions during cleanup are ignored, so the thumbnail is still
								// returned.
								System.Runtime.InteropServices.Marshal.ReleaseComObject(cSource);
								cSource = null;
								System.Runtime.InteropServices.Marshal.ReleaseComObject(pPoint);
								pPoint = null;
								cBitmap.Dispose();
								cBitmap = null;
								System.Runtime.InteropServices.Marshal.ReleaseComObject(pPDPage);
								pPDPage = null;
								pPDDoc.Close();

								System.Runtime.InteropServices.Marshal.ReleaseComObject(pPDDoc);
								pPDDoc = null;

								mApp.Hide();
								mApp.Exit();


								System.Runtime.InteropServices.Marshal.ReleaseComObject(mApp);
								mApp = null;
							}
							catch{}
							System.GC.Collect();
							return cImage;
						}

						// No bitmap was on the clipboard. The same cleanup runs and null is
						// returned.
						try
						{
							System.Runtime.InteropServices.Marshal.ReleaseComObject(cSource);
							cSource = null;
							System.Runtime.InteropServices.Marshal.ReleaseComObject(pPoint);
							pPoint = null;
							if (cBitmap != null)
							{
								cBitmap.Dispose();
							}
							cBitmap = null;
							System.Runtime.InteropServices.Marshal.ReleaseComObject(pPDPage);
							pPDPage = null;

							pPDDoc.Close();
							System.Runtime.InteropServices.Marshal.ReleaseComObject(pPDDoc);
							pPDDoc = null;

							mApp.Hide();
							mApp.Exit();

							System.Runtime.InteropServices.Marshal.ReleaseComObject(mApp);
							mApp = null;
						}
						catch{}
						System.GC.Collect();
						return null;
					}
					// The PDF did not open. Acrobat is exited and null is returned.
					mApp.Exit();
					mApp = null;
					System.GC.Collect();
					return null;
				}
				catch{
					return null;
				}
			}

			return null;
		}

    //--------------------------------------------
    // 最近使用したマスタ、案件更新
    //--------------------------------------------
		public void UpdateRecently()
		{
			// Keeps per-space, per-user most-recently-used lists of master and task IDs as
			// comma-separated strings. The current ID goes first and is removed from its old
			// position. For example, current master 7 and old list "3,7,5,9,2,8" give "7,3,5,9,2".
			int					UsID;
			UsID				= m_clsDB.GetUserID(Environment.UserName,m_tran);

			char[]				cChar = {','};

			string				sqlC;
			string				strOut;
			string[]			compare;
			int					i;
			int					iSubNo;
			SqlCommand			cmdOut;
			string				strRecently;
			int					i1;
			int					iSubNo1;
			string[]			compare1;

			compare				=null;
			compare1			=null;
			strOut				="";
			strRecently				= m_clsDB.GetRecentlyMaster(m_nSpaceID, UsID, m_tran);
			// An ID of 0 is not written at the front, and any "0" already in the old list is
			// dropped.
			if (m_nMasterID != 0)
			{
				strOut				= strOut + m_nMasterID.ToString();
			}
			iSubNo				= 1;
			if (strRecently.Length != 0)
			{
				compare	= strRecently.Split(cChar);
				for	(i = 0; i < compare.Length && iSubNo < MAX_ITEM; i++)
				{
					if (m_nMasterID.ToString().Equals(compare[i]) == false)
					{
						iSubNo++;
						if (strOut.Length != 0)
						{
							strOut	= strOut + ",";
						}
						strOut		= strOut + compare[i];
					}
				}
			}

			sqlC				= "insert into dbc_rsmaster (rm_sp_id, rm_us_id, rm_masterlist) values (@rm_sp_id, @rm_us_id, @rm_masterlist)";
			cmdOut				= new SqlCommand(sqlC, m_sqlCon);
			cmdOut.Transaction	= m_tran;
			cmdOut.Parameters.Add("@rm_sp_id", SqlDbType.Int);
			cmdOut.Parameters.Add("@rm_us_id", SqlDbType.Int);
			cmdOut.Parameters.Add("@rm_masterlist", SqlDbType.Char);
			cmdOut.Parameters[0].Value	= m_nSpaceID;
			cmdOut.Parameters[1].Value	= UsID;
			cmdOut.Parameters[2].Value	= strOut;
			// This works as an upsert: the insert is tried first, and a duplicate key means a row
			// already exists for this space and user, so it is updated instead.
			try
			{
				cmdOut.ExecuteNonQuery();
			}
			catch(SqlException Ex)
			{
				if (Ex.Number == 2601)
				{
					sqlC				= "update dbc_rsmaster set rm_masterlist= @rm_masterlist where rm_sp_id = @rm_sp_id and rm_us_id = @rm_us_id";
					cmdOut				= new SqlCommand(sqlC, m_sqlCon);
					cmdOut.Transaction	= m_tran;
					cmdOut.Parameters.Add("@rm_masterlist", SqlDbType.Char);
					cmdOut.Parameters.Add("@rm_sp_id", SqlDbType.Int);
					cmdOut.Parameters.Add("@rm_us_id", SqlDbType.Int);
					cmdOut.Parameters[0].Value	= strOut;
					cmdOut.Parameters[1].Value	= m_nSpaceID;
					cmdOut.Parameters[2].Value	= UsID;
					cmdOut.ExecuteNonQuery();
				}
				else
				{
					throw Ex;
				}
			}
			strOut				="";
			// The same most-recently-used rebuild and upsert as for masters, applied to task IDs
			// in dbc_rstask.
			strRecently				= m_clsDB.GetRecentlyTask(m_nSpaceID, UsID, m_tran);
			if (m_nTaskID != 0)
			{
				strOut				= strOut + m_nTaskID.ToString();
			}
			iSubNo1				= 1;
			if (strRecently.Length != 0)
			{
				compare1			= strRecently.Split(cChar);
				for	(i1 = 0; i1 < compare1.Length && iSubNo1 < MAX_ITEM; i1++)
				{
					if (m_nTaskID.ToString().Equals(compare1[i1]) == false)
					{
						iSubNo1++;
						if (strOut.Length != 0)
						{
							strOut		= strOut + ",";
						}
						strOut		= strOut + compare1[i1];
					}
				}
			}
			sqlC				= "insert into dbc_rstask (rt_sp_id, rt_us_id, rt_tasklist) values (@rt_sp_id, @rt_us_id, @rt_tasklist)";
			cmdOut				= new SqlCommand(sqlC, m_sqlCon);
			cmdOut.Transaction	= m_tran;
			cmdOut.Parameters.Add("@rt_sp_id", SqlDbType.Int);
			cmdOut.Parameters.Add("@rt_us_id", SqlDbType.Int);
			cmdOut.Parameters.Add("@rt_tasklist", SqlDbType.Char);
			cmdOut.Parameters[0].Value	= m_nSpaceID;
			cmdOut.Parameters[1].Value	= UsID;
			cmdOut.Parameters[2].Value	= strOut;
			try
			{
				cmdOut.ExecuteNonQuery();
			}
			catch(SqlException Ex)
			{
				if (Ex.Number == 2601)
				{
					sqlC				= "update dbc_rstask set rt_tasklist= @rt_tasklist where rt_sp_id = @rt_sp_id and rt_us_id = @rt_us_id";
					cmdOut				= new SqlCommand(sqlC, m_sqlCon);
					cmdOut.Transaction	= m_tran;
					cmdOut.Parameters.Add("@rt_tasklist", SqlDbType.Char);
					cmdOut.Parameters.Add("@rt_sp_id", SqlDbType.Int);
					cmdOut.Parameters.Add("@rt_us_id", SqlDbType.Int);
					cmdOut.Parameters[0].Value	= strOut;
					cmdOut.Parameters[1].Value	= m_nSpaceID;
					cmdOut.Parameters[2].Value	= UsID;
					cmdOut.ExecuteNonQuery();
				}
				else
				{
					throw Ex;
				}
			}
		}

    //--------------------------------------------
    // ファイルにサムネイルがあるかどうかのフラグ
    // 引数  file_id ファイルID iFlag フラグ
    //--------------------------------------------
		private void UpdateThumbnailFlag(long file_id, int iFlag )
		{
			// Any SqlException from the update is ignored, leaving the flag as it was.
			bool				bCondNow = false;
			if( m_sqlCon.State == ConnectionState.Closed )
			{
				m_sqlCon.Open();
				bCondNow = true;
			}

			string		Selectcmd;
			SqlCommand	sqlcmdInsert;
			Selectcmd	= "update dbc_file set file_thumbnail_flag = @file_thumbnail_flag where file_id = @file_id";
			sqlcmdInsert	= new SqlCommand( Selectcmd, m_sqlCon );
			sqlcmdInsert.Transaction = m_tran;
			sqlcmdInsert.Parameters.Add("@file_id", SqlDbType.BigInt);
			sqlcmdInsert.Parameters.Add("@file_thumbnail_flag", SqlDbType.Bit);
			sqlcmdInsert.Parameters[0].Value	= file_id;
			sqlcmdInsert.Parameters[1].Value	= iFlag;

			try{
				sqlcmdInsert.ExecuteNonQuery();
			}catch(SqlException){
			}
			if( bCondNow )
			{
				m_sqlCon.Close();
			}
		}

		/// <summary>
		/// 接続先 0:固定 1:ネットワーク
		/// </summary>
		public int ConnectTo
		{
			set
			{
				m_nConnectTo = value;
			}
		}

		/// <summary>
		/// スペースID
		/// </summary>
		public int SpaceID
		{
			set
			{
				m_nSpaceID = value;
			}
		}

		/// <summary>
		/// サーバ名
		/// </summary>
		public string ServerName
		{
			set
			{
				m_szServerName = value;
			}
		}

		/// <summary>
		/// ユーザーID
		/// </summary>
		public int UserID
		{
			set
			{
				m_nUserID = value;
			}
		}

		/// <summary>
		/// 案件ID
		/// </summary>
		public int TaskID
		{
			set
			{
				m_nTaskID = value;
			}
		}

		/// <summary>
		/// マスタID
		/// </summary>
		public int MasterID
		{
			set
			{
				m_nMasterID = value;
			}
		}

		/// <summary>
		/// トランザクション
		/// </summary>
		public SqlTransaction Transaction
		{
			set
			{
				m_tran = value;
			}
		}

		/// <summary>
		/// 文書種別
		/// </summary>
		public int FaxType
		{
			set
			{
				m_nFaxType = value;
			}
		}

		/// <summary>
		/// ファックスの受信日時
		/// </summary>
		public DateTime FaxDate
		{
			set
			{
				m_FaxDate = value;
			}
		}

		/// <summary>
		/// ジョブID
		/// </summary>
		public string FaxJobID
		{
			set
			{
				m_szFaxJobID = value;
			}
		}

		/// <summary>
		/// FAX番号
		/// </summary>
		public string FaxNumber
		{
			set
			{
				m_szFaxNumber = value;
			}
		}

		/// <summary>
		/// ステータス
		/// </summary>
		public string FaxStatus
		{
			set
			{
				m_szFaxStatus = value;
			}
		}

		/// <summary>
		/// ページ数
		/// </summary>
		public int FaxPages
		{
			set
			{
				m_nFaxPages = value;
			}
		}

        /// <summary>
        /// リトライ回数
        /// </summary>
		public int FaxRetry
		{
			set
			{
				m_nFaxRetry = value;
			}
		}

		/// <summary>
		/// 使用するコネクション
		/// </summary>
		public SqlConnection Connection
		{
			set
			{
				// The same connection is also handed to m_clsDB, so lookups and inserts share one
				// connection and can join m_tran.
				m_sqlCon = value;
				m_clsDB.Connection = value;
			}
		}

    /// <summary>
    /// 登録したドキュメントのフルパス
    /// </summary>
		public string TargetFullPath
		{
			get
			{
				// Set by Insert only when a new file is copied. It stays null until then and keeps
				// the last value on the reuse path.
				return m_szTargetFullPath;
			}
		}

    //--------------------------------------------
    // 指定されたファイルのサムネイル更新
    // 引数  fullPath  ファイルのフルパス
    // 引数  file_id ファイルID
    //--------------------------------------------
		public void UpdateThumbnail( string fullPath,long file_id )
		{
			// Rebuilds the thumbnail of a file already in storage. The .bmp goes under Image in
			// the file's own folder, named after the file without its extension, which matches the
			// names CreateTargetPath produces.
			if( IsImage(fullPath) == 0 ) return;
			FileInfo fi  = new FileInfo(fullPath);
			string fname = fi.Name.Substring(0,fi.Name.Length-fi.Extension.Length);
			string fthm  = Path.Combine(fi.DirectoryName, "Image", fname + ".bmp");

		  Image cImage = GetThumbnail(fullPath);
			if( cImage != null )
			{
				FileInfo finfo = new FileInfo(fthm);
				// An old thumbnail is removed before saving. FileInfo.Delete does nothing when the
				// file does not exist.
				finfo.Delete();
				cImage.Save( fthm , System.Drawing.Imaging.ImageFormat.Bmp );
				cImage.Dispose();
				UpdateThumbnailFlag(file_id,1);
			}else{
				UpdateThumbnailFlag(file_id,0);
			}
		}
	}
}
