using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面
    {
        /// <summary>
        /// ListStep's selection handler: the selected step goes onto the channel strip and out to DMX.
        /// </summary>
        private void ListSecondStep_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListSecondStep_点步数();
        }

        /// <summary>
        /// Shows the selected step of the material being edited. 临时步数 holds 16 bytes per step: the
        /// whole step of an effect or macro, or the chosen fixture's slice of an action or chase step
        /// (已选灯具列表 copies it there). 演示512 then outputs the step from 素材文件 to DMX512.
        /// </summary>
        private void ListSecondStep_点步数()
        {
            if (ListStep.SelectedItems.Count > 0)
            {
                ByteCopy(lTrackBar1.DMX, 0, 临时步数, ListStep.SelectedItems[0].Index * 16, 16);
                lTrackBar1.重绘();
                // Effect and macro steps added, inserted, deleted or pasted live in 临时步数 only;
                // they go into 素材文件, which 演示512 outputs, as the strip's edits do.
                if (选中素材列表 == 2 || 选中素材列表 == 4) 保存步数();
                演示512();
            }
        }

        /// <summary>
        /// Writes the effect being edited (效果选中) back into 总工程 as the pages 读取效果文件 and the
        /// previews read: page 0 is the effect's header (title at 6), [32] the number of frames in the
        /// slide area, [34] the record count, [36] the slide area's first page. The records follow from
        /// 4096, 32 bytes per clip: row id (1..30 action, 31.. effect), start, duration (low at +3, high
        /// at +30), name at +4. The slide area holds one fsize frame per effect step, the effect layer
        /// as 生成点击同步文件 renders it, with a spare frame for each slide page 保存滑步组 puts in.
        /// When the size changes, the later effects and their start pages move with it.
        /// </summary>
        private void 保存块到工程()
        {
            List<Control> 块 = new List<Control>();
            foreach (Control c in 动作层背景.Controls)
            {
                if (c is Label) 块.Add(c);
            }
            foreach (Control c in 效果层背景.Controls)
            {
                if (c is Label) 块.Add(c);
            }
            int 滑步页 = 1 + (块.Count * 32 + 4095) / 4096;
            int 帧数 = 0, 滑步数 = 0;
            byte[] 模块 = new byte[滑步页 * 4096];
            ByteCopy(模块, 0, 效果文件, 0, Math.Min(4096, 效果文件.Length));
            // The title at 6 is the effect's name in 非音频列表 (set by add, duplicate, rename, song link), which open reads back.
            byte[] 标题 = Encoding.Default.GetBytes(非音频列表.Items[效果选中].SubItems[1].Text);
            Array.Resize(ref 标题, 26);
            ByteCopy(模块, 6, 标题, 0, 26);
            for (int i = 0; i < 块.Count; i++)
            {
                bool 效果层 = 块[i].Parent == 效果层背景;
                // Positions are kept unzoomed: 4 px per step on the effect layer, 2 px on the action layer.
                int 起点 = (块[i].Left - 效果预览.Width) / 放大倍率;
                int 时长 = 块[i].Width / 放大倍率 / (效果层 ? 4 : 2);
                模块[4096 + 32 * i] = (byte)(块[i].Top / 效果刻度.Height + (效果层 ? 31 : 1));
                ByteCopy(模块, 4096 + 32 * i + 1, 起点, 2);
                模块[4096 + 32 * i + 3] = (byte)时长;
                模块[4096 + 32 * i + 30] = (byte)(时长 >> 8);
                byte[] 名 = Encoding.Default.GetBytes(块[i].Text);
                Array.Resize(ref 名, 26);
                ByteCopy(模块, 4096 + 32 * i + 4, 名, 0, 26);
                if (效果层)
                {
                    帧数 = Math.Max(帧数, 起点 / 4 + 时长);
                    if (块[i].BackColor == 滑步颜色) 滑步数++;
                }
            }
            帧数 += 滑步数;
            ByteCopy(模块, 32, 帧数, 2);
            ByteCopy(模块, 34, 块.Count, 2);
            ByteCopy(模块, 36, 滑步页, 2);
            Array.Resize(ref 模块, 滑步页 * 4096 + (帧数 * fsize + 4095) / 4096 * 4096);
            if (帧数 > 0)
            {
                生成点击同步文件();
                if (定点演示文件 != null) ByteCopy(模块, 滑步页 * 4096, 定点演示文件, 0, Math.Min(帧数 * fsize, 定点演示文件.Length));
            }
            效果文件 = 模块;

            int 效果数 = 0, 起始 = 0, 结束 = 0, 末页 = 0;
            效果数 = ByteCopy(效果数, 总工程, 24576, 2);
            起始 = ByteCopy(起始, 总工程, 24578 + 效果选中 * 2, 2);
            结束 = ByteCopy(结束, 总工程, 24578 + (效果选中 + 1) * 2, 2);
            末页 = ByteCopy(末页, 总工程, 24578 + 效果数 * 2, 2);
            int 新增页数 = 模块.Length / 4096 - (结束 - 起始);
            // An effect just added (添加一个效果) may end past the buffer; its pages start empty.
            if (总工程.Length < 末页 * 4096) Array.Resize(ref 总工程, 末页 * 4096);
            byte[] 后继 = new byte[(末页 - 结束) * 4096];
            ByteCopy(后继, 0, 总工程, 结束 * 4096, 后继.Length);
            // The project ends with the last effect: a slide group appended by an earlier save is dropped here.
            Array.Resize(ref 总工程, (末页 + 新增页数) * 4096);
            ByteCopy(总工程, 起始 * 4096, 模块, 0, 模块.Length);
            ByteCopy(总工程, (结束 + 新增页数) * 4096, 后继, 0, 后继.Length);
            for (int f = 效果选中 + 1; f <= 效果数; f++)
            {
                int 页 = 0;
                页 = ByteCopy(页, 总工程, 24578 + f * 2, 2);
                ByteCopy(总工程, 24578 + f * 2, 页 + 新增页数, 2);
            }
        }

        /// <summary>
        /// Press on an effect clip: picks the drag mode 效果素材块_MouseMove follows (1 left edge, 2 right
        /// edge, 3 move) and updates the multi-selection, as label27_MouseDown does on the action layer.
        /// </summary>
        private void 效果素材块_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Label 块 = (Label)sender;
                效果线1.Visible = true;
                效果线2.Visible = true;
                效果线1.Left = 块.Left;
                效果线2.Left = 块.Width + 块.Left - 1;
                缩放边框 = 0;
                鼠标按住 = true;
                按下坐标 = 效果层背景.PointToClient(MousePosition);
                // e is relative to the clip, the same offset label27_MouseDown gets from the panel point.
                if (((e.X >= 0 && e.X <= 5) || (e.X >= 块.Width - 5 && e.X <= 块.Width)) && (e.Y >= 0 && e.Y <= 块.Height))
                {
                    if (e.X >= 0 && e.X <= 5) 缩放边框 = 1;
                    if (e.X >= 块.Width - 5 && e.X <= 块.Width) 缩放边框 = 2;
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    Cursor = Cursors.Default;
                    缩放边框 = 3;
                }
                // 效果素材块_MouseMove keeps this grab offset under the cursor.
                按下坐标.X = e.X;
                if (Control.ModifierKeys == Keys.Control)
                {
                    if (素材选中表.Contains(块))
                    {
                        素材取消选中(块);
                        素材选中表.Remove(块);
                    }
                    else
                    {
                        素材选中(块);
                        素材选中表.Add(块);
                    }
                }
                else if (!素材选中表.Contains(块))
                {
                    foreach (Label 选中块 in 素材选中表)
                    {
                        素材取消选中(选中块);
                    }
                    素材选中表.Clear();
                }
            }
        }

        /// <summary>
        /// Shows the scene's two dimmer levels (场景参数 columns 16 and 17) on 调光1 and 调光2, and its 12
        /// dimmer levels (场景调光参数) on 调光T, whose ValueChanged shows them on 调光value.
        /// </summary>
        private void 调光value_chage(int i)
        {
            调光1.Value = 场景参数[i, 16];
            调光1值.Text = 调光1.Value.ToString();
            调光2.Value = 场景参数[i, 17];
            调光2值.Text = 调光2.Value.ToString();
            for (int j = 0; j < 12; j++)
            {
                调光T[j].Value = 场景调光参数[i, j];
            }
        }

        /// <summary>
        /// Copies the template's materials (folderPath + 文件夹 + \素材\, named "group_name") into the
        /// project's 素材 folder for each of the preset's 20 light groups, with the fixture table (count at
        /// 33, addresses at 48) replaced by the group's addresses, as 灯光导出 does. Runs on a worker thread.
        /// </summary>
        private void 准备模板素材(string folderPath, 预设 预设窗)
        {
            foreach (FileInfo fi in new DirectoryInfo(folderPath + 预设窗.文件夹.Text + "\\素材\\").GetFiles())
            {
                int index = fi.Name.IndexOf('_');
                for (int i = 0; i < 20 && index > 0; i++)
                {
                    if (预设窗.LightGroup.Items[i].Text != fi.Name.Substring(0, index) || 预设窗.自动地址分组[i, 0] == 0) continue;
                    byte[] 素材 = File.ReadAllBytes(fi.FullName);
                    if (素材.Length == 0) continue;
                    for (int n = 0; n < 预设窗.自动地址分组[i, 0]; n++)
                    {
                        ByteCopy(素材, 48 + n * 2, 预设窗.自动地址分组[i, n + 1], 2);
                    }
                    素材[33] = (byte)预设窗.自动地址分组[i, 0];
                    File.WriteAllBytes(Path.GetDirectoryName(文件路径) + "\\素材\\" + fi.Name, 素材);
                }
            }
        }

        /// <summary>
        /// Appends effect i of a template project (its pages 起页..止页) to 总工程 right after effect 已导入数, as
        /// 导入自动地址 does; 已导入数 then counts it. The caller sets the effect count. Runs on a worker thread.
        /// </summary>
        private void 导入模板效果(byte[] 导入工程, ref byte[] 添加效果, ref int 起页, ref int 止页, ref int 已导入数, int i)
        {
            起页 = ByteCopy(起页, 导入工程, 24578 + i * 2, 2);
            止页 = ByteCopy(止页, 导入工程, 24578 + (i + 1) * 2, 2);
            int 页数 = 止页 - 起页;
            Array.Resize(ref 添加效果, 页数 * 4096);
            ByteCopy(添加效果, 0, 导入工程, 起页 * 4096, 页数 * 4096);
            起页 = ByteCopy(起页, 总工程, 24576 + (已导入数 + 2) * 2, 2);
            ByteCopy(总工程, 24576 + (已导入数 + 3) * 2, 起页 + 页数, 2);
            Array.Resize(ref 总工程, (起页 + 页数) * 4096);
            ByteCopy(总工程, 起页 * 4096, 添加效果, 0, 页数 * 4096);
            已导入数++;
        }

        /// <summary>
        /// Lets the user pick the next file 导入自动地址ToolStripMenuItem_Click reads into 文件路径 (a .bcd; the
        /// caller takes it as audio when its byte 5 is 215). Cancelling keeps the previous path.
        /// </summary>
        private void GetOpenInfo()
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "位图文件|*.bcd|所有文件|*.*";
            open.CheckFileExists = true;
            open.Title = 视觉编辑主界面.SR.GetString("打开_位图文件");
            open.InitialDirectory = Path.GetDirectoryName(文件路径);
            open.Multiselect = false;
            if (open.ShowDialog() == DialogResult.OK) 文件路径 = open.FileName;
        }

        /// <summary>
        /// The registration code for a machine code: HMAC-SHA256 of it under the maker's key, as 16
        /// upper-case hex characters like GenerateMachineCode. Without a key (this build holds none) the
        /// result is a fresh random value behind a NUL, which no TextBox or registry string can hold, so
        /// ValidateRegistrationCode accepts no entry, null included.
        /// </summary>
        public string GenerateRegistrationCode(string machineCode, string secretKey)
        {
            if (string.IsNullOrEmpty(secretKey)) return "\0" + Guid.NewGuid().ToString("N");
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(machineCode));
                return BitConverter.ToString(hash).Replace("-", "").Substring(0, 16);
            }
        }
    }
}
