using System;

namespace PrideNia.Manager
{
	/// <summary>
	/// NodeTag : jG[g[p̖Ov`B
	/// </summary>
	internal class NodeTag
	{
		#region o
		/// <summary> ۂID
		/// </summary>
		private int m_nTaskID;
		/// <summary> ID
		/// </summary>
		private int m_nMasterID;
		/// <summary> ^ւ
		/// </summary>
		private NodeType m_Type;
		#endregion

		#region Rrx
		/// <summary>
		/// Rrx
		/// </summary>
		public NodeTag()
		{
		}
		#endregion

		#region TaskID
		/// <summary>
		/// ۂIDpvpeB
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

		#region MasterID
		/// <summary>
		/// IDpvpeB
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

		#region Туvpeб
		/// <summary>
		/// ^ւڂσvpeB
		/// </summary>
		public NodeType Type
		{
			get
			{
				return this.m_Type;
			}
			set
			{
				this.m_Type = value;
			}
		}
		#endregion

		#region C񋓌^
		/// <summary>
		/// m[h^Ώۂx`CӍƁ^
		/// </summary>
		public enum NodeType
		{
			/// <summary>
			/// Only the ID matching Type is filled in. Master nodes keep TaskID 0 and Task nodes
			/// keep MasterID 0, so the master of a task must be found from its root node.
			/// </summary>
			Master	= 1,
			Task	= 2,
		}
		#endregion
	}
}
