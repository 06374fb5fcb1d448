/*
 * Event handlers for the visual editor's main form. They cover nudging timeline clips with the
 * arrow keys, adding the selected fixtures to the current material and to selected material files,
 * editing and adding fixture records, driving the dimmer sliders, renaming and copying materials,
 * and importing colour channels into a slide material. Most of them read and write two shared byte
 * buffers. 素材文件 keeps the step count at byte 32, the fixture count at 33, two-byte fixture
 * addresses from 48, channel types from 176 and 1024-byte steps from 1024. 配置 keeps the fixture
 * count at byte 3 and 64-byte fixture records from offset 64. Fixture names start with a group
 * letter and a one-based address before the first '-'. They are stored zero-based, with 512 added
 * for each group letter after A.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {




        /// <summary>
        /// Moves the action-layer clip held in 微调.Tag one step left or right. Collisions with clips
        /// on the same row are resolved first, then the result is snapped to the grid and kept
        /// inside the layer, and finally the timing guide lines are moved to the clip's new edges.
        /// </summary>
        private void 微调_KeyDown(object sender, KeyEventArgs e)
        {

            // Nothing is selected for nudging until a Label has been stored in 微调.Tag; every cast
            // below relies on it being a Label.
            if (微调.Tag != null)
            {

                // The step grows with the zoom factor, for example 放大倍率 3 gives a 6-pixel step.
                // The same value is reused below as the grid size.
                int 临时朔动 = 2 * 放大倍率;
                int 临时X = ((Label)微调.Tag).Left;

                // Only Left and Right change the position. Any other key leaves 临时X at the current
                // Left, so the clip is re-snapped and the guide lines are shown without moving it.
                switch (e.KeyCode)
                {
                    case Keys.Left: //左
                        临时X = ((Label)微调.Tag).Left - 临时朔动;
                        break;
                    case Keys.Right: //右
                        临时X = ((Label)微调.Tag).Left + 临时朔动;
                        break;
                    default:
                        break;
                }

                // Index 0 is the proposed left edge, 1 the row (Top) and 2 the proposed right
                // edge, all in layer pixels.
                int[] 临时位置 = new int[4];

                临时位置[0] = ((Label)微调.Tag).Left;
                临时位置[1] = ((Label)微调.Tag).Top;
                临时位置[2] = ((Label)微调.Tag).Left + ((Label)微调.Tag).Width;

                临时位置[0] = 临时X;
                临时位置[2] = 临时X + ((Label)微调.Tag).Width;

                // Only Label children of the action layer count as clips that can block the move.
                List<Control> 同级素材列表 = new List<Control>();
                foreach (Control clip in 动作层背景.Controls)
                { if (clip is Label) { 同级素材列表.Add(clip); } }

                bool 能移动 = true;

                foreach (Control clip in 同级素材列表)
                {
                    // Only clips on exactly the same row are checked. A clip whose Text equals the
                    // moved clip's Text is skipped, which is also how the moved clip excludes
                    // itself.
                    if (clip.Top == 临时位置[1] && ((Label)微调.Tag).Text != clip.Text)
                    {
                        // Another clip's left edge falls inside the proposed span, so the moved
                        // clip is placed to end exactly where that clip starts. Only the first
                        // clip that matches is handled, because of the break.
                        if (clip.Left > 临时位置[0] && clip.Left < 临时位置[2])
                        {
                            临时位置[0] = clip.Left - ((Label)微调.Tag).Width;
                            break;
                        }


                        // Another clip's right edge falls inside the span, so the moved clip is
                        // placed to start where that clip ends.
                        if (clip.Left + clip.Width > 临时位置[0] && clip.Left + clip.Width < 临时位置[2])
                        {
                            临时位置[0] = clip.Left + clip.Width;
                            break;
                        }
                        // The other clip covers the whole proposed span on both sides, so the move
                        // is refused and the clip stays where it was.
                        if (clip.Left < 临时位置[0] && clip.Left + clip.Width > 临时位置[2])
                        {
                            能移动 = false;
                            break;
                        }
                        // The other clip lies strictly inside the proposed span, so the move is
                        // refused.
                        if (clip.Left > 临时位置[0] && clip.Left + clip.Width < 临时位置[2])
                        {
                            能移动 = false;
                            break;
                        }
                    }
                }


                if (能移动)
                {
                    // Snapping runs after any collision adjustment. It uses a grid that starts at
                    // x = 75 and truncates toward it. For a step of 4, x = 85 gives ((85 - 75) /
                    // 4) * 4 + 75 = 83. The clamps that follow then keep the clip right of 动作预览,
                    // below row 0 and above row 30.
                    临时位置[0] = ((临时位置[0] - 75) / 临时朔动) * 临时朔动 + 75;//修正动作层微调对齐
                    //左超出边界
                    if (临时位置[0] < 动作预览.Width) { 临时位置[0] = 动作预览.Width; }
                    //下超出边界
                    if (临时位置[1] / 动作刻度.Height > 29) { 临时位置[1] = 动作刻度.Height * 29 + 2; }
                    //上超出边界
                    if (临时位置[1] < 0) { 临时位置[1] = 2; }

                    ((Label)微调.Tag).Left = 临时位置[0];
                    ((Label)微调.Tag).Top = 临时位置[1];
                }


                //显示对时虚线
                动作线1.Visible = true;
                动作背景线1.Visible = true;
                音乐线1.Visible = true;
                音乐线2.Visible = true;
                动作线2.Visible = true;
                动作背景线2.Visible = true;
                //动画开始
                动作线1.Left = ((Label)微调.Tag).Left;
                // The background guide line is shifted by 动作层2's AutoScrollPosition.X, which is
                // zero or negative when the layer is scrolled, so the line follows the visible
                // position rather than the content position.
                动作背景线1.Left = ((Label)微调.Tag).Left + 动作层2.AutoScrollPosition.X;
                // The music guide lines sit 73 pixels left of the clip edges, to match the music
                // track's own coordinate origin.
                音乐线1.Left = ((Label)微调.Tag).Left - 73;
                //动画结束
                动作线2.Left = ((Label)微调.Tag).Width + ((Label)微调.Tag).Left; ;
                动作背景线2.Left = ((Label)微调.Tag).Width + ((Label)微调.Tag).Left + 动作层2.AutoScrollPosition.X;
                音乐线2.Left = ((Label)微调.Tag).Width + ((Label)微调.Tag).Left - 73;

            }


        }



        /// <summary>
        /// Effect-layer counterpart of 微调_KeyDown, working on the clip in 微调效果层.Tag and the effect
        /// layer's labels, with the same collision rules and the same clamps against 动作预览 and 动作刻度.
        /// </summary>
        private void 微调效果层_KeyDown(object sender, KeyEventArgs e)
        {

            if (微调效果层.Tag != null)
            {
                int 临时X = ((Label)微调效果层.Tag).Left;

                switch (e.KeyCode)
                {
                    case Keys.Left: //左
                        // The effect layer moves in steps of 4 × 放大倍率, twice the action-layer
                        // step.
                        临时X = ((Label)微调效果层.Tag).Left - 4 * 放大倍率;
                        break;
                    case Keys.Right: //右
                        临时X = ((Label)微调效果层.Tag).Left + 4 * 放大倍率;
                        break;
                    default:
                        break;
                }

                int[] 临时位置 = new int[4];

                临时位置[0] = ((Label)微调效果层.Tag).Left;
                临时位置[1] = ((Label)微调效果层.Tag).Top;
                临时位置[2] = ((Label)微调效果层.Tag).Left + ((Label)微调效果层.Tag).Width;

                临时位置[0] = 临时X;
                临时位置[2] = 临时X + ((Label)微调效果层.Tag).Width;

                List<Control> 同级素材列表 = new List<Control>();
                foreach (Control clip in 效果层背景.Controls)
                { if (clip is Label) { 同级素材列表.Add(clip); } }

                bool 能移动 = true;

                foreach (Control clip in 同级素材列表)
                {
                    if (clip.Top == 临时位置[1] && ((Label)微调效果层.Tag).Text != clip.Text)
                    {
                        if (clip.Left > 临时位置[0] && clip.Left < 临时位置[2])
                        {
                            临时位置[0] = clip.Left - ((Label)微调效果层.Tag).Width;
                            break;
                        }


                        if (clip.Left + clip.Width > 临时位置[0] && clip.Left + clip.Width < 临时位置[2])
                        {
                            临时位置[0] = clip.Left + clip.Width;
                            break;
                        }
                        if (clip.Left < 临时位置[0] && clip.Left + clip.Width > 临时位置[2])
                        {
                            能移动 = false;
                            break;
                        }
                        if (clip.Left > 临时位置[0] && clip.Left + clip.Width < 临时位置[2])
                        {
                            能移动 = false;
                            break;
                        }
                    }
                }


                if (能移动)
                {
                    // Unlike the action layer, the grid here is fixed at 2 pixels from x = 75
                    // rather than the move step. For example, x = 80 snaps to ((80 - 75) / 2) * 2
                    // + 75 = 79.
                    临时位置[0] = ((临时位置[0] - 75) / 2) * 2 + 75;//修正动作层微调对齐


                    //左超出边界
                    if (临时位置[0] < 动作预览.Width) { 临时位置[0] = 动作预览.Width; }
                    //下超出边界
                    if (临时位置[1] / 动作刻度.Height > 29) { 临时位置[1] = 动作刻度.Height * 29 + 2; }
                    //上超出边界
                    if (临时位置[1] < 0) { 临时位置[1] = 2; }

                    ((Label)微调效果层.Tag).Left = 临时位置[0];
                    ((Label)微调效果层.Tag).Top = 临时位置[1];
                }

                //显示对时虚线
                效果线1.Visible = true;
                // Only the effect and music guide lines are updated; the action-layer lines keep
                // their last positions.
                音乐线1.Visible = true;
                音乐线2.Visible = true;
                效果线2.Visible = true;
                //动画开始
                效果线1.Left = ((Label)微调效果层.Tag).Left;
                音乐线1.Left = ((Label)微调效果层.Tag).Left - 73;
                //动画结束
                效果线2.Left = ((Label)微调效果层.Tag).Width + ((Label)微调效果层.Tag).Left;
                音乐线2.Left = ((Label)微调效果层.Tag).Width + ((Label)微调效果层.Tag).Left - 73;

            }
        }

        /// <summary>
        /// Adds the fixtures marked in 灯具组 to the open material's address table. When several
        /// materials are selected in one of the material lists, it also merges the same addresses
        /// into each of their files on disk. It then reloads the selected-fixture list.
        /// </summary>
        private void button37_Click_1(object sender, EventArgs e)
        {
            if (LightGroup.SelectedItems.Count > 0)
            {

                List<Control> tmplight = new List<Control>();
                // Only the first 配置[3] fixtures are considered, and a fixture is used when column
                // 0 of its 灯具组 row is 1.
                for (int i = 0; i < 配置[3]; i++)
                {
                    if (灯具组[i, 0] == 1)
                    {
                        tmplight.Add((Control)light[i]);
                    }
                }

                // LINQ OrderBy is a stable sort, so sorting by Y and then by X leaves X as the
                // main order, with Y breaking ties between fixtures in the same column.
                tmplight = tmplight.OrderBy(o => o.Bounds.Y).ToList();
                tmplight = tmplight.OrderBy(o => o.Bounds.X).ToList();

                int tmpcount = 素材文件[33];
                for (int i = 0; i < tmplight.Count; i++)
                {
                    // The name is parsed into a zero-based address. For example, "B012-x" gives
                    // "B012", then "012", then 12 - 1 = 11, and group B adds 512 to make 523. A
                    // name without '-' or without digits makes Substring or int.Parse throw.
                    string tmplabel = tmplight[i].Name.Replace(" ", "");
                    string tmpgroupid = tmplabel.Substring(0, 1);
                    tmplabel = tmplabel.Substring(0, tmplabel.IndexOf('-'));
                    tmplabel = System.Text.RegularExpressions.Regex.Replace(tmplabel, @"[^\d]*", "");
                    int tmpaddr = int.Parse(tmplabel) - 1;
                    if (tmpgroupid == "B") tmpaddr += 512;
                    if (tmpgroupid == "C") tmpaddr += 1024;
                    if (tmpgroupid == "D") tmpaddr += 1536;
                    //检测已选列表
                    bool tmprepeat = false;
                    // Each entry in the table is two bytes read with ByteCopy, and only the first
                    // tmpcount entries are compared. An address that is already present is not
                    // added a second time.
                    for (int k = 0; k < tmpcount; k++)
                    {
                        int tmpstored = 0;
                        tmpstored = ByteCopy(tmpstored, 素材文件, 48 + k * 2, 2);

                        if (tmpstored == tmpaddr)
                        {
                            tmprepeat = true;
                            break;
                        }
                    }
                    // The address table (48..175) holds 64 fixtures; more would overwrite the
                    // channel types at 176.
                    if (!tmprepeat && tmpcount < 64)
                    {
                        ByteCopy(素材文件, 48 + tmpcount * 2, tmpaddr, 2);
                        tmpcount++;
                    }

                }
                // The updated count is written back after all fixtures are processed, so the table
                // and byte 33 stay in step. A count of at most 64 fits in the byte.
                素材文件[33] = (byte)tmpcount;

                // Files are only touched when more than one item is selected in the action, effect
                // or slide lists, or in the macro list. With a single selection only the in-memory
                // material above is changed.
                if (!(动作层素材2.SelectedItems.Count <= 1 && 效果层素材2.SelectedItems.Count <= 1 && 滑步跑马素材2.SelectedItems.Count <= 1) || 宏素材.SelectedItems.Count > 1)
                {
                    // 选中素材列表 (1 to 4) picks both the list and the file extension. Any other value
                    // leaves an empty ListView, so the loop does nothing.
                    ListView tmpsucai = new ListView();
                    if (选中素材列表 == 1) { tmpsucai = 动作层素材2; }
                    if (选中素材列表 == 2) { tmpsucai = 效果层素材2; }
                    if (选中素材列表 == 3) { tmpsucai = 滑步跑马素材2; }
                    if (选中素材列表 == 4) { tmpsucai = 宏素材; }

                    int num = tmpsucai.SelectedItems.Count;
                    for (int i = 0; i < num; i++)
                    {
                        string tmpname = "";
                        if (选中素材列表 == 1) { tmpname = 动作层素材2.SelectedItems[i].SubItems[1].Text; tmpname += ".SOM"; }
                        if (选中素材列表 == 2) { tmpname = 效果层素材2.SelectedItems[i].SubItems[1].Text; tmpname += ".SOE"; }
                        if (选中素材列表 == 3) { tmpname = 滑步跑马素材2.SelectedItems[i].SubItems[1].Text; tmpname += ".SOS"; }
                        if (选中素材列表 == 4) { tmpname = 宏素材.SelectedItems[i].SubItems[1].Text; tmpname += ".SOB"; }

                        OpenFileDialog TmpfilDlg = new OpenFileDialog();
                        // The dialog is never shown; it only holds the path. Macro materials live
                        // under 根目录\宏素材, and the others in a 素材 folder beside 文件路径.
                        TmpfilDlg.FileName = (选中素材列表 == 4 ? 根目录 + "\\宏素材\\" : System.IO.Path.GetDirectoryName(文件路径) + "\\素材\\") + tmpname;


                        byte[] tmpdata = new byte[1];

                        // path of the file
                        string filename = TmpfilDlg.FileName;
                        // OpenOrCreate means a missing material file is created empty rather than
                        // raising an error, and the empty case is caught just below.
                        using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                        {
                            tmpdata = new byte[fs.Length];
                            int pos = fs.Read(tmpdata, 0, (int)fs.Length);
                            fs.Close();

                            // An empty file ends the whole handler at once, so later selected
                            // files are skipped and 加载已选灯具 is not called.
                            if (tmpdata.Length == 0) return;

                            // The existing count in this file is its own byte 33.
                            tmpcount = tmpdata[33];
                            // Same address parsing and duplicate check as above, applied to this
                            // file's own table and with its own limit of 64 entries.
                            for (int j = 0; j < tmplight.Count; j++)
                            {

                                string tmplabel = tmplight[j].Name.Replace(" ", "");
                                string tmpgroupid = tmplabel.Substring(0, 1);
                                tmplabel = tmplabel.Substring(0, tmplabel.IndexOf('-'));
                                tmplabel = System.Text.RegularExpressions.Regex.Replace(tmplabel, @"[^\d]*", "");
                                int tmpaddr = int.Parse(tmplabel) - 1;
                                if (tmpgroupid == "B") tmpaddr += 512;
                                if (tmpgroupid == "C") tmpaddr += 1024;
                                if (tmpgroupid == "D") tmpaddr += 1536;
                                //检测已选列表
                                bool tmprepeat = false;
                                for (int k = 0; k < tmpcount; k++)
                                {
                                    int tmpstored = 0;
                                    tmpstored = ByteCopy(tmpstored, tmpdata, 48 + k * 2, 2);

                                    if (tmpstored == tmpaddr)
                                    {
                                        tmprepeat = true;
                                        break;
                                    }
                                }
                                if (!tmprepeat && tmpcount < 64)
                                {
                                    ByteCopy(tmpdata, 48 + tmpcount * 2, tmpaddr, 2);
                                    tmpcount++;
                                }

                            }
                            tmpdata[33] = (byte)tmpcount;

                        }
                        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(filename);
                        //写入相应文件
                        System.Windows.Forms.SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.FileName = filename;
                        byte[] writebyte = new byte[saveFileDialog.FileName.Length];


                        // FileMode.Create truncates the file, and the whole modified buffer is
                        // written back in a single Write.
                        System.IO.FileStream fsw = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                        // 步骤一：获取输入内容
                        int 占用;
                        // Byte 34 takes the number typed in 占用通道. Text that does not parse stores
                        // 0, and the cast keeps only the low 8 bits, so 300 becomes 44.
                        if (int.TryParse(占用通道.Text, out 占用)) tmpdata[34] = (byte)占用; else tmpdata[34] = 0;

                        fsw.Write(tmpdata, 0, tmpdata.Length);
                        // 步骤三：关闭流
                        fsw.Close();
                    }
                }

            }
            // Runs whether or not anything was selected, so the list reflects the in-memory table
            // after any change.
            加载已选灯具();
        }

        private void 动作预览_CheckedChanged_2(object sender, EventArgs e)
        {
        }

        private void 动作层背景_Scroll(object sender, ScrollEventArgs e)
        {
            // Moves the background start line by the current scroll offset of 动作层2 on each scroll
            // event.
            动作背景线1.Left = 动作背景线1.Left + 动作层2.AutoScrollPosition.X;
        }

        private void trackBar1_Scroll(object sender, EventArgs e)
        {

            // All 24 scenes are scanned, and only scenes with flag 1 in column 0 take the current
            // values of the 12 dimmer sliders. The relay data is then sent once for the whole
            // update.
            for (int scene = 0; scene < 24; scene++)
            {
                if (场景参数[scene, 0] == 1)
                {
                    int ch = 0;
                    while (ch < 12)
                    {
                        场景调光参数[scene, ch] = (byte)调光T[ch].Value;

                        ch++;
                    }
                }

            }
            发送继电器数据();
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            // Keeps the 12 value labels showing the same numbers as the 12 sliders.
            for (int i = 0; i < 12; i++)
            {
                调光value[i].Text = 调光T[i].Value.ToString();
            }

        }

        private void button40_Click(object sender, EventArgs e)
        {
            // The button's caption is the only open or closed state, so both captions here must
            // match the designer text exactly or the toggle stops working.
            if (button40.Text == "打开调光窗口")
            {
                button40.Text = "关闭调光窗口";
                调光页.Visible = true;
            }
            else
            {
                button40.Text = "打开调光窗口";
                调光页.Visible = false;
            }
        }

        private void label4_Click(object sender, EventArgs e)
        {
            禁止添加(false);
        }

        private void 动作层背景_Click(object sender, EventArgs e)
        {
            // The selection is cleared only when _suppressClick is set. Each clip is visually
            // deselected before the list is emptied.
            if (_suppressClick)
            {
                foreach (Label clip in 素材选中表)
                {
                    素材取消选中(clip);
                }
                素材选中表.Clear();

            }
        }

        private void button41_Click(object sender, EventArgs e)
        {
            // checkBox2 is unchecked on this form while the dialog is open. It is checked on the
            // dialog instead, after its configuration has been loaded, and then restored here once
            // the dialog closes.
            Boolean tempcbule = false;

            if (checkBox2.Checked)
            {
                checkBox2.Checked = false;
                tempcbule = true;
            }

            灯具配置2048 Group = new 灯具配置2048(this);

            Group.灯具.Tag = 灯具.Tag;
            Group.地址分组.Text = 地址分组.Text;
            Group.灯具.Text = 灯具.Text;
            Group.地址.Text = 地址.Text;
            Group.间隔地址.Text = 间隔地址.Text;
            Group.配置移动区.Width = 配置移动区.Width;
            Group.配置移动区.Height = 配置移动区.Height;
            // The dialog works on its own copy of the 12288-byte configuration. ByteCopy takes the
            // destination first here, so this copies this form's data into the dialog.
            ByteCopy(Group.配置, 0, 配置, 0, 12288);
            Group.打开灯具配置();

            if (tempcbule) Group.checkBox2.Checked = true;

            Group.ShowDialog();
            // ShowDialog blocks, so the copy back and the reload only happen after the dialog
            // closes. The dialog's configuration is taken back however it was closed.
            ByteCopy(配置, 0, Group.配置, 0, 12288);
            打开灯具配置();
            if (tempcbule) checkBox2.Checked = true;
        }



        private void 动作层_Paint_1(object sender, PaintEventArgs e)
        {

        }

        private void 预埋_TextChanged(object sender, EventArgs e)
        {
            byte tmpvalue;
            // Stores the delay value at byte 45 of the material. Text that is empty or outside 0
            // to 255 fails TryParse and leaves the old byte in place.
            if (byte.TryParse(预埋.Text, out tmpvalue)) 素材文件[45] = tmpvalue;
        }

        private void 预埋_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits '0' to '9' (48 to 57) are accepted. Backspace (8) is then re-allowed, and
            // every other character is swallowed.
            if (e.KeyChar < 48 || e.KeyChar > 57)//不合法字符：非数字
            {
                e.Handled = true;
            }
            if (e.KeyChar == 8)//退格符：数字、退格符都不会为 true
            {
                e.Handled = false;
            }
        }

        private void 动作层背景_Paint_2(object sender, PaintEventArgs e)
        {

        }

        private void 修改灯库ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The context menu's Tag holds text whose digits, taken alone, give the index into
            // light. For example, a Tag of "light12" gives 12.
            int tmpindex = Convert.ToInt32(System.Text.RegularExpressions.Regex.Replace(contextMenuStrip1.Tag.ToString(), @"[^\d]*", ""));

            string tmpname = light[tmpindex].Name;

            textBox2.Text = tmpname;
            tmpname = tmpname.Replace(" ", "");
            string tmpgroupid = tmpname.Substring(0, 1);
            tmpname = tmpname.Substring(0, tmpname.IndexOf('-'));
            tmpname = System.Text.RegularExpressions.Regex.Replace(tmpname, @"[^\d]*", "");
            // Unlike the other parsers this keeps the address one-based, so the comparison below
            // adds 1 to the stored zero-based value.
            int tmpaddr = int.Parse(tmpname);
            textBox1.Text = tmpname;
            灯库地址分组.Text = tmpgroupid;
            if (tmpgroupid == "B") tmpaddr += 512;
            if (tmpgroupid == "C") tmpaddr += 1024;
            if (tmpgroupid == "D") tmpaddr += 1536;

            // Searches the fixture records (64 bytes each, starting at 64) for the one whose
            // two-byte address at offset 16 matches. It loads that record's channel count (byte
            // 18) and channel types (from byte 20) into 临时灯库 for editing.
            for (int n = 0; n < 配置[3]; n++)
            {
                int tmpstored = 0;
                tmpstored = ByteCopy(tmpstored, 配置, 64 + 64 * n + 16, 2);

                if (tmpaddr == tmpstored + 1)
                {
                    byte[] tmprecord = new byte[64];
                    ByteCopy(tmprecord, 0, 配置, 64 + 64 * n, 64);
                    临时属性.Items.Clear();
                    // 临时灯库 follows the library file layout: channel count at index 3 and channel
                    // types from index 4.
                    临时灯库 = new byte[255];
                    int tmpch = tmprecord[18];
                    临时灯库[3] = tmprecord[18];
                    comboBox4.Text = tmpch.ToString();
                    for (int ch = 0; ch < tmpch; ch++)
                    {
                        临时灯库[4 + ch] = tmprecord[ch + 20];
                    }
                    加载临时属性();
                    break;
                }
            }
            // The editor is shown on tab 4, and button42 is revealed so the edited channels can be
            // written back.
            tabControl1.SelectedIndex = 4;

            button42.Visible = true;
        }

        private void button42_Click(object sender, EventArgs e)
        {

            // Keeps only the part of the edited name from its first '-' on, with the non-word
            // characters removed. For example, "A001--PAR 64" becomes "PAR64". That text is then
            // compared with the matching part of each record's 13-byte name.
            string tmpname = textBox2.Text;
            tmpname = tmpname.Replace(" ", "");
            string tmpgroupid = tmpname.Substring(0, 1);//灯库地址分组
            tmpname = tmpname.Substring(tmpname.IndexOf('-'));
            tmpname = System.Text.RegularExpressions.Regex.Replace(tmpname, "[\\W]", "");

            for (int n = 0; n < 配置[3]; n++)
            {
                byte[] tmpbytes = new byte[13];
                ByteCopy(tmpbytes, 0, 配置, 64 + 64 * n, 13);
                // The record name is decoded with the system default code page, the same encoding
                // used when names are written in 双击事件_Tick.
                string tmpstr = System.Text.Encoding.Default.GetString(tmpbytes);
                tmpstr = tmpstr.Substring(tmpstr.IndexOf('-'));
                tmpstr = System.Text.RegularExpressions.Regex.Replace(tmpstr, "[\\W]", "");
                int tmpstrlen = tmpstr.Length;
                int tmplen = tmpname.Length;
                tmplen = Math.Min(tmpstrlen, tmplen);
                // Names match when their shorter length agrees. Every matching record is updated,
                // not just the one that was opened for editing.
                if (tmpstr.Substring(0, tmplen) == tmpname.Substring(0, tmplen))
                {
                    byte[] tmprecord = new byte[64];
                    ByteCopy(tmprecord, 0, 配置, 64 + 64 * n, 64);


                    int tmpch = 0;
                    tmpch = 临时灯库[3];
                    // The channel count goes into record bytes 18 and 19, and the channel types
                    // into bytes 20 and up. The rest of the record is written back unchanged.
                    ByteCopy(tmprecord, 18, tmpch, 2);
                    for (int ch = 0; ch < tmpch; ch++)
                    {
                        tmprecord[20 + ch] = 临时灯库[4 + ch];
                    }


                    ByteCopy(配置, 64 + 64 * n, tmprecord, 0, 64);
                }

            }

            tabControl1.SelectedIndex = 0;


        }

        private void 间隔地址_TextChanged(object sender, EventArgs e)
        {
            冲突分析();
        }

        private void 更新内容ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            更新内容 frm = new 更新内容();
            frm.版本号.Text = 视觉版本号;
            frm.ShowDialog();

        }

        private void 配置移动区_MouseDoubleClick(object sender, MouseEventArgs e)
        {

            // A double-click only arms the 双击事件 timer, and the fixture is added on its next tick.
            // This needs a fixture type to be chosen and label4 to be hidden.
            if (灯具.Text != "" & !label4.Visible)
            {
                双击事件.Enabled = true;
            }
        }



        private void 清除所有灯具ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult result;
            result = MessageBox.Show("是否确认清除所有灯具,分组信息", "清除确认", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                //清除灯具
                配置 = new byte[12288];
                // 配置 was just replaced by a new zeroed array, so the fixture count at byte 3 is 0
                // and every record and group is gone before the reload.
                打开灯具配置();
            }
        }

        private void 配置移动区_Paint_1(object sender, PaintEventArgs e)
        {

        }

        private void 双击事件_Tick(object sender, EventArgs e)
        {

            // The record name is the address padded to three digits, two dashes and the fixture
            // type. For example, 地址 "7" with type "PAR" gives "007--PAR".
            string tmpname = int.Parse(地址.Text).ToString("D3") + "--" + 灯具.Text;
            byte[] result = System.Text.Encoding.Default.GetBytes(tmpname);
            byte[] 临时灯具文件 = new byte[64];


            // 灯具.Tag holds the library file path. Only its first 64 bytes are read: the channel
            // count at byte 3 and the channel types from byte 4.
            using (System.IO.FileStream fs = new System.IO.FileStream(灯具.Tag.ToString(), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
            {
                // read bytes from file stream into byte array, 
                //not byte by byte.
                byte[] tmp灯库 = new byte[64];
                int pos = fs.Read(tmp灯库, 0, tmp灯库.Length);

                Point 位置 = Control.MousePosition;//获取当前鼠标指针位置
                Point clientPos = 配置移动区.PointToClient(位置);//将屏幕坐标转换成当前控件坐标

                // The mouse position is converted to a grid cell of the 配置移动区 area, for example x
                // = 130 with DW = 40 gives column 3.
                int tmpCX = clientPos.X / 配置移动区.DW;
                int tmpCY = clientPos.Y / 配置移动区.DH;

                ByteCopy(临时灯具文件, 0, result, 0, result.Length);//写入名称


                byte[] tmpgroup = System.Text.Encoding.Default.GetBytes(地址分组.Text);//写入地址
                临时灯具文件[13] = tmpgroup[0];
                临时灯具文件[14] = 0;

                临时灯具文件[15] = 0;

                // The group letter sets the 512-address block, and the stored address is
                // zero-based. For example, 'B' (66) with 地址 10 gives (66 - 65) * 512 + 10 - 1 =
                // 521.
                int tmpaddr = ((int)临时灯具文件[13] - 65) * 512;
                ByteCopy(临时灯具文件, 16, tmpaddr + int.Parse(地址.Text) - 1, 2);


                临时灯具文件[18] = tmp灯库[3];//写入通道

                ByteCopy(临时灯具文件, 20, tmp灯库, 4, (int)tmp灯库[3]);


                // The count is raised first, so writing at count × 64 puts the new record at 64 +
                // 64 × (count - 1), right after the existing records.
                配置[3] = (byte)(配置[3] + 1);
                ByteCopy(配置, 配置[3] * 64, 临时灯具文件, 0, 64);

                添加一个灯具(tmpCX, tmpCY);
                fs.Close();

                // The next address is the current one plus the step in 间隔地址, ready for the next
                // fixture.
                地址.Text = (int.Parse(地址.Text) + int.Parse(间隔地址.Text)).ToString();

            }

            // Steps up from that address and stops at the first one where label4 is hidden after
            // the assignment. If none is found before 512, 地址 is left at 511, and a start of 512
            // or more is left as it is.
            int tmpstart = int.Parse(地址.Text);
            for (int addr = tmpstart; addr < 512; addr++)
            {
                地址.Text = addr.ToString();
                if (!label4.Visible)
                {
                    break;
                }
            }

            // The timer disables itself, so each double-click adds exactly one fixture.
            双击事件.Enabled = false;
        }

        private void 灯具配置菜单_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void 动作层素材2_MouseDoubleClick(object sender, MouseEventArgs e)
        {

            if (动作层素材2.SelectedItems.Count > 0)
            {
                // The clicked name is placed in contextMenuStrip2.Tag before the rename handler is
                // called, so it has to be set first.
                contextMenuStrip2.Tag = 动作层素材2.SelectedItems[0].SubItems[1].Text;
                重命名ToolStripMenuItem_Click(sender, e);
            }


        }

        private void 效果层素材2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (效果层素材2.SelectedItems.Count > 0)
            {
                contextMenuStrip2.Tag = 效果层素材2.SelectedItems[0].SubItems[1].Text;
                重命名ToolStripMenuItem_Click(sender, e);

            }
        }

        private void 滑步跑马素材2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (滑步跑马素材2.SelectedItems.Count > 0)
            {
                contextMenuStrip2.Tag = 滑步跑马素材2.SelectedItems[0].SubItems[1].Text;
                重命名ToolStripMenuItem_Click(sender, e);
            }
        }

        private void 宏素材_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (宏素材.SelectedItems.Count > 0)
            {
                contextMenuStrip2.Tag = 宏素材.SelectedItems[0].SubItems[1].Text;
                重命名ToolStripMenuItem_Click(sender, e);
            }
        }

        private void 效果层背景_Click(object sender, EventArgs e)
        {
            if (_suppressClick)
            {
                foreach (Control clip in 素材选中表)
                {
                    素材取消选中(clip);
                }
                素材选中表.Clear();

            }
        }

        private void 关于ToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void 多选保持相对位置复制ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The selection is sorted by Left so that its first entry is the leftmost clip, which
            // anchors the offset. The method needs at least one selected clip.
            素材选中表 = 素材选中表.OrderBy(o => o.Left).ToList();
            // Collects the distinct rows (Top values) that the selected clips occupy.
            HashSet<int> piantous = new HashSet<int>();
            foreach (Label tmpitem in 素材选中表)
            {
                piantous.Add(tmpitem.Top);
            }
            Label tmptag = new Label();
            tmptag = (Label)素材删除.Tag;
            int tmpleft = 0;
            // On the layer that holds 素材删除.Tag, finds the furthest right edge (Left + Width) among
            // clips with text and a positive width on any of those rows. If the tagged label is on
            // neither layer, tmpleft stays 0.
            if (tmptag.Parent == 动作层背景)
            {
                List<Control> labels = new List<Control>();
                foreach (Control ctrl in 动作层背景.Controls)
                {
                    if (ctrl is Label)
                    {
                        labels.Add(ctrl);
                    }
                }
                foreach (Label lbl in labels)
                {
                    if (lbl.Text != "" && lbl.Width > 0)
                    {
                        foreach (int top in piantous)
                        {
                            if (lbl.Top == top)
                            {

                                int tmplength = lbl.Left + lbl.Width;
                                if (tmpleft < tmplength)
                                {
                                    tmpleft = tmplength;
                                }

                            }
                        }
                    }
                }
            }

            if (tmptag.Parent == 效果层背景)
            {
                List<Control> labels = new List<Control>();
                foreach (Control ctrl in 效果层背景.Controls)
                {
                    if (ctrl is Label)
                    {
                        labels.Add(ctrl);
                    }
                }
                foreach (Label lbl in labels)
                {
                    if (lbl.Text != "" && lbl.Width > 0)
                    {
                        foreach (int top in piantous)
                        {
                            if (lbl.Top == top)
                            {
                                int tmplength = lbl.Left + lbl.Width;
                                if (tmpleft < tmplength)
                                {
                                    tmpleft = tmplength;
                                }

                            }
                        }
                    }
                }
            }
            // The offset moves the leftmost clip to that right edge. For example, clips at 100 and
            // 140 with a furthest edge of 300 give an offset of 200, so the copies land at 300 and
            // 340 and keep their spacing.
            int tmpoffset = tmpleft - 素材选中表[0].Left;
            // The loop removes from and adds to 素材选中表, so it walks a separate snapshot of the
            // list.
            List<Control> snapshot = new List<Control>();
            foreach (Label clip in 素材选中表)
                snapshot.Add(clip);
            foreach (Label clip in snapshot)
            {
                Label tmpcopy = new Label();
                tmpcopy = 复制素材(clip);
                // Each copy is shifted by the same offset, and the selection then moves from the
                // original to the copy.
                tmpcopy.Left = clip.Left + tmpoffset;

                素材取消选中(clip);
                素材选中表.Remove(clip);
                素材选中(tmpcopy);
                素材选中表.Add(tmpcopy);
            }


            snapshot = null;
        }

        private void 配置移动区_Paint_2(object sender, PaintEventArgs e)
        {

        }

        private void 配置移动区_Click(object sender, EventArgs e)
        {
            // Clicking the empty configuration area deselects every selected fixture and empties
            // the list.
            foreach (Control fixture in 灯具选中表)
            {
                素材取消选中(fixture);
            }
            灯具选中表.Clear();
        }

        private void 非音频列表_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (非音频列表.SelectedItems.Count > 0)
            {
                // The rename dialog reads and returns the name through contextMenuStrip2.Tag,
                // which is read back after ShowDialog returns.
                contextMenuStrip2.Tag = 非音频列表.SelectedItems[0].SubItems[1].Text;
                重命名 frm = new 重命名(this);
                frm.ShowDialog();
                string tmpname = contextMenuStrip2.Tag.ToString();
                非音频列表.SelectedItems[0].SubItems[1].Text = tmpname;

                byte[] tmpdata = System.Text.Encoding.Default.GetBytes(tmpname);
                // Array.Resize pads with zeros or cuts the name to exactly 26 bytes, the size of
                // the name field at offset 6 of 效果文件.
                Array.Resize(ref tmpdata, 26);

                ByteCopy(效果文件, 6, tmpdata, 0, 26);
            }


        }

        private void button43_Click(object sender, EventArgs e)
        {


            // A Stack built from the items pushes them in list order, so popping them back in
            // reverses the list.
            Stack<ListViewItem> stack = new Stack<ListViewItem>(已选灯具列表.Items.Cast<ListViewItem>());
            已选灯具列表.Items.Clear();
            while (stack.Count > 0)
            {
                已选灯具列表.Items.Add(stack.Pop());
            }

            // Builds a fresh 128-byte table of 64 two-byte zero-based addresses in the new order.
            // Unused slots stay 0, and the table replaces bytes 48 to 175 of the material. The
            // fixture count at byte 33 is not changed.
            byte[] addrs = new byte[128];
            for (int i = 0; i < 已选灯具列表.Items.Count; i++)
            {
                string tmplabel = 已选灯具列表.Items[i].Text;
                tmplabel = tmplabel.Replace(" ", "");
                string tmpgroupid = tmplabel.Substring(0, 1);
                tmplabel = tmplabel.Substring(0, tmplabel.IndexOf('-'));
                tmplabel = System.Text.RegularExpressions.Regex.Replace(tmplabel, @"[^\d]*", "");
                int tmpaddr = int.Parse(tmplabel);
                if (tmpgroupid == "B") tmpaddr += 512;
                if (tmpgroupid == "C") tmpaddr += 1024;
                if (tmpgroupid == "D") tmpaddr += 1536;
                ByteCopy(addrs, i * 2, tmpaddr - 1, 2);
            }
            ByteCopy(素材文件, 48, addrs, 0, 128);
        }

        private void 获取最新版本ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string url = @"http://www.downloads.example/upload/attachment/NORSALIX2048视觉灯光秀编辑.rar";
            try
            {
                // Process.Start hands the link to the system's default handler.
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // Only this one error code is reported; any other Win32Exception is caught without
                // a message.
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show(noBrowser.Message);
            }
            catch (System.Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }

        private void 导入动作_Click(object sender, EventArgs e)
        {

            // The import works in two clicks. On tab 2 the chosen slide material's index is saved
            // in 导入动作.Tag and the view switches to tab 0. A click on tab 0 then performs the
            // import, and any other tab does nothing. The first click needs an item selected in
            // 滑步跑马素材2.
            switch (素材区.SelectedIndex)
            {
                case 2:
                    导入动作.Tag = 滑步跑马素材2.SelectedItems[0].Index;
                    素材区.SelectedIndex = 0;
                    导入动作.Visible = true;
                    return;
                case 0: break;
                default: return;
            }

            // tmpsteps and tmpcount keep the steps as they were before the selection change below.
            // The rest of the method reads the step and fixture counts from 素材文件 after that
            // change.
            byte[] tmpsteps = new byte[1024 * 6000];
            ByteCopy(tmpsteps, 0, 素材文件, 1024, 1024 * 素材文件[32]);

            int tmpcount = 素材文件[32];

            int 索引 = int.Parse(导入动作.Tag.ToString());


            // Selecting the saved slide item again is what the following code depends on before it
            // writes into 素材文件.
            素材区.SelectedIndex = 2;
            滑步跑马素材2.SelectedItems.Clear();
            滑步跑马素材2.Items[索引].Selected = true;




            byte[] tmpch = new byte[16];
            ByteCopy(tmpch, 0, 素材文件, 176, 16);
            int 最高通道数 = 0;
            bool 颜色换道 = true;
            // Looks for channel type 13 in the 16-slot table at 176. If a 0 comes first, its slot
            // is noted and the flag is cleared. For example, [1, 2, 5, 0, …] stops at slot 3. If
            // neither value is found, the index stays 0 and the flag stays true.
            for (int i = 0; i < 16; i++)
            {
                if (tmpch[i] == 13)
                {
                    最高通道数 = i;
                    break;
                }
                if (tmpch[i] == 0)
                {
                    最高通道数 = i;
                    颜色换道 = false;
                    break;
                }
            }
            // When no type-13 slot exists, types 13 and 14 are written into the first empty slot
            // and the one after it, and the table is saved back into the material.
            if (!颜色换道) { tmpch[最高通道数] = 13; tmpch[最高通道数 + 1] = 14; ByteCopy(素材文件, 176, tmpch, 0, 16); }

            for (int i = 0; i < 16; i++)
            {
                if (tmpch[i] == 13)
                {
                    for (int x = 0; x < 素材文件[32]; x++)
                    {
                        for (int y = 0; y < 素材文件[33]; y++)
                        {
                            // Copies the two channels for each step and fixture, cycling the
                            // source steps with x % tmpcount. Steps are 1024 bytes long starting at
                            // 1024, and each fixture takes 16 bytes.
                            素材文件[1024 + y * 16 + x * 1024 + i] = tmpsteps[y * 16 + x % tmpcount * 1024 + i];
                            素材文件[1024 + y * 16 + x * 1024 + i + 1] = tmpsteps[y * 16 + x % tmpcount * 1024 + i + 1];
                        }
                    }
                }

            }
            // Copies the first 16 bytes of each step, the first fixture's channels, into 临时步数,
            // then refreshes the step list.
            for (int i = 0; i < 素材文件[32]; i++) { ByteCopy(临时步数, i * 16, 素材文件, 1024 + i * 16 * 64, 16); }
            ListSecondStep_点步数();

            // The channel table is given to the track bar, and each selector gets an image. A type
            // v uses image v - 1 (type 13 uses image 12), a type of 0 has no image, and types
            // above 71 use the image at the length of 通道名.
            ByteCopy(lTrackBar1.通道图, 0, 素材文件, 176, 16);
            int tmplastimage = lTrackBar1.通道名.Length - 1;
            for (int i = 0; i < 16; i++)
            {
                if ((素材文件[176 + i] - 1) >= 0)
                {
                    if (素材文件[176 + i] - 1 > 70)
                        单通道选择[i].Image = imageList1.Images[tmplastimage + 1];
                    else
                        单通道选择[i].Image = imageList1.Images[素材文件[176 + i] - 1];
                }
                else
                {
                    单通道选择[i].Image = null;
                }

            }
           

            lTrackBar1.重绘();
        }

        private void 反向素材_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
