// Stand-in for WMI (System.Management), which Mono does not implement. Answers the three queries GenerateMachineCode
// makes, from this Linux machine's /proc and /sys: win32_processor's ProcessorId (the first processor's
// identification lines of /proc/cpuinfo), win32_logicaldisk C:'s VolumeSerialNumber (the device number of the
// file system mounted at /), and win32_networkadapterconfiguration's MacAddress and IPEnabled (each network
// interface but lo, IPEnabled when it is up).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string name;

        public ManagementClass(string name) { this.name = name.ToLowerInvariant(); }

        public ManagementObjectCollection GetInstances()
        {
            var all = new List<ManagementObject>();
            if (name == "win32_processor")
            {
                // The lines that name the processor model, the same on every core (x86 and ARM names).
                string[] keys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };
                var id = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != "").Select(l => l.Split(':'))
                    .Where(p => p.Length == 2 && keys.Contains(p[0].Trim())).Select(p => p[1].Trim());
                all.Add(new ManagementObject("ProcessorId", string.Join("-", id)));
            }
            else if (name == "win32_networkadapterconfiguration")
            {
                foreach (string nic in Directory.GetDirectories("/sys/class/net").OrderBy(d => d).Where(d => Path.GetFileName(d) != "lo"))
                {
                    all.Add(new ManagementObject("MacAddress", File.ReadAllText(nic + "/address").Trim().ToUpperInvariant(),
                        "IPEnabled", File.ReadAllText(nic + "/operstate").Trim() == "up"));
                }
            }
            return new ManagementObjectCollection(all);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> all;

        internal ManagementObjectCollection(List<ManagementObject> all) { this.all = all; }

        public IEnumerator GetEnumerator() { return all.GetEnumerator(); }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly string path;

        internal ManagementObject(params object[] pairs)
        {
            for (int i = 0; i < pairs.Length; i += 2) values[(string)pairs[i]] = pairs[i + 1];
        }

        public ManagementObject(string path) { this.path = path.ToLowerInvariant(); }

        public void Get()
        {
            // Drive C: is the file system at /: its device number "major:minor" from /proc/self/mountinfo, as 8 hex digits.
            if (path == "win32_logicaldisk.deviceid=\"c:\"")
            {
                string[] root = File.ReadLines("/proc/self/mountinfo").Select(l => l.Split(' ')).First(f => f[4] == "/");
                string[] device = root[2].Split(':');
                values["VolumeSerialNumber"] = (int.Parse(device[0]) << 20 | int.Parse(device[1])).ToString("X8");
            }
        }

        public object this[string name] { get { return values[name]; } }

        public PropertyDataCollection Properties { get { return new PropertyDataCollection(values); } }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values) { this.values = values; }

        public PropertyData this[string name] { get { return new PropertyData { Value = values[name] }; } }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }
}
