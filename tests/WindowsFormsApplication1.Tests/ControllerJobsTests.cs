using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J36-J42: the controller on the serial port, driven through the main window with the stand-in on the line
    // (ControllerLine); each job's result is read from what the stand-in received (line.StateDir) or from the window.
    public class ControllerJobsTests : IDisposable
    {
        readonly string dir = Ui.TempDir();
        readonly List<视觉编辑主界面> windows = new List<视觉编辑主界面>();

        // The window as the program starts it; its port is closed after the test (Comm's reader thread spins while open).
        视觉编辑主界面 Window()
        {
            var w = Ui.Window();
            windows.Add(w);
            return w;
        }

        public void Dispose()
        {
            foreach (var w in windows) w.port.Close();
            Directory.Delete(dir, true);
        }

        // Pumps the window's messages (its timers run) until done() or about 15 s have passed.
        static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }

        static byte[] State(ControllerLine line, string file)
        {
            string p = Path.Combine(line.StateDir, file);
            return File.Exists(p) ? File.ReadAllBytes(p) : new byte[0];
        }

        static string DeviceLog(ControllerLine line) { return Encoding.UTF8.GetString(State(line, "device.log")); }

        static string Rdm(ControllerLine line) { return Encoding.ASCII.GetString(State(line, "rdm.txt")); }

        // Types the line's port into comboBox1 and presses 打开串口.
        static void OpenPort(视觉编辑主界面 w, ControllerLine line)
        {
            Ui.Get<ComboBox>(w, "comboBox1").Text = line.PortName;
            Ui.Raise(w, "button1_Click");
        }

        static void Tab(视觉编辑主界面 w, string text)
        {
            var tabs = Ui.Get<TabControl>(w, "tabControl1");
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().First(p => p.Text == text);
        }

        // A project of one empty effect (pages 7..13) in dir, opened as a user opens it (OpenProject, its file dialog).
        void OpenProject(视觉编辑主界面 w)
        {
            Directory.CreateDirectory(Path.Combine(dir, "素材"));
            var ivd = new byte[14 * 4096];
            Encoding.ASCII.GetBytes("ISD2048").CopyTo(ivd, 0);
            ivd[10] = 20; ivd[24576] = 1; ivd[24578] = 7; ivd[24580] = 14;
            string file = Path.Combine(dir, "visdata5.ivd");
            File.WriteAllBytes(file, ivd);
            FileDialog(file);
            Ui.Raise(w, "OpenProject_Click");
        }

        // Answers the next file dialog with file.
        static void FileDialog(string file)
        {
            Ui.OnForm(f => f.Modal && f.AcceptButton != null, f =>
            {
                Controls(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                ((Button)f.AcceptButton).PerformClick();
            });
        }
        static IEnumerable<Control> Controls(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x))); }

        // Runs a handler and answers the message box it shows; returns the box's text.
        static string Message(Action run)
        {
            string text = null;
            Ui.OnForm(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                text = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f);
                f.Close();
            });
            run();
            return text;
        }

        // J36: 打开串口 with the port typed in shows the controller's firmware version; the live frames (SendDate) carry
        // DMX512; pressing it again closes the port.
        [Fact]
        public void J36_OpenPortShowsVersionAndSendsDmx512()
        {
            using (var line = new ControllerLine("--version", "V3.2 test"))
            using (var w = Window())
            {
                OpenPort(w, line);
                Assert.Equal("联机成功 固件版本 V3.2 test", Ui.Get<Label>(w, "label6").Text.TrimEnd());
                w.DMX512[0] = 11; w.DMX512[511] = 22; w.DMX512[2047] = 33;
                Assert.True(Until(() => State(line, "dmx.bin").SequenceEqual(w.DMX512)));
                Ui.Raise(w, "button1_Click");
                Assert.False(w.port.IsOpen);
                Assert.Equal("打开串口", Ui.Get<Button>(w, "button1").Text);
            }
        }

        // J37: Senddata saves the project and uploads it page by page; it reports success and the controller holds
        // every page of the saved file.
        [Fact]
        public void J37_UploadPutsTheProjectPagesIntoTheController()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Assert.Equal("发送成功", Message(() => Ui.Raise(w, "Senddata_Click")));
                byte[] saved = File.ReadAllBytes(Path.Combine(dir, "visdata5.ivd"));
                Assert.Equal("ISD2048", Encoding.ASCII.GetString(saved, 0, 7));
                Assert.Equal(saved, State(line, "flash.bin").Take(saved.Length));
            }
        }

        // J38: the settings edited on 基础参数 (a combo, a check box, a dimmer channel, a return time, a dimmer enable)
        // reach the controller with 发送灯控参数 at their places; 单独发送场景 sends the scene page.
        [Fact]
        public void J38_SettingsAndScenesReachTheController()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "场景编组");
                Ui.Get<ComboBox>(w, "速度").SelectedIndex = 2;                       // scene 1's record: speed index + 1
                Ui.Raise(w, "单独发送场景_Click");
                Tab(w, "基础参数");
                Ui.Get<ComboBox>(w, "默认场景").SelectedIndex = 4;
                Ui.Get<CheckBox>(w, "调光").Checked = true;
                Ui.Get<DataGridView>(w, "调光通道1")[1, 0].Value = "300";
                Ui.Get<DataGridView>(w, "返回1_12")[2, 0].Value = "1.5s";
                var enable = Ui.Get<DataGridView>(w, "dataGridView1");
                enable.CurrentCell = enable[3, 0];
                Ui.Call(w, "dataGridView1_CellClick", enable, new DataGridViewCellEventArgs(3, 0));
                Ui.Raise(w, "发送灯控参数_Click");
                Assert.True(Until(() => State(line, "settings-fe.bin").Length == 128 && State(line, "settings-ee.bin").Length == 32));
                byte[] fe = State(line, "settings-fe.bin"), ee = State(line, "settings-ee.bin");   // 总工程 from 16, from 192
                Assert.Equal(new byte[] { 4, 1 }, new[] { fe[39], fe[46] });
                Assert.Equal(300, Ui.LE16(fe, 48));
                Assert.Equal(new byte[] { 0x40, 0x30, 0x41 }, ee.Take(3));      // return time 2.0s (4), 1.5s (3); enabled
                Assert.Equal(3, State(line, "flash.bin")[5 * 4096 + 0x20 + 16]);
            }
        }

        // J39: an .ird file imported with button18 shows its tag and goes out as page 4 (button22); wall-panel codes
        // edited in 墙板码导入 (button20) show as qmb and go out in page 0 (button21).
        [Fact]
        public void J39_IrAndWallPanelCodesReachTheController()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                byte[] ird = new byte[600];
                Encoding.ASCII.GetBytes("IRD").CopyTo(ird, 0);
                ird[3] = 0x2B; ird[599] = 0x77;
                string file = Path.Combine(dir, "codes.ird");
                File.WriteAllBytes(file, ird);
                FileDialog(file);
                Ui.Raise(w, "button18_Click");
                Assert.Equal("IRD 2B", Ui.Get<TextBox>(w, "ird").Text);
                Ui.Raise(w, "button22_Click");
                Ui.OnDialog<墙板码导入>(d =>
                {
                    var grid = Ui.Get<DataGridView>(d, "墙板码表");
                    foreach (var cell in new[] { Tuple.Create(0, "57"), Tuple.Create(1, "50"), Tuple.Create(2, "43"), Tuple.Create(5, "2C") })
                    {
                        grid[cell.Item1, 0].Value = cell.Item2;
                        Ui.Call(d, "码表_CellEndEdit", grid, new DataGridViewCellEventArgs(cell.Item1, 0));
                    }
                    d.Close();
                });
                Ui.Raise(w, "button20_Click");
                Assert.Equal("WPC 4400", Ui.Get<TextBox>(w, "qmb").Text);
                Ui.Raise(w, "button21_Click");
                Assert.True(Until(() => State(line, "flash.bin").Length >= 5 * 4096 && State(line, "settings-fe.bin").Length > 0));
                byte[] flash = State(line, "flash.bin");
                Assert.Equal(ird, flash.Skip(4 * 4096).Take(600));
                Assert.Equal(new byte[] { 0x57, 0x50, 0x43, 0, 0, 0x2C }, flash.Skip(0x400).Take(6));
            }
        }

        // J39: the buttons 编辑墙板码 and 编辑点歌码 open 墙板码导入 on the page of their own codes.
        [Fact]
        public void J39_CodeButtonsOpenTheirOwnPage()
        {
            using (var w = Window())
            {
                Tab(w, "基础参数");
                var buttons = Ui.Get<TabPage>(w, "tabPage6").Controls.OfType<Button>();
                foreach (var pair in new[] { Tuple.Create("编辑墙板码", "墙板码"), Tuple.Create("编辑点歌码", "串口码") })
                {
                    string page = null;
                    Ui.OnDialog<墙板码导入>(d => { page = d.tabControl1.SelectedTab.Text; d.Close(); });
                    buttons.First(b => b.Text == pair.Item1).PerformClick();
                    Assert.Equal(pair.Item2, page);
                }
            }
        }

        // J40: selecting scene 3 sends the relay frame (EA) for it; clicks on relays 2 and 10 (in the columns 继电器_Paint draws)
        // and the dimmer slider change it; a scene's effect picker writes its record, which marks the scene and comes back when
        // the scene is selected again.
        [Fact]
        public void J40_ScenesRelaysAndDimmersGoOutInTheRelayFrame()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "场景编组");
                Ui.Call(w, "场景0_Click", w.场景[2], EventArgs.Empty);
                Assert.True(Until(() => State(line, "relays.bin").FirstOrDefault() == 2));
                var relays = Ui.Get<Control>(w, "继电器");
                int left = Ui.Get<Label>(w, "label5").Width, column = (relays.Width - left - 50) / 13;
                foreach (int relay in new[] { 1, 9 })
                    Ui.Call(w, "继电器_MouseDown", relays, new MouseEventArgs(MouseButtons.Left, 1, left + relay * column + column / 2, 5, 0));
                var dimmer = Ui.Get<TrackBar>(w, "调光1");
                dimmer.Value = 120;
                Ui.Raise(w, "调光1_Scroll");
                Assert.True(Until(() => State(line, "relays.bin").Length == 769 && State(line, "relays.bin")[1 + 2 * 24 + 10] == 120));
                byte[] scene3 = State(line, "relays.bin").Skip(1 + 2 * 24).Take(12).ToArray();
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, 120, 0 }, scene3);

                var picker = Ui.Get<ComboBox>(w, "非音频效果选择");
                picker.SelectedIndex = 1;
                Assert.Equal(Color.Red, w.固定名[2].ForeColor);
                Ui.Call(w, "场景0_Click", w.场景[0], EventArgs.Empty);
                Assert.Equal(0, picker.SelectedIndex);
                Ui.Call(w, "场景0_Click", w.场景[2], EventArgs.Empty);
                Assert.Equal(1, picker.SelectedIndex);
            }
        }

        // J40: the 12 dimmer sliders (调光T) show the selected scene's levels, so moving one changes only that scene.
        [Fact]
        public void J40_DimmerSlidersFollowTheSelectedScene()
        {
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "场景编组");
                Ui.Call(w, "场景0_Click", w.场景[2], EventArgs.Empty);
                w.调光T[3].Value = 90;
                Ui.Call(w, "trackBar1_Scroll", w.调光T[3], EventArgs.Empty);
                Ui.Call(w, "场景0_Click", w.场景[4], EventArgs.Empty);
                Assert.Equal(0, w.调光T[3].Value);
                Ui.Call(w, "场景0_Click", w.场景[2], EventArgs.Empty);
                Assert.Equal("90", w.调光value[3].Text);
            }
        }

        // J41: a new recording (录制加), started (开始录制) with the console on the line, fills 录制步数 with the console's
        // steps; stopped (button31) and saved (button30), the .SOR file holds them; a selected step goes out on DMX512.
        [Fact]
        public void J41_RecordingFromTheConsoleFillsTheStepsAndIsSaved()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                var console = new byte[3 * 512];
                for (int s = 0; s < 3; s++) { console[s * 512] = (byte)(10 + s); console[s * 512 + 511] = (byte)(20 + s); }
                File.WriteAllBytes(Path.Combine(line.StateDir, "console.bin"), console);
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "控台录制");
                Ui.Raise(w, "录制加_Click");
                Ui.Raise(w, "开始录制_Click");
                var steps = Ui.Get<ListView>(w, "录制步数");
                Assert.True(Until(() => steps.Items.Count >= 3), DeviceLog(line));
                Ui.Raise(w, "button31_Click");
                Ui.Raise(w, "button30_Click");
                byte[] sor = File.ReadAllBytes(Path.Combine(dir, "素材", "录制素材1.SOR"));
                int n = Ui.LE16(sor, 32);
                Assert.Equal(steps.Items.Count, n);
                Assert.Equal(console, sor.Skip(1024).Take(3 * 512));
                steps.Items[1].Selected = true;
                Assert.Equal(console.Skip(512).Take(512), w.DMX512.Take(512));
            }
        }

        // J41: a saved recording, selected in 录制列表, lists its steps; the preview (button32) steps through them;
        // deleting a step (toolStripButton5) moves the next one up; 录制减 deletes the recording and its file.
        [Fact]
        public void J41_BrowsePreviewAndDeleteARecording()
        {
            var sor = new byte[1024 + 3 * 512];
            Encoding.ASCII.GetBytes("SORR").CopyTo(sor, 0);
            sor[32] = 3; sor[35] = 2; sor[37] = 1;                                   // 3 steps, all 512 channels, 100 ms
            for (int s = 0; s < 3; s++) sor[1024 + s * 512] = (byte)(10 + s);
            string file = Path.Combine(dir, "素材", "回放.SOR");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, sor);
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "控台录制");
                var records = Ui.Get<ListView>(w, "录制列表");
                var steps = Ui.Get<ListView>(w, "录制步数");
                records.Items[0].Selected = true;
                Assert.Equal(3, steps.Items.Count);
                Assert.Equal(10, w.DMX512[0]);
                Ui.Raise(w, "button32_Click");
                Assert.True(Until(() => steps.SelectedItems.Count > 0 && steps.SelectedItems[0].Index == 2));
                Ui.Raise(w, "button32_Click");
                steps.SelectedItems.Clear();
                steps.Items[0].Selected = true;
                Ui.Raise(w, "toolStripButton5_Click");
                Assert.Equal(2, steps.Items.Count);
                Assert.Equal(11, w.DMX512[0]);
                Ui.Raise(w, "录制减_Click");
                Assert.Empty(records.Items);
                Assert.False(File.Exists(file));
            }
        }

        // J42: discovery on line A lists the stand-in's fixture; selecting it reads its info (model, channels, address);
        // a new address (big-endian on the line) is set and read back.
        [Fact]
        public void J42_DiscoveryListsTheFixtureAndReadsItsInfo()
        {
            using (var line = new ControllerLine("--fixture", "A:4D5A00000001:300:8/16:Maker:Spot:Pan/Tilt/Dimmer"))
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "RDM功能");
                Ui.Raise(w, "开始搜索_Click");
                var found = Ui.Get<ListView>(w, "灯具搜索列表A");
                Assert.True(Until(() => Ui.Get<Label>(w, "搜索状态").Text == "搜索完成."));
                Assert.Equal(new[] { "4D-5A-00-00-00-01" }, found.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                found.Items[0].Selected = true;
                var info = Ui.Get<TextBox>(w, "textBox3");
                Assert.True(Until(() => info.Text.Contains("DMX地址:300")));
                Assert.Contains("产品型号:Spot", info.Text);
                Assert.Contains("通道数:8", info.Text);
                Ui.Get<TextBox>(w, "修改地址").Text = "301";
                Ui.Raise(w, "修改地址按钮_Click");
                Assert.True(Until(() => info.Text.Contains("DMX地址:301")));
                Assert.Contains("address=301", Rdm(line));
            }
        }

        // J42: on the selected fixture, a personality change, identify, the slot names, mute and unmute-all; the line
        // select (RDM页) and discovery on line B.
        [Fact]
        public void J42_PersonalityIdentifySlotsMuteAndLineB()
        {
            using (var line = new ControllerLine("--fixture", "A:4D5A00000001:1:8/16:Maker:Spot:Pan/Tilt/Dimmer",
                "--fixture", "B:4D5A00000002:1:4:Maker:Par:"))
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "RDM功能");
                Ui.Raise(w, "开始搜索_Click");
                var found = Ui.Get<ListView>(w, "灯具搜索列表A");
                Assert.True(Until(() => found.Items.Count == 1));
                found.Items[0].Selected = true;
                var info = Ui.Get<TextBox>(w, "textBox3");
                Assert.True(Until(() => info.Text.Contains("通道数:8")));
                Ui.Get<ComboBox>(w, "修改通道").SelectedIndex = 1;
                Ui.Raise(w, "修改通道按钮_Click");
                Assert.True(Until(() => info.Text.Contains("通道数:16")));
                Ui.Raise(w, "单独点歌开_Click");
                Ui.Raise(w, "单个mute_Click");
                Assert.True(Until(() => Rdm(line).Contains("A 4D5A00000001 address=1 personality=2 identify=1 muted=1")));
                Ui.Raise(w, "获取通道信息_Click");
                var slots = Ui.Get<TextBox>(w, "textBox4");
                Assert.True(Until(() => slots.Text.Contains("3.Dimmer")));
                Assert.Contains("1.Pan\r\n2.Tilt", slots.Text);
                Ui.Raise(w, "解除所有Mute_Click");
                Assert.True(Until(() => Rdm(line).Contains("muted=1") == false));

                Ui.Get<TabControl>(w, "RDM页").SelectedIndex = 1;
                Ui.Raise(w, "开始搜索B_Click");
                var foundB = Ui.Get<ListView>(w, "灯具搜索列表B");
                Assert.True(Until(() => foundB.Items.Count == 1));
                Assert.Equal("4D-5A-00-00-00-02", foundB.Items[0].SubItems[1].Text);
            }
        }

        // J42 branch: a discovery on a line without fixtures reports that none was found.
        [Fact]
        public void DiscoveryWithoutFixturesSaysNoneFound()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "RDM功能");
                Ui.Raise(w, "开始搜索_Click");
                Assert.True(Until(() => Ui.Get<Label>(w, "搜索状态").Text == "没有搜索到设备"));
                Assert.Empty(Ui.Get<ListView>(w, "灯具搜索列表A").Items);
            }
        }

        // J36 error path: a port that does not exist is reported and leaves the port closed, ready for another try.
        [Fact]
        public void OpeningAMissingPortReportsItAndStaysClosed()
        {
            using (var w = Window())
            {
                Ui.Get<ComboBox>(w, "comboBox1").Text = Path.Combine(dir, "ttyNone");
                Assert.NotNull(Message(() => Ui.Raise(w, "button1_Click")));
                Assert.False(w.port.IsOpen);
                Assert.Equal("打开串口", Ui.Get<Button>(w, "button1").Text);
                Assert.True(Ui.Get<ComboBox>(w, "comboBox1").Enabled);
            }
        }

        // J37 error path: with no controller answering, the upload stops and reports failure.
        [Fact]
        public void UploadWithoutAnAnswerReportsFailure()
        {
            using (var w = Window())
            {
                OpenProject(w);
                Assert.Equal("发送失败", Message(() => Ui.Raise(w, "Senddata_Click")));
                Assert.True(w.Enabled);
            }
        }

        // J41: 复制 on a recording names the copy in the recording's header, not in the open library material's.
        [Fact]
        public void J41_CopyOfARecordingTakesItsNameInTheRecording()
        {
            var sor = new byte[1024 + 512];
            Encoding.ASCII.GetBytes("SORR").CopyTo(sor, 0);
            sor[32] = 1; sor[35] = 2; sor[37] = 1;
            Directory.CreateDirectory(Path.Combine(dir, "素材"));
            File.WriteAllBytes(Path.Combine(dir, "素材", "回放.SOR"), sor);
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "控台录制");
                var records = Ui.Get<ListView>(w, "录制列表");
                records.Items[0].Selected = true;
                byte[] material = w.素材文件.Take(32).ToArray();
                Ui.Call(w, "复制ToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal(material, w.素材文件.Take(32));
                Assert.Equal("回放1", Encoding.Default.GetString(Ui.Get<byte[]>(w, "录制素材文件"), 5, 26).TrimEnd('\0'));
            }
        }

        // J41: after an earlier recording is deleted, 录制加 names the new one after a number whose file is free, so
        // a saved recording with the count's number keeps its file.
        [Fact]
        public void J41_NewRecordingAfterADeleteKeepsTheSavedOnes()
        {
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "控台录制");
                Ui.Raise(w, "录制加_Click");
                Ui.Raise(w, "录制加_Click");
                string second = Path.Combine(dir, "素材", "录制素材2.SOR");
                var saved = new byte[1024];
                Encoding.ASCII.GetBytes("SORR").CopyTo(saved, 0);
                saved[34] = 0; saved[35] = 2; saved[37] = 5;
                File.WriteAllBytes(second, saved);
                var records = Ui.Get<ListView>(w, "录制列表");
                records.Items[0].Selected = true;
                Ui.Raise(w, "录制减_Click");
                Ui.Raise(w, "录制加_Click");
                Assert.Equal(saved, File.ReadAllBytes(second));
                Assert.Equal(new[] { "录制素材2", "录制素材3" }, records.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            }
        }

        // J41: once the selected recording is deleted none is current: 保存录制 and 开始录制 leave the others as they are
        // (they wrote to, or threw on, the deleted one's stale list index).
        [Fact]
        public void J41_DeletedRecordingIsNeitherSavedNorRecorded()
        {
            using (var line = new ControllerLine())
            using (var w = Window())
            {
                File.WriteAllBytes(Path.Combine(line.StateDir, "console.bin"), new byte[3 * 512]);
                OpenProject(w);
                OpenPort(w, line);
                Tab(w, "控台录制");
                Ui.Raise(w, "录制加_Click");
                Ui.Raise(w, "录制加_Click");
                string first = Path.Combine(dir, "素材", "录制素材1.SOR");
                byte[] kept = File.ReadAllBytes(first);
                Ui.Raise(w, "录制减_Click");
                Ui.Raise(w, "button30_Click");
                Ui.Raise(w, "开始录制_Click");
                for (int i = 0; i < 40; i++) { Application.DoEvents(); Thread.Sleep(50); }
                Assert.Empty(Ui.Get<ListView>(w, "录制步数").Items);
                Assert.DoesNotContain("recording", DeviceLog(line));
                Assert.Equal(kept, File.ReadAllBytes(first));
                Assert.Equal("0", Ui.Get<ListView>(w, "录制列表").Items[0].SubItems[2].Text);
            }
        }

        // J41: a range recording saved in group B comes back in group B with its start and end channels; with a start box
        // that is no number, 保存录制 saves nothing and the saved file stays (it threw after emptying it).
        [Fact]
        public void J41_RangeRecordingInGroupBComesBackAndABadStartKeepsTheFile()
        {
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "控台录制");
                Ui.Raise(w, "录制加_Click");
                Ui.Raise(w, "录制加_Click");
                Ui.Get<RadioButton>(w, "范围录制").Checked = true;
                Ui.Get<ComboBox>(w, "录制分组").SelectedIndex = 1;
                Ui.Get<TextBox>(w, "Zadd").Text = "12";
                Ui.Get<ComboBox>(w, "Qadd").Text = "10";
                Ui.Raise(w, "button30_Click");
                Ui.Get<ComboBox>(w, "录制分组").SelectedIndex = 0;
                var records = Ui.Get<ListView>(w, "录制列表");
                records.Items[0].Selected = true;
                records.Items[1].Selected = true;
                Assert.Equal(new[] { "B", "10", "12" }, new[] { "录制分组", "Qadd", "Zadd" }.Select(c => Ui.Get<Control>(w, c).Text));

                string file = Path.Combine(dir, "素材", "录制素材2.SOR");
                byte[] saved = File.ReadAllBytes(file);
                Ui.Get<ComboBox>(w, "Qadd").Text = "1o";
                Ui.Raise(w, "button30_Click");
                Assert.Equal(saved, File.ReadAllBytes(file));
            }
        }

        // J13/J41: the current recording (录制列表.Tag, its list index) follows a rename, so 保存录制 saves it under the
        // new name (the rename put the name there, and the save threw on it); once a project is opened none is current,
        // so 保存录制 leaves that project's recording of the same index as it was.
        [Fact]
        public void J41_CurrentRecordingFollowsARenameAndNotAnotherProject()
        {
            using (var w = Window())
            {
                OpenProject(w);
                Tab(w, "控台录制");
                Ui.Raise(w, "录制加_Click");
                Ui.OnDialog<重命名>(d => { d.Controls.OfType<TextBox>().Single().Text = "回放"; d.Controls.OfType<Button>().First(b => b.Text == "确定").PerformClick(); });
                Ui.Raise(w, "重命名ToolStripMenuItem_Click");
                string renamed = Path.Combine(dir, "素材", "回放.SOR");
                File.Delete(renamed);
                Ui.Raise(w, "button30_Click");
                Assert.True(File.Exists(renamed));

                var other = new byte[1024 + 512];
                Encoding.ASCII.GetBytes("SORR").CopyTo(other, 0);
                other[32] = 1; other[35] = 2; other[37] = 3;
                File.WriteAllBytes(renamed, other);
                OpenProject(w);
                Ui.Raise(w, "button30_Click");
                Assert.Equal(other, File.ReadAllBytes(renamed));
            }
        }
    }
}
