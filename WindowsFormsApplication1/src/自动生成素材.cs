/*
 * Dialog whose public check boxes, queren and zhenjia the caller reads once it closes. The
 * constructor fills the channel list from the owner's lTrackBar1 names. OK turns the ticked rows
 * into zhenjia and sets queren; Cancel or closing the window leaves queren false and zhenjia
 * empty.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Chooses which kinds of material to generate for the selected light group from the
    /// templates in 根目录\宏素材\自动生成素材\. zhenjia holds the zero-based channel codes
    /// (index into lTrackBar1.通道名) that the dimming pass appends; queren is set on OK.
    /// </summary>
    public class 自动生成素材 : Form
    {
        public bool queren = false;
        public byte[] zhenjia = new byte[0];
        public CheckBox 动作;
        public CheckBox 染色;
        public CheckBox 调光;
        public CheckBox 颜色;
        public CheckBox 图案;
        public CheckBox 跑马类;
        private Label 追加标签;
        private CheckedListBox 追加通道;
        private Button 确定;
        private Button 取消;

        public 自动生成素材(视觉编辑主界面 owner)
        {
            InitializeComponent();
            // Item i is channel code i + 1; the built-in codes run to 通道名.Length - 1.
            for (int i = 0; i < owner.lTrackBar1.通道名.Length - 1; i++)
            {
                追加通道.Items.Add(owner.lTrackBar1.通道名[i]);
            }
        }

        /// <summary>
        /// Adds each option to Controls itself, so InitializeComponent only keeps the returned
        /// reference; the options sit 24 pixels apart at x 12.
        /// </summary>
        private CheckBox 新选项(string text, int y)
        {
            CheckBox 选项 = new CheckBox();
            选项.AutoSize = true;
            选项.Location = new System.Drawing.Point(12, y);
            选项.Name = text;
            选项.Text = text;
            this.Controls.Add(选项);
            return 选项;
        }

        private void InitializeComponent()
        {
            this.追加标签 = new Label();
            this.追加通道 = new CheckedListBox();
            this.确定 = new Button();
            this.取消 = new Button();
            this.SuspendLayout();
            this.动作 = 新选项("动作", 12);
            this.染色 = 新选项("染色", 36);
            this.调光 = 新选项("调光", 60);
            this.颜色 = 新选项("颜色", 84);
            this.图案 = 新选项("图案", 108);
            this.跑马类 = 新选项("跑马类", 132);
            // 追加标签
            this.追加标签.AutoSize = true;
            this.追加标签.Location = new System.Drawing.Point(110, 12);
            this.追加标签.Text = "调光类追加通道";
            // 追加通道
            this.追加通道.CheckOnClick = true;
            this.追加通道.Location = new System.Drawing.Point(110, 32);
            this.追加通道.Name = "追加通道";
            this.追加通道.Size = new System.Drawing.Size(160, 180);
            // 确定
            this.确定.Location = new System.Drawing.Point(114, 222);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            this.确定.Click += new EventHandler(this.确定_Click);
            // 取消
            this.取消.DialogResult = DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(195, 222);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            // 自动生成素材
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(284, 257);
            this.Controls.Add(this.追加标签);
            this.Controls.Add(this.追加通道);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "自动生成素材";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "自动生成素材";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            zhenjia = new byte[追加通道.CheckedIndices.Count];
            for (int i = 0; i < zhenjia.Length; i++)
            {
                // zhenjia holds row indices, so ticking the first and third rows gives {0, 2}.
                zhenjia[i] = (byte)追加通道.CheckedIndices[i];
            }
            queren = true;
            Close();
        }
    }
}
