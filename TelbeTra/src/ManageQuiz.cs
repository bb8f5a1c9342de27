/*
 * Backs a Flash movie that lists a presentation's quizzes, answering its external interface calls
 * from a quiz list read out of the publish settings XML file. Quizzes are loaded in the
 * presentation's slide order, leaving out hidden slides and slides no longer in the presentation.
 * The movie queues row changes (delete or new slide id) through extSetUpdate, and edits made in
 * the EditQuiz dialog are kept per slide; both stay in memory until extSaveData writes them into
 * the file. The settings file is released with CloseSettingsFile before each file access and
 * relocked with LockSettingsFile afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
    public class ManageQuiz : FlashBaseForm
    {
        /// <summary>
        /// Codes the movie passes to extGetMsg; GetMsg maps each one to a localized label or
        /// message.
        /// </summary>
        private const int MSG_SAVE_BEFORE_EXIT = 1;
        private const int MSG_HEADER_SLIDE = 2;
        private const int MSG_HEADER_TYPE = 3;
        private const int MSG_HEADER_CONTENT = 4;
        private const int MSG_BUTTON_CANCEL = 5;
        private const int MSG_BUTTON_DONE = 6;
        private const int MSG_LABEL_UNDO_TOOLTIP = 100;
        private const int MSG_LABEL_DELETE_TOOLTIP = 101;
        private const int MSG_LABEL_EDIT_TOOLTIP = 102;

        /// <summary>
        /// Value returned to the movie after extSaveData completes.
        /// </summary>
        private const int NO_ERROR = 0;
        private const int SLIDE_CONFLICT = 1;

        /// <summary>
        /// Quizzes as loaded, in slide order; each item's index equals its position here, and the
        /// movie's row indices point into this list.
        /// </summary>
        private List<QuizData> quizData;
        /// <summary>
        /// Pending row changes from the movie, each referring to a quizData index; extResetUpdates
        /// replaces the whole list.
        /// </summary>
        private List<QuizData> quizUpdates;
        /// <summary>
        /// Pending content edits keyed by slide id string; a later edit of the same slide replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string, QuizData> quizEdits;
        /// <summary>
        /// Result of the most recent editor dialog, or null if it was cancelled; the extGetEditted
        /// calls read it.
        /// </summary>
        private QuizData lastEdit;
        private IContainer components;
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

        /// <summary>
        /// The settings file is released so it can be read, then locked again once the quiz list is
        /// built.
        /// </summary>
        public ManageQuiz()
            : base("ManageQuiz", "ManageQuizzes.swf", 685, 302, SettingsToUse.PUBLISH_XML, true)
        {
            this.CloseSettingsFile();
            this.quizData = this.LoadQuizData();
            this.quizUpdates = new List<QuizData>();
            this.quizEdits = new Dictionary<string, QuizData>();
            this.LockSettingsFile();
        }

        /// <summary>
        /// Each known function returns its answer directly, and the finally block relocks the
        /// settings file even on those returns. Any exception is shown to the user and yields null.
        /// extDoClose and unknown function names leave the switch and go to the base handler.
        /// </summary>
        public override object proxy_ExternalInterfaceCall(object sender, Flash.External.ExternalInterfaceCallEventArgs e)
        {
            object returnVal = null;
            int intIndex = -1;
            try
            {
                CloseSettingsFile();
                switch (e.FunctionCall.FunctionName)
                {
                    case "extGetSlideNames":
                        return GetSlideName(int.Parse(e.FunctionCall.Arguments[0].ToString()), false);
                    case "extGetNumOfSlides":
                        return GetNumberOfSlides(false);
                    case "extGetSlideIDs":
                        return GetSlideIDs(int.Parse(e.FunctionCall.Arguments[0].ToString()), false);
                    //data functions
                    case "GetNumQuizzes":
                        return quizData.Count;
                    case "GetQuizSlideId":
                        intIndex = int.Parse(e.FunctionCall.Arguments[0].ToString());
                        // An index outside quizData throws, and the catch below reports it.
                        return quizData[intIndex].slideId;
                    case "GetQuizType":
                        intIndex = int.Parse(e.FunctionCall.Arguments[0].ToString());
                        // The quiz type enum goes to the movie as its integer value in string
                        // form.
                        return ((int)quizData[intIndex].quizType).ToString();
                    case "GetQuizContent":
                        intIndex = int.Parse(e.FunctionCall.Arguments[0].ToString());
                        // HTML tags are stripped for the list display; the stored content keeps
                        // them.
                        return BelmevelUtils.StripHTMLTags(quizData[intIndex].content);
                    case "extGetMsg":
                        return this.GetMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    case "extGetErrorMsg":
                        return this.GetErrorMsg(e.FunctionCall.Arguments[0].ToString(), e.FunctionCall.Arguments[1].ToString());
                    case "extDoClose":
                        // The form is flagged as closing normally before Close, then control falls
                        // to the base handler.
                        FormIsClosingNormally = true;
                        Close();
                        break;
                    case "extSaveData":
                        this.SaveQuizData();
                        return NO_ERROR;
                    case "extResetUpdates":
                        this.quizUpdates = new List<QuizData>();
                        return null;
                    case "extSetUpdate":
                        QuizData update = new QuizData();
                        // Arguments are row index, delete flag and new slide id, all as strings; a
                        // malformed value throws and is reported by the catch.
                        update.index = int.Parse(e.FunctionCall.Arguments[0].ToString().Trim());
                        update.deleteFlag = bool.Parse(e.FunctionCall.Arguments[1].ToString().Trim());
                        update.newSlideId = int.Parse(e.FunctionCall.Arguments[2].ToString().Trim());
                        quizUpdates.Add(update);
                        return null;
                    case "extOpenEditQuiz":
                        this.CallEditor(int.Parse(e.FunctionCall.Arguments[0].ToString().Trim()));
                        return null;
                    case "extGetEdittedType":
                        // These calls return null when the last editor dialog was cancelled, so
                        // the movie can tell there is nothing to show.
                        if (lastEdit != null)    
                            return ((int)lastEdit.quizType).ToString();
                        return null;
                    case "extGetEdittedContent":
                        if (lastEdit != null)
                            return BelmevelUtils.StripHTMLTags(lastEdit.content);
                        return null;
                    case "extGetEdittedDelete":
                        if (lastEdit != null)
                            return lastEdit.deleteFlag;
                        return null;
                    case "extGetWasEditted":
                        return (lastEdit != null);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage.Show(ex);
                return null;
            }
            finally
            {
                this.LockSettingsFile();
            }

            return returnVal == null ? base.proxy_ExternalInterfaceCall(sender, e) : returnVal;
        }

        /// <summary>
        /// If the slide already has a pending edit, the editor opens on that edit instead of the
        /// loaded data, so repeated edits build on each other. lastEdit is cleared before the
        /// cancel check, so a cancelled dialog leaves it null. A result with deleteFlag set is kept
        /// only in lastEdit and is not added to quizEdits.
        /// </summary>
        private void CallEditor(int index)
        {
            QuizData currentQuiz = quizData[index];

            if (quizEdits.ContainsKey(currentQuiz.slideId))
                currentQuiz = quizEdits[currentQuiz.slideId];

            // The slide id is stored as a string and parsed here; a non-numeric id throws.
            EditQuiz editor = new EditQuiz(int.Parse(currentQuiz.slideId), true);
            editor.SetQuizData(currentQuiz);
            editor.ShowDialog(this);
            lastEdit = null;

            if (!editor.IsCancelled())
            {
                QuizData clipData = editor.GetQuizData();
                lastEdit = clipData;

                if (!clipData.deleteFlag)
                {
                    // The slide id is copied onto the result so the dictionary key and the XPath
                    // lookup in SaveQuizData match the slide that was edited.
                    clipData.slideId = currentQuiz.slideId;

                    if (quizEdits.ContainsKey(clipData.slideId))
                        quizEdits[clipData.slideId] = clipData;
                    else
                        quizEdits.Add(clipData.slideId, clipData);
                }
            }
        }

        /// <summary>
        /// Codes not listed below yield an empty string.
        /// </summary>
        private string GetMsg(int intMsgCode)
        {
            switch (intMsgCode)
            {
                case MSG_SAVE_BEFORE_EXIT:
                    return Globals.LANGUAGELOADER.GetMessageValue("UnsavedChanges");
                case MSG_HEADER_SLIDE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblHeaderSlide");
                case MSG_HEADER_TYPE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblHeaderType");
                case MSG_HEADER_CONTENT:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblHeaderContent");
                case MSG_BUTTON_CANCEL:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "btnCancel");
                case MSG_BUTTON_DONE:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "btnDone");
                case MSG_LABEL_DELETE_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblDeleteTooltip");
                case MSG_LABEL_UNDO_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblUndoTooltip");
                case MSG_LABEL_EDIT_TOOLTIP:
                    return Globals.LANGUAGELOADER.GetLabelValue("ManageQuiz", "lblEditTooltip");
            }

            return "";
        }

        /// <summary>
        /// The label names a message template whose {0} placeholder receives the slide name.
        /// </summary>
        private string GetErrorMsg(string errorLabel, string slideName)
        {
            return string.Format(Globals.LANGUAGELOADER.GetMessageValue(errorLabel), slideName);
        }

        /// <summary>
        /// Reads the settings file from disk each time, independent of any cached copy.
        /// </summary>
        private List<QuizData> LoadQuizData()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this.strPublishSettingsFile);

            return LoadQuizData(doc);

        }

        /// <summary>
        /// Three passes: collect non-hidden quiz slide ids, reorder them by the presentation's
        /// slide list, then build one QuizData per id. For example, quizzes on slides 7, 3 and 9
        /// with 9 hidden and presentation order 3, 5, 7 give index 0 for slide 3 and index 1 for
        /// slide 7.
        /// </summary>
        private List<QuizData> LoadQuizData(XmlDocument xmlPresentation)
        {
            XmlNode quizzes = xmlPresentation.SelectSingleNode("//Quizzes");
            if (quizzes == null)
                return new List<QuizData>();

            //first remove any quiz slides that reside within a hidden string of slide ids
            // which give us a sequential list of slides for quizzes minus any hidden slides.
            List<int> nonHiddenSlideIds = new List<int>();

            int i;
            int intSlideId;
            for (i = 0; i < quizzes.ChildNodes.Count; i++)
            {
                // Every child of Quizzes must carry a numeric slideId attribute, or parsing
                // throws.
                intSlideId = int.Parse(quizzes.ChildNodes[i].Attributes["slideId"].Value);

                if (!IsSlideIDHidden(intSlideId))
                    nonHiddenSlideIds.Add(intSlideId);
            }

            //then keep only the ids of slides that still exist in the presentation,
            // in the order the presentation holds them.
            List<int> slideIdsPresent = new List<int>();

            // strSlideIDs is filled by GetAllSlideNames on first use.
            if (strSlideIDs == null)
                GetAllSlideNames(false);

            foreach (string strSlideId in strSlideIDs)
            {
                if (nonHiddenSlideIds.Contains(int.Parse(strSlideId)))
                    slideIdsPresent.Add(int.Parse(strSlideId));
            }

            // From here the list is in presentation order, not file order.
            nonHiddenSlideIds = slideIdsPresent;

            //now build the quiz list in that slide order.
            List<QuizData> data = new List<QuizData>();
            XmlNode currentQuiz;
            QuizData quiz;
            foreach (int i2 in nonHiddenSlideIds)
            {
                // If two quizzes share a slide id, the first match is used. QuizType, Question,
                // Image and RandomAnswers must exist; Explanation may be missing and becomes
                // empty.
                currentQuiz = quizzes.SelectSingleNode("Quiz[@slideId = \"" + i2.ToString() + "\"]");
                quiz = new QuizData();
                quiz.index = data.Count;
                quiz.slideId = currentQuiz.Attributes["slideId"].Value;
                quiz.quizType = (Constants.QuizType)int.Parse(currentQuiz.SelectSingleNode("QuizType").InnerText);
                quiz.content = currentQuiz.SelectSingleNode("Question").InnerText;         
                quiz.image = currentQuiz.SelectSingleNode("Image").InnerText;
                quiz.explanation = currentQuiz.SelectSingleNode("Explanation")?.InnerText ?? "";
                quiz.randomizeAnswers = currentQuiz.SelectSingleNode("RandomAnswers").InnerText;
                quiz.choices = GetChildNodesAsArray(currentQuiz.SelectSingleNode("Choices"));
                quiz.answers = GetChildNodesAsArray(currentQuiz.SelectSingleNode("Answers"));
                data.Add(quiz);
            }

            return data;
        }

        /// <summary>
        /// Returns null when the parent element is absent, otherwise one string per child holding
        /// its inner text.
        /// </summary>
        private string[] GetChildNodesAsArray(XmlNode parentNode)
        {
            if (parentNode == null)
                return null;

            List<string> values = new List<string>();

            foreach (XmlNode node in parentNode.ChildNodes)
                values.Add(node.InnerText);

            return values.ToArray();
        }

        /// <summary>
        /// All target nodes are resolved by their original slide ids before anything changes,
        /// because the later pass rewrites slideId attributes and removes nodes. Looking them up
        /// afterwards could find a renumbered quiz or none at all.
        /// </summary>
        private void SaveQuizData()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this.strPublishSettingsFile);
            List<QuizData> data = this.quizData;
            XmlNode quizzes = doc.SelectSingleNode("//Quizzes");
            string slideId;
            foreach (QuizData update in quizUpdates)
            {
                // update.index points into the loaded quizData list, not into the document just
                // read.
                slideId = data[update.index].slideId;
                update.node = quizzes.SelectSingleNode("Quiz[@slideId = \"" + slideId + "\"]");
            }

            foreach (QuizData quiz in quizEdits.Values)
            {
                quiz.node = quizzes.SelectSingleNode("Quiz[@slideId = \"" + quiz.slideId + "\"]");
            }

            XmlNode nodeQuiz;
            XmlNode oldChoiceNode;
            XmlNode oldAnswerNode;
            foreach (QuizData quiz in quizEdits.Values)
            {
                nodeQuiz = quiz.node;
                nodeQuiz.SelectSingleNode("Image").InnerText = quiz.image;
                nodeQuiz.SelectSingleNode("Question").InnerText = quiz.content;
                nodeQuiz.SelectSingleNode("QuizType").InnerText = ((int)quiz.quizType).ToString();
                // An Explanation element is appended when the file lacks one, matching the
                // optional read in LoadQuizData.
                if (nodeQuiz.SelectSingleNode("Explanation") == null)
                    nodeQuiz.AppendChild(doc.CreateElement("Explanation"));
                nodeQuiz.SelectSingleNode("Explanation").InnerText = quiz.explanation;
                nodeQuiz.SelectSingleNode("RandomAnswers").InnerText = quiz.randomizeAnswers;

                // Choices are replaced as a whole; a null or empty array leaves no Choices
                // element, which LoadQuizData reads back as null.
                oldChoiceNode = nodeQuiz.SelectSingleNode("Choices");
                if (oldChoiceNode != null)
                    nodeQuiz.RemoveChild(oldChoiceNode);

                if (quiz.choices != null && quiz.choices.Length > 0)
                    nodeQuiz.AppendChild(CreateNodesFromArray(quiz.choices, doc, "Choices", "Choice"));

                oldAnswerNode = nodeQuiz.SelectSingleNode("Answers");
                if (oldAnswerNode != null)
                    nodeQuiz.RemoveChild(oldAnswerNode);
                if (quiz.answers != null && quiz.answers.Length > 0)
                    nodeQuiz.AppendChild(CreateNodesFromArray(quiz.answers, doc, "Answers", "Answer"));
            }

            // Edits above run first, so the edits of a quiz deleted here are dropped together with
            // its node.
            foreach (QuizData update in quizUpdates)
            {
                if (update.deleteFlag)
                    quizzes.RemoveChild(update.node);
                else
                    update.node.Attributes["slideId"].Value = update.newSlideId.ToString();
            }

            doc.Save(this.strPublishSettingsFile);
        }

        /// <summary>
        /// Builds a parent element holding one child element per value. For example, ["A","B"] with
        /// "Choices" and "Choice" gives Choices containing two Choice elements with texts A and B.
        /// </summary>
        private XmlNode CreateNodesFromArray(string[] values, XmlDocument doc, string parentNode, string childNode)
        {
            XmlNode parent = doc.CreateNode(XmlNodeType.Element, parentNode, doc.NamespaceURI);
            XmlNode value;

            foreach (string str in values)
            {
                value = doc.CreateNode(XmlNodeType.Element, childNode, doc.NamespaceURI);
                value.InnerText = str;
                parent.AppendChild(value);
            }

            return parent;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a single Flash control filling a fixed, centered dialog; its stored control
        /// state is read from the ManageCallouts resources.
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
