using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Management;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        #region 用到的场合

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            加载效果到选择框();
            场景读取效果(选中场景);
            // Live DMX frames are only streamed on tabs other than scene grouping and basic
            // parameters.
            if (tabControl1.SelectedTab.Text == "场景编组" || tabControl1.SelectedTab.Text == "基础参数")
            {
                SendDate.Enabled = false;
            }
            else
            {
                SendDate.Enabled = true;
            }
            if (tabControl1.SelectedTab.Text == "场景编组")
            {
                发送继电器数据();
            }
            if (tabControl1.SelectedTab.Text == "RDM功能")
            {
                groupBox4.Enabled = true;
                // Sends an RDM request and checks the first reply byte after a fixed 50 ms wait. A
                // reply of 0x0D is taken as RDM support. A slower reply leaves the old buffer
                // contents in place.
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, (byte)(RDM页.SelectedIndex + 1), "00");
                System.Threading.Thread.Sleep(50);
                if (received_buf[0] == 0x0d)
                    textBox4.Text = "当前设备支持RDM功能";
                else
                    textBox4.Text = "";
            }
            //初始/清除
            button42.Visible = false;
            录制接收.Enabled = false;
            录制预览.Enabled = false;

            foreach (Label label in 滑步颜色块)
            {
                label.BackColor = 滑步颜色;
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

            // fugai is reset to an all-zero frame every time the tab changes.
            fugai = new byte[fsize];
            if (音乐扩展区.Visible)
            {
                // When the music strip is shown, the layout is button38_Click's: the two action layers
                // shrink by its height and 20 more, and the toolbar then the strip sit under 动作层.
                动作层2.Height = tabPage1.Height - 音乐扩展区.Height - 50 + 18 - 20;
                动作层.Height = tabPage1.Height - 音乐扩展区.Height - 50 + 50 - 20;
                工具栏.Top = 动作层.Height + 2;
                音乐扩展区.Top = 动作层.Height + 工具栏.Height;
            }
        }

        #endregion

        #region 场景切换时，效果设置

        private void 非音频效果选择_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 高音效果选择_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 速度_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 低频效果选择1_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 低频效果选择2_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 低频效果选择3_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 低频效果选择4_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }

        private void 低频效果选择5_SelectedIndexChanged(object sender, EventArgs e)
        {
            效果保存到场景(选中场景);
        }
        #endregion

#region 场景画面，RDM画面初始

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        #endregion

