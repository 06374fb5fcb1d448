/*
 * A fixed-size dialog whose public label 版本号 the caller fills before showing it. Its single button
 * is both accept and cancel, and it closes with OK.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Release notes. The caller (更新内容ToolStripMenuItem) puts the main window's 视觉版本号 into
    /// 版本号; no file holds any other release-note text, so the version is all it shows.
    /// </summary>
    public partial class 更新内容 : Form
    {
        public 更新内容()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.版本号 = new System.Windows.Forms.Label();
            this.确定 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "版本号";
            //
            // 版本号
            //
            this.版本号.AutoSize = true;
            this.版本号.Location = new System.Drawing.Point(80, 15);
            this.版本号.Name = "版本号";
            //
            // 确定
            //
            this.确定.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.确定.Location = new System.Drawing.Point(185, 48);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            //
            // 更新内容
            //
            this.AcceptButton = this.确定;
            this.CancelButton = this.确定;
            this.ClientSize = new System.Drawing.Size(274, 84);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.版本号);
            this.Controls.Add(this.确定);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "更新内容";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "更新内容";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.Label 版本号;
        private System.Windows.Forms.Button 确定;
    }
}
