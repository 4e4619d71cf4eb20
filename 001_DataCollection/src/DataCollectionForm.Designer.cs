namespace DataCollection
{
    partial class DataCollectionForm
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
            this.components = new System.ComponentModel.Container();
            this.btn_FileUpload = new System.Windows.Forms.Button();
            this.lst_Log = new System.Windows.Forms.ListBox();
            this.timer_Collect = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // btn_FileUpload
            // 
            this.btn_FileUpload.Location = new System.Drawing.Point(12, 12);
            this.btn_FileUpload.Name = "btn_FileUpload";
            this.btn_FileUpload.Size = new System.Drawing.Size(110, 28);
            this.btn_FileUpload.Text = "文件上传设置";
            this.btn_FileUpload.Click += new System.EventHandler(this.btn_FileUpload_Click);
            // 
            // lst_Log
            // 
            this.lst_Log.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lst_Log.Location = new System.Drawing.Point(12, 50);
            this.lst_Log.Name = "lst_Log";
            this.lst_Log.Size = new System.Drawing.Size(560, 300);
            // 
            // timer_Collect
            // 
            this.timer_Collect.Tick += new System.EventHandler(this.timer_Collect_Tick);
            // 
            // DataCollectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(584, 362);
            this.Controls.Add(this.btn_FileUpload);
            this.Controls.Add(this.lst_Log);
            this.Name = "DataCollectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "数据采集";
            this.Load += new System.EventHandler(this.DataCollectionForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DataCollectionForm_FormClosed);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btn_FileUpload;
        private System.Windows.Forms.ListBox lst_Log;
        private System.Windows.Forms.Timer timer_Collect;
    }
}
