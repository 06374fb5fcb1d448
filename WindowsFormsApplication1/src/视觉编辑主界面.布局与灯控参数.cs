/*
 * Lays out the main editing form when it is maximised, paints the main tab strip from image
 * resources, and moves lighting parameters between the form's grids and two byte buffers. 总工程 is
 * the project buffer: this code reads and writes bytes 16 to 63 as control parameters, 64 to 127
 * as dimmer channels, and 192 to 215 as per-scene flags. 素材文件 is the material buffer: byte 32 is a
 * step count, 33 a fixture count, 34 an occupied channel count, 48 onward a table of 2-byte
 * fixture addresses, and 1024 onward the step data. The load methods detach the grids'
 * CellValueChanged handlers while they fill cells and reattach them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using System.Media;
namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// The form is hidden (opacity 0) while the maximised layout runs so the user does not see
        /// the intermediate positions. It is shown again at the end of the maximised branch, so a
        /// minimised, restored or resized window stays visible.
        /// </summary>
        private void 视觉编辑主界面_Resize(object sender, EventArgs e)
        {
            // Set back to true on every resize, so the maximise button is usable again after
            // leaving the maximised state; the maximised branch turns it off at its end.
            this.MaximizeBox = true;
            // Resize fires many times for a single change, so the layout runs only when the window
            // state actually changes; dragging the edges of a normal window returns here and
            // re-lays out nothing.
            if (_lastState == this.WindowState) return;
            _lastState = this.WindowState;
            if (this.WindowState == FormWindowState.Maximized)
            {
                this.Opacity = 0;
                // The tab control keeps a right-hand margin of twice its left offset, because
                // three times Left is subtracted from the form width.
                tabControl1.Width = this.Width - 3 * tabControl1.Left;
                // 177 by 62 is the same rectangle tabControl1_DrawItem cuts from each tab image,
                // so the texture fills each tab exactly.
                tabControl1.ItemSize = new Size(177, 62);
                tabControl1.Height = this.Height-tabControl1.Top-50;
                
                // 62 is the tab header height set just above; the page gets the rest of the
                // control.
                tabPage1.Height = tabControl1.Height - 62;
                panel1.Left = tabPage1.Width - panel1.Width;
                panel1.Height = tabPage1.Height * 4 / 5;

              
                tabPage7.Height = tabPage6.Height = tabPage5.Height = tabPage4.Height = tabPage3.Height = tabPage2.Height = tabPage1.Height;
                // The scene grid uses only the area to the left of panel1, which was just pushed
                // against the right edge.
                int width = tabPage1.Width - panel1.Width;
                int height = tabPage1.Height;



                try
                {
                    for (int i = 0; i < 24; i++)
                    {
                        // Twenty-four scene buttons in 6 columns and 4 rows: the width is cut into
                        // 31 units (1 margin, then 4 wide per cell with a stride of 5), the height
                        // into 20 (1 margin, 3 high per cell with a stride of 4). With width 3100
                        // and height 800, scene 7 (column 1, row 1) gets Left 600, Top 200, size
                        // 400 by 120.
                        场景[i].Left = width / 31 + ((width * 5 / 31) * (i % 6));
                        场景[i].Top = height / 20 + ((height * 4 / 20) * (i / 6));
                        场景[i].Width = width * 4 / 31;
                        场景[i].Height = height * 3 / 20;
                        // Each fixed-name label is centred horizontally inside its scene and
                        // starts at half its height.
                        固定名[i].Left = 场景[i].Width / 2 - 固定名[i].Width / 2;
                        固定名[i].Top = 场景[i].Height / 2;
                    }
                }
                catch { }
                继电器.Top = tabPage1.Height - 继电器.Height;
                继电器.Width = tabControl1.Width;
                调光1.Height = 继电器.Height;
                调光2.Height = 继电器.Height;
                调光页.Left = panel1.Left + 5;
                // The strip width after label5 and a 50 margin is cut into 13 spans; dimmer 1 is
                // centred at span 11.5, dimmer 2 at 12.5, and button40 at 10.5. With 间隔 1300, 跨度
                // is 100 and 调光1.Left is label5.Width plus 1150.
                int 间隔 = 继电器.Width - label5.Width - 50;
                int 跨度 = 间隔 / 13;
                调光1.Left = label5.Width + 11 * 跨度 + 跨度 / 2;
                调光2.Left = label5.Width + 12 * 跨度 + 跨度 / 2;
                // The value labels and their captions sit 10 pixels into their span rather than at
                // its centre.
                调光1值.Left = label5.Width + 11 * 跨度+ 10;
                label7.Left = label5.Width + 11 * 跨度 + 10;
                调光2值.Left = label5.Width + 12 * 跨度 + 10;
                label8.Left = label5.Width + 12 * 跨度 + 10;
                button40.Left = label5.Width + 10 * 跨度 + 跨度 / 2-button40.Width/2;
                素材列表.Left = this.tabPage2.Width - 素材列表.Width;

                效果列表.Height = this.tabPage2.Height;
                素材列表.Height = 检索层.Height = this.tabPage2.Height;
                tabPage13.Height = tabPage11.Height = tabPage12.Height;
                扩充.Width = 16040 + 动作预览.Width;
                // The action, music and music-extension areas share the width left after the
                // material and effect lists and a 50 margin.
                动作层.Width = 音乐区.Width = 音乐扩展区.Width = this.tabPage2.Width - 素材列表.Width  - 效果列表.Width - 50;
                检索层.Left = 素材列表.Left - 50 + 1;
                效果层.Width = this.tabPage2.Width - 素材列表.Width - 效果列表.Width - 50;
                动作层2.Width = 动作层.Width;
                 动作层2.Height = 动作层背景.Height / 6 + 18;
                动作层.Height = 动作层背景.Height / 6 + 50;
                动作背景线1.Height = 动作背景线2.Height = this.Height;
                // When the music extension strip is shown, the action layers give up its height and
                // 20 more, and the strip is placed below the toolbar, as button38_Click lays it out.
                if (音乐扩展区.Visible)
                {
                    动作层2.Height = this.tabPage1.Height - 音乐扩展区.Height - 50 + 18 - 20;
                    动作层.Height =  this.tabPage1.Height - 音乐扩展区.Height - 50 + 50 - 20;
                    音乐扩展区.Top = 动作层.Height + 工具栏.Height;

                }
                // The toolbar sits right under the action layer, and the effect layer fills the
                // page height below it.
                工具栏.Top = 动作层.Height+2;
                效果层.Top = 动作层.Height + 工具栏.Height + 1;
                效果层.Height = this.tabPage2.Height - 动作层.Height-3;
                效果层2.Width = 效果层.Width;
                效果层2.Height = 效果层.Height - 效果刻度.Height - 15;
                
                模拟区.Height = this.tabPage1.Height;
                // The simulation area takes half the width not used by 素材区 plus 10; the fixture
                // configuration area gets exactly what remains and is placed right after it.
                模拟区.Width = (this.tabPage1.Width - 素材区.Width) / 2 + 10;
                灯具配置区.Width = (this.tabPage1.Width - 素材区.Width - 模拟区.Width);
                灯具配置区.Left = 模拟区.Width + 模拟区.Left;
                灯具配置区.Height = this.tabPage1.Height;
                素材区.Height = this.tabPage1.Height;
                // Dmx and the step area start 20 pixels below the statistics block; the step
                // area's height here is replaced further down by Dmx.Height.
                Dmx.Top = 步数区.Top = 统计区.Top + 统计区.Height + 20;
                步数区.Height = 模拟区.Height - 步数区.Top - 20;

                通道选择框.Height = Dmx.Top;
                通道选择框.Width = 模拟区.Width - 20;
                button35.Left = 通道选择框.Width - button35.Width;
                通道选择.Width = 通道选择框.Width;
                通道选择.Height = 通道选择框.Height;
                Dmx.Height = tabPage4.Height - Dmx.Top - 22;
                lTrackBar1.Height = Dmx.Height - lTrackBar1.Top - 30;
                灯具区.Height = 步数区.Height = Dmx.Height;
                已选灯具列表.Height = 灯具区.Height - 已选灯具列表.Top;
                ListStep.Height = 步数区.Height - ListStep.Top;
                // Right-to-left inside the simulation area: the step area touches the right edge,
                // the fixture area sits to its left, and Dmx is given the width up to the fixture
                // area.
                步数区.Left = 模拟区.Width - 步数区.Width;
                灯具区.Left = 模拟区.Width - 灯具区.Width - 步数区.Width;

                Dmx.Width = 灯具区.Left;
                步数区.Top = 灯具区.Top = Dmx.Top;
                临时通道值.Top = 灯具区.Top+100 ;
                临时通道值.Left = 灯具区.Left+52;

                // The track bars and the recording DMX view receive the full form width before
                // their 重绘 calls below.
                lTrackBar1.frwidth = this.Width;
                lTrackBar2.frwidth = this.Width;
                录制DMX.frwidth = Width;
                灯具范围.Width = 灯具配置区.Width - LightGroup.Width - 4 * LightGroup. Left;
                配置移动区.Width = 2200;
                button2.Left = 灯具配置区.Width - button2.Width - 20;
                button3.Left = button2.Left;
                button41.Left = button3.Left - button41.Width-5;
                非音频列表.Height = tabPage1.Height - 20;
                宏素材.Height = 动作层素材2.Height = 效果层素材2.Height = 滑步跑马素材2.Height = tabPage1.Height- 50;
                动作层素材1.Height = 效果层素材1.Height = 滑步跑马素材1.Height = tabPage1.Height - 20;
                // All these buttons share a row near the page bottom, then button14 and button15
                // are moved again to just above the bottom of 非音频列表.
                button14.Top = button15.Top = button11.Top = button10.Top = button6.Top = button7.Top = button8.Top = button9.Top=button5.Top = button4.Top = tabPage1.Height - button4.Height-25;
                button14.Top = button15.Top = 非音频列表.Height-1;
                LightGroup.Height=灯具配置区.Height-LightGroup.Top-20;
                配置移动区.Height = 1200;
                灯具范围.Height = LightGroup.Height;
                // Integer division, so any remainder of the 2200 by 1200 area is dropped from
                // these counts.
                灯具纵 = 配置移动区.Width / 配置移动区.DW;
                灯具横 = 配置移动区.Height / 配置移动区.DH;
                // Each material kind (action, effect, slide) uses one colour across its page,
                // sub-page and both lists.
                动作素材页.BackColor = tabPage11.BackColor = 动作层素材1.BackColor    = 动作层素材2.BackColor = 动作颜色;
                效果素材页.BackColor = tabPage12.BackColor = 效果层素材1.BackColor    = 效果层素材2.BackColor = 效果颜色;
                跑马素材页.BackColor = tabPage13.BackColor = 滑步跑马素材1.BackColor    = 滑步跑马素材2.BackColor = 滑步颜色;

                panel6.Width = tabPage1.Width;
                panel6.Height = tabPage4.Height;
                panel7.Height = tabPage1.Height - panel7.Top;
                录制列表.Height = panel7.Height - 25;

                录制窗口.Top = 录制步数.Top + 录制步数.Height;
                录制窗口.Height = panel6.Height - 录制窗口.Top;
                录制窗口.Width = panel6.Width - 录制窗口.Left;
                录制步数.Left = panel6.Width - 录制步数.Width;
                toolStrip1. Left = 录制步数.Left;
                录制DMX.Height = 录制窗口.Height - 65;
                录制DMX.修改大小(512);
                录制加.Top = panel6.Height - 录制加.Height;
                录制减.Top = panel6.Height - 录制减.Height;
                panel5.Width = tabPage1.Width;
                panel5.Height = tabPage1.Height;
                listView1.Width = panel5.Width;
                userControl21.Height = tabPage1.Height - userControl21.Top;
                label54.Left = panel5.Width - label54.Width;
                userControl21.Width = label54.Left - 30;
                重置0.Left = 重置255.Left = label54.Left;
                lTrackBar2.Height = userControl21.Height - 80;

                panel8.Width = tabPage1.Width;
                panel8.Height = tabPage1.Height;
                groupBox4.Height = panel8.Height - groupBox4.Top;
                RDM页.Height = panel8.Height - RDM页.Top - 20;
                灯具搜索列表D.Height = 灯具搜索列表C.Height = 灯具搜索列表B.Height = 灯具搜索列表A.Height = RDM页.Height - 灯具搜索列表A.Top;
                groupBox5.Width = panel8.Width - groupBox5.Left;
                panel9.Width = textBox3.Width = textBox4.Width=groupBox5.Width;
                textBox4.Height = panel8.Height - textBox4.Top;
                groupBox5.Height = panel8.Height - groupBox5.Top;
                // The simulation picture is drawn only when 素材区 shows tab 0 or 2; on other tabs
                // the background is cleared.
                if (素材区.SelectedIndex == 0 || 素材区.SelectedIndex == 2)
                    模拟区.BackgroundImage = Draw模拟();
                else
                    模拟区.BackgroundImage = null;
                
                // Redrawn only after every size above is final, so they paint at the new
                // dimensions.
                lTrackBar1.重绘();
               lTrackBar2.重绘();
                录制DMX.重绘();
                // The maximise button stays disabled while maximised, and opacity 1 reveals the
                // finished layout in one step.
                MaximizeBox = false;
                userControl22.Visible = false;
                this.Refresh();
                this.Opacity = 1;



            }
        }

        private void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            SolidBrush brush = new SolidBrush(Color.FromArgb(198, 252, 252));
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            // Every call repaints all tabs, not just e.Index, so the selected and unselected
            // images always match the current selection.
            for (int k = 0; k < this.tabControl1.TabCount; k++)
            {
                    
                    Rectangle rect = tabControl1.GetTabRect(k);
                    string resourceName;
                    // The resource name is a state prefix plus the tab's own text, so each tab
                    // needs two images named after its caption.
                    if (tabControl1.SelectedIndex == k)
                    {
                        resourceName = "按下凹" + tabControl1.TabPages[k].Text;
                    }
                    else
                    {
                        resourceName = "弹起" + this.tabControl1.TabPages[k].Text;
                    }
                try
                {
                    // Any failure while loading or painting an image is swallowed and that tab is
                    // left unpainted.
                    Object resource = WindowsFormsApplication1.Resources.Resource1.ResourceManager.GetObject(resourceName);
                    Bitmap myImage = (Bitmap)resource;
                    Bitmap image = new Bitmap(myImage);
                    TextureBrush TxBrush = new TextureBrush(image, new Rectangle(0, 0, 177, 62));
                    // Shifts the texture origin to tab k's position (2 plus k times the 177 item
                    // width), so the image starts at the tab's left edge instead of tiling from
                    // the control origin.
                    TxBrush.TranslateTransform(2 + k * tabControl1.ItemSize.Width, 2);
                    e.Graphics.FillRectangle(TxBrush, rect);
                }
                catch { }
            }
        }
        /// <summary>
        /// Fills the control-parameter widgets from the 48 bytes of 总工程 that start at offset 16.
        /// </summary>
        private void 加载灯控参数()
        {
            ByteCopy(灯控参数, 0, 总工程, 16, 48);
            // Bytes 42, 43 and 44 store a 1-based selection with 0 meaning unset: 3 selects index
            // 2, and 0 selects index 0 and writes 1 back into 灯控参数.
            if(灯控参数[42]!=0)
            点歌系统.SelectedIndex = 灯控参数[42]-1;
            else
            { 点歌系统.SelectedIndex=0; 灯控参数[42] = 1; }
            // Bytes 39, 41 and 47 hold the combo index directly, with no offset.
            默认场景.SelectedIndex = 灯控参数[39];
            if (灯控参数[43] != 0)
                墙板系统12.SelectedIndex = 灯控参数[43] - 1;
            else { 墙板系统12.SelectedIndex = 0; 灯控参数[43] = 1; }
            if (灯控参数[44] != 0)
                墙板系统5.SelectedIndex = 灯控参数[44] - 1;
            else { 墙板系统5.SelectedIndex = 0; 灯控参数[44] = 1; }
            通道模式.SelectedIndex = 灯控参数[41];
            场景循环模式.SelectedIndex = 灯控参数[47];
            // Byte 45 is a bitmask over eight columns of row 1: bit i sets column i+1, so 0x05
            // enables columns 1 and 3.
            for (int i = 0; i <= 7; i++)
            {
                if (((灯控参数[45] >> i) & 1) > 0)
                    dataGridView2[i + 1, 1].Value = qiyong;
                else
                    dataGridView2[i + 1, 1].Value = jinyong;
            }
            // Bytes 46 and 40 are flags: any nonzero value checks the box.
            if (灯控参数[46] != 0)
                调光.Checked = true;
            else
                调光.Checked = false;
            if (灯控参数[40] != 0)
                音频自动场景.Checked = true;
            else
                音频自动场景.Checked = false;
                // Twenty-four scene bytes at 总工程 offset 192, one per scene.
                byte[] sceneFlags = new byte[24];
        ByteCopy(场景调光使能, 0, 总工程, 192, 24);
            ByteCopy(sceneFlags, 0, 总工程 , 192, 24);


            // Detached while the grids are filled, so populating cells does not run the change
            // handlers; they are reattached at the end.
            返回1_12.CellValueChanged -= 返回1_12_CellValueChanged;
            返回13_24.CellValueChanged -= 返回13_24_CellValueChanged;
         

            for (int i = 1; i <= 24; i++)
            {
                
                // Bit 0 of a scene byte is its enable flag; the upper four bits are the
                // return-time value. A byte of 0x31 shows enabled and passes 3 to 返回时间索引.
                int enabled = sceneFlags[i - 1] & 1;
                if (enabled == 1)
                {
                    dataGridView1[i, 0].Value = qiyong;
                }
                else dataGridView1[i, 0].Value = jinyong;
                int flags = sceneFlags[i - 1];
                if (i <= 12)
                {

                    // Scenes 1 to 12 go in columns 1 to 12 of 返回1_12, and scenes 13 to 24 go in
                    // columns 1 to 12 of 返回13_24.
                    返回1_12[i, 0].Value = 返回时间索引(flags >> 4);

                }
                else
                {
                    返回13_24.Rows[0].Cells[i - 12].Value = 返回时间索引(flags >> 4);
                }
            }
            ByteCopy(场景调光使能, 0, 总工程, 192, 24);
            返回1_12.CellValueChanged += 返回1_12_CellValueChanged;
            返回13_24.CellValueChanged += 返回13_24_CellValueChanged;

        }

        /// <summary>
        /// Shows 16 dimmer channels, each a 2-byte value: brightness at 总工程 offsets 64 to 95 and
        /// colour temperature at 96 to 127, in cells 1 to 16 of row 0.
        /// </summary>
        private void 加载调光通道()
        {
            
           
                // Both grids use the same handler, which is removed while the cells are written
                // and added back afterwards.
                调光通道1.CellValueChanged -= 调光通道1_CellValueChanged;
                调光通道2.CellValueChanged -= 调光通道1_CellValueChanged;
                for (int i = 0; i < 16; i++)
                {
                    int 亮度 = 0;
                    int 色温 = 0;

                    亮度=ByteCopy(亮度, 总工程, 64 + i * 2, 2);
                    色温 =ByteCopy(色温, 总工程, 96 + i * 2, 2);

                    调光通道1.Rows[0].Cells[i + 1].Value = 亮度;
                    调光通道2.Rows[0].Cells[i + 1].Value = 色温;
                }
            调光通道1.CellValueChanged += 调光通道1_CellValueChanged;
            调光通道2.CellValueChanged += 调光通道1_CellValueChanged;
        }
        /// <summary>
        /// Writes the two grids back to the same 2-byte slots that 加载调光通道 reads. It runs only if
        /// the first grid has a row, and int.Parse throws on any cell text that is not a number, as
        /// nothing here catches it.
        /// </summary>
        private void 保存调光通道()
        {
           
        if (调光通道1.Rows.Count > 0)
            {
                  for (int i = 0; i < 16; i++)
                {
                    string 亮度 = 调光通道1.Rows[0].Cells[i + 1].Value.ToString();
                    string 色温 = 调光通道2.Rows[0].Cells[i + 1].Value.ToString();
                    ByteCopy(总工程, 64 + i * 2, int.Parse(亮度), 2);
                    ByteCopy(总工程, 96 + i * 2, int.Parse(色温), 2);
                }
            }
               
        }
        private void tabPage1_Click(object sender, EventArgs e)
        {
           
        }

        private void tabPage1_Paint(object sender, PaintEventArgs e)
        {
         
        }

        private void tabPage1_MouseDown(object sender, MouseEventArgs e)
        {

        }

       
        /// <summary>
        /// Writes the addresses of the fixtures currently marked in 灯具组 into 素材文件, and when several
        /// materials are selected, into each selected material file on disk too.
        /// </summary>
        private void 保存灯具地址()
        {
            if (LightGroup.SelectedItems.Count > 0)
            {
                List<Control> lightnames = new List<Control>();
              
                // Checks the 300 fixture slots; slots whose group flag is 1 are collected.
                for (int i = 0; i < 300; i++)
                {
                    if (灯具组[i, 0] == 1)
                    {
                        lightnames.Add(light[i]);
                    }
                }
                // LINQ's OrderBy is stable, so the second sort orders by X and keeps Y order for
                // equal X: (10,50), (10,20), (5,90) becomes (5,90), (10,20), (10,50).
                lightnames = lightnames.OrderBy(o => o.Bounds.Y).ToList();
                lightnames = lightnames.OrderBy(o => o.Bounds.X).ToList();
                int j = 0;
                // The address table (48..175) holds 64 fixtures; more would overwrite the channel
                // types at 176.
                for (int i = 0; i < lightnames.Count && j < 64; i++)
                {
                    // The name's first character is the group letter and the digits before the
                    // first '-' are the 1-based address: "B12-…" gives 12, stored 0-based as 11
                    // plus the group B offset of 512, which is 523.
                    String 灯具地址 = lightnames[i].Name.Replace(" ", "");
                    string 分组 = 灯具地址.Substring(0, 1);
                    灯具地址 = 灯具地址.Substring(0, 灯具地址.IndexOf('-'));
                    灯具地址 = Regex.Replace(灯具地址, @"[^\d]*", "");
                    int 地址值 = int.Parse(灯具地址) - 1;
                    if (分组 == "B") 地址值 += 512;
                    if (分组 == "C") 地址值 += 1024;
                    if (分组 == "D") 地址值 += 1536;
                    // Two bytes per fixture, from offset 48, in the sorted order.
                    ByteCopy(素材文件, 48 + j * 2, 地址值, 2);
                    j++;
                }
                // Byte 33 records how many addresses were written, at most 64.
                素材文件[33] = (byte)j;
                // Taken when more than one item is selected in any of the three layer lists, or in
                // 宏素材.
                if (!(动作层素材2.SelectedItems.Count <= 1&&效果层素材2.SelectedItems.Count<=1&&滑步跑马素材2.SelectedItems.Count<=1)||宏素材.SelectedItems.Count>1)
                {//如果只选中了一个素材，则只保存本素材，如果选中多个素材，则保存所有素材
                    // If 选中素材列表 is not 1 to 4, this empty ListView stays in use and no file is
                    // processed.
                    ListView 列表 = new ListView();

                    if (选中素材列表 == 1)
                    {
                        列表 = 动作层素材2;
                    }
                    if (选中素材列表 == 2)
                    {
                        列表 = 效果层素材2;
                    }
                    if (选中素材列表 == 3)
                    {
                        列表 = 滑步跑马素材2;
                    }
                    if (选中素材列表 == 4)
                    {
                        列表 = 宏素材;
                    }
                    int count = 列表.SelectedItems.Count;      //保存多个素材
                    for (int i = 0; i < count; i++)
                    {
                        string 素材名 = "";
                        if (选中素材列表 == 1)
                        {
                            素材名 = 动作层素材2.SelectedItems[i].SubItems[1].Text;
                            素材名 = 素材名 + ".SOM";
                        }
                        if (选中素材列表 == 2)
                        {
                            素材名 = 效果层素材2.SelectedItems[i].SubItems[1].Text;
                            素材名 = 素材名 + ".SOE";
                        }
                        if (选中素材列表 == 3)
                        {
                            素材名 = 滑步跑马素材2.SelectedItems[i].SubItems[1].Text;
                            素材名 = 素材名 + ".SOS";
                        }
                        if (选中素材列表 == 4)
                        {
                            素材名 = 宏素材.SelectedItems[i].SubItems[1].Text;
                            素材名 = 素材名 + ".SOB";
                        }
                        OpenFileDialog pathDialog = new OpenFileDialog();//用于读取文件夹中素材的类
                        // The dialog only holds the path and is never shown; macros live under
                        // 根目录\宏素材, other materials under the 素材 folder next to 文件路径, with an
                        // extension for each list kind.
                        pathDialog.FileName = (选中素材列表 == 4 ? 根目录 + "\\宏素材\\" : Path.GetDirectoryName(文件路径) + "\\素材\\") + 素材名;

                        // This local array hides the 素材文件 field, so each file's own bytes are
                        // patched, not the buffer updated above.
                        byte[] 素材文件 = new byte[1];

                        string fileFullName = pathDialog.FileName;

                        using (FileStream stream = new FileStream(fileFullName, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            素材文件 = new byte[stream.Length];
                            int data_length = stream.Read(素材文件, 0, ((int)stream.Length));
                            stream.Close();
                            // An empty file ends the whole method, so selected files after it are
                            // not saved.
                            if (素材文件.Length == 0) return;
                            // The same address table and count as above are written into this
                            // file's bytes.
                            j = 0;
                            for (int k = 0; k < lightnames.Count && j < 64; k++)
                            {
                                String 灯具地址 = lightnames[k].Name.Replace(" ", "");
                                string 分组 = 灯具地址.Substring(0, 1);
                                灯具地址 = 灯具地址.Substring(0, 灯具地址.IndexOf('-'));
                                灯具地址 = Regex.Replace(灯具地址, @"[^\d]*", "");
                                int 地址值 = int.Parse(灯具地址) - 1;
                                if (分组 == "B") 地址值 += 512;
                                if (分组 == "C") 地址值 += 1024;
                                if (分组 == "D") 地址值 += 1536;
                                ByteCopy(素材文件, 48 + j * 2, 地址值, 2);
                                j++;
                            }
                            素材文件[33] = (byte)j;
                        }
                        DirectoryInfo folder = new DirectoryInfo(fileFullName);
                        SaveFileDialog saveDialog = new SaveFileDialog();
                        saveDialog.FileName = fileFullName;
                        byte[] nameBuffer = new byte[saveDialog.FileName.Length];
                        // FileMode.Create truncates the file, and the patched bytes replace its
                        // whole contents.
                        FileStream output = new FileStream(saveDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                        // Byte 34 holds the occupied channel count. An empty or non-numeric text box
                        // stores 0.
                        int 占用;
                        if (int.TryParse(占用通道.Text, out 占用))
                            素材文件[34] = (byte)占用;
                        else
                            素材文件[34] = 0;
                        output.Write(素材文件, 0, 素材文件.Length);
                        output.Close();

                    }
                }
            }



        }
        /// <summary>
        /// Copies the edited step bytes in 临时步数 back into 素材文件; nothing is done unless a step is
        /// selected in ListStep.
        /// </summary>
        private void 保存步数()
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                // For list kinds 4 and 2 the steps are one run of 16 bytes each from offset 1024,
                // with the step count in byte 32.
                if (选中素材列表 == 4 || 选中素材列表 == 2)
                {
                    ByteCopy(素材文件, 1024, 临时步数, 0, 素材文件[32] * 16);
                }
                else
                {
                    if (已选灯具列表.SelectedItems.Count > 0)
                    {
                        // Other kinds store steps per fixture, so the selected fixture's name is
                        // turned into its address first.
                        string 灯具地址 = 已选灯具列表.SelectedItems[0].Text;
                        灯具地址 = 灯具地址.Replace(" ", "");
                        string 分组 = 灯具地址.Substring(0, 1);
                        灯具地址 = 灯具地址.Substring(0, 灯具地址.IndexOf('-'));
                        灯具地址 = Regex.Replace(灯具地址, @"[^\d]*", "");
                        // Kept 1-based with the group offset added, which is why the comparison
                        // below adds 1 to each 0-based stored address.
                        int 灯号 = int.Parse(灯具地址);
                        if (分组 == "B") 灯号 += 512;
                        if (分组 == "C") 灯号 += 1024;
                        if (分组 == "D") 灯号 += 1536;
                        // 128 bytes hold the 64 two-byte entries of the address table at offset
                        // 48.
                        byte[] 地址表 = new byte[128];
                        ByteCopy(地址表, 0, 素材文件, 48, 128);



                        int j = 0;
                        // Finds the fixture's position j among the 素材文件[33] stored addresses; if
                        // none match, j ends equal to that count.
                        for (int i = 0; i < 素材文件[33]; i++)
                        {
                            int 地址值 = 0;
                            地址值 = ByteCopy(地址值, 地址表, i * 2, 2);
                            if (灯号 == 地址值 + 1)
                            {
                                break;
                            }
                            j++;

                        }






                        // Each step is a 1024-byte block with 16 bytes per fixture, so step i of
                        // fixture j lands at 1024 + j*16 + i*1024; fixture 2, step 3 starts at
                        // 4128.
                        for (int i = 0; i < 素材文件[32]; i++)
                        {
                            ByteCopy(素材文件, 1024 + j * 16 + i * 1024, 临时步数, i * 16, 16);
                        }
                    }
                }
            }


        }
    }
}
