/*
 * Holds a node's kind and numeric ID as settable properties, defaulting to LocalSpace and 0.
 */
namespace PrideNia.Data
{
	public class NodeProperty
	{
		public NodeProperty()
		{
			
		}
		public FixedType.Node NodeType
		{
			get { return nodeType; }
			set { nodeType = value; }
		}
		public int NodeID
		{
			get { return nodeID; }
			set { nodeID = value; }
		}
		private FixedType.Node nodeType = FixedType.Node.LocalSpace;
		private int nodeID = 0;
	}
}
