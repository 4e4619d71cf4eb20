/*
 * Edits the file saving and upload settings held in Properties.Settings.Default. FileUpload_Load
 * copies each stored value into the controls, the change handlers enable or disable dependent
 * controls and refresh the sample file name, and btn_OK_Click checks the input, writes the values
 * back, saves them and copies the user.config file to two backup places. The link label and the
 * upload button try the typed FTP or SFTP target through FtpTest, whose static properties are set
 * before each call, or through a new SFTPTest instance. NamingExample is the one shared helper: it
 * reads the stored naming mode as well as the current checkbox and cycle-time state, so it is
 * called again whenever any of them changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows.Forms;
using DataTypeSDK;
using System.Globalization;

using KyBll;
using BraveVan;
using DataTypeSDK;

namespace DataCollection.BaseWinForm
{
    public partial class FileUpload : Form
    {
        public FileUpload()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Switches the form between a daily cycle and a minute cycle. The "24小时" item means one
        /// file per day, uploaded at the time in dt_TimeToUpload, with no record limit. Any other
        /// item is a number of minutes, for which the maximum record count applies and the upload
        /// time does not.
        /// </summary>
        private void cmb_FileCycleTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmb_FileCycleTime.Text == "24小时")
            {
                txb_FileMaxRecord.Enabled = false;
                dt_TimeToUpload.Enabled = true;
                // The unit label is cleared because the "24小时" item already carries its own unit.
                lab_Min.Text = "";
            }
            else
            {
                txb_FileMaxRecord.Enabled = true;
                dt_TimeToUpload.Enabled = false;
                lab_Min.Text = "分钟";
            }
            // Mode3, Mode2 and the default naming mode depend on the cycle, so the sample name is
            // rebuilt here.
            NamingExample();
        }

        /// <summary>
        /// The checkbox enables the picture retention days box only when it is checked. Checking it
        /// also selects local saving, and the Local radio handler then disables the FTP group.
        /// </summary>
        private void chk_ABC_CheckedChanged(object sender, EventArgs e)
        {
            if (chk_ABC.Checked)
            {
                txb_day.Enabled = true;
                radbtn_Local.Checked = true;
            }
            else
            {
                txb_day.Enabled = false;
            }
            NamingExample();
        }

        /// <summary>
        /// Load order matters. Setting cmb_FileCycleTime.Text and chk_ABC.Checked raises their
        /// change handlers, which enable controls and rebuild the sample name. The IsTcpClient
        /// block therefore has to run last, so its disabling is not undone.
        /// </summary>
        private void FileUpload_Load(object sender, EventArgs e)
        {
            System.IO.DriveInfo[] myDrive = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo dif in myDrive)
            {
                if (dif.DriveType == DriveType.Fixed)
                {
                    // Only fixed drives are listed, with the trailing separator removed, so "C:\"
                    // becomes "C:". btn_OK_Click later appends @"\TortaTra" to this value.
                    cmb_Disk.Items.Add(dif.Name.TrimEnd('\\', '/'));
                }
            }
            cmb_Disk.Text = DataCollection.Properties.Settings.Default.DiskName;
            // A FileCycleTime of 24 stands for the daily item. The minute items are 10, 20, 30 and
            // 60, so 24 cannot be mistaken for one of them.
            if (Properties.Settings.Default.FileCycleTime == 24)
            {
                cmb_FileCycleTime.Text = "24小时";
                txb_FileMaxRecord.Enabled = false;
            }
            else
            {
                // A stored 30, for example, becomes "30". On this drop-down list that selects the
                // matching item and raises SelectedIndexChanged.
                cmb_FileCycleTime.Text = Properties.Settings.Default.FileCycleTime.ToString(CultureInfo.InvariantCulture);
                dt_TimeToUpload.Enabled = false;
            }
            txb_FileMaxRecord.Text = Properties.Settings.Default.FileMaxRecord.ToString(CultureInfo.InvariantCulture);
            chk_DistinguishBusinessType.Checked = DataCollection.Properties.Settings.Default.DistinguishBusinessType;
            // The "distinguish machine number" box is not loaded from DistinguishMachineMac. It is
            // derived from the naming mode: cleared for Mode3 and set for every other mode.
            if (Properties.Settings.Default.namingMode == "Mode3")
            {
                chk_DistinguishMachineMac.Checked = false;
            }
            else
            {
                chk_DistinguishMachineMac.Checked = true;
            }
            // If this checks the box, its handler forces radbtn_Local on. The LocalOrFtp block
            // below runs afterwards, so the stored choice still wins.
            chk_ABC.Checked = DataCollection.Properties.Settings.Default.IsABC;
            if (!chk_ABC.Checked)
            {
                txb_day.Enabled = false;
            }
            dt_TimeToUpload.CustomFormat = "HH:mm:ss";
            dt_TimeToUpload.Format = DateTimePickerFormat.Custom;
            // timeUpload1 is stored as "HH:mm:ss". Convert.ToDateTime combines it with today's
            // date, and btn_OK_Click writes it back in the same format. A string in any other form
            // throws here.
            dt_TimeToUpload.Value = System.Convert.ToDateTime(Properties.Settings.Default.timeUpload1);
            txb_day.Text = Properties.Settings.Default.picSaveDay.ToString(CultureInfo.InvariantCulture);
            chk_AutoCreateDateFloder.Checked = Properties.Settings.Default.CreateDateFloder;
            chk_backUpFiles.Checked = Properties.Settings.Default.BackupFiles;
            if (Properties.Settings.Default.LocalOrFtp == "Local")
            {
                radbtn_Local.Checked = true;
            }
            else
            {
                radbtn_FTP.Checked = true;
            }
            txb_FileSavePath.Text = Properties.Settings.Default.FileSavePath;
            txb_FTP.Text = Properties.Settings.Default.ip;
            txb_Dir.Text = Properties.Settings.Default.ftpDir;
            txb_User.Text = Properties.Settings.Default.ftpUser;
            // The stored password is DES-encrypted by MyEncrypt. It must be decrypted with the
            // same key string that btn_OK_Click uses to encrypt it.
            txb_PassWord.Text = MyEncrypt.DecryptDES(Properties.Settings.Default.ftpPassword, "CHANGEME");

            txb_key.Text = DataCollection.Properties.Settings.Default.KeyPath;

            // The key-authentication group is enabled only for SFTP. rad_SFTP_CheckedChanged keeps
            // it that way when the user switches protocol later.
            if (DataCollection.Properties.Settings.Default.IsSftp)
            {
                rad_SFTP.Checked = true;
                groupBox3.Enabled = true;
            }
            else
            {
                groupBox3.Enabled = false;
                rad_FTP.Checked = true;
            }

            if (DataCollection.Properties.Settings.Default.BoolKeyAuthentication)
            {
                rad_Key.Checked = true;
            }
            else
            {
                rad_Passwork.Checked = true;
            }

            // Called again here because chk_ABC and the naming mode have only now reached their
            // stored state.
            NamingExample();
            if (!DataCollection.Properties.Settings.Default.IsTcpClient)
            {
                cmb_FileCycleTime.Enabled = false;
                txb_FileMaxRecord.Enabled = false;
                dt_TimeToUpload.Enabled = false;
                chk_DistinguishMachineMac.Enabled = false;
                chk_DistinguishBusinessType.Enabled = false;
            }
        }

        /// <summary>
        /// Opens the naming dialog modally. When it closes, the naming mode and business-type flag
        /// are read again from settings, so any change made in that dialog shows up in this form.
        /// </summary>
        private void btn_NamingSet_Click(object sender, EventArgs e)
        {
            Naming frm = new Naming();
            frm.ShowDialog();
            if (Properties.Settings.Default.namingMode == "Mode3")
            {
                chk_DistinguishMachineMac.Checked = false;
            }
            else
            {
                chk_DistinguishMachineMac.Checked = true;
            }
            chk_DistinguishBusinessType.Checked = DataCollection.Properties.Settings.Default.DistinguishBusinessType;
            NamingExample();
        }

        private void btn_Scan_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fb = new FolderBrowserDialog();
            if (DialogResult.OK == fb.ShowDialog())
            {
                txb_FileSavePath.Text = fb.SelectedPath;
            }
        }

        /// <summary>
        /// ftp站点连接测试
        /// </summary>
        private void lab_FtpTest_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The SFTP path builds a new SFTPTest from the typed values. The FTP path goes through
            // ConnectedToFtp. Both count a null file list as a failed connection.
            if (rad_SFTP.Checked)
            {
                try
                {
                    string host = txb_FTP.Text.Trim();
                    int port = 22;
                    // An entry of the form "name:2222" is split into host "name" and port 2222.
                    // Without a colon the port stays at 22. Only the first two parts of the split
                    // are used.
                    if (txb_FTP.Text.Trim().IndexOf(":") != -1)
                    {
                        string[] str = txb_FTP.Text.Trim().Split(":".ToCharArray());
                        host = str[0];
                        // A non-numeric port makes int.Parse throw. The catch below reports that
                        // as a failed connection.
                        port = int.Parse(str[1]);
                    }

                    SFTPTest sft = new SFTPTest();
                    sft.user = txb_User.Text.Trim();
                    sft.host = host;
                    sft.port = port;
                    sft.passwork = txb_PassWord.Text.Trim();
                    // Backslashes in the key file path are turned into forward slashes, the same
                    // form that btn_OK_Click stores in KeyPath.
                    sft.IdentityFile = txb_key.Text.Trim().Replace(@"\", "/");
                    sft.isKeyAuthentication = rad_Key.Checked;
                    // Listing the typed remote directory doubles as the connection test.
                    ArrayList list = sft.GetFileList(txb_Dir.Text.Trim());

                    if (list != null)
                    {
                        MessageBox.Show("可以连接到SFTP站点", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("无法连接到SFTP站点", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("无法连接到SFTP站点", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                string errormessges = "";
                bool connected = ConnectedToFtp(out errormessges);
                if (connected)
                {
                    MessageBox.Show("可以连接到FTP站点", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show(errormessges, "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// 连接到Ftp站点
        /// </summary>
        private bool ConnectedToFtp(out string errorMessage)
        {
            // Copies the trimmed form values into FtpTest's static properties before listing the
            // remote directory. A null list means failure and sets errorMessage, which is
            // otherwise left empty.
            bool connected = false;
            errorMessage = "";
            string ftpAddress = txb_FTP.Text.Trim();
            string ftpUid = txb_User.Text.Trim();
            string ftpPwd = txb_PassWord.Text.Trim();
            string ftpRemotePath = txb_Dir.Text.Trim();

            FtpTest.FtpAddress = ftpAddress;
            FtpTest.FtpRemotePath = ftpRemotePath;
            FtpTest.FtpUid = ftpUid;
            FtpTest.FtpPwd = ftpPwd;
            List<string> list = FtpTest.GetFileList();
            if (list != null)
            {
                connected = true;
            }
            else
            {
                connected = false;
                errorMessage = "无法连接到FTP站点";
            }
            return connected;
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Values are copied into settings in order, and each failed check returns early
            // without closing the dialog, so the user can fix the field and press Save again. The
            // final Save and the config copies run only when every check passes.
            DataCollection.Properties.Settings.Default.DiskName= cmb_Disk.Text;
            // The log directory takes the new drive straight away, before any check below.
            MyLog.LogDir = cmb_Disk.Text;
            if (cmb_FileCycleTime.Text == "24小时")
            {
                DataCollection.Properties.Settings.Default.FileCycleTime = 24;
            }
            else
            {
                // This parse succeeds for every list item except "24小时", which is handled by the
                // branch above.
                DataCollection.Properties.Settings.Default.FileCycleTime = int.Parse(cmb_FileCycleTime.Text);
            }
            // The KeyPress filter lets only digits through, but an empty box still fails TryParse.
            // That case is caught here.
            if (!int.TryParse(txb_FileMaxRecord.Text.Trim(), out int fileMaxRecord))
            {
                MessageBox.Show("请设置文件最大记录数！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            DataCollection.Properties.Settings.Default.FileMaxRecord = fileMaxRecord;
            DataCollection.Properties.Settings.Default.DistinguishBusinessType = chk_DistinguishBusinessType.Checked;
            DataCollection.Properties.Settings.Default.DistinguishMachineMac = chk_DistinguishMachineMac.Checked;
            DataCollection.Properties.Settings.Default.IsABC = chk_ABC.Checked;
            if (!int.TryParse(txb_day.Text.Trim(), out int picSaveDay))
            {
                MessageBox.Show("请设置图片保存时间！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            DataCollection.Properties.Settings.Default.picSaveDay = picSaveDay;
            // Stored as "HH:mm:ss" text, the same format FileUpload_Load parses back.
            DataCollection.Properties.Settings.Default.timeUpload1 = dt_TimeToUpload.Value.ToString("HH:mm:ss");
            DataCollection.Properties.Settings.Default.CreateDateFloder = chk_AutoCreateDateFloder.Checked;
            DataCollection.Properties.Settings.Default.BackupFiles = chk_backUpFiles.Checked;
            if (radbtn_Local.Checked)
            {
                DataCollection.Properties.Settings.Default.LocalOrFtp = "Local";
                DataCollection.Properties.Settings.Default.FileSavePath = txb_FileSavePath.Text.Trim();
                // The path is written to settings before it is checked. An empty path stops the
                // save, and a missing folder is created only after the user agrees.
                if (txb_FileSavePath.Text.Trim() == "")
                {
                    MessageBox.Show("请设置文件保存路径！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                else
                {
                    if (!System.IO.Directory.Exists(txb_FileSavePath.Text.Trim()))
                    {
                        string str = string.Format("保存路径:{0}不存在，是否建立？", txb_FileSavePath.Text.Trim());
                        if (DialogResult.Yes == MessageBox.Show(str, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                        {
                            System.IO.Directory.CreateDirectory(txb_FileSavePath.Text.Trim());
                        }
                        else
                        {
                            MessageBox.Show("请重新选择本地保存路径", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                    }
                }
            }
            else if (radbtn_FTP.Checked)
            {
                DataCollection.Properties.Settings.Default.LocalOrFtp = "Ftp";
                if (txb_FTP.Text.Trim() == "")
                {
                    MessageBox.Show("请设置FTP站点IP！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
				DataCollection.Properties.Settings.Default.Save();
                DataCollection.Properties.Settings.Default.ip = txb_FTP.Text.Trim();
                DataCollection.Properties.Settings.Default.ftpDir = txb_Dir.Text.Trim();
                DataCollection.Properties.Settings.Default.ftpUser = txb_User.Text.Trim();
                // The password is stored encrypted. FileUpload_Load decrypts it with the same key
                // string.
                DataCollection.Properties.Settings.Default.ftpPassword = MyEncrypt.EncryptDES(txb_PassWord.Text.Trim(), "CHANGEME");
                                
                DataCollection.Properties.Settings.Default.IsSftp = rad_SFTP.Checked;
            }

            // In WinForms, Enabled reads false when a parent container is disabled. groupBox3 sits
            // inside groupBox2, so this block runs only when FTP saving is chosen and the SFTP
            // option is selected.
            if (groupBox3.Enabled)
            {
                DataCollection.Properties.Settings.Default.BoolKeyAuthentication = rad_Key.Checked;
                if (rad_Key.Checked)
                {
                    if (txb_key.Text.Trim() == "")
                    {
                        MessageBox.Show("请选择密钥文件！！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    // A key file is required only with key authentication. Its path is stored with
                    // forward slashes.
                    DataCollection.Properties.Settings.Default.KeyPath = txb_key.Text.Trim().Replace(@"\","/");
                }
            } 
           
            // Saves every setting assigned above to the user configuration file.
            DataCollection.Properties.Settings.Default.Save();    
   
            // The saved user.config is copied twice: next to itself under a second name, and into
            // a TortaTra folder on the chosen drive.
            ClientConfigPaths config = new ClientConfigPaths();
            string fileName = config.GetUserConfigFilePath();
            string filename = System.IO.Path.GetFileName(fileName);
            // The file name is stripped from the end of the full path, which leaves the directory
            // part including its trailing separator.
            string directory = fileName.Substring(0, fileName.Length - filename.Length);
            System.IO.File.Copy(fileName, directory + @"\复件 user.config", true);

            // With DiskName "C:", this yields "C:\TortaTra", and the folder is created if it does
            // not exist yet.
            if (!System.IO.Directory.Exists(DataCollection.Properties.Settings.Default.DiskName + @"\TortaTra"))
            {
                System.IO.Directory.CreateDirectory(DataCollection.Properties.Settings.Default.DiskName + @"\TortaTra");
            }
            System.IO.File.Copy(fileName, DataCollection.Properties.Settings.Default.DiskName + @"\TortaTra\user.config", true);

            // A "ReStart" value of 1 is recorded through MySetting before the dialog closes.
            MySetting.SetProgramValue("ReStart", 1, true);
            this.Close();
        }
        /// <summary>
        /// This handler and radbtn_FTP_CheckedChanged mirror each other. Local saving enables the
        /// path box and disables the whole FTP group, including its nested key-authentication
        /// group.
        /// </summary>
        private void radbtn_Local_CheckedChanged(object sender, EventArgs e)
        {
            if (radbtn_Local.Checked)
            {
                txb_FileSavePath.Enabled = true;
                this.groupBox2.Enabled = false;
            }
            else
            {
                txb_FileSavePath.Enabled = false;
                this.groupBox2.Enabled = true;
            }
        }
        private void radbtn_FTP_CheckedChanged(object sender, EventArgs e)
        {
            if (radbtn_FTP.Checked)
            {
                txb_FileSavePath.Enabled = false;
                this.groupBox2.Enabled = true;
            }
            else
            {
                txb_FileSavePath.Enabled = true;
                this.groupBox2.Enabled = false;
            }
        }
        /// <summary>
        /// Shared by txb_day and txb_FileMaxRecord. It rejects every key except the digits 0 to 9
        /// and backspace (character 8).
        /// </summary>
        private void txb_day_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 命名示范
        /// </summary>
        private void NamingExample()
        {
            string str = "";
            // The checkbox format takes priority over the stored naming mode. Otherwise a fixed
            // sample pattern is filled in with the current date and time for each mode.
            if (chk_ABC.Checked)
            {
                str = string.Format("GZKYHT-9000A00009K0001_{0}_{1}_01", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"));
            }
            else
            {
                if (Properties.Settings.Default.namingMode == "Mode17")
                {
                    str = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}_{8}_{9}_{10}_{11}_{12}_{13}_{14}_{15}.FSN/ZIP",Properties.Settings.Default.BranchNumber, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"),Properties.Settings.Default.BankCode,3,"00","00","CNY",3,"9000A","9K0001",1,"00","00",100,"000001");
                }
                else if (Properties.Settings.Default.namingMode == "Mode16")
                {
                    str = string.Format("9000A9K0001_{0}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode15")
                {
                    str = string.Format("CNY_GZKY_9000A9K0001___________GM_{0}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode13")
                {
                    str = string.Format("BOC15GZKY9000A9K000100_{0}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode12")
                {
                    str = string.Format("CNY_12_GZKY_ _{0}_{1}_AD_{2}_HM_2050.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"), DataCollection.Properties.Settings.Default.BranchNumber, "9K0001");
                }
                else if (Properties.Settings.Default.namingMode == "Mode11")
                {
                    str = string.Format("192168013008_GZKY_9K0001{0}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode10")
                {
                    str = string.Format("BOC14_GZKY_9K00010000000_{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode9")
                {
                    str = string.Format("{0}_9K0001_CNY_1.FSN", DateTime.Now.ToString("yyyyMMdd"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode8")
                {
                    str = string.Format("CNY10_{0}_AD_HKBEA14.GZKY.9K00010000000_HM_$_$_$_{1}.FSN", DataCollection.Properties.Settings.Default.BranchNumber, DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode7")
                {
                    str = string.Format("CNY1T_{0}_{1}_AD_0_00_000001_0_00_9K00010000000.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"), DataCollection.Properties.Settings.Default.BranchNumber);
                }
                else if (Properties.Settings.Default.namingMode == "Mode6")
                {
                    str = string.Format("CNY_GZKY_9K00010000000_1234567_GM_{0}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode5")
                {
                    str = string.Format("{0}_{1}_{2}_{3}.FSN", "192.168.1.10", DataCollection.Properties.Settings.Default.BranchNumber, "BOC14GZKY9K00010000000_", DateTime.Now.ToString("yyyyMMddHHmmss"));
                }
                else if (Properties.Settings.Default.namingMode == "Mode4")
                {
                    str = string.Format("11_{0}_{1}_{2}_{3}_{4}_{5}.FSN", "CNY", DateTime.Now.ToString("yyyyMMddHHmmss"), Properties.Settings.Default.BranchNumber, "9K0001", "GZHM", "0#0");
                }
                else if (Properties.Settings.Default.namingMode == "Mode3")
                {
                    // For Mode3, Mode2 and the default pattern, a daily cycle uses a yyyyMMdd
                    // date. Minute cycles use yyyyMMddHHmmss, so several files on the same day get
                    // different names.
                    if (cmb_FileCycleTime.Text == "24小时")
                    {
                        str = string.Format("{0}{1}{2}GZHM.FSN", DataCollection.Properties.Settings.Default.BranchNumber, DateTime.Now.ToString("yyyyMMdd"),"CNY");
                    }
                    else
                    {
                        str = string.Format("{0}{1}{2}GZHM.FSN", DataCollection.Properties.Settings.Default.BranchNumber, DateTime.Now.ToString("yyyyMMddHHmmss"), "CNY");
                    }
                }
                else if (Properties.Settings.Default.namingMode == "Mode2")
                {
                    if (cmb_FileCycleTime.Text == "24小时")
                    {
                        str = string.Format("{0}_{1}_{2}.FSN", DateTime.Now.ToString("yyyyMMdd"), "9K0001", "CNY");
                    }
                    else
                    {
                        str = string.Format("{0}_{1}_{2}.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"), "9K0001", "CNY");
                    }
                }
                else if (Properties.Settings.Default.namingMode == "Mode1")
                {
                    str = string.Format("CNY15_{0}_00050001AD_{1}_HM.FSN", DateTime.Now.ToString("yyyyMMddHHmmss"), "9K0001");
                }
                else
                {
                    // Any naming mode not listed above falls back to this pattern.
                    if (cmb_FileCycleTime.Text == "24小时")
                    {
                        str = string.Format("{0}GZHM_{1}_{2}.FSN", "CNY", DateTime.Now.ToString("yyyyMMdd"), "9K0001");
                    }
                    else
                    {
                        str = string.Format("{0}GZHM_{1}_{2}.FSN", "CNY", DateTime.Now.ToString("yyyyMMddHHmmss"), "9K0001");
                    }
                }
            }
            // The box is read-only, so this sample is the only text it ever shows.
            txb_Naming.Text = str;
        }

        /// <summary>
        /// 测试文件上传
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            if (DialogResult.OK == ofd.ShowDialog())
            {
                string strfile = ofd.FileName;

                // Uploads a file the user picks, using the form's current values rather than the
                // saved settings. SFTP parses host and port the same way as the connection test.
                if (rad_SFTP.Checked)
                {
                    string host = txb_FTP.Text.Trim();
                    int port = 22;
                    if (txb_FTP.Text.Trim().IndexOf(":") != -1)
                    {
                        string[] str = txb_FTP.Text.Trim().Split(":".ToCharArray());
                        host = str[0];
                        int.TryParse(str[1], out port);//端口无效时为 0, 上传失败
                    }

                    SFTPTest sft = new SFTPTest();
                    sft.user = txb_User.Text.Trim();
                    sft.host = host;
                    sft.port = port;
                    sft.passwork = txb_PassWord.Text.Trim();
                    sft.IdentityFile = txb_key.Text.Trim().Replace(@"\", "/");
                    sft.isKeyAuthentication = rad_Key.Checked;
                    bool isok = sft.UploadFile(strfile, false);

                    if (isok)
                    {
                        MessageBox.Show("文件上传成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("文件上传失败", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    // Unlike the other paths, the FTP upload passes the text box values without
                    // trimming.
                    FtpTest.FtpAddress = txb_FTP.Text;
                    FtpTest.FtpRemotePath = txb_Dir.Text;
                    FtpTest.FtpUid = txb_User.Text;
                    FtpTest.FtpPwd = txb_PassWord.Text;
                    FtpTest.LocalPath = @"F:\project\Project\Client SVN\Client\DataCollection\bin\Release";
                    if (FtpTest.UploadFile(strfile))
                    {
                        MessageBox.Show("文件上传成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("文件上传失败", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Key or password authentication is only meaningful for SFTP, so its group follows this
        /// radio button.
        /// </summary>
        private void rad_SFTP_CheckedChanged(object sender, EventArgs e)
        {
            if (rad_SFTP.Checked)
            {
                groupBox3.Enabled = true;
            }
            else
            {
                groupBox3.Enabled = false;
            }
        }

        private void btn_ScanKey_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // The file picker lists only .ppk key files.
            ofd.Filter = "PPK files (*.ppk)|*.ppk";
            if (DialogResult.OK == ofd.ShowDialog())
            {
                this.txb_key.Text = ofd.FileName;
            }
        }
    }
}
