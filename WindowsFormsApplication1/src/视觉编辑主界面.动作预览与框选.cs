/*
 * Builds and runs the action-layer preview of the visual editor, and handles rubber-band selection
 * and several small list and slider events. 动作预览_CheckedChanged starts a preview through 动作单独预览 or
 * 加载同步预览. 动作单独预览 reads the material file of each clip Label from the 素材 folder beside 文件路径 and
 * renders its channel bytes into a step buffer of fsize bytes per step. It then scales channels
 * for clips that use the last channel type and copies the result to 演示文件 for 动作演示. The mouse
 * handlers share MouseRect and MouseIsDown: a press starts the rectangle, moves redraw it as a
 * reversible frame, and a release selects or deselects the controls it touches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NAudio.Wave;
using NAudio.Utils;
using System.Media;
using static WindowsFormsApplication1.视觉编辑主界面;

using System.Collections.Concurrent;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面
    {
        /// <summary>
        /// Renders every clip Label on 动作层背景 into one preview buffer, with one byte per output
        /// channel offset in each step. Clips write in Top-then-Left order, so when two clips write
        /// the same byte at the same step in the first pass, the later one in that order wins. The
        /// second pass (效果预处理) revisits clips that use channel type maxchannel and scales some of
        /// their channels.
        /// </summary>
        private void 动作单独预览()
        {
            // The effect layer stays disabled for the whole preview; the stop branch of
            // 动作预览_CheckedChanged enables it again.
            效果层.Enabled = false;
            动作预览.Text = "停止";
            动作预览.BackColor = Color.DarkRed;
            播放暂停.BackColor = Color.DarkRed;
            // Playhead lines start at 播放起始线1. 动作背景线1 adds the layer's AutoScrollPosition.X, which
            // is zero or negative, so it shifts left by the scrolled distance. The music line sits
            // 73 px left of the start line.
            动作线1.Left = 播放起始线1.Left;
            动作线1.Visible = true;
            动作背景线1.Left = 播放起始线1.Left + 动作层2.AutoScrollPosition.X;
            动作背景线1.Visible = true;
            音乐线1.Left = 播放起始线1.Left - 73;
            音乐线1.Visible = true;

            // The toolbar stays disabled until the preview is stopped through 动作预览_CheckedChanged.
            工具栏.Enabled = false;

            #region 预览部分
            // yanshi starts as a single empty step and only ever grows; 演示长度 tracks the largest
            // step count any clip has needed so far.
            byte[] yanshi = new byte[fsize];//演示数组长度
            int 演示长度 = 0;//每次要生成的演示文件长度
            // maxchannel is the last index of lTrackBar1.通道名. Clips that have a channel of this
            // type are collected in maxChannelClips for the second pass.
            int maxchannel = lTrackBar1.通道名.Length - 1;//配置选择框的最高通道
            List<Control> maxChannelClips = new List<Control>();
            List<Control> myControl = new List<Control>();

            foreach (Control c in 动作层背景.Controls)//找出所有素材
            { if (c is Label) { myControl.Add(c); } }
            // OrderBy is a stable sort, so sorting by Left and then by Top orders clips by Top and
            // keeps ties in Left order. For example, clips at (Top 0, Left 300), (Top 30, Left
            // 100) and (Top 0, Left 100) end up as (0,100), (0,300), (30,100).
            myControl = myControl.OrderBy(o => o.Left).ToList<Control>();//以左为主排序
            myControl = myControl.OrderBy(o => o.Top).ToList<Control>();//以上为主排序
            foreach (Label c in myControl)
            {
                // The try covers all the work for one clip. Any exception, such as an index past
                // the end of a short file or a zero divisor, abandons the rest of that clip, and
                // the bytes it already wrote stay in yanshi.
                try
                {
                    #region 基础设置
                    // The extension is chosen by background colour, and any colour other than the
                    // three named ones maps to .SOR.
                    string EXname;
                    //绿色
                    if (c.BackColor == 动作颜色) { EXname = ".SOM"; }
                    //淡蓝色
                    else if (c.BackColor == 滑步颜色) { EXname = ".SOS"; }
                    //黄色
                    else if (c.BackColor == 效果颜色) { EXname = ".SOE"; }
                    //紫色
                    else { EXname = ".SOR"; }
                    int THISTIME;
                    // The dialog is never shown. It only carries the built path: folder 素材 beside
                    // 文件路径, with the clip text as the file name.
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + c.Text + EXname
                    };
                    byte[] clipBytes = new byte[1];
                    byte[] channelTypes = new byte[16];
                    byte[] peizhi = new byte[128];
                    int maxtime;

                    #endregion
                    string openFileName = openFileDialog.FileName;
                    // A clip whose material is missing or shorter than its header is skipped, and no
                    // empty file is created for it.
                    if (!File.Exists(openFileName) || new FileInfo(openFileName).Length < 192) continue;
                    // The whole file is read into clipBytes. Below, the code reads header bytes
                    // 32, 33, 34, 36, 37 and 45, the 128 bytes from 48 and the 16 channel types
                    // from 176. Frame data begins at byte 1024.
                    using (FileStream fs = new FileStream(openFileName, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        clipBytes = new byte[fs.Length];
                        int bytesRead = fs.Read(clipBytes, 0, (int)fs.Length);
                        fs.Close();
                    }
                    THISTIME = clipBytes[32];
                    maxtime = clipBytes[34];
                    // channelTypes holds one type per slot for the 16 slots of an entry. peizhi
                    // holds two bytes per entry, read below as the byte offset within a step where
                    // that entry's channels start.
                    ByteCopy(channelTypes, 0, clipBytes, 176, 16);
                    ByteCopy(peizhi, 0, clipBytes, 48, 128);

                    // begin converts the clip's zoomed position back to unzoomed pixels and keeps
                    // the 75 px origin fixed; endin is the unzoomed width. For example, Left 275
                    // and Width 200 at 放大倍率 2 give begin 175 and endin 100.
                    int begin = (c.Left - 75) / 放大倍率 + 75;
                    int endin = c.Width / 放大倍率;

                    // Recorded clips copy whole byte runs per frame rather than mapping channel
                    // types through 配置.
                    if (c.BackColor == 录制颜色)//处理分段录制
                    {
                        // The recorded-clip branch counts the span in 4-pixel units and doubles
                        // it, so 演示长度 holds frames in both branches. For example, a span of
                        // 100 px gives 25*2 = 50 frames here and 100/2 = 50 frames below.
                        int CX时 = c.Top / 动作刻度.Height;
                        int 长度 = (int)Math.Ceiling((double)(begin - 效果预览.Width + endin) / 4);
                        if (演示长度 < 长度 * 2)
                        {
                            // Array.Resize keeps the bytes already rendered by earlier clips, so
                            // growing the buffer never loses their output.
                            演示长度 = 长度 * 2; Array.Resize(ref yanshi, 演示长度 * fsize);
                        }
                        // THISTIME is re-read here as a two-byte value at offset 32, replacing the
                        // single byte read above.
                        THISTIME = ByteCopy(THISTIME, clipBytes, 32, 2);
                        // xiu is the clip's first step, at two unzoomed pixels per step, counted
                        // after the first 效果预览.Width pixels; begin 175 with a width of 75 gives
                        // step 50. daisu is the offset where copying starts, both inside each step
                        // and inside each recorded frame, and fenpian is the byte count copied.
                        int xiu = (begin - 效果预览.Width) / 2; int daisu = 0, fenpian = 0;
                        daisu = ByteCopy(daisu, clipBytes, 48, 2);//配置个数
                        fenpian = ByteCopy(fenpian, clipBytes, 34, 2);//分段数据个数
                        // The loop runs endin/2/clipBytes[37] times, so the clip fills about
                        // endin/2 steps. A zero in byte 37, or a zero THISTIME in the modulo
                        // below, raises DivideByZeroException, and the clip is skipped.
                        for (int s = 0; s < endin / 2 / clipBytes[37]; s++)
                        {
                            // n is fixed once per step s, and wraps after the THISTIME recorded
                            // frames. Every one of the clipBytes[37] sub-steps copies the same recorded
                            // frame. Recorded frames are 512 bytes each, starting at byte 1024 of
                            // the file.
                            for (int n = s % THISTIME, i = 0; i < clipBytes[37]; i++)
                            {
                                this.ByteCopy(yanshi, (xiu + s * clipBytes[37] + i) * fsize + daisu, clipBytes, 1024 + (n) * 512 + daisu, fenpian);
                            }
                        }
                    }
                    else
                    {

                        // Byte 36 above 1 marks a ping-pong clip. Its frames are then read from
                        // 渐变演示 after 生成渐变文件 is called with mode 1 for .SOE, 0 for .SOS and 2
                        // otherwise, and THISTIME becomes the length of that sequence.
                        if (clipBytes[36] > 1)
                        {
                            if (EXname == ".SOE")
                            {
                                生成渐变文件(openFileName, 1);
                                // For example, byte 32 = 4, byte 36 = 2 and byte 37 = 3 give (3 +
                                // 2) * 4 - 1 = 19 frames.
                                THISTIME = (clipBytes[37] + clipBytes[36]) * clipBytes[32] - 1;
                            }
                            else if (EXname == ".SOS")
                            {
                                生成渐变文件(openFileName, 0);
                                // .SOS uses entries times steps instead: 8 entries at 3 steps give
                                // 8 * 3 - 1 = 23.
                                THISTIME = clipBytes[33] * clipBytes[37] - 1;
                            }
                            else
                            {
                                生成渐变文件(openFileName, 2);
                                THISTIME = (clipBytes[37] + clipBytes[36]) * clipBytes[32] - 1;
                            }
                        }
                        //强度
                        int 强度 = clipBytes[45];
                        // 强度数据 is filled only in slots of type 13 and 14. Other slots stay zero,
                        // and the lead-in below never reads them.
                        byte[] 强度数据 = new byte[1024];
                        byte[] pingpong强度 = new byte[THISTIME * 1024];
                        // When byte 45 is non-zero, a lead-in of clipBytes[45]*clipBytes[37] steps is
                        // first filled for channel types 13 and 14 only. 强度数据 holds one 16-byte
                        // row per fixture entry (1024 bytes), taken from 渐变演示 for ping-pong clips
                        // or from the first frame of the file otherwise.
                        if (clipBytes[45] > 0)
                        {
                            if (clipBytes[36] > 1)
                            {

                                // An entry count above 64 would pass the end of the 1024-byte 强度数据
                                // and throw, which ends this clip.
                                for (int entry = 0; entry < clipBytes[33]; entry++)
                                {
                                    for (int slot = 0; slot < 16; slot++)
                                    {
                                        if (channelTypes[slot] == 13 || channelTypes[slot] == 14)
                                        {
                                            强度数据[slot + entry * 16] = 渐变演示[slot + entry * 16];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int entry = 0; entry < clipBytes[33]; entry++)
                                {
                                    for (int slot = 0; slot < 16; slot++)
                                    {
                                        if (channelTypes[slot] == 13 || channelTypes[slot] == 14)
                                        {
                                            强度数据[slot + entry * 16] = clipBytes[1024 + slot + entry * 16];
                                        }
                                    }
                                }
                            }
                        }

                        int CX时 = c.Top / 动作刻度.Height;
                        // Non-recorded clips use two pixels per step. With begin 175, 效果预览.Width
                        // 75 and endin 100, 长度 is (175 - 75 + 100) / 2 = 100 steps, which reaches
                        // the clip's last step.
                        int 长度 = (int)Math.Ceiling((double)(begin - 效果预览.Width + endin) / 2);
                        if (演示长度 < 长度)
                        {
                            演示长度 = 长度; Array.Resize(ref yanshi, 演示长度 * fsize);
                        }

                        // For each entry, shuzhu is its two-byte start offset from peizhi. It is
                        // matched against each of the 配置[3] records, which are 64 bytes each from
                        // byte 64 of 配置, with the start offset at +16, a count at +18 and that
                        // many channel types from +20.
                        for (int entry = 0; entry < clipBytes[33]; entry++)
                        {
                            int shuzhu = 0;
                            shuzhu = ByteCopy(shuzhu, peizhi, entry * 2, 2);
                            for (int j = 0; j < 配置[3]; j++)
                            {
                                int peizhi2 = 0;
                                peizhi2 = ByteCopy(peizhi2, 配置, 64 + 64 * j + 16, 2);
                                if (shuzhu == peizhi2)
                                {
                                    // Slots are scanned in order, and the first slot of type 0
                                    // ends the scan, so types after an empty slot are ignored.
                                    for (int k = 0; k < 16; k++)
                                    {
                                        if (channelTypes[k] != 0)
                                        {
                                            // A clip that uses the last channel type in the
                                            // selector list is kept once for the second pass,
                                            // which scales other channels by it.
                                            if (channelTypes[k] == maxchannel && !maxChannelClips.Contains(c))
                                                maxChannelClips.Add(c);
                                            // Each position l in the record whose type equals this
                                            // slot's type receives the slot's value at byte shuzhu
                                            // + l of each step. Several positions with the same
                                            // type all receive it.
                                            for (int l = 0; l < 配置[64 + 64 * j + 18]; l++)//通道合并 
                                            {
                                                if (channelTypes[k] == 配置[64 + 64 * j + 20 + l])
                                                {
                                                    // xiu is declared inside the loop, so the lead-in
                                                    // shift below is applied once per write run and
                                                    // never accumulates.
                                                    int xiu = (begin - 效果预览.Width) / 2;
                                                    int leadInStart = xiu;
                                                    // The main output starts after the intensity
                                                    // lead-in. For example, clipBytes[45] = 2 and clipBytes[37]
                                                    // = 3 shift the start by 6 steps.
                                                    xiu += clipBytes[45] * clipBytes[37];
                                                    // Only types 13 and 14 get the lead-in values; for
                                                    // other types, those lead-in steps keep whatever was
                                                    // there before.
                                                    if (channelTypes[k] == 13 || channelTypes[k] == 14)
                                                    {
                                                        for (int step = 0; step < clipBytes[45] * clipBytes[37]; step++)
                                                        {
                                                            yanshi[(leadInStart + step) * fsize + shuzhu + l] = 强度数据[k + entry * 16];
                                                        }
                                                    }
                                                    // Ping-pong frames repeat with a period one less
                                                    // than the full sequence, the same value as THISTIME
                                                    // above. Effect clips index 16 bytes per frame;
                                                    // slide and action clips use 1024 bytes per frame
                                                    // plus 16 per entry. A ping-pong clip of any other
                                                    // colour writes nothing here.
                                                    if (clipBytes[36] > 1)//处理pingpong文件
                                                    {
                                                        if (c.BackColor == 效果颜色)
                                                        {
                                                            // The loop count is the clip's steps minus the
                                                            // lead-in, so the main output ends at the same step
                                                            // as it would without a lead-in. For example, endin
                                                            // 100 with a 6-step lead-in runs 50 - 6 = 44 steps.
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                // With byte 32 = 4, byte 36 = 2 and byte 37 = 3, the
                                                                // period is 19, so step 19 shows frame 0 again.
                                                                int frameIndex = step % (clipBytes[32] * (clipBytes[36] + clipBytes[37]) - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 16];
                                                            }
                                                        }
                                                        else if (c.BackColor == 滑步颜色)
                                                        {
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                int frameIndex = step % (clipBytes[33] * clipBytes[37] - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 1024 + entry * 16];
                                                            }
                                                        }
                                                        else if (c.BackColor == 动作颜色)
                                                        {
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                int frameIndex = step % (clipBytes[32] * (clipBytes[36] + clipBytes[37]) - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 1024 + entry * 16];
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                        {
                                                            // Each source frame is held for clipBytes[37]
                                                            // consecutive steps and then wraps after clipBytes[32]
                                                            // frames. For example, with 3 steps per frame, steps
                                                            // 0 to 2 use frame 0.
                                                            int frameIndex = step / clipBytes[37] % (clipBytes[32]);
                                                            // This first reads the colour layout of 1024-byte
                                                            // frames. For effect clips the next line overwrites
                                                            // it with the 16-byte-per-frame layout, so effect
                                                            // clips keep that value.
                                                            yanshi[(xiu + step) * fsize + shuzhu + l] = clipBytes[1024 + k + frameIndex * 1024 + entry * 16]; //放大彩色
                                                            if (c.BackColor == 效果颜色)
                                                            {
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = clipBytes[1024 + k + frameIndex * 16]; //效果灰度
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else { break; }
                                    }
                                    // Only the first 配置 record whose start offset matches is used
                                    // for an entry.
                                    break;
                                }


                            }
                        }
                    }
                }
                catch { }
            }
            #region 效果预处理
            // Second pass: for each clip that uses the maxchannel type, the values it writes for
            // that type become per-frame factors. Channels of type 1 to 4 in the matching records
            // are multiplied by those factors.
            List<int> tongtong = new List<int>();
            foreach (Label clip in maxChannelClips)
            {
                // tongtong is rebuilt for each clip, so only that clip's channels are scaled.
                tongtong = new List<int>();
                // Clips with empty text or zero width are skipped.
                if (clip.Text != "" && clip.Width > 0)
                {
                    try
                    {
                        #region 基础设置
                        int THISTIME;
                        // In this mapping, unlisted colours fall back to .SOS, while the first
                        // pass falls back to .SOR.
                        string EXname;
                        //绿色
                        if (clip.BackColor == 动作颜色) { EXname = ".SOM"; }
                        //紫色
                        else if (clip.BackColor == 录制颜色) { EXname = ".SOR"; }
                        //黄色
                        else if (clip.BackColor == 效果颜色) { EXname = ".SOE"; }
                        //淡蓝色
                        else { EXname = ".SOS"; }
                        OpenFileDialog openFileDialog = new OpenFileDialog
                        {
                            FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + clip.Text + EXname
                        };
                        byte[] clipBytes = new byte[1];
                        byte[] channelTypes = new byte[16];
                        byte[] peizhi = new byte[128];
                        int maxtime;
                        #endregion
                        string openFileName = openFileDialog.FileName;
                        // FileMode.Open throws for a missing file, and the catch then skips this
                        // clip.
                        using (FileStream fs = new FileStream(openFileName, FileMode.Open, FileAccess.Read))
                        {
                            clipBytes = new byte[fs.Length];
                            int bytesRead = fs.Read(clipBytes, 0, (int)fs.Length);
                            fs.Close();
                        }
                        THISTIME = clipBytes[32];
                        maxtime = clipBytes[34];
                        ByteCopy(channelTypes, 0, clipBytes, 176, 16);
                        ByteCopy(peizhi, 0, clipBytes, 48, 128);
                        int begin = (clip.Left - 75) / 放大倍率 + 75;
                        int endin = clip.Width / 放大倍率;
                        int daisu = 0, fenpian = 0;
                        daisu = ByteCopy(daisu, clipBytes, 48, 2);//配置个数
                        fenpian = ByteCopy(fenpian, clipBytes, 34, 2);//分段数据个数
                        // After 生成渐变文件, byte 37 of the local copy is set to 1, so the loops and
                        // the final scaling advance one frame per step.
                        if (clipBytes[36] > 1)
                        {
                            if (EXname == ".SOE")
                            {
                                生成渐变文件(openFileName, 1);
                                THISTIME = (clipBytes[37] + clipBytes[36]) * clipBytes[32] - 1;
                                clipBytes[37] = 1;
                            }
                            else if (EXname == ".SOS")
                            {
                                生成渐变文件(openFileName, 0);
                                THISTIME = clipBytes[33] * clipBytes[37] - 1;
                                clipBytes[37] = 1;
                            }
                            else
                            {
                                生成渐变文件(openFileName, 2);
                                THISTIME = (clipBytes[37] + clipBytes[36]) * clipBytes[32] - 1;
                                clipBytes[37] = 1;
                            }

                        }
                        //偏移
                        double[] myoffset = new double[THISTIME];
                        // Every factor starts at 1, so frames the maxchannel writes below never
                        // reach are left unscaled.
                        for (int duoshao = 0; duoshao < THISTIME; duoshao++)
                        {
                            myoffset[duoshao] = 1;
                        }
                        for (int entry = 0; entry < clipBytes[33]; entry++)
                        {
                            int shuzhu = 0;
                            shuzhu = ByteCopy(shuzhu, peizhi, entry * 2, 2);
                            for (int j = 0; j < 配置[3]; j++)
                            {
                                int peizhi2 = 0;
                                peizhi2 = ByteCopy(peizhi2, 配置, 64 + 64 * j + 16, 2);
                                if (shuzhu == peizhi2)
                                {
                                    // Slots are scanned from 15 down and, unlike the first pass,
                                    // an empty slot does not stop the scan. Only slots of type
                                    // maxchannel are used.
                                    for (int k = 15; k >= 0; k--)
                                    {
                                        if (channelTypes[k] == maxchannel)
                                        {
                                            for (int l = 0; l < 配置[64 + 64 * j + 18]; l++)//通道合并 
                                            {
                                                // Positions of type 1 to 4 in the matching record
                                                // are the ones scaled at the end. The list is
                                                // extended for each maxchannel slot, so a channel
                                                // can be listed once per such slot.
                                                if (配置[64 + 64 * j + 20 + l] == 1 || 配置[64 + 64 * j + 20 + l] == 2 || 配置[64 + 64 * j + 20 + l] == 3 || 配置[64 + 64 * j + 20 + l] == 4)
                                                    tongtong.Add(shuzhu + l);
                                                if (channelTypes[k] == 配置[64 + 64 * j + 20 + l])
                                                {
                                                    // The maxchannel position is added to the tongbu
                                                    // field. It is rewritten starting at xiu, without
                                                    // the lead-in shift used in the first pass.
                                                    tongbu.Add(shuzhu + l);
                                                    int xiu = (begin - 效果预览.Width) / 2;//开始时间
                                                    if (clipBytes[36] > 1)
                                                    {
                                                        if (clip.BackColor == 效果颜色)
                                                        {
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                int frameIndex = step % (clipBytes[32] * (clipBytes[36] + clipBytes[37]) - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 16];
                                                            }
                                                        }
                                                        else if (clip.BackColor == 滑步颜色)
                                                        {
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                int frameIndex = step % (clipBytes[33] * clipBytes[37] - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 1024 + entry * 16];
                                                            }
                                                        }
                                                        else if (clip.BackColor == 动作颜色)
                                                        {
                                                            for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                            {
                                                                int frameIndex = step % (clipBytes[32] * (clipBytes[36] + clipBytes[37]) - 1);
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = 渐变演示[k + frameIndex * 1024 + entry * 16];
                                                            }
                                                        }

                                                    }
                                                    else
                                                    {
                                                        for (int step = 0; step < endin / 2 - clipBytes[45] * clipBytes[37]; step++)
                                                        {
                                                            int frameIndex = step / clipBytes[37] % (clipBytes[32]);
                                                            yanshi[(xiu + step) * fsize + shuzhu + l] = clipBytes[1024 + k + frameIndex * 1024 + entry * 16]; //放大彩色
                                                            if (clip.BackColor == 效果颜色)
                                                            {
                                                                yanshi[(xiu + step) * fsize + shuzhu + l] = clipBytes[1024 + k + frameIndex * 16]; //效果灰度
                                                            }
                                                            // Only non-ping-pong clips set factors: the value
                                                            // written for frameIndex becomes value / 255, so 128
                                                            // gives about 0.502. When a frame is written at
                                                            // several steps, the last step's value is kept.
                                                            if (channelTypes[k] == maxchannel)
                                                                myoffset[frameIndex] = yanshi[(xiu + step) * fsize + shuzhu + l] / 255.0;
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
                        // dizhi is the same first step as xiu above.
                        int dizhi = (begin - 效果预览.Width) / 2;//开始时间
                        // This scales every collected channel by its frame's factor, at 2 px a
                        // frame and with the step index the write above used. For example, a
                        // stored 200 with factor 0.502 becomes 100.
                        for (int step = 0; step < endin / 2; step++)
                        {
                            int frameIndex = step / clipBytes[37] % clipBytes[32];
                            foreach (int channel in tongtong)
                            {
                                yanshi[(dizhi + step) * fsize + channel] = (byte)(yanshi[(dizhi + step) * fsize + channel] * myoffset[frameIndex]);
                            }
                        }
                    }
                    catch { }
                }
            }
            #endregion
            // 演示文件 is resized from whatever length it had to the whole buffer, including any zero
            // steps before the first clip.
            Array.Resize(ref 演示文件, yanshi.Length);
            this.ByteCopy(演示文件, 0, yanshi, 0, yanshi.Length);
            #region 预览开启 
            // When no clip was rendered, 演示长度 stays 0 and 动作演示 is not enabled, although the
            // buttons already show the running state.
            if (演示长度 > 0)
            {
                动作演示.Enabled = true; 动作层背景.Enabled = false;
            }

            #endregion
            #endregion
        }
        /// <summary>
        /// Starts or stops the action preview when 动作预览 is toggled, and does nothing while 非音频列表 is
        /// empty. Starting renders the preview and, when the title in 歌名 matches the selected item,
        /// plays the song from the music start line. Stopping halts the music and returns the
        /// layers, timers and buttons to their editing state.
        /// </summary>
        private void 动作预览_CheckedChanged(object sender, EventArgs e)
        {
            if (非音频列表.Items.Count > 0)
            {
                // The handler is detached while item 0 is selected from code, so
                // 非音频列表_SelectedIndexChanged does not run for that selection, and it is reattached
                // right after.
                非音频列表.SelectedIndexChanged -= new System.EventHandler(非音频列表_SelectedIndexChanged);
                if (非音频列表.SelectedItems.Count == 0)
                    非音频列表.Items[0].Selected = true;
                非音频列表.SelectedIndexChanged += new System.EventHandler(非音频列表_SelectedIndexChanged);
                // These counters are reset on both start and stop.
                进入滑步 = 0;
                播放计数 = 0; 步数计数 = 0;
                if (动作预览.Checked)
                {
                    if (同步预览.Checked)
                    {
                        加载同步预览();
                    }
                    else
                    {
                        动作单独预览();
                    }
                    if (歌名.Tag != null && 音乐扩展区.Visible)
                    {
                        string songTitle, itemTitle;
                        // The song is started only when the loaded title and the selected item's
                        // second column agree over the shorter length, as 加载音乐 matched them.
                        int length = Math.Min(非音频列表.Items[非音频列表.SelectedItems[0].Index].SubItems[1].Text.Length, 歌名.Text.Length);
                        songTitle = 歌名.Text.Substring(0, length);
                        itemTitle = 非音频列表.Items[非音频列表.SelectedItems[0].Index].SubItems[1].Text.Substring(0, length);
                        if (songTitle == itemTitle)
                        {
                            // Schedule is a fraction of the waveform width. AutoScrollPosition.X
                            // is zero or negative, so subtracting it adds the scrolled distance:
                            // Left 275, scroll -100 and width 1200 give (275 + 100 - 75) / 1200 =
                            // 0.25.
                            Music.Schedule = (double)(音乐起始线1.Left - 音乐区.AutoScrollPosition.X - 75) / (double)waveDisplay.Width;
                            Music.MusicPlay(false);
                        }
                    }
                }
                else
                {
                    Music.Stop();
                    Music.Schedule = 0;
                    // Each slide block gets the base slide colour back, whatever colour it was
                    // given before.
                    foreach (Label block in 滑步颜色块)
                    {
                        block.BackColor = 滑步颜色;
                    }
                    动作预览.BackColor = Color.Gainsboro;
                    动作预览.Text = "预览";
                    演示.Enabled = false;
                    动作层背景.Enabled = true;
                    播放暂停.BackColor = Color.Gainsboro;

                    效果层.Enabled = true;
                    同步演示定时.Enabled = false;
                    效果预览.BackColor = Color.Gainsboro;
                    效果预览.Text = "预览";
                    演示.Enabled = false;

                    效果线1.Visible = false;
                    效果层背景.Enabled = true;


                    动作层.Enabled = true;
                    动作演示.Enabled = false;

                    // Setting 动作预览.Checked to false raises no event, because the box is already
                    // unchecked in this branch. Setting 效果预览.Checked can run that box's own
                    // handler if it was checked.
                    效果预览.Checked = false;
                    动作预览.Checked = false;
                    效果刻度.Enabled = true;
                    动作刻度.Enabled = true;
                    工具栏.Enabled = true;
                    // fugai is replaced by a fresh zeroed buffer of one step.
                    fugai = new byte[fsize];
                }
            }

        }
        /// <summary>
        /// When playback stops, whether it ended by itself or through Stop, control goes to
        /// StopAction, which rewinds the reader.
        /// </summary>
        private void Device_OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            StopAction();
        }

        /// <summary>
        /// Stops the output device and rewinds the reader to position 0, so the next PlayAction
        /// starts from the beginning. Either field may be null.
        /// </summary>
        private void StopAction()
        {
            _device?.Stop();
            if (_reader != null) _reader.Position = 0;
        }

        /// <summary>
        /// Resumes the device from the reader's current position; it does nothing when no device
        /// exists.
        /// </summary>
        private void PlayAction()
        {
            _device?.Play();
        }

        /// <summary>
        /// Pauses without rewinding, so PlayAction continues from the same point.
        /// </summary>
        private void PauseAction()
        {
            _device?.Pause();
        }

        /// <summary>
        /// The PlaybackStopped handler is detached before Dispose, so a stop raised while the
        /// device is torn down does not reach StopAction.
        /// </summary>
        private void DisposeDevice()
        {
            if (_device != null)
            {
                _device.PlaybackStopped -= Device_OnPlaybackStopped;
                _device.Dispose();
            }
        }

        /// <summary>
        /// The reader is disposed before the device, and neither field is set to null here.
        /// </summary>
        private void DisposeAll()
        {
            _reader?.Dispose();
            DisposeDevice();
        }
        /// <summary>
        /// Fills 通道选择 from listView3 only while it is empty, copying each item's text and image
        /// index, then shows the selector with Tag 临时.
        /// </summary>
        private void button16_Click(object sender, EventArgs e)
        {
            if (通道选择.Items.Count == 0)
            {
                通道选择.Items.Clear();
                for (int i = 1; i <= listView3.Items.Count; i++)
                {
                    通道选择.Items.Add(listView3.Items[i - 1].Text, listView3.Items[i - 1].ImageIndex);
                }
            }
            通道选择.Visible = true;
            通道选择框.Visible = true; 通道选择.Tag = "临时";
            // Child index 0 puts 通道选择框 at the top of 模拟区's z-order, so it is drawn over its
            // siblings.
            模拟区.Controls.SetChildIndex(通道选择框, 0);
        }

        /// <summary>
        /// Removes the selected rows of 临时 and keeps 临时通道数组 and 临时通道数组值 aligned with the remaining
        /// rows. With no selection, it clears the list and resets the first four slots. 演示512 runs
        /// afterwards in both cases.
        /// </summary>
        private void button17_Click(object sender, EventArgs e)
        {
            if (临时.SelectedItems.Count > 0)
            {
                int count = 临时.SelectedItems.Count;
                // Each round removes the current first selected row, so the loop runs once per row
                // selected at the start. With rows 0 to 2 and row 0 selected, slots 0 and 1 take
                // the old slots 1 and 2, and slot 2 becomes channel 0 at 255.
                for (int i = 0; i < count; i++)
                {
                    if (临时.SelectedItems[0].Index != 临时.Items.Count - 1)
                    {
                        // The following slots are shifted down one place, and the last row's slot is
                        // reset to channel 0 at value 255, as removing the last row does.
                        for (int s = 临时.SelectedItems[0].Index; s < 临时.Items.Count - 1; s++)
                        {
                            临时通道数组[s] = 临时通道数组[s + 1];
                            临时通道数组值[s] = 临时通道数组值[s + 1];
                        }
                        临时通道数组[临时.Items.Count - 1] = 0;
                        临时通道数组值[临时.Items.Count - 1] = 255;
                        临时.Items[临时.SelectedItems[0].Index].Remove();
                    }
                    else
                    {
                        临时通道数组[临时.SelectedItems[0].Index] = 0;
                        临时通道数组值[临时.SelectedItems[0].Index] = 255;
                        临时.Items[临时.SelectedItems[0].Index].Remove();
                    }
                }

                演示512();
            }
            else
            {
                // Only 临时通道数组 is reallocated. The value array keeps its length and just has its
                // first four entries set to 255.
                临时通道数组 = new byte[4]; 临时通道数组值[3] = 临时通道数组值[2] = 临时通道数组值[1] = 临时通道数组值[0] = 255;
                临时.Items.Clear();
                演示512();
            }
        }


        private void 临时_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void 视觉编辑主界面_Activated(object sender, EventArgs e)
        {
        }

        private void 滑步跑马素材1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void 配置移动区_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// The frame is drawn twice. Reversible drawing inverts pixels, so drawing the old
        /// rectangle again erases it before the new one is drawn. Width and height go negative when
        /// dragging left or up.
        /// </summary>
        private void ResizeToRectangle(object sender, System.Drawing.Point p)
        {
            DrawRectangle(sender);
            MouseRect.Width = p.X - MouseRect.Left;
            MouseRect.Height = p.Y - MouseRect.Top;
            DrawRectangle(sender);
        }

        /// <summary>
        /// MouseRect is in the panel's client coordinates and DrawReversibleFrame works in screen
        /// coordinates, so it is converted first; the cast requires sender to be a Panel.
        /// </summary>
        private void DrawRectangle(object sender)
        {
            Rectangle rect = ((Panel)sender).RectangleToScreen(MouseRect);
            ControlPaint.DrawReversibleFrame(rect, Color.White, FrameStyle.Dashed);
        }

        /// <summary>
        /// Starts a zero-size rectangle at the press point; each later move sets its size.
        /// </summary>
        private void DrawStart(object sender, System.Drawing.Point StartPoint)
        {
            MouseRect = new Rectangle(StartPoint.X, StartPoint.Y, 0, 0);
        }




        /// <summary>
        /// base.OnMouseDown raises the form's own MouseDown with the panel's coordinates.
        /// _suppressClick is set on each press and cleared by the first move while the button is
        /// held, so it stays true only for a press with no drag.
        /// </summary>
        private void newMouseDown(object sender, MouseEventArgs e)
        {
            base.OnMouseDown(e);
            MouseIsDown = true;
            DrawStart(sender, e.Location);
            _suppressClick = true;
        }
        /// <summary>
        /// A leftward drag, which leaves a negative width, deselects, and a rightward drag selects.
        /// Both directions are normalized to a positive rectangle before intersections are tested;
        /// an upward drag only changes the rectangle.
        /// </summary>
        private void newMouseUp(object sender, MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int isreverse = 0;
            if (MouseRect.Width < 0)
            {
                MouseRect.X = MouseRect.X + MouseRect.Width;
                MouseRect.Width = MouseRect.Width * -1;
                isreverse = 1;
            }
            if (MouseRect.Height < 0)
            {
                MouseRect.Y = MouseRect.Y + MouseRect.Height;
                MouseRect.Height = MouseRect.Height * -1;
            }

            #region 灯具
            // Each child of the panel is cast to CheckBox, so a child of another type would throw
            // here. light1_CheckedChanged runs once for each child, whether it was touched or not.
            foreach (CheckBox c in ((Panel)sender).Controls)//判断选中关系
            {
                if (MouseRect.IntersectsWith(c.Bounds))
                {
                    if (isreverse == 0)
                    {
                        c.Checked = true;
                        素材选中(c);
                        灯具选中表.Add(c);
                    }
                    if (isreverse == 1)
                    {
                        c.Checked = false;
                        素材取消选中(c);
                        灯具选中表.Remove(c);
                    }
                }
                light1_CheckedChanged(sender, e);
            }
            #endregion
            // Releases mouse capture and the cursor clip, then draws the last frame once more to
            // erase it.
            this.Capture = false;
            Cursor.Clip = Rectangle.Empty;
            MouseIsDown = false;
            DrawRectangle(sender);
            MouseRect = Rectangle.Empty;


        }

        /// <summary>
        /// Marks a control as selected with four 2-px blue Label bars inset 2 px. For a 100 x 30
        /// target, the bars sit at (2,2) 2 x 26, (2,2) 96 x 2, (2,26) 96 x 2 and (96,2) 2 x 26.
        /// Each call adds four new bars, so selecting twice stacks them.
        /// </summary>
        private void 素材选中(Control target)
        {
            Label border = new Label();
            border.Parent = target;
            border.Width = 2;
            border.Height = target.Height - 4;
            border.Left = 2;
            border.Top = 2;
            border.BackColor = Color.Blue;
            border.Visible = true;
            border.Show();
            border = new Label();
            border.Parent = target;
            border.Width = target.Width - 4;
            border.Height = 2;
            border.Left = 2;
            border.Top = 2;
            border.BackColor = Color.Blue;
            border.Visible = true;
            border.Show();
            border = new Label();
            border.Parent = target;
            border.Width = target.Width - 4;
            border.Height = 2;
            border.Left = 2;
            border.Top = target.Height - 4;
            border.BackColor = Color.Blue;
            border.Visible = true;
            border.Show();
            border = new Label();
            border.Parent = target;
            border.Width = 2;
            border.Height = target.Height - 4;
            border.Left = target.Width - 4;
            border.Top = 2;
            border.BackColor = Color.Blue;
            border.Visible = true;
            border.Show();
        }
        /// <summary>
        /// Labels are collected first and removed afterwards, because removing from Controls while
        /// enumerating it would break the enumeration. Every blue Label child is removed, so
        /// stacked selections all clear at once.
        /// </summary>
        private void 素材取消选中(Control target)
        {
            List<Control> myControl = new List<Control>();

            foreach (Control c in target.Controls)//找出所有素材
            { if (c is Label && c.BackColor == Color.Blue) { myControl.Add(c); } }
            foreach (Label c in myControl)
            {
                target.Controls.Remove(c);
            }
        }

        /// <summary>
        /// Applies the same drag-select rules as newMouseUp to the action layer's clip Labels and
        /// records them in 素材选中表. Children that are not Labels are skipped rather than cast.
        /// </summary>
        private void dong_MouseUp(object sender, MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int isreverse = 0;//是否是反选
            if (MouseRect.Width < 0)
            {
                MouseRect.X = MouseRect.X + MouseRect.Width; MouseRect.Width = MouseRect.Width * -1; isreverse = 1;
            }
            if (MouseRect.Height < 0)
            {
                MouseRect.Y = MouseRect.Y + MouseRect.Height; MouseRect.Height = MouseRect.Height * -1;
            }

            #region 材料
            foreach (Control c in ((动作背景控件)sender).Controls)
            {
                if (c is Label)
                {
                    if (MouseRect.IntersectsWith(c.Bounds))
                    {
                        if (isreverse == 0)
                        {
                            素材选中(c); 素材选中表.Add(c);
                        }
                        if (isreverse == 1)
                        {
                            素材取消选中(c); 素材选中表.Remove(c);
                        }
                    }
                    light1_CheckedChanged(sender, e);
                }
            }
            #endregion

            // Layer rows are 30 px tall, so a release at y 95 picks row 3.
            添加选中层数 = e.Y / 30;
            添加选中层数更新();
            this.Capture = false;
            Cursor.Clip = Rectangle.Empty;
            MouseIsDown = false;
            DrawRectangle(sender);
            MouseRect = Rectangle.Empty;

        }

        /// <summary>
        /// Does the same as dong_MouseUp for the Labels of a plain Panel.
        /// </summary>
        private void su_MouseUp(object sender, MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int isreverse = 0;//是否是反选
            if (MouseRect.Width < 0)
            {
                MouseRect.X = MouseRect.X + MouseRect.Width; MouseRect.Width = MouseRect.Width * -1; isreverse = 1;
            }
            if (MouseRect.Height < 0)
            {
                MouseRect.Y = MouseRect.Y + MouseRect.Height; MouseRect.Height = MouseRect.Height * -1;
            }

            #region 材料
            foreach (Control c in ((Panel)sender).Controls)
            {
                if (c is Label)
                {
                    if (MouseRect.IntersectsWith(c.Bounds))
                    {
                        if (isreverse == 0)
                        {
                            素材选中(c); 素材选中表.Add(c);
                        }
                        if (isreverse == 1)
                        {
                            素材取消选中(c); 素材选中表.Remove(c);
                        }
                    }
                    light1_CheckedChanged(sender, e);
                }
            }
            #endregion
            // Here 30 is added to the row, so a release at y 95 gives 33 where dong_MouseUp gives
            // 3.
            添加选中层数 = e.Y / 30 + 30;
            添加选中层数更新();
            this.Capture = false;
            Cursor.Clip = Rectangle.Empty;
            MouseIsDown = false;
            DrawRectangle(sender);
            MouseRect = Rectangle.Empty;

        }


        /// <summary>
        /// The frame is redrawn only while the button is held, and any such move clears
        /// _suppressClick.
        /// </summary>
        private void newMouseMove(object sender, MouseEventArgs e)
        {

            base.OnMouseMove(e);
            if (MouseIsDown)
            { ResizeToRectangle(sender, e.Location); _suppressClick = false; }

        }

        private void 配置移动区_MouseMove(object sender, MouseEventArgs e)
        {
            newMouseMove(sender, e);
        }



        /// <summary>
        /// The selection is applied first, and then a right-button release opens 灯具配置菜单 at the
        /// release point.
        /// </summary>
        private void 配置移动区_MouseUp(object sender, MouseEventArgs e)
        {
            newMouseUp(sender, e);
            if (e.Button == MouseButtons.Right)
            {
                灯具配置菜单.Show(配置移动区, e.Location);
            }
        }

        private void 配置移动区_MouseDown(object sender, MouseEventArgs e)
        {
            newMouseDown(sender, e);
        }

        private void 直线区_Paint(object sender, PaintEventArgs e)
        {

        }
        private void 临时_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the slider value, narrowed to a byte, for the selected row, shows it as that
        /// row's text and redraws through 演示512.
        /// </summary>
        private void 临时通道值_Scroll(object sender, EventArgs e)
        {

            if (临时.SelectedItems.Count > 0)
            {
                临时通道数组值[临时.SelectedItems[0].Index] = (byte)临时通道值.Value;
                临时.SelectedItems[0].Text = 临时通道数组值[临时.SelectedItems[0].Index].ToString();
                演示512();
            }
        }

        /// <summary>
        /// Shows the slider beside the selected row: 50 px right of the list, level with the row
        /// and shifted by 步数区's position. For example, a list at (10, 40), a row at y 20 and 步数区 at
        /// (100, 200) give (160, 260).
        /// </summary>
        private void 临时_MouseUp(object sender, MouseEventArgs e)
        {
            if (临时.SelectedItems.Count > 0)
            {
                临时通道值.Visible = true;
                临时通道值.Value = 临时通道数组值[临时.SelectedItems[0].Index];
                临时通道值.Location = new System.Drawing.Point(0 + 临时.Location.X + 50 + 步数区.Left, 临时.Location.Y + 临时.SelectedItems[0].Position.Y + 步数区.Top);
            }
        }

        /// <summary>
        /// The slider hides when the button is released over it, when it loses focus and when the
        /// mouse leaves it.
        /// </summary>
        private void 临时通道值_MouseUp(object sender, MouseEventArgs e)
        {
            if (临时.SelectedItems.Count > 0)
            {
                临时通道值.Visible = false;
            }
        }

        private void 临时通道值_Leave(object sender, EventArgs e)
        {
            临时通道值.Visible = false;
        }

        private void 临时通道值_MouseLeave(object sender, EventArgs e)
        {
            临时通道值.Visible = false;
        }



        private void 占用通道_TextChanged(object sender, EventArgs e)
        {

        }





        /// <summary>
        /// A right-click with a selection stores the selected group name in contextMenuStrip2.Tag
        /// and opens 分组改名 at that point.
        /// </summary>
        private void LightGroup_MouseUp(object sender, MouseEventArgs e)
        {
            if (LightGroup.SelectedItems.Count > 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    contextMenuStrip2.Tag = LightGroup.SelectedItems[0].Text;
                    分组改名.Show(LightGroup, e.Location);
                }
            }
        }


        /// <summary>
        /// The new name is read from contextMenuStrip2.Tag after the modal dialog closes; if the
        /// dialog leaves the Tag as LightGroup_MouseUp set it, the name stays the same. It is
        /// encoded with the system default code page, cut or zero-padded to 16 bytes and written to
        /// 配置 at 9216 plus 16 per group index, so group 2 lands at 9248.
        /// </summary>
        private void 重命名ToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (LightGroup.SelectedItems.Count > 0)
            {
                重命名 dialog = new 重命名(this);
                dialog.ShowDialog();
                LightGroup.SelectedItems[0].Text = contextMenuStrip2.Tag.ToString();
                byte[] nameBytes = System.Text.Encoding.Default.GetBytes(LightGroup.SelectedItems[0].Text);
                Array.Resize(ref nameBytes, 16);
                this.ByteCopy(配置, 9216 + LightGroup.SelectedItems[0].Index * 16, nameBytes, 0, 16);
            }
        }

        private void 动作层素材1_MouseMove(object sender, MouseEventArgs e)
        {
            if (鼠标按住 && 动作层素材1.SelectedItems.Count > 0)
            {
                // A drag starts on the first move while the button is held, and carries the first
                // selected item. The flag is cleared first: Mono's drag loop sends MouseMove back here.
                // The selection is checked here too: Mono raises MouseDown before a press on empty
                // space clears it.
                鼠标按住 = false;
                动作层素材1.DoDragDrop(动作层素材1.SelectedItems[0], DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Releasing the button clears 鼠标按住 so that a later move starts no drag. The context menu
        /// depends on LightGroup having a selection, not on this list.
        /// </summary>
        private void 动作层素材1_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;
            if (LightGroup.SelectedItems.Count > 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    素材修改.Show(动作层素材1, e.Location);
                }
            }
        }

        /// <summary>
        /// Starts a drag the same way as 动作层素材1_MouseMove, for the effect material list.
        /// </summary>
        private void 效果层素材1_MouseMove(object sender, MouseEventArgs e)
        {
            if (鼠标按住 && 效果层素材1.SelectedItems.Count > 0)
            {
                鼠标按住 = false;
                效果层素材1.DoDragDrop(效果层素材1.SelectedItems[0], DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Clears 鼠标按住 and, like 动作层素材1_MouseUp, opens 素材修改 on a right-click when LightGroup has a
        /// selection.
        /// </summary>
        private void 效果层素材1_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;
            if (LightGroup.SelectedItems.Count > 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    素材修改.Show(效果层素材1, e.Location);
                }
            }
        }

        /// <summary>
        /// Starts a drag the same way as 动作层素材1_MouseMove, for the slide material list.
        /// </summary>
        private void 滑步跑马素材1_MouseMove(object sender, MouseEventArgs e)
        {
            if (鼠标按住 && 滑步跑马素材1.SelectedItems.Count > 0)
            {
                鼠标按住 = false;
                滑步跑马素材1.DoDragDrop(滑步跑马素材1.SelectedItems[0], DragDropEffects.Move);
            }
        }
    }
}
