/*
 * Rebuilds the slide data of a project held in the byte array 总工程, and writes a material buffer to
 * disk. For each group in 非音频列表, 保存滑步组 copies the group's pages out of 总工程 and turns its 32-byte
 * material entries into Label blocks. Each block's colour comes from a matching file in the 素材
 * folder beside 文件路径, and the .SOS slide materials are counted as they are found. For groups with
 * slides, it writes a command page per slide label into the group's slide area and appends that
 * label's frame data to the shared field 滑步组. It then splices the resized group back into 总工程 and
 * moves the later groups' page-table entries. 保存素材 writes the field 素材文件 out after setting its
 * byte 34 from the 占用通道 text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面:System.Windows.Forms.Form
    {
        /// <summary>
        /// 滑步组 is cleared once here and then only grows, by appending each slide label's frame
        /// blocks across all groups in turn; 总工程 is edited in place, so a group whose page count
        /// changes moves every later group.
        /// </summary>
        private void 保存滑步组()
        {
            滑步组 = new byte[0];
            // 滑步数 restarts at zero for each group, and all work after the label scan runs only
            // when at least one slide material was counted in that group.
            for (int 滑步数 = 0, 组号 = 0; 组号 < 非音频列表.Items.Count; 组号++)
            {
                List<Control> 刻度List = new List<Control>();
                int 滑步组起始 = 0, 滑步组结束 = 0;
                // The page table starts at 6*4096+2 = 24578 with two bytes per group. Group 组号 runs
                // from its own entry up to the next group's entry. For example, a start of 7 and a
                // next entry of 10 give 3 pages, or 12288 bytes.
                滑步组起始 = ByteCopy(滑步组起始, 总工程, 6 * 4096 + 2 + 组号 * 2, 2);
                滑步组结束 = ByteCopy(滑步组结束, 总工程, 6 * 4096 + 2 + (组号 + 1) * 2, 2);
                int 动作组模块总数 = 滑步组结束 - 滑步组起始;
                byte[] 动作组模块 = new byte[0];
                // 动作组模块 is a copy of the group's pages: its first page is a header (material count
                // at 34, slide area size at 32, slide area start page at 36) and the material
                // entries begin at page 1.
                Array.Resize(ref 动作组模块, 动作组模块总数 * 4096);
                this.ByteCopy(动作组模块, 0, 总工程, 滑步组起始 * 4096, 动作组模块总数 * 4096);
                滑步数 = 0;
                int 素材个数 = 0;
                素材个数 = ByteCopy(素材个数, 动作组模块, 34, 2);
                for (int 素材指针 = 0; 素材指针 < 素材个数; 素材指针++)
                {
                    // Each entry is 32 bytes: byte 0 the type (zero is skipped), bytes 1-2 the
                    // left offset, byte 3 the duration and bytes 4-29 the name.
                    if (动作组模块[4096 + 32 * 素材指针] != 0)
                    {
                        Label 刻度 = new Label();
                        刻度.TextAlign = ContentAlignment.MiddleCenter;
                        刻度.Height = 效果刻度.Height - 3;
                        int left = 0;
                        left = ByteCopy(left, 动作组模块, 4096 + 32 * 素材指针 + 1, 2);
                        刻度.Left = left + 效果预览.Width;
                        int 类型 = 动作组模块[4096 + 32 * 素材指针];
                        // Only types 31 and above become labels, and only those are added to
                        // 刻度List.
                        if (类型 >= 31)
                        {
                            int 时长 = 动作组模块[4096 + 32 * 素材指针 + 3];
                            // Four pixels per duration unit, so a duration of 10 gives a 40-pixel
                            // block.
                            刻度.Width = 时长 * 4;
                            // Type 31 lands on row 1 and type 32 on row 2, each row one 效果刻度
                            // height, plus 2 pixels.
                            刻度.Top = (类型 - 10 - 20) * 效果刻度.Height + 2;
                            刻度.BorderStyle = BorderStyle.FixedSingle;
                            byte[] 名字节 = new byte[28];
                            this.ByteCopy(名字节, 0, 动作组模块, 4096 + 32 * 素材指针 + 4, 26);
                            String 素材名 = Encoding.Default.GetString(名字节).Replace("\0", "");
                            刻度.Text = 素材名;
                            DirectoryInfo roots = new DirectoryInfo(Path.GetDirectoryName(文件路径) + "\\素材\\");
                            // A missing 素材 folder leaves the whole method at once, so this group
                            // and every later group are left unchanged, 总工程 included.
                            if (!roots.Exists) return;
                            foreach (FileInfo 文件 in roots.GetFiles())
                            {
                                if (文件.Name.Length > 3)
                                {
                                    string 扩展名;
                                    // The base name drops the last four characters and the
                                    // extension is the last three upper-cased, so "abc.sos" gives
                                    // "abc" and "SOS".
                                    string 素材名文件 = 文件.Name.Substring(0, 文件.Name.Length - 4);
                                    扩展名 = 文件.Name.Substring(文件.Name.Length - 3, 3).ToUpper();

                                    if (素材名 == 素材名文件)
                                    {
                                        if (扩展名 == "SOM")
                                        {
                                            刻度.BackColor = 动作颜色;
                                        }
                                        else if (扩展名 == "SOS")
                                        {
                                            刻度.BackColor = 滑步颜色;
                                            扩展名 = ".SOS";
                                            OpenFileDialog op = new OpenFileDialog();
                                            op.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + 素材名文件 + 扩展名;
                                            string 路径 = op.FileName;
                                            // A file too short to hold byte 47 is not counted as a
                                            // slide either.
                                            if (文件.Length < 48) continue;
                                            using (FileStream fs = new FileStream(路径, FileMode.OpenOrCreate, FileAccess.Read))
                                            {
                                                //建立一个与文件等大小的字节数组
                                                byte[] 素材数据 = new byte[fs.Length];
                                                //把文本文件的内容读入到字节数组中
                                                int length = fs.Read(素材数据, 0, (int)fs.Length);
                                                fs.Close();
                                                // A slide material with byte 47 set skips 滑步数++, so it
                                                // is never counted as a slide.
                                                if (素材数据[47] > 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            滑步数++;//滑步素材的个数加1
                                        }
                                        else if (扩展名 == "SOE")
                                        {
                                            刻度.BackColor = 效果颜色;
                                        }
                                    }
                                }
                            }

                            刻度List.Add(刻度);
                        }
                    }
                }
                    // OrderByDescending is stable, so labels end up right to left with ties kept
                    // top to bottom. Right to left matters below: inserting a page only shifts
                    // data at or after its own slot, so slots of labels still waiting, further
                    // left, keep their offsets.
                    刻度List = 刻度List.OrderBy(o => o.Top).ToList();//对动作单上下排序;
                刻度List = 刻度List.OrderByDescending(o => o.Left).ToList();//对动作单左右排序;
                if (滑步数 > 0)      //有滑步
                {
                    int 滑步模块数量 = 0;
                    byte[] 滑步模块 = new byte[0];
                    int 滑步索引起始 = 0;
                    // Byte 32 gives the slide area size in 2048-byte units and byte 36 its start
                    // page; for example 4 and 20 copy 8192 bytes from offset 81920.
                    滑步索引起始 = ByteCopy(滑步索引起始, 动作组模块, 32, 2);
                    滑步模块 = new byte[滑步索引起始 * 1024 * 2];
                    int 滑步索引起始模块 = 0;
                    滑步索引起始模块 = ByteCopy(滑步索引起始模块, 动作组模块, 36, 2);
                    this.ByteCopy(滑步模块, 0, 动作组模块, 滑步索引起始模块 * 4096, 滑步模块.Length);
                    // Any exception while handling one label is swallowed by the empty catch, and
                    // that label adds nothing.
                    foreach (Label 刻度块 in 刻度List)
                    {
                        try
                        {
                            if (刻度块.Text != "")
                            {
                                if (刻度块.BackColor == 滑步颜色)           //处理滑步素材
                                {
                                    int delay = 0;
                                    String 扩展名 = ".SOS";
                                    OpenFileDialog op = new OpenFileDialog();
                                    op.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + 刻度块.Text + 扩展名;
                                    byte[] 素材 = new byte[1];
                                    byte[] 通道类型 = new byte[16];
                                    byte[] 起始表 = new byte[128];
                                    using (FileStream fs = new FileStream(op.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                                    {
                                        //建立一个与文件等大小的字节数组
                                        素材 = new byte[fs.Length];
                                        //把文本文件的内容读入到字节数组中
                                        int length = fs.Read(素材, 0, (int)fs.Length);
                                        fs.Close();
                                        // The same byte-47 test as in the counting pass, so labels
                                        // skipped here were not counted either.
                                        if (素材[47] > 0)
                                        {
                                            continue;
                                        }
                                        // Byte 32 is the number of source frames the pattern
                                        // cycles over, byte 33 the number of lamps, 0x30 a table
                                        // of two-byte lamp addresses, 0xB0 a zero-ended list of up
                                        // to 16 channel types; frame data starts at 1024.
                                        delay = 素材[32];
                                        滑步模块数量 = 素材[34];
                                        this.ByteCopy(通道类型, 0, 素材, 0xB0, 16);
                                        this.ByteCopy(起始表, 0, 素材, 0x30, 128);
                                    }
                                    byte[] 刻度对应滑步页 = new byte[fsize];
                                    // Bytes 0-3 hold 总工程.Length + 滑步组.Length: the offset this
                                    // label's frames, appended below at the current end of 滑步组,
                                    // would have if 滑步组 followed 总工程 as it is now.
                                    this.ByteCopy(刻度对应滑步页, 0, 总工程.Length+滑步组.Length, 4);
                                    刻度对应滑步页[9] = 素材[37];//遮蔽点为素材模块的对应位
                                    刻度对应滑步页[10] = 素材[42];//通道组为素材模块的对应位
                                    刻度对应滑步页[511] = 0xFD;             //命令专有标识
                                    刻度对应滑步页[11] = 素材[45];//移动方式为素材模块的对应位
                                    // For example, a 40-pixel label is 10 units; with 素材[45] = 2
                                    // the page plays 8 frames, so 滑步图块 gets 8 frames of fsize
                                    // bytes each.
                                    刻度对应滑步页[8] = (byte)(刻度块.Width / 4 - 素材[45]);   //时长为刻度时长减去移动时长
                                   int 射灯通道数 = 0;

                                    byte[] 滑步图块 = new byte[刻度对应滑步页[8] * fsize];
                                    for (int 灯号 = 0; 灯号 < 素材[33]; 灯号++)
                                    {
                                        int 灯具地址 = 0;
                                        灯具地址 = ByteCopy(灯具地址, 起始表, 灯号 * 2, 2);
                                        // 配置[3] is the record count; records are 64 bytes from
                                        // offset 64, with the start channel at +16, the channel
                                        // count at +18 and channel types from +20. Only the first
                                        // record whose start channel equals the lamp address is
                                        // used.
                                        for (int 记录号 = 0; 记录号 < 配置[3]; 记录号++)//检测有无滑步序号匹配的
                                        {
                                            int 起始通道 = 0;
                                            起始通道 = ByteCopy(起始通道, 配置, 64 + 64 * 记录号 + 16, 2);
                                            if (灯具地址 == 起始通道)
                                            {
                                                for (int 槽 = 0; 槽 < 16; 槽++)
                                                {
                                                    // A zero in 通道类型 ends the channel list.
                                                    if (通道类型[槽] != 0)//非空
                                                    {
                                                        for (int 通道 = 0; 通道 < 配置[64 + 64 * 记录号 + 18]; 通道++)//把刻度对应的通道转移到滑步组版面
                                                        {
                                                            if (通道类型[槽] == 配置[64 + 64 * 记录号 + 20 + 通道])
                                                            {

                                                                // Types 13 and 14 have their absolute channel
                                                                // addresses listed two bytes apiece from offset 14,
                                                                // with the running count kept at 12.
                                                                if (通道类型[槽] == 13 || 通道类型[槽] == 14)//射灯通道需要单独记录
                                                                {
                                                                    this.ByteCopy(刻度对应滑步页, 14 + 射灯通道数 * 2, 灯具地址 + 通道, 2);
                                                                    射灯通道数++;
                                                                    this.ByteCopy(刻度对应滑步页, 12, 射灯通道数, 2);
                                                                }

                                                                for (int y = 0; y < 刻度对应滑步页[8]; y++)
                                                                {

                                                                    // Frames cycle through the source frames: with
                                                                    // 素材[32] = 3 and 8 frames, source frames
                                                                    // 0,1,2,0,1,2,0,1 are used. Each source frame is
                                                                    // 1024 bytes with 16 bytes per lamp, one per slot. A
                                                                    // zero cycle length throws here, and the catch drops
                                                                    // the label.
                                                                    int framedelay = y % 素材[32];
                                                                    滑步图块[y * fsize + 灯具地址 + 通道] = 素材[1024 + 槽 + framedelay * 1024 + 灯号 * 16];  //c移动图块元素
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    byte[] 原页 = new byte[512];
                                    // The slot is the label's offset past the preview divided by
                                    // 4, times fsize; for example, 40 pixels gives slot 10.
                                    this.ByteCopy(原页, 0, 滑步模块, (刻度块.Left - 效果预览.Width) / 4 * fsize, 512);
                                    // When the slot does not already hold a command page (0xFD at
                                    // byte 511), the data from the slot on moves one page later
                                    // within the area, whose length stays fixed, and the new page
                                    // is written in. An existing command page is kept, but the
                                    // frames are still appended.
                                    if (原页[511] != 0xFD)
                                    {
                                        byte[] 后续页 = new byte[滑步模块.Length - (刻度块.Left - 效果预览.Width) / 4 * 2048 - 2048];
                                        this.ByteCopy(后续页, 0, 滑步模块, (刻度块.Left - 效果预览.Width) / 4 * fsize, 后续页.Length);//移动刻度对应滑步页后的数据
                                        this.ByteCopy(滑步模块, (刻度块.Left - 效果预览.Width) / 4 * fsize + fsize, 后续页, 0, 后续页.Length);//向后移动一个滑步页
                                        this.ByteCopy(滑步模块, (刻度块.Left - 效果预览.Width) / 4 * fsize, 刻度对应滑步页, 0, 刻度对应滑步页.Length);//覆盖掉原先的滑步页
                                    }
                                    int 追加位置 = 滑步组.Length;
                                    Array.Resize(ref 滑步组, 滑步组.Length + 滑步图块.Length);
                                    this.ByteCopy(滑步组, 追加位置, 滑步图块, 0, 滑步图块.Length);

                                }

                            }
                        }
                        catch { }
                    }
                    double 页数 = 0;
                    页数 = 滑步组.Length / 4096.0;
                    页数 = Math.Ceiling(页数);
                    // Pads 滑步组 to whole pages, for example 5000 bytes becomes 2 pages, or 8192.
                    Array.Resize(ref 滑步组, (int)页数 * 4096);   //滑步组重置为4096的倍数
                    int 滑步索引 = 0;
                    滑步索引 = ByteCopy(滑步索引, 动作组模块, 36, 2);
                    滑步索引 *= 4096;
                    // The group copy is cut or grown to end exactly where the slide area ends, and
                    // the edited area is written back.
                    Array.Resize(ref 动作组模块, 滑步索引 + 滑步模块.Length);
                    this.ByteCopy(动作组模块, 滑步索引, 滑步模块, 0, 滑步模块.Length);//滑步组置入

                    int 动作组序列 = 0;
                    // 24576 and 24578 are 6*4096 and 6*4096+2, the group count and the first
                    // page-table entry.
                    this.ByteCopy(总工程, 24576, 非音频列表.Items.Count, 2);   //对动作组个数赋新值
                    动作组序列 = 组号;//动作组序号;
                    int 原动作组模块起始 = 0;
                    this.ByteCopy(总工程, 24578, 7, 2);//第0组动作的起始地址为第七页
                    int 起始 = 0;

                    起始 = ByteCopy(起始, 总工程, 24578 + 动作组序列 * 2, 2);
                    页数 = 0;
                    页数 = 动作组模块.Length / 4096.0;
                    页数 = Math.Ceiling(页数);
                    原动作组模块起始 = ByteCopy(原动作组模块起始, 总工程, 24578 + (动作组序列 + 1) * 2, 2);
                    // This is the new page count minus the old one. For example, a start of 7, an
                    // old next entry of 10 and 5 new pages give 2. It is negative when the group
                    // shrinks.
                    int 新增页数 = (int)(页数 + 起始 - 原动作组模块起始);//新增页数
                    // The tail is saved before the resize, because a shrinking resize cuts it off
                    // and the new position can overlap the old. The copy then ends exactly at the
                    // new length.
                    byte[] 后索引集合 = new byte[总工程.Length - 原动作组模块起始 * 4096];//后继索引集合
                    this.ByteCopy(后索引集合, 0, 总工程, 原动作组模块起始 * 4096, 后索引集合.Length);
                    Array.Resize(ref 总工程, 总工程.Length + 新增页数 * 4096);//索引集合=原集合+增加组长度
                    this.ByteCopy(总工程, (int)(页数 + 起始) * 4096, 后索引集合, 0, 后索引集合.Length);//后继索引集合复制到新位置

                    // Each boundary after this group, up to the one after the last group, is moved
                    // by 新增页数.
                    for (int 后继组 = 动作组序列; 后继组 < 非音频列表.Items.Count; 后继组++)//遍历后继索引集合码索引点地址
                    {
                        起始 = ByteCopy(起始, 总工程, 24578 + (后继组 + 1) * 2, 2);           //获取原起始地址绑定地址变更
                        this.ByteCopy(总工程, 24578 + (后继组 + 1) * 2, 新增页数 + 起始, 2);//每动作组索引（除第一组）加上增加组数量变更
                    }
                    // After the loop, 起始 holds the old entry after the last group, so the project
                    // is trimmed to that entry's shifted value in pages.
                    Array.Resize(ref 总工程, (新增页数 + 起始) * 4096);//截取总大小
                    起始 = ByteCopy(起始, 总工程, 24578 + 动作组序列 * 2, 2);
                    // The group is written at its start page, which is unchanged because only
                    // later entries moved.
                    this.ByteCopy(总工程, 起始 * 4096, 动作组模块, 0, 动作组模块.Length);//填充新工程文件

                }
            }
        }

        /// <summary>
        /// Writes the whole 素材文件 buffer to path, replacing any existing file. When that file is a
        /// .SOS material, 保存滑步组 later reads the byte 34 set here into 滑步模块数量.
        /// </summary>
        private void 保存素材(String path)

        {
            DirectoryInfo 目录 = new DirectoryInfo(path);
            //建立目标数据流
            SaveFileDialog op = new SaveFileDialog();
            op.FileName = path;
            byte[] nameBuffer = new byte[op.FileName.Length];
            FileStream fs = new FileStream(op.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            // An empty or non-numeric field stores 0 (so the file just truncated is still written).
            // Otherwise only the number's low 8 bits are kept.
            int 占用;
            if (int.TryParse(占用通道.Text, out 占用)) 素材文件[34] = (byte)占用; else 素材文件[34] = 0;
            //开始写入
            fs.Write(素材文件, 0, 素材文件.Length);
            //关闭流
            fs.Close();
        }
    }
}
