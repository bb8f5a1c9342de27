/*
 * Hosts a Flash movie that lists a presentation's callouts and answers its ExternalInterface calls
 * by name in proxy_ExternalInterfaceCall, passing extDoClose and unknown names on to the base
 * form. Callout rows are read on first use from the publish settings XML into strCalloutData. A
 * separate per-row copy in strIncommingCalloutDataFromEditor is overwritten by CallEditor after
 * each modal EditCallout session. The movie resets and refills strIncommingCalloutData one row at
 * a time through InputValidation; StartDirtyValidator compares those rows with the loaded and
 * edited data, and StartValidator drops deleted rows, rejects two rows on one slide and joins the
 * rest with the editor fields. SaveData writes the joined rows back through XMLCallouts, and every
 * call runs with the settings file unlocked and locks it again afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AxShockwaveFlashObjects;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using log4net;
using System.Linq;

using Flash.External;
using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
    /// <summary>
    /// Class for manage callouts form
    /// </summary>
    public class ManageCallouts : FlashBaseForm
    {
        /// <summary>
        /// Codes the movie passes to extGetMsg; GetMsg maps each one to a label or message from the
        /// language loader.
        /// </summary>
        private const int MSG_SAVE_BEFORE_EXIT = 1;
        private const int MSG_HEADER_SLIDE = 2;
        private const int MSG_HEADER_TYPE = 3;
        private const int MSG_HEADER_CONTENT = 4;
        private const int MSG_BUTTON_CANCEL = 5;
        private const int MSG_BUTTON_DONE = 6;

        /// <summary>
        /// Tooltip codes start at 100; GetMsg maps them the same way as the codes above.
        /// </summary>
        private const int MSG_LABEL_UNDO_TOOLTIP = 100;
        private const int MSG_LABEL_DELETE_TOOLTIP = 101;
        private const int MSG_LABEL_EDIT_TOOLTIP = 102;
        /// <summary>
        /// Return codes for the validators and SaveData: 0 means nothing to report, 1 is a slide
        /// conflict whose text comes from GetErrorMsg, 5 means there are unsaved changes.
        /// </summary>
        private const int NO_ERROR = 0;
        private const int SLIDE_CONFLICT = 1;
        private const int DIRTY_FORM = 5;

        /// <summary>
        /// Callout rows as loaded from the XML, nine fields each: slide ID, type, content with HTML
        /// stripped, unique ID, color, raw content, expand-on, pause and resume-after. Null until
        /// the first load, and after that it is never changed, so it serves as the baseline for the
        /// dirty check.
        /// </summary>
        private string[][] strCalloutData;
        /// <summary>
        /// Filled by StartValidator with the slide name of the conflicting row and read by
        /// GetErrorMsg.
        /// </summary>
        private string[] strSubErrorMsg = new string[]{};
        /// <summary>
        /// Copy of strCalloutData made row by row. Each row is its own array, so CallEditor can
        /// write edits into it without changing the baseline rows.
        /// </summary>
        private string[][] strIncommingCalloutDataFromEditor;
        /// <summary>
        /// Rows sent by the movie. After InputValidation they hold four fields (slide ID, deletion
        /// flag, slide name, unique ID); after StartValidator they hold seven (slide ID, type,
        /// color, content, expand-on, pause, resume-after), and that is the form SaveData writes.
        /// </summary>
        private List<string[]> strIncommingCalloutData = new List<string[]>();
        /// <summary>
        /// Result of the last edit session for the extGetEditorData calls: type, content without
        /// HTML, and whether the slide was deleted. It stays null until CallEditor has run once.
        /// </summary>
        private string[] strLastEditorData;

        private System.ComponentModel.IContainer components;
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

        /// <summary>
        /// Passes the form name, movie file, size, settings kind and flag to the base form.
        /// </summary>
        public ManageCallouts()
            : base("ManageCallouts", "ManageCallouts.swf", 685, 302, FlashBaseForm.SettingsToUse.PUBLISH_XML, true)
        {
        }

        #region external call back

        /// <summary>
        /// This is the main external call back, when the flash side call out javascript function.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event argument</param>
        /// <returns>return object when done function.</returns>
        public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
        {
            // This variable is never assigned in the switch, so it is still null when it reaches
            // the fallback below.
            object returnValue = null;

            // Any failure in a handler, such as int.Parse on an argument that is not a number, is
            // shown to the user, and the movie gets null.
            try
            {
                //Close the loader since we are done with it.
                this.CloseSettingsFile();

                // Each case that returns does so from inside the try, so the finally block still
                // locks the settings file again before the value reaches the movie.
                switch (e.FunctionCall.FunctionName)
                {
                    case "extGetSlideNames":    //process the extGetSlideNames external function call.
                        return GetSlideName(int.Parse(e.FunctionCall.Arguments[0].ToString()), false);
                    case "extGetNumOfSlides":
                        return GetNumberOfSlides(false);
                    case "extGetSlideIDs":
                        return GetSlideIDs(int.Parse(e.FunctionCall.Arguments[0].ToString()), false);
                    case "extGetNumOfCallouts":
                        return GetNumberOfCallouts();
                    case "extGetCallout":
                        // The first argument selects the callout row and the second selects the
                        // field within it, for example (1, 2) returns the stripped content of the
                        // second callout.
                        return GetCalloutsFromPublishXML(int.Parse(e.FunctionCall.Arguments[0].ToString()), int.Parse(e.FunctionCall.Arguments[1].ToString()));
                    case "extGetMsg":
                        return GetMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    case "extGetErrorMsg":
                        return GetErrorMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    case "extDoClose":
                        // Marks the close as requested by the movie, then breaks so the base
                        // handler also receives the call.
                        FormIsClosingNormally = true;
                        Close();
                        break;
                    case "extSaveData":
                        return SaveData();
                    case "extResetValidation":
                        ResetValidator();
                        return null;
                    case "extInputValidation":
                        InputValidation(e.FunctionCall.Arguments[0].ToString().Trim(), e.FunctionCall.Arguments[1].ToString().Trim(), e.FunctionCall.Arguments[2].ToString().Trim(), e.FunctionCall.Arguments[3].ToString().Trim());
                        return null;
                    case "extStartDirtyValidation":
                        return StartDirtyValidator();
                    case "extStartValidation":
                        return StartValidator();
                    case "extOpenEditCallout":
                        CallEditor(e.FunctionCall.Arguments[0].ToString().Trim(), e.FunctionCall.Arguments[1].ToString().Trim());
                        return null;
                    case "extGetEditorData-CalloutType":
                        // Before any edit session the three editor getters answer with an empty
                        // string or false.
                        return ((strLastEditorData == null) ? "" : strLastEditorData[0]);
                    case "extGetEditorData-Contents":
                        return ((strLastEditorData == null) ? "" : strLastEditorData[1]);
                    case "extGetEditorData-WasDeleted":
                        // The stored value comes from bool.ToString, so it is "True" or "False",
                        // which Boolean.Parse accepts.
                        return ((strLastEditorData == null) ? false : Boolean.Parse(strLastEditorData[2]));
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                // Returning from the catch also skips the base handler.
                ErrorMessage.Show(exc);
                return null;
            }
            finally
            {
                // Runs after every call, including the returns inside the switch, so the file is
                // unlocked only while a call is being handled.
                this.LockSettingsFile();
            }
            // Only extDoClose and names with no case get here, and they fall through to the base
            // class handler.
            returnValue = returnValue == null ? base.proxy_ExternalInterfaceCall(sender, e) : returnValue;

            return returnValue;
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Check callout and show the appropriate Editor.
        /// </summary>
        /// <param name="strUniqueID"></param>
        /// <param name="strSlideIndex"></param>
        private void CallEditor(string strUniqueID, string strSlideIndex) {
            // This local shadows the strCalloutData field. It holds the six editor fields of the
            // matching row: type, color, content, expand-on, pause and resume-after, taken from
            // row indexes 1 and 4 to 8.
            string[] strCalloutData = null;
            int EditorIndex = 0;
            for (int i = 0; i < strIncommingCalloutDataFromEditor.Length; i++)
            {
                // Rows are matched by the unique ID in field 3, which GetCalloutsFromPublishXML
                // assigns starting at 100.
                if (strUniqueID == strIncommingCalloutDataFromEditor[i][3])
                {
                    EditorIndex = i;
                    strCalloutData = new string[] { strIncommingCalloutDataFromEditor[i][1], strIncommingCalloutDataFromEditor[i][4], strIncommingCalloutDataFromEditor[i][5], strIncommingCalloutDataFromEditor[i][6], strIncommingCalloutDataFromEditor[i][7], strIncommingCalloutDataFromEditor[i][8] };
                    break;
                }
            }
            // The movie sends a slide index, which is turned into a slide ID through GetSlideIDs
            // so the editor opens on that slide.
            Globals.SELECTEDSLIDEID = int.Parse(GetSlideIDs(int.Parse(strSlideIndex), false));
            EditCallout objEditCallout = new EditCallout(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER, Globals.SELECTEDSLIDEID, false);
            objEditCallout.SetCalloutData(strCalloutData);
            // Modal call, so the editor's data is read back only after the dialog has closed.
            objEditCallout.ShowDialog(this);
            strCalloutData = objEditCallout.GetCalloutData();
            // Get the data again
            strIncommingCalloutDataFromEditor[EditorIndex][1] = strCalloutData[0];
            strIncommingCalloutDataFromEditor[EditorIndex][4] = strCalloutData[1];
            strIncommingCalloutDataFromEditor[EditorIndex][5] = strCalloutData[2];
            strIncommingCalloutDataFromEditor[EditorIndex][6] = strCalloutData[3];
            strIncommingCalloutDataFromEditor[EditorIndex][7] = strCalloutData[4];
            strIncommingCalloutDataFromEditor[EditorIndex][8] = strCalloutData[5];
            strLastEditorData = new string[3];
            strLastEditorData[0] = strCalloutData[0]; // Type for Editor 
            // Index 2 of the editor array is the raw content. Its tags are stripped for display,
            // matching field 2 of the loaded rows.
            strLastEditorData[1] = BelmevelUtils.StripHTMLTags(strCalloutData[2]); // StripHTMLTags for Editor
            strLastEditorData[2] = objEditCallout.SlideWasDeleted().ToString();
            objEditCallout.Dispose();
        }

        /// <summary>
        /// Saves the callout data to publish_settings.xml.
        /// </summary>
        /// <returns>returns 0 in all situations.</returns>
        int SaveData() {
            // ensure we have a closed settingsfile before save
            this.CloseSettingsFile();           
            // The file is closed again here because ReplaceXMLCallouts writes to it. The rows
            // passed in are the seven-field rows that StartValidator builds.
            XMLCallouts.ReplaceXMLCallouts(strPublishSettingsFile, strIncommingCalloutData);

            return NO_ERROR;
        }

        //Gets the text for the Global messages used.
        string GetMsg(int intMsgCode) {
            // Unknown codes give an empty string instead of an error.
            switch (intMsgCode) {
                case MSG_SAVE_BEFORE_EXIT:
                    return Globals.LANGUAGELOADER.GetMessageValue("UnsavedChanges");
                case MSG_HEADER_SLIDE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblHeaderSlide");
                case MSG_HEADER_TYPE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblHeaderType");
               case MSG_HEADER_CONTENT:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblHeaderContent");
                case MSG_BUTTON_CANCEL:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "btnCancel");
                case MSG_BUTTON_DONE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "btnDone");
                case MSG_LABEL_DELETE_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblDeleteTooltip");
                case MSG_LABEL_UNDO_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblUndoTooltip");
                case MSG_LABEL_EDIT_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageCallouts", "lblEditTooltip");
                default:
                    return "";
            }
        }

        //Gets the text for the sub error messages.
        string GetErrorMsg(int intErrorCode) {
            switch (intErrorCode) {
                case SLIDE_CONFLICT:
                    // Inserts the slide name that StartValidator stored into the localized
                    // conflict message.
                    return string.Format(Globals.LANGUAGELOADER.GetMessageValue("ManageCalloutsSlideConflict"), strSubErrorMsg[0]);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Called once per row shown in the movie, after extResetValidation has cleared the list,
        /// and appends the four trimmed arguments in the order they arrive.
        /// </summary>
        void InputValidation(string strSlideID, string strWillBeDeleted, string strSlideName, string strUniqueID) {
            List<string> strInputData = new List<string>();
            strInputData.Add(strSlideID);
            strInputData.Add(strWillBeDeleted);
            strInputData.Add(strSlideName);
            strInputData.Add(strUniqueID);
            strIncommingCalloutData.Add(strInputData.ToArray());
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so a list that StartValidator has already
        /// joined is dropped too.
        /// </summary>
        void ResetValidator() {
            strIncommingCalloutData = new List<string[]>();
        }

        /// <summary>
        /// Mutates strIncommingCalloutData in place. Deleted rows are removed even when the method
        /// then returns SLIDE_CONFLICT.
        /// </summary>
        int StartValidator() {
            List<string[]> strNewData;
            string[] strSaveData;

            List<int> intFoundDublicates = new List<int>();
            // First check me marked lines to be deleted
            for (int i = 0; i < strIncommingCalloutData.Count; i++)
            {
                // Field 1 is the deletion flag in text form; the list collects the indexes of rows
                // to remove, despite its name.
                if (Boolean.Parse(strIncommingCalloutData[i][1]))
                {
                    intFoundDublicates.Add(i);
                }
            }
            // Removes from the highest index down so the earlier indexes stay valid. For example,
            // flags at 1 and 3 are removed as 3 and then 1.
            intFoundDublicates.Reverse();
            foreach (int intDeleteIndex in intFoundDublicates)
            {
                strIncommingCalloutData.RemoveAt(intDeleteIndex);
            }
            // Now search for other dublicate errors
            List<string> strSlideIDs = new List<string>();
            // The first slide ID that is already in the list stops the check. For slide IDs 256,
            // 257, 256, the third row's slide name goes into the error message.
            foreach (string[] strCheckData in strIncommingCalloutData) {
                // Validate Slide Conflict
                if (!strSlideIDs.Contains(strCheckData[0]))
                {
                    strSlideIDs.Add(strCheckData[0]);
                }
                else
                {
                    strSubErrorMsg = new string[] { strCheckData[2] };
                    return SLIDE_CONFLICT;
                }
            }
            // Fix the incomming data
            strNewData = new List<string[]>();
            // Joins each remaining row with its editor row by unique ID, keeping the slide ID
            // chosen in the movie and the fields from the editor. A row with no matching editor
            // row is left out.
            foreach (string[] strCalloutCheckData in strIncommingCalloutData) {
                foreach(string[] strEditor in strIncommingCalloutDataFromEditor) {
                    if(strCalloutCheckData[3] == strEditor[3]) {
                        strSaveData = new string[]{strCalloutCheckData[0],strEditor[1],strEditor[4],strEditor[5],strEditor[6],strEditor[7],strEditor[8]};
                        strNewData.Add((string[])strSaveData.Clone());
                        break;
                    }
                }
            }
            // From here on the list holds seven-field rows ready for SaveData.
            strIncommingCalloutData = strNewData;
            return NO_ERROR;
        }

        // Check if we need to save or not
        int StartDirtyValidator() {
            foreach (string[] strCheckData in strIncommingCalloutData) {
                if (Boolean.Parse(strCheckData[1])) {
                    return DIRTY_FORM;
                }
                else
                {
                    // Get Original Data
                    foreach (string[] strOrgData in strCalloutData)
                    {
                        // Finds the baseline row with the same unique ID; the inner break stops
                        // after the first match.
                        if (strCheckData[3] == strOrgData[3])
                        {
                            // Validate SlideID
                            if (strCheckData[0] != strOrgData[0]) {
                                return DIRTY_FORM;
                            }
                            else
                            {
                                foreach (string[] strEditor in strIncommingCalloutDataFromEditor)
                                {
                                    if (strOrgData[3] == strEditor[3])
                                    {
                                        // Compares the baseline with the edited copy field by
                                        // field. The raw content at index 5 covers content
                                        // changes.
                                        if (strOrgData[1] != strEditor[1])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        if (strOrgData[4] != strEditor[4])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        if (strOrgData[5] != strEditor[5])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        if (strOrgData[6] != strEditor[6])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        if (strOrgData[7] != strEditor[7])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        if (strOrgData[8] != strEditor[8])
                                        {
                                            return DIRTY_FORM;
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return NO_ERROR;
        }

        /// <summary>
        /// Loads the callouts on the first call, so the movie can ask for the count before any row.
        /// </summary>
        int GetNumberOfCallouts() {
            if (strCalloutData == null) GetCalloutsFromPublishXML();
            return strCalloutData.Length;
        }

        /// <summary>
        /// Returns a single field, for example (0, 3) is the unique ID of the first callout.
        /// </summary>
        string GetCalloutsFromPublishXML(int intAttachNum, int i) {
            if (strCalloutData == null) GetCalloutsFromPublishXML();
            return strCalloutData[intAttachNum][i];
        }

        string[] GetCalloutsFromPublishXML(int i) {
            if (strCalloutData == null) GetCalloutsFromPublishXML();
            return strCalloutData[i];
        }

        /// <summary>
        /// GetCalloutsFromPublishXML gets the callout information from the Publish_Settings.xml file.
        /// </summary>
        /// <returns>Returns the multidimensional array with the information.</returns>
        string[][] GetCalloutsFromPublishXML() {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, external resources such as DTDs referenced by the file are not
            // fetched while loading.
            doc.XmlResolver = null;
            doc.Load(strPublishSettingsFile);
            // Works with the first Callouts element anywhere in the document.
            System.Xml.XmlNode rootNode = doc.SelectSingleNode("//Callouts");
            List<int> intVisibleSlides = new List<int>();
            // cleanup from hidden slides
            int intCurrentSlideID;
            // Reads the slideId attribute of each child element and skips slides reported as
            // hidden.
            for (int i = 0; i < rootNode.ChildNodes.Count; i++) {
                intCurrentSlideID = int.Parse(rootNode.ChildNodes[i].Attributes["slideId"].Value);
                if (!IsSlideIDHidden(intCurrentSlideID)) {
                    intVisibleSlides.Add(intCurrentSlideID);
                }
            }
            // Reorders the visible IDs into the order of strSlideIDs, which is loaded first if it
            // is still null. For example, XML IDs 258, 256 and 260 with 260 hidden, and slide
            // order 256, 257, 258, give 256, 258; IDs not in strSlideIDs are dropped.
            List<int> intVisibleSortedSlides = new List<int>();
            if (strSlideIDs == null) GetAllSlideNames(false);
            foreach (string strID in strSlideIDs) {
                if (intVisibleSlides.Contains(int.Parse(strID))) {
                    intVisibleSortedSlides.Add(int.Parse(strID));
                }
            }
            intVisibleSlides = intVisibleSortedSlides;
            List<string[]> calloutList = new List<string[]>();

            // Unique IDs start at 100 and go up by one per callout in slide order, so the example
            // above gives 100 and 101.
            int uniqueID = MSG_LABEL_UNDO_TOOLTIP;
            foreach (int intSlideID in intVisibleSlides) {
                // Takes the first Callout element whose slideId attribute equals this ID.
                System.Xml.XmlNode node = rootNode.SelectSingleNode("Callout[@slideId = \"" + intSlideID.ToString() + "\"]");
                string[] tempArray = new string[9];
                tempArray[0] = node.Attributes["slideId"].Value;
                tempArray[1] = node.SelectSingleNode("CalloutType").InnerText;
                tempArray[2] = BelmevelUtils.StripHTMLTags(node.SelectSingleNode("Content").InnerText);
                tempArray[3] = uniqueID.ToString();
                // Get aditional data for the Editor
                tempArray[4] = node.SelectSingleNode("Color").InnerText;
                tempArray[5] = node.SelectSingleNode("Content").InnerText;
                tempArray[6] = node.SelectSingleNode("ExpandOn").InnerText;
                tempArray[7] = node.SelectSingleNode("Pause").InnerText;
                tempArray[8] = node.SelectSingleNode("ResumeAfter").InnerText;
                // Each row is added as its own copy.
                calloutList.Add((string[])tempArray.Clone());
                uniqueID++;
            }
            // Setting this field means the lazy loaders do not load again, so the editor copy
            // below is also built only once.
            strCalloutData = calloutList.ToArray();
            List<string[]> incommingData = new List<string[]>();

            // Builds a new array for each row, so editing the copy does not change the baseline
            // rows.
            foreach (string[] callout in strCalloutData) {
                List<string> tmpCallout = new List<string>();
                foreach (string callId in callout) {
                    tmpCallout.Add(callId);
                }
                incommingData.Add(tmpCallout.ToArray());
            }
            strIncommingCalloutDataFromEditor = incommingData.ToArray();
            return strCalloutData;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when called from Dispose(), not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the Flash control to fill a fixed dialog that is centered on screen, with no icon
        /// and no taskbar button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageCallouts));
            this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
            this.SuspendLayout();
            // 
            // axShockwaveFlash1
            // 
            this.axShockwaveFlash1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axShockwaveFlash1.Enabled = true;
            this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            this.axShockwaveFlash1.Name = "axShockwaveFlash1";
            this.axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
            this.axShockwaveFlash1.Size = new System.Drawing.Size(571, 266);
            this.axShockwaveFlash1.TabIndex = 3;
            // 
            // ManageCallouts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(571, 266);
            this.Controls.Add(this.axShockwaveFlash1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageCallouts";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
