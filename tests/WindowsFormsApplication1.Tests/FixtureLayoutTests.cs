using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    // J34 (fixture layout) and J25 (fixtures of a material), through the main window's own handlers.
    public class FixtureLayoutTests
    {
        // A 配置 record as 双击事件_Tick writes it, at the cell (col,row), its channel types 1..channels.
        internal static void Record(byte[] 配置, int i, string name, char group, int address, int channels, int col, int row)
        {
            int r = 64 + 64 * i;
            byte[] n = System.Text.Encoding.Default.GetBytes(name);
            Array.Copy(n, 0, 配置, r, Math.Min(13, n.Length));
            配置[r + 13] = (byte)group;
            配置[r + 14] = (byte)col;
            配置[r + 15] = (byte)row;
            int a = (group - 'A') * 512 + address - 1;
            配置[r + 16] = (byte)a;
            配置[r + 17] = (byte)(a >> 8);
            配置[r + 18] = (byte)channels;
            for (int k = 0; k < channels; k++) 配置[r + 20 + k] = (byte)(k + 1);
            配置[3] = (byte)Math.Max(配置[3], i + 1);
        }

        // Two fixtures: A001 (8 ch) at cell (2,3) in light group 2 ("前排"), B010 (4 ch) at cell (5,1).
        static 视觉编辑主界面 Window()
        {
            var w = new 视觉编辑主界面();
            var 配置 = new byte[12288];
            Ui.Set(w, "配置", 配置);
            w.地址分组.Text = "A";
            w.地址.Text = "20";
            w.间隔地址.Text = "8";
            Record(配置, 0, "001--PAR", 'A', 1, 8, 2, 3);
            Record(配置, 1, "010--BEAM", 'B', 10, 4, 5, 1);
            byte[] g = System.Text.Encoding.Default.GetBytes("前排");
            Array.Copy(g, 0, 配置, 9216 + 16, g.Length);
            配置[0x2601 + 0 + 128 * 1] = 1;
            w.Show();
            return w;
        }

        static CheckBox Light(视觉编辑主界面 w, int i) { return w.light[i]; }

        // J34: opening the layout builds a CheckBox per record at its cell, with the light groups named
        // from 配置; choosing a group ticks its fixtures and ticking a fixture writes the group's flag.
        [Fact]
        public void LayoutOpensFromTheConfigurationWithItsLightGroups()
        {
            using (var w = Window())
            {
                Ui.Call(w, "打开灯具配置");
                var boxes = w.配置移动区.Controls.OfType<CheckBox>().ToList();
                Assert.Equal(2, boxes.Count);
                Assert.Equal("A001--PAR", Light(w, 0).Name);
                Assert.Equal("A001", Light(w, 0).Text);
                Assert.Equal(new Point(2 * 60 + 5, 3 * 30 + 5), Light(w, 0).Location);
                Assert.Equal("B010", Light(w, 1).Text);
                Assert.Equal(new Point(5 * 60 + 5, 1 * 30 + 5), Light(w, 1).Location);
                Assert.Equal(20, w.LightGroup.Items.Count);
                Assert.Equal("前排", w.LightGroup.Items[1].Text);

                Assert.False(Light(w, 0).Checked);
                w.LightGroup.Items[0].Selected = false;
                w.LightGroup.Items[1].Selected = true;
                Assert.True(Light(w, 0).Checked);
                Assert.Equal(1, w.灯具组[0, 0]);

                Light(w, 1).Checked = true;
                Assert.Equal(1, Ui.Get<byte[]>(w, "配置")[0x2601 + 1 + 128 * 1]);
                Assert.Equal(1, w.灯具组[1, 0]);
            }
        }

        // J34: a double-click on the layout places the chosen library's fixture at the cell under the
        // mouse, steps the address on by the spacing and past any address already taken.
        [Fact]
        public void DoubleClickPlacesAFixtureAtTheCellUnderTheMouse()
        {
            string lib = Path.Combine(Path.GetTempPath(), "j34_par.dkf");
            byte[] l = new byte[64];
            l[3] = 6;
            for (int k = 0; k < 6; k++) l[4 + k] = (byte)(k + 1);
            File.WriteAllBytes(lib, l);
            try
            {
                using (var w = Window())
                {
                    Ui.Call(w, "打开灯具配置");
                    w.灯具.Tag = lib;
                    w.灯具.Text = "SPOT";
                    w.地址.Text = "30";
                    w.间隔地址.Text = "6";
                    Cursor.Position = w.配置移动区.PointToScreen(new Point(3 * 60 + 20, 2 * 30 + 10));
                    Application.DoEvents();
                    Point under = w.配置移动区.PointToClient(Cursor.Position);
                    int col = under.X / 60, row = under.Y / 30;

                    Ui.Call(w, "双击事件_Tick", w, EventArgs.Empty);

                    var 配置 = Ui.Get<byte[]>(w, "配置");
                    Assert.Equal(3, 配置[3]);
                    Assert.Equal("A030--SPOT", Light(w, 2).Name);
                    Assert.Equal(new Point(col * 60 + 5, row * 30 + 5), Light(w, 2).Location);
                    Assert.Contains(Light(w, 2), w.配置移动区.Controls.OfType<CheckBox>());
                    Assert.Equal(col, 配置[64 + 64 * 2 + 14]);
                    Assert.Equal(row, 配置[64 + 64 * 2 + 15]);
                    Assert.Equal("36", w.地址.Text);
                }
            }
            finally { File.Delete(lib); }
        }

        // J34: fixtures whose channels overlap are marked red, and label4 blocks placing while the next
        // address would overlap a placed fixture; clicking label4 lifts the block.
        [Fact]
        public void AddressConflictsShowAndBlockPlacing()
        {
            using (var w = Window())
            {
                var 配置 = Ui.Get<byte[]>(w, "配置");
                Record(配置, 2, "005--WASH", 'A', 5, 4, 9, 9);
                Ui.Call(w, "打开灯具配置");
                w.地址.Text = "7";
                Ui.Call(w, "间隔地址_TextChanged", w.间隔地址, EventArgs.Empty);
                Assert.True(w.label4.Visible);
                Assert.Equal(Color.Red, Light(w, 0).ForeColor);
                Assert.Equal(Color.Red, Light(w, 2).ForeColor);
                Assert.NotEqual(Color.Red, Light(w, 1).ForeColor);

                w.地址分组.Text = "C";
                Ui.Call(w, "地址分组_SelectedIndexChanged", w.地址分组, EventArgs.Empty);
                Assert.False(w.label4.Visible);

                w.地址分组.Text = "A";
                Ui.Call(w, "地址分组_SelectedIndexChanged", w.地址分组, EventArgs.Empty);
                Assert.True(w.label4.Visible);
                Ui.Call(w, "label4_Click", w.label4, EventArgs.Empty);
                Assert.False(w.label4.Visible);
            }
        }

        // J34: deleting a right-clicked fixture closes the gap: the next fixture takes its slot and keeps
        // its own cell.
        [Fact]
        public void DeleteFromTheFixtureMenuRemovesItAndKeepsTheOthersInPlace()
        {
            using (var w = Window())
            {
                Ui.Call(w, "打开灯具配置");
                Ui.Call(w, "light1_MouseUp", Light(w, 0), new MouseEventArgs(MouseButtons.Right, 1, 3, 3, 0));
                w.contextMenuStrip1.Close();
                Assert.Equal("light0", w.contextMenuStrip1.Tag);

                Ui.Call(w, "删除_Click", w.删除, EventArgs.Empty);

                var 配置 = Ui.Get<byte[]>(w, "配置");
                Assert.Equal(1, 配置[3]);
                Assert.Single(w.配置移动区.Controls.OfType<CheckBox>());
                Assert.Equal("B010--BEAM", Light(w, 0).Name);
                Assert.Equal(new Point(5 * 60 + 5, 1 * 30 + 5), Light(w, 0).Location);
                Assert.Equal(5, 配置[64 + 14]);
            }
        }

        // J34: deleting several selected fixtures removes those, not the ones that slide into their slots.
        [Fact]
        public void DeleteOfSeveralSelectedRemovesThoseFixtures()
        {
            using (var w = Window())
            {
                var 配置 = Ui.Get<byte[]>(w, "配置");
                Record(配置, 2, "001--SPOT", 'C', 1, 2, 7, 1);
                Ui.Call(w, "打开灯具配置");
                var 选中 = Ui.Get<System.Collections.Generic.List<Control>>(w, "灯具选中表");
                选中.Add(Light(w, 0));
                选中.Add(Light(w, 1));

                Ui.Call(w, "删除_Click", w.删除, EventArgs.Empty);

                Assert.Equal(1, 配置[3]);
                Assert.Equal("C001--SPOT", Light(w, 0).Name);
            }
        }

        // J34: the detail view widens the cells and shows whole names; switching back restores them.
        [Fact]
        public void DetailViewShowsWholeNamesInWiderCells()
        {
            using (var w = Window())
            {
                Ui.Call(w, "打开灯具配置");
                w.checkBox2.Checked = true;
                Assert.Equal("A001--PAR", Light(w, 0).Text);
                Assert.Equal(new Point(2 * 110 + 5, 3 * 30 + 5), Light(w, 0).Location);
                w.checkBox2.Checked = false;
                Assert.Equal("A001", Light(w, 0).Text);
                Assert.Equal(new Point(2 * 60 + 5, 3 * 30 + 5), Light(w, 0).Location);
            }
        }

        // J34: a rubber band dragged left to right over the layout ticks the fixtures it meets and puts
        // them in the selected light group.
        [Fact]
        public void RubberBandTicksTheFixturesItCovers()
        {
            using (var w = Window())
            {
                Ui.Call(w, "打开灯具配置");
                var p = w.配置移动区;
                Ui.Call(w, "配置移动区_MouseDown", p, new MouseEventArgs(MouseButtons.Left, 1, 280, 20, 0));
                Ui.Call(w, "配置移动区_MouseMove", p, new MouseEventArgs(MouseButtons.Left, 0, 400, 60, 0));
                Ui.Call(w, "配置移动区_MouseUp", p, new MouseEventArgs(MouseButtons.Left, 1, 400, 60, 0));
                Assert.False(Light(w, 0).Checked);
                Assert.True(Light(w, 1).Checked);
                Assert.Equal(1, w.灯具组[1, 0]);
                Assert.Equal(1, Ui.Get<byte[]>(w, "配置")[0x2601 + 1]);
            }
        }

        // J25: the ticked fixtures are added to the open material, ordered left to right, by address.
        [Fact]
        public void TickedFixturesAreAddedToTheMaterial()
        {
            using (var w = Window())
            {
                if (Ui.Get<byte[]>(w, "素材文件") == null) Ui.Set(w, "素材文件", new byte[262144]);
                if (Ui.Get<byte[]>(w, "中心偏移") == null) Ui.Set(w, "中心偏移", new byte[2048 * 10]);
                if (Ui.Get<int>(w, "fsize") == 0) Ui.Set(w, "fsize", 2048);
                if (Ui.Get<byte[]>(w, "临时步数") == null) Ui.Set(w, "临时步数", new byte[6144000]);
                Ui.Call(w, "打开灯具配置");
                Light(w, 1).Checked = true;
                Light(w, 0).Checked = true;

                Ui.Call(w, "button37_Click_1", w.button37, EventArgs.Empty);

                var 素材 = Ui.Get<byte[]>(w, "素材文件");
                Assert.Equal(2, 素材[33]);
                Assert.Equal(0, 素材[48] | 素材[49] << 8);
                Assert.Equal(512 + 9, 素材[50] | 素材[51] << 8);
                Assert.Equal(2, Ui.Get<ListView>(w, "已选灯具列表").Items.Count);
            }
        }

        // J25: 添加已选灯具 lists the ticked fixtures by their layout rows, the first fixture (灯具组 row 0) included, each
        // by its whole name, which the list's handlers parse.
        [Fact]
        public void TickedFixturesAreListedFromTheirOwnRows()
        {
            using (var w = Window())
            {
                Ui.Call(w, "打开灯具配置");
                Light(w, 0).Checked = true;
                Ui.Call(w, "添加已选灯具");
                Assert.Equal(new[] { "A001--PAR" }, Ui.Get<ListView>(w, "已选灯具列表").Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }
    }
}
