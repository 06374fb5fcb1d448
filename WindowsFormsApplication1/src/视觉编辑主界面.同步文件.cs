/*
 * Builds the synchronized frame data for the current project from the effect-layer and
 * action-layer labels, writes it to 同步演示, and leaves the touched parameter addresses in
 * tongbufugai and tongbu. It first loads the selected section of 总工程 and copies its action block
 * into 演示文件. It then makes three passes: effect-layer labels only record covered addresses,
 * action-layer labels write bytes into a frame buffer and into fugai, and labels coded with the
 * last channel-name index rescale chosen parameters in that same buffer. The passes must run in
 * this order, because the third pass reads the list the second fills and scales bytes the second
 * wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Every frame in the buffers is fsize bytes, and a label's first frame is (Left −
        /// 效果预览.Width) / 2, so two pixels make one frame. The byte for parameter address a in frame
        /// f sits at f × fsize + a. Nothing is returned; all results are left in fields.
        /// </summary>
        private void 生成同步文件()//用来生成在各种效果层块的总工程
        {
            // lastNameIndex is the code that marks slide labels in the passes below; for example,
            // 8 channel names give 7.
            int lastNameIndex = this.lTrackBar1.通道名.Length - 1;//通道名数量减一
            double bpmValue = 0;//这个值用来存储BPM的数值
            // The four BPM choices map to 60, 120, 150 and 600, and bpmStep is 600 / bpm, so they
            // give steps of 10, 5, 4 and 1. The step is only used to size the first pass's buffer.
            if (this.BPM.SelectedIndex == 0)
                bpmValue = 60;
            if (this.BPM.SelectedIndex == 1)
                bpmValue = 120;
            if (this.BPM.SelectedIndex == 2)
                bpmValue = 150;
            if (this.BPM.SelectedIndex == 3)
                bpmValue = 600;
            int bpmStep = (int)(600.0 / bpmValue);//这个值用来存储BPM对应的步进

            byte[] consolidatedFrame = new byte[fsize];//整合帧
            int maxFrameWidth = 0;//用来存储最大的帧宽度
            var labels = new List<Control>();//用来存储所有的标签
            // Only the first pass's coverage list is cleared here; tongbu is cleared after that
            // pass, because each pass fills its own list.
            this.tongbufugai.Clear();            //首先先整理滑步并赋予动作信息
            滑步块 = new List<Control>();        //滑步块
            滑步颜色块 = new List<Control>();//滑步颜色块
            //先收集所有控件，然后再排序，防止碰撞
            foreach (Control control in this.效果层背景.Controls)
            {
                if (control is Label)
                {
                    // The labels list holds copies made by 复制控件, so sorting and reading them
                    // doesn't touch the panel's controls. 滑步块 gets the copy, while 滑步颜色块 gets the
                    // original control.
                    Label newLabel = this.复制控件(control);
                    labels.Add(newLabel);
                    if ((newLabel).BackColor == this.滑步颜色)
                    {
                        滑步块.Add(newLabel);
                        滑步颜色块.Add(control);
                    }
                }
            }
            //对滑步块排序
            滑步块 = 滑步块.OrderByDescending(control => control.Left).ToList();//对滑步块根据左侧的坐标进行排序
            // OrderByDescending is a stable sort, so the last sort decides the order and the
            // earlier one only breaks ties: 滑步块 ends up sorted by Top descending, then by Left
            // descending.
            滑步块 = 滑步块.OrderByDescending(control => control.Top).ToList();//对滑步块根据左侧的坐标进行排序
            滑步颜色块 = 滑步颜色块.OrderByDescending(control => control.Top).ToList();//对滑步颜色块根据左侧的坐标进行排序
            // Here the Left sort comes last, so 滑步颜色块 is ordered by Left ascending, with ties
            // ordered by Top descending.
            滑步颜色块 = 滑步颜色块.OrderBy(control => control.Left).ToList();//对滑步颜色块根据左侧的坐标进行排序
            labels = labels.OrderBy(control => control.Left).ToList();//对标签根据左侧的坐标进行排序
            // The labels end up ordered row by row: by Top ascending, then by Left ascending.
            labels = labels.OrderBy(control => control.Top).ToList();//对标签根据顶部的坐标进行排序

            int totalTreatmentProjPageCount = 0;//总工程数据的总页数
            // With nothing selected, the section index stays 0 and the first entry of the page
            // table is used. Tag must parse as an int, or int.Parse throws, and nothing in this
            // method catches that.
            if (this.非音频列表.SelectedItems.Count > 0)
            {
                totalTreatmentProjPageCount = int.Parse(this.非音频列表.Tag.ToString());
            }
            int beginPage = totalTreatmentProjPageCount;//起始属性页号
            // The page table starts at byte 24578 of 总工程 and holds 2-byte entries. Entry i is the
            // first page of section i and entry i + 1 is the first page of the next section, so
            // their difference is the page count. For example, entries 10 and 13 give 3 pages,
            // which is 12288 bytes copied from byte 40960.
            beginPage = this.ByteCopy(beginPage, this.总工程, 24578 + ((totalTreatmentProjPageCount) * 2), 2);//起始参数组
            int endPage = 0;//终止属性页号
            endPage = this.ByteCopy(endPage, this.总工程, 24578 + ((totalTreatmentProjPageCount + 1) * 2), 2);
            endPage = endPage - beginPage;//总页数
            consolidatedFrame = new byte[endPage * 4096];//帧数据数组
            byte[] animationFrame = new byte[this.fsize];//临时动作帧数据
            this.ByteCopy(consolidatedFrame, 0, this.总工程, beginPage * 4096, consolidatedFrame.Length);//要赋值的数据
            double pageCount = 0;
            // 滑步组 is padded with zeros to whole 4096-byte pages. A length of 5000 gives 1.22,
            // which rounds up to 2, so the array becomes 8192 bytes.
            pageCount = this.滑步组.Length / 4096.0;
            pageCount = Math.Ceiling(pageCount);
            Array.Resize(ref this.滑步组, (int)pageCount * 4096);
            // Byte 35 of the section holds the page where the action data starts, and byte 32
            // holds its size in 1024-byte units. The buffer is cut or padded so that it ends right
            // after that data; for example, values 2 and 3 give a start of 8192 and a length of
            // 11264. The section must be at least 36 bytes long, or the read of byte 35 throws.
            int start = consolidatedFrame[35] * 4096;//获取动作信息位置
            Array.Resize(ref consolidatedFrame, start + consolidatedFrame[32] * 1024);
            // When byte 32 is zero, animationFrame keeps its fsize zero bytes, and 演示文件 gets
            // those.
            if (consolidatedFrame[32] != 0)
            {
                //对动作信息赋值
                Array.Resize(ref animationFrame, consolidatedFrame[32] * 1024);
                this.ByteCopy(animationFrame, 0, consolidatedFrame, start, animationFrame.Length);
            }
            //然后逐个进行赋值
            Array.Resize(ref this.演示文件, animationFrame.Length);//刷新动作文件
            // 演示文件 holds only the action block, and it is taken before any label is processed.
            this.ByteCopy(this.演示文件, 0, animationFrame, 0, animationFrame.Length);
            // First pass: effect-layer labels only add addresses to tongbufugai, and the buffer
            // this pass resizes is replaced before the second pass. The empty catch means a
            // failing label just skips the rest of its own work, and the loop goes on.
            foreach (Label label in labels)
            {
                try
                {
                    if (label.Text != "")
                    {//在字符不为空的情况下进行操作
                        string extension;//定义刻度分度值，以及所需的后缀名
                        // The label's colour picks the material file's extension: .SOM for action,
                        // .SOS for slide, .SOE for effect and .SOR for any other colour.
                        if (label.BackColor == this.动作颜色)
                        {
                            extension = ".SOM";
                        }
                        else if (label.BackColor == this.滑步颜色)
                        {
                            extension = ".SOS";
                        }
                        else if (label.BackColor == this.效果颜色)
                        {
                            extension = ".SOE";
                        }
                        else
                        {
                            extension = ".SOR";
                        }
                        // Slide-coloured labels get no material lookup in this pass.
                        if (label.BackColor != this.滑步颜色)
                        {
                            // The dialog is never shown; only its FileName is used, to hold the
                            // path. The path is the 素材 folder next to 文件路径, plus the label text
                            // and the extension.
                            OpenFileDialog openFile = new OpenFileDialog();
                            openFile.FileName = Path.GetDirectoryName(this.文件路径) + @"\素材\" + label.Text + extension;
                            byte[] srcData = new byte[1];
                            byte[] code = new byte[16];
                            byte[] require = new byte[128];//分别代表文件，用于检索的代号，以及必需件代号
                            //为文件数据赋值
                            int blockParam;
                            // A label whose material is missing or shorter than its header is
                            // skipped, and no empty file is created for it.
                            if (!File.Exists(openFile.FileName) || new FileInfo(openFile.FileName).Length < 192) continue;
                            // Material header layout: byte 32 is the block count, byte 33 the
                            // number of required parts and byte 34 the parameter count. Bytes
                            // 48–175 hold up to 64 two-byte required-part ids, and bytes 176–191
                            // hold sixteen codes. The 192-byte check above covers this whole
                            // header.
                            using (FileStream fs = new FileStream(openFile.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                srcData = new byte[fs.Length];
                                int _count = fs.Read(srcData, 0, (int)fs.Length);
                                fs.Close();
                                int blockLength;
                                blockLength = srcData[32];//获得需要占据的数据块数量
                                blockParam = srcData[34];//获得需要占据的参数数
                                this.ByteCopy(code, 0, srcData, 176, 16);//赋值数组代号
                                this.ByteCopy(require, 0, srcData, 48, 128);//赋值必需件属性
                            }
                            start = label.Top / this.效果刻度.Height + 1;//获得左侧值、
                            int neededFrames;
                            // The needed width counts 4 pixels per unit, from the preview's edge
                            // to the label's right end. For example, Left 300, a preview width of
                            // 100 and Width 60 give ceil(260 / 4) = 65.
                            neededFrames = (int)Math.Ceiling((label.Left - this.效果预览.Width + label.Width) / 4.0);//获得需求长度
                            if (maxFrameWidth < neededFrames)
                            {
                                maxFrameWidth = neededFrames;
                                // The buffer grows to maxFrameWidth × fsize × bpmStep bytes, and
                                // only when a label reaches further right than any label before
                                // it.
                                Array.Resize(ref consolidatedFrame, maxFrameWidth * this.fsize * bpmStep);//刷新总数据量
                            }
                            //赋参数总值
                            for (int m = 0; m < srcData[33]; m++)//读取所有必需件
                            {
                                int need = 0;
                                need = this.ByteCopy(need, require, m * 2, 2);
                                // Config pages are searched for the one whose 2-byte parameter id
                                // at 64 + 64n + 16 equals the required part. 配置[3] is the page
                                // count, the byte at +18 is the channel count and the bytes from
                                // +20 are the channel codes. Only the first matching page is used,
                                // because of the break below.
                                for (int n = 0; n < this.配置[3]; n++)//选择所对应的参数配置页
                                {
                                    int param = 0;
                                    param = this.ByteCopy(param, this.配置, 64 + 64 * n + 16, 2);//获得参数
                                    if (need == param)
                                    {
                                        // Codes are scanned from the first one and the scan stops
                                        // at the first zero, so codes after a zero are ignored in
                                        // this pass. Each code that equals a channel's code adds
                                        // that channel's address, need + channel.
                                        for (int k = 0; k < 16; k++)//读取所有代号
                                        {
                                            if (code[k] != 0)
                                            {
                                                for (int channel = 0; channel < (this.配置[64 + 64 * n + 18]); channel++)
                                                {
                                                    if (code[k] == this.配置[64 + 64 * n + 20 + channel])//如果代码相吻合
                                                    {
                                                        // Records channel need+channel as covered whenever a file
                                                        // code equals that channel's configured code.
                                                        this.tongbufugai.Add(need + channel);//添加参数进行覆盖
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
                }
                catch
                {
                }
            }
            // The second pass starts from a fresh fsize buffer, so only action-layer and slide
            // data reach 同步演示.
            this.tongbu.Clear();
            consolidatedFrame = new byte[fsize];
            maxFrameWidth = 0;
            var labelControls = new List<Control>();
            // The original controls are used here, not copies. They are sorted by Top, then by
            // Left, as in the first pass, so later labels overwrite earlier ones' bytes where they
            // share frames and addresses.
            foreach (Control control in this.动作层背景.Controls)//首先解决动作，所有需要动作颜色搜索
            {
                if (control is Label)
                {
                    labelControls.Add(control);
                }
            }
            //按照左侧位置进行排序防止碰撞
            labelControls = labelControls.OrderBy(control => control.Left).ToList();//对标签根据左侧的位置进行排序
            labelControls = labelControls.OrderBy(control => control.Top).ToList();//对标签根据顶部的位置进行排序
            List<Control> slideLabels;//用于存储选中的滑步控件
            slideLabels = new List<Control>();
            // Each label either copies recorded raw frame ranges or writes per-channel values. An
            // exception in one label is swallowed, and the loop continues with the next label.
            foreach (Label label in labelControls)//对动作进行总控制
            {
                try
                {
                    string extension;//定义刻度分度值，以及所需的后缀名
                    if (label.BackColor == this.动作颜色)
                    {
                        extension = ".SOM";
                    }
                    else if (label.BackColor == this.滑步颜色)
                    {
                        extension = ".SOS";
                    }
                    else if (label.BackColor == this.效果颜色)
                    {
                        extension = ".SOE";
                    }
                    else
                    {
                        extension = ".SOR";
                    }

                    OpenFileDialog openFile = new OpenFileDialog();
                    openFile.FileName = Path.GetDirectoryName(this.文件路径) + @"\素材\" + label.Text + extension;
                    byte[] srcData = new byte[1];
                    byte[] code = new byte[16];
                    byte[] require = new byte[128];//分别代表文件，用于检索的代号，以及必需件代号
                    int blockLength;
                    int blockParam;
                    //为文件数据赋值
                    if (!File.Exists(openFile.FileName) || new FileInfo(openFile.FileName).Length < 192) continue;
                    using (FileStream fs = new FileStream(openFile.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        srcData = new byte[fs.Length];
                        int _count = fs.Read(srcData, 0, (int)fs.Length);
                        fs.Close();

                        blockLength = srcData[32];//获得需要占据的数据块数量
                        blockParam = srcData[34];//获得需要占据的参数数
                        this.ByteCopy(code, 0, srcData, 176, 16);//赋值数组代号
                        this.ByteCopy(require, 0, srcData, 48, 128);//赋值必需件属性

                    }

                    // Recorded labels copy whole byte ranges: pos (2 bytes at 48) is the offset
                    // inside each frame, and length (2 bytes at 34) is how many bytes to copy.
                    if (label.BackColor == this.录制颜色)//如果是录制颜色
                    {
                        int pos = 0;//当前字节属性
                        int length = 0;//长度属性
                        pos = this.ByteCopy(pos, srcData, 48, 2);//读取序列位置
                        length = this.ByteCopy(length, srcData, 34, 2);
                        start = label.Top / this.动作刻度.Height;//获得左侧值、
                        int neededFrames = (int)(Math.Ceiling((label.Left - this.效果预览.Width + label.Width) / 4.0));//获得需求长度
                        if (maxFrameWidth < neededFrames)
                        {
                            maxFrameWidth = neededFrames;
                            // The buffer and fugai hold two frames per needed unit, matching two
                            // pixels per frame, so 65 units give 130 frames. fugai is only grown
                            // here, never cleared in this method.
                            Array.Resize(ref consolidatedFrame, maxFrameWidth * this.fsize * 2);//刷新总数据量
                            Array.Resize(ref this.fugai, maxFrameWidth * this.fsize * 2);//刷新总数据量

                        }
                        int bei;//标签与上方的比值
                        // bei is the label's first frame; for example, Left 300 with a preview
                        // width of 100 gives frame 100.
                        bei = (label.Left - this.效果预览.Width) / 2;

                        // Buffer filled with 1s, fsize bytes for each of the 2 × neededFrames frames. It is
                        // copied into fugai to mark recorded bytes as covered.
                        byte[] coverMarks = new byte[neededFrames * 2 * this.fsize];
                        for (int i = 0; i < neededFrames * 2 * this.fsize; i++)
                            coverMarks[i] = 1;
                        // The block count is read again as 2 bytes at offset 32, which replaces
                        // the one-byte value read earlier.
                        blockLength = this.ByteCopy(blockLength, srcData, 32, 2);//获得动作数据块的长度
                        // The number of steps is Width / 2 / byte 37, and each step covers byte-37
                        // frames. For example, Width 40 and byte 37 = 2 give 10 steps over 20
                        // frames, and with 3 blocks the steps use blocks 0, 1, 2, 0, 1 and so on.
                        // A zero in byte 37 throws, and the catch skips the label.
                        for (int step = 0; step < label.Width / 2 / srcData[37]; step++)
                        {

                            // block cycles through the blockLength recorded blocks of 512 bytes each,
                            // stored after a 1024-byte header. Each step is written to byte-37
                            // consecutive frames, at offset pos with length bytes.
                            for (int block = step % blockLength, repeat = 0; repeat < srcData[37]; repeat++)
                            {
                                this.ByteCopy(consolidatedFrame, ((bei + step * srcData[37] + repeat) * this.fsize + pos), srcData, (1024 + block * 512 + pos), length);//把动作文本赋值给动作层
                                // fugai gets 1s over the same range, read from coverMarks at block
                                // × fsize + pos.
                                this.ByteCopy(this.fugai, ((bei + step * srcData[37] + repeat) * this.fsize + pos), coverMarks, (block * this.fsize + pos), length);//把动作文本赋值给动作层

                            }

                        }
                    }
                    else//不是录制颜色
                    {
                        // A byte 36 greater than 1 marks a gradient material. 生成渐变文件 is called
                        // with 1 for .SOE and 0 otherwise, and rows are then read from 渐变演示 at 16
                        // bytes per row, one byte per code. The period becomes byte 32 × (byte 36
                        // + byte 37) − 1, so values 2, 3 and 1 give 7.
                        if (srcData[36] > 1)
                        {
                            //渐变
                            if (extension == ".SOE")
                                this.生成渐变文件(openFile.FileName, 1);
                            else
                                this.生成渐变文件(openFile.FileName, 0);
                            //显示文件
                            //比例文件
                            blockLength = srcData[32] * (srcData[36] + srcData[37]) - 1;//重新定义数据块总数量
                        }

                        start = label.Top / this.动作刻度.Height;//获得左侧值
                        int neededFrames = (int)(Math.Ceiling((label.Left - this.效果预览.Width + label.Width) / 4.0));//获得需求长度
                        if (maxFrameWidth < neededFrames)
                        {
                            maxFrameWidth = neededFrames;
                            Array.Resize(ref consolidatedFrame, maxFrameWidth * this.fsize * 2);//刷新总数据量
                            Array.Resize(ref this.fugai, maxFrameWidth * this.fsize * 2);//刷新总数据量

                        }
                        double[] xishu = new double[blockLength];
                        for (int o = 0; o < blockLength; o++)
                            xishu[o] = 1.0;
                        // This is the same page search as in the first pass, but codes run from 15
                        // down to 0, and zeros are skipped instead of ending the scan.
                        for (int m = 0; m < srcData[33]; m++)
                        {
                            int need = 0;
                            need = this.ByteCopy(need, require, m * 2, 2);//为必需件达标
                            for (int n = 0; n < this.配置[3]; n++)//选择所对应的参数配置页
                            {
                                int param = 0;
                                param = this.ByteCopy(param, this.配置, 64 + 64 * n + 16, 2);//获得参数
                                if (need == param)
                                {
                                    for (int k = 15; k >= 0; k--)
                                    {
                                        if (code[k] != 0)
                                        {
                                            for (int channel = 0; channel < (this.配置[64 + 64 * n + 18]); channel++)
                                            {
                                                // A label with a code equal to lastNameIndex is queued
                                                // for the slide pass once, however many channels and
                                                // parameters match it.
                                                if (code[k] == lastNameIndex && !slideLabels.Contains(label)) { slideLabels.Add(label); }//如果代号与该值相同就添加进
                                                // On a match, the address need + channel goes to
                                                // tongbu, the value goes into the buffer at frame ×
                                                // fsize + need + channel, and fugai gets the code at
                                                // every byte written.
                                                if (code[k] == this.配置[64 + 64 * n + 20 + channel])//如果代码相吻合
                                                {

                                                    this.tongbu.Add(need + channel);//添加参数进行覆盖
                                                    int startFrame = (label.Left - this.效果预览.Width) / 2;//特殊偏移量
                                                    if (srcData[36] > 1)
                                                    {
                                                        //渐变操作
                                                        for (int frame = 0; frame < label.Width / 2; frame++)
                                                        {
                                                            //进行比例控制
                                                            int factorIndex = frame % (srcData[32] * (srcData[36] + srcData[37]) - 1);//比例控制数

                                                            if (code[k] == lastNameIndex) xishu[factorIndex] = ((double)this.渐变演示[k + factorIndex * 16]) / (double)(255);
                                                            consolidatedFrame[((startFrame + frame)) * this.fsize + need + channel] = this.渐变演示[k + factorIndex * 16];//读取动作数据并覆盖
                                                            this.fugai[((startFrame + frame)) * this.fsize + need + channel] = code[k];

                                                        }

                                                    }
                                                    else
                                                    {

                                                        // Non-gradient steps follow the recorded scheme:
                                                        // block = step % byte 32, and each step lasts
                                                        // byte-37 frames. The value is read from srcData at
                                                        // 1024 + k + block × 1024 + m × 16, that is, 16 code
                                                        // bytes per required part inside 1024-byte blocks.
                                                        for (int step = 0; step < (label.Width / 2 / srcData[37]); step++)
                                                        {
                                                            for (int block = step % (srcData[32]), repeat = 0; repeat < srcData[37]; repeat++)
                                                            {


                                                                consolidatedFrame[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = srcData[1024 + k + block * 1024 + m * 16];//为该标签内容赋值
                                                                // For effect-coloured labels, the value is replaced
                                                                // by the byte at 1024 + k + block × 16, which
                                                                // ignores the part index.
                                                                if (label.BackColor == this.效果颜色)//补偿效果颜色
                                                                {
                                                                    consolidatedFrame[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = srcData[1024 + k + block * 16];//为该标签内容赋值
                                                                }
                                                                this.fugai[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = code[k];
                                                                if (code[k] == lastNameIndex) xishu[block] = consolidatedFrame[((startFrame + step * srcData[37] + repeat)) * this.fsize + need + channel] / (double)(255);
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
                catch
                {

                }
            }

            //对动作覆盖进行赋值后，对滑步数据进行赋动作信息赋值
            List<int> slideParams = new List<int>();//用于存储需要按滑步比例调整的参数
            // Third pass: each queued slide label re-reads its file and writes its channel values
            // again. It then scales the parameters whose configured channel code is 1 to 4 by that
            // label's own values divided by 255.
            foreach (Label label in slideLabels)//逐个将滑步颜色中间的属性进行覆盖
            {
                slideParams = new List<int>();
                // Labels with empty text or zero width are left out. The file is opened with
                // FileMode.Open, so a missing file throws, and the catch skips that label.
                if (label.Text != "" && label.Width > 0)//在字符不为空的情况下进行操作
                {
                    try
                    {
                        string extension;//定义刻度分度值，以及所需的后缀名
                        if (label.BackColor == this.动作颜色)
                        {
                            extension = ".SOM";
                        }
                        else if (label.BackColor == this.滑步颜色)
                        {
                            extension = ".SOS";
                        }
                        else if (label.BackColor == this.效果颜色)
                        {
                            extension = ".SOE";
                        }
                        else
                        {
                            extension = ".SOR";
                        }

                        OpenFileDialog openFile = new OpenFileDialog();
                        openFile.FileName = Path.GetDirectoryName(this.文件路径) + @"\素材\" + label.Text + extension;
                        byte[] srcData = new byte[1];
                        byte[] code = new byte[16];
                        byte[] require = new byte[128];//分别代表文件，用于检索的代号，以及必需件代号
                        int blockLength;
                        int blockParam;
                        //为文件数据赋值
                        using (FileStream fs = new FileStream(openFile.FileName, FileMode.Open, FileAccess.Read))
                        {
                            srcData = new byte[fs.Length];
                            int _count = fs.Read(srcData, 0, (int)fs.Length);
                            fs.Close();

                            blockLength = srcData[32];//获得需要占据的数据块数量
                            blockParam = srcData[34];//获得需要占据的参数数
                            this.ByteCopy(code, 0, srcData, 176, 16);//赋值数组代号
                            this.ByteCopy(require, 0, srcData, 48, 128);//赋值必需件属性

                        }
                        int pos = 0;//当前字节属性
                        int length = 0;//长度属性
                        pos = this.ByteCopy(pos, srcData, 48, 2);//读取序列位置
                        length = this.ByteCopy(length, srcData, 34, 2);
                        // The gradient period depends on the type: .SOE uses (byte 37 + byte 36) ×
                        // byte 32 − 1, and other types use byte 33 × byte 37 − 1, so 4 and 2 give
                        // 7. Byte 37 is then set to 1 in memory only, so the scaling below moves
                        // one frame per factor.
                        if (srcData[36] > 1)
                        {
                            //渐变
                            if (extension == ".SOE")
                            {
                                this.生成渐变文件(openFile.FileName, 1);
                                //显示文件
                                //比例文件
                                blockLength = (srcData[37] + srcData[36]) * srcData[32] - 1;//重新定义数据块总数量
                                srcData[37] = 1;
                            }
                            else
                            {

                                this.生成渐变文件(openFile.FileName, 0);
                                //显示文件
                                //比例文件
                                blockLength = srcData[33] * srcData[37] - 1;//重新定义数据块总数量
                                srcData[37] = 1;

                            }
                        }

                        // Every factor starts at 1.0, so blocks the slide channel never writes
                        // leave their bytes unchanged.
                        double[] xishu = new double[blockLength];
                        for (int o = 0; o < blockLength; o++)
                            xishu[o] = 1.0;
                        for (int m = 0; m < srcData[33]; m++)
                        {
                            int need = 0;
                            need = this.ByteCopy(need, require, m * 2, 2);//为必需件达标
                            for (int n = 0; n < this.配置[3]; n++)//选择所对应的参数配置页
                            {
                                int param = 0;
                                param = this.ByteCopy(param, this.配置, 64 + 64 * n + 16, 2);//获得参数
                                if (need == param)
                                {
                                    for (int k = 15; k >= 0; k--)
                                    {
                                        // Only the code equal to lastNameIndex is handled here;
                                        // the other codes were already written in the second pass.
                                        if (code[k] == lastNameIndex)
                                        {
                                            for (int channel = 0; channel < (this.配置[64 + 64 * n + 18]); channel++)
                                            {
                                                if (this.配置[64 + 64 * n + 20 + channel] == 1 || this.配置[64 + 64 * n + 20 + channel] == 2 || this.配置[64 + 64 * n + 20 + channel] == 3 || this.配置[64 + 64 * n + 20 + channel] == 4)//如果配置代号为1到4，添加参数
                                                {
                                                    slideParams.Add(need + channel);
                                                }
                                                // This write repeats the second pass for this one
                                                // code, so that xishu collects the slide channel's
                                                // values per block or gradient row.
                                                if (code[k] == this.配置[64 + 64 * n + 20 + channel])//如果代码相吻合
                                                {
                                                    this.tongbu.Add(need + channel);//添加参数进行覆盖
                                                    int startFrame = (label.Left - this.效果预览.Width) / 2;//特殊偏移量
                                                    if (srcData[36] > 1)
                                                    {
                                                        //渐变操作
                                                        for (int frame = 0; frame < label.Width / 2; frame++)
                                                        {
                                                            //进行比例控制
                                                            // The factor array's own length, blockLength, is the
                                                            // period here.
                                                            int factorIndex = frame % blockLength;//比例控制数

                                                            // The row byte divided by 255 becomes the factor for
                                                            // that row; for example, 51 gives 0.2, which cuts
                                                            // the scaled bytes at that row to a fifth.
                                                            if (code[k] == lastNameIndex) xishu[factorIndex] = ((double)this.渐变演示[k + factorIndex * 16]) / (double)(255);
                                                            consolidatedFrame[((startFrame + frame)) * this.fsize + need + channel] = this.渐变演示[k + factorIndex * 16];//读取动作数据并覆盖
                                                            this.fugai[((startFrame + frame)) * this.fsize + need + channel] = code[k];

                                                        }

                                                    }
                                                    else
                                                    {

                                                        for (int step = 0; step < (label.Width / 2 / srcData[37]); step++)
                                                        {
                                                            for (int block = step % (srcData[32]), repeat = 0; repeat < srcData[37]; repeat++)
                                                            {
                                                                consolidatedFrame[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = srcData[1024 + k + block * 1024 + m * 16];//为该标签内容赋值
                                                                if (label.BackColor == this.效果颜色)//补偿效果颜色
                                                                {
                                                                    consolidatedFrame[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = srcData[1024 + k + block * 16];//为该标签内容赋值
                                                                }
                                                                this.fugai[(startFrame + step * srcData[37] + repeat) * this.fsize + need + channel] = code[k];
                                                                // In the block case, the factor is the written byte
                                                                // divided by 255, one per block, and the last
                                                                // channel written for a block decides it.
                                                                if (code[k] == lastNameIndex) xishu[block] = consolidatedFrame[((startFrame + step * srcData[37] + repeat)) * this.fsize + need + channel] / (double)(255);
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
                        // Start frame at 2 pixels per frame, the offset used for writing above.
                        int firstFrame = (label.Left - this.效果预览.Width) / 2;//标签上方动作块的位置
                        // Each frame of the label has its listed parameters scaled. For example,
                        // with byte 37 = 2 and 3 factors, frames 0–1 use factor 0, frames 2–3 use
                        // 1, frames 4–5 use 2 and frames 6–7 use 0 again.
                        for (int m = 0; m < label.Width / 2; m++)//根据滑步的数据修改帧内容
                        {

                            // Factor index is the step the write above gave this frame: each step
                            // lasts byte-37 frames, and factors repeat every blockLength steps.
                            int factorIndex = m / srcData[37] % blockLength;//比例控制因子
                            foreach (int k in slideParams)
                            {
                                // Multiplying and casting back to byte truncates: 200 with a
                                // factor of 128/255 gives 100.39, which is stored as 100.
                                consolidatedFrame[(firstFrame + m) * this.fsize + k] = (byte)(consolidatedFrame[(firstFrame + m) * this.fsize + k] * xishu[factorIndex]);

                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            // The final buffer is copied to 同步演示 at its full length, which includes the zero bytes
            // of frames no label reached.
            Array.Resize(ref this.同步演示, consolidatedFrame.Length);//刷新同步演示
            this.ByteCopy(this.同步演示, 0, consolidatedFrame, 0, consolidatedFrame.Length);//刷新同步演示

            // Distinct keeps each address once, in first-seen order, because the same address can
            // be added by many labels.
            this.tongbufugai = this.tongbufugai.Distinct().ToList();
            this.tongbu = this.tongbu.Distinct().ToList();
        }
    }
}
