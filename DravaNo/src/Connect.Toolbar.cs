/*
 * Builds a classic Office command-bar toolbar for the add-in by adding twenty-one buttons to the
 * existing _toolbar in a fixed left-to-right order. Each button gets a caption and description
 * looked up in _ht2003Labels, a "toolbar_" tag, a group-separator flag, an icon and mask converted
 * from embedded resources, and the single shared menuClickHandler. After every button exists,
 * ResetToolbar is called, and then a registry setting decides whether the toolbar starts visible
 * or hidden. _toolbar and _ht2003Labels must already be filled before SetUpToolbar runs, and each
 * created button is kept in a field of this partial Connect class.
 */
using Microsoft.Office.Core;
using Extensibility;
using System;
using System.Windows.Forms;
using PPT = Microsoft.Office.Interop.PowerPoint;
using DravaNo.Properties;

namespace DravaNo
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	public partial class Connect : Object, Extensibility.IDTExtensibility2, IRibbonExtensibility
	{
        /// <summary>
        /// Populates _toolbar with its buttons, calls ResetToolbar, and applies the saved
        /// visibility; it assumes _toolbar is an existing command bar and _ht2003Labels already
        /// holds every label key read here. It does not remove earlier controls, so calling it
        /// twice on the same bar adds a second set of buttons.
        /// </summary>
        private void SetUpToolbar()
        {
            // Controls.Add appends a new plain button at the end of the bar, since the Before
            // argument is passed _unknown like Id and Parameter; the final true makes the control
            // temporary, so Office discards it when the application closes instead of saving it
            // with the bar. The result is cast to CommandBarButton to reach Caption, Picture and
            // Click. Storing it in a field rather than a local keeps the COM wrapper referenced,
            // which is what keeps its Click event firing after this method returns.
            _toolbarbuttonPublishWizard = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            // The label table is a key-to-object lookup, so each entry is cast to string; Caption
            // and DescriptionText take the same text, and renaming a key here must be matched in
            // whatever fills _ht2003Labels.
            _toolbarbuttonPublishWizard.Caption = (string)(_ht2003Labels["btnPublishWizard"]);
            _toolbarbuttonPublishWizard.DescriptionText = (string)(_ht2003Labels["btnPublishWizard"]);
            // Every button uses the same menuClickHandler, so the tag is the per-button string
            // that sets one clicked control apart from the others; tags are not derived from field
            // names and must match exactly what the handler compares against.
            _toolbarbuttonPublishWizard.Tag = "toolbar_PublishWizard";
            // BeginGroup true draws a separator before this button, so this button opens the first
            // group: publish wizard, web and LMS.
            _toolbarbuttonPublishWizard.BeginGroup = true;
            // CommandBarButton.Picture needs an OLE picture, so the embedded resource image is
            // converted through Connect.PictureConverter before assignment.
            _toolbarbuttonPublishWizard.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishwizard_small);
            // The mask is a separate resource paired with the icon above; Office uses it to decide
            // which icon pixels show as transparent, so changing one image without its mask can
            // leave stray background around the icon.
            _toolbarbuttonPublishWizard.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishwizardmask_small);
            // All buttons are wired to this one delegate; a new button needs this line too, or it
            // will appear on the bar but do nothing when clicked.
            _toolbarbuttonPublishWizard.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Its tag carries a "Util." segment ("toolbar_Util.PublishToWeb"), unlike the wizard's
            // tag, so the exact string matters when matching tags.
            _toolbarbuttonPublishToWeb = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonPublishToWeb.Caption = (string)(_ht2003Labels["btnWeb"]);
            _toolbarbuttonPublishToWeb.DescriptionText = (string)(_ht2003Labels["btnWeb"]);
            _toolbarbuttonPublishToWeb.Tag = "toolbar_Util.PublishToWeb";
            _toolbarbuttonPublishToWeb.BeginGroup = false;
            _toolbarbuttonPublishToWeb.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishtoweb_small);
            _toolbarbuttonPublishToWeb.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishtowebmask_small);
            _toolbarbuttonPublishToWeb.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Third button of the publish group; BeginGroup false keeps it next to the web button
            // with no separator.
            _toolbarbuttonPublishToLMS = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonPublishToLMS.Caption = (string)(_ht2003Labels["btnLMS"]);
            _toolbarbuttonPublishToLMS.DescriptionText = (string)(_ht2003Labels["btnLMS"]);
            _toolbarbuttonPublishToLMS.Tag = "toolbar_Util.PublishToLMS";
            _toolbarbuttonPublishToLMS.BeginGroup = false;
            _toolbarbuttonPublishToLMS.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishtolms_small);
            _toolbarbuttonPublishToLMS.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.publishtolmsmask_small);
            _toolbarbuttonPublishToLMS.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // BeginGroup true starts the preview group (slide, presentation), placing a separator
            // after the LMS button.
            _toolbarbuttonPreviewSlide = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonPreviewSlide.Caption = (string)(_ht2003Labels["btnPreviewSlide"]);
            _toolbarbuttonPreviewSlide.DescriptionText = (string)(_ht2003Labels["btnPreviewSlide"]);
            _toolbarbuttonPreviewSlide.Tag = "toolbar_Util.PreviewSlide";
            _toolbarbuttonPreviewSlide.BeginGroup = true;
            _toolbarbuttonPreviewSlide.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.previewslide_small);
            _toolbarbuttonPreviewSlide.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.previewslidemask_small);
            _toolbarbuttonPreviewSlide.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler); 

            // Second preview button; its tag uses the same "toolbar_Util." form as the slide
            // preview.
            _toolbarbuttonPreviewPresentation = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonPreviewPresentation.Caption = (string)(_ht2003Labels["btnPreviewPresentation"]);
            _toolbarbuttonPreviewPresentation.DescriptionText = (string)(_ht2003Labels["btnPreviewPresentation"]);
            _toolbarbuttonPreviewPresentation.Tag = "toolbar_Util.PreviewPresentation";
            _toolbarbuttonPreviewPresentation.BeginGroup = false;
            _toolbarbuttonPreviewPresentation.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.previewpresentation_small);
            _toolbarbuttonPreviewPresentation.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.previewpresentationmask_small);
            _toolbarbuttonPreviewPresentation.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Opens the narration group of three buttons (record, import, sync timings), whose
            // tags have no "Util." segment.
            _toolbarbuttonRecordNarration = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonRecordNarration.Caption = (string)(_ht2003Labels["btnRecordNarration"]);
            _toolbarbuttonRecordNarration.DescriptionText = (string)(_ht2003Labels["btnRecordNarration"]);
            _toolbarbuttonRecordNarration.Tag = "toolbar_RecordNarration";
            _toolbarbuttonRecordNarration.BeginGroup = true;
            _toolbarbuttonRecordNarration.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.recordnarration_small);
            _toolbarbuttonRecordNarration.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.recordnarrationmask_small);
            _toolbarbuttonRecordNarration.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Shares the narration group with the record button because BeginGroup stays false.
            _toolbarbuttonImportNarration = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonImportNarration.Caption = (string)(_ht2003Labels["btnImportNarration"]);
            _toolbarbuttonImportNarration.DescriptionText = (string)(_ht2003Labels["btnImportNarration"]);
            _toolbarbuttonImportNarration.Tag = "toolbar_ImportNarration";
            _toolbarbuttonImportNarration.BeginGroup = false;
            _toolbarbuttonImportNarration.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.importnarration_small);
            _toolbarbuttonImportNarration.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.importnarrationmask_small);
            _toolbarbuttonImportNarration.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Last button of the narration group; the next button starts a new group.
            _toolbarbuttonSyncTimings = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonSyncTimings.Caption = (string)(_ht2003Labels["btnSyncTimings"]);
            _toolbarbuttonSyncTimings.DescriptionText = (string)(_ht2003Labels["btnSyncTimings"]);
            _toolbarbuttonSyncTimings.Tag = "toolbar_SyncTimings";
            _toolbarbuttonSyncTimings.BeginGroup = false;
            _toolbarbuttonSyncTimings.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.synctimings_small);
            _toolbarbuttonSyncTimings.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.synctimingsmask_small);
            _toolbarbuttonSyncTimings.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // The five Insert buttons build their text from two labels: the "popInsert" label
            // passed through StripAmpersand, a single space, then the button's own label. For
            // example, if StripAmpersand returned "Insert" and btnInsertCallout were "Callout",
            // Caption and DescriptionText would both be "Insert Callout". The same joined text is
            // built twice instead of being reused.
            _toolbarbuttonInsertCallout = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonInsertCallout.Caption = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertCallout"]);
            _toolbarbuttonInsertCallout.DescriptionText = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertCallout"]);
            _toolbarbuttonInsertCallout.Tag = "toolbar_InsertCallout";
            _toolbarbuttonInsertCallout.BeginGroup = true;
            _toolbarbuttonInsertCallout.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertcallout_small);
            _toolbarbuttonInsertCallout.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertcalloutmask_small);
            _toolbarbuttonInsertCallout.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Joins the same "popInsert" prefix with btnInsertLink; BeginGroup false keeps it in
            // the Insert group.
            _toolbarbuttonInsertLink = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonInsertLink.Caption = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertLink"]);
            _toolbarbuttonInsertLink.DescriptionText = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertLink"]);
            _toolbarbuttonInsertLink.Tag = "toolbar_InsertLink";
            _toolbarbuttonInsertLink.BeginGroup = false;
            _toolbarbuttonInsertLink.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertlink_small);
            _toolbarbuttonInsertLink.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertlinkmask_small);
            _toolbarbuttonInsertLink.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Joins the "popInsert" prefix with btnInsertFile for the third button of the Insert
            // group.
            _toolbarbuttonInsertFile = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonInsertFile.Caption = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertFile"]);
            _toolbarbuttonInsertFile.DescriptionText = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertFile"]);
            _toolbarbuttonInsertFile.Tag = "toolbar_InsertFile";
            _toolbarbuttonInsertFile.BeginGroup = false;
            _toolbarbuttonInsertFile.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertfile_small);
            _toolbarbuttonInsertFile.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertfilemask_small);
            _toolbarbuttonInsertFile.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Joins the "popInsert" prefix with btnInsertQuiz for the fourth button of the Insert
            // group.
            _toolbarbuttonInsertQuiz = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonInsertQuiz.Caption = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertQuiz"]);
            _toolbarbuttonInsertQuiz.DescriptionText = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertQuiz"]);
            _toolbarbuttonInsertQuiz.Tag = "toolbar_InsertQuiz";
            _toolbarbuttonInsertQuiz.BeginGroup = false;
            _toolbarbuttonInsertQuiz.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertquiz_small);
            _toolbarbuttonInsertQuiz.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertquizmask_small);
            _toolbarbuttonInsertQuiz.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Its tag reads "toolbar_InsertFlashMovie" while the field is named InsertFlash, so
            // the tag string, not the field name, is what must line up with the handler.
            _toolbarbuttonInsertFlash = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonInsertFlash.Caption = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertFlash"]);
            _toolbarbuttonInsertFlash.DescriptionText = StripAmpersand((string)(_ht2003Labels["popInsert"])) + " " + (string)(_ht2003Labels["btnInsertFlash"]);
            _toolbarbuttonInsertFlash.Tag = "toolbar_InsertFlashMovie";
            _toolbarbuttonInsertFlash.BeginGroup = false;
            _toolbarbuttonInsertFlash.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertflashmovie_small);
            _toolbarbuttonInsertFlash.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.insertflashmoviemask_small);
            _toolbarbuttonInsertFlash.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Starts the Manage group, which follows the Insert pattern but takes its prefix from
            // the "popManage" label instead of "popInsert".
            _toolbarbuttonManageCallouts = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonManageCallouts.Caption = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageCallouts"]);
            _toolbarbuttonManageCallouts.DescriptionText = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageCallouts"]);
            _toolbarbuttonManageCallouts.Tag = "toolbar_ManageCallouts";
            _toolbarbuttonManageCallouts.BeginGroup = true;
            _toolbarbuttonManageCallouts.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.managecallouts_small);
            _toolbarbuttonManageCallouts.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.managecalloutsmask_small);
            _toolbarbuttonManageCallouts.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Joins the "popManage" prefix with btnManageAttachments and stays in the Manage
            // group.
            _toolbarbuttonManageAttachments = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonManageAttachments.Caption = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageAttachments"]);
            _toolbarbuttonManageAttachments.DescriptionText = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageAttachments"]);
            _toolbarbuttonManageAttachments.Tag = "toolbar_ManageAttachments";
            _toolbarbuttonManageAttachments.BeginGroup = false;
            _toolbarbuttonManageAttachments.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.manageattachments_small);
            _toolbarbuttonManageAttachments.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.manageattachmentsmask_small);
            _toolbarbuttonManageAttachments.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Its tag is the singular "toolbar_ManageQuiz" although the field and label key use
            // "Quizzes"; the handler has to match this tag exactly.
            _toolbarbuttonManageQuizzes = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonManageQuizzes.Caption = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageQuizzes"]);
            _toolbarbuttonManageQuizzes.DescriptionText = StripAmpersand((string)(_ht2003Labels["popManage"])) + " " + (string)(_ht2003Labels["btnManageQuizzes"]);
            _toolbarbuttonManageQuizzes.Tag = "toolbar_ManageQuiz";
            _toolbarbuttonManageQuizzes.BeginGroup = false;
            _toolbarbuttonManageQuizzes.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.managequizzes_small);
            _toolbarbuttonManageQuizzes.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.managequizzesmask_small);
            _toolbarbuttonManageQuizzes.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler); 

            // Starts the player group; these captions use the button label alone, with no popup
            // prefix.
            _toolbarbuttonManagePlayers = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonManagePlayers.Caption = (string)(_ht2003Labels["btnManagePlayers"]);
            _toolbarbuttonManagePlayers.DescriptionText = (string)(_ht2003Labels["btnManagePlayers"]);
            _toolbarbuttonManagePlayers.Tag = "toolbar_ManagePlayers";
            _toolbarbuttonManagePlayers.BeginGroup = true;
            _toolbarbuttonManagePlayers.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.manageplayer_small);
            _toolbarbuttonManagePlayers.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.manageplayermask_small);
            _toolbarbuttonManagePlayers.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler); 

            // Its tag reads "toolbar_ImportTemplate" even though the field and label key mention
            // players, so the tag is the value that ties this button to its action.
            _toolbarbuttonImportPlayers = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonImportPlayers.Caption = (string)(_ht2003Labels["btnImportPlayers"]);
            _toolbarbuttonImportPlayers.DescriptionText = (string)(_ht2003Labels["btnImportPlayers"]);
            _toolbarbuttonImportPlayers.Tag = "toolbar_ImportTemplate";
            _toolbarbuttonImportPlayers.BeginGroup = false;
            _toolbarbuttonImportPlayers.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.importplayer_small);
            _toolbarbuttonImportPlayers.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.importplayermask_small);
            _toolbarbuttonImportPlayers.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // The SwitchToStandard button takes its text from the "btnSwitchToBeginner" key, so
            // label key, field name and tag don't all share one word.
            _toolbarbuttonSwitchToStandard = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonSwitchToStandard.Caption = (string)(_ht2003Labels["btnSwitchToBeginner"]);
            _toolbarbuttonSwitchToStandard.DescriptionText = (string)(_ht2003Labels["btnSwitchToBeginner"]);
            _toolbarbuttonSwitchToStandard.Tag = "toolbar_SwitchToStandard";
            _toolbarbuttonSwitchToStandard.BeginGroup = true;
            _toolbarbuttonSwitchToStandard.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.switch_small);
            _toolbarbuttonSwitchToStandard.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.switchmask_small);
            _toolbarbuttonSwitchToStandard.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Also begins its own group, so the two switch buttons are divided by a separator;
            // both use the same switch icon and mask, so only their captions tell them apart.
            _toolbarbuttonSwitchToAdvanced = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonSwitchToAdvanced.Caption = (string)(_ht2003Labels["btnSwitchToAdvanced"]);
            _toolbarbuttonSwitchToAdvanced.DescriptionText = (string)(_ht2003Labels["btnSwitchToAdvanced"]);
            _toolbarbuttonSwitchToAdvanced.Tag = "toolbar_SwitchToAdvanced";
            _toolbarbuttonSwitchToAdvanced.BeginGroup = true;
            _toolbarbuttonSwitchToAdvanced.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.switch_small);
            _toolbarbuttonSwitchToAdvanced.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.switchmask_small);
            _toolbarbuttonSwitchToAdvanced.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Last button on the bar; BeginGroup false places it in the same group as the advanced
            // switch.
            _toolbarbuttonBelmevelHelp = (CommandBarButton)_toolbar.Controls.Add(MsoControlType.msoControlButton, _unknown, _unknown, _unknown, true);
            _toolbarbuttonBelmevelHelp.Caption = (string)(_ht2003Labels["btnBelmevelHelp"]);
            _toolbarbuttonBelmevelHelp.DescriptionText = (string)(_ht2003Labels["btnBelmevelHelp"]);
            _toolbarbuttonBelmevelHelp.Tag = "toolbar_BelmevelHelp";
            _toolbarbuttonBelmevelHelp.BeginGroup = false;
            _toolbarbuttonBelmevelHelp.Picture = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.help_small);
            _toolbarbuttonBelmevelHelp.Mask = Connect.PictureConverter.ImageToPictureDisp(global::DravaNo.Properties.Resources.helpmask_small);
            _toolbarbuttonBelmevelHelp.Click += new _CommandBarButtonEvents_ClickEventHandler(menuClickHandler);

            // Called only after all twenty-one buttons have been added, so ResetToolbar runs
            // against the complete set of controls instead of a partly built bar.
            ResetToolbar();
            
            // The stored setting is read as a string and ToUpper is called on it directly, so
            // GetRegistryValue has to return a non-null string here.
            string toolbarvis = TelbeTra.Util.BelmevelUtils.GetRegistryValue(TelbeTra.Base.Constants.REG_KEY_TOOLBAR_VIS);
            // The comparison ignores letter case by upper-casing first: "false", "False" and
            // "FALSE" all hide the toolbar, while anything else, including "true", "0" or an empty
            // string, leaves it visible.
            if (toolbarvis.ToUpper().Equals("FALSE"))
            {
                // Hides the whole command bar; its buttons still exist and stay wired to
                // menuClickHandler.
                _toolbar.Visible = false;
            }
            else
            {
                // Shows the bar for every value other than "false", so a new or unset setting
                // defaults to a visible toolbar.
                _toolbar.Visible = true;
            }
        }
	}
}
