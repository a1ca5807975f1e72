// Stand-in for the CAD's managed interface (Quatania.CADInterfaceMgd). The entity utils read the
// user's picks from the command line (standard input); everything acts on CadDrawing.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using Quatania.GenericDatoMgd;

namespace Quatania.CADInterfaceMgd
{
    public class Point3DMgd
    {
        public double X, Y, Z;
        public Point3DMgd() { }
        public Point3DMgd(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    /// <summary>
    /// An entity of the drawing. XData is an ordered list of [group code, value], where each
    /// application's entries start with its 1001 entry.
    /// </summary>
    public class IEntityIDMgd
    {
        public string Handle { get; set; }
        public string Type { get; set; } = "3DSOLID";
        public string Layer { get; set; } = "0";
        public double Area { get; set; }
        public double Volume { get; set; }
        public List<object[]> XData { get; set; } = new List<object[]>();

        internal int FindApp(string app)
        {
            return XData.FindIndex(x => (int)x[0] == 1001 && (string)x[1] == app);
        }

        private int AppEnd(int start)
        {
            int end = start + 1;
            while (end < XData.Count && (int)XData[end][0] != 1001)
                end++;
            return end;
        }

        public int GetXData(string app, CADDatoArrayMgd data)
        {
            int start = FindApp(app);
            if (start < 0)
                return 0;
            int end = AppEnd(start);
            for (int i = start; i < end; i++)
                data.AddObject((int)XData[i][0], XData[i][1]);
            return 1;
        }

        /// <summary>
        /// Replaces the entries of the application named by the first entry. The name alone
        /// removes them.
        /// </summary>
        public int SetXData(CADDatoArrayMgd data)
        {
            int start = FindApp(data[0].GetStringa());
            if (start >= 0)
                XData.RemoveRange(start, AppEnd(start) - start);
            else
                start = XData.Count;
            if (data.GetCount() > 1)
                XData.InsertRange(start, data.Select(d => new object[] { d.Tipo, d.Value }));
            return 1;
        }

        internal void Normalize()
        {
            foreach (var x in XData)
            {
                x[0] = Convert.ToInt32(x[0]);
                if ((int)x[0] == 1040 || x[1] is double)
                    x[1] = Convert.ToDouble(x[1]);
                else if (x[1] is long)
                    x[1] = Convert.ToInt32(x[1]);
            }
        }
    }

    public class ILayerIDMgd
    {
        public string Name { get; internal set; }
        public CADDatoArrayMgd Dato { get; private set; } = new CADDatoArrayMgd();

        public int SetDato(CADDatoArrayMgd dato)
        {
            Dato = dato;
            return 1;
        }
    }

    public class IEntityUtilsMgd
    {
        /// <summary>Prints the prompt and reads handles separated by spaces; null on cancel.</summary>
        private static string[] ReadPick(string prompt)
        {
            Console.Write(prompt + " ");
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return null;
            return line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int SelEntity(string prompt, out IEntityIDMgd id, out Point3DMgd point)
        {
            point = new Point3DMgd();
            id = null;
            string[] handles = ReadPick(prompt);
            if (handles == null)
                return 0;
            id = CadDrawing.Current.Find(handles[0]);
            return id == null ? 0 : 1;
        }

        /// <summary>
        /// Mode "_X" takes every entity of the drawing, mode null the user's pick. Only entities
        /// that pass the filter (1001 application, 5020 type, 8 layer) are added to ss.
        /// </summary>
        public int SSGetEntity(CADDatoArrayMgd ss, string mode, Point3DMgd p1, Point3DMgd p2, CADDatoArrayMgd filter, int max)
        {
            IEnumerable<IEntityIDMgd> ents = CadDrawing.Current.Entities;
            if (mode != "_X")
            {
                string[] handles = ReadPick("");
                if (handles == null)
                    return -1;
                ents = handles.Select(h => CadDrawing.Current.Find(h)).Where(e => e != null).Distinct();
            }
            foreach (var ent in ents.Where(e => Passes(e, filter)).Take(max).ToList())
                ss.AddObject(-1, ent);
            return ss.GetCount() > 0 ? 1 : 0;
        }

        private static bool Passes(IEntityIDMgd ent, CADDatoArrayMgd filter)
        {
            foreach (var f in filter ?? new CADDatoArrayMgd())
            {
                if (f.Tipo == 1001 && ent.FindApp(f.GetStringa()) < 0)
                    return false;
                if (f.Tipo == 5020 && ent.Type != f.GetStringa())
                    return false;
                if (f.Tipo == 8 && ent.Layer != f.GetStringa())
                    return false;
            }
            return true;
        }

        public int EraseEntity(IEntityIDMgd id)
        {
            return CadDrawing.Current.Entities.Remove(id) ? 1 : 0;
        }

        /// <summary>Draws an entity of the given kind (10020 is a LINE) on the layer of entry 8.</summary>
        public int DrawEntity(out IEntityIDMgd id, int kind, CADDatoArrayMgd data, CADDatoArrayMgd xdata)
        {
            id = CadDrawing.Current.Add(kind == 10020 ? "LINE" : kind.ToString());
            var layer = data.FirstOrDefault(d => d.Tipo == 8);
            if (layer != null)
                id.Layer = layer.GetStringa();
            if (xdata != null)
                id.SetXData(xdata);
            return 1;
        }
    }

    public class IGeneralUtilsMgd
    {
        public void Prompt(string text)
        {
            Console.Write(text);
        }

        /// <summary>Prints the prompt and reads the answer; the end of input cancels.</summary>
        public int GetString(int allowSpaces, string prompt, out string answer)
        {
            Console.Write(prompt + " ");
            answer = Console.In.ReadLine();
            if (answer == null)
            {
                answer = "";
                return -1;
            }
            answer = answer.Trim();
            return 1;
        }

        /// <summary>The stand-in's drawing has a single user, so locking has nothing to do.</summary>
        public int LockCurDoc(bool lockDoc)
        {
            return 1;
        }
    }

    public class IModelingUtilsMgd
    {
        public int GetQuantities(IEntityIDMgd id, ref double area, ref double volume)
        {
            area = id.Area;
            volume = id.Volume;
            return 1;
        }
    }

    public class ITableUtilsMgd
    {
        public int AddLayer(out ILayerIDMgd layer, string name)
        {
            var layers = CadDrawing.Current.Layers;
            if (!layers.TryGetValue(name, out layer))
                layers.Add(name, layer = new ILayerIDMgd { Name = name });
            return 1;
        }
    }
}
