/*
 * Input and output share one slot on the owner, so the caller reads the Tag only after checking
 * queren.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Rename dialog for materials, effects and light groups. The caller puts the old name in
    /// owner.contextMenuStrip2.Tag; OK leaves the new name there and sets queren.
    /// </summary>
    public class 重命名 : Form
    {
        public bool queren = false;
        private 视觉编辑主界面 owner;
        private TextBox 名称;
        private Button 确定;
        private Button 取消;

        public 重命名(视觉编辑主界面 owner)
        {
            this.owner = owner;
            InitializeComponent();
            // A null Tag leaves the box empty.
            if (owner.contextMenuStrip2.Tag != null) 名称.Text = owner.contextMenuStrip2.Tag.ToString();
        }

        private void InitializeComponent()
        {
            this.名称 = new TextBox();
            this.确定 = new Button();
            this.取消 = new Button();
            this.SuspendLayout();
            // 名称
            this.名称.Location = new System.Drawing.Point(12, 12);
            this.名称.Name = "名称";
            this.名称.Size = new System.Drawing.Size(260, 21);
            // 确定
            this.确定.Location = new System.Drawing.Point(116, 44);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            this.确定.Click += new EventHandler(this.确定_Click);
            // 取消
            this.取消.DialogResult = DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(197, 44);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            // 重命名
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(284, 79);
            this.Controls.Add(this.名称);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "重命名";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "重命名";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            // The text is stored unchecked, so an empty or unchanged name comes back too.
            owner.contextMenuStrip2.Tag = 名称.Text;
            queren = true;
            // queren stays false when the dialog is closed by Cancel, Escape or the title bar.
            Close();
        }
    }
}
