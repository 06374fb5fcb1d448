using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J08 and J10-J17 (materials) through the shown main window: its list tabs, buttons, menu items and the real
    // dialogs, on files in a temp project (one empty effect, as a new project has) and in root\宏素材.
    public class MaterialJobsTests : IDisposable
    {
        readonly 视觉编辑主界面 w = Ui.Window();
        readonly string dir = Ui.TempDir();
        readonly List<string> rootFiles = new List<string>();

        public MaterialJobsTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "素材"));
            w.文件路径 = Ui.Get<Label>(w, "label27").Text = Path.Combine(dir, "visdata5.ivd");
            w.总工程 = new byte[14 * 4096];
            w.总工程[24576] = 1; w.总工程[24578] = 7; w.总工程[24580] = 14;
            w.效果文件 = new byte[7 * 4096];
            List("非音频列表").Items.Add("1").SubItems.Add("效果1");
        }

        public void Dispose()
        {
            w.Dispose();
            foreach (string f in rootFiles)
            {
                if (Directory.Exists(f)) Directory.Delete(f, true);
                else File.Delete(f);
            }
            Directory.Delete(dir, true);
        }

        string Mat(string file) { return Path.Combine(dir, "素材", file); }
        string Macro(string name) { return Path.Combine(w.根目录, "宏素材", name + ".SOB"); }
        ListView List(string name) { return Ui.Get<ListView>(w, name); }
        static string Name(byte[] m) { return Encoding.Default.GetString(m, 5, 26).TrimEnd('\0'); }

        void Call(string name, params object[] args)
        {
            try { Ui.Call(w, name, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        void Raise(string handler) { Call(handler, null, EventArgs.Empty); }

        // The material lists as the project's 素材 folder fills them (加载素材列表, J09).
        void LoadLists() { Call("加载素材列表", Path.Combine(dir, "素材") + "\\"); }

        // A click on a page of the material tabs (动作素材页, 效果素材页, 跑马素材页, 宏素材页).
        void Page(string page) { Ui.Get<TabControl>(w, "素材区").SelectedTab = Ui.Get<TabPage>(w, page); }

        // An action material: steps of 1024 bytes, one fixture at address 0 whose first two slots hold 10+s, 20+s.
        static byte[] Action(string name, int steps)
        {
            var m = new byte[1024 + 1024 * steps];
            Encoding.ASCII.GetBytes("SORM").CopyTo(m, 0);
            Encoding.Default.GetBytes(name).CopyTo(m, 5);
            m[32] = (byte)steps; m[33] = 1; m[34] = 2; m[37] = 3; m[176] = 13; m[177] = 14;
            for (int s = 0; s < steps; s++) { m[1024 + 1024 * s] = (byte)(10 + s); m[1025 + 1024 * s] = (byte)(20 + s); }
            return m;
        }

        // A 配置 fixture record: "A<name>" at the 1-based address, with its channel types.
        static void Fixture(byte[] c, int i, string name, int address, params byte[] channels)
        {
            int r = 64 + 64 * i;
            Encoding.Default.GetBytes(name).CopyTo(c, r);
            c[r + 13] = (byte)'A'; c[r + 14] = (byte)(2 * i);
            c[r + 16] = (byte)(address - 1); c[r + 17] = (byte)((address - 1) >> 8);
            c[r + 18] = (byte)channels.Length; channels.CopyTo(c, r + 20);
            c[3] = (byte)Math.Max(c[3], i + 1);
        }

        static void Click(Form f, string button) { f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick(); }

        // Answers the next message box with `result` and counts it.
        int boxes;
        void Answer(DialogResult result) { Ui.OnForm(f => f.GetType().Name == "MessageBoxForm", f => { boxes++; f.DialogResult = result; f.Close(); }); }

        // Runs a modal message loop, as the program's own, until done() (or a minute): an async handler resumes in
        // it and the dialogs it shows are answered from Application.Idle (which Mono does not raise inside DoEvents).
        static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddMinutes(1);
            using (var f = new Form { ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(-200, -200), Size = new System.Drawing.Size(10, 10) })
            using (var t = new Timer { Interval = 20 })
            {
                t.Tick += (s, e) => { if (done() || DateTime.Now > end) f.Close(); };
                f.Shown += (s, e) => t.Start();
                f.ShowDialog();
            }
        }

        // J08: 效果合成预制 with the 预设 dialog (template J08模板 chosen, its group G1 given both fixtures) copies its
        // materials readdressed to them, replaces the project's effects by its own (under their names), and saves: the
        // saved effect renders the template's clip on both fixtures' red channels.
        [Fact]
        public void TemplateCompositionPlaysTheTemplateOnTheChosenFixtures()
        {
            string t = Path.Combine(w.根目录, "宏素材", "muban", "J08模板");
            rootFiles.Add(t);
            Directory.CreateDirectory(Path.Combine(t, "素材"));
            var ivd = new byte[9 * 4096];                      // one effect on pages 7..8: a clip of G1_红
            int e0 = 7 * 4096;
            Encoding.Default.GetBytes("G1").CopyTo(ivd, 4096 + 9216);
            ivd[24576] = 1; ivd[24578] = 7; ivd[24580] = 9;
            Encoding.Default.GetBytes("开场").CopyTo(ivd, e0 + 6);
            ivd[e0 + 34] = 1; ivd[e0 + 36] = 1;
            ivd[e0 + 4096] = 31; ivd[e0 + 4096 + 1] = 8; ivd[e0 + 4096 + 3] = 3;   // effect row 0, from 8, 3 steps
            Encoding.Default.GetBytes("G1_红").CopyTo(ivd, e0 + 4096 + 4);
            File.WriteAllBytes(Path.Combine(t, "visdata5.ivd"), ivd);
            var red = new byte[1024 + 32];
            red[32] = 2; red[33] = 1; red[176] = 1; red[1024] = 200; red[1040] = 100;
            File.WriteAllBytes(Path.Combine(t, "素材", "G1_红.SOE"), red);
            var c = Ui.Get<byte[]>(w, "配置");
            Fixture(c, 0, "001--PAR", 1, 1, 2, 3);
            Fixture(c, 1, "017--PAR", 17, 1, 2, 3);
            Call("打开灯具配置");

            Ui.OnDialog<预设>(d =>
            {
                d.文件夹.SelectedIndex = d.文件夹.Items.IndexOf("J08模板");
                d.LightGroup.Items[0].Selected = true;
                foreach (CheckBox fixture in d.配置移动区.Controls.OfType<CheckBox>()) fixture.Checked = true;
                Click(d, "确定");
            });
            Answer(DialogResult.OK);                             // 效果AI合成成功
            w.效果合成预制ToolStripMenuItem.PerformClick();
            Pump(() => boxes == 1);

            byte[] m = File.ReadAllBytes(Mat("G1_红.SOE"));
            Assert.Equal(new[] { 2, 0, 16 }, new[] { m[33], Ui.LE16(m, 48), Ui.LE16(m, 50) });
            Assert.Equal("开场", List("非音频列表").Items.Cast<ListViewItem>().Single().SubItems[1].Text);
            byte[] p = File.ReadAllBytes(w.文件路径);
            int s0 = Ui.LE16(p, 24578) * 4096, frames = s0 + Ui.LE16(p, s0 + 36) * 4096;
            Assert.Equal(1, Ui.LE16(p, 24576));
            Assert.Equal(5, Ui.LE16(p, s0 + 32));
            Assert.Equal(new byte[] { 0, 0, 200, 100, 200 }, Enumerable.Range(0, 5).Select(f => p[frames + f * 2048]));
            Assert.Equal(new byte[] { 0, 0, 200, 100, 200 }, Enumerable.Range(0, 5).Select(f => p[frames + f * 2048 + 16]));
        }

        // J10: button4, button7 and button11 write a new action (SORM, kind 2), effect (SORE, kind 4) and macro (SORB,
        // in root\宏素材) named after the next list number, and select it in its list.
        [Fact]
        public void NewMaterialsAreWrittenAndSelected()
        {
            string macro = "宏素材" + (List("宏素材").Items.Count + 1);
            rootFiles.Add(Macro(macro));
            foreach (var made in new[] { new { Page = "动作素材页", Button = "button4_Click", File = Mat("动作素材1.SOM"), Tag = "SORM", Kind = 2, List = "动作层素材2" },
                                         new { Page = "效果素材页", Button = "button7_Click", File = Mat("效果素材1.SOE"), Tag = "SORE", Kind = 4, List = "效果层素材2" },
                                         new { Page = "宏素材页", Button = "button11_Click_1", File = Macro(macro), Tag = "SORB", Kind = 4, List = "宏素材" } })
            {
                Page(made.Page);
                Raise(made.Button);
                byte[] b = File.ReadAllBytes(made.File);
                Assert.Equal(made.Tag, Encoding.ASCII.GetString(b, 0, 4));
                Assert.Equal(Path.GetFileNameWithoutExtension(made.File), Name(b));
                Assert.Equal(made.Kind, b[37]);
                Assert.Equal(Path.GetFileNameWithoutExtension(made.File), List(made.List).SelectedItems.Cast<ListViewItem>().Single().SubItems[1].Text);
            }
            Assert.Contains(macro, Ui.Get<ComboBox>(w, "comboBox2").Items.Cast<object>());
        }

        // J11: the delete buttons remove the selected materials' files and rows (both lists, renumbered) and their
        // clips on the timeline; button10 removes a macro from root\宏素材 and the macro picker.
        [Fact]
        public void DeletingMaterialsRemovesFilesRowsAndClips()
        {
            foreach (string n in new[] { "A1", "A2", "A3" }) File.WriteAllBytes(Mat(n + ".SOM"), Action(n, 1));
            File.WriteAllBytes(Mat("E1.SOE"), Action("E1", 1));
            File.WriteAllBytes(Mat("S1.SOS"), Action("S1", 1));
            File.WriteAllBytes(Macro("J11宏"), Action("J11宏", 1));
            rootFiles.Add(Macro("J11宏"));
            LoadLists();
            Call("加载宏素材列表");
            var clips = (Control)Ui.Get<object>(w, "动作层背景");
            clips.Controls.Add(new Label { Text = "A1" });
            clips.Controls.Add(new Label { Text = "A3" });

            var actions = List("动作层素材2");
            foreach (ListViewItem it in actions.Items) it.Selected = it.SubItems[1].Text != "A2";
            Raise("button5_Click");
            foreach (var kind in new[] { new { Page = "效果素材页", List = "效果层素材2", Name = "E1", Button = "button6_Click" },
                                         new { Page = "跑马素材页", List = "滑步跑马素材2", Name = "S1", Button = "button8_Click" },
                                         new { Page = "宏素材页", List = "宏素材", Name = "J11宏", Button = "button10_Click" } })
            {
                Page(kind.Page);
                List(kind.List).Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == kind.Name).Selected = true;
                Raise(kind.Button);
            }

            Assert.Equal(new[] { "A2.SOM" }, Directory.GetFiles(Path.Combine(dir, "素材")).Select(Path.GetFileName));
            Assert.False(File.Exists(Macro("J11宏")));
            foreach (string l in new[] { "动作层素材2", "动作层素材1" })
                Assert.Equal(new[] { "1 A2" }, List(l).Items.Cast<ListViewItem>().Select(it => it.Text + " " + it.SubItems[1].Text));
            Assert.Empty(List("效果层素材1").Items);
            Assert.Empty(List("滑步跑马素材1").Items);
            Assert.DoesNotContain(clips.Controls.OfType<Label>(), l => l.Text == "A1" || l.Text == "A3");
            Assert.DoesNotContain(List("宏素材").Items.Cast<ListViewItem>(), it => it.SubItems[1].Text == "J11宏");
            Assert.DoesNotContain("J11宏", Ui.Get<ComboBox>(w, "comboBox2").Items.Cast<object>());
        }

        // J12: 复制 writes the selected material under its name plus the list count, with that name in its header,
        // and selects the copy.
        [Fact]
        public void CopyWritesTheMaterialUnderTheNextName()
        {
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            LoadLists();
            List("动作层素材2").Items[0].Selected = true;

            w.复制ToolStripMenuItem.PerformClick();

            byte[] copy = File.ReadAllBytes(Mat("A1.SOM"));
            Assert.Equal("A1", Name(copy));
            Assert.Equal(Action("A", 2).Skip(32), copy.Skip(32).Take(Action("A", 2).Length - 32));
            Assert.Equal("A1", List("动作层素材2").SelectedItems[0].SubItems[1].Text);
            Assert.Equal("A", Name(File.ReadAllBytes(Mat("A.SOM"))));
        }

        // J13: a double-click on a material opens 重命名; the new name moves the file, goes into its header, the
        // lists, the timeline clips and the project's clip records.
        [Fact]
        public void RenameMovesTheFileAndRenamesItsClips()
        {
            File.WriteAllBytes(Mat("旧.SOM"), Action("旧", 2));
            LoadLists();
            var clip = new Label { Text = "旧" };
            ((Control)Ui.Get<object>(w, "动作层背景")).Controls.Add(clip);
            int rec = 7 * 4096 + 4096;
            w.总工程[7 * 4096 + 34] = 1; w.总工程[rec] = 1;
            Encoding.Default.GetBytes("旧").CopyTo(w.总工程, rec + 4);
            var list = List("动作层素材2");
            list.Items[0].Selected = true;

            Ui.OnDialog<重命名>(d => { d.Controls.OfType<TextBox>().Single().Text = "新"; Click(d, "确定"); });
            Call("动作层素材2_MouseDoubleClick", list, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));

            Assert.False(File.Exists(Mat("旧.SOM")));
            byte[] m = File.ReadAllBytes(Mat("新.SOM"));
            Assert.Equal("新", Name(m));
            Assert.Equal(Action("新", 2).Skip(1024), m.Skip(1024).Take(2048));
            Assert.Equal("新", list.SelectedItems[0].SubItems[1].Text);
            Assert.Equal("新", List("动作层素材1").Items[0].SubItems[1].Text);
            Assert.Equal("新", clip.Text);
            Assert.Equal("新", Encoding.Default.GetString(w.总工程, rec + 4, 26).TrimEnd('\0'));
        }

        // J14: selecting a material opens it in the editor (its steps listed, its bytes in 素材文件); leaving an edited
        // one asks to save it first, and Yes writes the edit.
        [Fact]
        public void OpeningAnotherMaterialOffersToSaveTheEditedOne()
        {
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            File.WriteAllBytes(Mat("B.SOM"), Action("B", 3));
            LoadLists();
            var list = List("动作层素材2");
            var a = list.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "A");
            a.Selected = true;
            Assert.Equal(2, List("ListStep").Items.Count);
            Assert.Equal(Action("A", 2), w.素材文件.Take(3072));

            Ui.Get<TextBox>(w, "停留时间").Text = "7";               // the dwell, in 100 ms
            Answer(DialogResult.Yes);
            a.Selected = false;
            list.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "B").Selected = true;

            Assert.Equal(1, boxes);
            Assert.Equal(7, File.ReadAllBytes(Mat("A.SOM"))[37]);
            Assert.Equal(3, List("ListStep").Items.Count);
            Assert.Equal("停留300ms", List("ListStep").Items[0].SubItems[1].Text);
            Assert.Equal(Action("B", 3), w.素材文件.Take(4096));
        }

        // J15: button12 writes the material being edited, a step changed on the channel strip included, and what it
        // wrote is the unchanged state: opening another material asks nothing.
        [Fact]
        public void SaveWritesTheEditedMaterial()
        {
            var c = Ui.Get<byte[]>(w, "配置");
            Fixture(c, 0, "001--SPOT", 1, 13, 14);
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            File.WriteAllBytes(Mat("B.SOM"), Action("B", 2));
            LoadLists();
            var list = List("动作层素材2");
            list.Items[0].Selected = true;
            string name = list.Items[0].SubItems[1].Text;
            List("ListStep").SelectedItems.Clear();
            List("ListStep").Items[1].Selected = true;
            w.lTrackBar1.DMX[1] = 99;                            // the strip's second slot on step 2
            Ui.Get<TextBox>(w, "停留时间").Text = "9";

            Answer(DialogResult.OK);                             // 保存素材成功
            Raise("button12_Click");
            list.Items[0].Selected = false;
            list.Items[1].Selected = true;

            Assert.Equal(1, boxes);
            byte[] m = File.ReadAllBytes(Mat(name + ".SOM"));
            Assert.Equal(name, Name(m));
            Assert.Equal(9, m[37]);
            Assert.Equal(new byte[] { 11, 99 }, m.Skip(2048).Take(2));
            Assert.Equal(new byte[] { 10, 20 }, m.Skip(1024).Take(2));
        }

        // J16: 自动生成素材 on a light group (right-click, dialog 自动生成素材, 动作 and 颜色 ticked) makes <group><name>.SOM
        // from each motion template: the group's fixtures' addresses, the template channels they have (a template
        // none of them has gives no file), the last template fixture's slot repeated for the extra fixtures; and
        // from the fixtures' colour board <code>_颜色板1.ZDK a back-and-forth material and one per colour.
        [Fact]
        public void AutoGenerationAddressesTemplatesAndColourBoardsToTheGroup()
        {
            string tdir = Path.Combine(w.根目录, "宏素材", "自动生成素材");
            var t = new byte[1024 + 2 * 1024];
            t[32] = 2; t[33] = 1; t[34] = 3; t[176] = 13; t[177] = 14; t[178] = 18;   // X, Y, strobe (not on the fixtures)
            t[1024] = 100; t[1025] = 50; t[2048] = 110; t[2049] = 60;
            File.WriteAllBytes(Path.Combine(tdir, "动作类J16圆.SOM"), t);
            rootFiles.Add(Path.Combine(tdir, "动作类J16圆.SOM"));
            var strobe = (byte[])t.Clone();
            strobe[176] = 18; strobe[177] = 0; strobe[178] = 0;
            File.WriteAllBytes(Path.Combine(tdir, "动作类J16闪.SOM"), strobe);
            rootFiles.Add(Path.Combine(tdir, "动作类J16闪.SOM"));
            var board = new byte[32 * 4];
            board[31] = 3;
            string[] colours = { "红", "绿", "蓝" };
            for (int i = 0; i < 3; i++) { Encoding.Default.GetBytes(colours[i]).CopyTo(board, 32 * (i + 1)); board[32 * (i + 1) + 31] = (byte)(10 * (i + 1)); }
            File.WriteAllBytes(Mat("SPOT_颜色板1.ZDK"), board);
            var c = Ui.Get<byte[]>(w, "配置");
            Fixture(c, 0, "001--SPOT", 1, 13, 14, 5);
            Fixture(c, 1, "017--SPOT", 17, 13, 14, 5);
            Encoding.Default.GetBytes("前排").CopyTo(c, 9216 + 16);
            c[9729 + 128] = c[9729 + 1 + 128] = 1;
            Call("打开灯具配置");
            w.LightGroup.Items[1].Selected = true;
            Call("LightGroup_MouseUp", w.LightGroup, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            Ui.Get<ContextMenuStrip>(w, "分组改名").Close();

            Ui.OnDialog<自动生成素材>(d => { d.动作.Checked = true; d.颜色.Checked = true; Click(d, "确定"); });
            w.自动生成素材ToolStripMenuItem.PerformClick();

            byte[] m = File.ReadAllBytes(Mat("前排J16圆.SOM"));
            Assert.Equal("SORM", Encoding.ASCII.GetString(m, 0, 4));
            Assert.Equal("前排J16圆", Name(m));
            Assert.Equal(new[] { 2, 0, 16 }, new[] { m[33], Ui.LE16(m, 48), Ui.LE16(m, 50) });
            Assert.Equal(new byte[] { 2, 13, 14, 0 }, new[] { m[34], m[176], m[177], m[178] });
            Assert.Equal(new byte[] { 100, 50, 100, 50 }, new[] { m[1024], m[1025], m[1040], m[1041] });
            Assert.Equal(new byte[] { 110, 60, 110, 60 }, new[] { m[2048], m[2049], m[2064], m[2065] });
            Assert.False(File.Exists(Mat("前排J16闪.SOM")));
            byte[] all = File.ReadAllBytes(Mat("前排_颜色盘多色.SOE"));
            Assert.Equal(new byte[] { 4, 2, 1, 5 }, new[] { all[32], all[33], all[34], all[176] });
            Assert.Equal(new byte[] { 10, 20, 30, 20 }, Enumerable.Range(0, 4).Select(s => all[1024 + 16 * s]));
            byte[] green = File.ReadAllBytes(Mat("前排_颜色盘绿色.SOE"));
            Assert.Equal(new byte[] { 20, 20, 20, 20 }, Enumerable.Range(0, 4).Select(s => green[1024 + 16 * s]));
            Assert.Contains("前排J16圆", List("动作层素材2").Items.Cast<ListViewItem>().Select(it => it.SubItems[1].Text));
        }

        // J16: the chase pass (跑马类 ticked) gives a 2-fixture group's material from a 3-fixture template (spacing 3)
        // the group's fixture count, not the template's.
        [Fact]
        public void AutoGeneratedChaseCountsTheGroupsFixtures()
        {
            string file = Path.Combine(w.根目录, "宏素材", "自动生成素材", "跑马类J3.SOS");
            var t = new byte[2048];
            t[32] = 1; t[33] = 3; t[34] = 1; t[176] = 13;
            File.WriteAllBytes(file, t);
            rootFiles.Add(file);
            var c = Ui.Get<byte[]>(w, "配置");
            Fixture(c, 0, "001--SPOT", 1, 13);
            Fixture(c, 1, "017--SPOT", 17, 13);
            c[9729 + 128] = c[9729 + 1 + 128] = 1;
            Call("打开灯具配置");
            w.LightGroup.Items[1].Selected = true;
            Call("LightGroup_MouseUp", w.LightGroup, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            Ui.Get<ContextMenuStrip>(w, "分组改名").Close();

            Ui.OnDialog<自动生成素材>(d => { d.跑马类.Checked = true; Click(d, "确定"); });
            w.自动生成素材ToolStripMenuItem.PerformClick();

            byte[] m = File.ReadAllBytes(Mat(w.LightGroup.Items[1].Text + "J3.SOS"));
            Assert.Equal(new[] { 2, 0, 16 }, new[] { m[33], Ui.LE16(m, 48), Ui.LE16(m, 50) });
        }

        // J17: on an action clip followed directly by another, 生成过渡素材 writes 过渡<time>.SOM (the clip's header, its
        // last step, the next clip's first step; 2 steps, fade 9) and puts it between them, moving the next one on.
        [Fact]
        public void TransitionJoinsTheLastStepToTheNextClipsFirst()
        {
            File.WriteAllBytes(Mat("A1.SOM"), Action("A1", 2));
            File.WriteAllBytes(Mat("A2.SOM"), Action("A2", 3));
            LoadLists();
            w.tabControl1.SelectedTab = Ui.Get<TabPage>(w, "tabPage2");    // 效果编辑
            var tabs = Ui.Get<TabControl>(w, "素材列表");
            tabs.SelectedIndex = 1;
            tabs.SelectedIndex = 0;                                         // 动作素材
            var l1 = List("动作层素材1");
            foreach (string n in new[] { "A1", "A2" })
            {
                l1.SelectedItems.Clear();
                l1.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == n).Selected = true;
                Call("动作层素材1_DoubleClick", l1, EventArgs.Empty);
            }
            var clips = ((Control)Ui.Get<object>(w, "动作层背景")).Controls.OfType<Label>().ToList();
            Label a1 = clips.Single(l => l.Text == "A1"), a2 = clips.Single(l => l.Text == "A2");
            Call("label27_MouseUp", a1, new MouseEventArgs(MouseButtons.Right, 1, 2, 2, 0));
            Ui.Get<ContextMenuStrip>(w, "素材删除").Close();

            Ui.Get<ToolStripMenuItem>(w, "生成过渡素材ToolStripMenuItem").PerformClick();

            string file = Directory.GetFiles(Path.Combine(dir, "素材"), "过渡*.SOM").Single();
            byte[] m = File.ReadAllBytes(file);
            Assert.Equal(3072, m.Length);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), Name(m));
            Assert.Equal(new byte[] { 2, 9, 1, 3 }, new[] { m[32], m[36], m[37], m[46] });
            Assert.Equal(new byte[] { 1, 0, 13, 14 }, new[] { m[33], m[48], m[176], m[177] });
            Assert.Equal(new byte[] { 11, 21, 10, 20 }, new[] { m[1024], m[1025], m[2048], m[2049] });
            var t = ((Control)Ui.Get<object>(w, "动作层背景")).Controls.OfType<Label>().Single(l => l.Text == Path.GetFileNameWithoutExtension(file));
            int zoom = Ui.Get<int>(w, "放大倍率");
            Assert.Equal(new[] { a1.Right, a1.Top, 2 * (1 + 9) * 2 * zoom }, new[] { t.Left, t.Top, t.Width });
            Assert.Equal(t.Right, a2.Left);
            Assert.Contains(Path.GetFileNameWithoutExtension(file), List("动作层素材2").Items.Cast<ListViewItem>().Select(it => it.SubItems[1].Text));
        }

        // J10: without a project (label27 shows ".") the new-material buttons write and list nothing.
        [Fact]
        public void NoMaterialIsMadeWithoutAProject()
        {
            Ui.Get<Label>(w, "label27").Text = ".";
            Raise("button4_Click");
            Raise("button7_Click");
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "素材")));
            Assert.Empty(List("动作层素材2").Items);
            Assert.Empty(List("效果层素材2").Items);
        }

        // J12/J13: a copy onto a name already taken is refused with a message and leaves that file as it was; a
        // cancelled rename changes nothing.
        [Fact]
        public void CopyOntoATakenNameAndCancelledRenameChangeNothing()
        {
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            File.WriteAllBytes(Mat("A2.SOM"), Action("A2", 1));
            LoadLists();
            var list = List("动作层素材2");
            list.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "A").Selected = true;

            Answer(DialogResult.OK);                             // 目标文件名已存在！
            w.复制ToolStripMenuItem.PerformClick();
            Assert.Equal(1, boxes);
            Assert.Equal(Action("A2", 1), File.ReadAllBytes(Mat("A2.SOM")));

            Ui.OnDialog<重命名>(d => { d.Controls.OfType<TextBox>().Single().Text = "B"; Click(d, "取消"); });
            Call("动作层素材2_MouseDoubleClick", list, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.Equal(new[] { "A.SOM", "A2.SOM" }, Directory.GetFiles(Path.Combine(dir, "素材")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(Action("A", 2), File.ReadAllBytes(Mat("A.SOM")));
        }

        // J14: a macro larger than the action opened before it (a 3072-byte transition clip) opens whole.
        [Fact]
        public void MacroOpensAfterASmallerAction()
        {
            File.WriteAllBytes(Mat("T.SOM"), Action("T", 2));
            File.WriteAllBytes(Macro("J14大"), Action("J14大", 3));
            rootFiles.Add(Macro("J14大"));
            LoadLists();
            Call("加载宏素材列表");
            List("动作层素材2").Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "T").Selected = true;
            Assert.Equal(3072, w.素材文件.Length);
            Page("宏素材页");
            List("宏素材").Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "J14大").Selected = true;
            Assert.Equal(Action("J14大", 3), w.素材文件);
        }

        // J14: a macro listed from the project's 素材 folder has no file in root\宏素材: a click opens an empty one there
        // and leaves the material that was open as it was (it threw IndexOutOfRangeException).
        [Fact]
        public void MacroListedFromTheProjectLeavesTheOpenMaterial()
        {
            File.WriteAllBytes(Mat("T.SOM"), Action("T", 2));
            File.WriteAllBytes(Mat("J14工程宏.SOB"), Action("J14工程宏", 1));
            rootFiles.Add(Macro("J14工程宏"));
            LoadLists();
            List("动作层素材2").Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "T").Selected = true;
            Page("宏素材页");
            byte[] open = (byte[])w.素材文件.Clone();
            List("宏素材").Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "J14工程宏").Selected = true;
            Assert.Equal(open, w.素材文件);
        }

        // J14: the macro list asks too before another macro replaces an edited one (No keeps its file, Yes saves it
        // in root\宏素材), and a macro just opened counts as unchanged.
        [Fact]
        public void SwitchingMacrosOffersToSaveTheEditedOne()
        {
            foreach (string n in new[] { "J14宏1", "J14宏2" })
            {
                File.WriteAllBytes(Macro(n), Action(n, 1));
                rootFiles.Add(Macro(n));
            }
            Call("加载宏素材列表");
            Page("宏素材页");
            var list = List("宏素材");
            Func<string, ListViewItem> item = n => list.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == n);
            item("J14宏1").Selected = true;
            Ui.Get<TextBox>(w, "停留时间").Text = "7";

            Answer(DialogResult.No);
            item("J14宏1").Selected = false;
            item("J14宏2").Selected = true;
            Assert.Equal(1, boxes);
            Assert.Equal(3, File.ReadAllBytes(Macro("J14宏1"))[37]);
            Assert.Equal("J14宏2", Name(w.素材文件));

            Ui.Get<TextBox>(w, "停留时间").Text = "8";
            Answer(DialogResult.Yes);
            item("J14宏2").Selected = false;
            item("J14宏1").Selected = true;
            Assert.Equal(2, boxes);
            Assert.Equal(8, File.ReadAllBytes(Macro("J14宏2"))[37]);

            item("J14宏1").Selected = false;
            item("J14宏2").Selected = true;
            Assert.Equal(2, boxes);
        }

        // J13: renaming a material to the name of another one is refused with a message: both files, the open
        // material's header and the list stay as they were (File.Move threw, after the header had been changed).
        [Fact]
        public void RenameOntoATakenNameIsRefused()
        {
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            File.WriteAllBytes(Mat("B.SOM"), Action("B", 3));
            LoadLists();
            var list = List("动作层素材2");
            list.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "B").Selected = true;

            Ui.OnDialog<重命名>(d => { d.Controls.OfType<TextBox>().Single().Text = "A"; Click(d, "确定"); });
            Answer(DialogResult.OK);                             // 目标文件名已存在！
            Call("动作层素材2_MouseDoubleClick", list, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));

            Assert.Equal(1, boxes);
            Assert.Equal(Action("A", 2), File.ReadAllBytes(Mat("A.SOM")));
            Assert.Equal(Action("B", 3), File.ReadAllBytes(Mat("B.SOM")));
            Assert.Equal("B", Name(w.素材文件));
            Assert.Equal("B", list.SelectedItems[0].SubItems[1].Text);

            // A macro's refused rename leaves its entry in the macro picker comboBox2 as well.
            foreach (string n in new[] { "J13宏1", "J13宏2" })
            {
                File.WriteAllBytes(Macro(n), Action(n, 1));
                rootFiles.Add(Macro(n));
            }
            Call("加载宏素材列表");
            Page("宏素材页");
            var macros = List("宏素材");
            macros.Items.Cast<ListViewItem>().Single(it => it.SubItems[1].Text == "J13宏2").Selected = true;
            Ui.OnDialog<重命名>(d => { d.Controls.OfType<TextBox>().Single().Text = "J13宏1"; Click(d, "确定"); });
            Answer(DialogResult.OK);
            Call("宏素材_MouseDoubleClick", macros, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            Assert.Equal(2, boxes);
            Assert.Contains("J13宏2", Ui.Get<ComboBox>(w, "comboBox2").Items.Cast<object>().Select(o => o.ToString()));
        }

        // J15: saving while the channel count box holds text that is no number writes the whole material with 0
        // channels, as an empty box does (int.Parse threw after FileMode.Create had emptied the file).
        [Fact]
        public void SaveWithAChannelCountThatIsNoNumberWritesTheMaterial()
        {
            File.WriteAllBytes(Mat("A.SOM"), Action("A", 2));
            LoadLists();
            List("动作层素材2").Items[0].Selected = true;
            var channels = Ui.Get<ComboBox>(w, "占用通道");
            channels.SelectedIndex = -1;
            channels.Text = "abc";

            Answer(DialogResult.OK);                             // 保存素材成功
            Raise("button12_Click");

            byte[] m = File.ReadAllBytes(Mat("A.SOM"));
            Assert.Equal(3072, m.Length);
            Assert.Equal(0, m[34]);
            Assert.Equal(Action("A", 2).Skip(1024), m.Skip(1024));
        }

        // J08: 导出自动地址 writes the preset group's addresses into each of its materials in <project>\CC\素材 and
        // puts it into the project's 素材, also one written an hour before.
        [Fact]
        public void AutoAddressExportTakesEarlierMaterials()
        {
            var f = new 预设(w) { LightGroup = new ListView() };
            f.LightGroup.Items.Add("G1");
            for (int i = 1; i < 20; i++) f.LightGroup.Items.Add("emptyspot");
            f.自动地址分组[0, 0] = 1;
            f.自动地址分组[0, 1] = 300;
            List("预设列表").Items.Add(Path.GetFileName(dir)).Tag = f;
            string preset = Path.Combine(dir, "CC", "素材", "G1_a.SOM");
            Directory.CreateDirectory(Path.GetDirectoryName(preset));
            File.WriteAllBytes(preset, new byte[1024]);
            File.SetLastWriteTime(preset, DateTime.Now.AddHours(-1));
            _ = Ui.Get<Label>(w, "正在生成").Handle;   // the progress label takes BeginInvoke
            Raise("导出自动地址ToolStripMenuItem_Click");
            byte[] b = File.ReadAllBytes(Mat("G1_a.SOM"));
            Assert.Equal(new byte[] { 1, 0x2C, 0x01 }, new[] { b[33], b[48], b[49] });
        }
    }
}
