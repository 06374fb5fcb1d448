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
        /// Starts the step preview. With 每步渐变 checked it first builds 渐变演示, the whole fade
        /// sequence, so that 播放_Tick only copies frames out of it. Nothing happens when ListStep is
        /// empty.
        /// </summary>
        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            // Both counters are cleared so that a restart begins at the first frame of the first
            // step and not where the previous run stopped.
            播放计数 = 0;
            步数计数 = 0;
            button12.Enabled = false;
            if (ListStep.Items.Count > 0)
            {
                if (每步渐变.Checked)
                {
                    if (选中素材列表 == 4 || 选中素材列表 == 2)//进步 单条
                    {
                        // Each step takes 素材文件[36] fade frames plus 素材文件[37] hold frames of 16
                        // bytes. For example, 10 fade, 5 hold and 4 steps give (10+5)*4*16 = 960
                        // bytes.
                        渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * ListStep.Items.Count * 16];
                        for (int j = 0; j < ListStep.Items.Count; j++)
                        {
                            byte[] d = new byte[16], t = new byte[16];
                            int[] f = new int[16];
                            ByteCopy(d, 0, 临时步数, j * 16, 16);
                            // The last step fades back into step 0, so the sequence loops without
                            // a jump.
                            if (j == ListStep.Items.Count - 1)
                                ByteCopy(t, 0, 临时步数, 0, 16);
                            else
                                ByteCopy(t, 0, 临时步数, (j + 1) * 16, 16);
                            double[] dis = new double[16];
                            for (int i = 0; i < 16; i++)
                            {
                                // The per-frame increment can be negative. Its sign is stored in f
                                // so that the curve below can be mirrored for falling values.
                                dis[i] = (double.Parse(t[i].ToString()) - double.Parse(d[i].ToString())) / 素材文件[36];
                                if (dis[i] < 0) f[i] = -1; else f[i] = 1;
                            }
                            // The hold frames come first in each step's block, and the fade toward
                            // the next step follows them.
                            for (int i = 0; i < 素材文件[37]; i++)
                            {
                                ByteCopy(渐变演示, j * (素材文件[36] + 素材文件[37]) * 16 + i * 16, 临时步数, j * 16, 16);
                            }
                            for (int i = 0; i < 素材文件[36]; i++)
                            {
                                byte[] c = new byte[16];
                                for (int m = 0; m < 16; m++)
                                {
                                    if (伽马校准.Checked)
                                    {
                                        // The curved fade is used only for channels whose type
                                        // code in 素材文件[176..191] is 1, 2, 3, 4, 23, 44 or 45. All
                                        // other channel types fade linearly.
                                        if (!(素材文件[176 + m] != 1 && 素材文件[176 + m] != 2 && 素材文件[176 + m] != 3 && 素材文件[176 + m] != 4 && 素材文件[176 + m] != 23 && 素材文件[176 + m] != 44) || 素材文件[176 + m] == 45)
                                        {
                                            double a = 0;
                                            if (f[m] > 0) a = dis[m] * i;
                                            else a = dis[m] * (素材文件[36] - i);
                                            // This squares the linear progress and divides by the
                                            // full span, which gives an ease-in curve. For
                                            // example, a span of 100 over 10 frames at frame 5
                                            // gives 50²/100 = 25 instead of 50. A falling channel
                                            // measures from the target t, so the curve is
                                            // mirrored.
                                            if (a != 0) a = Math.Pow(a, 2) / Math.Abs(dis[m] * 素材文件[36]);
                                            if (f[m] > 0) c[m] = (byte)(a + d[m]);
                                            else c[m] = (byte)(a + t[m]);
                                        }
                                        else
                                        {
                                            // The cast to byte truncates. A linear fade can
                                            // therefore stop one count short of the target and
                                            // reach it only when the next step's hold frames
                                            // begin.
                                            c[m] = (byte)(dis[m] * i + d[m]);
                                        }
                                    }
                                    else c[m] = (byte)(dis[m] * i + d[m]);
                                }
                                // The destination offset skips this step's hold frames, which were
                                // written above, so the fade frames land right after them.
                                ByteCopy(渐变演示, j * (素材文件[36] + 素材文件[37]) * 16 + 素材文件[37] * 16 + i * 16, c, 0, 16);
                            }
                        }
                    }
                    else if (选中素材列表 == 3)//进步 多条
                    {
                        // The multi-strip layout gives each fixture 16 bytes inside a 1024-byte
                        // frame, so all fixtures of one frame are contiguous.
                        int jb = 素材文件[33];
                        int jc = 素材文件[32];
                        int le = 素材文件[36];
                        int jh = 素材文件[37];
                        int ji = int.Parse(渐变偏移.Text);//渐变偏移
                        渐变演示 = new byte[jb * jh * 1024];
                        byte[] bq = new byte[临时步数.Length];
                        ByteCopy(bq, 0, 临时步数, 0, 临时步数.Length);
                        for (int jl = 0; jl < 已选灯具列表.Items.Count; jl++)
                        {
                            byte[] jm = new byte[le * 2 * 16];
                            byte[] dd;
                            byte[] de;
                            double[] jo;

                            for (int N = 0; N < 素材文件[32]; N++)
                            {
                                // bq is overwritten with the first step of each strip for fixture
                                // jl. Fades then run between strip starts and not between ListStep
                                // entries.
                                ByteCopy(bq, N * 16, 素材文件, 1024 + jl * 16 + N * 1024, 16);//取多条素材每条的第一步
                            }
                            dd = new byte[16];
                            de = new byte[16];
                            jo = new double[16];
                            for (int jw = 0; jw < 素材文件[32]; jw++)
                            {
                                dd = new byte[16];
                                de = new byte[16];
                                int[] rd = new int[16];
                                ByteCopy(dd, 0, bq, jw * 16, 16);
                                // The wrap back to entry 0 is tested against ListStep.Items.Count,
                                // not against the strip count 素材文件[32]. The two counts have to
                                // agree for the last strip to fade back to the first.
                                if (jw == ListStep.Items.Count - 1)
                                    ByteCopy(de, 0, bq, 0, 16);
                                else
                                    ByteCopy(de, 0, bq, (jw + 1) * 16, 16);
                                jo = new double[16];
                                for (int Nw = 0; Nw < 16; Nw++)
                                {
                                    jo[Nw] = (double.Parse(de[Nw].ToString()) - double.Parse(dd[Nw].ToString())) / 素材文件[36];
                                    if (jo[Nw] < 0) rd[Nw] = -1; else rd[Nw] = 1;
                                }
                                for (int jx = 0; jx < 素材文件[36]; jx++)//进步单条的步数
                                {
                                    byte[] dy = new byte[16];
                                    for (int i = 0; i < 16; i++)
                                    {
                                        double a = 0;
                                        if (rd[i] > 0) a = jo[i] * jx;
                                        else a = jo[i] * (素材文件[36] - jx);
                                        if (a != 0) a = Math.Pow(a, 2) / Math.Abs(jo[i] * 素材文件[36]);
                                        // Only channels of type 23 get a fade in this mode. Every
                                        // other channel holds its start value for the whole step
                                        // and is handled separately below.
                                        if (素材文件[176 + i] == 23)
                                        {
                                            if (伽马校准.Checked)
                                            {
                                                if (rd[i] > 0) dy[i] = (byte)(a + dd[i]);
                                                else dy[i] = (byte)(a + de[i]);
                                            }
                                            else dy[i] = (byte)(jo[i] * jx + dd[i]);
                                        }
                                        else dy[i] = dd[i];
                                    }
                                    ByteCopy(jm, jw * 素材文件[36] * 16 + jx * 16, dy, 0, 16);
                                }
                            }
                            int db = jb * jh;
                            // This caps the copied range at the 2*le frames that jm holds. Without
                            // the cap, reading past jm would throw.
                            if (db > 2 * le) db = 2 * le;//db为偏移范围
                            int dc = Math.Max(dd.Max(), de.Max());
                            for (int a = 0; a < db; a++)
                            {
                                // Each fixture starts jh frames later than the previous one,
                                // wrapping around the cycle, which staggers the fixtures. For
                                // example, with jb=4 and jh=5, fixture 2 starts at frame 10 of 20.
                                int jza = a + jl * jh;
                                jza %= jb * jh;
                                ByteCopy(渐变演示, jl * 16 + jza * 1024, jm, a * 16, 16);
                            }
                            // When channels 0 and 1 are types 13 and 14, both channels are filled
                            // for the whole cycle from the last frame of jm. A single 13 or 14
                            // fills only channel 0.
                            if (素材文件[176] == 13 && 素材文件[177] == 14)
                                for (int b = 0; b < jb * jh; b++)
                                {
                                    int jzb = b + jl * jh;
                                    jzb %= jb * jh;
                                    ByteCopy(渐变演示, jl * 16 + jzb * 1024, jm, 素材文件[36] * 2 * 16 - 16, 2);
                                }
                            if ((素材文件[176] == 13 && 素材文件[177] != 14) || (素材文件[176] == 14 && 素材文件[177] != 13))
                                for (int b = 0; b < jb * jh; b++)
                                {
                                    int jzb = b + jl * jh;
                                    jzb %= jb * jh;
                                    ByteCopy(渐变演示, jl * 16 + jzb * 1024, jm, 素材文件[36] * 2 * 16 - 16, 1);
                                }
                            // Non-type-23 channels that change between strips get the total span
                            // |jo*素材文件[36]| written as a constant for every frame. jo here is left
                            // over from the last strip of the loop.
                            for (int b = 0; b < jb * jh; b++)
                                for (int i = 0; i < 16; i++)
                                {
                                    if (jo[i] != 0)
                                    {
                                        if (素材文件[176 + i] != 23)
                                        {
                                            渐变演示[jl * 16 + b * 1024 + i] = (byte)Math.Abs(jo[i] * 素材文件[36]);
                                        }
                                    }
                                }
                        }
                        bq = null;
                    }
                    else
                    {
                        int jr = int.Parse(渐变偏移.Text);//渐变偏移
                        // This is like the single-strip case but with 1024-byte frames. Fixture
                        // ju's 16 bytes are placed at offset ju*16 in each frame.
                        渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * 素材文件[32] * 1024];
                        byte[] bj = new byte[临时步数.Length];
                        ByteCopy(bj, 0, 临时步数, 0, 临时步数.Length);
                        for (int ju = 0; ju < 已选灯具列表.Items.Count; ju++)
                        {
                            byte[] bm = new byte[(素材文件[36] + 素材文件[37]) * 素材文件[32] * 16];
                            for (int jv = 0; jv < 素材文件[32]; jv++)
                            {
                                ByteCopy(bj, jv * 16, 素材文件, 1024 + ju * 16 + jv * 1024, 16);//取多条素材每条的第一步
                            }
                            for (int jw = 0; jw < 素材文件[32]; jw++)
                            {
                                byte[] dd = new byte[16], de = new byte[16];
                                int[] rd = new int[16];
                                ByteCopy(dd, 0, bj, jw * 16, 16);
                                if (jw == ListStep.Items.Count - 1)
                                    ByteCopy(de, 0, bj, 0, 16);
                                else
                                    ByteCopy(de, 0, bj, (jw + 1) * 16, 16);
                                double[] jo = new double[16];
                                for (int Nw = 0; Nw < 16; Nw++)
                                {
                                    jo[Nw] = (double.Parse(de[Nw].ToString()) - double.Parse(dd[Nw].ToString())) / 素材文件[36];
                                    if (jo[Nw] < 0) rd[Nw] = -1; else rd[Nw] = 1;
                                }
                                for (int N = 0; N < 素材文件[37]; N++)
                                {
                                    ByteCopy(bm, jw * (素材文件[36] + 素材文件[37]) * 16 + N * 16, bj, jw * 16, 16);
                                }
                                for (int jx = 0; jx < 素材文件[36]; jx++)//进步单条的步数
                                {
                                    byte[] dy = new byte[16];
                                    for (int i = 0; i < 16; i++)
                                    {
                                        if (伽马校准.Checked)
                                        {
                                            if (!(素材文件[176 + i] != 1 && 素材文件[176 + i] != 2 && 素材文件[176 + i] != 3 && 素材文件[176 + i] != 4 && 素材文件[176 + i] != 23 && 素材文件[176 + i] != 44) || 素材文件[176 + i] == 45)
                                            {
                                                double a = 0;
                                                if (rd[i] > 0) a = jo[i] * jx;
                                                else a = jo[i] * (素材文件[36] - jx);
                                                if (a != 0) a = Math.Pow(a, 2) / Math.Abs(jo[i] * 素材文件[36]);
                                                if (rd[i] > 0) dy[i] = (byte)(a + dd[i]);
                                                else dy[i] = (byte)(a + de[i]);
                                            }
                                            else
                                            {
                                                dy[i] = (byte)(jo[i] * jx + dd[i]);
                                            }
                                        }
                                        else
                                            dy[i] = (byte)(jo[i] * jx + dd[i]);
                                    }
                                    ByteCopy(bm, jw * (素材文件[36] + 素材文件[37]) * 16 + 素材文件[37] * 16 + jx * 16, dy, 0, 16);
                                }
                            }
                            // This interleaves the per-fixture buffer bm into the shared frames,
                            // so that each frame holds every fixture's 16 channels.
                            for (int jy = 0; jy < (素材文件[36] + 素材文件[37]) * 素材文件[32]; jy++)
                            {
                                ByteCopy(渐变演示, ju * 16 + jy * 1024, bm, jy * 16, 16);//多条拼接
                            }

                        }
                        bj = null;
                    }
                }
                ListStep.SelectedItems.Clear();
                ListStep.Items[0].Selected = true;
                // Without fades, each step is shown for 素材文件[37] tenths of a second, or for 1 s
                // when that is 0. With fades, the tick is fixed at 100 ms per frame.
                if (素材文件[37] == 0) 播放.Interval = 1000;
                else 播放.Interval = 素材文件[37] * 100;
                if (每步渐变.Checked) 播放.Interval = 100;
                播放.Enabled = true;
                toolStrip3.Focus();
            }
        }//播放动作
        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            播放.Enabled = false;
            button12.Enabled = true;
            // The current selection is re-applied so the channel output returns to the selected
            // step's static values.
            this.ListSecondStep_SelectedIndexChanged(sender, e);
        }//停止演示
        /// <summary>
        /// Each tick copies one precomputed frame to the fader view and output, and advances the
        /// step selection every 素材文件[36]+素材文件[37] frames.
        /// </summary>
        private void 播放_Tick(object sender, EventArgs e)
        {
            if (每步渐变.Checked)
            {
                // The selection handler is detached while the step advances. Otherwise moving the
                // selection would reload the step's static values over the frame just sent. Every
                // branch below must reattach it.
                ListStep.SelectedIndexChanged -= new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                if (选中素材列表 == 4 || 选中素材列表 == 2)//进步 单条
                {
                    ByteCopy(lTrackBar1.DMX, 0, 渐变演示, 播放计数 * 16, 16);
                    lTrackBar1.重绘();
                    演示512渐变();
                    步数计数++;
                    播放计数++;
                    // Once a full step's frames have played, the next list item is selected.
                    // Wrapping from the last item back to item 0 keeps the selection in line with
                    // the looped buffer.
                    if (步数计数 == (素材文件[36] + 素材文件[37]))
                    {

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
                    // The loop length in this mode is 素材文件[33]*素材文件[37] frames, matching the 渐变演示
                    // size allocated in the multi-strip branch.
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
                        // When a fixture is selected, the view shows that fixture's 16 channels
                        // from the frame instead of the first fixture's.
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
                    if (播放计数 == (素材文件[36] + 素材文件[37]) * ListStep.Items.Count)
                    {
                        播放计数 = 0;
                    }
                    ListStep.SelectedIndexChanged += new System.EventHandler(this.ListSecondStep_SelectedIndexChanged);
                }
            }
            else
            {
                int 步 = ListStep.SelectedItems[0].Index;
                if (步 == (ListStep.Items.Count - 1)) { 步 = -1; }
                ListStep.SelectedItems.Clear();
                ListStep.Items[步 + 1].Selected = true;
                ListStep.Items[步 + 1].EnsureVisible();
            }

        }
        /// <summary>
        /// Loads timeline frame 播放步数 into DMX512. It advances the frame line and applies the 预埋
        /// lead-in steps.
        /// </summary>
        private void 演示下一步()
        {
            byte[] playtemp = new byte[fsize];
            ByteCopy(playtemp, 0, 演示文件, 播放步数 * fsize, fsize);
            效果线1.Left = 效果线1.Left + 4 * 放大倍率;
            // A frame whose byte 511 is 253 marks a chase slot and holds no output. It is skipped,
            // and the following frame is used instead.
            if (playtemp[511] == 253)
            {
                播放步数 = 播放步数 + 1;
                ByteCopy(playtemp, 0, 演示文件, 播放步数 * fsize, fsize);
            }
            if (同步预览.Checked)
            {
                int a = (动作线1.Left - 效果预览.Width) / 2 / 放大倍率;
                // The overlay index wraps to 0 at the end of fugai, and the action and music lines
                // are reset with it.
                if (a >= fugai.Length / fsize) { a = 0; 动作线1.Left = 动作预览.Width; 音乐线1.Left = 0; }
                List<int> c = new List<int>();
                foreach (int item in this.tongbufugai)
                {
                    c.Add(item);
                }
                playtemp = new byte[fsize];
                byte[] d = new byte[fsize];
                ByteCopy(d, 0, this.fugai, a * fsize, fsize);
                ByteCopy(playtemp, 0, 演示文件, 播放步数 * fsize, fsize);
                for (int i = 0; i < fsize; i++)
                {
                    // In sync preview, a channel is written from the timeline only where the
                    // overlay byte is 0. Non-zero overlay channels keep their current value.
                    if (d[i] == 0)
                        DMX512[i] = playtemp[i];
                }
            }
            else ByteCopy(DMX512, 0, playtemp, 0, fsize);
            if (this.预埋倒计时 > 0)
            {
                this.预埋_播放步 = new byte[2048];
                int nc = 0;
                // 预埋信息 holds a 2-byte channel count at offset 12, followed by that many 2-byte
                // channel numbers from offset 14.
                nc = ByteCopy(nc, this.预埋信息, 12, 2);
                for (int i = 0; i < nc; i++)
                {
                    int rd = 0;
                    rd = ByteCopy(rd, this.预埋信息, 14 + i * 2, 2);
                    this.DMX512[rd] = this.预埋_第一步[rd];
                    this.预埋_播放步[rd] = this.预埋_第一步[rd];
                }
                this.预埋倒计时--;
                // When the lead-in countdown reaches 0, the chase itself starts. Its length is
                // shortened by the lead-in steps already played, each of which took 滑步间隔 ticks.
                if (this.预埋倒计时 == 0)
                {
                    预埋_播放步 = new byte[2048];
                    滑步次数++;
                    if (滑步次数 == 滑步颜色块.Count) 滑步次数 = 0;
                    进入滑步 = 1;
                    生成滑步预览(预埋播放);
                    滑步步数 = 预埋播放.Width / 放大倍率 / 4 * 滑步间隔 - 预埋步数 * 滑步间隔;
                    滑步播放 = 预埋播放;
                }
            }
        }
        /// <summary>
        /// Timer for timeline playback. A running chase takes priority. Otherwise mode 3 steps on
        /// sound triggers, mode 4 steps on music beats, and any other mode steps every 播放计数 ticks.
        /// </summary>
        private void 演示_Tick(object sender, EventArgs e)
        {
            if (进入滑步 > 0)//滑步
            {
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                int a = 滑步步数;
                if (进入滑步 <= a)
                {
                    // The chase block's colour is toggled once every 滑步间隔 ticks, so it flashes at
                    // the chase step rate.
                    if (进入滑步 % 滑步间隔 == 0)//滑步周期
                    {
                        if (滑步播放.BackColor == 滑步颜色)
                            滑步播放.BackColor = Color.White;
                        else
                            滑步播放.BackColor = 滑步颜色;
                    }
                    if (是否跟随动作 == 0 && 同步预览.Checked)
                    {
                        byte[] e1 = new byte[fsize];
                        int cg = 0;
                        cg = (动作线1.Left - 效果预览.Width) / 2 / 放大倍率;
                        // The index is clamped to 1 so that reading the frame before it never uses
                        // a negative offset.
                        if (cg == 0) cg = 1;
                        ByteCopy(e1, 0, this.fugai, (cg - 1) * fsize, fsize);
                        for (int i = 0; i < fsize; i++)//整套动作循环确认覆盖
                        {
                            byte qaz = this.滑步演示文件[(进入滑步 - 1) * fsize + i];
                            // Channels the overlay marks 13 or 14 keep their current value. All
                            // other channels take the chase frame.
                            if (e1[i] != 13 && e1[i] != 14) DMX512[i] = qaz;
                        }
                    }
                    else ByteCopy(DMX512, 0, 滑步演示文件, (进入滑步 - 1) * fsize, fsize);
                    进入滑步++;
                }
                else
                {
                    滑步播放.BackColor = 滑步颜色;
                    进入滑步 = 0;
                }
            }
            else if (BPM.SelectedIndex == 3)
            {
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                for (int d = 0; d < fsize; d++)
                {
                    // The value 254 is cleared to 0 before each step, so it is never left on an
                    // output channel.
                    if (DMX512[d] == 254)
                        DMX512[d] = 0;
                }
                // A step is taken only when the received buffer starts with 10. The buffer is
                // replaced afterwards, so each trigger is counted once.
                if (received_buf[0] == 10)//声控计算
                {
                    byte[] temp = new byte[fsize];
                    // 播放计数 is used as a divisor here. It must be non-zero when this mode runs.
                    if (步数计数 % 播放计数 == 0)
                    {
                        步数计数 = 0;
                        ByteCopy(temp, 0, 演示文件, 播放步数 * fsize, fsize);
                        if (temp[511] == 253)//滑步
                        {
                            Label 滑动 = (Label)滑步颜色块[滑步次数];
                            OpenFileDialog saveFileDialog3 = new OpenFileDialog();
                            // The chase settings are read from the material file named after the
                            // block's label: byte 37 is the step interval, byte 42 is the
                            // follow-action flag, and byte 45 is the lead-in step count.
                            saveFileDialog3.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                            string path = saveFileDialog3.FileName;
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

                                    byte[] filetemp;
                                    filetemp = new byte[filestream.Length];
                                    int r = filestream.Read(filetemp, 0, (int)filestream.Length);
                                    filestream.Close();
                                    滑步间隔 = filetemp[37];
                                    是否跟随动作 = filetemp[42];
                                    预埋步数 = filetemp[45];
                                    预埋倒计时 = filetemp[45];
                                }
                                // With no lead-in steps, the chase starts at once and the next colour
                                // block is queued. Otherwise the lead-in runs first through 演示下一步, and
                                // the chase starts once its countdown ends.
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
                                    ByteCopy(预埋信息, 0, temp, 0, fsize);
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
                    received_buf = new byte[515];
                }
            }
            else if (BPM.SelectedIndex == 4)
            {
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                for (int d = 0; d < fsize; d++)
                {
                    if (DMX512[d] == 254)
                        DMX512[d] = 0;
                }

                // Mode 4 advances one timeline step per beat flag. The flag is cleared after use,
                // so a beat is consumed only once.
                if (wbmusic)
                {
                    byte[] temp = new byte[fsize];
                    {
                        步数计数 = 0;
                        ByteCopy(temp, 0, 演示文件, 播放步数 * fsize, fsize);
                        if (temp[511] == 253)//滑步
                        {
                            Label 滑动 = (Label)滑步颜色块[滑步次数];
                            OpenFileDialog saveFileDialog3 = new OpenFileDialog();
                            saveFileDialog3.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                            string path = saveFileDialog3.FileName;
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

                                    byte[] filetemp;
                                    filetemp = new byte[filestream.Length];
                                    int r = filestream.Read(filetemp, 0, (int)filestream.Length);
                                    filestream.Close();
                                    滑步间隔 = filetemp[37];
                                    是否跟随动作 = filetemp[42];
                                    预埋步数 = filetemp[45];
                                    预埋倒计时 = filetemp[45];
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
                                    ByteCopy(预埋信息, 0, temp, 0, fsize);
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
                if (播放步数 >= 演示文件.Length / fsize) { 播放步数 = 0; 步数计数 = 0; 效果线1.Left = 效果预览.Width; }
                for (int d = 0; d < fsize; d++)
                {
                    if (DMX512[d] == 254)
                        DMX512[d] = 0;
                }
                byte[] temp = new byte[fsize];
                if (步数计数 % 播放计数 == 0)
                {
                    步数计数 = 0;
                    ByteCopy(temp, 0, 演示文件, 播放步数 * fsize, fsize);
                    if (temp[511] == 253)//滑步
                    {
                        Label 滑动 = (Label)滑步颜色块[滑步次数];
                        OpenFileDialog saveFileDialog3 = new OpenFileDialog();
                        saveFileDialog3.FileName = Path.GetDirectoryName(文件路径) + @"\素材\" + 滑动.Text + ".SOS";
                        string path = saveFileDialog3.FileName;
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
                                byte[] filetemp;
                                filetemp = new byte[filestream.Length];
                                int r = filestream.Read(filetemp, 0, (int)filestream.Length);
                                filestream.Close();
                                滑步间隔 = filetemp[37];
                                是否跟随动作 = filetemp[42];
                                预埋步数 = filetemp[45];
                                预埋倒计时 = filetemp[45];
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
                                ByteCopy(预埋信息, 0, temp, 0, fsize);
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
            }
        }
    }
}
