/*
 * Bulk-registers a folder tree into a chosen FileBox: each subfolder becomes a task (業務) under its
 * parent folder's task, and each file with an extension inside such a subfolder is inserted under
 * that task. The dialog connects m_sqlCon to local or server storage according to m_nConnectTo and
 * fills the FileBox list in SetSpace. btnOK_Click validates the folder before starting
 * m_entryThread. The worker runs Entry and the recursive EntryAllFiles, committing one transaction
 * per task and per file on the shared connection, and it touches the UI only through Invoke.
 * Interruption uses m_entryRun, which holds the worker while the 中断 question is open, and
 * m_bCancel, which both threads read.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;

namespace PrideNia.Manager
{
  public class EntryDir : System.Windows.Forms.Form
  {
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.RadioButton radioServer;
    private System.Windows.Forms.RadioButton radioLocal;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.ComboBox comboSpace;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox txtDir;
    private System.Windows.Forms.Button btnRef;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.CheckBox checkSubDir;
    private System.Windows.Forms.Label lblMsg;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.ComponentModel.Container components = null;

    public EntryDir()
    {
      //
      // Windows フォーム デザイナ サポートに必要です。
      //
      InitializeComponent();
      m_clsDB = new CDBAccess();
      m_sqlCon = new SqlConnection();
      m_dsSpace = new DataSet();
      // The thread is built once here and started only in btnOK_Click, which disables OK
      // beforehand, so Start is reached at most once per dialog.
      m_entryThread = new Thread(new ThreadStart(this.Entry));
    }

    /// <summary>
    /// 使用されているリソースに後処理を実行します。
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows フォーム デザイナで生成されたコード
    /// <summary>
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.comboSpace = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.radioServer = new System.Windows.Forms.RadioButton();
      this.radioLocal = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.txtDir = new System.Windows.Forms.TextBox();
      this.btnRef = new System.Windows.Forms.Button();
      this.checkSubDir = new System.Windows.Forms.CheckBox();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.lblMsg = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.groupBox1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.comboSpace);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.radioServer);
      this.groupBox1.Controls.Add(this.radioLocal);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.groupBox1.Location = new System.Drawing.Point(16, 16);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(384, 80);
      this.groupBox1.TabIndex = 1;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "登録先";
      // 
      // comboSpace
      // 
      this.comboSpace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboSpace.Location = new System.Drawing.Point(96, 48);
      this.comboSpace.Name = "comboSpace";
      this.comboSpace.Size = new System.Drawing.Size(272, 20);
      this.comboSpace.TabIndex = 4;
      this.comboSpace.SelectedIndexChanged += new System.EventHandler(this.comboSpace_SelectedIndexChanged);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(8, 51);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(88, 23);
      this.label2.TabIndex = 3;
      this.label2.Text = "FileBox(&I):";
      // 
      // radioServer
      // 
      this.radioServer.Location = new System.Drawing.Point(232, 16);
      this.radioServer.Name = "radioServer";
      this.radioServer.Size = new System.Drawing.Size(144, 24);
      this.radioServer.TabIndex = 2;
      this.radioServer.Text = "ServerStorage[サーバ]";
      this.radioServer.CheckedChanged += new System.EventHandler(this.radioServer_CheckedChanged);
      // 
      // radioLocal
      // 
      this.radioLocal.Location = new System.Drawing.Point(104, 16);
      this.radioLocal.Name = "radioLocal";
      this.radioLocal.Size = new System.Drawing.Size(128, 24);
      this.radioLocal.TabIndex = 1;
      this.radioLocal.Text = "MyStorage[ローカル]";
      this.radioLocal.CheckedChanged += new System.EventHandler(this.radioLocal_CheckedChanged);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(8, 21);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(100, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "登録先の選択(&L):";
      // 
      // label3
      // 
      this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label3.Location = new System.Drawing.Point(24, 176);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(64, 23);
      this.label3.TabIndex = 2;
      this.label3.Text = "フォルダ名:";
      // 
      // txtDir
      // 
      this.txtDir.Location = new System.Drawing.Point(24, 200);
      this.txtDir.Name = "txtDir";
      this.txtDir.Size = new System.Drawing.Size(400, 19);
      this.txtDir.TabIndex = 3;
      this.txtDir.Text = "";
      // 
      // btnRef
      // 
      this.btnRef.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btnRef.Location = new System.Drawing.Point(432, 200);
      this.btnRef.Name = "btnRef";
      this.btnRef.Size = new System.Drawing.Size(24, 23);
      this.btnRef.TabIndex = 4;
      this.btnRef.Text = "...";
      this.btnRef.Click += new System.EventHandler(this.btnRef_Click);
      // 
      // checkSubDir
      // 
      this.checkSubDir.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.checkSubDir.Location = new System.Drawing.Point(24, 224);
      this.checkSubDir.Name = "checkSubDir";
      this.checkSubDir.Size = new System.Drawing.Size(200, 24);
      this.checkSubDir.TabIndex = 5;
      this.checkSubDir.Text = "サブフォルダの階層を全て登録する";
      // 
      // btnOK
      // 
      this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btnOK.Location = new System.Drawing.Point(272, 288);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(88, 23);
      this.btnOK.TabIndex = 6;
      this.btnOK.Text = "OK";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btnCancel.Location = new System.Drawing.Point(376, 288);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(88, 23);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = "キャンセル";
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // lblMsg
      // 
      this.lblMsg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.lblMsg.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.lblMsg.Location = new System.Drawing.Point(24, 256);
      this.lblMsg.Name = "lblMsg";
      this.lblMsg.Size = new System.Drawing.Size(440, 24);
      this.lblMsg.TabIndex = 8;
      // 
      // label4
      // 
      this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label4.Location = new System.Drawing.Point(24, 120);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(432, 16);
      this.label4.TabIndex = 9;
      this.label4.Text = "指定するフォルダの中には、サブフォルダが１つ以上存在しなければなりません。";
      // 
      // label5
      // 
      this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label5.Location = new System.Drawing.Point(24, 144);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(432, 23);
      this.label5.TabIndex = 10;
      this.label5.Text = "サブフォルダを業務として、ファイルを登録します。";
      // 
      // EntryDir
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
      this.ClientSize = new System.Drawing.Size(472, 325);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.lblMsg);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.checkSubDir);
      this.Controls.Add(this.btnRef);
      this.Controls.Add(this.txtDir);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.groupBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "EntryDir";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "フォルダ一括登録";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.EntryDir_Closing);
      this.Load += new System.EventHandler(this.EntryDir_Load);
      this.groupBox1.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    #region プロパティ
    /// <summary>
    /// Write-only; EntryDir_Load reads this initial target (0 local, 1 server), so set it before
    /// the dialog is shown.
    /// </summary>
    public int DBConnectTo
    {
      set{ m_nConnectTo = value; }
    }
    #endregion

    #region メソッド
    /// <summary>
    /// データベース接続
    /// </summary>
    private bool Connection()
    { 
      // Closing first lets the same connection be repointed when the user switches storage; the
      // string comes from m_clsDB for the current m_nConnectTo.
      m_sqlCon.Close();
      m_sqlCon.ConnectionString = m_clsDB.GetConnectionString( m_nConnectTo );

      // 2005/4/5 ウィンドウズアカウントで接続するために修正
      this.Cursor = Cursors.WaitCursor;
      try
      {
        m_sqlCon.Open();
      }
      catch( SqlException exp )
      {
        string szMsg;
				szMsg = String.Format( "{0}(サーバ名：{1})", exp.Message, m_clsDB.ServerName );
        this.Cursor = Cursors.Default;
				MessageBox.Show( this, szMsg, "確認",MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return false;
      }
      this.Cursor = Cursors.Default;
      // 2005/4/5 ウィンドウズアカウントで接続するために修正

      m_clsDB.Connection = m_sqlCon;
      // A user ID of 0 means this Windows login may not use the database; the connection is closed
      // and false returned, so callers skip SetSpace.
      this.m_nUserID = this.m_clsDB.GetUserID( System.Environment.UserName, null );
      
      if ( m_nUserID == 0 )
      {
        MessageBox.Show( this, "このログインユーザーは、選択されたデータベースを使用できません。",
          "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        this.m_sqlCon.Close();
        return false;
      }

      return true;
    }
    #endregion

    #region イベントハンドラ
    private void EntryDir_Load(object sender, System.EventArgs e)
    {
      // 2005/8/2 DBサーバに共有名の指定が無い場合は、サーバへのボタンを選択できない
      if ( m_clsDB.ServerName.Length == 0 ) {
        // Without a server name only local storage is offered, so any target passed through
        // DBConnectTo is overridden.
        m_nConnectTo = 0;
        radioServer.Enabled = false;
      }
      // 2005/8/2 DBサーバに共有名の指定が無い場合は、サーバへのボタンを選択できない

      if ( m_nConnectTo == 0 ) {
        // Checking a radio can raise radioServer_CheckedChanged, which connects as well;
        // Connection closes before opening, so the call below simply reconnects.
        radioLocal.Checked = true;
      } else {
        radioServer.Checked = true;
      }
      
      if ( Connection() )
        SetSpace();

      // Defaults to on; EntryAllFiles walks subfolders, and so creates tasks, only while this box
      // is checked.
      checkSubDir.Checked = true;
    }
    #endregion

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      // The button text doubles as the mode flag: btnOK_Click sets it to 中断 when the worker
      // starts, and otherwise a click just closes the dialog.
      if ( btnCancel.Text.Equals( "中断" ) )
      {
        // The worker waits before its next commit while the question is open, so it adds no more files.
        m_entryRun.Reset();
        DialogResult dlg = MessageBox.Show( this, "登録処理を中断します。", "確認", MessageBoxButtons.YesNo );
        
        if ( dlg == DialogResult.Yes )
        {
          // Setting this before Close stops the Closing handler from asking a second time, and ends
          // the worker where it waits.
          this.m_bCancel = true;
          this.Close();
        }
        m_entryRun.Set();
        return;
      }
      this.Close();
    }

    public int SelectedSpace{
      // Preselects a FileBox; SetSpace looks up this ID's name, selects the matching entry, then
      // overwrites the field with the combo's value.
      set{ this.m_nSpaceID = value; }
    }

    
    #region 接続先が変更されたときの処理
    private void radioLocal_CheckedChanged(object sender, System.EventArgs e)
    {

    }

    /// <summary>
    /// Switching between the two radios always toggles radioServer, so this handles both
    /// directions, with m_nConnectTo following radioLocal. If the new connection fails, the target
    /// is put back (local fails → m_nConnectTo 1 and radioServer checked) and the old one is
    /// reconnected; the FileBox list is reloaded only on success.
    /// </summary>
    private void radioServer_CheckedChanged(object sender, System.EventArgs e)
    {
      if ( radioLocal.Checked ) {
        m_nConnectTo = 0;
      } else {
        m_nConnectTo = 1;
      }
      // 接続に失敗したとき戻す
      if( Connection() == false )
      {
        if (radioLocal.Checked ) {
          m_nConnectTo = 1;
          radioServer.Checked = true;
        } else {
          m_nConnectTo = 0;
          radioLocal.Checked = true;
        }
        Connection();
        return;
      }
      else
      {
        SetSpace();
      }
    }

    private void SetSpace()
    {
      m_dsSpace = m_clsDB.GetSpaceByUserID( this.m_nUserID, "in (2, 3)" );

      comboSpace.DataSource = m_dsSpace.Tables[0];
      comboSpace.DisplayMember = "sp_name";
      comboSpace.ValueMember = "sp_id";

      // The preselected FileBox is matched by name against the user's list, falling back to index
      // 0 when absent. Example: m_nSpaceID names B and the list is A, B → nCombo is 1.
      DataSet ds = m_clsDB.GetSpaceByID( m_nSpaceID, null );
      string szSpace = "";
      
      if ( ds.Tables[0].Rows.Count != 0 )
      {
        DataRow dr;
        dr = ds.Tables[0].Rows[0];
        szSpace = dr["sp_name"].ToString();
      }

      int nCombo = 0;

      for( int i = 0; i < m_dsSpace.Tables[0].Rows.Count; i++ )
      {
        if ( szSpace.Equals( m_dsSpace.Tables[0].Rows[i]["sp_name"].ToString() ) )
        {
          nCombo = i;
          break;
        }
      }

      // With an empty list nothing is selected and m_nSpaceID keeps its earlier value.
      if ( comboSpace.Items.Count != 0 )
      {
        comboSpace.SelectedIndex = nCombo;
        m_nSpaceID = (int)comboSpace.SelectedValue;
      }
    }
    #endregion

    private void btnRef_Click(object sender, System.EventArgs e)
    {
      FolderBrowserDialog dlg = new FolderBrowserDialog();
      dlg.ShowNewFolderButton = false;
      dlg.Description = "一括して登録するフォルダを指定してください。";
      DialogResult result = dlg.ShowDialog();

      if ( result != DialogResult.OK )
      {
        dlg.Dispose();
        return;
      }
      
      txtDir.Text = dlg.SelectedPath;
      dlg.Dispose();
    }

    /// <summary>
    /// Each check shows a warning and returns without starting anything: a FileBox is chosen, the
    /// folder exists and has a subfolder, the FileBox has at most two tasks, and the folder does
    /// not contain the FileBox's data folder.
    /// </summary>
    private void btnOK_Click(object sender, System.EventArgs e)
    {
      if ( comboSpace.SelectedValue == null )
      {
        MessageBox.Show( this, "FileBoxが選択されていません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }
      m_nSpaceID = (int)comboSpace.SelectedValue;

      if ( txtDir.Text.Length == 0 )
      {
        MessageBox.Show( this, "フォルダが指定されていません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }

      DirectoryInfo dirinfo = new DirectoryInfo( txtDir.Text );

      if ( dirinfo.Exists == false )
      {
        MessageBox.Show( this, "指定されたフォルダが存在しません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }

      DirectoryInfo[] dirs = dirinfo.GetDirectories();

      if ( dirs.Length == 0 )
      {
        MessageBox.Show( this, "指定されたフォルダには、登録するフォルダが含まれていません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }

      if ( m_clsDB.GetTaskCount( m_nSpaceID ) > 2 )
      {
        string szMsg = "指定されたFileBoxには、業務が設定されているため、一括登録は実行できません。";
        MessageBox.Show( this, szMsg, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }

      // 2006/4/12 指定したフォルダの中に、データフォルダがあるとまずいのでチェックを行う
      string szDataDir;
      DataSet dsDataDir = m_clsDB.GetSpaceByID( m_nSpaceID, null );

      // The data folder column depends on the target: the local path for storage 0, the share name
      // for server storage.
      if( m_nConnectTo == 0 )
        szDataDir = dsDataDir.Tables[0].Rows[0]["sp_localpath"].ToString();
      else
        szDataDir = dsDataDir.Tables[0].Rows[0]["sp_sharename"].ToString();

      // Drops the stored path's last character before comparing, so D:\Box\Data\ becomes
      // D:\Box\Data, the form a subfolder's FullName has.
      szDataDir = szDataDir.Substring( 0, szDataDir.Length - 1 );
      bool bInclude = CheckIncludeSpaceDir( szDataDir, txtDir.Text );
      if( bInclude == false )
      {
        string szMsg = "指定されたFileBoxのデータフォルダを含むフォルダは指定できません。";
        MessageBox.Show( this, szMsg, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning );
        return;
      }
      // 2006/4/12 指定したフォルダの中に、データフォルダがあるとまずいのでチェックを行う

      m_entry = new DBEntry();
      // The worker reuses this dialog's open connection; each insert later gets its own
      // transaction set on entry.
      m_entry.Connection = m_sqlCon;
      m_entry.SpaceID = this.m_nSpaceID;
      m_entry.ConnectTo = this.m_nConnectTo;
      m_entry.ServerName = m_clsDB.ServerName;
      m_entry.Comment = "";
      m_entry.UserID = 0;
      m_entry.TaskID = 0;

      m_entry.MasterID = m_clsDB.GetMasterMisettei( m_nSpaceID, null );

      // Locking the inputs keeps them steady for the worker, which reads txtDir and checkSubDir
      // while it runs.
      radioLocal.Enabled = false;
      radioServer.Enabled = false;
      comboSpace.Enabled = false;
      txtDir.Enabled = false;
      btnRef.Enabled = false;
      checkSubDir.Enabled = false;
      btnOK.Enabled = false;
      btnCancel.Text = "中断";

      m_entryThread.Start();
    }

    private void Entry()
    {
      try
      {
        m_nCount = 0;

        // Starts at the root with parent task 0, so files lying directly in the chosen folder are
        // not registered; its subfolders become top-level tasks.
        EntryAllFiles( this.m_entry, txtDir.Text, 0 );
      }
      catch( ThreadAbortException )
      {
      }

      // Reached only when the walk returns normally (finished, or stopped by a No answer or a task
      // error); after a confirmed 中断, the ThreadAbortException is raised again at the end of each
      // catch that takes it, so the thread ends before this point.
      string szResult;
      szResult = string.Format( "{0}個のファイルを登録しました。", m_nCount.ToString() );
      // The dialog's own thread shows the box and closes the dialog.
      this.Invoke( new MethodInvoker( delegate
      {
        MessageBox.Show( this, szResult, "確認", MessageBoxButtons.OK, MessageBoxIcon.Information );
        // The run is over: the Closing handler has nothing left to ask.
        this.m_bCancel = true;
        this.Close();
      } ) );
    }

    /// <summary>
    /// すべてのファイルを登録します
    /// </summary>
    private void EntryAllFiles( DBEntry entry, string folder, int nParentTask )
    {
      // A folder's own files are handled before its subfolders are walked.
      string[] files = Directory.GetFiles( folder );

      foreach( string strfullpath in files )
      {
        if ( this.m_bCancel == true )
          return;

        // ファイル登録処理
        if ( nParentTask != 0 )
        {
          FileInfo fileinfo = new FileInfo( strfullpath );
      
          if ( fileinfo.Extension.Length == 0 )
            continue;     

          entry.DataFullPath = strfullpath;
          // Example: report.pdf gives Extension .pdf, content type pdf and name report.
          entry.DataContent_Type = fileinfo.Extension.Substring(1);
          string strName = fileinfo.Name.Substring( 0, fileinfo.Name.Length-fileinfo.Extension.Length );
          string strMsg = string.Format( "ファイル:{0}を登録しました。", strName );
          entry.DataName = strName;

          // One transaction per file, so an error or an abort rolls back only that file, and
          // m_nCount counts committed files only.
          m_tran = m_sqlCon.BeginTransaction();
          entry.Transaction = m_tran;

          try
          {
            entry.TaskID = nParentTask;
            entry.Insert( false );
            // A safe point: the worker holds no lock here. It waits while the 中断 question is open,
            // and ends after はい; the catch below rolls this file back.
            m_entryRun.WaitOne();
            if ( this.m_bCancel == true )
              Thread.CurrentThread.Abort();
            m_tran.Commit();
            this.Invoke( new MethodInvoker( delegate { lblMsg.Text = strMsg; } ) );
            m_nCount++;
          }
          catch( ThreadAbortException )
          {
            m_tran.Rollback();
          }
          catch( Exception exp )
          {
            // The question is shown on the UI thread while the worker blocks for the answer; Yes
            // skips this file and goes on, No sets m_bCancel so each caller up the recursion
            // returns at its next check.
            m_tran.Rollback();
            string strMsg2;

            strMsg2 = "ファイルの登録でエラーが発生しました。\n\n";
            strMsg2 += exp.Message;
            strMsg2 += "\n\nこのファイルの登録はスキップされます。\n\nファイルの登録を続けますか？";
            DialogResult dlg = (DialogResult)this.Invoke( new Func<DialogResult>( delegate { return MessageBox.Show( this, strMsg2, 
              "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Information ); } ) );
            if ( dlg == DialogResult.No )
            {
              m_bCancel = true;
              return;
            }
          }
        }
      }

      DirectoryInfo dirinfo = new DirectoryInfo( folder );
      DirectoryInfo[] dirs = dirinfo.GetDirectories();

      // When unchecked no task is created, and since files are registered only under a task,
      // nothing below this folder is registered.
      if ( this.checkSubDir.Checked == true )
      {
        foreach( DirectoryInfo subdir in dirs )
        {
          if ( this.m_bCancel == true )
            return;

          m_tran = m_sqlCon.BeginTransaction();
          entry.Transaction = m_tran;
          int nTaskID = 0;
          try
          {
            // The task is committed before its files, and its new ID becomes the parent of both
            // the files and the subtasks in the recursive call, so the task tree mirrors the
            // folder tree.
            nTaskID = entry.InsertTask( subdir.Name, nParentTask, m_nSpaceID );
            m_tran.Commit();
          }
          catch( Exception exp )
          {
            // The run stops: no files can be registered without the folder's task.
            m_tran.Rollback();
            this.Invoke( new MethodInvoker( delegate { MessageBox.Show( this, "業務の登録でエラーが発生しました。\n\n" + exp.Message,
              "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning ); } ) );
            m_bCancel = true;
            return;
          }

          EntryAllFiles( entry, subdir.FullName, nTaskID );
        }
      }
    }

    /// <summary>
    /// While the worker runs, closing holds it at its next commit point and asks; No cancels the
    /// close, Yes sets m_bCancel so the released worker aborts and rolls back its pending file. An
    /// already set m_bCancel skips the question, which is how btnCancel_Click and Entry close
    /// without asking twice.
    /// </summary>
    private void EntryDir_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if ( !m_bCancel && this.m_entryThread.IsAlive )
      {
        m_entryRun.Reset();
        DialogResult dlg = MessageBox.Show( this, "登録処理を中断します。", "確認", MessageBoxButtons.YesNo );

        if ( dlg != DialogResult.Yes )
          e.Cancel = true;
        else
          m_bCancel = true;
        m_entryRun.Set();
      }
    }

    private void comboSpace_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      
    }

    private SqlConnection m_sqlCon;
    /// <summary>
    /// 0 for local storage, 1 for server; chooses the connection string and the data-folder column
    /// checked in btnOK_Click.
    /// </summary>
    private int m_nConnectTo;
    private CDBAccess m_clsDB;
    /// <summary>
    /// Replaced for every file and every task; once the run starts only the worker uses it.
    /// </summary>
    private SqlTransaction m_tran;
    private int m_nUserID;
    private int m_nSpaceID;
    private DataSet m_dsSpace;
    private DBEntry m_entry;
    private Thread m_entryThread;
    /// <summary>
    /// Starts signalled so the worker runs; the UI thread resets it while a 中断 question is open.
    /// </summary>
    private ManualResetEvent m_entryRun = new ManualResetEvent( true );
    /// <summary>
    /// Written by both threads: the UI sets it to stop, the worker on No or a task error; it also
    /// tells EntryDir_Closing not to ask.
    /// </summary>
    private bool m_bCancel = false;
    /// <summary>
    /// Incremented only after a commit succeeds.
    /// </summary>
    private int m_nCount = 0;

    /// <summary>
    /// 指定ディレクトリがデータフォルダを含んでいるかチェック
    /// </summary>
    /// <param name="szSpaceDir">データフォルダ</param>
    /// <param name="szDir">指定フォルダ</param>
    public bool CheckIncludeSpaceDir( string szSpaceDir, string szDir )
    {
      // サブフォルダがあるかどうかをチェック

      DirectoryInfo dirInfo = new DirectoryInfo( szDir );
      // Walks every folder below szDir and returns false as soon as one's full path equals
      // szSpaceDir, ignoring case; szDir itself is not compared. Example: with data folder
      // D:\Box\Data, choosing D:\Box returns false.
      DirectoryInfo[] subDirInfo = dirInfo.GetDirectories();

      foreach( DirectoryInfo sub in subDirInfo ){
        // 一緒のフォルダだったら指定できない
        if( sub.FullName.ToUpper().Equals( szSpaceDir.ToUpper() ) )
          return false;
        // 一緒でなければサブフォルダをチェック
        if( CheckIncludeSpaceDir( szSpaceDir, sub.FullName ) == false )
          return false;
      }
      
      return true;
    }

  }
}
