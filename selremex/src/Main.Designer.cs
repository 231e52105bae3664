namespace selremex
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbMATLABVersion;
        private System.Windows.Forms.CheckBox ckbUseSameMH;
        private System.Windows.Forms.GroupBox gbMirorixVersionSelect;
        private System.Windows.Forms.RadioButton rdbUseMHDir;
        private System.Windows.Forms.RadioButton rdbDisabled;
        private System.Windows.Forms.HelpProvider versionselectorHelp;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel pn1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbMATLABVersion = new System.Windows.Forms.ComboBox();
            this.ckbUseSameMH = new System.Windows.Forms.CheckBox();
            this.gbMirorixVersionSelect = new System.Windows.Forms.GroupBox();
            this.pn1 = new System.Windows.Forms.Panel();
            this.rdbUseMHDir = new System.Windows.Forms.RadioButton();
            this.rdbDisabled = new System.Windows.Forms.RadioButton();
            this.versionselectorHelp = new System.Windows.Forms.HelpProvider();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnOK = new System.Windows.Forms.Button();
            this.gbMirorixVersionSelect.SuspendLayout();
            this.pn1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(111, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "MATLAB Version";
            // 
            // cmbMATLABVersion
            // 
            this.cmbMATLABVersion.FormattingEnabled = true;
            this.versionselectorHelp.SetHelpKeyword(this.cmbMATLABVersion, "MATLABVersionCombo.html");
            this.versionselectorHelp.SetHelpNavigator(this.cmbMATLABVersion, System.Windows.Forms.HelpNavigator.Topic);
            this.versionselectorHelp.SetHelpString(this.cmbMATLABVersion, "MATLAB version to which to attach the selected MiroRix toolbox");
            this.cmbMATLABVersion.Location = new System.Drawing.Point(12, 28);
            this.cmbMATLABVersion.Name = "cmbMATLABVersion";
            this.versionselectorHelp.SetShowHelp(this.cmbMATLABVersion, true);
            this.cmbMATLABVersion.Size = new System.Drawing.Size(355, 21);
            this.cmbMATLABVersion.TabIndex = 1;
            this.toolTip1.SetToolTip(this.cmbMATLABVersion, "MATLAB version to which to attach the selected MiroRix toolbox");
            // 
            // ckbUseSameMH
            // 
            this.ckbUseSameMH.AutoSize = true;
            this.versionselectorHelp.SetHelpKeyword(this.ckbUseSameMH, "SelectAllCheck.html");
            this.versionselectorHelp.SetHelpNavigator(this.ckbUseSameMH, System.Windows.Forms.HelpNavigator.Topic);
            this.versionselectorHelp.SetHelpString(this.ckbUseSameMH, "If checked, the selected MiroRix toolbox will be attached to all installed versions of MATLAB.");
            this.ckbUseSameMH.Location = new System.Drawing.Point(12, 55);
            this.ckbUseSameMH.Name = "ckbUseSameMH";
            this.versionselectorHelp.SetShowHelp(this.ckbUseSameMH, true);
            this.ckbUseSameMH.Size = new System.Drawing.Size(285, 17);
            this.ckbUseSameMH.TabIndex = 2;
            this.ckbUseSameMH.Text = "Use same MiroRix Toolbox for all MATLAB versions";
            this.toolTip1.SetToolTip(this.ckbUseSameMH, "If checked, the selected MiroRix toolbox will be attached to all installed versions of MATLAB.");
            this.ckbUseSameMH.UseVisualStyleBackColor = true;
            this.ckbUseSameMH.CheckedChanged += new System.EventHandler(this.ckbUseSameMH_CheckedChanged);
            // 
            // gbMirorixVersionSelect
            // 
            this.gbMirorixVersionSelect.AccessibleRole = System.Windows.Forms.AccessibleRole.SplitButton;
            this.gbMirorixVersionSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbMirorixVersionSelect.Controls.Add(this.pn1);
            this.versionselectorHelp.SetHelpString(this.gbMirorixVersionSelect, "The list of known MiroRix installations.");
            this.gbMirorixVersionSelect.Location = new System.Drawing.Point(12, 78);
            this.gbMirorixVersionSelect.Name = "gbMirorixVersionSelect";
            this.versionselectorHelp.SetShowHelp(this.gbMirorixVersionSelect, true);
            this.gbMirorixVersionSelect.Size = new System.Drawing.Size(355, 365);
            this.gbMirorixVersionSelect.TabIndex = 3;
            this.gbMirorixVersionSelect.TabStop = false;
            this.gbMirorixVersionSelect.Text = "Select MiroRix Toolbox Version";
            this.toolTip1.SetToolTip(this.gbMirorixVersionSelect, "The list of known MiroRix installations.");
            // 
            // pn1
            // 
            this.pn1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pn1.AutoScroll = true;
            this.pn1.AutoScrollMargin = new System.Drawing.Size(0, 10);
            this.pn1.Controls.Add(this.rdbUseMHDir);
            this.pn1.Controls.Add(this.rdbDisabled);
            this.pn1.Location = new System.Drawing.Point(9, 13);
            this.pn1.Name = "pn1";
            this.pn1.Size = new System.Drawing.Size(316, 335);
            this.pn1.TabIndex = 3;
            // 
            // rdbUseMHDir
            // 
            this.rdbUseMHDir.AutoSize = true;
            this.rdbUseMHDir.Location = new System.Drawing.Point(10, 40);
            this.rdbUseMHDir.Name = "rdbUseMHDir";
            this.rdbUseMHDir.Size = new System.Drawing.Size(240, 17);
            this.rdbUseMHDir.TabIndex = 2;
            this.rdbUseMHDir.TabStop = true;
            this.rdbUseMHDir.Text = "Use MIRORIX_DIR Environment Variable";
            this.toolTip1.SetToolTip(this.rdbUseMHDir, "The environment variable MIRORIX_DIR will be used to locate the MiroRix version used when the selected MATLAB version starts.");
            this.rdbUseMHDir.UseVisualStyleBackColor = true;
            // 
            // rdbDisabled
            // 
            this.rdbDisabled.AutoSize = true;
            this.rdbDisabled.Location = new System.Drawing.Point(10, 20);
            this.rdbDisabled.Name = "rdbDisabled";
            this.rdbDisabled.Size = new System.Drawing.Size(66, 17);
            this.rdbDisabled.TabIndex = 1;
            this.rdbDisabled.TabStop = true;
            this.rdbDisabled.Text = "Disabled";
            this.toolTip1.SetToolTip(this.rdbDisabled, "MiroRix toolbox will be disabled from the selected MATLAB version.");
            this.rdbDisabled.UseVisualStyleBackColor = true;
            // 
            // versionselectorHelp
            // 
            this.versionselectorHelp.HelpNamespace = "selremex.chm";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(139, 452);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(103, 25);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.toolTip1.SetToolTip(this.btnOK, "Close MiroRix Version Selector.");
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(382, 483);
            this.Controls.Add(this.gbMirorixVersionSelect);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.ckbUseSameMH);
            this.Controls.Add(this.cmbMATLABVersion);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.HelpButton = true;
            this.versionselectorHelp.SetHelpKeyword(this, "index.html");
            this.versionselectorHelp.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Main";
            this.versionselectorHelp.SetShowHelp(this, true);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MiroRix Version Selector";
            this.TopMost = true;
            this.gbMirorixVersionSelect.ResumeLayout(false);
            this.pn1.ResumeLayout(false);
            this.pn1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
