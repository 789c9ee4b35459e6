namespace SqlConditionBuilder
{
    partial class GroupOfConditionItems
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpSubItems;
        private System.Windows.Forms.LinkLabel lnkLogical;
        private System.Windows.Forms.ComboBox cmbLogical;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpSubItems = new System.Windows.Forms.GroupBox();
            this.lnkLogical = new System.Windows.Forms.LinkLabel();
            this.cmbLogical = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // grpSubItems
            // 
            this.grpSubItems.Location = new System.Drawing.Point(4, 4);
            this.grpSubItems.Name = "grpSubItems";
            this.grpSubItems.Size = new System.Drawing.Size(118, 69);
            this.grpSubItems.TabIndex = 0;
            this.grpSubItems.TabStop = false;
            this.grpSubItems.Visible = false;
            // 
            // lnkLogical
            // 
            this.lnkLogical.AutoSize = true;
            this.lnkLogical.Location = new System.Drawing.Point(4, 80);
            this.lnkLogical.Name = "lnkLogical";
            this.lnkLogical.Size = new System.Drawing.Size(41, 13);
            this.lnkLogical.TabIndex = 1;
            this.lnkLogical.TabStop = true;
            this.lnkLogical.Text = "Logical";
            this.lnkLogical.Visible = false;
            this.lnkLogical.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkLogical_LinkClicked);
            // 
            // cmbLogical
            // 
            this.cmbLogical.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLogical.FormattingEnabled = true;
            this.cmbLogical.Location = new System.Drawing.Point(61, 80);
            this.cmbLogical.Name = "cmbLogical";
            this.cmbLogical.Size = new System.Drawing.Size(39, 21);
            this.cmbLogical.TabIndex = 2;
            this.cmbLogical.Visible = false;
            this.cmbLogical.SelectedIndexChanged += new System.EventHandler(this.cmbLogical_SelectedIndexChanged);
            // 
            // GroupOfConditionItems
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cmbLogical);
            this.Controls.Add(this.lnkLogical);
            this.Controls.Add(this.grpSubItems);
            this.Name = "GroupOfConditionItems";
            this.Size = new System.Drawing.Size(128, 105);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
