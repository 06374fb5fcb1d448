using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        private void 生成点击同步文件()
        {
            // The whole build runs only when label27 shows more than three characters; otherwise
            // both preview buffers and the channel lists keep their previous contents.
            if (label27.Text.Length > 3)
            {
                // nction is the last index of lTrackBar1.通道名. A block channel whose type code
                // equals it is the reference channel, and its values become the per-frame scale
                // factors in array4.
                int nction = lTrackBar1.通道名.Length - 1;
                double num = 0.0;
                // Indexes 0 to 3 map to 60, 120, 150 and 600. Any other index leaves num at 0.
                // Each block later overwrites num from byte 32 of its own file.
                if (BPM.SelectedIndex == 0)
                {
                    num = 60.0;
                }

                if (BPM.SelectedIndex == 1)
                {
                    num = 120.0;
                }

                if (BPM.SelectedIndex == 2)
                {
                    num = 150.0;
                }

                if (BPM.SelectedIndex == 3)
                {
                    num = 600.0;
                }

                // For example, 120 gives 600 / 120 = 5, and 600 gives 1.
                int num2 = (int)(600.0 / num);
                // The buffer starts as one frame of fsize bytes. Each block grows it to the last
                // frame it reaches, and Array.Resize keeps the bytes already written.
                byte[] array = new byte[fsize];
                int num3 = 0;
                // Cleared so each run rebuilds the covered-channel list from scratch instead of
                // adding to the last run's entries.
                tongbufugai.Clear();
                List<Control> list = new List<Control>();
                滑步块 = new List<Control>();
                滑步颜色块 = new List<Control>();

                // First pass over the effect track. Every label is copied into list for the write
                // pass. 滑步 blocks whose file byte 47 is zero are also collected here.
                foreach (Control control in 效果层背景.Controls)
                {
                    if (!(control is Label))
                    {
                        continue;
                    }

                    // The copy goes into list and 滑步块, while 滑步颜色块 keeps the original control, so
                    // the two lists hold different objects.
                    Label label = 复制控件(control);
                    list.Add(label);
                    if (!(label.BackColor == 滑步颜色))
                    {
                        continue;
                    }

                    // The OpenFileDialog is never shown. It only holds the built path: the folder
                    // of 文件路径, then "素材", then the block text plus the extension.
                    string str = ".SOS";
                    var openFileDialog = new OpenFileDialog();
                    openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + control.Text + str;
                    byte[] 配置文件 = new byte[1];
                    string fileName = openFileDialog.FileName;
                    // A block whose material is missing or shorter than 48 bytes is not collected,
                    // and no empty file is made for it.
                    if (!File.Exists(fileName) || new FileInfo(fileName).Length < 48) continue;
                    using (var fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        配置文件 = new byte[fileStream.Length];
                        var num10 = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                        fileStream.Close();
                    }

                    // Only 滑步 blocks whose file has byte 47 equal to zero are collected.
                    if (配置文件[47] == 0)
                    {
                        滑步块.Add(label);
                        滑步颜色块.Add(control);
                    }
                }
                // OrderByDescending is a stable sort, so the second sort wins. The result runs by
                // Top descending, with equal Tops ordered by Left descending.
                滑步块 = 滑步块.OrderByDescending((Control o) => o.Left).ToList();
                滑步块 = 滑步块.OrderByDescending((Control o) => o.Top).ToList();
                // After both sorts, 滑步颜色块 runs by Left ascending, and equal Lefts keep Top
                // descending.
                滑步颜色块 = 滑步颜色块.OrderByDescending((Control o) => o.Top).ToList();
                滑步颜色块 = 滑步颜色块.OrderBy((Control o) => o.Left).ToList();
                // list ends up ordered by Top, then Left, so rows are written top to bottom and
                // left to right. Later blocks overwrite earlier ones on shared channels.
                list = list.OrderBy((Control o) => o.Left).ToList();
                list = list.OrderBy((Control o) => o.Top).ToList();

                var num4 = 0;
                List<Control> list2 = new List<Control>();
                // Write pass for the effect track. Each block sits in its own try, so a failing
                // file or an out-of-range index skips only the rest of that block and keeps what
                // it already wrote.
                foreach (Label item in list)
                {
                    try
                    {
                        if (item.Text != "")
                        {
                            string str;
                            if (item.BackColor == 动作颜色)
                            {
                                str = ".SOM";
                            }
                            else if (item.BackColor == 录制颜色)
                            {
                                str = ".SOR";
                            }
                            else if (item.BackColor == 效果颜色)
                            {
                                str = ".SOE";
                            }
                            else
                            {
                                str = ".SOS";
                            }
                            // 滑步 blocks write nothing in this pass.
                            if (item.BackColor != 滑步颜色)
                            {
                                var openFileDialog = new OpenFileDialog();
                                openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + item.Text + str;
                                byte[] 配置文件 = new byte[1];
                                byte[] array2 = new byte[16];
                                byte[] array3 = new byte[128];
                                string fileName = openFileDialog.FileName;
                                using (var fileStream2 = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                {
                                    配置文件 = new byte[fileStream2.Length];
                                    var num15 = fileStream2.Read(配置文件, 0, (int)fileStream2.Length);
                                    fileStream2.Close();
                                    // Byte 32 is the cycle length in frames and sizes array4. Byte
                                    // 33 is the number of fixtures the file describes and bounds
                                    // the loop below.
                                    num = 配置文件[32];
                                    num4 = 配置文件[34];
                                    // array2 holds 16 channel type codes from offset 176. array3
                                    // holds up to 64 two-byte start addresses from offset 48.
                                    ByteCopy(array2, 0, 配置文件, 176, 16);
                                    ByteCopy(array3, 0, 配置文件, 48, 128);
                                }

                                num4 = item.Top / 效果刻度.Height + 1;
                                // The effect track uses 4 pixels per frame, measured from the
                                // right edge of 效果预览. For example, Left 300, preview width 100 and
                                // Width 40 give ceil(240 / 4) = 60 frames.
                                var num16 = (int)Math.Ceiling((item.Left - this.效果预览.Width + item.Width) / 4.0);
                                if (num3 < num16)
                                {
                                    num3 = num16;
                                    Array.Resize(ref array, num3 * fsize);
                                }

                                // Scale factors default to 1.0, so a block with no reference
                                // channel leaves values unchanged when scaled.
                                var array4 = new double[(int)num];
                                for (var num18 = 0; num18 < num; num18++)
                                {
                                    array4[num18] = 1.0;
                                }

                                for (var num18 = 0; num18 < 配置文件[33]; num18++)
                                {
                                    var num19 = 0;
                                    // num19 is the start address of fixture num18, read as two
                                    // bytes from array3.
                                    num19 = ByteCopy(num19, array3, num18 * 2, 2);
                                    // 配置[3] is the patched fixture count. Each fixture record is
                                    // 64 bytes from offset 64: its address is at +16, its channel
                                    // count at +18, and its channel type codes from +20.
                                    for (var num20 = 0; num20 < this.配置[3]; num20++)
                                    {
                                        var num21 = 0;
                                        num21 = ByteCopy(num21,this.配置, 64 + 64 * num20 + 16, 2);
                                        if (num19 == num21)
                                        {
                                            // Type slots are scanned from last to first, and zero
                                            // slots are skipped.
                                            for (int num23 = array2.Length - 1; num23 >= 0; num23--)
                                            {
                                                if (array2[num23] != 0)
                                                {
                                                    // A block using the reference type is queued in
                                                    // list2 for the scaling pass, once, so it is
                                                    // scaled once.
                                                    if (array2[num23] == nction && !list2.Contains(item))
                                                    {
                                                        list2.Add(item);
                                                    }

                                                    for (var num26 = 0; num26 <this.配置[64 + 64 * num20 + 18]; num26++)
                                                    {
                                                        if (array2[num23] == this.配置[64 + 64 * num20 + 20 + num26])
                                                        {
                                                            // The absolute channel number is recorded as
                                                            // covered. Duplicates are removed at the end.
                                                            this.tongbufugai.Add(num19 + num26);
                                                            for (var num27 = 0; num27 < item.Width / 4; num27++)
                                                            {
                                                                // The frame within the cycle wraps at byte 32. For
                                                                // example, with a 10-frame cycle, frame 23 reads
                                                                // source frame 3.
                                                                var num28 = num27 % 配置文件[32];
                                                                if (array2[num23] == nction)
                                                                {
                                                                    // The reference value is normalised to the range 0
                                                                    // to 1.
                                                                    array4[num28] = 配置文件[1024 + num23 + num28 * 16] / 255.0;
                                                                }
                                                                var num29 = (item.Left - this.效果预览.Width) / 4;
                                                                
                                                                // Effect files store 16 bytes per frame from offset
                                                                // 1024. For example, slot 2 at frame 3 reads 1024 +
                                                                // 2 + 48 = 1074.
                                                                array[(num29 + num27) * fsize + num19 + num26] = 配置文件[1024 + num23 + num28 * 16];
                                                                if (item.BackColor != 效果颜色)
                                                                {
                                                                    // Other files store 1024 bytes per frame, with 16
                                                                    // per fixture. For example, slot 2, frame 3, fixture
                                                                    // 1 reads 1024 + 2 + 3072 + 16 = 4114.
                                                                    array[(num29 + num27) * fsize + num19 + num26] = 配置文件[1024 + num23 + num28 * 1024 + num18 * 16];
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Only the first patched fixture with a matching
                                            // address is used.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                // Scaling pass for the effect track. Each queued block is rewritten, and then its
                // type 1 to 4 channels are multiplied by the reference factors.
                var set = new List<int>();
                foreach (Label item2 in list2)
                {
                    // set restarts per block, so scaling applies only to that block's own
                    // channels.
                    set = new List<int>();
                    if (item2.Text != "" && item2.Width > 0)
                    {
                        try
                        {
                            string str;
                            if (item2.BackColor == 动作颜色)
                            {
                                str = ".SOM";
                            }
                            else if (item2.BackColor == 录制颜色)
                            {
                                str = ".SOR";
                            }
                            else if (item2.BackColor == 效果颜色)
                            {
                                str = ".SOE";
                            }
                            else
                            {
                                str = ".SOS";
                            } var openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + item2.Text + str;
                            byte[] 配置文件 = new byte[1];
                            byte[] array5 = new byte[16];
                            byte[] array6 = new byte[128];
                            string fileName2 = openFileDialog.FileName;
                            using (var fileStream3 = new FileStream(fileName2, FileMode.Open, FileAccess.Read))
                            {
                                配置文件 = new byte[fileStream3.Length];
                                var num36 = fileStream3.Read(配置文件, 0, (int)fileStream3.Length);
                                fileStream3.Close();
                                num = 配置文件[32];
                                num4 = 配置文件[34];
                                ByteCopy(array5, 0, 配置文件, 176, 16);
                                ByteCopy(array6, 0, 配置文件, 48, 128);
                            }

                            var num37 = 0;
                            var num38 = 0;
                            num37 = ByteCopy(num37, 配置文件, 48, 2);
                            num38 = ByteCopy(num38, 配置文件, 34, 2);
                            // Byte 36 greater than 1 marks a gradient block. The mode argument
                            // passed to 生成渐变文件 is 1 for .SOE, 0 for .SOS and 2 otherwise.
                            if (配置文件[36] > 1)
                            {
                                if (str == ".SOE")
                                {
                                    生成渐变文件(fileName2, 1);
                                    // The cycle becomes (byte 37 + byte 36) × byte 32 − 1. For
                                    // example, 2, 3 and 10 give 49 frames.
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    // Byte 37 is reset only in this in-memory copy of the file,
                                    // not on disk.
                                    配置文件[37] = 1;
                                }
                                else if (str == ".SOS")
                                {
                                    生成渐变文件(fileName2, 0);
                                    num = 配置文件[33] * 配置文件[37] - 1;
                                    配置文件[37] = 1;
                                }
                                else
                                {
                                    生成渐变文件(fileName2, 2);
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                            }

                            var array4 = new double[(int)num];
                            for (var num18 = 0; num18 < num; num18++)
                            {
                                array4[num18] = 1.0;
                            }

                            for (var num18 = 0; num18 < 配置文件[33]; num18++)
                            {
                                var num19 = 0;
                                num19 = ByteCopy(num19, array6, num18 * 2, 2);
                                for (var num20 = 0; num20 < this.配置[3]; num20++)
                                {
                                    var num21 = 0;
                                    num21 = ByteCopy(num21,this.配置, 64 + 64 * num20 + 16, 2);
                                    if (num19 == num21)
                                    {
                                        for (int num23 = array5.Length - 1; num23 >= 0; num23--)
                                        {
                                            if (array5[num23] == nction)
                                            {
                                                for (var num26 = 0; num26 <this.配置[64 + 64 * num20 + 18]; num26++)
                                                {
                                                    // Channel types 1 to 4 on the reference fixture are
                                                    // gathered for scaling, whatever the current slot's
                                                    // type.
                                                    if (new[] { 1, 2, 3, 4 }.Contains(
                                                            this.配置[64 + 64 * num20 + 20 + num26]))
                                                    {
                                                        // Adding per slot can repeat a channel in set, and
                                                        // each repeat multiplies that channel again.
                                                        set.Add(num19 + num26);
                                                    }
                                                    if (array5[num23] == this.配置[64 + 64 * num20 + 20 + num26])
                                                    {
                                                        for (var num27 = 0; num27 < item2.Width / 4; num27++)
                                                        {
                                                            var num28 = num27 % 配置文件[32];
                                                            if (array5[num23] == nction)
                                                            {
                                                                array4[num28] = 配置文件[1024 + num23 + num28 * 16] / 255.0;
                                                            }

                                                            var num29 = (item2.Left - this.效果预览.Width) / 4;
                                                         
                                                            array[(num29 + num27) * fsize + num19 + num26] = 配置文件[1024 + num23 + num28 * 16];
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            // Each channel in set is multiplied by the factor for its cycle
                            // position, and the byte cast truncates. For example, 200 × 0.5 gives
                            // 100, and 201 × 0.5 gives 100.
                            var num39 = (item2.Left - this.效果预览.Width) / 4;
                            for (var num40 = 0; num40 < item2.Width / 4; num40++)
                            {
                                var num41 = num40 % 配置文件[32];
                                foreach (var item3 in set)
                                {
                                    array[(num39 + num40) * fsize + item3] =
                                        (byte)(array[(num39 + num40) * fsize + item3] * array4[num41]);
                                }
                            }
                        }
                        catch { }
                    }
                }
                // The finished effect buffer is copied into 定点演示文件, resized to the same length.
                Array.Resize(ref 定点演示文件, array.Length);
                ByteCopy(定点演示文件, 0, array, 0, array.Length);

                // tongbu and list2 are cleared before the action track so they hold only
                // action-track entries.
                tongbu.Clear();
                list2.Clear();

                // The action track restarts with a 2048-byte buffer and grows it as blocks need.
                array = new byte[2048];
                num3 = 0;
                List<Control> list3 = new List<Control>();
                foreach (Control control2 in this.动作层背景.Controls)
                {
                    if (control2 is Label)
                    {
                        list3.Add(control2);
                    }
                }

                // Same ordering as the effect track: by Top, then Left.
                list3 = list3.OrderBy((Control o) => o.Left).ToList();
                list3 = list3.OrderBy((Control o) => o.Top).ToList();
                
                foreach (Label item4 in list3)
                {
                    try
                    {
                        string str;
                        if (item4.BackColor == 动作颜色)
                        {
                            str = ".SOM";
                        }
                        else if (item4.BackColor == 录制颜色)
                        {
                            str = ".SOR";
                        }
                        else if (item4.BackColor == 效果颜色)
                        {
                            str = ".SOE";
                        }
                        else
                        {
                            str = ".SOS";
                        } var openFileDialog = new OpenFileDialog();
                        openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + item4.Text + str;
                        byte[] 配置文件 = new byte[1];
                        byte[] array7 = new byte[16];
                        byte[] array8 = new byte[128];
                        string fileName3 = openFileDialog.FileName;
                        using (var fileStream4 = new FileStream(fileName3, FileMode.Open, FileAccess.Read))
                        {
                            配置文件 = new byte[fileStream4.Length];
                            var num51 = fileStream4.Read(配置文件, 0, (int)fileStream4.Length);
                            fileStream4.Close();
                            num = 配置文件[32];
                            num4 = 配置文件[34];
                            ByteCopy(array7, 0, 配置文件, 176, 16);
                            ByteCopy(array8, 0, 配置文件, 48, 128);
                        }

                        // Action positions are scaled by 放大倍率 around a 75-pixel origin. For
                        // example, Left 275 with 放大倍率 2 gives 100 + 75 = 175.
                        var num52 = (item4.Left - 75) / 放大倍率 + 75;
                        var num53 = item4.Width / 放大倍率;
                        if (item4.BackColor == 录制颜色)
                        {
                            var num54 = 0;
                            var num55 = 0;
                            num54 = ByteCopy(num54, 配置文件, 48, 2);
                            num55 = ByteCopy(num55, 配置文件, 34, 2);
                            num4 = item4.Top / this.动作刻度.Height;
                            // The action track uses 2 pixels per frame, so the span is rounded up
                            // to whole frames.
                            var num56 = (int)Math.Ceiling((num52 - this.效果预览.Width + num53) / 2.0);
                            if (num3 < num56)
                            {
                                num3 = num56;
                                Array.Resize(ref array, num3 * fsize);
                                // fugai is resized together with array, so both share the same
                                // frame layout.
                                Array.Resize(ref fugai, num3 * fsize);
                            }

                            var num57 = (num52 - this.效果预览.Width) / 2;
                            // array9 is all ones, so recorded blocks mark each copied channel with
                            // 1 in fugai.
                            var array9 = new byte[num56 * fsize];
                            for (var num58 = 0; num58 < num56 * fsize; num58++)
                            {
                                array9[num58] = 1;
                            }

                            // Recordings read the frame count as two bytes from offset 32, not
                            // one.
                            num = ByteCopy((int)num, 配置文件, 32, 2);
                            for (var num18 = 0; num18 < num53 / 2 / 配置文件[37]; num18++)
                            {
                                // Each recorded frame is repeated byte 37 times, so the loop runs
                                // span / 2 / byte 37 times. The source index wraps at the frame count.
                                for (int num60 = num18 % (int)num, num59 = 0; num59 < 配置文件[37]; num59++)
                                {
                                    // Recorded frames are 512 bytes each. The copy takes num55
                                    // bytes (from offset 34), starting at the address stored at
                                    // offset 48.
                                    ByteCopy(array, (num57 + num18 * 配置文件[37] + num59) * fsize + num54, 配置文件,
                                        1024 + num60 * 512 + num54, num55);
                                    ByteCopy(fugai, (num57 + num18 * 配置文件[37] + num59) * fsize + num54, array9,
                                        num60 * fsize + num54, num55);
                                }
                            }
                        }
                        else
                        {
                            if (配置文件[36] > 1)
                            {
                                if (str == ".SOE")
                                {
                                    生成渐变文件(fileName3, 1);
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                }
                                else if (str == ".SOS")
                                {
                                    生成渐变文件(fileName3, 0);
                                    num = 配置文件[33] * 配置文件[37] - 1;
                                }
                                else
                                {
                                    生成渐变文件(fileName3, 2);
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                }
                            }
                            // Byte 45 is a lead-in length in frames. Existing frames are shifted
                            // later by that many frames, and the gap is filled with frames that
                            // keep only the type 13 and 14 channel values from the first frame.
                            // All other channels in the gap are zero.
                            if (配置文件[45] > 0)
                            {
                                int num61 = 配置文件[45];
                                var array10 = new byte[1024];
                                var array11 = new byte[(int)num * 1024];
                                if (配置文件[36] > 1)
                                {
                                    array11 = new byte[渐变演示.Length];
                                    // For gradient blocks, the lead-in is also stretched by byte
                                    // 37 and is applied to 渐变演示 instead of the file bytes.
                                    num61 = 配置文件[45] * 配置文件[37];
                                    Array.Resize(ref 渐变演示, 渐变演示.Length + num61 * 1024);
                                    ByteCopy(array11, 0, 渐变演示, 0, array11.Length);
                                    ByteCopy(渐变演示, num61 * 1024, array11, 0, array11.Length);
                                    for (var num18 = 0; num18 < 配置文件[33]; num18++)
                                    {
                                        for (var num62 = 0; num62 < 16; num62++)
                                        {
                                            // Only channel types 13 and 14 carry their first-frame
                                            // values into the lead-in.
                                            if (array7[num62] == 13 || array7[num62] == 14)
                                            {
                                                array10[num62 + num18 * 16] = 渐变演示[num62 + num18 * 16];
                                            }
                                        }
                                    }

                                    for (var num18 = 0; num18 < num61; num18++)
                                    {
                                        ByteCopy(渐变演示, num18 * 1024, array10, 0, array10.Length);
                                    }
                                }
                                else
                                {
                                    Array.Resize(ref 配置文件, 配置文件.Length + num61 * 1024);
                                    ByteCopy(array11, 0, 配置文件, 1024, array11.Length);
                                    ByteCopy(配置文件, 1024 + num61 * 1024, array11, 0, array11.Length);
                                    for (var num18 = 0; num18 < 配置文件[33]; num18++)
                                    {
                                        for (var num62 = 0; num62 < 16; num62++)
                                        {
                                            if (array7[num62] == 13 || array7[num62] == 14)
                                            {
                                                array10[num62 + num18 * 16] = 配置文件[1024 + num62 + num18 * 16];
                                            }
                                        }
                                    }

                                    for (var num18 = 0; num18 < num61; num18++)
                                    {
                                        ByteCopy(配置文件, 1024 + num18 * 1024, array10, 0, array10.Length);
                                    }
                                }
                            }
                            // The result is overwritten later and only records the row of the
                            // block.
                            num4 = item4.Top / this.动作刻度.Height;
                            var num30 = (int)Math.Ceiling((num52 - this.效果预览.Width + num53) / 2.0);
                            if (num3 < num30)
                            {
                                num3 = num30;
                                Array.Resize(ref array, num3 * fsize);
                                Array.Resize(ref fugai, num3 * fsize);
                            }

                            var array4 = new double[(int)num];
                            for (var num18 = 0; num18 < num; num18++)
                            {
                                array4[num18] = 1.0;
                            }

                            for (var num18 = 0; num18 < 配置文件[33]; num18++)
                            {
                                var num19 = 0;
                                num19 = ByteCopy(num19, array8, num18 * 2, 2);
                                for (var num20 = 0; num20 < this.配置[3]; num20++)
                                {
                                    var num21 = 0;
                                    num21 = ByteCopy(num21,this.配置, 64 + 64 * num20 + 16, 2);
                                    if (num19 == num21)
                                    {
                                        for (int num23 = array7.Length - 1; num23 >= 0; num23--)
                                        {
                                            if (array7[num23] != 0)
                                            {
                                                for (var num26 = 0; num26 <this.配置[64 + 64 * num20 + 18]; num26++)
                                                {
                                                    // A block using the reference type is queued once
                                                    // in list2, so it is scaled once.
                                                    if (array7[num23] == nction && !list2.Contains(item4))
                                                    {
                                                        list2.Add(item4);
                                                    }
                                                    
                                                    if (array7[num23] == this.配置[64 + 64 * num20 + 20 + num26])
                                                    {
                                                        // tongbu records absolute channel numbers written by
                                                        // the action track. Duplicates are removed at the
                                                        // end.
                                                        tongbu.Add(num19 + num26);
                                                        var num57 = (num52 - this.效果预览.Width) / 2;
                                                        if (配置文件[36] > 1)
                                                        {
                                                            for (var num27 = 0; num27 < num53 / 2; num27++)
                                                            {
                                                                if (item4.BackColor == 效果颜色)
                                                                {
                                                                    // For gradient effect and action blocks, the
                                                                    // position wraps at byte 32 × (byte 36 + byte 37) −
                                                                    // 1 frames.
                                                                    var num28 = num27 % (配置文件[32] * (配置文件[36] + 配置文件[37]) - 1);
                                                                    if (array7[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 16] / 255.0;
                                                                    }
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 16];
                                                                    // fugai stores the channel type code at each written
                                                                    // position, marking it as covered.
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array7[num23];
                                                                }

                                                                if (item4.BackColor == 动作颜色)
                                                                {
                                                                    var num28 = num27 % (配置文件[32] * (配置文件[36] + 配置文件[37]) - 1);
                                                            
                                                                    if (array7[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 1024 + num18 * 16] / 255.0;
                                                                    }
                                                                    
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 1024 + num18 * 16];
        
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array7[num23];
                                                                }

                                                                if (item4.BackColor == 滑步颜色)
                                                                {
                                                                    // For gradient 滑步 blocks, the position wraps at byte
                                                                    // 33 × byte 37 − 1 frames instead.
                                                                    var num28 = num27 % (配置文件[33] * 配置文件[37] - 1);
                                                                    if (array7[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 1024 + num18 * 16] / 255.0;
                                                                    }

                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 1024 + num18 * 16];
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array7[num23];
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The loop stops byte 45 frames early to allow for
                                                            // the lead-in inserted above.
                                                            for (var num27 = 0; num27 < num53 / 2 - 配置文件[45]; num27++)
                                                            {
                                                                // Each source frame is held for byte 37 frames. For
                                                                // example, with hold 2 and a 5-frame cycle, frame 7
                                                                // reads 7 / 2 % 5 = 3.
                                                                var num28 = num27 / 配置文件[37] % 配置文件[32];
                                                                array[(num57 + num27) * fsize + num19 + num26] =
                                                                    配置文件[1024 + num23 + num28 * 1024 + num18 * 16];
                                                                if (item4.BackColor == 效果颜色)
                                                                {
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        配置文件[1024 + num23 + num28 * 16];
                                                                }

                                                                fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                    array7[num23];
                                                                if (array7[num23] == nction)
                                                                {
                                                                    // The factor is taken from the value just written,
                                                                    // so effect blocks use their 16-byte layout.
                                                                    array4[num28] = array[(num57 + num27) * fsize + num19 + num26] / 255.0;
                                                                }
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
                        }
                    }
                    catch { }
                }

                // Scaling pass for the action track, in the same way as the effect-track pass,
                // using 定点同步演示 as the target.
                foreach (Label label2 in list2)
                {
                    set = new List<int>();
                    if (label2.Text != "" && label2.Width > 0)
                    {
                        try
                        {
                            string str;
                            if (label2.BackColor == 动作颜色)
                            {
                                str = ".SOM";
                            }
                            else if (label2.BackColor == 录制颜色)
                            {
                                str = ".SOR";
                            }
                            else if (label2.BackColor == 效果颜色)
                            {
                                str = ".SOE";
                            }
                            else
                            {
                                str = ".SOS";
                            } var openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + label2.Text + str;
                            byte[] 配置文件 = new byte[1];
                            byte[] array12 = new byte[16];
                            byte[] array13 = new byte[128];
                            string fileName4 = openFileDialog.FileName;
                            using (var fileStream5 = new FileStream(fileName4, FileMode.Open, FileAccess.Read))
                            {
                                配置文件 = new byte[fileStream5.Length];
                                var num76 = fileStream5.Read(配置文件, 0, (int)fileStream5.Length);
                                fileStream5.Close();
                                num = 配置文件[32];
                                num4 = 配置文件[34];
                                ByteCopy(array12, 0, 配置文件, 176, 16);
                                ByteCopy(array13, 0, 配置文件, 48, 128);
                            }

                            var num52 = (label2.Left - 75) / 放大倍率 + 75;
                            var num53 = label2.Width / 放大倍率;
                            var num77 = 0;
                            var num78 = 0;
                            num77 = ByteCopy(num77, 配置文件, 48, 2);
                            num78 = ByteCopy(num78, 配置文件, 34, 2);
                            if (配置文件[36] > 1)
                            {
                                if (str == ".SOE")
                                {
                                    生成渐变文件(fileName4, 1);
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    // This reset lets the hold loop below run once per frame for
                                    // gradient blocks.
                                    配置文件[37] = 1;
                                }
                                else if (str == ".SOS")
                                {
                                    生成渐变文件(fileName4, 0);
                                    num = 配置文件[33] * 配置文件[37] - 1;
                                    配置文件[37] = 1;
                                }
                                else
                                {
                                    生成渐变文件(fileName4, 2);
                                    num = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                            }

                            var array4 = new double[(int)num];
                            for (var num18 = 0; num18 < num; num18++)
                            {
                                array4[num18] = 1.0;
                            }

                            for (var num18 = 0; num18 < 配置文件[33]; num18++)
                            {
                                var num19 = 0;
                                num19 = ByteCopy(num19, array13, num18 * 2, 2);
                                for (var num20 = 0; num20 < this.配置[3]; num20++)
                                {
                                    var num21 = 0;
                                    num21 = ByteCopy(num21,this.配置, 64 + 64 * num20 + 16, 2);
                                    if (num19 == num21)
                                    {
                                        for (int num23 = array12.Length - 1; num23 >= 0; num23--)
                                        {
                                            if (array12[num23] == nction)
                                            {
                                                for (var num26 = 0; num26 <this.配置[64 + 64 * num20 + 18]; num26++)
                                                {
                                                    if (new[] { 1, 2, 3, 4 }.Contains(
                                                            this.配置[64 + 64 * num20 + 20 + num26]))
                                                    {
                                                        set.Add(num19 + num26);
                                                    }
                                                    if (array12[num23] == this.配置[64 + 64 * num20 + 20 + num26])
                                                    {
                                                        tongbu.Add(num19 + num26);
                                                        var num57 = (num52 - this.效果预览.Width) / 2;
                                                        if (配置文件[36] > 1)
                                                        {
                                                            for (var num27 = 0; num27 < num53 / 2; num27++)
                                                            {
                                                                if (label2.BackColor == 效果颜色)
                                                                {
                                                                    var num28 = num27 % (int)num;
                                                                    if (array12[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 16] / 255.0;
                                                                    }
                                                                        
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 16];
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array12[num23];
                                                                }

                                                                if (label2.BackColor == 动作颜色)
                                                                {
                                                                    var num28 = num27 % (int)num;
                                                                    if (array12[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 1024 + num18 * 16] / 255.0;
                                                                    }
                                                                        
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 1024 + num18 * 16];
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array12[num23];
                                                                }

                                                                if (label2.BackColor == 滑步颜色)
                                                                {
                                                                    var num28 = num27 % (int)num;
                                                                    if (array12[num23] == nction)
                                                                    {
                                                                        array4[num28] = 渐变演示[num23 + num28 * 1024 + num18 * 16] / 255.0;
                                                                    }
                                                                    
                                                                    array[(num57 + num27) * fsize + num19 + num26] =
                                                                        渐变演示[num23 + num28 * 1024 + num18 * 16];
                                                                    fugai[(num57 + num27) * fsize + num19 + num26] =
                                                                        array12[num23];
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Each source frame is written byte 37 times in a
                                                            // row, so the loop runs span / 2 / byte 37 times.
                                                            for (var num27 = 0; num27 < num53 / 2 / 配置文件[37]; num27++)
                                                            {
                                                                var num28 = num27 % 配置文件[32];
                                                                for (var num45 = 0; num45 < 配置文件[37]; num45++)
                                                                {
                                                                    array[(num57 + num27 * 配置文件[37] + num45) * fsize +
                                                                          num19 + num26] =
                                                                        配置文件[1024 + num23 + num28 * 1024 + num18 * 16];
                                                                    if (label2.BackColor == 效果颜色)
                                                                    {
                                                                        array[(num57 + num27 * 配置文件[37] + num45) * fsize +
                                                                              num19 + num26] =
                                                                            配置文件[1024 + num23 + num28 * 16];
                                                                    }

                                                                    fugai[(num57 + num27 * 配置文件[37] + num45) * fsize +
                                                                          num19 + num26] = array12[num23];
                                                                    if (array12[num23] == nction)
                                                                    {
                                                                        array4[num28] = array[(num57 + num27 * 配置文件[37] + num45) * fsize +
                                                                              num19 + num26] / 255.0;

                                                                    }
                                                                }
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
                            // The scaled span uses 2 pixels per frame, as the writes above. Each
                            // factor is held for byte 37 frames, as its step is, and wraps at num
                            // (for gradient blocks byte 37 is 1 here and num is the fade cycle).
                            var num39 = (num52 - this.效果预览.Width) / 2;
                            for (var num40 = 0; num40 < num53 / 2; num40++)
                            {
                                var num41 = num40 / 配置文件[37] % (int)num;
                                foreach (var item5 in set)
                                {
                                    array[(num39 + num40) * fsize + item5] =
                                        (byte)(array[(num39 + num40) * fsize + item5] * array4[num41]);
                                }
                            }
                        }
                        catch { }
                    }
                }
                // The finished action buffer is copied into 定点同步演示, resized to the same length.
                Array.Resize(ref 定点同步演示, array.Length);
                ByteCopy(定点同步演示, 0, array, 0, array.Length);

                // Duplicates are removed because channels are added once per frame slot and per
                // repeated block.
                tongbufugai = tongbufugai.Distinct().ToList();
                tongbu = tongbu.Distinct().ToList();
            }
        }
    }
}
