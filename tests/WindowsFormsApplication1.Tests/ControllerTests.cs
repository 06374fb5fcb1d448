using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class ControllerTests
    {
        // J36: Comm opens the port as 打开串口 (button1) sets it up, sends the handshake frame of 发送联机, and the
        // controller's reply reaches DataReceived, from whose bytes 2-21 the program reads the firmware version.
        [Fact]
        public void J36_HandshakeOverTheOpenedPortReadsTheFirmwareVersion()
        {
            using (var line = new ControllerLine("--version", "V3.2 test"))
            {
                var port = new Comm();
                port.serialPort.PortName = line.PortName;
                port.serialPort.BaudRate = 256000;
                port.serialPort.DataBits = 8;
                port.serialPort.Parity = Parity.None;
                port.serialPort.StopBits = StopBits.One;
                port.Open();
                var received = new byte[515];
                port.DataReceived += _ =>
                {
                    var bytes = new byte[port.serialPort.BytesToRead];
                    port.serialPort.Read(bytes, 0, bytes.Length);
                    Array.Copy(bytes, received, Math.Min(bytes.Length, 515));
                };
                var frame = new byte[2051];
                new byte[] { 0xf5, 0xab, 0x5a, 0x57, 0x58, 0x4b, 0x4a, 0x43, 0x4f }.CopyTo(frame, 0);
                port.WritePort(frame, 0, frame.Length);
                // The first Application.DoEvents on Comm's reader thread starts WinForms here (the program has it
                // running already), so the reply may take a second or more.
                for (int i = 0; i < 100 && received[0] == 0; i++)
                    Thread.Sleep(100);
                port.Close();
                Assert.Equal("V3.2 test", Encoding.Default.GetString(received, 2, 20).TrimEnd());
            }
        }
    }
}
