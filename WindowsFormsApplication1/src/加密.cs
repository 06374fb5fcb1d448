using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Opened by label48_Click. Its caller reads nothing back and no file says what the dialog
    /// does, so it is only the titled window.
    /// </summary>
    public partial class 加密 : Form
    {
        public 加密(视觉编辑主界面 owner)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // 加密
            //
            this.ClientSize = new System.Drawing.Size(274, 84);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "加密";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "加密";
            this.ResumeLayout(false);
        }
    }
}
