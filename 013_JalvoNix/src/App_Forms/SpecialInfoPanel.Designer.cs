namespace JalvoNix.App_Forms
{
    partial class SpecialInfoPanel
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SpecialInfoHeaderLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // SpecialInfoHeaderLabel
            // 
            this.SpecialInfoHeaderLabel.AutoSize = true;
            this.SpecialInfoHeaderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SpecialInfoHeaderLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.SpecialInfoHeaderLabel.Location = new System.Drawing.Point(182, 9);
            this.SpecialInfoHeaderLabel.Name = "SpecialInfoHeaderLabel";
            this.SpecialInfoHeaderLabel.Size = new System.Drawing.Size(0, 15);
            this.SpecialInfoHeaderLabel.TabIndex = 0;
            // 
            // SpecialInfoPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.SpecialInfoHeaderLabel);
            this.Name = "SpecialInfoPanel";
            this.Size = new System.Drawing.Size(466, 307);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label SpecialInfoHeaderLabel;
    }
}
