/*
 * Runs a dialog around a Flash movie that inserts, edits or removes the quiz of one PowerPoint
 * slide, kept as a Quiz element with a slideId attribute in the publish settings XML file in the
 * presentation's folder. The constructor fixes the mode from whether that element exists (except
 * when opened from the manage screen), reads existing values into the protected fields and sizes
 * the form around the Flash control. From then on the movie drives the form through
 * proxy_ExternalInterfaceCall: it reads labels and quiz fields, asks for image browsing and
 * checks, and on Done or Remove the form releases the settings file, reloads it, changes the Quiz
 * element and writes it back. In EditModeFromManage the file is not written; callers pass data in
 * through SetQuizData and read it back through GetQuizData. Closing is gated by bAllowAltF4, by
 * the close flags and by the movie's answer to XClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using Flash.External;

using Microsoft.Office.Interop.PowerPoint;

using Microsoft.Office.Core;
using Microsoft.Office.Interop;
using TelbeTra.Base;
using TelbeTra.Util;


namespace TelbeTra
{
    public class BaseInsertEditQuizForm : TelbeTra.Base.BelmevelBaseForm
    {
        protected static readonly ILog logger = LogManager.GetLogger("Connect");
        /// <summary>
        /// Screen key under /screentext/labels used for the form title, the browse dialog title and
        /// every GetLabelValue request from the movie.
        /// </summary>
        protected const string SCREEN_NAME = "inserteditquiz";

        /// <summary>
        /// Extra pixels the constructor adds to both form dimensions on top of the Flash size,
        /// caption and borders.
        /// </summary>
        private const int BUFFER = 4;

        /// <summary>
        /// Values 1 to 3 reach the movie as plain ints through GetMode. Only EditModeFromManage
        /// survives the constructor unchanged; the other two are recomputed by ValidateMode.
        /// </summary>
        public enum QuizMode { InsertMode = 1, EditMode, EditModeFromManage };

        /// <summary>
        /// These three markers are returned to the movie by ValidateImageFilePath in place of a
        /// path: illegal extension, web or file URL, and dialog cancelled.
        /// </summary>
        private const String ILLEGAL_IMAGE = "@IllegalImage";
        private const String URL_IMAGE = "@URLImage";
        private const String CANCEL_IMAGE = "@CancelImage";


        /// <summary>
        /// Used to find the selected presentation and, in the Load handler, for the PowerPoint
        /// window handle given to the process monitor.
        /// </summary>
        private Microsoft.Office.Interop.PowerPoint.ApplicationClass powerpoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();

        /// <summary>
        /// The fields below are the one copy of the quiz being edited: filled from the file, from
        /// SetQuizData or from DoneClicked, read by the movie's getters, the XML writers and
        /// GetQuizData.
        /// </summary>
        protected QuizMode qMode;
        protected Int32 intSlideID;
        /// <summary>
        /// Null means the quiz has no Choices element; GetChoices then returns null and the writers
        /// leave Choices out or empty.
        /// </summary>
        protected String[] strChoices;
        protected String[] strAnswers;
        protected Constants.QuizType qtType;
        protected String strQuestion;
        protected String strImagePath;
        protected String strRandomizeAnswer;
        protected String strExplanation;

        /// <summary>
        /// Overwritten in the constructor from the Flash size and system metrics; the resizer
        /// thread treats the computed values as the original size.
        /// </summary>
        private int MY_HEIGHT = 677;
        private int MY_WIDTH = 974;
        private int IDEAL_FLASH_HEIGHT = 645;
        private int IDEAL_FLASH_WIDTH = 968;

        /// <summary>
        /// Holds a full file path to Backdrop.png under the install path, handed to the movie by
        /// GetBackdropImagePath.
        /// </summary>
        private string strImagesDirectory = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "images" +
            System.IO.Path.DirectorySeparatorChar + "Backdrop.png";

        Presentation pActivePresentation;
        /// <summary>
        /// The settings file every load, query and write in this class goes through.
        /// </summary>
        String strPublishPath;
        /// <summary>
        /// Non-null once the resizer has started, which keeps StartResizeThread from starting a
        /// second one.
        /// </summary>
        Thread thrResizer;

        /// <summary>
        /// Set by CloseMe, so FormClosing can tell a close requested by the movie from one by the
        /// window's close button.
        /// </summary>
        Boolean bFlashClosedMe;
        Boolean bIsDeleted;
        Boolean bIsCancelled;
		/// <summary>
		/// Set by the movie through PreventX and cleared by ResetX; FormClosing also sets it on a
		/// close-button click.
		/// </summary>
		Boolean bXPressed;
        /// <summary>
        /// False until the movie calls extShowXButton; until then FormClosing cancels every close,
        /// including the ones CloseMe starts.
        /// </summary>
        Boolean bAllowAltF4;

        /// <summary>
        /// Returned by ProcessMonitor.MonitorBW in the Load handler and cancelled in FormClosing
        /// once the close goes ahead.
        /// </summary>
        ProcessMonitor.BWTest thrProcMon;

        /// <summary>
        /// Opens the form for the presentation described by the current Globals paths.
        /// </summary>
        public BaseInsertEditQuizForm(int aSlideID, QuizMode mode) : this(Globals.PPTFILEPATH, Globals.PPTFILENAME, Globals.PPTJUPFILEFOLDER,aSlideID, mode)
        {
            
        }
        public BaseInsertEditQuizForm(String aFilePath, String aFileName, String aBelmevelFolderFilePath, int aSlideId, QuizMode mode)
        {
            // Called before the Globals reads below, which build the settings file path.
            LoadGlobals(aFilePath, aFileName, aBelmevelFolderFilePath);
            pActivePresentation = BelmevelUtils.GetSelectedPresentation(powerpoint);
            // Trimming a trailing backslash before adding the separator gives one separator either
            // way: "C:\Pres\" and "C:\Pres" both give "C:\Pres\" plus the file name.
            strPublishPath = (Globals.PPTJUPFILEFOLDER.TrimEnd('\\') + System.IO.Path.DirectorySeparatorChar + Constants.PUBLISH_SETTINGS_FILENAME);

            // Without the language file the constructor stops here, before InitializeComponent, so
            // the form has no Flash control and all fields keep their defaults.
            if (!Globals.LANGUAGELOADER.GetStatusOfLanguageLoader())
            {
                return;
            }


            this.InitializeComponent();

            intSlideID = aSlideId;
            qMode = mode;

            // ValidateMode replaces the passed mode by what the file holds: a caller asking for
            // InsertMode on a slide that already has a Quiz element gets EditMode.
            if (qMode != QuizMode.EditModeFromManage)
            {
                ValidateMode();
            }
            // Only EditMode reads the stored quiz; EditModeFromManage expects its data through
            // SetQuizData.
            if (qMode == QuizMode.EditMode)
            {
                RetrieveCurrentSlideSettings();
            }

            // From here the movie's calls arrive in proxy_ExternalInterfaceCall.
            proxy = new ExternalInterfaceProxy(axShockwaveFlash1);
            proxy.ExternalInterfaceCall += new ExternalInterfaceCallEventHandler(proxy_ExternalInterfaceCall);
            axShockwaveFlash1.Location = new Point(0,0);
            axShockwaveFlash1.Size = new Size(IDEAL_FLASH_WIDTH, IDEAL_FLASH_HEIGHT);
            // Fits the form to the Flash control. With a caption height of 23 and a border height
            // of 1: 23 + 645 + 2 + 4 = 674; the width likewise gives 968 + 2 + 4 = 974.
            MY_HEIGHT = System.Windows.Forms.SystemInformation.CaptionHeight + axShockwaveFlash1.Height + System.Windows.Forms.SystemInformation.BorderSize.Height * 2 + BUFFER;
            MY_WIDTH = axShockwaveFlash1.Width + SystemInformation.BorderSize.Width * 2 + BUFFER;
            this.Width = MY_WIDTH;
            this.Height = MY_HEIGHT;


            // Runs after ValidateMode, so the title matches the final mode.
            SetTitle();

            // The other modes call CloseSettingsFile before reloading and writing the file (in
            // RemoveQuiz and SaveQuizData), and FormClosing calls it again.
            if (qMode != QuizMode.EditModeFromManage)
            {
                GetAndLockSettingsFile(aBelmevelFolderFilePath);
            }

            return;
        }

            

        #region XMLDOM Methods
        /// <summary>
        /// Fills the quiz fields from the first Quiz element whose slideId equals this slide's id;
        /// with none, every field keeps its current value.
        /// </summary>
        private void RetrieveCurrentSlideSettings()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlnsmgr = LoadXmlNamespaceManager(ref xmldoc);
            XmlNode xmlnNode = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes/Quiz[@slideId=\"" + intSlideID + "\"]", xmlnsmgr);

            if (xmlnNode == null)
            {
                return;
            }

            String strTempQuizType = xmlnNode.SelectSingleNode("QuizType").InnerText;
            // QuizType is stored as the enum's integer; a non-numeric value throws from int.Parse.
            qtType = (Constants.QuizType)(int.Parse(strTempQuizType));

            strImagePath = xmlnNode.SelectSingleNode("Image").InnerText;
            // Question is written as a CDATA section by GenerateNewQuizNode, so its text is taken
            // from the element's first child.
            strQuestion = xmlnNode.SelectSingleNode("Question").FirstChild.InnerText;
            try
            {
                // An absent or empty Explanation element has no first child, so the lookup throws
                // and the explanation falls back to "".
                strExplanation = xmlnNode.SelectSingleNode("Explanation").FirstChild.InnerText;
            }
            catch (Exception e)
            {
                strExplanation = "";
            }
            //Handle Answers
            strRandomizeAnswer = xmlnNode.SelectSingleNode("RandomAnswers").InnerText;
            List<String> tempAnswerArrayList = new List<string>();
            XmlNodeList tempAnswerList = xmlnNode.SelectNodes("Answers/Answer");
            foreach (XmlNode currentAnswer in tempAnswerList)
            {
                tempAnswerArrayList.Add(currentAnswer.InnerText);
            }
            strAnswers = tempAnswerArrayList.ToArray();

            List<String> tempChoiceArrayList = new List<string>();
            XmlNodeList tempChoiceList = xmlnNode.SelectNodes("Choices/Choice");

            // An absent Choices element and an empty one both end up as null choices, not an empty
            // array.
            if (tempChoiceList.Count == 0)
            {
                strChoices = null;
                return;
            }

            foreach (XmlNode currentAnswer in tempChoiceList)
            {
                tempChoiceArrayList.Add(currentAnswer.InnerText);
            }
            strChoices = tempChoiceArrayList.ToArray(); ;
        }
        /// <summary>
        /// Dispatches the movie's calls by function name and returns the value boxed for it. Action
        /// calls and unknown names return null. Any exception is shown to the user and null goes
        /// back to the movie.
        /// </summary>
        protected override Object proxy_ExternalInterfaceCall(Object sender, ExternalInterfaceCallEventArgs e)
        {
            try
            {
                Object toReturn = null;
                switch (e.FunctionCall.FunctionName)
                {
                    case "GetLabelValue":
                        return Globals.LANGUAGELOADER.GetLabelValue(BaseInsertEditQuizForm.SCREEN_NAME, e.FunctionCall.Arguments[0].ToString());
                    case "GetMessage":
                        return Globals.LANGUAGELOADER.GetMessageValue(e.FunctionCall.Arguments[0].ToString());
                    case "AddColorToHTML":
                        return AddColorToHTML(e.FunctionCall.Arguments[0].ToString());
                    case "GetMode":
                        return ((int)qMode);
                    case "GetType":
                        return (int)qtType;
                    case "GetQuestion":
                        return strQuestion;
                    case "GetRandomizeAnswers":
                        return strRandomizeAnswer;
                    case "GetExplanation":
                        return strExplanation;
                    case "GetImagePath":
                        return strImagePath;
                    // The arrays go back as ArrayList copies, or null when no data has been set.
                    case "GetAnswers":
                        if (strAnswers != null)
                        {
                            ArrayList returnValue = new ArrayList(strAnswers);
                            return returnValue;
                        }
                        return null;
                    case "GetChoices":
                        if (strChoices != null)
                        {
                            ArrayList returnValue = new ArrayList(strChoices);
                            return returnValue;
                        }
                        return null;
                    // UnleashResizeThread returns at once if the thread exists, so repeated calls
                    // start one thread.
                    case "StartResizeThread":
                        UnleashResizeThread();
                        break;
                    case "BrowseButtonClicked":
                        return RetrieveImageFilePath();
                    case "ValidateImagePath":
                        // Answers 0, 1 or 2 as computed by CheckForValidImageFilePath.
                        return CheckForValidImageFilePath((String)e.FunctionCall.Arguments[0]);
                    case "GetBackdropImagePath":
                        return strImagesDirectory;
                    case "GetSlideID":
                        return intSlideID;
                    case "RemoveQuiz":
                        RemoveQuiz();
                        break;
                    // The arguments arrive in the order SaveQuizData reads them: question, type,
                    // image, answers, choices, randomize flag, explanation.
                    case "DoneClicked":
                        SaveQuizData(e.FunctionCall.Arguments);
                        break;
                    case "CancelClicked":
                        bIsCancelled = true;
                        CloseMe();
                        break;
					case "ResetX":
						bXPressed = false;
						break;
					case "PreventX":
						bXPressed = true;
						break;
                    // Maps Yes, No and Cancel, compared without regard to case, to their localized
                    // labels; any other name gets the OK label.
                    case "extBelmevelAlertButtonLabel":
                        string buttonLabel = e.FunctionCall.Arguments[0].ToString().ToUpper();
                        if (buttonLabel.Equals("Yes".ToUpper())) { return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes"); }
                        if (buttonLabel.Equals("No".ToUpper())) { return Globals.LANGUAGELOADER.GetLabelValue("general", "No"); }
                        if (buttonLabel.Equals("Cancel".ToUpper())) { return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel"); }
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
                    // Shows the window's control box and lets FormClosing go on past its first
                    // check.
                    case "extShowXButton":
                        ControlBox = true;
                        bAllowAltF4 = true;
                        break;
                }
                return toReturn;
            }
            catch (Exception error)
            {
                ErrorMessage.Show(error);
                return null;
            }
        }

        /// <summary>
        /// Releases the settings file before it reloads it. In EditMode every Quiz element for the
        /// slide, duplicates included, is removed and the file rewritten. In the other modes
        /// nothing is written; bIsDeleted is set so a caller sees deleteFlag in GetQuizData.
        /// </summary>
        private void RemoveQuiz()
        {
            CloseSettingsFile();
            if (qMode == QuizMode.EditMode)
            {
                XmlDocument xmldoc = LoadXmlDocument();
                XmlNamespaceManager xmlnsmgr = LoadXmlNamespaceManager(ref xmldoc);
                XmlNodeList xmlnTemp = xmldoc.SelectNodes(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes/Quiz[@slideId=\"" + intSlideID + "\"]", xmlnsmgr);
                XmlNode quizzes = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes", xmlnsmgr);
                foreach (XmlNode xmln in xmlnTemp)
                {
                    quizzes.RemoveChild(xmln);
                }
                WriteToFile(ref xmldoc);
            }
            else
            {
                bIsDeleted = true;
            }

            CloseMe();
        }

        private int CheckForValidImageFilePath(String strImageFilePath)
        {
            String UpString = strImageFilePath.ToUpper();
            if (UpString.StartsWith("HTTP://") | UpString.StartsWith("FILE://"))
            {
                return 2;
            }
            if (strImageFilePath != "")
            {

                if (!System.IO.File.Exists(strImageFilePath) || (!UpString.EndsWith(".JPG") && (!UpString.EndsWith(".GIF")) && (!UpString.EndsWith(".PNG"))))
                {
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Copies the movie's values into the fields, writes them in InsertMode or EditMode, then
        /// saves the presentation, reselects the slide and closes.
        /// </summary>
        private void SaveQuizData(object[] aListOfArguments)
        {
            strQuestion = (String)aListOfArguments[0];
            // Read through ToString, so the type may arrive as a number or as numeric text.
            int intQType = int.Parse(aListOfArguments[1].ToString());
            qtType = (Constants.QuizType)intQType;
            strImagePath = (String)aListOfArguments[2];
            strAnswers = BelmevelUtils.ExtractStringArrayFromArrayList((ArrayList)aListOfArguments[3]);
            strChoices = BelmevelUtils.ExtractStringArrayFromArrayList((ArrayList)aListOfArguments[4]);
            strRandomizeAnswer = (String)aListOfArguments[5];
            strExplanation = (String)aListOfArguments[6];
            // EditModeFromManage skips both writes; its values stay in the fields for GetQuizData.
            if (qMode == QuizMode.InsertMode)
            {
                CloseSettingsFile();
                InsertNodeAndWriteToFile();
            }
            else if (qMode == QuizMode.EditMode)
            {
                CloseSettingsFile();
                ReplaceNodeAndWriteToFile();
            }
            // Saves the presentation in every mode, even when the settings file was not touched.
            pActivePresentation.Save();
            ReSelectSlide();
            CloseMe();
        }

        /// <summary>
        /// Updates the slide's Quiz element in place. At least one such element is expected,
        /// because xmlnTemp[0] is used without a check.
        /// </summary>
        private void ReplaceNodeAndWriteToFile()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlnsmgr = LoadXmlNamespaceManager(ref xmldoc);
            XmlNodeList xmlnTemp = xmldoc.SelectNodes(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes/Quiz[@slideId=\"" + intSlideID + "\"]", xmlnsmgr);
            XmlNode xmlnQuizzes = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes", xmlnsmgr);
            /*delete all but one on the off chance data got corrupted*/
            if (xmlnTemp.Count > 1)
            {
                // Keeps the first match and removes the rest: with three matches, indices 1 and 2
                // are removed.
                for (int i = 1; i < xmlnTemp.Count; i++)
                {
                    xmlnQuizzes.RemoveChild(xmlnTemp[i]);
                }
            }
            XmlNode xmlnQuiz = xmlnTemp[0];
            xmlnQuiz.SelectSingleNode("QuizType").InnerText = ((int)qtType).ToString();
            // Setting InnerText replaces the CDATA child with escaped text; the reader still finds
            // it through FirstChild.
            xmlnQuiz.SelectSingleNode("Question").InnerText = strQuestion;
            xmlnQuiz.SelectSingleNode("Image").InnerText = strImagePath;
            xmlnQuiz.SelectSingleNode("RandomAnswers").InnerText = strRandomizeAnswer;
            // Explanation is appended when absent, so it then comes after Answers and Choices in
            // the element.
            XmlNode xmlnExplanation = xmlnQuiz.SelectSingleNode("Explanation");
            if (xmlnExplanation == null)
            {
                AttachSubNodeWithValue("Explanation", strExplanation, ref xmldoc, ref xmlnQuiz);
            }
            else
            {
                xmlnExplanation.InnerText = strExplanation;
            }
            XmlNode xmlnAnswers = xmlnQuiz.SelectSingleNode("Answers");
            // Clears all children of Answers, then rebuilds them from strAnswers.
            xmlnAnswers.RemoveAll();
            foreach (String t in strAnswers)
            {
                AttachSubNodeWithValue("Answer", t, ref xmldoc, ref xmlnAnswers);
            }

            // Choices is created only when there are choices to add. An existing one is emptied
            // even when strChoices is null, and the reader then turns that empty element into
            // null.
            XmlNode xmlnChoices = xmlnQuiz.SelectSingleNode("Choices");
            if (xmlnChoices == null)
            {
                if (strChoices != null)
                {
                    xmlnChoices = xmldoc.CreateNode(XmlNodeType.Element, "Choices", "");
                    xmlnQuiz.AppendChild(xmlnChoices);
                }
            }
            else
            {
                xmlnChoices.RemoveAll();
            }
            if (strChoices != null)
            {
                foreach (String t in strChoices)
                {
                    AttachSubNodeWithValue("Choice", t, ref xmldoc, ref xmlnChoices);
                }
            }
            WriteToFile(ref xmldoc);
        }

        /// <summary>
        /// Appends a new Quiz element without looking for an existing one for the slide;
        /// ValidateMode chose InsertMode only when there was none.
        /// </summary>
        private void InsertNodeAndWriteToFile()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlnsmgr = LoadXmlNamespaceManager(ref xmldoc);
            XmlNode xmlnQuiz = GenerateNewQuizNode(ref xmldoc);
            XmlNode xmlnQuizzes = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes", xmlnsmgr);
            // A file without a Quizzes element gets one appended under the root before the quiz is
            // added.
            if (xmlnQuizzes == null)
            {
                xmlnQuizzes = xmldoc.CreateNode(XmlNodeType.Element, "Quizzes", "");
                XmlNode xmlnRoot = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation", xmlnsmgr);
                xmlnRoot.AppendChild(xmlnQuizzes);
            }
            xmlnQuizzes.AppendChild(xmlnQuiz);
            WriteToFile(ref xmldoc);
        }

        /// <summary>
        /// Builds children in this order: QuizType, Question (CDATA), Image, RandomAnswers,
        /// Answers, Choices only when non-null, Explanation. Answers is always present, even with
        /// no answers.
        /// </summary>
        private XmlNode GenerateNewQuizNode(ref XmlDocument xmldoc)
        {
            XmlNode xmlnNode = xmldoc.CreateNode(XmlNodeType.Element, "Quiz", "");
            XmlAttribute xmlaSlideCreator = xmldoc.CreateAttribute("slideId");
            xmlaSlideCreator.Value = intSlideID.ToString();

            xmlnNode.Attributes.Append(xmlaSlideCreator);

            AttachSubNodeWithValue("QuizType", ((int)qtType).ToString(), ref xmldoc, ref xmlnNode);
            AttachSubCDATANodeWithValue("Question", strQuestion, ref xmldoc, ref xmlnNode);
            AttachSubNodeWithValue("Image", strImagePath, ref xmldoc, ref xmlnNode);
            AttachSubNodeWithValue("RandomAnswers", strRandomizeAnswer, ref xmldoc, ref xmlnNode);

            //answers
            XmlNode xmlnAnswersNode = xmldoc.CreateNode(XmlNodeType.Element, "Answers", "");
            foreach (String curAnswer in strAnswers)
            {
                AttachSubNodeWithValue("Answer", curAnswer, ref xmldoc, ref xmlnAnswersNode);
            }
            xmlnNode.AppendChild(xmlnAnswersNode);

            //choices
            if (strChoices != null)
            {
                XmlNode xmlnChoicesNode = xmldoc.CreateNode(XmlNodeType.Element, "Choices", "");
                foreach (String curChoice in strChoices)
                {
                    AttachSubNodeWithValue("Choice", curChoice, ref xmldoc, ref xmlnChoicesNode);
                }
                xmlnNode.AppendChild(xmlnChoicesNode);
            }
            AttachSubNodeWithValue("Explanation", strExplanation, ref xmldoc, ref xmlnNode);
            return xmlnNode;
        }

        /// <summary>
        /// InnerText stores the value as escaped text; neither ref argument is reassigned.
        /// </summary>
        private void AttachSubNodeWithValue(string strNodeName, string strNodeValue, ref XmlDocument xmldoc, ref XmlNode xmlnNodeToReturn)
        {
            XmlNode xmlnNode = xmldoc.CreateNode(XmlNodeType.Element, strNodeName, "");
            xmlnNode.InnerText = strNodeValue;
            xmlnNodeToReturn.AppendChild(xmlnNode);
        }

        /// <summary>
        /// Wraps the value in a CDATA section so markup in the text is stored unescaped.
        /// </summary>
        private void AttachSubCDATANodeWithValue(string strNodeName, string strNodeValue, ref XmlDocument xmldoc, ref XmlNode xmlnNodeToReturn)
        {
            XmlNode xmlnNode = xmldoc.CreateNode(XmlNodeType.Element, strNodeName, "");
            XmlNode xmlnNode2 = xmldoc.CreateNode(XmlNodeType.CDATA, strNodeName, "");
            xmlnNode2.InnerText = strNodeValue;
            xmlnNode.AppendChild(xmlnNode2);
            xmlnNodeToReturn.AppendChild(xmlnNode);
        }

        /// <summary>
        /// Overwrites the settings file as indented UTF-8. The finally block flushes and closes the
        /// writer even when WriteTo throws, and the exception still propagates to the caller.
        /// </summary>
        private void WriteToFile(ref XmlDocument xmldoc)
        {
            XmlTextWriter xmltw = null;
            try
            {
                xmldoc.PreserveWhitespace = true;
                xmltw = new XmlTextWriter(strPublishPath, System.Text.Encoding.UTF8);
                xmltw.Formatting = Formatting.Indented;
                xmldoc.WriteTo(xmltw);
            }
            finally
            {
                if (xmltw != null)
                {
                    xmltw.Flush();
                    xmltw.Close();
                }
            }
        }
        #endregion //XMLDOM Methods
        #region PPT Methods
        /// <summary>
        /// The dialog's title is the localized lblBrowseTitle formatted with the product name. A
        /// cancelled dialog leaves FileName empty, which ValidateImageFilePath turns into the
        /// cancel marker.
        /// </summary>
        private String RetrieveImageFilePath()
        {
            OpenFileDialog ofdBrowseForFile = new OpenFileDialog();
            ofdBrowseForFile.CheckFileExists = true;
            ofdBrowseForFile.CheckPathExists = true;
            ofdBrowseForFile.Multiselect = false;
			ofdBrowseForFile.Title = String.Format(Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "lblBrowseTitle"), Constants.FULLPRODUCTNAME);
            ofdBrowseForFile.Filter = "Picture Files (*.jpg;*.gif;*.png)|*.jpg;*.gif;*.png|All files (*.*)|*.*";
            ofdBrowseForFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            ofdBrowseForFile.RestoreDirectory = false;
            ofdBrowseForFile.ShowDialog();
            return ValidateImageFilePath(ofdBrowseForFile.FileName);
        }
        /// <summary>
        /// Checks only the text, not whether the file exists: "C:\pics\a.PNG" comes back unchanged,
        /// "C:\a.bmp" gives the illegal-image marker and "" gives the cancel marker.
        /// </summary>
        private String ValidateImageFilePath(String strFilepath)
        {
            String upperText = strFilepath.ToUpper();
            if (strFilepath.Equals(""))
            {
                return CANCEL_IMAGE;
            }
            if (upperText.StartsWith("HTTP://") || upperText.StartsWith("FILE:///"))
            {
                return URL_IMAGE;
            }
            if (upperText.EndsWith(".JPG") || upperText.EndsWith(".GIF") || upperText.EndsWith(".PNG"))
            {
                return strFilepath;
            }
            return ILLEGAL_IMAGE;
        }

