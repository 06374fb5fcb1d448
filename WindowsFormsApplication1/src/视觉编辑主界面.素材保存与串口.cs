/*
 * Loads, saves and renames lighting materials that share one byte buffer, 素材文件, and runs the
 * serial link to the controller. Selecting an entry in the action, effect, chase or macro list
 * first calls 素材保存提示. That method uses 选中素材列表, which still names the previous list, to offer to
 * save the old material. The handler then sets 选中素材列表, loads the new file, and records a byte sum
 * in 素材校验 as the unchanged state. Renaming moves the file and rewrites the stored name in 效果文件 and
 * every entry of 总工程. On the serial side, DataReceived sets 接收 and fills received_buf, and 串口校验
 * polls those two fields after each command that 发送联机 sends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System.IO;

namespace WindowsFormsApplication1
{
	public partial class 视觉编辑主界面 : System.Windows.Forms.Form
	{

		/// <summary>
		/// Reads the macro file itself rather than through 加载素材, and copies header bytes into the
		/// controls: byte 34 to 占用通道, byte 32 (step count) to 总步数, byte 36 to 渐变时间, byte 35 to 跳步,
		/// byte 37 to 停留时间, and bytes 176 to 191 to the channel images. Step data starts at byte
		/// 1024.
		/// </summary>
		private void 宏素材_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{

			if (宏素材.SelectedItems.Count > 0)
			{
				// As in the other lists' handlers, the prompt runs before 选中素材列表 changes.
				素材保存提示();
				选中素材列表 = 4;
				string 宏名 = 宏素材.SelectedItems[0].SubItems[1].Text;
				宏素材页.Tag = 宏名;
				宏名 += ".SOB";
				// The dialog is never shown; its FileName only carries the path.
				System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
				openFileDialog.FileName = 根目录 + "\\宏素材\\" + 宏名;
				string name = openFileDialog.FileName;
				using (System.IO.FileStream fs = new System.IO.FileStream(name, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
				{
					// An empty file (FileMode.OpenOrCreate creates it when missing) leaves the current
					// material, list and controls untouched, as in 加载素材.
					if (fs.Length == 0)
						return;
					// The buffer takes the file's exact size, so the fixed header offsets read
					// below rely on the file being long enough to hold them.
					Array.Resize(ref 素材文件, (int)fs.Length);
					int bytesRead = fs.Read(素材文件, 0, (int)fs.Length);
					fs.Close();
					ListStep.Items.Clear();
					// Bytes are shown as plain decimal numbers, for example a byte of 12 shows as
					// "12".
					占用通道.Text = 素材文件[34].ToString();
					总步数.Text = 素材文件[32].ToString();
					渐变时间.Text = 素材文件[36].ToString();
					// A fade byte of 0 unticks 每步渐变, and any value of 1 or more ticks it.
					if (素材文件[36] < 1)
						每步渐变.Checked = false;
					else
						每步渐变.Checked = true;
					if (素材文件[35] > 0)
						跳步.Checked = true;
					else
						跳步.Checked = false;
					// The step scratch buffer is replaced with a fresh zeroed array of 1024 * 1000
					// * 6 = 6,144,000 bytes on every macro load.
					临时步数 = new byte[1024 * 1000 * 6];
					// Copies 16 bytes per step: for example, 10 steps copy 160 bytes starting at
					// file offset 1024.
					ByteCopy(临时步数, 0, 素材文件, 1024, 素材文件[32] * 16);
					ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);
					for (int i = 0; i < 16; i++)
					{
						// Each byte holds an image index plus one, and 0 means no image. For
						// example, a stored 3 shows imageList1.Images[2].
						if (素材文件[176 + i] - 1 >= 0)
							单通道选择[i].Image = imageList1.Images[素材文件[176 + i] - 1];
						else
							单通道选择[i].Image = null;
					}
					lTrackBar1.重绘();
					// Adds one row per step, and every row shows the same dwell, byte 37 × 100 ms.
					// For example, a byte of 5 gives "停留500ms".
					for (int i = 0; i < 素材文件[32]; i++)
					{
						var number = (ListStep.Items.Count + 1).ToString();
						ListViewItem item = ListStep.Items.Add(number);
						item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
					}
					// Copies everything after the header into the scratch buffer. For example, a
					// 5120-byte file gives 4096 bytes at offset 0.
					ByteCopy(临时步数, 0, 素材文件, 1024, 素材文件.Length - 1024);
					停留时间.Text = 素材文件[37].ToString();
					加载已选灯具();
				}
				切换();
				toolStripButton12_Click(sender, e);
				// Selecting the first step after clearing makes sure a step is selected once the
				// macro has been loaded.
				ListStep.SelectedItems.Clear();
				if (ListStep.Items.Count > 0)
					ListStep.Items[0].Selected = true;
				// The macro as loaded and shown (a dwell of 0 shows as 1) is the unchanged state
				// 素材保存提示 compares against, as 加载素材 sets it for the other lists.
				素材校验 = 0;
				foreach (byte b in 素材文件)
				{
					素材校验 += b;
				}
			}

		}

		private void 动作层素材2_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{
			if (动作层素材2.SelectedItems.Count > 0)
			{
				// The prompt must run before 选中素材列表 and the page Tag change, because it uses both
				// to decide which file to save.
				素材保存提示();
				选中素材列表 = 1;
				string 动作名 = 动作层素材2.SelectedItems[0].SubItems[1].Text;
				动作素材页.Tag = 动作名;
				加载素材(动作名);
				切换();
				toolStripButton12_Click(sender, e);
				ListStep.SelectedItems.Clear();
				if (ListStep.Items.Count > 0)
					ListStep.Items[0].Selected = true;
			}
		}
		/// <summary>
		/// Compares the current byte sum of 素材文件 with 素材校验. It asks to save only when the sums
		/// differ and 素材修改保存 is true. Whether or not it prompts, the method leaves 素材修改保存 true, so
		/// a false value suppresses exactly one prompt.
		/// </summary>
		private void 素材保存提示()
		{
			int sum = 0;
			foreach (byte b in 素材文件)
			{
				sum += b;
			}
			if (sum != 素材校验 && 素材修改保存)
			{
				System.Windows.Forms.DialogResult Result = System.Windows.Forms.MessageBox.Show("尚有修改未保存,确认保存?", "保存", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
				if (Result == System.Windows.Forms.DialogResult.Yes)
				{
					// Only the branch that matches 选中素材列表 runs. Lists 1 to 3 save under the 素材
					// folder next to 文件路径 with the extensions .SOM, .SOE and .SOS, and list 4
					// saves under 根目录's 宏素材 folder as .SOB. If the user answers No, nothing is
					// written.
					if (选中素材列表 == 1 && 动作素材页.Tag != null)
					{
						保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 动作素材页.Tag + ".SOM");
					}
					if (选中素材列表 == 2 && 效果素材页.Tag != null)
					{
						保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 效果素材页.Tag + ".SOE");
					}
					if (选中素材列表 == 3 && 跑马素材页.Tag != null)
					{
						保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 跑马素材页.Tag + ".SOS");
					}
					if (选中素材列表 == 4 && 宏素材页.Tag != null)
					{
						保存素材(根目录 + "\\宏素材\\" + 宏素材页.Tag + ".SOB");
					}

				}
				素材修改保存 = true;
			}
			else
			{
				素材修改保存 = true;
			}

		}
		/// <summary>
		/// Writes the selected item's name into bytes 5 to 30 of 素材文件, encodes it with
		/// Encoding.Default, and saves the file for the active list. It then records 素材校验 so that
		/// the next prompt sees no change.
		/// </summary>
		private void 素材保存()
		{
			Dmx步数保存();
			if (选中素材列表 == 1 && 动作素材页.Tag != null && 动作层素材2.SelectedItems.Count > 0)
			{
				string name = 动作层素材2.SelectedItems[0].SubItems[1].Text;
				动作素材页.Tag = name;
				Byte[] b = System.Text.Encoding.Default.GetBytes(name);
				// Array.Resize pads the name with zero bytes up to 26, or cuts it at 26. For
				// example, "ABC" becomes 3 bytes followed by 23 zeros. A longer name can be cut
				// inside a multibyte character.
				System.Array.Resize(ref b, 26);
				ByteCopy(素材文件, 5, b, 0, 26);
				保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 动作素材页.Tag + ".SOM");
			}
			if (选中素材列表 == 2 && 效果素材页.Tag != null && 效果层素材2.SelectedItems.Count > 0)
			{
				string name = 效果层素材2.SelectedItems[0].SubItems[1].Text;
				效果素材页.Tag = name;
				Byte[] b = System.Text.Encoding.Default.GetBytes(name);
				System.Array.Resize(ref b, 26);
				ByteCopy(素材文件, 5, b, 0, 26);
				保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 效果素材页.Tag + ".SOE");
			}
			if (选中素材列表 == 3 && 跑马素材页.Tag != null && 滑步跑马素材2.SelectedItems.Count > 0)
			{
				string name = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
				跑马素材页.Tag = name;
				Byte[] b = System.Text.Encoding.Default.GetBytes(name);
				System.Array.Resize(ref b, 26);
				ByteCopy(素材文件, 5, b, 0, 26);
				保存素材(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 跑马素材页.Tag + ".SOS");
			}
			if (选中素材列表 == 4 && 宏素材页.Tag != null && 宏素材.SelectedItems.Count > 0)
			{
				string name = 宏素材.SelectedItems[0].SubItems[1].Text;
				宏素材页.Tag = name;
				Byte[] b = System.Text.Encoding.Default.GetBytes(name);
				System.Array.Resize(ref b, 26);
				ByteCopy(素材文件, 5, b, 0, 26);
				保存素材(根目录 + "\\宏素材\\" + 宏素材页.Tag + ".SOB");
			}
			// Re-summing after the save makes the saved bytes the new unchanged state, so 素材保存提示
			// will not ask again.
			素材校验 = 0;
			foreach (byte b in 素材文件)
			{
				素材校验 += b;
			}

		}

		private void button12_Click(System.Object sender, System.EventArgs e)
		{
			Dmx步数保存();
			素材保存();
			System.Windows.Forms.MessageBox.Show("保存素材成功");
			// After saving, the first fixture is selected if the fixture list has items and none
			// is selected.
			if (已选灯具列表.Items.Count > 0 && 已选灯具列表.SelectedItems.Count == 0)
				已选灯具列表.Items[0].Selected = true;
		}

		/// <summary>
		/// Mirrors the step count into column 2 of the selected item in the active list. For lists
		/// 1 to 3 it also writes the count into the companion list item with the same name in
		/// column 1; only the first match changes. The macro list has no companion list.
		/// </summary>
		private void 总步数_TextChanged(System.Object sender, System.EventArgs e)
		{
			if (选中素材列表 == 4)
			{
				if (宏素材.SelectedItems.Count > 0)
				{
					宏素材.SelectedItems[0].SubItems[2].Text = 总步数.Text;
				}
			}
			if (选中素材列表 == 3)
			{
				if (滑步跑马素材2.SelectedItems.Count > 0)
				{
					滑步跑马素材2.SelectedItems[0].SubItems[2].Text = 总步数.Text;
					string selectedName = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
					foreach (ListViewItem item in 滑步跑马素材1.Items)
					{
						string name = item.SubItems[1].Text;
						if (selectedName == name)
						{
							item.SubItems[2].Text = 总步数.Text;
							break;
						}
					}
				}
			}
			if (选中素材列表 == 2)
			{
				if (效果层素材2.SelectedItems.Count > 0)
				{
					效果层素材2.SelectedItems[0].SubItems[2].Text = 总步数.Text;
					string selectedName = 效果层素材2.SelectedItems[0].SubItems[1].Text;
					foreach (System.Windows.Forms.ListViewItem item in 效果层素材1.Items)
					{
						string name = item.SubItems[1].Text;
						if (selectedName == name)
						{
							item.SubItems[2].Text = 总步数.Text;
							break;
						}
					}
				}
			}
			if (选中素材列表 == 1)
			{
				if (动作层素材2.SelectedItems.Count > 0)
				{
					动作层素材2.SelectedItems[0].SubItems[2].Text = 总步数.Text;
					string selectedName = 动作层素材2.SelectedItems[0].SubItems[1].Text;
					foreach (System.Windows.Forms.ListViewItem item in 动作层素材1.Items)
					{
						string name = item.SubItems[1].Text;
						if (selectedName == name)
						{
							item.SubItems[2].Text = 总步数.Text;
							break;
						}
					}
				}
			}
			// The count is stored as a single byte, so a value above 255 keeps only its low 8
			// bits. An empty or non-numeric box leaves the stored count as it was.
			int 步数;
			if (int.TryParse(总步数.Text, out 步数))
				素材文件[32] = (byte)步数;
		}

		//联机指令
		public void 发送联机()
		{
			// Builds a 2051-byte command. Only the first nine bytes are set, and the rest stay
			// zero.
			Byte[] command = new Byte[2051];
			command[0] = 0xf5;
			command[1] = 0xab;
			command[2] = 0x5a;
			command[3] = 0x57;
			command[4] = 0x58;
			command[5] = 0x4b;
			command[6] = 0x4a;
			command[7] = 0x43;
			command[8] = 0x4f;
			Byte[] linshi = new Byte[20];
			// Copying the 20 zero bytes of linshi over the start of received_buf clears any
			// earlier reply before the handshake.
			ByteCopy(received_buf, 0, linshi, 0, 20);
			// Sends the command up to three times and stops as soon as a reply arrives whose first
			// byte is non-zero.
			for (int i = 0; i < 3; i++)
			{
				串口发送(command);
				串口校验();
				if (received_buf[0] > 0)
				{
					break;
				}
			}
			// A reply counts as a success when its first byte is non-zero. Bytes 2 to 21 of the
			// reply are decoded as the firmware version text, and zero bytes stay in the string as
			// '\0' characters.
			if (received_buf[0] > 0)
			{
				linshi = new Byte[20];
				ByteCopy(linshi, 0, received_buf, 2, 20);
				var version = System.Text.Encoding.Default.GetString(linshi);
				label6.Text = "联机成功 固件版本 " + version;
				label6.ForeColor = System.Drawing.Color.Green;
			}
			else
			{
				label6.Text = " 联机失败！";
				label6.ForeColor = System.Drawing.Color.Red;
			}
		}

		//打开串口
		private void 打开串口()
		{
			try
			{
				// Acts as a toggle: an open port is closed, and a closed port is opened. Closing
				// also clears the received-byte count and the recording buffer 串口录制.
				if (port.IsOpen)
				{
			串口接收数 = 0;
           	串口录制 = new byte[0];
                    port.DiscardOutBuffer();
					SendDate.Enabled = false;
					port.Close();
					button1.Text = "打开串口";
					button1.BackColor = Color.ForestGreen;
					comboBox1.Enabled = true;
					label6.Text = "串口已关闭";
					label6.ForeColor = System.Drawing.Color.Red;
				}
				else
				{
					// The port runs at 256000 baud with 8 data bits, no parity and one stop bit.
					// The send timer SendDate ticks every 25 ms.
					port.serialPort.PortName = comboBox1.Text;
					port.serialPort.BaudRate = Convert.ToInt32("256000");
					port.serialPort.DataBits = Convert.ToInt32("8");
					port.serialPort.Parity = Parity.None;
					port.serialPort.StopBits = StopBits.One;
					SendDate.Interval = 25;
					port.serialPort.DataBits = Convert.ToInt32("8");
					port.serialPort.Parity = Parity.None;
					port.Open();
					port.DataReceived += new Comm.EventHandle(DataReceived);
					comboBox1.Enabled = false;
					button1.Text = "关闭串口";
					button1.BackColor = Color.Firebrick;
					
					label6.Text = "串口已打开";
					label6.ForeColor = System.Drawing.Color.Green;
					// The handshake runs straight after opening. The send timer then starts unless
					// the current tab is "场景编组" or "基础参数".
					发送联机();
					if (port.IsOpen)
					{
						if (tabControl1.SelectedTab.Text == "场景编组" || tabControl1.SelectedTab.Text == "基础参数")
						{
							SendDate.Enabled = false;
						}
						else
						{
							SendDate.Enabled = true;
						}
					}
				}

			}
			catch (Exception ex)
			{
				// Any exception in the open or close steps lands here. It stops the timer,
				// replaces port.serialPort with a new SerialPort, refreshes the port list, beeps,
				// and shows the message.
				SendDate.Enabled = false;
				port.serialPort = new SerialPort();
				comboBox1.Items.Clear();
				comboBox1.Items.AddRange(SerialPort.GetPortNames());
				System.Media.SystemSounds.Beep.Play();
				button1.Text = "打开串口";
				button1.BackColor = Color.ForestGreen;
				MessageBox.Show(ex.Message);
				comboBox1.Enabled = true;
				label6.Text = "串口已关闭";
				port.Close();
			}

		}

		private void button1_Click(System.Object sender, System.EventArgs e)
		{
			打开串口();
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			try
			{
				// 在 WndProc 方法中捕获所有消息，主要是为处理USB设备的插拔消息  
				if (m.Msg == 0x219) // WM_DEVICECHANGE  
				{
					// The wParam values 0x8004 and 0x0007 are DBT_DEVICEREMOVECOMPLETE and
					// DBT_DEVNODES_CHANGED. The port list is rebuilt from SerialPort.GetPortNames.
					if (m.WParam.ToInt32() == 0x8004 || m.WParam.ToInt32() == 0x0007)
					{
						//设备变更
						string[] ArrayPortName = SerialPort.GetPortNames();
						comboBox1.Text = "";
						comboBox1.Items.Clear();
						comboBox1.Items.AddRange(ArrayPortName);
						if (port.IsOpen == false)
						{
							button1.Text = "打开串口";
							 // BeginInvoke queues the close-and-reset to run after this message
							 // has been handled, instead of inside WndProc.
							 BeginInvoke(new Action(() => 
							{
										SendDate.Enabled = false;
										port.serialPort.Close();//这是为了找到对应的端口，关闭它
										port.serialPort.Dispose();
										port.Close();
										button1.Text = "打开串口";
										button1.BackColor = Color.ForestGreen;
										comboBox1.Enabled = true;
										label6.Text = "串口已关闭";
										label6.ForeColor = System.Drawing.Color.Red;
								}));
							comboBox1.SelectedIndex = comboBox1.Items.Count > 0 ? 0 : -1;
						}
						else
							comboBox1.SelectedIndex = comboBox1.Items.Count > 0 ? 0 : -1;
					}
					else if (m.WParam.ToInt32() == 0x8000)
					{
						//设备添加
						string[] ArrayPortName = SerialPort.GetPortNames();
						// Handles 0x8000 (DBT_DEVICEARRIVAL). If the button shows the port as
						// open, the combo box is set back to the open port's name. Otherwise the
						// first port is selected and opened automatically.
						comboBox1.Items.Clear();
						comboBox1.Items.AddRange(ArrayPortName);
						if (button1.Text == "关闭串口")
						{
							comboBox1.Text = port.serialPort.PortName;
						}
						else
						{
							comboBox1.SelectedIndex = comboBox1.Items.Count > 0 ? 0 : -1;
							if (comboBox1.Text != "")
								打开串口();
						}
					}
				}
				// The empty catch swallows every exception. If one is thrown before this call, the
				// message is not passed to the base handler.
				base.WndProc(ref m);
			}
			catch
			{

			}
		}
		/// <summary>
		/// Runs when the port reports data. Bytes are added to 串口录制, and the first bytes are copied
		/// into received_buf. Setting 接收 to 1 ends the wait in 串口校验.
		/// </summary>
		private void DataReceived(Byte[] data)
		{
			if (port.serialPort.BytesToRead == 0)
			{
				return;
			}
			//接受到的字节的长度
			int length = port.serialPort.BytesToRead;
			// Every received byte is added to 串口录制, which grows with each read and is emptied when
			// the port is closed. The count is read once, so bytes arriving meanwhile wait for the next call.
			串口接收数 += length;
			//新建一个缓冲区存储接受到的字节
			byte[] bytes = new byte[length];
			//读取缓冲区中的字节
			port.serialPort.Read(bytes, 0, length);
			Array.Resize(ref 串口录制, 串口接收数);
			ByteCopy(串口录制, 串口接收数 - length, bytes, 0, length);
			// received_buf is 515 bytes when WriteTextSafe allocates it, so at most 515 bytes are
			// copied. For example, a 600-byte read appends all 600 bytes to 串口录制 but puts only the
			// first 515 into received_buf.
			if (length > 515)
				length = 515;
			ByteCopy(received_buf, 0, bytes, 0, length);
			接收 = 1;
		}
		/// <summary>
		/// If called from another thread, it re-runs itself on the thread that owns 录制步数, through
		/// Invoke.
		/// </summary>
		public void WriteTextSafe()
		{
			if (this.录制步数.InvokeRequired)
			{
				Action onUiThread = delegate ()
				{
					WriteTextSafe();
				};
				this.录制步数.Invoke(onUiThread);
			}
			else
			{
				if (received_buf[0] == 0xF8)
				{
					// A reply that starts with 0xF8 carries 512 step bytes from offset 2. They go
					// into the slot for the next row; for example, with 3 rows already present
					// they are written at offset 1536.
					ByteCopy(临时步数, 录制步数.Items.Count * 512, received_buf, 2, 512);
					var name = (录制步数.Items.Count + 1).ToString();
					ListViewItem item = 录制步数.Items.Add(name);
					item.SubItems.Add("停留" + 100 + "ms");
				}
				// A new zeroed 515-byte buffer clears the consumed reply.
				received_buf = new Byte[515];	//重置接受缓冲区
			}
		}
		public void 串口发送(Byte[] buff)
		{

			port.WritePort(buff, 0, buff.Length);
		}
		/// <summary>
		/// Waits for a reply by polling, sleeping 100 ms per pass on the calling thread. 接收计数
		/// starts at 0, so the loop gives up after the fourth pass, about 400 ms. It ends earlier
		/// once 接收 is set and received_buf[0] is non-zero. When it is called from the UI thread,
		/// the form does not respond during the wait.
		/// </summary>
		public void 串口校验()
		{	
			// Both flags are cleared first, so only a reply that arrives after the send can end
			// the wait.
			received_buf[0] = 0;
			接收 = 0;

			while (接收 == 0 | received_buf[0] == 0)
			{
				接收计数++;
				Thread.Sleep(100);
				if (接收计数 > 3)
				{
				break;
				}
			}
			// Resetting the counter gives the next call its full four passes.
			接收 = 0;
			接收计数 = 0;
		}

		private void 停留时间_TextChanged(System.Object sender, System.EventArgs e)
		{
			// The dwell time has a minimum of 1, which is 100 ms. An empty box, or text that is
			// not a number (pasted, or too many digits), is reset to 1 as well.
			int 停留;
			if (!int.TryParse(停留时间.Text, out 停留) || 停留 < 1)
				停留时间.Text = "1";
			// Setting the box to "1" raises this handler again. That nested call runs to the end
			// with 1 before this call continues.
			for (int i = 0; i < ListStep.Items.Count; i++)
			{
				ListStep.Items[i].SubItems[1].Text = "停留" + (int.Parse(停留时间.Text) * 100).ToString() + "ms";
			}
			// Only the low 8 bits are stored. For example, 5 stores 5, and 300 stores 44.
			素材文件[37] = (byte)int.Parse(停留时间.Text);

		}

		private void 滑步跑马素材2_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{

			if (滑步跑马素材2.SelectedItems.Count > 0)
			{
				素材保存提示();
				选中素材列表 = 3;
				string 跑马名 = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
				跑马素材页.Tag = 跑马名;
				// The item's index is also kept in 导入动作.Tag.
				导入动作.Tag = 滑步跑马素材2.SelectedItems[0].Index;
				切换();
				加载素材(跑马名);
				toolStripButton12_Click(sender, e);
				ListStep.SelectedItems.Clear();
				if (ListStep.Items.Count > 0)
					ListStep.Items[0].Selected = true;
			}
		}

		private void 效果层素材2_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{
			if (效果层素材2.SelectedItems.Count > 0)
			{
				素材保存提示();
				选中素材列表 = 2;
				string 效果名 = 效果层素材2.SelectedItems[0].SubItems[1].Text;
				效果素材页.Tag = 效果名;
				加载素材(效果名);
				切换();
				toolStripButton12_Click(sender, e);
				ListStep.SelectedItems.Clear();
				if (ListStep.Items.Count > 0)
					ListStep.Items[0].Selected = true;
			}
		}

		private void contextMenuStrip2_Opening(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Renames the selected material after the dialog confirms. The new name is read from
		/// contextMenuStrip2.Tag, which 宏素材_MouseUp first sets to the current name. The file is
		/// moved, the list texts are updated, the buffer is rewritten with the new header name, and
		/// the name is changed in the timeline controls, 效果文件 and 总工程. The lists are then reloaded
		/// and the item is selected again.
		/// </summary>
		private void 重命名ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			重命名 dialog = new 重命名(this);
			dialog.ShowDialog();
			if (dialog.queren)
			{
				string oldname = "";
				string oldpath = "";
				string newpath = "";
				string newname = "";
				// In the recording branch, list stays this empty ListView, so the reselect loop at
				// the end has nothing to match.
				System.Windows.Forms.ListView list = new System.Windows.Forms.ListView();
				if (tabControl1.SelectedTab.Text == "控台录制")
				{
					if (录制列表.SelectedItems.Count > 0)
					{
						button30_Click(sender, e);
						oldname = 录制列表.SelectedItems[0].SubItems[1].Text;
						// The name is encoded, cut or padded to 26 bytes, then decoded again. The
						// padding zero bytes become '\0' characters, which both invalid-character
						// sets contain, so the Replace loops remove them along with characters
						// such as '/'. For example, "A/B" becomes "AB".
						newname = contextMenuStrip2.Tag.ToString();
						Byte[] b = System.Text.Encoding.Default.GetBytes(newname);
						System.Array.Resize(ref b, 26);
						newname = System.Text.Encoding.Default.GetString(b);
						foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
						{
							newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
						}
						foreach (char invalidFileNameChar in System.IO.Path.GetInvalidPathChars())
						{
							newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
						}
						newpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + newname + ".SOR";
						oldpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + oldname + ".SOR";
						// A name another material's file has is refused (Move would throw, the write below overwrite it).
						if (string.Compare(newpath, oldpath, true) != 0 && System.IO.File.Exists(newpath))
						{
							System.Windows.Forms.MessageBox.Show("目标文件名已存在！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
							return;
						}
						// The header gets b, the 26-byte form of the name before invalid
						// characters were removed.
						ByteCopy(录制素材文件, 5, b, 0, 26);
						if (System.IO.File.Exists(oldpath))
						{
							System.IO.File.Move(oldpath, newpath);
							录制列表.SelectedItems[0].SubItems[1].Text = newname;
							// Tag stays the current recording's index, which saving and recording parse.
							录制列表.Tag = 录制列表.SelectedItems[0].Index;
						}
						foreach (System.Windows.Forms.ListViewItem item in 动作层素材1.Items)
						{
							string name = item.SubItems[1].Text;
							if (oldname == name)
							{
								item.SubItems[1].Text = newname;
								break;
							}
						}
						if (newpath != "")
						{
							System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
							saveFileDialog.FileName = newpath;
							// FileMode.Create overwrites the moved file, or creates it if the old
							// file did not exist. The whole recording buffer is then written
							// there.
							System.IO.FileStream fs = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
							fs.Write(录制素材文件, 0, 录制素材文件.Length);
							录制素材校验 = 0;
							foreach (byte value in 录制素材文件)
							{
								录制素材校验 += value;
							}
							fs.Close();
						}
					}
				}
				else
				{
					// Only the branch that matches 选中素材列表 sets oldname, newname and list. The
					// shared write and the reselect below use those values.
					if (选中素材列表 == 4)
					{
						if (宏素材.SelectedItems.Count > 0)
						{
							oldname = 宏素材.SelectedItems[0].SubItems[1].Text;
							newname = contextMenuStrip2.Tag.ToString();
							Byte[] b = System.Text.Encoding.Default.GetBytes(newname);
							System.Array.Resize(ref b, 26);
							newname = System.Text.Encoding.Default.GetString(b);
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidPathChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							newpath = 根目录 + "\\宏素材\\" + newname + ".SOB";

							oldpath = 根目录 + "\\宏素材\\" + oldname + ".SOB";
							// A name another material's file has is refused (Move would throw, the write below overwrite it).
							if (string.Compare(newpath, oldpath, true) != 0 && System.IO.File.Exists(newpath))
							{
								System.Windows.Forms.MessageBox.Show("目标文件名已存在！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
								return;
							}
							// Macro names are also listed in comboBox2. Once the new name is accepted,
							// that entry is renamed with the name as typed, not trimmed to 26 bytes.
							for (int i = 0; i < comboBox2.Items.Count; i++)
							{
								if (oldname == comboBox2.Items[i].ToString())
								{
									comboBox2.Items[i] = contextMenuStrip2.Tag.ToString();
									break;
								}
							}
							// This writes the new header name into the buffer. The buffer reaches
							// the disk in the shared write after these branches.
							ByteCopy(素材文件, 5, b, 0, 26);
							if (System.IO.File.Exists(oldpath))
							{
								System.IO.File.Move(oldpath, newpath);
								宏素材.SelectedItems[0].SubItems[1].Text = newname;
								宏素材页.Tag = newname;
							}
							foreach (System.Windows.Forms.ListViewItem item in 宏素材.Items)
							{
								string name = item.SubItems[1].Text;
								if (oldname == name)
								{
									item.SubItems[1].Text = newname;
									break;
								}
							}
							// list names the list that is searched for the item to select again
							// once the lists are reloaded.
							list = 宏素材;
						}
					}
					if (选中素材列表 == 3)
					{
						if (滑步跑马素材2.SelectedItems.Count > 0)
						{
							oldname = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
							newname = contextMenuStrip2.Tag.ToString();
							Byte[] b = System.Text.Encoding.Default.GetBytes(newname);
							System.Array.Resize(ref b, 26);
							newname = System.Text.Encoding.Default.GetString(b);
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidPathChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}

							newpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + newname + ".SOS";

							oldpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + oldname + ".SOS";
							// A name another material's file has is refused (Move would throw, the write below overwrite it).
							if (string.Compare(newpath, oldpath, true) != 0 && System.IO.File.Exists(newpath))
							{
								System.Windows.Forms.MessageBox.Show("目标文件名已存在！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
								return;
							}
							ByteCopy(素材文件, 5, b, 0, 26);
							if (System.IO.File.Exists(oldpath))
							{
								System.IO.File.Move(oldpath, newpath);
								滑步跑马素材2.SelectedItems[0].SubItems[1].Text = newname;
								跑马素材页.Tag = newname;
							}
							foreach (System.Windows.Forms.ListViewItem item in 滑步跑马素材1.Items)
							{
								string name = item.SubItems[1].Text;
								if (oldname == name)
								{
									item.SubItems[1].Text = newname;
									break;
								}
							}
							list = 滑步跑马素材2;
						}
					}
					if (选中素材列表 == 2)
					{
						if (效果层素材2.SelectedItems.Count > 0)
						{
							oldname = 效果层素材2.SelectedItems[0].SubItems[1].Text;
							newname = contextMenuStrip2.Tag.ToString();
							Byte[] b = System.Text.Encoding.Default.GetBytes(newname);
							System.Array.Resize(ref b, 26);
							newname = System.Text.Encoding.Default.GetString(b);
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidPathChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							newpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + newname + ".SOE";

							oldpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + oldname + ".SOE";
							// A name another material's file has is refused (Move would throw, the write below overwrite it).
							if (string.Compare(newpath, oldpath, true) != 0 && System.IO.File.Exists(newpath))
							{
								System.Windows.Forms.MessageBox.Show("目标文件名已存在！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
								return;
							}
							ByteCopy(素材文件, 5, b, 0, 26);
							if (System.IO.File.Exists(oldpath))
							{
								System.IO.File.Move(oldpath, newpath);
								效果层素材2.SelectedItems[0].SubItems[1].Text = newname;
								效果素材页.Tag = newname;
							}
							foreach (System.Windows.Forms.ListViewItem item in 效果层素材1.Items)
							{
								string name = item.SubItems[1].Text;
								if (oldname == name)
								{
									item.SubItems[1].Text = newname;
									break;
								}
							}
							list = 效果层素材2;
						}
					}
					if (选中素材列表 == 1)
					{
						if (动作层素材2.SelectedItems.Count > 0)
						{
							oldname = 动作层素材2.SelectedItems[0].SubItems[1].Text;
							newname = contextMenuStrip2.Tag.ToString();
							Byte[] b = System.Text.Encoding.Default.GetBytes(newname);
							System.Array.Resize(ref b, 26);
							newname = System.Text.Encoding.Default.GetString(b);
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							foreach (char invalidFileNameChar in System.IO.Path.GetInvalidPathChars())
							{
								newname = newname.Replace(invalidFileNameChar.ToString(), string.Empty);
							}
							newpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + newname + ".SOM";

							oldpath = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + oldname + ".SOM";
							// A name another material's file has is refused (Move would throw, the write below overwrite it).
							if (string.Compare(newpath, oldpath, true) != 0 && System.IO.File.Exists(newpath))
							{
								System.Windows.Forms.MessageBox.Show("目标文件名已存在！", "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
								return;
							}
							ByteCopy(素材文件, 5, b, 0, 26);
							if (System.IO.File.Exists(oldpath))
							{
								System.IO.File.Move(oldpath, newpath);
								动作层素材2.SelectedItems[0].SubItems[1].Text = newname;
								动作素材页.Tag = newname;
							}
							foreach (System.Windows.Forms.ListViewItem item in 动作层素材1.Items)
							{
								string name = item.SubItems[1].Text;
								if (oldname == name)
								{
									item.SubItems[1].Text = newname;
									break;
								}
							}
							list = 动作层素材2;
						}
					}
					if (newpath != "")
					{
						System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
						saveFileDialog.FileName = newpath;
						System.IO.FileStream fs = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
						fs.Write(素材文件, 0, 素材文件.Length);
						素材校验 = 0;
						foreach (byte value in 素材文件)
						{
							素材校验 += value;
						}
						fs.Close();
					}
				}
				// Timeline blocks whose text equals the old name get the new name as typed. The
				// matching record in 效果文件 is found by position. Records start at 4096 and take 32
				// bytes each: byte 0 is the row, bytes 1 to 2 the start, and bytes 4 to 29 the
				// name. The record count is read from bytes 34 and 35.
				foreach (System.Windows.Forms.Control control in 动作层背景.Controls)
				{

					if (control.Text == oldname)
					{
						control.Text = contextMenuStrip2.Tag.ToString();
						int count = 0;
						count = ByteCopy(count, 效果文件, 34, 2);
						for (int i = 0; i < count; i++)
						{
							int start = 0;
							// For example, a block with Top equal to twice 动作刻度.Height is on row
							// 3, and a start of 25 matches a block whose Left is 效果预览.Width + 100.
							int row = control.Top / 动作刻度.Height + 1;
							start = ByteCopy(start, 效果文件, i * 32 + 4096 + 1, 2);
							if ((control.Left - 效果预览.Width) == start * 4 && (row == 效果文件[i * 32 + 4096]))
							{
								Byte[] nameBytes = System.Text.Encoding.Default.GetBytes(control.Text);
								Array.Resize(ref nameBytes, 26);
								ByteCopy(效果文件, i * 32 + 4096 + 4, nameBytes, 0, 26);
							}
						}
					}
				}
				foreach (System.Windows.Forms.Control control in 效果层背景.Controls)
				{

					if (control.Text == oldname)
					{
						control.Text = contextMenuStrip2.Tag.ToString();
						int count = 0;
						count = ByteCopy(count, 效果文件, 34, 2);
						for (int i = 0; i < count; i++)
						{
							int start = 0;
							int row = control.Top / 动作刻度.Height + 1;
							start = ByteCopy(start, 效果文件, i * 32 + 4096 + 1, 2);
							if ((control.Left - 效果预览.Width) == start * 4 && (row == 效果文件[i * 32 + 4096]))
							{
								Byte[] nameBytes = System.Text.Encoding.Default.GetBytes(control.Text);
								Array.Resize(ref nameBytes, 26);
								ByteCopy(效果文件, i * 32 + 4096 + 4, nameBytes, 0, 26);
							}
						}
					}
				}
				// Updates the copies of the name stored inside the project buffer before the lists
				// and the index are reloaded.
				素材同步重命名(oldname, newname);
				加载素材列表(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\");
				导入索引();
				foreach (System.Windows.Forms.ListViewItem item in list.Items)
				{
					if (contextMenuStrip2.Tag.ToString() == item.SubItems[1].Text)
					{
						// The four selection handlers are detached so that selecting the renamed
						// item does not prompt or reload the material.
						this.宏素材.SelectedIndexChanged -= new System.EventHandler(this.宏素材_SelectedIndexChanged);
						this.效果层素材2.SelectedIndexChanged -= new System.EventHandler(this.效果层素材2_SelectedIndexChanged);
						this.滑步跑马素材2.SelectedIndexChanged -= new System.EventHandler(this.滑步跑马素材2_SelectedIndexChanged);
						this.动作层素材2.SelectedIndexChanged -= new System.EventHandler(this.动作层素材2_SelectedIndexChanged);
						item.Selected = true;
						item.EnsureVisible();
						this.宏素材.SelectedIndexChanged += new System.EventHandler(this.宏素材_SelectedIndexChanged);
						this.效果层素材2.SelectedIndexChanged += new System.EventHandler(this.效果层素材2_SelectedIndexChanged);
						this.滑步跑马素材2.SelectedIndexChanged += new System.EventHandler(this.滑步跑马素材2_SelectedIndexChanged);
						this.动作层素材2.SelectedIndexChanged += new System.EventHandler(this.动作层素材2_SelectedIndexChanged);
						// A false flag makes the next 素材保存提示 skip its prompt once.
						素材修改保存 = false;
						break;
					}
				}
				list.Focus();
			}
		}
		/// <summary>
		/// Rewrites every reference to oldname inside each non-audio entry of 总工程. The block table
		/// at byte 24578 holds 2-byte values, and entry i spans from table value i to table value i
		/// + 1, in blocks of 4096 bytes. For example, values 10 and 13 give 3 blocks, 12288 bytes
		/// starting at offset 40960. Because the loop reads value i + 1, the table needs one more
		/// value than the list has items.
		/// </summary>
		private void 素材同步重命名(string oldname, string newname)
		{
			int len = 非音频列表.Items.Count;
			for (int i = 0; i < len; i++)
			{
				Byte[] entry = new Byte[0];
				int startBlock = 0;
				int endBlock = 0;
				startBlock = ByteCopy(startBlock, 总工程, 24578 + i * 2, 2);
				endBlock = ByteCopy(endBlock, 总工程, 24578 + (i + 1) * 2, 2);
				int blocks = endBlock - startBlock;
				Array.Resize(ref entry, blocks * 1024 * 4);
				// The entry is copied out, edited, and copied back to the same offset, so the size
				// of 总工程 never changes.
				ByteCopy(entry, 0, 总工程, startBlock * 1024 * 4, blocks * 1024 * 4);
				int count = 0;
				count = ByteCopy(count, entry, 34, 2);
				for (int j = 0; j < count; j++)
				{
					Byte[] nameBytes = new Byte[26];
					ByteCopy(nameBytes, 0, entry, j * 32 + 4096 + 4, 26);
					// Stored names are zero-padded to 26 bytes, so the '\0' characters are removed
					// before comparing.
					var name = System.Text.Encoding.Default.GetString(nameBytes).Replace("\0", "");
					if (name == oldname)
					{
						Byte[] newBytes = System.Text.Encoding.Default.GetBytes(newname);
						Array.Resize(ref newBytes, 26);
						ByteCopy(entry, j * 32 + 4096 + 4, newBytes, 0, 26);
					}

				}
				ByteCopy(总工程, startBlock * 1024 * 4, entry, 0, blocks * 1024 * 4);
			}
		}

		private void contextMenuStrip1_Opening(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// On a right-click with a selection, it stores the selected macro name in the menu's Tag
		/// and opens the menu at the cursor.
		/// </summary>
		private void 宏素材_MouseUp(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (宏素材.SelectedItems.Count > 0)
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Right)
				{
					contextMenuStrip2.Tag = 宏素材.SelectedItems[0].SubItems[1].Text;
					contextMenuStrip2.Show(宏素材, e.Location);
				}
			}
		}
	}
}
