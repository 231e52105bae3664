/*
 * Lets the user choose, for each installed MATLAB version, which MiroRix toolbox it uses:
 * Disabled, one of the known MiroRix versions, the MIRORIX_DIR environment variable, or a custom
 * folder. The constructor fills the MATLAB combo box from InstallationInfo.MatlabVersions,
 * replaces the designer's radio buttons in pn1 with buttons built in code, and shows the first
 * install's current choice. Radio, browse and checkbox handlers pass each choice to helper
 * methods, which write it through InstallationInfo either for matlabInstallBeingEdited or, when
 * the shared checkbox is on, for every install. That checkbox is stored as a registry value under
 * HKLM. IsStateConsistent checks InstallationInfo.MatlabMiroRixMapping to enable the OK button and
 * can cancel closing; OK then calls Program.DeployLegacyExeConfigs(false) before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;


namespace selremex
{
    public partial class Main : Form
    {
        /// <summary>
        /// These five controls are created by the constructor after pn1 is cleared, so they take
        /// the place of the designer's rdbDisabled and rdbUseMHDir buttons.
        /// </summary>
        private RadioButton btnCustomVersion;
        private RadioButton btnDisabledVersion;
        private RadioButton btnUseMirorixDir;
        private TextBox txtbCustomFolderPath;
        private Button btnCustomerFolderBrowse;
        /// <summary>
        /// Keyed by MiroRix version name, the same key used in InstallationInfo.MiroRixVersions and
        /// in the mapping values, so a handler can go from a clicked button back to its version.
        /// </summary>
        private Dictionary<string, RadioButton> mirorixVersionButtons = new Dictionary<string,RadioButton>();
        /// <summary>
        /// Install whose settings the panel shows and edits while the shared checkbox is off; it
        /// stays null only when no MATLAB install exists, which the helper methods check before
        /// writing.
        /// </summary>
        private MatlabInstall matlabInstallBeingEdited = null;

        public Main()
        {
            // Must run first, because every step below changes or reads the designer's controls.
            InitializeComponent();

            //Get (Remap) installedMatlabVersions to buttons on UI
            if (InstallationInfo.MatlabVersions.Count > 0)
            {
                cmbMATLABVersion.Items.Clear();
                // DropDownList prevents typed text, so SelectedIndex always points at a list
                // position, which cmbMATLABVersion_SelectedIndexChanged maps back to an install by
                // position.
                cmbMATLABVersion.DropDownStyle = ComboBoxStyle.DropDownList;

                foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                {
                    // Items are added in the order MatlabVersions.Values enumerates, so combo
                    // index i stands for the i-th install in that same enumeration.
                    cmbMATLABVersion.Items.Add(matlabInstall.FriendlyName);

                    //Select first version if none are currently being edited.
                    if (matlabInstallBeingEdited == null)
                    {
                        // SelectedIndexChanged has no handler yet, so selecting index 0 here
                        // triggers nothing; the first install's settings are painted at the end of
                        // the constructor.
                        matlabInstallBeingEdited = matlabInstall;
                        cmbMATLABVersion.SelectedIndex = 0;
                    }
                }
            } 
            else
            {
                // With no MATLAB found, matlabInstallBeingEdited stays null, so the
                // SelectMatlabVersion call at the end of the constructor is skipped.
                cmbMATLABVersion.Enabled = false;
                cmbMATLABVersion.Text = "(MATLAB Not Installed)";
                gbMirorixVersionSelect.Enabled = false;
                ckbUseSameMH.Enabled = false;
            }

            //Event handlers are registered after the population above.
            cmbMATLABVersion.SelectedIndexChanged += new EventHandler(cmbMATLABVersion_SelectedIndexChanged);

            //Check and register "Use same MiroRix toolbox for all MATLAB versions" checkbox.
            ckbUseSameMH.CheckedChanged -= new EventHandler(ckbUseSameMH_CheckedChanged);
            // The designer already subscribed ckbUseSameMH_CheckedChanged; removing it here means
            // restoring the saved value neither writes the registry nor reapplies choices, and
            // re-adding it afterwards leaves exactly one subscription.
            if (GetAllUseSameMH())
            {
                // The combo box is locked because in shared mode a choice applies to every
                // install, not only the selected one.
                ckbUseSameMH.Checked = GetAllUseSameMH();
                cmbMATLABVersion.Enabled = false;
            }
            ckbUseSameMH.CheckedChanged += new EventHandler(ckbUseSameMH_CheckedChanged);


            // Removes the designer's two radio buttons; the panel is then sized to the group box
            // minus margins, 355 - 12 = 343 wide and 365 - 15 = 350 high.
            pn1.Controls.Clear();
            pn1.Width = gbMirorixVersionSelect.Width - 12;
            pn1.Height = gbMirorixVersionSelect.Height - 15;

            //Setup UI controls of MiroRix versions.
            #region btnDisabledVersion
            //Add radio button to indicate disabled version.
            int yCoord = 20;
            // Rows are 20 px apart: Disabled at y=20, versions from 40, then MIRORIX_DIR and
            // Custom, then the path row 25 px lower. With 3 versions the versions sit at 40, 60
            // and 80, MIRORIX_DIR at 100, Custom at 120 and the text box at 145.
            btnDisabledVersion = new RadioButton();
            btnDisabledVersion.Text = "Disabled";
            btnDisabledVersion.Location = new System.Drawing.Point(10, yCoord);
            // All buttons in pn1 form one radio group because they share a container, so checking
            // any button unchecks the others and raises CheckedChanged on both.
            btnDisabledVersion.CheckedChanged += new EventHandler(btnDisabledVersion_CheckedChanged);
            // Added before the version buttons so it sits at the top of the panel at y = 20.
            pn1.Controls.Add(btnDisabledVersion);
            toolTip1.SetToolTip(btnDisabledVersion, @"MiroRix will be disabled for the currently selected MATLAB version.");
            versionselectorHelp.SetHelpKeyword(btnDisabledVersion, @"DisabledRadioSelection.html");
            versionselectorHelp.SetHelpNavigator(btnDisabledVersion, HelpNavigator.Topic);

                #endregion

            #region btnVersions
            //Build buttons for all known mirorix versions.
            yCoord += 20;
            foreach(MiroRixInstall mirorixInstall in InstallationInfo.MiroRixVersions.Values)
            {
                RadioButton btnVersion = new RadioButton();
                // The plain name is shown first; SelectMatlabVersion and the shared-checkbox
                // handler later add a " (Not Supported)" or " (Not Supported By All)" suffix.
                btnVersion.Text = mirorixInstall.Name;
                // A fixed width is used because AutoSize is not set, leaving room for the longest
                // suffixed name.
                btnVersion.Width = 300;
                // Every version button shares this handler, which finds the sender in
                // mirorixVersionButtons to learn its version.
                btnVersion.CheckedChanged += new EventHandler(mirorixVersionSelectButton_CheckedChanged);
                btnVersion.Location = new System.Drawing.Point(10, yCoord);

                // Names must be unique, because Add throws ArgumentException on a duplicate. The
                // name is also the key used into MiroRixVersions and the mapping.
                mirorixVersionButtons.Add(mirorixInstall.Name, btnVersion);
                pn1.Controls.Add(btnVersion);
                // The tooltip shows each version's InstallDir so buttons with similar names can be
                // told apart.
                toolTip1.SetToolTip(btnVersion, String.Format("MiroRix located at \"{0}\" will enabled for the currently selected MATLAB version.", mirorixInstall.InstallDir));
                versionselectorHelp.SetHelpKeyword(btnVersion, @"InstalledRadioSelection.html");
                versionselectorHelp.SetHelpNavigator(btnVersion, HelpNavigator.Topic);

                yCoord += 20;
            }
                #endregion

            #region btnUseMirorixDir
            //Add radio button to use MIRORIX_DIR environment variable.
            btnUseMirorixDir = new RadioButton();
            btnUseMirorixDir.Text = "Use MIRORIX_DIR Environment Variable";
            btnUseMirorixDir.Width = 300; 
            btnUseMirorixDir.CheckedChanged += new EventHandler(btnUseMirorixDir_CheckedChanged);
            btnUseMirorixDir.Location = new System.Drawing.Point(10, yCoord);
            pn1.Controls.Add(btnUseMirorixDir);
            
                #region Getting MIRORIX_DIR tooltip.
            // Read only once during construction, so the tooltip reflects the variable as it was
            // when the form opened.
            string MIRORIX_DIR = Environment.GetEnvironmentVariable("MIRORIX_DIR");
            if (MIRORIX_DIR == null)
            {
                toolTip1.SetToolTip(btnUseMirorixDir, "Warning: The environment variable MIRORIX_DIR cannot be located.");
            }
            else
            {
                toolTip1.SetToolTip(btnUseMirorixDir, String.Format("MiroRix located at \"{0}\" will enabled for the currently selected MATLAB version.", MIRORIX_DIR));
            }
            versionselectorHelp.SetHelpKeyword(btnUseMirorixDir, @"MiroRixDirRadioSelection.html");
            versionselectorHelp.SetHelpNavigator(btnUseMirorixDir, HelpNavigator.Topic);

                #endregion

            // Moves the next row 20 px down for the Custom button.
            yCoord += 20;
                #endregion

            #region btnCustomVersion
            //Add radio button for custom installation location.
            btnCustomVersion = new RadioButton();
            btnCustomVersion.Text = "Custom / Legacy MiroRix Version";
            btnCustomVersion.Width = 300;
            btnCustomVersion.CheckedChanged += new EventHandler(customVersionButton_CheckedChanged);
            btnCustomVersion.Location = new System.Drawing.Point(10, yCoord);
            pn1.Controls.Add(btnCustomVersion);
            toolTip1.SetToolTip(btnCustomVersion, "MiroRix located in a custom location.");
            versionselectorHelp.SetHelpKeyword(btnCustomVersion, @"CustomRadioSelection.html");
            versionselectorHelp.SetHelpNavigator(btnCustomVersion, HelpNavigator.Topic);

            // The larger 25 px step gives the text box and browse button their own row below
            // Custom.
            yCoord += 25;
                #endregion

            #region txtbCustomFolderPath & btnCustomerFolderBrowse
            //Add custom installation text box and browse button.
            txtbCustomFolderPath = new TextBox();
            txtbCustomFolderPath.Width = 200;
            txtbCustomFolderPath.Location = new System.Drawing.Point(30, yCoord);
            // No shown code enables this box, so its text comes only from the folder dialog or
            // from the install's saved AssociatedCustomInstallDir.
            txtbCustomFolderPath.Enabled = false;
            pn1.Controls.Add(txtbCustomFolderPath);

            btnCustomerFolderBrowse = new Button();
            btnCustomerFolderBrowse.Text = "...";
            btnCustomerFolderBrowse.Width = 50;
            // Matching the text box height keeps the browse button aligned on the same row.
            btnCustomerFolderBrowse.Height = txtbCustomFolderPath.Height;
            btnCustomerFolderBrowse.Location = new System.Drawing.Point(235, yCoord);
            btnCustomerFolderBrowse.Click += new EventHandler(folderBrowseButton_Click);
            // Enabled only while Custom is checked, by customVersionButton_CheckedChanged or
            // directly in SelectMatlabVersion.
            btnCustomerFolderBrowse.Enabled = false;
            pn1.Controls.Add(btnCustomerFolderBrowse);
            toolTip1.SetToolTip(btnCustomerFolderBrowse, "Click to browse for the custom MiroRix installation directory.");
            versionselectorHelp.SetHelpKeyword(btnCustomerFolderBrowse, @"CustomBrowseButton.html");
            versionselectorHelp.SetHelpNavigator(btnCustomerFolderBrowse, HelpNavigator.Topic);

                #endregion

            // Handlers are registered by now, so checking the matching button here also runs its
            // handler and writes the value back.
            if (matlabInstallBeingEdited != null)
                SelectMatlabVersion(matlabInstallBeingEdited);

            // Registered last so a close can only be blocked after the form is fully set up; it
            // also covers closing with the window's close box, not only OK.
            Closing += new System.ComponentModel.CancelEventHandler(Main_Closing);
        }

        private void Main_Closing(object sender, CancelEventArgs e)
        {
            // The check runs with showDialog set, so the user sees which installs still need a
            // valid choice before closing is cancelled.
            if (!IsStateConsistent(true))
                e.Cancel = true;
        }

        //Handlers for User Input -- For each "Set" button.
        #region Callbacks

            void btnUseMirorixDir_CheckedChanged(object sender, EventArgs e)
        {
             // Runs on both checking and unchecking; SetUseMiroRixDir acts only while the button
             // is checked, so an uncheck only refreshes OK.
             SetUseMiroRixDir();
             UpdateOkButton();           
        }

            void btnDisabledVersion_CheckedChanged(object sender, EventArgs e)
            {
                // Same as above: DisableActiveVersion does nothing unless Disabled is now checked.
                DisableActiveVersion();
                UpdateOkButton();
            }

            /// <summary>
            /// Picks the radio button from the install's mapping entry: a missing entry or
            /// "Disabled" checks Disabled, "Custom" and "MIRORIX_DIR" check their buttons, and any
            /// other value is matched against version names in the loop below.
            /// </summary>
            private void SelectMatlabVersion(MatlabInstall matlabInstall)
            {

                //Select Radio virtual button based on mapping.
                if ((!InstallationInfo.MatlabMiroRixMapping.ContainsKey(matlabInstall.Name)) || (InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] == "Disabled"))
                {
                    btnDisabledVersion.Checked = true; 
                }
                else if (InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] == "Custom")
                {
                    // The Custom handler is detached so showing a saved Custom choice does not
                    // rewrite the mapping or reapply the path; the browse button is therefore
                    // enabled by hand.
                    btnCustomVersion.CheckedChanged -= new EventHandler(customVersionButton_CheckedChanged);                    
                    btnCustomVersion.Checked = true;
                    btnCustomerFolderBrowse.Enabled = true;
                    btnCustomVersion.CheckedChanged += new EventHandler(customVersionButton_CheckedChanged);
                }
                else if (InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] == "MIRORIX_DIR")
                {
                    // Unlike the Custom case, the handler stays attached, so this also runs
                    // SetUseMiroRixDir for the edited install.
                    btnUseMirorixDir.Checked = true; 
                }
                //Paint mirorix radio buttons.
                foreach (string version in mirorixVersionButtons.Keys)
                {
                    // Checking a version button runs mirorixVersionSelectButton_CheckedChanged,
                    // which writes that version back for the install being edited, or for all
                    // installs when shared.
                    mirorixVersionButtons[version].Checked = InstallationInfo.MatlabMiroRixMapping.ContainsKey(matlabInstall.Name)
                        && (version == InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name]);

                    // A version is enabled only if its SupportedMatlabVersions contains this
                    // install's Version; the text is reset each time so a suffix from shared mode
                    // or another install disappears, e.g. "v2" becomes "v2 (Not Supported)" when
                    // unsupported.
                    if (InstallationInfo.MiroRixVersions[version].SupportedMatlabVersions.Contains(matlabInstall.Version))
                    {
                        mirorixVersionButtons[version].Enabled = true;
                        mirorixVersionButtons[version].Text = version;
                    }
                    else
                    {
                        mirorixVersionButtons[version].Enabled = false;
                        mirorixVersionButtons[version].Text = version + " (Not Supported)";
                    }
                }


                //Set to hand-enabled text.
                if (!String.IsNullOrEmpty(matlabInstall.AssociatedCustomInstallDir))
                    txtbCustomFolderPath.Text = matlabInstall.AssociatedCustomInstallDir;
                else
                    txtbCustomFolderPath.Text = String.Empty;

                //Update availability of Ok button
                UpdateOkButton();
            }

            void folderBrowseButton_Click(object sender, EventArgs e)
            {
                //Ask User to specify directory path.
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    // The dialog is disposed by the using block when it closes, whatever the
                    // result.
                    fbd.Description = "Select MiroRix Path";

                    // On Cancel nothing changes except the OK button refresh below.
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        txtbCustomFolderPath.Text = fbd.SelectedPath;
                        // Browse is only enabled while Custom is checked, so the mapping is
                        // already "Custom" and only the path has to be stored, for one install or
                        // all in shared mode.
                        SetCustomPathVersion(fbd.SelectedPath);
                    }
                }

                UpdateOkButton();
            }

            void customVersionButton_CheckedChanged(object sender, EventArgs e)
            {
                // Runs on uncheck too; then only browse is disabled, since the newly checked
                // button's handler writes its own value.
                btnCustomerFolderBrowse.Enabled = btnCustomVersion.Checked;

                //Set map of active versions for all or matlabverion being edited and associated Matlab version.
                if (btnCustomVersion.Checked)
                {
                    if (ckbUseSameMH.Checked)
                    {
                        foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                        {
                            // Each install is marked Custom; without a path in the text box,
                            // installs with no AssociatedCustomInstallDir are later reported by
                            // IsStateConsistent and OK stays disabled.
                            InstallationInfo.MatlabMiroRixMapping[matlabInstall.Name] = "Custom";
                            if (!String.IsNullOrEmpty(txtbCustomFolderPath.Text))
                                SetCustomPathVersion(txtbCustomFolderPath.Text);
                        }
                    }
                    else
                    {
                        // Only the edited install changes; a path already in the text box is
                        // applied to it right away.
                        InstallationInfo.MatlabMiroRixMapping[matlabInstallBeingEdited.Name] = "Custom";
                        if (!String.IsNullOrEmpty(txtbCustomFolderPath.Text))
                            SetCustomPathVersion(txtbCustomFolderPath.Text);
                    }
                }

                UpdateOkButton();
            }

            void mirorixVersionSelectButton_CheckedChanged(object sender, EventArgs e)
            {
                //Get current mirorix version string listing from list of buttons.
                foreach (string version in mirorixVersionButtons.Keys)
                {
                    // Both the unchecked and the newly checked button raise this event, but only
                    // the sender that is now checked writes, so one uncheck does not undo the new
                    // choice.
                    if (sender == mirorixVersionButtons[version] && mirorixVersionButtons[version].Checked)
                    {
                        // The name is written first, then SetMiroRixAssociation writes it again
                        // together with the association, skipping names missing from
                        // MiroRixVersions.
                        SetActiveVersion(version);
                        SetMiroRixAssociation(version);
                    }
                }
                UpdateOkButton();
            }  
        #endregion

        //Handlers for User Interface events.
        #region LocalEvents

            void ckbUseSameMH_CheckedChanged(object sender, EventArgs e)
            {
                //Disable current MATLAB selection process if toggled.
                cmbMATLABVersion.Enabled = !ckbUseSameMH.Checked && (InstallationInfo.MatlabVersions.Count > 0);

                // Turning shared mode on saves the setting, relabels versions by whether every
                // install supports them, and reapplies the current choice to all installs.
                if (ckbUseSameMH.Checked)
                {
                    //Save setting.
                    SetAllUseSameMH(true);

                    //Determined available MiroRix buttons for all.
                    List<string> commonMirorixs = new List<string>(InstallationInfo.MiroRixVersions.Keys);
                    // A version stays in commonMirorixs only if it supports every installed
                    // MATLAB version. For example, with installs A and B, a version supporting
                    // only A is dropped and shown as not supported by all.
                    foreach (MiroRixInstall mirorixInstall in InstallationInfo.MiroRixVersions.Values)
                        foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                            if (!mirorixInstall.SupportedMatlabVersions.Contains(matlabInstall.Version) && commonMirorixs.Contains(mirorixInstall.Name))
                                commonMirorixs.Remove(mirorixInstall.Name);

                    //Update buttons w/ text for all compatible.
                    foreach (string version in mirorixVersionButtons.Keys)
                    {
                        // Versions dropped from commonMirorixs are disabled, so a shared choice
                        // can only be a version every install supports.
                        if (commonMirorixs.Contains(version))
                        {
                            mirorixVersionButtons[version].Enabled = true;
                            mirorixVersionButtons[version].Text = version;
                        }
                        else
                        {
                            mirorixVersionButtons[version].Enabled = false;
                            mirorixVersionButtons[version].Text = version + " (Not Supported By All)";
                        }
                    }

                    //State changes.
                    if (btnDisabledVersion.Checked)
                    {
                        // The current choice, Disabled, is copied to every install now that shared
                        // mode is on.
                        DisableActiveVersion();
                        UpdateOkButton();
                    }
                    else if (btnCustomVersion.Checked && !String.IsNullOrEmpty(txtbCustomFolderPath.Text))
                    {
                        // Custom is reapplied only when a path exists; Custom with an empty box
                        // falls to the last branch and is unchecked.
                        SetCustomPathVersion(txtbCustomFolderPath.Text);
                        UpdateOkButton();
                    }
                    else if (btnUseMirorixDir.Checked)
                    {
                        // Every install is switched to MIRORIX_DIR.
                        SetUseMiroRixDir();
                        UpdateOkButton();
                    }
                    else
                    {
                        //Disable all virtual buttons.
                        btnDisabledVersion.Checked = false;
                        // Unchecking Custom runs its handler, which only disables the browse
                        // button here.
                        btnCustomVersion.Checked = false;
                        btnUseMirorixDir.Checked = false;
                        // btnOK doubles as a flag recording whether a shared version was applied
                        // in the loop below.
                        btnOK.Enabled = false;

                        foreach (string version in mirorixVersionButtons.Keys)
                        {
                            // Example: installs A and B with v1 checked but supporting only A; v1
                            // was just disabled, so it is unchecked here and no version is
                            // applied.
                            if (mirorixVersionButtons[version].Checked && mirorixVersionButtons[version].Enabled)
                            {
                                SetActiveVersion(version);
                                SetMiroRixAssociation(version);
                                btnOK.Enabled = true;
                            }

                            else
                            {
                                // The handler is detached while unchecking and reattached
                                // afterwards, so clearing a button runs no handler code.
                                mirorixVersionButtons[version].CheckedChanged -= new EventHandler(mirorixVersionSelectButton_CheckedChanged);
                                mirorixVersionButtons[version].Checked = false;
                                mirorixVersionButtons[version].CheckedChanged += new EventHandler(mirorixVersionSelectButton_CheckedChanged);
                            }
                        }

                        if (!btnOK.Enabled)
                        {
                            // With no version every install supports, the choice falls back to
                            // Disabled for all installs.
                            btnDisabledVersion.Checked = true;
                            DisableActiveVersion();
                        }
                    }
                }
                else
                {
                    //Save setting.
                    SetAllUseSameMH(false);

                    //Revert back to Matlab version being edited.
                    SelectMatlabVersion(matlabInstallBeingEdited);
                    // Only the display returns to the edited install; values written to every
                    // install while shared stay as they were.
                    UpdateOkButton();
                }
            }

            void cmbMATLABVersion_SelectedIndexChanged(object sender, EventArgs e)
            {
                // Counts through MatlabVersions.Values in the order the combo was filled, so
                // SelectedIndex 2 picks the third install; an index of -1 matches nothing and
                // keeps the previous install.
                int index = 0;
                foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                {
                    if (cmbMATLABVersion.SelectedIndex == index)
                        matlabInstallBeingEdited = matlabInstall;

                    index++;
                }

                // Painting checks the matching buttons, whose handlers write the shown value back
                // for this install.
                SelectMatlabVersion(matlabInstallBeingEdited);

                UpdateOkButton();
            }
        #endregion

        //Update Application Process
        #region ApplyUpdates
            private void DisableActiveVersion()
            {
                // Acts only when Disabled is checked, because this also runs from handlers fired
                // on uncheck.
                if (btnDisabledVersion.Checked)
                {
                    if (ckbUseSameMH.Checked)
                    {
                        foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                        {
                            // Each install is marked Disabled and ClearMiroRixAssociation is
                            // called with its MatLabRoot.
                            InstallationInfo.SetIndividualActiveVersion(matlabInstall, "Disabled");
                            InstallationInfo.ClearMiroRixAssociation(matlabInstall.MatLabRoot);
                        }
                    }
                    else
                    {
                        // The null check covers the case with no MATLAB install, where nothing is
                        // edited.
                        if (matlabInstallBeingEdited != null)
                        {
                            InstallationInfo.SetIndividualActiveVersion(matlabInstallBeingEdited, "Disabled");
                            InstallationInfo.ClearMiroRixAssociation(matlabInstallBeingEdited.MatLabRoot);
                        }
                    }
                }
               
                
            }

            private void SetUseMiroRixDir()
            {
                // Like DisableActiveVersion, this acts only while its own radio button is checked.
                if (btnUseMirorixDir.Checked)
                {
                    if (ckbUseSameMH.Checked)
                    {
                        foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                        {
                            InstallationInfo.SetIndividualActiveVersion(matlabInstall, "MIRORIX_DIR");
                            // The same AddLegacyMiroRixAssociation call is used for custom paths
                            // in SetCustomPathVersion.
                            InstallationInfo.AddLegacyMiroRixAssociation(matlabInstall.MatLabRoot);
                        }
                    }
                    else
                    {
                        if (matlabInstallBeingEdited != null)
                        {
                            InstallationInfo.SetIndividualActiveVersion(matlabInstallBeingEdited, "MIRORIX_DIR");
                            InstallationInfo.AddLegacyMiroRixAssociation(matlabInstallBeingEdited.MatLabRoot);
                        }
                    }
                }
            }

            /// <summary>
            /// Writes only the version name through SetIndividualActiveVersion; the association is
            /// set by SetMiroRixAssociation.
            /// </summary>
            private void SetActiveVersion(string mirorixVersion)
            {
                if (ckbUseSameMH.Checked)
                {
                    foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                    {
                        InstallationInfo.SetIndividualActiveVersion(matlabInstall, mirorixVersion);
                    }
                }
                else
                {
                    if (matlabInstallBeingEdited != null)
                    {
                        InstallationInfo.SetIndividualActiveVersion(matlabInstallBeingEdited, mirorixVersion);
                    }
                }
            }

            private void SetMiroRixAssociation(string mirorixVersion)
            {
                // Names not found in MiroRixVersions are ignored, so nothing is written for them.
                if (InstallationInfo.MiroRixVersions.ContainsKey(mirorixVersion))
                {
                    MiroRixInstall mirorixInstall = InstallationInfo.MiroRixVersions[mirorixVersion];
                    if (ckbUseSameMH.Checked)
                    {
                        foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                        {
                            InstallationInfo.SetIndividualActiveVersion(matlabInstall, mirorixInstall.Name);
                            InstallationInfo.SetMiroRixAssociation(mirorixInstall, matlabInstall);
                        }
                    }
                    else
                    {
                        if (matlabInstallBeingEdited != null)
                        {
                            InstallationInfo.SetIndividualActiveVersion(matlabInstallBeingEdited, mirorixInstall.Name);
                            InstallationInfo.SetMiroRixAssociation(mirorixInstall, matlabInstallBeingEdited);
                        }
                    }
                }
            }

            /// <summary>
            /// The path is stored as given, for every install in shared mode or only the edited
            /// one.
            /// </summary>
            private void SetCustomPathVersion(string path)
            {
                if (ckbUseSameMH.Checked)
                {
                    foreach (MatlabInstall matlabInstall in InstallationInfo.MatlabVersions.Values)
                    {
                        InstallationInfo.SetIndividualCustomPathVersion(matlabInstall, path);
                        InstallationInfo.AddLegacyMiroRixAssociation(matlabInstall.MatLabRoot);
                    }
                }
                else
                {
                    if (matlabInstallBeingEdited != null)
                    {
                        InstallationInfo.SetIndividualCustomPathVersion(matlabInstallBeingEdited, path);
                        InstallationInfo.AddLegacyMiroRixAssociation(matlabInstallBeingEdited.MatLabRoot);
                    }
                }
            }

            private void SetAllUseSameMH(bool bUse)
            {
                // Path.Combine joins the root and "Active" with a backslash, which Registry treats
                // as a subkey separator.
                string activeVersionsKey = Path.Combine(InstallationInfo.BRANELORRegistryRoot, "Active");

                // OpenSubKey returns null if the key is missing, and then the setting is simply
                // not saved.
                using (RegistryKey activeKey = Registry.LocalMachine.OpenSubKey(activeVersionsKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (activeKey != null)
                        activeKey.SetValue("MIRORIX_SHARED_USE", (bUse ? 1 :0));
                }
            }

            private bool GetAllUseSameMH()
            {
                string activeVersionsKey = Path.Combine(InstallationInfo.BRANELORRegistryRoot, "Active");
                
                using (RegistryKey activeKey = Registry.LocalMachine.OpenSubKey(activeVersionsKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (activeKey != null)
                        if (activeKey.GetValue("MIRORIX_SHARED_USE") != null)
                        {
                            // The value is expected as a DWORD, as SetAllUseSameMH writes 1 or 0;
                            // any value above zero means shared.
                            int useSame = (int) activeKey.GetValue("MIRORIX_SHARED_USE");
                            if (useSame > 0)
                                return true;
                        }
                }
                // A missing key or value counts as not shared.
                return false;
            }

            private void UpdateOkButton()
            {
                // Runs the check without a dialog, so OK's enabled state follows every change
                // silently.
                btnOK.Enabled = IsStateConsistent(false);
            }

            /// <summary>
            /// Disabled, MIRORIX_DIR and an install with no mapping entry always pass. Custom passes
            /// only with a folder, and an empty entry fails. Any other value is taken as a version
            /// name and passes. Each failing install adds one line to the message.
            /// </summary>
            private bool IsStateConsistent(bool showDialog)
            {
                // Collects the friendly names of failing installs, one per line.
                string errors = String.Empty;
                foreach(MatlabInstall m in InstallationInfo.MatlabVersions.Values)
                {
                    // This empty branch means these cases pass with nothing to report.
                    if (!InstallationInfo.MatlabMiroRixMapping.ContainsKey(m.Name)
                        || InstallationInfo.MatlabMiroRixMapping[m.Name] == "Disabled" 
                        || InstallationInfo.MatlabMiroRixMapping[m.Name] == "MIRORIX_DIR")
                    {
                    }
                    else if (InstallationInfo.MatlabMiroRixMapping[m.Name] == "Custom")
                    {
                        // Custom passes only when the install already has a custom folder stored.
                        if (String.IsNullOrEmpty(m.AssociatedCustomInstallDir))
                            errors += m.FriendlyName + Environment.NewLine;
                    }
                    else if (String.IsNullOrEmpty(InstallationInfo.MatlabMiroRixMapping[m.Name]))
                    {
                        // An empty mapping value is reported; a non-empty name is not checked
                        // against the known versions.
                        errors += m.FriendlyName + Environment.NewLine;
                    }

                }

                // Example message: "Please resolve settings for:", then each failing install's
                // friendly name on its own line.
                if (errors != String.Empty)
                {
                    if (showDialog)
                        MessageBox.Show("Please resolve settings for: " + Environment.NewLine + errors, "Settings Consistency Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                return true;
            }

            private void btnOK_Click(object sender, EventArgs e)
            {
                // Rechecked here with a dialog; Close then raises Main_Closing, whose check now
                // passes.
                if (IsStateConsistent(true))
                {
                    //Final pass at permissions changes.
                    Program.DeployLegacyExeConfigs(false);

                    //Closing UI process.
                    Close();
                }
            }

        #endregion
    }
}
