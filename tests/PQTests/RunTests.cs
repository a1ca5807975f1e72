/*
 * Runs CDBIMPQSET of PQ_Manager on drawing objects and checks the CD_BIM_PSET and CD_BIM_QSET data
 * it writes, the custom set file it extends and the messages it returns. Handles and answers are
 * read from the console, given to NewScenario or reset with Console.SetIn between runs. Fields
 * marked with c_extend are copied to the handles given after the answer S or T, b_selEnt saves and
 * moves to the next object, and failing inputs must leave the drawing unchanged and create no
 * custom file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quatania.CADInterfaceMgd;
using Quatania.CDBIM_PQ_Set;
using Xunit;
using static PQTests.Fixture;

namespace PQTests
{
    /// <summary>The jobs of Run: CDBIMPQSET, extending values, the next object, and its error paths.</summary>
    public class RunTests
    {
        [Fact]
        public void PQSetSavesTypedValuesAndAdoptsUnknownSets()
        {
            string scen = NewScenario("1A\n");
            // Vecchio is no longer in the set's file: it is skipped with its value.
            Find("1A").XData.AddRange(new[] { new object[] { 1001, "CD_BIM_PSET" }, new object[] { 1000, "pset" }, new object[] { 1000, "Pset_WallCommon" }, new object[] { 1000, "Vecchio|IfcInteger" }, new object[] { 1070, 7 },
                new object[] { 1000, "Reference|IfcLabel" }, new object[] { 1000, "R0" }, new object[] { 1000, "pset" }, new object[] { 1000, "Pset_Extra" }, new object[] { 1000, "Nota|IfcText" }, new object[] { 1000, "vecchia" } });
            var messages = Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"), f =>
            {
                SelectSet(f, "Pset_WallCommon");
                // tre is refused with the expected message, then 12 is stored as the number 12;
                // True below stays the string True.
                Edit(f, "LayerCount", "c_value", "tre");
                Edit(f, "LayerCount", "c_value", "12");
                Edit(f, "IsExternal", "c_value", "True");
                SelectSet(f, "Qto_WallBaseQuantities");
                // The decimal comma of 0,3 is read, and 0.3 is stored as a number.
                Edit(f, "Width", "c_value", "0,3");
                Click(f, "b_ok");
            });
            Assert.Equal(new[] { "Valore non valido per il tipo IfcInteger" }, messages);
            // Reference and R0 stay first; IsExternal comes before LayerCount although LayerCount
            // was edited first, and Pset_Extra keeps its value.
            Assert.Equal(new object[] { "pset", "Pset_WallCommon", "Reference|IfcLabel", "R0", "IsExternal|IfcBoolean", "True", "LayerCount|IfcInteger", 12, "pset", "Pset_Extra", "Nota|IfcText", "vecchia" }, XData("1A", "CD_BIM_PSET"));
            // Length and GrossVolume were not edited, yet they are written with PQ_Manager.CDQ as
            // value, ahead of Width.
            Assert.Equal(new object[] { "qset", "Qto_WallBaseQuantities", "Length", "Q_CD_LENGTH", PQ_Manager.CDQ, "GrossVolume", "Q_CD_VOLUME", PQ_Manager.CDQ, "Width", "Q_LENGTH", 0.3 }, XData("1A", "CD_BIM_QSET"));
            // Pset_Extra, found only on the entity, is added to the class's custom file with its
            // field type.
            Assert.Contains("\"Nota\": \"IfcText\"", File.ReadAllText(Path.Combine(scen, "PropertySet", "IfcWall__Custom.pset")));
        }

        /// <summary>Marks Reference of the standard set and Nota of the custom set to be extended.</summary>
        static void ExtendBoth(Form f, string value, params string[] more)
        {
            Get<CheckBox>(f, "chk_multi").Checked = true;
            SelectSet(f, "Pset_WallCommon");
            Edit(f, "Reference", "c_value", "R" + value);
            // more holds name and value pairs: with IsExternal, True, LayerCount, 4 it sets both
            // values, and the loop below marks Reference, IsExternal and LayerCount.
            for (int i = 0; i < more.Length; i += 2)
                Edit(f, more[i], "c_value", more[i + 1]);
            foreach (var field in new[] { "Reference" }.Concat(more.Where((t, i) => i % 2 == 0)))
                Edit(f, field, "c_extend", true);
            SelectSet(f, "Pset_Custom");
            Edit(f, "Nota", "c_value", "N" + value);
            Edit(f, "Nota", "c_extend", true);
            Click(f, "b_ok");
        }

        [Fact]
        public void ExtendCopiesMarkedValuesToTheSelectedObjects()
        {
            // After 1A come S and the handles 1B and 2B to extend to; 2B is made with another
            // second argument and, with S, gets nothing.
            string scen = NewScenario("1A\nS\n1B 2B\n");
            File.WriteAllText(Path.Combine(scen, "PropertySet", "IfcWall__Custom.pset"), "[{\"Name\":\"Pset_Custom\",\"IsCustom\":true,\"Properties\":{\"Nota\":\"IfcLabel\",\"Reference\":\"IfcLabel\"}}]");
            AddSolid("2B", 2);
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"), f => ExtendBoth(f, "1"));
            Assert.Equal(new object[] { "pset", "Pset_WallCommon", "Reference|IfcLabel", "R1", "pset", "Pset_Custom", "Nota|IfcLabel", "N1" }, XData("1B", "CD_BIM_PSET"));
            Assert.Empty(XData("2B", "CD_BIM_PSET"));

            // With T an object of another type takes only the custom sets' extended values. The
            // fields new to a block that another block follows are written inside it, and an
            // extended field left empty writes nothing.
            Console.SetIn(new StringReader("1A\nT\n1B 2B\n"));
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"), f =>
            {
                SelectSet(f, "Pset_WallCommon");
                Edit(f, "ThermalTransmittance", "c_extend", true);
                ExtendBoth(f, "2", "IsExternal", "True", "LayerCount", "4");
            });
            Assert.Equal(new object[] { "pset", "Pset_WallCommon", "Reference|IfcLabel", "R2", "IsExternal|IfcBoolean", "True", "LayerCount|IfcInteger", 4,
                "pset", "Pset_Custom", "Nota|IfcLabel", "N2" }, XData("1B", "CD_BIM_PSET"));
            Assert.Equal(new object[] { "pset", "Pset_Custom", "Nota|IfcLabel", "N2" }, XData("2B", "CD_BIM_PSET"));

            // A field that two sets share goes to each set's own block, whatever their order.
            AddSolid("3B", 1, 1001, "CD_BIM_PSET", 1000, "pset", 1000, "Pset_Custom", 1000, "Reference|IfcLabel", 1000, "c0", 1000, "pset", 1000, "Pset_WallCommon", 1000, "Reference|IfcLabel", 1000, "w0");
            Console.SetIn(new StringReader("1A\nS\n3B\n"));
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"), f =>
            {
                SelectSet(f, "Pset_Custom");
                Edit(f, "Reference", "c_value", "C3");
                Edit(f, "Reference", "c_extend", true);
                ExtendBoth(f, "3");
            });
            // Each Reference keeps its own value, C3 in Pset_Custom and R3 in Pset_WallCommon, and
            // N3 joins the Pset_Custom block that comes first on 3B.
            Assert.Equal(new object[] { "pset", "Pset_Custom", "Reference|IfcLabel", "C3", "Nota|IfcLabel", "N3", "pset", "Pset_WallCommon", "Reference|IfcLabel", "R3" }, XData("3B", "CD_BIM_PSET"));
        }

        [Fact]
        public void SaveAndSelectStartsANewCycleOnTheNextObject()
        {
            string scen = NewScenario("1A\n1B\n");
            Action<Form, string> enter = (f, value) =>
            {
                SelectSet(f, "Pset_WallCommon");
                Edit(f, "Reference", "c_value", value);
            };
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"),
                f => { enter(f, "primo"); Click(f, "b_selEnt"); },
                f => { enter(f, "secondo"); Click(f, "b_ok"); });
            Assert.Equal(new object[] { "pset", "Pset_WallCommon", "Reference|IfcLabel", "primo" }, XData("1A", "CD_BIM_PSET"));
            Assert.Equal(new object[] { "pset", "Pset_WallCommon", "Reference|IfcLabel", "secondo" }, XData("1B", "CD_BIM_PSET"));
        }

        [Fact]
        public void RunReportsItsErrorsAndWritesNothing()
        {
            string scen = NewScenario("1D\n1C\n1A\n1A\n");
            // The drawing is serialised first so the end can show that no failing run changed it.
            string before = Newtonsoft.Json.JsonConvert.SerializeObject(CadDrawing.Current);
            var output = new StringWriter();
            // The first run reports its error on the console rather than in a message, so the
            // output is captured.
            Console.SetOut(output);
            try
            {
                Assert.Empty(Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET")));
                Assert.Contains("Oggetto non valido!", output.ToString());
            }
            finally
            {
                // Restores a standard output writer with AutoFlush so later tests still print to
                // the real console.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            }
            Assert.Equal(new[] { "Oggetto 3D non definito.\nDefinire prima l'oggetto!" }, Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET")));

            // A truncated JSON file makes reading fail with a message that names IfcWall.
            File.WriteAllText(Path.Combine(scen, "PropertySet", "IfcWall.pset"), "[{\"Name\": ");
            var messages = Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET"));
            Assert.StartsWith("Errore nella lettura delle Property Set: IfcWall", Assert.Single(messages));

            Directory.Delete(Path.Combine(scen, "PropertySet"), true);
            Assert.Equal(new[] { "Cartella delle Property Set non trovata!" }, Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET")));
            // The failing runs neither changed the drawing nor created any custom set file.
            Assert.Equal(before, Newtonsoft.Json.JsonConvert.SerializeObject(CadDrawing.Current));
            Assert.Empty(Directory.GetFiles(scen, "*__Custom*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Looks an entity up by handle in the current drawing so the test can add extended data to
        /// it directly.
        /// </summary>
        static IEntityIDMgd Find(string handle)
        {
            return CadDrawing.Current.Find(handle);
        }
    }
}
