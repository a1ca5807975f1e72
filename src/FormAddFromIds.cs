/*
 * Shows a dialog that turns the property groups read from an IDS into property sets and quantity
 * sets. InitTree builds a four-level tree: a root named after the IDS, one node per set, one node
 * per property, and a leaf holding that property's data type. A set node's ImageIndex records
 * whether it is a property or a quantity set, and set and field nodes keep a bool include flag in
 * Tag. StyleNodePQset keeps colour, font and that flag together, and ValidateDataType checks and
 * normalizes the type leaf against the current set kind. The context-menu handlers switch a set's
 * kind or include flag, AfterSelect explains a node by its colour, and the OK handler turns the
 * included nodes into PropertySet and QuantitySet objects in Pset and Qset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Quatania.CDTranslatorMgd;

namespace Quatania.CDBIM_PQ_Set
{
    public partial class FormAddFromIds : Form
    {
        /// <summary>
        /// Used through TrMsg to translate the captions and messages the dialog shows.
        /// </summary>
        private IDizionarioMgd diz;
        /// <summary>
        /// Keyed by set name: each key becomes one level-1 node, and each Property in its list
        /// becomes a level-2 node beneath it.
        /// </summary>
        private Dictionary<string, List<QuataniaIng.IDSDomain.Entities.Property>> idsProps;
        private String idsName = "";
        /// <summary>
        /// Level-0 node whose children Ok_Click walks, so InitTree must have set it before OK is
        /// pressed.
        /// </summary>
        TreeNode root = null;

        /// <summary>
        /// Output lists filled by Ok_Click; they are appended to and never cleared here.
        /// </summary>
        public List<PropertySet> Pset { get; set; } = new List<PropertySet>();
        public List<QuantitySet> Qset { get; set; } = new List<QuantitySet>();

        /// <summary>
        /// Type names accepted in property sets, compared case-insensitively by ValidateDataType.
        /// </summary>
        List<string> pTypes = new List<string>();
        /// <summary>
        /// qTypes and cd_qTypes are parallel lists: Ok_Click maps an entry of one to the entry at
        /// the same index of the other, so both must keep the same order and length.
        /// </summary>
        List<string> qTypes = new List<string>();
        List<string> cd_qTypes = new List<string>();

        public FormAddFromIds(IDizionarioMgd _diz, Dictionary<string, List<QuataniaIng.IDSDomain.Entities.Property>> _idsProps, string _idsName)
        {
            // The designer controls must exist before their captions are translated and the tree
            // is filled.
            InitializeComponent();

            this.diz = _diz;
            this.idsProps = _idsProps;
            this.idsName = _idsName;

            this.pTypes = PQ_Manager.PropertyInfos.Select(t => t.TypeName).ToList();
            // For example, IfcQuantityVolume at index 3 maps to Q_VOLUME at index 3.
            qTypes.AddRange(new List<string> { "IfcQuantityArea", "IfcQuantityCount", "IfcQuantityLength", "IfcQuantityVolume", "IfcQuantityWeight" });
            cd_qTypes.AddRange(new List<string> { "Q_AREA", "Q_COUNT", "Q_LENGTH", "Q_VOLUME", "Q_WEIGHT" });

            // The designer texts serve as translation keys; the OK button keeps its caption.
            this.Text = diz.TrMsg(this.Text);
            this.b_cancel.Text = this.diz.TrMsg(this.b_cancel.Text);

            this.l_info.Text = this.diz.TrMsg("Tasto destro mouse per le opzioni");

            // The tree is built before the handlers below are attached, so none of them runs while
            // it is filled.
            InitTree();

            this.tv.NodeMouseClick += Tv_NodeMouseClick;
            this.tsmi_changePQ.Click += tsmi_changePQ_Click;
            this.tsmi_importa.Click += tsmi_importa_Click;
            tv.AfterSelect += Tv_AfterSelect;
            this.b_ok.Click += Ok_Click;
        }



        /// <summary>
        /// Shows in l_info why a node looks the way it does, using only its level and the ForeColor
        /// that StyleNodePQset gave it; the root gets an empty label.
        /// </summary>
        private void Tv_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var selNode = e.Node;
            l_info.Text = "";
            if (selNode.Level > 0)
            {
                String typeLabelPQ = "";
                String typeLabel = "";
                // The ImageIndex of the level-1 set node holds the set kind. 1 is a property set
                // and 2 is a quantity set, matching the P.png and Q.png slots in the image list.
                var setNode = selNode;
                // Fields are level 2 and type leaves level 3, so at most two steps reach the set.
                while (setNode.Level > 1)
                    setNode = setNode.Parent;
                if (setNode.ImageIndex == (int)PQ_TYPE.PSET)
                {
                    typeLabelPQ = "PropertySet";
                    typeLabel = diz.TrMsg("Proprietà");
                }
                else if (setNode.ImageIndex > (int)PQ_TYPE.PSET)
                {
                    typeLabelPQ = "QuantitySet";
                    typeLabel = "Quantità";
                }

                // LightGray is checked first because NOT_IMPORT paints the set and all its
                // descendants grey, whatever their validity.
                if(selNode.ForeColor == Color.LightGray)
                {
                    l_info.Text = typeLabelPQ + this.diz.TrMsg(" esclusa dall'importazione");
                }
                else
                {
                    // A set node that is not grey counts as included whatever its colour, so the
                    // red and green checks below apply only to fields and type leaves.
                    if (selNode.Level == 1)
                    {
                        l_info.Text = typeLabelPQ + this.diz.TrMsg(" inclusa nell'importazione");
                    }
                    else
                    {
                        // A field styled NO passes its red to its type leaf, so level 3 gets a
                        // type-specific message.
                        if (selNode.ForeColor == Color.Red)
                        {
                            if(selNode.Level == 2)
                                l_info.Text = typeLabel + this.diz.TrMsg(" non importabile.");
                            else
                                l_info.Text = this.diz.TrMsg("Tipo di dato non importabile");
                        }
                        else
                        {
                            if (selNode.ForeColor == Color.DarkGreen)
                            {
                                if (selNode.Level == 2)
                                    l_info.Text = typeLabel + this.diz.TrMsg(" importabile.");
                                else
                                    l_info.Text = this.diz.TrMsg("Tipo di dato valido");
                            }
                        }
                    }
                }
                
            }

        }

        /// <summary>
        /// After confirmation, converts the selected set between the property and quantity kinds,
        /// then revalidates every field against the new kind.
        /// </summary>
        private void tsmi_changePQ_Click(object sender, EventArgs e)
        {
            TreeNode selTn = tv.SelectedNode;
            // Only set nodes can be converted; the menu is attached only for them.
            if (selTn.Level != 1) return;

            if (selTn.ImageIndex == (int)PQ_TYPE.PSET)
            {
                if (MessageBox.Show(this.diz.TrMsg("I tipi non compatibili con un QuantitySet non potranno essere importati.\nContinuare?"), 
                    "CIVIL Design", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    // The image indices must change before the loop, because ValidateDataType
                    // reads the kind from the parent's ImageIndex.
                    selTn.ImageIndex = (int)PQ_TYPE.QSET;
                    selTn.SelectedImageIndex = (int)PQ_TYPE.QSET;

                    // Fields whose type doesn't fit the new kind turn red with Tag false, so
                    // Ok_Click skips them; for example, an IfcPropertyEnumeratedValue field is not
                    // in qTypes.
                    foreach (TreeNode fieldTn in selTn.Nodes)
                    {
                        if (!ValidateDataType(fieldTn))
                        {
                            StyleNodePQset(fieldTn, NODE_STYLE.NO);
                        }
                        else
                        {
                            StyleNodePQset(fieldTn, NODE_STYLE.OK);
                        }
                    }
                }
            }
            else
            {
                if (MessageBox.Show(this.diz.TrMsg("I tipi non compatibili con un PropertySet non potranno essere importati.\nContinuare?"), 
                    "CIVIL Design", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning) == DialogResult.Yes){
                    // Switching back checks each type against pTypes or the penum_ prefix instead
                    // of qTypes.
                    selTn.ImageIndex = (int)PQ_TYPE.PSET;
                    selTn.SelectedImageIndex = (int)PQ_TYPE.PSET;

                    foreach (TreeNode fieldTn in selTn.Nodes)
                    {
                        if (!ValidateDataType(fieldTn))
                        {
                            StyleNodePQset(fieldTn, NODE_STYLE.NO);
                        }
                        else
                        {
                            StyleNodePQset(fieldTn, NODE_STYLE.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CheckOnClick has already toggled Checked when Click fires, so an unchecked item means
        /// the user has just excluded the set.
        /// </summary>
        private void tsmi_importa_Click(object sender, EventArgs e)
        {
            TreeNode selTn = tv.SelectedNode;
            if (!this.tsmi_importa.Checked)
            {
                // selTn is the set node that Tv_NodeMouseClick selected on the right-click.
                StyleNodePQset(selTn, NODE_STYLE.NOT_IMPORT);
            }
            else
            {
                StyleNodePQset(selTn, NODE_STYLE.IMPORT);
            }
        }

        /// <summary>
        /// The menu is detached on every click and reattached only after a right-click on a set
        /// node, so no other node offers it.
        /// </summary>
        private void Tv_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            tv.ContextMenuStrip = null;
            if (e.Button == MouseButtons.Right)
            {
                if (e.Node.Level == 1)
                {
                    tv.SelectedNode = e.Node;
                    // Mirrors the set's include flag in the checkmark; a missing or non-bool Tag
                    // shows unchecked.
                    this.tsmi_importa.Checked = e.Node.Tag is bool included && included;
                    if (e.Node.ImageIndex == (int)PQ_TYPE.PSET)
                    {
                        this.tsmi_changePQ.Text = this.diz.TrMsg("Converti in QuantitySet");
                    }
                    else
                    {
                        this.tsmi_changePQ.Text = this.diz.TrMsg("Converti in PropertySet");
                    }
                    tv.ContextMenuStrip = cmsTv;
                }
            }
        }

        /// <summary>
        /// Builds the tree from idsProps and styles each field by validating its type under the
        /// set's starting kind.
        /// </summary>
        private void InitTree()
        {
            if (this.root != null) this.root.Nodes.Clear();
            this.root = tv.Nodes.Add("root", this.idsName, 0, 0);

            foreach (var kv_idsProp in idsProps)
            {
                // The starting kind comes from the key: a name beginning with "qto" in any case,
                // such as "Qto_WallBaseQuantities", starts as a quantity set, and any other as a
                // property set.
                int imgQP = kv_idsProp.Key.ToLower().StartsWith("qto") ? (int)PQ_TYPE.QSET : (int)PQ_TYPE.PSET;

                TreeNode tn_idsProp = root.Nodes.Add(kv_idsProp.Key, kv_idsProp.Key, imgQP, imgQP);
                // Every set starts included.
                tn_idsProp.Tag = true;

                foreach (var idsField in kv_idsProp.Value)
                {
                    TreeNode tn_field = tn_idsProp.Nodes.Add(idsField.QBaseName(), idsField.QBaseName(), 3, 3);
                    // The type leaf must be the field's first child, since ValidateDataType and
                    // Ok_Click read Nodes[0].
                    tn_field.Nodes.Add("datatype", idsField.DataType, 5, 5);

                    if (ValidateDataType(tn_field))
                    {
                        StyleNodePQset(tn_field, NODE_STYLE.OK);
                    }
                    else
                    {
                        StyleNodePQset(tn_field, NODE_STYLE.NO);
                    }
                }
            }
            this.tv.ExpandAll();
        }



        private enum PQ_TYPE
        {
            PSET = 1,
            QSET = 2
        }
        private enum NODE_STYLE
        {
            OK,
            NO,
            NOT_IMPORT,
            IMPORT
        }
        /// <summary>
        /// Applies one of four styles to a node and stores the matching include flag in its Tag;
        /// IMPORT restores a set by revalidating each field, while the other styles copy colour and
        /// font to children and grandchildren.
        /// </summary>
        private void StyleNodePQset(TreeNode nodePQset, NODE_STYLE style)
        {
            bool inc = true;
            var color = Color.Black;
            var fontstyle = System.Drawing.FontStyle.Regular;

            switch (style)
            {
                case NODE_STYLE.NO:
                    inc = false;
                    color = Color.Red;
                    fontstyle = System.Drawing.FontStyle.Italic;
                    break;
                case NODE_STYLE.OK:
                    inc = true;
                    color = Color.DarkGreen;
                    fontstyle = System.Drawing.FontStyle.Regular;
                    break;
                case NODE_STYLE.NOT_IMPORT:
                    inc = false;
                    color = Color.LightGray;
                    fontstyle = System.Drawing.FontStyle.Italic;
                    break;
                case NODE_STYLE.IMPORT:
                    inc = true;
                    color = Color.Black;
                    fontstyle = System.Drawing.FontStyle.Regular;
                    break;
            }

            nodePQset.ForeColor = color;
            nodePQset.NodeFont = new Font(tv.Font, fontstyle);

            // Re-including a set doesn't paint it all black: each field is recoloured red or green
            // by its type and gets its Tag recomputed, so invalid fields come back excluded.
            if (style == NODE_STYLE.IMPORT)
            {
                foreach (TreeNode fieldTn in nodePQset.Nodes)
                {
                    if (!ValidateDataType(fieldTn))
                    {
                        StyleNodePQset(fieldTn, NODE_STYLE.NO);
                    }
                    else
                    {
                        StyleNodePQset(fieldTn, NODE_STYLE.OK);
                    }
                }
                nodePQset.Tag = inc;
                return;
            }



            // Children's Tags are left untouched here, so for NOT_IMPORT only the set's false Tag
            // keeps Ok_Click from reading its fields; when the node is a field, this loop reaches
            // its type leaf.
            foreach (TreeNode TnField in nodePQset.Nodes)
            {
                TnField.ForeColor = color;
                TnField.NodeFont = new Font(tv.Font, fontstyle);
                foreach (TreeNode TnFieldDef in TnField.Nodes)
                {
                    TnFieldDef.ForeColor = color;
                    TnFieldDef.NodeFont = new Font(tv.Font, fontstyle);
                }
            }
            nodePQset.Tag = inc;
        }

        /// <summary>
        /// Returns whether a field's type fits the kind of its parent set and, on a match, rewrites
        /// the type leaf with the canonical spelling that Ok_Click stores.
        /// </summary>
        private bool ValidateDataType(TreeNode field)
        {
            bool valid = false;
            // Only field nodes are checked; any other level counts as invalid.
            if (field.Level != 2) return valid;

            int pqImg = field.Parent.ImageIndex;

            if (pqImg == (int)PQ_TYPE.PSET)
            {
                var datatype = field.Nodes[0].Text.ToLower();
                var f = pTypes.FirstOrDefault(t => t.ToLower() == datatype);
                if (string.IsNullOrEmpty(f))
                {
                    // In property sets, a type with the penum_ prefix in any case, such as
                    // "PEnum_Status", is stored as IfcPropertyEnumeratedValue; quantity sets
                    // reject it.
                    if (datatype.StartsWith("penum_"))
                    {
                        field.Nodes[0].Text = "IfcPropertyEnumeratedValue";
                        valid = true;
                    }
                    else valid = false;
                }
                else
                {
                    field.Nodes[0].Text = f;
                    valid = true;
                }
            }
            else if (pqImg == (int)PQ_TYPE.QSET)
            {
                // Example: "ifcquantityarea" matches and becomes "IfcQuantityArea", which Ok_Click
                // can then find in qTypes with an exact IndexOf.
                var f = qTypes.FirstOrDefault(t => t.ToLower() == field.Nodes[0].Text.ToLower());
                if (string.IsNullOrEmpty(f))
                {
                    valid = false;
                }
                else
                {
                    field.Nodes[0].Text = f;
                    valid = true;
                }
            }
            return valid;
        }

        /// <summary>
        /// Builds the result sets from the tree; b_ok carries DialogResult.OK, so the dialog closes
        /// after this handler runs.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            foreach (TreeNode Tn_idsProp in root.Nodes)
            {
                // Excluded sets are skipped; an included set is added even when none of its fields
                // are.
                if (Tn_idsProp.Tag != null && (bool)Tn_idsProp.Tag)
                {
                    if (Tn_idsProp.ImageIndex == (int)PQ_TYPE.PSET)
                    {
                        PropertySet pSet = new PropertySet();
                        pSet.Name = Tn_idsProp.Text;
                        pSet.IsCustom = true;
                        foreach (TreeNode Tn_field in Tn_idsProp.Nodes)
                        {
                            // Every field's Tag is a bool set by StyleNodePQset during InitTree;
                            // when field names repeat, only the first is kept.
                            if ((bool)Tn_field.Tag && !pSet.Properties.ContainsKey(Tn_field.Text))
                            {
                                // Stores the normalized type name, and each property gets a new
                                // empty PropertyValue.
                                pSet.Properties.Add(Tn_field.Text, Tn_field.Nodes[0].Text);
                                pSet.Values.Add(Tn_field.Text, new PropertyValue());
                            }
                        }
                        Pset.Add(pSet);
                    }
                    else
                    {
                        QuantitySet qSet = new QuantitySet();
                        qSet.Name = Tn_idsProp.Text;
                        qSet.IsCustom = true;
                        foreach (TreeNode Tn_field in Tn_idsProp.Nodes)
                        {
                            if ((bool)Tn_field.Tag && !qSet.Quantities.ContainsKey(Tn_field.Text))
                            {
                                // Maps the quantity type to its code by index, e.g.
                                // IfcQuantityLength at index 2 becomes Q_LENGTH; a type not found
                                // is dropped.
                                int idx = qTypes.IndexOf(Tn_field.Nodes[0].Text);
                                if (idx != -1)
                                {
                                    string v = cd_qTypes[idx];
                                    qSet.Quantities.Add(Tn_field.Text, v);
                                    qSet.Values.Add(Tn_field.Text, new QuantityValue());
                                }
                            }

                        }
                        Qset.Add(qSet);
                    }
                }
            }
        }
    }
}
