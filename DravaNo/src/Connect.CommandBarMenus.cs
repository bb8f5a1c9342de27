/*
 * Builds and maintains the command-bar interface used outside the ribbon. It adds a Coral popup to
 * each of three shortcut menus, switches the callout and quiz controls between their insert and
 * edit captions and tags, and shows or hides controls for beginner and advanced mode. Clicks from
 * all these controls reach one handler, which takes the action keyword from the control's tag and
 * a command id from its caption, then passes both to ProcessClick. Captions come from the 2003 and
 * ribbon label tables, so those must be loaded first. The tag prefixes written here must match the
 * stripping done in the click handler.
 */
namespace DravaNo {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DravaNo.Properties;
    using log4net;
    using log4net.Appender;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using Extensibility;

    public partial class Connect : IDTExtensibility2, IRibbonExtensibility {

        #region Private Methods - Menu/Ribbon UI

        /// <summary>
        /// While _bIsRibbonStandard is true (beginner mode), every authoring button is hidden and
        /// only switch-to-advanced shows. Advanced mode shows the authoring buttons and
        /// switch-to-standard and hides switch-to-advanced. The two branches must stay exact
        /// mirrors, or a button keeps the other mode's state.
        /// </summary>
        private void ResetToolbar() {
            if (_bIsRibbonStandard) {
                _toolbarbuttonInsertCallout.Visible = false;
                _toolbarbuttonSyncTimings.Visible = false;
                _toolbarbuttonInsertLink.Visible = false;
                _toolbarbuttonInsertFile.Visible = false;
                _toolbarbuttonInsertQuiz.Visible = false;
                _toolbarbuttonInsertFlash.Visible = false;
                _toolbarbuttonManageCallouts.Visible = false;
                _toolbarbuttonManageAttachments.Visible = false;
                _toolbarbuttonManageQuizzes.Visible = false;
                _toolbarbuttonSwitchToStandard.Visible = false;
                _toolbarbuttonSwitchToAdvanced.Visible = true;
            } else {
                _toolbarbuttonSyncTimings.Visible = true;
                _toolbarbuttonInsertCallout.Visible = true;
                _toolbarbuttonInsertLink.Visible = true;
                _toolbarbuttonInsertFile.Visible = true;
                _toolbarbuttonInsertQuiz.Visible = true;
                _toolbarbuttonInsertFlash.Visible = true;
                _toolbarbuttonManageCallouts.Visible = true;
                _toolbarbuttonManageAttachments.Visible = true;
                _toolbarbuttonManageQuizzes.Visible = true;
                _toolbarbuttonSwitchToStandard.Visible = true;
                _toolbarbuttonSwitchToAdvanced.Visible = false;
            }
        }

        //3. Create commandbar/menu
        void SetUpShortcutMenu(ref CommandBarPopup belmevelmenu, CommandBar commandbar, ref CommandBarButton button, ref CommandBarButton button1, ref CommandBarButton button2, ref CommandBarButton button3, ref CommandBarButton button4, ref CommandBarButton button5, ref CommandBarButton button6, ref CommandBarButton button7, ref CommandBarButton button8, int aCounterTag) {

            // Create and position the Belmevel menu
            commandbar.Protection = MsoBarProtection.msoBarNoProtection;

            // Passing true as the last argument makes the popup temporary, so PowerPoint does not
            // keep it between sessions; the ref parameter hands the new popup back to the caller's
            // field.
            belmevelmenu = (CommandBarPopup)commandbar.Controls.Add(MsoControlType.msoControlPopup, _unknown, _unknown, _unknown, true);
            belmevelmenu.BeginGroup = true;
            belmevelmenu.Caption = _ht2003Labels["mnuBelmevel"].ToString();
            belmevelmenu.Enabled = true;
            belmevelmenu.Visible = true;
            // AddButtons returns the same popup it received, so this assignment leaves the
            // reference unchanged; the buttons reach the caller through the ref parameters.
            belmevelmenu = AddButtons(ref belmevelmenu, ref button, ref button1, ref button2, ref button3, ref button4, ref button5, ref button6, ref button7, ref button8, aCounterTag);
        }

