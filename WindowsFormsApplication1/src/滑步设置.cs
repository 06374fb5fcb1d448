/*
 * The constructor copies the owner's fixtures and channel map into the lists; after that the form
 * edits only its own arrays until OK. Selecting a channel or a step loads its value under the 加载中
 * flag, and editing writes it back into 临时通道数组值 or into that step's row in 行. OK checks 灭灯值,
 * flattens 行 into 虚拟分组 and sets the owner's flag, while Cancel leaves that flag unset.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Settings of the sweep/chase generator (button14_Click). It lists the material's fixtures
    /// (lstRead, from owner.已选灯具列表) and channels (临时, from owner.lTrackBar1.通道图), and
    /// takes the group count, delay, style, free/fade mode, per-channel values and the free-mode
    /// rows (虚拟分组, one byte per fixture per row, 1 = lit). OK sets owner.滑步生成.
    /// </summary>
    public class 滑步设置 : Form
    {
        public ListBox lstRead;
        public ComboBox Group;
        public ComboBox Count;
        public ComboBox Style;
        public CheckBox free;
        public CheckBox 渐变;
        public TextBox 渐变时间;
        public ListBox listBox1;
        /// <summary>
        /// Stays empty until OK, so after Cancel it holds no rows.
        /// </summary>
        public byte[] 虚拟分组 = new byte[0];
        public ListView 临时;
        /// <summary>
        /// Parallel to 临时通道数组值 and indexed by the row of 临时; slots past the last channel stay 0.
        /// </summary>
        public byte[] 选择通道 = new byte[16];
        public byte[] 临时通道数组值 = new byte[16];
        public TextBox tongMIN;
        public CheckBox checkBox1;

        private 视觉编辑主界面 owner;
        /// <summary>
        /// Holds one array per step, sized to the fixture count, and listBox1 has one entry per
        /// array in the same order.
        /// </summary>
        private List<byte[]> 行 = new List<byte[]>();
        private bool 加载中 = false;
        private Label 灯具标签;
        private Label 分组标签;
        private Label 延时标签;
        private Label 样式标签;
        private Label 渐变标签;
        private Label 最小标签;
        private Label 通道标签;
        private Label 值标签;
        private NumericUpDown 通道值;
        private Label 行标签;
        private Button 添加行;
        private Button 删除行;
        private CheckedListBox 行灯具;
        private Button 确定;
        private Button 取消;

        public 滑步设置(视觉编辑主界面 owner)
        {
            this.owner = owner;
            InitializeComponent();
            foreach (ListViewItem it in owner.已选灯具列表.Items)
            {
                lstRead.Items.Add(it.Text);
                行灯具.Items.Add(it.Text);
            }
            // At least one choice is offered even with no fixtures, so index 0 always exists
            // below; four fixtures give 1..4 in both lists.
            for (int i = 1; i <= Math.Max(1, lstRead.Items.Count); i++)
            {
                Group.Items.Add(i.ToString());
                Count.Items.Add(i.ToString());
            }
            Group.SelectedIndex = 0;
            Count.SelectedIndex = 0;
            // The channels are the material's channel map, up to the first 0 code.
            string[] 名 = owner.lTrackBar1.通道名;
            // Stops at the first 0 code or after 16 slots. k is also the row index in 临时, which
            // keeps rows and arrays aligned.
            for (int k = 0; k < 16 && owner.lTrackBar1.通道图[k] != 0; k++)
            {
                int 代码 = owner.lTrackBar1.通道图[k];
                选择通道[k] = (byte)代码;
                临时通道数组值[k] = 255;
                // Codes 1..通道名.Length-1 are built-in names; higher codes are custom (as LTrackBar draws them).
                ListViewItem it = 临时.Items.Add(代码 < 名.Length ? 名[代码 - 1] : "自定义" + 代码);
                it.SubItems.Add("255");
            }
        }

        private void InitializeComponent()
        {
            this.lstRead = new ListBox();
            this.Group = new ComboBox();
            this.Count = new ComboBox();
            this.Style = new ComboBox();
            this.free = new CheckBox();
            this.渐变 = new CheckBox();
            this.渐变时间 = new TextBox();
            this.listBox1 = new ListBox();
            this.临时 = new ListView();
            this.tongMIN = new TextBox();
            this.checkBox1 = new CheckBox();
            this.灯具标签 = new Label();
            this.分组标签 = new Label();
            this.延时标签 = new Label();
            this.样式标签 = new Label();
            this.渐变标签 = new Label();
            this.最小标签 = new Label();
            this.通道标签 = new Label();
            this.值标签 = new Label();
            this.通道值 = new NumericUpDown();
            this.行标签 = new Label();
            this.添加行 = new Button();
            this.删除行 = new Button();
            this.行灯具 = new CheckedListBox();
            this.确定 = new Button();
            this.取消 = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.通道值)).BeginInit();
            this.SuspendLayout();
            // 灯具标签
            this.灯具标签.AutoSize = true;
            this.灯具标签.Location = new System.Drawing.Point(12, 9);
            this.灯具标签.Text = "灯具";
            // lstRead
            this.lstRead.Location = new System.Drawing.Point(12, 28);
            this.lstRead.Name = "lstRead";
            this.lstRead.Size = new System.Drawing.Size(120, 280);
            // 分组标签
            this.分组标签.AutoSize = true;
            this.分组标签.Location = new System.Drawing.Point(145, 31);
            this.分组标签.Text = "分组数";
            // Group
            this.Group.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Group.Location = new System.Drawing.Point(210, 28);
            this.Group.Name = "Group";
            this.Group.Size = new System.Drawing.Size(100, 20);
            // 延时标签
            this.延时标签.AutoSize = true;
            this.延时标签.Location = new System.Drawing.Point(145, 61);
            this.延时标签.Text = "同亮数";
            // Count
            this.Count.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Count.Location = new System.Drawing.Point(210, 58);
            this.Count.Name = "Count";
            this.Count.Size = new System.Drawing.Size(100, 20);
            // 样式标签
            this.样式标签.AutoSize = true;
            this.样式标签.Location = new System.Drawing.Point(145, 91);
            this.样式标签.Text = "样式";
            // Style
            this.Style.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Style.Items.AddRange(new object[] { "单步跳跃", "逐步亮", "快捷回退", "窗帘/倒跳", "金字塔" });
            this.Style.Location = new System.Drawing.Point(210, 88);
            this.Style.Name = "Style";
            this.Style.Size = new System.Drawing.Size(100, 20);
            this.Style.SelectedIndex = 0;
            // free
            this.free.AutoSize = true;
            this.free.Location = new System.Drawing.Point(147, 118);
            this.free.Name = "free";
            this.free.Text = "自由分组";
            // 渐变
            this.渐变.AutoSize = true;
            this.渐变.Location = new System.Drawing.Point(147, 144);
            this.渐变.Name = "渐变";
            this.渐变.Text = "渐变";
            // 渐变标签
            this.渐变标签.AutoSize = true;
            this.渐变标签.Location = new System.Drawing.Point(145, 173);
            this.渐变标签.Text = "渐变时间";
            // 渐变时间
            this.渐变时间.Location = new System.Drawing.Point(210, 170);
            this.渐变时间.Name = "渐变时间";
            this.渐变时间.Size = new System.Drawing.Size(100, 21);
            this.渐变时间.Text = "1";
            // 最小标签
            this.最小标签.AutoSize = true;
            this.最小标签.Location = new System.Drawing.Point(145, 203);
            this.最小标签.Text = "灭灯值";
            // tongMIN
            this.tongMIN.Location = new System.Drawing.Point(210, 200);
            this.tongMIN.Name = "tongMIN";
            this.tongMIN.Size = new System.Drawing.Size(100, 21);
            this.tongMIN.Text = "0";
            // checkBox1: unchecked makes the generator skip the first two channel slots.
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.Location = new System.Drawing.Point(147, 230);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Text = "填充前两通道";
            // 通道标签
            this.通道标签.AutoSize = true;
            this.通道标签.Location = new System.Drawing.Point(325, 9);
            this.通道标签.Text = "通道";
            // 临时
            this.临时.Columns.Add("通道", 90);
            this.临时.Columns.Add("值", 50);
            this.临时.FullRowSelect = true;
            this.临时.HideSelection = false;
            this.临时.Location = new System.Drawing.Point(325, 28);
            this.临时.MultiSelect = false;
            this.临时.Name = "临时";
            this.临时.Size = new System.Drawing.Size(160, 250);
            this.临时.View = View.Details;
            this.临时.SelectedIndexChanged += new EventHandler(this.临时_SelectedIndexChanged);
            // 值标签
            this.值标签.AutoSize = true;
            this.值标签.Location = new System.Drawing.Point(325, 289);
            this.值标签.Text = "值";
            // 通道值
            this.通道值.Location = new System.Drawing.Point(350, 286);
            this.通道值.Maximum = 255;
            this.通道值.Name = "通道值";
            this.通道值.Size = new System.Drawing.Size(60, 21);
            this.通道值.ValueChanged += new EventHandler(this.通道值_ValueChanged);
            // 行标签
            this.行标签.AutoSize = true;
            this.行标签.Location = new System.Drawing.Point(500, 9);
            this.行标签.Text = "自由分组的步";
            // listBox1
            this.listBox1.Location = new System.Drawing.Point(500, 28);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(80, 250);
            this.listBox1.SelectedIndexChanged += new EventHandler(this.listBox1_SelectedIndexChanged);
            // 添加行
            this.添加行.Location = new System.Drawing.Point(500, 285);
            this.添加行.Size = new System.Drawing.Size(38, 23);
            this.添加行.Text = "+";
            this.添加行.Click += new EventHandler(this.添加行_Click);
            // 删除行
            this.删除行.Location = new System.Drawing.Point(542, 285);
            this.删除行.Size = new System.Drawing.Size(38, 23);
            this.删除行.Text = "-";
            this.删除行.Click += new EventHandler(this.删除行_Click);
            // 行灯具: the fixtures lit in the selected free-mode step.
            this.行灯具.CheckOnClick = true;
            this.行灯具.Location = new System.Drawing.Point(590, 28);
            this.行灯具.Name = "行灯具";
            this.行灯具.Size = new System.Drawing.Size(120, 280);
            this.行灯具.ItemCheck += new ItemCheckEventHandler(this.行灯具_ItemCheck);
            // 确定
            this.确定.Location = new System.Drawing.Point(554, 320);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            this.确定.Click += new EventHandler(this.确定_Click);
            // 取消
            this.取消.DialogResult = DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(635, 320);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            // 滑步设置
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(722, 355);
            this.Controls.AddRange(new Control[] { this.灯具标签, this.lstRead, this.分组标签, this.Group, this.延时标签, this.Count,
                this.样式标签, this.Style, this.free, this.渐变, this.渐变标签, this.渐变时间, this.最小标签, this.tongMIN, this.checkBox1,
                this.通道标签, this.临时, this.值标签, this.通道值, this.行标签, this.listBox1, this.添加行, this.删除行, this.行灯具,
                this.确定, this.取消 });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "滑步设置";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "滑步设置";
            ((System.ComponentModel.ISupportInitialize)(this.通道值)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void 临时_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (临时.SelectedItems.Count == 0) return;
            加载中 = true;
            // The row index works as the array index because rows were added in channel order.
            通道值.Value = 临时通道数组值[临时.SelectedItems[0].Index];
            加载中 = false;
        }

        private void 通道值_ValueChanged(object sender, EventArgs e)
        {
            // Skipped while 临时_SelectedIndexChanged is loading, so a selection alone never changes
            // a value.
            if (加载中 || 临时.SelectedItems.Count == 0) return;
            临时通道数组值[临时.SelectedItems[0].Index] = (byte)通道值.Value;
            临时.SelectedItems[0].SubItems[1].Text = 通道值.Value.ToString();
        }

        private void 添加行_Click(object sender, EventArgs e)
        {
            // A new step starts fully unlit, and selecting it raises
            // listBox1_SelectedIndexChanged, which clears the check boxes.
            行.Add(new byte[lstRead.Items.Count]);
            listBox1.Items.Add("第" + 行.Count + "步");
            listBox1.SelectedIndex = 行.Count - 1;
        }

        private void 删除行_Click(object sender, EventArgs e)
        {
            if (行.Count == 0) return;
            // Always removes the last step, never the selected one, so step labels stay numbered
            // 1..n.
            行.RemoveAt(行.Count - 1);
            listBox1.Items.RemoveAt(listBox1.Items.Count - 1);
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex < 0) return;
            加载中 = true;
            for (int j = 0; j < 行灯具.Items.Count; j++)
            {
                // The 加载中 flag keeps 行灯具_ItemCheck from writing these same values back.
                行灯具.SetItemChecked(j, 行[listBox1.SelectedIndex][j] == 1);
            }
            加载中 = false;
        }

        private void 行灯具_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (加载中 || listBox1.SelectedIndex < 0) return;
            // ItemCheck fires before the check state changes, so the new state must come from
            // e.NewValue.
            行[listBox1.SelectedIndex][e.Index] = (byte)(e.NewValue == CheckState.Checked ? 1 : 0);
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            byte 灭灯值;
            // byte.TryParse accepts only 0..255, so "300" or "-1" is refused and the form stays
            // open.
            if (!byte.TryParse(tongMIN.Text, out 灭灯值))
            {
                MessageBox.Show("灭灯值为0-255");
                return;
            }
            // Row-major: row i, fixture j at i × fixture count + j.
            int 灯具数 = lstRead.Items.Count;
            // Three steps and four fixtures give 12 bytes, with row 2, fixture 1 at index 2 × 4 +
            // 1 = 9.
            虚拟分组 = new byte[行.Count * 灯具数];
            for (int i = 0; i < 行.Count; i++)
            {
                // lstRead is filled only in the constructor, so every row has exactly 灯具数 bytes
                // and each copy fits.
                Array.Copy(行[i], 0, 虚拟分组, i * 灯具数, 灯具数);
            }
            // ShowDialog returns Cancel after this Close(), so the caller reads 滑步生成 for the
            // outcome.
            owner.滑步生成 = true;
            Close();
        }
    }
}
