/*
 * Startup for the WinForms data collection app. Main first may restore a saved user.config when
 * the Windows user differs from the one recorded in config.ini, then restarts through ReStart.bat.
 * Otherwise it can run an external program and wait for it, blocks a second copy of the same
 * executable, and opens DataCollectionForm. Two handlers report unhandled errors. The UI-thread
 * handler can replace a broken user.config and restart the same way.
 */
using System;
using System.Windows.Forms;
using KyBll;
using System.Diagnostics;
using System.Threading;
using DataTypeSDK;
using System.IO;

namespace DataCollection
{
    static class Program
    {
        static TimerCallback g;

        /// <summary>
        /// Holding the timer in a static field keeps it referenced, so it keeps firing for the life
        /// of the process; it first fires at once (due time 0), before Main runs.
        /// </summary>
        private static System.Threading.Timer gcScheduler = new System.Threading.Timer(
          state =>
          {
              GC.Collect();
          }, null, 0, 90000); // 每 90 秒运行一次垃圾收集

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            string sUserName = Environment.UserName;
            // Log, saved user.config copy and config.ini paths all hang off the DiskName setting,
            // so changing that setting moves all of them together.
            MyLog.LogDir = Properties.Settings.Default.DiskName + "\\TortaTra";
            string SourceFile = Properties.Settings.Default.DiskName + "\\TortaTra\\user.config";
            String sPath = Properties.Settings.Default.DiskName + @"\KangYi/config.ini";
            MySetting.userConfig = sPath;
            // Settings are restored only when config.ini exists, its recorded SystemUser differs
            // from the current Windows user, and a saved user.config copy exists under TortaTra;
            // otherwise startup continues normally.
            if (File.Exists(sPath) && MySetting.GetProgramString("SystemUser", true) != sUserName && File.Exists(SourceFile))
            {
                ClientConfigPaths clientConfigPaths = new ClientConfigPaths();
                string UserPath = clientConfigPaths.GetUserConfigFilePath();
                if (File.Exists(UserPath))
                {
                    File.Delete(UserPath);
                }
                // A user who never saved settings has no user.config folder yet.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(UserPath));
                // Overwrite is allowed, though the old file was already deleted above.
                File.Copy(SourceFile, UserPath,true);
                MySetting.SetProgramValue("ReStart", 0, true);
                // Recording the current user makes the restore condition false on the next launch
                // by the same user, so the restore does not loop.
                MySetting.SetProgramString("SystemUser", sUserName, true);
                //重启
                Process process = new Process();
                string startPath = Application.StartupPath;
                process.StartInfo.FileName = startPath + "\\ReStart.bat";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = false;
                process.Start();
                // Returning right after Exit keeps Main from showing the form while the old
                // settings are still loaded.
                Application.Exit();
                return;
            }
            if (Properties.Settings.Default.CheckUpdate)
            {
                string Path = Application.StartupPath + "\\ZaltaZo.exe";
                if (File.Exists(Path))
                {
                    //先启动升级程序再启动本程序
                    Process process = new Process();
                    process.StartInfo.FileName = Path;
                    process.Start();
                    // Main blocks here until that program exits, so it has finished before this
                    // copy goes on.
                    process.WaitForExit();
                }
            }
            try
            {
                // Both handlers are hooked before the form runs: ThreadException catches errors
                // raised on the UI thread, UnhandledException the rest.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                
                //判断程序是否已经打开
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                bool isFind = false;
                foreach (Process p in processes)
                {
                    try
                    {
                        // Comparing the full executable path plus Id skips this process and
                        // same-named programs from other folders.
                        if (Process.GetCurrentProcess().MainModule.FileName == p.MainModule.FileName && Process.GetCurrentProcess().Id != p.Id)
                        {//出现重复打开
                            isFind = true;
                            break;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        //其他用户的进程读不到主模块, 不算重复打开
                    }
                }
                if (!isFind)
                {
                    String Path = Properties.Settings.Default.DiskName + "\\TortaTra\\BakFolder";
                    // Runs only in the first copy, so a refused second launch never touches the
                    // backup folder.
                    FileOperation.DeleteFolderByDays(Path, 10);

                    Application.EnableVisualStyles();
                    // Must come before any window is created, or WinForms throws.
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new DataCollectionForm());
                }
                else
                {
                    MessageBox.Show("不能同时打开多个程序！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }


            }
            catch (Exception ex)
            {
                // Startup errors are only shown; Main then ends and the app closes.
                MessageBox.Show(ex.Message);
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only reports the exception text; it does not recover.
            AutoClosingMessageBox.Show("未知错误: " + e.ExceptionObject.ToString(), "错误:", 10000);
        }
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Matched by exact message text, so any other wording falls through to the generic
            // message box below.
            if (e.Exception.Message == "配置系统未能初始化")
            {
                //当启动出现这个错误的时候重启应用程序
                string startPath = Application.StartupPath;
                ClientConfigPaths clientConfigPaths = new ClientConfigPaths();
                string UserPath = clientConfigPaths.GetUserConfigFilePath();
                File.Delete(UserPath);
                string FilePath = Path.GetFileName(UserPath);
                string DirPath = UserPath.Substring(0, UserPath.Length - FilePath.Length);
                string SourceFile = DirPath + "\\复件 user.config";
                if (File.Exists(SourceFile))
                {
                    // No overwrite flag is needed because the target was deleted just above; if
                    // the backup is missing, the restart goes ahead without a user.config.
                    File.Copy(SourceFile, UserPath);
                }
                //重启
                Process process = new Process();
                process.StartInfo.FileName =startPath + "\\ReStart.bat";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = false;
                process.Start();
                // This copy exits at once, so the copy that ReStart.bat starts after its wait
                // does not find it running.
                Application.Exit();
                return;
            }

            // For any other error the exception is shown and the application keeps running.
            MessageBox.Show(null, "未知错误: " + e.Exception.ToString(), "错误:", MessageBoxButtons.OK, MessageBoxIcon.Error);
     
        }
    }
}
