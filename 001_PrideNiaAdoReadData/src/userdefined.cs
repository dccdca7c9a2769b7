/*
 * Looks up, in SQL Server, which master records a user may see and exposes them as a DataView. It
 * also builds a SQL filter clause from those ids and gets Windows shell icons for file names.
 * clsCheckAccessLevel holds one connection and one DataView, and every MakeMaster… method runs a
 * parameterized query, fills a fresh DataSet and points that same view at the new "Masters" table.
 * The last call therefore decides what GetDataView returns, and dvAccessExists records whether
 * that call succeeded. ImgIcon calls SHGetFileInfo through the Shell32 declarations and returns a
 * managed copy of the icon.
 */
namespace PrideNia.AdoReadData
{
	#region namespace

	using System;
	using System.IO;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Data;
	using System.Data.SqlClient;
	using System.Windows.Forms;

	#endregion namespace

	/// <summary>
	/// Each query returns master_id and trimmed master_name. All of them keep only masters that are
	/// linked to a group of the user whose group link has a nonzero mg_accs. Results are distinct
	/// and sorted by name.
	/// </summary>
	public class clsCheckAccessLevel
	{
		#region Class level variables
		/// <summary>
		/// Supplied by the caller and never opened or closed here. SqlDataAdapter.Fill opens a
		/// closed connection for the query and closes it again, and leaves an open one open.
		/// </summary>
		private SqlConnection conAccessLevel;
		/// <summary>
		/// Created once in the constructor and reused: each query only swaps its Table, so a caller
		/// holding this object sees the newest result.
		/// </summary>
		private DataView dvAccessLevel;
		/// <summary>
		/// True only after the latest query filled and attached its table. A failure sets it back
		/// to false.
		/// </summary>
		private bool dvAccessExists=false;
		#endregion
		
		/// <summary>
		/// Does not touch the database. No query runs until one of the MakeMaster… methods is
		/// called.
		/// </summary>
		public clsCheckAccessLevel(SqlConnection oSqlConnection)
		{
			try
			{
				conAccessLevel = oSqlConnection;
				CreateDataView();
			}
			catch(Exception objError)
			{
				// An error is shown to the user and not rethrown, so the caller still gets an
				// object.
				MessageBox.Show(objError.Message);
			}
		}

		#region properties
		/// <summary>
		/// Reports whether the last query succeeded, not whether it returned rows: a query with no
		/// matching masters still sets this to true.
		/// </summary>
		public bool DBExists
		{
			get
			{
				return dvAccessExists;
			}
		}
		#endregion
	
		#region getset
		/// <summary>
		/// Returns null while no query has succeeded yet, or after the latest one failed, even
		/// though the view may still hold an older table.
		/// </summary>
		public DataView GetDataView 
		{
			get
			{
				if(dvAccessExists)
					return dvAccessLevel;
				else
					return null;

			}
		}
		#endregion

		private void CreateDataView()
		{
			dvAccessLevel = new DataView();
		}

