/*
 * Builds and plays step previews for the visual editor form. toolStripButton11_Click precomputes
 * every interpolated frame into 渐变演示 from the step list and the material bytes in 素材文件, and the 播放
 * timer then copies those frames one per tick into lTrackBar1.DMX while it moves the ListStep
 * selection. A second timer, 演示_Tick, walks the timeline 演示文件 frame by frame into DMX512;
 * depending on BPM's selected index it advances on ticks, on audio packets or on the wbmusic flag.
 * Frames with 253 in byte 511 start a chase loaded from a .SOS material file, and 演示下一步 runs the
 * pre-roll countdown before 演示_Tick plays 滑步演示文件. The counters 播放计数, 步数计数, 播放步数 and 进入滑步 carry the
 * position between ticks, and 播放计数 also serves as the ticks-per-step divisor in 演示_Tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts step playback. It resets both counters and disables button12 in every case. When
        /// the list has steps and 每步渐变 is checked, it fills 渐变演示 with the frames the 播放 timer will
        /// show, in one of three layouts chosen by 选中素材列表. It then selects the first step, sets the
        /// timer interval and starts 播放. With 每步渐变 unchecked no buffer is built, but the timer
        /// still starts.
        /// </summary>
        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            播放计数 = 0;
            步数计数 = 0;
            button12.Enabled = false;
            if (ListStep.Items.Count > 0)
            {
                if (每步渐变.Checked)
                {
                    if (选中素材列表 == 4 || 选中素材列表 == 2)//进步 单条
                    {
                        // Single-strip layout: one block per step, each holding 素材文件[37] hold
                        // frames followed by 素材文件[36] fade frames, at 16 bytes per frame. For
                        // example, with 素材文件[36]=10, 素材文件[37]=5 and 3 steps the buffer is 15*3*16
                        // = 720 bytes, and step 1's block starts at byte 240.
                        渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * ListStep.Items.Count * 16];
                        for (int j = 0; j < ListStep.Items.Count; j++)
                        {
                            byte[] fromStep = new byte[16], toStep = new byte[16];
                            int[] direction = new int[16];
                            ByteCopy(fromStep, 0, 临时步数, j * 16, 16);
                            // The last step fades back into step 0, so the buffer closes into a
                            // loop.
                            if (j == ListStep.Items.Count - 1)
                                ByteCopy(toStep, 0, 临时步数, 0, 16);
                            else
                                ByteCopy(toStep, 0, 临时步数, (j + 1) * 16, 16);
                            double[] stepDelta = new double[16];
                            for (int i = 0; i < 16; i++)
                            {
                                // The per-frame increment can be negative. Its sign is stored in direction
                                // so that the curve below can be mirrored for falling values.
                                stepDelta[i] = (double.Parse(toStep[i].ToString()) - double.Parse(fromStep[i].ToString())) / 素材文件[36];
                                // A zero increment counts as rising, which makes eased stay 0 and
                                // the channel hold fromStep.
                                if (stepDelta[i] < 0) direction[i] = -1; else direction[i] = 1;
                            }
                            // Hold frames are unchanged copies of step j from 临时步数.
                            for (int i = 0; i < 素材文件[37]; i++)
                            {
                                ByteCopy(渐变演示, j * (素材文件[36] + 素材文件[37]) * 16 + i * 16, 临时步数, j * 16, 16);
                            }
                            for (int i = 0; i < 素材文件[36]; i++)
                            {
                                byte[] frameBytes = new byte[16];
                                for (int m = 0; m < 16; m++)
                                {
                                    if (伽马校准.Checked)
                                    {
                                        // The curve applies only to channels whose type byte
                                        // 素材文件[176 + m] is 1, 2, 3, 4, 23, 44 or 45. Every other
                                        // channel is linear, and so is every channel when 伽马校准 is
                                        // unchecked.
                                        if (!(素材文件[176 + m] != 1 && 素材文件[176 + m] != 2 && 素材文件[176 + m] != 3 && 素材文件[176 + m] != 4 && 素材文件[176 + m] != 23 && 素材文件[176 + m] != 44) || 素材文件[176 + m] == 45)
                                        {
                                            double eased = 0;
                                            if (direction[m] > 0) eased = stepDelta[m] * i;
                                            else eased = stepDelta[m] * (素材文件[36] - i);
                                            // This squares the linear progress and divides by the
                                            // full span, which gives an ease-in curve. For
                                            // example, a span of 100 over 10 frames at frame 5
                                            // gives 50²/100 = 25 instead of 50. A falling channel
                                            // measures from the target toStep, so the curve is
                                            // mirrored.
                                            if (eased != 0) eased = Math.Pow(eased, 2) / Math.Abs(stepDelta[m] * 素材文件[36]);
                                            // A falling example: from 200 to 100 over 10 frames
                                            // gives stepDelta -10. At frame 0, eased = (-100)²/100
                                            // = 100, so the byte is 100+100 = 200. At frame 5,
                                            // eased = (-50)²/100 = 25, which gives 125 where
                                            // linear would give 150.
                                            if (direction[m] > 0) frameBytes[m] = (byte)(eased + fromStep[m]);
                                            else frameBytes[m] = (byte)(eased + toStep[m]);
                                        }
                                        else
                                        {
                                            // The byte cast truncates. For example, 0 to 255 over
                                            // 10 frames adds 25.5 per frame, so frame 3 becomes
                                            // 76. The last fade frame stops one increment short of
                                            // toStep, and the next block's hold frames supply the
                                            // target.
                                            frameBytes[m] = (byte)(stepDelta[m] * i + fromStep[m]);
                                        }
                                    }
                                    else frameBytes[m] = (byte)(stepDelta[m] * i + fromStep[m]);
                                }
                                // Fade frames are placed after the 素材文件[37] hold frames of the
                                // same block.
                                ByteCopy(渐变演示, j * (素材文件[36] + 素材文件[37]) * 16 + 素材文件[37] * 16 + i * 16, frameBytes, 0, 16);
                            }
                        }
                    }
                    else if (选中素材列表 == 3)//进步 多条
                    {
                        int fixtureCount = 素材文件[33];
                        int stripCount = 素材文件[32];
                        int fadeFrames = 素材文件[36];
                        int holdFrames = 素材文件[37];
                        // int.Parse throws if 渐变偏移.Text is not an integer, and that ends the
                        // handler before the timer is started.
                        int fadeOffset = int.Parse(渐变偏移.Text);//渐变偏移
                        // Multi-strip layout: fixtureCount*holdFrames frames of 1024 bytes, with
                        // each fixture's 16 channels at offset fixture*16 within a frame. The
                        // fixture loop below counts 已选灯具列表.Items.Count, not 素材文件[33].
                        渐变演示 = new byte[fixtureCount * holdFrames * 1024];
                        // firstSteps starts as a copy of 临时步数, so the per-strip overwrites below
                        // leave 临时步数 itself untouched.
                        byte[] firstSteps = new byte[临时步数.Length];
                        ByteCopy(firstSteps, 0, 临时步数, 0, 临时步数.Length);
                        for (int fixture = 0; fixture < 已选灯具列表.Items.Count; fixture++)
                        {
                            // fixtureFrames belongs to one fixture and holds only fade frames:
                            // 2*fadeFrames frames of 16 bytes, with strip s written from frame
                            // s*fadeFrames onward.
                            byte[] fixtureFrames = new byte[fadeFrames * 2 * 16];
                            byte[] fromStep;
                            byte[] toStep;
                            double[] stepDelta;

                            for (int strip = 0; strip < 素材文件[32]; strip++)
                            {
                                // firstSteps is overwritten with the first step of each strip for fixture
                                // fixture. Fades then run between strip starts and not between ListStep
                                // entries.
                                ByteCopy(firstSteps, strip * 16, 素材文件, 1024 + fixture * 16 + strip * 1024, 16);//取多条素材每条的第一步
                            }
                            fromStep = new byte[16];
                            toStep = new byte[16];
                            stepDelta = new double[16];
                            for (int strip = 0; strip < 素材文件[32]; strip++)
                            {
                                fromStep = new byte[16];
                                toStep = new byte[16];
                                int[] direction = new int[16];
                                ByteCopy(fromStep, 0, firstSteps, strip * 16, 16);
                                // The wrap back to the first strip happens when strip equals the
                                // last ListStep index, not the last strip index.
                                if (strip == ListStep.Items.Count - 1)
                                    ByteCopy(toStep, 0, firstSteps, 0, 16);
                                else
                                    ByteCopy(toStep, 0, firstSteps, (strip + 1) * 16, 16);
                                stepDelta = new double[16];
                                for (int ch = 0; ch < 16; ch++)
                                {
                                    stepDelta[ch] = (double.Parse(toStep[ch].ToString()) - double.Parse(fromStep[ch].ToString())) / 素材文件[36];
                                    if (stepDelta[ch] < 0) direction[ch] = -1; else direction[ch] = 1;
                                }
                                for (int fadeFrame = 0; fadeFrame < 素材文件[36]; fadeFrame++)//进步单条的步数
                                {
                                    byte[] frameBytes = new byte[16];
                                    for (int i = 0; i < 16; i++)
                                    {
                                        double eased = 0;
                                        if (direction[i] > 0) eased = stepDelta[i] * fadeFrame;
                                        else eased = stepDelta[i] * (素材文件[36] - fadeFrame);
                                        // The eased value is computed for every channel, but only
                                        // type-23 channels use it.
                                        if (eased != 0) eased = Math.Pow(eased, 2) / Math.Abs(stepDelta[i] * 素材文件[36]);
                                        // Only channels with type 23 fade here. Every other
                                        // channel keeps fromStep for all fade frames of the strip.
                                        if (素材文件[176 + i] == 23)
                                        {
                                            if (伽马校准.Checked)
                                            {
                                                if (direction[i] > 0) frameBytes[i] = (byte)(eased + fromStep[i]);
                                                else frameBytes[i] = (byte)(eased + toStep[i]);
                                            }
                                            else frameBytes[i] = (byte)(stepDelta[i] * fadeFrame + fromStep[i]);
                                        }
                                        else frameBytes[i] = fromStep[i];
                                    }
                                    // This layout has no hold frames; the strips' fade frames sit
                                    // back to back.
                                    ByteCopy(fixtureFrames, strip * 素材文件[36] * 16 + fadeFrame * 16, frameBytes, 0, 16);
                                }
                            }
                            // copyFrames starts as the full cycle length fixtureCount*holdFrames,
                            // the frame count of 渐变演示.
                            int copyFrames = fixtureCount * holdFrames;
                            // This caps the copied range at the 2*fadeFrames frames that fixtureFrames holds. Without
                            // the cap, reading past fixtureFrames would throw.
                            if (copyFrames > 2 * fadeFrames) copyFrames = 2 * fadeFrames;//copyFrames为偏移范围
                            int maxValue = Math.Max(fromStep.Max(), toStep.Max());
                            for (int frame = 0; frame < copyFrames; frame++)
                            {
                                // Each fixture starts holdFrames frames later than the previous one,
                                // wrapping around the cycle, which staggers the fixtures. For
                                // example, with fixtureCount=4 and holdFrames=5, fixture 2 starts at frame 10 of 20.
                                int staggered = frame + fixture * holdFrames;
                                staggered %= fixtureCount * holdFrames;
                                // Destination frames that no copied frame maps to for this fixture
                                // keep whatever 渐变演示 already holds at fixture*16.
                                ByteCopy(渐变演示, fixture * 16 + staggered * 1024, fixtureFrames, frame * 16, 16);
                            }
                            // When channels 0 and 1 are types 13 and 14, both channels are filled
                            // for the whole cycle from the last frame of fixtureFrames. A single 13 or 14
                            // fills only channel 0.
                            if (素材文件[176] == 13 && 素材文件[177] == 14)
                                for (int frame = 0; frame < fixtureCount * holdFrames; frame++)
                                {
                                    int staggered = frame + fixture * holdFrames;
                                    staggered %= fixtureCount * holdFrames;
                                    // The source offset 素材文件[36]*2*16-16 is the start of the last
                                    // 16-byte frame in fixtureFrames.
                                    ByteCopy(渐变演示, fixture * 16 + staggered * 1024, fixtureFrames, 素材文件[36] * 2 * 16 - 16, 2);
                                }
                            if ((素材文件[176] == 13 && 素材文件[177] != 14) || (素材文件[176] == 14 && 素材文件[177] != 13))
                                for (int frame = 0; frame < fixtureCount * holdFrames; frame++)
                                {
                                    int staggered = frame + fixture * holdFrames;
                                    staggered %= fixtureCount * holdFrames;
                                    ByteCopy(渐变演示, fixture * 16 + staggered * 1024, fixtureFrames, 素材文件[36] * 2 * 16 - 16, 1);
                                }
                            // Non-type-23 channels that change between strips get the total span
                            // |stepDelta*素材文件[36]| written as a constant for every frame. stepDelta here is left
                            // over from the last strip of the loop.
                            for (int frame = 0; frame < fixtureCount * holdFrames; frame++)
                                for (int i = 0; i < 16; i++)
                                {
                                    if (stepDelta[i] != 0)
                                    {
                                        if (素材文件[176 + i] != 23)
                                        {
                                            // For example, stepDelta 2.5 with 素材文件[36]=10 writes
                                            // 25. This overwrites any value that the staggered
                                            // copy or the 13/14 loops put in that channel.
                                            渐变演示[fixture * 16 + frame * 1024 + i] = (byte)Math.Abs(stepDelta[i] * 素材文件[36]);
                                        }
                                    }
                                }
                        }
                        firstSteps = null;
                    }
                    else
                    {
                        // As in the multi-strip case, a non-integer 渐变偏移.Text makes int.Parse
                        // throw here.
                        int fadeOffset = int.Parse(渐变偏移.Text);//渐变偏移
                        // This is like the single-strip case but with 1024-byte frames. Each
                        // fixture's 16 bytes are placed at offset fixture*16 in each frame.
                        渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * 素材文件[32] * 1024];
                        byte[] firstSteps = new byte[临时步数.Length];
                        ByteCopy(firstSteps, 0, 临时步数, 0, 临时步数.Length);
                        for (int fixture = 0; fixture < 已选灯具列表.Items.Count; fixture++)
                        {
                            // fixtureFrames uses the single-strip block layout, with one
                            // hold-plus-fade block per strip.
                            byte[] fixtureFrames = new byte[(素材文件[36] + 素材文件[37]) * 素材文件[32] * 16];
                            for (int strip = 0; strip < 素材文件[32]; strip++)
                            {
                                // The same firstSteps array is reused for every fixture. Each
                                // fixture overwrites the first 素材文件[32] entries before its fades
                                // are built.
                                ByteCopy(firstSteps, strip * 16, 素材文件, 1024 + fixture * 16 + strip * 1024, 16);//取多条素材每条的第一步
                            }
                            for (int strip = 0; strip < 素材文件[32]; strip++)
                            {
                                byte[] fromStep = new byte[16], toStep = new byte[16];
                                int[] direction = new int[16];
                                ByteCopy(fromStep, 0, firstSteps, strip * 16, 16);
                                if (strip == ListStep.Items.Count - 1)
                                    ByteCopy(toStep, 0, firstSteps, 0, 16);
                                else
                                    ByteCopy(toStep, 0, firstSteps, (strip + 1) * 16, 16);
                                double[] stepDelta = new double[16];
                                for (int ch = 0; ch < 16; ch++)
                                {
                                    stepDelta[ch] = (double.Parse(toStep[ch].ToString()) - double.Parse(fromStep[ch].ToString())) / 素材文件[36];
                                    if (stepDelta[ch] < 0) direction[ch] = -1; else direction[ch] = 1;
                                }
                                for (int holdFrame = 0; holdFrame < 素材文件[37]; holdFrame++)
                                {
                                    // Hold frames repeat the strip's first step for this fixture.
                                    ByteCopy(fixtureFrames, strip * (素材文件[36] + 素材文件[37]) * 16 + holdFrame * 16, firstSteps, strip * 16, 16);
                                }
                                for (int fadeFrame = 0; fadeFrame < 素材文件[36]; fadeFrame++)//进步单条的步数
                                {
                                    byte[] frameBytes = new byte[16];
                                    for (int i = 0; i < 16; i++)
                                    {
                                        if (伽马校准.Checked)
                                        {
                                            // This uses the same set of eased channel types as the
                                            // single-strip case: 1, 2, 3, 4, 23, 44 and 45.
                                            if (!(素材文件[176 + i] != 1 && 素材文件[176 + i] != 2 && 素材文件[176 + i] != 3 && 素材文件[176 + i] != 4 && 素材文件[176 + i] != 23 && 素材文件[176 + i] != 44) || 素材文件[176 + i] == 45)
                                            {
                                                double eased = 0;
                                                if (direction[i] > 0) eased = stepDelta[i] * fadeFrame;
                                                else eased = stepDelta[i] * (素材文件[36] - fadeFrame);
                                                if (eased != 0) eased = Math.Pow(eased, 2) / Math.Abs(stepDelta[i] * 素材文件[36]);
                                                if (direction[i] > 0) frameBytes[i] = (byte)(eased + fromStep[i]);
                                                else frameBytes[i] = (byte)(eased + toStep[i]);
                                            }
                                            else
                                            {
                                                frameBytes[i] = (byte)(stepDelta[i] * fadeFrame + fromStep[i]);
                                            }
                                        }
                                        else
                                            frameBytes[i] = (byte)(stepDelta[i] * fadeFrame + fromStep[i]);
                                    }
                                    // The fade frames follow the 素材文件[37] hold frames inside the
                                    // strip's block.
                                    ByteCopy(fixtureFrames, strip * (素材文件[36] + 素材文件[37]) * 16 + 素材文件[37] * 16 + fadeFrame * 16, frameBytes, 0, 16);
                                }
                            }
                            // This interleaves the per-fixture buffer fixtureFrames into the shared frames,
                            // so that each frame holds every fixture's 16 channels.
                            for (int frame = 0; frame < (素材文件[36] + 素材文件[37]) * 素材文件[32]; frame++)
                            {
                                ByteCopy(渐变演示, fixture * 16 + frame * 1024, fixtureFrames, frame * 16, 16);//多条拼接
                            }

                        }
                        firstSteps = null;
                    }
                }
                // Item 0 exists because the enclosing check requires at least one step. Its
                // selection gives 播放_Tick a starting index.
                ListStep.SelectedItems.Clear();
                ListStep.Items[0].Selected = true;
                // The interval is 素材文件[37]*100 ms, so 5 gives 500 ms and 0 gives 1000 ms. With
                // 每步渐变 the interval becomes 100 ms, and each tick shows one precomputed frame.
                if (素材文件[37] == 0) 播放.Interval = 1000;
                else 播放.Interval = 素材文件[37] * 100;
                if (每步渐变.Checked) 播放.Interval = 100;
                播放.Enabled = true;
                toolStrip3.Focus();
            }
        }//播放动作
        /// <summary>
        /// Stops step playback and re-enables button12. It then re-runs the selection-changed
        /// handler for the step currently selected.
        /// </summary>
        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            播放.Enabled = false;
            button12.Enabled = true;
            this.ListSecondStep_SelectedIndexChanged(sender, e);
        }//停止演示
        /// <summary>
        /// Each 播放 tick. With 每步渐变 it shows the next precomputed frame and moves the selection once
        /// per step block. Otherwise it only moves the selection to the next step, wrapping to the
        /// first, and ListSecondStep_SelectedIndexChanged stays attached and runs on that change.
        /// </summary>
        private void 播放_Tick(object sender, EventArgs e)
        {
            if (每步渐变.Checked)
            {
                // The handler is detached so that moving the selection from here does not run
                // ListSecondStep_SelectedIndexChanged. Each branch reattaches it at its end.
                ListStep.SelectedIndexChanged -= new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                if (选中素材列表 == 4 || 选中素材列表 == 2)//进步 单条
                {
                    // In the single-strip layout, frame 播放计数 occupies bytes 播放计数*16 to 播放计数*16+15.
                    ByteCopy(lTrackBar1.DMX, 0, 渐变演示, 播放计数 * 16, 16);
                    lTrackBar1.重绘();
                    演示512渐变();
                    步数计数++;
                    播放计数++;
                    // 步数计数 counts ticks within one step block. For example, 素材文件[36]=10 and
                    // 素材文件[37]=5 with 3 steps moves the selection every 15 ticks, and 播放计数 returns
                    // to 0 after 45.
                    if (步数计数 == (素材文件[36] + 素材文件[37]))
                    {

                        // SelectedItems[0] needs a selected item; toolStripButton11_Click selects
                        // item 0 before it enables the timer. On the last index 步 becomes -1, so
                        // +1 selects item 0.
                        int 步 = ListStep.SelectedItems[0].Index;
                        if (步 == (ListStep.Items.Count - 1)) { 步 = -1; }
                        ListStep.SelectedItems.Clear();
                        ListStep.Items[步 + 1].Selected = true;
                        ListStep.Items[步 + 1].EnsureVisible();
                        步数计数 = 0;
                    }
                    if (播放计数 == (素材文件[36] + 素材文件[37]) * ListStep.Items.Count)
                    {
                        播放计数 = 0;
                    }
                    ListStep.SelectedIndexChanged += new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                }
                else if (选中素材列表 == 3)//进步 多条
                {
                    // Only bytes 0-15 of each 1024-byte frame, the fixture at offset 0, reach
                    // lTrackBar1.
                    ByteCopy(lTrackBar1.DMX, 0, 渐变演示, 播放计数 * 1024, 16);
                    lTrackBar1.重绘();
                    演示512渐变();
                    步数计数++;
                    播放计数++;
                    if (步数计数 == (素材文件[36] + 素材文件[37]))
                    {

                        int 步 = ListStep.SelectedItems[0].Index;
                        if (步 == (ListStep.Items.Count - 1)) { 步 = -1; }
                        ListStep.SelectedItems.Clear();
                        ListStep.Items[步 + 1].Selected = true;
                        ListStep.Items[步 + 1].EnsureVisible();
                        步数计数 = 0;
                    }
                    // This wraps at 素材文件[33]*素材文件[37] frames, the frame count that the multi-strip
                    // buffer was allocated with.
                    if (播放计数 == 素材文件[33] * 素材文件[37])
                    {
                        播放计数 = 0;
                    }
                    ListStep.SelectedIndexChanged += new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                }
                else
                {
                    ByteCopy(lTrackBar1.DMX, 0, 渐变演示, 播放计数 * 1024, 16);
                    lTrackBar1.重绘();
                    if (已选灯具列表.SelectedItems.Count > 0)
                    {
                        // When a fixture is selected in 已选灯具列表, its 16 channels at offset Index*16
                        // replace the fixture-0 view on the same tick.
                        ByteCopy(lTrackBar1.DMX, 0, 渐变演示, 播放计数 * 1024 + 已选灯具列表.SelectedItems[0].Index * 16, 16);
                        lTrackBar1.重绘();
                    }

                    演示512渐变();
                    步数计数++;
                    播放计数++;
                    if (步数计数 == (素材文件[36] + 素材文件[37]))
                    {

                        int 步 = ListStep.SelectedItems[0].Index;
                        if (步 == (ListStep.Items.Count - 1)) { 步 = -1; }
                        ListStep.SelectedItems.Clear();
                        ListStep.Items[步 + 1].Selected = true;
                        ListStep.Items[步 + 1].EnsureVisible();
                        步数计数 = 0;
                    }
                    // This wrap count uses ListStep.Items.Count blocks of 素材文件[36]+素材文件[37]
                    // frames.
                    if (播放计数 == (素材文件[36] + 素材文件[37]) * ListStep.Items.Count)
                    {
                        播放计数 = 0;
                    }
                    ListStep.SelectedIndexChanged += new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                }
            }
            else
            {
                // Without 每步渐变 each tick advances exactly one step, wrapping from the last item to
                // item 0.
                int 步 = ListStep.SelectedItems[0].Index;
                if (步 == (ListStep.Items.Count - 1)) { 步 = -1; }
                ListStep.SelectedItems.Clear();
                ListStep.Items[步 + 1].Selected = true;
                ListStep.Items[步 + 1].EnsureVisible();
            }

        }
        /// <summary>
        /// Outputs the timeline frame at 播放步数 of 演示文件, at fsize bytes per frame, into DMX512 and
        /// moves 效果线1 right by 4*放大倍率 pixels. It also runs the pre-roll countdown 预埋倒计时 and starts
        /// the chase when that countdown reaches zero. Callers advance 播放步数 afterwards.
        /// </summary>
        private void 演示下一步()
        {
            byte[] stepFrame = new byte[fsize];
            ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
            效果线1.Left = 效果线1.Left + 4 * 放大倍率;
            // A frame with 253 in byte 511 is replaced by the frame after it. 播放步数 stays on that
            // next frame, so the caller's increment moves past both.
            if (stepFrame[511] == 253)
            {
                播放步数 = 播放步数 + 1;
                ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
            }
            if (同步预览.Checked)
            {
                // The action frame comes from 动作线1's position. For example, 效果预览.Width 300,
                // 动作线1.Left 340 and 放大倍率 2 give (340-300)/2/2 = 10. Past the end of fugai it
                // restarts at 0 and moves 动作线1 and 音乐线1 back.
                int actionFrame = (动作线1.Left - 效果预览.Width) / 2 / 放大倍率;
                if (actionFrame >= fugai.Length / fsize) { actionFrame = 0; 动作线1.Left = 动作预览.Width; 音乐线1.Left = 0; }
                List<int> syncChannels = new List<int>();
                foreach (int item in this.tongbufugai)
                {
                    syncChannels.Add(item);
                }
                stepFrame = new byte[fsize];
                byte[] overlay = new byte[fsize];
                ByteCopy(overlay, 0, this.fugai, actionFrame * fsize, fsize);
                ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
                // Channels that the overlay leaves at 0 take the step value. A channel with a
                // nonzero overlay byte keeps its current DMX512 value.
                for (int i = 0; i < fsize; i++)
                {
                    if (overlay[i] == 0)
                        DMX512[i] = stepFrame[i];
                }
            }
            else ByteCopy(DMX512, 0, stepFrame, 0, fsize);
            // During pre-roll, each call forces the channels listed in 预埋信息 to their values in
            // 预埋_第一步. It also records them in a fresh 2048-byte 预埋_播放步.
            if (this.预埋倒计时 > 0)
            {
                this.预埋_播放步 = new byte[2048];
                int channelCount = 0;
                // 预埋信息 holds a channel count in 2 bytes at offset 12 and 2-byte channel numbers
                // from offset 14 on. A count of 3, for example, reads channels from offsets 14, 16
                // and 18.
                channelCount = ByteCopy(channelCount, this.预埋信息, 12, 2);
                for (int i = 0; i < channelCount; i++)
                {
                    int channel = 0;
                    channel = ByteCopy(channel, this.预埋信息, 14 + i * 2, 2);
                    this.DMX512[channel] = this.预埋_第一步[channel];
                    this.预埋_播放步[channel] = this.预埋_第一步[channel];
                }
                this.预埋倒计时--;
                // When the countdown reaches zero, the chase begins. The colour block index moves
                // on, wrapping at 滑步颜色块.Count, and 进入滑步 = 1 makes 演示_Tick play chase frames.
                if (this.预埋倒计时 == 0)
                {
                    预埋_播放步 = new byte[2048];
                    滑步次数++;
                    if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                    进入滑步 = 1;
                    生成滑步预览(预埋播放);
                    // The countdown consumed 预埋步数 calls, so that many intervals are deducted from
                    // the chase length. For example, width 160, 放大倍率 2, 滑步间隔 3 and 预埋步数 4 give
                    // 160/2/4*3 - 4*3 = 60 - 12 = 48 ticks. Integer division truncates each step.
                    滑步步数 = 预埋播放.Width / 放大倍率 / 4 * 滑步间隔 - 预埋步数 * 滑步间隔;
                    滑步播放 = 预埋播放;
                }
            }
        }
        /// <summary>
        /// Timer tick for the timeline preview. A running chase takes priority. Otherwise
        /// BPM.SelectedIndex chooses what advances the timeline: at index 3 a received_buf packet
        /// whose first byte is 10, at index 4 the wbmusic flag, and at any other index the tick
        /// itself, once every 播放计数 ticks.
        /// </summary>
        private void 演示_Tick(object sender, EventArgs e)
        {
            if (进入滑步 > 0)//滑步
            {
                // This keeps 播放步数 inside 演示文件 even while the chase plays, after 演示下一步 may have
                // stepped past a marker frame at the end.
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                if (进入滑步 <= 滑步步数)
                {
                    // The block 滑步播放 blinks between 滑步颜色 and white, switching every 滑步间隔 ticks.
                    if (进入滑步 % 滑步间隔 == 0)//滑步周期
                    {
                        if (滑步播放.BackColor == 滑步颜色)
                            滑步播放.BackColor = Color.White;
                        else
                            滑步播放.BackColor = 滑步颜色;
                    }
                    // 是否跟随动作 comes from byte 42 of the chase material. When it is 0 and 同步预览 is
                    // checked, the chase is merged with the action overlay and not copied whole.
                    if (是否跟随动作 == 0 && 同步预览.Checked)
                    {
                        byte[] overlay = new byte[fsize];
                        int actionFrame = 0;
                        actionFrame = (动作线1.Left - 效果预览.Width) / 2 / 放大倍率;
                        // Frame index 0 is raised to 1, so the overlay read at actionFrame-1 never
                        // uses a negative offset.
                        if (actionFrame == 0) actionFrame = 1;
                        ByteCopy(overlay, 0, this.fugai, (actionFrame - 1) * fsize, fsize);
                        for (int i = 0; i < fsize; i++)//整套动作循环确认覆盖
                        {
                            // 进入滑步 starts at 1, so the first chase tick plays frame 0 of 滑步演示文件.
                            byte chaseValue = this.滑步演示文件[(进入滑步 - 1) * fsize + i];
                            // Channels where the overlay holds 13 or 14 keep their DMX512 value,
                            // and all others take the chase value.
                            if (overlay[i] != 13 && overlay[i] != 14) DMX512[i] = chaseValue;
                        }
                    }
                    else ByteCopy(DMX512, 0, 滑步演示文件, (进入滑步 - 1) * fsize, fsize);
                    进入滑步++;
                }
                else
                {
                    // After 滑步步数 chase ticks the block is left in 滑步颜色. 进入滑步 = 0 hands the next
                    // tick back to the timeline.
                    滑步播放.BackColor = 滑步颜色;
                    进入滑步 = 0;
                }
            }
            else if (BPM.SelectedIndex == 3)
            {
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                // Any channel holding 254 is cleared to 0 on every tick in this mode, before the
                // next step is output.
                for (int ch = 0; ch < fsize; ch++)
                {
                    if (DMX512[ch] == 254)
                        DMX512[ch] = 0;
                }
                if (received_buf[0] == 10)//声控计算
                {
                    byte[] stepFrame = new byte[fsize];
                    // Here 播放计数 is the number of counted packets per step. With 4, a step plays,
                    // 步数计数 counts 1, 2 and 3 without output, and the fourth packet plays the next
                    // step. A zero 播放计数 makes the modulo throw DivideByZeroException.
                    if (步数计数 % 播放计数 == 0)
                    {
                        步数计数 = 0;
                        ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
                        // A marker frame starts a chase whose material file is named by the text
                        // of the current colour block.
                        if (stepFrame[511] == 253)//滑步
                        {
                            Label 滑动 = (Label)滑步颜色块[滑步次数];
                            OpenFileDialog pathDialog = new OpenFileDialog();
                            // The path is the directory of 文件路径, the subfolder 素材, and the label
                            // text plus .SOS. The dialog only holds the file name and is never
                            // shown.
                            pathDialog.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                            string path = pathDialog.FileName;
                            // A chase whose material is missing, or shorter than the 46 bytes read
                            // below, is passed over: its colour block is skipped and the timeline
                            // steps on.
                            if (!File.Exists(path) || new FileInfo(path).Length < 46)
                            {
                                滑步次数++;
                                if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                            }
                            else
                            {
                                using (FileStream filestream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                                {

                                    byte[] chaseMaterial;
                                    chaseMaterial = new byte[filestream.Length];
                                    int readCount = filestream.Read(chaseMaterial, 0, (int)filestream.Length);
                                    filestream.Close();
                                    // Material bytes 37, 42 and 45 give the blink interval, the
                                    // follow flag and the pre-roll count. The pre-roll count seeds
                                    // both 预埋步数 and the countdown 预埋倒计时.
                                    滑步间隔 = chaseMaterial[37];
                                    是否跟随动作 = chaseMaterial[42];
                                    预埋步数 = chaseMaterial[45];
                                    预埋倒计时 = chaseMaterial[45];
                                }
                                // Without pre-roll the chase starts at once, and 滑步步数 =
                                // width/放大倍率/4*滑步间隔. For example, 160/2/4*3 = 60 ticks.
                                if (预埋步数 == 0)
                                {
                                    滑步次数++;
                                    if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                                    进入滑步 = 1;
                                    生成滑步预览(滑动);
                                    滑步步数 = 滑动.Width / 放大倍率 / 4 * 滑步间隔;
                                    滑步播放 = 滑动;
                                }
                                else
                                {
                                    // With pre-roll, the marker frame becomes 预埋信息, which 演示下一步
                                    // reads for the channel count and list. The first chase frame
                                    // becomes 预埋_第一步. 演示下一步 then outputs the frame after the
                                    // marker with those channels forced and starts counting down.
                                    ByteCopy(预埋信息, 0, stepFrame, 0, fsize);
                                    生成滑步预览(滑动);
                                    ByteCopy(预埋_第一步, 0, 滑步演示文件, 0, fsize);
                                    预埋播放 = 滑动;
                                    演示下一步();
                                }
                            }
                        }
                        else
                        {
                            演示下一步();
                        }
                        // 播放步数 moves on after every step, including a chase whose material was
                        // skipped. At the end it wraps, and the effect line returns to its start.
                        播放步数++;
                        if (播放步数 == 演示文件.Length / fsize)
                        {
                            播放步数 = 0;
                            步数计数 = 0;
                            效果线1.Left = 效果预览.Width;
                        }
                    }
                    步数计数++;
                    // The buffer is cleared so that the same packet is not counted again on the
                    // next tick.
                    received_buf = new byte[515];
                }
            }
            else if (BPM.SelectedIndex == 4)
            {
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                for (int ch = 0; ch < fsize; ch++)
                {
                    if (DMX512[ch] == 254)
                        DMX512[ch] = 0;
                }

                // At index 4, each time wbmusic is set exactly one step advances, with no divisor.
                // The flag is cleared at the end so the next step waits for another signal.
                if (wbmusic)
                {
                    byte[] stepFrame = new byte[fsize];
                    {
                        步数计数 = 0;
                        ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
                        // This chase start matches the BPM index 3 branch: the same material path,
                        // skip rule, byte fields and pre-roll handling.
                        if (stepFrame[511] == 253)//滑步
                        {
                            Label 滑动 = (Label)滑步颜色块[滑步次数];
                            OpenFileDialog pathDialog = new OpenFileDialog();
                            pathDialog.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                            string path = pathDialog.FileName;
                            // A chase whose material is missing, or shorter than the 46 bytes read
                            // below, is passed over: its colour block is skipped and the timeline
                            // steps on.
                            if (!File.Exists(path) || new FileInfo(path).Length < 46)
                            {
                                滑步次数++;
                                if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                            }
                            else
                            {
                                using (FileStream filestream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                                {

                                    byte[] chaseMaterial;
                                    chaseMaterial = new byte[filestream.Length];
                                    int readCount = filestream.Read(chaseMaterial, 0, (int)filestream.Length);
                                    filestream.Close();
                                    滑步间隔 = chaseMaterial[37];
                                    是否跟随动作 = chaseMaterial[42];
                                    预埋步数 = chaseMaterial[45];
                                    预埋倒计时 = chaseMaterial[45];
                                }
                                if (预埋步数 == 0)
                                {
                                    滑步次数++;
                                    if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                                    进入滑步 = 1;
                                    生成滑步预览(滑动);
                                    滑步步数 = 滑动.Width / 放大倍率 / 4 * 滑步间隔;
                                    滑步播放 = 滑动;
                                }
                                else
                                {
                                    ByteCopy(预埋信息, 0, stepFrame, 0, fsize);
                                    生成滑步预览(滑动);
                                    ByteCopy(预埋_第一步, 0, 滑步演示文件, 0, fsize);
                                    预埋播放 = 滑动;
                                    演示下一步();
                                }
                            }
                        }
                        else
                        {
                            演示下一步();
                        }
                        播放步数++;
                        if (播放步数 == 演示文件.Length / fsize)
                        {
                            播放步数 = 0;
                            步数计数 = 0;
                            效果线1.Left = 效果预览.Width;
                        }
                    }
                    步数计数++;
                    wbmusic = false;
                }
            }
            else
            {
                // Any other BPM index advances on the tick itself, one step every 播放计数 ticks; with
                // 3, every third tick outputs a step.
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                for (int ch = 0; ch < fsize; ch++)
                {
                    if (DMX512[ch] == 254)
                        DMX512[ch] = 0;
                }
                byte[] stepFrame = new byte[fsize];
                if (步数计数 % 播放计数 == 0)
                {
                    步数计数 = 0;
                    ByteCopy(stepFrame, 0, 演示文件, 播放步数 * fsize, fsize);
                    // A marker frame starts a chase exactly as in the two branches above.
                    if (stepFrame[511] == 253)//滑步
                    {
                        Label 滑动 = (Label)滑步颜色块[滑步次数];
                        OpenFileDialog pathDialog = new OpenFileDialog();
                        pathDialog.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                        string path = pathDialog.FileName;
                        // A chase whose material is missing, or shorter than the 46 bytes read
                        // below, is passed over: its colour block is skipped and the timeline
                        // steps on.
                        if (!File.Exists(path) || new FileInfo(path).Length < 46)
                        {
                            滑步次数++;
                            if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                        }
                        else
                        {
                            using (FileStream filestream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                byte[] chaseMaterial;
                                chaseMaterial = new byte[filestream.Length];
                                int readCount = filestream.Read(chaseMaterial, 0, (int)filestream.Length);
                                filestream.Close();
                                滑步间隔 = chaseMaterial[37];
                                是否跟随动作 = chaseMaterial[42];
                                预埋步数 = chaseMaterial[45];
                                预埋倒计时 = chaseMaterial[45];
                            }
                            if (预埋步数 == 0)
                            {
                                滑步次数++;
                                if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                                进入滑步 = 1;
                                生成滑步预览(滑动);
                                滑步步数 = 滑动.Width / 放大倍率 / 4 * 滑步间隔;
                                滑步播放 = 滑动;
                            }
                            else
                            {
                                ByteCopy(预埋信息, 0, stepFrame, 0, fsize);
                                生成滑步预览(滑动);
                                ByteCopy(预埋_第一步, 0, 滑步演示文件, 0, fsize);
                                预埋播放 = 滑动;
                                演示下一步();
                            }
                        }
                    }
                    else
                    {
                        演示下一步();
                    }
                    // As in the other modes, 播放步数 wraps to 0 at the end of 演示文件, and 步数计数 and 效果线1
                    // are reset with it.
                    播放步数++;
                    if (播放步数 == 演示文件.Length / fsize)
                    {
                        播放步数 = 0;
                        步数计数 = 0;
                        效果线1.Left = 效果预览.Width;
                    }
                }
                步数计数++;
            }
        }
    }
}
