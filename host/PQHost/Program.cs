// Example host: does the CAD's part and no more. It opens the drawing in the CAD stand-in, calls
// the command's entry point of PQ_Manager and saves the drawing back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Quatania.CADInterfaceMgd;
using Quatania.CDBIM_Objects;
using Quatania.CDBIM_PQ_Set;
using Quatania.CDTranslatorMgd;
using QuataniaIng.IDSDomain.Entities;

/// <summary>
/// Sends the command named on the command line to the matching PQ_Manager entry point, between
/// opening and saving the drawing.
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // The dictionary is fetched before the arguments are checked, so the usage text is
        // translated too.
        var diz = IDizionarioFactoryMgd.getFactory().getDizionario("PQHost");
        // The drawing path, scenario folder and command are required, and anything after them goes
        // into a; with fewer, usage is printed and 1 returned before the drawing is opened.
        if (args.Length < 3)
        {
            Console.WriteLine(diz.TrMsg("Uso: PQHost <disegno.json> <cartella scenario> <COMANDO> [argomenti]"));
            return 1;
        }
        var drawing = CadDrawing.Open(args[0]);
        string scenario = System.IO.Path.GetFullPath(args[1]);
        // Upper-casing lets "cdbimpqset" select the CDBIMPQSET case.
        string command = args[2].ToUpper();
        string[] a = args.Skip(3).ToArray();
        var pqm = new PQ_Manager();
        switch (command)
        {
            case "CDBIMPQSET":
            case "CDBIMPQMAN":
                string idsName = "";
                // The optional first extra argument is an IDS path; without it specs stays null
                // and idsName stays empty.
                List<Specification> specs = a.Length > 0 ? ReadIds(a[0], out idsName) : null;
                pqm.Run(scenario, command, specs, idsName);
                break;
            case "CDBIMSPACE":
                // a[0] must be an integer; int.Parse throws on any other text before PQ_Manager is
                // called.
                pqm.RunForSpace(scenario, int.Parse(a[0]), a[1], a[2], a[3]);
                break;
            case "CDBIMPROJECT":
                pqm.RunForProject(scenario);
                break;
            case "CDBIMAGG":
                var ent = drawing.Find(a[0]);
                // A second argument equal to ASSEMBLY in any case wraps the entity as CdAssembly;
                // otherwise, including when it is absent, as CdAggregation.
                pqm.RunForAggregation(scenario, a.Length > 1 && a[1].ToUpper() == "ASSEMBLY" ? new CdAssembly(ent) : new CdAggregation(ent));
                break;
            case "CDBIMSPACERENAME":
                pqm.EditForSpaceChange(int.Parse(a[0]), a[1], a[2], a[3], a[4]);
                break;
            case "CDBIMSPACEREMOVE":
                pqm.RemovePQsetSpace(int.Parse(a[0]), a[1], a[2], a[3]);
                break;
            case "CDBIMSPACEPURGE":
                pqm.RemoveUnusedPQsetSpaceEnts(a.ToList());
                break;
            default:
                // The message shows the command as typed, and returning here skips the save.
                Console.WriteLine(diz.TrMsg("Comando sconosciuto: ") + args[2]);
                return 1;
        }
        // Reached only after a known command; the drawing is written back to the path it was read
        // from.
        drawing.Save(args[0]);
        return 0;
    }

    /// <summary>
    /// Reads a buildingSMART IDS file: each specification's applicability entity and its property
    /// requirements. idsName is the IDS title.
    /// </summary>
    static List<Specification> ReadIds(string path, out string idsName)
    {
        XElement ids = XDocument.Load(path).Root;
        // Taking the namespace from the root lets every lookup below match the IDS file's own
        // namespace.
        XNamespace ns = ids.Name.Namespace;
        // Reads the simpleValue of child name under e, e.g.
        // <name><simpleValue>IFCWALL</simpleValue></name> gives IFCWALL; a missing element at any
        // step gives "" instead of null.
        Func<XElement, string, string> simple = (e, name) => (string)e?.Element(ns + name)?.Element(ns + "simpleValue") ?? "";
        idsName = (string)ids.Element(ns + "info")?.Element(ns + "title") ?? "";
        // Specifications are found at any depth; one without requirements gets an empty Properties
        // list, and a missing dataType becomes "".
        return ids.Descendants(ns + "specification").Select(s => new Specification
        {
            Entity = simple(s.Element(ns + "applicability")?.Element(ns + "entity"), "name"),
            Properties = (s.Element(ns + "requirements")?.Elements(ns + "property") ?? Enumerable.Empty<XElement>()).Select(p => new Property
            {
                PropertySet = simple(p, "propertySet"),
                BaseName = simple(p, "baseName"),
                DataType = (string)p.Attribute("dataType") ?? ""
            }).ToList()
        }).ToList();
    }
}
