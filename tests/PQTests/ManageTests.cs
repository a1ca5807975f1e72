/*
 * Drives the CDBIMPQMAN command of PQ_Manager through its forms and checks what it saves: the
 * IfcWall__Custom set files and the CD_BIM_PSET and CD_BIM_QSET extended data of a solid. Each
 * test builds a scenario folder, seeds files or entities, and hands Run one callback per form,
 * which drives controls by name; Run returns the messages shown, compared in order. The IDS tests
 * feed Specification lists and check the files written or the sets that FormAddFromIds collects.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quatania.CDBIM_PQ_Set;
using QuataniaIng.IDSDomain.Entities;
using Xunit;
using static PQTests.Fixture;

namespace PQTests
{
    /// <summary>CDBIMPQMAN: the custom set definitions, and the sets imported from an IDS.</summary>
    public class ManageTests
    {
        static void SelectClass(Form f, string ifcClass)
        {
            Get<ComboBox>(f, "cb_class").SelectedItem = ifcClass;
        }

        [Fact]
        public void ManageRewritesCustomFilesAndEntityData()
        {
            string scen = NewScenario();
            File.WriteAllText(Path.Combine(scen, "PropertySet", "IfcWall__Custom.pset"), "[{\"Name\":\"Pset_Custom\",\"IsCustom\":true,\"Properties\":{\"Nota\":\"IfcLabel\",\"Codice\":\"IfcInteger\"}},{\"Name\":\"Pset_Altro\",\"IsCustom\":true,\"Properties\":{\"Nota\":\"IfcLabel\"}}]");
            File.WriteAllText(Path.Combine(scen, "QuantitySet", "IfcWall__Custom.qset"), "[{\"Name\":\"Qto_Custom\",\"IsCustom\":true,\"Quantities\":{\"Area\":\"Q_AREA\",\"Pezzi\":\"Q_COUNT\"}},{\"Name\":\"Qto_Altro\",\"IsCustom\":true,\"Quantities\":{\"Pezzi\":\"Q_COUNT\"}}]");
            // Extended data uses DXF codes: 1001 the application, 1000 strings, 1070 integers,
            // 1040 reals. A pset block is pset, the set name, then name|type and value pairs; a
            // qset block is qset, the name, then name, quantity type and value triples. Each
            // custom set shares a field name with its sibling, so the checks show that edits touch
            // only one block.
            AddSolid("2A", 1, 1001, "CD_BIM_PSET", 1000, "pset", 1000, "Pset_Custom", 1000, "Nota|IfcLabel", 1000, "n", 1000, "Codice|IfcInteger", 1070, 5, 1000, "pset", 1000, "Pset_Altro", 1000, "Nota|IfcLabel", 1000, "a",
                1001, "CD_BIM_QSET", 1000, "qset", 1000, "Qto_Custom", 1000, "Area", 1000, "Q_AREA", 1040, 2.5, 1000, "Pezzi", 1000, "Q_COUNT", 1070, 3, 1000, "qset", 1000, "Qto_Altro", 1000, "Pezzi", 1000, "Q_COUNT", 1070, 4);
            var messages = Run(() => new PQ_Manager().Run(scen, "CDBIMPQMAN"), f =>
            {
                SelectClass(f, "IfcWall");
                SelectSet(f, "Pset_WallCommon");
                Assert.True(Get<TextBox>(f, "tb_name").ReadOnly);
                SelectSet(f, "Pset_Custom");
                // Pset_WallCommon already exists for IfcWall, so this name is refused with the
                // first expected message.
                Get<TextBox>(f, "tb_name").Text = "Pset_WallCommon";
                SelectSet(f, "Qto_Custom");
                SelectSet(f, "Pset_Custom");
                Get<TextBox>(f, "tb_name").Text = "Pset_Note";
                // Codice clashes with the set's other field, giving the second message; Nota then
                // becomes Note.
                Edit(f, "Nota", "c_name", "Codice");
                Edit(f, "Nota", "c_name", "Note");
                var dgv = Get<DataGridView>(f, "dgv");
                // The current cell picks the row b_delField removes, so Codice and its stored 5
                // leave both the file and the entity.
                dgv.CurrentCell = Row(f, "Codice").Cells["c_name"];
                Click(f, "b_delField");
                SelectSet(f, "Qto_Custom");
                Edit(f, "Area", "c_type", "Q_LENGTH");
                Edit(f, "Pezzi", "c_name", "Numero");
                Get<TextBox>(f, "tb_name").Text = "Qto_Pezzi";
                Click(f, "b_ok");
            });
            Assert.Equal(new[] { "Nome del set vuoto o già presente!", "Nome del campo vuoto o già presente!" }, messages);
            // The file is rewritten, not patched: the checks expect a space after each colon,
            // which the seeded text lacked.
            string pset = File.ReadAllText(Path.Combine(scen, "PropertySet", "IfcWall__Custom.pset"));
            Assert.Contains("\"Pset_Note\"", pset);
            Assert.Contains("\"Note\": \"IfcLabel\"", pset);
            Assert.DoesNotContain("Codice", pset);
            // The fields of the same name in the other sets stay as they are.
            Assert.Equal(new object[] { "pset", "Pset_Note", "Note|IfcLabel", "n", "pset", "Pset_Altro", "Nota|IfcLabel", "a" }, XData("2A", "CD_BIM_PSET"));
            // The retyped quantity no longer fits its stored value, so it is removed. The renamed
            // set keeps its one block.
            Assert.Equal(new object[] { "qset", "Qto_Pezzi", "Numero", "Q_COUNT", 3, "qset", "Qto_Altro", "Pezzi", "Q_COUNT", 4 }, XData("2A", "CD_BIM_QSET"));
        }

        /// <summary>
        /// The wall specification mixes a label, a thermal transmittance measure and a length
        /// quantity; the slab one must be ignored when importing for IfcWall.
        /// </summary>
        static List<Specification> Specs()
        {
            return new List<Specification>
            {
                new Specification { Entity = "IFCWALL", Properties = new List<Property>
                {
                    new Property { PropertySet = "Pset_Ids", BaseName = "Classe", DataType = "IFCLABEL" },
                    new Property { PropertySet = "Pset_Ids", BaseName = "Trasmittanza", DataType = "IFCTHERMALTRANSMITTANCEMEASURE" },
                    new Property { PropertySet = "Qto_Ids", BaseName = "Spessore", DataType = "IFCQUANTITYLENGTH" },
                } },
                new Specification { Entity = "IFCSLAB", Properties = new List<Property> { new Property { PropertySet = "Pset_Solaio", BaseName = "Carico", DataType = "IFCREAL" } } },
            };
        }

        [Fact]
        public void ImportFromIdsAddsCustomSetsToTheClass()
        {
            string scen = NewScenario();
            // The first callback opens the IDS dialog with b_ids; the second callback acts on that
            // dialog.
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQMAN", Specs(), "Requisiti"),
                f => { SelectClass(f, "IfcWall"); Click(f, "b_ids"); Click(f, "b_ok"); },
                f => Click(f, "b_ok"));
            // IFCLABEL is written as IfcLabel and IFCQUANTITYLENGTH as Q_LENGTH in the quantity
            // file; the transmittance and the slab set are expected in neither.
            string pset = File.ReadAllText(Path.Combine(scen, "PropertySet", "IfcWall__Custom.pset"));
            Assert.Contains("\"Pset_Ids\"", pset);
            Assert.Contains("\"Classe\": \"IfcLabel\"", pset);
            Assert.DoesNotContain("Trasmittanza", pset);
            Assert.DoesNotContain("Pset_Solaio", pset);
            Assert.Contains("\"Spessore\": \"Q_LENGTH\"", File.ReadAllText(Path.Combine(scen, "QuantitySet", "IfcWall__Custom.qset")));
        }

        [Fact]
        public void AddFromIdsRules()
        {
            string scen = NewScenario("1A\n");
            var specs = new List<Specification> { new Specification { Properties = new List<Property>
            {
                new Property { PropertySet = "QTO_Muro", BaseName = "Area", DataType = "IFCQUANTITYAREA" },
                new Property { PropertySet = "Pset_Misto", BaseName = "Colore", DataType = "PENUM_Colori" },
                new Property { PropertySet = "Pset_Misto", BaseName = "Lunghezza", DataType = "IFCQUANTITYLENGTH" },
                new Property { PropertySet = "Pset_Escluso", BaseName = "Nome", DataType = "IFCLABEL" },
            } } };
            FormAddFromIds ids = null;
            string info = null, enumType = null;
            Color before = Color.Empty, after = Color.Empty;
            // The dialog is opened from CDBIMPQSET on object 1A and the main form is cancelled, so
            // only the sets the dialog collected are checked.
            Run(() => new PQ_Manager().Run(scen, "CDBIMPQSET", specs, "Requisiti"),
                f => { Click(f, "b_ids"); Click(f, "b_cancel"); },
                f =>
                {
                    ids = (FormAddFromIds)f;
                    var root = Get<TreeView>(f, "tv").Nodes[0];
                    Assert.Equal(2, root.Nodes["QTO_Muro"].ImageIndex);
                    var misto = root.Nodes["Pset_Misto"];
                    enumType = misto.Nodes["Colore"].Nodes[0].Text;
                    before = misto.Nodes["Lunghezza"].ForeColor;
                    Get<TreeView>(f, "tv").SelectedNode = misto;
                    // Changing the kind of Pset_Misto turns the length quantity Lunghezza from red
                    // to dark green; the enumerated Colore is left out of its quantities.
                    Item(f, "tsmi_changePQ").PerformClick();
                    after = misto.Nodes["Lunghezza"].ForeColor;
                    Get<TreeView>(f, "tv").SelectedNode = root.Nodes["Pset_Escluso"].Nodes["Nome"];
                    info = Get<Label>(f, "l_info").Text;
                    Get<TreeView>(f, "tv").SelectedNode = root.Nodes["Pset_Escluso"];
                    // tsmi_importa on Pset_Escluso leaves no property set in the result, though
                    // its Nome was reported importable.
                    Item(f, "tsmi_importa").PerformClick();
                    Click(f, "b_ok");
                });
            Assert.Equal("IfcPropertyEnumeratedValue", enumType);
            Assert.Equal("Proprietà importabile.", info);
            Assert.Equal(new[] { Color.Red, Color.DarkGreen }, new[] { before, after });
            Assert.Empty(ids.Pset);
            Assert.Equal(new[] { "QTO_Muro", "Pset_Misto" }, ids.Qset.Select(t => t.Name));
            Assert.Equal(new Dictionary<string, string> { { "Lunghezza", "Q_LENGTH" } }, ids.Qset[1].Quantities);
        }

        /// <summary>
        /// Reads a non-public instance field of the form by name; with a wrong name GetField
        /// returns null and GetValue throws.
        /// </summary>
        static ToolStripMenuItem Item(Form f, string name)
        {
            return (ToolStripMenuItem)f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
        }
    }
}
