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

        // J46: a drag that leaves the strip 50 px to the left shows column 0; +1 on the channel just past a linked
        // group leaves the other group alone; box text that is no int (full-width digits pass the key filter)
        // changes nothing, also when the value row of another column commits the open box.
        [Fact]
        public void StripKeepsToItsColumnsGroupsAndNumbers()
        {
            using (var form = new Form { Width = 400, Height = 500 })
            {
                var strip = new Strip { Height = 440, frwidth = 200 };
                form.Controls.Add(strip);
                form.Show();

                strip.Press(100, 130);              // column 2's fader track
                strip.Drag(-50, 200);
                strip.Release(-50, 200);
                Assert.Equal("0", strip.地址.Text);

                strip.灯具组[1, 0] = strip.灯具组[2, 0] = 1;                 // linked groups of 6 at 10 and 30
                strip.灯具组[1, 1] = 10; strip.灯具组[2, 1] = 30;
                strip.灯具组[1, 2] = strip.灯具组[2, 2] = 6;
                strip.通道图[16] = strip.通道图[32] = 5;
                strip.Press(16 * 40 + 20, 110);     // +1 on channel 16
                Assert.Equal(1, strip.DMX[16]);
                Assert.Equal(0, strip.DMX[32]);

                byte before = strip.DMX[2];
                strip.Press(2 * 40 + 20, 30);       // the value row opens the box over column 2
                strip.地址.Text = "１２";
                strip.Press(5 * 40 + 20, 30);
                Assert.Equal(before, strip.DMX[2]);
            }
        }
    }
}
