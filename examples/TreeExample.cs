/*
 * Builds a five-level tree: server space, space 3, master 5, task 6 and task 7. Each node is
 * tagged with its type and id, and the root is added to a TreeView as the explorer would. It then
 * prints what clsTreeNode finds searching from and around the deepest task.
 */
using System;
using System.Windows.Forms;
using PrideNia.Data;
using PrideNia.Tree;

namespace PrideNia.Examples
{
	/// <summary>PrideNia.Tree: searches and root checks over a small tree of NodeProperty tags, as the explorer builds it.</summary>
	public static class TreeExample
	{
		/// <summary>
		/// Makes a node whose Tag is the NodeProperty that clsTreeNode reads; children are added
		/// under it in the order given.
		/// </summary>
		public static TreeNode Node(string text, FixedType.Node type, int id, params TreeNode[] children)
		{
			TreeNode node = new TreeNode(text, children);
			node.Tag = new NodeProperty { NodeType = type, NodeID = id };
			return node;
		}

		public static int Run(string[] args)
		{
			TreeNode task = Node("見積", FixedType.Node.Task, 7);
			TreeNode root = Node("サーバ", FixedType.Node.ServerSpace, 0,
				Node("営業部", FixedType.Node.Space, 3,
					Node("顧客", FixedType.Node.Master, 5, Node("業務", FixedType.Node.Task, 6, task))));
			TreeView view = new TreeView();
			view.Nodes.Add(root);

			clsTreeNode tree = new clsTreeNode();
			// The match is read from SearchedNode afterwards, and ?. prints empty text when
			// nothing was found.
			tree.SelectNodeChild(root, FixedType.Node.Task, 7);
			Console.WriteLine("SelectNodeChild(Task, 7): " + tree.SearchedNode?.Text);
			Console.WriteLine("SelectNodeParent(Master): " + tree.SelectNodeParent(task, FixedType.Node.Master)?.Text);
			Console.WriteLine("GetSpaceIdByNode: " + tree.GetSpaceIdByNode(task));
			Console.WriteLine("GetMasterIdByNode: " + tree.GetMasterIdByNode(task));
			Console.WriteLine("GetTaskIdByNode: " + tree.GetTaskIdByNode(task));
			Console.WriteLine("RootNodeIsServer: " + tree.RootNodeIsServer(task));
			Console.WriteLine("RootNodeIsLocal: " + tree.RootNodeIsLocal(task));
			Console.WriteLine("RootNodeIsCheckOut: " + tree.RootNodeIsCheckOut(task));
			Console.WriteLine("RootNodeIsDustBox: " + tree.RootNodeIsDustBox(task));
			Console.WriteLine("ExistNodeType(Master): " + tree.ExistNodeType(task, FixedType.Node.Master));
			return 0;
		}
	}
}
