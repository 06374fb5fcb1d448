using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // The project jobs (J02–J07, J09) through the main window's own handlers, with real project files; file dialogs and
    // message boxes are answered as a user would answer them.
    public class ProjectJobsTests : IDisposable
    {
        readonly string dir = Ui.TempDir();
        public void Dispose() { Directory.Delete(dir, true); }

        // An effect material (.SOE) of 3 steps.
        static byte[] Effect() { var m = new byte[1024 + 48]; m[32] = 3; m[37] = 4; return m; }

        // Answers the next file dialog with a path and confirms it (in Mono's dialog the name box is the editable combo).
        static void AnswerFileDialog(string path)
        {
            Ui.OnForm(f => f.Modal && NameBoxes(f).Any(), f =>
            {
                NameBoxes(f).First().Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }
        static IEnumerable<ComboBox> NameBoxes(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => (x is ComboBox b && b.DropDownStyle == ComboBoxStyle.DropDown ? new[] { b } : new ComboBox[0]).Concat(NameBoxes(x)));
        }

        // File > New project as a user makes it: the dialog is given dir\name. Returns the project file.
        string NewProject(视觉编辑主界面 w, string name = "P")
        {
            AnswerFileDialog(Path.Combine(dir, name));
            Ui.Raise(w, "NewProject_Click");
            return Path.Combine(dir, name, "visdata5.ivd");
        }

        void Open(视觉编辑主界面 w, string file)
        {
            AnswerFileDialog(file);
            Ui.Raise(w, "OpenProject_Click");
        }

        void Save(视觉编辑主界面 w)
        {
            Ui.AnswerMessageBox();          // "保存成功"
            Ui.Raise(w, "SaveProject_Click");
        }

        // The user goes to the effect tab (效果编辑), where the effect list and the timelines are.
        static void EffectTab(视觉编辑主界面 w)
        {
            Ui.Get<TabControl>(w, "tabControl1").SelectedTab = Ui.Get<TabPage>(w, "tabPage2");
            Application.DoEvents();
        }

        static ListView Effects(视觉编辑主界面 w) { return Ui.Get<ListView>(w, "非音频列表"); }
        static string[] Names(视觉编辑主界面 w) { return Effects(w).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray(); }
        static Label[] Clips(视觉编辑主界面 w) { return Ui.Get<Panel>(w, "效果层背景").Controls.OfType<Label>().ToArray(); }
        static Label[] ActionClips(视觉编辑主界面 w) { return ((Control)Ui.Get<object>(w, "动作层背景")).Controls.OfType<Label>().ToArray(); }

        // A clip of the material "name" (an .SOE in the project's 素材) on the effect timeline, as a drop leaves it: row 1,
        // steps 2..4.
        static Label Drop(视觉编辑主界面 w, string name)
        {
            int h = Ui.Get<Panel>(w, "效果刻度").Height;
            var clip = new Label { Text = name, BackColor = w.效果颜色, Left = 75 + 8, Width = 12, Top = h + 2 };
            Ui.Get<Panel>(w, "效果层背景").Controls.Add(clip);
            return clip;
        }

        static void Select(视觉编辑主界面 w, int i) { Effects(w).Items[i].Selected = true; Application.DoEvents(); }

        // Double-click on the selected effect: the rename dialog is given a new name and confirmed.
        static void Rename(视觉编辑主界面 w, string name)
        {
            Ui.OnDialog<重命名>(d => { Ui.Get<TextBox>(d, "名称").Text = name; Ui.Raise(d, "确定_Click"); });
            Ui.Call(w, "非音频列表_MouseDoubleClick", Effects(w), new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
        }

        static int U16(byte[] b, int at) { return Ui.LE16(b, at); }

        // J03 → J05 → J04: a new project gets its folder and file; a clip, a relay, a controller setting and a centre
        // offset are saved, and a new window opening the project shows them again.
        [Fact]
        public void J03_J05_J04_NewProjectSavedAndOpenedAgain()
        {
            string ivd;
            using (var w = Ui.Window())
            {
                ivd = NewProject(w);
                Assert.True(Directory.Exists(Path.Combine(dir, "P", "素材")));
                Assert.True(File.Exists(ivd));
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                Drop(w, "红");
                w.场景参数[2, 6] = 1;
                Ui.Get<ComboBox>(w, "通道模式").SelectedIndex = 1;
                w.中心偏移[5] = 77;
                Save(w);
            }
            using (var w = Ui.Window())
            {
                Open(w, ivd);
                EffectTab(w);
                Assert.Equal(new[] { "效果1" }, Names(w));
                var clip = Clips(w).Single();
                int h = Ui.Get<Panel>(w, "效果刻度").Height;
                Assert.Equal(new object[] { "红", 83, 12, h + 2 }, new object[] { clip.Text, clip.Left, clip.Width, clip.Top });
                Assert.Equal(1, w.场景参数[2, 6]);
                Assert.Equal(1, Ui.Get<ComboBox>(w, "通道模式").SelectedIndex);
                Assert.Equal(77, w.中心偏移[5]);
            }
        }

        // J03: a new project over an open one starts with one effect and empty timelines, in its file too.
        [Fact]
        public void J03_NewProjectResetsTheEffectsAndTimelines()
        {
            using (var w = Ui.Window())
            {
                NewProject(w, "P");
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                Drop(w, "红");
                Ui.Raise(w, "button14_Click_1");
                Drop(w, "红");
                Rename(w, "旧");

                string ivd = NewProject(w, "Q");

                Assert.Equal(new[] { "效果1" }, Names(w));
                Assert.Empty(Clips(w));
                Assert.Empty(ActionClips(w));
                byte[] p = File.ReadAllBytes(ivd);
                Assert.Equal(1, U16(p, 24576));
                int e0 = U16(p, 24578) * 4096;
                Assert.Equal(0, U16(p, e0 + 34));
                Assert.Equal("效果1", Encoding.Default.GetString(p, e0 + 6, 26).TrimEnd('\0'));
            }
        }

        // A project of the 5.0 format (no "ISD2048" tag, byte 10 = 0): one effect "旧版" (pages 7..8) whose clip of 红
        // has the 5.0 row id 6 and start 25; one fixture at address 600; channel mode 1 (灯控参数[41]); the wall-panel
        // code "QMB" 3; scene 3's first relay on (5.0 relays at 512, 16 bytes a scene); centre offset byte 5 = 77.
        string OldProject()
        {
            string folder = Path.Combine(dir, "old");
            Directory.CreateDirectory(Path.Combine(folder, "素材"));
            File.WriteAllBytes(Path.Combine(folder, "素材", "红.SOE"), Effect());
            var p = new byte[9 * 4096];
            p[24576] = 1; p[24578] = 7; p[24580] = 9;
            Encoding.Default.GetBytes("旧版").CopyTo(p, 7 * 4096 + 6);
            p[7 * 4096 + 34] = 1;
            int rec = 8 * 4096;
            p[rec] = 6; p[rec + 1] = 25; p[rec + 3] = 3;
            Encoding.Default.GetBytes("红").CopyTo(p, rec + 4);
            p[4096 + 3] = 1; p[4096 + 64 + 16] = 600 & 255; p[4096 + 64 + 17] = 600 >> 8; p[4096 + 64 + 18] = 1; p[4096 + 64 + 20] = 1;
            p[16 + 41] = 1;
            Encoding.Default.GetBytes("QMB").CopyTo(p, 0x400); p[0x405] = 3;
            p[512 + 16 * 2] = 1;
            var centre = new byte[2048 * 10];
            centre[5] = 77;
            File.WriteAllBytes(Path.Combine(folder, "中心偏移配置.txt"), centre);
            string file = Path.Combine(folder, "visdata4.ivd");
            File.WriteAllBytes(file, p);
            return file;
        }

        // J04: opening a 5.0 project converts its clips (start ×4, row id 6 → 11 → 31, the first effect row) and fills the
        // effect list, the fixtures (5.0 records get their universe letter), controller settings, codes, relays and centre offsets.
        [Fact]
        public void J04_OpenFillsEverythingFromAnOldProject()
        {
            using (var w = Ui.Window())
            {
                Open(w, OldProject());
                EffectTab(w);
                Assert.Equal(new[] { "旧版" }, Names(w));
                var clip = Clips(w).Single();
                Assert.Equal(new object[] { "红", 175, 12, 2 }, new object[] { clip.Text, clip.Left, clip.Width, clip.Top });
                Assert.Equal((byte)'B', w.配置[64 + 13]);
                Assert.Equal(1, Ui.Get<ComboBox>(w, "通道模式").SelectedIndex);
                Assert.Equal("QMB 300", Ui.Get<Control>(w, "qmb").Text);
                Assert.Equal(1, w.场景参数[2, 6]);
                Assert.Equal(77, w.中心偏移[5]);
            }
        }

        // J05: saving a project opened from a *4.ivd writes visdata5.ivd beside it in the current format (tag, byte 10 = 20,
        // converted clip records) and leaves the opened file as it was.
        [Fact]
        public void J05_SavingAnOldProjectWritesVisdata5()
        {
            using (var w = Ui.Window())
            {
                string old = OldProject();
                byte[] before = File.ReadAllBytes(old);
                Open(w, old);
                EffectTab(w);
                Save(w);
                Assert.Equal(before, File.ReadAllBytes(old));
                byte[] p = File.ReadAllBytes(Path.Combine(dir, "old", "visdata5.ivd"));
                Assert.Equal("ISD2048", Encoding.ASCII.GetString(p, 0, 7));
                Assert.Equal(20, p[10]);
                int rec = U16(p, 24578) * 4096 + 4096;
                Assert.Equal(new[] { 31, 100, 3 }, new[] { p[rec], U16(p, rec + 1), p[rec + 3] });
            }
        }

        // J02: closing with unsaved changes asks; Cancel keeps the window and the file as they are; Yes saves the project,
        // then the port, the beat-pipe loop and the program's process (Parser) are closed.
        [Fact]
        public void J02_CloseAsksToSaveThenClosesPortPipeAndProcess()
        {
            using (var line = new ControllerLine())
            using (var parser = Process.Start("sleep", "60"))
            using (var w = Ui.Window())
            {
                Ui.Set(w, "Parser", parser);
                string ivd = NewProject(w);
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                var clip = Drop(w, "红");
                Ui.Call(w, "效果素材块_MouseUp", clip, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                var ports = Ui.Get<ComboBox>(w, "comboBox1");
                ports.Items.Add(line.PortName);
                ports.SelectedItem = line.PortName;
                Ui.Raise(w, "button1_Click");
                Assert.True(w.port.IsOpen);
                Ui.Get<ComboBox>(w, "BPM").SelectedIndex = 4;
                var loop = Ui.Get<CancellationTokenSource>(w, "cancellationTokenSource");
                byte[] saved = File.ReadAllBytes(ivd);

                Ui.AnswerMessageBox(DialogResult.Cancel);
                w.Close();
                Assert.True(w.Visible);
                Assert.Equal(saved, File.ReadAllBytes(ivd));

                Ui.OnForm(f => f.Text == "退出确认", f => { Ui.OnForm(g => g.Text == "" && g.Modal, g => g.Close()); f.DialogResult = DialogResult.Yes; f.Close(); });
                w.Close();
                Assert.True(parser.WaitForExit(5000));
                byte[] p = File.ReadAllBytes(ivd);
                Assert.Equal(1, U16(p, U16(p, 24578) * 4096 + 34));
                Assert.False(w.port.IsOpen);
                Assert.True(loop.IsCancellationRequested);
            }
        }

        // J06: an effect imported from another project opens with its clips, its long name cut to the 26-byte title
        // (SlipTests checks its name and table entry).
        [Fact]
        public void J06_ImportedEffectOpensWithItsClips()
        {
            var other = new byte[9 * 4096];
            other[24576] = 1; other[24578] = 7; other[24580] = 9;
            Encoding.Default.GetBytes("LongEffectNameABCDEFGH").CopyTo(other, 7 * 4096 + 6);     // 22 bytes: with (导入) over 26
            other[7 * 4096 + 34] = 1;
            other[8 * 4096] = 31; other[8 * 4096 + 1] = 8; other[8 * 4096 + 3] = 3;
            Encoding.Default.GetBytes("红").CopyTo(other, 8 * 4096 + 4);
            string file = Path.Combine(dir, "other.ivd");
            File.WriteAllBytes(file, other);
            using (var w = Ui.Window())
            {
                NewProject(w);
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                AnswerFileDialog(file);
                Ui.Raise(w, "从已有的工程导入ToolStripMenuItem_Click");
                Select(w, 1);
                var clip = Clips(w).Single();
                Assert.Equal(new object[] { "红", 83, 12, 2 }, new object[] { clip.Text, clip.Left, clip.Width, clip.Top });
            }
        }

        // J07 delete: deleting the middle of three effects keeps the others' clips, renumbers the list, and the scenes
        // that used the deleted effect lose it while those using a later one follow it.
        [Fact]
        public void J07_DeleteAnEffect()
        {
            using (var w = Ui.Window())
            {
                NewProject(w);
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "蓝.SOE"), Effect());
                Drop(w, "红");
                Ui.Raise(w, "button14_Click_1");
                Drop(w, "蓝");
                Ui.Raise(w, "button14_Click_1");
                Drop(w, "红").Left += 40;
                int scene = 0x5020 + 32 * 4;
                w.总工程[scene + 18] = 3; w.总工程[scene + 21] = 2;
                Select(w, 1);

                Ui.Raise(w, "button15_Click");

                Assert.Equal(new[] { "1", "2" }, Effects(w).Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal(new[] { "效果1", "效果3" }, Names(w));
                Assert.Equal(2, U16(w.总工程, 24576));
                Assert.Equal(new byte[] { 2, 0 }, new[] { w.总工程[scene + 18], w.总工程[scene + 21] });
                Select(w, 1);
                var clip = Clips(w).Single();
                Assert.Equal(new object[] { "红", 123 }, new object[] { clip.Text, clip.Left });
            }
        }

        // J07 duplicate: a copy of the effect being edited, with the clips just placed, is added as 效果N(复制).
        [Fact]
        public void J07_DuplicateTheEffectBeingEdited()
        {
            using (var w = Ui.Window())
            {
                NewProject(w);
                EffectTab(w);
                File.WriteAllBytes(Path.Combine(dir, "P", "素材", "红.SOE"), Effect());
                Drop(w, "红");
                Ui.Raise(w, "复制ToolStripMenuItem1_Click");
                Assert.Equal(new[] { "效果1", "效果2(复制)" }, Names(w));
                Assert.Equal("效果2(复制)", Encoding.Default.GetString(w.总工程, U16(w.总工程, 24580) * 4096 + 6, 26).TrimEnd('\0'));
                Select(w, 1);
                Assert.Equal("红", Clips(w).Single().Text);
            }
        }

        // J07 rename (effect list menu): the name given in the rename dialog is listed and saved as the effect's title.
        [Fact]
        public void J07_RenameAnEffect()
        {
            using (var w = Ui.Window())
            {
                string ivd = NewProject(w);
                EffectTab(w);
                Select(w, 0);
                Ui.Call(w, "非音频列表_MouseUp", Effects(w), new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                Ui.Get<ContextMenuStrip>(w, "效果重命名").Close();
                Ui.OnDialog<重命名>(d => { Ui.Get<TextBox>(d, "名称").Text = "开场"; Ui.Raise(d, "确定_Click"); });
                Ui.Raise(w, "重命名ToolStripMenuItem1_Click");
                Save(w);
                Assert.Equal(new[] { "开场" }, Names(w));
                byte[] p = File.ReadAllBytes(ivd);
                Assert.Equal("开场", Encoding.Default.GetString(p, U16(p, 24578) * 4096 + 6, 26).TrimEnd('\0'));
            }
        }

        // J09: opening a project fills the action, effect, chase, recording and macro lists from its 素材 folder, with
        // each material's step count; an empty material file is deleted.
        [Fact]
        public void J09_MaterialListsComeFromTheProjectFolder()
        {
            using (var w = Ui.Window())
            {
                string ivd = NewProject(w);
                string m = Path.Combine(dir, "P", "素材");
                foreach (var f in new[] { Tuple.Create("动.SOM", 5), Tuple.Create("效.SOE", 3), Tuple.Create("滑.SOS", 4), Tuple.Create("录.SOR", 300), Tuple.Create("宏.SOB", 8) })
                {
                    var b = new byte[64];
                    b[32] = (byte)f.Item2; b[33] = (byte)(f.Item2 >> 8);
                    File.WriteAllBytes(Path.Combine(m, f.Item1), b);
                }
                File.WriteAllBytes(Path.Combine(m, "空.SOM"), new byte[0]);
                Ui.Get<CheckBox>(w, "全显").Checked = true;   // show all: the letter index filters nothing

                Open(w, ivd);

                Func<string, string[]> list = n => Ui.Get<ListView>(w, n).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + ":" + i.SubItems[2].Text).ToArray();
                Assert.Equal(new[] { "动:5" }, list("动作层素材2"));
                Assert.Equal(new[] { "动:5", "录:300" }, list("动作层素材1"));
                Assert.Equal(new[] { "效:3" }, list("效果层素材1"));
                Assert.Equal(new[] { "效:3" }, list("效果层素材2"));
                Assert.Equal(new[] { "滑:4" }, list("滑步跑马素材1"));
                Assert.Equal(new[] { "滑:4" }, list("滑步跑马素材2"));
                Assert.Equal(new[] { "录:300" }, list("录制列表"));
                Assert.Contains("宏:8", list("宏素材"));
                Assert.Contains("宏", Ui.Get<ComboBox>(w, "comboBox2").Items.Cast<object>().Select(o => o.ToString()));
                Assert.False(File.Exists(Path.Combine(m, "空.SOM")));
            }
        }
    }
}
