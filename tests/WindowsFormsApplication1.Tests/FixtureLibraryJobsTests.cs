using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J34 (layout dialog, change address, clear all), J35 (fixture-library editor), J43 (Art-Net), J44 (registration),
    // J45 (release notes, 加密), through the main window's own handlers and dialogs.
    public class FixtureLibraryJobsTests : IDisposable
    {
        readonly string dir = Ui.TempDir();

        public void Dispose() { Directory.Delete(dir, true); }

        static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

        // Acts once on the next shown form that matches, from a timer: a timer ticks in any modal loop, while a box
        // opened from inside a dialog's act (Ui.OnForm runs it from an idle turn) may get no further idle turn.
        static void OnFormByTimer(Func<Form, bool> match, Action<Form> act)
        {
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && match(x));
                if (f == null) return;
                t.Dispose();
                act(f);
            };
            t.Start();
        }

        // Closes the next message box and hands on its text.
        static void OnMessageBox(Action<string> text)
        {
            OnFormByTimer(f => f.GetType().Name == "MessageBoxForm", f => { text(Ui.Get<string>(f, "msgbox_text")); f.Close(); });
        }

        // Answers the next file dialog (Mono's own form) as a user typing the name and pressing its OK button.
        static void FileDialogAnswers(string path)
        {
            Func<Form, ComboBox> name = f => All(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            OnFormByTimer(f => f.GetType().Assembly == typeof(Form).Assembly && f.GetType().Name != "MessageBoxForm" && name(f) != null, f =>
            {
                name(f).Text = path;
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        // The main window with a project open in dir\show, as OpenProject leaves it: its path and data, and the
        // attribute palette with the project's custom attributes (加载自定义参数).
        视觉编辑主界面 WithProject()
        {
            var w = Ui.Window();
            Directory.CreateDirectory(Path.Combine(dir, "show", "素材"));
            w.文件路径 = w.label27.Text = Path.Combine(dir, "show", "visdata5.ivd");
            w.总工程 = new byte[10485760];
            Ui.Call(w, "加载自定义参数");
            return w;
        }

        static void RightClick(视觉编辑主界面 w, int fixture)
        {
            Ui.Call(w, "light1_MouseUp", w.light[fixture], new MouseEventArgs(MouseButtons.Right, 1, 3, 3, 0));
            w.contextMenuStrip1.Close();
        }

        static MouseEventArgs Left(int x, int y) { return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0); }

        // Puts the mouse over column `column` of the library strip, where the strip's drop and right-click look.
        static void MouseOverColumn(视觉编辑主界面 w, int column)
        {
            Cursor.Position = w.lTrackBar2.PointToScreen(new Point(column * 40 + 20, 200));
            Application.DoEvents();
        }

        static string LibraryFile(string dir, string name, params byte[] types)
        {
            byte[] lib = new byte[255];
            lib[3] = (byte)types.Length;
            types.CopyTo(lib, 4);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, lib);
            return path;
        }

        // J34: fixtures placed in the layout dialog (灯具配置2048) come back into the main window's 配置 and layout,
        // each at its cell, the address stepped by the spacing; a click on a taken cell places nothing.
        [Fact]
        public void LayoutDialogPlacesFixturesTheMainWindowTakesBack()
        {
            using (var w = Ui.Window())
            {
                w.灯具.Tag = LibraryFile(dir, "SPOT.dkf", 1, 2, 3, 4, 5, 6);
                w.灯具.Text = "SPOT";
                w.地址分组.Text = "B";
                w.地址.Text = "30";
                w.间隔地址.Text = "8";
                Ui.OnDialog<灯具配置2048>(d =>
                {
                    Ui.Call(d, "配置移动区_MouseClick", d.配置移动区, Left(3 * 60 + 10, 2 * 30 + 10));
                    Ui.Call(d, "配置移动区_MouseClick", d.配置移动区, Left(4 * 60 + 10, 2 * 30 + 10));
                    Ui.Call(d, "配置移动区_MouseClick", d.配置移动区, Left(3 * 60 + 30, 2 * 30 + 20));   // taken: nothing
                    ((Button)d.CancelButton).PerformClick();   // 完成
                });
                Ui.Raise(w, "button41_Click");

                var 配置 = Ui.Get<byte[]>(w, "配置");
                Assert.Equal(2, 配置[3]);
                Assert.Equal("030--SPOT", Encoding.Default.GetString(配置, 64, 9));
                Assert.Equal(new byte[] { (byte)'B', 3, 2 }, 配置.Skip(64 + 13).Take(3));
                Assert.Equal(512 + 29, Ui.LE16(配置, 64 + 16));
                Assert.Equal(new byte[] { 6, 0, 1, 2, 3, 4, 5, 6 }, 配置.Skip(64 + 18).Take(8));
                Assert.Equal(512 + 37, Ui.LE16(配置, 128 + 16));
                Assert.Equal("B038--SPOT", w.light[1].Name);
                Assert.Equal(new Point(4 * 60 + 5, 2 * 30 + 5), w.light[1].Location);
                Assert.Equal(2, w.配置移动区.Controls.OfType<CheckBox>().Count());
            }
        }

        // J34: 修改地址 moves a placed fixture to the address and group entered in its dialog.
        [Fact]
        public void ChangeAddressRewritesTheFixturesRecord()
        {
            using (var w = Ui.Window())
            {
                FixtureLayoutTests.Record(w.配置, 0, "001--PAR", 'A', 1, 3, 2, 3);
                FixtureLayoutTests.Record(w.配置, 1, "004--PAR", 'A', 4, 3, 3, 3);
                Ui.Call(w, "打开灯具配置");
                RightClick(w, 1);
                string shown = null;
                Ui.OnDialog<修改地址>(d =>
                {
                    shown = d.地址分组.Text + d.地址.Text;
                    d.地址分组.Text = "C";
                    d.地址.Text = "40";
                    ((Button)d.AcceptButton).PerformClick();
                });
                Ui.Raise(w, "修改地址ToolStripMenuItem_Click");

                Assert.Equal("A004", shown);
                Assert.Equal("040--PAR", Encoding.Default.GetString(w.配置, 128, 8));
                Assert.Equal((byte)'C', w.配置[128 + 13]);
                Assert.Equal(1024 + 39, Ui.LE16(w.配置, 128 + 16));
                Assert.Equal("C40", w.light[1].Text);
                Assert.Equal(0, Ui.LE16(w.配置, 64 + 16));
            }
        }

        // J34: an address outside 1..512 is refused in the dialog, and cancelling leaves the fixture as it was.
        [Fact]
        public void ChangeAddressRefusesAnAddressOutsideTheGroup()
        {
            using (var w = Ui.Window())
            {
                FixtureLayoutTests.Record(w.配置, 0, "001--PAR", 'A', 1, 3, 2, 3);
                Ui.Call(w, "打开灯具配置");
                RightClick(w, 0);
                string message = null;
                Ui.OnDialog<修改地址>(d =>
                {
                    d.地址.Text = "513";
                    OnMessageBox(m => message = m);
                    ((Button)d.AcceptButton).PerformClick();
                    Assert.True(d.Visible);
                    ((Button)d.CancelButton).PerformClick();
                });
                Ui.Raise(w, "修改地址ToolStripMenuItem_Click");

                Assert.Equal("地址为1-512，分组为A-D", message);
                Assert.Equal("001--PAR", Encoding.Default.GetString(w.配置, 64, 8));
                Assert.Equal(0, Ui.LE16(w.配置, 64 + 16));
                Assert.Equal("A001", w.light[0].Text);
            }
        }

        // J34: clearing all fixtures asks first; No keeps them, Yes empties the layout, its groups and group names.
        [Fact]
        public void ClearAllFixturesAsksThenEmptiesTheLayout()
        {
            using (var w = Ui.Window())
            {
                FixtureLayoutTests.Record(w.配置, 0, "001--PAR", 'A', 1, 3, 2, 3);
                Encoding.Default.GetBytes("前排").CopyTo(w.配置, 9216);
                w.配置[0x2601] = 1;
                Ui.Call(w, "打开灯具配置");

                Ui.AnswerMessageBox(DialogResult.No);
                Ui.Raise(w, "清除所有灯具ToolStripMenuItem_Click");
                Assert.Single(w.配置移动区.Controls.OfType<CheckBox>());

                Ui.AnswerMessageBox(DialogResult.Yes);
                Ui.Raise(w, "清除所有灯具ToolStripMenuItem_Click");
                Assert.Equal(0, w.配置[3]);
                Assert.Empty(w.配置移动区.Controls.OfType<CheckBox>());
                Assert.Equal("分组1", w.LightGroup.Items[0].Text);
                Assert.Equal(0, w.配置[0x2601]);
            }
        }

        // J35: a library opened from its file shows its channels on the strip (sized to the count); a wider count
        // and an attribute dropped on a column are saved to a new .dkf; 新建 empties it.
        [Fact]
        public void LibraryOpensTakesADroppedAttributeAndSaves()
        {
            using (var w = WithProject())
            {
                w.tabControl1.SelectedIndex = 4;
                FileDialogAnswers(LibraryFile(dir, "WASH.dkf", 1, 2, 3));
                Ui.Raise(w, "button24_Click");
                Assert.Equal("WASH.dkf", w.textBox2.Text);
                Assert.Equal("3", w.comboBox4.Text);
                Assert.Equal(new byte[] { 1, 2, 3, 0 }, w.lTrackBar2.通道图.Take(4));
                Assert.Equal(3 * 40 + 1, w.lTrackBar2.Width);

                w.comboBox4.Text = "4";
                Assert.Equal(4 * 40 + 1, w.lTrackBar2.Width);
                MouseOverColumn(w, 3);
                var drop = new DragEventArgs(new DataObject(DataFormats.Text, "12"), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);
                Ui.Call(w, "lTrackBar2_DragDrop", w.lTrackBar2, drop);
                Assert.Equal(13, w.lTrackBar2.通道图[3]);

                string saved = Path.Combine(dir, "WASH4.dkf");
                FileDialogAnswers(saved);
                Ui.Raise(w, "button25_Click");
                byte[] b = File.ReadAllBytes(saved);
                Assert.Equal(255, b.Length);
                Assert.Equal(new byte[] { 4, 1, 2, 3, 13, 0 }, b.Skip(3).Take(6));

                Ui.Raise(w, "button23_Click");
                Assert.Equal(new byte[] { 0, 0, 0, 0 }, w.lTrackBar2.通道图.Take(4));
            }
        }

        // J35: "添加新属性" asks for a name (dialog 添加); the attribute joins the palette before it and is kept in the
        // project's 素材\自定义.txt (GB2312), where the strip takes its name from.
        [Fact]
        public void CustomAttributeIsKeptInTheProject()
        {
            using (var w = WithProject())
            {
                w.tabControl1.SelectedIndex = 4;
                int n = w.listView1.Items.Count;
                Assert.Equal("添加新属性", w.listView1.Items[n - 1].Text);
                w.listView1.Items[n - 1].Selected = true;
                Ui.OnDialog<添加>(d => { d.Tname.Text = "雾量"; ((Button)d.AcceptButton).PerformClick(); });
                Ui.Call(w, "listView1_MouseDoubleClick", w.listView1, Left(0, 0));

                Assert.Equal("雾量", w.listView1.Items[n - 1].Text);
                Assert.Equal("添加新属性", w.listView1.Items[n].Text);
                string file = Path.Combine(dir, "show", "素材", "自定义.txt");
                Assert.Equal("雾量\r\n", File.ReadAllText(file, Encoding.GetEncoding("GB2312")));
                Assert.Equal("雾量", w.lTrackBar2.自定义[0]);
            }
        }

        // J35: the test output puts the strip's channels at the start address of the chosen group (B: +512), an
        // empty address being 1; 全部255 and 全部0 set every channel of the library, and only those.
        [Fact]
        public void TestOutputPutsTheStripAtTheStartAddress()
        {
            using (var w = Ui.Window())
            {
                w.comboBox4.Text = "3";
                w.灯库地址分组.Text = "B";
                w.lTrackBar2.DMX[0] = 5;
                w.lTrackBar2.DMX[1] = 6;
                w.lTrackBar2.DMX[2] = 7;
                w.textBox1.Text = "10";
                Assert.Equal(new byte[] { 0, 5, 6, 7, 0 }, w.DMX512.Skip(520).Take(5));

                Ui.Raise(w, "重置255_Click");
                Assert.Equal(new byte[] { 0, 255, 255, 255, 0 }, w.DMX512.Skip(520).Take(5));
                Assert.Equal(255, w.lTrackBar2.DMX[2]);
                Ui.Raise(w, "重置0_Click");
                Assert.All(w.DMX512.Skip(520).Take(5), b => Assert.Equal(0, b));

                w.lTrackBar2.DMX[0] = 9;
                w.textBox1.Text = "";                       // an empty start address is channel 1
                Assert.Equal("1", w.textBox1.Text);
                Assert.Equal(9, w.DMX512[512]);
            }
        }

        // A project whose layout holds two PAR fixtures (library of 3 channels) and a WASH, with the first PAR's library
        // opened in the editor from its menu (修改灯库).
        视觉编辑主界面 EditingAPlacedLibrary()
        {
            var w = WithProject();
            FixtureLayoutTests.Record(w.配置, 0, "001--PAR", 'A', 1, 3, 0, 0);
            FixtureLayoutTests.Record(w.配置, 1, "004--WASH", 'A', 4, 3, 1, 0);
            FixtureLayoutTests.Record(w.配置, 2, "007--PAR", 'B', 7, 3, 2, 0);
            Ui.Call(w, "打开灯具配置");
            RightClick(w, 2);
            Ui.Raise(w, "修改灯库ToolStripMenuItem_Click");
            return w;
        }

        // J35: editing a placed fixture's library (修改灯库) loads its channels into the editor; button42 writes the
        // edited library into every placed fixture of that library, and into no other.
        [Fact]
        public void PlacedFixturesLibraryIsEditedAndWrittenBack()
        {
            using (var w = EditingAPlacedLibrary())
            {
                Assert.Equal(4, w.tabControl1.SelectedIndex);
                Assert.Equal("B", w.灯库地址分组.Text);
                Assert.Equal("007", w.textBox1.Text);
                Assert.Equal("3", w.comboBox4.Text);
                Assert.Equal(new byte[] { 1, 2, 3 }, w.lTrackBar2.通道图.Take(3));
                Assert.True(w.button42.Visible);

                w.comboBox4.Text = "4";
                MouseOverColumn(w, 3);
                Ui.Call(w, "lTrackBar2_DragDrop", w.lTrackBar2, new DragEventArgs(new DataObject(DataFormats.Text, "4"), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
                Ui.Raise(w, "button42_Click");

                Assert.Equal(0, w.tabControl1.SelectedIndex);
                foreach (int r in new[] { 64, 192 })
                    Assert.Equal(new byte[] { 4, 0, 1, 2, 3, 5 }, w.配置.Skip(r + 18).Take(6));
                Assert.Equal(new byte[] { 3, 0, 1, 2, 3, 0 }, w.配置.Skip(128 + 18).Take(6));
            }
        }

        // J35: a sub-library (新建子灯库, from a strip column's menu) is saved with the channels from that column on,
        // named after the library and the column's attribute.
        [Fact]
        public void SubLibraryTakesTheChannelsFromTheChosenColumn()
        {
            using (var w = EditingAPlacedLibrary())
            {
                MouseOverColumn(w, 1);
                Ui.Call(w, "lTrackBar2_MouseUp", w.lTrackBar2, new MouseEventArgs(MouseButtons.Right, 1, 60, 200, 0));
                w.自定义删除.Close();
                Assert.Equal(1, w.自定义删除.Tag);

                string name = null, saved = Path.Combine(dir, "sub.dkf");
                FileDialogAnswers(saved);
                Ui.OnDialog<子灯库>(d => { name = d.灯库名.Text; ((Button)d.AcceptButton).PerformClick(); });
                Ui.Raise(w, "新建子灯库ToolStripMenuItem_Click");

                Assert.Equal("PAR_" + w.listView1.Items[1].Text, name);
                byte[] b = File.ReadAllBytes(saved);
                Assert.Equal(new byte[] { 2, 2, 3, 0 }, b.Skip(3).Take(4));
            }
        }

        // J43: each Art-Net tick sends four ArtDmx packets to the configured address (here 127.0.0.1:6454), universes
        // 0..3, each with its 512 channels of DMX512; button44 switches the timer on and off.
        [Fact]
        public void ArtNetTickSendsFourUniversesOfTheOutput()
        {
            using (var w = Ui.Window())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6454)))
            {
                udp.Client.ReceiveTimeout = 3000;
                for (int k = 0; k < 4; k++)
                {
                    w.DMX512[512 * k] = (byte)(10 + k);
                    w.DMX512[512 * k + 511] = (byte)(20 + k);
                }
                Ui.Raise(w, "artnet_Tick");
                for (int k = 0; k < 4; k++)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] p = udp.Receive(ref from);
                    Assert.Equal(18 + 512, p.Length);
                    Assert.Equal("Art-Net\0", Encoding.ASCII.GetString(p, 0, 8));
                    Assert.Equal(0x5000, Ui.LE16(p, 8));
                    Assert.Equal(new byte[] { 0, 14 }, p.Skip(10).Take(2));
                    Assert.Equal(k, Ui.LE16(p, 14));
                    Assert.Equal(new byte[] { 2, 0 }, p.Skip(16).Take(2));
                    Assert.Equal(w.DMX512.Skip(512 * k).Take(512), p.Skip(18));
                }

                Ui.Raise(w, "button44_Click_1");
                Assert.True(w.artnet.Enabled);
                Ui.Raise(w, "button44_Click_1");
                Assert.False(w.artnet.Enabled);
            }
        }

        // J44: the registration dialog shows this machine's code (16 hex digits) and refuses a wrong code: nothing is
        // stored and Art-Net (button44) stays disabled.
        [Fact]
        public void WrongRegistrationCodeIsRefusedAndNothingStored()
        {
            using (var w = Ui.Window())
            {
                string before = w.LoadRegistrationCode(), machine = null, message = null;
                Ui.OnDialog<注册>(d =>
                {
                    machine = Ui.Get<TextBox>(d, "机器码").Text;
                    Ui.Get<TextBox>(d, "注册码").Text = "0123456789ABCDEF";
                    OnMessageBox(m => message = m);
                    ((Button)d.AcceptButton).PerformClick();
                    ((Button)d.CancelButton).PerformClick();
                });
                Ui.Raise(w, "注册ToolStripMenuItem_Click");

                Assert.Matches("^[0-9A-F]{16}$", machine);
                Assert.Equal("注册码无效", message);
                Assert.False(w.button44.Enabled);
                Assert.Equal(before, w.LoadRegistrationCode());
            }
        }

        // J45: the release notes show the program's version; label48 opens the 加密 dialog.
        [Fact]
        public void ReleaseNotesShowTheVersionAndLabel48OpensTheEncryptionDialog()
        {
            using (var w = Ui.Window())
            {
                string version = null, title = null;
                Ui.OnDialog<更新内容>(d => { version = d.版本号.Text; ((Button)d.AcceptButton).PerformClick(); });
                Ui.Raise(w, "更新内容ToolStripMenuItem_Click");
                Assert.Equal(w.视觉版本号, version);

                Ui.OnDialog<加密>(d => { title = d.Text; d.Close(); });
                Ui.Raise(w, "label48_Click");
                Assert.Equal("加密", title);
            }
        }

        // J35: a start address pasted too long for an int is reset to 1, as an empty one is, and the strip goes out
        // there (it threw, and a later drag of the strip would parse it again).
        [Fact]
        public void OverlongStartAddressIsResetToOne()
        {
            using (var w = Ui.Window())
            {
                w.comboBox4.Text = "2";
                w.lTrackBar2.DMX[0] = 9;
                Ui.Get<TextBox>(w, "textBox1").Text = "99999999999";
                Assert.Equal(new object[] { "1", (byte)9 }, new object[] { Ui.Get<TextBox>(w, "textBox1").Text, w.DMX512[0] });
            }
        }
    }
}
