/*
 * Handles scene selection, the relay and dimmer panel, and the dragging and resizing of timeline
 * blocks in the main editor form. Per-scene relay states and the two dimmer values live in 场景参数
 * columns 6 to 17, with the selection flag in column 0. They are packed into the shared byte array
 * 总工程 at offset 256 before every send and go out as one framed block through port, while effect
 * settings live in 32-byte records from 0x5020. Choosing a scene by checkbox or by name label
 * leads into 场景0_CheckedChanged, which updates the flags, relay circles, sliders and effect combos
 * and then sends. The block handlers share 鼠标按住, 缩放边框 and 按下坐标, which 动作素材块_MouseDown sets and
 * both MouseMove handlers read, so a press must come before a drag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Unpacks the relay block of 总工程 into the scene tables. Scene i owns the 24 bytes from 256
        /// + 24 * i: the first 12 go to 场景参数[i, 6..17] and the next 12 to 场景调光参数[i, 0..11]. Scene
        /// 2, for instance, reads bytes 304–315 and 316–327.
        /// </summary>
        private void 读取继电器数据()
        {
            int i = 0;
            int j = 0;
            for (i = 0; i < 24; i++)
            {
                for (j = 0; j < 12; j++)
                {
                    场景参数[i, j + 6] = 总工程[256 + 24 * i + j];
                }
                for (j = 0; j < 12; j++)
                {
                    场景调光参数[i, j] = 总工程[256 + 24 * i + j + 12];
                }
                // 场景参数[i, 0] is the selection flag that 场景0_CheckedChanged maintains, so the
                // dimmer update runs only for scenes already flagged when this is called.
                if (场景参数[i, 0] == 1)
                {
                    调光value_chage(i);
                }
            }
        }
        /// <summary>
        /// Reads a different layout with a 16-byte stride from offset 512, taking 13 bytes per
        /// scene into 场景参数[i, 6..18]. That is one column more than 读取继电器数据 and fills no dimmer
        /// table; scene 1 reads bytes 528–540.
        /// </summary>
        private void 读取5_0继电器数据()
        {
            int i = 0;
            for (i = 0; i < 24; i++)
            {
                for (int j = 0; j < 13; j++)
                {
                    场景参数[i, j + 6] = 总工程[512 + 16 * i + j];
                }
            }
        }
        /// <summary>
        /// Inverse of 读取继电器数据: it writes the same two 12-byte halves back at 256 + 24 * i. The
        /// (byte) casts keep only the low 8 bits, so a table value of 300 would be stored as 44.
        /// </summary>
        private void 保存继电器数据()
        {
            int i;
            int j;
            for (i = 0; i < 24; i++)
            {
                for (j = 0; j < 12; j++)
                {
                    总工程[256 + 24 * i + j] = (byte)场景参数[i, j + 6];

                }
                for (j = 0; j < 12; j++)
                {
                    总工程[256 + 24 * i + j + 12] = (byte)场景调光参数[i, j];

                }
            }
        }
        /// <summary>
        /// Builds and writes one 771-byte frame: 0xEA, the selected scene index, 768 bytes of 总工程
        /// from offset 256, then a checksum. The payload is the 576-byte relay block for all 24
        /// scenes followed by the 192 bytes after it.
        /// </summary>
        private void 发送继电器数据()
        {
            SendDate.Enabled = false;
            // The tables are packed into 总工程 first, so the frame carries the values edited since
            // the last send.
            保存继电器数据();
            byte[] sendbyte = new byte[771];
            sendbyte[0] = 0xea;
            sendbyte[1] = (byte)选中场景;
            ByteCopy(sendbyte, 2, 总工程, 256, 768);
            int sum = 0;
            // The checksum covers bytes 1 through 769, which are the scene index and the payload
            // but not the 0xEA header. If they add up to 0x1F3, byte 770 is 0xF3.
            for (int i = 0; i < 769; i++)
            {
                sum += sendbyte[i + 1];
            }
            sendbyte[770] = (byte)(sum & 0xff);
            port.WritePort(sendbyte, 0, 771);
        }
        /// <summary>
        /// Marks each scene label that has effect content. For each scene it sums effect selection
        /// bytes 18, 21 and 24–28 of the record at 0x5020 + 32 * i, the same bytes 场景读取效果 loads
        /// into the combo boxes, and colours 固定名[i] red when any of them is nonzero.
        /// </summary>
        private void 场景有内容字变红()
        {
            int i;
            Byte[] record = new Byte[32];
            for (i = 0; i < 24; i++)
            {
                ByteCopy(record, 0, 总工程, 0x5020 + i * 32, 32);
                场景是否有数据[i] = record[18] + record[21] + record[24] + record[25] + record[26] + record[27] + record[28];
                if (场景是否有数据[i] > 0)
                {
                    固定名[i].ForeColor = Color.Red;
                }
                else
                {
                    固定名[i].ForeColor = SystemColors.ButtonShadow;
                }
            }
        }
        /// <summary>
        /// Handles a change of scene selection. It snapshots the previously selected scene's relay
        /// states, rebuilds the column 0 flags from the checkboxes and repaints only the relay
        /// circles that differ. It then loads the new scene's dimmers and effects and sends the
        /// frame.
        /// </summary>
        private void 场景0_CheckedChanged(object sender, EventArgs e)
        {
            int i;
            int j;
            int gridWidth = this.继电器.Width - this.label5.Width - 50;
            int gridHeight = this.继电器.Height;
            // 选中场景 still names the previous scene at this point, so 选中继电器 holds its states for the
            // comparison below.
            for (i = 0; i < 11; i++)
            {
                选中继电器[i] = 场景参数[选中场景, i + 6];
            }
            场景有内容字变红();
            // 选中场景 becomes the last checked box. When none is checked it keeps its old value,
            // while every flag becomes 0.
            for (i = 0;i<24;i++)
            {
                if (场景[i].Checked)
                {
                    this.场景参数[i, 0] = 1;
                    this.选中场景 = i;
                }
                else
                {
                    this.场景参数[i, 0] = 0;
                }
                if (this.场景参数[i, 0] == 1)
                {
                    this.调光value_chage(this.选中场景);
                    this.场景[i].BackColor = Color.DodgerBlue;
                    this.固定名[i].BackColor = Color.DodgerBlue;
                }
                else
                {
                    this.场景[i].BackColor = Color.Gainsboro;
                    this.固定名[i].BackColor = Color.Gainsboro;
                }
            }
            // A relay is invalidated only when its state differs between the old and the new
            // scene, so switching between scenes with identical relays repaints nothing. For the
            // first 8 relays the square is a quarter column wide and starts 3/8 into the column;
            // with gridWidth 520 a column is 40 px, the square 10 px and its offset 15 px.
            for (j = 0; j < 8; j++)
            {
                // The invalidated rectangles lie in the gridWidth / 13 columns 继电器_Paint draws.
                Rectangle cell = new Rectangle(this.label5.Width + j * gridWidth / 13 + 3 * gridWidth / 104, gridHeight / 8, gridWidth / 52, gridWidth / 52);
                if (this.选中继电器[j] != this.场景参数[this.选中场景, j + 6])
                {
                    this.继电器.Invalidate(cell);
                }
            }
            // Relays 8 and 9 have larger circles, so their square is the middle third of the
            // column; with gridWidth 520 the offset and the size are both 13 px.
            for (j = 8; j < 10; j++)
            {
                Rectangle cell = new Rectangle(this.label5.Width + j * gridWidth / 13 + gridWidth / 39, gridHeight / 8, gridWidth / 39, gridWidth / 39);
                if (this.选中继电器[j] != this.场景参数[this.选中场景, j + 6])
                {
                    this.继电器.Invalidate(cell);
                }
            }
            // The snapshot is refreshed after the comparison so that it matches the new scene for
            // the next change.
            for (j = 0; j < 10; j++)
            {
                this.选中继电器[j] = this.场景参数[this.选中场景, j + 6];
            }
            // Columns 16 and 17 are relay bytes 10 and 11 of the scene, which are the values the
            // two dimmer sliders edit.
            this.调光1.Value = this.场景参数[this.选中场景, 16];
            this.调光2.Value = this.场景参数[this.选中场景, 17];
            this.场景读取效果(this.选中场景);
            this.发送继电器数据();
        }
        /// <summary>
        /// Copies the scene's 32-byte effect record out of 总工程 and sets the effect controls from
        /// it. Byte 15 is the hardware flag, byte 16 the speed stored as index plus one (a stored 5
        /// selects index 4), byte 17 the loop mode, and bytes 18, 21 and 24–28 the effect
        /// selections. Each index must lie within its combo box's items, because setting
        /// SelectedIndex out of range throws. The zero-speed substitution changes only the local
        /// copy, not 总工程.
        /// </summary>
        private void 场景读取效果(int scene)
        {
            Byte[] record = new Byte[32];
            ByteCopy(record, 0, 总工程, 0x5020 + scene * 32, 32);
            if (record[15] == 1) 硬件加速.Checked = true;
            else 硬件加速.Checked = false;
            if (record[16] == 0) record[16] = 12;//做一个未知场景的兼容
            速度.SelectedIndex = record[16] - 1;
            循环模式.SelectedIndex = record[17];
            非音频效果选择.SelectedIndex = record[18];
            高音效果选择.SelectedIndex = record[21];
            低频效果选择1.SelectedIndex = record[24];
            低频效果选择2.SelectedIndex = record[25];
            低频效果选择3.SelectedIndex = record[26];
            低频效果选择4.SelectedIndex = record[27];
            低频效果选择5.SelectedIndex = record[28];

        }
        /// <summary>
        /// Writes the effect controls back into the scene's slot, mirroring 场景读取效果, and refreshes
        /// that scene's red marking the same way 场景有内容字变红 does. The record starts zeroed, so every
        /// byte not set here is zero in the 32 bytes copied back.
        /// </summary>
        private void 效果保存到场景(int scene)
        {
            Byte[] record = new Byte[32];
            if (硬件加速.Checked == true) record[15] = 1;
            else record[15] = 0;
            // Speed is stored as index plus one, so index 4 becomes 5; this is the inverse of the
            // read in 场景读取效果.
            record[16] = (Byte)(速度.SelectedIndex + 1);
            record[17] = (Byte)循环模式.SelectedIndex;
            record[18] = (Byte)非音频效果选择.SelectedIndex;
            record[21] = (Byte)高音效果选择.SelectedIndex;
            record[24] = (Byte)低频效果选择1.SelectedIndex;
            record[25] = (Byte)低频效果选择2.SelectedIndex;
            record[26] = (Byte)低频效果选择3.SelectedIndex;
            record[27] = (Byte)低频效果选择4.SelectedIndex;
            record[28] = (Byte)低频效果选择5.SelectedIndex;
            // The slot starts at 0x5020 + 32 * scene, so scene 3 covers bytes 0x5080 to 0x509F.
            ByteCopy(总工程, 0x5020 + scene * 32, record, 0, 32);
            this.场景是否有数据[scene] = record[18] + record[21] + record[24] + record[25] + record[26] + record[27] + record[28];
            if (this.场景是否有数据[scene] > 0)
            {
                固定名[scene].ForeColor = Color.Red;
            }
            else
            {
                固定名[scene].ForeColor = SystemColors.ButtonShadow;
            }
        }
        //ai效果保存
        private void AI效果保存到场景()
        {
            string[] ai效果 = { "明亮", "浪漫" };
        }
        /// <summary>
        /// Makes the clicked checkbox the only selected scene. Every flag and box is cleared first
        /// and then the sender's state is flipped; if the sender is one of 场景, the loop has just
        /// cleared it, so the flip checks it. The selection logic then runs directly through
        /// 场景0_CheckedChanged.
        /// </summary>
        private void 场景0_Click(object sender, EventArgs e)
        {

            int i;

            for (i = 0; i < 24; i++)
            {
                this.场景参数[i, 0] = 0;
                this.场景[i].Checked = false;
            }
            if (((CheckBox)sender).Checked)
            {
                ((CheckBox)sender).Checked = false;
            }
            else
            {
                ((CheckBox)sender).Checked = true;
            }
            this.场景0_CheckedChanged(sender, e);
        }
        /// <summary>
        /// Selects a scene from its name label. The label's Tag must hold the scene index as text,
        /// for example "5" for 场景[5], since int.Parse throws on anything else. The clearing loop
        /// leaves that box unchecked, so the toggle checks it.
        /// </summary>
        private void 固定0_Click(object sender, EventArgs e)
        {
            int i;

            for (i = 0; i < 24; i++)
            {
                this.场景参数[i, 0] = 0;
                this.场景[i].Checked = false;
            }
            if (this.场景[int.Parse(((Label)sender).Tag.ToString())].Checked)
            {
                this.场景[int.Parse(((Label)sender).Tag.ToString())].Checked = false;
            }
            else
            {
                this.场景[int.Parse(((Label)sender).Tag.ToString())].Checked = true;

            }

            // 场景0_CheckedChanged already ends by calling 发送继电器数据, so each click here sends the
            // frame twice.
            this.场景0_CheckedChanged(sender, e);
            this.发送继电器数据();
        }

        /// <summary>
        /// Draws the relay panel as 13 equal columns of gridWidth / 13 after label5. The first 8
        /// columns hold small circles and columns 8 and 9 larger ones, each red when the selected
        /// scene has that relay on and black otherwise, with its name from 继电器名 below; columns 10
        /// to 12 stay empty.
        /// </summary>
        private void 继电器_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics;
            graphics = e.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;           
            Pen p; 
            p = new Pen(Color.Black, 1);
            Brush blackBrush; 
            blackBrush = new SolidBrush(Color.Black);
            Brush redBrush; 
            redBrush = new SolidBrush(Color.Red);
            Brush brush; 
            brush = blackBrush;
            graphics = this.继电器.CreateGraphics();
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            StringFormat strFormat;
            strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;
            int gridWidth;
            // The 50 px subtracted here must match the same formula in 场景0_CheckedChanged and
            // 继电器_MouseDown, or clicks and invalidated rectangles stop lining up with the drawn
            // columns.
            gridWidth = this.继电器.Width - this.label5.Width - 50;
            // colWidth is truncated before it is multiplied; with gridWidth 570 it is 43, so relay
            // 9's circle column starts 387 px after label5.
            int colWidth = gridWidth / 13;
            int height = this.继电器.Height;
            // Fourteen lines give the 13 column boundaries, from label5's right edge to
            // label5.Width + gridWidth.
            for (int i = 0; i < 14; i++)
            {
                graphics.DrawLine(p, label5.Width + i * gridWidth / 13, 0, label5.Width + i * gridWidth / 13, height);
            }
            for (int i = 0; i < 8; i++)
            {
                Rectangle labelRect = new Rectangle(label5.Width + i * colWidth + colWidth * 3 / 8, height / 2, colWidth / 4, colWidth / 4);
                if (场景参数[选中场景, 6 + i] == 1)
                {
                    brush = redBrush;
                }
                else
                {
                    brush = blackBrush;
                }
                // The circle is height / 4 across, centred on the column's middle and starting
                // height / 8 from the top. Its name sits in a quarter-column square in the lower
                // half.
                graphics.FillEllipse(brush, label5.Width + i * colWidth + colWidth / 2 - height / 8, height / 8, height / 4, height / 4);
                graphics.DrawString(继电器名[i], new Font("黑体", 10, FontStyle.Bold), blackBrush, labelRect, strFormat);
            }
            for (int i = 8; i < 10; i++)
            {
                Rectangle labelRect = new Rectangle(label5.Width + i * colWidth + colWidth / 6, height / 2, colWidth * 2 / 3, colWidth / 3);
                if (场景参数[选中场景, 6 + i] == 1)
                {
                    brush = redBrush;
                }
                else
                {
                    brush = blackBrush;
                }
                // Relays 8 and 9 get a circle height / 3 across and a wider name box, two thirds
                // of the column wide and starting a sixth of the way in.
                graphics.FillEllipse(brush, label5.Width + i * colWidth + colWidth / 2 - height / 6, height / 8, height / 3, height / 3);
                graphics.DrawString(继电器名[i], new Font("黑体", 10, FontStyle.Bold), blackBrush, labelRect, strFormat);
            }
        }

        /// <summary>
        /// Toggles the relay column under the cursor for the first scene flagged in column 0.
        /// Columns are those 继电器_Paint draws, gridWidth / 13 wide, of which the first 10 hold relays;
        /// a click exactly on a boundary hits none of them.
        /// </summary>
        private void 继电器_MouseDown(object sender, MouseEventArgs e)
        {
            int gridWidth;
            gridWidth = 继电器.Width - label5.Width - 50;
            int i;
            // Only the first flagged scene is edited. If no scene is flagged nothing toggles, but
            // the frame is still sent at the end.
            for (i = 0; i < 24; i++)
            {
                if (场景参数[i, 0] == 1)
                {
                    int j;
                    // Column j maps to 场景参数[i, j + 6]. With label5.Width 80 and gridWidth 520, a
                    // click at X 130 lies in column 1 (120 to 160) and flips relay 1.
                    for (j = 0; j < 10; j++)
                    {
                        if (e.X > label5.Width + j * gridWidth / 13 && e.X < label5.Width + (j + 1) * gridWidth / 13)
                        {
                            if (场景参数[i, j + 6] == 1)
                            {
                                场景参数[i, j + 6] = 0;
                            }
                            else
                            {
                                场景参数[i, j + 6] = 1;
                            }
                            Rectangle cell;
                            // The repainted area is the top half of the column with 10 px trimmed
                            // from each side.
                            cell = new Rectangle(label5.Width + j * gridWidth / 13 + 10, 0, gridWidth / 13 - 20, 继电器.Height / 2);
                            继电器.Invalidate(cell);                           
                            break;
                        }

                    }                    
                    // This break stops after the first flagged scene, so at most one scene changes
                    // per click.
                    break;
                }
            }
            发送继电器数据();
        }
        /// <summary>
        /// Stores the slider value in column 16, which becomes byte 256 + 24 * scene + 10 once
        /// packed. It sends at once, so each scroll step produces a frame.
        /// </summary>
        private void 调光1_Scroll(object sender, EventArgs e)
        {
            场景参数[选中场景, 16] = 调光1.Value;
            调光1值.Text = 调光1.Value.ToString();
            发送继电器数据();
        }

        /// <summary>
        /// Same as 调光1_Scroll, but for column 17, which is relay byte 11.
        /// </summary>
        private void 调光2_Scroll(object sender, EventArgs e)
        {
            场景参数[选中场景, 17] = 调光2.Value;
            调光2值.Text = 调光2.Value.ToString();
            发送继电器数据();
        }

        private void 动作刻度_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        private void 动作层_Scroll(object sender, ScrollEventArgs e)
        {
            this.动作背景线1.Left = 动作背景线1.Left + 动作层2.AutoScrollPosition.X;
        }
        /// <summary>
        /// Keeps the music area and the action ruler in step with 动作层2. AutoScrollPosition reads
        /// back negative offsets but is set with positive ones, so after scrolling 120 px right, X
        /// reads -120, 音乐区 is given 120 and 动作刻度 moves to Left -120.
        /// </summary>
        private void 动作层2_Scroll(object sender, ScrollEventArgs e)
        {
            Point pos ;
            pos = 动作层2.AutoScrollPosition;
            pos.X = -pos.X;
            音乐区.AutoScrollPosition = pos;
            动作刻度.Left = 动作层2.AutoScrollPosition.X;

        }
        /// <summary>
        /// The effect ruler is moved by the negative scroll X so that it slides left with the
        /// scrolled content.
        /// </summary>
        private void 效果层2_Scroll(object sender, ScrollEventArgs e)
        {
            效果刻度.Left = 效果层2.AutoScrollPosition.X;

        }
        /// <summary>
        /// Drives hover and drag for an action block. The cursor becomes a resize arrow within 5 px
        /// of either edge. While the button is held, the mode chosen by 动作素材块_MouseDown is applied:
        /// 3 moves the block, 2 drags its right edge and 1 drags its left edge.
        /// </summary>
        private void 动作素材块_MouseMove(object sender, MouseEventArgs e)
        {
            yidongbiao(sender, e);
            Point offset;
            offset = new Point();
            Point mouse;
            mouse = new Point();
            // Mouse coordinates are taken relative to 动作层背景 so they can be compared with the
            // block's Location.
            mouse = 动作层背景.PointToClient(Control.MousePosition);
            offset.X = mouse.X - ((Label)sender).Location.X;
            offset.Y = mouse.Y - ((Label)sender).Location.Y;
            // For a 60 px wide block, the edge zones are offsets 0 to 5 and 55 to 60, at any Y
            // inside the block.
            if ((((offset.X >= 0 && offset.X <= 5) || (offset.X >= ((Label)sender).Width - 5 && offset.X <= ((Label)sender).Width))) && (offset.Y >= 0 && offset.Y <= ((Label)sender).Height))
            {
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }
            if (鼠标按住)
            {
                // Moving: 按下坐标.X holds the press point inside the block, and the result is
                // truncated to a multiple of 4. A mouse X of 203 with a press point of 10 gives
                // 193, which is stored as 192.
                if (缩放边框 == 3)
                {
                    ((Label)sender).Left = (mouse.X - 按下坐标.X) / 4 * 4;
                }
                // Right edge: the width follows the mouse with a floor of 12 px, and Left is
                // unchanged.
                if (缩放边框 == 2)
                {
                    ((Label)sender).Width = mouse.X - ((Label)sender).Left;
                    if (((Label)sender).Width < 12)
                    {
                        ((Label)sender).Width = 12;
                    }
                }
                // Left edge: Tag holds the right edge as an int stored at MouseDown. The left edge
                // follows the mouse but stops 12 px short of Tag, and the width is recomputed so
                // the right edge stays fixed; with Tag 300 and the mouse at 295, Left is 288 and
                // Width 12.
                if (缩放边框 == 1)
                {
                    ((Label)sender).Left = mouse.X;
                    if (((Label)sender).Left > (int)((Label)sender).Tag - 12)
                    {
                        ((Label)sender).Left = (int)((Label)sender).Tag - 12;
                    }
                    ((Label)sender).Width = (int)((Label)sender).Tag - ((Label)sender).Left;
                }
            }
        }
        private void 动作素材块_MouseLeave(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Starts a press on an action block. It records that the button is held and stores the
        /// block's right edge in Tag for left-edge resizing. It then picks mode 1 for the left 5
        /// px, 2 for the right 5 px, or 3 for anywhere else.
        /// </summary>
        private void 动作素材块_MouseDown(object sender, MouseEventArgs e)
        {
            缩放边框 = 0;
            鼠标按住 = true;
            按下坐标 = 动作层背景.PointToClient(Control.MousePosition);
            Point offset;
            offset = new Point();
            ((Label)sender).Tag = ((Label)sender).Left + ((Label)sender).Width;
            offset.X = 按下坐标.X - ((Label)sender).Location.X;
            offset.Y = 按下坐标.Y - ((Label)sender).Location.Y;
            if ((((offset.X >= 0 && offset.X <= 5) || (offset.X >= ((Label)sender).Width - 5) && offset.X <= ((Label)sender).Width)) && ((offset.Y >= 0 && offset.Y <= ((Label)sender).Height)))
            {
                if (offset.X >= 0 && offset.X <= 5) 缩放边框 = 1;
                // This test runs after the left one, so on a block 10 px wide or narrower, where
                // both zones overlap, a press in the overlap picks the right edge. For example,
                // width 8 and offset 4 give mode 2.
                if (offset.X >= ((Label)sender).Width - 5 && offset.X <= ((Label)sender).Width) 缩放边框 = 2;
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.Default;
                缩放边框 = 3;
            }
            // 按下坐标 is first used in background coordinates for the zone test. Then its X is
            // replaced by e.X, the press point inside the block, which the move code subtracts;
            // its Y stays in background coordinates.
            按下坐标.X = e.X;
        }
        /// <summary>
        /// Ends any drag and hides six line controls; none of them are shown again here.
        /// </summary>
        private void 动作素材块_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;
            动作线1.Visible = false;
            动作背景线1.Visible = false;
            音乐线1.Visible = false;
            音乐线2.Visible = false;
            动作线2.Visible = false;
            动作背景线2.Visible = false;

        }
        
        /// <summary>
        /// Moves and resizes effect blocks with snapping and collision rules. Horizontal positions
        /// snap to multiples of step counted from x = 75, rows snap to multiples of 动作刻度.Height
        /// plus 2 and are capped at row 29, and a block may not overlap another Label in its target
        /// row. 缩放边框 selects moving (3, alone or as the whole selection in 素材选中表), right-edge
        /// resize (2) or left-edge resize (1). Afterwards 效果线1 and 效果线2 follow the block's edges.
        /// </summary>
        private void 效果素材块_MouseMove(object sender, MouseEventArgs e)
        {
            // step is 4 px times the zoom factor. With 放大倍率 2 it is 8, and x = 150 snaps to (150 -
            // 75) / 8 * 8 + 75 = 147.
            int step = 4*放大倍率;
            yidongbiao(sender, e);
            Point offset;
            offset = new Point();
            Point mouse;
            mouse = new Point();
            mouse = 效果层背景.PointToClient(Control.MousePosition);
            offset.X = mouse.X - ((Label)sender).Location.X;
            offset.Y = mouse.Y - ((Label)sender).Location.Y;
            if ((((offset.X >= 0 && offset.X <= 5) || (offset.X >= ((Label)sender).Width - 5 && offset.X <= ((Label)sender).Width))) && (offset.Y >= 0 && offset.Y <= ((Label)sender).Height))
            {
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }
            int[] span = new int[3];
            if (鼠标按住)
            {
                // 背景素材 holds every Label on the effect layer, the sender included, and rowBlocks
                // holds those on the sender's current row. Blocks are told apart by Text, so any
                // block with the same Text as the sender is treated as the sender.
                List<Control> rowBlocks;
                rowBlocks = new List<Control>();
                List<Control> 背景素材;
                背景素材 = new List<Control>();
                foreach (Control control in 效果层背景.Controls)
                {
                    if (control is Label)
                    {
                        背景素材.Add(control);
                        if (control.Top == ((Label)sender).Top) rowBlocks.Add(control);
                    }
                }
                bool canMove, blocked;
                canMove = true;
                blocked = false;
                int moveX, moveY;
                moveX = 0;
                moveY = 0;
                span[0] = ((Label)sender).Left;
                span[1] = ((Label)sender).Top;
                span[2] = ((Label)sender).Left + ((Label)sender).Width;
                // The candidate left edge is the mouse X less 按下坐标.X and one more pixel. The row
                // comes from the mouse row; with 动作刻度.Height 30 and mouse Y 95, the top becomes 3
                // * 30 + 2 = 92.
                span[0] = mouse.X - 按下坐标.X - 1;
                span[1] = mouse.Y / this.动作刻度.Height * this.动作刻度.Height + 2;
                span[2] = span[0] + ((Label)sender).Width;
                // The left edge is clamped to 动作预览's width before snapping, and the right edge
                // span[2] is rebuilt from it.
                if (span[0] < 动作预览.Width) span[0] = 动作预览.Width;
                span[2] = span[0] + ((Label)sender).Width;
                span[0] = (span[0] - 75) / step * step + 75;
                span[2] = (span[2] - 75) / step * step + 75;
                if (缩放边框 == 3)
                {
                    // When several blocks are selected, one shared offset (moveX, moveY) is
                    // validated for each of them and then applied to all, so the group moves
                    // together or not at all.
                    if (素材选中表.Count > 1)
                    {
                        // The group offset is measured on the sender, so the selection moves by
                        // however far the dragged block moves.
                        moveX = span[0] - ((Label)sender).Left;
                        moveY = span[1] - ((Label)sender).Top;
                        foreach (Label 移动素材 in 素材选中表)
                        {
                            // Selected blocks are removed from 背景素材 so that members of the group
                            // never collide with each other.
                            背景素材.Remove(移动素材);
                        }
                        // The stops at the left edge and the last or first row are found first,
                        // so each block is checked at the offset the group moves by.
                        foreach (Label 选中素材 in 素材选中表)
                        {
                            if ((选中素材.Left + moveX - 75) / step * step + 75 < 动作预览.Width) moveX = 动作预览.Width - 选中素材.Left;
                            if ((选中素材.Top + moveY) / this.动作刻度.Height > 29) moveY = this.动作刻度.Height * 29 + 2 - 选中素材.Top;
                            if (选中素材.Top + moveY < 0) moveY = 2 - 选中素材.Top;
                        }
                        foreach (Label 选中素材 in 素材选中表)
                        {
                            span[0] = 选中素材.Left + moveX;

                            span[0] = (span[0] - 75) / step * step + 75;
                            span[1] = 选中素材.Top + moveY;
                            span[2] = span[0] + 选中素材.Width;
                            span[0] = (span[0] - 75) / step * step + 75;
                            // A block stopped at the left edge or the last or first row sets the
                            // offset the group moves by, and is still checked like the others.
                            if (span[0] < 动作预览.Width)
                            { 
                                span[0] = 动作预览.Width;
                                span[2] = span[0] + 选中素材.Width;
                                moveX = span[0] - 选中素材.Left;
                            }
                            if (span[1] / this.动作刻度.Height > 29)
                            {
                                span[1] = this.动作刻度.Height * 29 + 2;
                                moveY = span[1] - 选中素材.Top;
                            }
                            if (span[1] < 0)
                            {
                                span[1] =2;
                                moveY = span[1] - 选中素材.Top;
                            }
                            // A block landing on a different row must not touch any block there.
                            // On its own row it may be pushed flush against a block that it
                            // overlaps at one end, but any full containment either way stops the
                            // move.
                            foreach (Control other in 背景素材)
                            {
                                if (other.Top == span[1] && ((Label)sender).Text != other.Text)
                                {                                  
                                    if (other.Top == span[1])
                                    {
                                        if (other.Left <= span[0] && other.Left + other.Width >= span[2] && 选中素材.Top != other.Top)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        if (other.Left >= span[0] && other.Left + other.Width <= span[2] && 选中素材.Top != other.Top)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        if (other.Left <= span[0] && other.Left + other.Width >= span[2] && 选中素材.Top == other.Top)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        if (other.Left >= span[0] && other.Left + other.Width <= span[2] && 选中素材.Top == other.Top)
                                        {
                                            canMove = false;
                                            break;

                                        }
                                        if (other.Left > span[0] && other.Left < span[2] && 选中素材.Top != other.Top)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        if (other.Left + other.Width > span[0] && other.Left + other.Width < span[2] && 选中素材.Top != other.Top)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        // Overlap on the right: the block is pulled back to end at
                                        // other.Left and moveX and moveY are reset to that
                                        // position. The move is then rejected if the block would
                                        // start before 75 or if a row block's right end falls
                                        // inside the new span.
                                        if (other.Left > span[0] && other.Left < span[2] && 选中素材.Top == other.Top)
                                        {

                                            span[0] = other.Left - 选中素材.Width;
                                            moveX = span[0] - 选中素材.Left;
                                            moveY = span[1] - 选中素材.Top;
                                            span[2] = span[0] + 选中素材.Width;
                                            if (span[0] < 75)
                                            {
                                                canMove = false;
                                                break;
                                            }
                                            foreach (Control neighbour in rowBlocks)
                                            {
                                                if (选中素材.Text != neighbour.Text)
                                                {
                                                    if (neighbour.Left + neighbour.Width > span[0] && neighbour.Left + neighbour.Width < span[2])
                                                    {
                                                        blocked = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (blocked)
                                            {
                                                canMove = false;
                                                break;
                                            }
                                        }

                                        // Overlap on the left: the block is pushed to start at
                                        // other's right end. The same 75 check applies, and the
                                        // row check looks for a row block starting inside the new
                                        // span.
                                        if (other.Left + other.Width > span[0] && other.Left + other.Width < span[2] && 选中素材.Top == other.Top)
                                        {

                                            span[0] = other.Left + other.Width;
                                            span[2] = span[0] + 选中素材.Width;
                                            moveX = span[0] - 选中素材.Left;
                                            moveY = span[1] - 选中素材.Top;
                                            if (span[0] < 75)
                                            {
                                                canMove = false;
                                                break;
                                            }
                                            foreach (Control neighbour in rowBlocks)
                                            {
                                                if (选中素材.Text != neighbour.Text)
                                                {
                                                    if (neighbour.Left > span[0] && neighbour.Left < span[2])
                                                    {
                                                        blocked = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (blocked)
                                            {
                                                canMove = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The inner breaks only leave the loop over 背景素材; this one stops
                                // checking the remaining selected blocks once one has failed.
                                if (canMove == false)
                                {
                                    break;
                                }
                            }

                        }
                        // Each pass re-snaps and clamps one block at the current offset and
                        // overwrites moveX and moveY. The offset applied below is therefore the
                        // one derived from the last block in 素材选中表.
                        if (canMove)
                        {
                            foreach (Label clip in 素材选中表)
                            {
                                span[0] = clip.Left + moveX;
                                span[1] = clip.Top + moveY;
                                span[0] = (span[0] - 75) / step * step + 75;
                                if (span[0] < this.动作预览.Width) span[0] = this.动作预览.Width;
                                if (span[1] / this.动作刻度.Height > 29) span[1] = this.动作刻度.Height * 29 + 2;
                                if (span[1] < 0) span[1] = 2;
                                moveX = span[0] - clip.Left;
                                moveY = span[1] - clip.Top;
                            }
                            // Every block shifts by the same offset, so their spacing is kept.
                            foreach (Label clip in 素材选中表)
                            {
                                clip.Left = clip.Left + moveX;
                                clip.Top = clip.Top + moveY;
                            }
                        }

                    }
                    else
                    {
                        // Single block: the overlap rules are the same as in the group case, but
                        // the position in span is applied directly rather than as an offset.
                        foreach (Control other in 背景素材)
                        {
                            if (other.Top == span[1] && ((Label)sender).Text != other.Text)
                            {
                                if (other.Top == span[1])
                                {
                                    if (other.Left <= span[0] && other.Left + other.Width >= span[2] && ((Label)sender).Top != other.Top)
                                    {
                                        canMove = false;
                                        break;
                                    }
                                    if (other.Left >= span[0] && other.Left + other.Width <= span[2] && ((Label)sender).Top != other.Top)
                                    {
                                        canMove = false;
                                        break;
                                    }
                                    if (other.Left <= span[0] && other.Left + other.Width >= span[2] && ((Label)sender).Top == other.Top)
                                    {
                                        canMove = false;
                                        break;
                                    }
                                    if (other.Left >= span[0] && other.Left + other.Width <= span[2] && ((Label)sender).Top == other.Top)
                                    {
                                        canMove = false;
                                        break;

                                    }
                                    if (other.Left > span[0] && other.Left < span[2] && ((Label)sender).Top != other.Top)
                                    {
                                        canMove = false;
                                        break;
                                    }
                                    if (other.Left + other.Width > span[0] && other.Left + other.Width < span[2] && ((Label)sender).Top != other.Top)
                                    {
                                        canMove = false;
                                        break;
                                    }
                                    // The push-back rejects starts before 75, while the final
                                    // clamp below uses 动作预览's width.
                                    if (other.Left > span[0] && other.Left < span[2] && ((Label)sender).Top == other.Top)
                                    {
                                        span[0] = other.Left - ((Label)sender).Width;
                                        span[2] = span[0] + ((Label)sender).Width;
                                        if (span[0] < 75)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        foreach (Control neighbour in rowBlocks)
                                        {
                                            if (((Label)sender).Text != neighbour.Text)
                                            {
                                                if (neighbour.Left + neighbour.Width > span[0] && neighbour.Left + neighbour.Width < span[2])
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (blocked)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                    }

                                    if (other.Left + other.Width > span[0] && other.Left + other.Width < span[2] && ((Label)sender).Top == other.Top)
                                    {

                                        span[0] = other.Left + other.Width;
                                        span[2] = span[0] + ((Label)sender).Width;
                                        if (span[0] < 75)
                                        {
                                            canMove = false;
                                            break;
                                        }
                                        foreach (Control neighbour in rowBlocks)
                                        {
                                            if (((Label)sender).Text != neighbour.Text)
                                            {
                                                if (neighbour.Left > span[0] && neighbour.Left < span[2])
                                                {
                                                    blocked = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (blocked)
                                        {
                                            canMove = false;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                        // Snapping and the row clamps run again because a push against another
                        // block can leave span[0] off the step grid; with step 8, a span[0] of 160
                        // snaps to 155.
                        if (canMove)
                        {
                            span[0] = (span[0] - 75) / step * step + 75;
                            if (span[0] < 动作预览.Width) span[0] = 动作预览.Width;
                            if (span[1] / this.动作刻度.Height > 29) span[1] = this.动作刻度.Height * 29 + 2;
                            if (span[1] < 0) span[1] = 2;
                            ((Label)sender).Left = span[0];
                            ((Label)sender).Top = span[1];
                        }
                    }
                }
                // Right edge: the new width runs from Left to the mouse and is cut short at a row
                // block starting inside it. It is then rounded down to a multiple of step, with a
                // minimum of one step. With step 8, Left 147 and the mouse at 190 the width is 40,
                // or 16 if a block starts at 170.
                if (缩放边框 == 2)
                {
                    int newWidth = mouse.X - ((Label)sender).Left;
                    span[0] = ((Label)sender).Left;
                    span[2] = span[0] + newWidth;
                    foreach (Control neighbour in rowBlocks)
                    {
                        if (((Label)sender).Text != neighbour.Text)
                        {
                            if (neighbour.Left > span[0] && neighbour.Left < span[2])
                            {
                                newWidth = neighbour.Left - span[0];
                            }
                            // A row block lying wholly inside the new span cancels the resize.
                            if (neighbour.Left > span[0] && neighbour.Left + neighbour.Width < span[2])
                            {
                                blocked = true;
                                break;
                            }
                        }
                    }
                    if (blocked)
                    {
                        canMove = false;
                    }
                    newWidth = newWidth / step * step;
                    if (newWidth < step)
                    {
                        newWidth = step;

                    }

                    if (canMove) ((Label)sender).Width = newWidth;


                }
                // Left edge: the right end stays where it is while the left edge takes the snapped
                // mouse X, at least 75. The left edge stops at the end of any row block ending
                // inside the span. With step 8, right end 227 and the mouse at 150, Left becomes
                // 147 and Width 80.
                if (缩放边框 == 1)
                {
                    span[0] = (mouse.X - 75) / step * step + 75;
                    span[2] = ((Label)sender).Left + ((Label)sender).Width;
                    if (span[0] < 75) span[0] = 75;
                    int newWidth = span[2] - span[0];
                    foreach (Control neighbour in rowBlocks)
                    {
                        if (((Label)sender).Text != neighbour.Text)
                        {
                            if (neighbour.Left + neighbour.Width > span[0] && neighbour.Left + neighbour.Width < span[2])
                            {
                                span[0] = neighbour.Left + neighbour.Width;
                                newWidth = span[2] - span[0];
                            }
                            if (neighbour.Left > span[0] && neighbour.Left + neighbour.Width < span[2])
                            {
                                blocked = true;
                                break;
                            }
                        }
                    }
                    if (blocked)
                    {
                        canMove = false;
                    }
                    // The width is rounded down without moving span[0], so the right end can
                    // shift: a neighbour ending at 150 with right end 227 gives Left 150 and Width
                    // 72, ending at 222. Below one step, the block is set to one step wide ending
                    // at the old right end.
                    newWidth = newWidth / step * step;
                    if (newWidth < step)
                    {
                        newWidth = step;
                        span[0] = span[2] - step;
                    }
                    if (canMove)
                    {
                        ((Label)sender).Left = span[0];

                        ((Label)sender).Width = newWidth;
                    }

                }
                // The guide lines mark the block's left edge and its last pixel column.
                效果线1.Left = ((Label)sender).Left;
                效果线2.Left = ((Label)sender).Width + ((Label)sender).Left - 1;
            }
        }
        /// <summary>
        /// Ends a drag on an effect block. A right click opens the 素材删除 menu at the block, with the
        /// block in its Tag. For any button, 添加选中层数 is set from the row as Top / 30 + 30 (Top 92
        /// gives 33), the project is marked modified, and the block becomes 微调效果层's target and gets
        /// focus.
        /// </summary>
        private void 效果素材块_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;
            效果线1.Visible = false;
            效果线2.Visible = false;

            if (e.Button == MouseButtons.Right)  //如果鼠标右键按下
            {
                素材删除.Tag = (Label)sender;
                坐标上限 = 600;
                素材删除.Show((Label)sender, e.Location);

            }
            生成过渡素材ToolStripMenuItem.Enabled = false;                       
            添加选中层数 = ((Label)sender).Top / 30 + 30;
            添加选中层数更新();
            工程修改保存 = true;
            微调效果层.Tag = (Label)sender;
            微调效果层.Focus();
        }
    }
}
