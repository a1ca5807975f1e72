/*
 * Checks how PQ_Manager keeps the set values of spaces, the project and groups. Space and project
 * values live on carrier entities marked by CD_BIM_PQSET_SPACES data holding a type code and a
 * key, found through Carriers and read with Key; group values go on the group entity itself. The
 * last three tests make carriers and then rekey or erase them through direct calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Quatania.CADInterfaceMgd;
using Quatania.CDBIM_Objects;
using Quatania.CDBIM_PQ_Set;
using Xunit;
using static PQTests.Fixture;

namespace PQTests
{
    /// <summary>The sets of spaces, the project and groups, and the carriers of the spaces.</summary>
    public class SpaceTests
    {
        /// <summary>
        /// Writes one Reference value into the given set and confirms the form.
        /// </summary>
        static void SetReference(Form f, string set, string value)
        {
            SelectSet(f, set);
            Edit(f, "Reference", "c_value", value);
            Click(f, "b_ok");
        }

        /// <summary>RunForSpace on a facility part (1001), confirmed with no value.</summary>
        static void MakeCarrier(string scen, string facilityPart, int spaceType = 1001)
        {
            Run(() => new PQ_Manager().RunForSpace(scen, spaceType, "Strada", facilityPart, "Asse1"), f => Click(f, "b_ok"));
        }

        static List<object> Key(IEntityIDMgd carrier)
        {
            return XData(carrier, "CD_BIM_PQSET_SPACES");
        }

        [Fact]
        public void RunForSpaceKeepsTheValuesOnOneCarrier()
        {
            string scen = NewScenario();
            Run(() => new PQ_Manager().RunForSpace(scen, 1001, "Strada", "Tratto1", "Asse1"), f => SetReference(f, "Pset_RoadPartCommon", "S1"));
            string shown = null;
            // The second run on the same space must show the first run's S1, then overwrite it on
            // the same carrier rather than add one.
            Run(() => new PQ_Manager().RunForSpace(scen, 1001, "Strada", "Tratto1", "Asse1"), f =>
            {
                SelectSet(f, "Pset_RoadPartCommon");
                shown = (string)Row(f, "Reference").Cells["c_value"].Value;
                SetReference(f, "Pset_RoadPartCommon", "S2");
            });
            Assert.Equal("S1", shown);
            var carrier = Assert.Single(Carriers());
            // For type 1001 the key joins the last argument and the facility part with a bar;
            // Strada is not in it.
            Assert.Equal(new object[] { 1001, "Asse1|Tratto1" }, Key(carrier));
            Assert.Equal(new object[] { "pset", "Pset_RoadPartCommon", "Reference|IfcLabel", "S2" }, XData(carrier, "CD_BIM_PSET"));
        }

        [Fact]
        public void RunForProjectKeepsTheValuesOnTheProjectCarrier()
        {
            string scen = NewScenario();
            Run(() => new PQ_Manager().RunForProject(scen), f => SetReference(f, "Pset_ProjectCommon", "P1"));
            var carrier = Assert.Single(Carriers());
            // The project carrier has the code 2000 and the key IfcProject.
            Assert.Equal(new object[] { 2000, "IfcProject" }, Key(carrier));
            Assert.Equal(new object[] { "pset", "Pset_ProjectCommon", "Reference|IfcLabel", "P1" }, XData(carrier, "CD_BIM_PSET"));
        }

        [Fact]
        public void RunForAggregationWritesOnTheGroupEntity()
        {
            string scen = NewScenario();
            var group = CadDrawing.Current.Find("1E");
            Run(() => new PQ_Manager().RunForAggregation(scen, new CdAggregation(group)), f => SetReference(f, "Pset_GroupCommon", "G1"));
            Assert.Equal(new object[] { "pset", "Pset_GroupCommon", "Reference|IfcLabel", "G1" }, XData(group, "CD_BIM_PSET"));
            // A group gets no carrier.
            Assert.Empty(Carriers());
        }

        [Fact]
        public void EditForSpaceChangeGivesTheCarrierItsNewKey()
        {
            string scen = NewScenario();
            MakeCarrier(scen, "Tratto1");
            // Tratto1 is the old part and Tratto2 the new; the single carrier is rekeyed, not
            // duplicated.
            new PQ_Manager().EditForSpaceChange(1001, "Tratto1", "Strada", "Tratto2", "Asse1");
            Assert.Equal(new object[] { 1001, "Asse1|Tratto2" }, Key(Assert.Single(Carriers())));
        }

        [Fact]
        public void RemovePQsetSpaceErasesTheCarrier()
        {
            string scen = NewScenario();
            MakeCarrier(scen, "Tratto1");
            MakeCarrier(scen, "Tratto2");
            new PQ_Manager().RemovePQsetSpace(1001, "Strada", "Tratto1", "Asse1");
            Assert.Equal(new object[] { 1001, "Asse1|Tratto2" }, Key(Assert.Single(Carriers())));
        }

        [Fact]
        public void RemoveUnusedErasesOnlyFacilityPartsWithoutTheirKey()
        {
            string scen = NewScenario();
            MakeCarrier(scen, "Tratto1");
            MakeCarrier(scen, "Tratto2");
            MakeCarrier(scen, "", 1004);
            // Only Asse1|Tratto1 is in use: the Tratto2 carrier is erased, while the 1004 carrier,
            // keyed by Strada alone, stays though absent from the list.
            new PQ_Manager().RemoveUnusedPQsetSpaceEnts(new List<string> { "Asse1|Tratto1" });
            Assert.Equal(new[] { "Asse1|Tratto1", "Strada" }, Carriers().Select(c => (string)Key(c)[1]));
        }
    }
}
