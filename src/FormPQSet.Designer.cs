namespace Quatania.CDBIM_PQ_Set
{
    partial class FormPQSet
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.l_class = new System.Windows.Forms.Label();
            this.cb_class = new System.Windows.Forms.ComboBox();
            this.chk_multi = new System.Windows.Forms.CheckBox();
            this.b_ids = new System.Windows.Forms.Button();
            this.tv = new System.Windows.Forms.TreeView();
            this.b_addPset = new System.Windows.Forms.Button();
            this.b_addQset = new System.Windows.Forms.Button();
            this.b_delSet = new System.Windows.Forms.Button();
            this.l_name = new System.Windows.Forms.Label();
            this.tb_name = new System.Windows.Forms.TextBox();
            this.dgv = new System.Windows.Forms.DataGridView();
            this.c_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_desc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.c_extend = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.b_addField = new System.Windows.Forms.Button();
            this.b_delField = new System.Windows.Forms.Button();
            this.b_selEnt = new System.Windows.Forms.Button();
            this.b_ok = new System.Windows.Forms.Button();
            this.b_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            this.SuspendLayout();
            // 
            // l_class
            // 
            this.l_class.AutoSize = true;
            this.l_class.Location = new System.Drawing.Point(12, 14);
            this.l_class.Name = "l_class";
            this.l_class.Text = "Classe IFC:";
            // 
            // cb_class
            // 
            this.cb_class.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_class.Location = new System.Drawing.Point(100, 10);
            this.cb_class.Name = "cb_class";
            this.cb_class.Size = new System.Drawing.Size(250, 21);
            this.cb_class.TabIndex = 0;
            // 
            // chk_multi
            // 
            this.chk_multi.AutoSize = true;
            this.chk_multi.Location = new System.Drawing.Point(12, 12);
            this.chk_multi.Name = "chk_multi";
            this.chk_multi.TabIndex = 1;
            this.chk_multi.Text = "Estendi i valori ad altri oggetti";
            this.chk_multi.UseVisualStyleBackColor = true;
            // 
            // b_ids
            // 
            this.b_ids.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.b_ids.Location = new System.Drawing.Point(640, 8);
            this.b_ids.Name = "b_ids";
            this.b_ids.Size = new System.Drawing.Size(120, 25);
            this.b_ids.TabIndex = 2;
            this.b_ids.Text = "Importa da IDS";
            this.b_ids.UseVisualStyleBackColor = true;
            // 
            // tv
            // 
            this.tv.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.tv.HideSelection = false;
            this.tv.Location = new System.Drawing.Point(12, 40);
            this.tv.Name = "tv";
            this.tv.Size = new System.Drawing.Size(240, 380);
            this.tv.TabIndex = 3;
            // 
            // b_addPset
            // 
            this.b_addPset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_addPset.Location = new System.Drawing.Point(12, 426);
            this.b_addPset.Name = "b_addPset";
            this.b_addPset.Size = new System.Drawing.Size(78, 25);
            this.b_addPset.TabIndex = 4;
            this.b_addPset.Text = "Nuovo Pset";
            this.b_addPset.UseVisualStyleBackColor = true;
            // 
            // b_addQset
            // 
            this.b_addQset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_addQset.Location = new System.Drawing.Point(93, 426);
            this.b_addQset.Name = "b_addQset";
            this.b_addQset.Size = new System.Drawing.Size(78, 25);
            this.b_addQset.TabIndex = 5;
            this.b_addQset.Text = "Nuovo Qset";
            this.b_addQset.UseVisualStyleBackColor = true;
            // 
            // b_delSet
            // 
            this.b_delSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_delSet.Location = new System.Drawing.Point(174, 426);
            this.b_delSet.Name = "b_delSet";
            this.b_delSet.Size = new System.Drawing.Size(78, 25);
            this.b_delSet.TabIndex = 6;
            this.b_delSet.Text = "Elimina set";
            this.b_delSet.UseVisualStyleBackColor = true;
            // 
            // l_name
            // 
            this.l_name.AutoSize = true;
            this.l_name.Location = new System.Drawing.Point(262, 43);
            this.l_name.Name = "l_name";
            this.l_name.Text = "Nome:";
            // 
            // tb_name
            // 
            this.tb_name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_name.Location = new System.Drawing.Point(310, 40);
            this.tb_name.Name = "tb_name";
            this.tb_name.Size = new System.Drawing.Size(450, 20);
            this.tb_name.TabIndex = 7;
            // 
            // dgv
            // 
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToDeleteRows = false;
            this.dgv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgv.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.c_name,
            this.c_type,
            this.c_desc,
            this.c_value,
            this.c_extend});
            this.dgv.Location = new System.Drawing.Point(262, 70);
            this.dgv.MultiSelect = false;
            this.dgv.Name = "dgv";
            this.dgv.RowHeadersVisible = false;
            this.dgv.Size = new System.Drawing.Size(498, 350);
            this.dgv.TabIndex = 8;
            // 
            // c_name
            // 
            this.c_name.HeaderText = "Nome";
            this.c_name.Name = "c_name";
            // 
            // c_type
            // 
            this.c_type.HeaderText = "Tipo";
            this.c_type.Name = "c_type";
            // 
            // c_desc
            // 
            this.c_desc.HeaderText = "Descrizione tipo";
            this.c_desc.Name = "c_desc";
            this.c_desc.ReadOnly = true;
            // 
            // c_value
            // 
            this.c_value.HeaderText = "Valore";
            this.c_value.Name = "c_value";
            // 
            // c_extend
            // 
            this.c_extend.FillWeight = 40F;
            this.c_extend.HeaderText = "Estendi";
            this.c_extend.Name = "c_extend";
            this.c_extend.Visible = false;
            // 
            // b_addField
            // 
            this.b_addField.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_addField.Location = new System.Drawing.Point(262, 426);
            this.b_addField.Name = "b_addField";
            this.b_addField.Size = new System.Drawing.Size(100, 25);
            this.b_addField.TabIndex = 9;
            this.b_addField.Text = "Nuovo campo";
            this.b_addField.UseVisualStyleBackColor = true;
            // 
            // b_delField
            // 
            this.b_delField.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_delField.Location = new System.Drawing.Point(366, 426);
            this.b_delField.Name = "b_delField";
            this.b_delField.Size = new System.Drawing.Size(100, 25);
            this.b_delField.TabIndex = 10;
            this.b_delField.Text = "Elimina campo";
            this.b_delField.UseVisualStyleBackColor = true;
            // 
            // b_selEnt
            // 
            this.b_selEnt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_selEnt.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.b_selEnt.Location = new System.Drawing.Point(12, 465);
            this.b_selEnt.Name = "b_selEnt";
            this.b_selEnt.Size = new System.Drawing.Size(200, 28);
            this.b_selEnt.TabIndex = 11;
            this.b_selEnt.Text = "Salva e seleziona altro oggetto";
            this.b_selEnt.UseVisualStyleBackColor = true;
            // 
            // b_ok
            // 
            this.b_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.b_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.b_ok.Location = new System.Drawing.Point(604, 465);
            this.b_ok.Name = "b_ok";
            this.b_ok.Size = new System.Drawing.Size(75, 28);
            this.b_ok.TabIndex = 12;
            this.b_ok.Text = "OK";
            this.b_ok.UseVisualStyleBackColor = true;
            // 
            // b_cancel
            // 
            this.b_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_cancel.Location = new System.Drawing.Point(685, 465);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(75, 28);
            this.b_cancel.TabIndex = 13;
            this.b_cancel.Text = "Annulla";
            this.b_cancel.UseVisualStyleBackColor = true;
            // 
            // FormPQSet
            // 
            this.CancelButton = this.b_cancel;
            this.ClientSize = new System.Drawing.Size(772, 505);
            this.Controls.Add(this.l_class);
            this.Controls.Add(this.cb_class);
            this.Controls.Add(this.chk_multi);
            this.Controls.Add(this.b_ids);
            this.Controls.Add(this.tv);
            this.Controls.Add(this.b_addPset);
            this.Controls.Add(this.b_addQset);
            this.Controls.Add(this.b_delSet);
            this.Controls.Add(this.l_name);
            this.Controls.Add(this.tb_name);
            this.Controls.Add(this.dgv);
            this.Controls.Add(this.b_addField);
            this.Controls.Add(this.b_delField);
            this.Controls.Add(this.b_selEnt);
            this.Controls.Add(this.b_ok);
            this.Controls.Add(this.b_cancel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimizeBox = false;
            this.Name = "FormPQSet";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Property e Quantity Set";
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label l_class;
        private System.Windows.Forms.ComboBox cb_class;
        private System.Windows.Forms.CheckBox chk_multi;
        private System.Windows.Forms.Button b_ids;
        private System.Windows.Forms.TreeView tv;
        private System.Windows.Forms.Button b_addPset;
        private System.Windows.Forms.Button b_addQset;
        private System.Windows.Forms.Button b_delSet;
        private System.Windows.Forms.Label l_name;
        private System.Windows.Forms.TextBox tb_name;
        private System.Windows.Forms.DataGridView dgv;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_name;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_type;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_desc;
        private System.Windows.Forms.DataGridViewTextBoxColumn c_value;
        private System.Windows.Forms.DataGridViewCheckBoxColumn c_extend;
        private System.Windows.Forms.Button b_addField;
        private System.Windows.Forms.Button b_delField;
        private System.Windows.Forms.Button b_selEnt;
        private System.Windows.Forms.Button b_ok;
        private System.Windows.Forms.Button b_cancel;
    }
}
