/*
 * Builds and lazily fills a Windows Forms folder tree from the Windows Shell namespace, and maps a
 * tree node back to a path string. PopulateTree caches the computer folder's title in
 * Utils.MyComputerString. AddRootNode then builds a desktop root whose children are shell folder
 * items, and it expands the computer node at once. CheckForSubDirs gives a node a placeholder
 * child when the shell reports subfolders, and ExpandBranch swaps that placeholder for real
 * children on demand. With showEntireFolderTree false, only the computer node is kept, renamed,
 * and ExpandBranchHelper shows just the folders in includedRootFolders, plus virtual filter nodes
 * whose text GetFilePath returns as their path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Shell32;
using HistoryExplorer.Client.Logic;

namespace HistoryExplorer.Client.Controls
{
    public class ShellOperations
    {
        /// <summary>
        /// Values handed to Shell.NameSpace to pick a special shell folder; PopulateTree uses
        /// MyComputer, and AddRootNode uses Desktop and DesktopDirectory.
        /// </summary>
        public enum ShellFolder
        {
            Desktop = 0x00,
            DesktopDirectory = 0x10,
            MyComputer = 0x11,
            MyDocuments = 0x05,
            MyPictures = 0x27,
            History = 34,
            Favorites = 0x06,
            Fonts = 0x14,
            ControlPanel = 0x03,
            TemporaryInternetFiles = 32,
            MyNetworkPlaces = 19,
            NetworkNeighborhood = 18,
            ProgramFiles = 38,
            RecentFiles = 8,
            StartMenu = 0x0B,
            Windows = 36,
            Printers = 4,
            RecycleBin = 10,
            Cookies = 33,
            ApplicationData = 26,
            SendTo = 9,
            StartUp = 7,
        }

        /// <summary>
        /// Gets the file path from the folder treeview
        /// </summary>
        /// <param name="tn"></param>
        /// <returns></returns>
        public static string GetFilePath(TreeNode tn)
        {
            try
            {
                // Virtual entries are recognised by display text. A real folder of the same name
                // carries its own FolderItem, whose name is its text.
                FolderItem fi = tn.Tag as FolderItem;
                // A node counts as virtual only if its text is registered and it lacks a
                // FolderItem of the same name. For example, the computer node renamed "Included
                // Folders" keeps a FolderItem whose Name is the computer title, so its text is
                // returned. A real folder named "Filters" has a matching Name, so it falls through
                // to its path.
                if (FolderTreeView.virtualFolders.Contains(tn.Text) && (fi == null || fi.Name != tn.Text))
                {
                    return tn.Text;
                }

                // A non-virtual node without a FolderItem tag throws here, and the catch turns
                // that into an empty string.
                string path = fi.Path;

                // Shell namespace items have paths starting with "::". Only the computer item is
                // kept as a node (see AddTreeNode), so its path is reported as its cached display
                // title.
                if (path.StartsWith("::"))
                {
                    path = Utils.MyComputerString;
                }

                return path;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Populate the treeview
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="imageList"></param>
        /// <param name="showEntireFolderTree"></param>
        public static void PopulateTree(TreeView tree, ImageList imageList, bool showEntireFolderTree)
        {
            try
            {
                //Create a shell class object
                Shell32.Shell shellObject = new ShellClass();

                //Get the my computer folder
                Shell32.Folder myComputerFolder = shellObject.NameSpace(ShellFolder.MyComputer);

                // This has to be set before AddRootNode runs. Both AddRootNode and AddTreeNode
                // compare node text against this title to find the computer node.
                Utils.MyComputerString = myComputerFolder.Title;

                //Count of image list - add icons (to avoid unnecessary duplicated icons)
                int listCount = imageList.Images.Count - 1;

                //Clear the nodes of the treeview
                tree.Nodes.Clear();

                Utils.LogDebug("l_d1", "");

                //Add the root nodes (desktop and mycomputer)
                AddRootNode(tree, ref listCount, imageList, ShellFolder.Desktop, true, showEntireFolderTree);

                Utils.LogDebug("l_d1", "");

                if (tree.Nodes.Count > 1)
                {
                    //Expand the my computer node programatically
                    tree.SelectedNode = tree.Nodes[1];
                    ExpandBranch(tree.Nodes[1], imageList, showEntireFolderTree);
                }
            }
            catch (Exception ex)
            {
                Utils.Log("PopulateTree", ex.Message);
            }
        }

        /// <summary>
        /// AddTreeNode sets this each time it builds the node for the computer item, so it holds
        /// the most recently built one.
        /// </summary>
        public static TreeNode myComputerNode = null;

        /// <summary>
        /// Adds desktop folder and mycomputer folder to the tree
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="imageCount"></param>
        /// <param name="imageList"></param>
        /// <param name="shellFolder"></param>
        /// <param name="getIcons"></param>
        /// <param name="showEntireFolderTree"></param>
        private static void AddRootNode(TreeView tree, ref int imageCount, ImageList imageList, ShellFolder shellFolder, bool getIcons, bool showEntireFolderTree)
        {
            // This is refilled on every population before any expansion. The ExpandBranch call
            // made inside the loop below already depends on it through ExpandBranchHelper.
            includedRootFolders = new List<string>(Logic.Folder.GetAllFolders(false));

            try
            {
                Shell32.Shell shellObject = new ShellClass();

                Utils.LogDebug("l_e1", "");

                //Get desktop folder
                Shell32.Folder desktopFolder = shellObject.NameSpace(shellFolder);

                Utils.LogDebug("l_e2", "");

                //Get subfolders and files of the desktop folder
                FolderItems fldrItems = desktopFolder.Items();

                Utils.LogDebug("l_e3", "");

                //Clear the nodes of the treeview
                tree.Nodes.Clear();

                Utils.LogDebug("l_e4", "");

                //Add the desktop as a root node
                TreeNode root = new TreeNode("Desktop", 0, 0);

                Utils.LogDebug("l_e5", "");

                Shell32.Folder desktopDirectoryFolder = shellObject.NameSpace(ShellFolder.DesktopDirectory);

                Utils.LogDebug("l_e6", "");

                // The root's FolderItem is looked up by matching the desktop directory's title
                // among its parent folder's items. If nothing matches, the root keeps a null Tag
                // and the text "Desktop".
                foreach (FolderItem fi in desktopDirectoryFolder.ParentFolder.Items())
                {
                    if (fi.Name == desktopDirectoryFolder.Title)
                    {
                        root.Tag = fi;

                        Utils.LogDebug("l_e8", "");

                        //Get the user name
                        root.Text = fi.Name;
                        break;
                    }
                }

                // In filtered mode the root is renamed and registered as virtual, so GetFilePath
                // returns "History Explorer Tree" rather than the desktop path.
                if (!showEntireFolderTree)
                {
                    root.Text = "History Explorer Tree";
                    FolderTreeView.virtualFolders.Add("History Explorer Tree");
                    root.ImageIndex = 1;
                    root.SelectedImageIndex = 1;
                }

                Utils.LogDebug("l_e9", "");

                //Add the desktop to the Treeview
                tree.Nodes.Add(root);

                Utils.LogDebug("l_e10", "");

                //Declare a tree node
                TreeNode tn;

                //Iterate through each folder of the desktop and ad it to the tree
                foreach (FolderItem fi in fldrItems)
                {
                    // A failing item is logged and skipped, so one bad shell entry does not stop
                    // the rest of the desktop from loading.
                    try
                    {
                        //If the item is a folder, then add it. The other option is
                        //if the item is a file
                        if (fi.IsFolder)
                        {
                            //Add the folder to the tree
                            tn = AddTreeNode(fi, ref imageCount, imageList, getIcons);

                            //If we succeeded in creating a node, add it as a child of the desktop node
                            if (tn != null)
                            {
                                if (showEntireFolderTree)
                                {
                                    root.Nodes.Add(tn);
                                    CheckForSubDirs(tn, imageList);
                                }

                                // In filtered mode this is the only branch that adds a desktop
                                // child, so every other desktop folder is left out.
                                if (tn.Text == Utils.MyComputerString)
                                {
                                    if (!showEntireFolderTree)
                                    {
                                        // The renamed node keeps the computer FolderItem, whose
                                        // Name no longer matches its text; that mismatch is what
                                        // GetFilePath uses to treat it as virtual.
                                        tn.Text = "Included Folders";
                                        FolderTreeView.virtualFolders.Add("Included Folders");
                                        root.Nodes.Add(tn);
                                        CheckForSubDirs(tn, imageList);
                                    }
                                    // ExpandBranch only acts when the sole child is the
                                    // placeholder, so CheckForSubDirs must run first. If the
                                    // computer has no qualifying children, no placeholder exists
                                    // and nothing is loaded.
                                    ExpandBranch(tn, imageList, showEntireFolderTree);
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("AddRootNode_Loop", ex.Message);
                    }
                }

                if (! showEntireFolderTree)
                {
                    // The filter nodes carry no Tag and never get a placeholder, so they cannot be
                    // expanded through ExpandBranch. Their registered text is what GetFilePath
                    // reports for them.
                    TreeNode filtersNode = new TreeNode("Filters");
                    FolderTreeView.virtualFolders.Add("Filters");
                    filtersNode.ImageIndex = 2;
                    filtersNode.SelectedImageIndex = 2;
                    root.Nodes.Add(filtersNode);

                    TreeNode mostRecentNode = new TreeNode("Most recently modified");
                    FolderTreeView.virtualFolders.Add("Most recently modified");
                    mostRecentNode.ImageIndex = 2;
                    mostRecentNode.SelectedImageIndex = 2;
                    filtersNode.Nodes.Add(mostRecentNode);

                    FolderTreeView.virtualFolders.Add("Biggest files");
                    TreeNode biggestFilesNode = new TreeNode("Biggest files");
                    biggestFilesNode.ImageIndex = 2;
                    biggestFilesNode.SelectedImageIndex = 2;
                    filtersNode.Nodes.Add(biggestFilesNode);


                    TreeNode mostVersionsNode = new TreeNode("Files with most versions");
                    FolderTreeView.virtualFolders.Add("Files with most versions");
                    mostVersionsNode.ImageIndex = 2;
                    mostVersionsNode.SelectedImageIndex = 2;
                    filtersNode.Nodes.Add(mostVersionsNode);
                }
            }
            catch (Exception ex)
            {
                Utils.Log("AddRootNode", ex.Message);
            }
        }

        /// <summary>
        /// Fills the subdirectories of the tree node
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="imageCount"></param>
        /// <param name="imageList"></param>
        private static void FillSubDirectories(TreeNode tn, ref int imageCount, ImageList imageList, bool getIcons)
        {
            try
            {
                // Unlike ExpandBranchHelper, this adds every qualifying child with no
                // included-folder or depth check.
                FolderItem fi = (FolderItem)tn.Tag;

                Shell32.Folder shellFolder = (Shell32.Folder)fi.GetFolder;

                TreeNode childNode;

                foreach (FolderItem childItem in shellFolder.Items())
                {
                    try
                    {
                        // This three-part folder test also appears in CheckForSubDirs and
                        // ExpandBranchHelper. Keep them in step, or a node can show an expand
                        // glyph and then load nothing.
                        if (childItem.IsFileSystem && childItem.IsFolder && !childItem.IsBrowsable)
                        {
                            childNode = AddTreeNode(childItem, ref imageCount, imageList, getIcons);
                            tn.Nodes.Add(childNode);
                            CheckForSubDirs(childNode, imageList);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.Log("FillSubDirectoies_Loop", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log("FillSubDirectories", ex.Message);
            }
        }

        /// <summary>
        /// Checks the directories in the tree
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="imageList"></param>
        public static void CheckForSubDirs(TreeNode tn, ImageList imageList)
        {
            try
            {
                // Nodes that already have children are left alone, so calling this twice does not
                // add a second placeholder.
                if (tn.Nodes.Count == 0)
                {
                    try
                    {
                        FolderItem fi = (FolderItem)tn.Tag;

                        //Declare a Shell Folder object
                        Shell32.Folder shellFolder = (Shell32.Folder)fi.GetFolder;

                        bool hasSubFolders = false;

                        foreach (FolderItem childItem in shellFolder.Items())
                        {
                            if (childItem.IsFileSystem && childItem.IsFolder && !childItem.IsBrowsable)
                            {
                                // The scan stops at the first qualifying child, since only the
                                // presence of one matters.
                                hasSubFolders = true;
                                break;
                            }
                        }

                        if (hasSubFolders)
                        {
                            TreeNode placeholderNode = new TreeNode();
                            // ExpandBranch recognises this tag string. It must match exactly, or
                            // expansion will leave the placeholder in place.
                            placeholderNode.Tag = "DUMMYNODE";
                            tn.Nodes.Add(placeholderNode);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Utils.Log("CheckForSubDirs", ex.Message);
            }
        }

        /// <summary>
        /// Expands the branch
        /// </summary>
        /// <param name="tn"></param>
        /// <param name="imageList"></param>
        public static void ExpandBranch(TreeNode tn, ImageList imageList, bool showEntireFolderTree)
        {
            try
            {
                // Expansion runs only while the placeholder is the sole child, so re-expanding a
                // loaded node does not reload it.
                if (tn.Nodes.Count == 1 && tn.Nodes[0].Tag.ToString() == "DUMMYNODE")
                {
                    tn.Nodes.Clear();

                    FolderItem fi = (FolderItem)tn.Tag;

                    // This starts from the index of the last image, matching the convention
                    // PopulateTree uses for AddTreeNode.
                    int imageCount = imageList.Images.Count - 1;

                    imageCount = ExpandBranchHelper(tn, imageList, fi, imageCount, showEntireFolderTree);
                }
            }
            catch (Exception ex)
            {
                Utils.Log("ExpandBranch", ex.Message);
            }
        }

        /// <summary>
        /// Counts the occurrences of a character in a string.
        /// </summary>
        /// <param name="s"></param>
        private static int CountOccurences(string s, char c)
        {
            // Splitting yields one more piece than there are separators. "C:\a\b" gives 3 pieces,
            // so 2, and "C:\" gives "C:" and "", so 1.
            return s.Split(c).Length - 1;
        }

        /// <summary>
        /// Holds the folder paths from Logic.Folder.GetAllFolders, as compared against
        /// trailing-slash paths below. It is set by AddRootNode and read only in filtered mode.
        /// </summary>
        private static List<string> includedRootFolders;

        private static int ExpandBranchHelper(TreeNode tn, ImageList imageList, FolderItem parentFolderItem, int imageCount, bool showEntireFolderTree)
        {
            //Declare a Shell Folder object
            Shell32.Folder shellFolder = (Shell32.Folder)parentFolderItem.GetFolder;

            // Depth is measured in backslashes of the parent's path and is compared with each
            // child to limit filtered mode to one level at a time.
            int parentFolderDepthLevel = ShellOperations.CountOccurences(parentFolderItem.Path, '\\');

            foreach (FolderItem childItem in shellFolder.Items())
            {
                try
                {
                    if (childItem.IsFileSystem && childItem.IsFolder && !childItem.IsBrowsable)
                    {
                        // In filtered mode a child passes if it is at most one separator deeper
                        // than the parent, or if its path has three characters or fewer, such as
                        // "C:\".
                        if (showEntireFolderTree || ShellOperations.CountOccurences(childItem.Path, '\\') <= parentFolderDepthLevel + 1 || childItem.Path.Length <= 3)
                        {
                            bool addNode = false;

                            string childPath = Utils.IncludeTrailingSlash(childItem.Path);

                            if (showEntireFolderTree)
                            {
                                addNode = true;
                            }
                            else if (includedRootFolders.Contains(childPath))
                            {
                                addNode = true;
                            }
                            else
                            {
                                foreach (string includedRootFolder in includedRootFolders)
                                {
                                    // This is a substring test against each included path. For an
                                    // included "C:\Work\Docs\", the child "C:\" matches, so the
                                    // helper recurses into "C:\", then "C:\Work\", until
                                    // "C:\Work\Docs\" is matched and added.
                                    if (includedRootFolder.Contains(childPath) && includedRootFolder != childPath)
                                    {
                                        // The recursion passes the same tn. Intermediate folders
                                        // therefore get no node, and the matched descendants
                                        // attach directly under the node being expanded. The image
                                        // count is threaded back so later additions stay aligned.
                                        imageCount = ExpandBranchHelper(tn, imageList, childItem, imageCount, showEntireFolderTree);
                                        break;
                                    }
                                }
                            }

                            if (addNode)
                            {
                                TreeNode childNode = AddTreeNode(childItem, ref imageCount, imageList, true);
                                tn.Nodes.Add(childNode);
                                CheckForSubDirs(childNode, imageList);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.Log("ExpandBranch_Loop", ex.Message);
                }
            }

            // Returning the advanced count lets a recursive caller continue numbering after the
            // images its children appended.
            return imageCount;
        }

        /// <summary>
        /// Adds the node to the tree
        /// </summary>
        /// <param name="item"></param>
        /// <param name="imageCount"></param>
        /// <param name="imageList"></param>
        /// <returns></returns>
        private static TreeNode AddTreeNode(FolderItem item, ref int imageCount, ImageList imageList, bool getIcons)
        {
            try
            {
                //Construct node
                TreeNode tn = new TreeNode();
                tn.Text = item.Name;
                tn.Tag = item;

                // Shell namespace items are kept only when their name is the cached computer
                // title; all others return null and are dropped by callers.
                if (item.Path.StartsWith("::"))
                {
                    if (tn.Text == Utils.MyComputerString)
                    {
                        myComputerNode = tn;
                    }
                    else
                    {
                        return null;
                    }
                }

                if (getIcons)
                {
                    try
                    {
                        //Get the image for the folder
                        imageCount = imageCount + 1;

                        tn.ImageIndex = imageCount;

                        //Get the image for the folder
                        imageCount = imageCount + 1;

                        tn.SelectedImageIndex = imageCount;

                        //Add node icon to image list
                        imageList.Images.Add(ExtractIcons.GetIcon(item.Path, false, imageList));

                        //Add selected node icon to image list
                        imageList.Images.Add(ExtractIcons.GetIcon(item.Path, true, imageList));
                    }
                    catch
                    {
                        // If icon loading fails, the node falls back to stock images 3 and 4, and
                        // the count goes back to the images really added.
                        imageCount = imageList.Images.Count - 1;
                        tn.ImageIndex = 3;
                        tn.SelectedImageIndex = 4;
                    }
                }
                else
                {
                    // Without icon loading, every node shares stock images 3 and 4. The root uses
                    // image 0 or 1 and the filter nodes use 2.
                    tn.ImageIndex = 3;
                    tn.SelectedImageIndex = 4;
                }

                //Return the node
                return tn;
            }
            catch (Exception ex)
            {
                // Any failure yields null. Callers in AddRootNode check for it, while the other
                // call sites rely on their loop's catch.
                Utils.Log("AddTreeNode", ex.Message);
                return null;
            }
        }
    }
}