        /// <summary>
        /// Adds nine buttons in a fixed order, and callers rely on the slots: button4 is the
        /// callout button and button7 the quiz button, which the insert/edit switchers later
        /// rewrite. Each tag is "_" plus the counter plus the keyword, so counter 2 gives
        /// "_2InsertCallout". MenuItem_Click drops the first two characters to get "InsertCallout",
        /// so the counter must stay a single digit.
        /// </summary>
        private CommandBarPopup AddButtons(ref CommandBarPopup commandbar, ref CommandBarButton button, ref CommandBarButton button1, ref CommandBarButton button2, ref CommandBarButton button3, ref CommandBarButton button4, ref CommandBarButton button5, ref CommandBarButton button6, ref CommandBarButton button7, ref CommandBarButton button8, int aCounterTag) {
            button = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            button.Caption = (string)_ht2003Labels["btnPreviewSlide"];
            button.BeginGroup = true;
            button.Enabled = true;
            button.Visible = true;
            // The preview tag keeps its dotted keyword, so the click handler produces the action
            // "Util.PreviewSlide".
            button.Tag = "_" + aCounterTag + "Util.PreviewSlide";
            button.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.previewslide_small);
            button.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.previewslidemask_small);
            // Every button shares the one delegate that OnConnection creates before
            // CommandBars_Update calls this method.
            button.Click += menuClickHandler;

