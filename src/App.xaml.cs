/*
 * Lets only one copy of the program run, and loads the shared note data before the notes window
 * opens. At startup it looks for another process with the same name. If one is found, it posts the
 * custom message WM_USER + 1 to that process's main window, restores that window and brings it to
 * the front, then shuts this copy down. Otherwise it points the working directory at the program
 * folder and makes sure the data folder exists. It then loads the notes XML into the static
 * xElementDataItems, or creates and saves an empty "Notes" root on first run, and finally shows
 * NotesList.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;

namespace BRINEVO
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Used as the working directory, so relative paths resolve against the program's own
        /// folder wherever it was launched from.
        /// </summary>
        public static string ExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static string DataPathStr = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Wind Note";
        public static string xmlFileStr = DataPathStr + "\\WindNote.xml";
        /// <summary>
        /// Stays null until OnStartup loads or creates it, so code that reads it must run after
        /// startup.
        /// </summary>
        public static XElement xElementDataItems;

        //用户自定义消息 唤醒
        private const int WM_USER = 0x400;
        /// <summary>
        /// Values from WM_USER upward are free for a program's own messages, so this one cannot
        /// clash with a system message.
        /// </summary>
        private const int WM_SHOW = WM_USER + 1;
        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The match is by process name only, so any running program with the same executable
            // name counts as an instance.
            Process instance = GetRunningInstance(Process.GetCurrentProcess().ProcessName);
            if (instance != null)
            {
                PostMessage(instance.MainWindowHandle, WM_SHOW, IntPtr.Zero, IntPtr.Zero);
                HandleRunningInstance(instance);
                // Return straight after Shutdown, so a second copy never touches the data folder
                // or the XML file.
                Shutdown();
                return;
            }

            Environment.CurrentDirectory = ExePath;
            if (!Directory.Exists(DataPathStr))
            {
                Directory.CreateDirectory(DataPathStr);
            }
            if (File.Exists(xmlFileStr))
            {
                xElementDataItems = XElement.Load(xmlFileStr);
            }
            else
            {
                xElementDataItems = new XElement("Notes");
                // The empty root is saved at once, so the next start takes the Load branch.
                xElementDataItems.Save(xmlFileStr);
            }

            new NotesList().Show();
        }

        /// <summary>
        /// Another running process of that name, or null.
        /// </summary>
        public static Process GetRunningInstance(string processName)
        {
            int currentId = Process.GetCurrentProcess().Id;
            // The first match with a different Id is returned.
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                if (process.Id != currentId)
                {
                    return process;
                }
            }
            return null;
        }

        public static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
