using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Template ("AI") composition settings (效果合成预制ToolStripMenuItem_Click). The caller
    /// copies its 配置 in and calls 打开灯具配置; the user picks a template folder 文件夹 under
    /// 根目录\宏素材\muban\ and, for each of its light groups (LightGroup rows 0-19), ticks the
    /// fixtures that play it. The group names come from the template's visdata5.ivd (its 配置
    /// group table, project bytes 4096 + 9216 + 16g) and the ticks go to the group table of
    /// 配置 (9729 + fixture + 128g), which the caller copies back from 配置[8192..12287].
    /// OK fills 自动地址分组 ([g, 0] = count, [g, 1..] = zero-based addresses of the group's
    /// fixtures) and sets 保存. Rows 20-39 are the audio slots; rows without fixtures are
    /// "emptyspot".
    /// </summary>
    public class 预设 : Form
    {
        public byte[] 配置;
        public 配置移动控件 配置移动区;
        public CheckBox checkBox2;
        public ComboBox 文件夹;
        public ListView LightGroup;
        public int[,] 自动地址分组 = new int[40, 128];
        public bool 保存 = false;

        private 视觉编辑主界面 owner;
        private CheckBox[] 灯 = new CheckBox[0];
        private bool 加载中 = false;
        private Panel 滚动区;
        private Label 文件夹标签;
        private Button 确定;
        private Button 取消;

        public 预设(视觉编辑主界面 owner)
        {
            this.owner = owner;
            配置 = new byte[12288];
            InitializeComponent();
            for (int i = 0; i < 40; i++)
            {
                LightGroup.Items.Add("emptyspot").SubItems.Add(i < 20 ? "灯光" + (i + 1) : "音频" + (i - 19));
            }
            DirectoryInfo di = new DirectoryInfo(owner.根目录 + "\\宏素材\\muban\\");
            if (di.Exists)
            {
                foreach (DirectoryInfo d in di.GetDirectories())
                {
                    文件夹.Items.Add(d.Name);
                }
            }
        }

        private void InitializeComponent()
        {
            this.配置移动区 = new 配置移动控件();
            this.checkBox2 = new CheckBox();
            this.文件夹 = new ComboBox();
            this.LightGroup = new ListView();
            this.滚动区 = new Panel();
            this.文件夹标签 = new Label();
            this.确定 = new Button();
            this.取消 = new Button();
            this.滚动区.SuspendLayout();
            this.SuspendLayout();
            // 文件夹标签
            this.文件夹标签.AutoSize = true;
            this.文件夹标签.Location = new Point(12, 15);
            this.文件夹标签.Text = "模板";
            // 文件夹
            this.文件夹.Location = new Point(50, 11);
            this.文件夹.Name = "文件夹";
            this.文件夹.Size = new Size(160, 20);
            this.文件夹.SelectedIndexChanged += new EventHandler(this.文件夹_SelectedIndexChanged);
            // checkBox2: detailed view (wide cells, full names).
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(225, 13);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Text = "详细";
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            // 确定
            this.确定.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.确定.Location = new Point(816, 10);
            this.确定.Name = "确定";
            this.确定.Size = new Size(75, 23);
            this.确定.Text = "确定";
            this.确定.Click += new EventHandler(this.确定_Click);
            // 取消
            this.取消.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.取消.DialogResult = DialogResult.Cancel;
            this.取消.Location = new Point(897, 10);
            this.取消.Name = "取消";
            this.取消.Size = new Size(75, 23);
            this.取消.Text = "取消";
            // LightGroup
            this.LightGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.LightGroup.Columns.Add("分组", 90);
            this.LightGroup.Columns.Add("类型", 50);
            this.LightGroup.FullRowSelect = true;
            this.LightGroup.HideSelection = false;
            this.LightGroup.Location = new Point(12, 42);
            this.LightGroup.MultiSelect = false;
            this.LightGroup.Name = "LightGroup";
            this.LightGroup.Size = new Size(160, 500);
            this.LightGroup.View = View.Details;
            this.LightGroup.SelectedIndexChanged += new EventHandler(this.LightGroup_SelectedIndexChanged);
            // 配置移动区
            this.配置移动区.BorderStyle = BorderStyle.FixedSingle;
            this.配置移动区.Location = new Point(0, 0);
            this.配置移动区.Name = "配置移动区";
            this.配置移动区.Size = new Size(40 * 60, 20 * 30);
            this.配置移动区.Paint += new PaintEventHandler(灯具配置2048.画格子);
            // 滚动区
            this.滚动区.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.滚动区.AutoScroll = true;
            this.滚动区.Controls.Add(this.配置移动区);
            this.滚动区.Location = new Point(180, 42);
            this.滚动区.Size = new Size(792, 500);
            // 预设
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new Size(984, 554);
            this.Controls.AddRange(new Control[] { this.文件夹标签, this.文件夹, this.checkBox2, this.确定, this.取消, this.LightGroup, this.滚动区 });
            this.Name = "预设";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "效果合成预制";
            this.滚动区.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the fixtures of 配置 on 配置移动区 and the group names of 配置 in LightGroup rows
        /// 0-19.
        /// </summary>
        public void 打开灯具配置()
        {
            灯 = 灯具配置2048.放置灯具(配置移动区, 配置, checkBox2.Checked);
            foreach (CheckBox c in 灯)
            {
                c.CheckedChanged += new EventHandler(this.灯_CheckedChanged);
            }
            for (int g = 0; g < 20; g++)
            {
                string 组名 = System.Text.Encoding.Default.GetString(配置, 9216 + 16 * g, 16).Replace("\0", "");
                LightGroup.Items[g].Text = 组名 == "" ? "emptyspot" : 组名;
            }
            LightGroup_SelectedIndexChanged(this, EventArgs.Empty);
        }

        private void 文件夹_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The template's group names replace those of 配置; the materials of the template are
            // named "<group>_...".
            string ivd = owner.根目录 + "\\宏素材\\muban\\" + 文件夹.Text + "\\visdata5.ivd";
            if (!File.Exists(ivd)) return;
            byte[] 模板 = File.ReadAllBytes(ivd);
            if (模板.Length < 4096 + 9216 + 320) return;
            Array.Copy(模板, 4096 + 9216, 配置, 9216, 320);
            打开灯具配置();
        }

        private void LightGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            加载中 = true;
            int g = LightGroup.SelectedItems.Count > 0 ? LightGroup.SelectedItems[0].Index : -1;
            for (int k = 0; k < 灯.Length; k++)
            {
                灯[k].Enabled = g >= 0 && g < 20;
                灯[k].Checked = g >= 0 && g < 20 && 配置[9729 + k + 128 * g] == 1;
            }
            加载中 = false;
        }

        private void 灯_CheckedChanged(object sender, EventArgs e)
        {
            if (加载中 || LightGroup.SelectedItems.Count == 0) return;
            int g = LightGroup.SelectedItems[0].Index;
            if (g >= 20) return;
            CheckBox c = (CheckBox)sender;
            配置[9729 + (int)c.Tag + 128 * g] = (byte)(c.Checked ? 1 : 0);
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            // Cells are 110 px wide in the detailed view and 60 px otherwise; 40 columns.
            配置移动区.DW = checkBox2.Checked ? 110 : 60;
            配置移动区.Width = 40 * 配置移动区.DW;
            打开灯具配置();
            配置移动区.Refresh();
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            for (int g = 0; g < 20; g++)
            {
                int n = 0;
                for (int k = 0; k < 灯.Length; k++)
                {
                    if (配置[9729 + k + 128 * g] == 1)
                    {
                        n++;
                        自动地址分组[g, n] = 配置[64 + 64 * k + 16] + 配置[64 + 64 * k + 17] * 256;
                    }
                }
                自动地址分组[g, 0] = n;
                if (n == 0) LightGroup.Items[g].Text = "emptyspot";
            }
            保存 = true;
            Close();
        }
    }
}
