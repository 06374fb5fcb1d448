using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class ProjectMethodsTests
    {
        // An effect material (.SOE): 2 steps of 16 bytes, one fixture at address 0 whose slot 0 is red (type 1).
        static byte[] RedEffect()
        {
            var m = new byte[1024 + 32];
            m[32] = 2; m[33] = 1; m[176] = 1;
            m[1024] = 200; m[1040] = 100;
            return m;
        }

        // A patch with one fixture at 0-based address addr and one channel of type 1.
        static byte[] OneRedFixture(int addr)
        {
            var c = new byte[12288];
            c[3] = 1; c[64 + 16] = (byte)addr; c[64 + 17] = (byte)(addr >> 8); c[64 + 18] = 1; c[64 + 20] = 1;
            return c;
        }

        static 视觉编辑主界面 NewWindow()
        {
            var w = new 视觉编辑主界面();
            if (w.fsize == 0) w.fsize = 2048;
            if (w.DMX512 == null) w.DMX512 = new byte[w.fsize];
            // Mono's ListView reports its selection only once its handle exists, as it does in the shown window.
            foreach (string list in new[] { "ListStep", "已选灯具列表", "非音频列表" }) { var h = Ui.Get<ListView>(w, list).Handle; }
            return w;
        }

        // J18: selecting a step and stopping the preview puts that step on the channel strip and out to DMX.
        [Fact]
        public void StopShowsTheSelectedStepOnTheStripAndOutput()
        {
            using (var w = NewWindow())
            {
                Ui.Set(w, "选中素材列表", 2);
                var m = RedEffect();
                m[48] = 10;                                   // the fixture sits at channel 11
                w.素材文件 = m;
                Ui.Set(w, "临时步数", m.Skip(1024).ToArray());
                w.配置 = OneRedFixture(10);
                var steps = Ui.Get<ListView>(w, "ListStep");
                steps.Items.Add("1"); steps.Items.Add("2");
                var fixtures = Ui.Get<ListView>(w, "已选灯具列表");
                fixtures.Items.Add("A11-RGB").Selected = true;
                steps.Items[1].Selected = true;

                Ui.Call(w, "toolStripButton12_Click", null, EventArgs.Empty);

                Assert.Equal(100, w.lTrackBar1.DMX[0]);
                Assert.Equal(100, w.DMX512[10]);
            }
        }

        // J07: adding an effect and switching back keeps the first effect's clips: they are written into its pages
        // (records, and the effect layer rendered one frame per step), the new effect's pages move behind it,
        // and selecting it again puts the clips back on both timelines.
        [Fact]
        public void EffectClipsSurviveAddingAndSwitchingEffects()
        {
            string dir = Ui.TempDir();
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "素材"));
                File.WriteAllBytes(Path.Combine(dir, "素材", "红.SOE"), RedEffect());
                using (var w = NewWindow())
                {
                    w.文件路径 = Path.Combine(dir, "visdata5.ivd");
                    Ui.Get<Label>(w, "label27").Text = w.文件路径;
                    w.配置 = OneRedFixture(0);
                    Ui.Set(w, "放大倍率", 1);
                    Ui.Get<CheckBox>(w, "效果预览").Width = 75;
                    Ui.Get<CheckBox>(w, "动作预览").Width = 75;
                    Ui.Get<Panel>(w, "效果刻度").Height = 30;
                    Ui.Get<Panel>(w, "动作刻度").Height = 30;
                    var ivd = new byte[14 * 4096];              // a new project: one effect on pages 7..13
                    ivd[24576] = 1; ivd[24578] = 7; ivd[24580] = 14;
                    w.总工程 = ivd;
                    w.效果文件 = new byte[7 * 4096];
                    var list = Ui.Get<ListView>(w, "非音频列表");
                    list.Items.Add("1").SubItems.Add("效果1");
                    var effects = Ui.Get<Panel>(w, "效果层背景");
                    var actions = (Control)Ui.Get<object>(w, "动作层背景");
                    effects.Controls.Add(new Label { Text = "红", BackColor = w.效果颜色, Left = 75 + 8, Width = 12, Top = 32 });
                    actions.Controls.Add(new Label { Text = "红", BackColor = w.效果颜色, Left = 75 + 20, Width = 40, Top = 2 });

                    Action select = () => { if ((int)Ui.Get<object>(w, "效果选中") != list.SelectedItems[0].Index) Ui.Call(w, "非音频列表_SelectedIndexChanged", list, EventArgs.Empty); };
                    Ui.Call(w, "button14_Click_1", null, EventArgs.Empty);
                    select();

                    byte[] p = w.总工程;
                    Assert.Equal(2, Ui.LE16(p, 24576));
                    Assert.Equal(new[] { 7, 12, 19 }, new[] { Ui.LE16(p, 24578), Ui.LE16(p, 24580), Ui.LE16(p, 24582) });
                    Assert.Equal(19 * 4096, p.Length);
                    int e0 = 7 * 4096;
                    Assert.Equal(2, Ui.LE16(p, e0 + 34));
                    Assert.Equal(5, Ui.LE16(p, e0 + 32));              // steps 0..4: the clip ends at step 2+3
                    int rec = Enumerable.Range(0, 2).Select(i => e0 + 4096 + 32 * i).Single(r => p[r] == 32);
                    Assert.Equal(8, Ui.LE16(p, rec + 1));
                    Assert.Equal(3, p[rec + 3]);
                    Assert.Equal("红", Encoding.Default.GetString(p, rec + 4, 26).TrimEnd('\0'));
                    int frames = e0 + Ui.LE16(p, e0 + 36) * 4096;
                    Assert.Equal(new byte[] { 0, 0, 200, 100, 200 }, Enumerable.Range(0, 5).Select(f => p[frames + f * 2048]).ToArray());
                    Assert.Empty(effects.Controls.OfType<Label>());

                    list.Items[0].Selected = true;
                    select();

                    var back = effects.Controls.OfType<Label>().Single();
                    Assert.Equal(new object[] { "红", 83, 12, 32 }, new object[] { back.Text, back.Left, back.Width, back.Top });
                    var act = actions.Controls.OfType<Label>().Single();
                    Assert.Equal(new object[] { "红", 95, 40, 2 }, new object[] { act.Text, act.Left, act.Width, act.Top });
                    Assert.Equal(new[] { 7, 12, 13 }, new[] { Ui.LE16(w.总工程, 24578), Ui.LE16(w.总工程, 24580), Ui.LE16(w.总工程, 24582) });
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        // J08: composing from a template copies the template's group materials into the project, readdressed to
        // the preset's group, and appends the template's effects to the project.
        [Fact]
        public void TemplateMaterialsAreReaddressedAndItsEffectsAppended()
        {
            string root = Ui.TempDir(), proj = Ui.TempDir();
            try
            {
                string tpl = Path.Combine(root, "宏素材", "muban", "T", "素材");
                Directory.CreateDirectory(tpl);
                Directory.CreateDirectory(Path.Combine(proj, "素材"));
                File.WriteAllBytes(Path.Combine(tpl, "G1_红.SOE"), RedEffect());
                using (var w = NewWindow())
                {
                    w.文件路径 = Path.Combine(proj, "visdata5.ivd");
                    w.配置 = new byte[12288];
                    var preset = new 预设(w);
                    preset.文件夹.Text = "T";
                    preset.LightGroup = new ListView();
                    preset.LightGroup.Items.Add("G1");
                    for (int i = 1; i < 40; i++) preset.LightGroup.Items.Add("emptyspot");
                    preset.自动地址分组 = new int[40, 65];
                    preset.自动地址分组[0, 0] = 2; preset.自动地址分组[0, 1] = 100; preset.自动地址分组[0, 2] = 516;

                    Ui.Call(w, "准备模板素材", root + "\\宏素材\\muban\\", preset);

                    byte[] m = File.ReadAllBytes(Path.Combine(proj, "素材", "G1_红.SOE"));
                    Assert.Equal(2, m[33]);
                    Assert.Equal(new[] { 100, 516 }, new[] { Ui.LE16(m, 48), Ui.LE16(m, 50) });
                    Assert.Equal(RedEffect().Skip(1024), m.Skip(1024));

                    var template = new byte[9 * 4096];           // one effect on pages 7..8
                    template[24576] = 1; template[24578] = 7; template[24580] = 9;
                    template[7 * 4096 + 6] = (byte)'T'; template[8 * 4096 + 5] = 42;
                    var ivd = new byte[8 * 4096];                // the project keeps one effect on page 7
                    ivd[24576] = 1; ivd[24578] = 7; ivd[24580] = 8;
                    w.总工程 = ivd;
                    object[] args = { template, new byte[0], 0, 0, 0, 0 };
                    Ui.Call(w, "导入模板效果", args);

                    Assert.Equal(1, (int)args[4]);
                    Assert.Equal(10, Ui.LE16(w.总工程, 24582));
                    Assert.Equal(10 * 4096, w.总工程.Length);
                    Assert.Equal(template.Skip(7 * 4096), w.总工程.Skip(8 * 4096));
                }
            }
            finally { Directory.Delete(root, true); Directory.Delete(proj, true); }
        }

        // J40: opening a project shows the selected scene's two dimmer levels on their sliders.
        [Fact]
        public void ProjectLoadShowsTheSelectedScenesDimmers()
        {
            using (var w = NewWindow())
            {
                var p = new byte[28672];
                p[256 + 24 * 3 + 10] = 200; p[256 + 24 * 3 + 11] = 50;
                w.总工程 = p;
                w.场景参数[3, 0] = 1;
                w.调光1.Maximum = 255; w.调光2.Maximum = 255;   // the 0..255 dimmer range

                Ui.Call(w, "读取继电器数据");

                Assert.Equal(200, w.调光1.Value);
                Assert.Equal("200", w.调光1值.Text);
                Assert.Equal(50, w.调光2.Value);
            }
        }

        // J44: without the maker's key nothing this program makes or a user enters is accepted.
        [Fact]
        public void NoRegistrationCodeIsAcceptedWithoutTheKey()
        {
            using (var w = NewWindow())
            {
                const string machine = "0123456789ABCDEF";
                string made = w.GenerateRegistrationCode(machine, w.SecretKey);
                Assert.False(w.ValidateRegistrationCode(machine, made, w.SecretKey));
                Assert.False(w.ValidateRegistrationCode(machine, null, w.SecretKey));
                Assert.False(w.ValidateRegistrationCode(machine, "", w.SecretKey));
            }
        }
    }
}
