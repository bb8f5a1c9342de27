using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Interop.PowerPoint;

using Flash.External;
using System.Xml;
using System;
using System.IO;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra.NarrationHandlers
{
    class GeneralHandler : BaseHandler
    {
        int intNumberOfSlides;

        BaseNarrationForm frmParentForm;

        /// List of slide objects.
        private List<SlideInformation> lSlides = new List<SlideInformation>();
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anECall"></param>
        public GeneralHandler(ExternalInterfaceCallEventArgs anECall, LangResourceLoader aLangLoader, Microsoft.Office.Interop.PowerPoint.Presentation aPres, ref List<SlideInformation> Slides, BaseNarrationForm aForm)
        {
            this.e = anECall;
            this.LangLoader = aLangLoader;
            this.pPresentation = aPres;
            this.frmParentForm = aForm;
            this.lSlides = Slides;
            this.intNumberOfSlides = lSlides.Count;
        }

        /// <summary>
        /// Process Method received event from FLash component
        /// </summary>
        /// <returns>Function return object to Actionscript</returns>
        public override object Process()
        {
            object oReturn = null;

            switch (this.e.FunctionCall.FunctionName)
            {
                case "genGetLabelValue":
                    return this.LangLoader.GetLabelValue(SCREEN_NAME, this.e.FunctionCall.Arguments[0].ToString());
                case "genGetSlideInformation":
                    return RetrieveSlideInformation(int.Parse(this.e.FunctionCall.Arguments[0].ToString()));
                case "genGetNumberOfSlides":
                    return intNumberOfSlides;
                case "genGetGlobal":
                    return GetGlobalValue(this.e.FunctionCall.Arguments[0].ToString());
                case "genSaveToGlobal":
                    SaveToGlobal(this.e.FunctionCall.Arguments[0].ToString(), this.e.FunctionCall.Arguments[1].ToString());
                    break;
                case "genSave":
                    DoSave();
                    break;
                case "extBelmevelAlertButtonLabel":
                    string lStr = this.e.FunctionCall.Arguments[0].ToString().ToUpper();
                    if (lStr == "Yes".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Yes");
                    }
                    else if (lStr == "No".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "No");
                    }
                    else if (lStr == "Cancel".ToUpper())
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
                    }
                    else
                    {
                        return Globals.LANGUAGELOADER.GetLabelValue("general", "OK");
                    }
            }

            return oReturn;
        }

        /// <summary>
        /// Returns an ArrayList of slide info based on the requested index
        /// </summary>
        /// <param name="anIndex">Index of the list of slides</param>
        /// <returns>ArrayList of a slides info</returns>
        private ArrayList RetrieveSlideInformation(int anIndex)
        {
            SlideInformation lSlideInfo = lSlides[anIndex];
            return new ArrayList() { lSlideInfo.Index, lSlideInfo.ID,lSlideInfo.SlideTitle, lSlideInfo.AnimationCount, lSlideInfo.HasNarration };
        }

        /// <summary>
        /// Performs a save on the current PPT
        /// </summary>
        private void DoSave()
        {
            pPresentation.Save();
        }

        /// <summary>
        /// Saves to the global settings file
        /// </summary>
        /// <param name="aTag">XML Tag we want to save</param>
        /// <param name="aValue">Value of the XML tag we are changing</param>
        private void SaveToGlobal(string aTag, string aValue)
        {
            //Open the current settings file
            //FILE STORED IN C:\Documents and Settings\UserName\Application Data\CoralPE\settings.xml
            this.frmParentForm.CloseSettingsFile();
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string lFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;
            xDoc.Load(lFileName);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);

            XmlNode n = xDoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/" + aTag, nsmgr);
            n.InnerText = aValue;

            //SAVE the setting in the xml document.
            XmlTextWriter writer = null;

            try
            {
                writer = new XmlTextWriter(lFileName, System.Text.UTF8Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                xDoc.WriteTo(writer);
                writer.Flush();
                writer.Close();
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
            }

            this.frmParentForm.LockSettingsFile();
        }

        /// <summary>
        /// Gets the value of a tag inside the global settings file.
        /// </summary>
        /// <param name="Tag">XML Tag we want to retrieve the value for</param>
        /// <returns>Value of the XML tag</returns>
        private string GetGlobalValue(string aTag)
        {
            //Open the current settings file
            //FILE STORED IN C:\Documents and Settings\UserName\Application Data\CoralPE\settings.xml
            this.frmParentForm.CloseSettingsFile();
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string fname = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar +
                Constants.PRODUCTNAME + Path.DirectorySeparatorChar + Constants.GLOBAL_SETTINGS_FILENAME;
            xDoc.Load(fname);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace(Constants.JV_NAMESPACE, Constants.GLOBAL_NAMESPACE);

            XmlNode n = xDoc.SelectSingleNode(Constants.JV_NAMESPACE + ":Global/" + aTag, nsmgr);

            xDoc = null;
            this.frmParentForm.LockSettingsFile();
            return n.InnerText;
        }

    }
}
