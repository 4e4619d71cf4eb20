namespace DataCollection.BaseWinForm
{
    partial class FileUpload
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileUpload));
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btn_ScanKey = new System.Windows.Forms.Button();
            this.txb_key = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.rad_Key = new System.Windows.Forms.RadioButton();
            this.rad_Passwork = new System.Windows.Forms.RadioButton();
            this.rad_SFTP = new System.Windows.Forms.RadioButton();
            this.rad_FTP = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.txb_FTP = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.txb_Dir = new System.Windows.Forms.TextBox();
            this.lab_FtpTest = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.txb_PassWord = new System.Windows.Forms.TextBox();
            this.txb_User = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chk_backUpFiles = new System.Windows.Forms.CheckBox();
            this.chk_AutoCreateDateFloder = new System.Windows.Forms.CheckBox();
            this.radbtn_FTP = new System.Windows.Forms.RadioButton();
            this.radbtn_Local = new System.Windows.Forms.RadioButton();
            this.label10 = new System.Windows.Forms.Label();
            this.txb_FileSavePath = new System.Windows.Forms.TextBox();
            this.btn_Scan = new System.Windows.Forms.Button();
            this.dt_TimeToUpload = new System.Windows.Forms.DateTimePicker();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chk_DistinguishMachineMac = new System.Windows.Forms.CheckBox();
            this.chk_DistinguishBusinessType = new System.Windows.Forms.CheckBox();
            this.chk_ABC = new System.Windows.Forms.CheckBox();
            this.cmb_Disk = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.txb_FileMaxRecord = new System.Windows.Forms.TextBox();
            this.lab_Min = new System.Windows.Forms.Label();
            this.cmb_FileCycleTime = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.btn_NamingSet = new System.Windows.Forms.Button();
            this.txb_Naming = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.txb_day = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(323, 423);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 30;
            this.btn_Cancel.Text = "取消";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(242, 423);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 29;
            this.btn_OK.Text = "保存";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.chk_backUpFiles);
            this.groupBox1.Controls.Add(this.chk_AutoCreateDateFloder);
            this.groupBox1.Controls.Add(this.radbtn_FTP);
            this.groupBox1.Controls.Add(this.radbtn_Local);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.txb_FileSavePath);
            this.groupBox1.Controls.Add(this.btn_Scan);
            this.groupBox1.Location = new System.Drawing.Point(11, 191);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(618, 226);
            this.groupBox1.TabIndex = 28;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "文件上传设置";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Controls.Add(this.rad_SFTP);
            this.groupBox2.Controls.Add(this.rad_FTP);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.txb_FTP);
            this.groupBox2.Controls.Add(this.button1);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.txb_Dir);
            this.groupBox2.Controls.Add(this.lab_FtpTest);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.txb_PassWord);
            this.groupBox2.Controls.Add(this.txb_User);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(62, 93);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(546, 127);
            this.groupBox2.TabIndex = 38;
            this.groupBox2.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btn_ScanKey);
            this.groupBox3.Controls.Add(this.txb_key);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.rad_Key);
            this.groupBox3.Controls.Add(this.rad_Passwork);
            this.groupBox3.Location = new System.Drawing.Point(62, 26);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(478, 37);
            this.groupBox3.TabIndex = 39;
            this.groupBox3.TabStop = false;
            // 
            // btn_ScanKey
            // 
            this.btn_ScanKey.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_ScanKey.Location = new System.Drawing.Point(425, 10);
            this.btn_ScanKey.Name = "btn_ScanKey";
            this.btn_ScanKey.Size = new System.Drawing.Size(46, 23);
            this.btn_ScanKey.TabIndex = 39;
            this.btn_ScanKey.Text = "浏览";
            this.btn_ScanKey.UseVisualStyleBackColor = true;
            this.btn_ScanKey.Click += new System.EventHandler(this.btn_ScanKey_Click);
            // 
            // txb_key
            // 
            this.txb_key.Location = new System.Drawing.Point(219, 11);
            this.txb_key.Name = "txb_key";
            this.txb_key.Size = new System.Drawing.Size(200, 21);
            this.txb_key.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(164, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(53, 12);
            this.label3.TabIndex = 2;
            this.label3.Text = "密钥文件";
            // 
            // rad_Key
            // 
            this.rad_Key.AutoSize = true;
            this.rad_Key.Location = new System.Drawing.Point(92, 14);
            this.rad_Key.Name = "rad_Key";
            this.rad_Key.Size = new System.Drawing.Size(71, 16);
            this.rad_Key.TabIndex = 1;
            this.rad_Key.Text = "密钥验证";
            this.rad_Key.UseVisualStyleBackColor = true;
            // 
            // rad_Passwork
            // 
            this.rad_Passwork.AutoSize = true;
            this.rad_Passwork.Checked = true;
            this.rad_Passwork.Location = new System.Drawing.Point(9, 15);
            this.rad_Passwork.Name = "rad_Passwork";
            this.rad_Passwork.Size = new System.Drawing.Size(71, 16);
            this.rad_Passwork.TabIndex = 0;
            this.rad_Passwork.TabStop = true;
            this.rad_Passwork.Text = "密码验证";
            this.rad_Passwork.UseVisualStyleBackColor = true;
            // 
            // rad_SFTP
            // 
            this.rad_SFTP.AutoSize = true;
            this.rad_SFTP.Location = new System.Drawing.Point(8, 42);
            this.rad_SFTP.Name = "rad_SFTP";
            this.rad_SFTP.Size = new System.Drawing.Size(47, 16);
            this.rad_SFTP.TabIndex = 38;
            this.rad_SFTP.TabStop = true;
            this.rad_SFTP.Text = "SFTP";
            this.rad_SFTP.UseVisualStyleBackColor = true;
            this.rad_SFTP.CheckedChanged += new System.EventHandler(this.rad_SFTP_CheckedChanged);
            // 
            // rad_FTP
            // 
            this.rad_FTP.AutoSize = true;
            this.rad_FTP.Location = new System.Drawing.Point(8, 16);
            this.rad_FTP.Name = "rad_FTP";
            this.rad_FTP.Size = new System.Drawing.Size(41, 16);
            this.rad_FTP.TabIndex = 37;
            this.rad_FTP.TabStop = true;
            this.rad_FTP.Text = "FTP";
            this.rad_FTP.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 75);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(59, 12);
            this.label7.TabIndex = 26;
            this.label7.Text = "FTP站点IP";
            // 
            // txb_FTP
            // 
            this.txb_FTP.Location = new System.Drawing.Point(67, 71);
            this.txb_FTP.Name = "txb_FTP";
            this.txb_FTP.Size = new System.Drawing.Size(112, 21);
            this.txb_FTP.TabIndex = 27;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(439, 83);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 36;
            this.button1.Text = "上传文件";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(208, 75);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(41, 12);
            this.label8.TabIndex = 28;
            this.label8.Text = "文件夹";
            // 
            // txb_Dir
            // 
            this.txb_Dir.Location = new System.Drawing.Point(252, 72);
            this.txb_Dir.Name = "txb_Dir";
            this.txb_Dir.Size = new System.Drawing.Size(112, 21);
            this.txb_Dir.TabIndex = 29;
            // 
            // lab_FtpTest
            // 
            this.lab_FtpTest.AutoSize = true;
            this.lab_FtpTest.Location = new System.Drawing.Point(370, 88);
            this.lab_FtpTest.Name = "lab_FtpTest";
            this.lab_FtpTest.Size = new System.Drawing.Size(53, 12);
            this.lab_FtpTest.TabIndex = 34;
            this.lab_FtpTest.TabStop = true;
            this.lab_FtpTest.Text = "测试连接";
            this.lab_FtpTest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lab_FtpTest_LinkClicked);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 12);
            this.label4.TabIndex = 30;
            this.label4.Text = "用户名";
            // 
            // txb_PassWord
            // 
            this.txb_PassWord.Location = new System.Drawing.Point(252, 100);
            this.txb_PassWord.Name = "txb_PassWord";
            this.txb_PassWord.PasswordChar = '*';
            this.txb_PassWord.Size = new System.Drawing.Size(112, 21);
            this.txb_PassWord.TabIndex = 33;
            // 
            // txb_User
            // 
            this.txb_User.Location = new System.Drawing.Point(67, 99);
            this.txb_User.Name = "txb_User";
            this.txb_User.Size = new System.Drawing.Size(112, 21);
            this.txb_User.TabIndex = 31;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(208, 103);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 32;
            this.label1.Text = "密码";
            // 
            // chk_backUpFiles
            // 
            this.chk_backUpFiles.AutoSize = true;
            this.chk_backUpFiles.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chk_backUpFiles.Location = new System.Drawing.Point(193, 19);
            this.chk_backUpFiles.Name = "chk_backUpFiles";
            this.chk_backUpFiles.Size = new System.Drawing.Size(128, 16);
            this.chk_backUpFiles.TabIndex = 37;
            this.chk_backUpFiles.Text = "文件上传前先备份";
            this.chk_backUpFiles.UseVisualStyleBackColor = true;
            // 
            // chk_AutoCreateDateFloder
            // 
            this.chk_AutoCreateDateFloder.AutoSize = true;
            this.chk_AutoCreateDateFloder.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.chk_AutoCreateDateFloder.Location = new System.Drawing.Point(12, 20);
            this.chk_AutoCreateDateFloder.Name = "chk_AutoCreateDateFloder";
            this.chk_AutoCreateDateFloder.Size = new System.Drawing.Size(141, 16);
            this.chk_AutoCreateDateFloder.TabIndex = 35;
            this.chk_AutoCreateDateFloder.Text = "自动生成日期文件夹";
            this.chk_AutoCreateDateFloder.UseVisualStyleBackColor = true;
            // 
            // radbtn_FTP
            // 
            this.radbtn_FTP.AutoSize = true;
            this.radbtn_FTP.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.radbtn_FTP.Location = new System.Drawing.Point(12, 97);
            this.radbtn_FTP.Name = "radbtn_FTP";
            this.radbtn_FTP.Size = new System.Drawing.Size(44, 16);
            this.radbtn_FTP.TabIndex = 1;
            this.radbtn_FTP.TabStop = true;
            this.radbtn_FTP.Text = "FTP";
            this.radbtn_FTP.UseVisualStyleBackColor = true;
            this.radbtn_FTP.CheckedChanged += new System.EventHandler(this.radbtn_FTP_CheckedChanged);
            // 
            // radbtn_Local
            // 
            this.radbtn_Local.AutoSize = true;
            this.radbtn_Local.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.radbtn_Local.Location = new System.Drawing.Point(12, 47);
            this.radbtn_Local.Name = "radbtn_Local";
            this.radbtn_Local.Size = new System.Drawing.Size(75, 16);
            this.radbtn_Local.TabIndex = 0;
            this.radbtn_Local.TabStop = true;
            this.radbtn_Local.Text = "本地保存";
            this.radbtn_Local.UseVisualStyleBackColor = true;
            this.radbtn_Local.CheckedChanged += new System.EventHandler(this.radbtn_Local_CheckedChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label10.Location = new System.Drawing.Point(49, 71);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(53, 12);
            this.label10.TabIndex = 0;
            this.label10.Text = "保存路径";
            // 
            // txb_FileSavePath
            // 
            this.txb_FileSavePath.Location = new System.Drawing.Point(108, 68);
            this.txb_FileSavePath.Name = "txb_FileSavePath";
            this.txb_FileSavePath.Size = new System.Drawing.Size(338, 21);
            this.txb_FileSavePath.TabIndex = 1;
            // 
            // btn_Scan
            // 
            this.btn_Scan.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_Scan.Location = new System.Drawing.Point(452, 66);
            this.btn_Scan.Name = "btn_Scan";
            this.btn_Scan.Size = new System.Drawing.Size(46, 23);
            this.btn_Scan.TabIndex = 2;
            this.btn_Scan.Text = "浏览";
            this.btn_Scan.UseVisualStyleBackColor = true;
            this.btn_Scan.Click += new System.EventHandler(this.btn_Scan_Click);
            // 
            // dt_TimeToUpload
            // 
            this.dt_TimeToUpload.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dt_TimeToUpload.Location = new System.Drawing.Point(338, 44);
            this.dt_TimeToUpload.Name = "dt_TimeToUpload";
            this.dt_TimeToUpload.ShowUpDown = true;
            this.dt_TimeToUpload.Size = new System.Drawing.Size(79, 21);
            this.dt_TimeToUpload.TabIndex = 19;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.chk_DistinguishMachineMac);
            this.groupBox5.Controls.Add(this.chk_DistinguishBusinessType);
            this.groupBox5.Controls.Add(this.chk_ABC);
            this.groupBox5.Controls.Add(this.cmb_Disk);
            this.groupBox5.Controls.Add(this.label18);
            this.groupBox5.Controls.Add(this.txb_FileMaxRecord);
            this.groupBox5.Controls.Add(this.lab_Min);
            this.groupBox5.Controls.Add(this.cmb_FileCycleTime);
            this.groupBox5.Controls.Add(this.label16);
            this.groupBox5.Controls.Add(this.label15);
            this.groupBox5.Controls.Add(this.btn_NamingSet);
            this.groupBox5.Controls.Add(this.txb_Naming);
            this.groupBox5.Controls.Add(this.label14);
            this.groupBox5.Controls.Add(this.label11);
            this.groupBox5.Controls.Add(this.txb_day);
            this.groupBox5.Controls.Add(this.label5);
            this.groupBox5.Controls.Add(this.label2);
            this.groupBox5.Controls.Add(this.label9);
            this.groupBox5.Controls.Add(this.dt_TimeToUpload);
            this.groupBox5.Location = new System.Drawing.Point(11, 5);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(618, 172);
            this.groupBox5.TabIndex = 27;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "FSN文件保存设置";
            // 
            // chk_DistinguishMachineMac
            // 
            this.chk_DistinguishMachineMac.AutoSize = true;
            this.chk_DistinguishMachineMac.Enabled = false;
            this.chk_DistinguishMachineMac.Location = new System.Drawing.Point(260, 78);
            this.chk_DistinguishMachineMac.Name = "chk_DistinguishMachineMac";
            this.chk_DistinguishMachineMac.Size = new System.Drawing.Size(96, 16);
            this.chk_DistinguishMachineMac.TabIndex = 45;
            this.chk_DistinguishMachineMac.Text = "区分机具编号";
            this.chk_DistinguishMachineMac.UseVisualStyleBackColor = true;
            // 
            // chk_DistinguishBusinessType
            // 
            this.chk_DistinguishBusinessType.AutoSize = true;
            this.chk_DistinguishBusinessType.Enabled = false;
            this.chk_DistinguishBusinessType.Location = new System.Drawing.Point(260, 108);
            this.chk_DistinguishBusinessType.Name = "chk_DistinguishBusinessType";
            this.chk_DistinguishBusinessType.Size = new System.Drawing.Size(96, 16);
            this.chk_DistinguishBusinessType.TabIndex = 44;
            this.chk_DistinguishBusinessType.Text = "区分业务类型";
            this.chk_DistinguishBusinessType.UseVisualStyleBackColor = true;
            // 
            // chk_ABC
            // 
            this.chk_ABC.AutoSize = true;
            this.chk_ABC.Location = new System.Drawing.Point(44, 149);
            this.chk_ABC.Name = "chk_ABC";
            this.chk_ABC.Size = new System.Drawing.Size(96, 16);
            this.chk_ABC.TabIndex = 43;
            this.chk_ABC.Text = "农行要求格式";
            this.chk_ABC.UseVisualStyleBackColor = true;
            this.chk_ABC.CheckedChanged += new System.EventHandler(this.chk_ABC_CheckedChanged);
            // 
            // cmb_Disk
            // 
            this.cmb_Disk.FormattingEnabled = true;
            this.cmb_Disk.Location = new System.Drawing.Point(122, 42);
            this.cmb_Disk.Name = "cmb_Disk";
            this.cmb_Disk.Size = new System.Drawing.Size(67, 20);
            this.cmb_Disk.TabIndex = 42;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(44, 48);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(77, 12);
            this.label18.TabIndex = 41;
            this.label18.Text = "文件保存路径";
            // 
            // txb_FileMaxRecord
            // 
            this.txb_FileMaxRecord.Location = new System.Drawing.Point(133, 104);
            this.txb_FileMaxRecord.Name = "txb_FileMaxRecord";
            this.txb_FileMaxRecord.Size = new System.Drawing.Size(56, 21);
            this.txb_FileMaxRecord.TabIndex = 40;
            this.txb_FileMaxRecord.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txb_day_KeyPress);
            // 
            // lab_Min
            // 
            this.lab_Min.AutoSize = true;
            this.lab_Min.Location = new System.Drawing.Point(191, 79);
            this.lab_Min.Name = "lab_Min";
            this.lab_Min.Size = new System.Drawing.Size(29, 12);
            this.lab_Min.TabIndex = 39;
            this.lab_Min.Text = "分钟";
            // 
            // cmb_FileCycleTime
            // 
            this.cmb_FileCycleTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_FileCycleTime.FormattingEnabled = true;
            this.cmb_FileCycleTime.Items.AddRange(new object[] {
            "10",
            "20",
            "30",
            "60",
            "24小时"});
            this.cmb_FileCycleTime.Location = new System.Drawing.Point(122, 74);
            this.cmb_FileCycleTime.Name = "cmb_FileCycleTime";
            this.cmb_FileCycleTime.Size = new System.Drawing.Size(67, 20);
            this.cmb_FileCycleTime.TabIndex = 38;
            this.cmb_FileCycleTime.SelectedIndexChanged += new System.EventHandler(this.cmb_FileCycleTime_SelectedIndexChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(44, 108);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(89, 12);
            this.label16.TabIndex = 37;
            this.label16.Text = "文件最大记录数";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(44, 78);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(77, 12);
            this.label15.TabIndex = 36;
            this.label15.Text = "文件生成周期";
            // 
            // btn_NamingSet
            // 
            this.btn_NamingSet.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_NamingSet.Location = new System.Drawing.Point(562, 16);
            this.btn_NamingSet.Name = "btn_NamingSet";
            this.btn_NamingSet.Size = new System.Drawing.Size(46, 23);
            this.btn_NamingSet.TabIndex = 35;
            this.btn_NamingSet.Text = "设置";
            this.btn_NamingSet.UseVisualStyleBackColor = true;
            this.btn_NamingSet.Click += new System.EventHandler(this.btn_NamingSet_Click);
            // 
            // txb_Naming
            // 
            this.txb_Naming.Location = new System.Drawing.Point(93, 17);
            this.txb_Naming.Name = "txb_Naming";
            this.txb_Naming.ReadOnly = true;
            this.txb_Naming.Size = new System.Drawing.Size(462, 21);
            this.txb_Naming.TabIndex = 21;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label14.Location = new System.Drawing.Point(7, 20);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(57, 12);
            this.label14.TabIndex = 20;
            this.label14.Text = "命名方式";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(376, 150);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(17, 12);
            this.label11.TabIndex = 19;
            this.label11.Text = "天";
            // 
            // txb_day
            // 
            this.txb_day.Location = new System.Drawing.Point(336, 144);
            this.txb_day.Name = "txb_day";
            this.txb_day.Size = new System.Drawing.Size(34, 21);
            this.txb_day.TabIndex = 18;
            this.txb_day.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txb_day_KeyPress);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(258, 150);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(77, 12);
            this.label5.TabIndex = 17;
            this.label5.Text = "图片保存时间";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(260, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 12);
            this.label2.TabIndex = 20;
            this.label2.Text = "文件上传时间";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label9.Location = new System.Drawing.Point(9, 58);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(22, 84);
            this.label9.TabIndex = 3;
            this.label9.Text = "文\r\n件\r\n保\r\n存\r\n设\r\n置";
            // 
            // FileUpload
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(640, 459);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox5);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileUpload";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "文件上传设置";
            this.Load += new System.EventHandler(this.FileUpload_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chk_AutoCreateDateFloder;
        private System.Windows.Forms.LinkLabel lab_FtpTest;
        private System.Windows.Forms.TextBox txb_PassWord;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txb_User;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txb_Dir;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txb_FTP;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.DateTimePicker dt_TimeToUpload;
        private System.Windows.Forms.RadioButton radbtn_FTP;
        private System.Windows.Forms.RadioButton radbtn_Local;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txb_FileSavePath;
        private System.Windows.Forms.Button btn_Scan;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.ComboBox cmb_Disk;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox txb_FileMaxRecord;
        private System.Windows.Forms.Label lab_Min;
        private System.Windows.Forms.ComboBox cmb_FileCycleTime;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Button btn_NamingSet;
        private System.Windows.Forms.TextBox txb_Naming;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txb_day;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chk_ABC;
        private System.Windows.Forms.CheckBox chk_DistinguishBusinessType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chk_DistinguishMachineMac;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox chk_backUpFiles;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rad_SFTP;
        private System.Windows.Forms.RadioButton rad_FTP;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btn_ScanKey;
        private System.Windows.Forms.TextBox txb_key;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton rad_Key;
        private System.Windows.Forms.RadioButton rad_Passwork;
    }
}
