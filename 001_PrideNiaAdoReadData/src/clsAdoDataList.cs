/*
 * Loads file records from a SQL Server database into a DataView that a Windows Forms grid can bind
 * to and edit. The caller builds the object with a connection and mode flags, sets CheckOutUserID
 * when checkout mode is on, and then calls CreateSqlCommand, which picks one base query. A fetch
 * method then wraps or extends that query with filters, fills a new DataSet table named DataList
 * and points the shared view at that table. GetDataView can add a thumbnail column, locks every
 * column except a few editable ones, and returns the view, or null when nothing has been loaded. A
 * second constructor skips the database and wraps a table the caller already has. Failures inside
 * the try blocks are shown in a message box instead of being rethrown, and a failed fill leaves
 * DBExists false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace PrideNia.AdoReadData
{
	/// <summary>
	/// clsAdoDataList ‚ÌŠT—v‚Ìà–¾‚Å‚·B
	/// </summary>
	public class clsAdoDataList
	{
		/// <summary>
		/// Joins each file to its record, its edit-mode row and that row's user, its master and its
		/// task. The same select list starts SelectAllDataSentence and the non-fax queries in
		/// CreateSqlCommand. The rtrim calls strip the padding from fixed-width text. Aliasing
		/// kw_id as bi_kw_id keeps it apart from ai_kw_id when this select is joined to the
		/// additional-info select.
		/// </summary>
		private const string SELECT_BASE_INFO = "select distinct file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
			"rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, rtrim(master_name) master_name, rtrim(tk_tasknm) tk_tasknm, " +
			"ed_flag, ed_us_id, rtrim(us_name) check_out_user from dbc_file,dbc_know, dbc_user, dbc_editmode, dbc_master, dbc_task where file_id = kw_file_id and " +
			"ed_kw_id = kw_id and ed_us_id = us_id and master_id = kw_master_id and tk_id = kw_tk_id";

		/// <summary>
		/// Set to true by a successful fill or by the table-wrapping constructor. GetDataView
		/// returns null while this is false, and a failed fill sets it back to false.
		/// </summary>
		private bool dvDataExists = false;
		/// <summary>
		/// When true, GetDataView adds an empty byte-array column named thumbnail to the table
		/// before it returns the view.
		/// </summary>
		private bool thumbnailFlag = false;
		/// <summary>
		/// The caller supplies this connection and the class only holds a reference to it. No shown
		/// code opens or closes it; SqlDataAdapter.Fill opens a closed connection for the call and
		/// returns it to the closed state afterwards.
		/// </summary>
		private SqlConnection conDataList;	//DB‚Æ‚ÌƒRƒlƒNƒVƒ‡ƒ“
		/// <summary>
		/// Only the first constructor creates this adapter. Every fetch method sets its
		/// SelectCommand to comSelectData just before Fill.
		/// </summary>
		private SqlDataAdapter daDataList;	//ƒf[ƒ^‚Ì“to—p
		/// <summary>
		/// The single view that GetDataView hands out. Each fetch swaps in a freshly filled Table
		/// and does not create a new view.
		/// </summary>
		private DataView dvDataList;		//“¾‚Äƒf[ƒ^‚ÌŠi”[æ
		/// <summary>
		/// CreateSqlCommand builds this command and every fetch method shares it. A fetch reads its
		/// text as the base query and then overwrites that text with the filtered form, so the
		/// command must exist before any fetch runs.
		/// </summary>
		private SqlCommand comSelectData;	//Select•¶‚ª“ü‚Á‚Ä‚¢‚éƒRƒ}ƒ“ƒhƒIƒuƒWƒFƒNƒg

		/// <summary>
		/// These three flags choose the base query in CreateSqlCommand. Fax mode is checked first,
		/// then checkout, then dust. If several flags are true, the first one in that order
		/// decides, except that dust still applies inside fax mode when checkout is false.
		/// </summary>
		private bool bFaxData = false;
		private bool bCheckOutData = false;
		private bool bDustData = false;
		private int  iCheckOutUserID = 0;

		/// <summary>
		/// Returns the full non-fax query with no mode filter. It joins the base_info and add_info
		/// derived tables on the record id, so it returns records whatever their delete flag, edit
		/// state or fax link.
		/// </summary>
		public static string SelectAllDataSentence
		{
			get
			{
				// add_info formats dates for display. Style 120 gives "yyyy-mm-dd hh:mi:ss" and
				// left 16 drops the seconds. The dashes then become slashes, and the space becomes
				// the newline that the C# "\n" puts inside the SQL literal, so a cell shows the
				// date above the time. Style 111 gives the short "yyyy/mm/dd" form.
				string strSelectAll = "select * from " + 
					"(select distinct file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
					"rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, rtrim(master_name) master_name, rtrim(tk_tasknm) tk_tasknm, " +
					"ed_flag, ed_us_id, rtrim(us_name) check_out_user from dbc_file,dbc_know, dbc_user, dbc_editmode, dbc_master, dbc_task where file_id = kw_file_id and " +
					"ed_kw_id = kw_id and ed_us_id = us_id and master_id = kw_master_id and tk_id = kw_tk_id) as base_info, " + 
					"(select distinct kw_id ai_kw_id, file_create, replace(replace(left(rtrim(convert(char, " +
					"file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, rtrim(convert(char, file_create, 111)) file_create_show_short, file_update, " +
					"replace(replace(left(rtrim(convert(char, file_update, 120)), 16), '-', '/'), ' ', '\n') file_update_show, " +
					"rtrim(convert(char, file_update, 111)) file_update_show_short, rtrim(file_content_type) file_content_type, kw_us_id, rtrim(us_name) create_user, kw_ap_id, " +
					"rtrim(ap_name) ap_name, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
					"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size, " +
					"file_size org_file_size from dbc_file, dbc_know, dbc_user, dbc_apkanri where file_id = kw_file_id and kw_ap_id = ap_id and kw_us_id = us_id) as add_info " +
					"where bi_kw_id = ai_kw_id";
				return strSelectAll;
			}
		}

		/// <summary>
		/// The same additional-info select that SelectAllDataSentence and CreateSqlCommand embed as
		/// add_info. For size, 0 bytes gives "0 KB" and under 512 gives "1 KB". Otherwise size/1024
		/// is rounded, formatted with money style 1 and stripped of ".00". For example, 1,536,000
		/// bytes gives 1500, then "1,500.00", then "1,500 KB". org_file_size keeps the raw byte
		/// count next to the text.
		/// </summary>
		private const string SELECT_ADD_INFO = "select distinct kw_id ai_kw_id, file_create, replace(replace(left(rtrim(convert(char, " +
			"file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, rtrim(convert(char, file_create, 111)) file_create_show_short, file_update, " +
			"replace(replace(left(rtrim(convert(char, file_update, 120)), 16), '-', '/'), ' ', '\n') file_update_show, " +
			"rtrim(convert(char, file_update, 111)) file_update_show_short, rtrim(file_content_type) file_content_type, kw_us_id, rtrim(us_name) create_user, kw_ap_id, " +
			"rtrim(ap_name) ap_name, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
			"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size, " +
			"file_size org_file_size from dbc_file, dbc_know, dbc_user, dbc_apkanri where file_id = kw_file_id and kw_ap_id = ap_id and kw_us_id = us_id";

		/// <summary>
		/// Fax-linked records joined to their dbc_fax row, with fax status, pages, retry count,
		/// number and a formatted fax time. Unlike the non-fax form, it ends in a plain where
		/// clause. That is why the fax branches in CreateSqlCommand, and the MakeFax methods, can
		/// append conditions with " and ".
		/// </summary>
		private const string SELECT_FAX_DATA = "select file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
			"fx_flag, fx_job_id, fx_status, fx_pages, fx_retry, kw_us_id, ed_us_id, rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, ed_flag, fx_faxnum,  " +
			"replace(replace(left(rtrim(convert(char, fx_date, 120)), 16), '-', '/'), ' ', '\n') fx_date, replace(replace(left(rtrim(convert(char, file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, " +
			"file_create, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
			"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size from dbc_file, dbc_know, dbc_editmode, dbc_fax " +
			"where file_id = kw_file_id and ed_kw_id = kw_id and fx_id = kw_fx_id";

		// public con¬‰¯q
		// Fax‚Ì”z’…Ø—£f[ƒ^‚ğ“¾‚é‚½‚ß‚É‚Í‚±‚ÌŒ`’®q‚ğg‚¤‚±‚Æ
		public clsAdoDataList (SqlConnection oSqlConnection, bool onlyFaxData, bool onlyCheckOutData, bool onlyDustData)
		{
			// This constructor does not build the command. CreateSqlCommand must follow before any
			// fetch method is called, and CheckOutUserID must be set first when checkout mode is
			// on.
			try
			{
				//‰Šú‰»
				conDataList = oSqlConnection;
				bFaxData = onlyFaxData;
				bCheckOutData = onlyCheckOutData;
				bDustData = onlyDustData;
				// The adapter and view start empty here; the fetch methods fill them later.
				CreateDataAdapter();
				CreateDataView();
			}
			catch (Exception exc)
			{
				// If this fails, the object is left only partly set up. The error is shown to the
				// user and not rethrown.
				MessageBox.Show(exc.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		} 

		// public conŸ“î
		public clsAdoDataList (SqlConnection oSqlConnection, System.Data.DataTable dt)
		{
			// Wraps a table the caller already has. No adapter or command is created, so this
			// object only serves GetDataView. The table must contain kw_name, kw_comment and
			// kw_del_flag columns, because GetDataView looks those up by name.
			try
			{
				//‰Šú‰»
				conDataList = oSqlConnection;
				CreateDataView();

				dvDataList.Table = dt;
				// Makes the first GetDataView call add the thumbnail column; setting ThumbnailFlag
				// before that call can turn this off.
				thumbnailFlag = true;
				// Marks data as present without any fill, so GetDataView returns the wrapped
				// table.
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		}

		public string BaseSQLSentence
		{
			get
			{
				// Returns the text as it currently stands. That is the mode's base query right
				// after CreateSqlCommand, and the filtered or extended form after a fetch method
				// has run.
				return comSelectData.CommandText;
			}
		}

		/// <summary>
		/// Write-only. It has to be set before CreateSqlCommand for the value to reach the checkout
		/// queries.
		/// </summary>
		public int CheckOutUserID
		{
			set
			{
				
				iCheckOutUserID = value;
			}
		}

		public bool ThumbnailFlag
		{
			set
			{
				// Only takes effect on later GetDataView reads, and only while a table is loaded.
				thumbnailFlag = value;
			}
		}

		/// <summary>
		/// False at first and after a failed fill. True once a fill or the table constructor has
		/// supplied data, even if the table has no rows.
		/// </summary>
		public bool DBExists
		{
			get
			{
				return dvDataExists;
			}
		}

		/// <summary>
		/// Prepares the table for editing every time it is read, so repeated reads reapply the same
		/// settings to the same table.
		/// </summary>
		public DataView GetDataView
		{
			get
			{
				// Without loaded data there is no table to prepare.
				if (dvDataExists)
				{
					if (thumbnailFlag)
					{
						// MakeThumbnailColumn checks whether the column already exists, so
						// repeated reads add it only once.
						MakeThumbnailColumn(dvDataList);
					}
					// Must run after the thumbnail column is added so that the column can be
					// reopened for writing.
					SetReadOnlyProperty();
					// Rows cannot be deleted through this view. A row is marked deleted by editing
					// kw_del_flag, which SetReadOnlyProperty leaves writable.
					dvDataList.AllowDelete = false;
					// Limits what a bound editor accepts: 40 characters for the name and 200 for
					// the comment. Every query in CreateSqlCommand selects both columns.
					dvDataList.Table.Columns["kw_name"].MaxLength = 40;
					dvDataList.Table.Columns["kw_comment"].MaxLength = 200;
					return dvDataList;
				}
				else
				{
					// Callers must check for null; DBExists gives the same answer in advance.
					return null;
				}
			}
		}

		private void CreateDataAdapter()
		{
			// The adapter holds no command until a fetch method assigns comSelectData to it.
			daDataList = new SqlDataAdapter();
		}

		private void CreateDataView()
		{
			// An empty view with no Table; it gets one from a fetch or from the table-wrapping
			// constructor.
			dvDataList = new DataView();
		}

		public void CreateSqlCommand()
		{
			// Builds a new command each time, so calling this again discards the text and
			// parameters left by an earlier fetch.
			comSelectData = new SqlCommand();
			comSelectData.Connection = conDataList;

			// Fax queries select fax columns from dbc_fax and leave out master, task and
			// application names. The non-fax queries join base_info and add_info and keep only
			// rows whose kw_fx_id is null.
			if (bFaxData)
			{
				// Fax checkout mode: records that are not deleted and are checked out (ed_flag =
				// 1), where the edit row belongs to the given user through ed_us_id.
				if (bCheckOutData)
				{
					comSelectData.CommandText = "select file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
						"fx_flag, fx_job_id, fx_status, fx_pages, fx_retry, kw_us_id, ed_us_id, rtrim(file_name) file_name, " +
						"rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, ed_flag, fx_faxnum,  " +
						"replace(replace(left(rtrim(convert(char, fx_date, 120)), 16), '-', '/'), ' ', '\n') fx_date, " +
						"replace(replace(left(rtrim(convert(char, file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, " +
						"file_create, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
						"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size " +
						"from dbc_file, dbc_know, dbc_editmode, dbc_fax where file_id = kw_file_id and ed_kw_id = kw_id and fx_id = kw_fx_id and kw_del_flag = 0 and ed_flag = 1 and ed_us_id = @CheckOutUserID";
					// The value is copied from iCheckOutUserID now, at build time.
					comSelectData.Parameters.Add("@CheckOutUserID", SqlDbType.Int);
					comSelectData.Parameters["@CheckOutUserID"].Value = iCheckOutUserID;
				}
				else if (bDustData)
				{
					// Fax dust mode: records marked deleted (kw_del_flag = 1), in any edit state.
					comSelectData.CommandText = "select file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
						"fx_flag, fx_job_id, fx_status, fx_pages, fx_retry, kw_us_id, ed_us_id, rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, ed_flag, fx_faxnum,  " +
						"replace(replace(left(rtrim(convert(char, fx_date, 120)), 16), '-', '/'), ' ', '\n') fx_date, replace(replace(left(rtrim(convert(char, file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, " +
						"file_create, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
						"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size from dbc_file, dbc_know, dbc_editmode, dbc_fax " +
						"where file_id = kw_file_id and ed_kw_id = kw_id and fx_id = kw_fx_id and kw_del_flag = 1";
				}
				else
				{
					// Default fax mode: every fax-linked record not marked deleted.
					comSelectData.CommandText = "select file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
						"fx_flag, fx_job_id, fx_status, fx_pages, fx_retry, kw_us_id, ed_us_id, rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, ed_flag, fx_faxnum,  " +
						"replace(replace(left(rtrim(convert(char, fx_date, 120)), 16), '-', '/'), ' ', '\n') fx_date, replace(replace(left(rtrim(convert(char, file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, " +
						"file_create, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
						"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size from dbc_file, dbc_know, dbc_editmode, dbc_fax " +
						"where file_id = kw_file_id and ed_kw_id = kw_id and fx_id = kw_fx_id and kw_del_flag = 0";
				}
			}
			else if (bCheckOutData)
			{
				// Non-fax checkout mode. The user filter sits inside base_info on us_id, which
				// that select joins through ed_us_id, so it matches the user holding the checkout
				// and not the creator.
				comSelectData.CommandText = "select * from (" + 
					"select distinct file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
					"rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, rtrim(master_name) master_name, rtrim(tk_tasknm) tk_tasknm, " +
					"ed_flag, ed_us_id, rtrim(us_name) check_out_user from dbc_file,dbc_know, dbc_user, dbc_editmode, dbc_master, dbc_task where file_id = kw_file_id and " +
					"ed_kw_id = kw_id and ed_us_id = us_id and master_id = kw_master_id and tk_id = kw_tk_id and kw_del_flag = 0 and ed_flag = 1 " + 
					" and us_id = @CheckOutUserID and kw_fx_id is null) as base_info, " + 
					"(select distinct kw_id ai_kw_id, file_create, replace(replace(left(rtrim(convert(char, " +
					"file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, rtrim(convert(char, file_create, 111)) file_create_show_short, file_update, " +
					"replace(replace(left(rtrim(convert(char, file_update, 120)), 16), '-', '/'), ' ', '\n') file_update_show, " +
					"rtrim(convert(char, file_update, 111)) file_update_show_short, rtrim(file_content_type) file_content_type, kw_us_id, rtrim(us_name) create_user, kw_ap_id, " +
					"rtrim(ap_name) ap_name, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
					"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size, " +
					"file_size org_file_size from dbc_file, dbc_know, dbc_user, dbc_apkanri where file_id = kw_file_id and kw_ap_id = ap_id and kw_us_id = us_id) as add_info " +
					"where bi_kw_id = ai_kw_id";
				// The same checkout user id as in fax mode, read from iCheckOutUserID at build
				// time.
				comSelectData.Parameters.Add("@CheckOutUserID", SqlDbType.Int);
				comSelectData.Parameters["@CheckOutUserID"].Value = iCheckOutUserID;
			}
			else if (bDustData)
			{
				// Non-fax dust mode: deleted records with no fax link and no user filter.
				comSelectData.CommandText = "select * from (" +                         
					"select distinct file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
					"rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, rtrim(master_name) master_name, rtrim(tk_tasknm) tk_tasknm, " +
					"ed_flag, ed_us_id, rtrim(us_name) check_out_user from dbc_file,dbc_know, dbc_user, dbc_editmode, dbc_master, dbc_task where file_id = kw_file_id and " +
					"ed_kw_id = kw_id and ed_us_id = us_id and master_id = kw_master_id and tk_id = kw_tk_id and kw_del_flag = 1 and kw_fx_id is null) as base_info, " +
					"(select distinct kw_id ai_kw_id, file_create, replace(replace(left(rtrim(convert(char, " +
					"file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, rtrim(convert(char, file_create, 111)) file_create_show_short, file_update, " +
					"replace(replace(left(rtrim(convert(char, file_update, 120)), 16), '-', '/'), ' ', '\n') file_update_show, " +
					"rtrim(convert(char, file_update, 111)) file_update_show_short, rtrim(file_content_type) file_content_type, kw_us_id, rtrim(us_name) create_user, kw_ap_id, " +
					"rtrim(ap_name) ap_name, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
					"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size, " +
					"file_size org_file_size from dbc_file, dbc_know, dbc_user, dbc_apkanri where file_id = kw_file_id and kw_ap_id = ap_id and kw_us_id = us_id) as add_info " +
					"where bi_kw_id = ai_kw_id";
			}
			else //Private
			{
				// Default non-fax mode: records that are neither deleted nor fax-linked, with no
				// edit-state or user filter.
				comSelectData.CommandText = "select * from (" + 
					"select distinct file_thumbnail_flag, kw_del_flag, file_id, kw_id bi_kw_id, kw_sp_id, kw_master_id, kw_tk_id, kw_fx_id, " +
					"rtrim(file_name) file_name, rtrim(kw_name) kw_name, rtrim(kw_comment) kw_comment, rtrim(master_name) master_name, rtrim(tk_tasknm) tk_tasknm, " +
					"ed_flag, ed_us_id, rtrim(us_name) check_out_user from dbc_file,dbc_know, dbc_user, dbc_editmode, dbc_master, dbc_task where file_id = kw_file_id and " +
					"ed_kw_id = kw_id and ed_us_id = us_id and master_id = kw_master_id and tk_id = kw_tk_id and kw_del_flag = 0 and kw_fx_id is null) as base_info, " +
					"(select distinct kw_id ai_kw_id, file_create, replace(replace(left(rtrim(convert(char, " +
					"file_create, 120)), 16), '-', '/'), ' ', '\n') file_create_show, rtrim(convert(char, file_create, 111)) file_create_show_short, file_update, " +
					"replace(replace(left(rtrim(convert(char, file_update, 120)), 16), '-', '/'), ' ', '\n') file_update_show, " +
					"rtrim(convert(char, file_update, 111)) file_update_show_short, rtrim(file_content_type) file_content_type, kw_us_id, rtrim(us_name) create_user, kw_ap_id, " +
					"rtrim(ap_name) ap_name, case when file_size = 0 then '0 KB' when file_size < 512 then '1 KB' else " +
					"replace(convert(varchar, convert(money, round(convert(float, file_size)/1024, 0)), 1), '.00', '') + ' KB' end file_size, " +
					"file_size org_file_size from dbc_file, dbc_know, dbc_user, dbc_apkanri where file_id = kw_file_id and kw_ap_id = ap_id and kw_us_id = us_id) as add_info " +
					"where bi_kw_id = ai_kw_id";
			}
		}
		//--‚±‚±‚Üì‚±‚±---------------------------------------------------090924
		private void SetReadOnlyProperty()
		{
			//‚Í‚¶‚ß‚ÉReadOnly‚É
			foreach (DataColumn temp in dvDataList.Table.Columns)
			{
				// Locks every column first and then reopens only the editable ones, so any other
				// column a query returns stays read-only.
				temp.ReadOnly = true;
			}
			//‚»‚Ì‚ ReadOnly‚³‚¹‚È‚­‚Ä‚¢‚¢–¼‘O‚ð•t‚¯‚é
			dvDataList.Table.Columns["kw_name"].ReadOnly = false;
			dvDataList.Table.Columns["kw_comment"].ReadOnly = false;
			// Left writable so the delete mark can be changed through the view, since row deletion
			// itself is turned off.
			dvDataList.Table.Columns["kw_del_flag"].ReadOnly = false;
			// The thumbnail column is only present after MakeThumbnailColumn has run.
			if (dvDataList.Table.Columns.Contains("thumbnail"))
			{
				dvDataList.Table.Columns["thumbnail"].ReadOnly = false;
			}
		}
		//--‚±‚±‚Ü‚Å---------------------------------------------------090924

		// public cons‘Sãƒf[ƒ^là‚¢‚Â‚ğ•\¦‚·‚é•K—v‚ªÜ‚Á‚ÆB
		// @‚±‚ÌŠÖ”‚ğ‚Á‚Ä‚¢‚é‚Æ‚±‚ë‚ÍEditmode‚ğfalse‚É‚·‚é’Ç‰ÁƒpƒOƒ‰ƒ€‚ğì‚é‚Ì‚ª…‚Æ‚ÌÛA
		// ‚±‚ÌŠÖ”‚ª—“‰º‚·‚é‚ûŠÔ‚É‘®«•Ï‚¦‚¿‚áE¢Š«–‚‚É•ÏX‚³‚ê‚é
		public void AllData(int intLoginUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Lists every record the login user may read, across all spaces. The mode's base query
			// becomes the derived table all_datalist. The condition returned by
			// clsCheckAccessLevel is pasted in as raw where-clause text, and rows are ordered by
			// file_id.
			DataSet curAllDataList;
			string strAllDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			curAllDataList = new DataSet();

			//éŒ¾
			strAllDataSQL = sqlcom.CommandText;
			// The access helper gets the same connection the class holds.
			access = new clsCheckAccessLevel(conDataList);

			//‘S‚Ä‚ÌƒXƒy[ƒX‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where " + access.MakeStringAbleToReadMaster(intLoginUserID) + " order by file_id";

			//ƒf[ƒ^‚ğæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				// The adapter runs the shared command object, so rewriting its text on the next
				// line changes what Fill executes.
				daDataList.SelectCommand = sqlcom;
				// The filtered text stays on comSelectData after this call; CreateSqlCommand is
				// what restores the mode's base query.
				sqlcom.CommandText = strAllDataSQL;
				// Each call fills a new DataSet, so the view ends up on a fresh table named
				// DataList.
				daDataList.Fill(curAllDataList, "DataList");
				// The view switches to the new table; any earlier table is no longer reachable
				// through it.
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				// On failure the view keeps whatever table it had, but DBExists becomes false, so
				// GetDataView returns null.
				dvDataExists = false;
			}
		}

		// public cons‘SƒXƒy[ƒXàƒf[ƒ^ì¬AƒXƒy[ƒX‚²‚Æ‚ÉƒCƒ“ƒXƒ^ƒ“ƒX‚ğì‚é‚Æ“¯ŠúŠÖŒW‚É‚È‚é‚©‚à
		public void BySpace(int intLoginUserID, int intSpaceID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Same flow as AllData, narrowed to one space through @SpaceID. The access helper also
			// receives the space id.
			DataSet curAllDataList;
			string strAllDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			curAllDataList = new DataSet();

			//éŒ¾
			strAllDataSQL = sqlcom.CommandText;
			access = new clsCheckAccessLevel(conDataList);

			//‘I‘ð‚µ‚½ƒXƒy[ƒX‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_sp_id = @SpaceID and " + access.MakeStringAbleToReadMaster(intLoginUserID, intSpaceID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				// The parameter is added to the shared command's collection; CreateSqlCommand
				// starts over with an empty collection.
				daDataList.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// By task
		public void ByTask(int intLoginUserID, int intSpaceID, int intTaskID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Narrows to one task inside one space. kw_tk_id comes from base_info, so the task
			// filter works in every non-fax mode.
			DataSet curAllDataList;
			string strAllDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			curAllDataList = new DataSet();

			//éŒ¾
			strAllDataSQL = sqlcom.CommandText;
			access = new clsCheckAccessLevel(conDataList);

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_sp_id = @SpaceID and kw_tk_id = @TaskID and " +
				access.MakeStringAbleToReadMaster(intLoginUserID, intSpaceID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				// Both parameters are bound by name, so the order they are added in does not
				// matter.
				daDataList.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				daDataList.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@TaskID"].Value = intTaskID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// By app
		public void ByApp(int intLoginUserID, int intSpaceID, int intAppID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Narrows to one application within a space using kw_ap_id. Only add_info provides
			// that column, so this needs a non-fax mode.
			DataSet curAllDataList;
			string strAllDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			curAllDataList = new DataSet();

			//éŒ¾
			strAllDataSQL = sqlcom.CommandText;
			access = new clsCheckAccessLevel(conDataList);

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_sp_id = @SpaceID and kw_ap_id = @AppID and " +
				access.MakeStringAbleToReadMaster(intLoginUserID, intSpaceID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				daDataList.SelectCommand.Parameters.Add("@AppID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@AppID"].Value = intAppID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// By staff
		public void ByStaff(int intLoginUserID, int intSpaceID, int intUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Filters on kw_us_id, the user that add_info reports as create_user, not on the
			// checkout user ed_us_id.
			DataSet curAllDataList;
			string strAllDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			curAllDataList = new DataSet();

			//éŒ¾
			strAllDataSQL = sqlcom.CommandText;
			access = new clsCheckAccessLevel(conDataList);

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_sp_id = @SpaceID and kw_us_id = @UserID and " +
				access.MakeStringAbleToReadMaster(intLoginUserID, intSpaceID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;
				daDataList.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@UserID"].Value = intUserID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^AN‚ÒƒCƒ“ƒXƒ^ƒ“ƒX‚ğì‚é
		public void ByMasterYear(int intLoginUserID, int intMasterID, int intYear)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Records under one master that were updated in a given year. datepart reads
			// file_update, which only add_info selects, so the fax queries cannot serve this. The
			// access condition is built without a space id.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;
			clsCheckAccessLevel access = new clsCheckAccessLevel(conDataList);

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and datepart(year, file_update) = @Year " +
				"and " + access.MakeStringAbleToReadMaster(intLoginUserID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@Year", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@Year"].Value = intYear;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^AN”‚ÒƒCƒ“ƒXƒ^ƒ“ƒX‚ğì‚é
		public void ByMasterYearMonth(int intLoginUserID, int intMasterID, int intYear, int intMonth)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Adds a datepart month test on file_update, so @Year and @Month together pick out one
			// calendar month. Month values outside 1 to 12 match no rows.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;
			clsCheckAccessLevel access = new clsCheckAccessLevel(conDataList);

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and datepart(year, file_update) = @Year " + 
				"and datepart(month, file_update) = @Month and " + access.MakeStringAbleToReadMaster(intLoginUserID) + " order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@Year", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@Year"].Value = intYear;
				daDataList.SelectCommand.Parameters.Add("@Month", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@Month"].Value = intMonth;


				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^‚²‚Æ‚Ìƒf[ƒ^‚½‚è‚ðŽæ“¾‚·‚éA”ñs‹@”\‚È‚Ì‚Å€ˆÚ‚Å‚«‚È‚©‚Á‚½
		public void ByMaster(int intMasterID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// This method, like the other ByMaster methods without a login user, adds no access
			// condition. It lists every record under the master that the mode query returns.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}
		
		// public consƒ}ƒXƒ^A¥®‚½‚è‚ÌƒCƒ“ƒXƒ^ƒ“ƒX
		public void ByMasterTask(int intMasterID, int intTaskID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Master plus task, with no access condition.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_tk_id = @TaskID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@TaskID"].Value = intTaskID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^AA‹Æ–¼‚Æ‚ÌƒCƒ“ƒXƒ^ƒ“ƒX
		public void ByMasterApp(int intMasterID, int intAppID) 
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Master plus application, through kw_ap_id from add_info.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_ap_id = @AppID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@AppID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@AppID"].Value = intAppID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}
		
		// public consƒ}ƒXƒ^–ˆ*²¯½‚Ì"ƒCƒ“ƒXƒ^ƒ“ƒX‚ðì‚é
		public void ByMasterStaff(int intMasterID, int intUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// Master plus creating user, through kw_us_id.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ğ•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_us_id = @UserID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@UserID"].Value = intUserID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^A¥®‚½‚è–ˆ*²¯½‚Ì"ƒCƒ“ƒXƒ^ƒ“ƒX‚ðì‚é
		public void ByMasterTaskStaff(int intMasterID, int intTaskID, int intUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ğì‚é
			SqlCommand sqlcom;
			// All three filters are joined with and, so a row must match every one of them.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ð•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_tk_id = @TaskID and kw_us_id = @UserID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@TaskID"].Value = intTaskID;
				daDataList.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@UserID"].Value = intUserID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^A¥®‚½‚èAƒ\ƒtƒg–¼‚Ì"ƒCƒ“ƒXƒ^ƒ“ƒX‚ðì‚é
		public void ByAppMasterTask(int intAppID, int intMasterID, int intTaskID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// The signature lists app, master, task while the where clause lists master, task,
			// app. Parameters are bound by name, so this is harmless.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ð•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_tk_id = @TaskID and kw_ap_id = @AppID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@TaskID"].Value = intTaskID;
				daDataList.SelectCommand.Parameters.Add("@AppID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@AppID"].Value = intAppID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// public consƒ}ƒXƒ^A¥®‚½‚èAƒXƒ^ƒbƒtAƒ\ƒtƒg–¼‚Ì"ƒCƒ“ƒXƒ^ƒ“ƒX‚ðì‚é
		public void ByAppMasterTaskStaff(int intAppID, int intMasterID, int intTaskID, int intUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Four filters joined with and. Ids that match no row give an empty table, which still
			// counts as loaded.
			DataSet curAllDataList = new DataSet();
			string strAllDataSQL;

			//éŒ¾
			sqlcom = comSelectData;
			strAllDataSQL = sqlcom.CommandText;

			//‘I‘ð‚µ‚½ƒ^ƒXƒN‚ÌƒAƒbƒvƒf[ƒg‰Â”\ƒtƒ@ƒCƒ‹‚ð•\¦‚·‚é
			strAllDataSQL = "select * from (" + strAllDataSQL + ") as all_datalist " + 
				"where kw_master_id = @MasterID and kw_tk_id = @TaskID and kw_ap_id = @AppID and kw_us_id = @UserID order by file_id";

			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@TaskID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@TaskID"].Value = intTaskID;
				daDataList.SelectCommand.Parameters.Add("@AppID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@AppID"].Value = intAppID;
				daDataList.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@UserID"].Value = intUserID;

				sqlcom.CommandText = strAllDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];

				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		//AllFaxData
		public void MakeAllFaxData(int intLoginUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Fax listing of everything the login user may read. The fax base query already ends
			// in conditions, so the access condition and ordering are appended with " and "
			// instead of wrapping the query in a derived table.
			DataSet curAllDataList = new DataSet();
			string strAllFaxDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			access = new clsCheckAccessLevel(conDataList);

			//éŒ¾
			strAllFaxDataSQL = sqlcom.CommandText  + " and " + access.MakeStringAbleToReadMaster(intLoginUserID) + " order by file_id";


			//ƒf[ƒ^‚ðæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				daDataList.SelectCommand = sqlcom;
				// Like the wrapping methods, this leaves the appended text on the shared command.
				sqlcom.CommandText = strAllFaxDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}

		}

		// MakeFaxDataBySpace
		public void MakeFaxDataBySpace(int intLoginUserID, int intSpaceID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Adds a space filter on kw_sp_id and passes the space id to the access helper.
			DataSet curAllDataList = new DataSet();
			string strAllFaxDataSQL;
			clsCheckAccessLevel access;

			//‰Šú‰»
			sqlcom = comSelectData;
			access = new clsCheckAccessLevel(conDataList);

			//éŒ¾
			strAllFaxDataSQL = sqlcom.CommandText + " and kw_sp_id = @SpaceID and " + access.MakeStringAbleToReadMaster(intLoginUserID, intSpaceID) + " order by file_id";


			//ƒf[ƒ^‚ðæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@SpaceID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@SpaceID"].Value = intSpaceID;

				sqlcom.CommandText = strAllFaxDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}

		}

		// MakeFaxDataByMaster
		public void MakeFaxDataByMaster(int intMasterID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Fax records under one master, with no access condition.
			DataSet curAllDataList = new DataSet();
			string strAllFaxDataSQL;

			//‰Šú‰»
			sqlcom = comSelectData;

			//éŒ¾
			strAllFaxDataSQL = sqlcom.CommandText + " and kw_master_id = @MasterID order by file_id";


			//ƒf[ƒ^‚ðæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				daDataList.SelectCommand = sqlcom;
				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;

				sqlcom.CommandText = strAllFaxDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}

		}

		// MakeFaxDataByMasterFax
		public void MakeFaxDataByMasterFax(int intMasterID, bool boolFax)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Also filters on fx_flag, which only the fax queries select.
			DataSet curAllDataList = new DataSet();
			string strAllFaxDataSQL;

			//‰Šú‰»
			sqlcom = comSelectData;

			//éŒ¾
			strAllFaxDataSQL = sqlcom.CommandText + " and kw_master_id = @MasterID and fx_flag = @FaxFlag order by file_id";


			//ƒf[ƒ^‚ðæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				daDataList.SelectCommand = sqlcom;

				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				// Sent as SqlDbType.Bit, so true becomes 1 and false becomes 0.
				daDataList.SelectCommand.Parameters.Add("@FaxFlag", SqlDbType.Bit);
				daDataList.SelectCommand.Parameters["@FaxFlag"].Value = boolFax;

				sqlcom.CommandText = strAllFaxDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}

		}

		// MakeFaxDataByMasterFaxStaff
		public void MakeFaxDataByMasterFaxStaff(int intMasterID, bool boolFax, int intUserID)
		{
			//——p‚·‚éS‚Ä‚Ì•Ï”“™‚ðì‚é
			SqlCommand sqlcom;
			// Same as MakeFaxDataByMasterFax, plus kw_us_id, which the fax query takes from
			// dbc_know.
			DataSet curAllDataList = new DataSet();
			string strAllFaxDataSQL;

			//‰Šú‰»
			sqlcom = comSelectData;

			//éŒ¾
			strAllFaxDataSQL = sqlcom.CommandText + " and kw_master_id = @MasterID and fx_flag = @FaxFlag and kw_us_id = @UserID order by file_id";


			//ƒf[ƒ^‚ðæ‚èo‚µ‚Ä‚µ‚Ü‚¤
			try
			{
				daDataList.SelectCommand = sqlcom;

				daDataList.SelectCommand.Parameters.Add("@MasterID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@MasterID"].Value = intMasterID;
				daDataList.SelectCommand.Parameters.Add("@FaxFlag", SqlDbType.Bit);
				daDataList.SelectCommand.Parameters["@FaxFlag"].Value = boolFax;
				daDataList.SelectCommand.Parameters.Add("@UserID", SqlDbType.Int);
				daDataList.SelectCommand.Parameters["@UserID"].Value = intUserID;

				sqlcom.CommandText = strAllFaxDataSQL;
				daDataList.Fill(curAllDataList, "DataList");
				dvDataList.Table = curAllDataList.Tables["DataList"];
				dvDataExists = true;
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message);
				dvDataExists = false;
			}
		}

		// private cons Explorer•\¦—p‚Ìƒf[ƒ^‚ÉƒTƒ€ƒlƒCƒ‹—p‚Ì—ñ‚ð’Ç‰Á‚·‚é
		private void MakeThumbnailColumn(DataView dvDataSource)
		{
			// Works on the table behind the view, so the column is added to the table itself and
			// any other view of it sees the column too.
			MakeThumbnailColumn(dvDataSource.Table);
		}

		// public cons Explorer•\¦—p‚Ìƒf[ƒ^‚ÉƒTƒ€ƒlƒCƒ‹—p‚Ì—ñ‚ð’Ç‰Á‚·‚é
		private void MakeThumbnailColumn(DataTable dtDataSource)
		{
			//ƒTƒ€ƒlƒCƒ‹—p‚Ì—ñ‚ðˆê“xì‚Á‚½‚çƒŠƒxƒŠƒx“o˜^‚·‚é

			try
			{
				// The Contains check makes repeat calls harmless, because GetDataView calls this
				// on every read while thumbnailFlag is set.
				if (!dtDataSource.Columns.Contains("thumbnail"))
				{
					// Every existing row gets DBNull in the new column; nothing in this class
					// fills it.
					dtDataSource.Columns.Add("thumbnail", System.Type.GetType("System.Byte[]"));
				}
			}
			catch(Exception exc)
			{
				// The error is shown and swallowed, so GetDataView carries on without the column.
				System.Windows.Forms.MessageBox.Show(exc.Message);
			}
		}
	} 
}
