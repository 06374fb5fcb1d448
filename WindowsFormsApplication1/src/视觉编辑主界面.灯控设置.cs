/*
 * Event handlers of the main editor that edit lighting-control parameters and the project image
 * 总工程, send parts of it over the serial port, mirror recorded axis values, and manage the
 * temporary fixture library and custom attribute names. Most handlers write one byte into 灯控参数 or
 * a block of 总工程 at a fixed offset. The code tables go through the 墙板码导入 dialog as copies of two
 * 0x200-byte blocks, which are copied back afterwards. Outgoing packets share one frame: a header,
 * the payload, and a last byte holding the low eight bits of the sum of every byte between the
 * first byte and that checksum. Custom names live in three parallel arrays and a GB2312 text file,
 * which 加载自定义参数 and 保存自定义参数 keep in step with listView1.
 */
using System;
using DemoControls;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Threading;
using NAudio.CoreAudioApi;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Media;
using System.CodeDom;


namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Clears 鼠标按住 when any button is released. The material menu opens only on a right click
        /// while LightGroup has a selection, at the cursor position inside the list.
        /// </summary>
        private void 滑步跑马素材1_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;

            if (LightGroup.SelectedItems.Count > 0)
            {
                if (e.Button == MouseButtons.Right)
                {
                    素材修改.Show(滑步跑马素材1, e.Location);
                }
            }
        }
        /// <summary>
        /// Runs on every move event while the left button is held, so a drag calls Dmx步数保存 and then
        /// 演示512 repeatedly rather than once on release.
        /// </summary>
        private void lTrackBar1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
              Dmx步数保存(); 
                演示512();
               
            }
        }
   

        /// <summary>
        /// Toggles the clicked cell between the qiyong and jinyong texts, then rebuilds all 24
        /// scene flags from row 0, columns 1 to 24.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView1.SelectedCells[0].Value == qiyong)
            {


                dataGridView1.SelectedCells[0].Value = jinyong;

            }
            else if (dataGridView1.SelectedCells[0].Value == jinyong)
            {
             

                dataGridView1.SelectedCells[0].Value = qiyong;
            }
            for (int i = 1; i <= 24; i++)
            {

                if (dataGridView1[i, 0].Value.ToString() == qiyong)
                {
                    // Keeps the high nibble and sets the low nibble to 1 for an enabled column:
                    // 0x35 becomes 0x31, while the else branch turns it into 0x30.
                    场景调光使能[i - 1] = (byte)((场景调光使能[i - 1] & 0xf0) + 1);
                }
                else 场景调光使能[i - 1] = (byte)(场景调光使能[i - 1] & 0xf0);
            }
        }

        private void dataGridView2_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Same toggle as dataGridView1, but row 1, columns 1 to 8 are packed into a single bit
            // mask.
            if (dataGridView2.SelectedCells[0].Value == qiyong)
            {
                dataGridView2.SelectedCells[0].Value = jinyong;

            }
            else if (dataGridView2.SelectedCells[0].Value == jinyong)
            {
                dataGridView2.SelectedCells[0].Value = qiyong;
            }
            int mask = 0x00;
            for (int i = 0; i <= 7; i++)
            {
                if (dataGridView2[i + 1, 1].Value.ToString() == qiyong)
                {
                    // Column i + 1 sets bit i, so enabling columns 1 and 3 gives 0b101 and
                    // 灯控参数[45] becomes 5.
                    mask = mask + (0x1 << i);
                }
            }

            灯控参数[45] = (byte)mask;
        }

        private void 调光通道1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {

            // Every edit in the grid is written straight back through 保存调光通道.
            保存调光通道();

        }

        private void X1_TextChanged(object sender, EventArgs e)
        {

        }

        private void panel2_Paint(object sender, PaintEventArgs e)
        {

        }

  

        private void 点歌系统_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The +1 stores the first list entry as 1, whereas 默认场景 below stores its zero-based
            // index unchanged.
            灯控参数[42] = (byte)(点歌系统.SelectedIndex + 1);
        }

        private void 默认场景_SelectedIndexChanged(object sender, EventArgs e)
        {
            灯控参数[39] = (byte)默认场景.SelectedIndex;
        }

        private void 墙板系统12_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Offsets 43 and 44 use the same one-based encoding as 点歌系统.
            灯控参数[43] = (byte)(墙板系统12.SelectedIndex + 1);
        }

        private void 墙板系统5_SelectedIndexChanged(object sender, EventArgs e)
        {
            灯控参数[44] = (byte)(墙板系统5.SelectedIndex + 1);
        }

        private void 调光_CheckedChanged(object sender, EventArgs e)
        {
            if (调光.Checked)
            {
                灯控参数[46] = 1;
            }
            else 灯控参数[46] = 0;
        }

        private void 音频自动场景_CheckedChanged(object sender, EventArgs e)
        {
            if (音频自动场景.Checked) 灯控参数[40] = 1;
            else 灯控参数[40] = 0;
        }

        private void 调光通道1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Deletes the selected non-audio effect from 总工程 and renumbers everything that refers to
        /// later effects. The effect count is kept at 0x6000. The table at 0x6002 holds one
        /// two-byte start page per effect, plus a final entry marking the end of the data, and each
        /// page is 4096 bytes. Nothing happens unless an item is selected and at least two exist.
        /// </summary>
        private void button15_Click(object sender, EventArgs e)
        {
            if (非音频列表.SelectedItems.Count > 0 && 非音频列表.Items.Count > 1)
            {

                int removedPages, startPage;
                int entry = 0, endPage;
                int j, i,k;

                // 删除状态 stays true while the table and selectors are rewritten, and it is cleared
                // at the end on both paths.
                删除状态 = true;
                // The stored effect count is decremented before the page table is touched.
                i = ByteCopy(0, 总工程, 0x6000, 2);
                i--;
                ByteCopy(ref 总工程, 0x6000, i, 2);
                i = 非音频列表.SelectedItems[0].Index;
                // Entry i is where the effect starts and entry i + 1 is where the next one starts;
                // for example, entries 10 and 14 give removedPages 4.
                endPage = ByteCopy(0, 总工程, 0x6002 + ((i + 1) << 1), 2);
                startPage = ByteCopy(0, 总工程, 0x6002 + (i << 1), 2);
                removedPages = endPage - startPage;
                byte[] tail;
                // Saves everything from the end page onward; with endPage 14 this covers all bytes
                // from 57344 to the end.
                tail = new byte[总工程.Length - (endPage * 4096)];
                ByteCopy(ref tail, 0, 总工程, endPage * 4096, tail.Length);

                Array.Resize(ref 总工程, 总工程.Length - (removedPages * 4096));

                // The saved tail is copied down to the start page after the array was shortened,
                // which closes the gap left by the removed pages.
                ByteCopy(ref 总工程, startPage * 4096, tail, 0, tail.Length);
                // The list still holds the removed item here, so j runs to the old count and reads
                // entries up to the end entry. Each later entry moves down one slot and drops by
                // removedPages, and entry ends up holding the old end page.
                for (j = i; j < 非音频列表.Items.Count; j++)
                {
                    entry = ByteCopy(entry, 总工程, 0x6002 + ((j + 1) << 1), 2);
                    ByteCopy(ref 总工程, 0x6002 + (j << 1), entry - removedPages, 2);
                }
                // entry - removedPages is the new end page, so this trims the image to exactly the
                // remaining pages.
                Array.Resize(ref 总工程, (entry - removedPages) * 4096);
                非音频列表.SelectedItems[0].Remove();
                非音频列表.SelectedItems.Clear();
                // Selecting item 0 needs a remaining item, which the Count > 1 check guarantees.
                非音频列表.Items[0].Selected = true;
                // Renumbers the first column from the deleted position on, so the labels stay
                // 1-based and consecutive.
                for (j = i; j < 非音频列表.Items.Count; j++)
                {
                    非音频列表.Items[j].SubItems[0].Text = (j + 1).ToString();
                }
                // Selectors use index 0 for none and index n for effect n, so a selector pointing
                // at the deleted effect (i + 1) is reset to 0.
                if (非音频效果选择.SelectedIndex == i + 1)非音频效果选择.SelectedIndex = 0;
                if (高音效果选择.SelectedIndex == i + 1) 高音效果选择.SelectedIndex = 0;
                if (低频效果选择1.SelectedIndex == i + 1) 低频效果选择1.SelectedIndex=0;
                if (低频效果选择2.SelectedIndex == i + 1) 低频效果选择2.SelectedIndex = 0;
                if (低频效果选择3.SelectedIndex == i + 1) 低频效果选择3.SelectedIndex = 0;
                if (低频效果选择4.SelectedIndex == i + 1) 低频效果选择4.SelectedIndex = 0;
                if (低频效果选择5.SelectedIndex == i + 1) 低频效果选择5.SelectedIndex = 0;

                // A selector pointing past the deleted effect moves down by one to follow the
                // shifted list; deleting effect 3 turns a selection of 5 into 4.
                if (非音频效果选择.SelectedIndex > i + 1) 非音频效果选择.SelectedIndex--;
                if (高音效果选择.SelectedIndex > i + 1) 高音效果选择.SelectedIndex--;
                if (低频效果选择1.SelectedIndex > i + 1) 低频效果选择1.SelectedIndex--;
                if (低频效果选择2.SelectedIndex > i + 1) 低频效果选择2.SelectedIndex--;
                if (低频效果选择3.SelectedIndex > i + 1) 低频效果选择3.SelectedIndex--;
                if (低频效果选择4.SelectedIndex > i + 1) 低频效果选择4.SelectedIndex--;
                if (低频效果选择5.SelectedIndex > i + 1) 低频效果选择5.SelectedIndex--;

                // Applies the same renumbering to the 24 scene records of 32 bytes at 20512. Bytes
                // 18, 21 and 24 to 28 hold effect numbers in the same 0-means-none form.
                for (j = 0; j < 24; j++)
                {
                    byte[] scene = new byte[32];
                    ByteCopy(ref scene, 0, 总工程, 20512 + 32 * j, 32);
                    // A zero at byte 16 is replaced by 12 while the record is rewritten.
                    if (scene[16] == 0)
                    {
                        scene[16] = 12;
                    }
                    if (scene[18] == i + 1) scene[18] = 0;
                    else if (scene[18] > i + 1) scene[18]--;
                    if (scene[21] == i + 1) scene[21] = 0;
                    else if (scene[21] > i + 1) scene[21]--;
                    for(k = 24; k < 29; k++)
                    {
                        if (scene[k] == i + 1) scene[k] = 0;
                        else if (scene[k] > i + 1) scene[k]--;
                    }
                 ByteCopy(ref 总工程, 20512 + 32 * j, ref scene, 0, 32);
                }

            }
            删除状态 = false;
        }

        private void 调光通道2_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void 调光通道1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Each tick lets the message loop process pending window messages.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            System.Windows.Forms.Application.DoEvents();

        }

        /// <summary>
        /// Sends the 4096 bytes at 0x5000 after saving the file. Byte 0 is 0xe6, bytes 1 and 2 hold
        /// 5 and 0, bytes 3 to 4098 hold the data, and byte 4099 holds the checksum. SendDate is
        /// left disabled here.
        /// </summary>
        private void 单独发送场景_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            保存文件();
            Byte[] packet = new Byte[4100];
            ByteCopy(ref packet, 3, ref 总工程, 0x5000, 0x1000);
            packet[0] = 0xe6;
            packet[1] = 5;
            int sum = 0;
            // The sum covers bytes 1 to 4098 and leaves out the 0xe6 header. Only its low byte is
            // kept, so a sum of 0x1F3A2 is sent as 0xA2.
            for (int i = 0; i < 4098; i++)
            {
                sum += packet[i + 1];
            }
            packet[4099] = (byte)(sum & 0xff);
            port.WritePort(packet, 0, 4100);
        }

        /// <summary>
        /// Sends two parameter frames: first the 32 bytes at 0xc0 under header 0xe0 0xee, then the
        /// 128 bytes at 0x10 under 0xe0 0xfe. Each frame ends with the low byte of the sum of its
        /// bytes from index 1 up to the one before the checksum.
        /// </summary>
        private void 发送灯控参数_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            
            // Saving is skipped while label27 has three characters or fewer, so the frames then
            // carry the in-memory image without writing it to disk.
            if (label27.Text.Length > 3)保存文件();
            Byte[] packet = new Byte[35];
            ByteCopy(ref packet, 2, ref 总工程, 0xc0, 0x20);
            packet[0] = 0xe0;
            packet[1] = 0xee;
            int sum = 0;
            for (int i = 0; i < 33; i++)
            {
                sum += packet[i + 1];
            }
            packet[34] = (byte)(sum & 0xff);
            port.WritePort(packet, 0, 35);

            // Blocks the UI thread for 50 ms between the two writes.
            Thread.Sleep(50);
            packet = new Byte[131];
            ByteCopy(ref packet, 2, ref 总工程, 0x10, 0x80);
            packet[0] = 0xe0;
            packet[1] = 0xfe;
            sum = 0;
            for (int i = 0; i < 129; i++)
            {
                sum += packet[i + 1];
            }
            packet[130] = (byte)(sum & 0xff);
            port.WritePort(packet, 0, 131);
        }

        /// <summary>
        /// Only digits and backspace (char 8) get through; every other key is swallowed.
        /// </summary>
        private void 半径_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar < '0' || e.KeyChar > '9') e.Handled = true;
            if (e.KeyChar == 8) e.Handled = false;
        }
        /// <summary>
        /// Jumps from a material in the first list of the current group (拖拽素材列表 1, 2, or otherwise
        /// the third group) to the item with the same text in the matching second list. A blue item
        /// in 动作层素材1 is looked up in 录制列表 on tab 1 instead. The source list must have a selection,
        /// because SelectedItems[0] throws otherwise. If nothing matches, the target selection
        /// stays unchanged.
        /// </summary>
        private void 素材修改ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            tabControl1.SelectedIndex = 0;
            素材区.SelectedIndex = 拖拽素材列表 - 1;
            ListView source;
            ListView target;
            if (拖拽素材列表 == 1)
            {
                source = 动作层素材1;
                target = 动作层素材2;
                if (动作层素材1.SelectedItems[0].ForeColor == Color.Blue)
                {
                    target = 录制列表;
                    tabControl1.SelectedIndex = 1;
                }
            }
            else if(拖拽素材列表 == 2)
            {
                source = 效果层素材1;
                target = 效果层素材2;
            }
            else 
            {
                source = 滑步跑马素材1;
                target = 滑步跑马素材2;
            }
            素材修改.Tag = source.SelectedItems[0].Text;
            foreach (ListViewItem item in target.Items)
            {

                if (item.Text == 素材修改.Tag.ToString())
                {
                    target.SelectedItems.Clear();
                    item.Selected = true;
                    target.Focus();
                    item.EnsureVisible();
                    break;
                }
            }


        }

        private void 素材列表_MouseUp(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Loads an .ird file into 总工程 at 0x4000 and refreshes the ird label. 保存文件 runs even when
        /// the dialog is cancelled.
        /// </summary>
        private void button18_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = "请选择要打开的文件";//文件打开框的标题
            dialog.Multiselect = false;//设为不可以多选
            dialog.Filter = "红外码文件|*.ird";//文件后缀名
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                filePath = dialog.FileName;//生成文件全路径名字符串
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                 
                    Byte[] irCodes = new Byte[0];
                    // The whole file is copied, so its length decides how many bytes from 0x4000
                    // onward are overwritten.
                    Array.Resize(ref irCodes, (int)fs.Length);
                    int readCount = fs.Read(irCodes, 0, (int)fs.Length);                           
                    ByteCopy(ref 总工程, 0x4000, irCodes, 0, irCodes.Length);
                    加载红外码();
                }
            }
            保存文件();
        }

        /// <summary>
        /// Shows the first three bytes of the block at 0x400 as text in the system default code
        /// page, followed by the two-byte value at offset 5 times 100; a value of 96 is shown as
        /// 9600 after the name.
        /// </summary>
        private void 加载墙板码()
        {
            Byte[] codes=new Byte[512];
            ByteCopy(ref codes, 0, 总工程, 0x400, codes.Length);
            Byte[] header = new Byte[3];
            ByteCopy(ref header, 0, codes, 0, 3);
            String name = System.Text.Encoding.Default.GetString(header);
            int value = 0;
            value = ByteCopy(value,codes, 0x05, 2);
            qmb.Text = name + " " + (value * 100).ToString();
        }
        /// <summary>
        /// Same layout as 加载墙板码, but for the block at 0x800, with the value read from offset 7.
        /// </summary>
        private void 加载点歌码()
        {
            Byte[] codes = new Byte[512];
            ByteCopy(ref codes, 0, 总工程, 0x800, codes.Length);
            Byte[] header = new Byte[3];
            ByteCopy(ref header, 0, codes, 0, 3);
            String name = System.Text.Encoding.Default.GetString(header);
            int value = 0;
            value = ByteCopy(value, codes, 7, 2);
            cmb.Text = name + " " + (value * 100).ToString();
        }
        /// <summary>
        /// Here the number is the single byte at offset 3, shown as two upper-case hex digits, so
        /// 26 appears as 1A.
        /// </summary>
        private void 加载红外码()
        {

            Byte[] codes = new Byte[512];
            ByteCopy(ref codes, 0, 总工程, 0x4000, codes.Length);
            Byte[] header = new Byte[3];
            ByteCopy(ref header, 0, codes, 0, 3);
            String name = System.Text.Encoding.Default.GetString(header);
            int value = codes[3];
            ird.Text = name + " " + value.ToString("X2");
        }
        /// <summary>
        /// Opens 墙板码导入 on its third tab with copies of both 0x200-byte code blocks. Both blocks are
        /// copied back however the dialog was closed, SendDate is re-enabled, and both labels are
        /// refreshed.
        /// </summary>
        private void button19_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            墙板码导入 dialog = new 墙板码导入(this);
            ByteCopy(ref dialog.墙板码值, 0, 总工程, 0x0400, 0x200);
            ByteCopy(ref dialog.串口码值, 0, 总工程, 0x0800, 0x200);
            dialog.tabControl1.SelectedIndex = 2;
            dialog.ShowDialog();
            ByteCopy(ref 总工程, 0x0400, dialog.墙板码值, 0, 0x200);
            ByteCopy(ref 总工程, 0x0800, dialog.串口码值, 0, 0x200);
            SendDate.Enabled = true;
            加载点歌码();
            加载墙板码();
        }

        /// <summary>
        /// Same round trip as button19_Click, but the dialog opens on its first tab.
        /// </summary>
        private void button20_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            墙板码导入 dialog = new 墙板码导入(this);
            ByteCopy(ref dialog.墙板码值, 0, 总工程, 0x0400, 0x200);
            ByteCopy(ref dialog.串口码值, 0, 总工程, 0x0800, 0x200);
            dialog.tabControl1.SelectedIndex = 0;
            dialog.ShowDialog();
            ByteCopy(ref 总工程, 0x0400, dialog.墙板码值, 0, 0x200);
            ByteCopy(ref 总工程, 0x0800, dialog.串口码值, 0, 0x200);
            SendDate.Enabled = true;
            加载墙板码();
            加载点歌码();
        }

        /// <summary>
        /// Sends the 4096 bytes at 0x4000 with code 4 written into bytes 1 and 2, using the same
        /// frame and checksum as 单独发送场景_Click, and then saves the file.
        /// </summary>
        private void button22_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            Byte[] packet = new Byte[4100];
            packet[0] = 0xe6;
            ByteCopy(ref packet, 1, 4, 2);
            ByteCopy(ref packet, 3, ref 总工程, 0x4000, 0x1000);

            int sum = 0;
            for (int i = 0; i < 4098; i++)
            {
                sum += packet[i + 1];
            }
            packet[4099] = (byte)(sum & 0xff);
            port.WritePort(packet, 0, packet.Length);
            保存文件();
        }
        /// <summary>
        /// Sends the first 4096 bytes of 总工程 with code 0, then reuses 发送灯控参数_Click to send both
        /// parameter frames. That handler also saves the file when label27 is long enough.
        /// </summary>
        public void button21_Click(object sender, EventArgs e)
        {
            SendDate.Enabled = false;
            
            Byte[] packet = new Byte[4100];
            packet[0] = 0xe6;
            ByteCopy(ref packet, 1, 0, 2);
            ByteCopy(ref packet, 3, ref 总工程, 0, 0x1000);
            int sum = 0;
            for (int i = 0; i < 4098; i++)
            {
                sum += packet[i + 1];
            }
            packet[4099] = (byte)(sum & 0xff);
            port.WritePort(packet, 0, packet.Length);   
            发送灯控参数_Click(sender, e);

        }

        private void 调光通道1_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void 调光通道2_CellContentClick_1(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// A right click with a selection stores the first selected text in contextMenuStrip2.Tag
        /// and opens 反向素材 at the cursor.
        /// </summary>
        private void 已选灯具列表_MouseUp(object sender, MouseEventArgs e)
        {
            if (已选灯具列表.SelectedItems.Count > 0)
            {
                if(e.Button == MouseButtons.Right)
                {
                    contextMenuStrip2.Tag = 已选灯具列表.SelectedItems[0].Text;
                    反向素材.Show(已选灯具列表, e.Location);
                }
            }
        }

        /// <summary>
        /// Mirrors the values of parameter type 13 around the fixture's centre, for every step of
        /// each selected fixture. The slot addresses (64 two-byte entries at 素材文件 offset 48) and
        /// the 16 parameter types at offset 176 are read once. Step data sits at 1024 + step × 1024
        /// + slot × 16 + parameter.
        /// </summary>
        private void x轴反向ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (已选灯具列表.SelectedItems.Count > 0)
            {
                string address;
                string 分组;
                int channel;
                int index =已选灯具列表.SelectedItems[0].Index;
                byte[] 灯地址;
                灯地址 = new Byte[128];
                ByteCopy(ref 灯地址, 0, 素材文件, 48, 128);
                byte[] 动态参数;
                动态参数 = new Byte[16];
                ByteCopy(ref 动态参数, 0, 素材文件, 176, 16);

                for (int n = 0; n < 已选灯具列表.SelectedItems.Count; n++)
                {
                    // Item text such as "B 17-..." loses its spaces, gives group letter B, and
                    // keeps only the digits before '-' (17). Then 512 is added for B, 1024 for C
                    // or 1536 for D, so channel becomes 529; any other letter adds nothing.
                    address = 已选灯具列表.SelectedItems[n].Text;
                    address = address.Replace(" ", null);
                    分组 = address.Substring(0, 1);
                    address = address.Substring(0, address.IndexOf('-'));
                    address = Regex.Replace(address, @"[^\d]*", "");
                    channel = int.Parse(address);
                    if (分组 == "B") channel += 512;
                    if (分组 == "C") channel += 1024;
                    if (分组 == "D") channel += 1536;
                    for (int slot = 0; slot < 64; slot++)
                    {
                        int slotAddress = 0;
                        slotAddress = ByteCopy(slotAddress, 灯地址, slot * 2, 2);
                        // Slot addresses are stored zero-based while channel is one-based, hence
                        // the +1; only the first matching slot is processed.
                        if (slotAddress + 1 == channel)
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                // The list of parameter types ends at the first zero byte.
                                if (动态参数[j] != 0)
                                {
                                    if (动态参数[j] == 13)//x
                                    {
                                        for (int step = 0; step < ListStep.Items.Count; step++)
                                        {
                                            // Each configuration spans 0x800 bytes, enough for the
                                            // 2048 addresses of groups A to D. The new value is
                                            // twice the stored centre minus the old value, clamped
                                            // to 0–255. A centre of 64 turns 100 into 28, and a
                                            // centre of 150 turns 30 into 255. A zero centre, as
                                            // in an offsets file that was created empty, falls
                                            // back to 185.
                                            int value = 中心偏移[中心配置.SelectedIndex * 0x800 + channel] * 2;
                                            if (value==0) value = 185;//供过渡时
                                            value = value - 素材文件[1024 + 16 * slot + j + step * 1024];
                                            if (value > 255) value = 255;
                                            if (value < 0) value = 0;
                                            素材文件[1024 + 16 * slot + j + step * 1024] = (byte)value;

                                        }
                                    }

                                }
                                else { break; }
                            }
                            break;
                        }
                    }

                }
                // Reselects the first fixture that was selected and reruns 已选灯具列表_Click for it.
                已选灯具列表.Items[index].Selected = true;
                已选灯具列表_Click(sender,e);
            }
        }

        /// <summary>
        /// Same as x轴反向ToolStripMenuItem_Click, but for parameter type 14. The centre is read one
        /// byte later (channel + 1), and a zero centre is treated as 255, so a value v becomes 255
        /// - v.
        /// </summary>
        private void y轴反向ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (已选灯具列表.SelectedItems.Count > 0)
            {
                string address;
                string 分组;
                int channel;
                int index = 已选灯具列表.SelectedItems[0].Index;
                byte[] 灯地址;
                灯地址 = new Byte[128];
                ByteCopy(ref 灯地址, 0, 素材文件, 48, 128);
                byte[] 动态参数;
                动态参数 = new Byte[16];
                ByteCopy(ref 动态参数, 0, 素材文件, 176, 16);

                for (int n = 0; n < 已选灯具列表.SelectedItems.Count; n++)
                {
                    address = 已选灯具列表.SelectedItems[n].Text;
                    address = address.Replace(" ", null);
                    分组 = address.Substring(0, 1);
                    address = address.Substring(0, address.IndexOf('-'));
                    address = Regex.Replace(address, @"[^\d]*", "");
                    channel = int.Parse(address);
                    if (分组 == "B") channel += 512;
                    if (分组 == "C") channel += 1024;
                    if (分组 == "D") channel += 1536;
                    for (int slot = 0; slot < 64; slot++)
                    {
                        int slotAddress = 0;
                        slotAddress = ByteCopy(slotAddress, 灯地址, slot * 2, 2);
                        if (slotAddress + 1 == channel)
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                if (动态参数[j] != 0) 
                                {
                                    if (动态参数[j] == 14)//y
                                    {
                                        for (int step = 0; step < ListStep.Items.Count; step++)
                                        {
                                            int value = 中心偏移[中心配置.SelectedIndex * 0x800 + channel + 1] * 2;
                                            if (value == 0) value = 255;//供过渡时
                                            value = value - 素材文件[1024 + 16 * slot + j + step * 1024];
                                            if (value > 255) value = 255;
                                            if (value < 0) value = 0;
                                            素材文件[1024 + 16 * slot + j + step * 1024] = (byte)value;

                                        }
                                    }

                                } else { break; }
                            }
                            break;
                        }
                    }

                }
                已选灯具列表.Items[index].Selected = true;
                已选灯具列表_Click(sender, e);
            }
        }

        private void label48_Click(object sender, EventArgs e)
        {
            加密 A = new 加密(this);
            A.ShowDialog();
        }

        /// <summary>
        /// Hover highlight: label48 is ActiveCaption while the pointer is over it and returns to
        /// Gainsboro when the pointer leaves.
        /// </summary>
        private void label48_MouseMove(object sender, MouseEventArgs e)
        {
            label48.BackColor = SystemColors.ActiveCaption;
        }

        private void label48_MouseLeave(object sender, EventArgs e)
        {
            label48.BackColor = Color.Gainsboro;
        }

        /// <summary>
        /// Clamps the start address so the channel block fits within 512 addresses, then copies
        /// that many channel values from lTrackBar2.DMX into DMX512 at the group-adjusted,
        /// zero-based address. Each reset of Text raises TextChanged again, so the checks rerun on
        /// the corrected value.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            int StartAddr;
            if (textBox1.Text == "") textBox1.Text = "1";
            // Text that is no int (a pasted number too long for it) is reset to 1, as an empty box is.
            if (!int.TryParse(textBox1.Text, out StartAddr)) textBox1.Text = "1";
            if (int.Parse(textBox1.Text) < 1) textBox1.Text = "1";
            // With 16 channels, a start of 500 would end at 515, so the start becomes 512 - 16 =
            // 496.
            if ((int.Parse(textBox1.Text) + int.Parse(comboBox4.Text) - 1) > 512)textBox1.Text = (512 - int.Parse(comboBox4.Text)).ToString();
           // The address is zero-based and offset by group, so start 1 in group C gives 1024.
           StartAddr = int.Parse(textBox1.Text) - 1 + 
           (灯库地址分组.Text == "B" ?  512 : 0 ) + 
           (灯库地址分组.Text == "C" ? 1024 : 0) +
           (灯库地址分组.Text == "D" ? 1536 : 0);
            ByteCopy(ref DMX512, StartAddr, lTrackBar2.DMX,0, int.Parse(comboBox4.Text));

        }

        /// <summary>
        /// Same digit-and-backspace filter as 半径_KeyPress. Pasted text bypasses it and is handled
        /// by the checks in textBox1_TextChanged.
        /// </summary>
        private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = ((e.KeyChar < '0' || e.KeyChar > '9') ? true : false);
            if (e.KeyChar == 8)
            {
                e.Handled = false;
            }

        }

        /// <summary>
        /// Resizes lTrackBar2 to the new count and zeroes the per-channel bytes beyond it, from
        /// offset 4 + new count up to just before 4 + old count. Going from 16 to 12 channels
        /// clears bytes 16 to 19. 加载临时属性 then stores the new count in byte 3.
        /// </summary>
        private void comboBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i, maxnumber;
            lTrackBar2.修改大小(int.Parse(comboBox4.Text));
            lTrackBar2.重绘();
            maxnumber = 临时灯库[3];
            for (i = int.Parse(comboBox4.Text); i < maxnumber; i++)
            {
                临时灯库[4 + i] = 0;
            }
            加载临时属性();
        }

        /// <summary>
        /// Loads a .dkf fixture file into 临时灯库. Byte 3 is the channel count, and from byte 4 on
        /// there is one value per channel. The handler then sets comboBox4 to that count and
        /// reloads the track bar.
        /// </summary>
        private void button24_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "请选择要打开的文件";//文件打开框的标题
            dialog.Multiselect = false;//设为不可以多选
            dialog.Filter = "灯库文件|*.dkf";//文件后缀名
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                filePath = dialog.FileName;//生成文件全路径名字符串
                fileName = dialog.SafeFileName;
                type = Path.GetExtension(fileName);
                textBox2.Text = fileName;
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    临时属性.Items.Clear();
                    byte[] library = new byte[fs.Length];
                    int readCount = fs.Read(library, 0, (int)fs.Length);//读入该文件  
                    fs.Close();
                    int channelCount = library[3];
                    ByteCopy(ref 临时灯库, 0, library, 0, library.Length);
                    comboBox4.Text = 临时灯库[3].ToString();
                    加载临时属性();         
                    
                }
            }
        }

        /// <summary>
        /// Starts a blank fixture of 255 zero bytes; 加载临时属性 then sets byte 3 from comboBox4.
        /// </summary>
        private void button23_Click(object sender, EventArgs e)
        {
            临时灯库=new byte[255];
             临时属性.Items.Clear();//清除列表中的的所有项
             加载临时属性();
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Lists the built-in names with an image index equal to their position. Next come the
        /// non-empty lines of 素材\自定义.txt in the 文件路径 folder, with image VA_NAMES_COUNT + 1. Last
        /// comes the 添加新属性 entry with image VA_NAMES_COUNT, and that image index is what marks the
        /// add entry elsewhere.
        /// </summary>
        private void 加载自定义参数()
        {
            listView1.Clear();
            int VA_NAMES_COUNT;
            VA_NAMES_COUNT = lTrackBar1.通道名.Length-1;
            int i;
            for (i = 0; i < lTrackBar1.通道名.Length - 1; i++)
            {
                listView1.Items.Add(lTrackBar1.通道名[i], i );

            }

            string path = Path.GetDirectoryName(文件路径) + "\\素材\\自定义.txt";
            if (File.Exists(path))
            {
                Encoding encoding = Encoding.GetEncoding("GB2312");
                int j = 0;
                // Lines are read as GB2312, and at most 自定义素材.Length lines are used. Each line,
                // empty or not, fills the same slot in all three name arrays.
                foreach (var line in File.ReadLines(path, encoding))
                {
                    if (j >= 自定义素材.Length)
                    {
                        break;
                    }
                    Console.WriteLine(line);
                    自定义素材[j] = line;
                    lTrackBar1.自定义[j] = line;
                    lTrackBar2.自定义[j] = line;

                    if(自定义素材[j] != "")listView1.Items.Add(自定义素材[j], VA_NAMES_COUNT + 1);
                    j++;

                }
            }
            listView1.Items.Add("添加新属性", lTrackBar1.通道名.Length - 1);
         
        }
        /// <summary>
        /// Rebuilds the three name arrays from listView1, where custom slot i is item
        /// VA_NAMES_COUNT + i, and then rewrites the file. A slot whose item is the add entry
        /// (image VA_NAMES_COUNT), or lies past the end of the list, becomes empty.
        /// </summary>
        private void 保存自定义参数()
        {
            for (int i = 0; i < 自定义素材.Length; i++)
            {
                int VA_NAMES_COUNT;
                VA_NAMES_COUNT = lTrackBar1.通道名.Length - 1;
               string name = "自定义" + i;
                if (VA_NAMES_COUNT + i < listView1.Items.Count)
                {
                    if (listView1.Items[VA_NAMES_COUNT + i].ImageIndex != VA_NAMES_COUNT)
                    {
                        自定义素材[i] = listView1.Items[i + VA_NAMES_COUNT].Text;
                        lTrackBar1.自定义[i] = listView1.Items[i + VA_NAMES_COUNT].Text;
                        lTrackBar2.自定义[i] = listView1.Items[i + VA_NAMES_COUNT].Text;
                    }
                    else
                    {
                        自定义素材[i] = "";
                        lTrackBar1.自定义[i] = "";
                        lTrackBar2.自定义[i] = "";
                    }
                }
                else
                {
                    自定义素材[i] = "";
                    lTrackBar1.自定义[i] = "";
                    lTrackBar2.自定义[i] = "";
                }
            }


            string strFilePath = Path.GetDirectoryName(文件路径) + "\\素材\\自定义.txt";
            Encoding encoding = Encoding.GetEncoding("GB2312");
            string content = "";
            // The file is first truncated to nothing, then each non-empty name is appended with
            // CRLF. A failure in the first step is only logged to the console, while a failure in
            // the second shows a message box.
            try
            {
                // 写入文件
                File.WriteAllText(strFilePath, content, encoding);
                Console.WriteLine("文件写入成功！");
            }
            catch (Exception ex)
            {
                Console.WriteLine("写入文件时发生错误: " + ex.Message);
            }
            try
            {
                foreach (string customName in 自定义素材)
                {
                    if(customName != "")
                    File.AppendAllText(strFilePath, customName + "\r\n", encoding);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("写入文件时发生错误: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes the whole 中心偏移 array to 中心偏移配置.txt in the folder of the project path in label27,
        /// creating or overwriting it. The dialog only holds the file name and is never shown.
        /// </summary>
        private void 保存中心偏移配置()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = Path.GetDirectoryName(label27.Text) + "\\中心偏移配置.txt";
            FileStream fs = new FileStream(dialog.FileName, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
            fs.Write(中心偏移, 0, 中心偏移.Length);
            fs.Close();
        }
        /// <summary>
        /// Reads 中心偏移配置.txt from the same folder into a new buffer of fsize × 10 bytes.
        /// OpenOrCreate creates a missing file empty, so every centre stays 0 and the axis reversal
        /// uses its fallback. fileName is also overwritten with the project file's name.
        /// </summary>
        private void 加载中心偏移配置()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = label27.Text;
            fileName = dialog.SafeFileName;
            dialog.FileName = Path.GetDirectoryName(label27.Text) + "\\中心偏移配置.txt";
            using (FileStream fs = new FileStream(dialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                中心偏移 = new byte[fsize * 10];
                int readCount = fs.Read(中心偏移, 0, (int)fs.Length);
            }
        }
        /// <summary>
        /// Stores comboBox4's count in byte 3, where byte.Parse throws on text outside 0–255. It
        /// then copies that many channel bytes from offset 4 into lTrackBar2.通道图 and redraws.
        /// </summary>
        private void 加载临时属性()
        {
            临时灯库[3] = byte.Parse(comboBox4.Text);
            if (临时灯库[3] > int.Parse(comboBox4.Text)) 
                 comboBox4.Text = 临时灯库[3].ToString();
            ByteCopy(ref lTrackBar2.通道图, 0, 临时灯库, 4, 临时灯库[3]);

            lTrackBar2.重绘();
        }
        /// <summary>
        /// Double-clicking a name adds it to 临时属性, using its index as the text and keeping the same
        /// image. The add entry opens 添加 only when label27 holds more than five characters. The new
        /// name then replaces the add entry at the end, the add entry is appended again, and the
        /// names are saved. The new item has no image index, so 保存自定义参数 treats it as a name rather
        /// than as the add entry.
        /// </summary>
        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                int VA_NAMES_COUNT;
                VA_NAMES_COUNT = lTrackBar1.通道名.Length - 1;
                if (listView1.SelectedItems[0].Index > (VA_NAMES_COUNT-1))
                {
                    if (listView1.SelectedItems[0].ImageIndex == VA_NAMES_COUNT && label27.Text.Length >5)
                    {
                        添加 dialog = new 添加();

                        dialog.ShowDialog();
                        listView1.Items[listView1.Items.Count - 1].Remove();
                        listView1.Items.Add(dialog.Tname.Text);
                        listView1.Items.Add("添加新属性", VA_NAMES_COUNT);
                        保存自定义参数();
                    }
                    else
                    {
                        临时属性.Items.Add(listView1.SelectedItems[0].Index.ToString(), listView1.SelectedItems[0].ImageIndex);
                        加载临时属性();
                    }

                }
                else
                {
                    临时属性.Items.Add(listView1.SelectedItems[0].Index.ToString(), listView1.SelectedItems[0].ImageIndex);
                    加载临时属性();

                }
            }


        }

        private void lTrackBar2_LValueChanged(object sender, LEventArgs e)
        {

        }

        /// <summary>
        /// Saves the whole 临时灯库 array to a chosen .dkf file, offering the name in textBox2 as the
        /// default.
        /// </summary>
        private void button25_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = textBox2.Text;//另存为
            dialog.Filter = "灯库文件|*.dkf";//文件后缀名
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                FileStream fs = new FileStream(dialog.FileName, FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
                fs.Write(临时灯库, 0, 临时灯库.Length);
                fs.Close();
            }
        }

       

        private void toolStrip3_Leave(object sender, EventArgs e)
        {
            播放.Enabled = false;
            button12.Enabled = true;
        }

        private void 修改ToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 素材删除.Tag holds the clicked Label, and its BackColor picks the list and tab: 动作颜色, 效果颜色,
        /// 录制颜色, or otherwise 滑步跑马素材2. Unlike 素材修改ToolStripMenuItem_Click, the match is made on the
        /// second column rather than the item text. If nothing matches, the selection stays
        /// unchanged.
        /// </summary>
        private void 修改ToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ListView list;
            Label label = (Label)素材删除.Tag;
            tabControl1.SelectedIndex = 0;

            if (label.BackColor == 动作颜色)
            {
                list = 动作层素材2;
                素材区.SelectedIndex = 0;
            }
            else if (label.BackColor == 效果颜色)
            {
                list = 效果层素材2;
                素材区.SelectedIndex = 1;
            }
            else if (label.BackColor == 录制颜色)
            {
                list = 录制列表;
                tabControl1.SelectedIndex = 1;
            }
            else
            {
                list = 滑步跑马素材2;
                素材区.SelectedIndex = 2;
            }
            list.Focus();
            素材修改.Tag = label.Text;
            foreach (ListViewItem item in list.Items)
            {
                if (item.SubItems[1].Text == 素材修改.Tag.ToString())
                {
                    list.SelectedItems.Clear();
                    item.Selected = true;
                    item.EnsureVisible();
                    break;
                }
            }
        }
    }
}
