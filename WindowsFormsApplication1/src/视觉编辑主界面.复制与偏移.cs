/*
 * Menu, list, drag-and-drop and timer handlers on 视觉编辑主界面 copy clips and effects, place clips on
 * the timeline, build a fixture's attribute slider layout, and regenerate or time-shift the
 * per-fixture steps of a move held in 素材文件. A material file keeps the step count at byte 32 and
 * the fixture count at byte 33. Fixture start addresses are 2-byte values from byte 48. Step data
 * begins at byte 1024, one 1024-byte block per step, with a 16-byte record per fixture inside each
 * block. Handlers that change the selection in 已选灯具列表 unhook its Click and SelectedIndexChanged
 * handlers first and hook them back afterwards. The playback timer mixes frames of 同步演示 into the
 * shared DMX512 array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NAudio.Wave;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Duplicates the selected material. The source file is copied to a new name, which is the
        /// source name followed by the current item count (for example "A" in a list of 5 items
        /// becomes "A5", listed as number 6). The copy is added to the list, selected, and has its
        /// name written into its header at offset 5. The file extension and folder depend on the
        /// tab and on 选中素材列表: 1 uses .SOM, 2 .SOE, 3 .SOS and 4 .SOB, the last under 根目录\宏素材
        /// instead of the project's 素材 folder. A source that does not exist is not copied, but the
        /// list entry is still added.
        /// </summary>
        private void 复制ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //复制素材
            string yuan = "";
            string mu = "";
            string yuanwenjian = "";

            try
            {
                if (tabControl1.SelectedTab.Text == "控台录制")
                {
                    if (录制列表.SelectedItems.Count > 0)
                    {
                        // Column 1 of the selected row holds the file's base name; it is used both
                        // for the source path and for the new name.
                        yuan = 录制列表.SelectedItems[0].SubItems[1].Text;
                        string name = yuan + 录制列表.Items.Count;
                        mu = Path.GetDirectoryName(文件路径) + "\\素材\\" + name + ".SOR";
                        yuanwenjian = Path.GetDirectoryName(文件路径) + "\\素材\\" + yuan + ".SOR";
                        if (File.Exists(yuanwenjian))
                        {
                            File.Copy(yuanwenjian, mu);
                        }

                        string xuhao = (录制列表.Items.Count + 1).ToString();
                        ListViewItem lvi = 录制列表.Items.Add(xuhao);
                        lvi.SubItems.Add(name);
                        int ys序号 = 0;
                        // The third column shows the value ByteCopy returns from 录制素材文件 at offset
                        // 32, width 2, which is the 2-byte form of the step count that the other
                        // branches read as the single byte 素材文件[32].
                        ys序号 = ByteCopy(ys序号, 录制素材文件, 32, 2);
                        lvi.SubItems.Add(ys序号.ToString());
                        录制列表.SelectedItems.Clear();
                        录制列表.Items[录制列表.Items.Count - 1].Selected = true;
                        录制列表.Items[录制列表.Items.Count - 1].EnsureVisible();
                        // The name is written into the recording's header (the copy, loaded by the
                        // selection above) as 26 bytes from offset 5, zero-padded or cut off.
                        byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
                        System.Array.Resize(ref nameBytes, 26);
                        ByteCopy(录制素材文件, 5, nameBytes, 0, 26);
                    }
                }
                else
                {
                    // The branches test 选中素材列表 one after another; only the one matching the active
                    // list runs, because each list has its own file type.
                    if (选中素材列表 == 4)
                    {
                        if (宏素材.SelectedItems.Count > 0)
                        {
                            yuan = 宏素材.SelectedItems[0].SubItems[1].Text;
                            string name = yuan + 宏素材.Items.Count;
                            mu = 根目录 + "\\宏素材\\" + name + ".SOB";
                            yuanwenjian = 根目录 + "\\宏素材\\" + yuan + ".SOB";
                            if (File.Exists(yuanwenjian))
                            {
                                File.Copy(yuanwenjian, mu);
                            }

                            string xuhao = (宏素材.Items.Count + 1).ToString();
                            ListViewItem lvi = 宏素材.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            // 素材文件[32] is the step count of the material currently loaded, shown
                            // in the new row's third column.
                            lvi.SubItems.Add(素材文件[32].ToString());
                            comboBox2.Items.Add(name);

                            宏素材.SelectedItems.Clear();
                            宏素材.Items[宏素材.Items.Count - 1].Selected = true;
                            宏素材.Items[宏素材.Items.Count - 1].EnsureVisible();
                            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
                            System.Array.Resize(ref nameBytes, 26);
                            ByteCopy(素材文件, 5, nameBytes, 0, 26);
                        }
                    }
                    // For the slide, effect and motion lists the entry is added to both the "2"
                    // list and its "1" twin, so the two lists keep the same numbering.
                    if (选中素材列表 == 3)
                    {
                        if (滑步跑马素材2.SelectedItems.Count > 0)
                        {
                            yuan = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
                            string name = yuan + 滑步跑马素材2.Items.Count;
                            mu = Path.GetDirectoryName(文件路径) + "\\素材\\" + name + ".SOS";
                            yuanwenjian = Path.GetDirectoryName(文件路径) + "\\素材\\" + yuan + ".SOS";
                            if (File.Exists(yuanwenjian))
                            {
                                File.Copy(yuanwenjian, mu);
                            }

                            string xuhao = (滑步跑马素材2.Items.Count + 1).ToString();
                            ListViewItem lvi = 滑步跑马素材2.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());
                            lvi = 滑步跑马素材1.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());

                            滑步跑马素材2.SelectedItems.Clear();
                            滑步跑马素材2.Items[滑步跑马素材2.Items.Count - 1].Selected = true;
                            滑步跑马素材2.Items[滑步跑马素材2.Items.Count - 1].EnsureVisible();
                            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
                            System.Array.Resize(ref nameBytes, 26);
                            ByteCopy(素材文件, 5, nameBytes, 0, 26);
                        }
                    }

                    if (选中素材列表 == 2)
                    {
                        if (效果层素材2.SelectedItems.Count > 0)
                        {
                            yuan = 效果层素材2.SelectedItems[0].SubItems[1].Text;
                            string name = yuan + 效果层素材2.Items.Count;
                            mu = Path.GetDirectoryName(文件路径) + "\\素材\\" + name + ".SOE";
                            yuanwenjian = Path.GetDirectoryName(文件路径) + "\\素材\\" + yuan + ".SOE";
                            if (File.Exists(yuanwenjian))
                            {
                                File.Copy(yuanwenjian, mu);
                            }

                            string xuhao = (效果层素材2.Items.Count + 1).ToString();
                            ListViewItem lvi = 效果层素材2.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());
                            lvi = 效果层素材1.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());

                            效果层素材2.SelectedItems.Clear();
                            效果层素材2.Items[效果层素材2.Items.Count - 1].Selected = true;
                            效果层素材2.Items[效果层素材2.Items.Count - 1].EnsureVisible();
                            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
                            System.Array.Resize(ref nameBytes, 26);
                            ByteCopy(素材文件, 5, nameBytes, 0, 26);
                        }
                    }

                    if (选中素材列表 == 1)
                    {
                        if (动作层素材2.SelectedItems.Count > 0)
                        {
                            yuan = 动作层素材2.SelectedItems[0].SubItems[1].Text;
                            string name = yuan + 动作层素材2.Items.Count;

                            mu = Path.GetDirectoryName(文件路径) + "\\素材\\" + name + ".SOM";
                            yuanwenjian = Path.GetDirectoryName(文件路径) + "\\素材\\" + yuan + ".SOM";
                            if (File.Exists(yuanwenjian))
                            {
                                File.Copy(yuanwenjian, mu);
                            }

                            string xuhao = (动作层素材2.Items.Count + 1).ToString();
                            ListViewItem lvi = 动作层素材2.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());
                            lvi = 动作层素材1.Items.Add(xuhao);
                            lvi.SubItems.Add(name);
                            lvi.SubItems.Add(素材文件[32].ToString());

                            动作层素材2.SelectedItems.Clear();
                            动作层素材2.Items[动作层素材2.Items.Count - 1].Selected = true;
                            动作层素材2.Items[动作层素材2.Items.Count - 1].EnsureVisible();
                            byte[] nameBytes = System.Text.Encoding.Default.GetBytes(name);
                            System.Array.Resize(ref nameBytes, 26);
                            ByteCopy(素材文件, 5, nameBytes, 0, 26);
                        }
                    }

                    // The material is saved under the copy's path mu; the recording-tab branch
                    // does not reach this call.
                    保存素材(mu);
                }
            }
            catch
            {
                // File.Copy throws when the target name already exists, and every exception thrown
                // in this handler ends up showing this message.
                MessageBox.Show("目标文件名已存在！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void comboBox3_Click(object sender, EventArgs e)
        {
            
        }

        private void comboBox2_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Opens the 坐标 box for the clip label held in 素材删除.Tag and fills in its start and length
        /// in steps. The box goes under the mouse, moved left so it stays inside the form width and
        /// moved up so it stays 50 px above the form's bottom edge.
        /// </summary>
        private void 坐标修改ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Point point = new Point();
            point.X = Control.MousePosition.X - this.Location.X;
            point.Y = Control.MousePosition.Y - this.Location.Y;
            if (point.X + 坐标.Width > this.Width) point.X = this.Width - 坐标.Width;
            if (point.Y + 坐标.Height > this.Height - 50) point.Y = this.Height - 坐标.Height - 50;
            坐标.Location = point;

            Label lab = new Label();
            lab = (Label)素材删除.Tag;
            label53.Text = lab.Text;
            坐标.Visible = true;
            // Only clips on 动作层背景 are scaled by the repeat factor from their file. The clip's
            // colour decides which file type is read: 动作颜色 .SOM, 滑步颜色 .SOS, 效果颜色 .SOE, and any
            // other colour .SOR.
            if (lab.Parent == 动作层背景)
            {
                string leixing;
                if (lab.BackColor == 动作颜色) leixing = ".SOM";
                else if (lab.BackColor == 滑步颜色) leixing = ".SOS";
                else if (lab.BackColor == 效果颜色) leixing = ".SOE";
                else leixing = ".SOR";

                int repeat;
                // The dialog is never shown; it only holds the path that is built from the clip's
                // text.
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + lab.Text + leixing;
                byte[] Buff = new byte[1];
                string clipFile = ofd.FileName;
                // A clip file that is missing or too short to hold byte 37 leaves the boxes as they
                // are, and no empty file is created.
                if (!File.Exists(clipFile) || new FileInfo(clipFile).Length < 38) return;
                using (FileStream fs = new FileStream(clipFile, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    Buff = new byte[fs.Length];
                    int bytesRead = fs.Read(Buff, 0, (int)fs.Length);
                    fs.Close();
                    repeat = Buff[37];
                    // When byte 36 is above 1, or byte 37 is 0, the length uses a factor of 1.
                    if (Buff[36] > 1 || repeat == 0) repeat = 1;
                }

                // On the motion layer a clip is 2 px per step per repeat at the current zoom,
                // unless byte 36 is above 1 or byte 37 is 0. Example: Width 240, repeat=3, zoom 2 gives
                // 240/2/3/2 = 20.
                int length = lab.Width / 2 / repeat / 放大倍率;

                // Start step = (Left − preview column) / 2 / zoom. Example: Left 260, 动作预览 100 px
                // wide, zoom 2 gives (260−100)/2/2 = 40.
                坐标起点.Text = ((lab.Left - 动作预览.Width) / 2 / 放大倍率).ToString();
                坐标长度.Text = length.ToString();
            }
            else
            {
                // Off the motion layer a step is 4 px at zoom 1. Example: Width 160 at zoom 2
                // gives 160/4 = 40, then 40/2 = 20 steps, and Left 260 with a 100 px preview gives
                // (160)/4/2 = 20.
                int length = lab.Width / 4;
                坐标起点.Text = ((lab.Left - 动作预览.Width) / 4 / 放大倍率).ToString();
                坐标长度.Text = (length / 放大倍率).ToString();
            }
        }

        /// <summary>
        /// Applies the 坐标 box: the inverse of the conversion in 坐标修改, turning steps back into
        /// pixels. Example on the motion layer: start 40 at zoom 2 with a 100 px preview gives Left
        /// 40*2*2+100 = 260, and length 20 with repeat 3 gives Width 20*2*3*2 = 240.
        /// </summary>
        private void button26_Click(object sender, EventArgs e)
        {
            // Until both boxes hold numbers (a box may be left empty), the clip stays as it is.
            int 起点, 长度;
            if (!int.TryParse(坐标起点.Text, out 起点) || !int.TryParse(坐标长度.Text, out 长度)) return;
            Label lab = new Label();
            lab = (Label)素材删除.Tag;
            if (lab.Parent == 动作层背景)
            {
                string leixing;
                if (lab.BackColor == 动作颜色) leixing = ".SOM";
                else if (lab.BackColor == 滑步颜色) leixing = ".SOS";
                else if (lab.BackColor == 效果颜色) leixing = ".SOE";
                else leixing = ".SOR";

                int repeat;
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + lab.Text + leixing;
                byte[] Buff = new byte[1];
                string clipFile = ofd.FileName;
                // The repeat factor must come from the same file and the same rule used when the
                // box was filled, or the clip width would not match the length shown.
                if (!File.Exists(clipFile) || new FileInfo(clipFile).Length < 38) return;
                using (FileStream fs = new FileStream(clipFile, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    Buff = new byte[fs.Length];
                    int bytesRead = fs.Read(Buff, 0, (int)fs.Length);
                    fs.Close();
                    repeat = Buff[37];
                    if (Buff[36] > 1 || repeat == 0) repeat = 1;
                }


                // Both boxes were already checked by TryParse, so these parses do not throw.
                lab.Left = int.Parse(坐标起点.Text) * 2 * 放大倍率 + 动作预览.Width;
                lab.Width = int.Parse(坐标长度.Text) * 2 * repeat * 放大倍率;
            }
            else
            {
                lab.Left = int.Parse(坐标起点.Text) * 4 * 放大倍率 + 动作预览.Width;
                lab.Width = int.Parse(坐标长度.Text) * 4 * 放大倍率;
            }
            // The box closes only after a successful apply; the early returns leave it open.
            坐标.Visible = false;
        }

        private void button27_Click(object sender, EventArgs e)
        {
            坐标.Visible = false;
        }

        /// <summary>
        /// Lets only digits, backspace (8) and Enter (13) into the box. Enter applies the values at
        /// once by running the OK handler.
        /// </summary>
        private void 坐标起点_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = (e.KeyChar < 48 || e.KeyChar > 57);
            if (e.KeyChar == 8) e.Handled = false;
            if (e.KeyChar == 13)
            {
                e.Handled = false;
                button26_Click(sender, e);
            }
        }

        /// <summary>
        /// Copies the slider values into a fresh all-zero DMX512 frame at the fixture's address, so
        /// only this fixture's channels are set. textBox1 is 1-based and each group B, C or D adds
        /// 512, 1024 or 1536; any other group text adds nothing. Example: address 10 in group C
        /// goes to index 9+1024 = 1033. comboBox4 gives how many channel bytes are copied.
        /// </summary>
        private void lTrackBar2_MouseUp(object sender, MouseEventArgs e)
        {
            DMX512 = new byte[fsize];
            int address = int.Parse(textBox1.Text) - 1;
            if (灯库地址分组.Text == "B") address += 512;
            if (灯库地址分组.Text == "C") address += 1024;
            if (灯库地址分组.Text == "D") address += 1536;
            ByteCopy(DMX512, address, lTrackBar2.DMX, 0, int.Parse(comboBox4.Text));

            if (e.Button == MouseButtons.Left)
            {
                // On left release, focus moves to the slider's 地址 control when it is visible.
                if (lTrackBar2.地址.Visible)
                {
                    lTrackBar2.地址.Focus();
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                Point mousePt = lTrackBar2.PointToClient(Control.MousePosition);
                // Each slider column is 40 px wide; column is the index under the mouse, and
                // 临时灯库 holds the column assignments from index 4.
                int column = mousePt.X / 40;
                // A column whose slot is 0 has no attribute, so no remove menu opens for it; Tag
                // keeps the column index for 移除ToolStripMenuItem_Click.
                if (临时灯库[4 + column] != 0)
                {
                    自定义删除.Tag = column;
                    自定义删除.Show(lTrackBar2, e.Location);
                }
            }
        }

        /// <summary>
        /// Same address rule as the mouse-up handler, applied while the slider is dragged with the
        /// left button, so the output follows the slider live.
        /// </summary>
        private void lTrackBar2_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                DMX512 = new byte[fsize];
                int address = int.Parse(textBox1.Text) - 1;
                if (灯库地址分组.Text == "B") address += 512;
                if (灯库地址分组.Text == "C") address += 1024;
                if (灯库地址分组.Text == "D") address += 1536;
                ByteCopy(DMX512, address, lTrackBar2.DMX, 0, int.Parse(comboBox4.Text));
            }
        }

        private void lTrackBar2_MouseDown(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// The wheel and key-up handlers build the same frame in one expression: a 1-based address
        /// plus the group offset.
        /// </summary>
        private void lTrackBar2_MouseWheel(object sender, MouseEventArgs e)
        {
            DMX512 = new byte[fsize];
            ByteCopy(DMX512, int.Parse(textBox1.Text) - 1 + (灯库地址分组.Text == "B" ? 512 : 0) + (灯库地址分组.Text == "C" ? 1024 : 0) + (灯库地址分组.Text == "D" ? 1536 : 0), lTrackBar2.DMX, 0, int.Parse(comboBox4.Text));
        }

        private void lTrackBar2_KeyUp(object sender, KeyEventArgs e)
        {
            DMX512 = new byte[fsize];
            ByteCopy(DMX512, int.Parse(textBox1.Text) - 1 + (灯库地址分组.Text == "B" ? 512 : 0) + (灯库地址分组.Text == "C" ? 1024 : 0) + (灯库地址分组.Text == "D" ? 1536 : 0), lTrackBar2.DMX, 0, int.Parse(comboBox4.Text));
        }

        private void listView1_MouseUp(object sender, MouseEventArgs e)
        {
            int addImage;

            // The image list's last built-in index marks the "add" item, and custom attributes use
            // the index after it.
            addImage = lTrackBar1.通道名.Length - 1;
            if (listView1.SelectedItems.Count > 0)
            {
                // Only custom attributes (image index addImage+1) can be removed from the list; Tag -1
                // tells the remove handler that the item is a list entry and not a slider column.
                if (e.Button == MouseButtons.Right && listView1.SelectedItems[0].ImageIndex == addImage + 1)
                {
                    自定义删除.Tag = -1;
                    自定义删除.Show(listView1, e.Location);

                    保存自定义参数();
                }
            }
            鼠标按住 = false;
        }

        /// <summary>
        /// Tag -1 means the menu was opened on listView1, which removes the selected custom entry
        /// and saves the list. Any other Tag is a slider column, whose slot is cleared to 0 (empty)
        /// before the sliders are rebuilt.
        /// </summary>
        private void 移除ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (自定义删除.Tag.ToString() == "-1")
            {
                listView1.Items[listView1.SelectedItems[0].Index].Remove();
                保存自定义参数();
            }
            else
            {
                临时灯库[4 + int.Parse(自定义删除.Tag.ToString())] = 0;
                加载临时属性();
            }
        }

        /// <summary>
        /// A drag starts only after MouseDown has set 鼠标按住 with an item selected; the data is the
        /// item's index as text, which the slider drop handler parses.
        /// </summary>
        private void listView1_MouseMove(object sender, MouseEventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                if (鼠标按住)
                {
                    listView1.DoDragDrop(listView1.SelectedItems[0].Index.ToString(), DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// The drop column is X / 40. The slot stores the list index plus one, so that 0 can keep
        /// meaning "empty". Example: index 2 dropped over X = 130 sets 临时灯库[4+3] = 3.
        /// </summary>
        private void lTrackBar2_DragDrop(object sender, DragEventArgs e)
        {
            Point ptClickPos = lTrackBar2.PointToClient(Control.MousePosition);
            int hang = ptClickPos.X / 40;

            临时灯库[4 + hang] = byte.Parse(e.Data.GetData(DataFormats.Text).ToString());
            临时灯库[4 + hang]++;

            加载临时属性();
            鼠标按住 = false;
        }

        private void lTrackBar2_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
            // Clearing 鼠标按住 once the drag reaches the sliders stops MouseMove from starting
            // another drag.
            鼠标按住 = false;
        }

        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            if (listView1.SelectedItems.Count > 0) 鼠标按住 = true;
        }

        /// <summary>
        /// Dropping an item back on the list appends it to the slider layout. Items from addImage
        /// onward are custom or "add" entries, and the "add" item instead creates a new custom
        /// attribute. Built-in items skip that check and are appended the same way.
        /// </summary>
        private void listView1_DragDrop(object sender, DragEventArgs e)
        {

            if (listView1.SelectedItems.Count > 0)
            {
                int addImage;
                addImage = lTrackBar1.通道名.Length - 1;

                if (listView1.SelectedItems[0].Index > addImage - 1)
                {

                    // The last built-in image index marks the "add new attribute" item: dropping
                    // it asks for a name and puts a custom entry (image addImage+1) above a fresh "add"
                    // item.
                    if (listView1.SelectedItems[0].ImageIndex == addImage)
                    {
                        // A new attribute can only be added when label27 holds more than 5
                        // characters; otherwise the drop does nothing.
                        if (label27.Text.Length > 5)
                        {
                            添加 dialog = new 添加();
                            dialog.ShowDialog();

                            // The "add" item is always last; it is removed and re-added so that it
                            // stays below the new custom entry.
                            listView1.Items[listView1.Items.Count - 1].Remove();

                            listView1.Items.Add(dialog.Tname.Text, addImage + 1);
                            listView1.Items.Add("添加新属性", addImage);

                            保存自定义参数();
                        }
                    }
                    else
                    {
                        // The first empty slot in 4..254 takes the item's index plus one. 临时灯库[3]
                        // keeps the highest slot used so far. When every slot is taken, nothing is
                        // stored, but the sliders are still reloaded.
                        for (int i = 4; i < 255; i++)
                        {
                            if (临时灯库[i] == 0)
                            {
                                临时灯库[i] = (byte)(listView1.SelectedItems[0].Index + 1);
                                if (i > 临时灯库[3]) 临时灯库[3] = (byte)i;
                                break;
                            }
                        }
                        加载临时属性();
                    }
                }
                else
                {
                    for (int i = 4; i < 255; i++)
                    {
                        if (临时灯库[i] == 0)
                        {
                            临时灯库[i] = (byte)(listView1.SelectedItems[0].Index + 1);
                            if (i > 临时灯库[3]) 临时灯库[3] = (byte)i;
                            break;
                        }
                    }
                    加载临时属性();
                }

            }
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// The 新建子灯库 menu item is enabled only when label27 holds more than 3 characters.
        /// </summary>
        private void 自定义删除_Opening(object sender, CancelEventArgs e)
        {
            if (label27.Text.Length > 3)
            {
                新建子灯库ToolStripMenuItem.Enabled = true;
            }
            else
            {
                新建子灯库ToolStripMenuItem.Enabled = false;
            }
        }

        private void 偏移_CheckedChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Regenerates the move's steps without any per-fixture offset. The shape is picked by
        /// comboBox3: "圆周运动" for a circle, "直线运动" for a line, and anything else for a figure eight.
        /// 中心配置 index 0 uses the plain generators and any other index uses the 偏移 variants. For a
        /// line, a start Y of exactly 120 moves the start to 121 and the end to 119 before both
        /// points go through 坐标输出; the change stays in the fields.
        /// </summary>
        private void 回退偏移()
        {
            Point yuan = 按下坐标;
            Point mu = 终点坐标;

            if (中心配置.SelectedIndex != 0)
            {
                if (comboBox3.Text == "圆周运动") 生成偏移圆步数(yuan);
                else if (comboBox3.Text == "直线运动")
                {
                    if (按下坐标.Y == 120)
                    {
                        按下坐标.Y = 121;
                        终点坐标.Y = 119;
                    }
                    yuan = 坐标输出(按下坐标);
                    mu = 坐标输出(终点坐标);
                    生成直线步数(yuan, mu);
                }
                else 生成偏移八字步数(yuan);
            }
            else
            {
                if (comboBox3.Text == "圆周运动") 生成圆步数(yuan);
                else if (comboBox3.Text == "直线运动")
                {
                    if (按下坐标.Y == 120)
                    {
                        按下坐标.Y = 121;
                        终点坐标.Y = 119;
                    }
                    yuan = 坐标输出(按下坐标);
                    mu = 坐标输出(终点坐标);
                    生成直线步数(yuan, mu);
                }
                else 生成八字步数(yuan);
            }

            //添加滑步修改

            if (已选灯具列表.Items.Count > 0)
            {
                // Handlers are detached so that selecting the first fixture from code does not run
                // the click and selection handlers.
                已选灯具列表.Click -= 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;

                // For motion (1) and slide (3) material, each step's first-fixture record (offset
                // 1024 + step*1024) is copied into 临时步数 at step*16, matching the selection of item
                // 0.
                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    for (int step = 0; step < 素材文件[32]; step++)
                    {
                        ByteCopy(临时步数, step * 16, 素材文件, 1024 + step * 1024, 16);
                    }
                }
                已选灯具列表.Click += 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
            }
        }
        /// <summary>
        /// Regenerates the move like 回退偏移, then, when 偏移 is ticked and the offset is nonzero,
        /// shifts each fixture's steps in time. An offset of 0 leaves the steps as generated.
        /// Afterwards the first fixture's steps are copied into 临时步数 as in 回退偏移.
        /// </summary>
        private void 生成偏移()
        {
            // Until the offset box holds a number (it may be cleared while typing), the steps stay
            // as they are.
            int 偏移值;
            if (!int.TryParse(偏移步数.Text, out 偏移值)) return;
            Point yuan = 按下坐标;
            Point mu = 终点坐标;

            if (中心配置.SelectedIndex != 0)
            {
                if (comboBox3.Text == "圆周运动") 生成偏移圆步数(yuan);
                else if (comboBox3.Text == "直线运动")
                {
                    yuan = 坐标输出(按下坐标);
                    mu = 坐标输出(终点坐标);
                    if (按下坐标.Y == 120)
                    {
                        按下坐标.Y = 121;
                        终点坐标.Y = 119;
                    }
                    生成直线步数(yuan, mu);
                }
                else 生成偏移八字步数(yuan);
            }
            else
            {
                if (comboBox3.Text == "圆周运动") 生成圆步数(yuan);
                else if (comboBox3.Text == "直线运动")
                {
                    if (按下坐标.Y == 120)
                    {
                        按下坐标.Y = 121;
                        终点坐标.Y = 119;
                    }
                    yuan = 坐标输出(按下坐标);
                    mu = 坐标输出(终点坐标);
                    生成直线步数(yuan, mu);
                }
                else 生成八字步数(yuan);
            }

            //添加滑步修改

            if (已选灯具列表.Items.Count > 0)
            {
                if (偏移.Checked && 偏移值 != 0)
                {
                    // Per-fixture offset: for each fixture, step is moved to step (step +
                    // fixture*offset) mod total steps. With 8 total steps and an offset of 2, fixture 3
                    // takes its step 0 at step 6, so each fixture runs the same move shifted in
                    // time.
                    for (int fixture = 0; fixture < 素材文件[33]; fixture++)
                    {
                        // records is a snapshot of this fixture's 16-byte record from every step,
                        // in step order, so that rewriting the steps in place reads only old
                        // values.
                        byte[] records = new byte[素材文件[32] * 16];
                        for (int step = 0; step < 素材文件[32]; step++)
                        {
                            ByteCopy(records, step * 16, 素材文件, 1024 + fixture * 16 + step * 1024, 16);
                        }
                        //自己写法
                        for (int step = 0; step < 素材文件[32]; step++)
                        {
                            // This relies on 总步数 being nonzero and matching 素材文件[32]; an index
                            // from records past the copied length can go out of range.
                            int srcStep = (step + fixture * int.Parse(偏移步数.Text)) % int.Parse(总步数.Text);
                            ByteCopy(素材文件, 1024 + fixture * 16 + step * 1024, records, srcStep * 16, 16);
                        }
                    }
                }
            }

            // Runs after the rotation, so 临时步数 receives fixture 0's records; with fixture index 0
            // the shift is 0, so these records are unchanged.
            if (已选灯具列表.Items.Count > 0)
            {
                已选灯具列表.Click -= 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;

                if (选中素材列表 == 1 || 选中素材列表 == 3)
                {
                    for (int step = 0; step < 素材文件[32]; step++)
                    {
                        ByteCopy(临时步数, step * 16, 素材文件, 1024 + step * 1024, 16);
                    }
                }
                已选灯具列表.Click += 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
            }
        }
        /// <summary>
        /// Any edit regenerates the move (with the offset ticked, once the box holds a number).
        /// 素材文件[44] records whether the offset was applied (1) or the plain steps were regenerated
        /// (0).
        /// </summary>
        private void 偏移步数_TextChanged(object sender, EventArgs e)
        {
            if (偏移.Checked)
            {
                生成偏移();
                素材文件[44] = 1;
            }
            else
            {
                回退偏移();
                素材文件[44] = 0;
            }
        }
        
        /// <summary>
        /// Moves a fixture to the insertion mark, rewrites the table of start addresses, and moves
        /// that fixture's record in every step so the step data follows its new position. A mark
        /// index of -1 cancels the drop and only reattaches the handlers.
        /// </summary>
        private void 已选灯具列表_DragDrop(object sender, DragEventArgs e)
        {
            已选灯具列表.Click -= 已选灯具列表_Click;
            已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;

            int oldIndex = 已选灯具列表.SelectedItems[0].Index;
            int newIndex = 已选灯具列表.InsertionMark.Index;
            if (newIndex == -1)
            {
                已选灯具列表.Click += 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
            }
            else
            {
                // The mark may sit after an item; the clone then goes one place further on. The
                // clone is inserted before the original is removed.
                if (已选灯具列表.InsertionMark.AppearsAfterItem) newIndex++;
                ListViewItem dragged = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
                已选灯具列表.BeginUpdate();
                已选灯具列表.Items.Insert(newIndex, (ListViewItem)dragged.Clone());
                已选灯具列表.Items.Remove(dragged);
                已选灯具列表.EndUpdate();

                byte[] buffer = new byte[128];

                // Each item's text starts with its group letter, and the address digits come
                // before '-'. Example: "B 17-…" becomes "B17", digits "17", 17+512 = 529, stored
                // as 528 in slot i*2.
                for (int i = 0; i < 已选灯具列表.Items.Count; i++)
                {
                    string txt = 已选灯具列表.Items[i].Text;
                    txt = txt.Replace(" ", "");
                    string zu = txt.Substring(0, 1);
                    txt = txt.Substring(0, txt.IndexOf('-'));
                    string digits = Regex.Replace(txt, @"[^\d]*", "");
                    int address = int.Parse(digits);
                    if (zu == "B") address += 512;
                    if (zu == "C") address += 1024;
                    if (zu == "D") address += 1536;
                    ByteCopy(buffer, i * 2, address - 1, 2);
                }
                // 128 bytes hold 64 two-byte addresses starting at byte 48 of the material.
                ByteCopy(素材文件, 48, buffer, 0, 128);

                已选灯具列表.Click += 已选灯具列表_Click;
                已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;

                // The step data must land at the item's final index: when the original sat before
                // the insert position, removing it moved the inserted item back by one.
                if (newIndex > oldIndex) newIndex--;
                // In each step the moved record is saved and the records between the old and new
                // positions slide one slot toward the old position. Example: old 1, new 3 copies
                // records 2–3 into slots 1–2 and puts the saved record in slot 3. Old 3, new 1
                // puts the saved record in slot 1 and records 1–2 into slots 2–3.
                for (int step = 0; step < 素材文件[32]; step++)
                {
                    buffer = new byte[Math.Abs(newIndex - oldIndex) * 16];
                    byte[] saved = new byte[16];
                    ByteCopy(saved, 0, 素材文件, 1024 + step * 1024 + oldIndex * 16, 16);
                    if (newIndex < oldIndex)
                    {
                        ByteCopy(buffer, 0, 素材文件, 1024 + step * 1024 + newIndex * 16, buffer.Length);
                        ByteCopy(素材文件, 1024 + step * 1024 + newIndex * 16, saved, 0, 16);
                        ByteCopy(素材文件, 1024 + step * 1024 + (newIndex + 1) * 16, buffer, 0, buffer.Length);
                    }
                    else
                    {
                        ByteCopy(buffer, 0, 素材文件, 1024 + step * 1024 + (oldIndex + 1) * 16, buffer.Length);
                        ByteCopy(素材文件, 1024 + step * 1024 + oldIndex * 16, buffer, 0, buffer.Length);
                        ByteCopy(素材文件, 1024 + step * 1024 + newIndex * 16, saved, 0, 16);
                    }
                }

                已选灯具列表.Items[newIndex].Selected = true;
            }
        }
        private void 已选灯具列表_MouseDown(object sender, MouseEventArgs e)
        {
        }
        private void 已选灯具列表_MouseLeave(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Places the insertion mark at the item nearest the pointer, after it when the pointer is
        /// in the item's right half; -1 (no item near) hides the mark.
        /// </summary>
        private void 已选灯具列表_DragOver(object sender, DragEventArgs e)
        {
            已选灯具列表.Click -= 已选灯具列表_Click;
            已选灯具列表.SelectedIndexChanged -= 已选灯具列表_SelectedIndexChanged;

            Point p = 已选灯具列表.PointToClient(new Point(e.X, e.Y));
            ListViewItem currlvi = 已选灯具列表.GetItemAt(p.X, p.Y);

            int idx = 已选灯具列表.InsertionMark.NearestIndex(p);
            if (idx > -1)
            {
                Rectangle itemBounds = 已选灯具列表.GetItemRect(idx);
                已选灯具列表.InsertionMark.AppearsAfterItem = (p.X > itemBounds.Left + (itemBounds.Width / 2));
            }
            已选灯具列表.InsertionMark.Index = idx;

            已选灯具列表.Click += 已选灯具列表_Click;
            已选灯具列表.SelectedIndexChanged += 已选灯具列表_SelectedIndexChanged;
        }

        private void 已选灯具列表_ItemDrag(object sender, ItemDragEventArgs e)
        {
            已选灯具列表.DoDragDrop(e.Item, DragDropEffects.Move);
        }

        private void 已选灯具列表_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = e.AllowedEffect;
        }

        /// <summary>
        /// On each tick, moves the play line and writes one frame of 同步演示 into DMX512. Without
        /// music playing, the lines step 2*zoom px, one frame per tick. With music playing, the
        /// position comes from Music.Schedule scaled by waveDisplay.Width, with the music line
        /// drawn 73 px left of the motion line.
        /// </summary>
        private void 同步演示定时_Tick(object sender, EventArgs e)
        {
            int frame;
            byte[] 有_无, 动作;

            if (Music.PlayState != PlayStates.Play)
            {
                动作线1.Left += 2 * 放大倍率;
                动作背景线1.Left = 动作线1.Left + 动作层2.AutoScrollPosition.X;
                音乐线1.Left += 2 * 放大倍率;
                Point p = 音乐区.AutoScrollPosition;
                // Integer division rounds the scroll down to a whole page of (音乐区.Width − 100) px,
                // so the view jumps a page at a time. Example: Left 1250 with a 600 px area gives
                // 1250/500*500 = 1000.
                p.X = 音乐线1.Left / (音乐区.Width - 100) * (音乐区.Width - 100);
                p.Y = Math.Abs(动作层2.AutoScrollPosition.Y);
                音乐区.AutoScrollPosition = p;
                动作层2.AutoScrollPosition = p;
                动作刻度.Left = 动作层2.AutoScrollPosition.X;
            }
            else
            {
                当前时间.Text = Music.GetFormatTime();
                double linePos = Music.Schedule * waveDisplay.Width + 75;
                动作线1.Left = (int)linePos;
                动作背景线1.Left = (int)linePos + 动作层2.AutoScrollPosition.X;
                音乐线1.Left = (int)linePos - 73;
                Point p = 音乐区.AutoScrollPosition;
                p.X = 音乐线1.Left / (音乐区.Width - 100) * (音乐区.Width - 100);
                p.Y = Math.Abs(动作层2.AutoScrollPosition.Y);
                if (p.X > waveDisplay.Width - 音乐区.Width) p.X = waveDisplay.Width - 音乐区.Width + 73;
                音乐区.AutoScrollPosition = p;
                动作层2.AutoScrollPosition = p;
                动作刻度.Left = 动作层2.AutoScrollPosition.X;
            }

            // frame is the one under the play line: 2 px per frame at the current zoom, measured
            // past the preview column. Example: Left 300, column 100, zoom 2 gives frame 50.
            frame = (动作线1.Left - 效果预览.Width) / (2 * 放大倍率);
            // 同步演示 holds Length/fsize frames; a frame past the end wraps to 0 and puts both lines
            // back at their start.
            if (frame < 同步演示.Length / fsize)
            {
            }
            else
            {
                frame = 0;
                动作线1.Left = 动作预览.Width;
                音乐线1.Left = 0;
            }
            有_无 = new byte[fsize];
            动作 = new byte[fsize];
            动作刻度.Left = 动作层2.AutoScrollPosition.X;

            ByteCopy(动作, 0, 同步演示, frame * fsize, fsize);
            // When 进入滑步 is above 0 and 是否跟随动作 is nonzero, the mask stays all zero, so only the
            // 预埋_播放步 values reach the output.
            if (进入滑步 > 0)
            {
                if (是否跟随动作 == 0) ByteCopy(有_无, 0, fugai, frame * fsize, fsize);
            }
            else ByteCopy(有_无, 0, fugai, frame * fsize, fsize);

            // A channel takes the frame value where its mask byte is set, and a nonzero 预埋_播放步
            // value overrides both. Other channels keep whatever DMX512 already held.
            for (int i = 0; i < fsize; i++)
            {
                if (有_无[i] > 0) DMX512[i] = 动作[i];
                if (预埋_播放步[i] > 0) DMX512[i] = 预埋_播放步[i];
            }
            // A Schedule of 1 or more turns the preview off through its own CheckedChanged
            // handler.
            if (Music.Schedule >= 1)
            {
                动作预览.Checked = false;
                动作预览_CheckedChanged(sender, e);
            }
        }

        /// <summary>
        /// Duplicates the effect selected in 非音频列表 (its index is in the list's Tag) and appends it
        /// to 总工程. The table at 24576 holds a 2-byte count, then 2-byte start blocks from 24578.
        /// Effect i spans the blocks from entry i up to entry i+1, and each block is 4096 bytes.
        /// Example: entries 10 and 13 give 3 blocks, bytes 40960 to 53247.
        /// </summary>
        private void 复制ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The effect being edited is written back first, so the copy has its clips as they are now.
            保存块到工程();
            int i = int.Parse(非音频列表.Tag.ToString());
            byte[] effectData = new byte[1];
            int yuan = 0;
            int shu = 0;
            yuan = ByteCopy(yuan, 总工程, 24578 + i * 2, 2);
            shu = ByteCopy(shu, 总工程, 24578 + (i + 1) * 2, 2);
            int blockCount = shu - yuan;
            System.Array.Resize(ref effectData, blockCount * 4096);
            ByteCopy(effectData, 0, 总工程, yuan * 4096, blockCount * 4096);

            string number = (非音频列表.Items.Count + 1).ToString();
            string name = "效果" + number + "(复制)";
            ListViewItem lvi = 非音频列表.Items.Add(number);
            lvi.SubItems.Add(name);
            // The copy's title at 6 takes its listed name, as 保存块到工程 writes it.
            byte[] 标题 = Encoding.Default.GetBytes(name);
            System.Array.Resize(ref 标题, 26);
            ByteCopy(effectData, 6, 标题, 0, 26);

            i = 0;
            // i starts as the effect count; after the increment, reading at 24576 + i*2 gives
            // entry count, which is the end block of the last effect. Example: count 2 with
            // entries [0, 5, 8] puts the copy at block 8 and writes entry 3 = 11, and the count
            // becomes 3.
            i = ByteCopy(i, 总工程, 24576, 2);
            yuan = 0;
            // Adds one table entry: the new effect starts where the last one ended and takes blockCount
            // blocks. The data is then appended after resizing.
            i++;
            yuan = ByteCopy(yuan, 总工程, 24576 + i * 2, 2);
            ByteCopy(总工程, 24576 + (i + 1) * 2, yuan + blockCount, 2);
            ByteCopy(总工程, 24576, i, 2);
            // The array grows by the copy's size before the data is written at block yuan.
            System.Array.Resize(ref 总工程, 总工程.Length + blockCount * 4096);
            ByteCopy(总工程, yuan * 4096, effectData, 0, blockCount * 4096);
        }

        /// <summary>
        /// Opens the 中心偏移 dialog modally with this form passed in.
        /// </summary>
        private void 偏移设置_Click(object sender, EventArgs e)
        {
            中心偏移 dialog = new 中心偏移(this);
            dialog.ShowDialog();
        }

        private void button28_Click(object sender, EventArgs e)
        {

        }

    }
}
