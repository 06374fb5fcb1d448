using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Edits the wall-panel codes and the serial (song) codes of the project. The callers (button19,
    /// button20, button33) copy 总工程[0x400..0x5FF] into 墙板码值 and 总工程[0x800..0x9FF] into 串口码值
    /// before ShowDialog, and copy both arrays back afterwards; the grids edit the arrays in place.
    /// Page 0 holds the wall-panel codes (button20, which then refreshes qmb), page 2 the serial codes
    /// that the main window shows as 点歌码 (button19, which refreshes cmb). Page 1 shows the two code
    /// tags the way 加载墙板码 and 加载点歌码 read them: 3 ANSI bytes at 0, and the LE16 value at 5
    /// (墙板码) or 7 (串口码) times 100.
    /// </summary>
    public partial class 墙板码导入 : Form
    {
        public byte[] 墙板码值;
        public byte[] 串口码值;

        public 墙板码导入(视觉编辑主界面 owner)
        {
            InitializeComponent();
            墙板码值 = new byte[512];
            串口码值 = new byte[512];
        }

        private void 墙板码导入_Load(object sender, EventArgs e)
        {
            // The callers fill the arrays after the constructor, so the grids are filled here.
            加载码表(墙板码表, 墙板码值);
            加载码表(串口码表, 串口码值);
            加载编码();
        }

        private void 加载码表(DataGridView 表, byte[] 码值)
        {
            表.Rows.Clear();
            for (int 行号 = 0; 行号 < 码值.Length / 16; 行号++)
            {
                object[] 行 = new object[16];
                for (int 列号 = 0; 列号 < 16; 列号++)
                    行[列号] = 码值[行号 * 16 + 列号].ToString("X2");
                int n = 表.Rows.Add(行);
                表.Rows[n].HeaderCell.Value = (行号 * 16).ToString("X3");
            }
        }

        private void 加载编码()
        {
            墙板编码.Text = "墙板码: " + 编码(墙板码值, 5);
            串口编码.Text = "串口码: " + 编码(串口码值, 7);
        }

        private string 编码(byte[] 码值, int 位置)
        {
            string 标签 = Encoding.Default.GetString(码值, 0, 3);
            int 值 = 码值[位置] + 码值[位置 + 1] * 256;
            return 标签 + " " + (值 * 100).ToString();
        }

        /// <summary>
        /// A cell takes one byte in hex (00-FF); anything else puts the old value back.
        /// </summary>
        private void 码表_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView 表 = (DataGridView)sender;
            byte[] 码值 = 表 == 墙板码表 ? 墙板码值 : 串口码值;
            int i = e.RowIndex * 16 + e.ColumnIndex;
            byte 新值;
            if (byte.TryParse(Convert.ToString(表[e.ColumnIndex, e.RowIndex].Value), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out 新值))
                码值[i] = 新值;
            表[e.ColumnIndex, e.RowIndex].Value = 码值[i].ToString("X2");
            加载编码();
        }

        private DataGridView 新码表()
        {
            DataGridView 表 = new DataGridView();
            for (int 列号 = 0; 列号 < 16; 列号++)
            {
                DataGridViewTextBoxColumn 列 = new DataGridViewTextBoxColumn();
                列.HeaderText = 列号.ToString("X");
                列.Width = 32;
                列.MaxInputLength = 2;
                列.SortMode = DataGridViewColumnSortMode.NotSortable;
                表.Columns.Add(列);
            }
            表.AllowUserToAddRows = false;
            表.AllowUserToDeleteRows = false;
            表.AllowUserToResizeRows = false;
            表.RowHeadersWidth = 60;
            表.Dock = DockStyle.Fill;
            表.CellEndEdit += new DataGridViewCellEventHandler(this.码表_CellEndEdit);
            return 表;
        }

        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.墙板码表 = 新码表();
            this.串口码表 = 新码表();
            this.墙板编码 = new System.Windows.Forms.Label();
            this.串口编码 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControl1
            //
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            //
            // tabPage1
            //
            this.tabPage1.Controls.Add(this.墙板码表);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Text = "墙板码";
            this.墙板码表.Name = "墙板码表";
            //
            // tabPage2
            //
            this.tabPage2.Controls.Add(this.墙板编码);
            this.tabPage2.Controls.Add(this.串口编码);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Text = "编码";
            this.墙板编码.AutoSize = true;
            this.墙板编码.Location = new System.Drawing.Point(20, 20);
            this.墙板编码.Name = "墙板编码";
            this.串口编码.AutoSize = true;
            this.串口编码.Location = new System.Drawing.Point(20, 50);
            this.串口编码.Name = "串口编码";
            //
            // tabPage3
            //
            this.tabPage3.Controls.Add(this.串口码表);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Text = "串口码";
            this.串口码表.Name = "串口码表";
            //
            // 墙板码导入
            //
            this.ClientSize = new System.Drawing.Size(640, 520);
            this.Controls.Add(this.tabControl1);
            this.Name = "墙板码导入";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "墙板码导入";
            this.Load += new System.EventHandler(this.墙板码导入_Load);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.DataGridView 墙板码表;
        private System.Windows.Forms.DataGridView 串口码表;
        private System.Windows.Forms.Label 墙板编码;
        private System.Windows.Forms.Label 串口编码;
    }
}
