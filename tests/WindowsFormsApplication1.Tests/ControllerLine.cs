using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// The lighting controller on the serial port, for the jobs that talk to it (J32 sound control, J36-J42): a socat pty
    /// pair with the stand-in stubs/lighting_controller.py on one end. The program opens PortName (typed into comboBox1);
    /// the stand-in keeps what it received in StateDir (dmx.bin, flash.bin, settings-ee.bin, settings-fe.bin, relays.bin,
    /// rdm.txt, device.log) and plays console recordings from StateDir/console.bin. deviceArgs go to the stand-in
    /// (--version, --beat, --fixture). Mono's SerialPort opens a pty only when the test process runs with
    /// LD_PRELOAD=stubs/ptyserial.so, as .ci/run runs it.
    /// </summary>
    public sealed class ControllerLine : IDisposable
    {
        public readonly string PortName, StateDir;
        readonly string dir;
        readonly Process socat, device;

        public ControllerLine(params string[] deviceArgs)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "lighting_controller.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string lib = Path.Combine(root, "stubs", "ptyserial.so");
            if (!File.Exists(lib))
                Start("gcc", "-shared -fPIC -o \"" + lib + "\" \"" + Path.ChangeExtension(lib, ".c") + "\"", false).WaitForExit();
            if (!(Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("ptyserial.so"))
                throw new InvalidOperationException("Run the tests with LD_PRELOAD=" + lib + " (see .ci/run)");
            dir = Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            PortName = Path.Combine(dir, "ttyDMX0");
            StateDir = Path.Combine(dir, "state");
            socat = Start("socat", "pty,raw,echo=0,link=" + PortName + " pty,raw,echo=0,link=" + dir + "/device", false);
            device = Start("python3", string.Join(" ", new[] { root + "/stubs/lighting_controller.py", dir + "/device", StateDir }
                .Concat(deviceArgs).Select(a => "\"" + a + "\"")), true);
            device.StandardOutput.ReadLine(); // "ready": the stand-in has the line open
        }

        static Process Start(string file, string args, bool readOutput)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = readOutput };
            return Process.Start(info);
        }

        public void Dispose()
        {
            foreach (var p in new[] { device, socat })
            {
                p.Kill();
                p.WaitForExit();
            }
            Directory.Delete(dir, true);
        }
    }
}
