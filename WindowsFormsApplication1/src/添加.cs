/*
 * A name prompt whose two buttons set DialogResult, so ShowDialog returns OK or Cancel and Enter
 * and Esc choose them. The text in Tname is read back without checks and may be empty.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Asks for the name of a new custom attribute of the fixture-library editor. The callers
    /// (listView1 double-click and drop) read Tname.Text after ShowDialog.
    /// </summary>
    public partial class 添加 : Form
    {
        public 添加()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.Tname = new System.Windows.Forms.TextBox();
            this.确定 = new System.Windows.Forms.Button();
            this.取消 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "属性名称";
            //
            // Tname
            //
            this.Tname.Location = new System.Drawing.Point(80, 12);
            this.Tname.Name = "Tname";
            this.Tname.Size = new System.Drawing.Size(180, 21);
            //
            // 确定
            //
            this.确定.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.确定.Location = new System.Drawing.Point(104, 48);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            //
            // 取消
            //
            this.取消.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(185, 48);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            //
            // 添加
            //
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(274, 84);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Tname);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "添加";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "添加";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox Tname;
        private System.Windows.Forms.Button 确定;
        private System.Windows.Forms.Button 取消;
    }
}
