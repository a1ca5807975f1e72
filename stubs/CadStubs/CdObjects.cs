// Stand-in for the maker's BIM object library (Quatania.CDBIM_Objects) and its registered
// application names (BIM_REGAPPS_MGD): a few object types and their IFC classes.
using System;
using System.Collections.Generic;
using Quatania.CADInterfaceMgd;

namespace Quatania.CDBIM_Objects
{
    public class BIM_OBJ
    {
        public enum Type { IfcWall = 1, IfcSlab = 2, IfcBeam = 3 }
        public enum SpaceType
        {
            IfcRoad = 1000, IfcRoadPart = 1001, IfcRailway = 1002, IfcRailwayPart = 1003, IfcBridge = 1004,
            IfcBridgePart = 1005, IfcFacility = 1006, IfcFacilityPart = 1007, IfcSpaceMaster = 1008
        }
        public enum AggregationType { IfcElementassembly = 1500, CdGroup = 1501 }
        public enum ContextType { IfcProject = 2000 }
    }

    public static class CdObjectsManager
    {
        public const string IFC4 = "IFC4";
        public const string IFC4X3 = "IFC4X3";

        private static Dictionary<int, string> classes;

        /// <summary>Builds the table of object types: each enum member names its IFC class.</summary>
        public static void Init()
        {
            classes = new Dictionary<int, string>();
            foreach (var type in new[] { typeof(BIM_OBJ.Type), typeof(BIM_OBJ.SpaceType), typeof(BIM_OBJ.AggregationType), typeof(BIM_OBJ.ContextType) })
                foreach (var value in Enum.GetValues(type))
                    classes[(int)value] = value.ToString();
            classes[(int)BIM_OBJ.AggregationType.IfcElementassembly] = "IfcElementAssembly";
            classes[(int)BIM_OBJ.AggregationType.CdGroup] = "IfcGroup";
        }

        public static string GetIFCVersion()
        {
            return CadDrawing.Current.IfcVersion;
        }

        public static string GetObjectIfcClass(int type)
        {
            if (classes == null)
                Init();
            string ifcClass;
            return classes.TryGetValue(type, out ifcClass) ? ifcClass : "";
        }

        public static string GetObjectName(int type)
        {
            return GetObjectIfcClass(type).Replace("Ifc", "");
        }
    }

    /// <summary>A group (or, as CdAssembly, an element assembly) kept on its own entity.</summary>
    public class CdAggregation
    {
        private readonly IEntityIDMgd entity;

        public CdAggregation(IEntityIDMgd entity)
        {
            this.entity = entity;
        }

        public IEntityIDMgd GetEntityID()
        {
            return entity;
        }
    }

    public class CdAssembly : CdAggregation
    {
        public CdAssembly(IEntityIDMgd entity) : base(entity) { }
    }
}

namespace BIM_REGAPPS_MGD
{
    public static class BimRegApps
    {
        public const string CD_BIM = "CD_BIM";
        public const string CD_BIM_PSET = "CD_BIM_PSET";
        public const string CD_BIM_QSET = "CD_BIM_QSET";
        public const string CD_BIM_PQSET_SPACES = "CD_BIM_PQSET_SPACES";
    }
}
