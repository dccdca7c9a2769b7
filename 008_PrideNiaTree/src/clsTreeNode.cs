/*
 * Answers questions about where a node sits in a Windows Forms tree whose nodes each carry a
 * NodeProperty in Tag giving a NodeType and a NodeID. ReceiptNodeData builds the path from the
 * root down to a node, and most other methods scan that path for a node type to return an ID or a
 * yes/no answer. The RootNodeIs methods instead climb to the root and classify the node by the
 * root's type. SelectNodeChild searches downward and leaves its match in instance state, which is
 * read back through SearchedNode.
 */
using System;
using System.Windows.Forms;

using PrideNia.Data;

namespace PrideNia.Tree
{
    public class clsTreeNode
    {
        /// <summary>
        /// Holds the last match found by SelectNodeChild; it is meaningful only while
        /// retSearchedNodeExists is true.
        /// </summary>
        private TreeNode retSearchedNode = new TreeNode();
        /// <summary>
        /// Once set by a match, nothing in this class sets this back to false, so a later search
        /// that finds nothing leaves the earlier result in place.
        /// </summary>
        private bool retSearchedNodeExists = false;

        public TreeNode SearchedNode
        {
            get
            {
                // Returns null until a search has matched at least once.
                if (retSearchedNodeExists)
                    return retSearchedNode;
                else
                    return null;
            }
        }

        public void SetSearchedNodeNull()
        {
            // Only the node is cleared, not the flag, so SearchedNode returns null afterwards in
            // either case until another match is stored.
            this.retSearchedNode = null;
        }

