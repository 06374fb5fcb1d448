/*
 * Handles the editor's preview and output side. Switching tabs stops every preview and turns the
 * live DMX timer on or off, scene effect boxes write back into the selected scene, and
 * SendDate_Tick sends the DMX512 buffer over the serial port. 演示512 builds one frame from the
 * selected material step and the fixture table 配置, while 效果单独预览, 复制控件 and 生成滑步预览 turn timeline
 * blocks and scene data in 总工程 into demo buffers and enable the 演示 timer. Senddata_Click uploads
 * the whole project in checksummed 4096-byte packets, and 生成渐变文件 expands a material file into
 * interpolated frames in 渐变演示. Materials are read with one layout: byte 32 is a row count, 2-byte
 * addresses start at 48, channel-type codes at 176, and step data at 1024.
 */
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

        /// <summary>
        /// Runs on every tab switch. It reloads the effect boxes and the selected scene's effects
        /// first, then applies per-tab actions, and finally stops both previews so that no demo
        /// timer keeps running under a page that no longer shows it.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            加载效果到选择框();
            场景读取效果(选中场景);
            // The live DMX stream from SendDate_Tick runs on every tab except these two, so their
            // own serial traffic is not mixed with DMX frames.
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
                // Opening the RDM page sends one query, using the page index plus one as its
                // parameter.
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, (byte)(RDM页.SelectedIndex + 1), "00");
                // The reply is read after a fixed 50 ms wait, with no further check for
                // completion, so a slower device reads as not supporting RDM and the text is
                // cleared.
                System.Threading.Thread.Sleep(50);
                if (received_buf[0] == 0x0d)
                    textBox4.Text = "当前设备支持RDM功能";
                else
                    textBox4.Text = "";
            }
            //初始/清除
            button42.Visible = false;
            // This reset matches the stop branch of 效果预览_Click, except that it does not re-enable
            // 动作预览 or the two scale bars.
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

            // The override buffer is replaced with fsize zero bytes, which drops any channel
            // values held over from the previous page.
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

        /// <summary>
        /// Each effect selector, whether non-audio, treble, speed or the five bass selectors,
        /// writes the whole effect set back into the selected scene as soon as it changes.
        /// </summary>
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

        /// <summary>
        /// Builds one DMX frame in DMX512 from the selected step of 素材文件. Only the selected fixture
        /// and step count, and the frame stays all zero when either list has no selection. A dimmer
        /// factor is worked out first, then the temporary channels, and then the material channels
        /// are written at each fixture's address.
        /// </summary>
        private void 演示512()
        {
            DMX512 = new byte[fsize];
            byte[] waikongxiaoguo = new byte[16];
            int n = 0;
            // Sixteen channel-type codes, one per material column, are read from offset 176.
            ByteCopy(waikongxiaoguo, 0, 素材文件, 176 + 0, 16);
            if (已选灯具列表.SelectedItems.Count > 0 && ListStep.SelectedItems.Count > 0)
            {
                //调光页面
                double[] tiaoguang = new double[素材文件[32]];
                // kong is the last index of the trackbar's channel-name list. Material columns
                // whose type code equals it act as the dimmer source below.
                int kong = lTrackBar1.通道名.Length - 1;                
                // Each factor defaults to 1.0, which leaves values unscaled when no dimmer column
                // matches.
                for (int i = 0; i < 素材文件[32]; i++)
                {
                    tiaoguang[i] = 1.0;
                }
                for (int j = 0; j < 素材文件[33]; j++)
                {
                    int buwei = 0;
                    // Each fixture entry is a 2-byte start address at 48 + j×2, and it is compared
                    // with each config record's address.
                    buwei = ByteCopy(buwei, 素材文件, 48 + j * 2, 2);
                    for (int k = 0; k < 配置[3]; k++)
                    {
                        int configweizhi = 0;
                        // Config record k sits at 64×(k+1). Its address is at +16, its channel
                        // count at +18, and its channel-type codes start at +20, so position m in
                        // that list is the DMX offset from the address.
                        configweizhi = ByteCopy(configweizhi, 配置, 64 * (k + 1) + 16, 2);
                        if (buwei == configweizhi)
                        {
                            for (int 通道 = 15; 通道 >= 0; 通道--)
                            {
                                // Only the selected step's factor is ever set. Columns are scanned
                                // from 15 down to 0, so when several columns match, the lowest one
                                // is written last and wins.
                                if (waikongxiaoguo[通道] == kong)
                                {
                                    for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                    {
                                        if (waikongxiaoguo[通道] == 配置[64 * (k + 1) + 20 + m])
                                        {
                                            int 步偏移 = 0;
                                            步偏移 = ListStep.SelectedItems[0].Index * 16;
                                            // The step's byte is scaled to 0–1. For example, 128
                                            // gives 128/255 ≈ 0.502, which roughly halves the
                                            // intensity-type values below.
                                            tiaoguang[步偏移 / 16] = (double)素材文件[1024 + 通道 + 步偏移] / 255;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //演示
                for (int 灯号 = 0; 灯号 < 素材文件[33]; 灯号++)
                {
                    int buwei = 0;
                    buwei = ByteCopy(buwei, 素材文件, 48 + 灯号 * 2, 2);
                    for (int k = 0; k < 配置[3]; k++)
                    {
                        int configweizhi = 0;
                        configweizhi = ByteCopy(configweizhi, 配置, 64 * (k + 1) + 16, 2);
                        if (buwei == configweizhi)
                        {

                            // The four temporary channels are written first. The list ends at the
                            // first zero type code, so a zero in slot 1 leaves slots 2 and 3
                            // unread even when they are set.
                            for (int 通道 = 0; 通道 < 4; 通道++)
                            {
                                if (临时通道数组[通道] != 0)
                                {
                                    for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                    {
                                        if (临时通道数组[通道] == 配置[64 * (k + 1) + 20 + m])
                                        {
                                            int 步偏移 = 0;
                                            步偏移 = ListStep.SelectedItems[0].Index * 16;
                                            DMX512[buwei + m] = 临时通道数组值[通道];
                                            // Type codes 1 to 4 are scaled by the dimmer factor.
                                            // For example, a value of 200 with a factor of 0.5 is
                                            // stored as 100.
                                            if (临时通道数组[通道] == 1 || 临时通道数组[通道] == 2 || 临时通道数组[通道] == 3 || 临时通道数组[通道] == 4) DMX512[buwei + m] = (byte)((double)临时通道数组值[通道] * tiaoguang[步偏移 / 16]);
                                        }
                                    }
                                    continue;
                                }
                                break;
                            }

                            // Material channels are written after the temporary ones, so where
                            // both map to the same fixture channel, the material value replaces
                            // the temporary one.
                            for (int 通道 = 15; 通道 >= 0; 通道--)
                            {
                                if (waikongxiaoguo[通道] == 0) continue;
                                for (int m = 0; m < 配置[64 * (k + 1) + 18]; m++)
                                {
                                    if (waikongxiaoguo[通道] == 配置[64 * (k + 1) + 20 + m])
                                    {
                                        int 步偏移 = 0;
                                        步偏移 = ListStep.SelectedItems[0].Index * 16;
                                        // Material lists 1 and 3 store data per fixture row (灯号×16)
                                        // and per step×64. The other lists store a single row per
                                        // step, so only the step offset applies.
                                        if (选中素材列表 == 1 || 选中素材列表 == 3)
                                        {
                                            // Here 步偏移 is already index×16. For example, at step
                                            // 2, fixture 3 and channel 5, n = 5 + 2048 + 48 =
                                            // 2101, which is read at 3125. The other lists give n
                                            // = 5 + 32 = 37, read at 1061.
                                            n = 通道 + 步偏移 * 64 + 灯号 * 16;
                                        }
                                        else
                                        {
                                            n = 通道 + 步偏移;
                                        }
                                        DMX512[buwei + m] = 素材文件[1024 + n];
                                        if (waikongxiaoguo[通道] == 1 || waikongxiaoguo[通道] == 2 || waikongxiaoguo[通道] == 3 || waikongxiaoguo[通道] == 4) DMX512[buwei + m] = (byte)((double)素材文件[1024 + n] * tiaoguang[步偏移 / 16]);
                                    }
                                }

                            }
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Each tick sends the current DMX512 buffer as fsize+3 bytes: 0xF8, 0x00, the channel
        /// bytes, and a 1-byte checksum.
        /// </summary>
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
            // The checksum is the low byte of the sum of the channel bytes alone, leaving out the
            // two header bytes. For example, a sum of 300 gives 0x2C.
            buf[fsize + 2] = (byte)(sum & 0xff);
            port.StartSending(buf, 0, fsize + 3);
        }
        #endregion

        #region 串口设置

        /// <summary>
        /// The port list is rebuilt on every click, so adapters plugged in after startup appear
        /// without a restart.
        /// </summary>
        private void comboBox1_Click(object sender, EventArgs e)
        {
            comboBox1.Items.Clear();
            comboBox1.Items.AddRange(SerialPort.GetPortNames());
        }

        #endregion
        #region 串口发送数据
        /// <summary>
        /// Uploads 总工程 to the device as numbered 4096-byte packets and waits for an acknowledgement
        /// after each one. It runs only when label27 holds more than three characters. The form is
        /// disabled and the live DMX timer is stopped for the whole transfer, so no other frames
        /// mix with the packets.
        /// </summary>
        private void Senddata_Click(object sender, EventArgs e)
        {
            if (label27.Text.Length > 3)
            {
                SendDate.Enabled = false;
                // The project is saved before packing, so the bytes sent in 总工程 match the saved
                // file.
                保存文件();
                byte[] SendBuf = new byte[(1024 * 4) + 4];
                SendBuf[0] = 0xe6;
                byte[] packetData = new byte[1024 * 4];
                double packetCount = 0;
                packetCount = 总工程.Length / (1024 * 4.0);
                // The packet count is rounded up. For example, 10000 bytes / 4096 = 2.44, which
                // gives 3 packets.
                packetCount = System.Math.Ceiling(packetCount);
                this.Enabled = false;
                panel3.Visible = true;
                this.进度条.Value = 0;
                进度条.Maximum = (int)packetCount;
                timer1.Enabled = true;
                // Array.Resize fills the new tail with zeros, so the last packet is complete. In
                // the 10000-byte case, 总工程 grows to 12288 bytes and keeps that length after the
                // upload.
                Array.Resize(ref 总工程, (int)packetCount * 4096);
                for (int i = 0; i < packetCount; i++)
                {
                    // Packet layout: byte 0 is 0xE6, bytes 1–2 hold the packet index, bytes 3–4098
                    // hold the data, and byte 4099 is the checksum.
                    ByteCopy(SendBuf, 1, i, 2);
                    ByteCopy(SendBuf, 3, 总工程, i * (1024 * 4), (1024 * 4));
                    int sum = 0;
                    // The checksum adds bytes 1 to 4098, which covers the index and the data but
                    // not the 0xE6 header, and keeps the low byte.
                    for (int j = 0; j < ((1024 * 4) + 2); j++)
                    {
                        sum = sum + SendBuf[j + 1];
                    }
                    SendBuf[(1024 * 4) + 3] = (byte)(sum & 0xff);
                    // Each packet is tried up to three times. A non-zero first byte in
                    // received_buf after 串口校验 counts as an acknowledgement and moves the progress
                    // bar one step.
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
                    // When all three tries fail, the upload stops at this packet, and the packets
                    // already sent are not sent again.
                    if (received_buf[0] == 0)
                    {
                        MessageBox.Show("发送失败");
                        break;
                    }
                }
                // Success is judged only by the last reply byte, and the form is re-enabled on
                // both the success and failure paths.
                if (received_buf[0] != 0) MessageBox.Show("发送成功");
                panel3.Visible = false;
                timer1.Enabled = false;
                this.SendDate.Enabled = true;
                this.Enabled = true;
            }
        }
        #endregion

        #region  退出提示(是否保存工程)
        /// <summary>
        /// When 工程修改保存 is set, the user is asked whether to save. Yes saves and then closes, No
        /// closes without saving, and Cancel keeps the form open.
        /// </summary>
        private void 视觉编辑主界面_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (工程修改保存)
            {
                DialogResult result = MessageBox.Show("工程修改尚未保存,是否保存后退出？", "退出确认", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Cancel)
                {
                    // Cancel returns before the cleanup below, so the port, the pipe and the token
                    // source stay open while the form remains in use.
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
            // On every close that is not cancelled, the serial port is closed first, then the
            // shared resources are disposed, the background token is cancelled and the pipe client
            // is released.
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
        /// <summary>
        /// Makes a Label copy of a timeline block in unzoomed coordinates. The part of Left beyond
        /// the 动作预览 column and the Width are both divided by 放大倍率. Top, colour and text are kept.
        /// </summary>
        private Label 复制控件(Control block)
        {
            Label copy = new Label();
            copy.BackColor = block.BackColor;
            copy.Text = block.Text;
            // For example, Left 155 with a 75-pixel header and zoom 2 gives (155−75)/2+75 = 115,
            // and Width 40 becomes 20.
            copy.Left = (block.Left - 动作预览.Width) / 放大倍率 + 动作预览.Width;
            copy.Top = block.Top;
            copy.Width = block.Width / 放大倍率;
            string extension;            
            // The block colour selects the material file extension, and SOS is the fallback for
            // any other colour. The byte at offset 37 of that file is kept in Tag; a missing or
            // shorter file leaves Tag unset, and no empty file is created for it.
            if (copy.BackColor == 动作颜色)
            {
                extension = ".SOM";
            }
            else if (copy.BackColor == 录制颜色)
            {
                extension = ".SOR";
            }
            else if (copy.BackColor == 效果颜色)
            {
                extension = ".SOE";
            }
            else
            {
                extension = ".SOS";
            }
            OpenFileDialog dialog = new OpenFileDialog();
            // The dialog is never shown. It only holds the path to the material folder next to the
            // project file.
            dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + copy.Text + extension;
            string path = dialog.FileName;
            if (!File.Exists(path) || new FileInfo(path).Length < 38) return copy;
            {
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    byte[] material = new byte[fs.Length];
                    int readCount = fs.Read(material, 0, (int)fs.Length);
                    fs.Close();
                    copy.Tag = material[37];
                }
            }
            return copy;
        }
        #endregion
        #region 生成滑步预览   
        /// <summary>
        /// Renders a slide block's .SOS material into 滑步演示文件, with one fsize-byte frame for each
        /// repeat of each 4-pixel column of the block.
        /// </summary>
        private void 生成滑步预览(Label block)
        {
            byte[] frames = new byte[fsize];
            int count = 0;
            try
            {
                if (block.Text != "")
                {
                    int cols;
                    string extension = ".SOS";
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                    byte[] material = new byte[1];
                    byte[] channelTypes = new byte[16];
                    byte[] addresses = new byte[128];
                    int 演示步数;
                    string path = dialog.FileName;
                    {
                        // FileMode.Open throws when the file is missing. The empty catch below
                        // then leaves frames as one blank fsize frame, and that frame is still
                        // copied out.
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            material = new byte[fs.Length];
                            int readCount = fs.Read(material, 0, (int)fs.Length);
                            fs.Close();
                        }
                    }
                    cols = material[32];
                    演示步数 = material[34];
                    // Channel-type codes come from 176 and the 64 two-byte fixture addresses from
                    // 48, the same layout that 演示512 reads.
                    ByteCopy(channelTypes, 0, material, 176, 16);
                    ByteCopy(addresses, 0, material, 48, 128);
                    int row = block.Top / 效果刻度.Height - 0 + 1;
                    // Each 4-pixel column repeats material[37] frames. For example, a width of 40
                    // with a value of 3 gives ceil(10×3) = 30 frames.
                    int blockFrames = (int)Math.Ceiling(block.Width / 4.0 * material[37]);
                    count = count + blockFrames;
                    // count starts at 0, so after this step it equals blockFrames, and the write
                    // offset (count−blockFrames)×fsize below is 0.
                    Array.Resize(ref frames, count * fsize);
                    for (int j = 0; j < material[33]; j++)//每个步数
                    {
                        int address = 0;
                        address = ByteCopy(address, addresses, j * 2, 2);
                        // A fixture address is matched against each config record. The break after
                        // the first match stops the search, so only the first record with that
                        // address is used.
                        for (int record = 0; record < 配置[3]; record++)
                        {
                            int peizhi = 0;
                            peizhi = ByteCopy(peizhi, 配置, 64 * (record + 1) + 16, 2);
                            if (address == peizhi)
                            {
                                for (int slot = 0; slot < 16; slot++)
                                {
                                    // Channel slots end at the first zero type code. Codes after a
                                    // gap are ignored.
                                    if (channelTypes[slot] == 0) break;
                                    for (int m = 0; m < 配置[64 * (record + 1) + 18]; m++)
                                    {
                                        if (channelTypes[slot] == 配置[64 * (record + 1) + 20 + m])
                                        {
                                            for (int k = 0; k < block.Width / 4; k++)
                                            {
                                                // Columns cycle through the material's rows. For
                                                // example, with 3 rows, column 4 uses row 1, whose
                                                // data starts 1024 bytes after row 0, at 2048.
                                                int strip = k % material[32];
                                                int qidian = (block.Left - 效果预览.Width) / 4;
                                                for (int repeat = 0; repeat < material[37]; repeat++)
                                                {
                                                    // Column k fills material[37] consecutive frames.
                                                    // For example, with 3 repeats, column 2 writes
                                                    // frames 6, 7 and 8 at address+m, taking the byte of
                                                    // fixture j and slot `slot` from the chosen row.
                                                    frames[(count - blockFrames) * fsize + k * fsize * material[37] + repeat * fsize + address + m] = material[1024 + slot + strip * 1024 + j * 16];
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
            // This runs after any exception too, such as a zero row count at [32] in the modulo.
            // Whatever frames holds at that point becomes the demo buffer.
            Array.Resize(ref 滑步演示文件, frames.Length);
            ByteCopy(滑步演示文件, 0, frames, 0, frames.Length);
        }

        /// <summary>
        /// Starts the effect-only preview from the start line 播放起始线2. It sets the frame pacing from
        /// BPM, snaps the cursor to the grid and counts the slide blocks already passed. It then
        /// loads the selected scene's frame page from 总工程 into 演示文件 and starts the 演示 timer if
        /// there are frames.
        /// </summary>
        private void 效果单独预览()
        {
            double bpm = 0;
            if (BPM.SelectedIndex == 0) bpm = 60;
            if (BPM.SelectedIndex == 1) bpm = 120;
            if (BPM.SelectedIndex == 2) bpm = 150;
            if (BPM.SelectedIndex == 3) bpm = 600;

            // Ticks per step for the four BPM choices: 600/60 = 10, 600/120 = 5, 600/150 = 4 and
            // 600/600 = 1.
            播放计数 = (int)(600 / bpm);
            // The start step is the start line's pixel offset past the 75-pixel header, in 4-pixel
            // steps at zoom 1. For example, Left 235 at zoom 2 gives 160/4/2 = 20.
            播放步数 = (播放起始线2.Left - 75) / 4 / 放大倍率;
            动作层.Enabled = false;
            动作预览.Enabled = false;
            效果预览.Text = "停止";
            效果预览.BackColor = Color.DarkRed;
            // The cursor snaps down to the step grid. For example, Left 238 at zoom 2 gives
            // (163/8)×8+75 = 235.
            效果线1.Left = ((播放起始线2.Left - 75) / (4 * 放大倍率)) * (4 * 放大倍率) + 75;
            效果线1.Visible = true;
            工具栏.Enabled = false;
            byte[] 效果块 = new byte[fsize];
            int effectIndex = 0;
            List<Control> blockCopies = new List<Control>();
            滑步块 = new List<Control>();
            滑步颜色块 = new List<Control>();

            foreach (Control control in 效果层背景.Controls)
            {
                if (control is Label)
                {
                    Label copy = 复制控件(control);
                    blockCopies.Add(copy);
                    if (copy.BackColor == 滑步颜色)
                    {
                        string extension = ".SOS";
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + control.Text + extension;
                        byte[] material = new byte[1];
                        string path = dialog.FileName;
                        // A slide block whose material is missing or shorter than 48 bytes takes no
                        // part in slide counting, and no empty file is created for it.
                        if (!File.Exists(path) || new FileInfo(path).Length < 48) continue;
                        {
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                material = new byte[fs.Length];
                                int readCount = fs.Read(material, 0, (int)fs.Length);
                                fs.Close();
                            }
                        }
                        // Only slide materials whose byte 47 is zero are tracked as slide blocks.
                        // The others are copied but not counted.
                        if (material[47] == 0)
                        {
                            滑步块.Add(copy);
                            滑步颜色块.Add(control);
                        }
                    }
                }
            }

            滑步块 = 滑步块.OrderByDescending(o => o.Left).ToList(); //先把列表按从右往左排序
            滑步颜色块 = 滑步颜色块.OrderByDescending(o => o.Top).ToList(); //先把列表按从下往上排序
            滑步颜色块 = 滑步颜色块.OrderBy(o => o.Left).ToList(); //再将列表从左往右稳定排序
            // The second OrderBy is stable, so the final order is by Top, and blocks in the same
            // row keep their left-to-right order.
            blockCopies = blockCopies.OrderBy(o => o.Left).ToList();
            blockCopies = blockCopies.OrderBy(o => o.Top).ToList();

            // Each slide block that starts more than one zoomed step left of the start line counts
            // as already passed. It adds one to the slide count and one to the start step.
            foreach (Label slideBlock in 滑步颜色块)
            {
                if (播放起始线2.Left > slideBlock.Left + 4 * 放大倍率)
                {
                    滑步次数++;
                    播放步数++;
                }
            }
            // The non-audio list's Tag must hold the scene index as an integer text, or int.Parse
            // throws.
            effectIndex = int.Parse(非音频列表.Tag.ToString());
            int qidian = effectIndex;
            // The entry offsets of the scene table are 2-byte values from offset 24 KiB + 2.
            // Entries effectIndex and effectIndex+1 bound this scene's range in 4096-byte blocks.
            qidian = ByteCopy(qidian, 总工程, 1024 * 24 * 1 + 2 + effectIndex * 2, 2);
            int jieshu = 0;
            jieshu = ByteCopy(jieshu, 总工程, 1024 * 24 * 1 + 2 + (effectIndex + 1) * 2, 2);
            jieshu = jieshu - qidian;
            // The scene's data is copied out as a whole number of 4096-byte blocks, from block
            // qidian up to block jieshu.
            效果块 = new byte[jieshu * 1024 * 4];
            byte[] frames = new byte[fsize];
            ByteCopy(效果块, 0, 总工程, qidian * (1024 * 4), 效果块.Length);

            double pageCount = 0;
            pageCount = 滑步组.Length / (4096.0);
            pageCount = Math.Ceiling(pageCount);
            // 滑步组 is padded with zeros to a multiple of 4096 bytes, so page-based reads of it stay
            // within the array.
            Array.Resize(ref 滑步组, (int)pageCount * 4096);

            int framePage = 0;
            framePage = ByteCopy(framePage, 效果块, 36, 2);
            // The demo frames are taken from block framePage (bytes 36–37 of the scene header), and
            // byte 32 gives the frame count times fsize.
            Array.Resize(ref frames, 效果块[32] * fsize);
            ByteCopy(frames, 0, 效果块, framePage * 4096, frames.Length);
            Array.Resize(ref 演示文件, frames.Length);
            ByteCopy(演示文件, 0, frames, 0, frames.Length);

            // With 演示 at 100 ms and 播放计数 set from BPM, the pacing of the preview follows the
            // selected tempo.
            演示.Interval = 100;
            if (演示文件.Length != 0)
            {
                演示.Enabled = true;
                效果层背景.Enabled = false;
            }
        }
        #endregion  
        #region 播放
        /// <summary>
        /// Toggles the effect preview. When it is checked, it starts a synchronised or effect-only
        /// run and, if the song matches, music from the music start line. When it is unchecked, it
        /// stops the music and restores every preview control. It does nothing while the non-audio
        /// list is empty.
        /// </summary>
        private void 效果预览_Click(object sender, EventArgs e)
        {
            if (非音频列表.Items.Count > 0)
            {
                // The handler is detached while item 0 is selected by default, so that this
                // selection does not trigger the list's own change logic.
                非音频列表.SelectedIndexChanged -= 非音频列表_SelectedIndexChanged;
                if (非音频列表.SelectedItems.Count == 0) 非音频列表.Items[0].Selected = true;
                非音频列表.SelectedIndexChanged += 非音频列表_SelectedIndexChanged;
                // All playback counters are zeroed before either start path. 效果单独预览 then adds the
                // passed slides to 播放步数 and 滑步次数 from this zero.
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
                        // The blocks and the slide group are saved into the project first, because
                        // 效果单独预览 reads its frames from 总工程 and pads 滑步组.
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
                            // Playback starts at a fraction of the waveform width.
                            // AutoScrollPosition.X is negative when the area is scrolled, so
                            // subtracting it adds the scroll. For example, Left 175, scroll 300
                            // and width 2000 give (175+300−75)/2000 = 0.2.
                            Music.Schedule = ((double)(音乐起始线1.Left - 音乐区.AutoScrollPosition.X - 75) / (double)(waveDisplay.Width));
                            Music.MusicPlay(false);
                        }
                    }
                }
                else
                {
                    // This stop path matches the tab-change reset, and it also re-enables the
                    // action preview button and both scale bars.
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

        /// <summary>
        /// Reads a material file and fills 渐变演示 with interpolated frames between consecutive rows,
        /// each row wrapping back to row 0. leixin selects the layout: 0 builds offset frames per
        /// step, 1 uses 16-byte rows of the first step, and any other value uses 1024-byte rows for
        /// every step. Byte 36 gives the number of ramp sub-frames, and byte 37 the number of hold
        /// or jump frames.
        /// </summary>
        private void 生成渐变文件(String FileName, int leixin)
        {
            byte[] 素材数据 = new byte[1];
            byte[] 步数据 = new byte[1];
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = FileName;
            String path = dialog.FileName;
            {
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    素材数据 = new byte[fs.Length];
                    int readCount = fs.Read(素材数据, 0, (int)fs.Length);
                    fs.Close();
                }
            }
            if (leixin == 0)
            {
                // The scratch buffer is a fixed 6,144,000 bytes, 1000×6 rows of 1024, and row data
                // for [32] rows is copied into it from offset 1024.
                临时步数 = new byte[1000 * 6 * 1024];
                ByteCopy(临时步数, 0, 素材数据, 1 * 1024, 1024 * 素材数据[32]);
                int stepCount = 素材数据[33];//步数
                int rowCount = 素材数据[32];//行数
                int slideSteps = 素材数据[36];//滑步数
                int jumpCount = 素材数据[37];//跳次数             
                // The text of 渐变偏移 must parse as an integer, or int.Parse throws before any frame
                // is built.
                int fadeOffset = int.Parse(渐变偏移.Text);
                渐变演示 = new byte[stepCount * jumpCount * 1024];
                byte[] rows = new byte[临时步数.Length];
                ByteCopy(rows, 0, 临时步数, 0, 临时步数.Length);

                // For each step k, the 16 bytes of that step are gathered from every row into a
                // compact 16-byte-per-row table, and the ramps are then built between those rows.
                for (int k = 0; k < stepCount; k++)//步数
                {
                    byte[] stepFrames = new byte[2 * slideSteps * 16];
                    for (int row = 0; row < 素材数据[32]; row++)//行数处理
                    {
                        ByteCopy(rows, row * 16, 素材数据, 1024 + k * 16 + row * 1024, 16);
                    }
                    for (int row = 0; row < 素材数据[32]; row++)//遍历本步数处理
                    {
                        byte[] fromRow = new byte[16];
                        byte[] toRow = new byte[16];

                        int[] direction = new int[16];
                        ByteCopy(fromRow, 0, rows, row * 16, 16);
                        // The wrap back to row 0 is decided by the ListStep item count, not by the
                        // row count at [32].
                        if (row == ListStep.Items.Count - 1)
                        {
                            ByteCopy(toRow, 0, rows, 0, 16);
                        }
                        else
                        {
                            ByteCopy(toRow, 0, rows, (row + 1) * 16, 16);
                        }
                        double[] rowDelta = new double[16];
                        for (int j = 0; j < 16; j++)
                        {
                            // The per-sub-frame change is (to−from)/[36]. For example, 0→200 over
                            // 10 sub-frames gives 20 per frame, and 200→0 gives −20.
                            rowDelta[j] = (double)(toRow[j] - fromRow[j]) / (double)素材数据[36];
                            if (rowDelta[j] < 0)
                                direction[j] = -1;
                            else
                                direction[j] = 1;
                        }
                        // Linear frames are from + delta×m for m = 0 to [36]−1, truncated to a
                        // byte, so the target value itself is never written. For example, 0→200 in
                        // 10 steps ends at 180.
                        for (int m = 0; m < 素材数据[36]; m++)
                        {
                            byte[] frameBytes = new byte[16];
                            for (int n = 0; n < 16; n++)
                            {

                                // On gamma-corrected channels (code 23), the linear ramp eased is
                                // squared and normalised by the total change, which gives a
                                // quadratic curve. For example, at 0→200 over 10 sub-steps with
                                // m=5, eased=100 becomes 10000/200 = 50.
                                if (伽马校准.Checked && 素材数据[176 + n] == 23)
                                {
                                    double eased = 0;
                                    // On a falling ramp, eased counts down from the far end. For
                                    // example, with 200→0 over 10 sub-frames, m=0 gives 40000/200
                                    // = 200, m=2 gives 25600/200 = 128 and m=5 gives 50, each
                                    // added to toRow's 0.
                                    if (direction[n] > 0)
                                        eased = rowDelta[n] * m;
                                    else
                                        eased = rowDelta[n] * (素材数据[36] - m);
                                    if (eased != 0)
                                        eased = Math.Pow(eased, 2) / Math.Abs(rowDelta[n] * (double)素材数据[36]);
                                    if (direction[n] > 0)
                                        frameBytes[n] = (byte)(eased + fromRow[n]);
                                    else
                                        frameBytes[n] = (byte)(eased + toRow[n]);
                                }
                                else
                                    frameBytes[n] = (byte)(rowDelta[n] * m + fromRow[n]);
                            }
                            // Row r's [36] sub-frames are stored one after another at r×[36]×16,
                            // and 16 bytes are stored for each sub-frame.
                            ByteCopy(stepFrames, row * 素材数据[36] * 16 + m * 16, frameBytes, 0, 16);
                        }
                    }

                    int copyFrames = 0;
                    // At most 2×[36] sub-frames are copied for each step, which is the size of
                    // stepFrames, and never more than stepCount×jumpCount frames in total.
                    if (stepCount * jumpCount > 2 * slideSteps)
                        copyFrames = 2 * slideSteps;
                    else
                        copyFrames = stepCount * jumpCount;
                    for (int i = 0; i < copyFrames; i++)
                    {
                        int n = i + k * jumpCount;
                        // The frame index wraps modulo stepCount×jumpCount, so each step's start is shifted by
                        // k×jumpCount and the later frames fall back to the beginning.
                        n %= stepCount * jumpCount;
                        ByteCopy(渐变演示, k * 16 + n * 1024, stepFrames, i * 16, 16);
                    }
                    // When slot 0 is type 13 and slot 1 is type 14, both bytes are held at the
                    // last stored sub-frame for every frame of this step, which overrides their
                    // interpolated values.
                    if (素材数据[176] == 13 && 素材数据[177] == 14)
                    {
                        for (int i = 0; i < stepCount * jumpCount; i++)
                        {
                            int n = i + k * jumpCount;
                            n %= stepCount * jumpCount;
                            ByteCopy(渐变演示, k * 16 + n * 1024, stepFrames, 素材数据[36] * 2 * 16 - 16, 2);
                        }
                    }
                    // When slot 0 is 13 or 14 without its partner (14 after 13, or 13 after 14) in
                    // slot 1, only slot 0's byte is held this way.
                    if ((素材数据[176] == 13 && 素材数据[177] != 14) || (素材数据[176] == 14 && 素材数据[177] != 13))
                    {
                        for (int i = 0; i < stepCount * jumpCount; i++)
                        {
                            int n = i + k * jumpCount;
                            n %= stepCount * jumpCount;
                            ByteCopy(渐变演示, k * 16 + n * 1024, stepFrames, 素材数据[36] * 2 * 16 - 16, 1);
                        }
                    }
                }
                rows = null;
            }
            else if (leixin == 1)
            {
                // Only the first step is used: [32] rows of 16 bytes each, stored one after
                // another from offset 1024.
                步数据 = new byte[素材数据[32] * 16];
                ByteCopy(步数据, 0, 素材数据, 1024, 素材数据[32] * 16);
                // Each row owns [37]+[36] frames of 16 bytes. For example, with [36]=4 and [37]=2,
                // row i starts at i×96, frames 0–1 repeat the row, and frames 2–5 ramp toward the
                // next row.
                渐变演示 = new byte[(素材数据[36] + 素材数据[37]) * 素材数据[32] * 16];
                for (int i = 0; i < 素材数据[32]; i++)//行数处理
                {
                    byte[] toRow = new byte[16];
                    byte[] fromRow = new byte[16];
                    ByteCopy(fromRow, 0, 步数据, i * 16, 16);
                    if (i == 素材数据[32] - 1)
                    {
                        ByteCopy(toRow, 0, 步数据, 0, 16);
                    }
                    else
                    {
                        ByteCopy(toRow, 0, 步数据, (i + 1) * 16, 16);
                    }
                    double[] rowDelta = new double[16];
                    for (int j = 0; j < 16; j++)
                    {
                        rowDelta[j] = (double)(toRow[j] - fromRow[j]) / (double)素材数据[36];
                    }
                    // The hold frames come first and copy the row unchanged, and the ramp frames
                    // follow them.
                    for (int j = 0; j < 素材数据[37]; j++)
                    {
                        ByteCopy(渐变演示, i * (素材数据[36] + 素材数据[37]) * 16 + j * 16, 步数据, i * 16, 16);
                    }
                    for (int j = 0; j < 素材数据[36]; j++)
                    {
                        byte[] frameBytes = new byte[16];
                        for (int n = 0; n < 16; n++)
                        {
                            frameBytes[n] = (byte)(rowDelta[n] * j + fromRow[n]);
                        }
                        ByteCopy(渐变演示, i * (素材数据[36] + 素材数据[37]) * 16 + (素材数据[37]) * 16 + j * 16, frameBytes, 0, 16);
                    }
                }
            }
            else
            {
                // Each row here is a full 1024-byte block that holds every step at k×16, so the
                // output frames are 1024 bytes too and keep each step in its own 16-byte column.
                步数据 = new byte[素材数据[32] * 1024];
                ByteCopy(步数据, 0, 素材数据, 1024, 素材数据[32] * 1024);
                渐变演示 = new byte[(素材数据[36] + 素材数据[37]) * 素材数据[32] * 1024];
                for (int k = 0; k < 素材数据[33]; k++)//步数
                {
                    for (int i = 0; i < 素材数据[32]; i++)//行数处理
                    {
                        byte[] toRow = new byte[16];
                        byte[] fromRow = new byte[16];
                        // The ramp runs from step k of row i to step k of the next row. The last
                        // row wraps to row 0 at the same step column.
                        ByteCopy(fromRow, 0, 步数据, i * 1024 + k * 16, 16);
                        if (i == 素材数据[32] - 1)
                        {
                            ByteCopy(toRow, 0, 步数据, k * 16, 16);
                        }
                        else
                        {
                            ByteCopy(toRow, 0, 步数据, (i + 1) * 1024 + k * 16, 16);
                        }
                        double[] rowDelta = new double[16];
                        for (int j = 0; j < 16; j++)//状态梯度除跳数
                        {
                            rowDelta[j] = (double)(toRow[j] - fromRow[j]) / (double)素材数据[36];
                        }
                        for (int j = 0; j < 素材数据[37]; j++)
                        {
                            // The hold frames and the ramp frames below use the same per-row frame
                            // order as the 16-byte case, only with a 1024-byte stride and a k×16
                            // column offset.
                            ByteCopy(渐变演示, i * (素材数据[36] + 素材数据[37]) * 1024 + j * 1024 + k * 16, 步数据, i * 1024 + k * 16, 16);
                        }
                        for (int j = 0; j < 素材数据[36]; j++)//滑步跳数处理
                        {
                            byte[] frameBytes = new byte[16];
                            for (int n = 0; n < 16; n++)
                            {
                                frameBytes[n] = (byte)(rowDelta[n] * j + fromRow[n]);
                            }
                            ByteCopy(渐变演示, i * (素材数据[36] + 素材数据[37]) * 1024 + (素材数据[37]) * 1024 + j * 1024 + k * 16, frameBytes, 0, 16);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
