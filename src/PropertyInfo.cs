namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// One IFC property value type read from cdifc.dll: its kind code, its name and its priority.
    /// </summary>
    public class PropertyInfo
    {
        public int Type { get; set; }
        public string TypeName { get; set; }
        public int Priority { get; set; }

        public PropertyInfo(int type, string typeName, int priority)
        {
            Type = type;
            TypeName = typeName;
            Priority = priority;
        }
    }
}
