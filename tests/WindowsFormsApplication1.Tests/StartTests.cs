using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class StartTests
    {
        // J01: the main window starts with its buffers set and the macro list filled from root\宏素材\*.SOB.
        [Fact]
        public void StartFillsTheMacroListFromTheRootFolder()
        {
            string dir = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "宏素材");
            Directory.CreateDirectory(dir);
            byte[] macro = new byte[1024 + 16 * 8];
            macro[32] = 8;
            File.WriteAllBytes(Path.Combine(dir, "J01闪烁.SOB"), macro);
            File.WriteAllBytes(Path.Combine(dir, "J01空.SOB"), new byte[0]);
            try
            {
                using (var window = new 视觉编辑主界面())
                {
                    var list = Ui.Get<ListView>(window, "宏素材");
                    var item = list.FindItemWithText("J01闪烁", true, 0);
                    Assert.NotNull(item);
                    Assert.Equal("8", item.SubItems[2].Text);
                    Assert.Contains("J01闪烁", Ui.Get<ComboBox>(window, "comboBox2").Items.Cast<object>().Select(o => o.ToString()));
                    Assert.False(File.Exists(Path.Combine(dir, "J01空.SOB")));
                    Assert.Equal(2048, Ui.Get<byte[]>(window, "DMX512").Length);
                    Assert.False(Ui.Get<Button>(window, "button44").Enabled);
                }
            }
            finally
            {
                File.Delete(Path.Combine(dir, "J01闪烁.SOB"));
            }
        }

        // Before any material sets its column count, the editor's channel strip is painted again on coming back from
        // another tab: its width stays within what an X11 window can be, so the paint doesn't throw.
        [Fact]
        public void ComingBackToTheEditorTabPaintsTheChannelStrip()
        {
            using (var window = Ui.Window())
            {
                window.WindowState = FormWindowState.Maximized;
                var tabs = Ui.Get<TabControl>(window, "tabControl1");
                foreach (int tab in new[] { 5, 0 })
                {
                    tabs.SelectedIndex = tab;
                    for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(25); }
                }
                Assert.True(Ui.Get<Control>(window, "lTrackBar1").Visible);
            }
        }
    }
}
