// Stand-in for the CAD's open drawing: one drawing, read from and written back to a JSON file
// by the example host, holding the IFC version and the entities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Quatania.CADInterfaceMgd
{
    public class CadDrawing
    {
        public static CadDrawing Current { get; set; } = new CadDrawing();

        public string IfcVersion { get; set; } = "IFC4";
        public List<IEntityIDMgd> Entities { get; set; } = new List<IEntityIDMgd>();
        [JsonIgnore]
        public Dictionary<string, ILayerIDMgd> Layers { get; } = new Dictionary<string, ILayerIDMgd>();

        public static CadDrawing Open(string path)
        {
            Current = JsonConvert.DeserializeObject<CadDrawing>(File.ReadAllText(path));
            Current.Entities.ForEach(e => e.Normalize());
            return Current;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public IEntityIDMgd Find(string handle)
        {
            return Entities.FirstOrDefault(e => string.Equals(e.Handle, handle, StringComparison.OrdinalIgnoreCase));
        }

        internal IEntityIDMgd Add(string type)
        {
            int next = Entities.Select(e => Convert.ToInt32(e.Handle, 16)).DefaultIfEmpty(0).Max() + 1;
            var ent = new IEntityIDMgd { Handle = next.ToString("X"), Type = type };
            Entities.Add(ent);
            return ent;
        }
    }
}
