// Stand-in for Windows' WMI (System.Management), which this machine lacks: answers
// "SELECT <prop> FROM <class>" from the text file named by the environment variable HS125_WMI,
// one value a line as "<class>.<prop>=<value>" (e.g. "Win32_BIOS.SerialNumber=ABC123").

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query ?? "";
        }

        // With HS125_WMI unset, the file missing or no such line, no object comes back, as WMI
        // gives for a value it lacks.
        public List<ManagementBaseObject> Get()
        {
            var found = new List<ManagementBaseObject>();
            var words = _query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 4) return found;

            string prop = words[1], key = words[3] + "." + prop + "=";
            string? path = Environment.GetEnvironmentVariable("HS125_WMI");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return found;

            foreach (var line in File.ReadAllLines(path))
            {
                if (line.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                    found.Add(new ManagementBaseObject(prop, line.Substring(key.Length)));
            }
            return found;
        }

        public void Dispose()
        {
        }
    }
}
