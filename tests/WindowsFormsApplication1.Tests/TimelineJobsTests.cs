using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J27-J33: the timelines, the previews and the music, on a project made with 新建工程.
    public class TimelineJobsTests : IDisposable
    {
        readonly 视觉编辑主界面 w = Ui.Window();
        readonly string dir = Ui.TempDir();
        string 素材 { get { return Path.Combine(dir, "show", "素材"); } }

        public TimelineJobsTests()
        {
            Directory.CreateDirectory(素材);
            Material("走.SOM", "SORM", 10, new byte[] { 100, 200 }, 1024);
            Material("跑.SOM", "SORM", 5, new byte[] { 50, 60 }, 1024);
            Material("闪.SOE", "SORE", 1, new byte[] { 10, 20, 30 }, 16, 1);
            Material("亮.SOE", "SORE", 1, new byte[] { 90, 80 }, 16);
            _ = Get<ListView>("非音频列表").Handle;   // 新建工程 selects its effect there; Mono reports it once the list has a handle
            Answer(() => Call("NewProject_Click", null, EventArgs.Empty), Path.Combine(dir, "show"));
            Get<TabControl>("tabControl1").SelectedTab = Get<TabPage>("tabPage2");   // 效果编辑: the timelines
            Application.DoEvents();
            // Two fixtures, A001 and A002, with one channel of type 1 each.
            for (int i = 0; i < 2; i++)
            {
                System.Text.Encoding.Default.GetBytes("00" + (i + 1) + "--PAR").CopyTo(w.配置, 64 + 64 * i);
                w.配置[64 + 64 * i + 13] = (byte)'A';
                w.配置[64 + 64 * i + 14] = (byte)i;
                w.配置[64 + 64 * i + 16] = (byte)i;
                w.配置[64 + 64 * i + 18] = 1;
                w.配置[64 + 64 * i + 20] = 1;
            }
            w.配置[3] = 2;
            Call("打开灯具配置");
        }

        public void Dispose()
        {
            w.Music.Stop();
            w.Dispose();
            Directory.Delete(dir, true);
        }

        object Call(string name, params object[] args)
        {
            try { return Ui.Call(w, name, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
        }
        T Get<T>(string name) { return Ui.Get<T>(w, name); }

        // Runs a handler that shows a modal file dialog and gives it `file`.
        static void Answer(Action run, string file)
        {
            Ui.OnForm(f => f.Modal && Controls(f).OfType<ComboBox>().Any(c => c.DropDownStyle == ComboBoxStyle.DropDown), f =>
            {
                Controls(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)f.AcceptButton).PerformClick();
            });
            run();
        }
        static IEnumerable<Control> Controls(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x))); }

        // A material on the fixture at `address` (0-based), channel type 1: one value per step, `stride` bytes apart from 1024.
        void Material(string file, string tag, int hold, byte[] steps, int stride, int address = 0)
        {
            var m = new byte[1024 + steps.Length * stride];
            System.Text.Encoding.ASCII.GetBytes(tag).CopyTo(m, 0);
            m[32] = (byte)steps.Length;
            m[33] = 1;
            m[37] = (byte)hold;
            m[48] = (byte)address;
            m[176] = 1;
            for (int s = 0; s < steps.Length; s++) m[1024 + s * stride] = steps[s];
            File.WriteAllBytes(Path.Combine(素材, file), m);
        }

        // Drops the list's item onto a timeline at (x, y) of the timeline, as the list's DoDragDrop delivers it.
        void Drop(string handler, Control timeline, ListViewItem item, int x, int y)
        {
            Cursor.Position = timeline.PointToScreen(new Point(x, y));
            Call(handler, timeline, new DragEventArgs(new DataObject(item), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
        }

        // The values a DMX channel takes while the window runs for `ms`, each change once.
        List<byte> Watch(int channel, int ms)
        {
            var seen = new List<byte>();
            Until(() => { if (seen.Count == 0 || seen.Last() != w.DMX512[channel]) seen.Add(w.DMX512[channel]); return false; }, ms);
            return seen;
        }

        // Pumps the window until `done` or `ms` pass.
        bool Until(Func<bool> done, int ms)
        {
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done() && clock.ElapsedMilliseconds < ms; System.Threading.Thread.Sleep(5))
                Application.DoEvents();
            return done();
        }

        // Runs an async void handler (button36, button38) to its end, as the window's loop would: the rest of it comes
        // back through the window's queue once its analysis is done, and the queue is pumped until then. Left to xunit,
        // which waits for such a handler after the test with nothing pumping that queue, a test done first hung.
        void CallToEnd(string handler)
        {
            var running = new Xunit.Sdk.AsyncTestSyncContext(new WindowsFormsSynchronizationContext());
            var outer = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(running);
            try { Call(handler, null, EventArgs.Empty); }
            finally { System.Threading.SynchronizationContext.SetSynchronizationContext(outer); }
            var ended = running.WaitForCompletionAsync();
            Assert.True(Until(() => ended.IsCompleted, 20000), handler + " ended");
            Assert.Null(ended.Result);
        }

        static bool Drawn(PictureBox p, Color c)
        {
            var b = p.Image as Bitmap;
            if (b == null) return false;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                    if (b.GetPixel(x, y).ToArgb() == c.ToArgb()) return true;
            return false;
        }

        // The material's item in a list (shown by its letter of the index, 检索层), selected alone, as a press on it
        // leaves it.
        ListViewItem Item(string list, string name)
        {
            Button letter = w.检索层.Controls.OfType<Button>().FirstOrDefault(b => b != w.检索0 && b.Text == name.Substring(0, 1));
            if (letter != null) Call("button44_Click", letter, EventArgs.Empty);
            var items = Get<ListView>(list).Items.Cast<ListViewItem>();
            foreach (var i in items) i.Selected = i.SubItems[1].Text == name;
            return items.Single(i => i.Selected);
        }

        // A mouse event on a control with the pointer at (x, y) of it, as the control raises it.
        void Mouse(string handler, Control c, MouseButtons button, int x, int y)
        {
            Cursor.Position = c.PointToScreen(new Point(x, y));
            Call(handler, c, new MouseEventArgs(button, 1, x, y, 0));
        }
        static Label Clip(Control timeline, string text) { return timeline.Controls.OfType<Label>().Single(l => l.Text == text); }

        // J27: a material dragged from its list becomes a clip on the row and at the x it is dropped on, as long as the
        // material (2 px a tick on the action timeline, 4 px a step on the effect timeline, times the zoom); a
        // double-click on the list adds one after the last clip of the row last clicked.
        [Fact]
        public void MaterialsDropOntoTheTimelines()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 40);
            Label walk = Clip(actions, "走");
            Assert.Equal(new object[] { 115, 32, 40, Get<Color>("动作颜色") }, new object[] { walk.Left, walk.Top, walk.Width, walk.BackColor });

            Call("button28_Click_1", null, EventArgs.Empty);                    // 放大: zoom 2
            Mouse("label27_MouseUp", walk, MouseButtons.Left, 5, 5);            // row 1 chosen
            Call("动作层素材1_DoubleClick", Get<ListView>("动作层素材1"), EventArgs.Empty);
            var row = actions.Controls.OfType<Label>().Where(l => l.Top == 32).OrderBy(l => l.Left).ToList();
            Assert.Equal(new[] { 155, 235 }, row.Select(l => l.Left));
            Assert.Equal(new[] { 80, 80 }, row.Select(l => l.Width));

            Call("button29_Click", null, EventArgs.Empty);                      // 缩小: zoom 1
            Get<TabControl>("素材列表").SelectedIndex = 1;
            var effects = Get<Panel>("效果层背景");
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "闪"), 91, 70);
            Label flash = Clip(effects, "闪");
            Assert.Equal(new object[] { 91, 62, 12, w.效果颜色 }, new object[] { flash.Left, flash.Top, flash.Width, flash.BackColor });
        }

        // J27: Mono raises a list's MouseDown before a press on its empty space clears the selection; the move that
        // follows starts no drag (it threw ArgumentOutOfRangeException at SelectedItems[0] and the program closed).
        [Fact]
        public void PressOnEmptyListSpaceStartsNoDrag()
        {
            var list = Get<ListView>("动作层素材1");
            Item("动作层素材1", "走");
            Mouse("动作层素材1_MouseDown", list, MouseButtons.Left, 20, 200);
            list.SelectedItems.Clear();
            Mouse("动作层素材1_MouseMove", list, MouseButtons.Left, 21, 200);
        }

        // J28: a rubber band selects the two clips of row 1, a drag moves them together, 多选保持相对位置复制 copies
        // them after the row's end keeping their spacing and selects the copies, and 删除 removes the selection.
        [Fact]
        public void ClipsSelectMoveCopyAndDelete()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 40);      // 40 px
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "跑"), 195, 40);      // 20 px
            Label walk = Clip(actions, "走"), run = Clip(actions, "跑");

            Mouse("newMouseDown", actions, MouseButtons.Left, 80, 35);
            Mouse("newMouseMove", actions, MouseButtons.Left, 300, 50);
            Mouse("dong_MouseUp", actions, MouseButtons.Left, 300, 50);
            Assert.Equal(2, Get<List<Control>>("素材选中表").Count);

            Mouse("label27_MouseDown", walk, MouseButtons.Left, 20, 10);
            Mouse("label27_MouseMove", walk, MouseButtons.Left, 61, 40);       // 40 px right, one row down
            Mouse("label27_MouseUp", walk, MouseButtons.Left, 61, 40);
            Assert.Equal(new[] { 155, 62, 235, 62 }, new[] { walk.Left, walk.Top, run.Left, run.Top });

            Mouse("label27_MouseUp", walk, MouseButtons.Right, 10, 10);
            Call("多选保持相对位置复制ToolStripMenuItem_Click", null, EventArgs.Empty);
            var row = actions.Controls.OfType<Label>().Where(l => l.Top == 62).OrderBy(l => l.Left).ToList();
            Assert.Equal(new[] { "走", "跑", "走", "跑" }, row.Select(l => l.Text));
            Assert.Equal(new[] { 155, 235, 255, 335 }, row.Select(l => l.Left));
            Assert.Equal(new[] { row[2], row[3] }, Get<List<Control>>("素材选中表"));

            Call("删除ToolStripMenuItem_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { walk, run }, actions.Controls.OfType<Label>().OrderBy(l => l.Left));

            Mouse("label27_MouseUp", walk, MouseButtons.Right, 10, 10);
            Call("复制ToolStripMenuItem2_Click", null, EventArgs.Empty);        // into the 40 px gap after it
            Assert.Equal(new[] { 155, 195, 235 }, actions.Controls.OfType<Label>().Select(l => l.Left).OrderBy(x => x));
        }

        // J28: on the effect timeline (4 px a step) a right edge dragged past the next clip stops at it, and the
        // arrow keys move the clicked clip a step, up to its neighbour.
        [Fact]
        public void EffectClipEdgeAndArrowKeysStopAtTheNeighbour()
        {
            var effects = Get<Panel>("效果层背景");
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "闪"), 91, 10);   // 12 px
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "亮"), 123, 10);  // 8 px
            Label flash = Clip(effects, "闪"), light = Clip(effects, "亮");

            Mouse("效果素材块_MouseDown", flash, MouseButtons.Left, 10, 5);
            Mouse("效果素材块_MouseMove", flash, MouseButtons.Left, 39, 5);   // past 亮's start at 123
            Mouse("效果素材块_MouseUp", flash, MouseButtons.Left, 39, 5);
            Assert.Equal(new[] { 91, 32 }, new[] { flash.Left, flash.Width });

            Mouse("效果素材块_MouseUp", light, MouseButtons.Left, 4, 5);
            var keys = Get<TextBox>("微调效果层");
            Call("微调效果层_KeyDown", keys, new KeyEventArgs(Keys.Right));
            Assert.Equal(127, light.Left);
            Call("微调效果层_KeyDown", keys, new KeyEventArgs(Keys.Left));
            Call("微调效果层_KeyDown", keys, new KeyEventArgs(Keys.Left));
            Assert.Equal(123, light.Left);
        }

        // J28: 坐标修改 shows a clip's start and length in steps (an action material's steps last its hold, byte 37)
        // and 确定 (or Enter in the start box) places it from the typed ones.
        [Fact]
        public void NumericPositionIsInStepsOfTheMaterial()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 10);
            Label walk = Clip(actions, "走");
            Mouse("label27_MouseUp", walk, MouseButtons.Right, 10, 10);
            Call("坐标修改ToolStripMenuItem_Click", null, EventArgs.Empty);
            TextBox start = Get<TextBox>("坐标起点"), length = Get<TextBox>("坐标长度");
            Assert.Equal(new[] { "20", "2" }, new[] { start.Text, length.Text });
            start.Text = "30";
            length.Text = "3";
            Call("坐标起点_KeyPress", start, new KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 135, 60 }, new[] { walk.Left, walk.Width });
            Assert.False(Get<Panel>("坐标").Visible);
        }

        // J29: 放大 scales the clips and both rulers by the zoom (stored at 153 of the project), the hover read-out
        // gives a clip's steps at any zoom, and scrolling a timeline scrolls its ruler; 缩小 scales back.
        [Fact]
        public void ZoomScalesClipsAndRulers()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 40);
            Label walk = Clip(actions, "走");
            Call("button28_Click_1", null, EventArgs.Empty);
            Assert.Equal(new[] { 155, 80 }, new[] { walk.Left, walk.Width });
            Assert.Equal(1, w.总工程[153]);
            Assert.Equal("当前缩放倍率:2", w.倍率.Text);
            var ruler = (Bitmap)Get<Panel>("效果刻度").BackgroundImage;              // step 400's tick, 8 px a step
            Assert.NotEqual(0, ruler.GetPixel(400 * 8 + 75, 29).A);
            ruler = (Bitmap)Get<Panel>("动作刻度").BackgroundImage;                  // tick 3000 (600 s)
            Assert.NotEqual(0, ruler.GetPixel(3000 * 8 + 75, 29).A);

            Mouse("label27_MouseMove", walk, MouseButtons.None, 10, 10);
            Assert.Equal("走 2步", w.yidong.Text);

            var pane = Get<Panel>("动作层2");
            pane.AutoScrollPosition = new Point(500, 0);
            Call("动作层2_Scroll_1", pane, new ScrollEventArgs(ScrollEventType.ThumbTrack, 500));
            Assert.Equal(pane.AutoScrollPosition.X, Get<Panel>("动作刻度").Left);
            Assert.True(pane.AutoScrollPosition.X < 0);

            Call("button29_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { 115, 40 }, new[] { walk.Left, walk.Width });
            Assert.Equal(0, w.总工程[153]);
        }

        // J29: 放大 to zoom 5 keeps the action ruler within what X11 and libgdiplus draw here (from zoom 3 it threw GDI+
        // GenericError), its ticks drawn as far as it reaches; 缩小 brings the clips back.
        [Fact]
        public void ZoomFiveAndBack()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 40);
            Label walk = Clip(actions, "走");
            for (int i = 0; i < 4; i++) Call("button28_Click_1", null, EventArgs.Empty);
            Assert.Equal(new[] { 275, 200 }, new[] { walk.Left, walk.Width });
            var ruler = (Bitmap)Get<Panel>("动作刻度").BackgroundImage;
            Assert.InRange(ruler.Width, 32000, 32766);
            Assert.NotEqual(0, ruler.GetPixel(1600 * 20 + 75, 29).A);                // tick 1600 (320 s)
            for (int i = 0; i < 4; i++) Call("button29_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { 115, 40 }, new[] { walk.Left, walk.Width });
        }

        // J29/J33: with the music strip open, a switch to another tab and back keeps 打开音乐's layout: the toolbar under
        // 动作层 and the strip under the toolbar (it had put the strip over the toolbar and its buttons).
        [Fact]
        public void MusicStripKeepsTheToolbarAcrossTabs()
        {
            Control layer = Get<Control>("动作层"), bar = Get<Control>("工具栏"), strip = Get<Control>("音乐扩展区");
            strip.Visible = true;
            var tabs = Get<TabControl>("tabControl1");
            tabs.SelectedTab = Get<TabPage>("tabPage1");
            tabs.SelectedTab = Get<TabPage>("tabPage2");
            Assert.Equal(new[] { layer.Height + 2, layer.Height + bar.Height }, new[] { bar.Top, strip.Top });
        }

        // J29: the letter index (导入索引) has a button per first letter of the effect materials; without 全显 the
        // list shows the letter clicked, with 全显 all of them, the letter clicked selecting its first material.
        [Fact]
        public void LetterIndexFiltersOrSelects()
        {
            Get<TabControl>("素材列表").SelectedIndex = 1;
            var list = Get<ListView>("效果层素材1");
            var letters = w.检索层.Controls.OfType<Button>().Where(b => b != w.检索0).ToList();
            Assert.Equal(new[] { "亮", "闪" }, letters.Select(b => b.Text).OrderBy(t => t));
            Call("button44_Click", letters.Single(b => b.Text == "闪"), EventArgs.Empty);
            Assert.Equal(new[] { "闪" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            w.全显.Checked = true;
            Assert.Equal(2, list.Items.Count);
            Call("button44_Click", letters.Single(b => b.Text == "亮"), EventArgs.Empty);
            Assert.Equal("亮", list.SelectedItems.Cast<ListViewItem>().Single().SubItems[1].Text);
        }

        // J30: the action preview plays the action timeline's frames to DMX (a tick a frame), the effect preview the
        // effect timeline's (a step every 5 ticks at 120), and the synchronized preview both at once.
        [Fact]
        public void PreviewsPlayTheTimelinesToDmx()
        {
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);   // ch 1: 100 for 1 s, 200 for 1 s
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);   // ch 2: 10, 20, 30
            CheckBox action = Get<CheckBox>("动作预览"), effect = Get<CheckBox>("效果预览");

            action.Checked = true;
            Assert.Equal(new byte[] { 100, 200, 100 }, Watch(0, 3500).SkipWhile(v => v == 0).Take(3));
            action.Checked = false;

            effect.Checked = true;
            Call("效果预览_Click", effect, EventArgs.Empty);
            Assert.Equal(new byte[] { 10, 20, 30, 10 }, Watch(1, 3000).SkipWhile(v => v == 0).Take(4));
            effect.Checked = false;
            Call("效果预览_Click", effect, EventArgs.Empty);

            w.DMX512 = new byte[w.fsize];
            Get<CheckBox>("同步预览").Checked = true;
            action.Checked = true;
            Assert.True(Get<Timer>("同步演示定时").Enabled);
            var both = new List<byte[]>();
            Until(() => { both.Add(new[] { w.DMX512[0], w.DMX512[1] }); return false; }, 3000);
            Assert.Contains(both, v => v[0] == 100 && v[1] == 20);
            Assert.Contains(both, v => v[0] == 200 && v[1] == 30);
            action.Checked = false;
        }

        // J31: dragging the action start line outputs the action frame under it; a click on the effect ruler puts
        // the effect start line there and outputs both frames.
        [Fact]
        public void StartLinesOutputTheirFrames()
        {
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);   // ch 1: frames 0-9 100, 10-19 200
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);   // ch 2: steps 10, 20, 30

            Label line = Get<Label>("播放起始线1");
            Call("播放起始线1_MouseDown", line, new MouseEventArgs(MouseButtons.Left, 1, 1, 5, 0));
            Call("播放起始线1_MouseMove", line, new MouseEventArgs(MouseButtons.Left, 0, 31, 5, 0));   // 30 px: frame 15
            Call("播放起始线1_MouseUp", line, new MouseEventArgs(MouseButtons.Left, 1, 31, 5, 0));
            Assert.Equal(105, line.Left);
            Assert.Equal(new byte[] { 200, 0 }, w.DMX512.Take(2));

            var ruler = Get<Panel>("效果刻度");
            Call("效果刻度_MouseDown", ruler, new MouseEventArgs(MouseButtons.Left, 1, 84, 5, 0));
            Call("效果刻度_MouseUp", ruler, new MouseEventArgs(MouseButtons.Left, 1, 84, 5, 0));    // step 2, the clip's last
            Assert.Equal(83, Get<Label>("播放起始线2").Left);
            Assert.Equal(new byte[] { 200, 30 }, w.DMX512.Take(2));
        }

        // J31: the action start line dragged past the end of a clip outputs the frame there, without the clip's channels.
        [Fact]
        public void StartLinePastAClipLeavesItsChannelsDark()
        {
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);   // ch 1: frames 0-19
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "跑"), 155, 40);  // frames 40-49
            Label line = Get<Label>("播放起始线1");
            for (int i = 0; i < 2; i++)                                                               // frame 15, then 30
            {
                Call("播放起始线1_MouseDown", line, new MouseEventArgs(MouseButtons.Left, 1, 1, 5, 0));
                Call("播放起始线1_MouseMove", line, new MouseEventArgs(MouseButtons.Left, 0, 31, 5, 0));
                Call("播放起始线1_MouseUp", line, new MouseEventArgs(MouseButtons.Left, 1, 31, 5, 0));
                Assert.Equal(i == 0 ? 200 : 0, w.DMX512[0]);
            }
            Assert.Equal(135, line.Left);
        }

        // J31: a click on the action ruler past the last clip puts start line 1 at the clip's end and outputs frame 0
        // there, as a drag to that end does, with the effect frame mixed in; a click inside the clip outputs its frame.
        [Fact]
        public void ActionRulerClickPastTheLastClipOutputsFrameZero()
        {
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);   // ch 1: frames 0-9 100, 10-19 200
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);   // ch 2: steps 10, 20, 30
            var ruler = Get<Panel>("动作刻度");
            Call("动作刻度_MouseDown", ruler, new MouseEventArgs(MouseButtons.Left, 1, 700, 5, 0));
            Call("动作刻度_MouseUp", ruler, new MouseEventArgs(MouseButtons.Left, 1, 700, 5, 0));
            Assert.Equal(115, Get<Label>("播放起始线1").Left);
            Assert.Equal(new byte[] { 100, 10 }, w.DMX512.Take(2));
            Call("动作刻度_MouseDown", ruler, new MouseEventArgs(MouseButtons.Left, 1, 95, 5, 0));
            Call("动作刻度_MouseUp", ruler, new MouseEventArgs(MouseButtons.Left, 1, 95, 5, 0));   // frame 10
            Assert.Equal(new byte[] { 200, 10 }, w.DMX512.Take(2));
        }

        // The gaps (ms) between the steps the effect preview of 闪 (channel 2: 10, 20, 30) made while it ran for `ms`,
        // from its first step after the one it starts on.
        List<long> EffectSteps(int ms)
        {
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);
            CheckBox effect = Get<CheckBox>("效果预览");
            effect.Checked = true;
            Call("效果预览_Click", effect, EventArgs.Empty);
            var steps = new List<long>();
            byte last = w.DMX512[1];
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Until(() => { if (w.DMX512[1] != last) steps.Add(clock.ElapsedMilliseconds); last = w.DMX512[1]; return false; }, ms);
            effect.Checked = false;
            Call("效果预览_Click", effect, EventArgs.Empty);
            return steps.Skip(1).Zip(steps.Skip(2), (a, b) => b - a).ToList();
        }

        // As the window's closing does: the pipe loop ends at its next read; then the beat program is stopped.
        void EndBeat(System.Diagnostics.Process beats)
        {
            Get<System.Threading.CancellationTokenSource>("cancellationTokenSource").Cancel();
            Get<System.IO.Pipes.NamedPipeClientStream>("pipeClient")?.Dispose();
            for (int i = 0; i < 100 && Get<object>("pipeClient") != null; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
            if (!beats.HasExited) beats.Kill();
            beats.WaitForExit();
        }

        static string Stubs()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "beat_pipe.py"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            return Path.Combine(root, "stubs");
        }

        // J32: with 外部节拍 (BPM index 4) the effect preview moves a step per beat of the external beat program,
        // which sends them over the named pipe DrumPipe.
        [Fact]
        public void ExternalBeatStepsTheEffectPreview()
        {
            var beats = System.Diagnostics.Process.Start("python3", "\"" + Path.Combine(Stubs(), "beat_pipe.py") + "\" 75");   // 0.8 s a beat
            try
            {
                for (int i = 0; i < 100 && !File.Exists("/tmp/CoreFxPipe_DrumPipe"); i++) System.Threading.Thread.Sleep(50);
                Get<ComboBox>("BPM").SelectedIndex = 4;
                for (int i = 0; i < 200 && Get<Label>("label71").ForeColor != Color.Green; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                var gaps = EffectSteps(3400);
                Assert.InRange(gaps.Count, 2, 4);
                Assert.All(gaps, gap => Assert.InRange(gap, 500, 1200));
            }
            finally
            {
                EndBeat(beats);
            }
        }

        // J32: when the external beat program stops, the pipe loop goes back to connecting (it spun on 0-byte reads, as
        // Mono keeps IsConnected true), and it connects again once the program is back. The loop shows its state on the
        // window's own thread (set from the loop's thread, a paint could fail and Mono then closed the window), so a
        // check of cross-thread control access lets it through.
        [Fact]
        public void ExternalBeatReconnectsAfterTheBeatProgramRestarts()
        {
            string args = "\"" + Path.Combine(Stubs(), "beat_pipe.py") + "\" 75";
            var beats = System.Diagnostics.Process.Start("python3", args);
            Label state = Get<Label>("label71");
            bool checking = Control.CheckForIllegalCrossThreadCalls;
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                for (int i = 0; i < 100 && !File.Exists("/tmp/CoreFxPipe_DrumPipe"); i++) System.Threading.Thread.Sleep(50);
                Get<ComboBox>("BPM").SelectedIndex = 4;
                Assert.True(Until(() => state.ForeColor == Color.Green, 5000), "connected");
                beats.Kill();
                beats.WaitForExit();
                Assert.True(Until(() => state.ForeColor == Color.Black, 3000), "the loop saw the end");
                beats = System.Diagnostics.Process.Start("python3", args);
                Assert.True(Until(() => state.ForeColor == Color.Green, 15000), "connected again");
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = checking;
                EndBeat(beats);
            }
        }

        // J32: with 声控 (BPM index 3) the effect preview moves a step per 0x0A beat byte from the controller.
        [Fact]
        public void SoundControlStepsTheEffectPreview()
        {
            using (var line = new ControllerLine("--beat", "0.8"))
            {
                var ports = Get<ComboBox>("comboBox1");
                ports.Items.Add(line.PortName);
                ports.SelectedItem = line.PortName;
                Call("button1_Click", null, EventArgs.Empty);
                try
                {
                    Get<ComboBox>("BPM").SelectedIndex = 3;
                    var gaps = EffectSteps(3400);
                    Assert.InRange(gaps.Count, 2, 4);
                    Assert.All(gaps, gap => Assert.InRange(gap, 500, 1200));
                }
                finally { w.port.Close(); }
            }
        }

        // J32: a fixed speed of 60 moves the effect preview a step every 10 ticks of 100 ms.
        [Fact]
        public void FixedSpeedSixtyStepsEverySecond()
        {
            Get<ComboBox>("BPM").SelectedIndex = 0;
            var gaps = EffectSteps(4200);
            Assert.InRange(gaps.Count, 2, 3);
            Assert.All(gaps, gap => Assert.InRange(gap, 800, 1500));
        }

        // J33: 添加音乐 (button36) copies the chosen MP3 into root\音乐 and names the effect after it; 打开音乐
        // (button38) loads it: its waveform and beat marks, its length and its BPM tag; the action preview then plays
        // it, the time and the play line following the song until its end stops the preview.
        [Fact]
        public void SongAttachesLoadsAndPlaysWithTheActionPreview()
        {
            string song = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
            string copy = Path.Combine(w.根目录, "音乐", "song120.mp3");
            try
            {
                var wave = Get<PictureBox>("waveDisplay");
                Answer(() => CallToEnd("button36_Click"), song);
                // The analysis runs in the background; 打开音乐 waits for it, as a second one would share its reader.
                Assert.True(Until(() => Drawn(wave, Color.Yellow), 20000), "beat marks");
                Assert.True(File.Exists(copy));
                Assert.Equal("song120.mp3", Get<ListView>("非音频列表").Items[0].SubItems[1].Text);

                CallToEnd("button38_Click");
                Assert.True(Until(() => Drawn(wave, Color.Yellow), 20000), "beat marks");
                Assert.True(Drawn(wave, Color.Green), "waveform");
                Assert.Equal("120", Get<Label>("bpm1").Text);
                Assert.Equal("/0:01", Get<Label>("歌曲时间").Text);

                Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);
                CheckBox preview = Get<CheckBox>("动作预览");
                Label line = Get<Label>("动作线1"), time = Get<Label>("当前时间");
                preview.Checked = true;
                Assert.Equal(PlayStates.Play, w.Music.PlayState);
                var lines = new List<int>();
                Assert.True(Until(() => { lines.Add(line.Left); return !preview.Checked; }, 5000), "the song's end stops the preview");
                Assert.True(lines.Distinct().Count() > 3);
                Assert.Equal("0:01", time.Text);
            }
            finally { File.Delete(copy); }
        }

        // J33/J30: a song that does not decode (歌名 says so) leaves no song behind: the action and effect previews
        // start and stop without one.
        [Fact]
        public void PreviewsStopAfterASongFailedToLoad()
        {
            string song = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3"), bad = Path.Combine(dir, "bad.mp3");
            File.WriteAllText(bad, "not a song");
            try
            {
                Answer(() => CallToEnd("button36_Click"), song);
                Assert.True(Until(() => Drawn(Get<PictureBox>("waveDisplay"), Color.Yellow), 20000), "beat marks");
                Answer(() => CallToEnd("button36_Click"), bad);
                Assert.StartsWith("音乐加载失败", Get<Label>("歌名").Text);
                CheckBox action = Get<CheckBox>("动作预览"), effect = Get<CheckBox>("效果预览");
                action.Checked = true;
                action.Checked = false;
                effect.Checked = true;
                Call("效果预览_Click", effect, EventArgs.Empty);
                effect.Checked = false;
                Call("效果预览_Click", effect, EventArgs.Empty);
                Assert.Equal(PlayStates.Stop, w.Music.PlayState);
            }
            finally
            {
                File.Delete(Path.Combine(w.根目录, "音乐", "song120.mp3"));
                File.Delete(Path.Combine(w.根目录, "音乐", "bad.mp3"));
            }
        }

        // J28: the hover read-out, 坐标修改 and 确定 on an action clip whose material holds 0 (byte 37) count a step as
        // one frame; on a clip whose material file is gone they leave the clip as it is and make no empty file.
        [Fact]
        public void NumericPositionOfAZeroHoldOrMissingMaterial()
        {
            Material("停.SOM", "SORM", 0, new byte[] { 1, 2 }, 1024);
            string file = Path.Combine(素材, "停.SOM");
            byte[] m = File.ReadAllBytes(file);
            m[36] = 1;                                                            // fade 1: 2 steps of one frame
            File.WriteAllBytes(file, m);
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "停"), 115, 10);
            Label stop = Clip(actions, "停");
            Mouse("label27_MouseMove", stop, MouseButtons.None, 1, 10);
            Assert.Equal("停 2步", Get<Label>("yidong").Text);
            Mouse("label27_MouseUp", stop, MouseButtons.Right, 1, 10);
            Call("坐标修改ToolStripMenuItem_Click", null, EventArgs.Empty);
            TextBox start = Get<TextBox>("坐标起点"), length = Get<TextBox>("坐标长度");
            Assert.Equal(new[] { "20", "2" }, new[] { start.Text, length.Text });
            length.Text = "3";
            Call("坐标起点_KeyPress", start, new KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 115, 6 }, new[] { stop.Left, stop.Width });

            File.Delete(file);
            Mouse("label27_MouseMove", stop, MouseButtons.None, 1, 10);
            Call("坐标修改ToolStripMenuItem_Click", null, EventArgs.Empty);
            Call("坐标起点_KeyPress", start, new KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 115, 6 }, new[] { stop.Left, stop.Width });
            Assert.False(File.Exists(file));
        }

        // J29: a window minimised and restored stays visible: only the maximised layout hides it while it runs (it was
        // left at opacity 0 outside that layout).
        [Fact]
        public void RestoredWindowStaysVisible()
        {
            foreach (var state in new[] { FormWindowState.Minimized, FormWindowState.Normal })
            {
                w.WindowState = state;
                Until(() => false, 300);
            }
            Assert.Equal(1.0, w.Opacity);
        }

        // J27: a chase material whose .SOS is shorter than its header (46 bytes) dropped on its list for effect row 1, or
        // on the effect timeline, adds a chase clip there, and its file stays as it was (indexing byte 47 threw); one
        // whose .SOS is gone makes no file (an empty one was made, and the drop threw), and one too short for its
        // length byte 45 drops as a chase clip too (reading its length threw).
        [Fact]
        public void ShortChaseFileDropsAsAChaseClip()
        {
            var m = new byte[46];
            m[32] = 2; m[37] = 1;
            File.WriteAllBytes(Path.Combine(素材, "滑.SOS"), m);
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
            Get<TabControl>("素材列表").SelectedIndex = 2;
            var effects = Get<Panel>("效果层背景");
            Mouse("su_MouseUp", effects, MouseButtons.Left, 300, 10);
            var list = Get<ListView>("滑步跑马素材1");
            Call("滑步跑马素材1_DragDrop", list, new DragEventArgs(new DataObject(Item("滑步跑马素材1", "滑")), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
            Label clip = Clip(effects, "滑");
            Assert.Equal(new object[] { 2, w.滑步颜色 }, new object[] { clip.Top, clip.BackColor });
            Drop("效果层背景_DragDrop", effects, Item("滑步跑马素材1", "滑"), 300, 40);
            Assert.Equal(w.滑步颜色, effects.Controls.OfType<Label>().Single(l => l.Text == "滑" && l.Top > 30).BackColor);
            Assert.Equal(m, File.ReadAllBytes(Path.Combine(素材, "滑.SOS")));
            File.Delete(Path.Combine(素材, "滑.SOS"));                                      // gone: no file is made
            Drop("效果层背景_DragDrop", effects, Item("滑步跑马素材1", "滑"), 300, 70);
            Assert.Empty(Directory.GetFiles(素材, "滑*"));
            File.WriteAllBytes(Path.Combine(素材, "滑.SOS"), new byte[40]);                  // too short for its length byte 45
            Drop("效果层背景_DragDrop", effects, Item("滑步跑马素材1", "滑"), 300, 100);
            Assert.Equal(w.滑步颜色, effects.Controls.OfType<Label>().Single(l => l.Text == "滑" && l.Top > 90).BackColor);
        }

        // J28: a right-click on a clip that a clip of a one-letter name follows offers 生成过渡素材 for it (the test
        // of the name's first two letters threw), and 动作素材块_MouseDown/MouseMove move a clip as the Label it is.
        [Fact]
        public void ClipFollowedByAOneLetterClip()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 40);      // 40 px
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "跑"), 155, 40);
            Label walk = Clip(actions, "走");
            Mouse("label27_MouseUp", walk, MouseButtons.Right, 10, 10);
            Assert.True(Get<ToolStripMenuItem>("生成过渡素材ToolStripMenuItem").Enabled);
            Assert.Equal("跑", Get<string>("过渡素材名"));

            Mouse("动作素材块_MouseDown", walk, MouseButtons.Left, 20, 10);
            Mouse("动作素材块_MouseMove", walk, MouseButtons.Left, 61, 10);
            Assert.Equal(156, walk.Left);
        }

        // J28: two effect clips dragged together until the first reaches the start: the other, selected before or
        // after it, is checked at where the group stops, and as a clip is there the group stays (it moved onto that
        // clip).
        [Fact]
        public void EffectGroupStoppedAtTheStartLandsOnNoClip()
        {
            var effects = Get<Panel>("效果层背景");
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "亮"), 83, 10);    // row 0, 8 px
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "亮"), 195, 40);   // row 1
            Drop("效果层背景_DragDrop", effects, Item("效果层素材1", "闪"), 203, 40);   // row 1 after it, 12 px
            Label first = effects.Controls.OfType<Label>().Single(l => l.Text == "亮" && l.Top == 2), flash = Clip(effects, "闪");
            var selected = Get<List<Control>>("素材选中表");
            foreach (var order in new[] { new Control[] { first, flash }, new Control[] { flash, first } })
            {
                selected.Clear();
                selected.AddRange(order);  // as Ctrl+clicks select them, the stopping clip first or last
                Mouse("效果素材块_MouseDown", flash, MouseButtons.Left, 6, 5);
                Mouse("效果素材块_MouseMove", flash, MouseButtons.Left, -25, 5);   // 32 px left: the first stops 8 px left
                Mouse("效果素材块_MouseUp", flash, MouseButtons.Left, -25, 5);
                Assert.Equal(new[] { 83, 203 }, new[] { first.Left, flash.Left });
            }
        }

        // J32: choosing 外部节拍 again after another speed keeps the one pipe loop (each choice started one more, and
        // the beat program served a client per loop).
        [Fact]
        public void ExternalBeatChosenAgainKeepsOneConnection()
        {
            var beats = System.Diagnostics.Process.Start("python3", "\"" + Path.Combine(Stubs(), "beat_pipe.py") + "\" 75");
            Func<int> clients = () =>
            {
                var ss = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ss", "-xpH state established") { RedirectStandardOutput = true, UseShellExecute = false });
                return ss.StandardOutput.ReadToEnd().Split('\n').Count(l => l.Contains("pid=" + beats.Id + ","));
            };
            try
            {
                for (int i = 0; i < 100 && !File.Exists("/tmp/CoreFxPipe_DrumPipe"); i++) System.Threading.Thread.Sleep(50);
                var speed = Get<ComboBox>("BPM");
                speed.SelectedIndex = 4;
                Assert.True(Until(() => clients() == 1, 5000), "connected");
                speed.SelectedIndex = 0;
                speed.SelectedIndex = 4;
                Until(() => clients() > 1, 3000);
                Assert.Equal(1, clients());
            }
            finally
            {
                EndBeat(beats);
            }
        }

        // J28: in 坐标修改 an emptied start box, or a length box with a slip of the keyboard, waits for the number, and
        // its OK (Enter) leaves the clip as it is while a box is empty.
        [Fact]
        public void NumericPositionWaitsForTheNumber()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 115, 10);
            Label walk = Clip(actions, "走");
            Mouse("label27_MouseUp", walk, MouseButtons.Right, 10, 10);
            Call("坐标修改ToolStripMenuItem_Click", null, EventArgs.Empty);
            TextBox start = Get<TextBox>("坐标起点"), length = Get<TextBox>("坐标长度");
            start.Text = "";
            Call("坐标起点_KeyPress", start, new KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 115, 40 }, new[] { walk.Left, walk.Width });
            length.Text = "3w";
            start.Text = "30";
            length.Text = "3";
            Call("坐标起点_KeyPress", start, new KeyPressEventArgs('\r'));
            Assert.Equal(new[] { 135, 60 }, new[] { walk.Left, walk.Width });
        }
        // Materials written after 新建工程 are listed as the program lists its 素材 folder.
        void Relist() { Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\"); }

        // Channel `ch` of frame `f` of a preview buffer: 定点同步演示 (the action frames the start line outputs, built
        // by a press on a ruler) or 同步演示 (the synchronized preview's).
        byte Frame(string buffer, int f, int ch) { return Get<byte[]>(buffer)[f * w.fsize + ch]; }

        void StartSynchronizedPreview()
        {
            Get<CheckBox>("同步预览").Checked = true;
            Get<CheckBox>("动作预览").Checked = true;
            Assert.True(Get<Timer>("同步演示定时").Enabled);
        }

        // J31: a slide clip whose material was cut short (under its 48-byte header) is passed over: a press on the effect
        // ruler builds and outputs the frames, and the synchronized preview starts (both threw, and the program closed).
        [Fact]
        public void ShortSlideMaterialIsPassedOver()
        {
            Material("滑.SOS", "SORS", 1, new byte[] { 50, 60 }, 1024);
            Relist();
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);   // ch 1: 100
            Get<TabControl>("素材列表").SelectedIndex = 2;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("滑步跑马素材1", "滑"), 75, 10);
            File.WriteAllBytes(Path.Combine(素材, "滑.SOS"), new byte[40]);

            var ruler = Get<Panel>("效果刻度");
            Call("效果刻度_MouseDown", ruler, new MouseEventArgs(MouseButtons.Left, 1, 84, 5, 0));
            Call("效果刻度_MouseUp", ruler, new MouseEventArgs(MouseButtons.Left, 1, 84, 5, 0));
            Assert.Equal(100, w.DMX512[0]);
            StartSynchronizedPreview();
        }

        // J30/J31: a dimmer slot (the last channel type) scales the colour channels of its clip once, frame by frame at
        // the step the frame shows, on 2 fixtures, in the start line's frames and the synchronized preview's alike: a
        // fade (hold 2, fade 2: dimmer 0 0 0 100 200 200 200, red 200) and a plain clip (hold 2: dimmer 128 128 192 192).
        [Fact]
        public void DimmerScalesItsClipOnceAtEachFrame()
        {
            byte dimmer = (byte)(w.lTrackBar1.通道名.Length - 1);
            for (int i = 0; i < 2; i++)                                       // A001 at 0 and A002 at 2: red, dimmer
            {
                w.配置[64 + 64 * i + 16] = (byte)(2 * i);
                w.配置[64 + 64 * i + 18] = 2;
                w.配置[64 + 64 * i + 21] = dimmer;
            }
            foreach (var name in new[] { "渐.SOM", "调.SOM", "暗.SOE" })
            {
                bool effect = name == "暗.SOE";
                var m = new byte[3072];
                System.Text.Encoding.ASCII.GetBytes(effect ? "SORE" : "SORM").CopyTo(m, 0);
                m[32] = (byte)(effect ? 1 : 2); m[33] = 2; m[36] = (byte)(name == "渐.SOM" ? 2 : 0); m[37] = (byte)(effect ? 1 : 2);
                m[50] = 2; m[176] = 1; m[177] = dimmer;
                byte[] dim = name == "渐.SOM" ? new byte[] { 0, 200 } : new byte[] { 128, 192 };
                for (int s = 0; s < m[32]; s++)
                    for (int f = 0; f < 2; f++)
                    {
                        int at = effect ? 1024 : 1024 + s * 1024 + f * 16;
                        m[at] = 200;
                        m[at + 1] = dim[s];
                    }
                File.WriteAllBytes(Path.Combine(素材, name), m);
            }
            Relist();
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "渐"), 75, 10);   // frames 0-7
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "调"), 95, 40);   // frames 10-13
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "暗"), 75, 10);

            Call("动作刻度_MouseDown", Get<Panel>("动作刻度"), new MouseEventArgs(MouseButtons.Left, 1, 76, 5, 0));
            Assert.Equal(100, Frame("定点演示文件", 0, 2));                    // 200 × 128 / 255
            StartSynchronizedPreview();
            foreach (var buffer in new[] { "定点同步演示", "同步演示" })
            {
                Assert.Equal(new byte[] { 156, 200 }, new[] { Frame(buffer, 5, 2), Frame(buffer, 5, 3) });
                Assert.Equal(new byte[] { 100, 150 }, new[] { Frame(buffer, 11, 0), Frame(buffer, 12, 0) });
            }
            Get<CheckBox>("动作预览").Checked = false;
        }

        // J30/J31: a recording held 2 frames a step fills just its own 4 frames, also when a longer clip on a lower row
        // sizes the frames first or last, and a clip with a lead-in frame plays its steps after it, in the start line's
        // frames and the synchronized preview's alike.
        [Fact]
        public void RecordingAndLeadInClipsFillTheirOwnFrames()
        {
            var rec = new byte[262144];                                       // as 录制加 makes it: 2 frames of ch 1, hold 2
            System.Text.Encoding.ASCII.GetBytes("SORR").CopyTo(rec, 0);
            rec[32] = 2; rec[34] = 1; rec[37] = 2; rec[1024] = 30; rec[1536] = 40;
            File.WriteAllBytes(Path.Combine(素材, "录.SOR"), rec);
            Material("引.SOM", "SORM", 1, new byte[] { 100, 200 }, 1024);
            var lead = File.ReadAllBytes(Path.Combine(素材, "引.SOM"));
            lead[45] = 1;
            File.WriteAllBytes(Path.Combine(素材, "引.SOM"), lead);
            Relist();
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "录"), 115, 10);   // frames 20-23
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 75, 40);    // frames 0-19: 100, then 200
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "录"), 83, 70);    // frames 4-7
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "引"), 135, 100);  // frames 30-32

            Call("动作刻度_MouseDown", Get<Panel>("动作刻度"), new MouseEventArgs(MouseButtons.Left, 1, 76, 5, 0));
            StartSynchronizedPreview();
            foreach (var buffer in new[] { "定点同步演示", "同步演示" })
                Assert.Equal(new byte[] { 30, 40, 100, 30, 40, 100 }, new[] { 4, 6, 8, 21, 22, 31 }.Select(f => Frame(buffer, f, 0)));
            Get<CheckBox>("动作预览").Checked = false;
        }

        // The two fixtures at 0 and 2, each a red channel (type 1) and a dimmer (the last type, which scales types 1-4);
        // returns the dimmer's type.
        int DimmerFixtures()
        {
            int dimmer = w.lTrackBar1.通道名.Length - 1;
            for (int i = 0; i < 2; i++) { w.配置[64 + 64 * i + 16] = (byte)(2 * i); w.配置[64 + 64 * i + 18] = 2; w.配置[64 + 64 * i + 21] = (byte)dimmer; }
            return dimmer;
        }

        // An action material on both dimmer fixtures: channel types `codes`, step s holding steps[s] on each fixture.
        void DimmedMaterial(string file, int hold, byte[] codes, params byte[][] steps)
        {
            var m = new byte[1024 + steps.Length * 1024];
            System.Text.Encoding.ASCII.GetBytes("SORM").CopyTo(m, 0);
            m[32] = (byte)steps.Length; m[33] = 2; m[34] = (byte)codes.Length; m[37] = (byte)hold; m[50] = 2;
            codes.CopyTo(m, 176);
            for (int s = 0; s < steps.Length; s++) for (int f = 0; f < 2; f++) steps[s].CopyTo(m, 1024 + s * 1024 + f * 16);
            File.WriteAllBytes(Path.Combine(素材, file), m);
        }

        // A console recording of DMX channel `channel`, a value a recorded frame, each held `hold` ticks; listed again
        // as opening the project lists it.
        void Recording(string file, int hold, int channel, params byte[] frames)
        {
            var m = new byte[1024 + frames.Length * 512];
            System.Text.Encoding.ASCII.GetBytes("SORR").CopyTo(m, 0);
            m[32] = (byte)frames.Length; m[34] = 1; m[37] = (byte)hold; m[48] = (byte)channel;
            for (int s = 0; s < frames.Length; s++) m[1024 + s * 512 + channel] = frames[s];
            File.WriteAllBytes(Path.Combine(素材, file), m);
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
        }

        static byte[] Channel(byte[] frames, int channel, int from, int count)
        {
            return Enumerable.Range(from, count).Select(f => frames[f * 2048 + channel]).ToArray();
        }

        // J30: the action preview scales a clip's red channels by its dimmer channel once, on the clip's own frames (2 px
        // a frame) and by the step each frame plays: 200 at dimmer 128 is 100, at 255 it stays 200.
        [Fact]
        public void ActionPreviewScalesRedByTheDimmerOnceOnTheClipsFrames()
        {
            DimmedMaterial("调.SOM", 2, new byte[] { 1, (byte)DimmerFixtures() }, new byte[] { 200, 128 }, new byte[] { 200, 255 });
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
            Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "调"), 95, 10);   // frames 10-13
            Get<CheckBox>("动作预览").Checked = true;
            byte[] frames = Get<byte[]>("演示文件");
            Get<CheckBox>("动作预览").Checked = false;
            Assert.Equal(new byte[] { 0, 100, 100, 200, 200 }, Channel(frames, 0, 9, 5));
            Assert.Equal(new byte[] { 0, 100, 100, 200, 200 }, Channel(frames, 2, 9, 5));
        }

        // J30: the action preview plays a recording held 2 ticks a frame and stretched to two rounds, round after round,
        // and a later clip on another row that ends before it leaves its frames in place.
        [Fact]
        public void ActionPreviewPlaysAStretchedRecordingWhole()
        {
            Recording("录.SOR", 2, 4, 10, 20, 30);
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "录"), 75, 10);
            Clip(actions, "录").Width = 24;                                                             // frames 0-11
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "跑"), 75, 40);                  // frames 0-9
            Get<CheckBox>("动作预览").Checked = true;
            byte[] frames = Get<byte[]>("演示文件");
            Get<CheckBox>("动作预览").Checked = false;
            Assert.Equal(new byte[] { 10, 10, 20, 20, 30, 30, 10, 10, 20, 20, 30, 30 }, Channel(frames, 4, 0, 12));
        }

        // J30, 生成同步文件 (the build of both timelines for the synchronized preview): a dimmed clip's red channels are
        // scaled by its dimmer once, on the clip's own frames, also while a material of more steps is open in the
        // editor, and a fading (gradient) action clip's red is scaled too.
        [Fact]
        public void SyncBuildScalesRedByTheDimmerOnceOnTheClipsFrames()
        {
            byte dimmer = (byte)DimmerFixtures();
            DimmedMaterial("调.SOM", 2, new byte[] { 1, dimmer }, new byte[] { 200, 128 }, new byte[] { 200, 255 });
            DimmedMaterial("渐.SOM", 2, new byte[] { 1, dimmer }, new byte[] { 200, 128 }, new byte[] { 200, 128 });
            DimmedMaterial("长.SOM", 1, new byte[] { 1 }, new byte[] { 1 }, new byte[] { 2 }, new byte[] { 3 }, new byte[] { 4 }, new byte[] { 5 });
            File.WriteAllBytes(Path.Combine(素材, "渐.SOM"), File.ReadAllBytes(Path.Combine(素材, "渐.SOM")).Select((b, i) => i == 36 ? (byte)2 : b).ToArray());
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
            Item("动作层素材2", "长");                                                                     // open in the editor: 5 steps
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "调"), 95, 10);                     // frames 10-13
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "渐"), 75, 40);                     // frames 0-7
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);    // the build reads the effect's frames
            Call("保存块到工程");                                                                          // as 加载同步预览 does first
            Call("生成同步文件");
            byte[] frames = Get<byte[]>("同步演示");
            Assert.Equal(new byte[] { 0, 100, 100, 200, 200 }, Channel(frames, 0, 9, 5));
            Assert.Equal(new byte[] { 0, 100, 100, 200, 200 }, Channel(frames, 2, 9, 5));
            Assert.Contains((byte)100, Channel(frames, 0, 0, 8));
            Assert.All(Channel(frames, 0, 0, 8).Where(v => v > 0), v => Assert.Equal(100, v));
        }

        // J30, 生成同步文件: a recording held 2 ticks a frame and stretched to two rounds is written round after round,
        // and a recording of 4 frames at the start of the timeline is written whole.
        [Fact]
        public void SyncBuildWritesRecordingsWhole()
        {
            Recording("录.SOR", 2, 4, 10, 20, 30);
            Recording("记.SOR", 1, 5, 1, 2, 3, 4);
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "录"), 75, 10);
            Clip(actions, "录").Width = 24;                                                             // frames 0-11
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "记"), 75, 40);                  // frames 0-3
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);    // the build reads the effect's frames
            Call("保存块到工程");                                                                          // as 加载同步预览 does first
            Call("生成同步文件");
            byte[] frames = Get<byte[]>("同步演示");
            Assert.Equal(new byte[] { 10, 10, 20, 20, 30, 30, 10, 10, 20, 20, 30, 30 }, Channel(frames, 4, 0, 12));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Channel(frames, 5, 0, 4));
        }

        // J30: a clip whose material is gone (deleted, or left in another effect) is left out of the action preview, and
        // the effect preview of a clip whose material is gone plays the others (it threw IndexOutOfRangeException in
        // 复制控件); no preview, the synchronized one included, makes an empty file for it.
        [Fact]
        public void PreviewsLeaveOutAClipWhoseMaterialIsGone()
        {
            var actions = Get<Control>("动作层背景");
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "走"), 75, 10);
            Drop("动作层背景_DragDrop", actions, Item("动作层素材1", "跑"), 75, 40);
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 75, 10);
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "亮"), 75, 40);
            File.Delete(Path.Combine(素材, "跑.SOM"));
            File.Delete(Path.Combine(素材, "亮.SOE"));
            CheckBox action = Get<CheckBox>("动作预览"), effect = Get<CheckBox>("效果预览");

            action.Checked = true;
            Assert.Equal(new byte[] { 100, 200 }, Channel(Get<byte[]>("演示文件"), 0, 0, 20).Distinct());
            action.Checked = false;
            Assert.False(File.Exists(Path.Combine(素材, "跑.SOM")));

            effect.Checked = true;
            Call("效果预览_Click", effect, EventArgs.Empty);
            Assert.Equal(new byte[] { 10, 20, 30, 10 }, Watch(1, 3000).SkipWhile(v => v == 0).Take(4));
            effect.Checked = false;
            Call("效果预览_Click", effect, EventArgs.Empty);
            StartSynchronizedPreview();
            Assert.False(File.Exists(Path.Combine(素材, "跑.SOM")) || File.Exists(Path.Combine(素材, "亮.SOE")));
        }

        // J33: an effect renamed to a longer name that begins with its song's keeps the song (打开音乐 loads it), and the
        // action and effect previews start and play it (both threw ArgumentOutOfRangeException).
        [Fact]
        public void PreviewsPlayTheSongOfAnEffectRenamedLonger()
        {
            string song = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
            string copy = Path.Combine(w.根目录, "音乐", "song120.mp3");
            try
            {
                var wave = Get<PictureBox>("waveDisplay");
                Answer(() => CallToEnd("button36_Click"), song);
                Assert.True(Until(() => Drawn(wave, Color.Yellow), 20000), "beat marks");
                Ui.OnDialog<重命名>(d => { Ui.Get<TextBox>(d, "名称").Text = "song120.mp3 live"; Ui.Raise(d, "确定_Click"); });
                Call("非音频列表_MouseDoubleClick", Get<ListView>("非音频列表"), new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                CallToEnd("button38_Click");
                Assert.True(Until(() => Drawn(wave, Color.Yellow), 20000), "beat marks");
                Assert.Equal("song120.mp3", Get<Label>("歌名").Text);
                Drop("动作层背景_DragDrop", Get<Control>("动作层背景"), Item("动作层素材1", "走"), 75, 10);
                CheckBox action = Get<CheckBox>("动作预览"), effect = Get<CheckBox>("效果预览");

                action.Checked = true;
                Assert.Equal(PlayStates.Play, w.Music.PlayState);
                action.Checked = false;

                effect.Checked = true;
                Call("效果预览_Click", effect, EventArgs.Empty);
                Assert.Equal(PlayStates.Play, w.Music.PlayState);
                effect.Checked = false;
                Call("效果预览_Click", effect, EventArgs.Empty);
            }
            finally { File.Delete(copy); }
        }

        // J30: a chase clip whose material is gone once the effect preview runs is passed over: no empty file takes
        // its place and the preview steps on to the clip after it.
        [Fact]
        public void EffectPreviewPassesOverAChaseWhoseMaterialIsGone()
        {
            string chase = Path.Combine(素材, "跑马.SOS");
            Material("跑马.SOS", "SORS", 1, new byte[] { 70, 80 }, 1024);
            Call("加载素材列表", 素材 + "\\");
            Get<TabControl>("素材列表").SelectedIndex = 2;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("滑步跑马素材1", "跑马"), 75, 10);   // steps 0-1
            Get<TabControl>("素材列表").SelectedIndex = 1;
            Drop("效果层背景_DragDrop", Get<Panel>("效果层背景"), Item("效果层素材1", "闪"), 83, 10);      // ch 2: 10 at step 3
            CheckBox effect = Get<CheckBox>("效果预览");
            effect.Checked = true;
            Call("效果预览_Click", effect, EventArgs.Empty);
            Get<Timer>("演示").Enabled = false;
            File.Delete(chase);
            for (int tick = 0; tick < 16; tick++) Call("演示_Tick", null, EventArgs.Empty);   // steps 0-3, one each 5 ticks
            Assert.Equal(10, w.DMX512[1]);
            Assert.False(File.Exists(chase));
            effect.Checked = false;
            Call("效果预览_Click", effect, EventArgs.Empty);
        }

        // J33: with the music strip open, a song added is analysed in the background, but its waveform and beat marks
        // are put on the strip from the window's own thread, so a check of cross-thread control access lets them through.
        [Fact]
        public void SongStripIsDrawnOnTheWindowsThread()
        {
            string song = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
            string copy = Path.Combine(w.根目录, "音乐", "song120.mp3");
            bool checking = Control.CheckForIllegalCrossThreadCalls;
            for (Control c = Get<Panel>("音乐扩展区"); c != null; c = c.Parent) c.Visible = true;
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                var wave = Get<PictureBox>("waveDisplay");
                Answer(() => CallToEnd("button36_Click"), song);
                Assert.True(Until(() => Drawn(wave, Color.Yellow), 20000), "beat marks");
                Assert.True(Drawn(wave, Color.Green), "waveform");
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = checking;
                File.Delete(copy);
            }
        }
    }
}
