/*
 * Generates chase step data into the open material buffer 素材文件 from the slide settings dialog, and
 * handles dragging material blocks onto the action-layer timeline and showing their step
 * read-outs. button14_Click writes channel values into a step area that starts at byte 1024. Each
 * step is a 1024-byte block holding 64 fixture slots of 16 channel bytes. The click also lists one
 * ListStep row per step and keeps 总步数 in step with the data. The material lists set 鼠标按住 on
 * mouse-down, and 动作层背景_DragDrop clears it after placing a new Label block, whose row, colour and
 * width come from the drop point, the selected tab (拖拽素材列表) and the dragged item. 显示预埋步数 and
 * yidongbiao read the block's material file from the 素材 folder next to 文件路径, to draw a preset-step
 * marker or to show a step count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Shows the slide dialog modally and rebuilds the step data only when 滑步生成 is true once
        /// the dialog has closed. Whatever the dialog result, the fixture selection is then reset
        /// to the first item and the track bar is redrawn. 滑步生成 is also cleared, so a later click
        /// regenerates nothing unless the flag is set again.
        /// </summary>
        private void button14_Click(object sender, EventArgs e)
        {
            滑步设置 dialog = new 滑步设置(this);
            dialog.ShowDialog();
            if (滑步生成 == true)
            {
                #region 滑步步数生成算法
                // 占用通道 shows how many channel entries the dialog's 临时 list holds. That count, less
                // FillStart, bounds every per-channel loop below, and 临时通道数组值 is indexed by the
                // same slot number (FillStart + ch).
                占用通道.Text = dialog.临时.Items.Count.ToString();

                // A fresh zero-filled buffer, used as the zero source when the existing step area
                // is wiped on the next line.
                临时步数 = new byte[1024000];

                back.Checked = false;
                // ByteCopy fills its first array, as the mask copies further down show. So this
                // clears 255 steps (bytes 1024 to 262143) of 素材文件 before any pattern is written,
                // and no steps from an earlier generation remain.
                this.ByteCopy(素材文件, 1024, 临时步数, 0, 255 * 1024);
                // The dialog's 16-byte channel selection is stored at bytes 176 to 191 of the
                // material. It is then copied on to the track bar's channel map so both hold the
                // same selection.
                this.ByteCopy(素材文件, 176, dialog.选择通道, 0, 16);
                this.ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);

                // FillStart is the first channel slot written for each fixture. Every fill index
                // below is FillStart + ch, so slots before it keep what is already there.
                int FillStart = 0;   //填充步数起始，填充IC为0，道具为1。
                // Byte 42 is 1 when checkBox1 is clear and 0 when it is ticked. Only the value 1
                // moves FillStart to 2, so the first two channel slots of every fixture are left
                // untouched by all fills below.
                if (dialog.checkBox1.Checked == false)
                {
                    素材文件[42] = 1;     //录制文件，文件开头，指示灯跳过不录制
                }
                else     //指示灯skip不录制，逻辑反着来
                {
                    素材文件[42] = 0;
                }
                //文件开头，指示灯不录制
                if (素材文件[42] == 1)
                {
                    FillStart = 2; //填充步数，IC跳过两行
                }

                // ListStep is rebuilt from empty. Each branch below adds its own step rows, each
                // labelled with the next 1-based number and a dwell of byte 37 × 100 ms.
                ListStep.Items.Clear();

                // Fixtures per group, rounded to the nearest whole number. For example, 10
                // fixtures in 3 groups gives 3.33, so groupSize is 3. Group.SelectedIndex is
                // zero-based, hence the + 1.
                double perGroup = (double)dialog.lstRead.Items.Count / (dialog.Group.SelectedIndex + 1);
                // delay is at least 1, because Count's zero-based index 0 gives 1. It is the run
                // of adjacent fixtures that the delay-mode styles light per step.
                int delay = dialog.Count.SelectedIndex + 1;
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                int groupSize = (int)System.Math.Round(perGroup);

                //正常的填充
                for (int i = 0; i < groupSize; i++)
                {
                    // Base pass: every fixture in the first groupSize steps gets the tongMIN value
                    // in all its channel slots. The pattern passes below then overwrite only the
                    // lit fixtures.
                    for (int j = 0; j < dialog.lstRead.Items.Count; j++)
                    {
                        // byte.Parse runs for every slot and throws if tongMIN is not a whole
                        // number from 0 to 255. The exception leaves the wiped buffer and 滑步生成 as
                        // they are.
                        for (int k = 0; k < dialog.临时.Items.Count - FillStart; k++)
                            素材文件[1024 + j * 16 + i * 16 * 64 + FillStart + k] = byte.Parse(dialog.tongMIN.Text);
                    }
                }

                if (dialog.渐变.Checked == true)    //预照true，后面else语句不执行，填充与上面的代码一样进行两步，最后后一步降为flashMIN,前一步渐变到各值
                {
                    // Gradient mode copies the dialog's fade time to the main form, ticks 每步渐变 and
                    // then lists exactly two steps.
                    渐变时间.Text = dialog.渐变时间.Text;
                    每步渐变.Checked = true;
                    for (int i = 0; i < 2; i++)
                    {
                        string number = (ListStep.Items.Count + 1).ToString();
                        ListViewItem item = ListStep.Items.Add(number);
                        item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                    }
                    总步数.Text = 2.ToString();
                    // Group's zero-based index plus 1 is the group count. The fixtures of group g
                    // start at slot g × groupSize.
                    for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                    {
                        // start runs over every fixture in the dialog list, not only the first
                        // groupSize. For each start, fixtures start to start + delay − 1 (wrapped
                        // once) are written in step 1 only. Step 0 therefore keeps the tongMIN
                        // base values.
                        for (int start = 0; start < dialog.lstRead.Items.Count; start++)
                        {
                            for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                            {
                                //在一个组的时间内的步数设置
                                for (int i = start; i < start + delay; i++)
                                {
                                    int fixture = i;
                                    // Wraps a fixture index that runs past the group back to its
                                    // start. For example, groupSize 4, start 3, delay 2 gives indexes
                                    // 3 and 0.
                                    if (i >= groupSize) fixture = i - groupSize;
                                    // The extra + 1024 places this write in step 1 (the second
                                    // step), with fixture index group * groupSize + fixture.
                                    素材文件[1024 + (group * groupSize + fixture) * 16 + 1024 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                }
                            }
                        }
                    }
                }
                else
                {
                    每步渐变.Checked = false;
                    if (dialog.free.Checked == true)
                    {
                        // In free mode groupSize becomes the number of listBox1 entries. 虚拟分组
                        // holds one on/off byte per dialog fixture for each entry, stored row
                        // after row, so row r starts at r × fixture count.
                        byte[] mask = new byte[dialog.lstRead.Items.Count];
                        groupSize = dialog.listBox1.Items.Count;
                        // Both styles use the same fill here: step i lights exactly the fixtures
                        // flagged in row i of 虚拟分组.
                        if (dialog.Style.SelectedIndex == 0 || dialog.Style.SelectedIndex == 3)  //单步跳跃     倒跳
                        {
                            for (int row = 0; row < groupSize; row++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            for (int i = 0; i < groupSize; i++)
                            {
                                // Row i of 虚拟分组 is copied into mask. Fixtures flagged 0 keep the
                                // base tongMIN values written earlier.
                                this.ByteCopy(mask, 0, dialog.虚拟分组, i * mask.Length, mask.Length);
                                for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                {
                                    for (int j = 0; j < mask.Length; j++)
                                    {
                                        if (mask[j] == 1)     //等于1的灯进行跳动
                                        {
                                            素材文件[1024 + j * 16 + i * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分
                                        }
                                    }
                                }
                            }

                            总步数.Text = groupSize.ToString();
                        }

                        if (dialog.Style.SelectedIndex == 1)  //逐步亮
                        {
                            for (int i = 0; i < groupSize; i++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }

                            for (int i = 0; i < groupSize; i++)
                            {
                                // Step i copies rows 0 to i as one block, so mask index j lies in
                                // row j / fixture count and maps to fixture j % fixture count.
                                // Step i therefore lights the union of the first i + 1 rows. For
                                // example, with 4 fixtures, step 1 reads 8 bytes and j = 5 lights
                                // fixture 1.
                                mask = new byte[dialog.lstRead.Items.Count * (i + 1)];
                                this.ByteCopy(mask, 0, dialog.虚拟分组, 0, mask.Length);    //填充比较全面
                                for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                {
                                    for (int j = 0; j < mask.Length; j++)
                                    {
                                        if (mask[j] == 1)
                                        {
                                            int fixture = j;
                                            if (j >= dialog.lstRead.Items.Count)
                                                fixture = j % dialog.lstRead.Items.Count;
                                            素材文件[1024 + fixture * 16 + i * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分
                                        }
                                    }
                                }
                            }
                            总步数.Text = groupSize.ToString();
                        }
                        if (dialog.Style.SelectedIndex == 2)
                        {
                            for (int i = 0; i < groupSize; i++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            for (int i = 0; i < groupSize; i++)
                            {
                                // Style 2 fills the same cumulative steps as style 1, then calls
                                // back_Click with back ticked for that call only.
                                mask = new byte[dialog.lstRead.Items.Count * (i + 1)];
                                this.ByteCopy(mask, 0, dialog.虚拟分组, 0, mask.Length);    //填充比较全面
                                for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                {
                                    for (int j = 0; j < mask.Length; j++)
                                    {
                                        if (mask[j] == 1)
                                        {
                                            int fixture = j;
                                            if (j >= dialog.lstRead.Items.Count)
                                                fixture = j % dialog.lstRead.Items.Count;
                                            素材文件[1024 + fixture * 16 + i * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分
                                        }
                                    }
                                }
                            }

                            总步数.Text = groupSize.ToString();

                            back.Checked = true;     //打开快捷勾选是，表示用回退算法
                            back_Click(sender, e);
                            back.Checked = false;

                            // One more step row is appended after back_Click returns. 总步数 is
                            // re-read at that point and raised by one, so the count also includes
                            // whatever back_Click left in it.
                            string lastNumber = (ListStep.Items.Count + 1).ToString();
                            ListViewItem lastItem = this.ListStep.Items.Add(lastNumber);
                            lastItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");

                            总步数.Text = (int.Parse(总步数.Text) + 1).ToString();
                        }
                        if (dialog.Style.SelectedIndex == 4)    // 金字塔
                        {
                            // Pyramid step count is the triangular number of groupSize. For
                            // example, 5 gives 5 * 6 / 2 = 15 steps.
                            int stepCount = groupSize * (groupSize + 1) / 2;   //中间的5，横线数
                            // Every pyramid step gets its own list row before the mask is built,
                            // so the row count equals stepCount.
                            for (int i = 0; i < stepCount; i++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            总步数.Text = (stepCount).ToString();

                            // mask holds one listBox1-sized mask row per pyramid step. Each y pass
                            // lights a diagonal run, then keeps the end column lit in every later
                            // step.
                            mask = new byte[dialog.listBox1.Items.Count * stepCount];
                            // For groupSize 3 (6 steps) the rows come out as step 0 {0}, 1 {1}, 2
                            // {2}, 3 {0,2}, 4 {1,2} and 5 {0,1,2}. Each pass moves one lit column
                            // across the columns still free, then parks it at the far end for all
                            // later steps.
                            for (int cnt = 0, x = 0, y = 0; y < groupSize; y++)   //y一共五次，
                            {
                                for (int i = x; i < x + groupSize - y; i++)
                                {
                                    for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                    {
                                        // The store goes to row i, column i − x, so within a pass
                                        // the lit column moves one place right per step.
                                        mask[i * dialog.listBox1.Items.Count + i - x] = 1;
                                    }
                                    cnt++;     //奇数
                                }
                                // x moves to the first step of the next pass. Each pass is one
                                // step shorter, because its end column is already parked.
                                x = cnt;
                                for (int i = x; i < stepCount; i++)
                                {
                                    for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                    {
                                        // Column groupSize − y − 1 is the last column pass y
                                        // reaches. It is set in every step from x to the end, so
                                        // it stays lit.
                                        mask[i * dialog.listBox1.Items.Count + groupSize - y - 1] = 1;
                                    }
                                }
                            }
                            for (int step = 0; step < stepCount; step++)
                            {
                                // groupMask is reloaded for each lit mask entry j with that row of 虚拟分组,
                                // and its fixtures get the channel values in that step.
                                byte[] groupMask = new byte[dialog.lstRead.Items.Count];
                                byte[] row = new byte[dialog.listBox1.Items.Count];
                                // row is this step's slice of mask, one byte per listBox1 entry.
                                this.ByteCopy(row, 0, mask, step * dialog.listBox1.Items.Count, dialog.listBox1.Items.Count);
                                for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                {
                                    for (int j = 0; j < row.Length; j++)
                                    {
                                        if (row[j] == 1)
                                        {
                                            this.ByteCopy(groupMask, 0, dialog.虚拟分组, j * dialog.lstRead.Items.Count, groupMask.Length);

                                            for (int k = 0; k < groupMask.Length; k++)
                                            {
                                                if (groupMask[k] == 1)
                                                {
                                                    int fixture = k;
                                                    if (j >= groupSize)
                                                        fixture = k % dialog.lstRead.Items.Count;

                                                    素材文件[1024 + fixture * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #region Delay使用时进行调用

                    else
                    {
                        if (dialog.Style.SelectedIndex == 0)   //单步跳跃
                        {
                            for (int i = 0; i < groupSize; i++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            // Each group addresses its own fixture block starting at group *
                            // groupSize, so groups run the same pattern in parallel.
                            for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                            {
                                // Each group repeats the same steps over its own block of
                                // fixtures.
                                for (int step = 0; step < groupSize; step++)
                                {
                                    for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                    {
                                        //在一个组的时间内的步数设置
                                        for (int i = step; i < step + delay; i++)
                                        {
                                            // For groupSize 4 and delay 2, the steps light {0,1},
                                            // {1,2}, {2,3} and {3,0}. The wrap subtracts groupSize
                                            // once.
                                            int fixture = i;
                                            if (i >= groupSize) fixture = i - groupSize;
                                            // (group × groupSize + fixture) × 16 selects the
                                            // fixture slot, and step × 16 × 64 selects the step's
                                            // 1024-byte block.
                                            素材文件[1024 + (group * groupSize + fixture) * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                        }
                                    }
                                }
                            }
                            总步数.Text = groupSize.ToString();
                        }
                        if (dialog.Style.SelectedIndex == 1)  //逐步亮
                        {
                            // n is the one extra step row listed and counted after the build-up
                            // steps. The fill below writes nothing into it, so it keeps the base
                            // values if it lies within the first groupSize steps, and the wiped
                            // zeros otherwise.
                            int n = 1;
                            // Build-up with delay: groupSize / delay steps are generated, rounded
                            // up so that the fixtures left over light in a last step, plus one
                            // extra row. For example, 9 fixtures with delay 2 gives 5 + 1 = 6 rows.
                            for (int i = 0; i < (groupSize + delay - 1) / delay + n; i++)
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                            {
                                for (int step = 0; step < (groupSize + delay - 1) / delay; step++)
                                {
                                    for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                    {
                                        // Each step lights the first (step + 1) * delay fixtures of the
                                        // group. The i < groupSize check keeps the last step
                                        // inside the group.
                                        for (int i = 0; i < (step + 1) * delay; i++)
                                        {
                                            // For groupSize 9 and delay 2, step 4 asks for 10
                                            // fixtures and this test stops at 9.
                                            if (i < groupSize)
                                                素材文件[1024 + (group * groupSize + i) * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                        }
                                    }
                                }
                            }
                            总步数.Text = ((groupSize + delay - 1) / delay + n).ToString();
                        }
                        if (dialog.Style.SelectedIndex == 2)    //快捷回退
                        {
                            // Only groupSize / delay rows are listed, but the fill below writes
                            // groupSize steps.
                            for (int i = 0; i < groupSize / delay; i++) //一个用的步数 i  动脑子想想
                            {
                                string number = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(number);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }
                            for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                            {
                                // Step s writes fixtures 0 to (s + 1) × delay − 1 of the group,
                                // counted from the group's first slot.
                                for (int step = 0; step < groupSize; step++)
                                {
                                    for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                    {
                                        for (int i = 0; i < (step + 1) * delay; i++)
                                        {
                                            素材文件[1024 + (group * groupSize + i) * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                        }
                                    }
                                }
                            }

                            // 总步数 is set to the listed row count before back_Click runs. As in the
                            // free branch, one more row is added afterwards and the count is
                            // raised by one.
                            总步数.Text = (groupSize / delay).ToString();

                            back.Checked = true;     //打开快捷勾选是，表示用回退算法
                            back_Click(sender, e);
                            back.Checked = false;

                            string lastNumber = (ListStep.Items.Count + 1).ToString();
                            ListViewItem lastItem = this.ListStep.Items.Add(lastNumber);
                            lastItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");


                            总步数.Text = (int.Parse(总步数.Text) + 1).ToString();
                        }
                        if (dialog.Style.SelectedIndex == 3)   //窗帘样式
                        {

                            if (delay == 1)     //delay为1时，走回常规逐步亮算法
                            {
                                // With delay 1 this is the plain chase: step s lights fixture s of
                                // each group only.
                                for (int i = 0; i < groupSize; i++)
                                {
                                    string number = (this.ListStep.Items.Count + 1).ToString();
                                    ListViewItem item = this.ListStep.Items.Add(number);
                                    item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                                }

                                for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                                {
                                    for (int step = 0; step < groupSize; step++)
                                    {
                                        for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                        {
                                            //在一个组的时间内的步数设置
                                            for (int i = step; i < step + delay; i++)
                                            {
                                                int fixture = i;
                                                if (i >= groupSize) fixture = i - groupSize;
                                                素材文件[1024 + (group * groupSize + fixture) * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                            }
                                        }
                                    }
                                }

                                总步数.Text = groupSize.ToString();
                            }
                            else       //delay不为1时，走窗帘算法
                            {
                                int rowCount = 0;    //遍历
                                int pos = 0;
                                int half = 0;
                                List<int> starts = new List<int>();    //确定第几行
                                List<int> hang = new List<int>();    //确定第几行是什么
                                // cols is at least 2 here, because delay 1 took the branch above.
                                // The formulas below take a modulus and a quotient by cols − 1.
                                int cols = delay;
                                //hang
                                int start = 0;
                                int length = 0;
                                // Builds one entry per step: starts is the 1-based first fixture
                                // and hang is the run length. Odd rows shrink from the far side
                                // and even rows grow. For example, delay 3 gives (1,1), (1,2),
                                // (1,3), (2,2) and so on, until the start reaches the end of the
                                // group.
                                while (start + length < groupSize || start < groupSize)
                                {
                                    // pos is the position inside a half-cycle of delay - 1 steps.
                                    // The parity of half selects the growing or the shrinking half.
                                    pos = rowCount % (cols - 1);
                                    half = rowCount / (cols - 1);
                                    // In an even half, start stays at half / 2 × (cols − 1) + 1.
                                    // In an odd half, start moves right by pos.
                                    start = (half - half % 2) / 2 * (cols - 1) + 1 + pos * (half % 2);
                                    // In an even half the run grows from 1 to cols − 1. In an odd
                                    // half it shrinks from cols to 2. With cols 3 the lengths
                                    // cycle 1, 2, 3, 2.
                                    length = (pos + 1) * (1 - half % 2) + (cols - pos) * (half % 2);

                                    starts.Add(start);
                                    hang.Add(length);

                                    // The loop test runs after each row is stored. The last row
                                    // kept is the first whose start is no longer below groupSize.
                                    rowCount = rowCount + 1;
                                }

                                //填充步数
                                for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)
                                {
                                    for (int k = 0; k < rowCount; k++)
                                    {
                                        for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                        {
                                            // Lights fixtures starts[k] - 1 up to starts[k] - 2 +
                                            // hang[k] of group in step k.
                                            for (int j = starts[k] - 1; j < starts[k] - 1 + hang[k]; j++)   //步数一直在跳，网控卡填充了前几行
                                            {
                                                素材文件[1024 + (group * groupSize + j) * 16 + k * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                                            }
                                        }
                                    }
                                }

                                // The list rows are added after the fill, one per stored row, and
                                // 总步数 takes the same rowCount.
                                for (int step = 0; step < rowCount; step++)
                                {
                                    string number = (ListStep.Items.Count + 1).ToString();
                                    ListViewItem item = this.ListStep.Items.Add(number);
                                    item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                                }
                                总步数.Text = rowCount.ToString();
                            }
                        }
                        if (dialog.Style.SelectedIndex == 4)    // 金字塔
                        {
                            // Pyramid with delay treats each run of delay fixtures as one cell, so
                            // the pyramid is built over groupSize / delay cells. Each group still
                            // starts at group times the group's fixture count, kept in 组灯数.
                            int 组灯数 = groupSize;
                            // Integer division: groupSize 7 with delay 2 gives 3 cells, so fixture
                            // 6 of each group is left out of the pyramid.
                            groupSize = groupSize / delay;
                            // Same triangular count as the free pyramid, over cells: 3 cells give
                            // 6 steps.
                            int stepCount = groupSize * (groupSize + 1) / 2;   //中间的5，横线数
                            for (int i = 0; i < stepCount; i++)
                            {
                                string bb = (ListStep.Items.Count + 1).ToString();
                                ListViewItem item = this.ListStep.Items.Add(bb);
                                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            }

                            总步数.Text = (stepCount).ToString();

                            for (int group = 0; group < dialog.Group.SelectedIndex + 1; group++)     //u
                            {
                                // x and used are reset for every group, so each group gets the
                                // same pyramid over the same steps.
                                int x = 0, used = 0;    //x上次递归个数，每次加x，直到大于stepCount。used为记录的次数
                                for (int y = 0; y < groupSize; y++)   //y一共五次，
                                {
                                    for (int i = x; i < x + groupSize - y; i++)
                                    {
                                        for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                        {
                                            // Cell i − x covers fixtures (i − x) × delay up to (i
                                            // − x) × delay + delay − 1. For example, 6 fixtures
                                            // with delay 2 give 3 cells and 6 steps. Steps 0 to 2
                                            // light fixtures 0–1, 2–3 and 4–5, and fixtures 4–5
                                            // then stay lit in steps 3 to 5.
                                            for (int j = (i - x) * delay; j < (i - x) * delay + delay; j++)
                                            {
                                                素材文件[1024 + (group * 组灯数 + j) * 16 + i * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];
                                            }
                                        }
                                        used++;     //奇数
                                    }
                                    x = used;
                                    for (int i = x; i < stepCount; i++)
                                    {
                                        for (int ch = 0; ch < dialog.临时.Items.Count - FillStart; ch++)
                                        {
                                            // The parked cell of pass y is cell groupSize − y − 1.
                                            // Its delay fixtures are written into every step from
                                            // x to stepCount − 1.
                                            for (int j = (groupSize - y) * delay - delay; j < (groupSize - y) * delay; j++)
                                            {
                                                素材文件[1024 + (group * 组灯数 + j) * 16 + i * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //统一填充
                    for (int step = 0; step < int.Parse(总步数.Text); step++)
                    {
                        // Starting at ch = 1 leaves the first filled slot to the pattern. All other
                        // slots of every selected fixture get the channel values in every
                        // generated step.
                        for (int ch = 1; ch < dialog.临时.Items.Count - FillStart; ch++)
                        {
                            // Only the free and delay branches reach this pass; gradient mode
                            // skips it. The fixture range is 已选灯具列表's count rather than the
                            // dialog's list. 总步数 is re-parsed on every step, so the pass covers
                            // every step counted above, including the row added after back_Click.
                            for (int j = 0; j < 已选灯具列表.Items.Count; j++)
                            {
                                素材文件[1024 + j * 16 + step * 16 * 64 + FillStart + ch] = dialog.临时通道数组值[ch + FillStart];  //不包括通信部分    
                            }
                        }
                    }
                    #endregion Delay使用时进行调用

                }
                #endregion 滑步步数生成算法
            }

            // The handler is detached while the selection is reset to the first fixture, so the
            // change does not fire 已选灯具列表_SelectedIndexChanged. 已选灯具列表_Click is then called
            // directly instead.
            已选灯具列表.SelectedIndexChanged -= new System.EventHandler(this.已选灯具列表_SelectedIndexChanged);
            已选灯具列表.SelectedItems.Clear();
            if (已选灯具列表.Items.Count > 0)
                已选灯具列表.Items[0].Selected = true;
            已选灯具列表.SelectedIndexChanged += new System.EventHandler(this.已选灯具列表_SelectedIndexChanged);

            已选灯具列表_Click(sender, e);
            // Redraws the track bar, whose channel map may have been replaced at bytes 176 to 191
            // above.
            lTrackBar1.重绘();

            滑步生成 = false;
        }

        private void tabPage4_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows the panels for the motion chosen in comboBox3. Circle, line and figure-8 show a
        /// Draw模拟 preview with the speed and offset panels and untick 每步渐变; only line also shows
        /// 直线区. 扇形 shows the RGB and fan panels and hides speed and offset. Any other text is taken
        /// as a macro material name and loaded through 拉框加载宏素材.
        /// </summary>
        private void 运动状态()
        {
            if (comboBox3.Text != null && comboBox3.Text != "")
            {
                if (comboBox3.Text == "圆周运动")
                {
                    直线区.Visible = false;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = false;
                    扇形区.Visible = false;
                    速度区.Visible = true;
                    偏移区.Visible = true;
                    每步渐变.Checked = false;
                }
                else if (comboBox3.Text == "直线运动")
                {
                    直线区.Visible = true;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = false;
                    扇形区.Visible = false;
                    速度区.Visible = true;
                    偏移区.Visible = true;
                    每步渐变.Checked = false;
                }
                else if (comboBox3.Text == "8字运动")
                {
                    直线区.Visible = false;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = false;
                    扇形区.Visible = false;
                    速度区.Visible = true;
                    偏移区.Visible = true;
                    每步渐变.Checked = false;
                }
                else if (comboBox3.Text == "扇形")
                {
                    直线区.Visible = false;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = true;
                    扇形区.Visible = true;
                    速度区.Visible = false;
                    偏移区.Visible = false;
                    模拟区.BackgroundImage = null;
                }
                else
                {
                    模拟区.BackgroundImage = null;
                    红绿蓝区.Visible = true;
                    拉框加载宏素材(comboBox3.Text);
                    每步渐变.Checked = false;
                }

                if (comboBox3.Text != "")
                {
                    if (选中素材列表 == 1)
                    {
                        // The byte cast turns a SelectedIndex of −1, which happens when the text
                        // matches no item, into 255.
                        素材文件[46] = (byte)comboBox3.SelectedIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Every text change, typed or selected, re-runs the full panel switch and may rewrite byte
        /// 46.
        /// </summary>
        private void comboBox3_TextChanged(object sender, EventArgs e)
        {
            运动状态();
        }

        /// <summary>
        /// A lighter counterpart of 运动状态 for comboBox2. It switches only 直线区, the preview and 红绿蓝区,
        /// and never writes to 素材文件.
        /// </summary>
        private void comboBox2_TextChanged(object sender, EventArgs e)
        {
            if (comboBox2.Text != null && comboBox2.Text != "")
            {
                if (comboBox2.Text == "圆周运动")
                {
                    直线区.Visible = false;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = false;

                }
                else if (comboBox2.Text == "直线运动")
                {
                    直线区.Visible = true;

                    模拟区.BackgroundImage = Draw模拟();

                    红绿蓝区.Visible = false;
                }
                else
                {
                    模拟区.BackgroundImage = null;
                    红绿蓝区.Visible = true;

                    拉框加载宏素材(comboBox2.Text);
                }
            }
        }

        /// <summary>
        /// Accepts any drag over this list as a move, whatever data it carries.
        /// </summary>
        private void 动作层素材1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// 鼠标按住 records that a press began with a material selected. 动作层背景_DragDrop clears it after
        /// a drop.
        /// </summary>
        private void 动作层素材1_MouseDown(object sender, MouseEventArgs e)
        {
            if (动作层素材1.SelectedItems.Count > 0)
                鼠标按住 = true;
        }

        /// <summary>
        /// Sets Move on every drag movement, so the timeline stays a drop target even when
        /// DragEnter found no text data.
        /// </summary>
        private void 动作层背景_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Works only on a block in 滑步颜色. It reads the block's .SOS material, and when byte 45 is
        /// above 0 it adds a child Label in 动作颜色 at the block's left edge to mark those preset
        /// steps. Blocks in any other colour, including 录制颜色, get no marker.
        /// </summary>
        private void 显示预埋步数(System.Windows.Forms.Label block)
        {
            if (
                block.BackColor == 滑步颜色)
            {
                // The dialog is never shown; it only holds the path built on the next line.
                OpenFileDialog ofd = new OpenFileDialog();

                // The .SOS file is looked up by label text in the 素材 folder beside the project.
                // A missing file, or one too short to hold byte 45, shows no marker, and no empty
                // file is created.
                ofd.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + ".SOS";  //素材只要名称
                string clipFile = ofd.FileName;     //clipFile为素材.SOS
                if (!File.Exists(clipFile) || new FileInfo(clipFile).Length < 46) return;

                // The file is known to exist at this point, so OpenOrCreate only opens it, and
                // with read access only.
                using (FileStream fs = new FileStream(clipFile, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    byte[] data = new byte[fs.Length];
                    int bytesRead = fs.Read(data, 0, (int)fs.Length);
                    fs.Close();

                    int presetSteps = (int)data[45];
                    int delay = (int)data[37];
                    if (presetSteps > 0)
                    {
                        Label label = new Label();
                        // The marker width is presetSteps × dwell × 2 px × zoom, minus a 2 px border. On
                        // the effect layer 4 px per unit replaces the dwell factor.
                        label.Width = presetSteps * delay * 2 * 放大倍率 - 2;
                        if (block.Parent == 效果层背景)
                            label.Width = presetSteps * 4 * 放大倍率 - 2;
                        // Because the marker is a child of the block, it moves with the block and
                        // is absent from 动作层背景.Controls. The same-row search in 动作层背景_DragDrop
                        // therefore never sees it.
                        label.Parent = block;
                        label.Height = 动作刻度.Height - 3;
                        label.Left = 2;    //标签相对于背景位置，背景就是变蓝的那个张条
                        label.Top = 0;
                        label.BackColor = 动作颜色;
                        label.Visible = true;
                        label.Show(); //在窗体上显示出来
                    }
                }


            }
        }

        /// <summary>
        /// Creates a timeline block for the dropped material. The row comes from the cursor's Y,
        /// the colour from the selected tab and the dragged item, and the width from 加载素材长度. The
        /// left edge is then adjusted against the other blocks already in that row.
        /// </summary>
        private void 动作层背景_DragDrop(object sender, DragEventArgs e)
        {
            #region 设置标签属性
            System.Drawing.Point MousePoint = 动作层背景.PointToClient(Control.MousePosition);//光标位置 
            System.Windows.Forms.Label NewMBtn = new System.Windows.Forms.Label();

            NewMBtn.Parent = 动作层背景;
            动作层背景.Controls.Add(NewMBtn);
            NewMBtn.TextAlign = ContentAlignment.MiddleCenter;   //标签显示的字在标签正中间

            NewMBtn.Height = 动作刻度.Height - 3;   //标签高度
            NewMBtn.Left = MousePoint.X;      //标签左部坐标
            if (拖拽素材列表 == 1)
            {
                NewMBtn.BackColor = 动作颜色;
            }
            else if (拖拽素材列表 == 2)
            {
                NewMBtn.BackColor = 效果颜色;
            }
            else NewMBtn.BackColor = 滑步颜色;

            // Rows are 动作刻度.Height tall. With height 24, a drop at Y = 50 falls in row 2 with Top
            // 50. Every block in a row gets the same Top, which the same-row search below relies
            // on.
            int row = MousePoint.Y / 动作刻度.Height;
            NewMBtn.Top = row * 动作刻度.Height + 2;
            NewMBtn.Visible = true;
            NewMBtn.BorderStyle = BorderStyle.FixedSingle;

            // Without a ListViewItem in the drag data, the block keeps empty text and its tab
            // colour.
            object dragged = e.Data.GetData(typeof(System.Windows.Forms.ListViewItem));   //新建的东西名字就是素材名字
            if (dragged != null)
            {
                NewMBtn.Text = ((System.Windows.Forms.ListViewItem)dragged).SubItems[1].Text;
                if (((System.Windows.Forms.ListViewItem)dragged).ForeColor == Color.Blue)   //蓝色为录制文件
                {
                    NewMBtn.BackColor = 录制颜色;
                }
            }

            // This is called once the colour is final, so a block switched to 录制颜色 gets no marker.
            // The marker does not depend on the width set below.
            显示预埋步数(NewMBtn);

            int 素材长度 = 加载素材长度(NewMBtn.Text, 1);

            // The width is 2 px per unit of material length, times the zoom 放大倍率. yidongbiao
            // divides by the same factors to show the step count.
            NewMBtn.Width = 素材长度 * 2 * 放大倍率;

            #endregion 设置标签属性


            #region 标签左部坐标计算

            // New blocks share label27's mouse handlers.
            NewMBtn.MouseMove += new MouseEventHandler(label27_MouseMove);
            NewMBtn.MouseDown += new MouseEventHandler(label27_MouseDown);
            NewMBtn.MouseUp += new MouseEventHandler(label27_MouseUp);
            NewMBtn.MouseLeave += new EventHandler(label27_MouseLeave);
            NewMBtn.Show();    //标签显示


            List<Control> rowBlocks = new List<Control>();

            foreach (Control control in 动作层背景.Controls)      //找拉进来素材在动作层背景上的横坐标
            {
                if (control is Label && (control.Top == NewMBtn.Top) && control != NewMBtn)
                {                                           //新框的上等于原来哪个控件的上，则把这个控件加到表里面
                    rowBlocks.Add(control);            //rowBlocks为一个表，里面装着在这一行上的标签
                }
            }
            rowBlocks = rowBlocks.OrderBy(n => n.Left).ToList();   //把rowBlocks表的顺序换为按照左边排序(按时间排序)
            if (rowBlocks.Count == 0) NewMBtn.Left = MousePoint.X;    //拉进来的是这行上的第一个，坐标为鼠标坐标
            else if (rowBlocks.Count == 1)     //拉进来的是这行上第二个
            {
                // With one block at Left 100 and width 50 and a drop at X = 200, the overlap test
                // sends the block to 150. The check after the loop then moves it back to 200,
                // because the drop lies past the last block's end.
                if ((MousePoint.X + NewMBtn.Width) > rowBlocks[0].Left)
                    NewMBtn.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                else NewMBtn.Left = MousePoint.X;
            }
            else NewMBtn.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;   //拉进来的表大于两个之后，都靠到最后一个rowBlocks的右边

            // With two or more blocks, gaps are tried left to right and the first rule that fits
            // wins. The rules are: room before the first block when X is at least 75; room at the
            // drop point between blocks j and j + 1; or a gap wide enough whose right block starts
            // at or after X, which snaps to the end of block j. If none fits, the placement after
            // the last block stands.
            for (int j = 0; j < rowBlocks.Count - 1; j++)
            {
                if (MousePoint.X + NewMBtn.Width <= rowBlocks[0].Left)
                {
                    if (MousePoint.X >= 75)
                    {
                        NewMBtn.Left = MousePoint.X;
                        break;
                    }
                }
                if (MousePoint.X + NewMBtn.Width <= rowBlocks[j + 1].Left)
                {
                    if (MousePoint.X >= (rowBlocks[j].Left + rowBlocks[j].Width))
                    {
                        NewMBtn.Left = MousePoint.X;
                        break;
                    }
                }
                if ((rowBlocks[j].Left + rowBlocks[j].Width + NewMBtn.Width) <= rowBlocks[j + 1].Left)     //X和Y，开始左加宽
                {
                    if (MousePoint.X <= rowBlocks[j + 1].Left)
                    {
                        NewMBtn.Left = rowBlocks[j].Left + rowBlocks[j].Width;
                        break;
                    }
                }
            }
            // This runs last and overrides every rule above: a drop at or past the end of the
            // row's last block keeps the exact drop X.
            if (rowBlocks.Count != 0)    //拉入的素材行不为空
            {
                if (MousePoint.X >= (rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width))
                {
                    NewMBtn.Left = MousePoint.X;
                }
            }

            // Ends the press started in a material list's MouseDown handler.
            鼠标按住 = false;

            #endregion 标签左部坐标计算
        }


        /// <summary>
        /// Shows yidong with the sender's control name. The sender must be a CheckBox, or the cast
        /// throws. The position is the cursor's screen point minus the form's Location.
        /// </summary>
        private void dengjuyidongbiao(object sender, MouseEventArgs e)
        {
            yidong.Text = ((CheckBox)sender).Name.ToString();
            yidong.Visible = true;

            Point pos = new Point(0, 0);
            pos.X = System.Windows.Forms.Control.MousePosition.X - Location.X;
            pos.Y = System.Windows.Forms.Control.MousePosition.Y - Location.Y;
            yidong.Location = pos;
        }

        /// <summary>
        /// Shows yidong by the cursor with the block's name and its length in steps. On 动作层背景 the
        /// step count comes from the block width and the dwell in its material file, whose
        /// extension is chosen by the block colour; 录制颜色 and any other colour get .SOR. A missing
        /// or short file returns before yidong is updated.
        /// </summary>
        private void yidongbiao(object sender, MouseEventArgs e)//光标在移动
        {
            if (((Label)sender).Parent == 动作层背景)    //动作层背景本机都有一个24宽度数列，如果待移动标签是在动作层背景上
            {
                string ext;
                if (((Label)sender).BackColor == 动作颜色)
                {
                    ext = ".SOM";
                }
                else if (((Label)sender).BackColor == 滑步颜色)
                {
                    ext = ".SOS";
                }
                else if (((Label)sender).BackColor == 效果颜色)
                {
                    ext = ".SOE";
                }
                else
                {
                    ext = ".SOR";
                }

                // dwell stays 1 only until the file is read; a missing file returns before it is
                // used.
                int dwell = 1;    //工程文件有一个遮挡时间窗能用

                OpenFileDialog ofd = new OpenFileDialog();

                ofd.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + ((Label)sender).Text + ext;  //素材只要名称
                byte[] data = new byte[1];
                string clipFile = ofd.FileName;     //clipFile为素材文件
                // A material that is missing or too short to hold byte 37 shows no read-out, and
                // no empty file is created.
                if (!File.Exists(clipFile) || new FileInfo(clipFile).Length < 38) return;
                using (FileStream fs = new FileStream(clipFile, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    data = new byte[fs.Length];
                    int bytesRead = fs.Read(data, 0, (int)fs.Length);
                    fs.Close();

                    // Byte 37 is the dwell per step in 100 ms units. It divides the width to get a
                    // step count. Looping materials (byte 36 > 1), and a dwell of 0, use 1.
                    dwell = data[37];                  //dwell为素材时间遮挡窗


                    if (data[36] > 1 || dwell == 0)      //判断一个素材是不是循环素材
                    {
                        dwell = 1;     //不足一秒，单位是100ms
                    }
                }

                // Each division truncates. Width 80, dwell 2 and zoom 2 give 80 / 2 / 2 / 2 = 10
                // steps. A looping material (dwell forced to 1) of the same width shows 20.
                int steps = ((Label)sender).Width / 2 / dwell / 放大倍率;

                yidong.Text = ((Label)sender).Text + " " + steps + "步";   //Label.Text="素材名称"；yidong.Text=素材名称+步数
            }
            else       //不在动作层背景上，不需要根据读取的素材文件长度更新标签长度。
            {
                // Off the action layer, 4 px per step is assumed: width 80 at zoom 2 shows 80 / 4
                // / 2 = 10 steps.
                int steps = ((Label)sender).Width / 4;
                yidong.Text = ((Label)sender).Text + " " + (steps / 放大倍率).ToString() + "步";
            }


            yidong.BackColor = System.Drawing.Color.White;
            Size textSize = TextRenderer.MeasureText(yidong.Text, ((Label)sender).Font);
            yidong.Visible = true;

            Point pos = new Point(0, 0);
            // Same placement as dengjuyidongbiao: the cursor's screen point minus the form's
            // Location.
            pos.X = System.Windows.Forms.Control.MousePosition.X - Location.X;
            pos.Y = System.Windows.Forms.Control.MousePosition.Y - Location.Y;
            yidong.Location = pos;
        }


        /// <summary>
        /// On entry, a move is allowed only when the data offers text; otherwise the effect is left
        /// as it is.
        /// </summary>
        private void 动作层背景_DragEnter(object sender, DragEventArgs e) //进入时候效果
        {
            if (e.Data.GetDataPresent(DataFormats.Text) == true)
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Maps the selected tab's caption to 拖拽素材列表 (1 action, 2 effect, 3 slide), which
        /// 动作层背景_DragDrop uses to colour new blocks. Any other caption leaves the previous value.
        /// 导入索引 runs on every tab change.
        /// </summary>
        private void 素材列表_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (素材列表.SelectedTab.Text == "效果素材")      //不管左右键，只要按下窗口就改变了
            {
                拖拽素材列表 = 2;
            }
            if (素材列表.SelectedTab.Text == "滑步跑马素材")      //不管左右键，只要按下窗口就改变了
            {
                拖拽素材列表 = 3;
            }
            if (素材列表.SelectedTab.Text == "动作素材")
            {
                拖拽素材列表 = 1;
            }
            导入索引();
        }

        private void 动作层素材1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void 动作层背景_Paint(object sender, PaintEventArgs e)
        {
        }

        private void 效果层素材1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void 素材列表_MouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Same rule as 动作层素材1_MouseDown, with a null test on SelectedItems first.
        /// </summary>
        private void 效果层素材1_MouseDown(object sender, MouseEventArgs e)
        {
            if (效果层素材1.SelectedItems == null)
            { }
            else if (效果层素材1.SelectedItems.Count > 0)
                鼠标按住 = true;
        }

        private void 效果层素材1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Same rule for the slide list: a press with items selected sets 鼠标按住.
        /// </summary>
        private void 滑步跑马素材1_MouseDown(object sender, MouseEventArgs e)
        {
            if (滑步跑马素材1.SelectedItems == null)
            { }
            else if (滑步跑马素材1.SelectedItems.Count > 0)
                鼠标按住 = true;
        }

        /// <summary>
        /// Accepts any drag over the slide list as a move.
        /// </summary>
        private void 滑步跑马素材1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }
    }
}
