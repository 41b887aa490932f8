// Stand-in for Windows' WMI (System.Management): one object of a query's answer, holding the
// one property that the query asked for.

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly string _name;
        private readonly string _value;

        internal ManagementBaseObject(string name, string value)
        {
            _name = name;
            _value = value;
        }

        public object? this[string propertyName] =>
            string.Equals(propertyName, _name, StringComparison.OrdinalIgnoreCase) ? _value : null;
    }
}
