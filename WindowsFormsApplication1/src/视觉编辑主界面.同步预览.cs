/*
 * Builds the synchronized preview by turning the blocks on the effect and action timelines into a
 * buffer of fsize-byte frames, then starting the preview timers. The effect pass writes no frame
 * data. It only records, in tongbufugai, the output addresses that effect blocks cover. The action
 * pass copies step data from each block's material file into 临时文件 at half-cell frame positions,
 * records each written address in tongbu and marks the writing group of each byte in fugai. Blocks
 * that carry the device group are read a third time, and their per-step levels scale the slide
 * channels. The frames end up in 同步演示 and the project's grouped data in 演示文件, and the timers are
 * enabled only after both are set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面
    {
        /// <summary>
        /// 保存块到工程 and 保存滑步组 run before 总工程 and 滑步组 are read further down. Every list and buffer
        /// this method fills is rebuilt from scratch on each call.
        /// </summary>
        private void 加载同步预览()
        {
            // 滑步次数 is recounted on every call: the loop over 滑步颜色块 adds one for each slide block
            // that lies left of the start line.
            滑步次数 = 0;
            保存块到工程();
            保存滑步组();
            double 步速计数器;
            步速计数器 = 0;
            // Maps the BPM list index to a rate: 0 gives 60, 1 gives 120, 2 gives 150 and 3 gives
            // 600. Any other index leaves the rate at 0.
            if (BPM.SelectedIndex == 0)
                步速计数器 = 60;
            if (BPM.SelectedIndex == 1)
                步速计数器 = 120;
            if (BPM.SelectedIndex == 2)
                步速计数器 = 150;
            if (BPM.SelectedIndex == 3)
                步速计数器 = 600;

           
            // The interval is 600 divided by the rate, so index 1 gives 600/120 = 5 and index 3
            // gives 1.
            int time间隔 = (int)(600 / 步速计数器);
            // 播放计数 keeps this interval, and the effect pass multiplies its buffer size by it.
            播放计数 = time间隔;

            // While the preview runs, the action layer is disabled and 效果预览 becomes a red stop
            // button.
            动作层背景.Enabled = false;
            效果预览.Text = "停止";
            效果预览.BackColor = Color.DarkRed;
            // Snaps the effect line up to the next whole cell of 4·放大倍率 pixels past the 75-pixel
            // margin. With 放大倍率 2 and the start line at 100, (100−75)/8 = 3.125 rounds up to 4,
            // which gives 4·8+75 = 107.
            效果线1.Left = (int)(Math.Ceiling(((播放起始线2.Left - 75) / (double)(4 * 放大倍率)))) * (4 * 放大倍率) + 75;//防止出现无法对准的情况
            // Integer division truncates here. For the same start line the step count is 25/4/2 =
            // 3, while the snapped line sits at cell 4.
            播放步数 = (播放起始线2.Left - 75) / 4/放大倍率;
            效果线1.Visible = true;
            动作预览.Checked = true;
            效果预览.Checked = true;
            工具栏.Enabled = false;
            byte[] 临时文件 = new byte[fsize];
            int 效果大小 = 0;
            // tongbufugai is emptied here and refilled by the effect pass with the addresses that
            // effect blocks touch.
            tongbufugai.Clear();


            List<Control> 效果层块 = new List<Control>();
            // Both slide lists are reassigned on each call, so entries from an earlier preview are
            // dropped.
            滑步块 = new List<Control>();
            滑步颜色块 = new List<Control>();
            // Collects copies of all labels on the effect layer into 效果层块. A slide block becomes
            // a slide target only when byte 47 of its .SOS file is 0, and for each such block both
            // the copy and the original label are kept.
            foreach (Control c in 效果层背景.Controls)
            {
                if (c is Label)
                {
                    Label 材料 = 复制控件(c);
                    效果层块.Add(材料);
                    if (材料.BackColor == 滑步颜色)
                    {
                        string 后缀 = ".SOS";
                        // Only the dialog's FileName property is used, to hold the path in the
                        // project folder's 素材 subfolder; the dialog is never shown.
                        OpenFileDialog 打开文件 = new OpenFileDialog();
                        打开文件.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + c.Text + 后缀;
                        byte[] 数据序列 = new byte[1];
                        String 文件名 = 打开文件.FileName;
                        // A block whose material is missing or shorter than 48 bytes is not a
                        // slide target, and no empty file is made for it.
                        if (!File.Exists(文件名) || new FileInfo(文件名).Length < 48) continue;
                        // The existence and length check just above means this opens an existing
                        // file and reads the whole of it into 数据序列.
                        using (FileStream fs = new FileStream(文件名, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            数据序列 = new byte[fs.Length];
                            int 读取字节数 = fs.Read(数据序列, 0, (int)fs.Length);
                            fs.Close();
                        }
                        if (数据序列[47] == 0)
                        {
                            滑步块.Add(材料);
                            滑步颜色块.Add(c);
                        }
                    }
                }
            }

            // OrderByDescending is a stable sort, so the second sort decides the order: 滑步块 ends
            // up by Top descending, with ties by Left descending.
            滑步块 = 滑步块.OrderByDescending((控件) => 控件.Left).ToList();
            滑步块 = 滑步块.OrderByDescending((控件) => 控件.Top).ToList();
            滑步颜色块 = 滑步颜色块.OrderByDescending((控件) => 控件.Top).ToList();
            // 滑步颜色块 ends up by Left ascending, with ties broken by Top descending.
            滑步颜色块 = 滑步颜色块.OrderBy((控件) => 控件.Left).ToList();
            效果层块 = 效果层块.OrderBy((控件) => 控件.Left).ToList();
            // 效果层块 ends up row by row from the top, and left to right within a row.
            效果层块 = 效果层块.OrderBy((控件) => 控件.Top).ToList();
            foreach (Label c in 滑步颜色块)
            {
                // A slide block counts as passed when the start line lies more than one cell
                // (4·放大倍率) beyond its left edge, and each such block adds one to both counters.
                // With 放大倍率 1, a block at 100 counts for a start line at 105 but not for one at
                // 104.
                if (播放起始线2.Left > c.Left + 4 * 放大倍率)
                {
                    滑步次数 += 1;
                    播放步数 += 1;
                }
            }

            // The non-audio list's Tag holds an index into the project's table of two-byte entries
            // that starts at 24578.
            int 读取位置 = int.Parse(非音频列表.Tag.ToString());//暂不针对音乐素材特殊处理
            int 读取位置16 = 读取位置;
            读取位置16 = this.ByteCopy(读取位置16, 总工程, 24578 + 读取位置 * 2, 2);
            int 读取结束位置16 = 0;
            读取结束位置16 = this.ByteCopy(读取结束位置16, 总工程, 24578 + (读取位置 + 1) * 2, 2);
            // The next table entry marks where this segment ends, so the difference is its length
            // in 4096-byte blocks. Entries 3 and 5 give 2 blocks, which means 8192 bytes copied
            // from offset 3·4096 = 12288.
            读取结束位置16 -= 读取位置16;
            临时文件 = new byte[读取结束位置16 * 4096];
            byte[] 材料数据 = new byte[fsize];
            ByteCopy(临时文件, 0, 总工程, 读取位置16 * 4096, 临时文件.Length);
            double 需要增加的空白数据长度 = 0;
            // Pads 滑步组 up to a whole number of 4096-byte blocks. 5000 bytes become ceil(1.22) = 2
            // blocks, or 8192 bytes, and a length already on a boundary is unchanged.
            需要增加的空白数据长度 = 滑步组.Length / 4096.0;
            需要增加的空白数据长度 = Math.Ceiling(需要增加的空白数据长度);
            Array.Resize(ref 滑步组, (int)需要增加的空白数据长度 * 4096);//滑步组长度调整

            int 读取长度16 = 临时文件[35] * 4096;//此段为总工程文件
            // Bytes 36 and 37 of the segment header count the 4096-byte blocks that come before
            // the grouped data; multiplied by 4096 this gives that data's byte offset.
            读取长度16 = ByteCopy(读取长度16, 临时文件, 36, 2);
            读取长度16 *= 4096;
            // The buffer is cut or padded to end just after the grouped block, whose length is
            // byte 32 times 2048, so the copy below stays in range.
            Array.Resize(ref 临时文件, 读取长度16 + 临时文件[32] * 2048);//编组块的长度调整
            // When byte 32 is 0, nothing is copied and 材料数据 keeps its fsize zero bytes. 演示文件 is
            // then exactly fsize long, and the 演示 timer is not started at the end.
            if (临时文件[32] != 0)
            {
                Array.Resize(ref 材料数据, 临时文件[32] * 2048);
                ByteCopy(材料数据, 0, 临时文件, 读取长度16, 材料数据.Length);
            }
            Array.Resize(ref 演示文件, 材料数据.Length);
            ByteCopy(演示文件, 0, 材料数据, 0, 材料数据.Length);
            // In the effect pass, slide blocks are skipped, and for every other block only the
            // covered addresses are gathered into tongbufugai.
            foreach (Label c in 效果层块)
            {
                // Any failure, such as a missing material file, silently abandons the rest of that
                // block; addresses it already added stay in the list.
                try
                {
                    if (c.Text != "")
                    {
                        byte[] 主模式 = new byte[1];
                        int 步数;
                        int 主次数;
                        string 后缀;
                        if (c.BackColor == 动作颜色)
                        {
                            后缀 = ".SOM";
                        }
                        else if (c.BackColor == 录制颜色)
                        {
                            后缀 = ".SOR";

                        }
                        else if (c.BackColor == 效果颜色)
                        {
                            后缀 = ".SOE";
                        }
                        else
                        {
                            后缀 = ".SOS";
                        }
                        if (c.BackColor != 滑步颜色)
                        {
                            byte[] 编组 = new byte[16];//可以用文件的固定偏置提出
                            byte[] 组合 = new byte[128];
                            OpenFileDialog 打开文件 = new OpenFileDialog();
                            打开文件.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + c.Text + 后缀;

                            // All three passes use the same header layout: byte 32 is the step
                            // count, byte 33 the number of combination entries, bytes 48 to 175
                            // the entries' two-byte start addresses, and bytes 176 to 191 the
                            // group of each of the 16 slots.
                            using (FileStream fs = new FileStream(打开文件.FileName, FileMode.Open, FileAccess.Read))
                            {
                                 主模式 = new byte[fs.Length];
                                int 读取字节数 = fs.Read(主模式, 0, (int)fs.Length);
                                fs.Close();
                                步数 = 主模式[32];
                                主次数 = 主模式[34];
                                ByteCopy(编组, 0, 主模式, 176, 16);
                                ByteCopy(组合, 0, 主模式, 48, 128);
                            }

                            读取位置 = c.Top / 效果刻度.Height + 1;
                            // This is the block's end in 4-pixel cells past 效果预览's width, rounded
                            // up. The buffer grows only when a block that ends later is met.
                            int 结束位置 = (int)(Math.Ceiling((c.Left - 效果预览.Width + c.Width) / 4.0));
                            if (效果大小 < 结束位置)
                            {
                                效果大小 = 结束位置;
                                Array.Resize(ref 临时文件, 效果大小 * fsize * 播放计数);
                            }


                            // Each combination entry's start address is matched against 配置. Byte 3
                            // of 配置 is its entry count, and its 64-byte entries begin at 64, with
                            // the address at +16, the channel count at +18 and one channel type
                            // per byte from +20.
                            for (int i = 0; i < 主模式[33]; i++)
                            {
                                int 目标 = 0;
                                目标 = ByteCopy(目标, 组合, i * 2, 2);
                                for (int j = 0; j < 配置[3]; j++)
                                {
                                    int 对比 = 0;
                                    对比 = ByteCopy(对比, 配置, 64 + 64 * j + 16, 2);
                                    if (目标 == 对比)
                                    {
                                        for (int k = 0; k < 16; k++)
                                        {
                                            // Group slots are filled from slot 0 onward, and the
                                            // first zero slot ends the scan.
                                            if (编组[k] != 0)
                                            {
                                                // A channel is covered when its type equals the
                                                // slot's group. Its address is the entry's start
                                                // address plus the channel index y.
                                                for (int y = 0; y < 配置[64 + 64 * j + 18]; y++)
                                                {
                                                    if (编组[k] == 配置[64 + 64 * j + 20 + y]) //限制只有直接相关的数据区受影响
                                                    {
                                                        tongbufugai.Add(目标 + y);
                                                    }
                                                }
                                            }
                                            else { break; }

                                        }
                                        // Only the first configuration entry with a matching start
                                        // address is used.
                                        break;

                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }
            // In the action pass, tongbu collects the written addresses and 临时文件 restarts as one
            // empty frame.
            tongbu.Clear();
            效果层背景.Enabled = false;
            动作预览.Text = "停止";
            动作预览.BackColor = Color.DarkRed;
            动作线1.Left = 播放起始线1.Left;
            动作线1.Visible = true;
            // AutoScrollPosition.X is zero or negative, so the background line moves left by the
            // distance the layer has scrolled.
            动作背景线1.Left = 播放起始线1.Left + 动作层2.AutoScrollPosition.X;
            动作背景线1.Visible = true;
            音乐线1.Left = 播放起始线1.Left - 73;
            音乐线1.Visible = true;
            // 效果大小 is reset so that the action pass sizes the buffer by its own block ends.
            临时文件 = new byte[fsize];
            效果大小 = 0;

            // The index of the last channel name is the device group. A block with a slot holding
            // this group is queued for the slide-scaling pass.
            int 设备位置 = lTrackBar1.通道名.Length - 1;
            List<Control> List排序 = new List<Control>();
            List<Control> List设备 = new List<Control>();
            foreach (Control c in 动作层背景.Controls)
            {
                if (c is Label)
                {
                    List排序.Add(c);

                }
            }
            // Blocks are handled row by row and left to right, so a later block overwrites an
            // earlier one wherever they share frames and addresses.
            List排序 = List排序.OrderBy((控件) => 控件.Left).ToList();
            List排序 = List排序.OrderBy((控件) => 控件.Top).ToList();
            foreach (Label c in List排序)
            {
                // A block whose file is missing or too short is dropped by the empty catch, but
                // whatever it already wrote stays.
                try
                {
                    byte[] 主模式 = new byte[1];
                    int 步数;
                    int 主次数;
                    byte[] 编组 = new byte[16];//可以用文件的固定偏置提出
                    byte[] 组合 = new byte[128];
                    string 后缀;
                    // The fallback suffix here is .SOR, whereas the effect pass falls back to
                    // .SOS.
                    if (c.BackColor == 动作颜色)
                    {
                        后缀 = ".SOM";
                    }
                    else if (c.BackColor == 滑步颜色)
                    {
                        后缀 = ".SOS";
                    }
                    else if (c.BackColor == 效果颜色)
                    {
                        后缀 = ".SOE";
                    }
                    else
                    {
                        后缀 = ".SOR";
                    }
                    OpenFileDialog 打开文件 = new OpenFileDialog();
                    打开文件.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + c.Text + 后缀;

                    String 文件名 = 打开文件.FileName;
                    using (FileStream fs = new FileStream(文件名, FileMode.Open, FileAccess.Read))
                    {
                         主模式 = new byte[fs.Length];
                        int 读取字节数 = fs.Read(主模式, 0, (int)fs.Length);
                        fs.Close();
                        步数 = 主模式[32];
                        主次数 = 主模式[34];
                        ByteCopy(编组, 0, 主模式, 176, 16);
                        ByteCopy(组合, 0, 主模式, 48, 128);
                    }
                    // Converts the label's screen position back to unscaled units past the
                    // 75-pixel margin. A Left of 275 at 放大倍率 2 gives 200/2+75 = 175, and a width
                    // of 80 gives 40.
                    int 块位置16 = (c.Left - 75) / 放大倍率 + 75;
                    int 结束位置16 = c.Width / 放大倍率;
                    // Recording blocks copy raw frames, 通道长度 bytes starting at channel offset 通道偏移,
                    // from 512-byte steps at 1024. Each step is held for byte 37 frames, and they
                    // loop at the step count.
                    if (c.BackColor == 录制颜色)
                    {
                        int 通道偏移 = 0;
                        int 通道长度 = 0;
                        通道偏移 = ByteCopy(通道偏移, 主模式, 48, 2);
                        通道长度 = ByteCopy(通道长度, 主模式, 34, 2);
                        读取位置 = c.Top / 动作刻度.Height;

                        // Each frame is two unscaled pixels wide. If 效果预览.Width is 75, a block at
                        // 175 with width 40 ends at ceil((175−75+40)/2) = 70 frames.
                        int 结束位置 = (int)(Math.Ceiling((块位置16 - 效果预览.Width + 结束位置16) / 2.0));

                        if (效果大小 < 结束位置)
                        {
                            效果大小 = 结束位置;
                            // Sized in half-cell frames, as the other branch, so the buffer only
                            // grows. Resizing keeps the data that is already written.
                            Array.Resize(ref 临时文件, 效果大小 * fsize);

                            // fugai grows alongside 临时文件, so both are indexed by the same
                            // frame·fsize + address.
                            Array.Resize(ref fugai, 效果大小 * fsize);
                        }


                        // For the same block, the start is (175−75)/2 = 50 frames.
                        int 开始位置 = (块位置16 - 效果预览.Width) / 2;
                        // 临时结果 is all ones, so copying it into fugai marks each recorded channel
                        // byte as covered with the value 1.
                        byte[] 临时结果 = new byte[结束位置 * fsize];
                        for (int i = 0; i < 结束位置 * fsize; i++)
                        {
                            临时结果[i] = 1;
                        }
                        // The step count is read again here as a two-byte value starting at byte
                        // 32.
                        步数 = ByteCopy(步数, 主模式, 32, 2);
                        // Only whole steps are written. A 40-pixel block is 20 frames, and with
                        // byte 37 at 3 that makes 6 steps, so the last 2 frames stay as they were.
                        for (int i = 0; i < 结束位置16 / 2 / 主模式[37]; i++)//为包含音乐相位问题创建模数计数器
                        {

                            for (int k = i % 步数, y = 0; y < 主模式[37]; y++)
                            {
                                // Only the 通道长度 bytes at 通道偏移 in each frame are replaced; the rest
                                // of the frame keeps earlier data.
                                ByteCopy(临时文件, (开始位置 + i * 主模式[37] + y) * fsize + 通道偏移, 主模式, 1024 + k * 512 + 通道偏移, 通道长度);
                                ByteCopy(fugai, (开始位置 + i * 主模式[37] + y) * fsize + 通道偏移, 临时结果, k * fsize + 通道偏移, 通道长度);
                            }

                        }
                    }
                    else
                    {
                        int 通道数 = 主模式[45];

                        byte[] 节点 = new byte[1024];
                        byte[] 文件复制 = new byte[步数 * 1024];
                        // A value above 1 in byte 36 has the block's fade data generated, with
                        // mode 1 for effects, 0 for slides and 2 otherwise. The fade branches
                        // below then read from 渐变演示.
                        if (主模式[36] > 1)//制作渐变文件
                        {
                            if (后缀 == ".SOE")//全通道 
                                生成渐变文件(文件名, 1);
                            else if (后缀 == ".SOS")//主 
                                生成渐变文件(文件名, 0);
                            else
                                生成渐变文件(文件名, 2);//奇偶
                        }
                        // 节点 holds one start value per combination entry and slot, at slot +
                        // 16·entry, and only for slots of group 13 or 14. It comes from the fade
                        // data when fading, and otherwise from the file's first step at 1024. It
                        // is filled only when byte 45 is above 0.
                        if (主模式[45] > 0)
                        {
                            if (主模式[36] > 1)//渐变演示
                            {
                                for (int j = 0; j < 主模式[33]; j++)
                                {
                                    for (int k = 0; k < 16; k++)
                                    {

                                        if (编组[k] == 13 || 编组[k] == 14)
                                        {
                                            节点[k + j * 16] = 渐变演示[k + j * 16];

                                        }
                                    }
                                }

                            }
                            else
                            {
                                for (int j = 0; j < 主模式[33]; j++)
                                {
                                    for (int k = 0; k < 16; k++)
                                    {

                                        if (编组[k] == 13 || 编组[k] == 14)
                                        {
                                            节点[k + j * 16] = 主模式[1024 + k + j * 16];

                                        }
                                    }
                                }
                            }
                        }
                        读取位置 = c.Top / 动作刻度.Height;
                        int 结束位置 = (int)(Math.Ceiling((块位置16 - 效果预览.Width + 结束位置16) / (double)2));

                        if (效果大小 < 结束位置)
                        {
                            效果大小 = 结束位置;
                            Array.Resize(ref 临时文件, 效果大小 * fsize);

                            Array.Resize(ref fugai, 效果大小 * fsize);
                        }



                        // Matching of entries to configuration channels works as in the effect
                        // pass, but here the frames are also written.
                        for (int j = 0; j < 主模式[33]; j++)
                        {
                            int 目标 = 0;
                            目标 = ByteCopy(目标, 组合, j * 2, 2);
                            for (int k = 0; k < 配置[3]; k++)
                            {
                                int 对比 = 0;
                                对比 = ByteCopy(对比, 配置, 64 + 64 * k + 16, 2);
                                if (目标 == 对比)
                                {
                                    for (int x = 0; x < 16; x++)
                                    {
                                        if (编组[x] != 0)
                                        {
                                            // A block with a group slot that equals the device
                                            // group is listed once, so it is scaled once. It is
                                            // added even when no configured channel matches.
                                            if (编组[x] == 设备位置 && !List设备.Contains(c))
                                                List设备.Add(c);
                                            for (int y = 0; y < 配置[64 + 64 * k + 18]; y++)
                                            {
                                                if (编组[x] == 配置[64 + 64 * k + 20 + y]) 
                                                {
                                                    tongbu.Add(目标 + y);
                                                    // Byte 45 times byte 37 frames form a lead-in at the
                                                    // block's start, and stepped data begins after it at
                                                    // 文件放置. With byte 45 at 2 and byte 37 at 3, frames
                                                    // 50 to 55 are lead-in and the steps start at 56.
                                                    int 文件放置 = (块位置16 - 效果预览.Width) / 2;
                                                    int 文件开始位置 = 文件放置;
                                                    文件放置 += 主模式[45] * 主模式[37];
                                                    // Only slots of group 13 or 14 fill the lead-in,
                                                    // each with its 节点 value; other groups leave those
                                                    // frames as they were.
                                                    if (编组[x] == 13 || 编组[x] == 14)//得到组合中上部渐变对应的编组
                                                    {
                                                        for (int 帧 = 0; 帧 < 主模式[45] * 主模式[37]; 帧++)
                                                        {
                                                            临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] = 节点[x + j * 16];
                                                            fugai[(文件开始位置 + 帧) * fsize + 目标 + y] = 编组[x];
                                                        }
                                                    }
                                                    // Fade frames are read from 渐变演示 at 1024 bytes per
                                                    // frame plus 16 per entry for slides and actions.
                                                    // The step wraps one short of byte 33 times byte 37
                                                    // for slides, and one short of byte 32 times (byte
                                                    // 36 + byte 37) for effects and actions.
                                                    if (主模式[36] > 1)
                                                    {
                                                        if (c.BackColor == 录制颜色 || c.BackColor == 滑步颜色)
                                                        {
                                                            for (int 帧 = 0; 帧 < 结束位置16 / 2 - 主模式[45] * 主模式[37]; 帧++)
                                                            {
                                                                int 步号 = 帧 % (主模式[33] * 主模式[37] - 1);
                                                                临时文件[(文件放置 + 帧) * fsize + 目标 + y] = 渐变演示[x + 步号 * 1024 + j * 16];
                                                                fugai[(文件放置 + 帧) * fsize + 目标 + y] = 编组[x];
                                                            }
                                                        }
                                                        else if (c.BackColor == 效果颜色)
                                                        {
                                                            for (int 帧 = 0; 帧 < 结束位置16 / 2 - 主模式[45] * 主模式[37]; 帧++)
                                                            {
                                                                // Effect fade frames are 16 bytes each and carry no
                                                                // per-entry offset.
                                                                int 步号 = 帧 % (主模式[32] * (主模式[36] + 主模式[37]) - 1);
                                                                临时文件[(文件放置 + 帧) * fsize + 目标 + y] = 渐变演示[x + 步号 * 16];
                                                                fugai[(文件放置 + 帧) * fsize + 目标 + y] = 编组[x];
                                                            }
                                                        }
                                                        else if (c.BackColor == 动作颜色)
                                                        {
                                                            for (int 帧 = 0; 帧 < 结束位置16 / 2 - 主模式[45] * 主模式[37]; 帧++)
                                                            {
                                                                int 步号 = 帧 % (主模式[32] * (主模式[36] + 主模式[37]) - 1);
                                                                临时文件[(文件放置 + 帧) * fsize + 目标 + y] = 渐变演示[x + 步号 * 1024 + j * 16];
                                                                fugai[(文件放置 + 帧) * fsize + 目标 + y] = 编组[x];
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        for (int 帧 = 0; 帧 < 结束位置16 / 2 - 主模式[45] * 主模式[37]; 帧++)
                                                        {
                                                            // Without a fade, each step is held for byte 37
                                                            // frames and the steps cycle at byte 32. With byte
                                                            // 37 at 3 and 4 steps, frames 0 to 2 use step 0, and
                                                            // frame 12 returns to step 0.
                                                            int 步号 = 帧 / 主模式[37] % 主模式[32];
                                                            临时文件[(文件放置 + 帧) * fsize + 目标 + y] = 主模式[1024 + x + 步号 * 1024 + j * 16];
                                                            if (c.BackColor == 效果颜色)
                                                            {
                                                                // Effect files store 16 bytes per step instead of
                                                                // 1024, so this replaces the value just read.
                                                                临时文件[(文件放置 + 帧) * fsize + 目标 + y] = 主模式[1024 + x + 步号 * 16];
                                                            }
                                                            // fugai keeps the group that wrote each byte; tongbu
                                                            // above keeps the address.
                                                            fugai[(文件放置 + 帧) * fsize + 目标 + y] = 编组[x];
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else { break; }

                                    }
                                    break;

                                }
                            }
                        }
                    }
                }
                catch
                { }

            }
            // In the slide-scaling pass, each block with the device group is read again to get its
            // per-step device levels, which then scale the slide channels it covers.
            List<int> 滑步目标 = new List<int>();
            foreach (Label c in List设备)
            {
                // 滑步目标 is reset for each block, so only that block's own slide channels are
                // scaled.
                滑步目标 = new List<int>();
                if (c.Text != "" && c.Width > 0)
                {

                    try
                    {
                        byte[] 主模式 = new byte[1];
                        int 步数;
                        int 主次数;
                        byte[] 编组 = new byte[16];//可以用文件的固定偏置提出
                        byte[] 组合 = new byte[128];
                        string 后缀;
                        if (c.BackColor == 动作颜色)
                        {
                            后缀 = ".SOM";
                        }
                        else if (c.BackColor == 滑步颜色)
                        {
                            后缀 = ".SOS";
                        }
                        else if (c.BackColor == 效果颜色)
                        {
                            后缀 = ".SOE";
                        }
                        else
                        {
                            后缀 = ".SOR";
                        }
                        OpenFileDialog 打开文件 = new OpenFileDialog();
                        打开文件.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + c.Text + 后缀;
                        String 文件名 = 打开文件.FileName;
                        using (FileStream fs = new FileStream(文件名, FileMode.Open, FileAccess.Read))
                        {
                             主模式 = new byte[fs.Length];
                            int 读取字节数 = fs.Read(主模式, 0, (int)fs.Length);
                            fs.Close();
                            步数 = 主模式[32];
                            主次数 = 主模式[34];
                            ByteCopy(编组, 0, 主模式, 176, 16);
                            ByteCopy(组合, 0, 主模式, 48, 128);
                        }
                        int 块位置16 = (c.Left - 75) / 放大倍率 + 75;
                        int 结束位置16 = c.Width / 放大倍率;
                        int 通道偏移 = 0;
                        int 通道长度 = 0;
                        通道偏移 = ByteCopy(通道偏移, 主模式, 48, 2);
                        通道长度 = ByteCopy(通道长度, 主模式, 34, 2);
                        // When fading, the step count becomes the total number of fade frames
                        // minus one, and byte 37 is set to 1 in this local copy, so each fade
                        // frame is a step of its own. Byte 32 at 4 with bytes 36 and 37 at 2 and 1
                        // gives (1+2)·4−1 = 11.
                        if (主模式[36] > 1)//制作渐变文件
                        {
                            if (后缀 == ".SOE")//全通道 
                            {
                                生成渐变文件(文件名, 1);
                                步数 = (主模式[37] + 主模式[36]) * 主模式[32] - 1;
                                主模式[37] = 1;
                            }
                            else if (后缀 == ".SOS")//主 
                            {
                                生成渐变文件(文件名, 0);
                                步数 = 主模式[33] * 主模式[37] - 1;
                                主模式[37] = 1;
                            }
                            else//奇偶
                            {
                                生成渐变文件(文件名, 2);
                                步数 = (主模式[37] + 主模式[36]) * 主模式[32] - 1;
                                主模式[37] = 1;
                            }
                        }
                        // 比较 holds one factor per step and starts at 1, so a step with no device
                        // data leaves the slide channels unchanged. Without a fade, 步数 is byte 32.
                        double[] 比较 = new double[步数];
                        for (int i = 0; i < 步数; i++)
                        {
                            比较[i] = 1;
                        }
                        for (int i = 0; i < 主模式[33]; i++)
                        {
                            int 目标 = 0;
                            目标 = ByteCopy(目标, 组合, i * 2, 2);
                            for (int j = 0; j < 配置[3]; j++)
                            {
                                int 对比 = 0;
                                对比 = ByteCopy(对比, 配置, 64 + 64 * j + 16, 2);
                                if (目标 == 对比)
                                {
                                    // Slots are scanned from 15 down to 0 without stopping at a
                                    // zero slot, and only slots equal to the device group take
                                    // part.
                                    for (int k = 15; k >= 0; k--)
                                    {
                                        if (编组[k] == 设备位置)//锁定数据编组是设备的地方
                                        {
                                            for (int y = 0; y < 配置[64 + 64 * j + 18]; y++)
                                            {
                                                // Channels of this entry with type 1 to 4 become
                                                // slide targets to be scaled, while the loop below
                                                // writes the channels of the device type.
                                                if (配置[64 + 64 * j + 20 + y] == 1
                                                                                            || 配置[64 + 64 * j + 20 + y] == 2
                                                                                            || 配置[64 + 64 * j + 20 + y] == 3
                                                                                            || 配置[64 + 64 * j + 20 + y] == 4)
                                                {
                                                    滑步目标.Add(目标 + y);
                                                }
                                            }

                                            for (int y = 0; y < 配置[64 + 64 * j + 18]; y++)
                                            {

                                                if (编组[k] == 配置[64 + 64 * j + 20 + y])
                                                {
                                                    tongbu.Add(目标 + y);
                                                    int 文件开始位置 = (块位置16 - 效果预览.Width) / 2;
                                                    if (主模式[36] > 1)
                                                    {
                                                        for (int 帧 = 0; 帧 < 结束位置16 / 2; 帧++)
                                                        {
                                                            // The fade wraps at 步数 frames, as in the write pass
                                                            // (byte 37 is 1 here), so 步号 stays within 比较.
                                                            int 步号 = 帧 % 步数;
                                                            // Effect fades keep 16 bytes per frame, the others
                                                            // 1024, as in the write pass.
                                                            临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] = 渐变演示[k + 步号 * 1024 + i * 16];
                                                            if (c.BackColor == 效果颜色)
                                                            {
                                                                临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] = 渐变演示[k + 步号 * 16];
                                                            }
                                                            // The device level becomes a factor of value/255 for
                                                            // its step; a later frame in the same step
                                                            // overwrites an earlier one.
                                                            if (编组[k] == 设备位置) 比较[步号] = 临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] / 255.0;
                                                            fugai[(文件开始位置 + 帧) * fsize + 目标 + y] = 编组[k];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Unlike the write pass, these frames start at
                                                        // 文件开始位置 with no lead-in, yet their count is still
                                                        // shortened by the lead-in length.
                                                        for (int 帧 = 0; 帧 < 结束位置16 / 2 - 主模式[45] * 主模式[37]; 帧++)//此处结束位置偏置
                                                        {
                                                            int 步号 = 帧 / 主模式[37] % 主模式[32];
                                                            临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] = 主模式[1024 + k + 步号 * 1024 + i * 16];
                                                            if (c.BackColor == 效果颜色)
                                                            {
                                                                临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] = 主模式[1024 + k + 步号 * 16];
                                                            }
                                                            fugai[(文件开始位置 + 帧) * fsize + 目标 + y] = 编组[k];
                                                            // The factor is taken after the effect override, so
                                                            // it follows the value that actually stays in the
                                                            // frame.
                                                            if (编组[k] == 设备位置) 比较[步号] = 临时文件[(文件开始位置 + 帧) * fsize + 目标 + y] / 255.0;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    break;

                                }
                            }
                        }
                        // Slide scaling runs on half-cell frames, as the copies above, and each
                        // dimmer level is held for byte 37 frames, as its step is.
                        int 个变量滑步部分中间 = (块位置16 - 效果预览.Width) / 2;//此为最终滑步数据块位置
                        for (int j = 0; j < 结束位置16 / 2; j++) //生成一个滑步加上效果组合的数据段，滑步的问题本质被文件制作侥幸越过
                        {
                            // Since byte 37 was set to 1 when fading, 步号 there is simply j modulo
                            // 步数.
                            int 步号 = j / 主模式[37] % 步数;
                            foreach (int 目标 in 滑步目标)
                            {
                                // A slide value of 200 with a device level of 128 gives
                                // 200·128/255 ≈ 100.4, which the cast cuts to 100; a level of 255
                                // leaves it at 200.
                                临时文件[(个变量滑步部分中间 + j) * fsize + 目标] = (byte)(临时文件[(个变量滑步部分中间 + j) * fsize + 目标] * 比较[步号]);
                            }
                        }
                    }
                    catch
                    { }
                }

            }
            // 同步演示 is resized to the finished buffer and receives a copy of every frame.
            Array.Resize(ref 同步演示, 临时文件.Length);
            ByteCopy(同步演示, 0, 临时文件, 0, 临时文件.Length);



            // Addresses are de-duplicated, because the same address is added once for every block
            // and slot that writes it.
            tongbufugai = tongbufugai.Distinct().ToList();
            tongbu = tongbu.Distinct().ToList();

            // The 演示 timer ticks every 100 ms.
            演示.Interval = 100;
            // The sync timer starts only when there is more than one frame.
            if (同步演示.Length > fsize)
                同步演示定时.Enabled = true;
            // When 演示文件 holds only fsize bytes, as with no grouped data, the 演示 timer stays off.
            if (演示文件.Length > fsize)
            {
                演示.Enabled = true;
                动作层背景.Enabled = false;
                // DMX512 starts out as a single zeroed frame.
                DMX512 = new byte[fsize];
            }
        }

    }
}
