/*
 * Event handlers on the main editing form that place material blocks on the timeline, fan a group
 * of fixtures out in pan and tilt, filter material lists by first letter, stream DMX over Art-Net,
 * build a machine code for registration, and start RDM fixture searches. A timeline block is a
 * Label on one of two track panels. Its row is its Top divided by 30, and it is placed in the
 * first gap, scanning from x = 75. The fan sliders offset baseline bytes that 扇形归位 captures into
 * 扇形, and write clamped values into 素材文件. The search handlers reset shared serial counters before
 * switching the search or reply timers on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using NAudio.Wave;
using NAudio.Dsp;
using System.Data.OleDb;
using System.Drawing;
using System.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Management;
using System.Net;
using System.Net.Sockets;
namespace WindowsFormsApplication1
{
    //声 明 定 义 代 理
    public delegate void DataArrivedEventHander(object sender, EventArgs e);
    //修 改 操 作 模 式
    public delegate void SetOperateModeCallBack(string strModeString);
    public partial class 视觉编辑主界面 : Form
    {
        //自动生成素材
        private void 新建子灯库ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            子灯库 子灯库 = new 子灯库(this);
            string 前缀 = "";
            if (textBox2.Text != "")
            {
                // The prefix is up to four characters taken after the first "--", or from the
                // start if there is none. For "AB--XYZW12", 位置 becomes 4 and Substring(4, Min(4,
                // 6)) gives "XYZW".
                int 位置 = textBox2.Text.IndexOf("--");
                if (位置 < 0) 位置 = 0; else 位置 += 2;
                前缀 = textBox2.Text.Substring(位置, Math.Min(4, textBox2.Text.Length - 位置));
            }
            // 临时灯库 stores the item position one-based, hence the -1. The slot is 4 plus 自定义删除.Tag
            // parsed as an int, so a non-numeric Tag throws FormatException here.
            子灯库.灯库名.Text = 前缀 + "_" + listView1.Items[临时灯库[4 + int.Parse(自定义删除.Tag.ToString())] - 1].Text;
            子灯库.ShowDialog();
            
        }

        private void tabPage12_Click(object sender, EventArgs e)
        {

        }

        private void 自动生成素材ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            自动生成素材 自动生成素材 = new 自动生成素材(this);
            自动生成素材.ShowDialog();
            // The list is generated and reloaded only when the dialog's queren flag is set. The
            // reload reads the 素材 folder next to the path shown in label27.
            if (自动生成素材.queren)
            {
                加载自动素材列表(自动生成素材.动作.Checked, 自动生成素材.染色.Checked, 自动生成素材.调光.Checked,自动生成素材.zhenjia, 自动生成素材.颜色.Checked, 自动生成素材.图案.Checked, 自动生成素材.跑马类.Checked);
                素材修改保存 = false;
                加载素材列表(Path.GetDirectoryName(label27.Text) + "\\素材\\");
            }

        }
        private void 分组改名_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
        private void bindingSource1_CurrentChanged(object sender, EventArgs e)
        {

        }
        private void LightGroup_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (LightGroup.SelectedItems.Count > 0)
            {
                // The group name goes into the menu's Tag so that the context-menu rename handler,
                // called directly next, can read it.
                contextMenuStrip2.Tag = LightGroup.SelectedItems[0].Text;
                重命名ToolStripMenuItem2_Click(sender, e);
            }
        }
        private void 扇形X轴_Scroll(object sender, EventArgs e)
        {
            // Runs only while a step is selected. 扇形 must hold two baseline bytes per listed
            // fixture, pan then tilt, as 扇形归位 builds it. Each fixture's channels start at 1024 +
            // index*16 in 素材文件.
            if (ListStep.SelectedItems.Count > 0)
            {
                // This is integer division before the double conversion, so an odd count drops the
                // centre fixture. For example, 5 fixtures gives halfCount = 2.
                double halfCount = 已选灯具列表.Items.Count / 2;
                double amount = 扇形X轴.Value;
                // When locked, every fixture moves by the same amount, clamped to 0..255. For
                // example, a baseline of 250 with the slider at 10 stores 255.
                if (锁X.Checked)
                {
                    for (int i = 0; i < 已选灯具列表.Items.Count; i++)
                    {
                        int value = (int)(扇形[i * 2] + amount * 1);
                        if (value > 255) value = 255;
                        if (value < 0) value = 0;
                        素材文件[1024 + i * 16] = (byte)value;
                    }
                }
                else {
                    // Each pass handles one fixture from the left end and its mirror from the
                    // right. With 5 fixtures, i is 0 then 1 and factor is 2 then 1. Baselines of
                    // 100 and a slider of 10 give 120 and 80 for the outer pair, 110 and 90 for
                    // the next pair, and the centre fixture is left unchanged.
                    for (int i = 0; i < halfCount; i++)
                        {
                            double parity = 0;
                            // With an even count there is no centre fixture, so the spread is
                            // offset by half a step. For 4 fixtures factor is 1.5 then 0.5, so the
                            // outer pair moves three times as far as the inner pair.
                            if (已选灯具列表.Items.Count % 2 == 0) parity = 0.5;
                            double factor = halfCount - i - parity;
                            // The left-hand fixture is pushed by +amount*factor.
                            int value = (int)(扇形[i * 2] + amount * factor);
                            if (value > 255) value = 255;
                            if (value < 0) value = 0;
                            素材文件[1024 + i * 16] = (byte)value;
                            // The mirrored right-hand fixture takes -amount*factor from its own baseline,
                            // which produces the symmetric fan.
                            value = (int)(扇形[(已选灯具列表.Items.Count - i - 1) * 2] - amount * factor);
                            if (value > 255) value = 255;
                            if (value < 0) value = 0;
                            // The added index term works out to 0 for both odd and even counts, so
                            // the write lands at Count - i - 1. With 4 fixtures and i = 0 that is
                            // fixture 3.
                            if (已选灯具列表.Items.Count % 2 != 0) parity = 1; else parity = 0;
                            素材文件[1024 + (int)(已选灯具列表.Items.Count - i - 1 + (已选灯具列表.Items.Count - parity) % 2) * 16] = (byte)value;
                        }
                    
                }
                // The list handlers are detached while the selection is reset so that reselecting
                // does not fire them. ByteCopy is then called with the destination array first,
                // the order shown in 扇形归位, which refreshes 临时步数 from the selected fixture's 16
                // updated bytes.
                if (已选灯具列表.Items.Count > 0)
                {
                    // With nothing selected, the first fixture is used.
                    int selected = 0;
                    if (已选灯具列表.SelectedItems.Count > 0) selected = 已选灯具列表.SelectedItems[0].Index;
                    已选灯具列表.Click -= 已选灯具列表_Click;
                    已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;
                    已选灯具列表.SelectedItems.Clear();
                    已选灯具列表.Items[selected].Selected = true;
                    ByteCopy(临时步数, 0, 素材文件, 1024 + selected * 16, 16);
                    已选灯具列表.Click += 已选灯具列表_Click;
                    已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
                }
                // Reselecting step 0 leaves ListStep at the first step. ListStep must contain at
                // least one item.
                ListStep.SelectedItems.Clear();
                ListStep.Items[0].Selected = true;
            }
        }

        private void 扇形归位_Click(object sender, EventArgs e)
        {
            // Writes 13 and 14 into the first two bytes of the 16-byte block at 176, which is then
            // copied into the track bar's channel map and redrawn.
            素材文件[176] = 13;
            素材文件[177] = 14;
            ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);
            lTrackBar1.重绘();
            播放.Enabled = false;
            button12.Enabled = true;
            按下坐标 = new Point(120, 120);
            终点坐标 = new Point(120, 120);
            模拟区.BackgroundImage = Draw模拟(按下坐标, 终点坐标);
            模拟区.BackgroundImage = null;
            // Both sliders go back to zero, and the current pan and tilt bytes of each fixture
            // become the new baseline. Later scrolls therefore offset from this position rather
            // than accumulating.
            扇形X轴.Value = 0;
            扇形Y轴.Value = 0;
            扇形 = new byte[已选灯具列表.Items.Count * 2];
            for (int i = 0; i < 已选灯具列表.Items.Count; i++)
            { ByteCopy(扇形, i * 2, 素材文件, 1024 + i * 16, 2); }
            if (已选灯具列表.Items.Count > 0)
            {
                
                已选灯具列表.Click -= 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;
                // Only for material lists 1 and 3, and only while at least one fixture is listed.
                // 素材文件[32] bounds the loop. Step i's fixture block starts at 1024 + i*1024, so
                // steps are 1024 bytes apart, and each step's first 16 bytes go to i*16 in 临时步数.
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    for (int i = 0; i < 素材文件[32]; i++)
                    {
                        ByteCopy(临时步数, i * 16, 素材文件, 1024 + i * 1024, 16);
                    }
                }
                已选灯具列表.Click += 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
            }
                ListStep.SelectedItems.Clear();
            ListStep.Items[0].Selected = true;
        }

        /// <summary>
        /// Same fan logic as the X slider, applied to the tilt byte, which is offset +1 in both 扇形
        /// and each 16-byte fixture block.
        /// </summary>
        private void 扇形Y轴_Scroll(object sender, EventArgs e)
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                double halfCount = 已选灯具列表.Items.Count / 2;
                double amount = 扇形Y轴.Value;
                if (锁Y.Checked)
                {
                    for (int i = 0; i < 已选灯具列表.Items.Count; i++)
                    {
                        int value = (int)(扇形[1 + i * 2] + amount * 1);
                        if (value > 255) value = 255;
                        if (value < 0) value = 0;
                        素材文件[1024 + i * 16 + 1] = (byte)value;
                    }
                }
                else
                {
                    for (int i = 0; i < halfCount; i++)
                    {
                        double parity = 0;
                        if (已选灯具列表.Items.Count % 2 == 0) parity = 0.5;
                        double factor = halfCount - i - parity;
                        int value = (int)(扇形[1 + i * 2] + amount * factor);
                        if (value > 255) value = 255;
                        if (value < 0) value = 0;
                        素材文件[1024 + i * 16 + 1] = (byte)value;
                        value = (int)(扇形[1 + (已选灯具列表.Items.Count - i - 1) * 2] - amount * factor);
                        if (value > 255) value = 255;
                        if (value < 0) value = 0;
                        if (已选灯具列表.Items.Count % 2 != 0) parity = 1; else parity = 0;
                        素材文件[1024 + (int)(已选灯具列表.Items.Count - i - 1 + (已选灯具列表.Items.Count + parity) % 2) * 16 +1] = (byte)value;
                    }
                    
                }
                if (已选灯具列表.Items.Count > 0)
                {
                    int selected = 0;
                    if (已选灯具列表.SelectedItems.Count > 0) selected = 已选灯具列表.SelectedItems[0].Index;
                    已选灯具列表.Click -= 已选灯具列表_Click;
                    已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;                    
                    已选灯具列表.SelectedItems.Clear();
                    已选灯具列表.Items[selected].Selected = true;
                    ByteCopy(临时步数, 0, 素材文件, 1024 + selected * 16, 16);
                    已选灯具列表.Click += 已选灯具列表_Click;
                    已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
                }
                ListStep.SelectedItems.Clear();
                ListStep.Items[0].Selected = true;
            }
        }

        private void 动作层素材1_DoubleClick(object sender, EventArgs e)
        {
            if (动作层素材1.SelectedItems.Count > 0)
            {
                // Collects the Labels on the target row, which is Top/30. The new block's Top is
                // derived from 动作刻度.Height, so this match assumes a 30-pixel row.
                List<Control> rowBlocks = new List<Control>();
                foreach (Control control in 动作层背景.Controls)
                {
                    //判断对应层
                    if (control is Label)
                    {
                        if (control.Top / 30 == 添加选中层数)
                        {
                            rowBlocks.Add(control);
                        }

                    }
                }
                rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                // OrderBy is a stable sort, so the second sort by Top keeps the Left order among
                // blocks with equal Top.
                rowBlocks = rowBlocks.OrderBy(o => o.Top).ToList();
                Label labelNew = new Label();
                labelNew.Parent = 动作层背景;
                动作层背景.Controls.Add(labelNew);
                labelNew.TextAlign = ContentAlignment.MiddleCenter;
                labelNew.Height = 动作刻度.Height - 3;
                if (拖拽素材列表 == 1)
                {
                    labelNew.BackColor = 动作颜色;
                }
                else if (拖拽素材列表 == 2)
                {
                    labelNew.BackColor = 效果颜色;
                }
                else labelNew.BackColor = 滑步颜色;
                labelNew.Top = 添加选中层数 * 动作刻度.Height + 2;
                labelNew.Visible = true;
                labelNew.BorderStyle = BorderStyle.FixedSingle;

                labelNew.Text = 动作层素材1.SelectedItems[0].SubItems[1].Text;
                // A blue item in the list marks recorded material, which overrides the colour
                // chosen above.
                if (动作层素材1.SelectedItems[0].ForeColor == Color.Blue)
                {
                    labelNew.BackColor = 录制颜色;
                }
                显示预埋步数(labelNew);
                int length = 加载素材长度(labelNew.Text, 1);
                // The width is two pixels per length unit times the zoom, as a drop makes it.
                labelNew.Width = length * 2 * 放大倍率;
                labelNew.MouseMove += label27_MouseMove;
                labelNew.MouseDown += label27_MouseDown;
                labelNew.MouseUp += label27_MouseUp;
                labelNew.MouseLeave += label27_MouseLeave;
                labelNew.Show();
                // The block defaults to the end of the row, or to x = 75 on an empty row. It then
                // moves into the first gap between neighbours that is strictly wider than it. For
                // example, with blocks at [75,175) and [300,…), a width of 100 gives 175 + 100 <
                // 300, so Left becomes 175.
                if (rowBlocks.Count == 0) labelNew.Left = 75;
                else labelNew.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                for (int i = 0; i < rowBlocks.Count - 1; i++)
                {
                    if (rowBlocks[i].Left + rowBlocks[i].Width + labelNew.Width < rowBlocks[i + 1].Left)
                    {
                        labelNew.Left = (rowBlocks[i].Left + rowBlocks[i].Width);
                        break;
                    }

                }
            }
        }
        /// <summary>
        /// A layer index below 30 adds to the action panel. An index of 30 or more adds to the
        /// effect panel, using row index minus 30. The previous selection is cleared, and the new
        /// block ends up as the only selected block.
        /// </summary>
        private void 双击添加(DragEventArgs e)
        {
            if (添加选中层数 < 30)
            {
                foreach (Label 标签 in 素材选中表)
                {

                    素材取消选中(标签);
                }
                素材选中表.Clear();
                List<Control> rowBlocks = new List<Control>();
                foreach (Control control in 动作层背景.Controls)
                {
                    //判断对应层
                    if (control is Label)
                    {
                        if (control.Top / 30 == 添加选中层数)
                        {
                            rowBlocks.Add(control);
                        }

                    }
                }
                rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                Label labelNew = new Label();
                labelNew.Parent = 动作层背景;
                动作层背景.Controls.Add(labelNew);
                labelNew.TextAlign = ContentAlignment.MiddleCenter;
                labelNew.Height = 动作刻度.Height - 3;
                if (拖拽素材列表 == 1)
                {
                    labelNew.BackColor = 动作颜色;
                    // With 拖拽素材列表 equal to 1, the recorded colour is read from 动作层素材1's first
                    // selected item, so that list needs a selection here.
                    if (动作层素材1.SelectedItems[0].ForeColor == Color.Blue)
                    {
                        labelNew.BackColor = 录制颜色;
                    }
                }

                else if (拖拽素材列表 == 2)
                {
                    labelNew.BackColor = 效果颜色;
                }
                else labelNew.BackColor = 滑步颜色;
                labelNew.Top = 添加选中层数 * 动作刻度.Height + 2;
                labelNew.Visible = true;
                labelNew.BorderStyle = BorderStyle.FixedSingle;
                object data = e.Data.GetData(typeof(ListViewItem));
                // If the drag data is not a ListViewItem, the block keeps empty text, and its
                // length is looked up for that empty name.
                if (data != null)
                {
                    labelNew.Text = ((ListViewItem)data).SubItems[1].Text;
                }
                显示预埋步数(labelNew);
                int length = 加载素材长度(labelNew.Text, 1);
                labelNew.Width = length * 2 * 放大倍率;
                labelNew.MouseMove += label27_MouseMove;
                labelNew.MouseDown += label27_MouseDown;
                labelNew.MouseUp += label27_MouseUp;
                labelNew.MouseLeave += label27_MouseLeave;
                labelNew.Show();
                if (rowBlocks.Count == 0) labelNew.Left = 75;
                else
                    if (rowBlocks.Count == 1)
                {
                    // With one block on the row, the new block goes to x = 75 if it fits before
                    // that block, otherwise right after it.
                    if (75 + labelNew.Width <= rowBlocks[0].Left) labelNew.Left = 75; else labelNew.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                }
                else labelNew.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                // The loop bound is Count - 1, so it runs only with two or more blocks. On the
                // first pass it also tries the space before the first block. Unlike the
                // double-click path, a gap exactly as wide as the block is accepted here, because
                // only a sum greater than the next Left skips.
                for (int i = 0; i < rowBlocks.Count - 1; i++)
                {
                    if (i == 0)
                    {
                        if (75 + labelNew.Width <= rowBlocks[0].Left)
                        {
                            labelNew.Left = 75;
                            break;
                        }
                    }
                    if ((rowBlocks[i].Left + rowBlocks[i].Width + labelNew.Width) > rowBlocks[i + 1].Left)
                    {
                        ;
                    }
                    else
                    {
                        labelNew.Left = (rowBlocks[i].Left + rowBlocks[i].Width);
                        break;
                    }

                }
                素材选中(labelNew);
                素材选中表.Add(labelNew);
            }
            else
            {
                if (拖拽素材列表 == 2 || 拖拽素材列表 == 3 || 拖拽素材列表 == 1)
                {
                    foreach (Label 标签 in 素材选中表)
                    {
                        素材取消选中(标签);
                    }
                    素材选中表.Clear();
                    List<Control> rowBlocks = new List<Control>();
                    foreach (Control control in 效果层背景.Controls)
                    {
                        //判断对应层
                        if (control is Label)
                        {
                            if (control.Top / 30 == 添加选中层数 - 30)
                            {
                                rowBlocks.Add(control);
                            }

                        }
                    }
                    rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                    Label labelNew = new Label();

                    labelNew.Parent = 效果层背景;
                    效果层背景.Controls.Add(labelNew);

                    labelNew.TextAlign = ContentAlignment.MiddleCenter;
                    labelNew.Height = 效果刻度.Height - 3;
                    object data = e.Data.GetData(typeof(ListViewItem));
                    // Unlike the action branch, this cast has no null check, so drag data that is
                    // not a ListViewItem throws here.
                    labelNew.Text = ((ListViewItem)data).SubItems[1].Text;
                    if (拖拽素材列表 == 3)
                    {
                        labelNew.BackColor = 滑步颜色;
                        // The .SOS file name is built from the block's text inside the 素材 folder
                        // beside 文件路径. The dialog object only holds that path.
                        string extension = ".SOS";
                        OpenFileDialog pathDialog = new OpenFileDialog();
                        pathDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + labelNew.Text + extension;
                        string filePath = pathDialog.FileName;
                        // A missing file, or one too short to hold byte 47, keeps the chase colour;
                        // no empty file is created.
                        if (File.Exists(filePath) && new FileInfo(filePath).Length >= 48)
                            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                byte[] file = new byte[fs.Length];
                                int readCount = fs.Read(file, 0, (int)fs.Length);
                                fs.Close();
                                if (file[47] > 0) labelNew.BackColor = 节奏颜色;
                            }
                    }
                    else if (拖拽素材列表 == 2) labelNew.BackColor = 效果颜色; else labelNew.BackColor = 动作颜色;
                    labelNew.Top = (添加选中层数 - 30) * 效果刻度.Height + 2;
                    labelNew.Visible = true;
                    labelNew.BorderStyle = BorderStyle.FixedSingle;
                    // The length lookup uses 0 as its second argument on the effect panel, where
                    // the action panel uses 1.
                    int length = 加载素材长度(labelNew.Text, 0);
                    显示预埋步数(labelNew);
                    // Integer division truncates before the multiply. Length 7 at zoom 1 gives
                    // 7*50 = 350, then 350/100 = 3, then 3*4 = 12 pixels, so an odd length loses
                    // half a unit.
                    labelNew.Width = length * 50 / 100 * 4 * 放大倍率;
                    labelNew.MouseMove += 效果素材块_MouseMove;
                    labelNew.MouseDown += 效果素材块_MouseDown;
                    labelNew.MouseUp += 效果素材块_MouseUp;
                    labelNew.MouseLeave += 效果素材块_MouseLeave;
                    labelNew.Show();

                    if (rowBlocks.Count == 0)
                        labelNew.Left = 75;
                    else
                        if (rowBlocks.Count == 1)
                    {
                        if (75 + labelNew.Width <= rowBlocks[0].Left) labelNew.Left = 75; else labelNew.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                    }
                    else labelNew.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                    for (int i = 0; i < rowBlocks.Count - 1; i++)
                    {
                        if (i == 0)
                        {
                            if (75 + labelNew.Width <= rowBlocks[0].Left)
                            {
                                labelNew.Left = 75;
                                break;
                            }
                        }
                        if ((rowBlocks[i].Left + rowBlocks[i].Width + labelNew.Width) > rowBlocks[i + 1].Left)
                        {
                        }
                        else
                        {
                            labelNew.Left = (rowBlocks[i].Left + rowBlocks[i].Width);
                            break;
                        }

                    }
                    素材选中(labelNew);
                    素材选中表.Add(labelNew);
                }
            }
            // The mouse-held flag is cleared on both branches, including when the effect branch
            // adds nothing.
            鼠标按住 = false;
        }
        private void 动作层素材1_DragDrop(object sender, DragEventArgs e)
        {
            // Each drop handler adds a block only when its source list has a selected item.
            if (动作层素材1.SelectedItems.Count > 0)
            {
                双击添加(e);
            }
        }
        private void 素材列表_DragDrop(object sender, DragEventArgs e)
        {
        }
        /// <summary>
        /// When not in show-all mode, fills the visible list with only the entries whose name
        /// starts with letter. The full list is kept in the second ListView. When byButton is 0,
        /// the first index button's letter is used instead of letter.
        /// </summary>
        private void 全显切换(string letter, int byButton)
        {
            // Show-all mode reloads every material from disk instead of filtering.
            if (全显.Checked)
            {
                加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
            }
            else
            {
                List<Control> buttons = new List<Control>();
                if (byButton == 0)
                {

                    foreach (Control control in 检索层.Controls)
                    {
                        // The fixed button 检索0 is excluded. Sorting by Top makes the topmost
                        // letter button the default. With no letter buttons, the passed letter is
                        // kept, and " " from 导入索引 then matches no name.
                        if (control != 检索0 && control is Button) buttons.Add(control);
                    }
                    buttons = buttons.OrderBy(o => o.Top).ToList();
                    if (buttons.Count > 0) letter = buttons[0].Text;

                }
                // Any 拖拽素材列表 value other than 1, 2 or 3 leaves two new empty ListViews, so nothing
                // is shown.
                ListView 列表 = new ListView();
                ListView 主列表 = new ListView();
                if (拖拽素材列表 == 1)
                {
                    主列表 = 动作层素材1;
                    列表 = 动作层素材2;
                }
                if (拖拽素材列表 == 2)
                {
                    主列表 = 效果层素材1;
                    列表 = 效果层素材2;
                }
                if (拖拽素材列表 == 3)
                {
                    主列表 = 滑步跑马素材1;
                    列表 = 滑步跑马素材2;
                }
                主列表.Items.Clear();
                for (int i = 0; i < 列表.Items.Count; i++)
                {
                    // Compares the first character of column 1, so each name there must be
                    // non-empty. Items are cloned because a ListViewItem cannot belong to two
                    // ListViews at once.
                    if (letter == 列表.Items[i].SubItems[1].Text.Substring(0, 1)) 主列表.Items.Add((ListViewItem)列表.Items[i].Clone());


                }
            }
        }
        private void 导入索引()
        {
            // Rebuilds the letter buttons. The old ones are removed first, keeping 检索0, so
            // repeated calls do not stack duplicates.
            List<Control> buttons = new List<Control>();
            foreach (Control control in 检索层.Controls)
            {
                if (control != 检索0 && control is Button) buttons.Add(control);
            }
            foreach (Button button in buttons)
            {
                检索层.Controls.Remove(button);
            }
            ListView 列表 = new ListView();
            if (拖拽素材列表 == 1)
            {
                列表 = 动作层素材2;
            }
            if (拖拽素材列表 == 2)
            {
                列表 = 效果层素材2;
            }
            if (拖拽素材列表 == 3)
            {
                列表 = 滑步跑马素材2;
            }
            string[] letters = new string[列表.Items.Count];
            for (int i = 0; i < 列表.Items.Count; i++)
            {
                letters[i] = 列表.Items[i].SubItems[1].Text.Substring(0, 1);
            }

            // Distinct keeps first-seen order. Names "Arc", "Ball", "Apple" give buttons A then B,
            // the n-th placed at 检索0.Top + n*(height + 2).
            string[] distinctLetters = letters.Distinct().ToArray();
            for (int n = 0; n < distinctLetters.Length; n++)
            {

                Button btnNew = new Button();
                btnNew.Parent = 检索层;
                btnNew.Size = 检索0.Size;
                btnNew.Left = 检索0.Left;
                btnNew.Font = 检索0.Font;
                btnNew.Top = (btnNew.Height + 2) * n + 检索0.Top;
                btnNew.Text = distinctLetters[n];
                btnNew.Show();
                btnNew.Visible = true;
                btnNew.Click += button44_Click;
            }
            // Passing 0 makes the filter use the topmost letter button rather than the " " given
            // here.
            if (!全显.Checked) 全显切换(" ", 0);

        }
        private void 滑步跑马素材1_DragDrop(object sender, DragEventArgs e)
        {
            if (滑步跑马素材1.SelectedItems.Count > 0)
            {
                双击添加(e);
            }
        }

        private void 效果层素材1_DragDrop(object sender, DragEventArgs e)
        {
            if (效果层素材1.SelectedItems.Count > 0)
            {
                双击添加(e);
            }
        }

        private void button44_Click(object sender, EventArgs e)
        {
            ListView 主列表 = new ListView();
            string letter = ((Button)sender).Text;
            if (拖拽素材列表 == 1)
            {
                主列表 = 动作层素材1;
            }
            if (拖拽素材列表 == 2)
            {
                主列表 = 效果层素材1;
            }
            if (拖拽素材列表 == 3)
            {
                主列表 = 滑步跑马素材1;
            }
            if (全显.Checked)
            {
                // Scans from the bottom up and reselects on each match, so the final selection and
                // scroll position is the topmost item with that letter.
                for (int i = 主列表.Items.Count - 1; i >= 0; i--)
                {


                    if (letter == 主列表.Items[i].SubItems[1].Text.Substring(0, 1))
                    {
                        主列表.Focus();
                        主列表.SelectedItems.Clear();
                        主列表.Items[i].Selected = true;
                        主列表.SelectedItems[0].EnsureVisible();

                    }
                }
            }
            else
            {
                全显切换(letter, 1);
            }
        }
        private void 硬件加速_CheckedChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }


        private void button44_Click_1(object sender, EventArgs e)
        {
            // The timer's state decides the toggle. The button text and colour show what the next
            // click will do.
            if (artnet.Enabled == false)
            {
                button44.Text = "关闭Art-net";
                button44.BackColor = Color.Firebrick;
                artnet.Enabled = true;
            }
            else
            {
                button44.Text = "打开Art-net";
                button44.BackColor = Color.ForestGreen;
                artnet.Enabled = false;
            }

        }
        private void artnet_Tick(object sender, EventArgs e)
        {
                // One ArtDmx packet per universe 0 to 3, each taking 512 bytes of DMX512 from
                // 512*k, so DMX512 must hold at least 2048 bytes. Byte 7 stays 0 as the terminator
                // of "Art-Net". Bytes 8 and 9 give opcode 0x5000 low byte first, 10 and 11 give
                // protocol version 14, and sequence 0 turns sequencing off. The universe is
                // little-endian at 14 and 15, and the length 512 is high byte first at 16 and 17,
                // for a total of 18 + 512 = 530 bytes.
                for (int k = 0; k < 4; k++)
                {
                    byte[] packet = new byte[530];
                    byte[] header = Encoding.ASCII.GetBytes("Art-Net");
                    Array.Copy(header, 0, packet, 0, 7);
                    packet[8] = 0;
                    packet[9] = 80;
                    packet[10] = 0;
                    packet[11] = 14;
                    packet[12] = 0;
                    packet[13] = 0;
                    packet[14] = (byte)(k & 0xff);
                    packet[15] = (byte)((k >> 8) & 0xff);
                    packet[16] = 2;
                    packet[17] = 0;
                    Array.Copy(DMX512, 512 * k, packet, 18, 512);
                    using (UdpClient udpClient = new UdpClient())
                    {
                        // Port 6454 is the Art-Net UDP port. The packet goes on every tick to the
                        // address in the .config setting ArtNetAddress (255.255.255.255 by default).
                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["ArtNetAddress"]), 6454);
                        udpClient.Send(packet, packet.Length, endPoint);
                    }
                }


        }
        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs DrawWaveform on the BackgroundWorker's thread rather than the UI thread.
            DrawWaveform();
        }
        private string GetCpuId()
        {
            string cpuId = string.Empty;
            // Uses WMI Win32_Processor and keeps the first instance's ProcessorId. Returns an
            // empty string if there are no instances.
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                cpuId = mo.Properties["ProcessorId"].Value.ToString();
                break; // Only get the ID of the first CPU
            }
            return cpuId;
        }
        private string GetHardDriveId()
        {
            string driveLetter = "C";
            // This is the volume serial number of logical disk C:, which changes if the volume is
            // reformatted.
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + driveLetter + ":\"");
            disk.Get();
            return disk["VolumeSerialNumber"].ToString();
        }

        private string GetMacAddress()
        {
            string macAddress = string.Empty;
            ManagementClass mc = new ManagementClass("win32_networkadapterconfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Takes the MAC of the first adapter with IP enabled. Returns an empty string when
                // none is enabled.
                if ((bool)mo["IPEnabled"])
                {
                    macAddress = mo["MacAddress"].ToString();
                    break;
                }
            }
            return macAddress;
        }

        private void 注册ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            注册 注册 = new 注册(this);
            注册.ShowDialog();
            // A valid registration enables button44, the Art-Net toggle.
            if (注册.isValid) button44.Enabled = true;
        }

        public string GenerateMachineCode()
        {
            string cpuId = GetCpuId();
            string hardDriveId = GetHardDriveId();
            string macAddress = GetMacAddress();
            // The three IDs are concatenated with no separator and hashed as UTF-8 with SHA-256.
            // BitConverter produces uppercase "3F-A0-…", and after the dashes are removed the
            // first 16 hex characters, or 8 bytes of the hash, form the code.
            string data = cpuId + hardDriveId + macAddress;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(data));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16);
            }
        }
        public void SaveRegistrationCode(string registrationCode)
        {//保存注册码
            // Registry.SetValue takes a full key path that starts with a root key name, and
            // creates the key if it is missing.
            Registry.SetValue(RegistryPath, RegistryKeyName, registrationCode);
        }
        public string LoadRegistrationCode()
        {
            // Returns null when the key or value is absent. The as cast also yields null for a
            // value that is not a string.
            return Registry.GetValue(RegistryPath, RegistryKeyName, null) as string;
        }
        public bool ValidateRegistrationCode(string machineCode, string registrationCode, string secretKey)
        {
            // An ordinal, case-sensitive comparison against the code derived from the machine code
            // and key.
            string expectedCode = GenerateRegistrationCode(machineCode, secretKey);
            return expectedCode == registrationCode;
        }

        private void 开始搜索B_Click(object sender, EventArgs e)
        {
            // Stops the SendDate timer and locks the group box during a search, then waits 50 ms
            // before clearing the display and sending the request.
            SendDate.Enabled = false;
            groupBox4.Enabled = false;
            Thread.Sleep(50);
            textBox3.Text = "";
            textBox4.Text = "";
            灯具搜索列表B.Items.Clear();
            // The seventh argument, 2 here, 3 for C and 4 for D, is the only difference between
            // the three search handlers.
            RDM码(0, 36, "ffffffffffff", "fffffffffffe", 16, 0, 2, "0c000000000000ffffffffffff");
            // The receive counters and buffer are reset before the search timer starts, so the
            // timer begins from an empty capture. The reply timer is switched off during
            // discovery.
            搜索长度 = 4;
            录制计数 = 0;
            串口接收数 = 0;
            关闭倒计时 = 0;
            串口录制 = new byte[0];
            port.DiscardOutBuffer();
            灯具返回.Enabled = false;
            灯具搜索.Enabled = true;
        }

        private void 开始搜索C_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            groupBox4.Enabled = false;
            Thread.Sleep(50);
            textBox3.Text = "";
            textBox4.Text = "";
            灯具搜索列表C.Items.Clear();
            RDM码(0, 36, "ffffffffffff", "fffffffffffe", 16, 0, 3, "0c000000000000ffffffffffff");
            搜索长度 = 4;
            录制计数 = 0;
            串口接收数 = 0;
            关闭倒计时 = 0;
            串口录制 = new byte[0];
            port.DiscardOutBuffer();
            灯具返回.Enabled = false;
            灯具搜索.Enabled = true;
        }

        private void 开始搜索D_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            groupBox4.Enabled = false;
            Thread.Sleep(50);
            textBox3.Text = "";
            textBox4.Text = "";
            灯具搜索列表D.Items.Clear();
            RDM码(0, 36, "ffffffffffff", "fffffffffffe", 16, 0, 4, "0c000000000000ffffffffffff");
            搜索长度 = 4;
            录制计数 = 0;
            串口接收数 = 0;
            关闭倒计时 = 0;
            串口录制 = new byte[0];
            port.DiscardOutBuffer();
            灯具返回.Enabled = false;
            灯具搜索.Enabled = true;
        }

        private void 灯具搜索列表B_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (灯具搜索列表B.SelectedItems.Count > 0)
                {//产品信息
                    textBox3.Text = "";
                    textBox4.Text = "";
                    搜索长度 = 4;
                    录制计数 = 0;
                    串口接收数 = 0;
                    xinghao = "产品型号:";
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    // Sends three queries to the selected device, whose UID is in column 1, each
                    // 50 ms apart, after resetting the receive state and enabling the reply timer.
                    // Any exception, for example from the serial port, is caught and ignored.
                    RDM码(1, 24, 灯具搜索列表B.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x81, "00");
                    Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表B.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x82, "00");
                    Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表B.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }
            catch { }
            
        }
    }
}
