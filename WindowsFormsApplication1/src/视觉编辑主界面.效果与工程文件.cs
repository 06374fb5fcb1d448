/*
 * Keeps a whole project in the byte buffer 总工程, laid out in 4096-byte pages: a header with a tag,
 * a format marker at byte 10 and a page count at byte 7, configuration from offset 4096, a table
 * at 24576 holding the effect count and each effect's start page, and then the effects. Creating,
 * opening and saving build, convert or write this buffer. The selected effect is copied into 效果文件
 * and drawn as Label blocks by 读取效果文件, and changing the selection first saves the shown blocks
 * back. Dropped material becomes a block fitted into free space in its row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Media;
using System.Management;
using System.Linq;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Runs when a list item is dropped on the effect layer. 拖拽素材列表 tells which material list
        /// the drag came from (1, 2 or 3), and any other value creates nothing. The new block is
        /// sized from the material's length, snapped to the row under the pointer, and then moved
        /// toward free space among the blocks already in that row.
        /// </summary>
        private void 效果层背景_DragDrop(object sender, DragEventArgs e)
        {
            if (拖拽素材列表 == 2 || 拖拽素材列表 == 3 || 拖拽素材列表 == 1)
            {
                // Control.MousePosition is in screen coordinates, so it is converted to the
                // layer's client space before it is used as the drop point.
                Point dropPoint = 效果层背景.PointToClient(Control.MousePosition);
                Label block = new Label();
                block.Parent = 效果层背景;
                效果层背景.Controls.Add(block);

                block.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                block.Height = 效果刻度.Height - 3;
                block.Left = dropPoint.X;

                // The dragged data is read as a ListViewItem. SubItems[1] holds the material name,
                // which becomes the block text and, for list 3, the name of the .SOS file that is
                // read.
                object data = e.Data.GetData(typeof(ListViewItem));
                block.Text = ((System.Windows.Forms.ListViewItem)data).SubItems[1].Text;
                // Material from list 3 gets the stepping color, or the rhythm color when byte 47
                // of its .SOS file in the 素材 folder next to the project is nonzero. Lists 2 and 1
                // give the effect and action colors.
                if (拖拽素材列表 == 3)
                {
                    block.BackColor = 滑步颜色;
                    string extension = ".SOS";
                    // The OpenFileDialog is never shown; it only carries the built path.
                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                    ofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                    string path = ofd.FileName;
                    // A missing file, or one too short to hold byte 47, keeps the stepping color;
                    // no empty file is created.
                    if (File.Exists(path) && new FileInfo(path).Length >= 48)
                        using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] material = new byte[fs.Length];
                            int readCount = fs.Read(material, 0, (int)fs.Length);
                            fs.Close();
                            if (material[47] > 0) block.BackColor = 节奏颜色;
                        }
                }
                else if (拖拽素材列表 == 2) block.BackColor = 效果颜色; else block.BackColor = 动作颜色;
                // Integer division picks the row under the pointer, and the block is snapped to it
                // with a 2-pixel inset. With a row height of 20, a drop at Y = 47 gives row 2 and
                // Top = 42. Rows are later told apart only by equal Top values, so this snapping
                // is what lets the row filter below find neighbours.
                int row = dropPoint.Y / 效果刻度.Height;
                block.Top = row * 效果刻度.Height + 2;
                block.Visible = true;
                block.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                // 加载素材长度 gives the material's length. The width is that length halved with integer
                // division, times 4 and the zoom 放大倍率. A length of 7 at zoom 2 gives 7*50/100 = 3,
                // then 3*4*2 = 24 pixels.
                int len = 加载素材长度(block.Text, 0);
                显示预埋步数(block);
                block.Width = len * 50 / 100 * 4 * 放大倍率;
                // These are the same handlers that 读取效果文件 attaches to effect-layer blocks, so
                // dropped and loaded blocks behave alike.
                block.MouseMove += 效果素材块_MouseMove;
                block.MouseDown += 效果素材块_MouseDown;
                block.MouseUp += 效果素材块_MouseUp;
                block.MouseLeave += 效果素材块_MouseLeave;

                block.Show();
                List<System.Windows.Forms.Control> rowBlocks = new List<System.Windows.Forms.Control>();
                //This filter takes lables that are in the same line
                foreach (Control c in 效果层背景.Controls)
                {
                    if (c is System.Windows.Forms.Label && c.Top == block.Top && c != block)
                    {
                        rowBlocks.Add(c);
                    }
                }
                // Sorting by Left makes index order match position, so each gap lies between
                // rowBlocks[i] and rowBlocks[i + 1].
                rowBlocks = rowBlocks.OrderBy(o => o.Left).ToList();
                // A default is picked first. With no neighbours the block stays at the drop point.
                // With one neighbour it stays there only if it ends at or before that neighbour's
                // left edge; otherwise it goes right after the neighbour. With more neighbours it
                // goes after the last one. The loop and the final check can then override this
                // default.
                if (rowBlocks.Count == 0) block.Left = dropPoint.X;
                else if (rowBlocks.Count == 1)
                {
                    if (dropPoint.X + block.Width <= rowBlocks[0].Left) block.Left = dropPoint.X;
                    else block.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                }
                else block.Left = rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width;
                // Runs only with two or more neighbours and takes the first gap that works. The
                // block stays at the drop point when it ends before the first block and the drop
                // is at X 75 or more, or when it fits between the end of block i and block i + 1.
                // Otherwise it snaps to the end of block i if that gap is wide enough and the drop
                // is not past block i + 1. Example: blocks at 100–160 and 260–300. A 60-wide block
                // dropped at 180 stays there; dropped at 220 it would end at 280, so it snaps to
                // 160.
                for (int i = 0; i < rowBlocks.Count - 1; i++)
                {
                    if (dropPoint.X + block.Width <= rowBlocks[0].Left && dropPoint.X >= 75)
                    {
                        block.Left = dropPoint.X;
                        break;
                    }
                    if (dropPoint.X + block.Width <= rowBlocks[i + 1].Left && dropPoint.X >= (rowBlocks[i].Left + rowBlocks[i].Width))
                    {
                        block.Left = dropPoint.X;
                        break;
                    }
                    else if (rowBlocks[i].Left + rowBlocks[i].Width + block.Width <= rowBlocks[i + 1].Left &&
                        dropPoint.X <= rowBlocks[i + 1].Left)
                    {
                        block.Left = rowBlocks[i].Left + rowBlocks[i].Width;
                        break;
                    }
                }

                // A drop at or past the right end of the last block keeps the drop point,
                // overriding both the default and any gap found above.
                if (rowBlocks.Count != 0)
                {
                    if (dropPoint.X >= (rowBlocks[rowBlocks.Count - 1].Left + rowBlocks[rowBlocks.Count - 1].Width))
                    {
                        block.Left = dropPoint.X;
                    }
                }
            }
            // Cleared whether or not a block was made, so every drop ends the pressed-mouse state.
            鼠标按住 = false;
        }

        private void 效果层背景_DragOver(object sender, DragEventArgs e)
        {
            // Every drag over the layer is shown as a move, whatever data it carries.
            e.Effect = DragDropEffects.Move;
        }

        private void 效果层背景_DragEnter(object sender, DragEventArgs e)
        {
            // On entry, only drags that offer text data get the move effect.
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
        }
        /// <summary>
        /// Leaving a block resets the cursor and hides both effect guide lines and the yidong
        /// control.
        /// </summary>
        private void 效果素材块_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
            效果线1.Visible = false;
            效果线2.Visible = false;
            yidong.Visible = false;
        }
        private void 动作层_Paint(object sender, PaintEventArgs e)
        {
        }
        private void 动作预览_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Creates a folder named after the name chosen in the dialog, with a 素材 subfolder, resets
        /// the editor to one empty effect, and writes a fresh visdata5.ivd there. checkBox2 is
        /// cleared for the duration and restored afterwards, whether or not the dialog is
        /// confirmed.
        /// </summary>
        private void NewProject_Click(object sender, EventArgs e)//创建新工程
        {
            bool wasDetailed = false;
            if (checkBox2.Checked)
            {
                checkBox2.Checked = false;
                wasDetailed = true;
            }
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = 根目录;
            sfd.Filter = "|*.-";
            DialogResult dr = sfd.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // The chosen name loses its extension and becomes a folder. Picking Show.x inside
                // folder A gives folder A\Show, with the project file A\Show\visdata5.ivd.
                string NewPath = Path.GetDirectoryName(sfd.FileName) + "\\" + Path.GetFileNameWithoutExtension(sfd.FileName);
                if (!Directory.Exists(NewPath + "\\素材"))
                {
                    Directory.CreateDirectory(NewPath + "\\素材");
                }
                sfd.FileName = NewPath + "\\visdata5.ivd";//This one is the only file you save to file
                // The new project starts as a zeroed buffer of 10485760 bytes, which is 2560 pages
                // of 4096.
                总工程 = new byte[10485760];
                byte[] tagBytes = System.Text.Encoding.Default.GetBytes("ISD2048");
                int tagLength = tagBytes.Length;
                if (tagLength > 16) tagLength = 16;
                // Byte 10 is nonzero here, so opening this file later skips 读取加层效果文件.
                总工程[10] = 20;
                ByteCopy(总工程, 0, tagBytes, 0, tagLength);
                // The table gets start page 7 for effect 0 and 14 as its end. 添加一个效果 below reads
                // the 7 back and writes 14 again, giving the first effect pages 7 to 13 (offsets
                // 28672 to 57343).
                ByteCopy(总工程, 24578, 7, 2);
                ByteCopy(总工程, 24580, 14, 2);
                // The file is created now but written only at the end, after the setup calls below
                // have filled 总工程.
                System.IO.FileStream stream = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create,
                    System.IO.FileAccess.Write, System.IO.FileShare.None);
                label27.Text = sfd.FileName;
                文件路径 = sfd.FileName;
                非音频列表.Items.Clear();
                // Block labels are collected first and removed afterwards, so the Controls
                // collection is not changed while it is being enumerated.
                List<System.Windows.Forms.Control> blocks = new List<System.Windows.Forms.Control>();
                foreach (Control c in 动作层背景.Controls)
                {
                    if (c is System.Windows.Forms.Label)
                    {
                        blocks.Add(c);
                    }
                }
                foreach (Control c in blocks)
                {
                    动作层背景.Controls.Remove(c);
                }
                foreach (Control c in 效果层背景.Controls)
                {
                    if (c is System.Windows.Forms.Label)
                    {
                        blocks.Add(c);
                    }
                }
                foreach (Control c in blocks)
                {
                    效果层背景.Controls.Remove(c);
                }
                效果选中 = 0;
                素材修改保存 = false;
                // 效果文件 gets the 7 empty pages that one new effect occupies, the same amount 添加一个效果
                // reserves in 总工程.
                效果文件 = new byte[7 * 4096];
                添加一个效果();
                非音频列表.Items[0].Selected = true;
                // 配置 is reset to 12288 bytes, the length 保存工程 copies back to offset 4096, so no
                // configuration from a previous project carries over.
                配置 = new byte[12288];
                //清空灯控配置
                打开灯具配置();
                读取效果文件();
                读取继电器数据();
                加载效果到选择框();
                场景读取效果(0);
                场景有内容字变红();
                效果选中 = 0;
                // No recording of the new project is current until one is selected.
                录制列表.Tag = null;
                加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
                加载调光通道();
                // Each list is first set to another index and then to its target, so
                // SelectedIndexChanged fires and its handler reruns even when the target equals
                // the current index. 场景循环模式 is only set to index 1.
                默认场景.SelectedIndex = 1;
                默认场景.SelectedIndex = 7;
                墙板系统12.SelectedIndex = 1;
                墙板系统12.SelectedIndex = 0;
                墙板系统5.SelectedIndex = 1;
                墙板系统5.SelectedIndex = 0;
                通道模式.SelectedIndex = 1;
                通道模式.SelectedIndex = 0;
                场景循环模式.SelectedIndex = 1;
                加载中心偏移配置();
                // Byte 153 is zero in a fresh buffer, so 效果倍率 is called with 1.
                效果倍率((int)总工程[153] + 1);
                // All 10485760 bytes are written. The first effect needed only 14 pages, so 添加一个效果
                // did not grow the buffer.
                stream.Write(总工程, 0, 总工程.Length);
                stream.Close();
            }
            if (wasDetailed) checkBox2.Checked = true;
        }

        /// <summary>
        /// Copies the configuration, 灯控参数 and 场景调光使能 arrays into their fixed offsets in 总工程. It
        /// only updates the buffer; 保存文件 writes the file. Each copy reaches as far as its array's
        /// length. A 灯控参数 longer than 176 bytes would run past offset 192 and be partly overwritten
        /// by the next copy.
        /// </summary>
        private void 保存工程()
        {
            //将配置读入总工程
            ByteCopy(总工程, 4096, 配置, 0, 配置.Length);
            //将灯控参数读入总工程
            ByteCopy(总工程, 16, 灯控参数, 0, 灯控参数.Length);
            //将场景调光使能读入总工程
            ByteCopy(总工程, 192, 场景调光使能, 0, 场景调光使能.Length);
        }

        /// <summary>
        /// Reads the chosen .ivd file whole into 总工程 and converts older layouts in place. It
        /// rebuilds the effect list from the pointer table and the stored titles, loads effect 0
        /// into 效果文件, and then lets each loader take its part of the buffer. checkBox2 is cleared
        /// during the load and restored afterwards.
        /// </summary>
        private void OpenProject_Click(object sender, EventArgs e)//打开工程
        {
            bool wasDetailed = false;
            if (checkBox2.Checked)
            {
                checkBox2.Checked = false;
                wasDetailed = true;
            }
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "请选择要打开的文件";
            dialog.Multiselect = false;

            //设置文件类型  
            dialog.Filter = "配置文件|*.ivd";

            //设置默认文件类型显示顺序  
            dialog.FilterIndex = 2;

            //保存对话框是否记忆上次打开的目录  
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                label27.Text = filePath = dialog.FileName;
                文件路径 = dialog.FileName;
                fileName = dialog.SafeFileName;
                type = Path.GetExtension(fileName);
                using (FileStream fs = new FileStream(filePath, System.IO.FileMode.OpenOrCreate, FileAccess.Read))
                {
                    总工程 = new byte[0];
                    // The buffer takes the exact file length. Offsets read below assume the file
                    // reaches past the pointer table and every effect's last page.
                    System.Array.Resize<byte>(ref 总工程, (int)fs.Length);
                    int readCount = fs.Read(总工程, 0, (int)fs.Length);
                    int 效果数 = 0;//存储总文件中指针索引个数
                    int 第一个指针 = 0;//存储当前效果文件数据的起始位置
                    int 下一个指针 = 0;//存储当前文件数据结束位置
                    非音频列表.Items.Clear();
                    // Two bytes at 24576 hold the number of effects. Start pages follow from
                    // 24578, and entry i + 1 also serves as the end of effect i.
                    效果数 = ByteCopy(效果数, 总工程, 24576, 2);
                    //展示存在的效果
                    int 页数;
                    byte[] 标签字节 = new byte[7];
                    this.ByteCopy(标签字节, 0, 总工程, 0, 7);
                    string 标签 = System.Text.Encoding.Default.GetString(标签字节);
                    // A file without the ISD2048 tag is converted from the 5.0 layout first, and a
                    // zero byte 10 then triggers the layer renumbering. A file needing both goes
                    // through them in this order, so a record on layer 6 becomes 11 and then 31.
                    if (标签 != "ISD2048") 读取5_0效果文件();
                    if (总工程[10] == 0) 读取加层效果文件();
                    // Each effect adds a list row numbered from 1. Its pages are copied into 效果文件
                    // only so the 26-byte title at bytes 6 to 31 can be read; that title, with
                    // zeros stripped, replaces the default name.
                    for (int 效果号 = 0; 效果号 < 效果数; 效果号++)
                    {
                        string 序号 = (非音频列表.Items.Count + 1).ToString();
                        string name = "效果" + 序号;
                        ListViewItem 行 = new ListViewItem();
                        行 = 非音频列表.Items.Add(序号);
                        行.SubItems.Add(name);
                        第一个指针 = ByteCopy(第一个指针, 总工程, 24578 + 效果号 * 2, 2);
                        下一个指针 = ByteCopy(下一个指针, 总工程, 24578 + (效果号 + 1) * 2, 2);
                        // The page count is the difference of neighbouring start pages. Starts 7
                        // and 14 give 7 pages, or 28672 bytes.
                        页数 = 下一个指针 - 第一个指针;
                        Array.Resize<byte>(ref 效果文件, 页数 * 4096);
                        this.ByteCopy(效果文件, 0, 总工程, 第一个指针 * 4096, 页数 * 4096);

                        //加载每个效果数据的标题(备注)
                        byte[] 标题字节 = new byte[28];
                        this.ByteCopy(标题字节, 0, 效果文件, 6, 26);
                        string 标题 = System.Text.Encoding.Default.GetString(标题字节).Replace("\0", "");
                        非音频列表.Items[效果号].SubItems[1].Text = 标题;
                    }
                    ByteCopy(总工程, 24576, 效果数, 2);
                    //展示工作区效果数据列表 
                    第一个指针 = ByteCopy(第一个指针, 总工程, 24578, 2);
                    下一个指针 = ByteCopy(下一个指针, 总工程, 24580, 2);
                    页数 = 下一个指针 - 第一个指针;
                    Array.Resize<byte>(ref 效果文件, 页数 * 4096);
                    this.ByteCopy(效果文件, 0, 总工程, 第一个指针 * 4096, 页数 * 4096);
                    // The 12288 configuration bytes at 4096 fill 配置 before the loaders below run.
                    // 打开5_0灯具配置 runs first for untagged files.
                    this.ByteCopy(配置, 0, 总工程, 4096, 12288);


                    if (标签 != "ISD2048") 打开5_0灯具配置();
                    素材修改保存 = false;
                    // Zoom goes back to 1, and 效果倍率 below then applies the scale stored at byte
                    // 153.
                    放大倍率 = 1;
                    打开灯具配置();
                    读取效果文件();
                    if (标签 != "ISD2048") 读取5_0继电器数据(); else 读取继电器数据();
                    加载效果到选择框();
                    场景读取效果(选中场景);
                    场景有内容字变红();
                    效果选中 = 0;
                    // No recording of the opened project is current until one is selected.
                    录制列表.Tag = null;
                    加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
                    加载灯控参数();
                    加载调光通道();
                    加载红外码();
                    加载墙板码();
                    加载点歌码();
                    冲突分析();
                    加载中心偏移配置();
                    加载自定义参数();
                    导入索引();
                    效果倍率((int)总工程[153] + 1);
                    // The first row is selected only if the list has any rows. Tag is set to 0 in
                    // either case, the index of the effect now in 效果文件.
                    if (非音频列表.Items.Count > 0)
                    {
                        非音频列表.SelectedItems.Clear();
                        非音频列表.Items[0].Selected = true;
                    }
                    非音频列表.Tag = 0;
                }
            }
            if (wasDetailed) checkBox2.Checked = true;
        }

        /// <summary>
        /// Switches the working effect. The blocks shown now are saved into 总工程 first; then the
        /// chosen effect's pages are copied into 效果文件 and redrawn. The zoom is forced to 1 around
        /// the save and reload and restored afterwards.
        /// </summary>
        private async void 非音频列表_SelectedIndexChanged(object sender, EventArgs e)//选中效果
        {
            if (非音频列表.SelectedItems.Count > 0)
            {
                int scale = 放大倍率;
                效果倍率(1);
                // When 删除状态 is set, the shown blocks are not saved back before switching.
                if (删除状态 == false)
                {
                    // These run while 效果选中 and the list Tag still hold the previously shown
                    // effect.
                    保存块到工程();
                    保存滑步组();
                    删除状态 = false;
                }
                int i = 非音频列表.SelectedItems[0].Index;
                非音频列表.Tag = i;
                效果选中 = i;
                int 第一个指针 = 0;
                int 下一个指针 = 0;
                // Same table rule as in opening: entries i and i + 1 at 24578 give the start page
                // and the end page.
                第一个指针 = ByteCopy(第一个指针, 总工程, 24578 + i * 2, 2);
                下一个指针 = ByteCopy(下一个指针, 总工程, 24578 + (i + 1) * 2, 2);
                int len = 下一个指针 - 第一个指针;
                Array.Resize<byte>(ref 效果文件, len * 4096);
                this.ByteCopy(效果文件, 0, 总工程, 第一个指针 * 4096, len * 4096);
                读取效果文件();
                效果倍率(scale);
                生成点击同步文件();
                切换第一步();
                // Music is reloaded only when the music area is shown. The await lets the UI keep
                // running while it loads.
                if (音乐扩展区.Visible)
                {
                    await 加载音乐();
                }
            }
        }

        /// <summary>
        /// For files whose byte 10 is zero, renumbers layers in every effect of 总工程. A layer of 11
        /// or more gets 20 added, so 11 becomes 31, the first value 读取效果文件 puts on the effect
        /// layer; layers 1 to 10 stay on the action layer. Each effect is copied out, changed and
        /// written back to the same pages.
        /// </summary>
        private void 读取加层效果文件()
        {
            int 效果数 = 0;//存储总文件中指针索引个数
            int 第一个指针 = 0;//存储当前效果文件数据的起始位置
            int 下一个指针 = 0;//存储当前文件数据结束位置
            效果数 = ByteCopy(效果数, 总工程, 24576, 2);
            //展示存在的效果
            int len;
            // The one-byte array is resized to each effect's pages before it is used.
            byte[] 效果数据 = new byte[] { (byte)13 };
            for (int 效果号 = 0; 效果号 < 效果数; 效果号++)
            {
                第一个指针 = ByteCopy(第一个指针, 总工程, 24578 + 效果号 * 2, 2);
                下一个指针 = ByteCopy(下一个指针, 总工程, 24578 + (效果号 + 1) * 2, 2);
                len = 下一个指针 - 第一个指针;
                Array.Resize<byte>(ref 效果数据, len * 4096);
                this.ByteCopy(效果数据, 0, 总工程, 第一个指针 * 4096, len * 4096);

                // Only the low byte of the record count at offset 34 is read, and that value is
                // written back over both bytes of the field.
                int 素材数量 = 效果数据[34];
                this.ByteCopy(效果数据, 34, 素材数量, 2);
                for (int i = 0; i < 素材数量; i++)
                {
                    // Records with layer 0 are skipped rather than ending the scan, unlike 读取效果文件,
                    // which stops at the first one.
                    if (效果数据[4096 + 32 * i] != 0)
                    {
                        int 层号 = 效果数据[4096 + 32 * i];
                        if (层号 < 11)
                        {

                        }
                        else
                        {
                            // The byte cast keeps only the low 8 bits, so a layer of 236 would
                            // become 0.
                            层号 += 20;
                            效果数据[4096 + 32 * i] = (byte)层号;
                        }
                    }
                }
                this.ByteCopy(总工程, 第一个指针 * 4096, 效果数据, 0, len * 4096);
            }
        }
        /// <summary>
        /// Converts effects from the untagged 5.0 layout in place. Each record's start is
        /// multiplied by 4, and layers of 5 or more get 5 added, so 5 becomes 10 and 6 becomes 11
        /// while 1 to 4 stay. Like 读取加层效果文件, it copies each effect out, edits it and writes it back
        /// to the same pages.
        /// </summary>
        private void 读取5_0效果文件()
        {
            int 效果数 = 0;//存储总文件中指针索引个数
            int 第一个指针 = 0;//存储当前效果文件数据的起始位置
            int 下一个指针 = 0;//存储当前文件数据结束位置
            效果数 = ByteCopy(效果数, 总工程, 24576, 2);
            //展示存在的效果
            int len;
            byte[] 效果数据 = new byte[] { (byte)13 };
            for (int 效果号 = 0; 效果号 < 效果数; 效果号++)
            {
                第一个指针 = ByteCopy(第一个指针, 总工程, 24578 + 效果号 * 2, 2);
                下一个指针 = ByteCopy(下一个指针, 总工程, 24578 + (效果号 + 1) * 2, 2);
                len = 下一个指针 - 第一个指针;
                Array.Resize<byte>(ref 效果数据, len * 4096);
                this.ByteCopy(效果数据, 0, 总工程, 第一个指针 * 4096, len * 4096);

                int 素材数量 = 效果数据[34];
                this.ByteCopy(效果数据, 34, 素材数量, 2);
                for (int i = 0; i < 素材数量; i++)
                {
                    if (效果数据[4096 + 32 * i] != 0)
                    {
                        int sourceIndex = 0;
                        // The start in bytes 1 and 2 is scaled by 4, so a stored 30 becomes 120.
                        // That is the offset 读取效果文件 adds to 效果预览.Width to place the block.
                        sourceIndex = ByteCopy(sourceIndex, 效果数据, 4096 + 32 * i + 1, 2);
                        this.ByteCopy(效果数据, 4096 + 32 * i + 1, sourceIndex * 4, 2);
                        int 层号 = 效果数据[4096 + 32 * i];
                        if (层号 < 5)
                        {

                        }
                        else
                        {
                            层号 += 5;
                            效果数据[4096 + 32 * i] = (byte)层号;
                        }
                    }
                }
                this.ByteCopy(总工程, 第一个指针 * 4096, 效果数据, 0, len * 4096);
            }
        }

        /// <summary>
        /// Rebuilds both layers from 效果文件. Every existing block label is removed; then one Label is
        /// made per record, placed by its stored start, layer and length, and colored by the type
        /// of the matching file in the 素材 folder. A block with no such file is dropped. Finally the
        /// previews and playback markers are reset.
        /// </summary>
        private void 读取效果文件()//选中效果
        {
            List<System.Windows.Forms.Control> blocks = new List<System.Windows.Forms.Control>();
            foreach (Control c in 动作层背景.Controls)
            {
                if (c is System.Windows.Forms.Label)
                {
                    blocks.Add(c);
                }
            }
            foreach (Control c in blocks)
            {
                动作层背景.Controls.Remove(c);
            }
            foreach (Control c in 效果层背景.Controls)
            {
                if (c is System.Windows.Forms.Label)
                {
                    blocks.Add(c);
                }
            }
            foreach (Control c in blocks)
            {
                效果层背景.Controls.Remove(c);
            }

            // Records are 32 bytes each, from offset 4096. Byte 0 is the layer (0 ends the list),
            // bytes 1–2 the start, bytes 3 and 30 the low and high bytes of the length, and bytes
            // 4–29 the 26-byte name.
            int recordCount = 0;
            recordCount = ByteCopy(recordCount, 效果文件, 34, 2);
            int 不存在移除 = 0;
            for (int j = 0; j < recordCount; j++)
            {
                if (效果文件[4096 + 32 * j] != 0)//有可能起始位置为空
                {
                    System.Windows.Forms.Label titleLabel = new System.Windows.Forms.Label();
                    titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                    titleLabel.Height = 效果刻度.Height - 3;
                    int start = 0;
                    start = ByteCopy(start, 效果文件, 4096 + 32 * j + 1, 2);
                    // Stored starts are offsets; 效果预览.Width is added to get the Left on the layer.
                    titleLabel.Left = start + 效果预览.Width;
                    int rowId = 效果文件[4096 + 32 * j];
                    // Layers below 31 go to the action layer at row layer − 1, two pixels per
                    // length unit. Layers of 31 and above go to the effect layer at row layer −
                    // 31, four pixels per unit. Example: layer 33 with byte 3 = 44 and byte 30 = 1
                    // has length 300, giving row 2 and a width of 1200.
                    if (rowId < 31)
                    {
                        titleLabel.Parent = 动作层背景;
                        动作层背景.Controls.Add(titleLabel);
                        int units = 效果文件[4096 + 32 * j + 3] + 256 * 效果文件[4096 + 32 * j + 30];
                        titleLabel.Width = units * 2;
                        titleLabel.Top = (rowId - 1) * 效果刻度.Height + 2;
                        titleLabel.MouseMove += label27_MouseMove;
                        titleLabel.MouseDown += label27_MouseDown;
                        titleLabel.MouseUp += label27_MouseUp;
                        titleLabel.MouseLeave += label27_MouseLeave;
                    }
                    else
                    {
                        titleLabel.Parent = 效果层背景;
                        效果层背景.Controls.Add(titleLabel);
                        int units = 效果文件[4096 + 32 * j + 3] + 256 * 效果文件[4096 + 32 * j + 30];
                        titleLabel.Width = units * 4;
                        titleLabel.Top = (rowId - 11 - 20) * 效果刻度.Height + 2;
                        titleLabel.MouseMove += 效果素材块_MouseMove;
                        titleLabel.MouseDown += 效果素材块_MouseDown;
                        titleLabel.MouseUp += 效果素材块_MouseUp;
                        titleLabel.MouseLeave += 效果素材块_MouseLeave;
                    }
                    titleLabel.Visible = true;
                    titleLabel.BorderStyle = BorderStyle.FixedSingle;
                    byte[] nameBytes = new byte[28];
                    this.ByteCopy(nameBytes, 0, 效果文件, 4096 + 32 * j + 4, 26);
                    string blockName = System.Text.Encoding.Default.GetString(nameBytes).Replace("\0", "");
                    titleLabel.Text = blockName;
                    // If the 素材 folder is missing, the method returns at once. Later records are
                    // not read, the count at 34 is not updated, the resets at the end do not run,
                    // and the label just added keeps no color.
                    DirectoryInfo directory = new DirectoryInfo(Path.GetDirectoryName(文件路径) + "\\素材\\");
                    if (directory.Exists == false)
                    {
                        return;
                    }
                    bool exist = false;
                    // A file matches when its name minus the last four characters equals the block
                    // name. Its last three characters, upper-cased, choose the color: SOM action,
                    // SOR recording, SOE effect, anything else stepping. If several files share
                    // the base name, the last one listed decides the color.
                    foreach (FileInfo fi in directory.GetFiles())
                    {
                        if (fi.Name.Length > 3)
                        {
                            string baseName = fi.Name.Substring(0, fi.Name.Length - 4);
                            string fileType = fi.Name.Substring(fi.Name.Length - 3, 3).ToUpper();
                            if (blockName == baseName)
                            {
                                if (fileType == "SOM")
                                {
                                    titleLabel.BackColor = 动作颜色;
                                }
                                else if (fileType == "SOR")
                                {
                                    titleLabel.BackColor = 录制颜色;
                                }
                                else if (fileType == "SOE")
                                {
                                    titleLabel.BackColor = 效果颜色;
                                }
                                else
                                {
                                    titleLabel.BackColor = 滑步颜色;
                                    string extension = ".SOS";
                                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                                    ofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + titleLabel.Text + extension;
                                    string path = ofd.FileName;
                                    // For stepping material, a nonzero byte 47 in the .SOS file of
                                    // the same name turns blocks on layer 31 or above to the
                                    // rhythm color. Action-layer blocks keep the stepping color.
                                    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                                    {
                                        byte[] material = new byte[fs.Length];
                                        int readCount = fs.Read(material, 0, (int)fs.Length);
                                        fs.Close();
                                        if (material[47] > 0 && rowId >= 31) titleLabel.BackColor = 节奏颜色;
                                    }
                                }
                                exist = true;
                            }
                        }
                    }

                    titleLabel.Show();
                    // A block whose material file is gone is taken off its layer and counted; the
                    // stored record count is reduced by that number after the loop.
                    if (!exist)
                    {
                        if (rowId < 31) 动作层背景.Controls.Remove(titleLabel); else 效果层背景.Controls.Remove(titleLabel);
                        不存在移除++;
                    }

                    显示预埋步数(titleLabel);
                }
                else
                {
                    break;
                }
            }
            ByteCopy(效果文件, 34, recordCount - 不存在移除, 2);//自动移除不存在素材的实例
            // Playback lines go back to X = 75, and the playback maxima to 76. The music line also
            // follows the music area's horizontal scroll, whose AutoScrollPosition.X is zero or
            // negative. Both previews are switched off and their layers re-enabled.
            播放起始线1.Left = 75;
            音乐起始线1.Left = 75 + 音乐区.AutoScrollPosition.X;
            播放起始线2.Left = 75;
            效果播放最大值 = 76;
            动作播放最大值 = 76;
            动作预览.BackColor = Color.Gainsboro;
            动作预览.Text = "预览";
            动作线1.Visible = false;
            动作背景线1.Visible = false;
            音乐线1.Visible = false;
            音乐线2.Visible = false;
            演示.Enabled = false;
            动作层背景.Enabled = true;
            效果层.Enabled = true;
            同步演示定时.Enabled = false;

            效果预览.BackColor = Color.Gainsboro;
            效果预览.Text = "预览";
            演示.Enabled = false;
            效果线1.Visible = false;
            效果层背景.Enabled = true;
            动作层.Enabled = true;
            效果预览.Checked = false;
            动作预览.Checked = false;

            fugai = new byte[fsize];
        }
        private void 效果层背景_Paint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Appends one empty effect: a list row named 效果N, a new table entry and 7 zeroed pages
        /// after the current last effect. Example: with 2 effects and the table 7, 14, 21, the
        /// count becomes 3 and the new effect starts at page 21. Its end, 28, is written, 总工程 grows
        /// to at least 28 × 4096 = 114688 bytes, and pages 21 to 27 are cleared. 效果文件 and the
        /// selection are not changed.
        /// </summary>
        private void 添加一个效果()
        {
            string number = (非音频列表.Items.Count + 1).ToString();
            string name = "效果" + number;
            ListViewItem item = new ListViewItem();
            item = 非音频列表.Items.Add(number);
            item.SubItems.Add(name);
            int effectCount = 0;
            effectCount = ByteCopy(effectCount, 总工程, 24576, 2);
            int 指针数值 = 0;
            effectCount++;
            指针数值 = ByteCopy(指针数值, 总工程, 24576 + effectCount * 2, 2);
            // The new effect's own start is the old closing pointer. Its 7 pages are written
            // empty there, and the project grows to hold them.
            this.ByteCopy(总工程, 24576 + (effectCount + 1) * 2, 指针数值 + 7, 2);
            this.ByteCopy(总工程, 24576, effectCount, 2);
            System.Array.Resize(ref 总工程, Math.Max(总工程.Length, (指针数值 + 7) * 4096));
            ByteCopy(总工程, 指针数值 * 4096, new byte[7 * 4096], 0, 7 * 4096);
        }
        private void button14_Click_1(object sender, EventArgs e)
        {
            // Adds an effect and selects the new last row.
            添加一个效果();
            非音频列表.SelectedItems.Clear();
            非音频列表.Items[非音频列表.Items.Count - 1].Selected = true;
        }

        /// <summary>
        /// Puts all editor state back into 总工程 and writes it out. Stepping blocks get their base
        /// color back and previews are stopped. The tag and byte 10 = 20 are set so the file
        /// reopens without conversion. Each save routine copies its data into the buffer before 滑步组
        /// is appended.
        /// </summary>
        private void 保存文件()
        {
            foreach (Label block in 滑步颜色块)
            {
                block.BackColor = 滑步颜色;
            }
            动作预览.BackColor = Color.Gainsboro;
            动作预览.Text = "预览";
            动作线1.Visible = false;
            动作背景线1.Visible = false;
            音乐线1.Visible = false;
            音乐线2.Visible = false;
            演示.Enabled = false;
            动作层背景.Enabled = true;
            效果层.Enabled = true;
            同步演示定时.Enabled = false;

            效果预览.BackColor = Color.Gainsboro;
            效果预览.Text = "预览";
            演示.Enabled = false;
            效果线1.Visible = false;
            效果层背景.Enabled = true;
            动作层.Enabled = true;
            动作演示.Enabled = false;
            效果预览.Checked = false;
            动作预览.Checked = false;


            工具栏.Enabled = true;

            fugai = new byte[fsize];

            byte[] tagBytes = System.Text.Encoding.Default.GetBytes("ISD2048");
            int tagLength = tagBytes.Length;
            if (tagLength > 16) tagLength = 16;
            this.ByteCopy(总工程, 0, tagBytes, 0, tagLength);
            总工程[10] = 20;

            保存块到工程();
            保存工程();
            保存继电器数据();
            保存滑步组();
            保存中心偏移配置();
            int projectLength = 总工程.Length;
            // The stepping group is appended after the project, which 保存块到工程 has cut back to
            // the end of its last effect, so it replaces the group an earlier save appended.
            Array.Resize<byte>(ref 总工程, 总工程.Length + 滑步组.Length);
            this.ByteCopy(总工程, projectLength, 滑步组, 0, 滑步组.Length);
            // The SaveFileDialog is never shown; it only carries the path.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = label27.Text;
            // A path ending in 4.ivd, in any letter case, is redirected to visdata5.ivd in the
            // same folder, so that file is not written over. The path in label27 must be at least
            // 5 characters long for the Substring call.
            string ending = label27.Text.ToLower();
            ending = ending.Substring(ending.Length - 5, 5);
            if (ending == "4.ivd")
            {
                string folder = Path.GetDirectoryName(sfd.FileName);
                sfd.FileName = folder + "\\visdata5.ivd";//Only you can save it into this file
            }
            System.IO.FileStream fs = new System.IO.FileStream(sfd.FileName, System.IO.FileMode.Create,
                    System.IO.FileAccess.Write, System.IO.FileShare.None);
            // Byte 7 gets the file size in whole pages, counted after 滑步组 was appended and rounded
            // down. For example, 122880 + 1000 bytes gives 30.
            this.ByteCopy(总工程, 7, 总工程.Length / 4096, 2);
            fs.Write(总工程, 0, 总工程.Length);
            fs.Close();
        }

        private void SaveProject_Click(object sender, EventArgs e)
        {
            // label27 holds the project path after New or Open. 工程修改保存 is cleared before the save,
            // and checkBox2 is toggled off around it as in New and Open.
            if (label27.Text != ".")//打开的有调用时
            {
                bool wasDetailed = false;
                if (checkBox2.Checked)
                {
                    checkBox2.Checked = false;
                    wasDetailed = true;
                }
                工程修改保存 = false;
                保存文件();
                MessageBox.Show("保存成功");

                if (wasDetailed) checkBox2.Checked = true;
            }
        }
        private void 素材删除_Opening(object sender, CancelEventArgs e)
        {
            // Menu item 2 is enabled only when two or more blocks are in 素材选中表.
            if (素材选中表.Count < 2) 素材删除.Items[2].Enabled = false; else 素材删除.Items[2].Enabled = true;
        }

        /// <summary>
        /// With fewer than two selected blocks, the one stored in 素材删除.Tag is removed. Otherwise
        /// every block in 素材选中表 is removed and the selection is cleared. Each block is removed from
        /// both layers, since only one of them holds it. Only the labels go; 效果文件 is not changed
        /// here.
        /// </summary>
        private void 删除ToolStripMenuItem_Click(object sender, EventArgs e)//解除素材绑定
        {
            if (素材选中表.Count < 2)
            {
                效果层背景.Controls.Remove(素材删除.Tag as Label);
                动作层背景.Controls.Remove(素材删除.Tag as Label);
            }
            else
            {
                foreach (Label block in 素材选中表)
                {
                    效果层背景.Controls.Remove(block);
                    动作层背景.Controls.Remove(block);
                }
                素材选中表.Clear();
            }
        }
        /// <summary>
        /// A right-click on a selected stepping item stores its name in contextMenuStrip2.Tag and
        /// opens that menu at the pointer.
        /// </summary>
        private void 滑步跑马素材2_MouseUp(object sender, MouseEventArgs e)
        {
            if (滑步跑马素材2.SelectedItems.Count > 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    this.contextMenuStrip2.Tag = this.滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
                    this.contextMenuStrip2.Show(this.滑步跑马素材2, e.Location);
                }
            }
        }
        private void 素材区_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Same as the stepping list, for the effect-layer material list.
        /// </summary>
        private void 效果层素材2_MouseUp(object sender, MouseEventArgs e)
        {
            if (效果层素材2.SelectedItems.Count > 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    this.contextMenuStrip2.Tag = this.效果层素材2.SelectedItems[0].SubItems[1].Text;
                    this.contextMenuStrip2.Show(this.效果层素材2, e.Location);
                }
            }
        }

        /// <summary>
        /// Same as the stepping list, for the action-layer material list.
        /// </summary>
        private void 动作层素材2_MouseUp(object sender, MouseEventArgs e)
        {
            if (动作层素材2.SelectedItems.Count > 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    this.contextMenuStrip2.Tag = this.动作层素材2.SelectedItems[0].SubItems[1].Text;
                    this.contextMenuStrip2.Show(this.动作层素材2, e.Location);
                }
            }
        }

        /// <summary>
        /// With an effect selected, a right-click opens the rename menu and stores the effect's
        /// name in contextMenuStrip2.Tag, where the rename handler reads it back. With none
        /// selected, it opens the import menu.
        /// </summary>
        private void 非音频列表_MouseUp(object sender, MouseEventArgs e)
        {
            if (非音频列表.SelectedItems.Count > 0)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    this.contextMenuStrip2.Tag = this.非音频列表.SelectedItems[0].SubItems[1].Text;
                    this.效果重命名.Show(this.非音频列表, e.Location);
                }
            }
            else
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    this.效果导入.Show(this.非音频列表, e.Location);
                }
            }
        }

        /// <summary>
        /// After the rename dialog is confirmed, the name is taken from contextMenuStrip2.Tag,
        /// which held the old name before the dialog opened. It is shown in the list and written as
        /// the 26-byte title at bytes 6 to 31 of 效果文件. Longer encodings are cut at 26 bytes and
        /// shorter ones zero-padded. Only the working copy changes here, not 总工程.
        /// </summary>
        private void 重命名ToolStripMenuItem1_Click(object sender, EventArgs e)//重命名
        {
            重命名 dialog = new 重命名(this);
            dialog.ShowDialog();

            if (dialog.queren)
            {
                string newName = contextMenuStrip2.Tag.ToString();
                非音频列表.SelectedItems[0].SubItems[1].Text = newName;
                byte[] title = System.Text.Encoding.Default.GetBytes(newName);
                Array.Resize<byte>(ref title, 26);
                this.ByteCopy(效果文件, 6, title, 0, 26);
            }
        }

        private void 效果重命名_Opening(object sender, CancelEventArgs e)
        {
        }

        private void 循环模式_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any change of loop mode saves the effect setting into the selected scene at once.
            效果保存到场景(选中场景);
        }

        /// <summary>
        /// Fills seven effect choosers with "-" followed by every effect name, so effect i appears
        /// at index i + 1 and index 0 holds "-".
        /// </summary>
        private void 加载效果到选择框()
        {
            高音效果选择.Items.Clear();
            非音频效果选择.Items.Clear();
            低频效果选择1.Items.Clear();
            低频效果选择2.Items.Clear();
            低频效果选择3.Items.Clear();
            低频效果选择4.Items.Clear();
            低频效果选择5.Items.Clear();

            高音效果选择.Items.Add("-");
            非音频效果选择.Items.Add("-");
            低频效果选择1.Items.Add("-");
            低频效果选择2.Items.Add("-");
            低频效果选择3.Items.Add("-");
            低频效果选择4.Items.Add("-");
            低频效果选择5.Items.Add("-");
            for (int i = 0; i < 非音频列表.Items.Count; i++)
            {
                高音效果选择.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                非音频效果选择.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                低频效果选择1.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                低频效果选择2.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                低频效果选择3.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                低频效果选择4.Items.Add(非音频列表.Items[i].SubItems[1].Text);
                低频效果选择5.Items.Add(非音频列表.Items[i].SubItems[1].Text);
            }
        }
    }
}
