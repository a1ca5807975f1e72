// Stand-in for the maker's translator library (Quatania.CDTranslatorMgd). Its dictionary holds
// only the source language, so every text comes back unchanged.
namespace Quatania.CDTranslatorMgd
{
    public class IDizionarioMgd
    {
        public string TrMsg(string text)
        {
            return text;
        }
    }

    public class IDizionarioFactoryMgd
    {
        private static readonly IDizionarioFactoryMgd factory = new IDizionarioFactoryMgd();

        public static IDizionarioFactoryMgd getFactory()
        {
            return factory;
        }

        public IDizionarioMgd getDizionario(string name)
        {
            return new IDizionarioMgd();
        }
    }
}
