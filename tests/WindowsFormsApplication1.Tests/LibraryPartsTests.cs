using System.IO;
using System.Reflection;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class LibraryPartsTests
    {
        // J47: both library parts are built beside the program and hold the types it uses.
        [Fact]
        public void LibraryPartsShipBesideTheProgram()
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            var demo = Assembly.LoadFrom(Path.Combine(dir, "DemoControls.dll"));
            var wmp = Assembly.LoadFrom(Path.Combine(dir, "Interop.WMPLib.dll"));
            Assert.NotNull(demo.GetType("DemoControls.LEventArgs"));
            Assert.True(wmp.GetType("WMPLib.IWMPControls3").IsInterface);
        }
    }
}
