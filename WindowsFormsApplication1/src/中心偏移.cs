/*
 * Lists the fixtures stored in owner.配置 and edits two bytes per fixture in the slice of the chosen
 * configuration. Choosing a configuration refreshes the X and Y columns from the buffer, and
 * choosing a fixture copies its row into the spinners. A spinner change writes both bytes back and
 * updates the row. The 加载中 flag stops those spinner loads from being written back.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Edits the owner's centre offsets: one fsize-byte slice of owner.中心偏移 per 中心配置 entry
    /// (entry 0 = none, not editable). For a fixture with zero-based address a (universe included),
    /// X is at slice[a + 1] and Y at slice[a + 2], as the main window's 偏移X/偏移Y handlers store
    /// them. 0 means unset and shows as 92 / 127. Changes go straight into owner.中心偏移.
    /// </summary>
    public class 中心偏移 : Form
    {
        private 视觉编辑主界面 owner;
        private ComboBox 配置选择;
        private ListView 灯具表;
        private NumericUpDown 偏移X;
        private NumericUpDown 偏移Y;
        private Label X标签;
        private Label Y标签;
        private Button 关闭;
        private bool 加载中 = false;

        public 中心偏移(视觉编辑主界面 owner)
        {
            this.owner = owner;
            InitializeComponent();
            // A missing buffer becomes ten zeroed slices, one per 配置选择 entry.
            if (owner.中心偏移 == null) owner.中心偏移 = new byte[owner.fsize * 10];
            for (int i = 0; i < 10; i++)
            {
                // Names come from the owner's 中心配置 as far as it has entries, and generated names
                // fill the rest, so there are always ten.
                if (i < owner.中心配置.Items.Count) 配置选择.Items.Add(owner.中心配置.Items[i].ToString());
                else 配置选择.Items.Add("配置" + i);
            }
            // The fixtures are the records of the owner's 配置: [3] = count, record k at 64 + 64k,
            // zero-based address (universe × 512 included) at +16.
            int n = owner.配置[3];
            for (int k = 0; k < n; k++)
            {
                int addr = owner.配置[64 + 64 * k + 16] + owner.配置[64 + 64 * k + 17] * 256;
                // The address is little-endian: bytes 5 and 2 give 517, which shows as group B
                // (517 / 512 = 1) and address 6.
                ListViewItem it = 灯具表.Items.Add(((char)('A' + addr / 512)).ToString() + (addr % 512 + 1));
                // 值 and 偏移_ValueChanged add this Tag to the slice start to reach the X byte.
                it.Tag = addr + 1;
                it.SubItems.Add("");
                it.SubItems.Add("");
            }
            // Assigning the index raises 配置选择_SelectedIndexChanged, which fills the columns. An
            // owner selection outside 1..9 falls back to 1, so an editable entry opens.
            配置选择.SelectedIndex = owner.中心配置.SelectedIndex > 0 && owner.中心配置.SelectedIndex < 10 ? owner.中心配置.SelectedIndex : 1;
        }

        private void InitializeComponent()
        {
            this.配置选择 = new ComboBox();
            this.灯具表 = new ListView();
            this.偏移X = new NumericUpDown();
            this.偏移Y = new NumericUpDown();
            this.X标签 = new Label();
            this.Y标签 = new Label();
            this.关闭 = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.偏移X)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.偏移Y)).BeginInit();
            this.SuspendLayout();
            // 配置选择
            this.配置选择.DropDownStyle = ComboBoxStyle.DropDownList;
            this.配置选择.Location = new System.Drawing.Point(12, 12);
            this.配置选择.Name = "配置选择";
            this.配置选择.Size = new System.Drawing.Size(200, 20);
            this.配置选择.SelectedIndexChanged += new EventHandler(this.配置选择_SelectedIndexChanged);
            // 灯具表
            this.灯具表.Columns.Add("灯具", 80);
            this.灯具表.Columns.Add("X", 50);
            this.灯具表.Columns.Add("Y", 50);
            this.灯具表.FullRowSelect = true;
            this.灯具表.HideSelection = false;
            this.灯具表.Location = new System.Drawing.Point(12, 40);
            this.灯具表.MultiSelect = false;
            this.灯具表.Name = "灯具表";
            this.灯具表.Size = new System.Drawing.Size(200, 260);
            this.灯具表.View = View.Details;
            this.灯具表.SelectedIndexChanged += new EventHandler(this.灯具表_SelectedIndexChanged);
            // X标签
            this.X标签.AutoSize = true;
            this.X标签.Location = new System.Drawing.Point(224, 43);
            this.X标签.Text = "偏移X";
            // 偏移X
            this.偏移X.Location = new System.Drawing.Point(270, 40);
            this.偏移X.Maximum = 255;
            this.偏移X.Minimum = 1;
            this.偏移X.Name = "偏移X";
            this.偏移X.Size = new System.Drawing.Size(60, 21);
            this.偏移X.Value = 92;
            this.偏移X.ValueChanged += new EventHandler(this.偏移_ValueChanged);
            // Y标签
            this.Y标签.AutoSize = true;
            this.Y标签.Location = new System.Drawing.Point(224, 73);
            this.Y标签.Text = "偏移Y";
            // 偏移Y
            this.偏移Y.Location = new System.Drawing.Point(270, 70);
            this.偏移Y.Maximum = 255;
            this.偏移Y.Minimum = 1;
            this.偏移Y.Name = "偏移Y";
            this.偏移Y.Size = new System.Drawing.Size(60, 21);
            this.偏移Y.Value = 127;
            this.偏移Y.ValueChanged += new EventHandler(this.偏移_ValueChanged);
            // 关闭
            this.关闭.DialogResult = DialogResult.Cancel;
            this.关闭.Location = new System.Drawing.Point(255, 277);
            this.关闭.Name = "关闭";
            this.关闭.Size = new System.Drawing.Size(75, 23);
            this.关闭.Text = "关闭";
            // 中心偏移
            this.CancelButton = this.关闭;
            this.ClientSize = new System.Drawing.Size(344, 312);
            this.Controls.Add(this.配置选择);
            this.Controls.Add(this.灯具表);
            this.Controls.Add(this.X标签);
            this.Controls.Add(this.偏移X);
            this.Controls.Add(this.Y标签);
            this.Controls.Add(this.偏移Y);
            this.Controls.Add(this.关闭);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "中心偏移";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "中心偏移";
            ((System.ComponentModel.ISupportInitialize)(this.偏移X)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.偏移Y)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private int 值(int i)
        {
            // For example, fsize 100, configuration 2 and i 6 read index 206.
            return owner.中心偏移[配置选择.SelectedIndex * owner.fsize + i];
        }

        private void 配置选择_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entry 0 is "no centre configuration" and is not edited.
            偏移X.Enabled = 偏移Y.Enabled = 配置选择.SelectedIndex != 0;
            foreach (ListViewItem it in 灯具表.Items)
            {
                int x = 值((int)it.Tag);
                int y = 值((int)it.Tag + 1);
                it.SubItems[1].Text = (x == 0 ? 0x5C : x).ToString();
                it.SubItems[2].Text = (y == 0 ? 0x7F : y).ToString();
            }
            灯具表_SelectedIndexChanged(sender, e);
        }

        private void 灯具表_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (灯具表.SelectedItems.Count == 0) return;
            加载中 = true;
            // The column text is always 1..255 because zeros were replaced on display, so it fits
            // the spinners' range.
            偏移X.Value = int.Parse(灯具表.SelectedItems[0].SubItems[1].Text);
            偏移Y.Value = int.Parse(灯具表.SelectedItems[0].SubItems[2].Text);
            加载中 = false;
        }

        private void 偏移_ValueChanged(object sender, EventArgs e)
        {
            if (加载中 || 灯具表.SelectedItems.Count == 0 || 配置选择.SelectedIndex == 0) return;
            ListViewItem it = 灯具表.SelectedItems[0];
            int 下标 = 配置选择.SelectedIndex * owner.fsize + (int)it.Tag;
            // Either spinner's change stores both bytes, so editing X of an unset fixture also
            // stores the shown Y of 127.
            owner.中心偏移[下标] = (byte)偏移X.Value;
            owner.中心偏移[下标 + 1] = (byte)偏移Y.Value;
            it.SubItems[1].Text = 偏移X.Value.ToString();
            it.SubItems[2].Text = 偏移Y.Value.ToString();
        }
    }
}
