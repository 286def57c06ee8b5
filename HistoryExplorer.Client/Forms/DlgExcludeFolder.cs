namespace HistoryExplorer.Client.Forms
{
    /// <summary>
    /// Asks whether the subfolders of the folders being excluded go too. After OK the caller
    /// reads includeSubfolders.
    /// </summary>
    public class DlgExcludeFolder : DlgIncludeFolder
    {
        public DlgExcludeFolder()
            : base("DlgExcludeFolder", "Exclude Folder", "The selected folders will be excluded from History Explorer, and the history of their files will be deleted.", "Exclude subfolders too")
        {
        }
    }
}
