/*
 * Edits, in a dialog, the property sets and quantity sets that PQ_Manager keeps per IFC class in
 * its Psets and Qsets dictionaries, changing those set objects directly. The tree holds one root
 * node for property sets and one for quantity sets, and each set node's Tag is the set object,
 * which becomes curSet when the node is selected. The grid shows curSet's fields, and the
 * CellValueChanged handler writes edits back into the set. Renames, retypes and deletions of
 * fields that a loaded set already had are logged as FieldChange records in the set's Changes
 * list, while fields added here are tracked in addedFields and logged nowhere. The filling flag
 * must be raised around every cell write made by code, so that the handler treats only user edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Quatania.CDTranslatorMgd;
using Quatania.CDBIM_Objects;
using QuataniaIng.IDSDomain.Entities;

namespace Quatania.CDBIM_PQ_Set
{
    /// <summary>
    /// Shows the property sets and quantity sets that PQ_Manager has loaded for one IFC class. In
    /// CDBIMPQMAN the user edits the custom set definitions of every class; with the other
    /// commands the user edits the values of the current object, space, project or group.
    /// </summary>
    public partial class FormPQSet : Form
    {
        private PQ_Manager pqm;
        private IDizionarioMgd diz;
        private string command = "";
        private string ifcVersion = "";
        private List<Specification> specs;
        private string idsName = "";
        /// <summary>
        /// True only for CDBIMPQMAN, where set definitions are edited; any other command edits
        /// values only.
        /// </summary>
        private bool manage = false;
        /// <summary>
        /// Set by the "save and select another object" button; the caller reads it through
        /// IsRequestSelEnt after the dialog closes.
        /// </summary>
        private bool requestSelEnt = false;
        // True while the form fills cells itself, so CellValueChanged leaves the sets alone.
        private bool filling = false;
        /// <summary>
        /// The class whose sets are listed; SetNames, AddSet and b_ids_Click all work on this key.
        /// </summary>
        private string ifcClass = "";
        /// <summary>
        /// The PropertySet or QuantitySet of the selected node, or null when a root node or nothing
        /// is selected; code that is not a PropertySet branch casts it to QuantitySet.
        /// </summary>
        private object curSet = null;
        // Fields added in this form, per set: they need no FieldChange record.
        private Dictionary<object, HashSet<string>> addedFields = new Dictionary<object, HashSet<string>>();

        /// <summary>
        /// Quantity types offered in the type combo; the last three are the ones IsComputed
        /// recognises, whose values come from the CAD measures.
        /// </summary>
        private static readonly string[] qTypes = { "Q_AREA", "Q_COUNT", "Q_LENGTH", "Q_VOLUME", "Q_WEIGHT", "Q_CD_LENGTH", "Q_CD_AREA", "Q_CD_VOLUME" };

        public FormPQSet(PQ_Manager _pqm, IDizionarioMgd _diz, string _command, string _ifcVersion, List<Specification> _specs = null, string _idsName = "")
        {
            InitializeComponent();

            this.pqm = _pqm;
            this.diz = _diz;
            this.command = _command;
            this.ifcVersion = _ifcVersion;
            this.specs = _specs;
            this.idsName = _idsName;
            this.manage = command == "CDBIMPQMAN";

            // Captions are translated in place, so the designer texts act as the keys for
            // diz.TrMsg.
            foreach (Control c in new Control[] { l_class, chk_multi, b_ids, b_addPset, b_addQset, b_delSet, l_name, b_addField, b_delField, b_selEnt, b_cancel })
                c.Text = diz.TrMsg(c.Text);
            foreach (DataGridViewColumn col in dgv.Columns)
                col.HeaderText = diz.TrMsg(col.HeaderText);

            // In CDBIMPQMAN there is no current object, so the class combo and the set and field
            // buttons appear and the value column is hidden; the other commands show values for
            // one fixed class.
            l_class.Visible = cb_class.Visible = manage;
            b_addPset.Visible = b_addQset.Visible = b_delSet.Visible = b_addField.Visible = b_delField.Visible = manage;
            chk_multi.Visible = b_selEnt.Visible = command == "CDBIMPQSET";
            b_ids.Visible = specs != null && specs.Count > 0;
            c_value.Visible = !manage;

            // Applying the typed name before the selection changes lets it reach the set it was
            // typed for, since curSet changes in AfterSelect.
            tv.BeforeSelect += (s, e) => ApplyName();
            // A root node has a null Tag, so selecting it clears the grid through ShowSet(null).
            tv.AfterSelect += (s, e) => ShowSet(e.Node.Tag);
            tb_name.Leave += (s, e) => ApplyName();
            tb_name.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) ApplyName(); };
            dgv.CellValueChanged += Dgv_CellValueChanged;
            // Combo and check cells commit as soon as they turn dirty, so CellValueChanged fires
            // at the moment of the choice; text cells wait until their edit ends.
            dgv.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (dgv.IsCurrentCellDirty && !(dgv.CurrentCell is DataGridViewTextBoxCell))
                    dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            chk_multi.CheckedChanged += (s, e) => c_extend.Visible = chk_multi.Checked;
            // ApplyName must run before ShowClass, because its duplicate check uses SetNames,
            // which reads ifcClass.
            cb_class.SelectedIndexChanged += (s, e) => { ApplyName(); ShowClass((string)cb_class.SelectedItem); };
            b_addPset.Click += (s, e) => AddSet(true);
            b_addQset.Click += (s, e) => AddSet(false);
            b_delSet.Click += b_delSet_Click;
            b_addField.Click += b_addField_Click;
            b_delField.Click += b_delField_Click;
            b_ids.Click += b_ids_Click;
            // The button's DialogResult closes the form only after this handler returns, so a
            // pending name and the cell being edited are committed into the sets first.
            b_ok.Click += (s, e) => { ApplyName(); dgv.EndEdit(); };
            b_selEnt.Click += (s, e) => { requestSelEnt = true; dgv.EndEdit(); };

            if (manage)
            {
                // The list is the sorted union of the classes in both dictionaries; setting index
                // 0 fires SelectedIndexChanged, which shows that class, and with no classes the
                // tree is built empty.
                cb_class.Items.AddRange(pqm.Psets.Keys.Union(pqm.Qsets.Keys).OrderBy(k => k).ToArray());
                if (cb_class.Items.Count > 0)
                    cb_class.SelectedIndex = 0;
                else
                    ShowClass("");
            }
            else
            {
                // The class comes from the object type held by PQ_Manager.
                ShowClass(CdObjectsManager.GetObjectIfcClass(pqm.ObjType));
                // The computed quantities take the CAD's measures, so SaveEntityData writes them.
                if (pqm.Qsets.ContainsKey(ifcClass))
                    foreach (var qs in pqm.Qsets[ifcClass])
                        foreach (var q in qs.Quantities.Where(t => IsComputed(t.Value)))
                            qs.Values[q.Key] = new QuantityValue { Value = ComputedValue(q.Value) };
            }
        }

        public void SetWindowLocation(Point location)
        {
            // An empty point leaves the designer's CenterScreen placement in force.
            if (location.IsEmpty)
                return;
            StartPosition = FormStartPosition.Manual;
            Location = location;
        }

        public bool IsMultiEntity()
        {
            return chk_multi.Checked;
        }

        public bool IsRequestSelEnt()
        {
            return requestSelEnt;
        }

        #region Sets
        /// <summary>
        /// Rebuilds the tree from scratch: node 0 is the property set root and node 1 the quantity
        /// set root, the order AddSet relies on. A class may have only one of the two kinds, hence
        /// each ContainsKey guard.
        /// </summary>
        private void ShowClass(string cls)
        {
            ifcClass = cls;
            Text = diz.TrMsg("Property e Quantity Set") + " - " + ifcClass + " - " + diz.TrMsg("Scenario: ") + pqm.GetScenarioName() + " - " + ifcVersion;
            tv.Nodes.Clear();
            TreeNode pNode = tv.Nodes.Add(diz.TrMsg("Property Set"));
            TreeNode qNode = tv.Nodes.Add(diz.TrMsg("Quantity Set"));
            if (pqm.Psets.ContainsKey(cls))
                pqm.Psets[cls].ForEach(t => AddSetNode(pNode, t.Name, t.IsCustom, t));
            if (pqm.Qsets.ContainsKey(cls))
                pqm.Qsets[cls].ForEach(t => AddSetNode(qNode, t.Name, t.IsCustom, t));
            tv.ExpandAll();
            ShowSet(null);
        }

        /// <summary>Custom sets are shown in blue, standard sets in black.</summary>
        private TreeNode AddSetNode(TreeNode parent, string name, bool custom, object set)
        {
            TreeNode node = parent.Nodes.Add(name);
            node.Tag = set;
            node.ForeColor = custom ? Color.Blue : Color.Black;
            return node;
        }

        private void ShowSet(object set)
        {
            curSet = set;
            // Rows are cleared and refilled with filling raised, so AddRow's cell writes do not
            // reach the set handlers.
            filling = true;
            dgv.Rows.Clear();
            tb_name.Text = set == null ? "" : SetName(set);
            // Editability depends on curSet, so it is computed only after curSet has been
            // assigned.
            bool editable = IsEditable();
            tb_name.ReadOnly = !editable;
            b_delSet.Enabled = b_addField.Enabled = b_delField.Enabled = editable;
            if (set != null)
                foreach (var f in Fields(set))
                    AddRow(f.Key, f.Value);
            filling = false;
        }

        /// <summary>Only custom sets are edited, and only in CDBIMPQMAN.</summary>
        private bool IsEditable()
        {
            return manage && curSet != null && (curSet is PropertySet ? ((PropertySet)curSet).IsCustom : ((QuantitySet)curSet).IsCustom);
        }

        /// <summary>
        /// row.Tag holds the field's key in the set's dictionaries; the handlers use it in place of
        /// the name cell, which may already hold a new name.
        /// </summary>
        private void AddRow(string field, string type)
        {
            DataGridViewRow row = dgv.Rows[dgv.Rows.Add()];
            row.Tag = field;
            bool editable = IsEditable();
            if (editable)
            {
                // An editable type cell becomes a combo of TypeNames; a type that is not in the
                // list is added so the cell can still display it.
                var cell = new DataGridViewComboBoxCell();
                cell.Items.AddRange(TypeNames());
                if (!cell.Items.Contains(type))
                    cell.Items.Add(type);
                row.Cells[c_type.Index] = cell;
            }
            row.Cells[c_name.Index].Value = field;
            row.Cells[c_type.Index].Value = type;
            row.Cells[c_desc.Index].Value = TypeDesc(type);
            row.Cells[c_value.Index].Value = ValueText(field);
            // Extend exists only on property values; AddRow and ValueText both expect Values to
            // have an entry for every field key.
            row.Cells[c_extend.Index].Value = curSet is PropertySet && ((PropertySet)curSet).Values[field].Extend;
            row.Cells[c_name.Index].ReadOnly = row.Cells[c_type.Index].ReadOnly = !editable;
            // Computed quantities stay read-only because their values come from the CAD measures.
            row.Cells[c_value.Index].ReadOnly = manage || IsComputed(type);
            row.Cells[c_extend.Index].ReadOnly = !(curSet is PropertySet);
        }

        /// <summary>
        /// Names of both kinds are gathered, so a property set and a quantity set of one class
        /// cannot share a name.
        /// </summary>
        private List<string> SetNames()
        {
            var names = new List<string>();
            if (pqm.Psets.ContainsKey(ifcClass))
                names.AddRange(pqm.Psets[ifcClass].Select(t => t.Name));
            if (pqm.Qsets.ContainsKey(ifcClass))
                names.AddRange(pqm.Qsets[ifcClass].Select(t => t.Name));
            return names;
        }

        /// <summary>
        /// Renames the selected custom set to the text of the name box. PreEditName keeps the
        /// loaded name, so UpdateAllEntitiesData finds the entities that still store it.
        /// </summary>
        private void ApplyName()
        {
            if (!IsEditable())
                return;
            string name = tb_name.Text.Trim();
            string old = SetName(curSet);
            if (name == old)
                return;
            if (name == "" || SetNames().Contains(name))
            {
                MessageBox.Show(diz.TrMsg("Nome del set vuoto o già presente!"), Text);
                tb_name.Text = old;
                return;
            }
            if (curSet is PropertySet)
                ((PropertySet)curSet).Name = name;
            else
                ((QuantitySet)curSet).Name = name;
            TreeNode node = FindNode(curSet);
            if (node != null)
                node.Text = name;
        }

        private TreeNode FindNode(object set)
        {
            // Searches only the children of the two roots and compares Tag by reference, because
            // the static type is object.
            return tv.Nodes.Cast<TreeNode>().SelectMany(t => t.Nodes.Cast<TreeNode>()).FirstOrDefault(t => t.Tag == set);
        }

        /// <summary>Adds a new custom set, with a name the class doesn't have yet.</summary>
        private void AddSet(bool pset)
        {
            ApplyName();
            string name;
            int n = 1;
            do
                name = (pset ? "NuovoPset" : "NuovoQset") + n++;
            while (SetNames().Contains(name));
            object set;
            if (pset)
            {
                if (!pqm.Psets.ContainsKey(ifcClass))
                    pqm.Psets.Add(ifcClass, new List<PropertySet>());
                var ps = new PropertySet { Name = name, IsCustom = true, PreEditName = "" };
                pqm.Psets[ifcClass].Add(ps);
                set = ps;
            }
            else
            {
                if (!pqm.Qsets.ContainsKey(ifcClass))
                    pqm.Qsets.Add(ifcClass, new List<QuantitySet>());
                var qs = new QuantitySet { Name = name, IsCustom = true, PreEditName = "" };
                pqm.Qsets[ifcClass].Add(qs);
                set = qs;
            }
            tv.SelectedNode = AddSetNode(tv.Nodes[pset ? 0 : 1], name, true, set);
        }

        private void b_delSet_Click(object sender, EventArgs e)
        {
            if (!IsEditable())
                return;
            if (curSet is PropertySet)
                pqm.Psets[ifcClass].Remove((PropertySet)curSet);
            else
                pqm.Qsets[ifcClass].Remove((QuantitySet)curSet);
            // After the node is removed, the grid shows whatever node the tree has selected, or
            // nothing when it has none.
            FindNode(curSet).Remove();
            ShowSet(tv.SelectedNode == null ? null : tv.SelectedNode.Tag);
        }

        /// <summary>
        /// Adds to the class the sets chosen in FormAddFromIds from the property requirements of
        /// the specifications that apply to the class. A set whose name the class has is left out.
        /// </summary>
        private void b_ids_Click(object sender, EventArgs e)
        {
            // specs is not null here, because the IDS button is visible only when specs has
            // entries.
            ApplyName();
            var idsProps = new Dictionary<string, List<Property>>();
            // A specification with no entity applies to every class. Properties are grouped by
            // property set name, so two specifications that both list Pset_A merge into one key
            // holding both sets of properties.
            foreach (var spec in specs.Where(t => string.IsNullOrEmpty(t.Entity) || string.Equals(t.Entity, ifcClass, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var prop in spec.Properties)
                {
                    if (!idsProps.ContainsKey(prop.PropertySet))
                        idsProps.Add(prop.PropertySet, new List<Property>());
                    idsProps[prop.PropertySet].Add(prop);
                }
            }
            using (var frm = new FormAddFromIds(diz, idsProps, idsName))
            {
                if (frm.ShowDialog(this) != DialogResult.OK)
                    return;
                if (!pqm.Psets.ContainsKey(ifcClass))
                    pqm.Psets.Add(ifcClass, new List<PropertySet>());
                if (!pqm.Qsets.ContainsKey(ifcClass))
                    pqm.Qsets.Add(ifcClass, new List<QuantitySet>());
                // ToList fills a separate list before AddRange, because the filter reads the same
                // list that AddRange extends; the name check compares only against sets of the
                // same kind.
                pqm.Psets[ifcClass].AddRange(frm.Pset.Where(t => !pqm.Psets[ifcClass].Any(u => u.Name == t.Name)).ToList());
                pqm.Qsets[ifcClass].AddRange(frm.Qset.Where(t => !pqm.Qsets[ifcClass].Any(u => u.Name == t.Name)).ToList());
            }
            // The tree is rebuilt so that the imported sets appear.
            ShowClass(ifcClass);
        }
        #endregion

        #region Fields
        private static string SetName(object set)
        {
            return set is PropertySet ? ((PropertySet)set).Name : ((QuantitySet)set).Name;
        }

        private static Dictionary<string, string> Fields(object set)
        {
            return set is PropertySet ? ((PropertySet)set).Properties : ((QuantitySet)set).Quantities;
        }

        /// <summary>
        /// Creates the set's entry on first use, so callers always receive a set they can update.
        /// </summary>
        private HashSet<string> AddedFields(object set)
        {
            if (!addedFields.ContainsKey(set))
                addedFields.Add(set, new HashSet<string>());
            return addedFields[set];
        }

        /// <summary>
        /// For property sets, the type list comes from PQ_Manager.PropertyInfos; its first entry is
        /// the type that b_addField gives a new field.
        /// </summary>
        private string[] TypeNames()
        {
            return curSet is PropertySet ? PQ_Manager.PropertyInfos.Select(t => t.TypeName).ToArray() : qTypes;
        }

        private string TypeDesc(string type)
        {
            // For a quantity set the prefix is dropped before the lookup, e.g. Q_AREA is looked up
            // as AREA and Q_CD_AREA as CD_AREA.
            if (curSet is QuantitySet && type.StartsWith("Q_"))
                type = type.Substring(2);
            return PQ_Manager.GetPropertyTypeDesc(type);
        }

        private static bool IsComputed(string type)
        {
            return type == "Q_CD_LENGTH" || type == "Q_CD_AREA" || type == "Q_CD_VOLUME";
        }

        private double ComputedValue(string type)
        {
            // Called only for types that pass IsComputed: Q_CD_LENGTH gives pqm.Lung, Q_CD_AREA
            // gives pqm.Area, and any other type gives pqm.Volume.
            return type == "Q_CD_LENGTH" ? pqm.Lung : type == "Q_CD_AREA" ? pqm.Area : pqm.Volume;
        }

        private string ValueText(string field)
        {
            object value = curSet is PropertySet ? ((PropertySet)curSet).Values[field].Value : ((QuantitySet)curSet).Values[field].Value;
            // The invariant culture makes 2.5 show as "2.5" whatever the user's locale; a null
            // value shows as an empty cell.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a cell without the CellValueChanged handler acting on it.
        /// </summary>
        private void SetCell(DataGridViewCell cell, object value)
        {
            filling = true;
            cell.Value = value;
            filling = false;
        }

        private void Dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // A negative RowIndex means the header row; with no set selected there is nothing to
            // update.
            if (filling || e.RowIndex < 0 || curSet == null)
                return;
            DataGridViewRow row = dgv.Rows[e.RowIndex];
            string field = (string)row.Tag;
            if (e.ColumnIndex == c_value.Index)
                SetValue(row, field);
            else if (e.ColumnIndex == c_extend.Index && curSet is PropertySet)
                ((PropertySet)curSet).Values[field].Extend = Equals(row.Cells[c_extend.Index].Value, true);
            else if (e.ColumnIndex == c_name.Index)
                RenameField(row, field);
            else if (e.ColumnIndex == c_type.Index)
            {
                string type = Convert.ToString(row.Cells[c_type.Index].Value);
                // A retype keeps the key, so the field name is passed as both the old and the new
                // name.
                ChangeField(field, field, type);
                SetCell(row.Cells[c_desc.Index], TypeDesc(type));
            }
        }

        /// <summary>
        /// Stores the typed text as the field's value, converted to the type of the field. A value
        /// that its type refuses is reported and the cell shows the old value again.
        /// </summary>
        private void SetValue(DataGridViewRow row, string field)
        {
            string type = Fields(curSet)[field];
            string text = Convert.ToString(row.Cells[c_value.Index].Value).Trim();
            Type valueType = curSet is PropertySet ? PQ_Manager.GetPropertyType(type) : pqm.GetQuantityType(type);
            object value = null;
            // Empty text stores null and so clears the value; it skips both validation and
            // parsing.
            if (text != "")
            {
                // Property values must first pass PQ_Manager's validity check, while quantities
                // are only parsed.
                if (curSet is QuantitySet || PQ_Manager.unmgdIsPropertyValid(type, text))
                    value = Parse(text, valueType);
                if (value == null)
                {
                    MessageBox.Show(diz.TrMsg("Valore non valido per il tipo ") + type, Text);
                    SetCell(row.Cells[c_value.Index], ValueText(field));
                    return;
                }
            }
            if (curSet is PropertySet)
            {
                var pv = ((PropertySet)curSet).Values[field];
                pv.Value = value;
                // A cleared property value keeps its previous Type.
                if (value != null)
                    pv.Type = valueType;
            }
            else
                ((QuantitySet)curSet).Values[field].Value = value;
            // The cell is rewritten from the stored value, so "3,5" typed for a double shows as
            // "3.5".
            SetCell(row.Cells[c_value.Index], ValueText(field));
        }

        /// <summary>Converts to int or double, with '.' or ',' as decimal separator; null if it can't.</summary>
        private static object Parse(string text, Type type)
        {
            int i;
            double d;
            if (type == typeof(int))
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? (object)i : null;
            if (type == typeof(double))
                return double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : null;
            return text;
        }

        private void RenameField(DataGridViewRow row, string field)
        {
            string name = Convert.ToString(row.Cells[c_name.Index].Value).Trim();
            if (name == field)
                return;
            // A name that is empty or already in the set is refused, and the cell shows the old
            // name again.
            if (name == "" || Fields(curSet).ContainsKey(name))
            {
                MessageBox.Show(diz.TrMsg("Nome del campo vuoto o già presente!"), Text);
                SetCell(row.Cells[c_name.Index], field);
                return;
            }
            ChangeField(field, name, Fields(curSet)[field]);
            // The Tag moves to the new key, so later edits on this row find the field.
            row.Tag = name;
        }

        /// <summary>
        /// Renames or retypes a field of the current set, keeping the order of the fields. The
        /// value follows the new key and takes the new type.
        /// </summary>
        private void ChangeField(string field, string name, string type)
        {
            // RecordChange runs first because it reads the field's old type from the dictionary
            // before Rekey replaces it.
            RecordChange(field, name, type);
            if (curSet is PropertySet)
            {
                var ps = (PropertySet)curSet;
                ps.Properties = Rekey(ps.Properties, field, name, type);
                // The value is read under the old key before its dictionary is rebuilt, then
                // carried over to the new key with its Type changed.
                var pv = ps.Values[field];
                pv.Type = PQ_Manager.GetPropertyType(type);
                ps.Values = Rekey(ps.Values, field, name, pv);
            }
            else
            {
                var qs = (QuantitySet)curSet;
                qs.Quantities = Rekey(qs.Quantities, field, name, type);
                qs.Values = Rekey(qs.Values, field, name, qs.Values[field]);
            }
        }

        /// <summary>
        /// Builds a new dictionary with key replaced by newKey and its value by newValue. If newKey
        /// is already another key, Add throws, which is why RenameField rejects names that are
        /// taken.
        /// </summary>
        private static Dictionary<string, T> Rekey<T>(Dictionary<string, T> dict, string key, string newKey, T newValue)
        {
            var result = new Dictionary<string, T>();
            foreach (var kv in dict)
                result.Add(kv.Key == key ? newKey : kv.Key, kv.Key == key ? newValue : kv.Value);
            return result;
        }

        /// <summary>
        /// Records the rename, retype or (with name null) deletion of a field that the set had when
        /// the form opened, in the form its XData stores it: "Name|IfcType" for psets, the bare name
        /// for qsets. A later edit of the same field updates its record.
        /// </summary>
        private void RecordChange(string field, string name, string type)
        {
            var added = AddedFields(curSet);
            bool pset = curSet is PropertySet;
            // A new set, or a field added in this form, has no stored state to migrate, so only
            // addedFields is updated: a rename moves the name, and a deletion drops it.
            if ((pset ? ((PropertySet)curSet).PreEditName : ((QuantitySet)curSet).PreEditName) == "" || added.Contains(field))
            {
                if (added.Remove(field) && name != null)
                    added.Add(name);
                return;
            }
            string oldType = Fields(curSet)[field];
            string current = pset ? field + "|" + oldType : field;
            var changes = pset ? ((PropertySet)curSet).Changes : ((QuantitySet)curSet).Changes;
            // Matching on ModifiedField collapses repeated edits into one record. For example,
            // pset field Height|TypeA renamed to H gives Original Height|TypeA and Modified
            // H|TypeA; a later retype to TypeB finds that record and sets Modified to H|TypeB and
            // ModifiedType to TypeB.
            var change = changes.FirstOrDefault(t => t.ModifiedField == current);
            if (change == null)
            {
                change = new FieldChange { OriginalField = current, OriginalType = oldType };
                changes.Add(change);
            }
            change.ModifiedField = name == null ? null : pset ? name + "|" + type : name;
            change.ModifiedType = name == null ? null : type;
        }

        private void b_addField_Click(object sender, EventArgs e)
        {
            if (!IsEditable())
                return;
            var fields = Fields(curSet);
            string name;
            int n = 1;
            do
                name = "NuovoCampo" + n++;
            while (fields.ContainsKey(name));
            // New fields are named NuovoCampo1, NuovoCampo2 and so on, skipping any name taken,
            // and get the first type of TypeNames.
            string type = TypeNames()[0];
            if (curSet is PropertySet)
            {
                ((PropertySet)curSet).Properties.Add(name, type);
                ((PropertySet)curSet).Values.Add(name, new PropertyValue { Type = PQ_Manager.GetPropertyType(type) });
            }
            else
            {
                ((QuantitySet)curSet).Quantities.Add(name, type);
                ((QuantitySet)curSet).Values.Add(name, new QuantityValue());
            }
            // Marking the field as added keeps RecordChange from logging its later renames and
            // retypes, and its deletion.
            AddedFields(curSet).Add(name);
            filling = true;
            AddRow(name, type);
            filling = false;
        }

        private void b_delField_Click(object sender, EventArgs e)
        {
            if (!IsEditable() || dgv.CurrentRow == null)
                return;
            DataGridViewRow row = dgv.CurrentRow;
            string field = (string)row.Tag;
            // The deletion is recorded before the field leaves the dictionary, because
            // RecordChange reads its type from there.
            RecordChange(field, null, null);
            if (curSet is PropertySet)
            {
                ((PropertySet)curSet).Properties.Remove(field);
                ((PropertySet)curSet).Values.Remove(field);
            }
            else
            {
                ((QuantitySet)curSet).Quantities.Remove(field);
                ((QuantitySet)curSet).Values.Remove(field);
            }
            filling = true;
            // Removing the row can move the current cell, so filling is raised while it happens.
            dgv.Rows.Remove(row);
            filling = false;
        }
        #endregion
    }
}
