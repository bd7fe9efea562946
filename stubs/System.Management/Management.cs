// Stand-in for System.Management (WMI), which Mono does not implement. WMI is the management
// service of the remote Windows hosts that CheckWMI queries; here each host is a data folder
// <root>/<host>/<namespace, \ as />/ holding one <Class>.json per WMI class (an array of
// instances, property name to value). The root is named by the environment variable
// PINGMONITOR_WMI_ROOT, else "wmi" beside the program. The WQL query is evaluated for real:
// SELECT * | p1, p2 FROM Class [WHERE c1 [AND c2]...] with =, <>, !=, <, >, <=, >=.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ConnectionOptions
    {
        /// <summary>
        /// Never read in this stub; in System.Management it bounds how long the operation may take.
        /// </summary>
        public TimeSpan Timeout { get; set; }
    }

    public class EnumerationOptions
    {
        /// <summary>
        /// Never read in this stub, so enumerating never times out, unlike System.Management, where
        /// it limits the wait for results.
        /// </summary>
        public TimeSpan Timeout { get; set; }
    }

    public class ManagementScope
    {
        readonly string _path;

        public ManagementScope(string path)
        {
            _path = path;
        }

        public ConnectionOptions Options { get; } = new ConnectionOptions();

        internal string Folder { get; private set; }

        public void Connect()
        {
            // Only a \\host\namespace path passes here; System.Management also accepts a bare
            // namespace such as root\cimv2 for the local machine.
            Match m = Regex.Match(_path, @"^\\\\([^\\]+)\\(.+)$");
            if (!m.Success)
                throw new ManagementException("Invalid namespace");
            string root = Environment.GetEnvironmentVariable("PINGMONITOR_WMI_ROOT");
            if (String.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi");
            string host = Path.Combine(root, m.Groups[1].Value);
            if (!Directory.Exists(host))
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            string folder = Path.Combine(host, m.Groups[2].Value.Replace('\\', '/'));
            if (!Directory.Exists(folder))
                throw new ManagementException("Invalid namespace");
            Folder = folder;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        const string Condition = @"(\w+)\s*(<>|!=|<=|>=|=|<|>)\s*('[^']*'|""[^""]*""|[-+]?\d+(?:\.\d+)?|TRUE|FALSE)";
        /// <summary>
        /// Only comparisons joined by AND are understood; OR, NOT, LIKE or IS NULL, which WQL
        /// allows, end in Invalid query in this stub.
        /// </summary>
        static readonly Regex Select = new Regex(@"^\s*SELECT\s+(\*|\w+(?:\s*,\s*\w+)*)\s+FROM\s+(\w+)(?:\s+WHERE\s+(" + Condition + @"(?:\s+AND\s+" + Condition + @")*))?\s*$", RegexOptions.IgnoreCase);

        readonly ManagementScope _scope;
        readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        public EnumerationOptions Options { get; } = new EnumerationOptions();

        /// <summary>The stand-in holds no COM object, so there is nothing to release.</summary>
        public void Dispose()
        {
        }

        public ManagementObjectCollection Get()
        {
            if (_scope.Folder == null)
                _scope.Connect();
            Match m = Select.Match(_query.QueryString);
            if (!m.Success)
                throw new ManagementException("Invalid query");
            string file = Directory.GetFiles(_scope.Folder, "*.json").FirstOrDefault(f => String.Equals(Path.GetFileNameWithoutExtension(f), m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            if (file == null)
                throw new ManagementException("Invalid class");

            var conditions = Regex.Matches(m.Groups[3].Value, Condition, RegexOptions.IgnoreCase).Cast<Match>().ToList();
            string[] selected = m.Groups[1].Value == "*" ? null : m.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
            var result = new List<ManagementObject>();
            foreach (JObject o in JArray.Parse(File.ReadAllText(file)).OfType<JObject>())
            {
                // Values come from JSON, so integers are long and fractions are double, not the
                // exact CIM types (UInt32, UInt64 and so on) that WMI returns.
                var properties = o.Properties().ToDictionary(p => p.Name, p => (p.Value as JValue)?.Value, StringComparer.OrdinalIgnoreCase);
                if (!conditions.All(c => Matches(properties, c.Groups[1].Value, c.Groups[2].Value, c.Groups[3].Value)))
                    continue;
                if (selected != null)
                    properties = properties.Where(p => selected.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
                result.Add(new ManagementObject(properties));
            }
            return new ManagementObjectCollection(result);
        }

        /// <summary>
        /// Numbers compare as numbers, anything else as text without regard to case, as WQL does.
        /// </summary>
        static bool Matches(Dictionary<string, object> properties, string name, string op, string literal)
        {
            if (!properties.TryGetValue(name, out object value))
                throw new ManagementException("Invalid query");
            if (value == null)
                return false;
            int cmp;
            if (literal.StartsWith("'") || literal.StartsWith("\""))
                cmp = String.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal.Substring(1, literal.Length - 2), StringComparison.OrdinalIgnoreCase);
            else if (value is bool b)
                cmp = b.CompareTo(Boolean.Parse(literal));
            else
                cmp = Convert.ToDecimal(value, CultureInfo.InvariantCulture).CompareTo(Decimal.Parse(literal, CultureInfo.InvariantCulture));
            switch (op)
            {
                case "=": return cmp == 0;
                case "<": return cmp < 0;
                case ">": return cmp > 0;
                case "<=": return cmp <= 0;
                case ">=": return cmp >= 0;
                default: return cmp != 0;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        /// <summary>The stand-in holds no COM object, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        internal ManagementObject(Dictionary<string, object> properties)
        {
            Properties = new PropertyDataCollection(properties);
        }

        public PropertyDataCollection Properties { get; }
    }

    public class PropertyDataCollection
    {
        readonly Dictionary<string, object> _properties;

        internal PropertyDataCollection(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                if (!_properties.TryGetValue(propertyName, out object value))
                    throw new ManagementException("Not found");
                return new PropertyData(value);
            }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
