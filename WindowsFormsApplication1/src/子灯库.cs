using System;
using System.IO;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Saves a sub-library of the library being edited (临时灯库). It is opened from the right-click
    /// menu of a lTrackBar2 column; 自定义删除.Tag holds that column, and the caller names the
    /// sub-library after it (灯库名). The sub-library takes the channels from that column to the last
    /// one, in the layout button24/button25 read and write: 255 bytes, byte 3 the channel count,
    /// bytes 4.. one attribute code per channel. Like button25, a save dialog asks where it goes.
    /// </summary>
    public partial class 子灯库 : Form
    {
        private 视觉编辑主界面 owner;

        public 子灯库(视觉编辑主界面 owner)
        {
            InitializeComponent();
            this.owner = owner;
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            int 起始列 = int.Parse(owner.自定义删除.Tag.ToString());
            byte[] 灯库 = new byte[255];
            int 通道数 = owner.临时灯库[3] - 起始列;
            灯库[3] = (byte)通道数;
            Array.Copy(owner.临时灯库, 4 + 起始列, 灯库, 4, 通道数);

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = 灯库名.Text;
            dialog.Filter = "灯库文件|*.dkf";//文件后缀名
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                FileStream fs = new FileStream(dialog.FileName, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
                fs.Write(灯库, 0, 灯库.Length);
                fs.Close();
                DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.灯库名 = new System.Windows.Forms.TextBox();
            this.确定 = new System.Windows.Forms.Button();
            this.取消 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Text = "灯库名";
            //
            // 灯库名
            //
            this.灯库名.Location = new System.Drawing.Point(80, 12);
            this.灯库名.Name = "灯库名";
            this.灯库名.Size = new System.Drawing.Size(180, 21);
            //
            // 确定
            //
            this.确定.Location = new System.Drawing.Point(104, 48);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "保存";
            this.确定.Click += new System.EventHandler(this.确定_Click);
            //
            // 取消
            //
            this.取消.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(185, 48);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            //
            // 子灯库
            //
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(274, 84);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.灯库名);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "子灯库";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "新建子灯库";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.TextBox 灯库名;
        private System.Windows.Forms.Button 确定;
        private System.Windows.Forms.Button 取消;
    }
}