#region  滑步生成画面--每一块生成的画面

        private void 演示512()
        {
            DMX512 = new byte[fsize];
            byte[] waikongxiaoguo = new byte[16];
            int n = 0;
            ByteCopy(waikongxiaoguo, 0, 素材文件, 176 + 0, 16);
            if (已选灯具列表.SelectedItems.Count > 0 && ListStep.SelectedItems.Count > 0)
            {
                //调光页面
                double[] tiaoguang = new double[素材文件[32]];
                // kong is the index of the last channel name. A material channel whose code equals
                // it is read as the dimmer channel that scales the colour values below.
                int kong = lTrackBar1.通道名.Length - 1;                
                for (int i = 0; i < 素材文件[32]; i++)
                {
                    tiaoguang[i] = 1.0;
                }
                for (int j = 0; j < 素材文件[33]; j++)
                {
                    int buwei = 0;
                    buwei = ByteCopy(buwei, 素材文件, 48 + j * 2, 2);
                    for (int k = 0; k < 配置[3]; k++)
                    {
                        int configweizhi = 0;
                        configweizhi = ByteCopy(configweizhi, 配置, 64 * (k + 1) + 16, 2);
                        if (buwei == configweizhi)
                        {
                            for (int l = 15; l >= 0; l--)
                            {
                                if (waikongxiaoguo[l] == kong)
                                {
                                    for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                    {
                                        if (waikongxiaoguo[l] == 配置[64 * (k + 1) + 20 + m])
                                        {
                                            int 面板数据2 = 0;
                                            面板数据2 = ListStep.SelectedItems[0].Index * 16;
                                            // Dimmer values are scaled to 0.0–1.0 (255 gives 1.0)
                                            // and stored per step. The index is step×16/16, so it
                                            // is simply the selected step number.
                                            tiaoguang[面板数据2 / 16] = (double)素材文件[1024 + l + 面板数据2] / 255;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //演示
                for (int l = 0; l < 素材文件[33]; l++)
                {
                    int buwei = 0;
                    buwei = ByteCopy(buwei, 素材文件, 48 + l * 2, 2);
                    for (int k = 0; k < 配置[3]; k++)
                    {
                        int configweizhi = 0;
                        configweizhi = ByteCopy(configweizhi, 配置, 64 * (k + 1) + 16, 2);
                        if (buwei == configweizhi)
                        {

                            // The temporary channel slots are used in order up to the first zero
                            // slot. continue moves to the next slot and break ends the scan at an
                            // empty one.
                            for (int l2 = 0; l2 < 4; l2++)
                            {
                                if (临时通道数组[l2] != 0)
                                {
                                    for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                    {
                                        if (临时通道数组[l2] == 配置[64 * (k + 1) + 20 + m])
                                        {
                                            int 面板数据2 = 0;
                                            面板数据2 = ListStep.SelectedItems[0].Index * 16;
                                            DMX512[buwei + m] = 临时通道数组值[l2];
                                            // Channel codes 1–4 are multiplied by the dimmer
                                            // factor. For example, a value of 200 with dimmer 128
                                            // gives 200×0.502 ≈ 100.
                                            if (临时通道数组[l2] == 1 || 临时通道数组[l2] == 2 || 临时通道数组[l2] == 3 || 临时通道数组[l2] == 4) DMX512[buwei + m] = (byte)((double)临时通道数组值[l2] * tiaoguang[面板数据2 / 16]);
                                        }
                                    }
                                    continue;
                                }
                                break;
                            }

                            for (int l2 = 15; l2 >= 0; l2--)
                            {
                                if (waikongxiaoguo[l2] == 0) continue;
                                for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                {
                                    if (waikongxiaoguo[l2] == 配置[64 * (k + 1) + 20 + m])
                                    {
                                        int 面板数据2 = 0;
                                        面板数据2 = ListStep.SelectedItems[0].Index * 16;
                                        // Material lists 1 and 3 store data per fixture row (l×16)
                                        // and per step×64. The other lists store a single row per
                                        // step, so only the step offset applies.
                                        if (选中素材列表 == 1 || 选中素材列表 == 3)
                                        {
                                            n = l2 + 面板数据2 * 64 + l * 16;
                                        }
                                        else
                                        {
                                            n = l2 + 面板数据2;
                                        }
                                        DMX512[buwei + m] = 素材文件[1024 + n];
                                        if (waikongxiaoguo[l2] == 1 || waikongxiaoguo[l2] == 2 || waikongxiaoguo[l2] == 3 || waikongxiaoguo[l2] == 4) DMX512[buwei + m] = (byte)((double)素材文件[1024 + n] * tiaoguang[面板数据2 / 16]);
                                    }
                                }

                            }
                        }
                    }
                }

            }
        }
        private void SendDate_Tick(object sender, EventArgs e)
        {
            byte[] buf = new byte[fsize + 3];
            buf[0] = 0xf8;
            buf[1] = 0x00;
            ByteCopy(buf, 2, DMX512, 0, fsize);
            int sum = 0;
            for (int i = 0; i < fsize; i++)
            {
                sum = sum + buf[i + 2];
            }
            buf[fsize + 2] = (byte)(sum & 0xff);
            // Frame layout: 0xF8, 0x00, then fsize bytes of DMX512, then one checksum byte, which
            // is the low 8 bits of the sum of the data bytes only. The two header bytes are not
            // summed.
            port.StartSending(buf, 0, fsize + 3);
        }
        #endregion

        #region 串口设置

        private void comboBox1_Click(object sender, EventArgs e)
        {
            comboBox1.Items.Clear();
            comboBox1.Items.AddRange(SerialPort.GetPortNames());
        }

        #endregion
        #region 串口发送数据
        private void Senddata_Click(object sender, EventArgs e)
        {
            if (label27.Text.Length > 3)
            {
                SendDate.Enabled = false;
                保存文件();
                byte[] SendBuf = new byte[(1024 * 4) + 4];
                SendBuf[0] = 0xe6;
                byte[] tm = new byte[1024 * 4];
                double sumpacket = 0;
                sumpacket = 总工程.Length / (1024 * 4.0);
                sumpacket = System.Math.Ceiling(sumpacket);
                // The whole form is disabled during the upload and re-enabled on both the success
                // and failure paths. The live-preview timer SendDate is stopped so its frames do
                // not interleave with upload packets on the port.
                this.Enabled = false;
                panel3.Visible = true;
                this.进度条.Value = 0;
                进度条.Maximum = (int)sumpacket;
                timer1.Enabled = true;
                // The project buffer is padded with zeros to a whole number of 4096-byte packets,
                // so the last packet's copy never reads past the end. For example, 10000 bytes
                // becomes ceil(2.44) = 3 packets, or 12288 bytes.
                Array.Resize(ref 总工程, (int)sumpacket * 4096);
                for (int i = 0; i < sumpacket; i++)
                {
                    // Each upload packet is 4096 + 4 bytes: 0xE6, a 2-byte packet index, 4096
                    // bytes of project data, and a checksum. The checksum is the low byte of the
                    // sum of the index and data bytes (offsets 1 to 4098), so the 0xE6 lead byte
                    // is not summed.
                    ByteCopy(SendBuf, 1, i, 2);
                    ByteCopy(SendBuf, 3, 总工程, i * (1024 * 4), (1024 * 4));
                    int sum = 0;
                    for (int j = 0; j < ((1024 * 4) + 2); j++)
                    {
                        sum = sum + SendBuf[j + 1];
                    }
                    SendBuf[(1024 * 4) + 3] = (byte)(sum & 0xff);
                    // Each packet is tried up to three times. A nonzero first reply byte counts as
                    // accepted and moves the progress bar. If all three tries leave it at zero,
                    // the upload stops and reports failure.
                    for (int j = 0; j < 3; j++)
                    {
                        串口发送(SendBuf);
                        串口校验();

                        if (received_buf[0] > 0)
                        {
                            this.进度条.Value = this.进度条.Value + 1;
                            break;
                        }

                    }
                    if (received_buf[0] == 0)
                    {
                        MessageBox.Show("发送失败");
                        break;
                    }
                }
                // This depends on received_buf[0] still holding the last packet's reply, so
                // success is shown only when the final packet was accepted.
                if (received_buf[0] != 0) MessageBox.Show("发送成功");
                panel3.Visible = false;
                timer1.Enabled = false;
                this.SendDate.Enabled = true;
                this.Enabled = true;
            }
        }
        #endregion

        #region  退出提示(是否保存工程)
        private void 视觉编辑主界面_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (工程修改保存)
            {
                DialogResult result = MessageBox.Show("工程修改尚未保存,是否保存后退出？", "退出确认", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Cancel)
                {
                    // Cancel keeps the form open. Yes saves first. No closes without saving.
                    e.Cancel = true;
                    return;
                }
                if (result == DialogResult.Yes)
                {
                    SaveProject_Click(sender, e);
                }
                if (result == DialogResult.No)
                {
                }
            }
            // Port and resource cleanup runs on every close path that is not cancelled.
            port.Close();
            DisposeAll();
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            if (pipeClient != null)
            {
                pipeClient.Dispose();
                pipeClient = null;
            }
        }
        #endregion

        #region 复制控件
        private Label 复制控件(Control ctr)
        {
            Label tm = new Label();
            tm.BackColor = ctr.BackColor;
            tm.Text = ctr.Text;
            // Block positions are stored unzoomed: the offset past the left header (动作预览.Width) is
            // divided by 放大倍率, and the same is done for the width.
            tm.Left = (ctr.Left - 动作预览.Width) / 放大倍率 + 动作预览.Width;
            tm.Top = ctr.Top;
            tm.Width = ctr.Width / 放大倍率;
            string lx;            
            // The block colour selects the material file extension, and SOS is the fallback for
            // any other colour. The byte at offset 37 of that file is kept in Tag; a missing or
            // shorter file leaves Tag unset, and no empty file is created for it.
            if (tm.BackColor == 动作颜色)
            {
                lx = ".SOM";
            }
            else if (tm.BackColor == 录制颜色)
            {
                lx = ".SOR";
            }
            else if (tm.BackColor == 效果颜色)
            {
                lx = ".SOE";
            }
            else
            {
                lx = ".SOS";
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + tm.Text + lx;
            string path = dialog.FileName;
            if (!File.Exists(path) || new FileInfo(path).Length < 38) return tm;
            {
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    byte[] pcBuf = new byte[fs.Length];
                    int readCount = fs.Read(pcBuf, 0, (int)fs.Length);
                    fs.Close();
                    tm.Tag = pcBuf[37];
                }
            }
            return tm;
        }
        #endregion
        #region 生成滑步预览   
        private void 生成滑步预览(Label block)
        {
            byte[] fen = new byte[fsize];
            int count = 0;
            try
            {
                if (block.Text != "")
                {
                    int cols;
                    string lx = ".SOS";
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + lx;
                    byte[] pcBuf = new byte[1];
                    byte[] pcBuf2 = new byte[16];
                    byte[] pcBuf3 = new byte[128];
                    int 演示步数;
                    string path = dialog.FileName;
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            pcBuf = new byte[fs.Length];
                            int readCount = fs.Read(pcBuf, 0, (int)fs.Length);
                            fs.Close();
                        }
                    }
                    cols = pcBuf[32];
                    演示步数 = pcBuf[34];
                    ByteCopy(pcBuf2, 0, pcBuf, 176, 16);
                    ByteCopy(pcBuf3, 0, pcBuf, 48, 128);
                    int c = block.Top / 效果刻度.Height - 0 + 1;
                    // Each 4-pixel column repeats pcBuf[37] frames. For example, a width of 40
                    // with a value of 3 gives ceil(10×3) = 30 frames.
                    int hualenger = (int)Math.Ceiling(block.Width / 4.0 * pcBuf[37]);
                    count = count + hualenger;
                    Array.Resize(ref fen, count * fsize);
                    for (int j = 0; j < pcBuf[33]; j++)//每个步数
                    {
                        int woshou = 0;
                        woshou = ByteCopy(woshou, pcBuf3, j * 2, 2);
                        for (int l = 0; l < 配置[3]; l++)
                        {
                            int peizhi = 0;
                            peizhi = ByteCopy(peizhi, 配置, 64 * (l + 1) + 16, 2);
                            if (woshou == peizhi)
                            {
                                for (int s = 0; s < 16; s++)
                                {
                                    // Channel slots are used up to the first zero code.
                                    if (pcBuf2[s] == 0) break;
                                    for (int m = 0; m < 配置[64 * (l + 1) + 18]; m++)
                                    {
                                        if (pcBuf2[s] == 配置[64 * (l + 1) + 20 + m])
                                        {
                                            for (int k = 0; k < block.Width / 4; k++)
                                            {
                                                int c1 = k % pcBuf[32];
                                                int qidian = (block.Left - 效果预览.Width) / 4;
                                                for (int fensize = 0; fensize < pcBuf[37]; fensize++)
                                                {
                                                    fen[(count - hualenger) * fsize + k * fsize * pcBuf[37] + fensize * fsize + woshou + m] = pcBuf[1024 + s + c1 * 1024 + j * 16];
                                                }
                                            }
                                        }
                                    }
                                }
                                // Only the first config fixture whose start address matches is
                                // filled for each step.
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
            Array.Resize(ref 滑步演示文件, fen.Length);
            ByteCopy(滑步演示文件, 0, fen, 0, fen.Length);
        }

        private void 效果单独预览()
        {
            double bpm = 0;
            if (BPM.SelectedIndex == 0) bpm = 60;
            if (BPM.SelectedIndex == 1) bpm = 120;
            if (BPM.SelectedIndex == 2) bpm = 150;
            if (BPM.SelectedIndex == 3) bpm = 600;

            // The tick count per step is 600/bpm in integer division. For example, 60 gives 10,
            // 120 gives 5, 150 gives 4, and 600 gives 1.
            int step = (int)(600 / bpm);
            播放计数 = step;
            播放步数 = (播放起始线2.Left - 75) / 4 / 放大倍率;
            动作层.Enabled = false;
            动作预览.Enabled = false;
            效果预览.Text = "停止";
            效果预览.BackColor = Color.DarkRed;
            // Snaps the effect cursor to the start of the zoomed 4-pixel step under the start
            // line. 75 is the timeline's left header width.
            效果线1.Left = ((播放起始线2.Left - 75) / (4 * 放大倍率)) * (4 * 放大倍率) + 75;
            效果线1.Visible = true;
            工具栏.Enabled = false;
            byte[] 滑步演示文件2 = new byte[fsize];
            int name = 0;
            List<Control> tempctr = new List<Control>();
            滑步块 = new List<Control>();
            滑步颜色块 = new List<Control>();

            foreach (Control ctr in 效果层背景.Controls)
            {
                if (ctr is Label)
                {
                    Label temp = 复制控件(ctr);
                    tempctr.Add(temp);
                    if (temp.BackColor == 滑步颜色)
                    {
                        string lx = ".SOS";
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + ctr.Text + lx;
                        byte[] pcBuffer = new byte[1];
                        string path = dialog.FileName;
                        // A slide block whose material is missing or shorter than 48 bytes takes no
                        // part in slide counting, and no empty file is created for it.
                        if (!File.Exists(path) || new FileInfo(path).Length < 48) continue;
                        {
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                pcBuffer = new byte[fs.Length];
                                int readCount = fs.Read(pcBuffer, 0, (int)fs.Length);
                                fs.Close();
                            }
                        }
                        // Only slide blocks whose material byte 47 is zero take part in slide
                        // counting.
                        if (pcBuffer[47] == 0)
                        {
                            滑步块.Add(temp);
                            滑步颜色块.Add(ctr);
                        }
                    }
                }
            }

            // The stable sorts order 滑步颜色块 left to right, with bottom to top inside the same
            // column.
            滑步块 = 滑步块.OrderByDescending(o => o.Left).ToList(); //先把列表按从右往左排序
            滑步颜色块 = 滑步颜色块.OrderByDescending(o => o.Top).ToList(); //先把列表按从下往上排序
            滑步颜色块 = 滑步颜色块.OrderBy(o => o.Left).ToList(); //再将列表从左往右稳定排序
            tempctr = tempctr.OrderBy(o => o.Left).ToList();
            tempctr = tempctr.OrderBy(o => o.Top).ToList();

            foreach (Label kr in 滑步颜色块)
            {
                // Every slide block that starts before the play line advances both the slide
                // counter and the starting step, so playback resumes in the correct place.
                if (播放起始线2.Left > kr.Left + 4 * 放大倍率)
                {
                    滑步次数++;
                    播放步数++;
                }
            }
            name = int.Parse(非音频列表.Tag.ToString());
            int qidian = name;
            // The entry offsets of the scene table are 2-byte values from offset 24 KiB + 2.
            // Entries name and name+1 bound this scene's range in 4096-byte blocks.
            qidian = ByteCopy(qidian, 总工程, 1024 * 24 * 1 + 2 + name * 2, 2);
            int jieshu = 0;
            jieshu = ByteCopy(jieshu, 总工程, 1024 * 24 * 1 + 2 + (name + 1) * 2, 2);
            jieshu = jieshu - qidian;
            滑步演示文件2 = new byte[jieshu * 1024 * 4];
            byte[] pcBuf2 = new byte[fsize];
            ByteCopy(滑步演示文件2, 0, 总工程, qidian * (1024 * 4), (int)滑步演示文件2.Length);

            double sumpacket = 0;
            sumpacket = 滑步组.Length / (4096.0);
            sumpacket = Math.Ceiling(sumpacket);
            Array.Resize(ref 滑步组, (int)sumpacket * 4096);

            int strId = 0;
            strId = ByteCopy(strId, 滑步演示文件2, 36, 2);
            // The demo frames are taken from block strId (bytes 36–37 of the scene header), and
            // byte 32 gives the frame count times fsize.
            Array.Resize(ref pcBuf2, 滑步演示文件2[32] * fsize);
            ByteCopy(pcBuf2, 0, 滑步演示文件2, strId * 4096, pcBuf2.Length);
            Array.Resize(ref 演示文件, pcBuf2.Length);
            ByteCopy(演示文件, 0, pcBuf2, 0, pcBuf2.Length);

            演示.Interval = 100;
            if (演示文件.Length != 0)
            {
                演示.Enabled = true;
                效果层背景.Enabled = false;
            }
        }
        #endregion  
        #region 播放
        private void 效果预览_Click(object sender, EventArgs e)
        {
            if (非音频列表.Items.Count > 0)
            {
                // The handler is detached so that auto-selecting the first item does not fire the
                // list's selection logic.
                非音频列表.SelectedIndexChanged -= 非音频列表_SelectedIndexChanged;
                if (非音频列表.SelectedItems.Count == 0) 非音频列表.Items[0].Selected = true;
                非音频列表.SelectedIndexChanged += 非音频列表_SelectedIndexChanged;
                进入滑步 = 0;
                播放计数 = 0;
                步数计数 = 0;
                播放步数 = 0;
                滑步次数 = 0;
                if (效果预览.Checked)
                {
                    if (同步预览.Checked)
                    {
                        加载同步预览();
                    }
                    else
                    {
                        保存块到工程();
                        保存滑步组();
                        效果单独预览();
                    }
                    if (歌名.Tag != null && 音乐扩展区.Visible)
                    {
                        // Music playback starts only when the song name and the selected item's
                        // second column (its song) agree over the shorter length, as 加载音乐 matched them.
                        string itemPrefix = 非音频列表.Items[非音频列表.SelectedItems[0].Index].SubItems[1].Text;
                        itemPrefix = itemPrefix.Substring(0, Math.Min(itemPrefix.Length, 歌名.Text.Length));
                        string songPrefix = 歌名.Text.Substring(0, itemPrefix.Length);

                        if (songPrefix == itemPrefix)
                        {
                            // Playback position is a 0–1 fraction: the music start line's
                            // scroll-corrected x, minus the header, divided by the waveform width.
                            Music.Schedule = ((double)(音乐起始线1.Left - 音乐区.AutoScrollPosition.X - 75) / (double)(waveDisplay.Width));
                            Music.MusicPlay(false);
                        }
                    }
                }
                else
                {
                    Music.Stop();
                    Music.Schedule = 0;
                    foreach (Label label in 滑步颜色块)
                    {
                        label.BackColor = 滑步颜色;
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
                    动作预览.Enabled = true;
                    工具栏.Enabled = true;
                    效果刻度.Enabled = true;
                    动作刻度.Enabled = true;
                    fugai = new byte[fsize];
                }
            }
        }
        #endregion

        #region 生成渐变文件

        private void 生成渐变文件(String FileName, int leixin)
        {
            byte[] 临时总工程2 = new byte[1];
            byte[] 总工程数组 = new byte[1];
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = FileName;
            String xx = dialog.FileName;
            {
                using (FileStream fs = new FileStream(xx, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    临时总工程2 = new byte[fs.Length];
                    int n = fs.Read(临时总工程2, 0, (int)fs.Length);
                    fs.Close();
                }
            }
            if (leixin == 0)
            {
                临时步数 = new byte[1000 * 6 * 1024];
                // Mode 0 produces chase frames: for every step, the rows are stretched into bytes
                // [36] sub-steps of 16 channels each, and then written into 1024-byte frames with
                // a per-step phase offset.
                ByteCopy(临时步数, 0, 临时总工程2, 1 * 1024, 1024 * 临时总工程2[32]);
                int h = 临时总工程2[33];//步数
                int d = 临时总工程2[32];//行数
                int jss = 临时总工程2[36];//滑步数
                int scj = 临时总工程2[37];//跳次数             
                int yss = int.Parse(渐变偏移.Text);
                渐变演示 = new byte[h * scj * 1024];
                byte[] tempc = new byte[临时步数.Length];
                ByteCopy(tempc, 0, 临时步数, 0, 临时步数.Length);

                for (int k = 0; k < h; k++)//步数
                {
                    byte[] bnj = new byte[2 * jss * 16];
                    for (int l = 0; l < 临时总工程2[32]; l++)//行数处理
                    {
                        ByteCopy(tempc, l * 16, 临时总工程2, 1024 + k * 16 + l * 1024, 16);
                    }
                    for (int l = 0; l < 临时总工程2[32]; l++)//遍历本步数处理
                    {
                        byte[] bnj4 = new byte[16];
                        byte[] bnj5 = new byte[16];

                        int[] gmtz = new int[16];
                        ByteCopy(bnj4, 0, tempc, l * 16, 16);
                        // The last row blends back to row 0, so the fade wraps around.
                        if (l == ListStep.Items.Count - 1)
                        {
                            ByteCopy(bnj5, 0, tempc, 0, 16);
                        }
                        else
                        {
                            ByteCopy(bnj5, 0, tempc, (l + 1) * 16, 16);
                        }
                        double[] xhl = new double[16];
                        for (int j = 0; j < 16; j++)
                        {
                            // The per-sub-step increment is the row difference divided by byte
                            // [36]. For example, going from 0 to 200 over 10 sub-steps gives +20
                            // per sub-step.
                            xhl[j] = (double)(bnj5[j] - bnj4[j]) / (double)临时总工程2[36];
                            if (xhl[j] < 0)
                                gmtz[j] = -1;
                            else
                                gmtz[j] = 1;
                        }
                        for (int m = 0; m < 临时总工程2[36]; m++)
                        {
                            byte[] bnj7 = new byte[16];
                            for (int n = 0; n < 16; n++)
                            {

                                // On gamma-corrected channels (code 23), the linear ramp p is
                                // squared and normalised by the total change, which gives a
                                // quadratic curve. For example, at 0→200 over 10 sub-steps with
                                // m=5, p=100 becomes 10000/200 = 50.
                                if (伽马校准.Checked && 临时总工程2[176 + n] == 23)
                                {
                                    double p = 0;
                                    if (gmtz[n] > 0)
                                        p = xhl[n] * m;
                                    else
                                        p = xhl[n] * (临时总工程2[36] - m);
                                    if (p != 0)
                                        p = Math.Pow(p, 2) / Math.Abs((double)xhl[n] * (double)临时总工程2[36]);
                                    if (gmtz[n] > 0)
                                        bnj7[n] = (byte)(p + bnj4[n]);
                                    else
                                        bnj7[n] = (byte)(p + bnj5[n]);
                                }
                                else
                                    bnj7[n] = (byte)((double)xhl[n] * m + bnj4[n]);
                            }
                            ByteCopy(bnj, l * 临时总工程2[36] * 16 + m * 16, bnj7, 0, 16);
                        }
                    }

                    int sjpd = 0;
                    // At most 2×[36] sub-frames are copied for each step, which is the size of
                    // bnj, and never more than h×scj frames in total.
                    if (h * scj > 2 * jss)
                        sjpd = 2 * jss;
                    else
                        sjpd = h * scj;
                    for (int i = 0; i < sjpd; i++)
                    {
                        int n = i + k * scj;
                        // The frame index wraps modulo h×scj, so each step's start is shifted by
                        // k×scj and the later frames fall back to the beginning.
                        n %= h * scj;
                        ByteCopy(渐变演示, k * 16 + n * 1024, bnj, i * 16, 16);
                    }
                    // For channel codes 13 and 14 in the first two slots, the last sub-step value
                    // of those bytes is held across every frame.
                    if (临时总工程2[176] == 13 && 临时总工程2[177] == 14)
                    {
                        for (int i = 0; i < h * scj; i++)
                        {
                            int n = i + k * scj;
                            n %= h * scj;
                            ByteCopy(渐变演示, k * 16 + n * 1024, bnj, 临时总工程2[36] * 2 * 16 - 16, 2);
                        }
                    }
                    if ((临时总工程2[176] == 13 && 临时总工程2[177] != 14) || (临时总工程2[176] == 14 && 临时总工程2[177] != 13))
                    {
                        for (int i = 0; i < h * scj; i++)
                        {
                            int n = i + k * scj;
                            n %= h * scj;
                            ByteCopy(渐变演示, k * 16 + n * 1024, bnj, 临时总工程2[36] * 2 * 16 - 16, 1);
                        }
                    }
                }
                tempc = null;
            }
            else if (leixin == 1)
            {
                // Mode 1 produces a single-step fade. Each row has [37] hold frames of the row,
                // then [36] frames ramping linearly to the next row, in 16-byte frames.
                总工程数组 = new byte[临时总工程2[32] * 16];
                ByteCopy(总工程数组, 0, 临时总工程2, 1024, 临时总工程2[32] * 16);
                渐变演示 = new byte[(临时总工程2[36] + 临时总工程2[37]) * 临时总工程2[32] * 16];
                for (int i = 0; i < 临时总工程2[32]; i++)//行数处理
                {
                    byte[] bnj5 = new byte[16];
                    byte[] bnj4 = new byte[16];
                    ByteCopy(bnj4, 0, 总工程数组, i * 16, 16);
                    if (i == 临时总工程2[32] - 1)
                    {
                        ByteCopy(bnj5, 0, 总工程数组, 0, 16);
                    }
                    else
                    {
                        ByteCopy(bnj5, 0, 总工程数组, (i + 1) * 16, 16);
                    }
                    double[] xhl = new double[16];
                    for (int j = 0; j < 16; j++)
                    {
                        xhl[j] = (double)(bnj5[j] - bnj4[j]) / (double)临时总工程2[36];
                    }
                    for (int j = 0; j < 临时总工程2[37]; j++)
                    {
                        ByteCopy(渐变演示, i * (临时总工程2[36] + 临时总工程2[37]) * 16 + j * 16, 总工程数组, i * 16, 16);
                    }
                    for (int j = 0; j < 临时总工程2[36]; j++)
                    {
                        byte[] bnj6 = new byte[16];
                        for (int n = 0; n < 16; n++)
                        {
                            bnj6[n] = (byte)((double)xhl[n] * j + bnj4[n]);
                        }
                        ByteCopy(渐变演示, i * (临时总工程2[36] + 临时总工程2[37]) * 16 + (临时总工程2[37]) * 16 + j * 16, bnj6, 0, 16);
                    }
                }
            }
            else
            {
                // The other modes do the same hold-then-ramp as mode 1, but for every step k,
                // using 1024-byte frames with the step at offset k×16.
                总工程数组 = new byte[临时总工程2[32] * 1024];
                ByteCopy(总工程数组, 0, 临时总工程2, 1024, 临时总工程2[32] * 1024);
                渐变演示 = new byte[(临时总工程2[36] + 临时总工程2[37]) * 临时总工程2[32] * 1024];
                for (int k = 0; k < 临时总工程2[33]; k++)//步数
                {
                    for (int i = 0; i < 临时总工程2[32]; i++)//行数处理
                    {
                        byte[] bnj5 = new byte[16];
                        byte[] bnj4 = new byte[16];
                        ByteCopy(bnj4, 0, 总工程数组, i * 1024 + k * 16, 16);
                        if (i == 临时总工程2[32] - 1)
                        {
                            ByteCopy(bnj5, 0, 总工程数组, k * 16, 16);
                        }
                        else
                        {
                            ByteCopy(bnj5, 0, 总工程数组, (i + 1) * 1024 + k * 16, 16);
                        }
                        double[] xhl = new double[16];
                        for (int j = 0; j < 16; j++)//状态梯度除跳数
                        {
                            xhl[j] = (double)(bnj5[j] - bnj4[j]) / (double)临时总工程2[36];
                        }
                        for (int j = 0; j < 临时总工程2[37]; j++)
                        {
                            ByteCopy(渐变演示, i * (临时总工程2[36] + 临时总工程2[37]) * 1024 + j * 1024 + k * 16, 总工程数组, i * 1024 + k * 16, 16);
                        }
                        for (int j = 0; j < 临时总工程2[36]; j++)//滑步跳数处理
                        {
                            byte[] bnj6 = new byte[16];
                            for (int n = 0; n < 16; n++)
                            {
                                bnj6[n] = (byte)((double)xhl[n] * j + bnj4[n]);
                            }
                            ByteCopy(渐变演示, i * (临时总工程2[36] + 临时总工程2[37]) * 1024 + (临时总工程2[37]) * 1024 + j * 1024 + k * 16, bnj6, 0, 16);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
