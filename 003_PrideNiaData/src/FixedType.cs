/*
 * Nested enums that name the copy source (menu or drag), the node location, the node kinds and the
 * views.
 */
namespace PrideNia.Data
{
	public class FixedType
	{
		public FixedType()
		{
		}
		//コピーやペーストをメニューから実行したか、ドラッグ＆ドロップで実行したか区別するために使用
		public enum DataCopy
		{
			Menu = 0,
			Drag
		}
		//どちらのノードか？
		public enum Location
		{
			Local = 0,
			Server
		}
		//ノード番号
		public enum Node
		{
			/// <summary>
			/// Each enum starts at 0 and counts up by one, so ServerSpace is 0 and Dammy is 15.
			/// </summary>
			ServerSpace = 0,
			CheckOutServer,
			ServerDust,
			LocalSpace,
			CheckOutLocal,
			LocalDust,
			Space,
			Master,
			Task,
			App,
			Staff,
			SendFax,
			ReceiveFax,
			Year,
			Month,
			Dammy
		}
		//どのビュー？
		public enum View
		{
			Master = 0,
			Task,
			App,
			Staff,
			Calendar,
			Fax
		}
	}
}
