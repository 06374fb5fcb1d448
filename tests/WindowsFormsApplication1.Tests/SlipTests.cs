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
    // Issue 12: plain slips on the jobs' paths, each driven through the main window's own handler.
    public class SlipTests : IDisposable
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly 视觉编辑主界面 w = new 视觉编辑主界面();
        readonly string dir = Path.Combine(Path.GetTempPath(), "slips" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public SlipTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "素材"));
            w.文件路径 = Get<Label>("label27").Text = Path.Combine(dir, "visdata5.ivd");
        }

        public void Dispose()
        {
            w.Music.Stop();
            // The window's FormClosed handler ends the current process (Parser.Kill); a test window must not.
            w.FormClosed -= (FormClosedEventHandler)Delegate.CreateDelegate(typeof(FormClosedEventHandler), w, "视觉编辑主界面_FormClosed");
            w.Dispose();
            Directory.Delete(dir, true);
        }

        T Get<T>(string name) { return (T)typeof(视觉编辑主界面).GetField(name, All).GetValue(w); }
        void Set(string name, object value) { typeof(视觉编辑主界面).GetField(name, All).SetValue(w, value); }
        void Call(string name, params object[] args)
        {
            try { typeof(视觉编辑主界面).GetMethods(All).Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(w, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        static MouseEventArgs Left(int x) { return new MouseEventArgs(MouseButtons.Left, 1, x, 0, 0); }

        // Runs a handler that opens modal dialogs: a file dialog is given `file` and confirmed, any other
        // dialog (a message box) is closed, each once it is shown. Returns how many dialogs were answered.
        static int Answering(Action run, string file = null)
        {
            var done = new HashSet<Form>();
            EventHandler idle = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && done.Add(f)).ToList())
                {
                    var name = file == null ? null : Controls(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (name == null) { f.Close(); continue; }
                    name.Text = file;
                    ((Button)f.AcceptButton).PerformClick();
                }
            };
            Application.Idle += idle;
            try { run(); } finally { Application.Idle -= idle; }
            return done.Count;
        }
        static IEnumerable<Control> Controls(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x))); }

        // A project with one empty effect in pages 7..13 (count at 24576, page table from 24578).
        void OneEffectProject(int extra = 0)
        {
            w.总工程 = new byte[14 * 4096 + extra];
            w.ByteCopy(w.总工程, 24576, 1, 2);
            w.ByteCopy(w.总工程, 24578, 7, 2);
            w.ByteCopy(w.总工程, 24580, 14, 2);
            Get<ListView>("非音频列表").Items.Add("1").SubItems.Add("效果1");
        }

        // J30/J33 (slip 1): the effect preview with a song loaded plays the song the selected effect is linked to.
        [Fact]
        public void EffectPreviewStartsTheLinkedSong()
        {
            string song = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
            OneEffectProject();
            Get<ListView>("非音频列表").Items[0].SubItems[1].Text = Get<Label>("歌名").Text = "song120.mp3";
            Get<Label>("歌名").Tag = w.Music.FileName = song;
            for (Control c = Get<Panel>("音乐扩展区"); c != null; c = c.Parent) c.Visible = true;   // the music panel is open
            Get<PictureBox>("waveDisplay").Width = 1000;
            Get<Label>("音乐起始线1").Left = 75;
            Get<CheckBox>("效果预览").Checked = true;
            Call("效果预览_Click", Get<CheckBox>("效果预览"), EventArgs.Empty);
            Assert.Equal(PlayStates.Play, w.Music.PlayState);
        }

        // J31 (slip 2): a click on the waveform outputs the masked channels of the action frame under the play line.
        [Fact]
        public void WaveformClickOutputsTheFrameAtTheZoom()
        {
            int fsize = 2048, zoom = Get<int>("放大倍率");
            byte[] frames = new byte[50 * fsize], mask = new byte[50 * fsize];
            for (int f = 0; f < 50; f++) { frames[f * fsize + 5] = (byte)f; mask[f * fsize + 5] = 1; }
            Set("定点同步演示", frames);
            Set("fugai", mask);
            Set("动作播放最大值", 100000);
            // Frame 10 lies 2 * zoom * 10 px right of the preview column; the line sits 68 px right of the click.
            Call("waveDisplay_MouseUp", Get<PictureBox>("waveDisplay"), Left(Get<CheckBox>("效果预览").Width + 2 * zoom * 10 - 68));
            Assert.Equal(10, w.DMX512[5]);
        }

        // J16 (slip 3): after the 自动生成素材 dialog, a motion template 动作类AB.SOM becomes <prefix>AB.SOM.
        [Fact]
        public void AutoMotionMaterialKeepsItsExtension()
        {
            w.根目录 = dir;
            Directory.CreateDirectory(Path.Combine(dir, "宏素材", "自动生成素材"));
            byte[] template = new byte[2048];
            template[34] = 1;
            File.WriteAllBytes(Path.Combine(dir, "宏素材", "自动生成素材", "动作类AB.SOM"), template);
            Get<ContextMenuStrip>("contextMenuStrip2").Tag = "P_";
            Call("加载自动素材列表", true, false, false, new byte[0], false, false, false);
            byte[] made = File.ReadAllBytes(Path.Combine(dir, "素材", "P_AB.SOM"));
            Assert.Equal("P_AB", Encoding.Default.GetString(made, 5, 26).TrimEnd('\0'));
        }

        // J23 (slip 4): the fan puts every selected fixture at the default centre, and the step editor shows step 0.
        [Fact]
        public void FanShowsTheFirstStep()
        {
            Encoding.ASCII.GetBytes("SORM").CopyTo(Get<byte[]>("素材文件"), 0);
            Get<ListView>("已选灯具列表").Items.Add("A1-1");
            Get<ListView>("已选灯具列表").Items.Add("A17-2");
            Get<ComboBox>("中心配置").Items.Add("0");
            Get<ComboBox>("中心配置").SelectedIndex = 0;
            Call("生成扇形");
            byte[] step = Get<byte[]>("临时步数");
            Assert.Equal(new byte[] { 0x5C, 0x7F }, step.Take(2));
        }

        // J08 (slip 5): the preset's address export and import work on <project>\<preset folder>\素材.
        [Fact]
        public void PresetFolderLiesInsideTheProject()
        {
            var f = new 预设(w);
            f.文件夹.Text = "CC";
            var groups = new ListView();
            groups.Items.Add("G1");
            for (int i = 1; i < 40; i++) groups.Items.Add("emptyspot");
            typeof(预设).GetField("LightGroup", All).SetValue(f, groups);
            int[,] addresses = new int[40, 129];
            addresses[0, 0] = 1;
            addresses[0, 1] = 300;
            typeof(预设).GetField("自动地址分组", All).SetValue(f, addresses);
            Get<ListView>("预设列表").Items.Add(Path.GetFileName(dir)).Tag = f;
            _ = Get<Label>("正在生成").Handle;   // the progress label takes BeginInvoke
            string preset = Path.Combine(dir, "CC", "素材", "G1_a.SOM"), made = Path.Combine(dir, "素材", "G1_a.SOM");
            Directory.CreateDirectory(Path.GetDirectoryName(preset));
            foreach (string job in new[] { "导出自动地址ToolStripMenuItem_Click", "灯光导出_Click" })
            {
                File.WriteAllBytes(preset, new byte[1024]);
                File.Delete(made);
                Assert.Equal(job == "灯光导出_Click" ? 1 : 0, Answering(() => Call(job, null, EventArgs.Empty)));
                byte[] b = File.ReadAllBytes(made);
                Assert.Equal(new byte[] { 1, 0x2C, 0x01 }, new[] { b[33], b[48], b[49] });
            }
            // The import takes the current file as the template: an empty one adds nothing.
            w.文件路径 = Path.Combine(dir, "CC.bcd");
            File.WriteAllBytes(w.文件路径, new byte[0]);
            Assert.Equal(1, Answering(() => Call("导入自动地址ToolStripMenuItem_Click", null, EventArgs.Empty)));
            Assert.True(Get<bool>("工程改变"));
        }

        // J10/J41 (slip 6): a new motion material and a new recording keep their index in the material list at byte 4.
        [Fact]
        public void NewMaterialsStoreTheirIndex()
        {
            // Mono's ListView.EnsureVisible needs the lists' columns (number, name, steps) in Details view.
            foreach (string list in new[] { "动作层素材2", "录制列表" })
                Get<ListView>(list).Columns.AddRange(new[] { new ColumnHeader(), new ColumnHeader(), new ColumnHeader() });
            Call("button4_Click", null, EventArgs.Empty);
            Assert.Equal(1, File.ReadAllBytes(Path.Combine(dir, "素材", "动作素材1.SOM"))[4]);
            int n = Get<ListBox>("素材总表").Items.Count;
            Call("录制加_Click", null, EventArgs.Empty);
            Assert.Equal(n + 1, File.ReadAllBytes(Path.Combine(dir, "素材", "录制素材1.SOR"))[4]);
        }

        // J35 (slip 7): lowering a library's channel count clears the channels past the new count.
        [Fact]
        public void FewerLibraryChannelsDropTheLastOnes()
        {
            var count = Get<ComboBox>("comboBox4");
            count.Text = "4";
            byte[] lib = Get<byte[]>("临时灯库");
            lib[3] = 6;
            for (int i = 0; i < 6; i++) lib[4 + i] = (byte)(i + 1);
            Call("comboBox4_SelectedIndexChanged", count, EventArgs.Empty);
            Assert.Equal(new byte[] { 4, 1, 2, 3, 4, 0, 0 }, lib.Skip(3).Take(7));
        }

        // J35 (slip 8): the library strip's wheel and key edits output at the address in the chosen group (B: +512).
        [Fact]
        public void LibraryStripWheelAndKeysOutputInTheGroup()
        {
            Get<TextBox>("textBox1").Text = "3";
            Get<ComboBox>("comboBox4").Text = "2";
            Get<ComboBox>("灯库地址分组").Text = "B";
            var strip = Get<LTrackBar>("lTrackBar2");
            strip.DMX[0] = 11;
            strip.DMX[1] = 12;
            Call("lTrackBar2_MouseWheel", strip, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            Assert.Equal(new byte[] { 11, 12 }, w.DMX512.Skip(514).Take(2));
            Call("lTrackBar2_KeyUp", strip, new KeyEventArgs(Keys.Up));
            Assert.Equal(new byte[] { 11, 12 }, w.DMX512.Skip(514).Take(2));
        }

        // J31 (slip 9): a click on the action ruler mixes the effect frame into the channels the action frame at the
        // line leaves free.
        [Fact]
        public void ActionRulerClickMasksWithTheFrameAtTheLine()
        {
            int fsize = 2048, zoom = Get<int>("放大倍率");
            byte[] mask = new byte[20 * fsize], effect = new byte[3 * fsize];
            mask[6] = 1;                          // frame 0 holds channel 6, frame 10 leaves it free
            effect[6] = 55;
            Set("fugai", mask);
            Set("定点同步演示", new byte[20 * fsize]);
            Set("定点演示文件", effect);
            Set("tongbufugai", new List<int> { 6 });
            Set("动作播放最大值", 100000);
            Get<Label>("播放起始线2").Left = 75;
            Call("动作刻度_MouseUp", null, Left(Get<CheckBox>("效果预览").Width + 2 * zoom * 10));
            Assert.Equal(55, w.DMX512[6]);
        }

        // J42 (slip 10): RDM replies are parsed once their two checksum bytes have arrived, not before.
        [Fact]
        public void RdmReplyWaitsForItsChecksum()
        {
            byte[] found = Reply(0x11, 0x01), model = Reply(0x21, 0x82, 0x41, 0x42, 0x43);
            Set("串口录制", found.Take(found.Length - 2).ToArray());
            Call("灯具搜索_Tick", null, EventArgs.Empty);
            Set("串口录制", found);
            Call("灯具搜索_Tick", null, EventArgs.Empty);
            Assert.Equal("01-02-03-04-05-06", Get<ListView>("灯具搜索列表").Items[0].SubItems[1].Text);
            Set("录制计数", 0);
            Set("串口录制", model.Take(model.Length - 2).ToArray());
            Call("灯具返回信息");
            Set("串口录制", model);
            Call("灯具返回信息");
            Assert.Equal("产品型号:ABC", Get<string>("xinghao"));
        }
        // 0xAF 0xCC, length at 3, device id at 10..15, command class at 21, parameter at 23, data length at 24,
        // data from 25, then the sum of bytes 1..length high byte first.
        static byte[] Reply(byte cc, byte pid, params byte[] data)
        {
            byte[] b = new byte[1 + 24 + data.Length + 2];
            b[0] = 0xAF; b[1] = 0xCC; b[3] = (byte)(24 + data.Length);
            for (int i = 0; i < 6; i++) b[10 + i] = (byte)(i + 1);
            b[21] = cc; b[23] = pid; b[24] = (byte)data.Length;
            data.CopyTo(b, 25);
            int sum = b.Skip(1).Take(b[3]).Sum(x => x);
            b[b.Length - 2] = (byte)(sum >> 8); b[b.Length - 1] = (byte)sum;
            return b;
        }

        // J07 (slip 11): a new effect gets its own seven empty pages after the last effect.
        [Fact]
        public void NewEffectGetsItsPages()
        {
            OneEffectProject(100);
            for (int i = 14 * 4096; i < w.总工程.Length; i++) w.总工程[i] = 0xFF;   // the 滑步组 a save appends
            Call("添加一个效果");
            Assert.Equal(2, w.ByteCopy(0, w.总工程, 24576, 2));
            Assert.Equal(21, w.ByteCopy(0, w.总工程, 24582, 2));
            Assert.True(w.总工程.Length >= 21 * 4096);
            Assert.All(w.总工程.Skip(14 * 4096).Take(7 * 4096), b => Assert.Equal(0, b));
        }

        // J06 (slip 12): importing the effects of another project counts them in the project's effect table.
        [Fact]
        public void ImportedEffectsAreCounted()
        {
            OneEffectProject();
            byte[] other = new byte[8 * 4096];
            w.ByteCopy(other, 24576, 1, 2);
            w.ByteCopy(other, 24578, 7, 2);
            w.ByteCopy(other, 24580, 8, 2);
            Encoding.Default.GetBytes("E1").CopyTo(other, 7 * 4096 + 6);
            string file = Path.Combine(dir, "other.ivd");
            File.WriteAllBytes(file, other);
            Assert.Equal(1, Answering(() => Call("从已有的工程导入ToolStripMenuItem_Click", null, EventArgs.Empty), file));
            Assert.Equal("E1(导入)", Get<ListView>("非音频列表").Items[1].SubItems[1].Text);
            Assert.Equal(2, w.ByteCopy(0, w.总工程, 24576, 2));
            Assert.Equal(15, w.ByteCopy(0, w.总工程, 24582, 2));
        }

        // J25 (slip 13): saving or adding fixture addresses with several macros selected writes root\宏素材\<name>.SOB.
        [Fact]
        public void MacroAddressesGoToTheMacroFolder()
        {
            w.根目录 = dir;
            Directory.CreateDirectory(Path.Combine(dir, "宏素材"));
            ListView macros = Get<ListView>("宏素材"), groups = Get<ListView>("LightGroup");
            _ = macros.Handle;   // Mono's ListView keeps a selection only once it has a handle
            _ = groups.Handle;
            foreach (string m in new[] { "M1", "M2" })
            {
                File.WriteAllBytes(Path.Combine(dir, "宏素材", m + ".SOB"), new byte[1024]);
                var item = macros.Items.Add((macros.Items.Count + 1).ToString());
                item.SubItems.Add(m);
                item.Selected = true;
            }
            Set("选中素材列表", 4);
            groups.Items.Add("G").Selected = true;
            Get<int[,]>("灯具组")[0, 0] = 1;
            w.light[0] = new CheckBox { Name = "A5-1" };
            w.配置[3] = 1;
            Call("button13_Click", null, EventArgs.Empty);
            Assert.Equal(new byte[] { 1, 4, 0 }, Macro("M2"));
            File.WriteAllBytes(Path.Combine(dir, "宏素材", "M2.SOB"), new byte[1024]);
            w.light[0].Name = "A9-1";
            Call("button37_Click_1", null, EventArgs.Empty);
            Assert.Equal(new byte[] { 1, 8, 0 }, Macro("M2"));
        }
        byte[] Macro(string name)
        {
            byte[] b = File.ReadAllBytes(Path.Combine(dir, "宏素材", name + ".SOB"));
            return new[] { b[33], b[48], b[49] };
        }

        // J25 (slip 14): mirroring the first half of an odd number of fixtures onto the second half leaves the middle
        // one, and moves the copies relative to each target fixture's centre.
        [Fact]
        public void MirrorHalfKeepsTheMiddleFixture()
        {
            var list = Get<ListView>("已选灯具列表");
            foreach (string n in new[] { "A1-1", "A3-2", "A5-3" }) list.Items.Add(n);
            var centres = Get<ComboBox>("中心配置");
            centres.Items.AddRange(new object[] { "0", "1" });
            centres.SelectedIndex = 1;
            byte[] centre = w.中心偏移, m = w.素材文件;
            centre[2048 + 1] = centre[2048 + 2] = 90;
            centre[2048 + 3] = centre[2048 + 4] = 10;
            centre[2048 + 5] = centre[2048 + 6] = 50;
            m[32] = 1;
            m[1024] = m[1025] = 100;
            m[1024 + 16] = m[1024 + 17] = 77;
            Call("button45_Click", null, EventArgs.Empty);
            Assert.Equal(new byte[] { 100, 100, 77, 77, 60, 60 }, new[] { m[1024], m[1025], m[1040], m[1041], m[1056], m[1057] });
        }
    }
}
