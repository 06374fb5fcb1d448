using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J18–J26, the material editor: a material in a temp project is opened by selecting it in its list, and is
    // then edited through the editor's own controls and handlers.
    public class EditorJobsTests : IDisposable
    {
        readonly 视觉编辑主界面 w = Ui.Window();
        readonly string dir = Ui.TempDir();

        public EditorJobsTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "素材"));
            w.文件路径 = Get<Label>("label27").Text = Path.Combine(dir, "visdata5.ivd");
            w.根目录 = dir;
        }

        public void Dispose()
        {
            w.Dispose();
            Directory.Delete(dir, true);
        }

        T Get<T>(string name) { return Ui.Get<T>(w, name); }
        ListView Steps { get { return Get<ListView>("ListStep"); } }
        ListView Fixtures { get { return Get<ListView>("已选灯具列表"); } }
        byte[] M { get { return w.素材文件; } }
        void Call(string name, params object[] args)
        {
            try { Ui.Call(w, name, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        void Raise(string handler) { Call(handler, w, EventArgs.Empty); }
        void Select(ListView list, params int[] items)
        {
            list.SelectedItems.Clear();
            foreach (int i in items) list.Items[i].Selected = true;
            Application.DoEvents();
        }
        static void Invoke(Control c, string method, EventArgs e)
        {
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }
        static MouseEventArgs Left(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }

        // Runs an action that may show message boxes and answers each with the given result.
        static void Answering(DialogResult result, Action run)
        {
            EventHandler idle = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                { f.DialogResult = result; f.Close(); }
            };
            Application.Idle += idle;
            try { run(); } finally { Application.Idle -= idle; }
        }

        // A 配置 record: fixture i at a 1-based address of line A, its channels of the given types.
        void Fixture(int i, int address, params byte[] types)
        {
            int r = 64 + 64 * i;
            Encoding.Default.GetBytes(address.ToString("000") + "--PAR").CopyTo(w.配置, r);
            w.配置[r + 13] = (byte)'A';
            w.配置[r + 16] = (byte)(address - 1);
            w.配置[r + 17] = (byte)((address - 1) >> 8);
            w.配置[r + 18] = (byte)types.Length;
            types.CopyTo(w.配置, r + 20);
            w.配置[3] = (byte)Math.Max(w.配置[3], i + 1);
        }

        // A material of 256 KB: step count at 32, fixture count at 33, channel count at 34, hold at 37, the fixtures'
        // 0-based addresses from 48, the channel map from 176; steps from 1024.
        static byte[] Material(int steps, byte[] map, params int[] addresses)
        {
            var m = new byte[262144];
            Encoding.ASCII.GetBytes("SORE").CopyTo(m, 0);
            m[32] = (byte)steps; m[33] = (byte)addresses.Length; m[34] = (byte)map.Length; m[37] = 4;
            for (int f = 0; f < addresses.Length; f++) { m[48 + 2 * f] = (byte)addresses[f]; m[49 + 2 * f] = (byte)(addresses[f] >> 8); }
            map.CopyTo(m, 176);
            return m;
        }

        static readonly byte[] RGBW = { 1, 2, 3, 4 }, PanTilt = { 13, 14 };

        // Writes the material into the project's 素材 folder, lists the folder as opening the project does, and
        // selects the material in the list of its tab (0 action .SOM, 1 effect .SOE, 2 chase .SOS).
        void Open(int tab, string name, byte[] material)
        {
            string ext = new[] { ".SOM", ".SOE", ".SOS" }[tab], list = new[] { "动作层素材2", "效果层素材2", "滑步跑马素材2" }[tab];
            File.WriteAllBytes(Path.Combine(dir, "素材", name + ext), material);
            Call("加载素材列表", Path.GetDirectoryName(w.文件路径) + "\\素材\\");
            Get<TabControl>("素材区").SelectedIndex = tab;
            var items = Get<ListView>(list);
            Select(items, items.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == name).Index);
        }

        // Action material, 3 steps, fixtures A001 and A011 (4 channels): step s, fixture f, channel k holds s*100+f*10+k+1.
        void OpenAction()
        {
            Fixture(0, 1, RGBW);
            Fixture(1, 11, RGBW);
            var m = Material(3, RGBW, 0, 10);
            for (int s = 0; s < 3; s++) for (int f = 0; f < 2; f++) for (int k = 0; k < 4; k++) m[1024 + s * 1024 + f * 16 + k] = (byte)(s * 100 + f * 10 + k + 1);
            Open(0, "动作", m);
        }

        byte[] Column(int fixture, int channel = 0) { return Enumerable.Range(0, M[32]).Select(s => M[1024 + s * 1024 + fixture * 16 + channel]).ToArray(); }

        // J18: steps are added, inserted, deleted, copied and pasted in the material, and a selected step shows on the
        // strip and goes out to DMX for every fixture of the material.
        [Fact]
        public void StepsAreEditedAndTheSelectedStepIsShownAndOutput()
        {
            OpenAction();
            Assert.Equal(3, Steps.Items.Count);
            Select(Steps, 2);
            Assert.Equal(new byte[] { 201, 202, 203, 204 }, w.lTrackBar1.DMX.Take(4));
            Assert.Equal(new byte[] { 201, 202, 203, 204, 0, 0, 0, 0, 0, 0, 211, 212, 213, 214 }, w.DMX512.Take(14));

            Raise("toolStripButton2_Click");                       // add: a copy of the last step
            Assert.Equal(new byte[] { 1, 101, 201, 201 }, Column(0));
            Assert.Equal(new byte[] { 11, 111, 211, 211 }, Column(1));
            Select(Steps, 0);
            Raise("toolStripButton3_Click");                       // insert at step 0
            Assert.Equal(new byte[] { 1, 1, 101, 201, 201 }, Column(0));
            Select(Steps, 1);
            Raise("toolStripButton8_Click");                       // delete step 1
            Assert.Equal(new byte[] { 1, 101, 201, 201 }, Column(0));
            Assert.Equal(4, Steps.Items.Count);
            Select(Steps, 1);
            Raise("toolStripButton9_Click");                       // copy step 1 ...
            Select(Steps, 3);
            Raise("toolStripButton10_Click");                      // ... over step 3
            Assert.Equal(new byte[] { 1, 101, 201, 101 }, Column(0));
            Assert.Equal(new byte[] { 11, 111, 211, 111 }, Column(1));
            Assert.Equal("4", Get<TextBox>("总步数").Text);
            Assert.Equal(101, w.lTrackBar1.DMX[0]);
            Assert.Equal(111, w.DMX512[10]);
        }

        // J19: the strip's +1 arrow, all-steps marker, wheel and Up key edit the selected fixture's channel in the
        // selected step (the marker: in every step) and put it out to DMX.
        [Fact]
        public void StripEditsGoIntoTheStepAndOutToDmx()
        {
            OpenAction();
            Select(Steps, 1);
            var strip = w.lTrackBar1;
            Invoke(strip, "OnMouseDown", Left(2 * 40 + 20, 110));   // column 2, the +1 arrow
            Invoke(strip, "OnMouseUp", Left(2 * 40 + 20, 110));
            Assert.Equal(104, M[1024 + 1024 + 2]);
            Assert.Equal(104, w.DMX512[2]);

            // The marker asks first (the strip repaints meanwhile); it then marks the column and changes no value.
            Answering(DialogResult.OK, () => Invoke(strip, "OnMouseDown", Left(2 * 40 + 20, 5)));
            Invoke(strip, "OnMouseUp", Left(2 * 40 + 20, 5));
            Assert.Equal(new byte[] { 104, 104, 104 }, Column(0, 2));
            Assert.Equal(new byte[] { 13, 113, 213 }, Column(1, 2));

            Invoke(strip, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 2 * 40 + 20, 200, 120));
            Assert.Equal(new byte[] { 105, 105, 105 }, Column(0, 2));
            Invoke(strip.地址, "OnKeyDown", new KeyEventArgs(Keys.Up));
            Call("lTrackBar1_KeyUp", strip, new KeyEventArgs(Keys.Up));
            Assert.Equal(new byte[] { 106, 106, 106 }, Column(0, 2));
            Assert.Equal(106, w.DMX512[2]);
        }

        // J20: the header fields write the material header; 回退 mirrors the steps after themselves.
        [Fact]
        public void HeaderFieldsSetTheMaterialHeader()
        {
            OpenAction();
            Get<TextBox>("停留时间").Text = "3";
            Get<CheckBox>("每步渐变").Checked = true;
            Get<TextBox>("渐变时间").Text = "5";
            Get<CheckBox>("跳步").Checked = true;
            Get<TextBox>("预埋").Text = "2";
            Get<CheckBox>("节奏跑马").Checked = true;
            Assert.Equal(new byte[] { 1, 5, 3 }, M.Skip(35).Take(3));
            Assert.Equal(new byte[] { 2, 0, 1 }, M.Skip(45).Take(3));
            Assert.All(Steps.Items.Cast<ListViewItem>(), i => Assert.Equal("停留300ms", i.SubItems[1].Text));

            Invoke(Get<CheckBox>("back"), "OnClick", EventArgs.Empty);
            Assert.Equal(1, M[43]);
            Assert.Equal(6, Steps.Items.Count);
            Assert.Equal(new byte[] { 1, 101, 201, 201, 101, 1 }, Column(0));
            Assert.Equal("6", Get<ListView>("动作层素材2").Items[0].SubItems[2].Text);
        }

        // J21: the channel count trims the channel map; a slot picker sets a slot's channel type; a temporary
        // channel puts its value out on that type's channel of every fixture.
        [Fact]
        public void ChannelMapAndTemporaryChannels()
        {
            OpenAction();
            Get<ComboBox>("占用通道").SelectedIndex = 1;             // 2 channels
            Assert.Equal(2, M[34]);
            Assert.Equal(new byte[] { 1, 2, 0, 0 }, M.Skip(176).Take(4));
            Assert.Equal(2 * 40 + 1, w.lTrackBar1.Width);

            Raise("已选灯具列表_Click");                             // the picker lists the fixture's channels
            var picker = Get<ListView>("通道选择");
            Call("通道选择1_Click", w.单通道选择[1], EventArgs.Empty);
            Select(picker, 2);                                      // 蓝, type 3
            Raise("通道选择_Click");
            Assert.Equal(new byte[] { 1, 3 }, M.Skip(176).Take(2));
            Assert.Equal(3, w.lTrackBar1.通道图[1]);

            Raise("button16_Click");                                // add a temporary channel: 白, type 4
            Select(picker, 3);
            Raise("通道选择_Click");
            var temp = Get<ListView>("临时");
            Select(temp, 0);
            Get<TrackBar>("临时通道值").Value = 77;
            Raise("临时通道值_Scroll");
            Assert.Equal(new byte[] { 1, 0, 2, 77 }, w.DMX512.Take(4));   // type 3 (channel 2) takes map slot 1
            Assert.Equal(77, w.DMX512[13]);
        }

        // J22: playing an effect with per-step fades steps through hold and fade frames on the strip and DMX, and
        // moves the step selection; gamma bends the fade.
        [Fact]
        public void PreviewPlaysFadesAndGamma()
        {
            Fixture(0, 1, RGBW);
            var m = Material(2, RGBW, 0);
            m[37] = 1; m[36] = 2;
            m[1024 + 16] = 100;                                     // channel 0: step 0 at 0, step 1 at 100
            Open(1, "渐变", m);
            Assert.True(Get<CheckBox>("每步渐变").Checked);
            Func<byte[]> play = () =>
            {
                Raise("toolStripButton11_Click");
                Assert.True(Get<Timer>("播放").Enabled);
                return Enumerable.Range(0, 6).Select(i => { Raise("播放_Tick"); return w.DMX512[0]; }).ToArray();
            };
            Assert.Equal(new byte[] { 0, 0, 50, 100, 100, 50 }, play());
            Assert.Equal(0, Steps.SelectedIndices[0]);
            Get<CheckBox>("伽马校准").Checked = true;
            Assert.Equal(new byte[] { 0, 0, 25, 100, 100, 25 }, play());
            Raise("toolStripButton12_Click");
            Assert.False(Get<Timer>("播放").Enabled);
        }

        // An action of two pan/tilt fixtures, opened, and a click on the motion pad's circle.
        void CircleOnTwoFixtures()
        {
            Fixture(0, 1, PanTilt);
            Fixture(1, 11, PanTilt);
            Open(0, "圆", Material(1, PanTilt, 0, 10));
            var pad = Get<Panel>("模拟区");
            Call("模拟区_MouseDown", pad, Left(170, 120));
            Call("模拟区_MouseUp", pad, Left(170, 120));
        }

        // J23: a click on the motion pad makes a circle: half a turn out and back, at the same tilt, for every
        // fixture of the action.
        [Fact]
        public void MotionPadMakesACircle()
        {
            CircleOnTwoFixtures();
            Raise("toolStripButton12_Click");
            Assert.Equal(36, M[32]);
            Assert.Equal(36, Steps.Items.Count);
            byte[] pan = Column(0), tilt = Column(0, 1);
            Assert.Equal(pan, Column(1));
            Assert.Equal(tilt, Column(1, 1));
            Assert.All(tilt, t => Assert.InRange(t, 61, 65));        // radius 50 of 100
            Assert.Equal(pan.Take(18).OrderBy(p => p), pan.Take(18));
            Assert.Equal(pan.Take(18).Reverse(), pan.Skip(18));
            Assert.Equal(1, M[43]);
        }

        // J24: the 滑步设置 dialog generates a chase: one fixture lit per step, the other channels at their value.
        [Fact]
        public void SweepGeneratorMakesAChase()
        {
            for (int i = 0; i < 4; i++) Fixture(i, 1 + 10 * i, RGBW);
            Open(2, "跑马", Material(1, new byte[] { 1, 2 }, 0, 10, 20, 30));
            Ui.OnDialog<滑步设置>(d =>
            {
                d.临时.Items[1].Selected = true;
                ((NumericUpDown)d.Controls["通道值"]).Value = 200;
                ((Button)d.AcceptButton).PerformClick();
            });
            Call("button14_Click", Get<Button>("滑步设置"), EventArgs.Empty);
            Assert.Equal(4, M[32]);
            Assert.Equal(4, Steps.Items.Count);
            for (int f = 0; f < 4; f++)
            {
                Assert.Equal(Enumerable.Range(0, 4).Select(s => (byte)(s == f ? 255 : 0)), Column(f));
                Assert.All(Column(f, 1), v => Assert.Equal(200, v));
            }
        }

        // J25: the fixtures of a material: the ticked layout fixtures become its addresses (button13), reversed
        // (button43), reordered by a drag that carries each fixture's steps, and removed with their steps.
        [Fact]
        public void MaterialFixturesAreSavedReversedReorderedAndRemoved()
        {
            OpenAction();
            Fixture(2, 21, RGBW);
            Call("打开灯具配置");
            Select(w.LightGroup, 0);
            w.light[0].Checked = w.light[1].Checked = w.light[2].Checked = true;
            Raise("button13_Click");
            Assert.Equal(3, M[33]);
            Assert.Equal(new[] { "A001", "A011", "A021" }, Fixtures.Items.Cast<ListViewItem>().Select(i => i.Text.Substring(0, 4)));
            Func<int[]> addresses = () => Enumerable.Range(0, M[33]).Select(f => Ui.LE16(M, 48 + 2 * f)).ToArray();
            Assert.Equal(new[] { 0, 10, 20 }, addresses());

            Raise("button43_Click");
            Assert.Equal(new[] { 20, 10, 0 }, addresses());

            // Drag the first fixture (A021, steps 1|101|201) in front of the last one: it lands in the middle.
            Select(Fixtures, 0);
            Fixtures.InsertionMark.Index = 2;
            Fixtures.InsertionMark.AppearsAfterItem = false;
            var drop = new DragEventArgs(new DataObject(Fixtures.Items[0]), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);
            Call("已选灯具列表_DragDrop", Fixtures, drop);
            Assert.Equal(new[] { 10, 20, 0 }, addresses());
            Assert.Equal(new byte[] { 11, 111, 211 }, Column(0));
            Assert.Equal(new byte[] { 1, 101, 201 }, Column(1));
            Assert.Equal(1, Fixtures.SelectedIndices[0]);

            Select(Fixtures, 0);
            Raise("移除ToolStripMenuItem1_Click");
            Assert.Equal(new[] { 20, 0 }, addresses());
            Assert.Equal(new byte[] { 1, 101, 201 }, Column(0));
        }

        // J26: choosing a macro by name in an effect loads its steps, channel map and timing into the material, and
        // outputs its first step.
        [Fact]
        public void MacroChosenByNameIsApplied()
        {
            Fixture(0, 1, RGBW);
            Open(1, "效果", Material(1, RGBW, 0));
            Directory.CreateDirectory(Path.Combine(dir, "宏素材"));
            var macro = Material(2, new byte[] { 2, 1 }, 0);
            macro[36] = 3; macro[37] = 6;
            macro[1024] = 50; macro[1025] = 60; macro[1040] = 70;
            File.WriteAllBytes(Path.Combine(dir, "宏素材", "闪.SOB"), macro);
            var combo = Get<ComboBox>("comboBox2");
            combo.Items.Add("闪");
            combo.SelectedItem = "闪";
            Assert.Equal(new byte[] { 2, 1, 2, 0, 3, 6 }, M.Skip(32).Take(6));
            Assert.Equal(new byte[] { 2, 1, 0 }, M.Skip(176).Take(3));
            Assert.Equal(new byte[] { 50, 60, 70 }, new[] { M[1024], M[1025], M[1040] });
            Assert.Equal(2, Steps.Items.Count);
            Assert.Equal(new byte[] { 60, 50 }, w.DMX512.Take(2));
        }

        // J18: effect steps are edited in 临时步数; a step added to an effect goes out to DMX as the strip shows it,
        // before any save.
        [Fact]
        public void AnEffectStepIsOutputAsShownBeforeASave()
        {
            Fixture(0, 1, RGBW);
            var m = Material(2, RGBW, 0);
            m[1024 + 16] = 90;
            Open(1, "效果", m);
            Select(Steps, 1);
            Raise("toolStripButton2_Click");
            Assert.Equal(2, Steps.SelectedIndices[0]);
            Assert.Equal(90, w.lTrackBar1.DMX[0]);
            Assert.Equal(90, w.DMX512[0]);
        }

        // J26: a macro name typed into the action's motion box applies the macro's steps and channel map.
        [Fact]
        public void MacroTypedIntoTheMotionBoxIsApplied()
        {
            OpenAction();
            Directory.CreateDirectory(Path.Combine(dir, "宏素材"));
            var macro = Material(2, new byte[] { 3 }, 0);
            macro[1024] = 50; macro[1040] = 70;
            File.WriteAllBytes(Path.Combine(dir, "宏素材", "闪.SOB"), macro);
            Get<ComboBox>("comboBox3").Text = "闪";
            Assert.Equal(2, Steps.Items.Count);
            Assert.Equal(new byte[] { 2, 1, 3, 0 }, new[] { M[32], M[34], M[176], M[177] });
            Select(Steps, 1);
            Assert.Equal(70, w.lTrackBar1.DMX[0]);
        }

        // J23: a line runs pan fixed from the click to its mirror and back; a figure 8 takes 36 steps without
        // return; the fan puts the fixtures at their centres and its X slider spreads them from the middle one.
        [Fact]
        public void PadMakesLinesFiguresOfEightAndFans()
        {
            for (int i = 0; i < 3; i++) Fixture(i, 1 + 10 * i, PanTilt);
            Open(0, "线", Material(1, PanTilt, 0, 10, 20));
            var pad = Get<Panel>("模拟区");
            var shape = Get<ComboBox>("comboBox3");
            Action<int, int> click = (x, y) => { Call("模拟区_MouseDown", pad, Left(x, y)); Call("模拟区_MouseUp", pad, Left(x, y)); Raise("toolStripButton12_Click"); };

            shape.SelectedIndex = 1;                                // 直线运动
            click(120, 70);
            Assert.Equal(36, M[32]);
            Assert.All(Column(2), p => Assert.Equal(92, p));
            Assert.Equal(new byte[] { 190, 63, 63, 190 }, new[] { 0, 17, 18, 35 }.Select(s => Column(2, 1)[s]));

            shape.SelectedIndex = 2;                                // 8字运动
            click(170, 120);
            Assert.Equal(36, M[32]);
            Assert.Equal(0, M[43]);
            Assert.Equal(Column(0), Column(2));

            shape.SelectedIndex = 3;                                // 扇形
            Raise("扇形归位_Click");
            Assert.Equal(1, M[32]);
            Get<TrackBar>("扇形X轴").Value = 10;
            Raise("扇形X轴_Scroll");
            Assert.Equal(new byte[] { 102, 92, 82 }, new[] { M[1024], M[1024 + 16], M[1024 + 32] });
            Assert.Equal(new byte[] { 127, 127, 127 }, new[] { M[1025], M[1025 + 16], M[1025 + 32] });
        }

        // J23: a centre offset set in the 中心偏移 dialog moves that fixture's circle; the phase offset starts each
        // fixture 偏移步数 steps later than the one before.
        [Fact]
        public void CentreAndPhaseOffsetsShiftTheCircle()
        {
            Fixture(0, 1, PanTilt);
            Fixture(1, 11, PanTilt);
            Open(0, "圆", Material(1, PanTilt, 0, 10));
            Ui.OnDialog<中心偏移>(d =>
            {
                var table = (ListView)d.Controls["灯具表"];
                table.Items[1].Selected = true;
                ((NumericUpDown)d.Controls["偏移X"]).Value = 102;
                d.Close();
            });
            Raise("偏移设置_Click");
            Assert.Equal(102, w.中心偏移[2048 + 11]);
            w.中心配置.SelectedIndex = 1;
            var pad = Get<Panel>("模拟区");
            Call("模拟区_MouseDown", pad, Left(170, 120));
            Call("模拟区_MouseUp", pad, Left(170, 120));
            Raise("toolStripButton12_Click");
            byte[] first = Column(0), second = Column(1);
            Assert.Equal(36, first.Length);
            Assert.Equal(first.Select(p => (byte)(p + 10)), second);

            Get<TextBox>("偏移步数").Text = "3";
            Invoke(Get<CheckBox>("偏移"), "OnClick", EventArgs.Empty);
            Raise("toolStripButton12_Click");
            Assert.Equal(1, M[44]);
            Assert.Equal(first, Column(0));
            Assert.Equal(Enumerable.Range(0, 36).Select(i => second[(i + 3) % 36]), Column(1));
        }

        // J25: the fixture menu mirrors the selected fixture's pan (X) and tilt (Y) about its centre (92, 127 by
        // default).
        [Fact]
        public void MirrorXAndYAboutTheCentre()
        {
            Fixture(0, 1, PanTilt);
            var m = Material(2, PanTilt, 0);
            m[1024] = 100; m[1025] = 200; m[2048] = 50; m[2049] = 27;
            Open(0, "镜", m);
            Raise("x轴反向ToolStripMenuItem_Click");
            Assert.Equal(new byte[] { 84, 134 }, Column(0));
            Raise("y轴反向ToolStripMenuItem_Click");
            Assert.Equal(new byte[] { 54, 227 }, Column(0, 1));
            Assert.Equal(84, w.lTrackBar1.DMX[0]);
        }

        // J25: 导入动作 copies an action's pan and tilt into a chase, cycling the action's steps over the chase's.
        [Fact]
        public void ChaseTakesPanAndTiltFromAnAction()
        {
            Fixture(0, 1, PanTilt);
            var action = Material(2, PanTilt, 0);
            action[1024] = 10; action[1025] = 20; action[2048] = 30; action[2049] = 40;
            File.WriteAllBytes(Path.Combine(dir, "素材", "动作.SOM"), action);
            var chase = Material(3, new byte[] { 13, 14, 1 }, 0);
            chase[1026] = chase[2050] = chase[3074] = 255;
            Open(2, "跑马", chase);
            Answering(DialogResult.No, () =>
            {
                Raise("导入动作_Click");                             // from the chase to the action list ...
                Assert.Equal(0, Get<TabControl>("素材区").SelectedIndex);
                Raise("导入动作_Click");                             // ... and the action's moves into the chase
            });
            Assert.Equal(2, Get<TabControl>("素材区").SelectedIndex);
            Assert.Equal(new byte[] { 10, 30, 10 }, Column(0));
            Assert.Equal(new byte[] { 20, 40, 20 }, Column(0, 1));
            Assert.Equal(new byte[] { 255, 255, 255 }, Column(0, 2));
        }

        // J20/J23: the header and offset fields hold their values in range: an empty or zero hold is 1, a fade over
        // 255 is 255, a lead-in that is no byte is not taken, a centre offset under 1 is 1.
        [Fact]
        public void FieldsKeepTheirValuesInRange()
        {
            OpenAction();
            var hold = Get<TextBox>("停留时间");
            hold.Text = "";
            Assert.Equal("1", hold.Text);
            hold.Text = "0";
            Assert.Equal(1, M[37]);
            Get<CheckBox>("每步渐变").Checked = true;
            Get<TextBox>("渐变时间").Text = "300";
            Assert.Equal(255, M[36]);
            Get<TextBox>("预埋").Text = "7";
            Get<TextBox>("预埋").Text = "300";
            Assert.Equal(7, M[45]);
            w.中心配置.SelectedIndex = 2;
            Get<TextBox>("偏移X").Text = "0";
            Assert.Equal("1", Get<TextBox>("偏移X").Text);
            Assert.Equal(1, w.中心偏移[2 * 2048 + 1]);
        }

        // J20/J23: the fields whose TextChanged int.Parses them take digits and Backspace only, so a letter never
        // reaches int.Parse.
        [Fact]
        public void NumberFieldsRefuseLetters()
        {
            foreach (string box in new[] { "总步数", "停留时间", "渐变时间", "偏移X", "偏移Y" })
            {
                var letter = new KeyPressEventArgs('a');
                var digit = new KeyPressEventArgs('5');
                Invoke(Get<TextBox>(box), "OnKeyPress", letter);
                Invoke(Get<TextBox>(box), "OnKeyPress", digit);
                Assert.Equal(new[] { true, false }, new[] { letter.Handled, digit.Handled });
            }
        }

        // J23: clearing the phase offset box while 偏移 is ticked leaves the steps as they are until a number is typed.
        [Fact]
        public void ClearedPhaseOffsetLeavesTheSteps()
        {
            CircleOnTwoFixtures();
            var offset = Get<TextBox>("偏移步数");
            offset.Text = "3";
            Invoke(Get<CheckBox>("偏移"), "OnClick", EventArgs.Empty);
            byte[] shifted = Column(1);
            offset.Text = "";
            Assert.Equal(shifted, Column(1));
            offset.Text = "0";
            Assert.Equal(Column(0), Column(1));
        }

        // J20: a step count box emptied with Backspace keeps the material's count until a number is typed, and a hold
        // of more digits than an int takes is 1 (both threw from TextChanged, which closed the program).
        [Fact]
        public void EmptiedStepCountAndOverlongHoldKeepTheHeader()
        {
            OpenAction();
            Get<TextBox>("总步数").Text = "";
            Assert.Equal(3, M[32]);
            Get<TextBox>("总步数").Text = "2";
            Assert.Equal(2, M[32]);
            Get<TextBox>("停留时间").Text = "99999999999";
            Assert.Equal(new object[] { "1", (byte)1 }, new object[] { Get<TextBox>("停留时间").Text, M[37] });
        }

        // J25: 添加到素材 with two materials selected adds the ticked fixture to each file after that file's own fixtures
        // (not after the open material's), and a material holds 64 fixtures at most: its channel map at 176 stays. With a
        // channel count that is no number, it and 保存地址 write each whole file with 0 channels, and 移除 each whole file
        // (all threw after truncating it).
        [Fact]
        public void TickedFixturesGoIntoEachSelectedMaterialUpTo64()
        {
            for (int i = 0; i < 65; i++) Fixture(i, 101 + i, RGBW);
            File.WriteAllBytes(Path.Combine(dir, "素材", "A.SOM"), Material(2, RGBW, 0));
            File.WriteAllBytes(Path.Combine(dir, "素材", "B.SOM"), Material(2, RGBW, Enumerable.Range(0, 64).ToArray()));
            Call("加载素材列表", dir + "\\素材\\");
            var list = Get<ListView>("动作层素材2");
            Select(list, 0, 1);
            Call("打开灯具配置");
            Select(w.LightGroup, 0);
            Func<string, byte[]> file = n => File.ReadAllBytes(Path.Combine(dir, "素材", n + ".SOM"));
            Func<byte[], int[]> addresses = m => Enumerable.Range(0, m[33]).Select(f => Ui.LE16(m, 48 + 2 * f)).ToArray();

            Get<ComboBox>("占用通道").SelectedIndex = -1;
            Get<ComboBox>("占用通道").Text = "四";
            w.light[0].Checked = true;
            Raise("button37_Click_1");
            Assert.Equal(new[] { 0, 100 }, addresses(file("A")));
            Assert.Equal(Enumerable.Range(0, 64), addresses(file("B")));
            Assert.Equal(RGBW, file("B").Skip(176).Take(4));

            for (int i = 1; i < 65; i++) w.light[i].Checked = true;
            Raise("button13_Click");
            foreach (byte[] m in new[] { file("A"), file("B"), M })
            {
                Assert.Equal(new object[] { 262144, Enumerable.Range(100, 64).ToArray(), RGBW },
                             new object[] { m.Length, addresses(m), m.Skip(176).Take(4).ToArray() });
            }
            Assert.Equal(new byte[] { 0, 0 }, new[] { file("A")[34], file("B")[34] });

            Get<ListView>("已选灯具列表").Items[0].Selected = true;
            Raise("移除ToolStripMenuItem1_Click");
            Assert.Equal(new[] { 262144, 262144 }, new[] { file("A").Length, file("B").Length });
        }

        // J23: a centre offset box emptied to type a new value waits for the number; with no fixture selected a typed
        // offset is kept nowhere.
        [Fact]
        public void OffsetBoxesWaitForTheNewNumber()
        {
            OpenAction();
            w.中心配置.SelectedIndex = 2;
            TextBox x = Get<TextBox>("偏移X"), y = Get<TextBox>("偏移Y");
            x.Text = y.Text = "";
            x.Text = "50";
            y.Text = "60";
            Assert.Equal(new byte[] { 50, 60 }, new[] { w.中心偏移[2 * 2048 + 1], w.中心偏移[2 * 2048 + 2] });
            Select(Fixtures);
            x.Text = "70";
            Assert.Equal(50, w.中心偏移[2 * 2048 + 1]);
        }

        // J21: removing the first of three temporary channels keeps the others on their rows: a value set on the last
        // row goes out on that row's channel type (白, channel 4), not on the one before it (蓝).
        [Fact]
        public void RemovingATemporaryChannelKeepsTheOthersOnTheirRows()
        {
            OpenAction();
            Get<ComboBox>("占用通道").SelectedIndex = 0;             // 1 channel: types 2-4 are free
            Raise("已选灯具列表_Click");
            var picker = Get<ListView>("通道选择");
            var temp = Get<ListView>("临时");
            foreach (int type in new[] { 1, 2, 3 })                 // 绿, 蓝, 白
            {
                Raise("button16_Click");
                Select(picker, type);
                Raise("通道选择_Click");
            }
            Select(temp, 0);
            Raise("button17_Click");                                // 绿 removed
            Select(temp, 1);
            Get<TrackBar>("临时通道值").Value = 77;
            Raise("临时通道值_Scroll");
            Assert.Equal(new byte[] { 1, 0, 0, 77 }, w.DMX512.Take(4));
        }

        // J24: with 同亮数 (delay) 2 on nine fixtures, the pyramid of two groups runs group 2 on its own fixtures 5-8,
        // and the build-up lights the ninth fixture in a fifth step before its closing dark row.
        [Fact]
        public void SweepStylesWithDelayLightEveryFixtureOfTheirGroup()
        {
            for (int i = 0; i < 9; i++) Fixture(i, 1 + i, 1);
            Open(2, "跑马", Material(1, new byte[] { 1 }, 0, 1, 2, 3, 4, 5, 6, 7, 8));
            Action<int, int> generate = (groups, style) =>
            {
                Ui.OnDialog<滑步设置>(d => { d.Group.SelectedIndex = groups - 1; d.Count.SelectedIndex = 1; d.Style.SelectedIndex = style; ((Button)d.AcceptButton).PerformClick(); });
                Call("button14_Click", Get<Button>("滑步设置"), EventArgs.Empty);
            };
            generate(2, 4);                                         // 金字塔: groups of 4, cells of 2
            for (int f = 0; f < 4; f++) Assert.Equal(Column(f), Column(4 + f));
            Assert.Equal(new byte[] { 0, 255, 255 }, Column(7));
            generate(1, 1);                                         // 逐步亮
            Assert.Equal(6, M[32]);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 255, 0 }, Column(8));
            Assert.Equal(new byte[] { 0, 0, 0, 255, 255, 0 }, Column(7));
        }

        // J24: in free mode the build-up lights, in step i, the fixtures of rows 1 to i, also when there are more rows
        // than fixtures.
        [Fact]
        public void FreeBuildUpWithMoreRowsThanFixtures()
        {
            for (int i = 0; i < 2; i++) Fixture(i, 1 + i, 1);
            Open(2, "跑马", Material(1, new byte[] { 1 }, 0, 1));
            Ui.OnDialog<滑步设置>(d =>
            {
                d.free.Checked = true;
                d.Style.SelectedIndex = 1;                          // 逐步亮
                var lit = (CheckedListBox)d.Controls["行灯具"];
                foreach (int fixture in new[] { 1, 0, -1 })         // row 1: fixture 2, row 2: fixture 1, row 3: none
                {
                    Ui.Call(d, "添加行_Click", d, EventArgs.Empty);
                    if (fixture >= 0) lit.SetItemChecked(fixture, true);
                }
                ((Button)d.AcceptButton).PerformClick();
            });
            Call("button14_Click", Get<Button>("滑步设置"), EventArgs.Empty);
            Assert.Equal(new byte[] { 0, 255, 255 }, Column(0));
            Assert.Equal(new byte[] { 255, 255, 255 }, Column(1));
        }
    }
}