        /// <summary>
        /// Searches tn and its whole subtree depth first, tn before its children. Each match
        /// overwrites the previous one, so the last match in that order is kept.
        /// </summary>
        public void SelectNodeChild(TreeNode tn, FixedType.Node nodType, int intNodeID)
        {
            try
            {

                //引数として受け取ったノードがお探しのものか探す

                if (((PrideNia.Data.NodeProperty)tn.Tag).NodeType == nodType && ((PrideNia.Data.NodeProperty)tn.Tag).NodeID == intNodeID)
                {

                    retSearchedNode = tn;
                    retSearchedNodeExists = true;

                }

                //渡ってきたノードの子ノード全てについて捜索(再帰呼び出し)

                foreach (TreeNode t in tn.Nodes)
                {

                    // Each recursive call has its own try/catch, so a child whose Tag is not a
                    // NodeProperty shows a message box and ends only that child's branch, while
                    // its siblings are still searched.
                    SelectNodeChild(t, nodType, intNodeID);

                }
            }
            catch (System.Threading.ThreadAbortException thre)
            {
                // Lets thread aborts pass upward instead of turning them into a message box like
                // other errors.
                throw thre;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

        }

        /// <summary>
        /// Returns tn itself or its nearest ancestor of the given type, since the path is scanned
        /// from its last slot (tn) toward the root, or null if the path has none.
        /// </summary>
        public TreeNode SelectNodeParent(TreeNode tn, FixedType.Node nodType)
        {
            TreeNode[] tn_cls = ReceiptNodeData(tn);
            for (int i = tn_cls.Length - 1; i >= 0; i -= 1)
            {
                if (((PrideNia.Data.NodeProperty)tn_cls[i].Tag).NodeType == nodType)
                    return tn_cls[i];

            }
            return null;
        }

        /// <summary>
        /// 指定したTreeNode以下の親のTreeNodeを配列として返す
        /// </summary>
        /// <param name="tn">含まれるかを調査するノード</param>
        /// <returns>指定したTreeNode以下のTreeNode型配列</returns>
        public TreeNode[] ReceiptNodeData(TreeNode tn)
        {
            // 渡ってきたノードの深さ(親で呼ばれている何を含めるか深さ)分の配列サイズをつくる
            TreeNode[] tn_cls = new TreeNode[tn.Level + 1];
            // Fills the array from the last slot backwards, so index 0 ends up as the root and the
            // last index as tn itself. The size comes from the node's Level, not from FullPath,
            // whose PathSeparator may also stand in a node's text.
            for (int i = tn_cls.Length - 1; i >= 0; i -= 1)
            {
                // For tn at Level 2 the array becomes [root, child of root, tn].
                tn_cls[i] = tn;
                tn = tn.Parent;
            }

            // Always has at least one entry: a root node has Level 0 and yields an array holding
            // only itself.
            return tn_cls;
        }

        /// <summary>
        /// ノードから親のスペースIDを探して返す
        /// </summary>
        public int GetSpaceIdByNode(TreeNode tn)
        {
            // Index 1 of the path is the node directly under the root. For a root node the path
            // has length 1 and the method returns 0.
            TreeNode[] tn_cls = ReceiptNodeData(tn);

            // スペースノードがタスク管理下、一番上にあるという仕様により
            if (tn_cls.Length > 1)
            {
                NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn_cls[1].Tag;
                return nodepro.NodeID;
            }
            return 0;
        }

        /// <summary>
        /// ノードから親のマスタIDを探して返す
        /// </summary>
        public int GetMasterIdByNode(TreeNode tn)
        {
            TreeNode[] tn_cls = ReceiptNodeData(tn);
            // Scans from the root downward, so if several Master nodes are on the path the one
            // nearest the root wins.
            foreach (TreeNode tnode in tn_cls)
            {
                NodeProperty nodepro = (PrideNia.Data.NodeProperty)tnode.Tag;
                if (nodepro.NodeType == FixedType.Node.Master)
                {
                    return nodepro.NodeID;
                }
            }
            // 0 means no Master node on the path, including tn itself.
            return 0;
        }

        /// <summary>
        /// ノードから親のタスクIDを探して返す
        /// </summary>
        public int GetTaskIdByNode(TreeNode tn)
        {
            TreeNode[] tn_cls = ReceiptNodeData(tn);
            // Scans upward from tn, so unlike the Master, Staff and App lookups this returns the
            // Task nearest to tn.
            for (int i = tn_cls.Length - 1; i >= 0; i -= 1)
            {
                NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn_cls[i].Tag;
                if (nodepro.NodeType == FixedType.Node.Task)
                    return nodepro.NodeID;
            }
            return 0;
        }

        /// <summary>
        /// ノードから親のスタッフIDを探して返す
        /// </summary>
        public int GetStaffIdByNode(TreeNode tn)
        {
            TreeNode[] tn_cls = ReceiptNodeData(tn);
            // Root first, as in GetMasterIdByNode, so the outermost Staff node on the path wins.
            foreach (TreeNode tnode in tn_cls)
            {
                NodeProperty nodepro = (PrideNia.Data.NodeProperty)tnode.Tag;
                if (nodepro.NodeType == FixedType.Node.Staff)
                {
                    return nodepro.NodeID;
                }
            }
            return 0;
        }

        /// <summary>
        /// ノードから親のアプリケーションIDを探して返す
        /// </summary>
        public int GetAppIdByNode(TreeNode tn)
        {
            TreeNode[] tn_cls = ReceiptNodeData(tn);
            // Root first, so the outermost App node on the path wins.
            foreach (TreeNode tnode in tn_cls)
            {
                NodeProperty nodepro = (PrideNia.Data.NodeProperty)tnode.Tag;
                if (nodepro.NodeType == FixedType.Node.App)
                {
                    return nodepro.NodeID;
                }
            }
            return 0;
        }

        /// <summary>
        /// 渡ってきたノードから親を辿っていき、サーバもしくはローカルスペースのノードであるか
        /// サーバもしくはローカルスペースのノードの場合true、なければfalse
        /// </summary>
        public bool RootNodeIsServerOrLocal(TreeNode tn)
        {
            // Climbs to the top-level node. Only its type decides the result, not the types of the
            // nodes in between.
            while (tn.Parent != null)
            {
                tn = tn.Parent;
            }

            NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn.Tag;
            // CheckOut and dust roots give false here even though RootNodeIsServer and
            // RootNodeIsLocal count them.
            if (nodepro.NodeType == FixedType.Node.ServerSpace || nodepro.NodeType == FixedType.Node.LocalSpace)
                return true;

            return false;
        }

        /// <summary>
        /// 渡ってきたノードから親を辿っていき、チェックアウトのスペースもしくはファイルノードであるか
        /// チェックアウトスペースもしくはファイルノードの場合true、なければfalse
        /// </summary>
        public bool RootNodeIsCheckOut(TreeNode tn)
        {
            // Same climb as RootNodeIsServerOrLocal. Only the root's type is tested.
            while (tn.Parent != null)
            {
                tn = tn.Parent;
            }

            NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn.Tag;
            if (nodepro.NodeType == FixedType.Node.CheckOutServer || nodepro.NodeType == FixedType.Node.CheckOutLocal)
                return true;

            return false;
        }

        /// <summary>
        /// 渡ってきたノードから親を辿っていき、ごみ箱のスペースもしくはファイルノードであるか
        /// ごみ箱スペースもしくはファイルノードの場合true、なければfalse
        /// </summary>
        public bool RootNodeIsDustBox(TreeNode tn)
        {
            // Same climb to the root as the other RootNodeIs methods.
            while (tn.Parent != null)
            {
                tn = tn.Parent;
            }

            NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn.Tag;
            if (nodepro.NodeType == FixedType.Node.ServerDust || nodepro.NodeType == FixedType.Node.LocalDust)
                return true;

            return false;
        }

        /// <summary>
        /// 渡ってきたノードから親を辿っていき、サーバスペースのノードであるか
        /// 問題なしならtrue、それ以外はfalse
        /// </summary>
        public bool RootNodeIsServer(TreeNode tn)
        {
            while (tn.Parent != null)
            {
                tn = tn.Parent;
            }

            NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn.Tag;
            // Groups the server space, server check-out and server dust roots together.
            // RootNodeIsLocal is the local counterpart.
            if (nodepro.NodeType == FixedType.Node.ServerSpace || nodepro.NodeType == FixedType.Node.CheckOutServer || nodepro.NodeType == FixedType.Node.ServerDust)
                return true;

            return false;
        }

        /// <summary>
        /// 渡ってきたノードから親を辿っていき、ローカルスペースのノードであるか
        /// 問題なしならtrue、それ以外はfalse
        /// </summary>
        public bool RootNodeIsLocal(TreeNode tn)
        {
            while (tn.Parent != null)
            {
                tn = tn.Parent;
            }

            NodeProperty nodepro = (PrideNia.Data.NodeProperty)tn.Tag;
            // Local space, local check-out and local dust roots count as local.
            if (nodepro.NodeType == FixedType.Node.LocalSpace || nodepro.NodeType == FixedType.Node.CheckOutLocal || nodepro.NodeType == FixedType.Node.LocalDust)
                return true;

            return false;
        }

        /// <summary>
        /// 指定したTreeNode以下のTreeNode型配列で指定したNodeが含まれるか調べて、含まれていればtrue、なければfalse
        /// </summary>
        /// <param name="tn">含まれるかを調査するノード</param>
        /// <param name="nodeType">調査するノードタイプ</param>
        /// <returns>含まれていればtrue、なければfalse</returns>
        public bool ExistNodeType(TreeNode tn, FixedType.Node nodeType)
        {

            // The path includes tn itself, so a node of the wanted type also matches.
            TreeNode[] tmptn = ReceiptNodeData(tn);

            foreach (TreeNode tn1 in tmptn)
            {

                if (((PrideNia.Data.NodeProperty)tn1.Tag).NodeType == nodeType)
                {

                    return true;

                }

            }

            return false;
        }
    }
}
