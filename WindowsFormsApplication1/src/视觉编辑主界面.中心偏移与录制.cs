/*
 * Handles three areas of the editor form: per-fixture centre offsets, timeline zoom and block
 * copying, and DMX recordings kept as .SOR files. Centre offsets live in 中心偏移 as one fsize-byte
 * slice per configuration, and each X/Y edit rewrites one byte of the selected slice. For
 * recordings, 录制加 creates a file, selecting it loads the header into 录制素材文件 and the 512-byte steps
 * into 录制临时步数, and 开始录制 sends a start command. The 录制接收 timer then decodes frames from 串口录制 into
 * new steps, and button30_Click writes header and steps back. 录制列表.Tag holds the current
 * recording's index, and 录制素材修改保存 with 录制素材校验 drive the unsaved-changes prompt.
 */
using Microsoft.Win32;
using System;
using DemoControls;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Media;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Clamps the X offset to 1..255 and stores it for the first selected fixture. The
        /// fixture's channel comes from its list text, taken up to the '-' with spaces removed; the
        /// first character is the group letter and the remaining digits are the channel. Example:
        /// "B 10-..." gives "B10", group B and digits 10, so the channel is 10 + 512 = 522.
        /// </summary>
        private void 偏移X_TextChanged(Object sender, System.EventArgs e)
        {
            // An empty or non-numeric box is left as it is until it holds a number.
            int parsed;
            if (!Int32.TryParse(((TextBox)sender).Text, out parsed)) return;
            // Setting Text from inside TextChanged raises the event again; the new text is already
            // in range, so the nested call stores the value and this call then goes on with the
            // clamped text.
            if (Int32.Parse(((TextBox)sender).Text) > 255)
            {
                ((TextBox)sender).Text = 255.ToString();
            }
            if (Int32.Parse(((TextBox)sender).Text) < 1)
            {
                ((TextBox)sender).Text = 1.ToString();
            }
            // With no fixture selected there is no offset to store.
            if (已选灯具列表.SelectedItems.Count == 0) return;

            string address = 已选灯具列表.SelectedItems[0].Text;
            address = address.Replace(" ", "");
            // The group letter is read before the text is cut at '-' and stripped to digits;
            // groups B, C and D add 512, 1024 and 1536, and any other letter adds nothing.
            string group = address.Substring(0, 1);
            address = address.Substring(0, address.IndexOf('-'));
            // The pattern removes every non-digit, so only the digits of the prefix reach
            // Int32.Parse.
            address = Regex.Replace(address, "[^\\d]*", "");
            int channel = Int32.Parse(address);
            if (group == "B") channel += 512;
            if (group == "C") channel += 1024;
            if (group == "D") channel += 1536;
            //------------------------------------
            byte[] offsets = new byte[fsize];
            // The selected configuration's offsets occupy fsize bytes starting at SelectedIndex *
            // fsize. The slice is copied out, one byte is changed, and the slice is copied back,
            // leaving other configurations untouched.
            this.ByteCopy(offsets, 0, this.中心偏移, this.中心配置.SelectedIndex * fsize, fsize);
            // The X offset is the byte at the channel index itself; the Y handler writes the byte
            // after it.
            offsets[channel] = byte.Parse(this.偏移X.Text);
            this.ByteCopy(this.中心偏移, this.中心配置.SelectedIndex * fsize, offsets, 0, fsize);
        }

        /// <summary>
        /// Same clamping and channel lookup as the X handler, but the value goes to channel + 1, so
        /// each fixture's X and Y sit in adjacent bytes of the slice.
        /// </summary>
        private void 偏移Y_TextChanged(Object sender, System.EventArgs e)
        {
            int parsed;
            if (!Int32.TryParse(((TextBox)sender).Text, out parsed)) return;
            if (Int32.Parse(((TextBox)sender).Text) > 255)
            {
                ((TextBox)sender).Text = 255.ToString();
            }
            if (Int32.Parse(((TextBox)sender).Text) < 1)
            {
                ((TextBox)sender).Text = 1.ToString();
            }
            if (已选灯具列表.SelectedItems.Count == 0) return;

            string address = 已选灯具列表.SelectedItems[0].Text;
            address = address.Replace(" ", "");
            string group = address.Substring(0, 1);
            address = address.Substring(0, address.IndexOf('-'));
            address = Regex.Replace(address, "[^\\d]*", "");
            int channel = Int32.Parse(address);
            if (group == "B") channel += 512;
            if (group == "C") channel += 1024;
            if (group == "D") channel += 1536;
            //------------------------------------
            byte[] offsets = new byte[fsize];
            this.ByteCopy(offsets, 0, this.中心偏移, this.中心配置.SelectedIndex * fsize, fsize);
            offsets[channel + 1] = byte.Parse(this.偏移Y.Text);
            this.ByteCopy(this.中心偏移, this.中心配置.SelectedIndex * fsize, offsets, 0, fsize);
        }

        /// <summary>
        /// Configuration 0 disables both offset boxes and any other index enables them; either way
        /// the boxes are then reloaded for the new configuration.
        /// </summary>
        private void 中心配置_SelectedIndexChanged(Object sender, System.EventArgs e)
        {
            if (this.中心配置.SelectedIndex != 0)
            {
                this.偏移Y.Enabled = this.偏移X.Enabled = true;
            }
            else
            {
                this.偏移Y.Enabled = this.偏移X.Enabled = false;
            }
            加载中心偏移(); ;
        }


        private void comboBox5_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        private void Speed_TextChanged(Object sender, System.EventArgs e)
        {

        }
        #region 特殊功能
        /// <summary>
        /// Checking runs 生成偏移, sets flag byte 44 of 素材文件 to 1 and then calls
        /// toolStripButton11_Click; unchecking runs 回退偏移 and clears the flag.
        /// </summary>
        private void 偏移_Click(Object sender, System.EventArgs e)
        {
            if (this.偏移.Checked == true)
            {
                this.生成偏移();
                this.素材文件[44] = 1;
                this.toolStripButton11_Click(sender, e);
            }
            else
            {
                this.回退偏移(); ;
                this.素材文件[44] = 0;
            }

        }
        #endregion
        //
        #region 选色



        private void 选定圆心_MouseUp(object sender, MouseEventArgs e)
        {

        }

        private void 选定圆心_MouseDown(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Alternates on qizhong. The first click sets the press point to (120,120) and qizhong to
        /// 1, and the second sets the end point and returns qizhong to 0. The preview is redrawn
        /// after each click.
        /// </summary>
        private void 选定圆心_Click(object sender, EventArgs e)
        {
            this.播放.Enabled = false;
            this.button12.Enabled = true;
            if (this.qizhong == 0)
            {

                this.按下坐标 = new Point(120, 120);
                this.qizhong = 1;
            }
            else
            {
                this.终点坐标 = new Point(120, 120);
                this.qizhong = 0;

            }
            this.模拟区.BackgroundImage = Draw模拟(按下坐标, 终点坐标);
            if (已选灯具列表.Items.Count > 0)
            {
                // The list handlers are detached so that selecting item 0 from code does not run
                // the click and selection handlers; they are attached again afterwards.
                this.已选灯具列表.Click -= 已选灯具列表_Click;
                this.已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;
                this.已选灯具列表.SelectedItems.Clear();
                this.已选灯具列表.Items[0].Selected = true;
                if (this.选中素材列表 == 1 || this.选中素材列表 == 3)
                {
                    // For list mode 1 or 3, copies the first 16 bytes of each of 素材文件[32] steps
                    // into 临时步数 at a 16-byte stride. Steps sit every 1024 bytes after a 1024-byte
                    // header, so step 2 is read from 3072 and written at 32.
                    for (int i = 0; i < this.素材文件[32]; i++)
                    {
                        this.ByteCopy(this.临时步数, i * 16, this.素材文件, 1024 + i * 1024, 16);
                    }
                }
                this.已选灯具列表.Click += 已选灯具列表_Click;
                this.已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
            }
            // toolStripButton11_Click runs only after the second click, once both points are set.
            if (this.qizhong == 0)
                this.toolStripButton11_Click(sender, e);


        }

        //
        private void 坐标长度_TextChanged(object sender, System.EventArgs e)
        {
            // An empty box becomes "1", which raises TextChanged again with a number. Negative
            // values become 1, while 0 is kept.
            if (this.坐标长度.Text == "")
            {
                this.坐标长度.Text = 1.ToString();
            }
            int parsed;
            if (!Int32.TryParse(this.坐标长度.Text, out parsed)) return;
            if (Int32.Parse(this.坐标长度.Text) < 0)
            {
                this.坐标长度.Text = 1.ToString();
            }
        }



        /// <summary>
        /// Keeps the start coordinate between 0 and 坐标上限. An empty box is left as it is until it
        /// holds a number.
        /// </summary>
        private void 坐标起点_TextChanged(object sender, System.EventArgs e)
        {
            int parsed;
            if (!Int32.TryParse(this.坐标起点.Text, out parsed)) return;
            if (Int32.Parse(this.坐标起点.Text) < 0)
            {
                this.坐标起点.Text = 0.ToString();
            }
            if (Int32.Parse(this.坐标起点.Text) > 坐标上限)
            {
                this.坐标起点.Text = 坐标上限.ToString();
            }
        }
        #endregion
        #region 音频处理
        //
        private void button28_Click_1(object sender, EventArgs e)
        {
            // Zoom goes up by one and is capped at 5. 总工程[153] stores zoom minus 1, so zoom 3 is
            // saved as 2; the spectrum is redrawn at the new zoom.
            int zoom = this.放大倍率 + 1;
            if (zoom > 5)
            {
                zoom = 5;
            }
            this.效果倍率(zoom);
            this.总工程[153] = (byte)(this.放大倍率 - 1);
            this.重绘频谱();

        }
        /// <summary>
        /// Rescales every block on both timelines from the current zoom to zoom newZoom. Widths and the
        /// offset to the right of the preview column are divided by the old zoom and then
        /// multiplied by the new one. Example: width 120 at zoom 2 becomes 120/2*3 = 180 at zoom 3.
        /// </summary>
        private void 效果倍率(int newZoom)
        {
            List<Control> effectBlocks = new List<Control>();
            #region 效果层刻度线
            foreach (Control control in 效果层背景.Controls)
            {
                if (control is Label)
                {
                    effectBlocks.Add(control);
                }
            }
            // OrderBy is a stable sort, so sorting by Left and then by Top orders the blocks row
            // by row and keeps the left-to-right order within each row.
            effectBlocks = effectBlocks.OrderBy(o => o.Left).ToList();
            effectBlocks = effectBlocks.OrderBy(o => o.Top).ToList();
            foreach (Label block in effectBlocks)
            {
                // The division is integer division done before the multiplication, so any
                // remainder is lost. Width 121 at zoom 2 becomes 60 * 3 = 180 at zoom 3.
                block.Width = block.Width / this.放大倍率 * newZoom;
                block.Left = (block.Left - this.动作预览.Width) / this.放大倍率 * newZoom + this.动作预览.Width;
                foreach (Label child in block.Controls)
                {
                    // Child widths are scaled as if they were 2 pixels short of the parent's
                    // scale. Example: 118 at zoom 2 gives (120 / 2 * 3) - 2 = 178 at zoom 3.
                    child.Width = ((child.Width + 2) / this.放大倍率 * newZoom) - 2;
                }
            }
            #endregion
            List<Control> actionBlocks = new List<Control>();
            #region 动作层刻度线
            foreach (Control control in 动作层背景.Controls)
            {
                if (control is Label)
                {
                    actionBlocks.Add(control);
                }
            }
            actionBlocks = actionBlocks.OrderBy(o => o.Left).ToList();
            actionBlocks = actionBlocks.OrderBy(o => o.Top).ToList();
            foreach (Label block in actionBlocks)
            {
                // The action layer is rescaled with the same formulas as the effect layer, so
                // blocks on both layers stay aligned.
                block.Width = block.Width / this.放大倍率 * newZoom;
                block.Left = (block.Left - this.动作预览.Width) / this.放大倍率 * newZoom + this.动作预览.Width;
                foreach (Label child in block.Controls)
                {
                    child.Width = ((child.Width + 2) / this.放大倍率 * newZoom) - 2;
                }
            }
            #endregion
            // Both play-start lines are moved with the same formula as the blocks so they keep
            // their relative position on the timeline.
            播放起始线1.Left = (播放起始线1.Left - this.动作预览.Width) / this.放大倍率 * newZoom + this.动作预览.Width;
            播放起始线2.Left = (播放起始线2.Left - this.动作预览.Width) / this.放大倍率 * newZoom + this.动作预览.Width;
            int oldZoom = 放大倍率;
            // 放大倍率 is replaced only after every position has been rescaled, because each formula
            // above divides by the old value.
            this.放大倍率 = newZoom;
            this.倍率.Text = "当前缩放倍率:" + newZoom.ToString();
            this.效果刻度.BackgroundImage = this.Draw效果刻度();
            this.动作刻度.BackgroundImage = this.Draw刻度();

            // The layer width follows the redrawn ruler plus the preview column, capped at 32767.
            this.动作层背景.Width = Math.Min(动作刻度.Width + 动作预览.Width, 32767);
            this.效果播放最大值 = 76;
            this.动作播放最大值 = 76;
        }

        private void button29_Click(object sender, System.EventArgs e)
        {
            // Zoom goes down by one with a floor of 1, and is stored the same way as when zooming
            // in.
            int zoom = this.放大倍率 - 1;
            if (zoom < 1)
            {
                zoom = 1;
            }
            this.效果倍率(zoom);
            this.总工程[153] = (byte)(this.放大倍率 - 1);
            this.重绘频谱();
        }

        /// <summary>
        /// Creates a copy of the block on the same row and layer, with the same size, colour and
        /// mouse handlers. The copy goes into the first gap that fits, searching from the end of
        /// block. Otherwise it is placed after the last block on that row.
        /// </summary>
        private Label 复制素材(Label block)
        {
            List<Control> rowBlocks = new List<Control>();
            int csLeft = 0;
            Label original = new Label();
            original = block;
            this.label53.Text = original.Text;
            Label copy = new Label();
            // A block whose parent is 动作层背景 is copied onto the action layer with the action-block
            // mouse handlers; any other parent sends the copy to the effect layer.
            if (original.Parent == 动作层背景)
            {
                copy.Parent = this.动作层背景;
                this.动作层背景.Controls.Add(copy);
                copy.TextAlign = original.TextAlign;
                copy.Height = original.Height;
                // Left starts at csLeft (0) only as a placeholder until the placement rules below
                // choose the real position.
                copy.Left = csLeft;
                copy.BackColor = original.BackColor;
                copy.Top = original.Top;
                copy.Visible = true;
                copy.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                copy.Text = original.Text;
                copy.Width = original.Width;
                copy.MouseMove += new MouseEventHandler(label27_MouseMove);
                copy.MouseDown += new MouseEventHandler(label27_MouseDown);
                copy.MouseUp += new MouseEventHandler(label27_MouseUp);
                copy.MouseLeave += new EventHandler(label27_MouseLeave);
                copy.Show();
                rowBlocks.Clear();
                foreach (Control control in 动作层背景.Controls)
                {
                    // rowBlocks collects every other Label at the same Top, which includes block
                    // itself, sorted by Left.
                    if ((control is Label) && (control.Top == copy.Top) && (control != copy))
                    {
                        rowBlocks.Add(control);
                    }
                }
                rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                if (rowBlocks.Count == 0)
                {
                    copy.Left = block.Left + block.Width;
                }
                else if (rowBlocks.Count == 1)
                {
                    // With one other block on the row, the copy goes right after block if it ends
                    // before that block begins; otherwise it goes at that block's end.
                    if ((block.Left + block.Width + copy.Width) <= rowBlocks[0].Left)
                    {
                        copy.Left = block.Left + block.Width;
                    }
                    else
                    {
                        copy.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                    }
                }
                else
                {
                    // With two or more blocks, the default is the end of the rightmost block; the
                    // loop below may replace it with an earlier gap.
                    copy.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                }
                // The copy is placed right after block when block ends inside a gap wide enough for it.
                // Otherwise it goes into the first later gap that fits, which overrides the
                // end-of-row default.
                for (int i = 0; i < rowBlocks.Count - 1; i++)
                {

                    // Example: blocks at 0 (width 100) and 300 (width 100), copying the first with
                    // width 100. Block ends at 100, 100 + 100 <= 300 and 100 >= 100, so the copy
                    // lands at 100.
                    if ((block.Left + block.Width + copy.Width) <= rowBlocks[i + 1].Left && (block.Left + block.Width) >= (rowBlocks[i].Left + rowBlocks[i].Width))
                    {
                        copy.Left = block.Left + block.Width;
                        break;
                    }
                    else if (((rowBlocks[i].Left + rowBlocks[i].Width + copy.Width) <= rowBlocks[i + 1].Left) && (block.Left + block.Width) <= rowBlocks[i + 1].Left)
                    {
                        copy.Left = rowBlocks[i].Left + rowBlocks[i].Width;
                        break;
                    }
                }
            }
            else
            {

                // The effect-layer branch uses the same placement rules as the action layer, but
                // attaches the effect-block mouse handlers.
                copy.Parent = this.效果层背景;
                this.效果层背景.Controls.Add(copy);
                copy.TextAlign = original.TextAlign;
                copy.Height = original.Height;
                copy.Left = csLeft;
                copy.BackColor = original.BackColor;
                copy.Top = original.Top;
                copy.Visible = true;
                copy.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                copy.Text = original.Text;
                copy.Width = original.Width;
                copy.MouseMove += new MouseEventHandler(效果素材块_MouseMove);
                copy.MouseDown += new MouseEventHandler(效果素材块_MouseDown);
                copy.MouseUp += new MouseEventHandler(效果素材块_MouseUp);
                copy.MouseLeave += new EventHandler(效果素材块_MouseLeave);
                copy.Show();
                rowBlocks.Clear();
                foreach (Control control in this.效果层背景.Controls)
                {
                    if ((control is Label) && (control.Top == copy.Top) && (control != copy))
                    {
                        rowBlocks.Add(control);
                    }
                }
                rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                if (rowBlocks.Count == 0)
                {
                    copy.Left = block.Left + block.Width;
                }
                else if (rowBlocks.Count == 1)
                {
                    if ((block.Left + block.Width + copy.Width) <= rowBlocks[0].Left)
                    {
                        copy.Left = block.Left + block.Width;
                    }
                    else
                    {
                        copy.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                    }
                }
                else
                {
                    copy.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                }
                for (int i = 0; i < rowBlocks.Count - 1; i++)
                {

                    if ((block.Left + block.Width + copy.Width) <= rowBlocks[i + 1].Left && (block.Left + block.Width) >= (rowBlocks[i].Left + rowBlocks[i].Width))
                    {
                        copy.Left = block.Left + block.Width;
                        break;
                    }
                    else if (((rowBlocks[i].Left + rowBlocks[i].Width + copy.Width) <= rowBlocks[i + 1].Left) && (block.Left + block.Width) <= rowBlocks[i + 1].Left)
                    {
                        copy.Left = rowBlocks[i].Left + rowBlocks[i].Width;
                        break;
                    }
                }
            }
            return copy;
        }
        /// <summary>
        /// When more than one block is selected, each one is copied and the selection moves from
        /// each original to its copy; otherwise only the block in 素材删除.Tag is copied and the
        /// selection stays as it is.
        /// </summary>
        private void 复制ToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (素材选中表.Count > 1)
            {
                // The loop runs over a snapshot because its body removes from and adds to 素材选中表,
                // which would otherwise change during the enumeration.
                List<Control> selected = new List<Control>();
                foreach (Label block in 素材选中表)
                {
                    selected.Add(block);
                }
                foreach (Label block in selected)
                {
                    Label 复制素材2 = new Label();
                    复制素材2 = 复制素材(block);
                    素材取消选中(block);
                    素材选中表.Remove(block);
                    素材选中(复制素材2);
                    素材选中表.Add(复制素材2);
                }
                selected = null;
            }
            else
                复制素材((Label)素材删除.Tag);
        }

        /// <summary>
        /// Both channel pickers are hidden as soon as focus leaves the picker.
        /// </summary>
        private void 通道选择_Leave(object sender, EventArgs e)
        {
            通道选择.Visible = false;
            通道选择框.Visible = false;
        }
        #endregion
        #region 录制功能
        private void 录制窗口_Load(object sender, EventArgs e)
        {


        }

        private void 录制窗口_Scroll(object sender, ScrollEventArgs e)
        {
            Dmx可见区域();
        }
        /// <summary>
        /// AutoScrollPosition.X is zero or negative while scrolled, so negating it gives 录制DMX a
        /// positive offset. Scrolling 40 pixels right gives X = -40 and lef = 40.
        /// </summary>
        private void Dmx可见区域()
        {
            this.录制DMX.lef = (-1) * this.录制窗口.AutoScrollPosition.X;
        }

        private void 录制加_Click(object sender, EventArgs e)
        {
            // A new material is a 262144-byte file. Bytes 0..3 hold "SORR", byte 4 the material
            // count, and bytes 5 onward the name, cut to 26 bytes. The steps begin at offset 1024.
            byte[] material = new byte[262144];
            string magic = "SORR";
            byte[] magicBytes = Encoding.Default.GetBytes(magic);
            ByteCopy(material, 0, magicBytes, 0, 4);
            // The list number is the item count + 1, while the file number may be higher if files
            // with lower numbers already exist.
            string number = (录制列表.Items.Count + 1).ToString();
            // The name's number starts at the count + 1 and skips numbers whose file exists, so a
            // recording kept after deleting an earlier one is not overwritten.
            int fileNumber = 录制列表.Items.Count + 1;
            while (File.Exists(Path.GetDirectoryName(文件路径) + "\\素材\\录制素材" + fileNumber + ".SOR")) fileNumber++;
            string materialName = "录制素材" + fileNumber + ".SOR";
            // The displayed name is the file name without its ".SOR" extension.
            string name = materialName.Substring(0, materialName.Length - 4);
            byte[] nameBytes = Encoding.Default.GetBytes(name);
            int nameLength = nameBytes.Length;
            if (nameLength > 26)
            {
                nameLength = 26;
            }

            ByteCopy(material, 5, nameBytes, 0, nameLength);

            // The dialog is never shown; only its FileName is used, to hold the path.
            SaveFileDialog pathDialog = new SaveFileDialog();
            pathDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + materialName;
            // List entries and the file are created only when label27's text is longer than 3
            // characters.
            if (this.label27.Text.Length > 3)
            {
                ListViewItem recordingItem = 录制列表.Items.Add(number);
                recordingItem.SubItems.Add(name);
                recordingItem.SubItems.Add("1");
                ListViewItem actionItem = 动作层素材1.Items.Add(number);
                actionItem.SubItems.Add(name);
                actionItem.SubItems.Add("1");
                actionItem.ForeColor = Color.Blue;
                this.素材总表.Items.Add(materialName);
                // New recordings default to interval 1 (100 ms) in byte 37 and to all channels,
                // stored as 512 in bytes 34..35.
                material[37] = 1;
                this.ByteCopy(material, 34, 512, 2);
                material[4] = (byte)素材总表.Items.Count;
                // FileMode.Create replaces any existing file at that path.
                FileStream myfs = new FileStream(pathDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                myfs.Write(material, 0, material.Length);
                myfs.Close();
                录制列表.SelectedItems.Clear();
                // Selecting the new item raises 录制列表_SelectedIndexChanged, which loads the file
                // that was just written.
                录制列表.Items[录制列表.Items.Count - 1].Selected = true;
                录制列表.Items[录制列表.Items.Count - 1].EnsureVisible();
            }

        }

        /// <summary>
        /// Removes the selected recording from both lists by name and deletes its .SOR file if it
        /// exists. It was the current recording, so none is current until another is selected.
        /// </summary>
        private void 录制减_Click(object sender, EventArgs e)
        {
            if (录制列表.SelectedItems.Count > 0)
            {
                // The path is built before the item is removed, because it is read from the
                // selected item.
                string path = Path.GetDirectoryName(文件路径) + "\\素材\\" + 录制列表.SelectedItems[0].SubItems[1].Text + ".SOR";
                foreach (ListViewItem item in 动作层素材1.Items)
                {
                    if (item.SubItems[1].Text == 录制列表.SelectedItems[0].SubItems[1].Text)
                    {
                        动作层素材1.Items.Remove(item);
                    }
                }
                录制列表.Items.Remove(录制列表.SelectedItems[0]);
                录制列表.Tag = null;
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        private void 录制列表_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any capture in progress stops when the selection changes.
            录制接收.Enabled = false;
            if (录制列表.SelectedItems.Count > 0)
            {
                // While the modified flag is set, the current steps are written into 录制素材文件 and
                // its byte sum is compared with the sum taken at load. A difference prompts to
                // save, and Yes saves through button30_Click.
                if (this.录制素材修改保存)
                {
                    // The buffer grows to the 1024-byte header plus 512 bytes per step when the
                    // steps no longer fit.
                    if (this.录制步数.Items.Count * 512 > this.录制素材文件.Length - 1024)
                    {
                        Array.Resize(ref this.录制素材文件, 1024 + this.录制步数.Items.Count * 512);
                    }
                    ByteCopy(录制素材文件, 1024, 录制临时步数, 0, 录制步数.Items.Count * 512);
                    int sum = 0;
                    foreach (byte value in 录制素材文件)
                    {
                        sum += value;
                    }

                    if (sum != 录制素材校验 && this.录制素材修改保存 == true)
                    {
                        DialogResult result = MessageBox.Show("尚有修改未保存,确认保存?", "保存", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        {
                            button30_Click(sender, e);
                        }
                    }
                }

                // The flag is set on every selection, so the next switch always compares sums;
                // saving clears it again.
                录制素材修改保存 = true;
                string materialName = 录制列表.SelectedItems[0].SubItems[1].Text + ".SOR";
                OpenFileDialog pathDialog = new OpenFileDialog();
                pathDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + materialName;
                // Tag becomes the index that capture, save and step-count updates use as the
                // current recording.
                录制列表.Tag = (录制列表.SelectedItems[0].Index);
                byte[] fileBytes = new byte[1];
                string path = pathDialog.FileName;
                // OpenOrCreate makes an empty file if none exists. An empty file returns early and
                // leaves the previous buffers in place.
                using (FileStream reader = new FileStream(path, FileMode.OpenOrCreate,
                    FileAccess.Read))
                {
                    fileBytes = new Byte[reader.Length];
                    //读取文件数据到字节数组内
                    Int32 iLen = reader.Read(fileBytes, 0, (int)reader.Length);
                    reader.Close();
                    if (fileBytes.Length == 0)
                    {
                        return;
                    }

                    this.录制素材文件 = new byte[fileBytes.Length];

                    ByteCopy(录制素材文件, 0, fileBytes, 0, fileBytes.Length);
                    // The checksum is the plain int sum of every byte in the file.
                    this.录制素材校验 = 0;
                    foreach (byte value in 录制素材文件)
                    {
                        this.录制素材校验 += value;
                    }
                    int channelCount = 0;
                    int firstChannel = 0;
                    // Bytes 34..35 hold the channel count, where 512 means all channels. Otherwise
                    // 48..49 holds the first channel, with the group's 512 × (0..3) added. The UI
                    // shows the group and the channel 1-based within it: start 9 (or 521 in group
                    // B) with count 4 shows Qadd 10 and Zadd 13.
                    channelCount = ByteCopy(channelCount, 录制素材文件, 34, 2);
                    if (channelCount != 512)
                    {
                        channelCount = ByteCopy(channelCount, 录制素材文件, 34, 2);
                        firstChannel = ByteCopy(firstChannel, 录制素材文件, 48, 2);
                        this.范围录制.Checked = true;
                        // The group index is firstChannel / 512, so a first channel of 521 selects
                        // index 1.
                        this.录制分组.SelectedIndex = firstChannel / 512;
                        this.Qadd.Text = (firstChannel % 512 + 1).ToString();
                        this.Zadd.Text = (firstChannel % 512 + channelCount).ToString();
                    }
                    else
                    {
                        this.全通道.Checked = true;
                    }
                    this.录制步数.Items.Clear();
                    // Byte 37 is the step interval in units of 100 ms, so 5 shows as "停留500ms" on
                    // every step.
                    this.录制时间间隔.Text = fileBytes[37].ToString();

                    // The step buffer holds 6144000 bytes, which is 12000 steps of 512 bytes.
                    this.录制临时步数 = new byte[6144000];
                    int stepCount = 0;

                    // The step count is read from bytes 32..33, and that many 512-byte steps are
                    // copied from offset 1024.
                    stepCount = this.ByteCopy(stepCount, fileBytes, 32, 2);
                    this.ByteCopy(录制临时步数, 0, fileBytes, 1024, 512 * stepCount);
                    录制列表.SelectedItems[0].SubItems[2].Text = stepCount.ToString();
                    this.lTrackBar1.重绘();
                    for (int i = 0; i < stepCount; i++)
                    {
                        string number = (this.录制步数.Items.Count + 1).ToString();
                        ListViewItem item = this.录制步数.Items.Add(number);
                        item.SubItems.Add("停留" + (fileBytes[37] * 100).ToString() + "ms");
                    }
                    if (this.录制步数.Items.Count > 0)
                        this.录制步数.Items[0].Selected = true;
                }
            }
        }

        private void 开始录制_Click(object sender, EventArgs e)
        {
            // Decoding restarts at the start of 串口录制.
            录制计数 = 0;
            // 录制列表.Tag is the index of the current recording, which the decoded steps go to.
            if (录制列表.Items.Count > 0 && 录制列表.Tag != null)
            {
                SendDate.Enabled = false;
                发送录制();
            }
        }
        /// <summary>
        /// Builds a 6-byte start command: 0xF5, 0xBB, the interval, the step limit in two bytes,
        /// and a checksum that is the low byte of the sum of bytes 2..4. Interval 10 gives a limit
        /// of 3600 / 10 = 360 steps.
        /// </summary>
        public void 发送录制()
        {
            int maxSteps = 0;
            byte[] command = new byte[6];
            //命令数据准备：
            command[0] = 0xf5;
            command[1] = 0xbb;
            command[2] = 录制素材文件[37];
            maxSteps = 3600 / command[2];
            ByteCopy(command, 3, maxSteps, 2);
            command[5] = 0x00;
            int sum = 0;
            for (int i = 2; i < 5; i++)
            {
                sum += command[i];
            }
            command[5] = (byte)(sum & 0XFF);
            录制步数.Items.Clear();
            byte[] blank = new byte[512];
            // The first 512 bytes of received_buf are zeroed before the command is sent.
            ByteCopy(received_buf, 0, blank, 0, 512);
            串口发送(command);
            录制素材文件[20] = 0;
            // The receive count and the capture buffer are reset before the timer starts, so
            // decoding starts from an empty stream.
            串口接收数 = 0;
            串口录制 = new byte[0];
            port.DiscardOutBuffer();
            // From here on, each 录制接收 tick runs 计算录制.
            录制接收.Enabled = true;
        }
        /// <summary>
        /// Decodes at most one frame per call. A frame is 515 bytes: 0xF8, a type byte, 512 channel
        /// values, and the low byte of those values' sum. limit is how many whole frames the buffer
        /// could hold: 1030 bytes gives 1031 / 515 = 2.
        /// </summary>
        private void 计算录制()
        {
            int limit = (串口录制.Length + 1) / (512 + 3);
            if (录制步数.Items.Count < limit)
            {
                if (录制步数.Items.Count * 512 > 录制临时步数.Length)
                {
                    Array.Resize(ref 录制临时步数, 录制步数.Items.Count * 512);
                }
                int i = 录制步数.Items.Count;//记录已经录制的步数
                byte[] frame = new byte[512 + 3];
                // A frame is read only when 录制计数 still leaves room for 515 bytes.
                if (录制计数 < (串口录制.Length + 1 - (512 + 3)))
                {

                    if (串口录制[录制计数] == 0xf8)
                    {
                        this.ByteCopy(frame, 0, 串口录制, 录制计数, 515);
                        // Type 0x00 is a data frame and type 0xBB ends the recording; any other
                        // type skips one byte.
                        if (frame[1] == 0x00)
                        {
                            int sum = 0;
                            for (int j = 0; j < 512; j++)
                            {
                                sum += frame[j + 2];
                            }
                            if (frame[514] == (byte)(sum & 0XFF))
                            {
                                // Byte 32 takes only the low byte of limit as the step count.
                                录制素材文件[32] = (byte)limit;
                                this.ByteCopy(录制临时步数, i * 512, frame, 2, 512);
                                string number = (this.录制步数.Items.Count + 1).ToString();
                                ListViewItem item = this.录制步数.Items.Add(number);
                                item.SubItems.Add("停留" + (100 * 录制素材文件[37]).ToString() + "ms");
                                // A valid frame moves the read position past all 515 bytes; a bad
                                // checksum moves it by one byte so the search can resync.
                                录制计数 = 录制计数 + 3 + 512;
                            }
                            else
                            {
                                录制计数++;
                            }
                        }
                        else if (frame[1] == 0xBB)
                        {
                            // The end frame stops the receive timer, resets the read position and
                            // re-enables SendDate.
                            this.录制接收.Enabled = false;
                            录制计数 = 0;
                            SendDate.Enabled = true;
                        }
                        else
                        {
                            录制计数++;
                        }

                    }
                    else
                    {
                        // On a byte other than 0xF8, the read position scans ahead up to 515 bytes
                        // until it reaches the next 0xF8 or gets near the end of the buffer.
                        for (int n = 0; n < 512 + 3; n++)
                        {
                            录制计数++;
                            if (录制计数 > 串口录制.Length - 512 - 4 || 串口录制[录制计数] == 0xf8)
                            {
                                break;
                            }
                        }

                    }


                }

                // The current recording's step count in the list follows the number of steps
                // decoded so far.
                录制列表.Items[int.Parse(录制列表.Tag.ToString())].SubItems[2].Text = 录制步数.Items.Count.ToString();
            }

        }

        private void 录制接收_Tick(object sender, EventArgs e)
        {
            计算录制();
        }


        //
        private void 录制步数_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shows the selected step's 512 values in 录制DMX and in DMX512, then redraws.
            if (this.录制步数.SelectedItems.Count > 0)
            {
                this.ByteCopy(this.录制DMX.DMX, 0, 录制临时步数, 录制步数.SelectedItems[0].Index * 512, 512);
                this.ByteCopy(DMX512, 0, this.录制DMX.DMX, 0, 512);
                录制DMX.重绘();
            }
        }

        private void button30_Click(object sender, EventArgs e)
        {
            if (录制列表.Tag == null) return;
            // Until the interval and, in range mode, the start and end boxes hold numbers, nothing
            // is saved and the file stays as it was.
            byte 间隔;
            int 起始, 结束;
            if (!byte.TryParse(录制时间间隔.Text, out 间隔) || !全通道.Checked && (!int.TryParse(Qadd.Text, out 起始) || !int.TryParse(Zadd.Text, out 结束))) return;
            string path = 录制列表.Items[int.Parse(录制列表.Tag.ToString())].SubItems[1].Text + ".SOR";
            path = Path.GetDirectoryName(文件路径) + "\\素材\\" + path;
            // The file is resized to exactly the 1024-byte header plus 512 bytes per step, so any
            // steps beyond the list are dropped.
            Array.Resize(ref 录制素材文件, 1024 + 录制步数.Items.Count * 512);
            ByteCopy(录制素材文件, 1024, 录制临时步数, 0, 录制步数.Items.Count * 512);
            // Only the first 动作层素材1 entry with the same name gets the new step count.
            foreach (ListViewItem item in 动作层素材1.Items)
            {
                if (录制列表.Items[int.Parse(录制列表.Tag.ToString())].SubItems[1].Text == item.SubItems[1].Text)
                {
                    item.SubItems[2].Text = 录制步数.Items.Count.ToString();
                    break;
                }
            }
            SaveFileDialog pathDialog = new SaveFileDialog();
            pathDialog.FileName = path;
            byte[] nameBuffer = new byte[pathDialog.FileName.Length];
            // FileMode.Create truncates the existing .SOR file before the buffer is written.
            FileStream fs = new FileStream(pathDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            录制素材文件[37] = byte.Parse(this.录制时间间隔.Text);
            // Group letters B, C and D map to 1, 2 and 3; any other text maps to 0.
            int group = 0;
            if (this.录制分组.Text == "B")
            {
                group = 1;
            }
            if (this.录制分组.Text == "C")
            {
                group = 2;
            }
            if (this.录制分组.Text == "D")
            {
                group = 3;
            }
            录制列表.Items[int.Parse(录制列表.Tag.ToString())].SubItems[2].Text = 录制步数.Items.Count.ToString();
            if (this.全通道.Checked == true)
            {
                // In all-channel mode, 512 is stored at 34 and the group index at 48.
                ByteCopy(录制素材文件, 34, 512, 2);
                ByteCopy(录制素材文件, 48, group, 2);
            }
            else
            {
                // In range mode the count is Zadd - Qadd + 1, and each channel is stored from
                // offset 48 in two bytes, 0-based plus group * 512. Group B with Qadd 10 and Zadd
                // 13 stores 4 channels, 521..524, at offsets 48, 50, 52 and 54.
                int channelCount = Int32.Parse(this.Zadd.Text) - Int32.Parse(this.Qadd.Text);
                ByteCopy(录制素材文件, 34, channelCount + 1, 2);
                channelCount++;
                int firstChannel = Int32.Parse(this.Qadd.Text) - 1;
                for (int i = 0; i < channelCount; i++)
                {
                    ByteCopy(录制素材文件, 48 + i * 2, firstChannel + i + group * 512, 2);
                }
            }
            ByteCopy(录制素材文件, 32, 录制步数.Items.Count, 2);


            fs.Write(录制素材文件, 0, 录制素材文件.Length);
            fs.Close();
            // Clearing the flag means the next selection change skips the unsaved-changes check.
            this.录制素材修改保存 = false;
        }

        /// <summary>
        /// Stops receiving; the steps decoded so far stay in the step buffer.
        /// </summary>
        private void button31_Click(object sender, EventArgs e)
        {
            录制接收.Enabled = false;
            SendDate.Enabled = true;
        }

        private void 录制列表_MouseUp(object sender, MouseEventArgs e)
        {
            if (录制列表.SelectedItems.Count > 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    // A right click stores the selected recording's name in the menu's Tag before
                    // showing the menu at the cursor.
                    this.contextMenuStrip2.Tag = 录制列表.SelectedItems[0].SubItems[1].Text;
                    contextMenuStrip2.Show(录制列表, e.Location);

                }
            }
        }

        private void 录制DMX_LValueChanged(object sender, LEventArgs e)
        {
        }

        /// <summary>
        /// Each tick moves the selection to the next step, wrapping from the last step to the
        /// first, and the selection handler shows that step. The timer stops once nothing is
        /// selected.
        /// </summary>
        private void 录制预览_Tick(object sender, EventArgs e)
        {
            if (录制步数.SelectedItems.Count == 0)
            {
                录制预览.Enabled = false;
                return;
            }
            int step = 录制步数.SelectedItems[0].Index;
            if (step == 录制步数.Items.Count - 1)
            {
                step = -1;
            }
            录制步数.SelectedItems.Clear();
            录制步数.Items[step + 1].Selected = true;
            录制步数.Items[step + 1].EnsureVisible();
        }

        /// <summary>
        /// Selects the first step and toggles the preview timer on or off.
        /// </summary>
        private void button32_Click(object sender, EventArgs e)
        {
            if (录制步数.Items.Count > 0)
            {

                录制步数.SelectedItems.Clear();
                录制步数.Items[0].Selected = true;
                if (录制预览.Enabled == false)
                {
                    录制预览.Enabled = true;
                }
                else
                {
                    录制预览.Enabled = false;
                }
            }
        }

        private void button32_Leave(object sender, EventArgs e)
        {
        }

        private void 录制步数_Leave(object sender, EventArgs e)
        {
            // Preview stops when the step list loses focus.
            录制预览.Enabled = false;
        }

        /// <summary>
        /// Stores the interval in byte 37, sets the preview period to interval × 100 ms, and shows
        /// the step limit 3600 / interval; interval 5 gives 720.
        /// </summary>
        private void 录制时间间隔_SelectedIndexChanged(object sender, EventArgs e)
        {
            录制素材文件[37] = byte.Parse(this.录制时间间隔.Text);
            录制预览.Interval = 录制素材文件[37] * 100;
            this.label63.Text = "录制最大步数:" + (3600 / 录制素材文件[37]).ToString();
        }

        /// <summary>
        /// Same toggle as button32: select the first step and start or stop the preview.
        /// </summary>
        private void toolStripButton13_Click(object sender, EventArgs e)
        {
            if (录制步数.Items.Count > 0)
            {
                录制步数.SelectedItems.Clear();
                录制步数.Items[0].Selected = true;
                if (录制预览.Enabled == false)
                {
                    录制预览.Enabled = true;
                }
                else
                {
                    录制预览.Enabled = false;
                }
            }

        }

        private void toolStripButton14_Click(object sender, EventArgs e)
        {
            录制预览.Enabled = false;
        }

        /// <summary>
        /// Deletes the selected step by copying the data from the next step onward down one
        /// 512-byte slot, then removing its list item. The item now at the same index, formerly the
        /// next step, is selected if one exists.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            if (this.录制步数.SelectedItems.Count > 0)
            {
                int index = this.录制步数.SelectedItems[0].Index;
                int limit = this.录制步数.Items.Count;
                int last = limit - index + 1;
                byte[] tail = new byte[512 * last];
                ByteCopy(tail, 0, 录制临时步数, (index + 1) * 512, tail.Length);
                ByteCopy(录制临时步数, index * 512, tail, 0, tail.Length);
                this.录制步数.SelectedItems[0].Remove();

                if (index < this.录制步数.Items.Count)
                {
                    this.录制步数.Items[index].Selected = true;
                }
            }
        }

        #endregion
        #region 调光功能

        /// <summary>
        /// Leaving the grid moves the current cell to row 0, column 0 and runs the cell-click
        /// handler for the selected cell.
        /// </summary>
        private void 调光通道1_Leave(object sender, EventArgs e)
        {
            this.调光通道1.CurrentCell = this.调光通道1.Rows[0].Cells[0];
            this.调光通道1_CellClick(调光通道1, new DataGridViewCellEventArgs(调光通道1.SelectedCells[0].ColumnIndex, 调光通道1.SelectedCells[0].RowIndex));
        }

        private void 调光通道1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }
        private void 调光通道2_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Same reset for the second grid: the current cell returns to row 0, column 0 and its
        /// cell-click handler runs.
        /// </summary>
        private void 调光通道2_Leave(object sender, EventArgs e)
        {
            this.调光通道2.CurrentCell = this.调光通道2.Rows[0].Cells[0];
            this.调光通道2_CellClick(调光通道1, new DataGridViewCellEventArgs(调光通道2.SelectedCells[0].ColumnIndex, 调光通道2.SelectedCells[0].RowIndex));
        }
        #endregion
    }
}
