/*
 * Defines an application exception with a settable reason code, and two modal dialogs.
 * MasterTaskTree reads the masters visible to a user in one space. It builds a tree with one root
 * per master. Under each root it nests that space's top-level tasks and, recursively, their
 * sub-tasks. It then reports the master and task the user picked. Callers set Connection, Accs,
 * Type and MasterID, then call the three-argument ShowDialog, which stores the space and user IDs
 * before Load fires. MsgDelete asks Yes/No about deleting a source file and exposes a checkbox for
 * reusing the answer on later files.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using Acrobat;
using System.Net.NetworkInformation;
using System.Data;
using JalviVio;


namespace PrideNia.Manager
{
/// <summary>
	/// MainDoc ̗͂O̒`B
	/// </summary>
	public class ManagerException : System.ApplicationException
	{
		/// <summary>
		/// Holds the message given to the constructor; Message returns it instead of the base
		/// message.
		/// </summary>
		String m_msg;

		// O̗R
		public enum enumReason
		{
			TragetFolderNotFound = 1,	// ]t@Cɑ݂Ȃꍇ
			ExtAppUnmatch = 2,			// g`q
			DiplicateFaxEntry = 3,		// FaxoٗL
			MaxDocument = 4,			// 33̓o^𒴂Ă
		}

		/// <summary>
		/// Starts at 0, which is not one of the named reasons, until the Reason setter is called.
		/// </summary>
		ManagerException.enumReason m_reason;

		// 󂯓nO̔ԍ̎擾B
		public ManagerException( String msg )
		{
			// Only the message is kept here; the reason must be set separately through Reason.
			m_msg = msg;
		}


		// b Z[W擾B
		public override string Message
		{
			get
			{
				return m_msg;
			}
		}
	
		// O̗R
		public ManagerException.enumReason Reason
		{
			get
			{
				return m_reason;
			}
			set
			{
				m_reason = value;
			}
		}
	}
}

namespace PrideNia.Manager
{
	/// <summary>
	/// MasterTaskTree : eʃNX
	/// </summary>
	public class MasterTaskTree : System.Windows.Forms.Form
	{
		#region C SqlConnection
		/// <summary> R}hInX^X
		/// </summary>
		private SqlConnection m_sqlCon;

		#endregion

		#region C Ʒ
		/// <summary> f[^Zbg
		/// </summary>
		private DataSet m_dsMaster;

		/// <summary> f[^ANZX
		/// </summary>
		private SqlDataAdapter m_da;

		/// <summary> CX^X}Vo[
		/// </summary>
		private int m_nMasterID;

		/// <summary> CX^X
		/// </summary>
		private int m_nTaskID;

		/// <summary> CX^X
		/// </summary>
		private ListType m_ListType;

		/// <summary> CX^X
		/// </summary>
		private int m_selectedTaskID;

		/// <summary> CX^X
		/// </summary>
		private int m_selectedMasterID;

		/// <summary> CX^X
		/// </summary>
		private int m_nSpaceID;

		/// <summary> CX^X
		/// </summary>
		private int m_nUserID;

		/// <summary> CX^X
		/// </summary>
		private string m_accs;

		/// <summary> f[^AZX
		/// </summary>
		private CDBAccess m_clsDB;

		/// <summary> f[^Zbg
		/// </summary>
		private DataSet m_dsSpace;
		#endregion

		#region Rg[
		private System.Windows.Forms.TreeView treeTask;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblSpace;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Rg[̎
		/// <summary>
		/// ֎g悤RgibvB
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Rrx
		/// <summary>
		/// Rrx
		/// </summary>
		public MasterTaskTree()
		{
			// Creates the controls before the data objects. The Connection setter later pushes its
			// value into m_clsDB, so m_clsDB must exist before that setter runs.
			InitializeComponent();
			m_dsMaster = new DataSet();
			m_da = new SqlDataAdapter();
			m_clsDB = new CDBAccess();
		}
		#endregion

		#region JReNA
		/// <summary>
		/// gp̃\[XĂ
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
		#endregion

		#region Windows tH[pRB
		private void InitializeComponent()
		{
			this.treeTask = new System.Windows.Forms.TreeView();
			this.label1 = new System.Windows.Forms.Label();
			this.lblSpace = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeTask
			// 
			this.treeTask.ImageIndex = -1;
			this.treeTask.Location = new System.Drawing.Point(16, 48);
			this.treeTask.Name = "treeTask";
			this.treeTask.SelectedImageIndex = -1;
			this.treeTask.Size = new System.Drawing.Size(304, 304);
			this.treeTask.TabIndex = 0;
			this.treeTask.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeTask_AfterSelect);
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "FileBox：";
			// 
			// lblSpace
			// 
			this.lblSpace.Location = new System.Drawing.Point(80, 16);
			this.lblSpace.Name = "lblSpace";
			this.lblSpace.Size = new System.Drawing.Size(344, 23);
			this.lblSpace.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(336, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(336, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// MasterTaskTree
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(424, 373);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblSpace);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.treeTask);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MasterTaskTree";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "任意項目／業務の選択";
			this.Load += new System.EventHandler(this.FormTree_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Connection
		/// <summary>
		/// RlNVZbg
		/// </summary>
		public SqlConnection Connection
		{
			set
			{
				m_sqlCon = value;
				// The same connection feeds both the direct SqlCommands built in this form and the
				// CDBAccess helper used in Load.
				m_clsDB.Connection = value;
			}
		}
		#endregion

		#region DBGetMaster
		private void DBGetMaster()
		{
			// Selects the masters in the current space that are linked through dbc_master_group to
			// any group the user belongs to. The {0} placeholder follows mg_accs, so the Accs text
			// must supply the rest of that condition.
			string master = 
				"select " +
				"master_id, master_cd, rtrim(master_name) master_name " +
				"from dbc_master " +
				"where master_sp_id = @master_sp_id " +
				"and master_id in (select distinct (mg_master_id) from dbc_master_group " +
				" where mg_accs {0} and mg_gp_id " +
				" in (select ug_gp_id from dbc_user_group where ug_us_id = @ug_us_id)) " +
				"order by rtrim(master_name)";

			// m_accs is inserted verbatim by string.Format. If Accs was never set, the placeholder
			// becomes empty and the SQL is left incomplete.
			string selectSQL = string.Format( master, m_accs);
 			
			SqlCommand command = new SqlCommand(selectSQL, m_sqlCon);

			command.Parameters.Add("@master_sp_id",SqlDbType.BigInt);
			command.Parameters.Add("@ug_us_id",SqlDbType.BigInt);

			command.Parameters[0].Value = m_nSpaceID;
			command.Parameters[1].Value = m_nUserID;

			// The shared adapter is re-pointed at each new query before Fill, so every call to
			// Fill runs the most recently assigned command.
			m_da.SelectCommand = command;
			
			try
			{
				m_da.Fill(m_dsMaster,"dbc_master");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// Nulling the data set is the failure signal that FormTree_Load checks right after
				// this call.
				m_dsMaster = null;
				return;
			}
		}
		#endregion
		
		#region FormTree_Load
		/// <summary>
		/// t@C𐶐
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormTree_Load(object sender, System.EventArgs e)
		{
			// A space ID of 0 means ShowDialog(form, space, user) was not used, so the tree stays
			// empty.
			if (m_nSpaceID == 0) return;
			m_dsSpace = m_clsDB.GetSpaceByID(m_nSpaceID, null);

			if (m_dsSpace.Tables[0].Rows.Count == 0) return;

			// Shows the first matching row's sp_name, replacing any text set through SpaceName.
			lblSpace.Text = m_dsSpace.Tables[0].Rows[0]["sp_name"].ToString();

			DBGetMaster();
			if (m_dsMaster==null) return;
			NodeTag tag;
			TreeNode rootNode;

			TreeNode InitNode = null;

			//qm[h̕
			TreeNode firstNode = null;
			
			// nIdx tracks the index of the root just added. This works because treeTask starts
			// empty and roots are appended in row order, so Nodes[nIdx] is the current master.
			int nIdx = 0;
			foreach( System.Data.DataRow dr in m_dsMaster.Tables[0].Rows)
			{
				rootNode = new TreeNode();
				tag = new NodeTag();
				tag.Type = NodeTag.NodeType.Master;
				tag.MasterID = Convert.ToInt32(dr["master_id"].ToString());

				rootNode.Tag = tag;
				rootNode.Text = dr["master_name"].ToString();
				if (firstNode == null) 
				{
					firstNode = rootNode;
				}
				// Remembers the root whose ID matches the MasterID passed in by the caller, so it
				// can be preselected.
				if( tag.MasterID == m_nMasterID ) 
				{
					InitNode = rootNode;
				}
				treeTask.Nodes.Add(rootNode);

				// Every master gets the same task subtree, because the task queries filter only by
				// space and not by master.
				AddNodeRootTask( treeTask, nIdx++ );
			}

			if( null != InitNode )
			{
				// Setting SelectedNode raises AfterSelect, which sets the selected master ID and
				// resets the selected task ID to 0.
				treeTask.SelectedNode = InitNode;
			}

			// In Task mode the relevant root is expanded so its tasks are visible: the preselected
			// master if one matched, otherwise the first master.
			if (m_ListType == ListType.Task)
			{
				if (InitNode != null)
				{
					InitNode.ExpandAll();
					treeTask.SelectedNode = InitNode;
				}
				else 
				{
					if (firstNode != null)
						firstNode.ExpandAll(); //qm[h̕WJ
				}
			}
		}
		#endregion

		#region AddNodeRootTask
		/// <summary>
		/// Adds the space's top-level tasks, those with a null tk_subid, under the root at
		/// nodeIndex. AddNodeTask then fills each one's descendants.
		/// </summary>
		private void AddNodeRootTask(System.Windows.Forms.TreeView tree, int nodeIndex)
		{
			DataSet ds = new DataSet();
			string taskName = "";

			// Fax M[hƎ擾Ȃ悤ɂB
			string selectSQL = 
				"select tk_id, rtrim(tk_tasknm) tk_tasknm from dbc_task where tk_sp_id = @tk_sp_id and tk_subid is null " + 
				"order by rtrim(tk_tasknm)";
			SqlCommand command = new SqlCommand(selectSQL, m_sqlCon);
			m_da.SelectCommand = command;

			command.Parameters.Add("@tk_sp_id",SqlDbType.BigInt);
			command.Parameters[0].Value = m_nSpaceID;
			try
			{
				// On a failed query the warning is shown and this master is left without children;
				// building the tree continues with the next master.
				m_da.Fill(ds,"dbc_task");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			TreeNode node;
			NodeTag tag;

			int nIdx = 0;
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				taskName = dr["tk_tasknm"].ToString();
				//Ŏgp->\Ȃ
				if (!taskName.Equals("Fax送信システム定義") && !taskName.Equals("Fax受信システム定義"))
				{
					node = new TreeNode();
					tag = new NodeTag();
					tag.Type = NodeTag.NodeType.Task;
					tag.TaskID = Convert.ToInt32(dr["tk_id"].ToString());

					node.Tag = tag;
					node.Text = taskName;
					tree.Nodes[nodeIndex].Nodes.Add(node);
					// nIdx increases only for tasks actually added. For example, if rows are A, a
					// skipped fax task, and B, then A is at child 0 and B at child 1.
					AddNodeTask(tree.Nodes[nodeIndex].Nodes[nIdx++], Convert.ToInt32(dr["tk_id"].ToString()));
				}
			}
		}
		#endregion

		/// <summary>
		/// Adds the child tasks of the given task recursively.
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="parentID"></param>
		private void AddNodeTask(System.Windows.Forms.TreeNode parentNode, int parentID)
		{
			// Each call runs one query and then recurses into every child row. A tree of N tasks
			// therefore costs N queries, and a cycle in tk_subid would never end.
			DataSet ds = new DataSet();
			string taskName = "";

			string selectSQL = 
				"select tk_id, rtrim(tk_tasknm) tk_tasknm from dbc_task where tk_sp_id = @tk_sp_id and tk_subid = @tk_subid " +
				"order by rtrim(tk_tasknm)";
			SqlCommand command = new SqlCommand(selectSQL, m_sqlCon);
			m_da.SelectCommand = command;

			command.Parameters.Add("@tk_sp_id",SqlDbType.BigInt);
			command.Parameters.Add("@tk_subid",SqlDbType.BigInt);

			command.Parameters[0].Value = m_nSpaceID;
			command.Parameters[1].Value = parentID;
			try
			{
				m_da.Fill(ds,"dbc_task");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			TreeNode node;
			NodeTag tag;
			int index;

			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				taskName = dr["tk_tasknm"].ToString();
					node = new TreeNode();
					tag = new NodeTag();
					tag.Type = NodeTag.NodeType.Task;
					tag.TaskID = Convert.ToInt32(dr["tk_id"].ToString());

					node.Tag = tag;
					node.Text = taskName;
					// Uses the index returned by Add so the recursive call attaches grandchildren
					// to the node just created.
					index = parentNode.Nodes.Add(node);
					AddNodeTask(parentNode.Nodes[index], tag.TaskID);
			}
		}

		#region btnCancel_Click
		/// <summary>
		/// LZbZ[W
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{	
			DialogResult = DialogResult.Cancel;
		}
		#endregion
		
		#region treeTask_AfterSelect
		private void treeTask_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{						
			// Every node built by this form carries a NodeTag, so the cast holds for nodes added
			// by FormTree_Load.
			NodeTag tag = (NodeTag)e.Node.Tag;
			if (tag.Type==NodeTag.NodeType.Task)
			{
				m_selectedTaskID = tag.TaskID;
				m_selectedMasterID = GetSelectedMasterID(e.Node);
			} 
			else
			{
				// A master node clears the task selection. In Task mode, btnOK_Click then rejects
				// the choice until a task node is picked.
				m_selectedTaskID = 0;
				m_selectedMasterID = tag.MasterID;
			}
		}
		#endregion

		#region GetSelectedMasterID
		/// <summary>
		/// Returns the master ID of the root node above the given node.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private int GetSelectedMasterID(TreeNode node)
		{
			// Climbs parent links until it reaches a master node. This ends because task nodes are
			// only ever added beneath a master root.
			NodeTag tag = (NodeTag)node.Tag;

			if (tag.Type == NodeTag.NodeType.Task)
			{
				return GetSelectedMasterID(node.Parent);
			} 
			else
			{
				return tag.MasterID;
			}
		}
		#endregion
			
		#region btnOK_Click
		/// <summary>
		/// Ȃɖ₢킹邽߂
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Master mode accepts a master-only selection, in which case SelectedTaskID stays 0.
			// Task mode requires a task node.
			if (m_ListType == ListType.Task && m_selectedTaskID == 0)
			{
				MessageBox.Show(this, "業務が選択されていません。", "確認", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			//pꗗAɑ
			DialogResult=DialogResult.OK;
		}
		#endregion

		#region SpaceName
		/// <summary>
		/// SpaceName
		/// </summary>
		public string SpaceName
		{
			set
			{
				this.lblSpace.Text = value;
			}
		}
		#endregion

		#region MasterID
		/// <summary>
		/// MasterID
		/// </summary>
		public int MasterID
		{
			get
			{
				return this.m_nMasterID;
			}
			set
			{
				this.m_nMasterID = value;
			}
		}
		#endregion
		
		#region TaskID
		/// <summary>
		/// TaskID
		/// </summary>
		public int TaskID
		{
			get
			{
				return this.m_nTaskID;
			}
			set
			{
				this.m_nTaskID = value;
			}
		}
		#endregion

		#region Type
		/// <summary>
		/// X^Ă邩QƂ邩
		/// </summary>
		public ListType Type
		{
			set
			{
				this.m_ListType = value;
			}
		}
		#endregion

		#region SelectedTaskID
		/// <summary>
		/// SelectedTaskID
		/// </summary>
		public int SelectedTaskID
		{
			get
			{
				return this.m_selectedTaskID;
			}
		}
		#endregion
		
		#region SelectedMasterID
		/// <summary>
		/// SelectedMasterID
		/// </summary>
		public int SelectedMasterID
		{
			get
			{
				return this.m_selectedMasterID;
			}
		}
		#endregion

		#region ShowDialog
		/// <summary>
		/// (Form)
		/// </summary>
		/// <returns></returns>
		public DialogResult ShowDialog( Form form, int nSpaceID, int nUserID)
		{
			this.m_nSpaceID = nSpaceID;
			this.m_nUserID = nUserID;
			// The IDs must be stored before base.ShowDialog, because that call raises Load, which
			// reads them.
			return base.ShowDialog(form);
		}
		#endregion
		
		#region C񋓌^
		/// <summary>
		/// NoXg
		/// </summary>
		public enum ListType
		{
			/// <summary>
			/// Master lets the user confirm a bare master. Task requires a task to be picked and
			/// expands the tree.
			/// </summary>
			Master = 1,
			Task = 2,
		}
		#endregion

		#region Accs
		/// <summary>
		/// Accs
		/// </summary>
		public string Accs
		{
			set
			{
				// Text spliced into the master query after mg_accs. See DBGetMaster.
				this.m_accs = value;
			}
		}
		#endregion

	}
}

namespace PrideNia.Manager
{

	/// <summary>
	/// Confirmation dialog for deleting the source file.
	/// </summary>
	public class MsgDelete : System.Windows.Forms.Form
	{
		#region Rg[̎
		/// <summary>
		/// ֎g悤RgibvB
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label label_Line1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Its state is read by callers through checkDelete after the dialog closes.
		/// </summary>
		private System.Windows.Forms.CheckBox checkDeleteNext;
		#endregion


		#region Rrx
		/// <summary>
		/// Rrx
		/// </summary>
		public MsgDelete()
		{
			InitializeComponent();
		}
		#endregion

		#region JReNA
		/// <summary>
		/// gp̃\[XĂ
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
			// Released after components, as in MasterTaskTree.
			base.Dispose( disposing );
		}
		#endregion

		#region Windows tH[pRB
		private void InitializeComponent()
		{
			this.label_Line1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.checkDeleteNext = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label_Line1
			// 
			this.label_Line1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label_Line1.Location = new System.Drawing.Point(8, 8);
			this.label_Line1.Name = "label_Line1";
			this.label_Line1.Size = new System.Drawing.Size(168, 16);
			this.label_Line1.TabIndex = 3;
			this.label_Line1.Text = "登録元のファイルを削除しますか？";
			// 
			// textBox1
			// 
			this.textBox1.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.textBox1.Location = new System.Drawing.Point(8, 24);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(392, 72);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "textBox1";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button1.Location = new System.Drawing.Point(120, 104);
			this.button1.Name = "button1";
			this.button1.TabIndex = 1;
			this.button1.Text = "はい";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.No;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button2.Location = new System.Drawing.Point(216, 104);
			this.button2.Name = "button2";
			this.button2.TabIndex = 0;
			this.button2.Text = "いいえ";
			// 
			// checkDeleteNext
			// 
			this.checkDeleteNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkDeleteNext.Location = new System.Drawing.Point(8, 136);
			this.checkDeleteNext.Name = "checkDeleteNext";
			this.checkDeleteNext.Size = new System.Drawing.Size(392, 16);
			this.checkDeleteNext.TabIndex = 2;
			this.checkDeleteNext.Text = "これ以降のファイルもこの選択を引き継ぎ、確認メッセージを表示しない。";
			// 
			// MsgDelete
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(410, 160);
			this.Controls.Add(this.checkDeleteNext);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label_Line1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MsgDelete";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "確認";
			this.Load += new System.EventHandler(this.MsgDelete_Load);
			this.Activated += new System.EventHandler(this.MsgDelete_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region MsgDelete_Load
		/// <summary>
		/// VKo^
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MsgDelete_Load(object sender, System.EventArgs e)
		{
			// Runs on both Load and Activated, so every time the dialog regains activation, focus
			// returns to the No button. This makes No the default when Enter is pressed.
			button2.Focus();
		}
		#endregion 

		#region MsgDelete_Closing
		/// <summary>
		/// VKo^
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MsgDelete_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Forces the No result when called.
			DialogResult = DialogResult.No;
		}
		#endregion 

		#region checkDelete
		/// <summary>
		/// VKo^
		/// </summary>
		public bool checkDelete
		{
			get
			{
				// Lets the caller reuse the user's answer for later files without showing the
				// dialog again.
				return checkDeleteNext.Checked;
			}
		}
		#endregion 
		
		#region FileName
		/// <summary>
		/// FileName
		/// </summary>
		public string FileName
		{
			set
			{
				// The multi-line, read-only text box shows the full path and scrolls when it is
				// long.
				this.textBox1.Text = value;
			}
		}
		#endregion

	}
}
