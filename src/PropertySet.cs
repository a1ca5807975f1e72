using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// A property set as stored in a .pset file: its name, whether it is custom, and its fields
    /// (field name to IFC type name, e.g. "IfcLabel"). Values, PreEditName and Changes live only
    /// while the set is edited.
    /// </summary>
    public class PropertySet
    {
        public string Name { get; set; } = "";
        public bool IsCustom { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        [JsonIgnore]
        public string PreEditName { get; set; } = "";
        [JsonIgnore]
        public Dictionary<string, PropertyValue> Values { get; set; } = new Dictionary<string, PropertyValue>();
        [JsonIgnore]
        public List<FieldChange> Changes { get; set; } = new List<FieldChange>();
    }
}
