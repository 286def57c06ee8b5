using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Controls
{
    /// <summary>
    /// The folder tree. ShellOperations fills it; lazy children are loaded on expand, and a
    /// selection made by the user makes the main form show that folder.
    /// </summary>
    public class FolderTreeView : TreeView
    {
        /// <summary>
        /// Names of the entries that are no real folders (History Explorer tree, Included Folders,
        /// Filters and its lists). ShellOperations adds them while populating.
        /// </summary>
        public static List<string> virtualFolders = new List<string>();

        private bool showEntireFolderTree = true;
        private bool selecting;

        public FolderTreeView()
        {
            // PopulateTree expects five stock images: 0 desktop, 1 History Explorer tree,
            // 2 filters, 3 folder, 4 selected folder.
            ImageList = new ImageList();
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            foreach (Color color in new Color[] { Color.SteelBlue, Color.SeaGreen, Color.MediumPurple, Color.Goldenrod, Color.Orange })
            {
                Bitmap bitmap = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(new SolidBrush(color), 1, 4, 14, 10);
                    g.FillRectangle(new SolidBrush(color), 1, 2, 6, 3);
                    g.DrawRectangle(Pens.DimGray, 1, 4, 13, 9);
                }
                ImageList.Images.Add(bitmap);
            }
            HideSelection = false;
        }

        /// <summary>
        /// Rebuilds the tree: the whole folder tree, or only the History Explorer tree of included
        /// folders and filters.
        /// </summary>
        public void Populate(bool showEntireFolderTree)
        {
            this.showEntireFolderTree = showEntireFolderTree;
            selecting = true;
            BeginUpdate();
            try
            {
                virtualFolders.Clear();
                ShellOperations.PopulateTree(this, ImageList, showEntireFolderTree);
                // PopulateTree adds a single root node, so it is opened here.
                if (Nodes.Count > 0)
                    Nodes[0].Expand();
            }
            finally
            {
                EndUpdate();
                selecting = false;
            }
        }

        /// <summary>
        /// Selects the node showing path, loading the branches on the way, without telling the main
        /// form again.
        /// </summary>
        public void SelectPath(string path)
        {
            TreeNode node = FindNode(Nodes, Key(path));
            if (node == null || node == SelectedNode)
                return;
            selecting = true;
            SelectedNode = node;
            selecting = false;
        }

        private static string Key(string path)
        {
            return Utils.IncludeTrailingSlash(path).Replace('/', '\\').ToLowerInvariant();
        }

        /// <summary>
        /// A node whose folder holds the path is expanded and searched; other nodes are searched
        /// only through children already loaded (the root, My Computer, Included Folders).
        /// </summary>
        private TreeNode FindNode(TreeNodeCollection nodes, string key)
        {
            foreach (TreeNode node in nodes)
            {
                if ("DUMMYNODE".Equals(node.Tag))
                    continue;
                string nodeKey = Key(ShellOperations.GetFilePath(node));
                if (nodeKey == key)
                    return node;
                bool holdsPath = nodeKey != "" && key.StartsWith(nodeKey);
                if (holdsPath)
                    ShellOperations.ExpandBranch(node, ImageList, showEntireFolderTree);
                if (holdsPath || node.Nodes.Count > 0)
                {
                    TreeNode found = FindNode(node.Nodes, key);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            ShellOperations.ExpandBranch(e.Node, ImageList, showEntireFolderTree);
            base.OnBeforeExpand(e);
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            if (selecting || Utils.mainForm == null)
                return;
            string path = ShellOperations.GetFilePath(e.Node);
            if (path != "")
                Utils.mainForm.SetCurrentPath(path, true);
        }
    }
}
