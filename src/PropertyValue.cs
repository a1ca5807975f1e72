using System;

namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// The value of one property. Type is the value's type (string, object for booleans and
    /// logicals, int or double) and picks the XData group code. Extend copies the value to the
    /// other selected objects.
    /// </summary>
    public class PropertyValue
    {
        public object Value { get; set; }
        public Type Type { get; set; }
        public bool Extend { get; set; }
    }
}