		/// <summary>
		/// Private because only the one-argument MakeStringAbleToReadMaster uses it. Unlike the
		/// public overload it does not filter by space, so it covers masters across all
		/// master_sp_id values.
		/// </summary>
		private void MakeMasterView(int intUserID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID) order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				// Fill throws on connection or SQL errors, which skips the two assignments below
				// and lands in the catch.
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				// Set only after the new table is attached, so a true flag never points at a
				// half-made result.
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				// The view keeps its previous Table here, and GetDataView hides it by returning
				// null.
				dvAccessExists = false;
			}
		}

		public void MakeMasterView(int intUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID) order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterCheckOutView(int intLoginUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, dbc_editmode, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID)) as master_list where " +
				"ed_kw_id = kw_id and kw_master_id = master_id and " +
				"kw_del_flag = 0 and ed_flag = 1 and " +
				"kw_sp_id = @SpaceID " +
				"and ed_us_id = @UserID " +
				"order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		/// <summary>
		/// Narrows the user's readable masters in the space to those having at least one item with
		/// kw_del_flag = 1. No dbc_editmode join, so edit state plays no part.
		/// </summary>
		public void MakeMasterDustView(int intLoginUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @UserID)) as master_list where " +
				"kw_master_id = master_id and " +
				"kw_sp_id = @SpaceID " +
				"and kw_del_flag = 1 " +
				"order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterStaffView(int intLoginUserID, int intUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, dbc_editmode, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"ed_kw_id = kw_id and kw_master_id = master_id and " +
				"kw_del_flag = 0 and " +
				"kw_sp_id = @SpaceID " +
				"and kw_us_id = @UserID " +
				"order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterCheckOutStaffView(int intLoginUserID, int intUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, dbc_editmode, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"ed_kw_id = kw_id and kw_master_id = master_id and kw_del_flag = 0 and " +
				"ed_flag = 1 and " +
				"kw_sp_id = @SpaceID " +
				"and ed_us_id = @LoginUserID " +
				"and kw_us_id = @UserID order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterDustStaffView(int intLoginUserID, int intUserID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"kw_master_id = master_id and " +
				"kw_sp_id = @SpaceID " +
				"and kw_del_flag = 1 " +
				"and kw_us_id = @UserID " +
				"order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@UserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@UserID"].Value = intUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterAppView(int intLoginUserID, int intAppID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, dbc_editmode, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"ed_kw_id = kw_id and kw_master_id = master_id and " +
				"kw_del_flag = 0 and " +
				"kw_sp_id = @SpaceID and kw_ap_id = @AppID order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@AppID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@AppID"].Value = intAppID;
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		public void MakeMasterCheckOutAppView(int intLoginUserID, int intAppID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, dbc_editmode, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"ed_kw_id = kw_id and kw_master_id = master_id and kw_del_flag = 0 and " +
				"ed_flag = 1 and " +
				"kw_sp_id = @SpaceID " +
				"and ed_us_id = @LoginUserID " +
				"and kw_ap_id = @AppID order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@AppID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@AppID"].Value = intAppID;
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}

		}

		public void MakeMasterDustAppView(int intLoginUserID, int intAppID, int intSpaceID)
		{
			SqlDataAdapter objAdapter = new SqlDataAdapter();
			DataSet dsMaster = new DataSet();

			string strSQL = "select distinct master_id, rtrim(master_name) master_name from dbc_know, (select distinct master_id, rtrim(master_name) master_name from dbc_master, dbc_master_group " +
				"where master_id = mg_master_id " +
				"and master_sp_id = @SpaceID and mg_accs <> 0 " +
				"and mg_gp_id in (select distinct ug_gp_id from dbc_user_group where ug_us_id = @LoginUserID)) as master_list where " +
				"kw_master_id = master_id and " +
				"kw_sp_id = @SpaceID " +
				"and kw_del_flag = 1 " +
				"and kw_ap_id = @AppID order by master_name";

			try
			{
				objAdapter.SelectCommand = new SqlCommand(strSQL,conAccessLevel);
				objAdapter.SelectCommand.Parameters.Add("@LoginUserID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@LoginUserID"].Value = intLoginUserID;
				objAdapter.SelectCommand.Parameters.Add("@AppID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@AppID"].Value = intAppID;
				objAdapter.SelectCommand.Parameters.Add("@SpaceID",SqlDbType.Int);
				objAdapter.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				objAdapter.Fill(dsMaster,"Masters");

				dvAccessLevel.Table = dsMaster.Tables["Masters"];
				dvAccessExists = true;
			}
			catch(Exception objError)
			{
				MessageBox.Show(objError.Message);
				dvAccessExists = false;
			}
		}

		/// <summary>
		/// Runs the space-free master query and turns its ids into one OR-joined condition on
		/// kw_master_id that a caller can put into a WHERE clause. As a side effect, GetDataView
		/// now returns this query's masters.
		/// </summary>
		public string MakeStringAbleToReadMaster(int intUserID)
		{
			MakeMasterView(intUserID);

			string strTemp = "";

			// GetDataView is null when the query failed, so the null test also catches query
			// errors before Table is read.
			if(GetDataView != null && GetDataView.Table.Rows.Count > 0)
			{
				foreach (DataRow drow in GetDataView.Table.Rows)
				{
					// The first row opens the parenthesis, and each later row adds " or ". For ids
					// 3 and 7 the loop builds "(kw_master_id = '3' or kw_master_id = '7'", and the
					// closing parenthesis is added below.
					if(strTemp == "")
						strTemp = "(";
					else
						strTemp = strTemp + " or ";

					// Ids are put in as quoted text, so the comparison depends on SQL Server
					// converting the literal to kw_master_id's type.
					strTemp = strTemp + "kw_master_id = '" + drow["master_id"].ToString() + "'";
				}
			}
			else
			{
				// With no readable masters, or when the master query failed, the clause becomes
				// "(kw_master_id = '0')". It still parses and matches only master id 0.
				strTemp = "(kw_master_id = '0'";
			}

			// Closes the parenthesis that both branches leave open.
			strTemp = strTemp + ")";

			return strTemp;
		}

		/// <summary>
		/// Same clause-building steps as the one-argument overload, but from the space-filtered
		/// query, so only masters in that space appear.
		/// </summary>
		public string MakeStringAbleToReadMaster(int intUserID, int intSpaceID)
		{
			MakeMasterView(intUserID, intSpaceID);

			string strTemp = "";

			if(GetDataView != null && GetDataView.Table.Rows.Count > 0)
			{
				foreach (DataRow drow in GetDataView.Table.Rows)
				{
					if(strTemp == "")
						strTemp = "(";
					else
						strTemp = strTemp + " or ";

					strTemp = strTemp + "kw_master_id = '" + drow["master_id"].ToString() + "'";
				}
			}
			else
			{
				// Same fallback as the one-argument overload, giving "(kw_master_id = '0')".
				strTemp = "(kw_master_id = '0'";
			}

			strTemp = strTemp + ")";

			return strTemp;
		}

	}

	/// <summary>
	/// Turns a file name into an Icon. Because the shell is asked to answer by extension, the file
	/// need not exist.
	/// </summary>
	public class ImgIcon
	{
		/// <summary>
		/// Hold the value that SHGetFileInfo returned for the last small and large request
		/// respectively.
		/// </summary>
		private	IntPtr	hImageSmall;
		private IntPtr	hImageLarge; 

		public ImgIcon()
		{
		}

		/// <summary>
		/// iOpt 0 asks for the large icon, and any other value asks for the small one. Each call
		/// returns a new Icon that the caller owns and may Dispose.
		/// </summary>
		public Icon GetFile(String strFile, int iOpt)
		{
				
			Shell32.SHFILEINFO shinfo = new Shell32.SHFILEINFO();
			// SHGFI_ICON is what makes the shell fill hIcon. Without it shinfo.hIcon stays zero.
			// SHGFI_USEFILEATTRIBUTES lets the shell answer by extension, without the file.
			if (iOpt == 0)  hImageLarge = Shell32.SHGetFileInfo(strFile, 0, 
				ref shinfo, (uint)Marshal.SizeOf(shinfo), 
				Shell32.SHGFI_ICON | Shell32.SHGFI_LARGEICON | Shell32.SHGFI_USEFILEATTRIBUTES);
			else hImageSmall = Shell32.SHGetFileInfo(strFile, 0, 
				ref shinfo, (uint)Marshal.SizeOf(shinfo), 
				Shell32.SHGFI_ICON | Shell32.SHGFI_SMALLICON | Shell32.SHGFI_USEFILEATTRIBUTES);
				
			// Icon.FromHandle does not own the native handle that SHGetFileInfo put in shinfo,
			// so the icon is cloned and the handle destroyed.
			Icon icon = (Icon)Icon.FromHandle(shinfo.hIcon).Clone();
			// Safe to destroy here because the clone made on the line above is independent of the
			// native handle.
			Shell32.DestroyIcon(shinfo.hIcon);
			return icon;
		}


	}

	/// <summary>
	/// P/Invoke declarations for shell32.dll, and user32.dll's DestroyIcon for the icons it returns.
	/// </summary>
	internal class Shell32
	{
		////////////////shell32.dll
		[StructLayout(LayoutKind.Sequential)]
		public struct SHFILEINFO 
		{
			/// <summary>
			/// Filled only when SHGFI_ICON is among the flags; it stays zero if the call fails.
			/// </summary>
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;		
			/// <summary>
			/// 260 and 80 match the fixed char arrays of the native structure. The struct and the
			/// DllImport both use the default ANSI character set, so these sizes agree with the
			/// ANSI SHGetFileInfo.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string szDisplayName;		
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string szTypeName;		
		};	
		/// <summary>
		/// Zero, so OR-ing it adds nothing: large is what the shell returns whenever
		/// SHGFI_SMALLICON is absent.
		/// </summary>
		public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
		public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon
		public const uint SHGFI_ICON = 0x000000100;    // get icon
		/// <summary>
		/// With this flag, the dwFileAttributes argument (0 in GetFile) is used instead of reading
		/// the file from disk.
		/// </summary>
		public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
		/// <summary>
		/// cbFileInfo must be the marshaled size of SHFILEINFO, which GetFile gets from
		/// Marshal.SizeOf.
		/// </summary>
		[DllImport("shell32.dll")]
		public static extern IntPtr SHGetFileInfo(
			string pszPath,
			uint dwFileAttributes,
			ref SHFILEINFO psfi,
			uint cbFileInfo,
			uint uFlags);
		/// <summary>
		/// Frees an icon handle that SHGetFileInfo created; after this the handle may not be used
		/// again.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr hIcon);
	}
}
