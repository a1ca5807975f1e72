using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// A quantity set as stored in a .qset file: its name, whether it is custom, and its fields
    /// (field name to quantity type, e.g. "Q_LENGTH" or "Q_CD_VOLUME").
    /// </summary>
    public class QuantitySet
    {
        public string Name { get; set; } = "";
        public bool IsCustom { get; set; }
        public Dictionary<string, string> Quantities { get; set; } = new Dictionary<string, string>();

        [JsonIgnore]
        public string PreEditName { get; set; } = "";
        [JsonIgnore]
        public Dictionary<string, QuantityValue> Values { get; set; } = new Dictionary<string, QuantityValue>();
        [JsonIgnore]
        public List<FieldChange> Changes { get; set; } = new List<FieldChange>();
    }
}
