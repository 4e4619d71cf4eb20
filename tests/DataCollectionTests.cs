/*
 * Drives the DataCollection WinForms forms without showing them. It invokes private event handlers
 * and reads private controls by reflection, against a live MySQL database and DataCollection.exe
 * run under mono. Tests share the static Settings.Default and MySetting.userConfig, so values set
 * by one test stay in place for later ones.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DataCollection;
using DataCollection.BaseWinForm;
using dorrelia.TortaTra.Framework.KYBLL;
using KyBll;
using Xunit;
using Settings = DataCollection.Properties.Settings;

public class DataCollectionTests
{
    static object Call(object form, string handler)
    {
        // Handlers get a null sender and EventArgs.Empty, so this works only for handlers that
        // ignore sender.
        return form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
    }

    static T Control<T>(object form, string name)
    {
        // A misspelt field name makes GetField return null, and GetValue then throws.
        return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    [Fact]
    public void CollectionCycleFetchesStoresAndDeliversTheWaitingFiles()
    {
        string programDir = AppDomain.CurrentDomain.BaseDirectory;
        // The low eight digits of the current ticks make each run's serial and rows new; "D8"
        // pads, so 42 becomes "DC00000042".
        string sign = "DC" + (DateTime.Now.Ticks % 100000000).ToString("D8");
        Directory.CreateDirectory(Path.Combine(programDir, "GZHM files"));
        string waiting = Notes.Fsn(Path.Combine(programDir, "GZHM files"), "CNYGZHM_" + sign + ".FSN", DateTime.Now.AddMinutes(-1), sign, sign);
        // The machine, node and branch rows link the local machine to a branch number, which the
        // stored notes are expected to carry.
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_machine(kMachineType,kMachineNumber,kIpAddress,kNodeNumber) values('A类点钞机','M-" + sign + "','127.0.0.1','N-" + sign + "')");
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_node(kNodeNumber,kBranchName) values('N-" + sign + "','支行" + sign + "')");
        DBUtility.DbHelperMySQL.ExecuteSql("insert into ky_branch(kBranchName,kBranchNumber) values('支行" + sign + "','B-" + sign + "')");
        var server = Process.Start(new ProcessStartInfo("mono", "DataCollection.exe") { WorkingDirectory = programDir, UseShellExecute = false });
        try
        {
            // Tries up to 100 times, each a connect to port 1000 and a 200 ms pause, for the
            // server to listen. The test goes on either way.
            for (int i = 0; i < 100 && !Listening(1000); i++)
                Thread.Sleep(200);
            string savePath = Notes.TempDir();
            // These settings must be in place before the form is built: TCP client mode, a
            // one-unit cycle and local saving into date folders.
            Settings.Default.IsTcpClient = true;
            Settings.Default.FileCycleTime = 1;
            Settings.Default.LocalOrFtp = "Local";
            Settings.Default.FileSavePath = savePath;
            Settings.Default.CreateDateFloder = true;
            MyLog.LogDir = savePath;
            using (var form = new DataCollectionForm())
                Call(form, "timer_Collect_Tick");
            Assert.True(File.Exists(Path.Combine(savePath, DateTime.Now.ToString("yyyyMMdd"), Path.GetFileName(waiting))));
            Assert.False(File.Exists(waiting));
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            var stored = ky_db_data.QuerySign(sign, "", "", today, today + " 23:59:59", "", "", 1, 10);
            Assert.Equal(2, stored.Rows.Count);
            Assert.Equal(ky_db_data.GetBranchNumberWithNodeNumber(stored.Rows[0]["kNodeNumber"].ToString()), stored.Rows[0]["kBranchNumber"]);
            Assert.NotEqual("", stored.Rows[0]["kBranchNumber"]);
        }
        finally
        {
            // This runs even when an assertion fails, so the server process does not outlive the
            // test.
            server.Kill();
            DBUtility.DbHelperMySQL.ExecuteSql("delete from ky_machine where kMachineNumber='M-" + sign + "'");
        }
    }

    static bool Listening(int port)
    {
        try
        {
            // Only a successful TCP connect counts; a refused connect throws SocketException and
            // gives false.
            using (new TcpClient("127.0.0.1", port))
                return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    [Fact]
    public void NamingModeChosenInNamingIsShownByFileUpload()
    {
        using (var naming = new Naming())
        {
            Call(naming, "Naming_Load");
            Control<ComboBox>(naming, "cmb_NamingMode").SelectedItem = "Mode16";
            Control<CheckBox>(naming, "chk_DistinguishBusinessType").Checked = true;
            Control<TextBox>(naming, "txb_BranchNumber").Text = " 0731 ";
            // OK is expected to save the mode, the flag and the branch number trimmed from " 0731
            // " to "0731".
            Call(naming, "btn_OK_Click");
        }
        Assert.Equal(("Mode16", true, "0731"), (Settings.Default.namingMode, Settings.Default.DistinguishBusinessType, Settings.Default.BranchNumber));
        using (var fileUpload = new FileUpload())
        {
            Call(fileUpload, "FileUpload_Load");
            Assert.StartsWith("9000A9K0001_", Control<TextBox>(fileUpload, "txb_Naming").Text);
        }
        using (var naming = new Naming())
        {
            Call(naming, "Naming_Load");
            Control<ComboBox>(naming, "cmb_NamingMode").SelectedIndex = 0;
            // Cancel must not save, so the mode stays Mode16 even though index 0 was selected.
            Call(naming, "btn_Cancel_Click");
        }
        Assert.Equal("Mode16", Settings.Default.namingMode);
    }

    [Fact]
    public void FileUploadSavesTheSettingsAndTheTwoUserConfigCopies()
    {
        string disk = Notes.TempDir(), savePath = Path.Combine(disk, "save");
        Directory.CreateDirectory(savePath);
        MySetting.userConfig = Path.Combine(disk, "config.ini");
        Settings.Default.FileCycleTime = 24;
        var warnings = new System.Collections.Generic.List<string>();
        using (var fileUpload = new FileUpload())
        {
            Call(fileUpload, "FileUpload_Load");
            Control<ComboBox>(fileUpload, "cmb_Disk").Text = disk;
            Control<RadioButton>(fileUpload, "radbtn_Local").Checked = true;
            Control<TextBox>(fileUpload, "txb_FileSavePath").Text = "";
            // OK shows its warnings as modal dialogs, whose message loop lets this timer fire.
            // Every 300 ms it records the title of the first other open form and closes it, so
            // each call returns.
            var closer = new System.Windows.Forms.Timer { Interval = 300 };
            closer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open != fileUpload)
                    {
                        warnings.Add(open.Text);
                        open.Close();
                        return;
                    }
                }
            };
            closer.Start();
            //空的最大记录数、空的图片保存天数、空的保存路径: 各提示一次, 不保存
            Control<TextBox>(fileUpload, "txb_FileMaxRecord").Text = "";
            Call(fileUpload, "btn_OK_Click");
            Control<TextBox>(fileUpload, "txb_FileMaxRecord").Text = "1000";
            Control<TextBox>(fileUpload, "txb_day").Text = "";
            Call(fileUpload, "btn_OK_Click");
            Control<TextBox>(fileUpload, "txb_day").Text = "30";
            Call(fileUpload, "btn_OK_Click");
            closer.Stop();
            Assert.Equal(new[] { "提示", "提示", "提示" }, warnings);
            // No invalid attempt may write config.ini.
            Assert.False(File.Exists(MySetting.userConfig));

            Control<TextBox>(fileUpload, "txb_FileSavePath").Text = savePath;
            Control<TextBox>(fileUpload, "txb_PassWord").Text = "secret";
            // With every field valid, the save goes through.
            Call(fileUpload, "btn_OK_Click");
        }
        Assert.Equal((disk, "Local", savePath), (Settings.Default.DiskName, Settings.Default.LocalOrFtp, Settings.Default.FileSavePath));
        string userConfig = new ClientConfigPaths().GetUserConfigFilePath();
        Assert.Contains(savePath, File.ReadAllText(userConfig));
        // The saved user.config is expected to be copied into a TortaTra folder on the chosen disk
        // and, under the second name below, beside the original.
        Assert.Equal(File.ReadAllText(userConfig), File.ReadAllText(Path.Combine(disk, "TortaTra", "user.config")));
        Assert.Equal(File.ReadAllText(userConfig), File.ReadAllText(Path.Combine(Path.GetDirectoryName(userConfig), "复件 user.config")));
        // A successful save is expected to set ReStart=1 in the [Program] section.
        Assert.Equal("1", MySetting.GetProgramString("ReStart", true));
    }
}
