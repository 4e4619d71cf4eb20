/*
 * Dialog that loads the naming mode, the business-type flag, the branch number and the bank code
 * from the user settings when it opens, and writes them back when OK is pressed; Cancel closes
 * without saving.
 */
using System;
using System.Windows.Forms;

namespace DataCollection.BaseWinForm
{
    /// <summary>
    /// 命名设置
    /// </summary>
    public partial class Naming : Form
    {
        public Naming()
        {
            InitializeComponent();
        }

        private void Naming_Load(object sender, EventArgs e)
        {
            // A stored mode that is not in the list gives IndexOf -1, which Math.Max turns into 0.
            // The empty string saved for the default entry also matches no item, so it comes back
            // as index 0.
            cmb_NamingMode.SelectedIndex = Math.Max(0, cmb_NamingMode.Items.IndexOf(Properties.Settings.Default.namingMode));
            chk_DistinguishBusinessType.Checked = Properties.Settings.Default.DistinguishBusinessType;
            txb_BranchNumber.Text = Properties.Settings.Default.BranchNumber;
            txb_BankCode.Text = Properties.Settings.Default.BankCode;
        }

        /// <summary>
        /// 确定
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            // Index 0 is the default entry and is stored as an empty string rather than its
            // display text.
            Properties.Settings.Default.namingMode = cmb_NamingMode.SelectedIndex == 0 ? "" : cmb_NamingMode.Text;
            Properties.Settings.Default.DistinguishBusinessType = chk_DistinguishBusinessType.Checked;
            Properties.Settings.Default.BranchNumber = txb_BranchNumber.Text.Trim();
            Properties.Settings.Default.BankCode = txb_BankCode.Text.Trim();
            // Without Save the new values stay in memory only for this run.
            Properties.Settings.Default.Save();
            this.Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
