/*
 * Entry point and single-instance handling. A named mutex decides whether this process becomes the
 * running instance. If it does, it creates a lock file in the data folder, checks the licence,
 * runs MainForm with a message filter installed, then releases the mutex and removes the lock
 * file. A second process instead broadcasts a registered WM_SHOWME message, which the first
 * instance's MyMessageFilter turns into a MainForm.ShowMe call.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using HistoryExplorer.Client.Forms;
using HistoryExplorer.Client.Logic;
using System.Security.Principal;
using Microsoft.Win32;

namespace HistoryExplorer.Client
{
    internal sealed class Program
    {
        /// <summary>
        /// The mutex is created with initiallyOwned true during static initialization. Ownership is
        /// granted only to the process that creates it, so WaitOne succeeds for the first instance
        /// and, with its zero timeout, fails at once for any later one.
        /// </summary>
        static Mutex mutex = new Mutex(true, "HISTORYEXPLORER");
        
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    String lockFile = Path.Combine(Utils.GetDataFolder(), "LockFile.tmp");
                    // Create returns an open stream; closing it at once leaves just an empty file.
                    if (!System.IO.File.Exists(lockFile))
                        System.IO.File.Create(lockFile).Close();

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    // The licence decides whether the program may start at all.
                    if (!new DlgLicense().CheckLicense())
                    {
                        System.IO.File.Delete(lockFile);
                        return;
                    }

                    MainForm form = new MainForm();

                    // The filter is installed before Run, so WM_SHOWME from later instances is
                    // seen on this thread's message loop.
                    Application.AddMessageFilter(new MyMessageFilter(form));
                    Application.Run(form);
                    
                    mutex.ReleaseMutex();
                    mutex.Close();

                    if (System.IO.File.Exists(lockFile))
                        System.IO.File.Delete(lockFile);
                }
                else
                {
                    // send our Win32 message to make the currently running instance
                    // jump on top of all the other windows
                    NativeMethods.PostMessage(
                                    (IntPtr)NativeMethods.HWND_BROADCAST,
                                    NativeMethods.WM_SHOWME,
                                    IntPtr.Zero,
                                    IntPtr.Zero);
                }
            }
            catch (Exception ex) 
            {
                Utils.Log("Main Exit", ex.Message);
                Utils.Log("Main Exit", ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Utils.Log("Main Exit", ex.InnerException.Message);
                    Utils.Log("Main Exit", ex.InnerException.StackTrace);
                }
                MessageBox.Show("History Explorer shut down. " + ex.Message);
            }
        }
    }

    internal class NativeMethods
    {
        /// <summary>
        /// HWND_BROADCAST makes PostMessage send the message to all top-level windows.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so
        /// sender and receiver agree on WM_SHOWME without a fixed constant.
        /// </summary>
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME");
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
    }

    public class MyMessageFilter : IMessageFilter
    {
        private MainForm m_MainForm;
        /// <summary>
        /// Static guard against re-entry in case ShowMe pumps messages and another WM_SHOWME
        /// arrives in the meantime.
        /// </summary>
        private static bool alreadyInShowMe = false;

        public MyMessageFilter(MainForm form)
        {
            m_MainForm = form;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == NativeMethods.WM_SHOWME &&
                !MyMessageFilter.alreadyInShowMe)
            {
                MyMessageFilter.alreadyInShowMe = true;
                m_MainForm.ShowMe();
                MyMessageFilter.alreadyInShowMe = false;
                // Returning true consumes WM_SHOWME; all other messages pass through unchanged.
                return true;
            }
            return false;
        }
    }
}
