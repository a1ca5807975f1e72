// Stand-in for the CAD's factory of utilities (Quatania.CADFactoryMgd).
using Quatania.CADInterfaceMgd;

namespace Quatania.CADFactoryMgd
{
    public static class CADFactory
    {
        public static IEntityUtilsMgd GetEntityUtils() { return new IEntityUtilsMgd(); }
        public static IGeneralUtilsMgd GetGeneralUtils() { return new IGeneralUtilsMgd(); }
        public static IModelingUtilsMgd GetModelingUtils() { return new IModelingUtilsMgd(); }
        public static ITableUtilsMgd GetTableUtils() { return new ITableUtilsMgd(); }
    }
}