#endregion //PPT Methods
        #region Misc Methods
        /// <summary>
        /// Each call reads the file again from disk, so every change starts from what was last
        /// written. With XmlResolver set to null, external resources in the file are not resolved.
        /// </summary>
        private XmlDocument LoadXmlDocument()
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            xmldoc.Load(strPublishPath);
            return xmldoc;
        }

        /// <summary>
        /// Binds the prefix in Constants.JV_NAMESPACE to the publish namespace. Queries use the
        /// prefix only on the root element; Quizzes and Quiz are matched without a namespace, as
        /// the writers create them.
        /// </summary>
        private XmlNamespaceManager LoadXmlNamespaceManager(ref XmlDocument xmldoc)
        {
            XmlNamespaceManager xmlnsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            xmlnsmgr.AddNamespace(Constants.JV_NAMESPACE,Constants.PUBLISH_NAMESPACE);
            return xmlnsmgr;
        }

        /// <summary>
        /// Any mode other than the three defined leaves the title unchanged.
        /// </summary>
        private void SetTitle()
        {
            if (qMode == QuizMode.InsertMode)
            {
                this.Text =Constants.FULLPRODUCTNAME + " - " + Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "lblTopRightTitleInsert");
                return;
            }
            if ((qMode == QuizMode.EditMode) || (qMode == QuizMode.EditModeFromManage))
            {
                this.Text = Constants.FULLPRODUCTNAME + " - " + Globals.LANGUAGELOADER.GetLabelValue(SCREEN_NAME, "lblTopRightTitleEdit");
            }
        }

        /// <summary>
        /// Sets EditMode when the file already holds a Quiz element for the slide, and InsertMode
        /// otherwise.
        /// </summary>
        private void ValidateMode()
        {
            XmlDocument xmldoc = LoadXmlDocument();
            XmlNamespaceManager xmlnsmgr = LoadXmlNamespaceManager(ref xmldoc);
            XmlNode xmlnTemp = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Quizzes/Quiz[@slideId=\"" + intSlideID + "\"]", xmlnsmgr);
            if (xmlnTemp == null)
            {
                qMode = QuizMode.InsertMode;
                return;
            }
            qMode = QuizMode.EditMode;
        }

        private void initLogger(String aPath,String filename)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;

            xDoc.Load(aPath + "logger-config.xml");
            string fullpath = aPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "error_log.txt";
            xDoc.GetElementsByTagName("file").Item(0).Attributes.GetNamedItem("value").Value = fullpath;

            log4net.Config.XmlConfigurator.Configure(xDoc.DocumentElement);
        }

        /// <summary>
        /// Wraps each &lt;a ...&gt;...&lt;/a&gt; span that is not already preceded by the exact
        /// blue-underline prefix. "&lt;a href=\"x\"&gt;go&lt;/a&gt;" becomes "&lt;FONT
        /// COLOR=\"#0000ff\"&gt;&lt;U&gt;&lt;a href=\"x\"&gt;go&lt;/a&gt;&lt;/U&gt;&lt;/FONT&gt;".
        /// Running it again on that result changes nothing, so it returns null.
        /// </summary>
        private String AddColorToHTML(String aStringOfHTMLText)
        {
            // The lazy quantifiers make each anchor a separate match; the look-behind is
            // case-sensitive for the FONT and U prefix.
            Regex r = new Regex(@"(?<!\<FONT COLOR=""#0000ff""\>\<U\>)\<[Aa][\s\S]*?\>[\s\S]*?\</[Aa]\>");

            string returnValue = aStringOfHTMLText;

            returnValue = r.Replace(returnValue, BlueUnderlinedLink);

            return returnValue.Equals(aStringOfHTMLText) ? null : returnValue;  // return null if no change
        }


        /// <summary>
        /// The match evaluator for AddColorToHTML: it puts the whole matched anchor inside the font
        /// and underline tags.
        /// </summary>
        private String BlueUnderlinedLink(Match m)
        {
            string textOfMatch = m.ToString();
            string returnValue = "<FONT COLOR=\"#0000ff\"><U>" + textOfMatch + "</U></FONT>";
            return returnValue;
        }

        /// <summary>
        /// Used with EditModeFromManage instead of reading the file. The arrays are stored by
        /// reference, not copied.
        /// </summary>
        public void SetQuizData(QuizData qd)
        {
            qtType = qd.quizType;
            strImagePath = qd.image;
            strAnswers = qd.answers;
            strChoices = qd.choices;
            strQuestion = qd.content;
            strExplanation = qd.explanation;
            strRandomizeAnswer = qd.randomizeAnswers;
        }

        /// <summary>
        /// True only after the movie sent CancelClicked.
        /// </summary>
        public Boolean IsCancelled()
        {
            return bIsCancelled;
        }

        /// <summary>
        /// Returns the current field values with deleteFlag from RemoveQuiz. The arrays are shared
        /// with this form, and slideId, index and node are left at their defaults.
        /// </summary>
        public QuizData GetQuizData()
        {
            QuizData qdToReturn = new QuizData();
            qdToReturn.quizType = qtType;
            qdToReturn.image = strImagePath;
            qdToReturn.answers = strAnswers;
            qdToReturn.choices = strChoices;
            qdToReturn.content = strQuestion;
            qdToReturn.deleteFlag = bIsDeleted;
            qdToReturn.randomizeAnswers = strRandomizeAnswer;
            qdToReturn.explanation = strExplanation;
            return qdToReturn;
        }
        /// <summary>
        /// Starts a thread that checks the primary screen's working area every second. When the
        /// area changes it fits the form inside it, restoring the original size when there is room.
        /// The thread runs until FormClosing aborts it.
        /// </summary>
        private void UnleashResizeThread()
        {
            if (thrResizer != null) { return; }
            int intOriginalHeight = MY_HEIGHT;
            int intOriginalWidth = MY_WIDTH;
            int intPrimaryScreenHeight = 0;
            int intPrimaryScreenWidth = 0;
            thrResizer = new Thread(new System.Threading.ThreadStart(delegate
                {
                    while (true)
                    {
                        // The stored sizes start at 0, so the first pass always runs.
                        if ((intPrimaryScreenHeight != Screen.PrimaryScreen.WorkingArea.Height)
                            || (intPrimaryScreenWidth != Screen.PrimaryScreen.WorkingArea.Width))
                        {
                            intPrimaryScreenHeight = Screen.PrimaryScreen.WorkingArea.Height;
                            intPrimaryScreenWidth = Screen.PrimaryScreen.WorkingArea.Width;
                            // When the screen is larger than the form and the client area is not
                            // exactly the Flash size, turning AutoSize on and off makes the form
                            // grow or shrink around the control once and then leaves sizing
                            // manual.
                            if ((System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height > Height)
                                && (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width > Width)
                                && !(((ClientRectangle.Height - axShockwaveFlash1.Height) == 0)
                                && ((ClientRectangle.Width - axShockwaveFlash1.Width) == 0)))
                            {
                                SetAutoSize(true);
                                SetAutoSize(false);
                            }
                            // Height is clamped to the working area, or restored when the original
                            // fits. With a working area of 600 and an original of 674 the height
                            // becomes 600; if the area then grows to 800 it goes back to 674.
                            if (Height > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                SetHeight(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);
                            }
                            else if (intOriginalHeight <= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                SetHeight(intOriginalHeight);
                            }
                            else
                            {
                                SetHeight(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height);
                            }

                            // With a vertical scroll bar shown, the width starts at original plus
                            // 17 and grows one pixel at a time while a horizontal bar remains. It
                            // is capped at the working area: with an original of 974 and an area
                            // of 1000 it tries 991, then 992, and so on, up to 1000.
                            if (Width > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                            {
                                SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                            }
                            else if (VScroll)
                            {//nothing is wrong, there is just a bug in the OS, fix with the +17
                                int i = 17;
                                SetWidth(intOriginalWidth + i);
                                while (HScroll && (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width > intOriginalWidth + i))
                                {
                                    i++;
                                    SetWidth(Math.Min(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width, intOriginalWidth + i));
                                }
                            }
                            else
                            {
                                SetWidth(intOriginalWidth);
                            }
                            // Once the vertical bar is gone after the pause, the extra width is
                            // dropped again.
                            Thread.Sleep(300);
                            if (!VScroll)
                            {
                                if (intOriginalWidth <= System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                                {
                                    SetWidth(intOriginalWidth);
                                }
                                else
                                {
                                    SetWidth(Screen.PrimaryScreen.WorkingArea.Width);
                                }
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }));
            thrResizer.Start();
            this.AutoSize = false;
        }
        #endregion
        #region ThreadSafe Delegating Code
        private delegate void SetHeightDelegate(int intNewHeight);
        /// <summary>
        /// Called from the resizer thread; Invoke runs the change on the UI thread and blocks until
        /// it is done.
        /// </summary>
        private void SetHeight(int intNewHeight)
        {//The Hieght includes borders and title bar so the returning flash heithg will be less
            if (this.InvokeRequired)
            {
                SetHeightDelegate d = new SetHeightDelegate(SetHeight);
                this.Invoke(d, new object[] { intNewHeight });
            }
            else
            {
                this.Height = intNewHeight;
            }
        }
        private delegate void SetClientHeightDelegate(int intNewHeight);
        private void SetClientHeight(int intNewHeight)
        {
            if (this.InvokeRequired)
            {
                SetClientHeightDelegate d = new SetClientHeightDelegate(SetClientHeight);
                this.Invoke(d, new object[] { intNewHeight });
            }else
            {
                this.ClientSize = new Size(this.ClientSize.Width,intNewHeight);
            }
        }
        private delegate void SetWidthDelegate(int intNewWidth);
        /// <summary>
        /// Same marshalling as SetHeight, for the outer width.
        /// </summary>
        private void SetWidth(int intNewWidth)
        {
            if (this.InvokeRequired)
            {
                SetWidthDelegate d = new SetWidthDelegate(SetWidth);
                this.Invoke(d, new object[] { intNewWidth });
            }else
            {
                this.Width = intNewWidth;
            }
        }
        private delegate void SetAutoSizeDelegate(Boolean blnNewValue);
        /// <summary>
        /// Same marshalling, used by the resizer to toggle AutoSize once.
        /// </summary>
        private void SetAutoSize(Boolean blnNewValue)
        {
            if(this.InvokeRequired)
            {
                SetAutoSizeDelegate d = new SetAutoSizeDelegate(SetAutoSize);
                this.Invoke(d, new object[] { blnNewValue});
            }else
            {
                this.AutoSize = blnNewValue;
            }
        }
        #endregion

        #region Form Events
        /// <summary>
        /// Starts the process monitor on PowerPoint's window with Close as its callback, then loads
        /// InsertOrEditQuiz.swf from the install path's swf folder into layer 0.
        /// </summary>
        private void BaseInsertEditQuizForm_Load(object sender, EventArgs e)
        {
            thrProcMon = ProcessMonitor.MonitorBW(new IntPtr(powerpoint.HWND), new ProcessMonitor.BWTest.MonitorMethodCallBack(this.Close));
            axShockwaveFlash1.LoadMovie(0, BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + "swf"+ System.IO.Path.DirectorySeparatorChar + "InsertOrEditQuiz.swf");
        }

        /// <summary>
        /// The first check cancels everything until extShowXButton. A close-button click while the
        /// movie has set PreventX is cancelled. Otherwise the click sets bXPressed and asks the
        /// movie through XClicked; a false answer cancels, and bXPressed stays set until the movie
        /// calls ResetX.
        /// </summary>
        private void BaseInsertEditQuizForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bAllowAltF4 == false)
            {
                e.Cancel = true;
                return;
            }
			if (sender == this && ((!bFlashClosedMe && !bXPressed) || bFlashClosedMe))
			{
				if(!bFlashClosedMe)
				{
					bXPressed = true;
				}
			}else
			{
				e.Cancel = true;
				return;
			}
			if(!bFlashClosedMe)
			{
				// The movie's answer decides a close-button click; CloseMe closes skip this
				// question.
				if((Boolean)proxy.Call("XClicked"))
				{
				}else
				{
					e.Cancel = true;
				}
			}
			// Cleanup runs only when the close goes ahead: stop the resizer, cancel the monitor,
			// release the settings file.
			if(!e.Cancel)
			{
                if (thrResizer != null)
                {
                    if (thrResizer.IsAlive)
                    {
                        thrResizer.Abort();
                    }
                }
                thrProcMon.CancelAsync();
                CloseSettingsFile();
            }
        }
        #endregion
        /// <summary>
        /// Selects the first slide whose id matches; if none matches, nothing is selected.
        /// </summary>
        private void ReSelectSlide()
        {
            foreach (Slide sCurrentSlide in pActivePresentation.Slides)
            {
                if (sCurrentSlide.SlideID == intSlideID)
                {
                    sCurrentSlide.Select();
                    break;
                }
            }
        }

        /// <summary>
        /// Marks the close as requested by the form itself, so FormClosing does not ask the movie.
        /// </summary>
        private void CloseMe()
        {
            bFlashClosedMe = true;
            this.Close();
            return;
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer size of 965 by 646 is replaced in the constructor. AutoScroll supplies the
        /// scroll bars the resizer checks, and GrowAndShrink is the mode its AutoSize toggle uses.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseInsertEditQuizForm));
            this.axShockwaveFlash1 = new AxShockwaveFlashObjects.AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).BeginInit();
            this.SuspendLayout();
            // 
            // axShockwaveFlash1
            // 
            this.axShockwaveFlash1.Enabled = true;
            this.axShockwaveFlash1.Location = new System.Drawing.Point(0, 0);
            this.axShockwaveFlash1.Name = "axShockwaveFlash1";
            this.axShockwaveFlash1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash1.OcxState")));
            this.axShockwaveFlash1.Size = new System.Drawing.Size(965, 646);
            this.axShockwaveFlash1.TabIndex = 3;
            // 
            // BaseInsertEditQuizForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(965, 646);
            this.Controls.Add(this.axShockwaveFlash1);
            this.Name = "BaseInsertEditQuizForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseInsertEditQuizForm_FormClosing);
            this.Load += new System.EventHandler(this.BaseInsertEditQuizForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
