/*
 * The main window works in one of two roles chosen by the IsTcpClient setting. As collector, a
 * timer runs Collect and then Deliver, so files received in one tick are sent out in that same
 * tick. As server, it starts a synchronous TCP server and stops it when the form closes. Both
 * roles read the same Properties.Settings values and write progress lines to the list box through
 * Log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using BraveVan;
using DataCollection.BaseWinForm;
using DataTypeSDK;
using dorrelia.TortaTra.Framework.KYBLL;
using KyBll;
using ObneDor.TcpServer;

namespace DataCollection
{
    /// <summary>
    /// 主窗口: 作为采集端定时从各机具取文件、入库并按上传设置送出; 否则作为服务端等采集端来取 GZHM files 中的文件
    /// </summary>
    public partial class DataCollectionForm : Form
    {
        /// <summary>
        /// Collect uses this TCP port for every command it sends to every machine.
        /// </summary>
        private const int Port = 1000;
        /// <summary>
        /// Received files are written into this folder under the program's start-up path, and their
        /// full paths are passed on to Deliver.
        /// </summary>
        private static string GZHM = Application.StartupPath + "\\GZHM files";
        /// <summary>
        /// This field is created only in the server role and stays null in the collector role,
        /// which is why FormClosed checks it.
        /// </summary>
        private kyTcpServerSync server;

        public DataCollectionForm()
        {
            InitializeComponent();
        }

        private void DataCollectionForm_Load(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.IsTcpClient)
            {
                // 24 表示每天一次, 在 timeUpload1 时刻
                int minutes = Properties.Settings.Default.FileCycleTime == 24 ? 1 : Properties.Settings.Default.FileCycleTime;
                // FileCycleTime is in minutes, so 5 gives 300000 ms. The value 24 makes the timer
                // tick every minute, so that Tick can compare the clock against timeUpload1.
                timer_Collect.Interval = minutes * 60000;
                timer_Collect.Start();
                Log("采集端已启动");
            }
            else
            {
                server = new kyTcpServerSync();
                server.Start();
                Log("服务端已启动, 端口 " + server.port);
            }
        }

        private void DataCollectionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The server is null when the form ran as a collector.
            if (server != null)
                server.Stop();
        }

        private void btn_FileUpload_Click(object sender, EventArgs e)
        {
            // The using block disposes the modal settings dialog once it has closed.
            using (FileUpload frm = new FileUpload())
            {
                frm.ShowDialog();
            }
        }

        private void timer_Collect_Tick(object sender, EventArgs e)
        {
            // In the daily mode a tick does work only when the current HH:mm equals the HH:mm of
            // timeUpload1. Any other cycle value does work on every tick.
            if (Properties.Settings.Default.FileCycleTime != 24 || DateTime.Now.ToString("HH:mm") == Convert.ToDateTime(Properties.Settings.Default.timeUpload1).ToString("HH:mm"))
            {
                // Collect has to finish first, because Deliver acts only on the files gathered in
                // this tick.
                Deliver(Collect());
            }
        }

        /// <summary>
        /// 从每台启用的机具取走等待的文件 (命令 0, 1, 7), 存入 GZHM files 并入库
        /// </summary>
        private List<string> Collect()
        {
            List<string> files = new List<string>();
            foreach (DataRow machine in ky_db_data.GetMachineNumIp().Rows)
            {
                string ip = machine["kIpAddress"].ToString();
                string nodeNumber = machine["kNodeNumber"].ToString();
                int length;
                string fileName, message;
                // Command 0 asks a machine for its next waiting file, and the loop keeps draining
                // that machine until the call fails or returns an empty file name.
                while (KYClient.SendComm0(ip, Port, out length, out fileName) && fileName != "")
                {
                    byte[] buffer;
                    string file = GZHM + "\\" + fileName;
                    // Because the && short-circuits, the data is appended to the file only when
                    // command 1 actually returned it.
                    bool received = KYClient.SendComm1(ip, fileName, Port, length, out buffer, out message) && KYCommon.Append2File(GZHM, file, buffer);
                    // Command 7 reports success or failure back to the machine for every file
                    // attempted, before the loop either continues or stops.
                    KYClient.SendComm7(ip, Port, received, out message);
                    if (!received)
                    {
                        Log(machine["kMachineNumber"] + " " + fileName + " 接收失败");
                        // A failed file stops only this machine; the next machine is still polled,
                        // and files already stored stay in the list.
                        break;
                    }
                    int count;
                    string date;
                    // The branch is looked up from the node number; count is the number of records
                    // stored, which the log reports as notes.
                    KYCommon.FileStored(file, machine["kMachineNumber"].ToString(), ky_db_data.GetBranchNumberWithNodeNumber(nodeNumber), nodeNumber, false, out count, out date);
                    Log(machine["kMachineNumber"] + " " + fileName + " 入库 " + count + " 张");
                    // The same file name can arrive more than once, but its path is listed only
                    // once.
                    if (!files.Contains(file))
                        files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// 按上传设置送出文件: 移到本地保存路径, 或 (先备份) 经 SFTP / FTP 上传
        /// </summary>
        private void Deliver(List<string> files)
        {
            // When nothing was received, nothing is moved, copied or uploaded, and nothing is
            // logged.
            if (files.Count == 0)
                return;
            Properties.Settings settings = Properties.Settings.Default;
            bool delivered;
            if (settings.LocalOrFtp == "Local")
            {
                // With CreateDateFloder set, files go into a subfolder named with today's
                // yyyyMMdd. CreateDirectory does nothing if the folder already exists.
                string desPath = settings.FileSavePath + (settings.CreateDateFloder ? "\\" + DateTime.Now.ToString("yyyyMMdd") : "");
                Directory.CreateDirectory(desPath);
                delivered = FileOperation.MoveFiles(files.ToArray(), desPath, MyLog.LogDir);
            }
            else
            {
                if (settings.BackupFiles)
                {
                    // Backup copies go under DiskName\TortaTra\BakFolder\yyyyMMdd before any
                    // upload is tried.
                    string bakPath = settings.DiskName + "\\TortaTra\\BakFolder\\" + DateTime.Now.ToString("yyyyMMdd");
                    Directory.CreateDirectory(bakPath);
                    files.ForEach(f => FileOperation.CopyTo(f, bakPath));
                }
                // The FTP password is kept encrypted in the settings and is decrypted again on
                // each delivery.
                string password = MyEncrypt.DecryptDES(settings.ftpPassword, "CHANGEME");
                if (settings.IsSftp)
                {
                    // The ip setting may carry a port, as "host:2222" gives host "host" and port
                    // 2222; without a colon the port is 22.
                    string[] address = settings.ip.Split(':');
                    SFTPTest sft = new SFTPTest { host = address[0], port = address.Length > 1 ? int.Parse(address[1]) : 22, user = settings.ftpUser, passwork = password,
                        IdentityFile = settings.KeyPath, isKeyAuthentication = settings.BoolKeyAuthentication, RemoteDir = settings.ftpDir };
                    delivered = sft.UploadFiles(files, true);
                }
                else
                {
                    // FtpTest is set up through static members, so they are assigned again before
                    // every upload.
                    FtpTest.FtpAddress = settings.ip;
                    FtpTest.FtpRemotePath = settings.ftpDir;
                    FtpTest.FtpUid = settings.ftpUser;
                    FtpTest.FtpPwd = password;
                    delivered = FtpTest.UploadFiles(files);
                }
            }
            // The count is the number of files passed in, whichever delivery method was used.
            Log((delivered ? "已送出 " : "送出失败 ") + files.Count + " 个文件");
        }

        private void Log(string text)
        {
            lst_Log.Items.Add(DateTime.Now.ToString("HH:mm:ss ") + text);
        }
    }
}
