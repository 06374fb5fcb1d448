/*
 * Loads light-material files into the editor, switches the editing panels for each material kind,
 * edits the steps of the loaded material, and previews one step into the DMX512 buffer. The shared
 * byte array 素材文件 holds the whole material. Its header has the step count at 32, the fixture count
 * at 33, flags at 35–47, 2-byte fixture start addresses from 48 and 16 channel-type codes from
 * 176. Step data starts at offset 1024. Action and slide materials (选中素材列表 1 and 3) use 1024 bytes
 * per step, with each fixture's 16 channels at fixture×16 inside the step. Effect and macro
 * materials (2 and 4) use 16 bytes per step. 临时步数 is the 16-bytes-per-step working copy that the
 * slider control edits; the step buttons and Dmx步数保存 move data between it and 素材文件, and 演示512渐变
 * reads both back for output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// 视觉编辑主界面: 灯光素材编辑主窗体。
    /// 主要职责:
    /// 1. 编辑动作 / 效果 / 滑步跑马 / 宏四类素材的步数与通道值。
    /// 2. 加载与新建素材文件 (*.SOM/*.SOE/*.SOS/*.SOB)。
    /// 3. 将所选步数的通道值演示输出到 DMX-512 通道。
    /// </summary>
    public partial class 视觉编辑主界面 : Form
    {
        #region Doc 简要

        /// <summary>
        /// 加载某素材文件。根据选中素材列表 (1=动作 SOM, 2=效果 SOE, 3=滑步 SOS, 4=宏 SOB)
        /// 读取对应扩展名的素材内容, 并填充步数 ListView 与通道图标。
        /// </summary>
        private void 加载素材(string materialName)
        {
            // The dialog is never shown; only its FileName property carries the built path.
            OpenFileDialog dialog = new OpenFileDialog();
            // The extension follows the selected material list: 1 gives .SOM, 2 .SOE, 3 .SOS and 4
            // .SOB; any other value leaves the name without an extension.
            if (选中素材列表 == 1)
                materialName += ".SOM";
            if (选中素材列表 == 2)
                materialName += ".SOE";
            if (选中素材列表 == 3)
                materialName += ".SOS";
            if (选中素材列表 == 4)
                materialName += ".SOB";
            // The file sits in the 素材 folder beside 文件路径, so name "x" with list 2 resolves to
            // 素材\x.SOE under that folder.
            dialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + materialName;
            var fileData = new byte[1];
            // OpenOrCreate creates an empty file when none exists; the zero-length check below
            // then returns with the form unchanged.
            using (FileStream stream = new FileStream(dialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                fileData = new byte[stream.Length];
                int count = stream.Read(fileData, 0, (int)stream.Length);
                stream.Close();
                if (fileData.Length == 0)
                    return;
                // 素材文件 takes exactly the file's length, and every later header and step offset in
                // this class reads from that array.
                Array.Resize(ref 素材文件, fileData.Length);
                ByteCopy(素材文件, 0, fileData, 0, fileData.Length);
                // 素材校验 is the plain sum of all file bytes, e.g. bytes 1, 2 and 255 give 258.
                素材校验 = 0;
                foreach (byte fileByte in 素材文件)
                {
                    素材校验 += fileByte;
                }

                ListStep.Items.Clear();
                // The 偏移 handler is detached while the checkboxes are set from the header, so
                // loading does not run 偏移_CheckedChanged; it is reattached once the flags are set.
                偏移.CheckedChanged -= new EventHandler(偏移_CheckedChanged);
                占用通道.Text = fileData[34].ToString();
                总步数.Text = fileData[32].ToString();
                // 渐变时间 is filled before 每步渐变 is set, so the 每步渐变 and 渐变时间 handlers that fire
                // during loading write byte 36 back from that same value.
                渐变时间.Text = fileData[36].ToString();
                预埋.Text = fileData[45].ToString();
                // A fade time of 0 means per-step fade is off.
                if (fileData[36] < 1)
                {
                    每步渐变.Checked = false;
                }
                else
                {
                    每步渐变.Checked = true;
                }
                // Flag bytes 35, 43, 44 and 47 are read as booleans: any non-zero value checks the
                // box. Checking 跳步 runs its handler, which rewrites byte 35 as exactly 1.
                if (fileData[35] > 0)
                {
                    跳步.Checked = true;
                }
                else
                {
                    跳步.Checked = false;
                }
                if (fileData[43] > 0)
                {
                    back.Checked = true;
                }
                else
                {
                    back.Checked = false;
                }
                if (fileData[44] > 0)
                {
                    偏移.Checked = true;
                }
                else
                {
                    偏移.Checked = false;
                }
                if (选中素材列表 == 1)
                {
                    // Byte 46 is applied as comboBox3's index for action materials only, and it
                    // must be a valid item index of that combo.
                    comboBox3.SelectedIndex = (int)fileData[46];
                }
                if (fileData[47] > 0)
                {
                    节奏跑马.Checked = true;
                }
                else
                {
                    节奏跑马.Checked = false;
                }
                偏移.CheckedChanged += new EventHandler(偏移_CheckedChanged);

                // A fresh 6,144,000-byte 临时步数 replaces the old one on every load.
                临时步数 = new byte[6144000];
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    // Action and slide materials copy 1024 × steps bytes, so 临时步数 holds every
                    // fixture slot at a 1024-byte stride; e.g. 3 steps copy 3072 bytes from offset
                    // 1024. Effect and macro materials copy 16 bytes per step.
                    ByteCopy(临时步数, 0, fileData, 1024, 1024 * fileData[32]);
                }
                else
                {
                    ByteCopy(临时步数, 0, fileData, 1024, fileData[32] * 16);
                }
                // The 16 channel-type codes at offset 176 go into the slider control's 通道图 before
                // it is redrawn.
                ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);
                int lastNameIndex = lTrackBar1.通道名.Length - 1;
                // Each code is a 1-based image number: 0 clears the icon, codes 1 to 71 map to
                // imageList1 images 0 to 70, and larger codes show the image just past the last
                // 通道名 entry.
                for (int i = 0; i < 16; i++)
                {
                    if ((int)fileData[176 + i] - 1 < 0)
                    {
                        单通道选择[i].Image = null;
                    }
                    else if ((int)fileData[176 + i] - 1 > 70)
                    {
                        单通道选择[i].Image = imageList1.Images[lastNameIndex + 1];
                    }
                    else
                    {
                        单通道选择[i].Image = imageList1.Images[(int)fileData[176 + i] - 1];
                    }
                }
                lTrackBar1.重绘();

                // There is one list row per step. Every row shows the shared dwell byte 37 times
                // 100 ms, e.g. 5 shows 停留500ms.
                for (int j = 0; j < (int)fileData[32]; j++)
                {
                    ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                    listViewItem.SubItems.Add("停留" + (fileData[37] * 100).ToString() + "ms");
                }
                if (每步渐变.Checked)
                {
                    // 渐变演示 gets (fade + dwell) × steps × 16 bytes, e.g. fade 2, dwell 4 and 10
                    // steps give 960 bytes. It is only reallocated when per-step fade is on.
                    渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * ListStep.Items.Count * 16];
                }
                停留时间.Text = fileData[37].ToString();
                加载已选灯具();
            }
        }

        /// <summary>
        /// 根据选中素材类型切换界面: 动作模式下显示速度区, 动作 / 滑步模式下显示中心偏移区,
        /// 没有步数时禁用 DMX 控件。
        /// </summary>
        private void 切换()
        {
            // comboBox3's handler is detached so that setting its text and index here does not run
            // comboBox3_SelectedIndexChanged; the handler is reattached at the end.
            comboBox3.SelectedIndexChanged -= new EventHandler(comboBox3_SelectedIndexChanged);
            comboBox2.Text = "";
            if (选中素材列表 == 3)
            {
                // Slide materials force comboBox3's text to 直线运动. Other kinds hide the slide
                // settings and the circle-centre control.
                comboBox3.Text = "";
                comboBox3.Text = "直线运动";
            }
            else
            {
                滑步设置.Visible = false;
                选定圆心.Visible = false;
            }
            if (选中素材列表 == 1)
            {
                // Action materials restore the motion mode from byte 46 of the current 素材文件, run
                // 运动状态 and show the speed area.
                comboBox3.SelectedIndex = (int)素材文件[46];
                运动状态();
                速度区.Visible = true;
            }
            else
            {
                偏移区.Visible = false;
                速度区.Visible = false;
            }
            if (选中素材列表 == 1 || 选中素材列表 == 3)
            {
                中心偏移区.Visible = true;
            }
            else
            {
                中心偏移区.Visible = false;
            }
            // With no steps, the slider's 16 DMX values are zeroed and the Dmx control is
            // disabled.
            if (ListStep.Items.Count == 0)
            {
                var zeros = new byte[16];
                ByteCopy(lTrackBar1.DMX, 0, zeros, 0, 16);
                Dmx.Enabled = false;
            }
            else
            {
                Dmx.Enabled = true;
            }
            comboBox3.SelectedIndexChanged += new EventHandler(comboBox3_SelectedIndexChanged);
        }

        /// <summary>
        /// 从"宏素材"子目录按名称加载 *.SOB 文件, 填充步数列表并选中第一步。
        /// </summary>
        private void 拉框加载宏素材(string macroName)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // This reads from the 宏素材 folder under 根目录, not from the 素材 folder used by 加载素材. A
            // missing file leaves everything unchanged.
            dialog.FileName = 根目录 + "\\宏素材\\" + macroName + ".SOB";
            var fileData = new byte[1];
            string fileName = dialog.FileName;
            if (File.Exists(fileName))
            {
                using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    fileData = new byte[stream.Length];
                    int count = stream.Read(fileData, 0, (int)stream.Length);
                    stream.Close();
                    // Only parts of the header are merged into the current 素材文件: the step count
                    // (32), bytes 34–39 (channels, skip flag, fade, dwell and two more) and the 32
                    // bytes from 176 that include the channel types. The signature, the name and
                    // the other flags stay as they were.
                    int stepCount = 素材文件[32] = fileData[32];
                    ByteCopy(素材文件, 34, fileData, 34, 6);
                    ByteCopy(素材文件, 176, fileData, 176, 32);

                    ListStep.Items.Clear();
                    占用通道.Text = fileData[34].ToString();
                    总步数.Text = fileData[32].ToString();
                    渐变时间.Text = fileData[36].ToString();
                    if (fileData[36] < 1)
                    {
                        每步渐变.Checked = false;
                    }
                    else
                    {
                        每步渐变.Checked = true;
                    }
                    if (fileData[35] > 0)
                    {
                        跳步.Checked = true;
                    }
                    else
                    {
                        跳步.Checked = false;
                    }
                    ByteCopy(lTrackBar1.通道图, 0, fileData, 176, 16);
                    // 临时步数 is not reallocated here. The macro's 16-byte steps are copied straight
                    // into the existing buffer, steps × 16 bytes.
                    ByteCopy(临时步数, 0, fileData, 1024, fileData[32] * 16);

                    for (int i = 0; i < 16; i++)
                    {
                        // Each non-zero code selects imageList1 image code − 1, and zero clears
                        // the icon.
                        if ((int)fileData[176 + i] - 1 < 0)
                        {
                            单通道选择[i].Image = null;
                        }
                        else
                        {
                            单通道选择[i].Image = imageList1.Images[(int)fileData[176 + i] - 1];
                        }
                    }
                    lTrackBar1.重绘();

                    for (int j = 0; j < (int)fileData[32]; j++)
                    {
                        ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                        listViewItem.SubItems.Add("停留" + (fileData[37] * 100).ToString() + "ms");
                    }
                    // The macro steps are copied from 临时步数 into 素材文件 at offset 1024, so the
                    // current material now carries them.
                    ByteCopy(素材文件, 1024, 临时步数, 0, stepCount * 16);
                    停留时间.Text = fileData[37].ToString();
                    播放.Enabled = false;
                    button12.Enabled = true;
                    // Clearing first makes the first step the only selected row.
                    ListStep.SelectedItems.Clear();
                    if (ListStep.Items.Count > 0)
                    {
                        ListStep.Items[0].Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// 演示 512 通道渐变: 当存在已选灯具 + 已选步数时, 把素材中各灯具的通道值
        /// (勾选每步渐变时取渐变演示数据) 写入 DMX512。
        /// </summary>
        private void 演示512渐变()
        {
            // DMX512 is reallocated as fsize zero bytes on every call, so any channel not written
            // below outputs 0.
            DMX512 = new byte[fsize];
            var channelTypes = new byte[16];
            int stepOffset = 0;
            ByteCopy(channelTypes, 0, 素材文件, 176, 16);
            // Nothing is written unless at least one fixture and one step are selected.
            if (已选灯具列表.SelectedItems.Count > 0 && ListStep.SelectedItems.Count > 0)
            {
                // Loops over the 素材文件[33] fixtures in the header. Each fixture has a 2-byte start
                // address at 48 + 2 × index.
                for (int fixtureIndex = 0; fixtureIndex < (int)素材文件[33]; fixtureIndex++)
                {
                    int startAddress = 0;
                    startAddress = ByteCopy(startAddress, 素材文件, 48 + fixtureIndex * 2, 2);
                    // Each fixture is matched against the 配置 records. 配置[3] is the record count,
                    // and each record is 64 bytes starting at 64, with its address at +16, its
                    // channel count at +18 and its channel-type codes from +20.
                    for (int recordIndex = 0; recordIndex < (int)配置[3]; recordIndex++)
                    {
                        int recordAddress = 0;
                        recordAddress = ByteCopy(recordAddress, 配置, 64 + 64 * recordIndex + 16, 2);
                        if (startAddress == recordAddress)
                        {
                            // First, up to four entries of 临时通道数组 are placed. Each record channel
                            // whose type matches an entry gets the paired value from 临时通道数组值, and
                            // the first zero entry ends the list.
                            for (int m = 0; m < 4; m++)
                            {
                                if (临时通道数组[m] != 0)
                                {
                                    for (int n = 0; n < (int)配置[64 + 64 * recordIndex + 18]; n++)
                                    {
                                        if ((int)临时通道数组[m] == (int)配置[64 + 64 * recordIndex + 20 + n])
                                        {
                                            // The output index is the fixture's stored start
                                            // address plus the record channel position n.
                                            DMX512[startAddress + n] = 临时通道数组值[m];
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // Next, each material channel type k is mapped onto every record
                            // channel with the same code, stopping at the first zero type. These
                            // writes can overwrite values from the 临时通道数组 pass.
                            for (int k = 0; k < 16; k++)
                            {
                                if (channelTypes[k] != 0)
                                {
                                    for (int n = 0; n < (int)配置[64 + 64 * recordIndex + 18]; n++)
                                    {
                                        if ((int)channelTypes[k] == (int)配置[64 + 64 * recordIndex + 20 + n])
                                        {
                                            // The step offset is step×1024 + fixture×16 for action
                                            // and slide materials, and step×16 for effect and
                                            // macro materials, where all fixtures share one table.
                                            // E.g. step 2 and fixture 3 in an action give 2096,
                                            // read at 1024 + k + 2096.
                                            int selected = ListStep.SelectedItems[0].Index;
                                            if (选中素材列表 == 1 || 选中素材列表 == 3)
                                            {
                                                stepOffset = selected * 1024 + fixtureIndex * 16;
                                            }
                                            else
                                            {
                                                stepOffset = selected * 16;
                                            }
                                            DMX512[startAddress + n] = 素材文件[1024 + k + stepOffset];
                                            // With per-step fade on, the value comes from frame
                                            // 播放计数 of 渐变演示 instead: 16 bytes per frame for effect
                                            // and macro, or 1024 bytes per frame plus fixture×16
                                            // for action and slide.
                                            if (每步渐变.Checked)
                                            {
                                                if (选中素材列表 == 4 || 选中素材列表 == 2)
                                                {
                                                    DMX512[startAddress + n] = 渐变演示[k + 播放计数 * 16];
                                                }
                                                else
                                                {
                                                    DMX512[startAddress + n] = 渐变演示[k + 播放计数 * 1024 + fixtureIndex * 16];
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region WinForms 事件

        /// <summary>
        /// 每步渐变复选框: 勾选时把"渐变时间"写入素材头字节 36, 否则清零。
        /// </summary>
        private void 每步渐变_CheckedChanged(object sender, EventArgs e)
        {
            if (每步渐变.Checked)
            {
                // The cast keeps only the low byte; 渐变时间_TextChanged already clamps the text to
                // 255.
                素材文件[36] = (byte)int.Parse(渐变时间.Text);
            }
            else
            {
                素材文件[36] = 0;
            }
        }

        // 素材区 (TabControl) 切换时, 重置四种素材列表的选中状态;
        // 根据当前选中 Tab 切换编辑区域显示形式, 并按 Tab 写入对应 4 字节素材头。
        private void 素材区_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The four list handlers are detached while their selections are cleared, so clearing
            // triggers nothing. They are reattached before the tab branches, so the later
            // Items[0].Selected = true does raise that list's SelectedIndexChanged.
            宏素材.SelectedIndexChanged -= new EventHandler(宏素材_SelectedIndexChanged);
            效果层素材2.SelectedIndexChanged -= new EventHandler(效果层素材2_SelectedIndexChanged);
            滑步跑马素材2.SelectedIndexChanged -= new EventHandler(滑步跑马素材2_SelectedIndexChanged);
            动作层素材2.SelectedIndexChanged -= new EventHandler(动作层素材2_SelectedIndexChanged);
            comboBox2.Visible = true;
            宏素材.SelectedItems.Clear();
            效果层素材2.SelectedItems.Clear();
            滑步跑马素材2.SelectedItems.Clear();
            动作层素材2.SelectedItems.Clear();
            宏素材.SelectedIndexChanged += new EventHandler(宏素材_SelectedIndexChanged);
            效果层素材2.SelectedIndexChanged += new EventHandler(效果层素材2_SelectedIndexChanged);
            滑步跑马素材2.SelectedIndexChanged += new EventHandler(滑步跑马素材2_SelectedIndexChanged);
            动作层素材2.SelectedIndexChanged += new EventHandler(动作层素材2_SelectedIndexChanged);
            // 切换 runs with whatever 选中素材列表 currently holds; this handler does not change that
            // value before the call.
            切换();
            素材保存提示();
            素材修改保存 = false;
            // Branches are chosen by tab caption, and each writes a 4-byte signature into
            // 素材文件[0..3]. The effect and action tabs both write SORE.
            if (素材区.SelectedTab.Text == "宏素材")
            {
                var signature = System.Text.Encoding.Default.GetBytes("SORB");
                ByteCopy(素材文件, 0, signature, 0, 4);
                通道选择.Items.Clear();
                模拟区.BackgroundImage = null;
                红绿蓝区.Visible = true;
                comboBox2.Visible = false;
                comboBox3.Visible = false;
                预埋框.Visible = false;
                // For macros, 通道选择 is rebuilt from listView3 in order, copying each item's text
                // and image index.
                for (int i = 1; i <= listView3.Items.Count; i++)
                {
                    通道选择.Items.Add(listView3.Items[i - 1].Text, listView3.Items[i - 1].ImageIndex);
                }
                画圆区.Visible = false;
                label30.Visible = false;
                if (宏素材.Items.Count > 0)
                {
                    宏素材.Items[0].Selected = true;
                }
                // Macros use the system window colour for the step and fixture lists; the other
                // tabs use 效果颜色, 滑步颜色 or 动作颜色.
                ListStep.BackColor = 已选灯具列表.BackColor = Color.FromKnownColor(KnownColor.Window);
                导入动作.Visible = false;
                节奏跑马.Visible = false;
            }
            if (素材区.SelectedTab.Text == "效果素材")
            {
                comboBox2.Visible = true;
                comboBox3.Visible = false;
                var signature = System.Text.Encoding.Default.GetBytes("SORE");
                ByteCopy(素材文件, 0, signature, 0, 4);
                模拟区.BackgroundImage = null;
                红绿蓝区.Visible = true;
                画圆区.Visible = false;
                预埋框.Visible = false;
                label30.Visible = true;
                label30.Text = "选择宏素材";
                if (效果层素材2.Items.Count > 0)
                {
                    效果层素材2.Items[0].Selected = true;
                }
                ListStep.BackColor = 已选灯具列表.BackColor = 效果颜色;
                导入动作.Visible = false;
                节奏跑马.Visible = false;
            }
            if (素材区.SelectedTab.Text == "跑马素材")
            {
                var signature = System.Text.Encoding.Default.GetBytes("SORS");
                ByteCopy(素材文件, 0, signature, 0, 4);
                comboBox2.Visible = false;
                comboBox3.Visible = false;
                comboBox3.Text = "直线运动";
                滑步设置.Visible = true;
                红绿蓝区.Visible = true;
                选定圆心.Visible = true;
                画圆区.Visible = true;
                预埋框.Visible = true;
                label30.Visible = true;
                label30.Text = " ";
                if (滑步跑马素材2.Items.Count > 0)
                {
                    滑步跑马素材2.Items[0].Selected = true;
                }
                ListStep.BackColor = 已选灯具列表.BackColor = 滑步颜色;
                导入动作.Visible = true;
                节奏跑马.Visible = true;
            }
            if (素材区.SelectedTab.Text == "动作素材")
            {
                comboBox2.Visible = false;
                comboBox3.Visible = true;
                var signature = System.Text.Encoding.Default.GetBytes("SORE");
                ByteCopy(素材文件, 0, signature, 0, 4);
                comboBox3.Text = "圆周运动";
                画圆区.Visible = true;
                红绿蓝区.Visible = true;
                label30.Visible = true;
                预埋框.Visible = false;
                label30.Text = "选择运动方式";
                if (动作层素材2.Items.Count > 0)
                {
                    动作层素材2.Items[0].Selected = true;
                }
                ListStep.BackColor = 已选灯具列表.BackColor = 动作颜色;
                导入动作.Visible = false;
                节奏跑马.Visible = false;
            }
        }

        // 插入步——在选中步之后插入一步; 动作 / 滑步素材的整步数据随之后移。
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                int index = ListStep.SelectedItems[0].Index;
                var tail = new byte[1];
                // For action and slide materials, the 1024-byte steps from the selected one to the
                // end move one step later. The new step at index+1 therefore starts as a copy of
                // the selected step; e.g. index 1 of 4 moves steps 1–3 to 2–4.
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    tail = new byte[1024 * (ListStep.Items.Count - index)];
                    ByteCopy(tail, 0, 素材文件, index * 1024 + 1024, tail.Length);
                    ByteCopy(素材文件, (index + 1) * 1024 + 1024, tail, 0, tail.Length);
                }
                // 临时步数 is shifted as a 300-step window. 16×(300−index) bytes are read from the
                // selected row and 16×(299−index) are written one row later, so row index+1
                // duplicates the selected row and row 299's data drops off.
                tail = new byte[16 * (300 - index)];
                ByteCopy(tail, 0, 临时步数, index * 16, 16 * (300 - index));
                ByteCopy(临时步数, (index + 1) * 16, tail, 0, 16 * (299 - index));
                // Rows only carry a number and the dwell text, so appending a row numbered count+1
                // keeps the list matching the new step count.
                ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                listViewItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                // The step count is a single byte, so incrementing 255 wraps it to 0.
                素材文件[32] = (byte)(素材文件[32] + 1);
                总步数.Text = 素材文件[32].ToString();
            }
        }

        /// <summary>
        /// 删除步——选中的步被移除, 临时数组相应收缩。
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                int selectedCount = ListStep.SelectedItems.Count;
                // The loop runs once per selected row. Each pass re-reads the first selected
                // index, because that row now holds the next step's data.
                for (int i = 0; i < selectedCount; i++)
                {
                    int index = ListStep.SelectedItems[0].Index;
                    var tail = new byte[ListStep.Items.Count * 16];
                    if (选中素材列表 == 1 || 选中素材列表 == 3)
                    {
                        // For action and slide materials, the 1024-byte steps after index move one
                        // step earlier, overwriting the deleted step.
                        tail = new byte[1024 * (ListStep.Items.Count - index)];
                        ByteCopy(tail, 0, 素材文件, (index + 1) * 1024 + 1024, tail.Length);
                        ByteCopy(素材文件, index * 1024 + 1024, tail, 0, tail.Length);
                    }
                    // The move length is derived from tail's current size. For effect and macro it
                    // starts as count×16; e.g. 10 steps with index 3 gives 160 − 64 = 96 bytes
                    // moved from row 4 to row 3.
                    tail = new byte[tail.Length - (index + 1) * 16];
                    ByteCopy(tail, 0, 临时步数, (index + 1) * 16, tail.Length);
                    ByteCopy(临时步数, index * 16, tail, 0, tail.Length);
                    // The last row is removed rather than the selected one, because the rows only
                    // show numbers; the data shift above already removed the selected step's
                    // contents.
                    ListStep.Items.Remove(ListStep.Items[ListStep.Items.Count - 1]);
                    // If the deleted step was the last one, selection moves to the new last row.
                    // Otherwise the same row stays selected and now shows the next step.
                    if (index == ListStep.Items.Count && ListStep.Items.Count != 0)
                    {
                        ListStep.Items[ListStep.Items.Count - 1].Selected = true;
                    }
                    // The step-selection handler is called directly after every removal.
                    ListSecondStep_SelectedIndexChanged(sender, e);
                    素材文件[32] = (byte)(素材文件[32] - 1);
                    总步数.Text = 素材文件[32].ToString();
                }
            }
        }

        private void 通道选择0_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 将 lTrackBar1 当前 DMX 显示值写回当前选中步, 联动 点红 / 多选步 / 多灯具场景。
        /// </summary>
        public void Dmx步数保存()
        {
            if (ListStep.SelectedItems.Count <= 0)
                return;
            // With one fixture selected, the slider's 16 values overwrite the selected row of
            // 临时步数.
            if (已选灯具列表.SelectedItems.Count == 1)
            {
                int index = ListStep.SelectedItems[0].Index;
                ByteCopy(临时步数, index * 16, lTrackBar1.DMX, 0, 16);
                // Each channel flagged in 点红 is copied into every step; e.g. 点红[2] > 0 with 5
                // steps sets bytes 2, 18, 34, 50 and 66.
                for (int i = 0; i < 16; i++)
                {
                    if (lTrackBar1.点红[i] > 0)
                    {
                        for (int j = 0; j < (int)素材文件[32]; j++)
                        {
                            临时步数[j * 16 + i] = lTrackBar1.DMX[i];
                        }
                    }
                }
                // With several rows selected, only the focused channel derx is written, to each
                // selected row found by scanning the list.
                if (ListStep.SelectedItems.Count > 1)
                {
                    for (int k = 0; k < ListStep.Items.Count; k++)
                    {
                        if (ListStep.Items[k].Selected)
                        {
                            临时步数[k * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                        }
                    }
                }
                保存步数();
            }
            else if (已选灯具列表.SelectedItems.Count > 1)
            {
                // Several fixtures with effect or macro materials share one 16-byte-per-step
                // table. The edits match the single-fixture case, but multi-row writes cover
                // consecutive rows from the first selected one, as many as are selected.
                if (选中素材列表 == 2 || 选中素材列表 == 4)
                {
                    int index = ListStep.SelectedItems[0].Index;
                    ByteCopy(临时步数, index * 16, lTrackBar1.DMX, 0, 16);
                    for (int i = 0; i < 16; i++)
                    {
                        if (lTrackBar1.点红[i] > 0)
                        {
                            for (int j = 0; j < (int)素材文件[32]; j++)
                            {
                                临时步数[j * 16 + i] = lTrackBar1.DMX[i];
                            }
                        }
                    }
                    if (ListStep.SelectedItems.Count > 1)
                    {
                        for (int k = index; k < index + ListStep.SelectedItems.Count; k++)
                        {
                            临时步数[k * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                        }
                    }
                    保存步数();
                }
                else
                {
                    // Several fixtures with action or slide materials: 保存步数 runs first, then each
                    // selected fixture's slot in 素材文件 is edited directly.
                    int index = ListStep.SelectedItems[0].Index;
                    保存步数();
                    int stepCount = (int)素材文件[32];
                    // fixtureSteps is allocated once and reused for every fixture after the first.
                    // Each of its step rows is refilled from 素材文件 before editing.
                    var fixtureSteps = new byte[stepCount * 16];
                    foreach (ListViewItem item in 已选灯具列表.SelectedItems)
                    {
                        // The first selected fixture is edited through 临时步数, so the slider's
                        // working copy follows that fixture.
                        if (item == 已选灯具列表.SelectedItems[0])
                        {
                            // The item text is parsed into an absolute address. Spaces are
                            // removed, the first character is the universe letter, and the part
                            // before '-' is reduced to digits; B, C and D add 512, 1024 and 1536.
                            // E.g. "B10-…" gives 522.
                            string label = item.Text;
                            label = label.Replace(" ", "");
                            string universe = label.Substring(0, 1);
                            label = label.Substring(0, label.IndexOf('-'));
                            label = System.Text.RegularExpressions.Regex.Replace(label, "[^\\d]*", "");
                            int address = int.Parse(label);
                            if (universe == "B")
                                address += 512;
                            if (universe == "C")
                                address += 1024;
                            if (universe == "D")
                                address += 1536;
                            var startAddresses = new byte[128];
                            ByteCopy(startAddresses, 0, 素材文件, 48, 128);
                            // slot is the first header index whose stored start address plus one
                            // equals the parsed address. If none matches, slot ends up equal to
                            // the fixture count.
                            int slot = 0;
                            for (int fixture = 0; fixture < (int)素材文件[33]; fixture++)
                            {
                                int storedAddress = 0;
                                storedAddress = ByteCopy(storedAddress, startAddresses, fixture * 2, 2);
                                if (address == storedAddress + 1)
                                {
                                    break;
                                }
                                slot++;
                            }
                            // The fixture's 16 channels are gathered from each 1024-byte step into
                            // 16-byte rows, edited, and then written back to the same places.
                            for (int step = 0; step < stepCount; step++)
                            {
                                ByteCopy(临时步数, step * 16, 素材文件, 1024 + slot * 16 + step * 1024, 16);
                            }
                            // The focused channel derx of the first selected row always takes the
                            // slider value; 点红 channels are set in every step.
                            临时步数[ListStep.SelectedItems[0].Index * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                            for (int channel = 0; channel < 16; channel++)
                            {
                                if (lTrackBar1.点红[channel] > 0)
                                {
                                    for (int step = 0; step < (int)素材文件[32]; step++)
                                    {
                                        临时步数[step * 16 + channel] = lTrackBar1.DMX[channel];
                                    }
                                }
                                // This multi-row write sits inside the channel loop, so it repeats
                                // identically for each of the 16 channels.
                                if (ListStep.SelectedItems.Count > 1)
                                {
                                    for (int step = index; step < index + ListStep.SelectedItems.Count; step++)
                                    {
                                        临时步数[step * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                                    }
                                }
                            }
                            for (int step = 0; step < stepCount; step++)
                            {
                                ByteCopy(素材文件, 1024 + slot * 16 + step * 1024, 临时步数, step * 16, 16);
                            }
                        }
                        else
                        {
                            // This is the same address lookup and the same edits, applied to
                            // fixtureSteps so that 临时步数 keeps the first fixture's data.
                            string label = item.Text;
                            label = label.Replace(" ", "");
                            string universe = label.Substring(0, 1);
                            label = label.Substring(0, label.IndexOf('-'));
                            label = System.Text.RegularExpressions.Regex.Replace(label, "[^\\d]*", "");
                            int address = int.Parse(label);
                            if (universe == "B")
                                address += 512;
                            if (universe == "C")
                                address += 1024;
                            if (universe == "D")
                                address += 1536;
                            var startAddresses = new byte[128];
                            ByteCopy(startAddresses, 0, 素材文件, 48, 128);
                            int slot = 0;
                            for (int fixture = 0; fixture < (int)素材文件[33]; fixture++)
                            {
                                int storedAddress = 0;
                                storedAddress = ByteCopy(storedAddress, startAddresses, fixture * 2, 2);
                                if (address == storedAddress + 1)
                                {
                                    break;
                                }
                                slot++;
                            }
                            for (int step = 0; step < stepCount; step++)
                            {
                                ByteCopy(fixtureSteps, step * 16, 素材文件, 1024 + slot * 16 + step * 1024, 16);
                            }
                            fixtureSteps[ListStep.SelectedItems[0].Index * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                            for (int channel = 0; channel < 16; channel++)
                            {
                                if (lTrackBar1.点红[channel] > 0)
                                {
                                    for (int step = 0; step < (int)素材文件[32]; step++)
                                    {
                                        fixtureSteps[step * 16 + channel] = lTrackBar1.DMX[channel];
                                    }
                                }
                                if (ListStep.SelectedItems.Count > 1)
                                {
                                    for (int step = index; step < index + ListStep.SelectedItems.Count; step++)
                                    {
                                        fixtureSteps[step * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                                    }
                                }
                            }
                            for (int step = 0; step < stepCount; step++)
                            {
                                ByteCopy(素材文件, 1024 + slot * 16 + step * 1024, fixtureSteps, step * 16, 16);
                            }
                        }
                    }
                }
            }
        }

        // lTrackBar1 键盘按键释放后保存步数并刷新 512 通道演示。
        private void lTrackBar1_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release on the slider saves the step and refreshes the 512-channel preview.
            Dmx步数保存();
            演示512();
        }

        // lTrackBar1 左键点击释放后保存步数并刷新 512 通道演示; 地址输入框可见时获得焦点。
        private void lTrackBar1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Dmx步数保存();
                演示512();
                if (lTrackBar1.地址.Visible)
                {
                    lTrackBar1.地址.Focus();
                }
            }
        }

        // 复制步——缓存当前选中步的数据, 供粘贴步使用。
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                // Tabs 0 and 2 copy whole 1024-byte steps from 素材文件 into 临时复制; the other tabs copy
                // 16-byte rows from 临时步数. The copy starts at the first selected row and spans as
                // many consecutive steps as there are selected rows.
                if (素材区.SelectedIndex == 0 || 素材区.SelectedIndex == 2)
                {
                    int index = ListStep.SelectedItems[0].Index;
                    复制步数 = ListStep.SelectedItems.Count;
                    ByteCopy(临时复制, 0, 素材文件, 1024 + index * 1024, 复制步数 * 1024);
                    toolStripButton10.Enabled = true;
                }
                else
                {
                    int index = ListStep.SelectedItems[0].Index;
                    复制步数 = ListStep.SelectedItems.Count;
                    ByteCopy(临时复制, 0, 临时步数, index * 16, 复制步数 * 16);
                    toolStripButton10.Enabled = true;
                }
            }
        }

        // 粘贴步——单步时覆盖当前选中步, 多步时插入到当前选中步之后。
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                int index;
                // The layout is picked by tab index here, while the inner single-step branch
                // checks 选中素材列表.
                if (素材区.SelectedIndex == 0 || 素材区.SelectedIndex == 2)
                {
                    index = ListStep.SelectedItems[0].Index;
                    toolStripButton10.Enabled = false;
                    if (复制步数 == 1)
                    {
                        // A single pasted step replaces the selected 1024-byte step. 临时步数 is then
                        // rebuilt from the first selected fixture's 16-byte slot in every step.
                        ByteCopy(素材文件, 1024 + index * 1024, 临时复制, 0, 1024);
                        int fixtureIndex = 已选灯具列表.SelectedItems[0].Index;
                        if (选中素材列表 == 1 || 选中素材列表 == 3)
                        {
                            for (int j = 0; j < (int)素材文件[32]; j++)
                            {
                                ByteCopy(临时步数, j * 16, 素材文件, 1024 + fixtureIndex * 16 + j * 1024, 16);
                            }
                        }
                        else
                        {
                            for (int k = 0; k < (int)素材文件[32]; k++)
                            {
                                ByteCopy(临时步数, k * 16, 素材文件, 1024 + k * 16, 16);
                            }
                        }
                        // Clearing and reselecting the row raises the step list's selection change
                        // again.
                        ListStep.SelectedItems.Clear();
                        ListStep.Items[index].Selected = true;
                    }
                    else
                    {
                        // For several steps, the steps from index onward move 复制步数 later and the
                        // copies fill index+1 onward. E.g. 5 steps, index 1 and 2 copies give 0,
                        // 1, c1, c2, 2, 3, 4.
                        var tail = new byte[((int)素材文件[32] - index) * 1024];
                        // 临时步数 grows by 复制步数 × 1024 bytes before the new rows are added.
                        Array.Resize(ref 临时步数, 临时步数.Length + 复制步数 * 1024);
                        ByteCopy(tail, 0, 素材文件, 1024 + index * 1024, tail.Length);
                        ByteCopy(素材文件, 1024 + (index + 复制步数) * 1024, tail, 0, tail.Length);
                        ByteCopy(素材文件, 1024 + (index + 1) * 1024, 临时复制, 0, 复制步数 * 1024);
                        for (int i = 0; i < 复制步数; i++)
                        {
                            ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                            listViewItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            素材文件[32] = (byte)(素材文件[32] + 1);
                            总步数.Text = 素材文件[32].ToString();
                        }
                        int fixtureIndex = 已选灯具列表.SelectedItems[0].Index;
                        for (int j = 0; j < (int)素材文件[32]; j++)
                        {
                            ByteCopy(临时步数, j * 16, 素材文件, 1024 + fixtureIndex * 16 + j * 1024, 16);
                        }
                    }
                }
                else
                {
                    index = ListStep.SelectedItems[0].Index;
                    toolStripButton10.Enabled = false;
                    if (复制步数 == 1)
                    {
                        ByteCopy(临时步数, index * 16, 临时复制, 0, 16);
                    }
                    else
                    {
                        // Rows are inserted one at a time. Each pass shifts the 300-row window at
                        // the current row, writes copy n there and moves selection one row down.
                        // The copies therefore occupy rows from the first selected one onward,
                        // with the old selected step after them.
                        for (int n = 0; n < 复制步数; n++)
                        {
                            index = ListStep.SelectedItems[0].Index;
                            var tail = new byte[16 * (300 - index)];
                            ByteCopy(tail, 0, 临时步数, index * 16, 16 * (300 - index));
                            ByteCopy(临时步数, (index + 1) * 16, tail, 0, 16 * (299 - index));
                            ByteCopy(临时步数, index * 16, 临时复制, n * 16, 16);
                            ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                            // New rows show 停留1s whatever byte 37 holds.
                            listViewItem.SubItems.Add("停留1s");
                            ListStep.SelectedItems.Clear();
                            ListStep.Items[index + 1].Selected = true;
                            素材文件[32] = (byte)(素材文件[32] + 1);
                        }
                    }
                    // The slider shows row index: the pasted row for a single paste, or the row of
                    // the last copy when several were inserted.
                    总步数.Text = 素材文件[32].ToString();
                    ByteCopy(lTrackBar1.DMX, 0, 临时步数, index * 16, 16);
                    lTrackBar1.重绘();
                }
            }
        }

        // 跳步复选框 — 写入素材头字节 35。
        private void 跳步_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is stored as exactly 1 or 0, so a loaded non-zero value is normalized when
            // the box is checked.
            if (跳步.Checked)
            {
                素材文件[35] = 1;
            }
            else
            {
                素材文件[35] = 0;
            }
        }

        /// <summary>
        /// 渐变时间输入框文本变更: 空值置 0, 大于 255 时夹紧到 255, 勾选每步渐变时写入素材头字节 36。
        /// </summary>
        private void 渐变时间_TextChanged(object sender, EventArgs e)
        {
            // Setting Text re-enters this handler. Empty text becomes 0 and values above 255
            // become 255 (e.g. 300 becomes 255), and the nested call then sees the corrected
            // value.
            if (渐变时间.Text == "")
            {
                渐变时间.Text = "0";
            }
            if (int.Parse(渐变时间.Text) > 255)
            {
                渐变时间.Text = "255";
            }
            if (每步渐变.Checked)
            {
                素材文件[36] = (byte)int.Parse(渐变时间.Text);
            }
        }

        /// <summary>
        /// 新建一个宏素材: 写入 4 字节头 / 名称 / 默认停留, 落到 *.SOB 文件,
        /// 并刷新素材列表后选中新建项。
        /// </summary>
        private void button11_Click_1(object sender, EventArgs e)
        {
            素材保存提示();
            // A new macro file is a fixed 262,144-byte image that is zero apart from the
            // signature, the name, the dwell and byte 4.
            var material = new byte[262144];
            byte[] signature = System.Text.Encoding.Default.GetBytes("SORB");
            ByteCopy(material, 0, signature, 0, 4);
            // The number is the macro list count plus one, e.g. 3 existing macros give 宏素材4.
            string itemNumber = (宏素材.Items.Count + 1).ToString();
            // The name is encoded with the system default encoding, cut to 26 bytes and stored
            // from offset 5.
            const int maxFileLen = 26;
            string sobName = "宏素材" + itemNumber + ".SOB";
            string materialName = sobName.Substring(0, sobName.Length - 4);
            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(materialName);
            int nameLength = nameBytes.Length;
            if (nameLength > maxFileLen)
            {
                nameLength = maxFileLen;
            }
            ByteCopy(material, 5, nameBytes, 0, nameLength);
            ListViewItem listViewItem = 宏素材.Items.Add(itemNumber);
            listViewItem.SubItems.Add(materialName);
            listViewItem.SubItems.Add("1");
            comboBox2.Items.Add(materialName);
            material[37] = 4; // 默认停留 4 * 100ms
            // Byte 4 is set after the new row is added, so it is one more than the new item's
            // number, e.g. item 4 stores 5.
            material[4] = (byte)(宏素材.Items.Count + 1);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = 根目录 + "\\宏素材\\" + sobName;
            // FileMode.Create overwrites any existing file of the same name.
            FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            fileStream.Write(material, 0, material.Length);
            fileStream.Close();
            宏素材.SelectedItems.Clear();
            素材修改保存 = false;
            // The material lists and the index are reloaded. The new macro is then found by its
            // name in column 1, selected and scrolled into view.
            加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
            导入索引();
            for (int i = 0; i < 宏素材.Items.Count; i++)
            {
                if (宏素材.Items[i].SubItems[1].Text == sobName.Substring(0, sobName.Length - 4))
                {
                    宏素材.Items[i].Selected = true;
                    宏素材.Items[i].EnsureVisible();
                    break;
                }
            }
            宏素材.Focus();
        }

        #endregion
    }
}
