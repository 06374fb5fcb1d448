/*
 * A modal dialog whose two public controls the caller both prefills and reads. OK validates them
 * and closes with 确认修改 set; Cancel or closing the window leaves it false.
 */
using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// Changes a placed fixture's address. The caller fills 地址分组 (A..D) and 地址 (1-based) and
    /// reads them back when 确认修改 is set.
    /// </summary>
    public class 修改地址 : Form
    {
        public bool 确认修改 = false;
        public ComboBox 地址分组;
        public TextBox 地址;
        private Label 分组标签;
        private Label 地址标签;
        private Button 确定;
        private Button 取消;

        public 修改地址(视觉编辑主界面 owner)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.地址分组 = new ComboBox();
            this.地址 = new TextBox();
            this.分组标签 = new Label();
            this.地址标签 = new Label();
            this.确定 = new Button();
            this.取消 = new Button();
            this.SuspendLayout();
            // 分组标签
            this.分组标签.AutoSize = true;
            this.分组标签.Location = new System.Drawing.Point(12, 15);
            this.分组标签.Text = "地址分组";
            // 地址分组
            this.地址分组.Items.AddRange(new object[] { "A", "B", "C", "D" });
            this.地址分组.Location = new System.Drawing.Point(80, 12);
            this.地址分组.Name = "地址分组";
            this.地址分组.Size = new System.Drawing.Size(60, 20);
            // 地址标签
            this.地址标签.AutoSize = true;
            this.地址标签.Location = new System.Drawing.Point(12, 45);
            this.地址标签.Text = "地址";
            // 地址
            this.地址.Location = new System.Drawing.Point(80, 42);
            this.地址.Name = "地址";
            this.地址.Size = new System.Drawing.Size(60, 21);
            // 确定
            this.确定.Location = new System.Drawing.Point(12, 76);
            this.确定.Name = "确定";
            this.确定.Size = new System.Drawing.Size(75, 23);
            this.确定.Text = "确定";
            this.确定.Click += new EventHandler(this.确定_Click);
            // 取消
            this.取消.DialogResult = DialogResult.Cancel;
            this.取消.Location = new System.Drawing.Point(93, 76);
            this.取消.Name = "取消";
            this.取消.Size = new System.Drawing.Size(75, 23);
            this.取消.Text = "取消";
            // 修改地址
            this.AcceptButton = this.确定;
            this.CancelButton = this.取消;
            this.ClientSize = new System.Drawing.Size(182, 111);
            this.Controls.Add(this.分组标签);
            this.Controls.Add(this.地址分组);
            this.Controls.Add(this.地址标签);
            this.Controls.Add(this.地址);
            this.Controls.Add(this.确定);
            this.Controls.Add(this.取消);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "修改地址";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "修改地址";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void 确定_Click(object sender, EventArgs e)
        {
            int 地址值;
            // The caller parses 地址 and adds the universe of 地址分组, so both must be valid.
            if (!int.TryParse(地址.Text, out 地址值) || 地址值 < 1 || 地址值 > 512 || 地址分组.Items.IndexOf(地址分组.Text) < 0)
            {
                MessageBox.Show("地址为1-512，分组为A-D");
                return;
            }
            确认修改 = true;
            Close();
        }
    }
}
