namespace Quatania.CDBIM_PQ_Set
{
    partial class FormAddFromIds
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddFromIds));
            this.sc1 = new System.Windows.Forms.SplitContainer();
            this.tv = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.l_info = new System.Windows.Forms.Label();
            this.b_cancel = new System.Windows.Forms.Button();
            this.b_ok = new System.Windows.Forms.Button();
            this.cmsTv = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmi_changePQ = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmi_importa = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.sc1)).BeginInit();
            this.sc1.Panel1.SuspendLayout();
            this.sc1.Panel2.SuspendLayout();
            this.sc1.SuspendLayout();
            this.cmsTv.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc1
            // 
            this.sc1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.sc1.Location = new System.Drawing.Point(0, 0);
            this.sc1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.sc1.Name = "sc1";
            this.sc1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.sc1.Panel1.Controls.Add(this.tv);
            this.sc1.Panel2.Controls.Add(this.l_info);
            this.sc1.Panel2.Controls.Add(this.b_cancel);
            this.sc1.Panel2.Controls.Add(this.b_ok);
            this.sc1.Size = new System.Drawing.Size(512, 472);
            this.sc1.SplitterDistance = 430;
            this.sc1.SplitterWidth = 5;
            this.sc1.TabIndex = 0;
            // 
            // tv
            // 
            this.tv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv.ImageIndex = 0;
            this.tv.ImageList = this.imageList;
            this.tv.Location = new System.Drawing.Point(0, 0);
            this.tv.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tv.Name = "tv";
            this.tv.SelectedImageIndex = 0;
            this.tv.Size = new System.Drawing.Size(512, 430);
            this.tv.TabIndex = 0;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "IDS.png");
            this.imageList.Images.SetKeyName(1, "P.png");
            this.imageList.Images.SetKeyName(2, "Q.png");
            this.imageList.Images.SetKeyName(3, "field.png");
            this.imageList.Images.SetKeyName(4, "type.png");
            this.imageList.Images.SetKeyName(5, "T.png");
            // 
            // l_info
            // 
            this.l_info.AutoSize = true;
            this.l_info.Location = new System.Drawing.Point(16, 15);
            this.l_info.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.l_info.Name = "l_info";
            this.l_info.Size = new System.Drawing.Size(46, 17);
            this.l_info.TabIndex = 1;
            this.l_info.Text = "label1";
            // 
            // b_cancel
            // 
            this.b_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_cancel.Location = new System.Drawing.Point(424, 7);
            this.b_cancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(76, 30);
            this.b_cancel.TabIndex = 0;
            this.b_cancel.Text = "Annulla";
            this.b_cancel.UseVisualStyleBackColor = true;
            // 
            // b_ok
            // 
            this.b_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.b_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.b_ok.Location = new System.Drawing.Point(333, 7);
            this.b_ok.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.b_ok.Name = "b_ok";
            this.b_ok.Size = new System.Drawing.Size(83, 30);
            this.b_ok.TabIndex = 0;
            this.b_ok.Text = "OK";
            this.b_ok.UseVisualStyleBackColor = true;
            // 
            // cmsTv
            // 
            this.cmsTv.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsTv.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmi_changePQ,
            this.tsmi_importa});
            this.cmsTv.Name = "cms_changePQ";
            this.cmsTv.Size = new System.Drawing.Size(161, 56);
            // 
            // tsmi_changePQ
            // 
            this.tsmi_changePQ.Name = "tsmi_changePQ";
            this.tsmi_changePQ.Size = new System.Drawing.Size(160, 26);
            this.tsmi_changePQ.Text = "Trasforma in";
            // 
            // tsmi_importa
            // 
            this.tsmi_importa.Checked = true;
            this.tsmi_importa.CheckOnClick = true;
            this.tsmi_importa.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmi_importa.Name = "tsmi_importa";
            this.tsmi_importa.Size = new System.Drawing.Size(160, 26);
            this.tsmi_importa.Text = "Importa";
            // 
            // FormAddFromIds
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 472);
            this.Controls.Add(this.sc1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAddFromIds";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Importa da IDS";
            this.sc1.Panel1.ResumeLayout(false);
            this.sc1.Panel2.ResumeLayout(false);
            this.sc1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc1)).EndInit();
            this.sc1.ResumeLayout(false);
            this.cmsTv.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.SplitContainer sc1;
        private System.Windows.Forms.TreeView tv;
        private System.Windows.Forms.Button b_cancel;
        private System.Windows.Forms.Button b_ok;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ContextMenuStrip cmsTv;
        private System.Windows.Forms.ToolStripMenuItem tsmi_changePQ;
        private System.Windows.Forms.ToolStripMenuItem tsmi_importa;
        private System.Windows.Forms.Label l_info;
    }
}
