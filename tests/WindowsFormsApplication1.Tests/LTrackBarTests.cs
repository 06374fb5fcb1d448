using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class LTrackBarTests
    {
        // Raises the control's own mouse handlers as a user's clicks, drags and wheel would.
        class Strip : LTrackBar
        {
            public void Press(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Drag(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
            public void Release(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Wheel(int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta)); }
            public void Paint(Graphics g) { OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, 200, Height))); }
        }

        // J46: the channel strip paints its columns with the program's images, and its +1 arrow, fader track,
        // wheel and Down key change a column's DMX value.
        [Fact]
        public void StripEditsAChannelByMouseWheelAndKeys()
        {
            using (var form = new Form { Width = 400, Height = 500 })
            {
                var strip = new Strip { Height = 440, frwidth = 200 };
                form.Controls.Add(strip);
                form.Show();
                strip.通道图[2] = 3;
                using (var bmp = new Bitmap(200, 440))
                using (var g = Graphics.FromImage(bmp))
                    strip.Paint(g);

                strip.Press(100, 110);              // column 2, the +1 arrow band
                strip.Release(100, 110);
                Assert.Equal(1, strip.DMX[2]);
                Assert.Equal(2, strip.derx);

                strip.Press(100, 130);              // top of the fader track: one click moves at most 10
                Assert.Equal(11, strip.DMX[2]);
                strip.Drag(100, 273);               // dragging follows the mouse: half way is 127
                strip.Release(100, 273);
                Assert.Equal(127, strip.DMX[2]);

                strip.Wheel(120);
                Assert.Equal(128, strip.DMX[2]);
                typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(strip.地址, new object[] { new KeyEventArgs(Keys.Down) });
                Assert.Equal(127, strip.DMX[2]);
                Assert.Equal("127", strip.地址.Text);
            }
        }
    }
}
