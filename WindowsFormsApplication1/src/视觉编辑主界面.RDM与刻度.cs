/*
 * Drives the timeline preview and the RDM device setup over the serial port. A preview timer moves
 * the action and music lines, scrolls the panels a page at a time and copies the current frame of
 * 演示文件 into the DMX512 output buffer. Every RDM request is built and sent by RDM码. Replies are
 * read from the shared buffer 串口录制 through the cursor 录制计数; each handler that expects a reply
 * resets that state first and then enables the 灯具搜索 or 灯具返回 timer, which stops itself through the
 * idle count 关闭倒计时. The ruler and playhead mouse handlers clamp the playheads and turn pixels into
 * frame numbers; in sync mode they rebuild DMX512 from the action and effect files, with fugai
 * deciding which file each channel comes from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
{

        /// <summary>
        /// Index 4 is the only choice that shows label71 and calls ConnectToServer; any other index
        /// only hides the label again.
        /// </summary>
        void BPM_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (BPM.SelectedIndex == 4)
            {
                label71.Visible = true;
                ConnectToServer();
            }
            else
            {
                label71.Visible = false;
            }

        }
 

        /// <summary>
        /// Runs once per preview timer tick. It moves the action, background and music lines, pages
        /// both scroll areas so the line stays in view, turns the line position into a frame number
        /// and copies that frame of 演示文件 into DMX512, unless 同步预览 is checked.
        /// </summary>
        private  void 动作演示_Tick(object sender, EventArgs e)
        {
            int time=0;

            // Without music playing, the lines step one action frame per tick, which is 2 * 放大倍率
            // pixels, the same frame width used to turn the position back into a frame at the end
            // of this method.
            if (Music.PlayState != PlayStates.Play)        //判断音乐是否结束      
         {
                    动作线1.Left = 动作线1.Left + 2 * 放大倍率;
                // AutoScrollPosition.X is zero or negative once the panel is scrolled, so adding
                // it places the background line at the same spot in the visible area.
                动作背景线1.Left = 动作线1.Left + 动作层2.AutoScrollPosition.X;
                音乐线1.Left = 音乐线1.Left + 2 * 放大倍率;
                Point position = new Point();

                position = 音乐区.AutoScrollPosition;
                // Scrolls in whole pages of the width minus 100 pixels. With a width of 900 the
                // page is 800, so a line at 1650 gives 1650 / 800 = 2 and a scroll of 1600. The
                // getter returns negative values and the setter takes positive ones, which is why
                // Y goes through Math.Abs.
                position.X = (int)(动作线1.Left / (动作层2.Width - 100)) * (动作层2.Width - 100);
                position.Y = Math.Abs(动作层2.AutoScrollPosition.Y);
                音乐区.AutoScrollPosition = position;
                动作层2.AutoScrollPosition = position;
                // The ruler moves by the same negative scroll offset so its marks stay lined up
                // with the scrolled action layer.
                动作刻度.Left = 动作层2.AutoScrollPosition.X;
            }
            else
            {
                当前时间.Text = Music.GetFormatTime();
              
                // While music plays, the line follows playback progress instead of the tick count:
                // Schedule times the wave width, plus a 75 pixel margin. A Schedule of 0.5 on a
                // 4000 pixel wave gives lineX = 2075.
                double lineX = Music.Schedule *waveDisplay.Width + 75;

                

                

                  动作线1.Left = (int)lineX;
                动作背景线1.Left = (int)lineX + 动作层2.AutoScrollPosition.X;
                // The music line sits 73 pixels left of the action line, and the paging below is
                // worked out from this music-area position.
                音乐线1.Left = (int)lineX-73;
                Point position = new Point();

                position = 音乐区.AutoScrollPosition;
                position.X = 音乐线1.Left  / (音乐区.Width - 100) * (音乐区.Width - 100);
                position.Y = Math.Abs(动作层2.AutoScrollPosition.Y);
                // Stops paging once a page start would pass the last full view of the wave, so the
                // final page shows the end of the wave rather than space beyond it.
                if (position.X > waveDisplay.Width - 音乐区.Width)
                    position.X = waveDisplay.Width - 音乐区.Width+73;
                音乐区.AutoScrollPosition = position;
                动作层2.AutoScrollPosition = position;
                动作刻度.Left = 动作层2.AutoScrollPosition.X;
            }
            // Subtracts the preview column width and divides by the 2 * 放大倍率 pixels per frame.
            // With a width of 75, 放大倍率 2 and a line at 275, the frame is 200 / 2 / 2 = 50.
            time = (动作线1.Left - 效果预览.Width) / 2 / 放大倍率; //计算帧位置


            // 演示文件 holds fsize bytes per frame, so Length / fsize is the frame count; reaching it
            // wraps playback to frame 0 and puts the lines back at the start.
            if (time>=演示文件.Length / fsize)
            {
                time = 0;
                动作线1.Left = 动作预览.Width;
                音乐线1.Left = 0;
            }//结束动作复归
            // With 同步预览 checked this tick leaves DMX512 as it is; otherwise the current frame's
            // fsize bytes become the output.
            if (同步预览.Checked)
            { }
            else
                ByteCopy(DMX512, 0, 演示文件, time * fsize, fsize);//动作预览

            // A Schedule of 1 or more means the music has reached its end, so the preview is
            // switched off and its CheckedChanged handler is run with this tick's arguments.
            if ( Music.Schedule>=1)
            {
                动作预览.Checked = false;
                动作预览_CheckedChanged(sender, e);
            }
        }


        /// <summary>
        /// Hands two 512-byte blocks of 总工程, at offsets 1024 and 2048, to the import dialog and
        /// copies them back after it closes. ShowDialog blocks, so the copy-back runs only after
        /// the dialog is gone, whichever way it was closed, and SendDate stays disabled for that
        /// whole time.
        /// </summary>
        private void button33_Click(object sender, EventArgs e)
        {
          
            SendDate.Enabled = false;

            墙板码导入 dialog = new 墙板码导入(this);  //创建窗体一个对象是dialog
            ByteCopy(dialog.墙板码值, 0, 总工程, 1024, 512);//将总工程的1024-1536数组值 赋给 dialog
            ByteCopy(dialog.串口码值, 0, 总工程, 2048, 512);//将总工程的2048-2560数组值 赋给 dialog
            dialog.ShowDialog();
            ByteCopy(总工程, 1024, dialog.墙板码值, 0, 512);//将dialog的
            ByteCopy(总工程, 2048, dialog.串口码值, 0, 512);

            SendDate.Enabled = true;
        }

        private void Qadd_TextChanged(object sender, EventArgs e)
        {
            if (Qadd.Text == "")
                Qadd.Text = "1";
            if (Zadd.Text == "")
                Zadd.Text = "1";
            // Keeps the end address at or after the start address, and no more than 255 past it.
            // Setting Text here fires these handlers again. Text that is not a number is left as
            // it is until it is one.
            int start, end;
            if (!int.TryParse(Qadd.Text, out start) || !int.TryParse(Zadd.Text, out end)) return;
            // With a start of 40 and an end of 20, the end is raised to 40; with a start of 10 and
            // an end of 300, the end is pulled back to 10 + 255 = 265.
            if (int.Parse(Qadd.Text) > int.Parse(Zadd.Text))
                Zadd.Text = Qadd.Text;
            if (int.Parse(Qadd.Text) < (int.Parse(Zadd.Text) - 255))
                Zadd.Text = (int.Parse(Qadd.Text) + 255).ToString();
            if(int.Parse(Qadd.Text)>512)
                Qadd.Text="2048";
        }

        /// <summary>
        /// Applies the same rules as Qadd_TextChanged, so editing either box keeps the pair in
        /// range.
        /// </summary>
        private void Zadd_TextChanged(object sender, EventArgs e)
        {
            if (Qadd.Text == "")
                Qadd.Text = "1";
            if (Zadd.Text == "")
                Zadd.Text = "1";
            int start, end;
            if (!int.TryParse(Qadd.Text, out start) || !int.TryParse(Zadd.Text, out end)) return;
            if (int.Parse(Qadd.Text) > int.Parse(Zadd.Text))
                Zadd.Text = Qadd.Text;
            if (int.Parse(Qadd.Text) < (int.Parse(Zadd.Text) - 255))
                Zadd.Text = (int.Parse(Qadd.Text) + 255).ToString();
            if (int.Parse(Qadd.Text) > 512)
                Qadd.Text = "2048";
        }

        private void Qadd_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Turns hex text into bytes two characters at a time after removing dashes, so both
        /// "ffffffffffff" and the dash-joined UIDs shown in the lists give six bytes. An odd
        /// trailing character is dropped, and a pair that is not hex makes Convert.ToByte throw.
        /// </summary>
        private byte[] 字符转数组(string 字符)
        {
            字符 = 字符.Replace("-", "");
            byte[] 数组 = new byte[字符.Length / 2];
            for (int i = 0; i < 数组.Length; i++)
            {
                数组[i] = Convert.ToByte(字符.Substring(i * 2, 2), 16);
            }
            return 数组;
        }
        /// <summary>
        /// Builds and sends one serial frame: 0xAF, then an RDM message starting at its 0xCC start
        /// code, then a two-byte checksum. changdu counts the bytes from 0xCC through the last
        /// parameter byte, so the array is 1 + changdu + 2 long. Bytes 4-9 and 10-15 hold the
        /// destination and source UIDs, byte 21 the command class, bytes 22-23 the parameter id,
        /// and bytes from 24 on the parameter text, whose first byte is its own data length.
        /// </summary>
        private void RDM码(byte zidai,byte changdu,string mudi,string yuan, byte mingling,byte canid1,byte canid2,string canshu)
        {
            SendDate.Enabled = false;
            byte[] mudizifuji = 字符转数组(mudi);
            byte[] yuanziifuji = 字符转数组(yuan);
            byte[] canshuzifuji = 字符转数组(canshu);
            byte[] shuzi = new byte[15];
            shuzi[0] = 0xaf;
            shuzi[1] = 0xcc;
            shuzi[2] = zidai;//正反模式通道
            shuzi[3] = changdu;//长度
            // Callers pass changdu as 24 plus the parameter data length. "00" gives 24 and a
            // 27-byte frame; the 13-byte discovery parameter starting with 0x0c gives 24 + 12 = 36
            // and a 39-byte frame.
            Array.Resize(ref shuzi, 1 + shuzi[3] + 2);
            ByteCopy(shuzi, 4,mudizifuji, 0, 6);
            ByteCopy(shuzi, 0 + 4 + 6,yuanziifuji, 0, 6);
            // Bytes 16-20 (transaction number, port, message count and sub-device) are never
            // written except byte 16, which is set to zero, so all five stay zero.
            shuzi[16] = 0;
            shuzi[16 + 5] = mingling;//指令
            shuzi[16 + 6] = canid1;
            shuzi[16 + 7] = canid2;
            // Copies the data-length byte plus that many data bytes, so "0101" puts two bytes at
            // indexes 24 and 25.
            ByteCopy(shuzi, 16 + 8, canshuzifuji, 0, canshuzifuji[0] + 1);
            int 校验和 = 0;
            // Adds every byte from the 0xCC at index 1 up to index changdu into an int, so the sum
            // can pass 255 and is stored in the two trailing bytes.
            for (int i = 1; i <= shuzi[3]; i++)
            {
                校验和 = 校验和 + shuzi[i];
            }
            ByteCopy(shuzi, shuzi[3] + 1, 校验和, 2);
            byte 暂存 = shuzi[shuzi[3] + 1];
            shuzi[shuzi[3] + 1] = shuzi[shuzi[3] + 2];
            shuzi[shuzi[3] + 2] = 暂存;
            串口发送(shuzi);
        }
        /// <summary>
        /// Starts discovery by broadcasting a discovery request (command class 0x10, parameter
        /// 0x0001) whose 12 data bytes give a lower UID bound of all zeros and an upper bound of
        /// all 0xff, so any device may answer. It then resets the receive buffer and its cursor and
        /// empties the output buffer. Parsing goes to the 灯具搜索 timer, with 灯具返回 stopped so only one
        /// parser reads 串口录制.
        /// </summary>
        private void 开始搜索_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            groupBox4.Enabled = false;
            Thread.Sleep(50);
            textBox3.Text = "";
            textBox4.Text = "";
            灯具搜索列表A.Items.Clear();
            RDM码(0, 36, "ffffffffffff","fffffffffffe", 16, 0, 1, "0c000000000000ffffffffffff");
           
            搜索长度 = 4;
            录制计数 = 0;
            串口接收数 = 0;
            关闭倒计时 = 0;
            串口录制 = new byte[0];
            port.DiscardOutBuffer();
            灯具返回.Enabled = false;
            灯具搜索.Enabled = true;
        }
        /// <summary>
        /// Parses at most one frame from 串口录制 per call, starting at the cursor 录制计数. A frame is
        /// 0xAF, 0xCC, a byte at offset 3 giving the length, then the message and a two-byte
        /// checksum. A good checksum moves the cursor past the whole frame; a bad one moves it by
        /// one byte so the next call can look for another 0xAF. Bytes before an 0xAF are skipped.
        /// GET replies (command class 0x21) fill the device text boxes.
        /// </summary>
        private void 灯具返回信息()
        {
            if (串口录制.Length != 0)
            {

                // The cursor can end up past the last byte after a frame that ends exactly at the
                // end of the buffer; pulling it back keeps the index below in range.
                if (录制计数 > 串口录制.Length - 1) 录制计数 = 串口录制.Length - 1;
                if (串口录制[录制计数] == 0xaf)
                {
                    搜索长度 = 0x04;
                    // Waits until at least five bytes from the cursor are buffered, so the bytes
                    // at +1 and +3 can be read.
                    if (串口录制.Length > 搜索长度 + 录制计数)
                    {
                        if (串口录制[录制计数 + 1] == 0xCC)
                        {
                            关闭倒计时 = 0;
                            搜索长度 = 串口录制[录制计数 + 0x03];
                            // The whole frame, 0xAF, length bytes and two checksum bytes, must be
                            // buffered before it is copied.
                            if (串口录制.Length > 搜索长度 + 录制计数 + 2)
                            {
                                byte[] shuzixx = new byte[1 + 搜索长度 + 2];
                                ByteCopy(shuzixx, 0, 串口录制, 录制计数, shuzixx.Length);
                                int 校验和 = 0;
                                // Sums the same range RDM码 sums, bytes 1 through the length value,
                                // and compares it with the last two bytes read high byte first.
                                // For a length of 24 the frame is 27 bytes and the checksum is
                                // byte 25 * 256 + byte 26.
                                for (int i = 0; i < 搜索长度; i++)
                                {
                                    校验和 += shuzixx[i + 1];
                                }
                                int 校验 = 0;

                                校验 = shuzixx[shuzixx.Length - 2] * 256 + shuzixx[shuzixx.Length - 1];


                                if (校验 == 校验和)
                                {
                                    // A GET reply: byte 24 is the reply data length and the data
                                    // starts at byte 25, so 修改通长 holds only the parameter data.
                                    // Byte 23, the low byte of the parameter id, picks the
                                    // decoding below.
                                    if (shuzixx[21] == 0x21)
                                    {
                                        byte[] 修改通长 = new byte[(int)shuzixx[24]];
                                        ByteCopy(修改通长, 0, shuzixx, 25, 修改通长.Length);
                                        if (shuzixx[23] == 0x82)
                                        {
                                            // The text is kept in xinghao because the 0x60 reply,
                                            // requested after it, shows it in textBox3; NUL
                                            // padding is removed first.
                                            xinghao = System.Text.Encoding.Default.GetString(修改通长);
                                            xinghao = xinghao.Replace("\0", "");
                                            xinghao = "产品型号:" + xinghao;
                                        }
                                        if (shuzixx[23] == 0x60)
                                        {
                                            textBox3.Text = "";
                                            textBox4.Text = "";
                                            // The maker code is the first two bytes of the source
                                            // UID as four hex digits plus "h", the five-character
                                            // form 代入公司表格 compares against; no match gives an
                                            // empty name.
                                            string 厂商 = shuzixx[10].ToString("X2") + shuzixx[11].ToString("X2") + "h";
                                            厂商 = 代入公司表格(厂商);
                                            string 厂商行 = "厂商:" + 厂商;
                                            string 版本行 = "软件版本:" + 修改通长[6].ToString() + "." + 修改通长[7].ToString() + "." + 修改通长[8].ToString() + "."+ 修改通长[9].ToString();
                                            // dangqianTd keeps the channel count from data byte
                                            // 11; 获取通道信息_Click later sends one request per
                                            // channel.
                                            dangqianTd = 修改通长[11];
                                            string 通道数行 = "通道数:" + 修改通长[11].ToString();
                                            // The DMX address is data bytes 14 and 15, high byte
                                            // first: 0x01 and 0x2C give 300.
                                            string 地址行 = "DMX地址:" + (修改通长[14] * 256 + 修改通长[15]).ToString();
                                            修改地址.Text = (修改通长[14] * 256 + 修改通长[15]).ToString();

                                            修改通道.Items.Clear();
                                            
                                            // Data byte 13 is the number of modes and byte 12 the
                                            // current mode counted from 1. With 3 modes and a
                                            // current mode of 2, the list is 模式1 to 模式3 and index
                                            // 1 is selected.
                                            for (int i = 0; i < 修改通长[13]; i++)
                                            {
                                                修改通道.Items.Add("模式" + (i+1).ToString());
                                            }

                                            if(修改通道.Items.Count!=0)
                                                修改通道.SelectedIndex= 修改通长[12]-1;

                                            textBox3.Text = 厂商行 + "\r\n\r\n" + xinghao + "\r\n\r\n" + 版本行 + "\r\n\r\n" + 通道数行 + "\r\n\r\n" + 地址行;
                                        }
                                        // A channel-name reply (requested as parameter 0x0121).
                                        // Data bytes 0-1 are the slot number and the rest is the
                                        // name. Each reply appends one numbered line to xiangxi
                                        // and biaohao counts the lines; both are reset by
                                        // 获取通道信息_Click.
                                        if (shuzixx[23] == 0x21)
                                        {
                                            textBox4.Text = "";
                                            string 通道数行 = "通道数:" + 修改通长[1].ToString();
                                            byte[] 通道属性 = new byte[修改通长.Length - 2];
                                            ByteCopy(通道属性, 0, 修改通长, 2, 通道属性.Length);
                                            string 名称 = System.Text.Encoding.Default.GetString(通道属性);
                                            名称 = 名称.Replace("\0", "");
                                            xiangxi = xiangxi + "\r\n" + biaohao.ToString() + "." + 名称;
                                            biaohao++;
                                            textBox4.Text = 通道数行 + "\r\n\r\n" + xiangxi;
                                        }
                                    }
                                    // Skips the 0xAF, the length-counted bytes and the two
                                    // checksum bytes, landing on the first byte after this frame.
                                    录制计数 = 录制计数 + 1 + 搜索长度+2 ;
                                }
                                else
                                    录制计数++;
                            }

                        }
                        
                    }
                }
                else
                {
                    // Moves the cursor to the next 0xAF or to the end of the buffer; the loop
                    // tests the cursor itself, and j only bounds how many steps are taken.
                    for (int j = 录制计数; j < 串口录制.Length; j++)
                    {
                        if (串口录制[录制计数] == 0xaf)
                        {
                            break;
                        }
                        录制计数++;
                    }
                }

            }
        }
        /// <summary>
        /// Timer step for discovery. It counts idle ticks, parses one frame the way 灯具返回信息 does but
        /// also lists discovery replies, and reads status bytes between frames. The search ends
        /// after more than 80 idle ticks, on a 0x02 status, or on a 0x00 status while searching.
        /// Each end broadcasts parameter 0x0003, enables groupBox4 and stops this timer.
        /// </summary>
        private void 灯具搜索_Tick(object sender, EventArgs e)
        {
            关闭倒计时++;
            // 关闭倒计时 is reset whenever a frame header arrives, so this branch fires only after 81
            // ticks in a row with no new header.
            if (关闭倒计时 > 80)
            {
                搜索状态.Text = "搜索完成";
                搜索状态.ForeColor = Color.Blue;
                RDM码(1, 24, "ffffffffffff", "fffffffffffe", 16, 0, 3, "00");
                groupBox4.Enabled = true;
                灯具搜索.Enabled = false;
            }

            if (串口录制.Length != 0)
            {

                if (录制计数 > 串口录制.Length - 1) 录制计数 = 串口录制.Length - 1;
                if (串口录制[录制计数] == 0xaf)
                {
                    搜索长度 = 0x04;
                    if (串口录制.Length > 搜索长度 + 录制计数)
                    {
                        if (串口录制[录制计数 + 1] == 0xCC)
                        {
                            关闭倒计时 = 0;
                            搜索长度 = 串口录制[录制计数 + 0x03];
                            if (串口录制.Length > 搜索长度 + 录制计数 + 2)
                            {
                                byte[] shuzixx = new byte[1 + 搜索长度 + 2];
                                ByteCopy(shuzixx, 0, 串口录制, 录制计数, shuzixx.Length);
                                int 校验和 = 0;
                                for (int i = 0; i < 搜索长度; i++)
                                {
                                    校验和 += shuzixx[i + 1];
                                }
                                int 校验 = 0;
                                校验 = shuzixx[shuzixx.Length - 2] * 256 + shuzixx[shuzixx.Length - 1];


                                if (校验 == 校验和)
                                {
                                    // A discovery reply (command class 0x11, parameter 0x0001).
                                    // The responder's UID in bytes 10-15 is shown as six
                                    // dash-joined hex pairs, which 字符转数组 turns back into bytes
                                    // when the device is addressed. Rows are numbered from the
                                    // current row count plus one.
                                    if (shuzixx[21] == 0x11 && shuzixx[23] == 0x01)
                                    {
                                        string 设备ID = "";
                                        for (int i = 0; i < 6; i++)
                                        {
                                            设备ID = 设备ID + shuzixx[10 + i].ToString("X2") + "-";
                                        }
                                        设备ID = 设备ID.Substring(0, 设备ID.Length - 1);
                                        ListViewItem 行 = 灯具搜索列表.Items.Add((灯具搜索列表.Items.Count + 1).ToString());                //在listview里面增加新的一行
                                        行.SubItems.Add(设备ID);
                                    }
                                    if (shuzixx[21] == 0x21)
                                    {
                                        byte[] 修改通长 = new byte[(int)shuzixx[24]];
                                        ByteCopy(修改通长, 0, shuzixx, 25, 修改通长.Length);
                                        if (shuzixx[23] == 0x60)
                                        {
                                            textBox3.Text = "";
                                            textBox4.Text = "";
                                            string 厂商 = shuzixx[10].ToString("X2") + shuzixx[11].ToString("X2") + "h";
                                            厂商 = 代入公司表格(厂商);
                                            string 厂商行 = "厂家:" + 厂商;
                                            string 版本行 = "软件版本:" + 修改通长[6].ToString() + "." + 修改通长[7].ToString() + "." + 修改通长[8].ToString()+"."+ 修改通长[9].ToString();
                                            dangqianTd = 修改通长[11];

                                            string 通道数行 = "通道数:" + 修改通长[11].ToString();
                                            string 地址行 = "DMX地址:" + (修改通长[14] * 256 + 修改通长[15]).ToString();
                                            修改地址.Text = (修改通长[14] * 256 + 修改通长[15]).ToString();
                                            修改通道.Items.Clear();
                                            for (int i = 0; i < 修改通长[13]; i++)
                                            {
                                                修改通道.Items.Add("模式" + (i + 1).ToString());
                                            }

                                            if (修改通道.Items.Count != 0)
                                                修改通道.SelectedIndex = 修改通长[12]-1 ;
                                            textBox3.Text = 厂商行 + "\r\n\r\n" + 版本行 + "\r\n\r\n" + 通道数行 + "\r\n\r\n" + 地址行;
                                        }
                                        if (shuzixx[23] == 0x21)
                                        {
                                            textBox4.Text = "";
                                            string 通道数行 = "通道数:" + 修改通长[1].ToString();
                                            byte[] 通道属性 = new byte[修改通长.Length - 2];
                                            ByteCopy(通道属性, 0, 修改通长, 2, 通道属性.Length);
                                            string 名称 = System.Text.Encoding.Default.GetString(通道属性);
                                            名称 = 名称.Replace("\0", "");
                                            xiangxi = xiangxi + "\r\n"+ biaohao.ToString() + "." + 名称;
                                            biaohao++;
                                            textBox4.Text = 通道数行 + "\r\n\r\n" + xiangxi;
                                        }
                                    }
                                    录制计数 = 录制计数 + 1 + 搜索长度 + 2 ;
                                }
                                else
                                    录制计数++;
                            }
                        }
                        
                    }
                }
                else
                {
                    // Between frames the device sends single status bytes. 0x0e marks the search
                    // as running; while the status text says so, 0x02 ends it as complete and 0x00
                    // ends it as finding nothing. The text of 搜索状态 is the only record of that
                    // state, so a 0x02 or 0x00 before any 0x0e is skipped like any other byte.
                    for (int j = 录制计数; j < 串口录制.Length; j++)
                    {
                        if (串口录制[录制计数] == 0x0 && 搜索状态.Text == "正在搜索..")
                        {
                            搜索状态.Text = "没有搜索到设备";
                            搜索状态.ForeColor = Color.Red;
                            RDM码(1, 24, "ffffffffffff", "fffffffffffe", 16, 0, 3, "00");

                            groupBox4.Enabled = true;
                            灯具搜索.Enabled = false;
                            break;
                        }
                        if (串口录制[录制计数] == 0x0e)
                        {
                            搜索状态.Text = "正在搜索..";
                            搜索状态.ForeColor = Color.Green;
                        }
                        else if (串口录制[录制计数] == 0x2 && 搜索状态.Text == "正在搜索..")
                        {
                            搜索状态.Text = "搜索完成.";
                            搜索状态.ForeColor = Color.Green;
                            灯具搜索.Enabled = false;
                            RDM码(1, 24, "ffffffffffff", "fffffffffffe", 16, 0, 3, "00");
                            groupBox4.Enabled = true;
                            break;
                        }
                        if (串口录制[录制计数] == 0xaf)
                        {
                            break;
                        }
                        录制计数++;
                    }
                }

            }
        }
        /// <summary>
        /// Selecting a device in 灯具搜索列表A resets the receive state, starts the 灯具返回 parser and sends
        /// three GET requests (command class 0x20) to the chosen UID, for parameters 0x0081, 0x0082
        /// and 0x0060, 50 ms apart. xinghao is reset because the 0x82 reply fills it and the 0x60
        /// reply shows it. Any exception in here is caught and dropped.
        /// </summary>
        private void 灯具搜索列表_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (灯具搜索列表A.SelectedItems.Count > 0)
                {
                    textBox3.Text = "";
                    textBox4.Text = "";
                    搜索长度 = 0x04;
                    录制计数 = 0;
                    串口接收数 = 0;
                    xinghao = "产品型号:";
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    //发送           
                    RDM码(1, 24, 灯具搜索列表A.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 129, "00");
                    Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表A.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x82, "00");
                    Thread.Sleep(50);
                    RDM码(1, 24, 灯具搜索列表A.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }
            catch { }
        }

        

        /// <summary>
        /// Sends a SET (command class 0x30) of parameter 0x00F0 with two data bytes, high byte
        /// first; an address of 300 gives "02012C" and a length of 26. After 300 ms it asks for
        /// device info again, so the 灯具返回 parser refreshes the address shown. int.Parse throws on
        /// text that is not a number.
        /// </summary>
        private void 修改地址按钮_Click(object sender, EventArgs e)
        {
            if (修改地址.Text != "")
            {
                if (灯具搜索列表.SelectedItems.Count > 0)
                {
                    搜索长度 = 0x04;
                    录制计数 = 0;
                    串口接收数 = 0;
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    string 参数 = "02" + (int.Parse(修改地址.Text) / 0x100).ToString("X2") + (int.Parse(修改地址.Text) % 0x100).ToString("X2");
                    //发送           
                    RDM码(1, 26, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 48, 0, 0xf0, 参数);
                    Thread.Sleep(300);
                    RDM码(1, 24, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }
        }

        private void 修改通道_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends a SET of parameter 0x00E0 with one data byte, the chosen mode counted from 1, so
        /// index 0 sends "0101" with a length of 24 + 1 = 25. The 0x0060 request that follows
        /// refreshes the mode and channel count shown.
        /// </summary>
        private void 修改通道按钮_Click(object sender, EventArgs e)
        {
            if (修改通道.Text != "")
            {
                if (灯具搜索列表.SelectedItems.Count > 0)
                {
                    搜索长度 = 0x04;
                    录制计数 = 0;
                    串口接收数 = 0;
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    string 参数 = "01" + (修改通道.SelectedIndex + 1).ToString("X2");
                    //发送           
                    RDM码(1, 25, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 48, 0, 0xe0, 参数);
                    Thread.Sleep(300);
                    RDM码(1, 24, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0, 0x60, "00");
                }
            }
           
        }

        /// <summary>
        /// A SET of parameter 0x1000 with one data byte of 1; 单独点歌关 sends the same request with 0.
        /// </summary>
        private void 单独点歌开_Click(object sender, EventArgs e)
        {
            if (灯具搜索列表.SelectedItems.Count > 0)
            {
                RDM码(1, 25, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 48, 0x10, 0, "0101");
            }
        }

        private void 单独点歌关_Click(object sender, EventArgs e)
        {

            if (灯具搜索列表.SelectedItems.Count > 0)
            {
                RDM码(1, 25, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 48, 0x10, 0, "0100");
            }

        }

        /// <summary>
        /// Sends parameter 0x0002 with the discovery command class to the selected UID alone.
        /// </summary>
        private void 单个mute_Click(object sender, EventArgs e)
        {

            if (灯具搜索列表.SelectedItems.Count > 0)
            {
                RDM码(1, 24, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 16, 0, 2, "00");
            }

        }

        /// <summary>
        /// Broadcasts parameter 0x0003 with the discovery command class to every UID; each way a
        /// search ends sends this same frame.
        /// </summary>
        private void 解除所有Mute_Click(object sender, EventArgs e)
        {
            RDM码(1, 24, "ffffffffffff", "fffffffffffe", 16, 0, 3, "00");
        }
        /// <summary>
        /// Looks up a maker name from the first sheet of the spreadsheet file RDM.dll. A match
        /// compares the first five characters of the Hex column with 厂商码, for example "1234h". No
        /// match, or any error such as a missing file or OleDb provider, returns an empty string.
        /// </summary>
        private string 代入公司表格(string 厂商码)
        {

            string result = "";
            try
            {
                string path = 根目录 + @"\宏素材\RDM.dll";//写入原素材Excel地址
                DataTable dt = null;
                // HDR=Yes takes the first row as column names, which is how the Hex and Company
                // columns are found, and IMEX=1 reads mixed-type columns as text.
                OleDbConnection conn = new OleDbConnection(string.Format("Provider=Microsoft.Ace.OleDb.12.0;Data Source={0};Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'", path)); //连接字符串
                if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                System.Data.DataTable sheetsName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);  //得到所有sheet的名字
                string firstSheetName = sheetsName.Rows[0]["TABLE_NAME"].ToString().Trim();  //得到第一个sheet的名字
                string sql = "select * from [" + firstSheetName + "]";                           //查询字符串
                OleDbDataAdapter ada = new OleDbDataAdapter(sql, conn);
                DataSet set = new DataSet();
                ada.Fill(set);
                dt = set.Tables[0];
                conn.Close();

                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string hex = dt.Rows[i]["Hex"].ToString();
                        if (hex.Length > 5)
                            hex = hex.Substring(0, 5);//截取前5字符串
                        if (厂商码 == hex)
                        {
                            result = dt.Rows[i]["Company"].ToString();
                            break;
                        }
                    }
                }

                return result;

            }
            catch
            {
                result = "";
                return result;
            }

        }
        /// <summary>
        /// Asks the selected device for each channel's name: one GET of parameter 0x0121 per
        /// channel, with two data bytes holding the channel number from 1, so channel 5 sends
        /// "020005". dangqianTd comes from the last device-info reply, which is also the only place
        /// 修改通道 gets its items. The replies are collected by the 灯具返回 timer into xiangxi and
        /// numbered by biaohao.
        /// </summary>
        private void 获取通道信息_Click(object sender, EventArgs e)
        {
            if (修改通道.Text != "")
            {
                if (灯具搜索列表.SelectedItems.Count > 0)
                {
                    textBox4.Text = " ";

                    xiangxi = "通道属性:";
                    
                    搜索长度 = 0x04;
                    录制计数 = 0;
                    串口接收数 = 0;
                    关闭倒计时 = 0;
                    串口录制 = new byte[0];
                    biaohao = 1;
                    port.DiscardOutBuffer();
                    灯具返回.Enabled = true;
                    //发送
                    for (int i = 0; i < dangqianTd; i++)
                    {
                        string 参数 = "0200" + (i + 1).ToString("X2");
                        RDM码(1, 26, 灯具搜索列表.SelectedItems[0].SubItems[1].Text, "fffffffffffe", 32, 0x01, 0x21, 参数);
                        Thread.Sleep(50);
                    }
                }
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {

        }

        private void button34_Click(object sender, EventArgs e)
        {
            ListViewItem 行 = 灯具搜索列表A.Items.Add((灯具搜索列表A.Items.Count + 1).ToString());                //在listview里面增加新的一行
            行.SubItems.Add("xxxxxx");
        }

        /// <summary>
        /// Each tick parses at most one frame, so a burst of replies is used up over several ticks;
        /// the timer stops after more than 80 ticks with no new frame header.
        /// </summary>
        private void 灯具返回_Tick(object sender, EventArgs e)
        {
            关闭倒计时++;
            if (关闭倒计时 > 80)
            {
                灯具返回.Enabled = false;
            }
            灯具返回信息();
        }

        private void textBox3_TextChanged(object sender, EventArgs e)
        {

        }

        private void 效果刻度_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Dragging on the effect ruler moves the effect playhead, holding it between 76 and one
        /// effect frame (4 * 放大倍率 pixels) before the right edge of the furthest effect label.
        /// </summary>
        private void 效果刻度_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X;
                if (x < 76) x = 76;
                if (x > 效果播放最大值- 4*放大倍率) x = 效果播放最大值 - 4 * 放大倍率;
                播放起始线2.Left = x;
            }

        }

        /// <summary>
        /// Before a drag, 效果播放最大值 is raised to the right edge of the furthest effect label that is
        /// not a 滑步 label; this only raises the value, never lowers it. 生成点击同步文件 is then called, as
        /// in each MouseDown handler here.
        /// </summary>
        private void 效果刻度_MouseDown(object sender, MouseEventArgs e)
        {
            foreach (Control ctr in 效果层背景.Controls)
            {
                if (ctr is Label&ctr.BackColor!= 滑步颜色)
                {
                    int labelPosition = ctr.Left + ctr.Width;
                    if (labelPosition > 效果播放最大值)
                        效果播放最大值 = labelPosition;
                }
            }
            生成点击同步文件();
             
          }

        private void 动作刻度_Paint_1(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Works like the effect ruler, but the limit is the action maximum itself, and the music
        /// start line follows, shifted by the music area's negative scroll offset.
        /// </summary>
        private void 动作刻度_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X;
                if (x < 76) x = 76;
                if (x > 动作播放最大值) x = 动作播放最大值 ;
                播放起始线1.Left = x;
                音乐起始线1.Left = x+ 音乐区.AutoScrollPosition.X; 
            }
        }

        /// <summary>
        /// Unlike 播放起始线1_MouseDown, this counts every Label toward 动作播放最大值, 滑步 labels included.
        /// </summary>
        private void 动作刻度_MouseDown(object sender, MouseEventArgs e)
        {
            foreach (Control ctr in 动作层背景.Controls)//获取动作区最大值
            {
                if (ctr is Label  )
                {
                    int labelPosition = ctr.Left + ctr.Width;
                    if (labelPosition > 动作播放最大值)
                        动作播放最大值 = labelPosition;
                }
            }
            生成点击同步文件();
        }

        /// <summary>
        /// On release the playhead is clamped as during the drag, both playheads become frame
        /// numbers, and in sync mode DMX512 is rebuilt from zeros. The action frame of 定点同步演示 goes
        /// only to channels whose fugai byte at that action frame is nonzero; the effect frame of
        /// 定点演示文件 goes to the channels listed in tongbufugai that fugai leaves unmarked.
        /// </summary>
        private void 效果刻度_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X;
                if (x < 76) x = 76;
                if (x > 效果播放最大值 -4*放大倍率) x = 效果播放最大值 - 4*放大倍率;
                播放起始线2.Left = x;
            }

            
            // Action frames are 2 * 放大倍率 pixels wide after the preview column; effect frames are 4
            // * 放大倍率 after a 75 pixel margin. With 放大倍率 1, an effect playhead at 175 is frame 25.
            int timeL = (播放起始线1.Left - 效果预览.Width) / 2 / 放大倍率;//求出动作的帧位置
            int timeE = (播放起始线2.Left - 75) / 4 / 放大倍率;//求出效果的帧位置
        
            if (label27.Text.Length > 3)     //判断是否开启了同步模式
            {
               
                byte[] effect_DATA = new byte[fsize];//缓存效果
                byte[] action_DATA = new byte[fsize];//缓存动作 
                DMX512 = new byte[fsize];//清空输出区
                

                // Both tests must hold, so a file of 2048 bytes or less writes nothing.
                if (timeL * fsize <= 定点同步演示.Length & 定点同步演示.Length > 2048)//判断帧是否超出界限                  ---动作和效果有覆盖
                {

                     if (timeL >= 定点同步演示.Length / fsize)    //结束动作区自动回放
                    {
                        timeL = 0;  //复位时间指针
                        动作线1.Left = 动作预览.Width;
                        动作背景线1.Left = 动作预览.Width;
                        音乐线1.Left = 0;
                    }


                    byte[] shou_HUABU ;
                    action_DATA = new byte[fsize];
                    ByteCopy(action_DATA, 0, 定点同步演示, timeL*fsize, fsize);//读帧
                    // With 滑步 on (进入滑步 > 0) the action frame is applied only when 是否跟随动作 is 0;
                    // with it off the frame is always applied. Either way, fugai picks the
                    // channels.
                    if (进入滑步 > 0)//判断活步是否开启
                    {
                        if (是否跟随动作 == 0)
                        {
                            shou_HUABU = new byte[fsize];
                            ByteCopy(shou_HUABU, 0, fugai, timeL * fsize, fsize);//读帧
                            for (int j = 0; j < fsize; j++)
                            {
                                if (shou_HUABU[j] > 0)
                                    DMX512[j] = action_DATA[j];
                            }
                        }
                    }
                    else
                    {


                        shou_HUABU = new byte[fsize];
                        ByteCopy(shou_HUABU, 0, fugai, timeL * fsize, fsize);//读帧
                        for (int j = 0; j < fsize; j++)
                        {
                            if (shou_HUABU[j] > 0)
                                DMX512[j] = action_DATA[j];
                        }
                    }



                }
                if (timeE * fsize < 定点演示文件.Length  & 定点演示文件.Length > 2048) //判断效果帧是否超出界限
                {
                    effect_DATA = new byte[fsize];

                    List<int> effectChannels = new List<int>();
                        foreach (int i in tongbufugai)
                        {
                            effectChannels.Add(i);
                        }
                 // Channels marked in fugai at the action frame are taken out of the effect list.
                 // This is the same test the action block uses to pick its channels, so the effect
                 // fills the unmarked channels of tongbufugai.
                 ; byte[] overlay = new byte[fsize];
                    ByteCopy(overlay, 0, fugai, timeL * fsize, fsize);//读帧

                    ByteCopy(effect_DATA, 0, 定点演示文件, timeE * fsize, fsize);
                 
                    for (int i = 0; i < fsize ; i++)
                    {
                        if ( overlay[i]>0 )
                            effectChannels.Remove(i);
                    }

                    foreach (int i in effectChannels)
                    {
                        DMX512[i] = effect_DATA[i];
                    }
                }
                
            }
        }

        /// <summary>
        /// Performs the same rebuild as 效果刻度_MouseUp for a release on the action ruler, but writes
        /// the effect before the action; fugai splits the channels the same way. Here the wrap to
        /// frame 0 happens before both blocks.
        /// </summary>
        private void 动作刻度_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X;
                if (x < 76) x = 76;
                if (x > 动作播放最大值 ) x = 动作播放最大值 ;
                播放起始线1.Left = x;
                音乐起始线1.Left = x + 音乐区.AutoScrollPosition.X; ;
            }


            int timeE = (播放起始线2.Left - 75) / 4 / 放大倍率;//求出效果的帧位置
            int timeL = (播放起始线1.Left - 效果预览.Width) / 2 / 放大倍率;//求出动作的帧位置


            if (label27.Text.Length > 3)     //判断是否开启了同步模式
            {
                DMX512 = new byte[fsize];//清空输出区
                if (timeL >= 定点同步演示.Length / fsize)    //结束动作区自动回放
                {
                    timeL = 0;  //复位时间指针
                    动作线1.Left = 动作预览.Width;
                    动作背景线1.Left = 动作预览.Width;
                    音乐线1.Left = 0;
                }
                if (timeE * fsize <= 定点演示文件.Length & 定点演示文件.Length > 2048) //判断帧是否超出界限
                {

                        byte[] effect_DATA = new byte[fsize];
                    byte[] overlay = new byte[fsize];
                    List<int> effectChannels = new List<int>();
                        foreach (int i in tongbufugai)
                        {
                            effectChannels.Add(i);
                        }

                    ByteCopy(overlay, 0, fugai, timeL * fsize, fsize);//读帧

                    ByteCopy(effect_DATA, 0, 定点演示文件, timeE * fsize, fsize);
                  
                    for (int i = 0; i < fsize ; i++)
                    {
                        if ( overlay[i]>0 )
                            effectChannels.Remove(i);
                    }

                    foreach (int i in effectChannels)
                    {
                        DMX512[i] = effect_DATA[i];
                    }
                }
                if (timeL * fsize <= 定点同步演示.Length & 定点同步演示.Length> 2048)//判断帧是否超出界限                  ---动作和效果有覆盖
                {



                    byte[] action_DATA = new byte[fsize];
                    byte[] shou_HUABU ;
                    ByteCopy(action_DATA, 0, 定点同步演示, timeL*fsize, fsize);//读帧
                    if (进入滑步 > 0)//判断活步是否开启
                    {
                        if (是否跟随动作 == 0)
                        {
                            shou_HUABU = new byte[fsize];
                            ByteCopy(shou_HUABU, 0, fugai, timeL * fsize, fsize);
                            for (int j = 0; j < fsize; j++)
                            {
                                if (shou_HUABU[j] > 0)
                                    DMX512[j] = action_DATA[j];
                            }
                        }
                    }
                    else
                    {


                        shou_HUABU = new byte[fsize];
                        ByteCopy(shou_HUABU, 0, fugai, timeL * fsize, fsize);
                        for (int j = 0; j < fsize; j++)
                        {
                            if (shou_HUABU[j] > 0)
                                DMX512[j] = action_DATA[j];
                        }
                    }



                }
            }
        }

        /// <summary>
        /// Starts dragging the effect playhead itself. The maximum is refreshed as on the ruler,
        /// and dx keeps the grab point in the line's own coordinates.
        /// </summary>
        private void 播放起始线2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {

                foreach (Control ctr in 效果层背景.Controls)
                {
                    if (ctr is Label & ctr.BackColor != 滑步颜色)
                    {
                        int labelPosition = ctr.Left + ctr.Width;
                        if (labelPosition > 效果播放最大值)
                            效果播放最大值 = labelPosition;
                    }
                }
              
                dx = e.X;
                生成点击同步文件();
            }
        }

        private void 播放起始线2_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X - dx + 播放起始线2.Left;
                if (x < 76) x = 76;
                if (x > 效果播放最大值 - 4*放大倍率) x = 效果播放最大值 - 4 * 放大倍率;
                播放起始线2.Left = x;
            }
        }

        /// <summary>
        /// Releasing the effect playhead only rewrites the effect channels of DMX512; the buffer is
        /// not cleared and no action frame is written. timeL is raised to 1 so the fugai frame read
        /// at timeL - 1 never starts at a negative offset.
        /// </summary>
        private void 播放起始线2_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int timeL = (播放起始线1.Left - 效果预览.Width) / 2 / 放大倍率;//求出动作的帧位置
                    if (timeL == 0)
                        timeL = 1;

                int timeE = (播放起始线2.Left - 75) / 4 / 放大倍率;//求出效果的帧位置
                if (label27.Text.Length > 3)     //判断是否开启了同步模式
                {
                    if (timeE * fsize < 定点演示文件.Length & 定点演示文件.Length > 2048) //判断帧是否超出界限
                    {
                            List<int> effectChannels = new List<int>();
                            foreach (int i in tongbufugai)
                            {
                                effectChannels.Add(i);


                            }


                            byte[] effect_DATA = new byte[fsize];
                            byte[] overlay = new byte[fsize];
                            ByteCopy(overlay, 0, fugai, (timeL - 1) * fsize, fsize);//读帧
                            ByteCopy(effect_DATA, 0, 定点演示文件, timeE * fsize, fsize);

                            for (int i = 0; i < fsize ; i++)
                            {
                            if (overlay[i]>0 )
                                effectChannels.Remove(i);
                        }

                        foreach (int i in effectChannels)
                        {
                            DMX512[i] = effect_DATA[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does what 播放起始线2_MouseDown does, for the action playhead, counting only labels that are
        /// not 滑步 labels.
        /// </summary>
        private void 播放起始线1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {

                foreach (Control ctr in 动作层背景.Controls)//获取动作区最大值
                {
                    if (ctr is Label & ctr.BackColor != 滑步颜色)
                    {
                        int labelPosition = ctr.Left + ctr.Width;
                        if (labelPosition > 动作播放最大值)
                            动作播放最大值 = labelPosition;
                    }
                }
               
                dx = e.X;
                生成点击同步文件();
            }
        }

        /// <summary>
        /// Moves the action playhead by the pointer's movement since the grab, clamps it to 76
        /// through 动作播放最大值, and keeps the music start line at the same spot in the scrolled music
        /// area.
        /// </summary>
        private void 播放起始线1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int x = e.X - dx + 播放起始线1.Left;
                if (x < 76) x = 76;
                if (x > 动作播放最大值 ) x = 动作播放最大值 ;
                播放起始线1.Left = x;
                音乐起始线1.Left = x+ 音乐区.AutoScrollPosition.X; ;
            }
        }
        }
    }
