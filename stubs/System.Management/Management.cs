// Stand-in for the Windows WMI service and the System.Management classes that reach it (see
// README). Its answers come from the repository file named by the WMI_REPOSITORY environment
// variable, a plain text file with one block an instance:
//
//   [root\cimv2:Win32_DiskDrive]
//   DeviceID=\\.\PHYSICALDRIVE0
//   Index=0
//   SMBiosData=bytes:00 1B 00 01
//
// A block's header names the namespace and class; each line below it is a property. A value
// that starts with "bytes:" is a byte array written in hex; a property that isn't listed is null.
// Queries "select * from Class [where (Prop LIKE "pattern")]" and object paths such as
// Win32_DiskDrive.DeviceId='\\.\PHYSICALDRIVE0' or
// \\HOST\root\cimv2:Win32_DiskPartition.DeviceID="Disk #0, Partition #1" are answered from it;
// an unknown class or path throws ManagementException, as WMI does.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default,
        Anonymous,
        Identify,
        Impersonate,
        Delegate
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        internal string Namespace { get; }
        internal string Server { get; } = ".";

        /// <summary>A path that starts with \\ names a server first: \\.\root\wmi is this machine's root\wmi.</summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            // The options are never read here, whereas System.Management applies their
            // impersonation and privilege settings to the connection.
            if (path.StartsWith(@"\\"))
            {
                int end = (path + @"\").IndexOf('\\', 2);
                Server = path.Substring(2, end - 2);
                path = path.Substring(Math.Min(end + 1, path.Length));
            }
            int root = path.IndexOf(@"root\", StringComparison.OrdinalIgnoreCase);
            Namespace = root >= 0 ? path.Substring(root) : path.Trim('\\');
        }

        public void Connect()
        {
            if (Server != "." && !string.Equals(Server, Environment.MachineName, StringComparison.OrdinalIgnoreCase) && !string.Equals(Server, "localhost", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("The RPC server is unavailable.");
            if (!Repository.Instances().Any(i => string.Equals(i.Namespace, Namespace, StringComparison.OrdinalIgnoreCase)))
                throw new ManagementException("Invalid namespace");
        }
    }

    public class ObjectQuery
    {
        public string QueryString { get; }

        public ObjectQuery(string query) { QueryString = query; }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery(string query) : base(query) { }
    }

    public class ManagementPath
    {
        public string Path { get; }

        public ManagementPath(string path) { Path = path; }

        public override string ToString() => Path;
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementObject _owner;

        internal PropertyDataCollection(ManagementObject owner) { _owner = owner; }

        public PropertyData this[string propertyName] => new PropertyData { Value = _owner[propertyName] };
    }

    /// <summary>Holds no connection of its own, so Dispose has nothing to release.</summary>
    public class ManagementObject : IDisposable
    {
        private readonly string _path;
        private Repository.Instance _instance;

        public ManagementObject(string path) { _path = path; }

        public ManagementObject(ManagementPath path) : this(path.Path) { }

        internal ManagementObject(Repository.Instance instance)
        {
            _instance = instance;
            _path = instance.Path;
        }

        /// <summary>Binds to the instance on first use, as WMI does.</summary>
        private Repository.Instance Instance => _instance ?? (_instance = Repository.Find(_path));

        /// <summary>
        /// A name the instance doesn't list gives null here, whereas System.Management throws
        /// ManagementException for a property the class doesn't define.
        /// </summary>
        public object this[string propertyName] => Instance.Get(propertyName);

        public object GetPropertyValue(string propertyName) => this[propertyName];

        public PropertyDataCollection Properties => new PropertyDataCollection(this);

        public override string ToString() => Instance.Path;

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects) { _objects = objects.ToList(); }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// Only "select *" with at most one LIKE condition is understood; any other WQL that WMI
        /// accepts fails here with "Invalid query".
        /// </summary>
        private static readonly Regex Wql = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)\s*(?:where\s+\(?\s*(\w+)\s+like\s+[""']([^""']*)[""']\s*\)?\s*)?$", RegexOptions.IgnoreCase);
        private readonly string _namespace;
        private readonly string _query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString)) { }

        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope(@"root\cimv2", null), query) { }

        /// <summary>
        /// Only the namespace is kept: searches always read the local repository file and never
        /// check the scope's server, whereas the library runs the query on the server the scope
        /// names.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _namespace = scope.Namespace;
            _query = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(_query);
            if (!m.Success)
                throw new ManagementException("Invalid query");

            var instances = Repository.Instances().Where(i => i.Is(_namespace, m.Groups[1].Value)).ToList();
            // A class with no instance in the file counts as unknown and throws, whereas WMI
            // returns an empty collection for a defined class that has no instances.
            if (instances.Count == 0)
                throw new ManagementException("Invalid class");

            if (m.Groups[2].Success)
            {
                // WQL's LIKE: % is any run of characters, _ any one character, case ignored.
                var like = new Regex("^" + Regex.Escape(m.Groups[3].Value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                instances = instances.Where(i => i.Get(m.Groups[2].Value) is string value && like.IsMatch(value)).ToList();
            }
            return new ManagementObjectCollection(instances.Select(i => new ManagementObject(i)));
        }

        public void Dispose() { }
    }

    /// <summary>The instances of the repository file, read anew for every query.</summary>
    internal static class Repository
    {
        internal class Instance
        {
            public string Namespace, Class;
            public Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public bool Is(string ns, string cls) =>
                string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase) && string.Equals(Class, cls, StringComparison.OrdinalIgnoreCase);

            public object Get(string name) => Properties.TryGetValue(name, out object value) ? value : null;

            /// <summary>The object path WMI gives the instance, built from its key properties.</summary>
            public string Path
            {
                get
                {
                    string[] keys = Properties.ContainsKey("DeviceID") ? new[] { "DeviceID" }
                                  : Properties.ContainsKey("InstanceName") ? new[] { "InstanceName" }
                                  : new[] { "Antecedent", "Dependent" }.Where(Properties.ContainsKey).ToArray();
                    string key = keys.Length == 0 ? "=@" : "." + string.Join(",", keys.Select(k => k + "=\"" + Convert.ToString(Properties[k]).Replace(@"\", @"\\").Replace("\"", "\\\"") + "\""));
                    return $@"\\{Environment.MachineName}\{Namespace}:{Class}{key}";
                }
            }
        }

        private static readonly Regex ObjectPath = new Regex(@"^(?:\\\\[^\\]+\\)?(?:(?<ns>[\w\\]+):)?(?<class>\w+)\.(?<keys>.+)$");
        private static readonly Regex KeyValue = new Regex(@"(?<name>\w+)\s*=\s*(?:""(?<dq>(?:[^""\\]|\\.)*)""|'(?<sq>[^']*)'|(?<bare>[^,]+))");

        public static IEnumerable<Instance> Instances()
        {
            string file = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                throw new ManagementException("The WMI repository named by WMI_REPOSITORY can't be read.");

            var instances = new List<Instance>();
            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    string header = text.Substring(1, text.Length - 2);
                    int colon = header.LastIndexOf(':');
                    instances.Add(new Instance { Namespace = header.Substring(0, colon), Class = header.Substring(colon + 1) });
                }
                else if (instances.Count > 0 && text.IndexOf('=') > 0)
                {
                    string name = text.Substring(0, text.IndexOf('=')).Trim(), value = text.Substring(text.IndexOf('=') + 1);
                    // Every value that isn't "bytes:" stays a string, so "Index=0" comes back as
                    // "0"; WMI returns typed values, such as UInt32 for Index.
                    instances[instances.Count - 1].Properties[name] = value.StartsWith("bytes:")
                        ? value.Substring(6).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray()
                        : (object)value;
                }
            }
            return instances;
        }

        public static Instance Find(string path)
        {
            Match m = ObjectPath.Match(path ?? "");
            if (!m.Success)
                throw new ManagementException("Invalid object path");

            var wanted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match kv in KeyValue.Matches(m.Groups["keys"].Value))
                wanted[kv.Groups["name"].Value] = kv.Groups["dq"].Success ? Regex.Replace(kv.Groups["dq"].Value, @"\\(.)", "$1")
                                                : kv.Groups["sq"].Success ? kv.Groups["sq"].Value : kv.Groups["bare"].Value.Trim();

            string ns = m.Groups["ns"].Success ? m.Groups["ns"].Value : @"root\cimv2";
            var ofClass = Instances().Where(i => i.Is(ns, m.Groups["class"].Value)).ToList();
            if (ofClass.Count == 0)
                throw new ManagementException("Invalid class");

            return ofClass.FirstOrDefault(i => wanted.All(w => string.Equals(Convert.ToString(i.Get(w.Key)), w.Value, StringComparison.OrdinalIgnoreCase)))
                   ?? throw new ManagementException("Not found");
        }
    }
}
