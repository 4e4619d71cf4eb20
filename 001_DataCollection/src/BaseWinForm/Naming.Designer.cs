namespace DataCollection.BaseWinForm
{
    partial class Naming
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
            this.label1 = new System.Windows.Forms.Label();
            this.cmb_NamingMode = new System.Windows.Forms.ComboBox();
            this.chk_DistinguishBusinessType = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txb_BranchNumber = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txb_BankCode = new System.Windows.Forms.TextBox();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(20, 23);
            this.label1.Size = new System.Drawing.Size(70, 20);
            this.label1.Text = "命名方式";
            // 
            // cmb_NamingMode
            // 
            this.cmb_NamingMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_NamingMode.Items.AddRange(new object[] { "默认", "Mode1", "Mode2", "Mode3", "Mode4", "Mode5", "Mode6", "Mode7", "Mode8", "Mode9",
                "Mode10", "Mode11", "Mode12", "Mode13", "Mode15", "Mode16", "Mode17" });
            this.cmb_NamingMode.Location = new System.Drawing.Point(100, 20);
            this.cmb_NamingMode.Name = "cmb_NamingMode";
            this.cmb_NamingMode.Size = new System.Drawing.Size(160, 20);
            // 
            // chk_DistinguishBusinessType
            // 
            this.chk_DistinguishBusinessType.Location = new System.Drawing.Point(100, 52);
            this.chk_DistinguishBusinessType.Name = "chk_DistinguishBusinessType";
            this.chk_DistinguishBusinessType.Size = new System.Drawing.Size(160, 20);
            this.chk_DistinguishBusinessType.Text = "区分业务类型";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(20, 87);
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.Text = "网点编号";
            // 
            // txb_BranchNumber
            // 
            this.txb_BranchNumber.Location = new System.Drawing.Point(100, 84);
            this.txb_BranchNumber.Name = "txb_BranchNumber";
            this.txb_BranchNumber.Size = new System.Drawing.Size(160, 21);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(20, 117);
            this.label3.Size = new System.Drawing.Size(70, 20);
            this.label3.Text = "银行代码";
            // 
            // txb_BankCode
            // 
            this.txb_BankCode.Location = new System.Drawing.Point(100, 114);
            this.txb_BankCode.Name = "txb_BankCode";
            this.txb_BankCode.Size = new System.Drawing.Size(160, 21);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(100, 152);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 25);
            this.btn_OK.Text = "确定";
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(185, 152);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 25);
            this.btn_Cancel.Text = "取消";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // Naming
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(290, 195);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmb_NamingMode);
            this.Controls.Add(this.chk_DistinguishBusinessType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txb_BranchNumber);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txb_BankCode);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Naming";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "命名设置";
            this.Load += new System.EventHandler(this.Naming_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmb_NamingMode;
        private System.Windows.Forms.CheckBox chk_DistinguishBusinessType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txb_BranchNumber;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txb_BankCode;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
    }
}
