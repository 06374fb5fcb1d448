/*
 * Manages the material files in the 素材 folder beside 文件路径, the fixture slots held in the 配置
 * buffer, and the open material held in the 素材文件 buffer. New action and effect materials are
 * written as 262144-byte files carrying a four-byte tag, a name and a type byte, then the list is
 * reloaded and the new row is selected. Deleting a material removes its rows from both paired list
 * views, its blocks on the two layer panels, and its file. Other handlers keep the 16-byte channel
 * map at 0xB0, step count byte 32, the step records in 临时步数 and the fixture address block at 48 in
 * step with the controls. A length helper reads header bytes from a material file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Data;

using System.Management;
using System.Linq;
using System.Text.RegularExpressions;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Deletes every selected sliding-chase material. Each pass takes SelectedItems[0], because
        /// removing that row drops it from the selection. After count passes the whole selection
        /// has been used up.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            if (滑步跑马素材2.SelectedItems.Count > 0)
            {
                素材修改保存 = false;
                int count = 滑步跑马素材2.SelectedItems.Count;
                for (int n = 0; n < count; n++)
                {
                    string clipFile;
                    // The name in column 1 links the list row, the companion row in 滑步跑马素材1, the
                    // layer blocks whose Text matches, and the file name.
                    string sname = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
                    clipFile = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 滑步跑马素材2.SelectedItems[0].SubItems[1].Text + ".SOS";
                    // Rows in the companion list that carry the same name are removed, so the two
                    // lists stay paired.
                    foreach (ListViewItem it in 滑步跑马素材1.Items)
                    {
                        if (it.SubItems[1].Text == 滑步跑马素材2.SelectedItems[0].SubItems[1].Text)
                        {
                            滑步跑马素材1.Items.Remove(it);
                        }
                    }
                    滑步跑马素材2.Items.Remove(滑步跑马素材2.SelectedItems[0]);
                    
                    // Matching blocks are first collected from both panels and only then removed,
                    // so neither Controls collection is changed while it is being enumerated.
                    List<Control> blocks = new List<Control>();
                    foreach (Control control in 动作层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in 效果层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in blocks)
                    {
                        // Each block is removed from both panels, so it makes no difference which
                        // panel held it.
                        动作层背景.Controls.Remove(control);
                        效果层背景.Controls.Remove(control);
                    }

                    // Column 0 is renumbered from 1 in both lists, so the numbers stay consecutive
                    // after a row leaves. For example, deleting row 2 of 4 turns 1,3,4 into 1,2,3.
                    for (int i = 0; i < 滑步跑马素材1.Items.Count; i++)
                    {
                        滑步跑马素材1.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    for (int i = 0; i < 滑步跑马素材2.Items.Count; i++)
                    {
                        滑步跑马素材2.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    // The file is deleted only if it exists. A row with no file still leaves the
                    // lists.
                    if (File.Exists(clipFile)) File.Delete(clipFile);
                }
            }
        }

        /// <summary>
        /// Creates a new action material file and its list rows. The buffer is zero-filled, and
        /// only the tag, count, name and type bytes are set before it is written whole.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            素材保存提示();
            Byte[] data = new Byte[262144];
            string tag = "SORM";
            byte[] tagBytes = System.Text.Encoding.Default.GetBytes(tag);
            ByteCopy(data, 0, tagBytes, 0, 4);
            // The number is one more than the current row count. For example, 3 rows give "4" and
            // the file name "动作素材4.SOM".
            string number = (动作层素材2.Items.Count + 1).ToString();
             
            string clipName = "动作素材" + number + ".SOM";
             
            // Strips the four-character ".SOM" extension to get the name that is shown in the
            // rows.
            string name = clipName.Substring(0, clipName.Length - 4);
            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
            int nameLength = nameBytes.Length;
            // The name bytes start at offset 5 and are capped at 26, so they never go past offset
            // 30. How many bytes a name needs depends on Encoding.Default.
            if (nameLength > 26) nameLength = 26;
            ByteCopy(data, 5, nameBytes, 0, nameLength);

            // The dialog is never shown. It only holds the target path.
            SaveFileDialog savefiledialog1 = new SaveFileDialog();
            savefiledialog1.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + clipName;
            // Nothing is added or written unless label27 holds more than three characters.
            if (label27.Text.Length > 3)
            {
                ListViewItem item = 动作层素材2.Items.Add(number);
                item.SubItems.Add(name);
                item.SubItems.Add("1");
                item = 动作层素材1.Items.Add(number);
                item.SubItems.Add(name);
                item.SubItems.Add("1");
                素材总表.Items.Add(clipName);

                // Byte 37 is set to 0x02 for action materials here. The effect version sets 0x04.
                data[37] = 0x02; 
                // Byte 4 stores the count of 素材总表 after the new entry is added, cast to a byte.
                data[4] = (byte)素材总表.Items.Count;
                // FileMode.Create replaces any existing file with the same name.
                FileStream fs = new FileStream(savefiledialog1.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                fs.Write(data, 0, data.Length);
                fs.Close();

                                 
                动作层素材2.SelectedItems.Clear();
                素材修改保存 = false;
                // Reloading rebuilds the rows, so the new material is found again by name and then
                // selected and scrolled into view.
                加载素材列表(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\");
                导入索引();
                for (int i = 0; i < 动作层素材2.Items.Count; i++)
                {
                    if (动作层素材2.Items[i].SubItems[1].Text == clipName.Substring(0, clipName.Length - 4))
                    {
                        动作层素材2.Items[i].Selected = true;
                        动作层素材2.Items[i].EnsureVisible();
                        break;
                    }
                }
                动作层素材2.Focus();
            }
        }

        /// <summary>
        /// Same steps as button4_Click, but for effect materials. The tag is "SORE", the extension
        /// is ".SOE", the effect lists are used, and byte 37 is 0x04.
        /// </summary>
        private void button7_Click(object sender, EventArgs e)
        {
            素材保存提示();
            Byte[] data = new Byte[262144];
            string tag = "SORE";
            byte[] tagBytes = System.Text.Encoding.Default.GetBytes(tag);
            ByteCopy(data, 0, tagBytes, 0, 4);
            string number = (效果层素材2.Items.Count + 1).ToString();
            string clipName = "效果素材" + number + ".SOE";
            string name = clipName.Substring(0, clipName.Length - 4);
            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
            int nameLength = nameBytes.Length;
            if (nameLength > 26) nameLength = 26;
            ByteCopy(data, 5, nameBytes, 0, nameLength);

            SaveFileDialog savefiledialog1 = new SaveFileDialog();
            savefiledialog1.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + clipName;
            if (label27.Text.Length > 3)
            {
                ListViewItem item = 效果层素材2.Items.Add(number);
                item.SubItems.Add(name);
                item.SubItems.Add("1");
                item = 效果层素材1.Items.Add(number);
                item.SubItems.Add(name);
                item.SubItems.Add("1");
                素材总表.Items.Add(clipName);

                data[37] = 0x04;
                data[4] = (byte)素材总表.Items.Count;
                FileStream fs = new FileStream(savefiledialog1.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                fs.Write(data, 0, data.Length);
                fs.Close();


                效果层素材2.SelectedItems.Clear();
                加载素材列表(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\");
                导入索引();
                // Here the modified flag is cleared after the list reload, while the action
                // version clears it before.
                素材修改保存 = false;
                for (int i = 0; i < 效果层素材2.Items.Count; i++)
                {
                    if (效果层素材2.Items[i].SubItems[1].Text == clipName.Substring(0, clipName.Length - 4))
                    {
                        效果层素材2.Items[i].Selected = true;
                        效果层素材2.Items[i].EnsureVisible();
                        break;
                    }
                }
                效果层素材2.Focus();
            }
        }
        
        /// <summary>
        /// Appends a step that starts as a copy of the last step. Each step has a 16-byte record in
        /// 临时步数.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            int count = ListStep.Items.Count;
            Byte[] record = new Byte[16];
            if (count != 0)
            {
                //临时步数复制
                ByteCopy(record, 0, 临时步数, (count - 1) * 16, 16);
                ByteCopy(临时步数, (count) * 16, record, 0, 16);
                //素材文件复制
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    Byte[] block = new Byte[1024];
                    // For lists 1 and 3, each step also has a 1024-byte block (64 × 16) in 素材文件,
                    // starting at 0x400. With count 2, the block at 0x800 is copied to 0xC00.
                    ByteCopy(素材文件, 0x400 +(count) * 64 * 16, 素材文件, 0x400 + (count - 1) * 64 * 16, 1024);
                }
            }

            string number = (ListStep.Items.Count + 1).ToString();
            ListViewItem item = ListStep.Items.Add(number);
            // The dwell shown is byte 37 × 100 ms. For example, 5 shows "停留500ms".
            item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
            // Byte 32 holds the step count. As a byte it wraps after 255.
            素材文件[32] = (Byte)(素材文件[32] + 1);
            总步数.Text= 素材文件[32].ToString();
            ListStep.SelectedItems.Clear();
            // The new row sits at index count, which is the old count.
            ListStep.Items[count].Selected = true; 
        }

        /// <summary>
        /// Deletes each selected effect material, using the same steps as button8_Click but with
        /// the ".SOE" extension and the effect lists.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if (效果层素材2.SelectedItems.Count > 0)
            {
                素材修改保存 = false;
                int count = 效果层素材2.SelectedItems.Count;
                for (int n = 0; n < count; n++)
                {
                    string clipFile;
                    string sname = 效果层素材2.SelectedItems[0].SubItems[1].Text;
                    clipFile = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 效果层素材2.SelectedItems[0].SubItems[1].Text + ".SOE";
                    {
                        foreach (ListViewItem it in 效果层素材1.Items)
                        {
                            if (it.SubItems[1].Text == 效果层素材2.SelectedItems[0].SubItems[1].Text)
                            {
                                效果层素材1.Items.Remove(it);
                            }
                        }
                        效果层素材2.Items.Remove(效果层素材2.SelectedItems[0]);
                    }

                    List<Control> blocks = new List<Control>();
                    foreach (Control control in 动作层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in 效果层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in blocks)
                    {
                        动作层背景.Controls.Remove(control);
                        效果层背景.Controls.Remove(control);
                    }
                    for (int i = 0; i < 效果层素材1.Items.Count; i++)
                    {
                        效果层素材1.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    for (int i = 0; i < 效果层素材2.Items.Count; i++)
                    {
                        效果层素材2.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    if (File.Exists(clipFile)) File.Delete(clipFile);
                }
            }
        }

        /// <summary>
        /// Deletes each selected action material, using the same steps as button8_Click but with
        /// the ".SOM" extension and the action lists.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (动作层素材2.SelectedItems.Count > 0)
            {
                素材修改保存 = false;
                int count = 动作层素材2.SelectedItems.Count;
                for (int n = 0; n < count; n++)
                {
                    string clipFile;
                    string sname = 动作层素材2.SelectedItems[0].SubItems[1].Text;
                    clipFile = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + 动作层素材2.SelectedItems[0].SubItems[1].Text + ".SOM";
                    {
                        foreach (ListViewItem it in 动作层素材1.Items)
                        {
                            if (it.SubItems[1].Text == 动作层素材2.SelectedItems[0].SubItems[1].Text)
                            {
                                动作层素材1.Items.Remove(it);
                            }
                        }
                        动作层素材2.Items.Remove(动作层素材2.SelectedItems[0]);
                    }
                    List<Control> blocks = new List<Control>();
                    foreach (Control control in 动作层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in 效果层背景.Controls)
                    {
                        if (control.Text == sname) blocks.Add(control);
                    }
                    foreach (Control control in blocks)
                    {
                        动作层背景.Controls.Remove(control);
                        效果层背景.Controls.Remove(control);
                    }
                    for (int i = 0; i < 动作层素材2.Items.Count; i++)
                    {
                        动作层素材2.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    for (int i = 0; i < 动作层素材1.Items.Count; i++)
                    {
                        动作层素材1.Items[i].SubItems[0].Text = (i + 1).ToString();
                    }
                    if (File.Exists(clipFile)) File.Delete(clipFile);
                }
            }
        }

        /// <summary>
        /// Removes one fixture slot by moving every later slot down by one and then dropping the
        /// last label. The slot number is all the digits of the Tag. For example, "light12" gives
        /// 12.
        /// </summary>
        private void 灯具删除(Control fixture)
        {
            int slot = Convert.ToInt32(Regex.Replace(fixture.Tag.ToString(), "[^\\d]*", ""));
            // 配置[3] holds the fixture count. The shifting loop works on at most 126 slots.
            int count = 配置[0x3];
            if (count > 126) count = 126;
            for (int k = slot; k < count - 1; k++)
            {
                // The label at k takes over the look, text and name of the label at k+1, and its
                // 灯具组 row moves with it.
                light[k].AutoSize = light[k + 1].AutoSize;
                light[k].Font = light[k + 1].Font;
                light[k].ForeColor = light[k + 1].ForeColor;
                light[k].Text = light[k + 1].Text;
                light[k].Name = light[k + 1].Name;
                灯具组[k, 0] = 灯具组[k + 1, 0];
                灯具组[k, 1] = 灯具组[k + 1, 1];
                灯具组[k, 2] = 灯具组[k + 1, 2];

                Byte[] record = new Byte[64];
                // Fixture records are 64 bytes and begin at offset 64, so slot k sits at (k+1)*64.
                // For slot 2, the record at 192 is overwritten by the one at 256.
                ByteCopy(record, 0, 配置, (k + 2) * 64, 64);
                ByteCopy(配置, (k + 1) * 64, record, 0, 64);
                // The membership table at 0x2601 has 20 groups of 128 bytes, one byte per slot.
                // Each group's bytes shift left along with the records.
                for (int group = 0; group < 20; group++)
                {
                    配置[0x2601 + k + group * 128] = 配置[0x2601 + k + group * 128 + 1];
                }
                
            }
            
            // The count is lowered only after the shift, so the label removed from 配置移动区 and the
            // 灯具组 row cleared are those of the old last slot.
            slot = 配置[0x3] - 1;
            配置[0x3] = (Byte)slot;
            灯具组[slot, 0] = 0;
            配置移动区.Controls.Remove(light[slot]);

            // Re-checks the labels from the membership bytes of the group selected in LightGroup.
            // A selected item must exist there.
            for (int k = 0; k < count; k++)
            {
                if (配置[0x2601 + k + LightGroup.SelectedItems[0].Index * 128] == 1)
                {
                    light[k].Checked = true;
                }
                else
                {
                    light[k].Checked = false;
                }
            }
        }

        private void 删除_Click(object sender, EventArgs e)
        {
            // With several fixtures selected, each one is removed through 灯具删除, from the highest
            // slot down, since each removal shifts the later slots. Otherwise the single target
            // comes from the context menu's Tag.
            if (灯具选中表.Count > 1)
            {
                // Slots are ordered by the digits of each Tag, highest first.
                foreach (Control fixture in 灯具选中表.OrderByDescending(c => Convert.ToInt32(Regex.Replace(c.Tag.ToString(), "[^\\d]*", ""))))
                {
                    // Each fixture is deselected through 素材取消选中 before it is removed.
                    素材取消选中(fixture);
                    灯具删除(fixture);
                }
                灯具选中表.Clear();
                // The refresh, position update and redraw run once, after all selected fixtures
                // are gone.
                light1_CheckedChanged(sender, e);
                更新灯具位置();
                重绘();
            }
            else
            {
                // The single-fixture path repeats the shift-and-drop steps of 灯具删除, using the slot
                // taken from contextMenuStrip1.Tag.
                int slot = Convert.ToInt32(Regex.Replace(contextMenuStrip1.Tag.ToString(), "[^\\d]*", ""));
                int count = 配置[3];
                if (count > 126) count = 126;

                for (int k = slot; k < count - 1; k++)
                {
                    light[k].AutoSize = light[k + 1].AutoSize;
                    light[k].Font = light[k + 1].Font;
                    light[k].ForeColor = light[k + 1].ForeColor;
                    light[k].Text = light[k + 1].Text;
                    light[k].Name = light[k + 1].Name;
                    灯具组[k, 0] = 灯具组[k + 1, 0];
                    灯具组[k, 1] = 灯具组[k + 1, 1];
                    灯具组[k, 2] = 灯具组[k + 1, 2];

                    Byte[] record = new Byte[64];
                    ByteCopy(record, 0, 配置, (k + 2) * 64, 64);
                    ByteCopy(配置, (k + 1) * 64, record, 0, 64);
                    for (int group = 0; group < 20; group++)
                    {
                        配置[0x2601 + k + group * 128] = 配置[0x2601 + k + group * 128 + 1];
                    }
                }
                slot = 配置[0x3] - 1;
                配置[0x3] = (Byte)slot;
                灯具组[slot, 0] = 0;
                配置移动区.Controls.Remove(light[slot]);
                for (int k = 0; k < count; k++)
                {
                    if (配置[0x2601 + k + LightGroup.SelectedItems[0].Index * 128] == 1)
                    {
                        light[k].Checked = true;
                    }
                    else
                    {
                        light[k].Checked = false;
                    }
                }

                light1_CheckedChanged(sender, e);
                更新灯具位置();
                重绘();
            }
        }

        /// <summary>
        /// Sets how many channels the material uses. Selectors below that count are shown.
        /// Selectors from that count up to 16 are hidden, and their map bytes and images are
        /// cleared.
        /// </summary>
        private void 占用通道_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (占用通道.Text != "")
            {
                Byte[] map = new Byte[16];
                ByteCopy(map, 0, 素材文件, 0xB0, 16);
                // int.Parse is used here and below, so any text that is not numeric throws. Only
                // empty text is skipped.
                lTrackBar1.修改大小(int.Parse(占用通道.Text));
                for (int i = 0; i < int.Parse(占用通道.Text); i++)
                {
                    单通道选择[i].Visible = true;
                }
                // For example, with 6 channels, slots 6..15 of the map are zeroed before it is
                // written back to 0xB0.
                for (int i = int.Parse(占用通道.Text); i < 16; i++)
                {
                    map[i] = 0;
                    单通道选择[i].Visible = false;
                    单通道选择[i].Image = null;
                }
                ByteCopy(素材文件, 0xB0, map, 0, 16);
                // The track bar gets its own copy of the updated map, and byte 34 stores the
                // channel count.
                ByteCopy(lTrackBar1.通道图, 0, 素材文件, 0xB0, 16);
                素材文件[34] = (Byte)int.Parse(占用通道.Text);
                lTrackBar1.重绘();
            }
        }

        private void 通道选择1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copies the 16-byte map at 0xB0 into the track bar and repaints it.
            ByteCopy(lTrackBar1.通道图, 0, 素材文件, 0xB0, 16);
            lTrackBar1.重绘();
        }

        /// <summary>
        /// Opens the channel picker and stores the clicked selector's Tag on it, so that 通道选择_Click
        /// knows which slot to fill. SetChildIndex 0 brings the frame to the front.
        /// </summary>
        private void 通道选择1_Click(object sender, EventArgs e)
        {
            通道选择.Visible = true;
            通道选择框.Visible = true;
            通道选择.Tag = ((PictureBox)sender).Tag;
            模拟区.Controls.SetChildIndex(通道选择框, 0);
        }

        private void 通道选择_ItemActivate(object sender, EventArgs e)
        {
             
        }

        private void 通道选择1_MouseClick(object sender, MouseEventArgs e)
        {
            通道选择.Visible = true;
            通道选择框.Visible = true;
        }

        private void 通道选择1_MouseUp(object sender, MouseEventArgs e)
        {

            通道选择.Visible = true;
            通道选择框.Visible = true;
            // Same as the click handler, but without bringing the frame to the front.
            通道选择.Tag = ((PictureBox)sender).Tag;
        }

        /// <summary>
        /// Assigns the picked channel type. n is one less than the length of 通道名. Image indexes
        /// below n are built-in types, and higher ones are looked up by name in 自定义素材.
        /// </summary>
        private void 通道选择_Click(object sender, EventArgs e)
        {
            int n = lTrackBar1.通道名.Length - 1;
            if (通道选择.SelectedItems.Count > 0)
            {
                // The Tag "临时" means the picker serves the 临时 list, which holds at most four
                // entries. Any other Tag is a selector index from 0 to 15.
                if (通道选择.Tag.ToString() == "临时")
                {
                    if (临时.Items.Count < 4)
                    {
                        临时.Items.Add(通道选择.SelectedItems[0].Text, 通道选择.SelectedItems[0].ImageIndex);
                        通道选择.Visible = false;
                        通道选择框.Visible = false;
                        // The stored code is ImageIndex + 1. Codes 13 and 14 also get preset
                        // values of 0x5C and 127.
                        临时通道数组[临时.Items.Count - 1] = (Byte)(通道选择.SelectedItems[0].ImageIndex + 1);
                        if (临时通道数组[临时.Items.Count - 1] == 13) 临时通道数组值[临时.Items.Count - 1] = 0x5C;
                        if (临时通道数组[临时.Items.Count - 1] == 14) 临时通道数组值[临时.Items.Count - 1] = 127;
                        if (通道选择.SelectedItems[0].ImageIndex > n - 1)
                        {
                            string name = 通道选择.SelectedItems[0].Text;
                            for (int i = 0; i < 自定义素材.Length; i++)
                            {
                                string customName = "自定义" + i.ToString();
                                
                                if (自定义素材[i] == name)
                                {
                                    // A custom entry is coded as n + i + 1. For example, with n =
                                    // 20, the custom name at index 2 gives 23.
                                    临时通道数组[临时.Items.Count - 1] = (Byte)(n + i + 1);
                                }
                            }
                        }
                        演示512();
                    }
                }
                else
                {
                    Byte[] map = new Byte[16];
                    if (通道选择.SelectedItems[0].ImageIndex < n)
                    {
                        // For a built-in type, the selector shows that type's image, and its byte
                        // in the map becomes ImageIndex + 1.
                        单通道选择[int.Parse(通道选择.Tag.ToString())].Image = imageList1.Images[通道选择.SelectedItems[0].ImageIndex];
                        ByteCopy(map, 0, 素材文件, 0xB0, 16);
                        int slot = int.Parse(通道选择.Tag.ToString());
                        map[slot] = (Byte)(通道选择.SelectedItems[0].ImageIndex + 1);
                    }
                    else
                    {
                        string name = 通道选择.SelectedItems[0].Text;
                        for (int i = 0; i < 自定义素材.Length; i++)
                        {
                            string customName = "自定义" + i.ToString();
                            
                            if (自定义素材[i] == name)
                            {
                                // Every custom type shares the image at index n + 1, and the map
                                // byte gets the same n + i + 1 code as above.
                                单通道选择[int.Parse(通道选择.Tag.ToString())].Image = imageList1.Images[n + 1];
                                ByteCopy(map, 0, 素材文件, 0xB0, 16);
                                int slot = int.Parse(通道选择.Tag.ToString());
                                map[slot] = (Byte)(n + i + 1);
                            }
                        }

                    }
                    
                    // The map is written back into 素材文件 and then copied into the track bar before
                    // the picker closes.
                    ByteCopy(素材文件, 0xB0, map, 0, 16);
                    ByteCopy(lTrackBar1.通道图, 0, 素材文件, 0xB0, 16);
                    lTrackBar1.重绘();
                    通道选择.Visible = false;
                    通道选择框.Visible = false;
                }
            }
        }

        /// <summary>
        /// Draws the group box frame in black. The top line is split into a piece from x=1 to 8 and
        /// a piece from the caption's measured width plus 8 to the right edge, so the caption at
        /// x=10 sits in the gap. All lines run at half the caption height.
        /// </summary>
        private void groupBox_Paint(object sender, PaintEventArgs e)
        {
            GroupBox gbox = (GroupBox)sender;
            e.Graphics.Clear(gbox.BackColor);
            e.Graphics.DrawString(gbox.Text, gbox.Font, Brushes.Black, 10, 1);
            SizeF sz = e.Graphics.MeasureString(gbox.Text, gbox.Font);
            e.Graphics.DrawLine(Pens.Black, 1, sz.Height / 2, 8, sz.Height / 2);
            e.Graphics.DrawLine(Pens.Black, sz.Width + 8, sz.Height / 2, gbox.Width - 2, sz.Height / 2);
            e.Graphics.DrawLine(Pens.Black, 1, sz.Height / 2, 1, gbox.Height - 2);
            e.Graphics.DrawLine(Pens.Black, 1, gbox.Height - 2, gbox.Width - 2, gbox.Height - 2);
            e.Graphics.DrawLine(Pens.Black, gbox.Width - 2, sz.Height / 2, gbox.Width - 2, gbox.Height - 2);

        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            通道选择.Visible = true;
            通道选择框.Visible = true;
        }

        /// <summary>
        /// Takes points inside the round preview. The circle has its center at (120,120) and a
        /// radius of 100. A point at (200,120) is 80 away and is accepted. A point at (210,210) is
        /// about 127 away and is rejected.
        /// </summary>
        private void 模拟区_MouseDown(object sender, MouseEventArgs e)
        { 
            播放.Enabled = false;
            button12.Enabled = true;
            鼠标按住 = true;
            int offsetX = 120 - e.X;
            int offsetY = 120 - e.Y;
            double distance = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
            if (e.Location.X >= 20 && e.Location.X <= 220 && e.Location.Y >= 20 && e.Location.Y <= 220 && distance <= 100 && 模拟区.BackgroundImage != null)
            {
                // For list 3, clicks alternate through qizhong: the first click sets the start
                // point and the second sets the end point.
                if (选中素材列表 == 3)
                {
                    if (qizhong == 0)
                    {
                        按下坐标 = e.Location;
                        qizhong = 1;
                    }
                    else
                    {
                        终点坐标 = e.Location;
                        qizhong = 0;
                    }
                }
                else
                {
                            // For other lists, the end point is the press point mirrored through
                            // the center. For example, a press at (150,100) gives an end point of
                            // (90,140).
                            按下坐标 = e.Location;
                            double angle = Math.Atan2(按下坐标.Y - 120, 按下坐标.X - 120) * 180 / Math.PI;
                            终点坐标.Y = 120 - (按下坐标.Y - 120);
                            终点坐标.X = 120 - (按下坐标.X - 120);
                }
                
            }

        }

        private void 模拟区_MouseMove(object sender, MouseEventArgs e)
        {
            Graphics g = 模拟区.CreateGraphics();
            if (鼠标按住)
            {
                
            }
            
        }

        private void 模拟区_MouseUp(object sender, MouseEventArgs e)
        {
            鼠标按住 = false;
            // The distance is measured from the stored press point, while the square test uses the
            // release location. Both must pass before the preview is redrawn.
            int offsetX = 120 - 按下坐标.X;
            int offsetY = 120 - 按下坐标.Y;
            double distance = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
            if (e.Location.X >= 20 && e.Location.X <= 220 && e.Location.Y >= 20 && e.Location.Y <= 220 && distance <= 100 && 模拟区.BackgroundImage != null)
            {
                模拟区.BackgroundImage = Draw模拟(按下坐标, 终点坐标);
                if (已选灯具列表.Items.Count > 0)
                {
                    // The list handlers are detached while item 0 is selected by code, so that
                    // selection does not fire them. They are attached again afterwards.
                    已选灯具列表.Click -= new System.EventHandler(已选灯具列表_Click);
                    已选灯具列表.SelectedIndexChanged -= new System.EventHandler(已选灯具列表_SelectedIndexChanged);
                    已选灯具列表.SelectedItems.Clear();
                    已选灯具列表.Items[0].Selected = true;
                    if (选中素材列表 == 1 || 选中素材列表 == 3)
                    {
                        // For lists 1 and 3, each step's 16-byte record is reloaded from the first
                        // 16 bytes of its 1024-byte block at 0x400.
                        for (int i = 0; i < 素材文件[32]; i++)
                        {
                            ByteCopy(临时步数, i * 16, 素材文件, 0x400 + i * 16*64, 16);
                        }
                    }
                    已选灯具列表.Click += new System.EventHandler(已选灯具列表_Click);
                    已选灯具列表.SelectedIndexChanged += new System.EventHandler(已选灯具列表_SelectedIndexChanged);
                }
                加载中心偏移();
                toolStripButton11_Click(sender, e);
                偏移.Checked = false;
            }

        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Lists every fixture whose 灯具组 flag is 1, for slots 0..99, sorted top to bottom by
        /// Bounds.Y.
        /// </summary>
        private void 添加已选灯具()
        {
            已选灯具列表.Items.Clear();
            byte[] addrs = new byte[128];
            ByteCopy(addrs, 0, 素材文件, 48, 128);
            List<Control> fixtures = new List<Control>();
            // 灯具组 row slot stands for label light[slot], as 打开灯具配置 and light1_CheckedChanged fill it.
            for (int slot = 0; slot < 100; slot++)
            {
                if (灯具组[slot, 0] == 1)
                {
                    fixtures.Add((Control)light[slot]);
                }
            }
            fixtures = fixtures.OrderBy(o => o.Bounds.Y).ToList();//灯具列表
            // Each fixture is listed by its whole name (group letter, address, '-', model), which the
            // list's handlers parse; the compact layout view shows only the part before the '-'.
            foreach (Control fixture in fixtures)
            {
                已选灯具列表.Items.Add(fixture.Name);
            }
            // Selects the first fixture. When there are none, the first step is selected instead.
            if (已选灯具列表.Items.Count > 0)
            {
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;
            }
            else
            {
                ListStep.SelectedItems.Clear();
                if (ListStep.Items.Count > 0) ListStep.Items[0].Selected = true;
            }
        }
        /// <summary>
        /// Writes the listed fixtures' addresses as 2-byte values at 48 + 2*index in 素材文件 and
        /// stores the count in byte 33. When a multi-selection exists, it also writes them into
        /// every selected material file.
        /// </summary>
        private void 移除已选灯具()
        {
            int count = 0;
            for (int k = 0; k < 已选灯具列表.Items.Count; k++)
            {
                // A name such as "C3-xx" gives group C and the digits 3. Subtracting 1 gives 2,
                // and group C adds 1024, so the result is 1026. Groups B and D add 512 and 1536,
                // and group A adds nothing.
                string label = 已选灯具列表.Items[k].Text.Replace(" ", "");
                string group = label.Substring(0, 1);
                label = label.Substring(0, label.IndexOf('-'));
                label = Regex.Replace(label, "[^\\d]*", "");
                int address = int.Parse(label) - 1;
                if (group == "B") address += 512;
                if (group == "C") address += 1024;
                if (group == "D") address += 1536;
                ByteCopy(素材文件, 48 + count * 2, address, 2);

                count++;
            }
            素材文件[33] = (byte)count;

            // Runs only when one of the three layer lists has more than one selected item, or 宏素材
            // does. 选中素材列表 values 1 to 4 choose the list and the extension.
            if (!(动作层素材2.SelectedItems.Count <= 1 &&
                     效果层素材2.SelectedItems.Count <= 1 &&
                     滑步跑马素材2.SelectedItems.Count <= 1) ||
                     宏素材.SelectedItems.Count > 1)
            { ListView list = new ListView(); if (选中素材列表 == 1) { list = 动作层素材2; } if (选中素材列表 == 2) { list = 效果层素材2; }if (选中素材列表 == 3) { list = 滑步跑马素材2; } if (选中素材列表 == 4) { list = 宏素材; }
                int selCount = list.SelectedItems.Count;

                for (int index = 0; index < selCount; index++)
                {

                    string clipFile = "";
                    if (选中素材列表 == 1) { clipFile = 动作层素材2.SelectedItems[index].SubItems[1].Text; clipFile += ".SOM"; }
                    if (选中素材列表 == 2) { clipFile = 效果层素材2.SelectedItems[index].SubItems[1].Text; clipFile += ".SOE"; }
                    if (选中素材列表 == 3) { clipFile = 滑步跑马素材2.SelectedItems[index].SubItems[1].Text; clipFile += ".SOS"; }
                    if (选中素材列表 == 4) { clipFile = 宏素材.SelectedItems[index].SubItems[1].Text; clipFile += ".SOB"; }

                    OpenFileDialog opendialog1 = new OpenFileDialog();
                    opendialog1.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + clipFile;

                    {
                        Byte[] data = new Byte[1];
                       
                        string path = opendialog1.FileName;
                        // OpenOrCreate makes a missing file as an empty file. An empty file ends
                        // the whole method, so later selected files are not written.
                        using (System.IO.FileStream fs = new FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                        {
                            data = new Byte[fs.Length];
                            int bytesRead = fs.Read(data, 0, (int)fs.Length);
                            fs.Close();
                            if (data.Length == 0)
                            {
                                return;
                            }
                            count = 0;
                            for (int k = 0; k < 已选灯具列表.Items.Count; k++)
                            {
                                string label = 已选灯具列表.Items[k].Text.Replace(" ", "");
                                string group = label.Substring(0, 1);
                                label = label.Substring(0, label.IndexOf('-'));
                                label = Regex.Replace(label, "[^\\d]*", "");
                                int address = int.Parse(label) - 1;
                                if (group == "B") address += 512;
                                if (group == "C") address += 1024;
                                if (group == "D") address += 1536;
                                ByteCopy(data, 48 + count * 2, address, 2);
                                count++;
                            }
                            data[33] = (byte)count;
                        }


                        DirectoryInfo dir = new DirectoryInfo(path);

                        SaveFileDialog savefiledialog2 = new SaveFileDialog();
                        savefiledialog2.FileName = path;
                        Byte[] pathBytes = new Byte[savefiledialog2.FileName.Length];
                        // The file is rewritten whole with the new address block. Byte 33 holds
                        // the fixture count, and byte 0x22 holds the channel count.
                        FileStream fileStream = new FileStream(savefiledialog2.FileName, FileMode.Create, FileAccess.Write, FileShare.None);

                        // An empty or non-numeric channel count stores 0, so the truncated file is
                        // still written whole.
                        int 占用;
                        if (int.TryParse(占用通道.Text, out 占用)) data[0x22] = (byte)占用; else data[0x22] = 0;
                        fileStream.Write(data, 0, data.Length);
                        fileStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the fixture list from the material. It reads each of the 素材文件[33] stored
        /// addresses and finds the fixture record in 配置 whose 2-byte address sits at offset 16.
        /// </summary>
        private void 加载已选灯具()
        {
            已选灯具列表.Items.Clear();
            byte[] addrs = new byte[128];
            ByteCopy(addrs, 0, 素材文件, 48, 128);
            for (int slot = 0; slot < 素材文件[33]; slot++)
            {
                int address = 0;
                address = ByteCopy(address, addrs, slot * 2, 2);
                for (int i = 0; i < 配置[3]; i++)
                {
                    int fixtureAddress = 0;
                    fixtureAddress = ByteCopy(fixtureAddress, 配置, 64 + 64 * i + 16, 2);
                    if (address == fixtureAddress)
                    {
                        // The name is byte 13 of the record used as a prefix, followed by bytes
                        // 0..12. An address that matches no fixture adds no row.
                        Byte[] nameBytes = new Byte[14];
                        ByteCopy(nameBytes, 0, 配置, 64 + 64 * i, 13);
                        Byte[] prefix = new Byte[1];
                        prefix[0] = 配置[64 + 64 * i + 13];
                        string name = System.Text.Encoding.Default.GetString(prefix) + System.Text.Encoding.Default.GetString(nameBytes);
                        已选灯具列表.Items.Add(name);
                        break;
                    }
                }
            }
            if (已选灯具列表.Items.Count > 0)
            {
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;
            }
            else
            {
                ListStep.SelectedItems.Clear();
                if (ListStep.Items.Count > 0) ListStep.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Returns a length for the given material, found by its name without the 3-letter
        /// extension. The rule depends on the extension.
        /// </summary>
        private int 加载素材长度(string material, int layer)
        {
            string ext = "";
            long size = 0;
            // The first file in the folder whose name, minus its last four characters, equals the
            // material supplies the extension, the full file name and the size.
            DirectoryInfo dir = new DirectoryInfo(System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\");
            foreach (FileInfo file in dir.GetFiles())
            {
                string baseName = file.Name.Substring(0, file.Name.Length - 4);

                if (baseName == material)
                {
                    if (file.Name.Length > 3)
                    {
                        ext = file.Name.Substring(file.Name.Length - 3, 3).ToUpper(); material = file.Name; size = file.Length;
                    }
                    break;
                }
            }
            // A material whose file is gone, or too short to hold the bytes read below, has no
            // length, and no file is made for it.
            if (ext == "" || size < (ext == "SOR" ? 38 : 46)) return 0;
            // For SOR files, the length is the 2-byte value at 32 multiplied by byte 37. For
            // example, 10 and 5 give 50.
            if (ext == "SOR")
            {
                OpenFileDialog opendialog1 = new OpenFileDialog();
                opendialog1.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + material;

                string path = opendialog1.FileName;
                using (System.IO.FileStream fs = new FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                {
                    Byte[] data = new Byte[fs.Length];
                    int bytesRead = fs.Read(data, 0, (int)fs.Length);
                    fs.Close();
                    int length = 0;
                    length = ByteCopy(length, data, 32, 2);
                    length = length * data[37];
                    return length;
                }
            }
            else
            {
                OpenFileDialog opendialog1 = new OpenFileDialog();
                opendialog1.FileName = System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\" + material;

                Byte[] data = new Byte[1];

                string path = opendialog1.FileName;
                using (System.IO.FileStream fs = new FileStream(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                {
                    data = new Byte[fs.Length];
                    int bytesRead = fs.Read(data, 0, (int)fs.Length);
                    fs.Close();
                    int length;
                    if (layer == 0)
                    {
                        // For layer==0 the result is (byte 32 + byte 45) × 2. For example, 8 and 2
                        // give 20.
                        length = (data[0x20] + data[0x2D]) * 2;
                    }
                    else
                    {
                        // For other types, the length is (byte 32 + byte 45) × (byte 37 + byte
                        // 36). For example, 8, 2, 3 and 1 give 40.
                        length = (data[0x20] + data[0x2D]) * (data[0x25] + data[0x24]);
                        // For an SOS file with byte 36 above zero, byte 33 replaces byte 32 and
                        // only byte 37 is used as the multiplier. For example, 6, 2 and 3 give 24.
                        if (ext == "SOS" && data[0x24] > 0) //滑步跑马
                        {
                            length = (data[0x21] + data[0x2D]) * data[0x25];
                        }
                    }
                    return length;
                }
            }
        }
    }
}
