/*
 * Holds event handlers of the main visual editor that query fixtures over RDM, build transition
 * clips, merge template effects into the project, lay out fixtures and edit return times. Fixture
 * queries reset the shared receive state and then send timed RDM码 requests on the serial port.
 * Transition clips are built from 1024-byte blocks taken from two .SOM clip files and inserted
 * into the timeline row. The template merge rewrites the paged project buffer 总工程 through its page
 * table, whose 2-byte count sits at 24576 and whose page entries follow at 24578. A background
 * task keeps a named-pipe client connected and sets wbmusic whenever data arrives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {

        /// <summary>
        /// When a row of list C is chosen, this clears the reply views and counters and sends three
        /// RDM码 requests to that row's ID (column 1), 50 ms apart, with 灯具返回 enabled. Any exception
        /// is swallowed by the empty catch, so a failed send shows nothing.
        /// </summary>
        private void 灯具搜索列表C_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (灯具搜索列表C.SelectedItems.Count > 0)
                {
                    textBox3.Text = "";
                    textBox4.Text = "";
                    搜索长度 = 4; 
                    录制计数 = 0;
                    串口接收数 = 0;
                    xinghao = "产品型号:";
                    关闭倒计时 = 0;
                    // All receive state is reset before the first request goes out, since a reply
                    // may follow the first RDM码 call.
                    串口录制 = new byte[0];
                    // DiscardOutBuffer drops bytes still queued for sending, so no earlier request
                    // is sent ahead of these three.
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    RDM码(1, 24, 灯具搜索列表C.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x81, "00");
                    // Sleep blocks the UI thread, so one selection holds the form for at least 100
                    // ms.
                    System.Threading.Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表C.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x82, "00");
                    System.Threading.Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表C.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }catch { }

        }

        /// <summary>
        /// Same sequence as the list C handler, for list D; a change to the request sequence has to
        /// be made in both.
        /// </summary>
        private void 灯具搜索列表D_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (灯具搜索列表D.SelectedItems.Count > 0)
                {
                    textBox3.Text = "";
                    textBox4.Text = "";
                    搜索长度 = 4; 
                    录制计数 = 0;
                    串口接收数 = 0;
                    xinghao = "产品型号:";
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    RDM码(1, 24, 灯具搜索列表D.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x81, "00");
                    System.Threading.Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表D.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x82, "00");
                    System.Threading.Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表D.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }catch { }
        }

        /// <summary>
        /// Clearing the four selections raises each list's SelectedIndexChanged; the C and D
        /// handlers above do nothing while no item is selected. Then 灯具搜索列表 is pointed at the list
        /// on the chosen tab, and one RDM码 call goes out with the tab index plus one (1 to 4) as
        /// its seventh argument. Any other tab index changes nothing.
        /// </summary>
        private void RDM页_SelectedIndexChanged(object sender, EventArgs e)
        {
            灯具搜索列表A.SelectedItems.Clear();
            灯具搜索列表B.SelectedItems.Clear();
            灯具搜索列表C.SelectedItems.Clear();
            灯具搜索列表D.SelectedItems.Clear();
            if (RDM页.SelectedIndex == 0)
            {
                灯具搜索列表 = 灯具搜索列表A;
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, 1, "00");
            }
            if (RDM页.SelectedIndex == 1)
            {
                灯具搜索列表 = 灯具搜索列表B;
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, 2, "00");
            }
            if (RDM页.SelectedIndex == 2)
            {
                灯具搜索列表 = 灯具搜索列表C;
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, 3, "00");
            }
            if (RDM页.SelectedIndex == 3)
            {
                灯具搜索列表 = 灯具搜索列表D;
                RDM码(0, 24, "ffffffffffff", "fffffffffffe", 10, 0, 4, "00");
            }
        }

        private void mute搜索_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void 全显_CheckedChanged(object sender, EventArgs e)
        {

            全显切换(" ", 0);

        }

        /// <summary>
        /// Builds a 3072-byte transition clip: bytes 0–1023 are the header of the selected clip's
        /// file, 1024–2047 its last step, and 2048–3071 the first step of the 过渡素材名 clip. It saves
        /// the clip under a time-stamped name, inserts a label for it just right of the selected
        /// label, and pushes later labels on that row right by the new width.
        /// </summary>
        private void 生成过渡素材ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A label counts as on the selected row only when its Top equals the selected label's
            // Top exactly.
            List<Control> rowLabels = new List<Control>();
            List<Control> allLabels = new List<Control>();
            foreach (Control control in 动作层背景.Controls)
            {
                if (control is Label)
                {
                    allLabels.Add(control);
                    if ((control.Top) == ((Label)素材删除.Tag).Top)
                        rowLabels.Add(control);
                }
            }

            // The dialog is never shown; only its FileName property holds the path.
            OpenFileDialog cofd = new OpenFileDialog();
            cofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + ((Label)素材删除.Tag).Text + ".SOM";
            byte[] filebyte = new byte[1];
            byte[] name = new byte[16];
            byte[] content = new byte[128];

            string path = cofd.FileName;
            byte[] newClip = new byte[3 * 1024];
            // 使用 using 语法
            byte[] beishui = new byte[1024];
            byte[] fuzhu = new byte[1024];
            int 高度 = 0;

            using (FileStream fsRead = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
            {
                filebyte = new byte[fsRead.Length];
                int bytesRead = fsRead.Read(filebyte, 0, (int)fsRead.Length);
                fsRead.Close();
                // Byte 32 is used elsewhere in this file as a clip's step count, and step n sits
                // at 1024 + (n − 1) × 1024, so this takes the last step: a 3-step clip gives
                // offset 3072.
                int 當前步數 = filebyte[32];
                int 剩餘步數 = filebyte[33];
                高度 = filebyte[34];
                ByteCopy(name, 0, filebyte, 176, 16);
                ByteCopy(content, 0, filebyte, 48, 128);
                ByteCopy(beishui, 0, filebyte, 1024 + (當前步數 - 1) * 1024, 1024);
                // From the call pattern, ByteCopy takes destination and offset first, then source,
                // source offset and length; the header block goes first into the new clip.
                ByteCopy(newClip, 0, filebyte, 0, 1024);
            }

            cofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + 过渡素材名 + ".SOM";
            path = cofd.FileName;

            using (FileStream fsRead = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
            {

                filebyte = new byte[fsRead.Length];
                int bytesRead = fsRead.Read(filebyte, 0, (int)fsRead.Length);
                fsRead.Close();
                // Only the first step of the second clip is taken, at offset 1024.
                ByteCopy(fuzhu, 0, filebyte, 1024, 1024);
                // 处理 filebyte 数据
            }


            // The two steps go in order: the selected clip's last step, then the second clip's
            // first step.
            ByteCopy(newClip, 1024, beishui, 0, 1024);
            ByteCopy(newClip, 2 * 1024, fuzhu, 0, 1024);



            DateTime dt = DateTime.Now;
            // 生成过渡文件名
            string 文件名 = string.Format("{0:00}{1:00}{2:00}{3:00}{4:00}", dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            string clipName = "过渡" + 文件名;
            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(clipName);
            // The encoded name is cut or zero-padded to 26 bytes and written at offset 5, so it
            // fills bytes 5–30 of the header.
            Array.Resize(ref nameBytes, 26);
            ByteCopy(newClip, 5, nameBytes, 0, 26);
            newClip[46] = 0x3;
            // The step count is set to 2, matching the two 1024-byte steps after the header.
            newClip[32] = 0x02;
            newClip[36] = 9;
            newClip[37] = 1;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + clipName + ".SOM";

            // FileMode.Create replaces any file of the same name.
            FileStream fswrite = new FileStream(sfd.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            fswrite.Write(newClip, 0, newClip.Length);
            fswrite.Close();
            // The list is reloaded after the write, before 加载素材长度 is asked for the new clip's
            // length.
            加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
            全显切换(" ", 0);





            Label newLabel = new Label();
            newLabel.Parent = 动作层背景;
            动作层背景.Controls.Add(newLabel);
            newLabel.TextAlign = ContentAlignment.MiddleCenter;
            newLabel.Height = 动作刻度.Height - 3;
            // The new label starts at the selected label's right edge. Its width is 2 px per unit of
            // the clip's length times the zoom factor 放大倍率, as a dropped action clip's.
            newLabel.Left = ((Label)素材删除.Tag).Left + ((Label)素材删除.Tag).Width;
            newLabel.BackColor = 动作颜色;
            newLabel.Top = ((Label)素材删除.Tag).Top;
            newLabel.Visible = true;
            newLabel.BorderStyle = BorderStyle.FixedSingle;
            newLabel.Text = clipName;
            显示预埋步数(newLabel);
            int length = 加载素材长度(newLabel.Text, 1);
            newLabel.Width = length * 2 * 放大倍率;
            newLabel.MouseMove += new MouseEventHandler(label27_MouseMove);
            newLabel.MouseDown += new MouseEventHandler(label27_MouseDown);
            newLabel.MouseUp += new MouseEventHandler(label27_MouseUp);
            newLabel.MouseLeave += new EventHandler(label27_MouseLeave);
            newLabel.Show();
            // Labels starting at or beyond the selected label's right edge move right by the new
            // label's width; with length 2 and 放大倍率 3 that is 2 × 2 × 3 = 12 px.
            foreach (Control control in rowLabels)
            {
                if (control is Label)
                {
                    if (!(control.Left < ((Label)素材删除.Tag).Left + ((Label)素材删除.Tag).Width))
                        control.Left = control.Left + (length * 2 * 放大倍率);
                }
            }

        }

        /// <summary>
        /// Byte 47 of 素材文件 follows this box: 1 when checked, 0 otherwise. Checking it also unchecks
        /// checkBox1, whose handler then disables 预埋.
        /// </summary>
        private void 节奏跑马_CheckedChanged(object sender, EventArgs e)
        {
            if (节奏跑马.Checked)
            {
                素材文件[47] = 0x01;
                checkBox1.Checked = false;
            }
            else
                素材文件[47] = 0x00;
        }

        /// <summary>
        /// Repeats the CheckedChanged logic, so byte 47 is written again on a click.
        /// </summary>
        private void 节奏跑马_Click(object sender, EventArgs e)
        {
            if (节奏跑马.Checked)
            {
                素材文件[47] = 0x01;
                checkBox1.Checked = false;
            }
            else
                素材文件[47] = 0x00;
        }

        /// <summary>
        /// checkBox1 and 节奏跑马 exclude each other: unchecking 节奏跑马 here fires its CheckedChanged,
        /// which writes 0 to byte 47.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                节奏跑马.Checked = false;
                预埋.Enabled = true;
            }
            else
            {
                预埋.Enabled = false;
            }
        }

        private void 场景循环模式_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is stored as it is; with no selection, SelectedIndex −1 casts to 255.
            灯控参数[47] = (byte)场景循环模式.SelectedIndex;
        }

        private void 加载频谱_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs a background reconnect loop, one at a time: while a loop runs (its token source not
        /// cancelled, as the window's closing does), a further call leaves it as it is.
        /// </summary>
        private void ConnectToServer()
        {
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested) return;
            // The new token source replaces one already cancelled, so a fresh loop can start after
            // the last one stopped.
            cancellationTokenSource = new CancellationTokenSource();
            Task.Run(() =>
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        UpdateStatus("正在连接服务器...");
                        // The pipe is local (".") and read-only; Connect waits up to 5000 ms and
                        // throws on timeout, which the catch reports before pausing 2 s and
                        // retrying.
                        pipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.In);
                        pipeClient.Connect(5000);
                        UpdateStatus("已连接到服务器");
                        Invoke((MethodInvoker)delegate { label71.ForeColor = Color.Green; });
                        // ReadPipeData blocks until the server closes or a read fails; the finally
                        // then disposes the pipe and the loop reconnects right away.
                        ReadPipeData();
                    }
                    catch (Exception ex)
                    {
                        UpdateStatus($"连接错误: {ex.Message}");
                        Thread.Sleep(2000);
                    }
                    finally
                    {
                        // The finally runs after success and failure alike, so a failed Connect
                        // also resets label71 to black. Invoke blocks this task until the UI
                        // thread runs the delegate.
                        if (pipeClient != null)
                        {
                            Invoke((MethodInvoker)delegate { label71.ForeColor = Color.Black; });
                            pipeClient.Dispose();
                            pipeClient = null;
                        }
                    }
                }
            }, cancellationTokenSource.Token);

        }
      

        /// <summary>
        /// Reads up to 1024 bytes at a time and passes each chunk on as one message. Read errors
        /// are reported and end the method, leaving the disposal to ConnectToServer's finally.
        /// </summary>
        private void ReadPipeData()
        {
            try
            {
                byte[] buffer = new byte[1024];
                while (pipeClient != null && pipeClient.IsConnected)
                {
                    // A read returning 0 means the server has closed; it ends the loop, since under
                    // Mono IsConnected stays true.
                    int read = pipeClient.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                    {
                        // Each read is decoded on its own, so a message boundary is whatever one
                        // read returned.
                        string message = Encoding.UTF8.GetString(buffer, 0, read);
                        ProcessDrumMessage(message);
                    }
                    else break;
                }
            }
            catch (Exception ex)
            {
                UpdateStatus($"读取错误: {ex.Message}");
            }
        }

        /// <summary>
        /// Any message sets wbmusic to true; the text itself is not read. The empty Invoke only
        /// waits for the UI thread to take one call.
        /// </summary>
        private void ProcessDrumMessage(string message)
        {
            wbmusic = true;
            Invoke((MethodInvoker)delegate {
            });
        }

        /// <summary>
        /// The message goes to the console, written on the UI thread through a blocking Invoke.
        /// </summary>
        private void UpdateStatus(string message)
        {
            Invoke((MethodInvoker)delegate {
               Console.WriteLine(message);
            });
        }


        /// <summary>
        /// Each tick calls ConnectToServer; while a loop runs, its guard makes the call return at
        /// once.
        /// </summary>
        private void 外部音乐_Tick(object sender, EventArgs e)
        {
            ConnectToServer();
        }

        /// <summary>
        /// Opens the 预设 dialog on a copy of the first 9728 bytes of 配置. If it is saved with a
        /// folder name, it prepares template material off the UI thread and cuts the effect list
        /// down to the first effect. It then appends every effect from the template's visdata5.ivd,
        /// drops the kept first effect and loads effect 0. Last it takes the fixture block at 8192
        /// from the dialog, reloads every view and saves.
        /// </summary>
        private async void 效果合成预制ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool 详细 = false;
            // The detailed layout is switched off while the dialog works, so fixture positions are
            // in the compact 60 px grid; it is switched back on at the end.
            if (checkBox2.Checked)
            {
                checkBox2.Checked = false;
                详细 = true;
            }
            预设 预设窗 = new 预设(this);
            预设窗.配置移动区.Width = 配置移动区.Width;
            预设窗.配置移动区.Height = 配置移动区.Height;
            this.ByteCopy(预设窗.配置, 0, 配置, 0, 9728);
            预设窗.打开灯具配置();
            if (详细) 预设窗.checkBox2.Checked = true;
            预设窗.ShowDialog();
            if (预设窗.保存)
            {
                预设列表.Items.Clear();
                预设列表.Items.Add(预设窗.文件夹.Text).Tag = 预设窗;
                panel10.Visible = true;
                报幕.Text = "";
                string folderPath = 根目录 + "\\宏素材\\muban\\";
                if (预设窗.文件夹.Text != "")
                {
                    await Task.Run(() => 准备模板素材(folderPath, 预设窗));
                    // 清除第一个之外的所有效果
                    if (非音频列表.Items.Count > 1)
                    {
                        // Each pass drops the project's last effect while the list drops row 1;
                        // after all passes both hold only the first effect. Example: entries [6,
                        // 8, 11, 15] with three effects: dier 11, xianzhi 15, chazhi 4. Pages from
                        // 15 onward move to page 11, entry 2 becomes 15 − 4 = 11, and the buffer
                        // is cut to 11 pages.
                        int 原效果数 = 非音频列表.Items.Count;
                        for (int n = 1; n < 原效果数; n++)
                        {
                            删除状态 = true;
                            int pageEnd = 0;
                            int count = 0;
                            int xianzhi = 0;
                            int dier = 0;
                            // The effect count at 24576 is lowered by one for the effect removed
                            // in this pass.
                            count = ByteCopy(count, 总工程, 24576, 2);
                            this.ByteCopy(总工程, 24576, count - 1, 2);
                            int gongceng = 非音频列表.Items.Count - 1;
                            xianzhi = ByteCopy(xianzhi, 总工程, 24578 + (gongceng + 1) * 2, 2);
                            dier = ByteCopy(dier, 总工程, 24578 + gongceng * 2, 2);
                            int chazhi = xianzhi - dier;
                            byte[] tail = new byte[总工程.Length - xianzhi * 4096];
                            this.ByteCopy(tail, 0, 总工程, xianzhi * 4096, tail.Length);
                            Array.Resize(ref 总工程, 总工程.Length - chazhi * 4096);
                            this.ByteCopy(总工程, dier * 4096, tail, 0, tail.Length);
                            for (int i = gongceng; i < 非音频列表.Items.Count; i++)
                            {
                                pageEnd = ByteCopy(pageEnd, 总工程, 24578 + (i + 1) * 2, 2);
                                this.ByteCopy(总工程, 24578 + i * 2, pageEnd - chazhi, 2);
                            }
                            // The project is trimmed to the last end entry, and pageEnd carries it out
                            // of the loop.
                            Array.Resize(ref 总工程, (pageEnd - chazhi) * 4096);
                            非音频列表.Items[1].Remove();
                            for (int i = gongceng; i < 非音频列表.Items.Count; i++)
                            {
                                非音频列表.Items[i].SubItems[0].Text = (i + 1).ToString();
                            }
                        }
                    }
                    删除状态 = false;

                    OpenFileDialog cofd = new OpenFileDialog();
                    cofd.FileName = 根目录 + "\\宏素材\\muban\\" + 预设窗.文件夹.Text + "\\visdata5.ivd";
                    using (FileStream fsRead = new FileStream(cofd.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        byte[] 导入工程 = new byte[fsRead.Length];
                        byte[] 添加效果 = new byte[0];
                        int bytesRead = fsRead.Read(导入工程, 0, (int)fsRead.Length);
                        // Only the first 24576 bytes are copied, so the page table from 24576
                        // onward is kept from the current project.
                        this.ByteCopy(总工程, 0, 导入工程, 0, 24576);
                        int x1 = 0;
                        int x2 = 0;
                        int tt = 0;
                        int x = 0;
                        // x is the template's effect count; each effect is added as a new row
                        // numbered after the existing ones and filled in by 导入模板效果 off the UI
                        // thread.
                        x = ByteCopy(x, 导入工程, 24576, 2);
                        for (int i = 0; i < x; i++)
                        {
                            string index = (非音频列表.Items.Count + 1).ToString();
                            ListViewItem lvi = 非音频列表.Items.Add(index);
                            lvi.SubItems.Add("效果" + index);
                            // The await makes each import finish before i advances, so the lambda
                            // sees the right index.
                            await Task.Run(() => 导入模板效果(导入工程, ref 添加效果, ref x1, ref x2, ref tt, i));
                            // The row takes the template effect's title (at 6), as 导入自动地址 names it.
                            lvi.SubItems[1].Text = System.Text.Encoding.Default.GetString(添加效果, 6, 26).Replace("\0", "");
                        }
                    }

                    // 去掉原来保留的第一个效果
                    if (非音频列表.Items.Count > 1)
                    {
                        删除状态 = true;
                        int pageEnd = 0;
                        int xianzhi = 0;
                        int dier = 0;
                        int gongceng = 0;
                        xianzhi = ByteCopy(xianzhi, 总工程, 24578 + (gongceng + 1) * 2, 2);
                        dier = ByteCopy(dier, 总工程, 24578 + gongceng * 2, 2);
                        int chazhi = xianzhi - dier;
                        byte[] tail = new byte[总工程.Length - xianzhi * 4096];
                        this.ByteCopy(tail, 0, 总工程, xianzhi * 4096, tail.Length);
                        Array.Resize(ref 总工程, 总工程.Length - chazhi * 4096);
                        this.ByteCopy(总工程, dier * 4096, tail, 0, tail.Length);
                        for (int i = gongceng; i < 非音频列表.Items.Count; i++)
                        {
                            pageEnd = ByteCopy(pageEnd, 总工程, 24578 + (i + 1) * 2, 2);
                            this.ByteCopy(总工程, 24578 + i * 2, pageEnd - chazhi, 2);
                        }
                        // The count is written before the row is removed, so Count − 1 is already
                        // the new effect count.
                        this.ByteCopy(总工程, 24576, 非音频列表.Items.Count - 1, 2);
                        Array.Resize(ref 总工程, (pageEnd - chazhi) * 4096);
                        非音频列表.Items[0].Remove();
                        非音频列表.SelectedItems.Clear();
                        非音频列表.Items[0].Selected = true;
                        int effect = 0;
                        非音频列表.Tag = effect;
                        效果选中 = effect;
                        int startPage = 0;
                        int endPage = 0;
                        // Effect 0 spans from its table entry to the next; its pages are copied
                        // into 效果文件 for 读取效果文件.
                        startPage = ByteCopy(startPage, 总工程, 24578 + effect * 2, 2);
                        endPage = ByteCopy(endPage, 总工程, 24578 + (effect + 1) * 2, 2);
                        int len = endPage - startPage;
                        Array.Resize(ref 效果文件, len * 4096);
                        this.ByteCopy(效果文件, 0, 总工程, startPage * 4096, len * 4096);
                        // The clips are read at zoom 1, as OpenProject reads them; 效果倍率 below scales them.
                        放大倍率 = 1;
                        读取效果文件();
                        for (int i = gongceng; i < 非音频列表.Items.Count; i++)
                        {
                            非音频列表.Items[i].SubItems[0].Text = (i + 1).ToString();
                        }
                    }
                    删除状态 = false;
                }
                // The message is shown after any saved dialog, whether or not a template folder
                // was given.
                MessageBox.Show("效果AI合成成功");
                panel10.Visible = false;
                // The current fixture controls are taken off 配置移动区 before 打开灯具配置 runs on the
                // updated 配置.
                for (int i = 0; i < 配置[3]; i++)
                {
                    配置移动区.Controls.Remove(light[i]);
                }
                // 4096 bytes from offset 8192 are taken from the dialog's 配置.
                this.ByteCopy(配置, 8192, 预设窗.配置, 8192, 4096);
                打开灯具配置();
                byte[] header = new byte[7];
                this.ByteCopy(header, 0, 总工程, 0, 7);
                string magic = System.Text.Encoding.Default.GetString(header);
                // A header other than "ISD2048" selects the 5_0 readers for effects and relay
                // data; a match selects 读取继电器数据.
                if (magic != "ISD2048") 读取5_0效果文件();
                if (magic != "ISD2048") 读取5_0继电器数据();
                else 读取继电器数据();
                加载效果到选择框();
                场景读取效果(选中场景);
                场景有内容字变红();
                效果选中 = 0;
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
                效果倍率(总工程[153] + 1);
                // Saving is skipped while label27 shows "."; otherwise 工程修改保存 is cleared and 保存文件
                // runs.
                if (label27.Text != ".")
                {
                    工程修改保存 = false;
                    保存文件();
                }
            }
            if (详细) checkBox2.Checked = true;
        }

        private void 自动生成_Tick(object sender, EventArgs e)
        {
            // DoEvents pumps pending messages, so the progress panel repaints during long work on
            // the UI thread.
            Application.DoEvents();
            panel10.Visible = true;
            正在生成.Text = 正在生成素材;
        }

        private async void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            panel10.Visible = true;
            // A UserState that is not a string leaves the label text null.
            正在生成.Text = e.UserState as string;
        }

        private void BackgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On cancel or error the handler returns without hiding panel10 or reloading the list.
            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {
                return;
            }

            加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
            panel10.Visible = false;
            MessageBox.Show("效果AI合成成功");
        }

        private void light1_MouseLeave(object sender, EventArgs e)
        {
            yidong.Visible = false;
        }

        /// <summary>
        /// Switches the fixture grid between detailed cells 110 px wide, with full names, and
        /// compact cells 60 px wide, with names cut before '-'. Positions are rescaled with integer
        /// division: Left 125 gives 125 / 60 × 110 + 5 = 225, and 225 gives 225 / 110 × 60 + 5 =
        /// 125 again. The same rescale is applied to column 1 of all 300 rows of 灯具组.
        /// </summary>
        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.Checked)
            {
                配置移动区.DW = 110;
                for (int i = 配置[ 3 ]; i >= 1; i--)
                {
                    light[i - 1].Left = light[i - 1].Left / 60 * 110 + 5;
                    light[i - 1].Text = light[i - 1].Name.ToString();
                    FontFamily 字系 = new FontFamily("宋体");
                    System.Drawing.Font 设置字体 = new System.Drawing.Font(字系, 9);
                    light[i - 1].Font = 设置字体;
                }
                for (int i = 0; i < 300; i++)
                {
                    灯具组[i, 1] = 灯具组[i, 1] / 60 * 110 + 5;
                }
            }
            else
            {
                配置移动区.DW = 60;
                for (int i = 配置[ 3 ]; i >= 1; i--)
                {
                    light[i - 1].Left = light[i - 1].Left / 110 * 60 + 5;
                    string text = light[i - 1].Text;
                    // A name with no '-' makes IndexOf return −1, and Substring then throws.
                    string compact = text.Substring(0, text.IndexOf('-'));
                    light[i - 1].Text = compact;
                    FontFamily 字系 = new FontFamily("宋体");
                    System.Drawing.Font 设置字体 = new System.Drawing.Font(字系, 10.5f, System.Drawing.FontStyle.Bold);
                    light[i - 1].Font = 设置字体;
                }
                for (int i = 0; i < 300; i++)
                {
                    灯具组[i, 1] = 灯具组[i, 1] / 110 * 60 + 5;
                }
            }
            // The grid is 40 cells wide; 灯具纵 therefore comes out as 40, and 灯具横 is the height in
            // DH cells.
            配置移动区.Width = 40 * 配置移动区.DW;
            灯具纵 = 配置移动区.Width / 配置移动区.DW;
            灯具横 = 配置移动区.Height / 配置移动区.DH;
            配置移动区.Refresh();
            更新灯具位置();
        }

        /// <summary>
        /// Rows are walked from the bottom so removing one leaves the indices still to visit
        /// unchanged.
        /// </summary>
        private void 移除ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (已选灯具列表.SelectedItems.Count > 0)
            {
                for (int i = 已选灯具列表.Items.Count - 1; i >= 0; i--)
                {
                    if (已选灯具列表.Items[i].Selected == true)
                    {
                        已选灯具列表.Items[i].Remove();
                        if (选中素材列表 == 1 || 选中素材列表 == 3)
                        {
                            // When 选中素材列表 is 1 or 3, each step holds 64 16-byte records at 1024 +
                            // step × 1024; records after the removed row move up one, e.g.
                            // removing row 2 moves 3 to 2 through 63 to 62.
                            for (int j = i + 1; j < 64; j++)
                            {
                                for (int step = 0; step < 素材文件[ 32 ]; step++)
                                {
                                    ByteCopy(素材文件, 1024 + (j - 1) * 16 + step * 1024, 素材文件, 1024 + j * 16 + step * 1024, 16);
                                }
                            }
                        }
                    }
                }
                移除已选灯具();
            }
        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Changes the DMX address of the fixture picked through the context menu, whose Tag's
        /// digits give the index into light. Group letters add offsets: B 512, C 1024, D 1536, so
        /// "B010" gives 10 − 1 + 512 = 521 as the zero-based old address. The first 配置 record
        /// storing that address at +16 is rewritten: the address, then the name at +0 and the group
        /// letter at +13.
        /// </summary>
        private void 修改地址ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int 序 = Convert.ToInt32(Regex.Replace(contextMenuStrip1.Tag.ToString(), @"[^\d]*", ""));
            string name = light[序].Name;
            // textBox2 keeps the name as it was before the change.
            textBox2.Text = name;//记录修改前的
            name = name.Replace(" ", "");
            string 字元 = name.Substring(0, 1);
            string 后面内容 = name.Substring(name.IndexOf('-'), name.Length - name.IndexOf('-'));

            name = name.Substring(0, name.IndexOf('-'));
            name = Regex.Replace(name, @"[^\d]*", "");
            int oldAddr = int.Parse(name) - 1;
            if (字元 == "B") oldAddr += 512;
            if (字元 == "C") oldAddr += 1024;
            if (字元 == "D") oldAddr += 1536;
            修改地址 配置2 = new 修改地址(this);//地址修改
            配置2.地址分组.Text = 字元;
            配置2.地址.Text = name;
            配置2.ShowDialog();
            if (配置2.确认修改)
            {
                int newAddr = int.Parse(配置2.地址.Text);
                if (配置2.地址分组.Text == "B") newAddr += 512;
                if (配置2.地址分组.Text == "C") newAddr += 1024;
                if (配置2.地址分组.Text == "D") newAddr += 1536;
                for (int x = 0; x < 配置[ 3 ]; x++)
                {
                    int stored = 0;
                    stored = ByteCopy(stored, 配置, 64 + 64 * x + 16, 2);
                    if (oldAddr == stored)
                    {
                        // The detailed layout is switched off while the record and label change,
                        // and restored after.
                        bool detailed = false;
                        if (checkBox2.Checked)
                        {
                            checkBox2.Checked = false;
                            detailed = true;
                        }
                        // The new address is stored zero-based: group C with address 5 gives 5 +
                        // 1024 − 1 = 1028.
                        ByteCopy(配置, 64 + 64 * x + 16, newAddr - 1, 2);
                        light[序].Name = 配置2.地址分组.Text + 配置2.地址.Text + 后面内容;
                        light[序].Text = 配置2.地址分组.Text + 配置2.地址.Text;
                        // The number is written with three digits, so 5 becomes "005" ahead of the
                        // rest of the old name.
                        byte[] nameBytes = System.Text.Encoding.Default.GetBytes(int.Parse(配置2.地址.Text).ToString("D3") + 后面内容);
                        ByteCopy(配置, 64 + 64 * x, nameBytes, 0, nameBytes.Length);

                        byte[] groupBytes = System.Text.Encoding.Default.GetBytes(配置2.地址分组.Text);
                        ByteCopy(配置, 64 + 64 * x + 13, groupBytes, 0, groupBytes.Length);
                        if (detailed)
                            checkBox2.Checked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For each step, copies the records of the first half of the selected fixtures onto the
        /// second half: with 5 rows, ceil(5 / 2) = 3, so records 0 and 1 go to 3 and 4 and record 2
        /// is left as it is. It then selects the second half for x轴反向ToolStripMenuItem_Click,
        /// selects row 0 and calls toolStripButton11_Click.
        /// </summary>
        private void button45_Click(object sender, EventArgs e)
        {
            已选灯具列表.SelectedItems.Clear();
            for (int step = 0; step < 素材文件[ 32 ]; step++)
            {
                for (int x = 0; x < 已选灯具列表.Items.Count / 2; x++)
                {
                    ByteCopy(素材文件, 1024 + 1024 * step + ((int)Math.Ceiling(已选灯具列表.Items.Count / 2.0) + x) * 16, 素材文件, 1024 + 1024 * step + x * 16, 16);
                    // With a center profile chosen, the first two bytes of each copy are rebased:
                    // the source's offset from its own fixture center is added to the target
                    // fixture's center and clamped to 0–255. Source 100 with center 120 gives −20;
                    // a target center of 200 gives 180.
                    if (中心配置.SelectedIndex != 0)
                    {
                        // The profile is fsize bytes long, taken from 中心偏移 at index × fsize, and
                        // is read at the fixture address.
                        byte[] 装 = new byte[fsize];
                        ByteCopy(装, 0, 中心偏移, 中心配置.SelectedIndex * fsize, fsize);
                        string name = 已选灯具列表.Items[x].Text;
                        string 字元 = name.Substring(0, 1);
                        name = name.Substring(0, name.IndexOf('-'));
                        name = Regex.Replace(name, @"[^\d]*", "");
                        int addr = int.Parse(name);
                        if (字元 == "B") addr += 512;
                        if (字元 == "C") addr += 1024;
                        if (字元 == "D") addr += 1536;
                        int jianshao原 = (素材文件[1024 + 1024 * step + x * 16]) - 装[addr ];
                        int jianshao原2 = (素材文件[ 1024 + 1024 * step + x * 16 + 1 ]) - 装[ addr + 1 ];

                        name = 已选灯具列表.Items[x + (int)Math.Ceiling(已选灯具列表.Items.Count / 2.0)].Text;
                        字元 = name.Substring(0, 1);
                        name = name.Substring(0, name.IndexOf('-'));
                        name = Regex.Replace(name, @"[^\d]*", "");
                        addr = int.Parse(name);
                        if (字元 == "B") addr += 512;
                        if (字元 == "C") addr += 1024;
                        if (字元 == "D") addr += 1536;
                        int jianshao原加 = 装[ addr ];
                        int jianshao原加2 = 装[ addr + 1 ];

                        if (jianshao原加 + jianshao原 > 255) jianshao原加 = 255;
                        else if (jianshao原加 + jianshao原 < 0) jianshao原加 = 0;
                        else jianshao原加 += jianshao原;
                        if (jianshao原加2 + jianshao原2 > 255) jianshao原加2 = 255;
                        else if (jianshao原加2 + jianshao原2 < 0) jianshao原加2 = 0;
                        else jianshao原加2 += jianshao原2;

                        素材文件[ 1024 + 1024 * step + ((int)Math.Ceiling(已选灯具列表.Items.Count / 2.0) + x) * 16 ] = (byte)jianshao原加;
                        素材文件[ 1024 + 1024 * step + ((int)Math.Ceiling(已选灯具列表.Items.Count / 2.0) + x) * 16 + 1 ] = (byte)jianshao原加2;
                    }
                }
            }
            for (int x = 0; x < 已选灯具列表.Items.Count / 2; x++)
            {
                已选灯具列表.Items[已选灯具列表.Items.Count - x - 1].Selected = true;
            }
            x轴反向ToolStripMenuItem_Click(sender, e);
            已选灯具列表.SelectedItems.Clear();
            已选灯具列表.Items[0].Selected = true;
            toolStripButton11_Click(sender, e);
        }

        private void dataGridView4_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void DataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // Only ComboBox editing controls are recolored; other editors are left as they are.
            ComboBox comboBox = e.Control as ComboBox;
            if (comboBox != null)
            {
                comboBox.BackColor = Color.White;
                comboBox.FlatStyle = FlatStyle.Standard; // 可选：设置FlatStyle以确保更改生效
                comboBox.Invalidate(); // 可选：强制重绘
                comboBox.Update();
            }
        }
        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // 检查列是否为组合框列  
            if (返回1_12.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                // 始终将单元格背景设置为白色  
                返回1_12.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Maps a stored index to its return-time label. Indexes 0 and 4 both give "2.0s", and so
        /// does any value outside 0–10.
        /// </summary>
        public static string 返回时间索引(int x)
        {
            string value = "2.0s"; //0X4
            if (x == 0) value = "2.0s";
            if (x == 1) value = "0.5s";
            if (x == 2) value = "1.0s";
            if (x == 3) value = "1.5s";
            if (x == 4) value = "2.0s";
            if (x == 5) value = "2.5s";
            if (x == 6) value = "3.0s";
            if (x == 7) value = "3.5s";
            if (x == 8) value = "4.0s";
            if (x == 9) value = "4.5s";
            if (x == 10) value = "5.0s";
            return value;
        }
        /// <summary>
        /// The inverse of 返回时间索引: "2.0s" gives 4, so index 0 comes back as 4. An unknown string
        /// gives 0.
        /// </summary>
        public static int 返回时间(string value)
        {
            int 首次时间 = 0;
            if (value == "0.5s") 首次时间 = 1;
            if (value == "1.0s") 首次时间 = 2;
            if (value == "1.5s") 首次时间 = 3;
            if (value == "2.0s") 首次时间 = 4;
            if (value == "2.5s") 首次时间 = 5;
            if (value == "3.0s") 首次时间 = 6;
            if (value == "3.5s") 首次时间 = 7;
            if (value == "4.0s") 首次时间 = 8;
            if (value == "4.5s") 首次时间 = 9;
            if (value == "5.0s") 首次时间 = 10;
            return 首次时间;
        }

        /// <summary>
        /// For scenes 1–12 (columns 1–12 of row 0), the time code goes into the high four bits of
        /// 场景调光使能, bit 0 is kept and bits 1–3 are cleared. "1.5s" gives 3 &lt;&lt; 4 = 0x30, so a
        /// byte of 0x01 becomes 0x31. A cell whose Value is null throws on ToString.
        /// </summary>
        private void 返回1_12_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (返回1_12.Rows.Count > 0)
            {
                string cellText;
                for (int i = 0; i < 12; i++)
                {
                    cellText = 返回1_12.Rows[0].Cells[i + 1].Value.ToString();
                    int 残 = 0;
                    残 = 返回时间(cellText) << 4;
                    场景调光使能[i] = (byte)((场景调光使能[i] & 0x01) + 残);
                }
            }
        }

        private void 返回1_12_CurrentCellChanged(object sender, EventArgs e)
        {

        }

        private void 返回13_24_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (返回13_24.Rows.Count > 0)
            {
                string cellText;
                for (int i = 0; i < 12; i++)
                {
                    cellText = 返回13_24.Rows[0].Cells[i + 1].Value.ToString();
                    int 残 = 0;
                    残 = 返回时间(cellText) << 4;
                    // The same packing for scenes 13–24, at indexes 12–23.
                    场景调光使能[i + 12] = (byte)((场景调光使能[i + 12] & 0x01) + 残);
                }
            }
        }

        private void 返回1_12_Leave(object sender, EventArgs e)
        {
            // Clearing CurrentCell leaves no cell selected once focus moves away.
            返回1_12.CurrentCell = null;
        }

        private void 返回13_24_Leave(object sender, EventArgs e)
        {
            返回13_24.CurrentCell = null;
        }
    }
}
