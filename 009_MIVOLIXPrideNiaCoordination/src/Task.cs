/*
 * Holds a guidance task's ID, sub-ID and name as plain mutable properties, which default to 0, 0
 * and an empty string when the parameterless constructor is used.
 */
namespace MIVOLIX.PrideNia.Coordination
{
	/// <summary>
	/// ガイダンスタスクの属性情報
	/// </summary>
	public class Task
	{
		private uint _id = 0;
		private uint _subid = 0;
		private string _name = "";

		public Task()
		{
		}

		/// <summary>
		/// The name is stored as given, so a null argument replaces the empty-string default.
		/// </summary>
		public Task(uint id, uint subid, string name)
		{
			_id = id;
			_subid = subid;
			_name = name;
		}

		/// <summary>
		/// ID
		/// </summary>
		public uint ID
		{
			get { return _id; }
			set { _id = value; }
		}
		/// <summary>
		/// サブID
		/// </summary>
		public uint SubID
		{
			get { return _subid; }
			set { _subid = value; }
		}
		/// <summary>
		/// ガイダンスタスク名
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
	}
}
