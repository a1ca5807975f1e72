// Stand-in for the maker's IDS library (QuataniaIng.IDSDomain.Entities): a specification of an
// Information Delivery Specification and its property requirements.
using System.Collections.Generic;

namespace QuataniaIng.IDSDomain.Entities
{
    public class Specification
    {
        /// <summary>The IFC entity of the applicability, e.g. "IFCWALL"; empty applies to every class.</summary>
        public string Entity { get; set; } = "";
        public List<Property> Properties { get; set; } = new List<Property>();
    }

    public class Property
    {
        public string PropertySet { get; set; }
        public string BaseName { get; set; }
        /// <summary>The IDS dataType, e.g. "IFCLABEL".</summary>
        public string DataType { get; set; }

        /// <summary>The base name used as the field name.</summary>
        public string QBaseName()
        {
            return BaseName.Trim();
        }
    }
}
