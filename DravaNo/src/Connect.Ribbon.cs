/*
 * Builds the add-in's ribbon and routes every ribbon click through license, environment and
 * presentation checks before running the chosen command. Office calls the public callbacks:
 * GetCustomUI supplies the markup, RibbonLoaded keeps the ribbon handle, the get* callbacks read
 * labels, tips, images and visibility, and MenuAction or DummyAction turn a click into a
 * ClickCommand for ProcessClick. ProcessClick runs the checks in a fixed order and stops at the
 * first one that fails, then hands most commands to RunFlashWindow. The beginner/advanced mode
 * flag, the per-slide callout and quiz flags, bInitIsOver, bCooldownFlag and the stored ribbon
 * handle are shared fields that link the callbacks to the click handling.
 */
using Extensibility;
using Microsoft.Office.Core;
using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace DravaNo
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        #region menu
        /// <summary>
        /// Returns the dynamic menu for player list
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>Dynamic menu for the control item</returns>
        public string GenerateDynamicMenu(IRibbonControl control)
        {
            // Builds the XML for a dynamic player menu by hand, with one button per player, and
            // serves both the edit and the clone menus. Only the control id "dmnEditPlayer" gives
            // edit buttons; any other id gives clone buttons.
            StringBuilder sbDynamicMenu = new StringBuilder("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">\n");

            // Before any click has been processed, bInitIsOver is false and the default
            // GetPlayers() overload is used; after that GetPlayers(false) is used, unless an
            // earlier player failure was recorded, in which case the list is empty and the
            // disabled placeholder button is shown.
            System.Collections.Generic.List<string[]> lstTemplates;
            if (!bInitIsOver)
            {
                lstTemplates = GetPlayers();
            }
            else if (!bPlayerFailure)
            {
                lstTemplates = GetPlayers(false);
            }
            else
            {
                lstTemplates = new System.Collections.Generic.List<string[]>();
            }

            if (lstTemplates.Count > 0)
            {
                // Each entry holds the display name at index 0 and the player id at index 1.
                foreach (string[] tmpLstTemplate in lstTemplates)
                {
                    if (control.Id.Equals("dmnEditPlayer"))
                    {
                        // The id is appended to the button id and the tag, so ProcessClick can
                        // match the id with StartsWith("dmnEditPlayer") and recover the player id
                        // from the Action, which begins with "TemplateForm".
                        sbDynamicMenu.Append("   <button id=\"dmnEditPlayer" + tmpLstTemplate[1] + "\" label=\"" + TelbeTra.Util.BelmevelUtils.MakeXPathSafe(tmpLstTemplate[0]) + "\" tag=\"TemplateForm" + tmpLstTemplate[1] + "\"\n");
                        sbDynamicMenu.Append("    onAction=\"MenuAction\" supertip=\"" + _htRibbonSupertips["btnDummyEditPlayer"] + "\"/>\n");
                    }
                    else
                    {
                        // Clone buttons follow the same pattern with the "btnCloneExistingPlayer"
                        // id prefix and the "CloneExistingPlayer" tag prefix, which ProcessClick
                        // trims and checks in the same way.
                        sbDynamicMenu.Append("   <button id=\"btnCloneExistingPlayer" + tmpLstTemplate[1] + "\" label=\"" + TelbeTra.Util.BelmevelUtils.MakeXPathSafe(tmpLstTemplate[0]) + "\" tag=\"CloneExistingPlayer" + tmpLstTemplate[1] + "\"\n");
                        sbDynamicMenu.Append("    onAction=\"MenuAction\" supertip=\"" + _htRibbonSupertips["btnDummyCloneExistingPlayer"] + "\"/>\n");
                    }
                }
            }

            else
            {
                // With no players, a single disabled button is emitted so the menu is never empty;
                // its MenuNothing action is never run because the button is disabled.
                if (control.Id.Equals("dmnEditPlayer"))
                {
                    sbDynamicMenu.Append("   <button id=\"editmnuNone\" label=\"" + _htRibbonLabels["btnNoEditPlayer"] + "\"\n");
                    sbDynamicMenu.Append("    enabled=\"false\" onAction=\"MenuNothing\" supertip=\"" + _htRibbonSupertips["btnNoEditPlayer"] + "\"/>\n");
                }
                else
                {
                    sbDynamicMenu.Append("   <button id=\"clonemnuNone\" label=\"" + _htRibbonLabels["btnNoCloneExistingPlayer"] + "\"\n");
                    sbDynamicMenu.Append("    enabled=\"false\" onAction=\"MenuNothing\" supertip=\"" + _htRibbonSupertips["btnNoCloneExistingPlayer"] + "\"/>\n");
                }
            }

            // The closing tag is appended in every branch, so the returned string is always a
            // complete menu element.
            sbDynamicMenu.Append("</menu>");
            return sbDynamicMenu.ToString();
        }//GenerateDynamicMenu

        /// <summary>
        /// This overload is called when the player menu item is clicked
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        public void MenuAction(IRibbonControl control)
        {
            // The control id selects the branch in ProcessClick, and the tag carries any extra
            // data such as the player id.
            ClickCommand ccCommand = new ClickCommand(control.Id, control.Tag);
            ProcessClick(ccCommand);
        }// MenuAction

        /// <summary>
        /// Get the label from the resource file
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>The label of the control</returns>
        public string GetLabel(IRibbonControl control)
        {
            string strLabel = "";

            // An empty string is returned until the ribbon text tables have loaded, so Office
            // shows blank text instead of calling into tables that are not ready.
            if (_bHasRibbonDataLoadedProperly)
                strLabel = (string)_htRibbonLabels[control.Id];

            return strLabel;
        }//GetLabel

        /// <summary>
        /// Set the image for the control
        /// </summary>
        /// <param name="imageName">Image to be displayed in the control</param>
        /// <returns>Image to be displayed in the control</returns>
        public stdole.IPictureDisp LoadImage(String imageName)
        {
            Image imgPicure;
            // Maps the image name from the ribbon markup to an embedded resource; names with
            // dashes map to underscore resource names, such as "editplayer-small.png" to
            // editplayer_small.
            switch (imageName)
            {
                case "publishwizard.png":
                    imgPicure = Properties.Resources.publishwizard;
                    break;

                case "publishtoweb.png":
                    imgPicure = Properties.Resources.publishtoweb;
                    break;

                case "publishtolms.png":
                    imgPicure = Properties.Resources.publishtolms;
                    break;

                case "previewslide.png":
                    imgPicure = Properties.Resources.previewslide;
                    break;

                case "previewpresentation.png":
                    imgPicure = Properties.Resources.previewpresentation;
                    break;

                case "recordnarration.png":
                    imgPicure = Properties.Resources.recordnarration;
                    break;

                case "importnarration.png":
                    imgPicure = Properties.Resources.importnarration;
                    break;

                case "synctimings.png":
                    imgPicure = Properties.Resources.synctimings;
                    break;

                case "micsettings.png":
                    imgPicure = Properties.Resources.micsettings;
                    break;

                case "insertcallout.png":
                    imgPicure = Properties.Resources.insertcallout;
                    break;

                case "insertfile.png":
                    imgPicure = Properties.Resources.insertfile;
                    break;

                case "insertlink.png":
                    imgPicure = Properties.Resources.insertlink;
                    break;

                case "insertcustomtab.png":
                    imgPicure = Properties.Resources.insertcustomtab;
                    break;

                case "insertquiz.png":
                    imgPicure = Properties.Resources.insertquiz;
                    break;

                case "insertflashmovie.png":
                    imgPicure = Properties.Resources.insertflashmovie;
                    break;

                case "manageattachments.png":
                    imgPicure = Properties.Resources.manageattachments;
                    break;

                case "managecallouts.png":
                    imgPicure = Properties.Resources.managecallouts;
                    break;

                case "managecustomtab.png":
                    imgPicure = Properties.Resources.managecustomtab;
                    break;

                case "managequizzes.png":
                    imgPicure = Properties.Resources.managequizzes;
                    break;

                case "editplayer.png":
                    imgPicure = Properties.Resources.editplayer;
                    break;

                case "manageplayer.png":
                    imgPicure = Properties.Resources.manageplayer;
                    break;

                case "importplayer.png":
                    imgPicure = Properties.Resources.importplayer;
                    break;

                case "cloneplayer.png":
                    imgPicure = Properties.Resources.cloneplayer;
                    break;
                case "editplayer-small.png":
                    imgPicure = Properties.Resources.editplayer_small;
                    break;

                case "cloneplayer-small.png":
                    imgPicure = Properties.Resources.cloneplayer_small;
                    break;

                case "switch.png":
                    imgPicure = Properties.Resources._switch;
                    break;

                case "help-small.png":
                    imgPicure = Properties.Resources.help_small;
                    break;

                case "support-small.png":
                    imgPicure = Properties.Resources.support_small;
                    break;

                // Any name not listed falls back to the help image, so an unknown name still shows
                // an icon rather than nothing.
                default:
                    imgPicure = Properties.Resources.help;
                    break;
            }

            // Office ribbon image callbacks need an OLE IPictureDisp, so the Image is converted
            // before it is returned.
            return PictureConverter.ImageToPictureDisp(imgPicure);
        }//LoadImage


        /// <summary>
        /// Get the "screen tip" property for the control
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>The screen tip of the control</returns>
        public string GetScreenTip(IRibbonControl control)
        {
            // The screen tip is the label text itself; there is no separate screen tip table.
            return GetLabel(control);
        }//GetScreenTip

        /// <summary>
        /// Get the "super tip" property for the control
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>The super tip of the control</returns>
        public string GetSuperTip(IRibbonControl control)
        {
            string strSuperTip = "";

            // Uses the same guard as GetLabel: an empty string is returned until the ribbon data
            // has loaded.
            if (_bHasRibbonDataLoadedProperly)
                strSuperTip = (string)_htRibbonSupertips[control.Id];

            return strSuperTip;
        }//GetSuperTip

        /// <summary>
        /// Get the keytip of the control
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>The keytip of the control</returns>
        public string GetKeyTip(IRibbonControl control)
        {
            string strKeyTip = "";

            // Uses the same guard as GetLabel and GetSuperTip.
            if (_bHasRibbonDataLoadedProperly)
                strKeyTip = (string)_htRibbonKeytips[control.Id];

            return strKeyTip;
        }//GetKeyTip

        /// <summary>
        /// A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.
        /// </summary>
        /// <param name="ribbon"></param>
        public void RibbonLoaded(IRibbonUI ribbon)
        {
            // The handle is kept so ProcessClick can call Invalidate after a mode switch, which
            // makes Office query the visibility callbacks again.
            _rCurrentRibbon = ribbon;
        }//RibbonLoaded

        /// <summary>
        /// This overload is called when a dummy item is clicked
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        public void DummyAction(IRibbonControl control)
        {
            // Routed exactly like MenuAction, so placeholder items reach the same ProcessClick
            // dispatch.
            ClickCommand ccCommand = new ClickCommand(control.Id, control.Tag);
            ProcessClick(ccCommand);
        }//DummyAction

        /// <summary>
        /// Updates the ribbon menu state on global xml file
        /// </summary>
        /// <param name="aValue">Value to set</param>
        private void UpdateRibbonMenuStateToGlobalXML(string aValue)
        {
            // The settings file lives in a fixed subfolder of the user's roaming ApplicationData
            // folder.
            string filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            filePath += "\\Coral\\coral-settings.xml";

            // Nothing is written unless both the folder and the file already exist, so this method
            // never creates the settings file.
            if (Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral")
                && File.Exists(filePath))
            {
                XmlTextWriter writer = null;
                try
                {
                    XmlDocument oDocument = new XmlDocument();
                    oDocument.Load(filePath);

                    XmlNamespaceManager manager = new XmlNamespaceManager(oDocument.NameTable);
                    manager.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE,
                                                _strGlobalSchemaNamespace);
                    // The UserMode node sits under the Global root and is found through the
                    // namespace prefix registered above.
                    XmlNode node = oDocument.SelectSingleNode(
                            TelbeTra.Base.Constants.JV_NAMESPACE +
                            ":Global/UserMode", manager);
                    // If the node is absent, node is null, this line throws, and the catch block
                    // leaves the file as it was, because the writer has not been opened yet.
                    node.InnerText = aValue;

                    oDocument.PreserveWhitespace = true;
                    // Opening the XmlTextWriter on the same path overwrites the file, so the new
                    // content replaces the old one entirely.
                    writer = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                    oDocument.WriteTo(writer);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The writer is closed in finally so the file handle is released even when
                    // WriteTo throws.
                    if (writer != null)
                        writer.Close();
                }
            }
        }//UpdateRibbonMenuStateToGlobalXML

        public bool GetVisibleAdvanced(IRibbonControl control)
        {
            // Callout and quiz controls come in insert/edit pairs; in advanced mode only one of
            // each pair is shown, based on what the current slide already holds. For example, in
            // advanced mode on a slide with a callout, btnInsertCallout returns false and
            // btnEditCallout returns true.
            if (control.Id == "btnInsertCallout")
            {
                return !_bIsRibbonStandard && !_bCurrentSlideHasCallout;
            }
            else if (control.Id == "btnEditCallout")
            {
                return !_bIsRibbonStandard && _bCurrentSlideHasCallout;
            }
            else if (control.Id == "btnInsertQuiz")
            {
                return !_bIsRibbonStandard && !_bCurrentSlideHasQuiz;
            }
            else if (control.Id == "btnEditQuiz")
            {
                return !_bIsRibbonStandard && _bCurrentSlideHasQuiz;
            }

            // Every other control bound to this callback is visible exactly when the advanced
            // ribbon is active.
            return !_bIsRibbonStandard;
        }//GetVisibleAdvanced

        /// <summary>
        /// Gets the visibility of the control
        /// </summary>
        /// <param name="control">A member of the IRibbonControl system of objects that is passed to most callback procedures and supplied by the Ribbon.</param>
        /// <returns>Visibility of the control</returns>
        public bool GetVisibleBeginner(IRibbonControl control)
        {
            // This is the inverse of the default case in GetVisibleAdvanced, so switching modes
            // swaps which control groups are shown.
            return _bIsRibbonStandard;
        }//GetVisibleBeginner

        #endregion
        #region IRibbonExtensibility Members
        string IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            // Markup is supplied only when the language loader succeeded and the system date check
            // passed; otherwise null is returned, no ribbon markup is given, and none of these
            // callbacks are used.
            if (_bHasLangLoaderLoadedProperly && _bHasValidSystemDateTime)
                return Properties.Resources.RibbonMenu;
            else
                return null;
        }
        #endregion
        #region METHODS
        public bool LicenseCheck()
        {
            // Returns true when the user may run a licensed command. With a license file, that
            // file is validated. Without one, a trial hash key file must exist, created by the
            // registration program if needed, and trial days must remain. Both paths end in
            // CheckSystemDate.
            string belmevelInstallPath = TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH);
            string licenseFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + TelbeTra.Base.Constants.LICENSE_FILE;
            string hashKeyFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + TelbeTra.Base.Constants.HASHKEY_FILE;
            string validationResult = "";
            // The license file takes priority; the trial path is used only when it is missing.
            if (!File.Exists(licenseFilePath))
            {
                if (!File.Exists(hashKeyFilePath))
                {
                    // When neither file exists and the registration program is not installed, the
                    // user cannot register, so the check fails after a message.
                    if (!File.Exists(belmevelInstallPath + TelbeTra.Base.Constants.REG_EXE_FILE))
                    {
                        MessageBox.Show(_LangLoader.GetLabelValue("registerbelmevel", "msgRegProgramNotFound"), _LangLoader.GetLabelValue("registerbelmevel", "titleMain"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        bCooldownFlag = false;
                        return false;
                    }


                    // Waits for the registration program to exit, so the file check that follows
                    // sees whatever it wrote. A failed launch is ignored and caught by that file
                    // check.
                    try
                    {
                        System.Diagnostics.Process proc = new System.Diagnostics.Process();
                        proc.EnableRaisingEvents = false;
                        proc.StartInfo.FileName = (belmevelInstallPath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + TelbeTra.Base.Constants.REG_EXE_FILE).Replace('\\', System.IO.Path.DirectorySeparatorChar);
                        proc.StartInfo.Arguments = "";
                        proc.Start();
                        proc.WaitForExit();
                    }
                    catch (Exception)
                    {
                    }

                    // The hash key file must exist after registration; if the user closed the
                    // program without registering, the command is refused without a message.
                    if (!File.Exists(hashKeyFilePath))
                    {
                        bCooldownFlag = false;
                        return false;
                    }
                }

                if (File.Exists(hashKeyFilePath))
                {
                    int freeTrialDays = TelbeTra.Util.LicenseChecker.getRemainingFreeTrialDays();
                    // Zero counts as expired, so the trial blocks on the day its count reaches 0
                    // as well as after.
                    bool blnFreeTrialDaysExpired = freeTrialDays <= 0;
                    if (blnFreeTrialDaysExpired)
                    {
                        MessageBox.Show(_LangLoader.GetLabelValue("registerbelmevel", "msgTrialExpired"), _LangLoader.GetLabelValue("registerbelmevel", "titleMain"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        bCooldownFlag = false;
                        return false;
                    }
                }
            }
            else
            {
                validationResult = TelbeTra.Util.LicenseChecker.checkLicense(licenseFilePath);
                // Any result not starting with "OK" is treated as an error, and the validation
                // text itself is shown to the user.
                if (!validationResult.StartsWith("OK"))
                {
                    MessageBox.Show(validationResult, "Coral - License Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    bCooldownFlag = false;
                    return false;
                }
            }

            // In the trial path validationResult is still empty here, which tells CheckSystemDate
            // to work out the license state itself.
            if (!CheckSystemDate(validationResult))
                return false;

            return true;
        }

        /// <summary>
        /// Checks that the system date has not been set back against the license or trial data
        /// </summary>
        /// <param name="validationResult">Result of the license validation, empty if none was done</param>
        /// <returns>True if the system date is valid and False if not</returns>
        public bool CheckSystemDate(string validationResult)
        {
            // An empty result means no license validation has been done yet, so the license file
            // is checked here, or the trial days when there is no license file.
            if (validationResult == "")
            {
                string licenseFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + TelbeTra.Base.Constants.LICENSE_FILE;
                if (File.Exists(licenseFilePath))
                {
                    validationResult = TelbeTra.Util.LicenseChecker.checkLicense(licenseFilePath);
                }
                else
                {
                    string hashKeyFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + TelbeTra.Base.Constants.HASHKEY_FILE;
                    if (File.Exists(hashKeyFilePath))
                    {
                        int freeTrialDays = TelbeTra.Util.LicenseChecker.getRemainingFreeTrialDays();
                        // More than 30 remaining trial days is treated as a sign the clock was
                        // moved, and the check fails.
                        if (freeTrialDays > 30)
                        {
                            MessageBox.Show(_LangLoader.GetLabelValue("registerbelmevel", "msgDateTimeTampered"), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                    }
                }
            }

            // Only an exact "OK" skips the clock check. A trial user (empty result) or a license
            // result such as "OK" followed by more text still goes through HasValidSystemDateTime.
            if (validationResult != "OK")
            {
                bool bValidDateTime = HasValidSystemDateTime();
                if (!bValidDateTime)
                {
                    MessageBox.Show(_LangLoader.GetLabelValue("registerbelmevel", "msgDateTimeTampered"), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the command can be run without a license
        /// </summary>
        /// <param name="commandId">Id of the command</param>
        /// <returns>True if the command needs no license</returns>
        private bool IsFreeCommand(string commandId)
        {
            // These three commands skip LicenseCheck and CheckGlobalXMLFile in ProcessClick so
            // support, about and help stay available without a license; btnAdjustMic is handled in
            // the same branch but is not free.
            return commandId == "btnBelmevelSupportOnline" ||
                   commandId == "btnAboutBelmevelPresenter" ||
                   commandId == "btnBelmevelHelp";
        }

        /// <summary>
        /// Processes the click from the menu
        /// </summary>
        /// <param name="aClickCommand">Command to process</param>
        private void ProcessClick(ClickCommand aClickCommand)
        {
            // Marks that a click has happened, which switches GenerateDynamicMenu to the
            // GetPlayers(false) overload.
            bInitIsOver = true;

            //allow one click event at a time only
            if (_appProcess != null)
            {
                // A click arriving while the process started by an earlier command is still
                // running is dropped without any message.
                if (!_appProcess.HasExited)
                {
                    return;
                }
            }
            string strID = aClickCommand.ID;
            logger.Info(strID + " ::: " + bCooldownFlag);
            PowerPoint.Presentation objPresentation = null;
            // The active presentation is read only if one is open, and any COM error is ignored,
            // so objPresentation may stay null; commands that need a presentation later check it
            // with CheckIfThereIsAnActivePresentation.
            try
            {
                if (_applicationObject.Presentations.Count > 0)
                {
                    objPresentation = _applicationObject.ActivePresentation;
                }
                }
            catch
                {

                }

            // License and global settings checks come first, and every command after this point
            // relies on them having passed.
            if (!IsFreeCommand(strID))
            {
                if (!LicenseCheck() || !CheckGlobalXMLFile())
                    return;
            }



            // Every command, free ones included, needs the install folder from the registry to
            // exist.
            if (!CheckInstallPath())
                return;

            // Mode switches, online support and help skip the default language file check; About
            // and the microphone command do not.
            if (!aClickCommand.ID.Equals("btnSwitchToAdvanced") && !aClickCommand.ID.Equals("btnSwitchToBeginner") && !aClickCommand.ID.Equals("btnBelmevelSupportOnline") && !aClickCommand.ID.Equals("btnBelmevelHelp"))
                {
                if (!CheckDefaultLanguageFile())
                        return;
                }

            // Switching mode flips the shared flag that the visibility callbacks read, refreshes
            // the UI, saves the choice to the settings file and resets the shortcut menus.
            if (aClickCommand.ID.Equals("btnSwitchToAdvanced"))
            {
                _bIsRibbonStandard = false;

                // When the host version contains "12.0", the ribbon is invalidated so Office
                // re-reads visibility; otherwise the add-in's menu and toolbar are rebuilt.
                if (_applicationObject.Version.Contains("12.0"))
                    _rCurrentRibbon.Invalidate();
                else
                {
                    RefreshBelmevelMenu();
                    ResetToolbar();
                }
                // The saved value is "Advanced" here and "Standard" in the beginner branch.
                UpdateRibbonMenuStateToGlobalXML("Advanced");
                ResetShortcutMenus();
            }
            else if (aClickCommand.ID.Equals("btnSwitchToBeginner"))
            {
                _bIsRibbonStandard = true;

                if (_applicationObject.Version.Contains("12.0"))
                    _rCurrentRibbon.Invalidate();
                else
                {
                    RefreshBelmevelMenu();
                    ResetToolbar();
                }
                UpdateRibbonMenuStateToGlobalXML("Standard");
                ResetShortcutMenus();
            }
            else if (aClickCommand.ID.Equals("btnBelmevelSupportOnline") ||
                        aClickCommand.ID.Equals("btnAboutBelmevelPresenter") ||
                        aClickCommand.ID.Equals("btnBelmevelHelp") ||
                        aClickCommand.ID.Equals("btnAdjustMic"))
            {
                // These commands need no presentation checks.
                if (aClickCommand.ID.Equals("btnBelmevelSupportOnline"))
                {
                    string supporturl = _LangLoader.GetLabelValue("others", "SupportURL");
                    ShellExecute(IntPtr.Zero, "open", supporturl, "0", "0", ShowCommands.SW_SHOWNOACTIVATE);
                }
                else if (aClickCommand.ID.Equals("btnAboutBelmevelPresenter"))
                {
                    // Attaching a NativeWindow to the host window handle gives the About dialog a
                    // window to belong to. The handle is released in finally so the wrapper never
                    // keeps it.
                    System.Windows.Forms.NativeWindow nativeWindow = new System.Windows.Forms.NativeWindow();
                    try
                    {
                        nativeWindow.AssignHandle((IntPtr)_applicationObject.HWND);
                        AboutCoral ac = new AboutCoral();
                        ac.ShowDialog();
                    }
                    catch (Exception x)
                    {
                        logger.Info(x.Message);
                        logger.Info(x.StackTrace);
                    }
                    finally
                    {
                        nativeWindow.ReleaseHandle();
                    }
                }
                else if (aClickCommand.ID.Equals("btnBelmevelHelp"))
                {
                    // The help path is built from the registry install path with any trailing
                    // separator trimmed, followed by the help subfolder and file name.
                    string helpPath = TelbeTra.Util.BelmevelUtils.GetRegistryValue(
                        TelbeTra.Base.Constants.REG_KEY_PATH).TrimEnd(
                        System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar
                        + "help" + System.IO.Path.DirectorySeparatorChar + "Coral Help.chm";
                    if (File.Exists(helpPath))
                    {
                        System.Diagnostics.Process.Start(helpPath);
                    }
                    else
                    {
                        MessageBox.Show(_LangLoader.GetMessageValue("HelpNotFound"), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                }
                else if (aClickCommand.ID.Equals("btnAdjustMic"))
                {
                    // The microphone command goes straight to RunFlashWindow, with no presentation
                    // checks.
                    RunFlashWindow(aClickCommand.Action, objPresentation);
                }
                else
                {
                    ShowDummyForm();
                }
            }

            else if (aClickCommand.ID.Equals("btnPreviewSlide") || aClickCommand.ID.Equals("btnRecordNarration")
                || aClickCommand.ID.Equals("btnImportNarration") || aClickCommand.ID.Equals("btnSyncTimings")
                || aClickCommand.ID.Equals("btnInsertCallout") || aClickCommand.ID.Equals("btnEditCallout")
                || aClickCommand.ID.Equals("btnInsertFile") || aClickCommand.ID.Equals("btnInsertLink")
                || aClickCommand.ID.Equals("btnInsertQuiz") || aClickCommand.ID.Equals("btnEditQuiz")
                || aClickCommand.ID.Equals("btnInsertFlash"))
            {
                // Slide-level commands run a short-circuit chain of checks; the first one that
                // fails stops the rest, resets bCooldownFlag and ends the click. The order
                // matters: for example, HasSlides runs before the slide selection checks, and the
                // save and file checks run only after the slide checks pass.
                if (!CheckIfThereIsAnActivePresentation(ref objPresentation) ||
                    !CheckIfBelmevelIsReadOnly(objPresentation) ||
                    !HasSlides(objPresentation) ||
                    !HasAtLeastOneVisibleSlideSelected(objPresentation) ||
                    !HasAtLeastOneVisibleSlide(objPresentation) ||
                    !CheckForMoreThan99999SlideId(objPresentation) ||
                    !IsCurrentPresentationSaved(objPresentation) ||
                    !CheckBelmevelFilesExistence(objPresentation) ||
                    !IsCurrentSlideVisible(objPresentation))
                {
                    bCooldownFlag = false;
                    return;
                }

                // Importing narration also asks the user to confirm before overwriting existing
                // narration.
                if (aClickCommand.ID.Equals("btnImportNarration"))
                {
                    if (!CheckIfNoNarrationExistsOrUserWillOverwrite())
                        return;
                }
                // Previewing a single slide also needs a selected slide and a player file that is
                // not corrupt.
                if (aClickCommand.ID.Equals("btnPreviewSlide"))
                {
                    if (!HasASelectedSlide(objPresentation) ||
                        !CheckPlayerFileWithErrorIfCorrupt())
                    {
                        return;
                    }
                }
                RunFlashWindow(aClickCommand.Action, objPresentation);
            }
            else if (aClickCommand.ID.Equals("btnPreviewPresentation"))
            {
            // The presentation preview uses the same chain without the slide-selection and
            // current-slide checks, and adds the player file check.
            if (!CheckIfThereIsAnActivePresentation(ref objPresentation) ||
                    !CheckIfBelmevelIsReadOnly(objPresentation) ||
                    !HasSlides(objPresentation) ||
                    !HasAtLeastOneVisibleSlide(objPresentation) ||
                    !CheckForMoreThan99999SlideId(objPresentation) ||
                    !IsCurrentPresentationSaved(objPresentation) ||
                    !CheckBelmevelFilesExistence(objPresentation) ||
                    !CheckPlayerFileWithErrorIfCorrupt())
                {
                    bCooldownFlag = false;
                    return;
                }

                RunFlashWindow(aClickCommand.Action, objPresentation);
            }
            else if (aClickCommand.ID.Equals("btnPublishWizard") ||
                        aClickCommand.ID.Equals("btnWeb") ||
                        aClickCommand.ID.Equals("btnLMS"))
            {
                // Publish commands check for at least one visible slide after the save check, and
                // then require a player file that is not corrupt.
                if (!CheckIfThereIsAnActivePresentation(ref objPresentation) ||
                    !CheckIfBelmevelIsReadOnly(objPresentation) ||
                    !HasSlides(objPresentation) ||
                    !CheckForMoreThan99999SlideId(objPresentation) ||
                    !IsCurrentPresentationSaved(objPresentation) ||
                    !HasAtLeastOneVisibleSlide(objPresentation) ||
                    !CheckBelmevelFilesExistence(objPresentation) ||
                    !CheckPlayerFileWithErrorIfCorrupt())
                {
                    bCooldownFlag = false;
                    return;
                }

                RunFlashWindow(aClickCommand.Action, objPresentation);
            }
            else if (aClickCommand.ID.Equals("btnInsertCustomTab") ||
                        aClickCommand.ID.Equals("btnManageCallouts") ||
                        aClickCommand.ID.Equals("btnManageAttachments") ||
                        aClickCommand.ID.Equals("btnManageCustomTabs") ||
                        aClickCommand.ID.Equals("btnManageQuizzes"))
            {
                // Manage and custom tab commands use the presentation chain without any player
                // file check.
                if (!CheckIfThereIsAnActivePresentation(ref objPresentation) ||
                    !CheckIfBelmevelIsReadOnly(objPresentation) ||
                    !HasSlides(objPresentation) ||
                    !CheckForMoreThan99999SlideId(objPresentation) ||
                    !HasAtLeastOneVisibleSlide(objPresentation) ||
                    !IsCurrentPresentationSaved(objPresentation) ||
                    !CheckBelmevelFilesExistence(objPresentation))
                {
                    bCooldownFlag = false;
                    return;
                }

                RunFlashWindow(aClickCommand.Action, objPresentation);
            }
            else if (aClickCommand.ID.Equals("btnManagePlayers") ||
                        aClickCommand.ID.Equals("btnImportPlayers") ||
                        aClickCommand.ID.StartsWith("dmnEditPlayer") ||
                        aClickCommand.ID.StartsWith("clonemnu") ||
                        aClickCommand.ID.StartsWith("btnCloneExistingPlayer"))
            {
                // Items from the dynamic menus, found by id prefix, first need a valid player
                // language file; Manage and Import players only check the player file.
                if (aClickCommand.ID.StartsWith("dmnEditPlayer") ||
                        aClickCommand.ID.StartsWith("clonemnu") ||
                        aClickCommand.ID.StartsWith("btnCloneExistingPlayer"))
                {
                    if(!CheckPlayerLanguageFile(aClickCommand.Action))
                        return;

                    if (aClickCommand.ID.StartsWith("dmnEditPlayer") || aClickCommand.ID.StartsWith("btnCloneExistingPlayer"))
                    {
                        int prefixLength;
                        if (aClickCommand.ID.StartsWith("dmnEditPlayer"))
                        {
                            // Action is cut to its prefix plus one GUID. "TemplateForm" is 12
                            // characters, so with GUID_LENGTH g only the first 12 + g characters
                            // are kept; for clone items the prefix is the 19-character
                            // "CloneExistingPlayer".
                            prefixLength = "TemplateForm".Length + Constants.GUID_LENGTH;
                            if (aClickCommand.Action.Length > prefixLength)
                                aClickCommand.Action = aClickCommand.Action.Substring(0, prefixLength);
                        }
                        else
                        {
                            prefixLength = "CloneExistingPlayer".Length + Constants.GUID_LENGTH;
                            if (aClickCommand.Action.Length > prefixLength)
                                aClickCommand.Action = aClickCommand.Action.Substring(0, prefixLength);
                        }

                        // The player file is checked with false here, unlike the true used by
                        // Manage and Import, and the chosen player must still exist in the players
                        // XML and have a thumbnail.
                        if (!CheckPlayerFileWithErrorIfCorrupt(false) ||
                            !CheckPlayerExistence(aClickCommand.Action))
                        {
                            return;
                        }

                        // Set only after all player checks pass, so it marks a real dynamic menu
                        // selection.
                        bDynamicMenuClicked = true;
                    }
                    else
                    {
                        // A "clonemnu" id (the disabled placeholder's prefix) ends up here and
                        // gets the same file check as Manage and Import.
                        if (!CheckPlayerFileWithErrorIfCorrupt(true))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    if (!CheckPlayerFileWithErrorIfCorrupt(true))
                    {
                        return;
                    }
                }

                RunFlashWindow(aClickCommand.Action, objPresentation);
            }
            else
            {
                // Any id not matched by the branches above shows this message and runs nothing.
                MessageBox.Show("Process Click Bug.");
            }
            // Reached on success and after the non-presentation branches, so bCooldownFlag is
            // cleared once the command has been handled.
            bCooldownFlag = false;
        }//ProcessClick


        private bool CheckDefaultLanguageFile()
        {
            XmlDocument xmlLanguages = new XmlDocument();
            // The install path from the registry is joined directly to "language", so the folder
            // resolves correctly only when that path ends with a separator.
            string strResourcePath = TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH)
                + @"language" + System.IO.Path.DirectorySeparatorChar;

            if (!File.Exists(strResourcePath + TelbeTra.Base.Constants.LANGUAGES_FILENAME))
            {
                MessageBox.Show("The language file assigned to your system's language cannot be found! Kindly attempt to reinstall.", "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            xmlLanguages.Load(strResourcePath + TelbeTra.Base.Constants.LANGUAGES_FILENAME);

            // The current user's language code is looked up in the registry and matched against
            // the Code child of each Language entry; its ResourceFile child names the default
            // language file.
            XmlNode pathNode = xmlLanguages.SelectSingleNode("//Language[Code =\"" + TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_LANG, "currentuser") + "\"]/ResourceFile");
            if (pathNode == null)
            {
                MessageBox.Show("The language file assigned to your system's language cannot be found! Kindly attempt to reinstall.", "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            string strDefaultFilename = pathNode.InnerText;
            // All three failures show the same message: a missing languages file, no entry for the
            // language code, or a missing resource file.
            if (!File.Exists(strResourcePath + strDefaultFilename))
            {
                MessageBox.Show("The language file assigned to your system's language cannot be found! Kindly attempt to reinstall.", "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the language selected by the user for the content and the selected player is available and valid
        /// </summary>
        /// <param name="keyword">Keyword holding the template id of the player we are checking</param>
        /// <returns>True if everything is valid and False if not</returns>
        private bool CheckPlayerLanguageFile(string keyword)
        {
            // The player's id is taken from the menu keyword, and the player's own label language
            // is looked up in the players XML in the roaming ApplicationData folder.
            string templateID = GetTemplateID(keyword);
            System.Xml.XmlDocument xmlPlayers = new System.Xml.XmlDocument();
            String playersPath = Environment.GetEnvironmentVariable("APPDATA") + @"\Coral\players\coral-players.xml";
            xmlPlayers.Load(playersPath);

            string strPlayerLanguage = null;
            XmlNamespaceManager NsMgr = new XmlNamespaceManager(xmlPlayers.NameTable);
            // The language comes from the lang attribute of the player's labels element; if the
            // player, the element or the attribute is missing, it stays null.
            XmlNode selectedPlayerNode = xmlPlayers.SelectSingleNode("//player[@id='" + templateID + "']", NsMgr);
            if (selectedPlayerNode != null && selectedPlayerNode["labels"] != null && selectedPlayerNode["labels"].Attributes["lang"] != null)
                strPlayerLanguage = selectedPlayerNode["labels"].Attributes["lang"].Value;


           // Without a player language, the registry language must have a player resource file,
           // and a message is shown if it does not.
           if (String.IsNullOrEmpty(strPlayerLanguage))
           {
               return CheckRegistryPlayerLanguageExistence();
           }
           else
           {
               // A player language without a valid file falls back to the registry language
               // without a message; a message appears only if the fallback also fails.
               return CheckPlayerLanguageExistence(strPlayerLanguage) || CheckRegistryPlayerLanguageExistence();
           }
        }

        /// <summary>
        /// Checks if the file path assigned to a language is correct
        /// </summary>
        /// <param name="playerLanguage">Language to check</param>
        /// <returns>True if valid and False if not</returns>
        private bool CheckPlayerLanguageExistence(string playerLanguage)
        {
            System.Xml.XmlDocument xmlLanguages = new System.Xml.XmlDocument();
            string strResourcePath = TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH)
                + @"language" + System.IO.Path.DirectorySeparatorChar;
            xmlLanguages.Load(strResourcePath + TelbeTra.Base.Constants.LANGUAGES_FILENAME);
            
            // Finds the Language entry whose Code matches, then builds the full path from its
            // PlayerResourceFile child.
            XmlNode pathNode = xmlLanguages.SelectSingleNode("//Language[Code='" + playerLanguage + "']");

            string strPlayerFilename = null;
            if (pathNode != null)
            {
                // The returned value is true only when the entry exists and its player resource
                // file exists on disk.
                strPlayerFilename = strResourcePath + pathNode["PlayerResourceFile"].InnerText;
            }
            else
            {
                return false;
            }

            if (strPlayerFilename != null && File.Exists(strPlayerFilename))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the player language is the same as the one saved on the registry
        /// </summary>
        /// <returns>True if the player language is the same as the one saved on the registry and false if not</returns>
        private bool CheckRegistryPlayerLanguageExistence()
        {
            // Checks the current user's registry language code through
            // CheckPlayerLanguageExistence and shows the language error message when no player
            // resource file is found for it.
            if(!CheckPlayerLanguageExistence(TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_LANG, "currentuser")))
            {
                MessageBox.Show(_LangLoader.GetMessageValue("LangFileDNE"), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Check the existence of the player first in the xml file then in the folder
        /// </summary>
        /// <param name="keyword">Keyword to check</param>
        /// <returns>True if we can verify the existence of everything making this player and false if not</returns>
        private bool CheckPlayerExistence(string keyword)
        {
            string strTemplateID = "null";

            // Strips the known prefix to leave the player id, for example "TemplateForm" followed
            // by an id gives the id alone. A keyword with neither prefix leaves the literal "null"
            // as the id.
            if (keyword.StartsWith("TemplateForm"))
            {
                strTemplateID = keyword.Substring("TemplateForm".Length);
                keyword = "TemplateForm";
            }
            else if (keyword.StartsWith("CloneExistingPlayer"))
            {
                strTemplateID = keyword.Substring("CloneExistingPlayer".Length);
                keyword = "CloneExistingPlayer";
            }

            // Both prefixes lead to the same XML and thumbnail check.
            return CheckPlayerAgainstXMLAndThumbnails(strTemplateID);
        }

        private bool CheckPlayerAgainstXMLAndThumbnails(string strTemplateID)
        {
            bool bPlayerIDIsInXML = false;
            bool bThumbnailExists = false;

            // The players XML and the thumb folder both live in the player profile folder.
            string strProfilePath = Constants.FILEPATH_PLAYER;
            string strPlayerFilepath = strProfilePath + System.IO.Path.DirectorySeparatorChar + _strPlayersXMLFileName;

            try
            {
                XmlDocument xmlPlayerDoc = new XmlDocument();
                xmlPlayerDoc.Load(strPlayerFilepath);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlPlayerDoc.NameTable);
                nsmgr.AddNamespace(TelbeTra.Base.Constants.JV_NAMESPACE, _strPlayersSchemaNamespace);

                // Matches a player element with this id attribute under the namespaced players
                // root.
                XmlNode nodePlayerName = xmlPlayerDoc.SelectSingleNode(TelbeTra.Base.Constants.JV_NAMESPACE + ":players/player[@id=\"" + strTemplateID + "\"]", nsmgr);
                if (nodePlayerName != null)
                    bPlayerIDIsInXML = true;

                // A player also needs a thumbnail named after its id, such as thumb/<id>.png,
                // inside the profile folder.
                string strPlayerThumbnailPath = strProfilePath + System.IO.Path.DirectorySeparatorChar + "thumb";
                if (Directory.Exists(strPlayerThumbnailPath))
                {
                    if (File.Exists(strPlayerThumbnailPath + System.IO.Path.DirectorySeparatorChar + strTemplateID + ".png"))
                        bThumbnailExists = true;
                }

                // Either missing part counts as a removed player; one message covers both cases,
                // and the result is true only when both are found.
                if (!bPlayerIDIsInXML || !bThumbnailExists)
                {
                    MessageBox.Show(_LangLoader.GetMessageValue("PlayerNoLongerExists"), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                return (bPlayerIDIsInXML && bThumbnailExists);
            }
            catch (Exception exc)
            {
                // Any load or XPath error is shown to the user and counted as failure, so this
                // method never throws to ProcessClick.
                TelbeTra.Base.ErrorMessage.Show(exc);
                return false;
            }
        }

        private bool CheckLicense()
        {
            // Always returns true without inspecting anything.
            return true;
        }

        private bool CheckInstallPath()
        {
            // Fails when the install folder named in the registry does not exist, and shows the
            // path inside the formatted message.
            string strRegistryPath = TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_PATH);
            if (Directory.Exists(strRegistryPath))
                return true;

            MessageBox.Show(string.Format(_LangLoader.GetMessageValue("InstallPathNotFound"), strRegistryPath), "Coral", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
        #endregion
    }
}
