/*
 * Static helpers for file-extension filters and filter groups. With updateDB set, adding or
 * removing a single filter goes through the modal DlgPleaseWait dialog owned by the main form;
 * otherwise it calls the data layer directly. Both paths turn any exception into a "Please try
 * again." box. The remaining methods open a fresh Data per call, and AddFilters wraps a whole
 * batch in one transaction.
 */
using System;
using System.Collections.Generic;
using HistoryExplorer.Client.Forms;
using System.Windows.Forms;
using HistoryExplorer.DataHandler;

namespace HistoryExplorer.Client.Logic
{
    public class Filter
    {
        /// <summary>
        /// With updateDB, the filter is passed to the dialog's adding-filter mode, and the method
        /// returns only when ShowDialog returns.
        /// </summary>
        public static void AddFilter(string fileExtension, string group, bool updateDB)
        {
            try
            {
                if (updateDB)
                {
                    using (DlgPleaseWait dlg = new DlgPleaseWait())
                    {
                        dlg.SetModeAddingFilter(fileExtension, group);
                        dlg.ShowDialog(Utils.mainForm);
                    }
                }
                else
                {
                    using (Data data = new Data(false))
                    {
                        data.AddFilter(fileExtension, group);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        public static void RemoveFilter(string fileExtension, bool updateDB)
        {
            try
            {
                if (updateDB)
                {
                    using (DlgPleaseWait dlg = new DlgPleaseWait())
                    {
                        dlg.SetModeRemovingFilter(fileExtension);
                        dlg.ShowDialog(Utils.mainForm);
                    }
                }
                else
                {
                    using (Data data = new Data(false))
                    {
                        data.RemoveFilter(fileExtension);
                    } // Using
                }
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        public static bool IsFilterGroupActive(string groupName)
        {
            using (Data data = new Data(false))
            {
                return data.IsFilterGroupActive(groupName);
            }
        }

        public static void SetFilterGroupActive(string groupName, bool active)
        {
            using (Data data = new Data(false))
            {
                data.SetFilterGroupActive(groupName, active);
            } // Using
        }

        /// <summary>
        /// Each non-blank entry must be "extension,group": text before the first comma is the
        /// extension, text between the first and second comma is the group, and anything further is
        /// ignored. An entry with no comma makes Split(',')[1] throw, and that exception leaves
        /// this method because there is no catch here.
        /// </summary>
        public static void AddFilters(List<string> filters)
        {
            using (Data data = new Data(false))
            {
                data.BeginTransaction(3);
                try
                {
                    foreach (string suffix in filters)
                    {
                        // Whitespace-only entries trim to empty and are skipped. Only the ends are
                        // trimmed, so spaces around the comma stay in the parts. Example: "
                        // .txt,Text " gives extension ".txt" and group "Text", while ".txt , Text"
                        // gives ".txt " and " Text".
                        string suffixTrimmed = suffix.Trim();
                        if (suffixTrimmed.Length > 0)
                        {
                            data.AddFilter(suffixTrimmed.Split(',')[0], suffixTrimmed.Split(',')[1]);
                        }//if
                    }//for                    
                }
                finally
                {
                    // This runs in finally, so the transaction begun above is ended even when an
                    // entry throws partway through the list.
                    data.EndTransaction();
                }
            }
        }

        public static void ClearAllFilters()
        {
            try
            {
                using (Data data = new Data(false))
                {
                    data.ClearAllFilters();
                }
            }
            catch
            {
                MessageBox.Show("Please try again.");
            }
        }

        /// <summary>
        /// On failure the user is told and an empty list is returned. A failure to construct Data
        /// is outside the try and propagates instead.
        /// </summary>
        public static List <string> GetFileEndingFilters(string group)
        {
            using (Data data = new Data(false))
            {
                List<string> list = new List<string>();
                try
                {
                    list = data.GetFileEndingFilters(group);
                }
                catch
                {
                    MessageBox.Show("Failed to fill the list, please close the dialog and try again.");
                }
                return list;
            }//using
        }
    }//class
}
