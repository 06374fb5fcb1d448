using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Fixture-layout editor on a copy of the owner's 配置 (button41_Click copies it in, calls
    /// 打开灯具配置, and copies 配置 back after the dialog closes). A click on a free cell of
    /// 配置移动区 places a fixture of the library 灯具 (.Tag = .dkf path, .Text = its name) at
    /// 地址 in universe 地址分组, written into 配置 as the main window's 双击事件_Tick does, and
    /// steps 地址 by 间隔地址 (or by the library's channel count when 间隔地址 is empty or 0).
    /// The fixture's cell is kept in record bytes 14 (column) and 15 (row).
    /// </summary>
    public class 灯具配置2048 : Form
    {
        public byte[] 配置;
        public Button 灯具;
        public ComboBox 地址分组;
        public TextBox 地址;
        public TextBox 间隔地址;
        public 配置移动控件 配置移动区;
        public CheckBox checkBox2;
        private Panel 滚动区;
        private Label 灯具标签;
        private Label 分组标签;
        private Label 地址标签;
        private Label 间隔标签;
        private Button 完成;

        public 灯具配置2048(视觉编辑主界面 owner)
        {
            配置 = new byte[12288];
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.灯具 = new Button();
            this.地址分组 = new ComboBox();
            this.地址 = new TextBox();
            this.间隔地址 = new TextBox();
            this.配置移动区 = new 配置移动控件();
            this.checkBox2 = new CheckBox();
            this.滚动区 = new Panel();
            this.灯具标签 = new Label();
            this.分组标签 = new Label();
            this.地址标签 = new Label();
            this.间隔标签 = new Label();
            this.完成 = new Button();
            this.滚动区.SuspendLayout();
            this.SuspendLayout();
            // 灯具标签
            this.灯具标签.AutoSize = true;
            this.灯具标签.Location = new Point(12, 15);
            this.灯具标签.Text = "灯库";
            // 灯具
            this.灯具.Location = new Point(50, 10);
            this.灯具.Name = "灯具";
            this.灯具.Size = new Size(140, 23);
            this.灯具.Click += new EventHandler(灯具_Click);
            // 分组标签
            this.分组标签.AutoSize = true;
            this.分组标签.Location = new Point(200, 15);
            this.分组标签.Text = "地址分组";
            // 地址分组
            this.地址分组.Items.AddRange(new object[] { "A", "B", "C", "D" });
            this.地址分组.Location = new Point(260, 11);
            this.地址分组.Name = "地址分组";
            this.地址分组.Size = new Size(45, 20);
            this.地址分组.Text = "A";
            // 地址标签
            this.地址标签.AutoSize = true;
            this.地址标签.Location = new Point(315, 15);
            this.地址标签.Text = "地址";
            // 地址
            this.地址.Location = new Point(350, 11);
            this.地址.Name = "地址";
            this.地址.Size = new Size(50, 21);
            this.地址.Text = "1";
            // 间隔标签
            this.间隔标签.AutoSize = true;
            this.间隔标签.Location = new Point(410, 15);
            this.间隔标签.Text = "间隔地址";
            // 间隔地址
            this.间隔地址.Location = new Point(470, 11);
            this.间隔地址.Name = "间隔地址";
            this.间隔地址.Size = new Size(50, 21);
            // checkBox2: detailed view (wide cells, full names).
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(535, 13);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Text = "详细";
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            // 完成
            this.完成.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.完成.DialogResult = DialogResult.OK;
            this.完成.Location = new Point(897, 10);
            this.完成.Name = "完成";
            this.完成.Size = new Size(75, 23);
            this.完成.Text = "完成";
            // 配置移动区
            this.配置移动区.BorderStyle = BorderStyle.FixedSingle;
            this.配置移动区.Location = new Point(0, 0);
            this.配置移动区.Name = "配置移动区";
            this.配置移动区.Size = new Size(40 * 60, 20 * 30);
            this.配置移动区.MouseClick += new MouseEventHandler(this.配置移动区_MouseClick);
            this.配置移动区.Paint += new PaintEventHandler(画格子);
            // 滚动区
            this.滚动区.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.滚动区.AutoScroll = true;
            this.滚动区.Controls.Add(this.配置移动区);
            this.滚动区.Location = new Point(12, 42);
            this.滚动区.Size = new Size(960, 500);
            // 灯具配置2048
            this.CancelButton = this.完成;
            this.ClientSize = new Size(984, 554);
            this.Controls.AddRange(new Control[] { this.灯具标签, this.灯具, this.分组标签, this.地址分组, this.地址标签, this.地址,
                this.间隔标签, this.间隔地址, this.checkBox2, this.完成, this.滚动区 });
            this.Name = "灯具配置2048";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "灯具配置";
            this.滚动区.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the fixtures of 配置 on 配置移动区.
        /// </summary>
        public void 打开灯具配置()
        {
            放置灯具(配置移动区, 配置, checkBox2.Checked);
        }

        /// <summary>
        /// Puts one CheckBox per 配置 record on the layout panel, at the cell in record bytes 14/15
        /// (the next free cell when that one is taken). Name is "A1--lib" (universe letter,
        /// 1-based address, the record's name after its 3-digit address), Text is "A1", or the
        /// Name in the detailed view, as the main window's fixture CheckBoxes. Also used by 预设.
        /// </summary>
        internal static CheckBox[] 放置灯具(配置移动控件 区, byte[] 配置, bool 详细)
        {
            区.Controls.Clear();
            int n = 配置[3];
            if (n > 126) n = 126;
            CheckBox[] 灯 = new CheckBox[n];
            int 列数 = Math.Max(1, 区.Width / 区.DW);
            bool[] 占用 = new bool[列数 * 256];
            for (int k = 0; k < n; k++)
            {
                int 记录 = 64 + 64 * k;
                int addr = 配置[记录 + 16] + 配置[记录 + 17] * 256;
                string 名 = System.Text.Encoding.Default.GetString(配置, 记录, 13).Replace("\0", "");
                int 横线位置 = 名.IndexOf('-');
                string 后面内容 = 横线位置 >= 0 ? 名.Substring(横线位置) : "";
                int 格 = Math.Min(配置[记录 + 14], 列数 - 1) + 配置[记录 + 15] * 列数;
                while (格 < 占用.Length - 1 && 占用[格]) 格++;
                占用[格] = true;
                CheckBox 框 = new CheckBox();
                框.Name = ((char)('A' + addr / 512)).ToString() + (addr % 512 + 1) + 后面内容;
                框.Text = 详细 ? 框.Name : ((char)('A' + addr / 512)).ToString() + (addr % 512 + 1);
                框.Tag = k;
                框.Font = 详细 ? new Font("宋体", 9) : new Font("宋体", 10.5f, FontStyle.Bold);
                框.Location = new Point(格 % 列数 * 区.DW + 5, 格 / 列数 * 区.DH + 5);
                框.Size = new Size(区.DW - 5, 区.DH - 5);
                区.Controls.Add(框);
                灯[k] = 框;
            }
            return 灯;
        }

        /// <summary>
        /// Draws the cell grid of a layout panel.
        /// </summary>
        internal static void 画格子(object sender, PaintEventArgs e)
        {
            配置移动控件 区 = (配置移动控件)sender;
            for (int x = 区.DW; x < 区.Width; x += 区.DW) e.Graphics.DrawLine(Pens.LightGray, x, 0, x, 区.Height);
            for (int y = 区.DH; y < 区.Height; y += 区.DH) e.Graphics.DrawLine(Pens.LightGray, 0, y, 区.Width, y);
        }

        // Also the main window's 灯具 label's picker: it fills whichever control was clicked.
        public static void 灯具_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "请选择灯库";
            dialog.Filter = "灯库文件|*.dkf";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                ((Control)sender).Tag = dialog.FileName;
                ((Control)sender).Text = Path.GetFileNameWithoutExtension(dialog.FileName);
            }
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            // Cells are 110 px wide in the detailed view and 60 px otherwise; 40 columns.
            配置移动区.DW = checkBox2.Checked ? 110 : 60;
            配置移动区.Width = 40 * 配置移动区.DW;
            打开灯具配置();
            配置移动区.Refresh();
        }

        private void 配置移动区_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || 灯具.Tag == null || 灯具.Text == "") return;
            int 地址值;
            if (!int.TryParse(地址.Text, out 地址值) || 地址值 < 1 || 地址值 > 512 || 地址分组.Items.IndexOf(地址分组.Text) < 0)
            {
                MessageBox.Show("地址为1-512，分组为A-D");
                return;
            }
            // Records end before 8192 (record 127 would reach it).
            if (配置[3] >= 126)
            {
                MessageBox.Show("灯具已满");
                return;
            }
            int 列号 = e.X / 配置移动区.DW;
            int 行号 = e.Y / 配置移动区.DH;
            foreach (Control c in 配置移动区.Controls)
            {
                if (c.Left / 配置移动区.DW == 列号 && c.Top / 配置移动区.DH == 行号) return;
            }

            byte[] 灯库数据 = new byte[64];
            using (FileStream fs = new FileStream(灯具.Tag.ToString(), FileMode.Open, FileAccess.Read))
            {
                fs.Read(灯库数据, 0, 灯库数据.Length);
            }

            // The record as 双击事件_Tick writes it: name "NNN--lib" (13 bytes kept), [13] universe
            // letter, [16..17] zero-based address with universe × 512, [18] channel count, [20..]
            // the library's channel types; here also [14]/[15] = the cell.
            byte[] 临时灯具文件 = new byte[64];
            byte[] 名字节 = System.Text.Encoding.Default.GetBytes(地址值.ToString("D3") + "--" + 灯具.Text);
            Array.Copy(名字节, 0, 临时灯具文件, 0, Math.Min(名字节.Length, 13));
            临时灯具文件[13] = (byte)地址分组.Text[0];
            临时灯具文件[14] = (byte)列号;
            临时灯具文件[15] = (byte)行号;
            int 零基地址 = (临时灯具文件[13] - 65) * 512 + 地址值 - 1;
            临时灯具文件[16] = (byte)(零基地址 % 256);
            临时灯具文件[17] = (byte)(零基地址 / 256);
            int 通道数 = Math.Min((int)灯库数据[3], 44);
            临时灯具文件[18] = (byte)通道数;
            Array.Copy(灯库数据, 4, 临时灯具文件, 20, 通道数);

            配置[3] = (byte)(配置[3] + 1);
            Array.Copy(临时灯具文件, 0, 配置, 配置[3] * 64, 64);
            打开灯具配置();

            int 间隔;
            if (!int.TryParse(间隔地址.Text, out 间隔) || 间隔 <= 0) 间隔 = 通道数;
            地址.Text = (地址值 + 间隔).ToString();
        }
    }
}
