namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// A rename, retype or deletion of a field that a set had when the editor opened. The fields
    /// are written as XData stores them ("Name|IfcType" for psets, the bare name for qsets). A
    /// deletion leaves ModifiedField and ModifiedType null.
    /// </summary>
    public class FieldChange
    {
        public string OriginalField { get; set; }
        public string ModifiedField { get; set; }
        public string OriginalType { get; set; }
        public string ModifiedType { get; set; }
    }
}
