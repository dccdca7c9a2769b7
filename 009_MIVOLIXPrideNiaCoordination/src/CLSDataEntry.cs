/*
 * Registers a file described by an XML job file into the database and returns an integer status
 * code. DS_DataEntry loads an EntryData with RWEntryData, checks it with DataCheck, and copies it
 * onto a DBEntry with SetProperty. It then inserts and commits that entry on one transaction, and
 * writes a history row on the same connection after the commit. A return of 0 means success, -1
 * means the XML could not be loaded, -10 to -21 name the first validation rule that failed, and
 * -30 means a database or history step threw.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PrideNia;
using PrideNia.ConnectInfo;
using PrideNia.Manager;
using static PrideNia.Data.FixedType;
using PrideNia.History;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;


namespace MIVOLIX.PrideNia.Coordination
{
	/// <summary>
	/// The fixed Guid gives the class a stable COM identity, so COM callers can create it through
	/// IDataEntry.
	/// </summary>
	[Guid("3AA70240-51EB-40f9-9FBF-ADD63470ADD9")]
	public class DataEntry : IDataEntry
	{
		/// <summary>
		/// Any exception from the load, including a missing file, which makes FileMode.Open throw,
		/// becomes -1. DataCheck runs before any connection is opened, so invalid input never
		/// reaches the database.
		/// </summary>
		public int DS_DataEntry(string filePath)
		{
			EntryData entryData;
			try
			{
				entryData = RWEntryData.LoadXmlEntryData(filePath);
			}
			catch
			{
				return -1;
			}

			//入力チェック
			if(DataCheck(entryData) != 0)
			{
				return DataCheck(entryData);
			}

			//DbEntryオブジェクトの生成
			clsAdoOdcConnection adoOdc = new clsAdoOdcConnection(new ViewInfo().ConvertEnvironment(entryData.Server));	
			SqlConnection sqlCon = adoOdc.GetSqlConnection();
			sqlCon.Open();
			SqlTransaction sqlTran = sqlCon.BeginTransaction();
			try
			{
				DBEntry dbEntry = new DBEntry();
				dbEntry.Connection = sqlCon;
				dbEntry.Transaction = sqlTran;
				this.SetProperty(ref dbEntry,entryData);

				//データをDBに登録
				dbEntry.Insert(false);
				sqlTran.Commit();
			
				//作業記録
				string dataName;
				if(entryData.DataName == "")
				{
					dataName = Path.GetFileNameWithoutExtension(entryData.FilePath);
				}
				else
				{
					dataName = entryData.DataName;
				}
				// The history row is written after Commit with a null transaction, so the entry
				// stays stored even if this call throws and the method returns -30.
				this.AddHistory(sqlCon,null,(int)entryData.Master.ID,(int)entryData.Task.ID,dataName,entryData.Server);

				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();
			}
			catch
			{
				// A transaction already committed has no connection left and is not rolled back.
				if(sqlTran.Connection != null)
					sqlTran.Rollback();
				if(sqlCon.State == ConnectionState.Open)
					sqlCon.Close();

				return -30;
			}			
			return 0;				
		}

		/// <summary>
		/// Checks run in a fixed order and only the first failure is reported. For example, an
		/// empty FilePath gives -11 before the DataName rules are reached.
		/// </summary>
		private int DataCheck(EntryData entryData)
		{
			OpRegistry opRegistry = new OpRegistry();
			// In server mode the machine name from OpRegistry is required, because SetProperty
			// stores it as ServerName.
			if(entryData.Server & opRegistry.MachineName == "")
			{
				return -10;
			}
			if(entryData.FilePath.Length == 0)
			{
				return -11;
			}
			if(! File.Exists(entryData.FilePath))
			{
				return -12;
			}
			if(Path.GetExtension(entryData.FilePath) == "")
			{
				return -13;
			}
			// Rejects an extension that has nothing after its dot. This keeps SetProperty's
			// Remove(0,1) from producing an empty content type.
			if(Path.GetExtension(entryData.FilePath).Length > 0 &
				Path.GetExtension(entryData.FilePath).Remove(0,1) == "")
			{
				return -13;
			}
			// DataName must not contain characters that are invalid in Windows file names, because
			// an empty DataName is later replaced by the file's base name.
			if(entryData.DataName.IndexOfAny(new char[]{'\\','/',':',',',';','*','?','"','<','>','|'}) != -1)
			{
				return -14;
			}
			if(entryData.DataName.Length > 40)
			{
				return -15;
			}
			if(entryData.Comment.Length > 200)
			{
				return -16;
			}
			if(entryData.FileBox.ID < 1)
			{
				return -17;
			}
			if(entryData.Master.ID < 1)
			{
				return -18;
			}
			if(entryData.Task.ID < 1)
			{
				return -19;
			}
			if(entryData.User.ID < 1)
			{
				return -20;
			}
			if(entryData.Encryption && ! this.CheckEncryptKey(entryData.EncryptionKey))
			{
				return -21;
			}
			return 0;
		}

		/// <summary>
		/// Accepts only exactly four characters whose ASCII codes fall between 48 and 57, which are
		/// the digits 0 to 9. For example, "0420" passes, while "42a0" and "123" fail.
		/// </summary>
		private Boolean CheckEncryptKey(string key)
		{
			if(key.Length != 4)
			{
				return false;
			}
			byte[] chr = System.Text.Encoding.ASCII.GetBytes(key);
			for(int i = 0; i < key.Length; i++)
			{
				if(48 > chr[i] | chr[i] > 57)
				{
					return false;
				}
			}		
			return true;
		}

		/// <summary>
		/// ConnectTo is 1 for server mode and 0 otherwise. DataContent_Type starts as the extension
		/// without its dot, for example "docx".
		/// </summary>
		private void SetProperty(ref DBEntry dbEntry,EntryData entryData)
		{
			if(entryData.Server)
			{
				dbEntry.ConnectTo = 1;
				OpRegistry opRegistry = new OpRegistry();
				dbEntry.ServerName = opRegistry.MachineName;
			}
			else
			{
				dbEntry.ConnectTo = 0;
			}
			if(entryData.DataName == "")
			{
				dbEntry.DataName = Path.GetFileNameWithoutExtension(entryData.FilePath);
			}
			else
			{
				dbEntry.DataName = entryData.DataName;
			}
			dbEntry.DataFullPath = entryData.FilePath;
			dbEntry.DataContent_Type = Path.GetExtension(entryData.FilePath).Remove(0,1);
			dbEntry.Comment = entryData.Comment;
			dbEntry.SpaceID = (int)entryData.FileBox.ID;
			dbEntry.MasterID = (int)entryData.Master.ID;
			dbEntry.TaskID = (int)entryData.Task.ID;
			dbEntry.UserID = (int)entryData.User.ID;

			//拡張子がencryptファイルの場合は元ファイルの拡張子を登録する
			if(Path.GetExtension(entryData.FilePath).ToLower() == ".enc" & Path.GetFileName(entryData.FilePath).LastIndexOf("_") != -1)
			{
				dbEntry.DataContent_Type = Path.GetFileName(entryData.FilePath).Substring(Path.GetFileName(entryData.FilePath).LastIndexOf("_") + 1,Path.GetFileName(entryData.FilePath).Length - Path.GetFileName(entryData.FilePath).LastIndexOf("_") - 1 - Path.GetExtension(entryData.FilePath).Length);
			}

			// Files that are already ".enc" are not encrypted again. If EncryptFile returns null,
			// the stored path stays the original file.
			if(entryData.Encryption & Path.GetExtension(entryData.FilePath).ToLower() != ".enc")
			{
				string encryptFileName = PrideNiaEnc.EncrptDecrpt.EncryptFile(entryData.FilePath,entryData.EncryptionKey);
				if(encryptFileName != null)
				{
					dbEntry.DataFullPath = encryptFileName;
				}
			}
		}

		/// <summary>
		/// The history text has the form "master:task:dataName", with trailing blanks trimmed from
		/// the names. The user recorded is the account running the process (Environment.UserName),
		/// not entryData.User.
		/// </summary>
		private void AddHistory(SqlConnection sqlCon,SqlTransaction sqlTran,int intMasterID,int intTaskID,string strDataName,bool Svr)
		{
			if(strDataName == null)
			{
				strDataName = "";
			}
			
			CDBAccess DBAcc = new CDBAccess();
			DBAcc.Connection = sqlCon;

			string master_name = (DBAcc.GetMasterName(intMasterID)).TrimEnd();
			string task_name   = (DBAcc.GetTaskName(intTaskID)).TrimEnd();
			string history_value = master_name + ":" + task_name;

			history_value = history_value + ":" + strDataName;

			clsAdoHistory ado_h = new clsAdoHistory(sqlCon);
			int user_id = DBAcc.GetUserID(Environment.UserName,sqlTran);

			// The server flag is stored as 1 or 0.
			int svr = 0;
			if(Svr) svr = 1;

			ado_h.Insert(user_id,clsAdoHistory.Status.Entry,history_value,sqlTran,svr);
		}
	}
	
	/// <summary>
	/// Holds one registration request as it is read from and written to XML. Every field has a
	/// non-null default, so DataCheck's Length and ID checks work on a freshly constructed object.
	/// </summary>
	public class EntryData
	{
		private bool _server = false;
		private string _dataname = "";
		private string _filepath = "";
		private string _comment = "";
		private FileBox _filebox = new FileBox();
		private Master _master = new Master();
		private Task _task = new Task();
		private User _user = new User();
		private bool _encryption = false;
		private string _encryptionkey = "";

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create the object while
		/// deserializing.
		/// </summary>
		public EntryData()
		{
		}

		public EntryData(bool server,string dataname,string filepath,string comment,FileBox filebox,Master master,Task task,User user,bool encryption,string encryptionkey)
		{
			this._server = server;
			this._dataname = dataname;
			this._filepath = filepath;
			this._comment = comment;
			this._filebox = filebox;
			this._master = master;
			this._task = task;
			this._user = user;
			this._encryption = encryption;
			this._encryptionkey = encryptionkey;
		}		
		public Boolean Server
		{
			get { return this._server; }
			set { this._server = value; }
		}
		public string DataName
		{
			get { return this._dataname; }
			set { this._dataname = value; }
		}
		public string FilePath
		{
			get { return this._filepath; }
			set { this._filepath = value; }
		}
		public string Comment
		{
			get { return this._comment; }
			set { this._comment = value; }
		}	
		public FileBox FileBox
		{
			get { return this._filebox; }
			set { this._filebox = value; }
		}		
		public Master Master
		{
			get { return this._master; }
			set { this._master = value; }
		}		
		public Task Task
		{
			get { return this._task; }
			set { this._task = value; }
		}		
		public User User
		{
			get { return this._user; }
			set { this._user = value; }
		}		
		public Boolean Encryption
		{
			get { return this._encryption; }
			set { this._encryption = value; }
		}
		public string EncryptionKey
		{
			get { return this._encryptionkey; }
			set { this._encryptionkey = value; }
		}
	}

	public class RWEntryData
	{
		/// <summary>
		/// FileMode.Create overwrites any existing file at saveFilePath.
		/// </summary>
		public static void SaveXmlEntryData(string saveFilePath,EntryData entryData)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(EntryData));
			using(FileStream fs = new FileStream(saveFilePath,FileMode.Create))
			{
				serializer.Serialize(fs,entryData); 
			}
		}
		
		/// <summary>
		/// Exceptions are not caught here. DS_DataEntry turns them into -1.
		/// </summary>
		public static EntryData LoadXmlEntryData(string loadFilePath)
		{
			EntryData entryData;
			XmlSerializer serializer = new XmlSerializer(typeof(EntryData));
			using(FileStream fs = new FileStream(loadFilePath,FileMode.Open))
			{
				entryData = (EntryData)serializer.Deserialize(fs); 
			}
			return(entryData);
		}
	}
}
