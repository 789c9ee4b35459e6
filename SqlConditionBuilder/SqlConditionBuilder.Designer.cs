namespace SqlConditionBuilder
{
    partial class SqlConditionBuilder
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.LinkLabel lnAddCondition;
        private System.Windows.Forms.GroupBox grpSubItems;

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
            this.lnAddCondition = new System.Windows.Forms.LinkLabel();
            this.grpSubItems = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // lnAddCondition
            // 
            this.lnAddCondition.AutoSize = true;
            this.lnAddCondition.Location = new System.Drawing.Point(3, 51);
            this.lnAddCondition.Name = "lnAddCondition";
            this.lnAddCondition.Size = new System.Drawing.Size(72, 13);
            this.lnAddCondition.TabIndex = 0;
            this.lnAddCondition.TabStop = true;
            this.lnAddCondition.Text = "Add condition";
            this.lnAddCondition.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnAddCondition_LinkClicked);
            // 
            // grpSubItems
            // 
            this.grpSubItems.Location = new System.Drawing.Point(6, 4);
            this.grpSubItems.Name = "grpSubItems";
            this.grpSubItems.Size = new System.Drawing.Size(200, 44);
            this.grpSubItems.TabIndex = 1;
            this.grpSubItems.TabStop = false;
            this.grpSubItems.Visible = false;
            // 
            // SqlConditionBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpSubItems);
            this.Controls.Add(this.lnAddCondition);
            this.Name = "SqlConditionBuilder";
            this.Size = new System.Drawing.Size(217, 77);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
