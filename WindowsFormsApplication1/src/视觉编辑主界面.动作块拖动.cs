/*
 * Handles dragging, edge-resizing and multi-selection of clip labels on the timeline layer, plus
 * the fixture-list handlers that read a fixture's step bytes, centre offset and channel list out
 * of the material and configuration buffers. MouseDown picks a drag mode from where the label was
 * grabbed and updates the selection. MouseMove snaps positions to a grid of 2 × 放大倍率 pixels
 * counted from x=75 and to row bands, and refuses or pushes positions that would overlap other
 * clips. MouseUp ends the drag and moves the row marker. The drag handlers share 鼠标按住, 缩放边框, 按下坐标,
 * dx/dy and 素材选中表, so MouseDown must run before MouseMove acts. The fixture handlers turn the list
 * text into an absolute channel and use it to index 素材文件, 中心偏移 and 配置.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
namespace WindowsFormsApplication1 {
    public partial class 视觉编辑主界面 : Form {
        /// <summary>
        /// Offset the whole selection moves by in a group drag; it is recomputed on each MouseMove
        /// and then added to every selected clip at once.
        /// </summary>
        int dx;
        int dy;
        private ListView listView3;
        private TextBox 总步数;
        private CheckBox back;
        private ListView ListStep;
        private ContextMenuStrip 素材删除;
        public ListView 已选灯具列表;
        public ComboBox 中心配置;
        private TextBox 偏移Y;
        private TextBox 偏移X;
        public LTrackBar lTrackBar1;
        private Label 音乐线1;
        private CheckBox 动作预览;
        private Panel 动作层2;
        private Panel 动作刻度;
        private Label 动作线2;
        private Label 动作线1;
        private Label 音乐线2;
        private TextBox 微调;
        private Label 动作背景线2;
        private Label 动作背景线1;
        private 动作背景控件 动作层背景;
        private ListView 通道选择;
        private CheckBox 动作层选中;
        private CheckBox 效果层选中;
        private ToolStripMenuItem 生成过渡素材ToolStripMenuItem;
        /// <summary>
        /// Only the values 1 and 3 make the fixture handlers copy the selected fixture's step bytes
        /// into 临时步数.
        /// </summary>
        int 选中素材列表;
        public string[] 自定义素材;
        public int fsize;
        /// <summary>
        /// Drag mode set in MouseDown: 1 drags the left edge, 2 the right edge, 3 moves the clip,
        /// and 0 means no mode yet.
        /// </summary>
        int 缩放边框 = 0;
        public byte[] 素材文件;
        /// <summary>
        /// Receives 16 bytes per step for the selected fixture, with step i at offset i*16.
        /// </summary>
        byte[] 临时步数;
        public byte[] 中心偏移;
        bool 工程修改保存 = false;
        /// <summary>
        /// Row index of the last released clip, Top / 30; rows below 30 belong to the action layer
        /// and rows 30 and up to the effect layer.
        /// </summary>
        int 添加选中层数 = 0;
        /// <summary>
        /// Only adjacent clips with this back colour can be joined by a transition clip from the
        /// right-click menu.
        /// </summary>
        System.Drawing.Color 动作颜色 = System.Drawing.Color.FromArgb(39, 114, 60);
        bool 鼠标按住 = false;
        /// <summary>
        /// Press point in layer coordinates; MouseDown then replaces X with e.X, the grab offset
        /// inside the label, which MouseMove subtracts so the clip stays under the cursor at the
        /// same spot.
        /// </summary>
        Point 按下坐标;
        public byte[] 配置;
        int 坐标上限 = 1800;
        string 过渡素材名;
        /// <summary>
        /// Clips in the multi-selection, built by Ctrl-click in MouseDown; a plain click on a
        /// member keeps the set so the group can be dragged.
        /// </summary>
        List<Control> 素材选中表 = new List<Control>();
        int 放大倍率 =4;
        /// <summary>
        /// Runs on every mouse move over a clip label: shows the resize cursor near either edge
        /// and, while 鼠标按住 is set, applies the mode held in 缩放边框.
        /// </summary>
        private void label27_MouseMove(object sender, MouseEventArgs e) {
            // With 放大倍率 at 4 the grid is 8 px, so left edges snap to 75, 83, 91 and so on.
            int grid = 2 * 放大倍率;
            yidongbiao(sender, e);
            Point p梁 = default(Point), p层;
            p层 = 动作层背景.PointToClient(MousePosition);
            // Cursor position relative to the label; within 5 px of either edge, and inside the
            // label's height, gets the horizontal resize cursor.
            p梁.X = p层.X - ((Label)sender).Location.X;
            p梁.Y = p层.Y - ((Label)sender).Location.Y; 
            if (((p梁.X >= 0 && p梁.X <= 5) || (p梁.X >= ((Label)sender).Width - 5 && p梁.X <= ((Label)sender).Width)) && (p梁.Y >= 0 && p梁.Y <= ((Label)sender).Height)) {
                Cursor = Cursors.SizeWE;
            }
            else {
                Cursor = Cursors.Default;
            }
            int[] pos = new int[3];
            if (鼠标按住) {
                pos[0] = ((Label)sender).Left;
                pos[1] = ((Label)sender).Top;
                pos[2] = ((Label)sender).Left + ((Label)sender).Width;
                // The target left edge keeps the grab offset. The target top is snapped down to a
                // row band plus 2, e.g. with 30 px rows a cursor at y=75 gives 75/30*30+2 = 62.
                pos[0] = p层.X - 按下坐标.X-1;
                pos[1] = p层.Y / 动作刻度.Height * 动作刻度.Height + 2;
                // Not left of the preview checkbox's width, then snapped to the grid from 75; with
                // grid 8, 100 becomes (25/8)*8+75 = 99.
                if (pos[0] < 动作预览.Width) pos[0] = 动作预览.Width;
                pos[0] = (pos[0] - 75) / grid * grid + 75;
                pos[2] = pos[0] + ((Label)sender).Width;
                List<Control> layerClips = new List<Control>();
                List<Control> rowClips = new List<Control>();
                // layerClips holds every clip label on the layer. rowClips holds only those in the
                // sender's current row, which the trim and push checks use.
                foreach (Control c in 动作层背景.Controls) {
                    if (c is Label) {
                        layerClips.Add(c);
                        if (c.Top == ((Label)sender).Top) rowClips.Add(c);
                    }
                }
                // 梁定位 stays true unless a collision blocks the change; 层定位 flags a push that would
                // land on another clip in the row.
                bool 梁定位 = true;
                bool 层定位 = false;
                // Move mode; the group path runs only when more than one clip is selected,
                // otherwise the sender moves alone.
                if (缩放边框 == 3) {
                    if (素材选中表.Count > 1) {
                        // The offset asked for is measured on the sender, and the selected clips
                        // are removed from layerClips so they are not tested as the clip c another
                        // member collides with.
                        dx = pos[0] - ((Label)sender).Left;
                        dy = pos[1] - ((Label)sender).Top;
                        foreach (Label clip in 素材选中表) {
                            layerClips.Remove(clip);
                        }
                        // The stops at the left edge and the last or first row are found first,
                        // so each clip is checked at the dx/dy the group moves by.
                        foreach (Label clip in 素材选中表) {
                            if ((clip.Left + dx - 75) / grid * grid + 75 < 动作预览.Width) dx = 动作预览.Width - clip.Left;
                            // Row 29 is the last: a clip pushed below it is pinned to Top = 29 *
                            // row height + 2, and one pushed above row 0 to Top 2.
                            if ((clip.Top + dy) / 动作刻度.Height > 29) dy = 动作刻度.Height * 29 + 2 - clip.Top;
                            if (clip.Top + dy < 0) dy = 2 - clip.Top;
                        }
                        // Each clip is tried at its own shifted span against the clips on its
                        // target row whose text differs from the sender's.
                        foreach (Label clip in 素材选中表) {
                            pos[0] = clip.Left + dx;
                            pos[0] = (pos[0] - 75) / grid * grid + 75;
                            pos[1] = clip.Top + dy;
                            pos[2] = pos[0] + clip.Width;
                            pos[0] = (pos[0] - 75) / grid * grid + 75;
                            // A clip stopped at the left edge or the last or first row sets the dx/dy
                            // the group moves by, and is still checked like the others.
                            if (pos[0] < 动作预览.Width) {
                                pos[0] = 动作预览.Width;
                                pos[2] = pos[0] + clip.Width;
                                dx = pos[0] - clip.Left;
                            }
                            if (pos[1] / 动作刻度.Height > 29) {
                                pos[1] = 动作刻度.Height * 29 + 2;
                                dy = pos[1] - clip.Top;
                            }
                            if (pos[1] < 0) {
                                pos[1] = 2;
                                dy = pos[1] - clip.Top;
                            }
                            // A clip c covering the span, or lying inside it, blocks the move. An
                            // edge of c inside the span blocks it when c is on another row than
                            // the moving clip; on the same row the clip is pushed to touch c
                            // instead.
                            foreach (Control c in layerClips) {
                                if (c.Top == pos[1] && ((Label)sender).Text != c.Text) {
                                    if (c.Top == pos[1]) {
                                        if (c.Left <= pos[0] && c.Left + c.Width >= pos[2] && clip.Top != c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        if (c.Left >= pos[0] && c.Left + c.Width <= pos[2] && clip.Top != c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        if (c.Left <= pos[0] && c.Left + c.Width >= pos[2] && clip.Top == c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        if (c.Left >= pos[0] && c.Left + c.Width <= pos[2] && clip.Top == c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        if (c.Left > pos[0] && c.Left < pos[2] && clip.Top != c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        if (c.Left + c.Width > pos[0] && c.Left + c.Width < pos[2] && clip.Top != c.Top) {
                                            梁定位 = false;
                                            break;
                                        }
                                        // Push left so the clip ends where c starts, e.g. c.Left
                                        // 200 and width 48 give pos[0] 152, and dx/dy follow. The
                                        // push is refused left of 75 or when another row clip's
                                        // right edge would fall inside the new span.
                                        if (c.Left > pos[0] && c.Left < pos[2] && clip.Top == c.Top) {
                                            pos[0] = c.Left - clip.Width;
                                            dx = pos[0] - clip.Left;
                                            dy = pos[1] - clip.Top;
                                            pos[2] = pos[0] + clip.Width;
                                            if (pos[0] < 75) {
                                                梁定位 = false;
                                                break;
                                            }
                                            foreach (Control rowClip in rowClips) {
                                                if (clip.Text != rowClip.Text) {
                                                    if (rowClip.Left + rowClip.Width > pos[0] && rowClip.Left + rowClip.Width < pos[2]) {
                                                        层定位 = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (层定位) {
                                                梁定位 = false;
                                                break;
                                            }
                                        }
                                        // Mirror case: push right so the clip starts at c's right
                                        // edge, refused left of 75 or when another row clip's left
                                        // edge would fall inside the new span.
                                        if (c.Left + c.Width > pos[0] && c.Left + c.Width < pos[2] && clip.Top == c.Top) {
                                            pos[0] = c.Left + c.Width;
                                            pos[2] = pos[0] + clip.Width;
                                            dx = pos[0] - clip.Left;
                                            dy = pos[1] - clip.Top;
                                            if (pos[0] < 75) {
                                                梁定位 = false;
                                                break;
                                            }
                                            foreach (Control rowClip in rowClips) {
                                                if (clip.Text != rowClip.Text) {
                                                    if (rowClip.Left > pos[0] && rowClip.Left < pos[2]) {
                                                        层定位 = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (层定位) {
                                                梁定位 = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // One blocked clip stops the whole group.
                                if (梁定位 == false) {
                                    break;
                                }
                            }
                        }
                        // Each clip is snapped and clamped again and dx/dy end as the values from
                        // the last clip in the list; that single offset then moves every clip, so
                        // their spacing is kept.
                        if (梁定位) {
                            foreach (Label clip in 素材选中表) {
                                pos[0] = clip.Left + dx;
                                pos[1] = clip.Top + dy;
                                pos[0] = (pos[0] - 75) / grid * grid + 75;
                                if (pos[0] < 动作预览.Width) pos[0] = 动作预览.Width;
                                if (pos[1] / 动作刻度.Height > 29) pos[1] = 动作刻度.Height * 29 + 2;
                                if (pos[1] < 0) pos[1] = 2;
                                dx = pos[0] - clip.Left;
                                dy = pos[1] - clip.Top;
                            }
                            foreach (Label clip in 素材选中表) {
                                clip.Left = clip.Left + dx;
                                clip.Top = clip.Top + dy;
                            }
                        }
                    }
                    else {
                        // Same collision rules for the single clip, except that a push changes
                        // only pos and leaves dx/dy alone.
                        foreach (Control c in layerClips) {
                            if (c.Top == pos[1] && ((Label)sender).Text != c.Text) {
                                if (c.Top == pos[1]) {
                                    if (c.Left <= pos[0] && c.Left + c.Width >= pos[2] && ((Label)sender).Top != c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left >= pos[0] && c.Left + c.Width <= pos[2] && ((Label)sender).Top != c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left <= pos[0] && c.Left + c.Width >= pos[2] && ((Label)sender).Top == c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left >= pos[0] && c.Left + c.Width <= pos[2] && ((Label)sender).Top == c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left > pos[0] && c.Left < pos[2] && ((Label)sender).Top != c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left + c.Width > pos[0] && c.Left + c.Width < pos[2] && ((Label)sender).Top != c.Top) {
                                        梁定位 = false;
                                        break;
                                    }
                                    if (c.Left > pos[0] && c.Left < pos[2] && ((Label)sender).Top == c.Top) {
                                        pos[0] = c.Left - ((Label)sender).Width;
                                        pos[2] = pos[0] + ((Label)sender).Width;
                                        if (pos[0] < 75) {
                                            梁定位 = false;
                                            break;
                                        }
                                        foreach (Control rowClip in rowClips) {
                                            if (((Label)sender).Text != rowClip.Text) {
                                                if (rowClip.Left + rowClip.Width > pos[0] && rowClip.Left + rowClip.Width < pos[2]) {
                                                    层定位 = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (层定位) {
                                            梁定位 = false;
                                            break;
                                        }
                                    }
                                    if (c.Left + c.Width > pos[0] && c.Left + c.Width < pos[2] && ((Label)sender).Top == c.Top) {
                                        pos[0] = c.Left + c.Width;
                                        pos[2] = pos[0] + ((Label)sender).Width;
                                        if (pos[0] < 75) {
                                            梁定位 = false;
                                            break;
                                        }
                                        foreach (Control rowClip in rowClips) {
                                            if (((Label)sender).Text != rowClip.Text) {
                                                if (rowClip.Left > pos[0] && rowClip.Left < pos[2]) {
                                                    层定位 = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (层定位) {
                                            梁定位 = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // The possibly pushed target is snapped and clamped before the label
                        // moves; a blocked move leaves the label where it was.
                        if (梁定位) {
                            pos[0] = (pos[0] - 75) / grid * grid + 75;
                            if (pos[0] < 动作预览.Width) pos[0] = 动作预览.Width;
                            if (pos[1] / 动作刻度.Height > 29) pos[1] = 动作刻度.Height * 29 + 2;
                            if (pos[1] < 0) pos[1] = 2;
                            ((Label)sender).Left = pos[0];
                            ((Label)sender).Top = pos[1];
                        }
                    }
                }
                // Right-edge resize: Left stays and the width follows the cursor but stops at the
                // left edge of a later clip in the row. Example: Left 99, cursor 170, next clip at
                // 150 gives width 51, snapped to 48.
                if (缩放边框 == 2) {
                    int newWidth = p层.X - ((Label)sender).Left;
                    pos[0] = ((Label)sender).Left;
                    pos[2] = pos[0] + newWidth;
                    foreach (Control c in rowClips) {
                        if (((Label)sender).Text != c.Text) {
                            if (c.Left > pos[0] && c.Left < pos[2]) {
                                newWidth = c.Left - pos[0];
                            }
                            // A clip wholly inside the new span blocks the resize.
                            if (c.Left > pos[0] && c.Left + c.Width < pos[2]) {
                                层定位 = true;
                                break;
                            }
                        }
                    }
                    if (层定位) {
                        梁定位 = false;
                    }
                    // Width rounds down to a multiple of the grid and is never less than one grid
                    // step.
                    newWidth = newWidth / grid * grid;
                    if (newWidth < grid) {
                        newWidth = grid;
                    }
                    if (梁定位) {
                        ((Label)sender).Width = newWidth;
                    }
                }
                // Left-edge resize: the right edge is fixed, and the snapped left edge is kept at
                // 75 or more and not before the right edge of an earlier clip in the row.
                if (缩放边框 == 1) {
                    pos[0] = (p层.X - 75) / grid * grid + 75;
                    if (pos[0] < 75) pos[0] = 75;
                    pos[2] = ((Label)sender).Left + ((Label)sender).Width;
                    int newWidth = pos[2] - pos[0];
                    foreach (Control c in rowClips) {
                        if (((Label)sender).Text != c.Text) {
                            if (c.Left + c.Width > pos[0] && c.Left + c.Width < pos[2]) {
                                pos[0] = c.Left + c.Width;
                                newWidth = pos[2] - pos[0];
                            }
                            if (c.Left > pos[0] && c.Left + c.Width < pos[2]) {
                                层定位 = true;
                                break;
                            }
                        }
                    }
                    if (层定位) {
                        梁定位 = false;
                    }
                    newWidth = newWidth / grid * grid;
                    // At minimum width the left edge is placed one grid step before the fixed
                    // right edge.
                    if (newWidth < grid) {
                        newWidth = grid;
                        pos[0] = pos[2] - grid;
                    }
                    if (梁定位) {
                        ((Label)sender).Left = pos[0];
                        ((Label)sender).Width = newWidth;
                    }
                }
                // Guide lines follow the clip edges. The background pair is shifted by
                // AutoScrollPosition.X, which WinForms reports as zero or negative once scrolled,
                // and the music pair sits 73 px further left.
                动作线1.Left = ((Label)sender).Left;
                动作背景线1.Left = ((Label)sender).Left + 动作层2.AutoScrollPosition.X;
                音乐线1.Left = ((Label)sender).Left - 73;
                动作线2.Left = ((Label)sender).Width + ((Label)sender).Left - 1;
                动作背景线2.Left = ((Label)sender).Width + ((Label)sender).Left - 1 + 动作层2.AutoScrollPosition.X;
                音乐线2.Left = ((Label)sender).Width + ((Label)sender).Left - 1 - 73;
            }
        }
        /// <summary>
        /// Ends a drag. A right click opens 素材删除 for this clip and decides whether a transition can
        /// be made; any release moves the row marker, marks the project changed and hands 微调 this
        /// clip through its Tag.
        /// </summary>
        private void label27_MouseUp(object sender, MouseEventArgs e) {
            鼠标按住 = false;
            if (e.Button == MouseButtons.Right) {
                String labelName = ((Label)sender).Name;
                坐标上限 = 1800;
                素材删除.Tag = (Label)sender;
                素材删除.Show((Label)sender, e.Location);
                List<Control> rowClips = new List<Control>();
                List<Control> layerClips = new List<Control>();
                foreach (Control c in 动作层背景.Controls) {
                    if (c is Label) {
                        layerClips.Add(c);
                        if (c.Top == ((Label)sender).Top) rowClips.Add(c);
                    }
                }
                // Enabled only when a clip on the same row starts exactly where this one ends,
                // both have 动作颜色, and the neighbour's text does not start with 过渡; that
                // neighbour's text is kept in 过渡素材名.
                生成过渡素材ToolStripMenuItem.Enabled = false;
                foreach (Control c in rowClips) {
                    if (c.Left == ((Label)sender).Left + ((Label)sender).Width && ((Label)sender).BackColor == 动作颜色 && c.BackColor == 动作颜色 && !c.Text.StartsWith("过渡")) {
                        生成过渡素材ToolStripMenuItem.Enabled = true;
                        过渡素材名 = c.Text;
                        break;
                    }
                }
            }
            // Example: Top 62 gives 62/30 = row 2.
            添加选中层数 = ((Label)sender).Top / 30;
            添加选中层数更新();
            工程修改保存 = true;
            微调.Tag = (Label)sender;
            微调.Focus();
        }
        /// <summary>
        /// Shows one of the two row markers: rows 0 to 29 on the action layer at n*30+2, rows 30
        /// and up on the effect layer at (n-30)*30+2, so row 32 gives Top 62.
        /// </summary>
        private void 添加选中层数更新() {
            if (添加选中层数 < 30) {
                动作层选中.Visible = true;
                效果层选中.Visible = false;
                动作层选中.Top = 添加选中层数 * 30 + 2;
            }
            else {
                动作层选中.Visible = false;
                效果层选中.Visible = true;
                效果层选中.Top = (添加选中层数 - 30) * 30 + 2;
            }
        }
        /// <summary>
        /// Left press only: shows the guide lines, picks the drag mode from where the label was
        /// grabbed, sets 鼠标按住 and updates the multi-selection.
        /// </summary>
        private void label27_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                动作线1.Visible = true;
                动作背景线1.Visible = true;
                音乐线1.Visible = true;
                音乐线2.Visible = true;
                动作线2.Visible = true;
                动作背景线2.Visible = true;
                缩放边框 = 0;
                鼠标按住 = true;
                按下坐标 = 动作层背景.PointToClient(MousePosition);
                Point 素材坐标 = default(Point);
                动作线1.Left = ((Label)sender).Left;
                动作背景线1.Left = ((Label)sender).Left + 动作层2.AutoScrollPosition.X;
                音乐线1.Left = ((Label)sender).Left - 73;
                动作线2.Left = ((Label)sender).Width + ((Label)sender).Left;
                动作背景线2.Left = ((Label)sender).Width + ((Label)sender).Left + 动作层2.AutoScrollPosition.X;
                音乐线2.Left = ((Label)sender).Width + ((Label)sender).Left - 73;
                素材坐标.X = 按下坐标.X - ((Label)sender).Location.X;
                素材坐标.Y = 按下坐标.Y - ((Label)sender).Location.Y;
                // Within 5 px of the left edge is mode 1 and of the right edge mode 2; on a label
                // 10 px wide or less both hold and mode 2 wins because it is set last. Anywhere
                // else is mode 3, a move.
                if (((素材坐标.X >= 0 && 素材坐标.X <= 5) || (素材坐标.X >= ((Label)sender).Width - 5 && 素材坐标.X <= ((Label)sender).Width)) && (素材坐标.Y >= 0 && 素材坐标.Y <= ((Label)sender).Height)) {
                    if (素材坐标.X >= 0 && 素材坐标.X <= 5) 缩放边框 = 1;
                    if (素材坐标.X >= ((Label)sender).Width - 5 && 素材坐标.X <= ((Label)sender).Width) 缩放边框 = 2;
                    Cursor = Cursors.SizeWE;
                }
                else {
                    Cursor = Cursors.Default;
                    缩放边框 = 3;
                }
                // From here X is the grab offset inside the label, which MouseMove subtracts.
                按下坐标.X = e.X;
                #region
                bool 判定 = false;
                // Equality with Keys.Control means Ctrl alone; Ctrl with Shift or Alt takes the
                // plain-click branch. Ctrl toggles this clip in or out of the selection.
                if (Control.ModifierKeys == Keys.Control) {
                    foreach (Label clip in 素材选中表) {
                        if (clip == (Label)sender) {
                            判定 = true;
                            break;
                        }
                    }
                    if (判定 == false) {
                        素材选中((Label)sender);
                        素材选中表.Add((Label)sender);
                    }
                    else {
                        素材取消选中((Label)sender);
                        素材选中表.Remove((Label)sender);
                    }

                }
                else {
                    // A plain click on an unselected clip clears the selection; on a selected clip
                    // it keeps it, so MouseMove can drag the group.
                    if (素材选中表.Count > 0) {
                        foreach (Label clip in 素材选中表) {
                            if (clip == (Label)sender) {
                                判定 = true;
                                break;
                            }
                        }
                    }
                    if (判定 == false) {
                        foreach (Label clip in 素材选中表) {
                            素材取消选中(clip);
                        }
                        素材选中表.Clear();
                    }
                }
                #endregion
            }
        }
        private void back_CheckedChanged(object sender, EventArgs e) {
            // Byte 43 of 素材文件 stores this option as 1 or 0.
            if (back.Checked) 素材文件[43] = 1;
            else 素材文件[43] = 0;

        }
        /// <summary>
        /// Switches the step list between a single pass and a there-and-back pass. The
        /// SelectedIndexChanged handler is detached while the list is rebuilt and attached again at
        /// the end.
        /// </summary>
        private void back_Click(object sender, EventArgs e) {
            ListStep.SelectedIndexChanged -= new EventHandler(this.ListSecondStep_SelectedIndexChanged);
            double stepCount = int.Parse(总步数.Text);
            ListStep.Items.Clear();
            // Checked doubles the count (5 gives 10); unchecked halves it, rounding up (10 gives
            // 5, 5 gives 3).
            if (back.Checked) stepCount = stepCount * 2;
            else stepCount = Math.Ceiling(stepCount / 2.0);
            // Steps are 1024-byte blocks from offset 1024. With the doubled count, max equals the
            // old count and step i is copied into block 2*max-1-i, so for 5 steps blocks 0 to 4
            // land in 9 down to 5 and the sequence plays forward then backward.
            if (back.Checked) {
                byte[] procBuff = new byte[1024];
                int max = (int)((stepCount + 1) / 2.0);
                for (int i = 0; i < max; i++) {
                    ByteCopy(procBuff, 0, 素材文件, 1024 + 1024 * i, 1024);
                    ByteCopy(素材文件, 1024 + 1024 * (max * 2 - 1 - i), procBuff, 0, 1024);
                }
            }
            // Each row shows its number and a dwell of 素材文件[37] × 100 ms, the same for all rows; a
            // byte value of 5 gives 停留500ms.
            for (int i = 0; i < stepCount; i++) {
                String number = (ListStep.Items.Count + 1).ToString();
                ListViewItem item = ListStep.Items.Add(number);
                item.SubItems.Add("停留" + (素材文件[37] * 100).ToString() + "ms");
            }
            总步数.Text = stepCount.ToString();
            // Reselecting the first fixture raises the list's SelectedIndexChanged event.
            if (已选灯具列表.Items.Count > 0) {
                已选灯具列表.SelectedItems.Clear();
                已选灯具列表.Items[0].Selected = true;
            }
            ListStep.SelectedIndexChanged += new EventHandler(this.ListSecondStep_SelectedIndexChanged);

        }
        private void button13_Click(object sender, EventArgs e) {
            保存灯具地址();
            加载已选灯具();
        }

        private void LightGroup_Click(object sender, EventArgs e) {
        }
        /// <summary>
        /// Turns the fixture's list text into an absolute channel, finds its slot in the fixture
        /// table and, for list 1 or 3, copies its per-step bytes into 临时步数 before showing the
        /// centre offset and the steps.
        /// </summary>
        private void 已选灯具列表_SelectedIndexChanged(object sender, EventArgs e) {
            if (已选灯具列表.SelectedItems.Count > 0) {
                string address = 已选灯具列表.SelectedItems[0].Text;
                // The text before '-' with non-digits removed is the start address, and universes
                // B, C and D add 512, 1024 and 1536, so B12 becomes 524.
                string universe = address.Substring(0, 1);
                address = address.Substring(0, address.IndexOf('-'));
                address = Regex.Replace(address, @"[^\d]*", "");
                int channel = int.Parse(address);
                if (universe == "B") channel += 512;
                if (universe == "C") channel += 1024;
                if (universe == "D") channel += 1536;
                // The fixture table is 64 two-byte entries at offset 48; an entry matches when it
                // is one less than the channel, and with no match index ends at 64.
                byte[] 灯具 = new byte[128];
                ByteCopy(灯具, 0, 素材文件, 48, 128);
                int index = 0;
                for (int i = 0; i < 64; i++) {
                    int entry = 0;
                    entry = ByteCopy(entry, 灯具, i * 2, 2);
                    if (channel == entry + 1) {
                        break;
                    }
                    index++;
                }
                if (选中素材列表 == 1 || 选中素材列表 == 3) {
                    // 素材文件[32] is the step count; step i keeps 16 bytes per fixture, so this
                    // fixture's bytes sit at 1024 + i*1024 + index*16.
                    for (int i = 0; i < 素材文件[32]; i++) {
                        ByteCopy(临时步数, i * 16, 素材文件, 1024 + index * 16 + i * 1024, 16);
                    }
                }
                加载中心偏移();
            }
            ListSecondStep_点步数();
        }
        /// <summary>
        /// Shows the centre offset of the selected fixture for the chosen configuration. Each
        /// configuration is an fsize-byte slot in 中心偏移, with X at channel and Y at channel + 1.
        /// </summary>
        private void 加载中心偏移() {
            if (已选灯具列表.SelectedItems.Count > 0) {
                string address = 已选灯具列表.SelectedItems[0].Text;
                // Spaces are removed before parsing, so the universe letter is the first non-space
                // character.
                address = address.Replace(" ", "");
                string universe = address.Substring(0, 1);
                address = address.Substring(0, address.IndexOf('-'));
                address = Regex.Replace(address, @"[^\d]*", "");
                int channel = int.Parse(address);
                if (universe == "B") channel += 512;
                if (universe == "C") channel += 1024;
                if (universe == "D") channel += 1536;
                byte[] procBuff = new byte[fsize];
                // Slot 0 is not read from 中心偏移, so for it the buffer starts all zero.
                if (中心配置.SelectedIndex != 0) ByteCopy(procBuff, 0, 中心偏移, 中心配置.SelectedIndex * fsize, fsize);
                // Zero counts as unset and is replaced by fixed defaults, 0x5C for X and 0x7F for
                // Y; the slot is then written back so those defaults stay.
                if (procBuff[channel] == 0) procBuff[channel] = 0x5C;
                if (procBuff[channel + 1] == 0) procBuff[channel + 1] = 0x7F;
                偏移X.Text = procBuff[channel].ToString();
                偏移Y.Text = procBuff[channel + 1].ToString();
                ByteCopy(中心偏移, 中心配置.SelectedIndex * fsize, procBuff, 0, fsize);
            }
        }
        /// <summary>
        /// Same fixture lookup and step copy as the selection handler, then fills 通道选择 with the
        /// channel list of the configuration record whose address matches.
        /// </summary>
        private void 点击灯具() {
            if (已选灯具列表.SelectedItems.Count > 0) {
                string address = 已选灯具列表.SelectedItems[0].Text;
                address = address.Replace(" ", "");
                string universe = address.Substring(0, 1);
                address = address.Substring(0, address.IndexOf('-'));
                address = Regex.Replace(address, @"[^\d]*", "");
                int channel = int.Parse(address);
                if (universe == "B") channel += 512;
                if (universe == "C") channel += 1024;
                if (universe == "D") channel += 1536;
                byte[] 灯具 = new byte[128];
                ByteCopy(灯具, 0, 素材文件, 48, 128);
                int index = 0;
                for (int i = 0; i < 64; i++) {
                    int entry = 0;
                    entry = ByteCopy(entry, 灯具, i * 2, 2);
                    if (channel == entry + 1) {
                        break;
                    }
                    index++;
                }
                if (选中素材列表 == 1 || 选中素材列表 == 3) {
                    for (int i = 0; i < 素材文件[32]; i++) {
                        ByteCopy(临时步数, i * 16, 素材文件, 1024 + index * 16 + i * 1024, 16);
                    }
                }

                byte[] 配置地址 = new byte[64];
                int 配置SN = 0;
                address = address.Replace(" ", "");
                // 配置[3] is the record count and record i is 64 bytes at (i+1)*64. Bytes 16 and 17
                // are the address low and high, plus one, e.g. 11 and 2 give 11 + 512 + 1 = 524.
                for (int i = 0; i < 配置[3]; i++) {

                    ByteCopy(配置地址, 0, 配置, (i + 1) * 64, 64);
                    配置SN = 配置地址[16] + 配置地址[17] * 256 + 1;
                    if (channel == 配置SN) {
                        // ListView.Clear removes columns as well as items.
                        通道选择.Clear();
                        // Byte 18 is the channel count and bytes 20 onward hold one code per
                        // channel. Code 0 is skipped, codes up to 素材数量 pick listView3 item code-1
                        // with its image, and higher codes pick 自定义素材[code - 素材数量 - 1] with image
                        // 素材数量 + 1.
                        int 最大通道 = 配置地址[18];
                        int 素材数量 = lTrackBar1.通道名.Length - 1;
                        index = 1;
                        for (; index <= 最大通道; index++) {
                            if (配置地址[19 + index] > 0) {
                                if (配置地址[19 + index] <= 素材数量) 通道选择.Items.Add(listView3.Items[配置地址[19 + index] - 1].Text, listView3.Items[配置地址[19 + index] - 1].ImageIndex);
                                else {
                                    String 自定义名字 = "自定义" + (配置地址[19 + index] - 素材数量 - 1);
                                    通道选择.Items.Add(自定义素材[配置地址[19 + index] - 素材数量 - 1], 素材数量 + 1);
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same work as 点击灯具, and then, only when a fixture is selected, refreshes the step view
        /// through ListSecondStep_点步数.
        /// </summary>
        private void 已选灯具列表_Click(object sender, EventArgs e) {
            if (已选灯具列表.SelectedItems.Count > 0) {
                string address = 已选灯具列表.SelectedItems[0].Text;
                address = address.Replace(" ", "");
                string universe = address.Substring(0, 1);
                address = address.Substring(0, address.IndexOf('-'));
                address = Regex.Replace(address, @"[^\d]*", "");
                int channel = int.Parse(address);
                if (universe == "B") channel += 512;
                if (universe == "C") channel += 1024;
                if (universe == "D") channel += 1536;
                byte[] 灯具 = new byte[128];
                ByteCopy(灯具, 0, 素材文件, 48, 128);
                int index = 0;
                for (int i = 0; i < 64; i++) {
                    int entry = 0;
                    entry = ByteCopy(entry, 灯具, i * 2, 2);
                    if (channel == entry + 1) {
                        break;
                    }
                    index++;
                }
                if (选中素材列表 == 1 || 选中素材列表 == 3) {
                    for (int i = 0; i < 素材文件[32]; i++) {
                        ByteCopy(临时步数, i * 16, 素材文件, 1024 + index * 16 + i * 1024, 16);
                    }
                }
                byte[] 配置地址 = new byte[64];
                int 配置SN = 0;
                address = address.Replace(" ", "");
                for (int i = 0; i < 配置[3]; i++) {
                    ByteCopy(配置地址, 0, 配置, (i + 1) * 64, 64);
                    配置SN = 配置地址[16] + 配置地址[17] * 256 + 1;
                    if (channel == 配置SN) {
                        通道选择.Clear();
                        int 最大通道 = 配置地址[18];
                        int 素材数量 = lTrackBar1.通道名.Length - 1;
                        index = 1;
                        for (; index <= 最大通道; index++) {
                            if (配置地址[19 + index] > 0) {
                                if (配置地址[19 + index] <= 素材数量) 通道选择.Items.Add(listView3.Items[配置地址[19 + index] - 1].Text, listView3.Items[配置地址[19 + index] - 1].ImageIndex);
                                else {
                                    String 自定义名字 = "自定义" + (配置地址[19 + index] - 素材数量 - 1);
                                    通道选择.Items.Add(自定义素材[配置地址[19 + index] - 素材数量 - 1], 素材数量 + 1);
                                }
                            }
                        }
                        break;
                    }
                }
                ListSecondStep_点步数();
            }
        }

    }
}
