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
        private void 加载素材(string temp)
        {
            OpenFileDialog value = new OpenFileDialog();
            if (选中素材列表 == 1)
                temp += ".SOM";
            if (选中素材列表 == 2)
                temp += ".SOE";
            if (选中素材列表 == 3)
                temp += ".SOS";
            if (选中素材列表 == 4)
                temp += ".SOB";
            value.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + temp;
            var array = new byte[1];
            string fileName = value.FileName;
            using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read))
            {
                array = new byte[stream.Length];
                int count = stream.Read(array, 0, (int)stream.Length);
                stream.Close();
                // An empty file (FileMode.OpenOrCreate creates it when missing) leaves the current
                // material, list and controls untouched.
                if (array.Length == 0)
                    return;
                Array.Resize(ref 素材文件, array.Length);
                ByteCopy(素材文件, 0, array, 0, array.Length);
                // The byte sum wraps at the width of 素材校验, so it acts only as a change fingerprint
                // of the loaded bytes.
                素材校验 = 0;
                foreach (byte arr in 素材文件)
                {
                    素材校验 += arr;
                }

                ListStep.Items.Clear();
                // The handler is detached while the checkbox is set from file data, so loading
                // does not run the offset logic. It is attached again once all header flags have
                // been applied.
                偏移.CheckedChanged -= new EventHandler(偏移_CheckedChanged);
                // Fixed header layout: byte 32 is the step count, 34 the occupied channels, 35
                // skip, 36 fade, 37 hold, 43 back, 44 offset, 45 preset, 46 motion type and 47
                // rhythm chase.
                占用通道.Text = array[34].ToString();
                总步数.Text = array[32].ToString();
                渐变时间.Text = array[36].ToString();
                预埋.Text = array[45].ToString();
                if (array[36] < 1)
                {
                    每步渐变.Checked = false;
                }
                else
                {
                    每步渐变.Checked = true;
                }
                if (array[35] > 0)
                {
                    跳步.Checked = true;
                }
                else
                {
                    跳步.Checked = false;
                }
                if (array[43] > 0)
                {
                    back.Checked = true;
                }
                else
                {
                    back.Checked = false;
                }
                if (array[44] > 0)
                {
                    偏移.Checked = true;
                }
                else
                {
                    偏移.Checked = false;
                }
                if (选中素材列表 == 1)
                {
                    // Only movement files use byte 46 as the motion-type index. A value beyond the
                    // combo's item count throws.
                    comboBox3.SelectedIndex = (int)array[46];
                }
                if (array[47] > 0)
                {
                    节奏跑马.Checked = true;
                }
                else
                {
                    节奏跑马.Checked = false;
                }
                偏移.CheckedChanged += new EventHandler(偏移_CheckedChanged);

                // The step buffer is reallocated at a fixed size on every load, so any steps left
                // from the previously loaded file are discarded before the new file's steps are
                // copied in.
                临时步数 = new byte[6144000];
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    // For movement and chase files each step occupies a 1024-byte block starting
                    // at offset 1024, so ten steps copy 10240 bytes. Effect and macro files hold
                    // 16 bytes per step instead.
                    ByteCopy(临时步数, 0, array, 1024, 1024 * array[32]);
                }
                else
                {
                    ByteCopy(临时步数, 0, array, 1024, array[32] * 16);
                }
                // Header bytes 176..191 hold one icon code per slider channel. Code 0 means no
                // icon, codes 1..71 select image code-1, and any larger code shows the image after
                // the last channel name.
                ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);
                int num = lTrackBar1.通道名.Length - 1;
                for (int i = 0; i < 16; i++)
                {
                    if ((int)array[176 + i] - 1 < 0)
                    {
                        单通道选择[i].Image = null;
                    }
                    else if ((int)array[176 + i] - 1 > 70)
                    {
                        单通道选择[i].Image = imageList1.Images[num + 1];
                    }
                    else
                    {
                        单通道选择[i].Image = imageList1.Images[(int)array[176 + i] - 1];
                    }
                }
                lTrackBar1.重绘();

                for (int j = 0; j < (int)array[32]; j++)
                {
                    string suffix = (ListStep.Items.Count + 1).ToString();
                    ListViewItem listViewItem = ListStep.Items.Add(suffix);
                    // The hold time is stored in units of 100 ms, so a stored value of 4 is shown
                    // as "停留400ms". Every row gets the same file-wide hold value.
                    listViewItem.SubItems.Add("停留" + (array[37] * 100).ToString() + "ms");
                }
                if (每步渐变.Checked)
                {
                    // The preview buffer is sized as (fade + hold) × step count × 16. For example,
                    // fade 2, hold 4 and 10 steps give 960 bytes.
                    渐变演示 = new byte[(素材文件[36] + 素材文件[37]) * ListStep.Items.Count * 16];
                }
                停留时间.Text = array[37].ToString();
                加载已选灯具();
            }
        }

        /// <summary>
        /// 根据选中素材类型切换界面: 动作模式下显示速度区, 动作 / 滑步模式下显示中心偏移区,
        /// 没有步数时禁用 DMX 控件。
        /// </summary>
        private void 切换()
        {
            // The combo handler is detached so that setting the index from the file header does
            // not fire the motion-change logic.
            comboBox3.SelectedIndexChanged -= new EventHandler(comboBox3_SelectedIndexChanged);
            comboBox2.Text = "";
            if (选中素材列表 == 3)
            {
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
            // With no steps there is nothing to edit, so the DMX panel is disabled.
            if (ListStep.Items.Count == 0)
            {
                var value = new byte[16];
                ByteCopy(lTrackBar1.DMX, 0, value, 0, 16);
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
        private void 拉框加载宏素材(string temp)
        {
            OpenFileDialog value = new OpenFileDialog();
            value.FileName = 根目录 + "\\宏素材\\" + temp + ".SOB";
            var array = new byte[1];
            string fileName = value.FileName;
            if (File.Exists(fileName))
            {
                using (FileStream stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    array = new byte[stream.Length];
                    int count = stream.Read(array, 0, (int)stream.Length);
                    stream.Close();
                    // Only the step count, header bytes 34..39 and the icon/channel bytes 176..207
                    // are taken from the macro file into the current material. The rest of the
                    // current header is kept.
                    int num = 素材文件[32] = array[32];
                    ByteCopy(素材文件, 34, array, 34, 6);
                    ByteCopy(素材文件, 176, array, 176, 32);

                    ListStep.Items.Clear();
                    占用通道.Text = array[34].ToString();
                    总步数.Text = array[32].ToString();
                    渐变时间.Text = array[36].ToString();
                    if (array[36] < 1)
                    {
                        每步渐变.Checked = false;
                    }
                    else
                    {
                        每步渐变.Checked = true;
                    }
                    if (array[35] > 0)
                    {
                        跳步.Checked = true;
                    }
                    else
                    {
                        跳步.Checked = false;
                    }
                    ByteCopy(lTrackBar1.通道图, 0, array, 176, 16);
                    // Macro steps are 16 bytes each. They are copied into the step buffer and then
                    // back into the material at offset 1024, so both stay in step.
                    ByteCopy(临时步数, 0, array, 1024, array[32] * 16);

                    for (int i = 0; i < 16; i++)
                    {
                        if ((int)array[176 + i] - 1 < 0)
                        {
                            单通道选择[i].Image = null;
                        }
                        else
                        {
                            // Unlike the general loader, codes above 71 are not clamped here, so
                            // the code must stay within the image list.
                            单通道选择[i].Image = imageList1.Images[(int)array[176 + i] - 1];
                        }
                    }
                    lTrackBar1.重绘();

                    for (int j = 0; j < (int)array[32]; j++)
                    {
                        string suffix = (ListStep.Items.Count + 1).ToString();
                        ListViewItem listViewItem = ListStep.Items.Add(suffix);
                        listViewItem.SubItems.Add("停留" + (array[37] * 100).ToString() + "ms");
                    }
                    ByteCopy(素材文件, 1024, 临时步数, 0, num * 16);
                    停留时间.Text = array[37].ToString();
                    播放.Enabled = false;
                    button12.Enabled = true;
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
            // The DMX output is rebuilt from zero on each call, so channels of fixtures that are
            // not matched stay at 0.
            DMX512 = new byte[fsize];
            var value = new byte[16];
            int num = 0;
            ByteCopy(value, 0, 素材文件, 176, 16);
            if (已选灯具列表.SelectedItems.Count > 0 && ListStep.SelectedItems.Count > 0)
            {
                // Byte 33 is the fixture count. Each fixture's 2-byte start address is read from
                // offset 48 + 2×index and matched against configuration records of 64 bytes
                // starting at offset 64.
                for (int num2 = 0; num2 < (int)素材文件[33]; num2++)
                {
                    int num3 = 0;
                    num3 = ByteCopy(num3, 素材文件, 48 + num2 * 2, 2);
                    for (int num4 = 0; num4 < (int)配置[3]; num4++)
                    {
                        int num5 = 0;
                        num5 = ByteCopy(num5, 配置, 64 + 64 * num4 + 16, 2);
                        if (num3 == num5)
                        {
                            for (int m = 0; m < 4; m++)
                            {
                                // The first zero entry in the temporary channel array ends the
                                // list, so at most four leading entries are applied.
                                if (临时通道数组[m] != 0)
                                {
                                    // Record byte 18 is the fixture's channel count, and bytes
                                    // 20.. hold each channel's type code. A slot is written when
                                    // its type matches the requested type.
                                    for (int n = 0; n < (int)配置[64 + 64 * num4 + 18]; n++)
                                    {
                                        if ((int)临时通道数组[m] == (int)配置[64 + 64 * num4 + 20 + n])
                                        {
                                            DMX512[num3 + n] = 临时通道数组值[m];
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                            for (int k = 0; k < 16; k++)
                            {
                                if (value[k] != 0)
                                {
                                    for (int n = 0; n < (int)配置[64 + 64 * num4 + 18]; n++)
                                    {
                                        if ((int)value[k] == (int)配置[64 + 64 * num4 + 20 + n])
                                        {
                                            int selected = ListStep.SelectedItems[0].Index;
                                            if (选中素材列表 == 1 || 选中素材列表 == 3)
                                            {
                                                // For movement and chase files the value comes from
                                                // the selected step's 1024-byte block plus a 16-byte
                                                // slot per fixture. For example, step 2 and fixture
                                                // 3 give 2×1024 + 3×16 = 2096.
                                                num = selected * 1024 + num2 * 16;
                                            }
                                            else
                                            {
                                                num = selected * 16;
                                            }
                                            DMX512[num3 + n] = 素材文件[1024 + k + num];
                                            if (每步渐变.Checked)
                                            {
                                                if (选中素材列表 == 4 || 选中素材列表 == 2)
                                                {
                                                    // With per-step fade enabled, the fade buffer
                                                    // indexed by the play counter replaces the raw step
                                                    // value, using the same per-step and per-fixture
                                                    // strides.
                                                    DMX512[num3 + n] = 渐变演示[k + 播放计数 * 16];
                                                }
                                                else
                                                {
                                                    DMX512[num3 + n] = 渐变演示[k + 播放计数 * 1024 + num2 * 16];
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
                // Parsing text that is not numeric throws. The text handler below clamps the range
                // to 0..255 first.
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
            // All four list handlers are detached while their selections are cleared, so that
            // clearing does not load material.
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
            切换();
            素材保存提示();
            素材修改保存 = false;
            if (素材区.SelectedTab.Text == "宏素材")
            {
                // Each tab stamps its 4-byte type signature at offset 0 of the material. The
                // movement and effect tabs both write "SORE".
                const string text = "SORB";
                var bytes = System.Text.Encoding.Default.GetBytes(text);
                ByteCopy(素材文件, 0, bytes, 0, 4);
                通道选择.Items.Clear();
                模拟区.BackgroundImage = null;
                红绿蓝区.Visible = true;
                comboBox2.Visible = false;
                comboBox3.Visible = false;
                预埋框.Visible = false;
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
                ListStep.BackColor = 已选灯具列表.BackColor = Color.FromKnownColor(KnownColor.Window);
                导入动作.Visible = false;
                节奏跑马.Visible = false;
            }
            if (素材区.SelectedTab.Text == "效果素材")
            {
                comboBox2.Visible = true;
                comboBox3.Visible = false;
                const string text2 = "SORE";
                var bytes2 = System.Text.Encoding.Default.GetBytes(text2);
                ByteCopy(素材文件, 0, bytes2, 0, 4);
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
                const string text3 = "SORS";
                var bytes3 = System.Text.Encoding.Default.GetBytes(text3);
                ByteCopy(素材文件, 0, bytes3, 0, 4);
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
                const string text4 = "SORE";
                var bytes4 = System.Text.Encoding.Default.GetBytes(text4);
                ByteCopy(素材文件, 0, bytes4, 0, 4);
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
                // Insertion goes after the selected step: the data from the selected index onward
                // is shifted up by one step. The list only appends a row at the end, because rows
                // are labeled by position.
                int index = ListStep.SelectedItems[0].Index;
                var value = new byte[1];
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    int num = ListStep.Items.Count;
                    value = new byte[1024 * (num - index)];
                    ByteCopy(value, 0, 素材文件, index * 1024 + 1024, value.Length);
                    ByteCopy(素材文件, (index + 1) * 1024 + 1024, value, 0, value.Length);
                }
                // The step buffer is treated as 300 steps of 16 bytes. The tail is shifted up by
                // one slot and the last slot is dropped, so an index of 300 or more throws.
                value = new byte[16 * (300 - index)];
                ByteCopy(value, 0, 临时步数, index * 16, 16 * (300 - index));
                ByteCopy(临时步数, (index + 1) * 16, value, 0, 16 * (299 - index));
                string suffix = (ListStep.Items.Count + 1).ToString();
                ListViewItem listViewItem = ListStep.Items.Add(suffix);
                listViewItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                // The step count is a single header byte, so it wraps past 255.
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
                int num = ListStep.SelectedItems.Count;
                // Each pass removes the first selected step. The following data is shifted down
                // one step and the last list row is dropped, because rows are labeled by position.
                for (int i = 0; i < num; i++)
                {
                    int index = ListStep.SelectedItems[0].Index;
                    var value = new byte[ListStep.Items.Count * 16];
                    if (选中素材列表 == 1 || 选中素材列表 == 3)
                    {
                        int num2 = ListStep.Items.Count;
                        value = new byte[1024 * (num2 - index)];
                        ByteCopy(value, 0, 素材文件, (index + 1) * 1024 + 1024, value.Length);
                        ByteCopy(素材文件, index * 1024 + 1024, value, 0, value.Length);
                    }
                    value = new byte[value.Length - (index + 1) * 16];
                    ByteCopy(value, 0, 临时步数, (index + 1) * 16, value.Length);
                    ByteCopy(临时步数, index * 16, value, 0, value.Length);
                    ListStep.Items.Remove(ListStep.Items[ListStep.Items.Count - 1]);
                    // When the last step was deleted, the selection moves to the new last step so
                    // that editing keeps a target.
                    if (index == ListStep.Items.Count && ListStep.Items.Count != 0)
                    {
                        ListStep.Items[ListStep.Items.Count - 1].Selected = true;
                    }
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
            if (已选灯具列表.SelectedItems.Count == 1)
            {
                int index = ListStep.SelectedItems[0].Index;
                // With one fixture, the selected step's 16 slider values are written into the step
                // buffer.
                ByteCopy(临时步数, index * 16, lTrackBar1.DMX, 0, 16);
                for (int i = 0; i < 16; i++)
                {
                    // A channel marked 点红 is applied to every step, not only the selected one.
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
                    for (int k = 0; k < ListStep.Items.Count; k++)
                    {
                        if (ListStep.Items[k].Selected)
                        {
                            // With several steps selected, only the slider channel currently in
                            // focus (derx) is copied to each selected step.
                            临时步数[k * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                        }
                    }
                }
                保存步数();
            }
            else if (已选灯具列表.SelectedItems.Count > 1)
            {
                if (选中素材列表 == 2 || 选中素材列表 == 4)
                {
                    int index2 = ListStep.SelectedItems[0].Index;
                    ByteCopy(临时步数, index2 * 16, lTrackBar1.DMX, 0, 16);
                    for (int l = 0; l < 16; l++)
                    {
                        if (lTrackBar1.点红[l] > 0)
                        {
                            for (int m = 0; m < (int)素材文件[32]; m++)
                            {
                                临时步数[m * 16 + l] = lTrackBar1.DMX[l];
                            }
                        }
                    }
                    if (ListStep.SelectedItems.Count > 1)
                    {
                        // This assumes the selected steps are contiguous, starting at the first
                        // selected index.
                        for (int i2 = index2; i2 < index2 + ListStep.SelectedItems.Count; i2++)
                        {
                            临时步数[i2 * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                        }
                    }
                    保存步数();
                }
                else
                {
                    // For several fixtures in movement or chase files, each fixture's 16-byte
                    // slice of every 1024-byte step is edited in place.
                    int index3 = ListStep.SelectedItems[0].Index;
                    保存步数();
                    int num3 = (int)素材文件[32];
                    var array = new byte[num3 * 16];
                    foreach (ListViewItem item in 已选灯具列表.SelectedItems)
                    {
                        if (item == 已选灯具列表.SelectedItems[0])
                        {
                            string text = item.Text;
                            text = text.Replace(" ", "");
                            string text2 = text.Substring(0, 1);
                            // A fixture label has the form "<universe letter><address>-...".
                            // Universes B, C and D add 512, 1024 and 1536, so "B10-..." gives
                            // address 522.
                            text = text.Substring(0, text.IndexOf('-'));
                            text = System.Text.RegularExpressions.Regex.Replace(text, "[^\\d]*", "");
                            int num4 = int.Parse(text);
                            if (text2 == "B")
                                num4 += 512;
                            if (text2 == "C")
                                num4 += 1024;
                            if (text2 == "D")
                                num4 += 1536;
                            var array2 = new byte[128];
                            ByteCopy(array2, 0, 素材文件, 48, 128);
                            int num5 = 0;
                            for (int num6 = 0; num6 < (int)素材文件[33]; num6++)
                            {
                                int num7 = 0;
                                num7 = ByteCopy(num7, array2, num6 * 2, 2);
                                // The stored start address is zero-based, so 1 is added before
                                // comparing it with the label address. If no fixture matches, the
                                // slot index ends equal to the fixture count.
                                if (num4 == num7 + 1)
                                {
                                    break;
                                }
                                num5++;
                            }
                            for (int num8 = 0; num8 < num3; num8++)
                            {
                                ByteCopy(临时步数, num8 * 16, 素材文件, 1024 + num5 * 16 + num8 * 1024, 16);
                            }
                            临时步数[ListStep.SelectedItems[0].Index * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                            for (int num9 = 0; num9 < 16; num9++)
                            {
                                if (lTrackBar1.点红[num9] > 0)
                                {
                                    for (int num10 = 0; num10 < (int)素材文件[32]; num10++)
                                    {
                                        临时步数[num10 * 16 + num9] = lTrackBar1.DMX[num9];
                                    }
                                }
                                if (ListStep.SelectedItems.Count > 1)
                                {
                                    for (int num11 = index3; num11 < index3 + ListStep.SelectedItems.Count; num11++)
                                    {
                                        临时步数[num11 * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                                    }
                                }
                            }
                            for (int num12 = 0; num12 < num3; num12++)
                            {
                                ByteCopy(素材文件, 1024 + num5 * 16 + num12 * 1024, 临时步数, num12 * 16, 16);
                            }
                        }
                        else
                        {
                            string text3 = item.Text;
                            text3 = text3.Replace(" ", "");
                            string text4 = text3.Substring(0, 1);
                            text3 = text3.Substring(0, text3.IndexOf('-'));
                            text3 = System.Text.RegularExpressions.Regex.Replace(text3, "[^\\d]*", "");
                            int num13 = int.Parse(text3);
                            if (text4 == "B")
                                num13 += 512;
                            if (text4 == "C")
                                num13 += 1024;
                            if (text4 == "D")
                                num13 += 1536;
                            var array3 = new byte[128];
                            ByteCopy(array3, 0, 素材文件, 48, 128);
                            int num14 = 0;
                            for (int num15 = 0; num15 < (int)素材文件[33]; num15++)
                            {
                                int num16 = 0;
                                num16 = ByteCopy(num16, array3, num15 * 2, 2);
                                if (num13 == num16 + 1)
                                {
                                    break;
                                }
                                num14++;
                            }
                            for (int num17 = 0; num17 < num3; num17++)
                            {
                                ByteCopy(array, num17 * 16, 素材文件, 1024 + num14 * 16 + num17 * 1024, 16);
                            }
                            array[ListStep.SelectedItems[0].Index * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                            for (int num18 = 0; num18 < 16; num18++)
                            {
                                if (lTrackBar1.点红[num18] > 0)
                                {
                                    for (int num19 = 0; num19 < (int)素材文件[32]; num19++)
                                    {
                                        array[num19 * 16 + num18] = lTrackBar1.DMX[num18];
                                    }
                                }
                                if (ListStep.SelectedItems.Count > 1)
                                {
                                    for (int num20 = index3; num20 < index3 + ListStep.SelectedItems.Count; num20++)
                                    {
                                        array[num20 * 16 + lTrackBar1.derx] = lTrackBar1.DMX[lTrackBar1.derx];
                                    }
                                }
                            }
                            for (int num21 = 0; num21 < num3; num21++)
                            {
                                ByteCopy(素材文件, 1024 + num14 * 16 + num21 * 1024, array, num21 * 16, 16);
                            }
                        }
                    }
                }
            }
        }

        // lTrackBar1 键盘按键释放后保存步数并刷新 512 通道演示。
        private void lTrackBar1_KeyUp(object sender, KeyEventArgs e)
        {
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
                if (素材区.SelectedIndex == 0 || 素材区.SelectedIndex == 2)
                {
                    int index = ListStep.SelectedItems[0].Index;
                    复制步数 = ListStep.SelectedItems.Count;
                    // Tab indexes 0 and 2 copy whole 1024-byte steps. The other tabs copy 16 bytes
                    // per step from the step buffer.
                    ByteCopy(临时复制, 0, 素材文件, 1024 + index * 1024, 复制步数 * 1024);
                    toolStripButton10.Enabled = true;
                }
                else
                {
                    int index2 = ListStep.SelectedItems[0].Index;
                    复制步数 = ListStep.SelectedItems.Count;
                    ByteCopy(临时复制, 0, 临时步数, index2 * 16, 复制步数 * 16);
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
                if (素材区.SelectedIndex == 0 || 素材区.SelectedIndex == 2)
                {
                    index = ListStep.SelectedItems[0].Index;
                    toolStripButton10.Enabled = false;
                    if (复制步数 == 1)
                    {
                        // A single copied step overwrites the selected step. The first selected
                        // fixture's slice is then reloaded into the step buffer so that the
                        // sliders match.
                        ByteCopy(素材文件, 1024 + index * 1024, 临时复制, 0, 1024);
                        int index2 = 已选灯具列表.SelectedItems[0].Index;
                        if (选中素材列表 == 1 || 选中素材列表 == 3)
                        {
                            for (int j = 0; j < (int)素材文件[32]; j++)
                            {
                                ByteCopy(临时步数, j * 16, 素材文件, 1024 + index2 * 16 + j * 1024, 16);
                            }
                        }
                        else
                        {
                            for (int k = 0; k < (int)素材文件[32]; k++)
                            {
                                ByteCopy(临时步数, k * 16, 素材文件, 1024 + k * 16, 16);
                            }
                        }
                        ListStep.SelectedItems.Clear();
                        ListStep.Items[index].Selected = true;
                    }
                    else
                    {
                        var value = new byte[((int)素材文件[32] - index) * 1024];
                        // Several copied steps shift the data after the selected step up by the
                        // copied count and are placed from the following step onward.
                        Array.Resize(ref 临时步数, 临时步数.Length + 复制步数 * 1024);
                        ByteCopy(value, 0, 素材文件, 1024 + index * 1024, value.Length);
                        ByteCopy(素材文件, 1024 + (index + 复制步数) * 1024, value, 0, value.Length);
                        ByteCopy(素材文件, 1024 + (index + 1) * 1024, 临时复制, 0, 复制步数 * 1024);
                        for (int l = 0; l < 复制步数; l++)
                        {
                            ListViewItem listViewItem = ListStep.Items.Add((ListStep.Items.Count + 1).ToString());
                            listViewItem.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
                            素材文件[32] = (byte)(素材文件[32] + 1);
                            总步数.Text = 素材文件[32].ToString();
                        }
                        int index3 = 已选灯具列表.SelectedItems[0].Index;
                        for (int m = 0; m < (int)素材文件[32]; m++)
                        {
                            ByteCopy(临时步数, m * 16, 素材文件, 1024 + index3 * 16 + m * 1024, 16);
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
                        for (int n = 0; n < 复制步数; n++)
                        {
                            index = ListStep.SelectedItems[0].Index;
                            var value2 = new byte[16 * (300 - index)];
                            ByteCopy(value2, 0, 临时步数, index * 16, 16 * (300 - index));
                            ByteCopy(临时步数, (index + 1) * 16, value2, 0, 16 * (299 - index));
                            ByteCopy(临时步数, index * 16, 临时复制, n * 16, 16);
                            string suffix = (ListStep.Items.Count + 1).ToString();
                            ListViewItem listViewItem2 = ListStep.Items.Add(suffix);
                            // Pasted steps here display a fixed "停留1s" instead of the file's hold
                            // value.
                            listViewItem2.SubItems.Add("停留1s");
                            ListStep.SelectedItems.Clear();
                            ListStep.Items[index + 1].Selected = true;
                            素材文件[32] = (byte)(素材文件[32] + 1);
                        }
                    }
                    总步数.Text = 素材文件[32].ToString();
                    ByteCopy(lTrackBar1.DMX, 0, 临时步数, index * 16, 16);
                    lTrackBar1.重绘();
                }
            }
        }

        // 跳步复选框 — 写入素材头字节 35。
        private void 跳步_CheckedChanged(object sender, EventArgs e)
        {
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
            if (渐变时间.Text == "")
            {
                渐变时间.Text = "0";
            }
            // Text that is not numeric throws here. Values are clamped to 255 because byte 36
            // holds a single byte.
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
            var bytes = new byte[262144];
            const string text = "SORB";
            byte[] bytes2 = System.Text.Encoding.Default.GetBytes(text);
            ByteCopy(bytes, 0, bytes2, 0, 4);
            string text2 = (宏素材.Items.Count + 1).ToString();
            // The name is cut to 26 bytes in the default encoding and stored from offset 5.
            const int maxFileLen = 26;
            string text3 = "宏素材" + text2 + ".SOB";
            string text4 = text3.Substring(0, text3.Length - 4);
            byte[] bytes3 = System.Text.Encoding.Default.GetBytes(text4);
            int num = bytes3.Length;
            if (num > maxFileLen)
            {
                num = maxFileLen;
            }
            ByteCopy(bytes, 5, bytes3, 0, num);
            ListViewItem listViewItem = 宏素材.Items.Add(text2);
            listViewItem.SubItems.Add(text4);
            listViewItem.SubItems.Add("1");
            comboBox2.Items.Add(text4);
            bytes[37] = 4; // 默认停留 4 * 100ms
            // Byte 4 takes the new item count plus one.
            bytes[4] = (byte)(宏素材.Items.Count + 1);
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = 根目录 + "\\宏素材\\" + text3;
            // FileMode.Create overwrites an existing file with the same name.
            FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
            fileStream.Write(bytes, 0, bytes.Length);
            fileStream.Close();
            宏素材.SelectedItems.Clear();
            素材修改保存 = false;
            加载素材列表(Path.GetDirectoryName(文件路径) + "\\素材\\");
            导入索引();
            for (int i = 0; i < 宏素材.Items.Count; i++)
            {
                // The new item is found again by name after the list reload, because reloading
                // rebuilds the items.
                if (宏素材.Items[i].SubItems[1].Text == text3.Substring(0, text3.Length - 4))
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
