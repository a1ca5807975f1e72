// Stand-in for the CAD's data list (Quatania.GenericDatoMgd): an ordered list of
// (group code, value) entries, as used for XData, selection sets and entity data.
using System;
using System.Collections;
using System.Collections.Generic;
using Quatania.CADInterfaceMgd;

namespace Quatania.GenericDatoMgd
{
    public class CADDatoArrayMgd : IEnumerable<CADDatoArrayMgd.CADDato>
    {
        public class CADDato
        {
            public int Tipo { get; private set; }
            internal object Value { get; private set; }

            internal CADDato(int tipo, object value)
            {
                Tipo = tipo;
                Value = value;
            }

            public string GetStringa() { return Value as string; }
            public int GetIntero() { return Value is int || Value is double ? Convert.ToInt32(Value) : 0; }
            public double GetDouble() { return Value is int || Value is double ? Convert.ToDouble(Value) : 0.0; }
            public IEntityIDMgd GetEntityID() { return Value as IEntityIDMgd; }
            public void Set(string value) { Value = value; }
            public void Set(int value) { Value = value; }
        }

        private readonly List<CADDato> items = new List<CADDato>();

        public CADDato this[int index] { get { return items[index]; } }

        public void Add(int tipo, string value) { items.Add(new CADDato(tipo, value)); }
        public void Add(int tipo, int value) { items.Add(new CADDato(tipo, value)); }
        public void Add(int tipo, double value) { items.Add(new CADDato(tipo, value)); }
        public void Add(int tipo, Point3DMgd value) { items.Add(new CADDato(tipo, value)); }
        internal void AddObject(int tipo, object value) { items.Add(new CADDato(tipo, value)); }

        public int GetCount() { return items.Count; }
        public void Clear() { items.Clear(); }

        public IEnumerator<CADDato> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
