/*
 * Shows text in a modal, auto-sized window that a WinForms timer closes after timeout
 * milliseconds; the call returns only when the window closes, by the timer or by the user.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KyBll
{
    /// <summary>
    /// 到时自动关闭的消息框
    /// </summary>
    public class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (Form form = new Form())
            using (Timer timer = new Timer())
            {
                form.Text = caption;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                // A maximum width of 600 with height 0 makes the label wrap long text at 600
                // pixels while its height stays unlimited.
                form.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(600, 0), Padding = new Padding(12) });
                timer.Interval = timeout;
                timer.Tick += (s, e) => form.Close();
                timer.Start();
                form.ShowDialog();
            }
        }
    }
}
