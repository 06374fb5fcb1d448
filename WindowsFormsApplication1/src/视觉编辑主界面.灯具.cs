using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// The fixture layout: one CheckBox per 64-byte record of 配置 on 配置移动区.
    /// 配置: [3] record count; record i at 64+64i: 0..12 name "NNN--库名", 13 group letter A..D,
    /// 14/15 cell column/row on 配置移动区, 16..17 zero-based address (LE), 18 channel count, 20.. channel types;
    /// 9216+16g name of light group g; 0x2601+128g+i = 1 when fixture i belongs to light group g (20 groups).
    /// </summary>
    public partial class 视觉编辑主界面
    {
        /// <summary>
        /// Builds the CheckBox of fixture record i of a 配置 table, placed at its cell of a DW × DH grid.
        /// Name is the group letter and the 13-byte record name ("A005--PAR"); Tag "light"+i gives the index
        /// that 灯具删除 and the fixture menu read back. The dialogs with their own 配置移动区 can use it too.
        /// </summary>
        public static CheckBox 新灯具(byte[] 配置, int i, int DW, int DH, bool 详细)
        {
            int 记录 = 64 + 64 * i;
            byte[] 名 = new byte[13];
            Buffer.BlockCopy(配置, 记录, 名, 0, 13);
            CheckBox 灯 = new CheckBox();
            灯.AutoSize = true;
            灯.Name = ((char)配置[记录 + 13]).ToString() + System.Text.Encoding.Default.GetString(名).Replace("\0", "");
            灯.Tag = "light" + i;
            // The compact view shows the part before the '-' (group letter and address), the detailed
            // view (checkBox2) the whole name, as checkBox2_CheckedChanged switches them.
            if (详细)
            {
                灯.Text = 灯.Name;
                灯.Font = new Font("宋体", 9);
            }
            else
            {
                灯.Text = 灯.Name.IndexOf('-') > 0 ? 灯.Name.Substring(0, 灯.Name.IndexOf('-')) : 灯.Name;
                灯.Font = new Font("宋体", 10.5f, FontStyle.Bold);
            }
            灯.Left = 配置[记录 + 14] * DW + 5;
            灯.Top = 配置[记录 + 15] * DH + 5;
            return 灯;
        }

        /// <summary>
        /// Rebuilds the fixture layout and the light-group list from 配置.
        /// </summary>
        private void 打开灯具配置()
        {
            List<Control> 旧灯具 = new List<Control>();
            foreach (Control c in 配置移动区.Controls) 旧灯具.Add(c);
            foreach (Control c in 旧灯具)
            {
                配置移动区.Controls.Remove(c);
                c.Dispose();
            }
            灯具选中表.Clear();

            // The 20 light groups, named from 9216+16g; the selected group is kept.
            int 组 = 0;
            if (LightGroup.SelectedItems.Count > 0) 组 = LightGroup.SelectedItems[0].Index;
            LightGroup.SelectedIndexChanged -= 灯具分组_SelectedIndexChanged;
            LightGroup.Items.Clear();
            for (int g = 0; g < 20; g++)
            {
                byte[] 名 = new byte[16];
                ByteCopy(名, 0, 配置, 9216 + 16 * g, 16);
                string 组名 = System.Text.Encoding.Default.GetString(名).Replace("\0", "");
                if (组名 == "") 组名 = "分组" + (g + 1);
                LightGroup.Items.Add(组名);
            }
            LightGroup.Items[组].Selected = true;
            LightGroup.SelectedIndexChanged += 灯具分组_SelectedIndexChanged;

            for (int i = 0; i < 300; i++)
            {
                灯具组[i, 0] = 0;
                灯具组[i, 1] = 0;
                灯具组[i, 2] = 0;
            }
            for (int i = 0; i < 配置[3]; i++)
            {
                light[i] = 新灯具(配置, i, 配置移动区.DW, 配置移动区.DH, checkBox2.Checked);
                light[i].Checked = 配置[0x2601 + i + 组 * 128] == 1;
                灯具组[i, 0] = light[i].Checked ? 1 : 0;
                灯具组[i, 1] = light[i].Left;
                灯具组[i, 2] = light[i].Top;
                灯具事件(light[i]);
                配置移动区.Controls.Add(light[i]);
            }
            重绘();
        }

        /// <summary>
        /// A project without the "ISD2048" tag (5.0) has no universes: its record byte 13 is not the group
        /// letter. The letter follows from the zero-based address (A..D for each 512 channels).
        /// </summary>
        private void 打开5_0灯具配置()
        {
            for (int i = 0; i < 配置[3]; i++)
            {
                int 地址值 = 0;
                地址值 = ByteCopy(地址值, 配置, 64 + 64 * i + 16, 2);
                配置[64 + 64 * i + 13] = (byte)(65 + 地址值 / 512);
            }
        }

        /// <summary>
        /// Puts every fixture at the place 灯具组 holds for it (column 1 = X, column 2 = Y).
        /// </summary>
        private void 更新灯具位置()
        {
            for (int i = 0; i < 配置[3]; i++)
            {
                light[i].Location = new Point(灯具组[i, 1], 灯具组[i, 2]);
            }
            重绘();
        }

        private void 重绘()
        {
            配置移动区.Invalidate(true);
            配置移动区.Update();
        }

        /// <summary>
        /// Marks fixtures whose channel ranges overlap in red, and blocks placing (label4) while the next
        /// fixture, 间隔地址 channels from 地址 in universe 地址分组, would overlap a placed one.
        /// </summary>
        private void 冲突分析()
        {
            int 数 = 配置[3];
            int[] 起 = new int[数];
            int[] 长 = new int[数];
            for (int i = 0; i < 数; i++)
            {
                起[i] = ByteCopy(起[i], 配置, 64 + 64 * i + 16, 2);
                长[i] = 配置[64 + 64 * i + 18];
            }
            for (int i = 0; i < 数; i++)
            {
                bool 重叠 = false;
                for (int j = 0; j < 数; j++)
                {
                    if (j != i && 起[i] < 起[j] + 长[j] && 起[j] < 起[i] + 长[i]) 重叠 = true;
                }
                light[i].ForeColor = 重叠 ? Color.Red : SystemColors.ControlText;
            }

            int 新地址, 新长;
            if (!int.TryParse(地址.Text, out 新地址) || !int.TryParse(间隔地址.Text, out 新长)) return;
            新地址 -= 1;
            if (地址分组.Text == "B") 新地址 += 512;
            if (地址分组.Text == "C") 新地址 += 1024;
            if (地址分组.Text == "D") 新地址 += 1536;
            if (新长 < 1) 新长 = 1;
            bool 冲突 = false;
            for (int j = 0; j < 数; j++)
            {
                if (新地址 < 起[j] + 长[j] && 起[j] < 新地址 + 新长) 冲突 = true;
            }
            禁止添加(冲突);
        }

        /// <summary>
        /// Adds the CheckBox for the record 双击事件_Tick has just written (the last one) at the given cell,
        /// which it stores in the record (bytes 14/15).
        /// </summary>
        private void 添加一个灯具(int column, int row)
        {
            int i = 配置[3] - 1;
            配置[64 + 64 * i + 14] = (byte)column;
            配置[64 + 64 * i + 15] = (byte)row;
            // A new fixture belongs to no light group yet (灯具删除 leaves the last slot's flags behind).
            for (int g = 0; g < 20; g++) 配置[0x2601 + i + g * 128] = 0;
            light[i] = 新灯具(配置, i, 配置移动区.DW, 配置移动区.DH, checkBox2.Checked);
            灯具组[i, 0] = 0;
            灯具组[i, 1] = light[i].Left;
            灯具组[i, 2] = light[i].Top;
            灯具事件(light[i]);
            配置移动区.Controls.Add(light[i]);
        }

        /// <summary>
        /// label4 is the address-conflict flag: while it shows, a double-click on 配置移动区 places nothing.
        /// </summary>
        private void 禁止添加(bool 冲突)
        {
            label4.Visible = 冲突;
        }

        /// <summary>
        /// Copies the fixtures' check marks into 灯具组 column 0 and into the selected light group's flags.
        /// A fixture's own CheckedChanged touches only its flag; any other sender (rubber band, delete)
        /// copies them all.
        /// </summary>
        private void light1_CheckedChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < 配置[3]; i++)
            {
                if (sender is CheckBox && sender != (object)light[i]) continue;
                灯具组[i, 0] = light[i].Checked ? 1 : 0;
                if (LightGroup.SelectedItems.Count > 0) 配置[0x2601 + i + LightGroup.SelectedItems[0].Index * 128] = (byte)灯具组[i, 0];
            }
        }

        /// <summary>
        /// Selecting a light group ticks its fixtures.
        /// </summary>
        private void 灯具分组_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (LightGroup.SelectedItems.Count > 0)
            {
                for (int i = 0; i < 配置[3]; i++)
                {
                    light[i].Checked = 配置[0x2601 + i + LightGroup.SelectedItems[0].Index * 128] == 1;
                }
            }
        }

        private void 灯具事件(CheckBox 灯)
        {
            灯.CheckedChanged += light1_CheckedChanged;
            灯.MouseMove += dengjuyidongbiao;
            灯.MouseLeave += light1_MouseLeave;
            灯.MouseUp += light1_MouseUp;
        }

        /// <summary>
        /// Right-click on a fixture opens its menu (移除, 修改灯库, 修改地址, 删除), which reads the fixture's
        /// index from the menu's Tag.
        /// </summary>
        private void light1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                contextMenuStrip1.Tag = ((Control)sender).Tag;
                contextMenuStrip1.Show((Control)sender, e.Location);
            }
        }
    }
}