            button1 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            button1.Caption = (string)_ht2003Labels["btnRecordNarration"];
            button1.Enabled = true;
            button1.Visible = true;
            button1.Tag = "_" + aCounterTag + "RecordNarration";
            button1.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.recordnarration_small);
            button1.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.recordnarrationmask_small);
            button1.Click += menuClickHandler;

            button2 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            button2.Caption = (string)_ht2003Labels["btnImportNarration"];
            button2.Enabled = true;
            button2.Visible = true;
            button2.Tag = "_" + aCounterTag + "ImportNarration";
            button2.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.importnarration_small);
            button2.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.importnarrationmask_small);
            button2.Click += menuClickHandler;

            {
                button3 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button3.Caption = (string)_ht2003Labels["btnSyncTimings"];
                button3.Enabled = true;
                button3.Visible = true;
                button3.Tag = "_" + aCounterTag + "SyncTimings";
                button3.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.synctimings_small);
                button3.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.synctimingsmask_small);
                button3.Click += menuClickHandler;

                button4 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                // Insert captions join the popInsert label, with ampersands removed, to the item
                // label. If popInsert were "&Insert" and the item "Callout", the caption would be
                // "Insert Callout", the exact form MenuItem_Click compares against.
                button4.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCallout"];
                button4.Enabled = true;
                button4.Visible = true;
                button4.Tag = "_" + aCounterTag + "InsertCallout";
                button4.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertcallout_small);
                button4.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertcalloutmask_small);
                button4.Click += menuClickHandler;

                button5 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button5.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertLink"];
                button5.Enabled = true;
                button5.Visible = true;
                button5.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertlink_small);
                button5.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertlinkmask_small);
                button5.Tag = "_" + aCounterTag + "InsertLink";
                button5.Click += menuClickHandler;

                button6 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button6.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertFile"];
                button6.Enabled = true;
                button6.Visible = true;
                button6.Tag = "_" + aCounterTag + "InsertFile";
                button6.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertfile_small);
                button6.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertfilemask_small);
                button6.Click += menuClickHandler;

                button7 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button7.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertQuiz"];
                button7.Enabled = true;
                button7.Visible = true;
                button7.Tag = "_" + aCounterTag + "InsertQuiz";
                button7.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertquiz_small);
                button7.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertquizmask_small);
                button7.Click += menuClickHandler;

                button8 = (CommandBarButton)commandbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
                button8.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertFlash"];
                button8.Enabled = true;
                button8.Visible = true;
                button8.Tag = "_" + aCounterTag + "InsertFlashMovie";
                button8.Picture = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertflashmovie_small);
                button8.Mask = PictureConverter.ImageToPictureDisp(DravaNo.Properties.Resources.insertflashmoviemask_small);
                button8.Click += menuClickHandler;
            }

            return commandbar;
        }

        /// <summary>
        /// Toggles the 2003 toolbar's callout button: edit text comes from the ribbon label table,
        /// insert text from the 2003 table. MenuItem_Click removes the "toolbar_" prefix, so the
        /// action becomes "EditCallout" or "InsertCallout".
        /// </summary>
        private void SetInsertOrEditCalloutToolbarButton(bool bIsEdit) {
            if (bIsEdit) {
                _toolbarbuttonInsertCallout.Caption = (string)_htRibbonLabels["btnEditCallout"];
                _toolbarbuttonInsertCallout.DescriptionText = (string)_htRibbonLabels["btnEditCallout"];
                _toolbarbuttonInsertCallout.Tag = "toolbar_EditCallout";
            } else {
                _toolbarbuttonInsertCallout.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCallout"];
                _toolbarbuttonInsertCallout.DescriptionText = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCallout"];
                _toolbarbuttonInsertCallout.Tag = "toolbar_InsertCallout";
            }
        }

        /// <summary>
        /// Same switch for the quiz toolbar button, giving the actions "EditQuiz" or "InsertQuiz".
        /// </summary>
        private void SetInsertOrEditQuizToolbarButton(bool bIsEdit) {
            if (bIsEdit) {
                _toolbarbuttonInsertQuiz.Caption = (string)_htRibbonLabels["btnEditQuiz"];
                _toolbarbuttonInsertQuiz.DescriptionText = (string)_htRibbonLabels["btnEditQuiz"];
                _toolbarbuttonInsertQuiz.Tag = "toolbar_EditQuiz";
            } else {
                _toolbarbuttonInsertQuiz.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertQuiz"];
                _toolbarbuttonInsertQuiz.DescriptionText = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertQuiz"];
                _toolbarbuttonInsertQuiz.Tag = "toolbar_InsertQuiz";
            }
        }

        /// <summary>
        /// Only the tag of the main-menu callout item changes and its caption stays the insert
        /// label. MenuItem_Click therefore still resolves the id btnInsertCallout while the action
        /// becomes "EditCallout".
        /// </summary>
        private void SetInsertOrEditCalloutMenuButton(bool bIsEdit) {
            if (bIsEdit) {
                cmdInsertCallout.Tag = "EditCallout";
            } else {
                cmdInsertCallout.Tag = "InsertCallout";
            }
        }

        /// <summary>
        /// Same tag-only switch for the main-menu quiz item.
        /// </summary>
        private void SetInsertOrEditQuizMenuButton(bool bIsEdit) {
            if (bIsEdit) {
                cmdInsertQuiz.Tag = "EditQuiz";
            } else {
                cmdInsertQuiz.Tag = "InsertQuiz";
            }
        }

        /// <summary>
        /// Rewrites the caption and tag of one shortcut-menu callout button. aCounterTag should be
        /// the counter the button was created with (0 Frames, 1 Thumbnails, 2 Shapes) so the tag
        /// keeps the two-character prefix the click handler strips.
        /// </summary>
        private void SetInsertOrEditCalloutMenuButton(ref CommandBarButton button4, bool bIsEdit, int aCounterTag) {
            if (bIsEdit) {
                button4.Caption = (string)_htRibbonLabels["btnEditCallout"];
                button4.Tag = "_" + aCounterTag + "EditCallout";
            } else {
                button4.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCallout"];
                button4.Tag = "_" + aCounterTag + "InsertCallout";
            }
        }

        /// <summary>
        /// Quiz counterpart for the button7 slot, writing "_nEditQuiz" or "_nInsertQuiz".
        /// </summary>
        private void SetInsertOrEditQuizMenuButton(ref CommandBarButton button7, bool bIsEdit, int aCounterTag) {
            if (bIsEdit) {
                button7.Caption = (string)_htRibbonLabels["btnEditQuiz"];
                button7.Tag = "_" + aCounterTag + "EditQuiz";
            } else {
                button7.Caption = StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertQuiz"];
                button7.Tag = "_" + aCounterTag + "InsertQuiz";
            }
        }
        #endregion

        #region Private Methods - Events - Menu
        // 6.
        // What happens when menu item is clicked
        private void MenuItem_Click(CommandBarButton Ctrl, ref bool CancelDefault) {
           // An empty tag marks a disabled placeholder such as the no-player entry, so nothing
           // runs for it.
           if (Ctrl.Tag.Equals(""))
                return;
            // Get rid of prefix
            string count;
           // Three tag forms are accepted: "toolbar_X" gives X, and "_nX" gives X after the
           // underscore and one digit are dropped. Any other tag, such as those read from the menu
           // XML or on player items, is used whole as the action.
           if (Ctrl.Tag.StartsWith("toolbar_")){
                        count = Ctrl.Tag.Substring(8 /*"toolbar_".length()*/);
           }
           else {
                if (Ctrl.Tag.StartsWith("_")){
                    count = Ctrl.Tag.Substring(1 /*"_".length()*/ + 1);
                }else{
                    count = Ctrl.Tag;
                }
           }

           // The command id comes from the caption, not the tag, compared with each label in turn.
           // The first match wins, so two commands sharing a label both resolve to the earlier id.
           string selected = Ctrl.Caption;

            string sTemplateId;
            if (selected.Equals(_ht2003Labels["btnSwitchToAdvanced"])) {
                sTemplateId = "btnSwitchToAdvanced";
            } else if (selected.Equals(_ht2003Labels["btnSwitchToBeginner"])) {
                sTemplateId = "btnSwitchToBeginner";
            } else if (selected.Equals(_ht2003Labels["btnBelmevelSupportOnline"])) {
                sTemplateId = "btnBelmevelSupportOnline";
            } else if (selected.Equals(_ht2003Labels["btnAboutBelmevelPresenter"])) {
                sTemplateId = "btnAboutBelmevelPresenter";
            } else if (selected.Equals(_ht2003Labels["btnBelmevelHelp"])) {
                sTemplateId = "btnBelmevelHelp";
            } else if (selected.Equals(_ht2003Labels["dmnEditPlayer"])) {
                sTemplateId = "dmnEditPlayer";
            } else if (selected.Equals(_ht2003Labels["btnCloneExistingPlayer"])) {
                sTemplateId = "btnCloneExistingPlayer";
            } else if (selected.Equals(_ht2003Labels["btnImportPlayers"])) {
                sTemplateId = "btnImportPlayers";
            } else if (selected.Equals(_ht2003Labels["btnAdjustMic"])) {
                sTemplateId = "btnAdjustMic";
            } else if (selected.Equals(_ht2003Labels["btnPreviewSlide"])) {
                sTemplateId = "btnPreviewSlide";
            } else if (selected.Equals(_ht2003Labels["btnRecordNarration"])) {
                sTemplateId = "btnRecordNarration";
            } else if (selected.Equals(_ht2003Labels["btnImportNarration"])) {
                sTemplateId = "btnImportNarration";
            } else if (selected.Equals(_ht2003Labels["btnSyncTimings"])) {
                sTemplateId = "btnSyncTimings";
            } else if (selected.Equals(_ht2003Labels["btnInsertCallout"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCallout"])) {
                // Both the bare label and the combined caption built by AddButtons map to the same
                // id.
                sTemplateId = "btnInsertCallout";
            } else if (selected.Equals(_htRibbonLabels["btnEditCallout"])) {
                sTemplateId = "btnEditCallout";
            } else if (selected.Equals(_ht2003Labels["btnInsertFile"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertFile"])) {
                sTemplateId = "btnInsertFile";
            } else if (selected.Equals(_ht2003Labels["btnInsertLink"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertLink"])) {
                sTemplateId = "btnInsertLink";
            } else if (selected.Equals(_ht2003Labels["btnInsertQuiz"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertQuiz"])) {
                sTemplateId = "btnInsertQuiz";
            } else if (selected.Equals(_htRibbonLabels["btnEditQuiz"])) {
                sTemplateId = "btnEditQuiz";
            } else if (selected.Equals(_ht2003Labels["btnInsertFlash"]) || 
                       selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertFlash"])) {
                sTemplateId = "btnInsertFlash";
            } else if (selected.Equals(_ht2003Labels["btnPreviewPresentation"])) {
                sTemplateId = "btnPreviewPresentation";
            } else if (selected.Equals(_ht2003Labels["btnPublishWizard"])) {
                sTemplateId = "btnPublishWizard";
            } else if (selected.Equals(_ht2003Labels["btnWeb"])) {
                sTemplateId = "btnWeb";
            } else if (selected.Equals(_ht2003Labels["btnLMS"])) {
                sTemplateId = "btnLMS";
            } else if (selected.Equals(_ht2003Labels["btnInsertCustomTab"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popInsert"]) + " " + (string)_ht2003Labels["btnInsertCustomTab"])) {
                sTemplateId = "btnInsertCustomTab";
            } else if (selected.Equals(_ht2003Labels["btnManageCallouts"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popManage"]) + " " + (string)_ht2003Labels["btnManageCallouts"])) {
                sTemplateId = "btnManageCallouts";
            } else if (selected.Equals(_ht2003Labels["btnManageCustomTabs"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popManage"]) + " " + (string)_ht2003Labels["btnManageCustomTabs"])) {
                sTemplateId = "btnManageCustomTabs";
            } else if (selected.Equals(_ht2003Labels["btnManageQuizzes"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popManage"]) + " " + (string)_ht2003Labels["btnManageQuizzes"])) {
                sTemplateId = "btnManageQuizzes";
            } else if (selected.Equals(_ht2003Labels["btnManageAttachments"]) || 
                      selected.Equals(StripAmpersand((string)_ht2003Labels["popManage"]) + " " + (string)_ht2003Labels["btnManageAttachments"])) {
                sTemplateId = "btnManageAttachments";
            } else if (selected.Equals(_ht2003Labels["btnManagePlayers"])) {
                sTemplateId = "btnManagePlayers";
            } else if (Ctrl.Tag.StartsWith("CloneExistingPlayer")) {
                sTemplateId = "btnCloneExistingPlayer";
            } else if (Ctrl.Tag.StartsWith("TemplateForm")) {
                sTemplateId = "dmnEditPlayer";
            } else {
                // A click whose caption and tag fit no case still reaches ProcessClick, with the
                // literal id "BUG".
                sTemplateId = "BUG";
            }
            // The resolved id becomes the command's ID and the stripped tag its Action.
            ClickCommand action = new ClickCommand(sTemplateId, count);

            ProcessClick(action);
        }

        /// <summary>
        /// Applies the current mode to every control recorded in listMenuItems. Advanced-only
        /// items, matched by their unstripped 2003 labels or by player tag prefixes, are hidden in
        /// beginner mode, and switch-to-advanced shows only in beginner mode. A control whose
        /// Caption or Tag read throws is skipped by the catch and keeps its current visibility.
        /// </summary>
        private void RefreshBelmevelMenu() {
            foreach (CommandBarControl aCtrl in listMenuItems) {
                try {
                    string aCaption = aCtrl.Caption;
                    if (aCaption.Equals(_ht2003Labels["btnSyncTimings"]) ||
                        aCaption.Equals(_ht2003Labels["popInsert"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertCallout"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertFile"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertLink"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertCustomTab"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertFlash"]) ||
                        aCaption.Equals(_ht2003Labels["btnInsertQuiz"]) ||
                        aCaption.Equals(_ht2003Labels["popManage"]) ||
                        aCaption.Equals(_ht2003Labels["btnManageCallouts"]) ||
                        aCaption.Equals(_ht2003Labels["btnManageAttachments"]) ||
                        aCaption.Equals(_ht2003Labels["btnManageCustomTabs"]) ||
                        aCaption.Equals(_ht2003Labels["btnManageQuizzes"]) ||
                        aCaption.Equals(_ht2003Labels["btnCloneExistingPlayer"]) ||
                        aCaption.Equals(_ht2003Labels["dmnEditPlayer"]) ||
                        aCtrl.Tag.StartsWith("CloneExistingPlayer") ||
                        aCtrl.Tag.StartsWith("TemplateForm") ||
                        aCaption.Equals(_ht2003Labels["btnSwitchToBeginner"])) {
                        if(_bIsRibbonStandard) {
                            // BEGINNER MODE
                            aCtrl.Visible = false;
                        } else {
                            // ADVANCED MODE
                            aCtrl.Visible = true;
                        }
                    } else if (aCaption.Equals(_ht2003Labels["btnSwitchToAdvanced"])) {
                        if(_bIsRibbonStandard) {
                            // BEGINNER MODE
                            aCtrl.Visible = true;
                        } else {
                            // ADVANCED MODE
                            aCtrl.Visible = false;
                        }
                    } else {
                        // Every other listed item is made visible on each refresh.
                        aCtrl.Visible = true;
                    }
                } catch {
                    // not all items have Captions, that's OK
                }
            }

        }
        #endregion

        #region Private Methods - Misc
        /// <summary>
        /// CommandBars is a one-based COM collection, hence the loop from 1 to Count inclusive. A
        /// name not found shows a message box and returns null.
        /// </summary>
        private CommandBar getMenuByName(CommandBars allMenus, String name) {
            for (int i = 1; i <= allMenus.Count; i++) {
                if (allMenus[i].Name == name) {
                    return allMenus[i];
                }
            }
            MessageBox.Show("Menu " + name + " not found!");
            return null;
        }
        #endregion
    }
}
