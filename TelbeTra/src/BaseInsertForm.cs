/*
 * Dialog for adding a link or file attachment, driven by calls from the embedded Flash interface.
 * proxy_ExternalInterfaceCall answers requests for the mode, language, labels and messages, opens
 * a file picker, and handles save and close. On save, extDoSave releases the locked settings
 * files, loads the publish settings XML and builds an Attach element whose id is one past the
 * largest existing id. AddNewLinkOrFileAttachmentNode places that element under the Attachment
 * element for the slide, where 0 means the whole presentation, and the document is written back
 * indented. Closing is refused until Flash calls extShowXButton, and a process monitor started at
 * load time can also close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Flash.External;

using TelbeTra.Util;
using TelbeTra.Base;

using System.Xml;
using System.IO;

namespace TelbeTra
{
	public class BaseInsertForm : TelbeTra.Base.BelmevelBaseForm
	{
		/// <summary>
		/// Static, so every instance and subclass logs through the same "Connect" logger.
		/// </summary>
		protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger("Connect");

		protected const string SHOW_ERROR = "ShowError";
		protected const string URL_OR_FILE_FIELD = "Url/File Field";

		protected const int FORM_HEIGHT = 180;
		protected const int IDEAL_FLASH_HEIGHT = 150;
		
		/// <summary>
		/// Handed back to Flash unchanged by extGetMode.
		/// </summary>
		protected int intMode;

		/// <summary>
		/// Gates FormClosing, and only extShowXButton sets it to true.
		/// </summary>
		protected bool bAllowAltF4 = false;
        
		private System.ComponentModel.Container components = null;
        
		private ProcessMonitor.BWTest thrProcMon;

		public BaseInsertForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// There is no error handling in this module, since the user is not impacted, 
		/// the activity is not modifying user data, and finally the module runs in the main thread.
		/// </summary>
		protected void initLogger(string aPath, string filename)
		{
            XmlDocument configFile = new XmlDocument();
            configFile.XmlResolver = null;
            // aPath is joined without a separator here, so it must already end with one.
            configFile.Load(aPath + "logger-config.xml");
            // TrimEnd stops the path from getting a doubled backslash. The log file goes in the
            // same folder as the config.
            string path = aPath.TrimEnd('\\') + Path.DirectorySeparatorChar + "error_log.txt";
            // Overwrites the value attribute of the first file element. If there is no such
            // element, this throws.
            configFile.GetElementsByTagName("file").Item(0).Attributes.GetNamedItem("value").Value = path;
            log4net.Config.XmlConfigurator.Configure(configFile.DocumentElement);
		}

		protected override object proxy_ExternalInterfaceCall(object sender, Flash.External.ExternalInterfaceCallEventArgs e)
		{
			try
			{
				object ret = null;
				// Any function name not listed here, and the save, close and extShowXButton cases,
				// return null to Flash.
				switch (e.FunctionCall.FunctionName)
				{
					case "extGetMode":
						return intMode;
					case "extGetLanguageCode":
						return Globals.LANGUAGELOADER.GetLanguageCode();
					case "extGetMessage":
						return Globals.LANGUAGELOADER.GetMessageValue(e.FunctionCall.Arguments[0].ToString());
					case "extDoSave":
						// The arguments are, in order, the value, the description, the type and
						// the slide flag. bool.Parse throws on anything other than true or false;
						// the catch below reports it, and null is returned.
						if(extDoSave(e.FunctionCall.Arguments[0].ToString(), e.FunctionCall.Arguments[1].ToString(), e.FunctionCall.Arguments[2].ToString(), bool.Parse(e.FunctionCall.Arguments[3].ToString())))
							this.Close();
						break;
					case "extDoClose":
						this.Close();
						break;
					case "extGetLabelValue":
						return Globals.LANGUAGELOADER.GetLabelValue(Constants.INSERT_ATTACHMENT_SCREEN,e.FunctionCall.Arguments[0].ToString());
					case "extOpenFileDialog":
						return extOpenFileDialogAndGetPath();
					case "extGetMessageWith1Argument":
						return String.Format(Globals.LANGUAGELOADER.GetMessageValue(e.FunctionCall.Arguments[0].ToString()),e.FunctionCall.Arguments[1].ToString());
					case "extBelmevelAlertButtonLabel":
						// The comparison ignores case, and any text other than Yes, No or Cancel
						// gets the OK label.
						String btnText = e.FunctionCall.Arguments[0].ToString().ToUpper();
						if (btnText==("Yes".ToUpper()))
							return Globals.LANGUAGELOADER.GetLabelValue("general","Yes");
						else if (btnText==("No".ToUpper()))
							return Globals.LANGUAGELOADER.GetLabelValue("general","No");
						else if (btnText==("Cancel".ToUpper()))
							return Globals.LANGUAGELOADER.GetLabelValue("general","Cancel");
						else //if button action = OK
							return Globals.LANGUAGELOADER.GetLabelValue("general","OK");
					case "extShowXButton":
						this.ControlBox = true;
						bAllowAltF4 = true;
						break;
				}
				return ret;
			}
			catch (Exception ex)
			{
				// Every failure is shown to the user and answered with null, so Flash never sees
				// the exception.
				ErrorMessage.Show(ex);
				return null;
			}
		}
        
		protected string extOpenFileDialogAndGetPath()
		{
			OpenFileDialog fileDlg = new OpenFileDialog();
			fileDlg.Multiselect = false;
            fileDlg.CheckPathExists = true;
            fileDlg.CheckFileExists = true;
            // The product name fills the {0} placeholder in the localized lblAttachFile label.
            fileDlg.Title = String.Format(Globals.LANGUAGELOADER.GetLabelValue("insertattachment","lblAttachFile"), Constants.FULLPRODUCTNAME);
			fileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
			fileDlg.Filter = "All files (*.*)|*.*"; 
			fileDlg.RestoreDirectory = false;
			
			DialogResult result = fileDlg.ShowDialog();
					
			if(result == DialogResult.OK) 
			{
				return fileDlg.FileName;
			}

			// A cancelled dialog returns an empty string instead of null.
			return ""; 
		}

		protected virtual bool extDoSave(string aValue, string aDesc, string aType, bool isASlideAttachment)
		{
			// The publish file is held open by this form with FileShare.Read, so the streams must
			// be closed before the XmlTextWriter below can open it for writing. The files are not
			// locked again in this method.
			CloseSettingsFile();
			Application.DoEvents();
			
			aDesc = aDesc.Trim();

			int intSlideNumber;

			// A slide attachment is filed under the selected slide's id, and a presentation-wide
			// one under slideId 0.
			if (isASlideAttachment)
				intSlideNumber = Globals.SELECTEDSLIDEID;
			else
				intSlideNumber = 0;

			string strPublishSettingsFilePath = Globals.PPTJUPFILEFOLDER + Path.DirectorySeparatorChar + Constants.PUBLISH_SETTINGS_FILENAME;

			// If the publish file is missing, nothing is written and false is returned, so the
			// caller does not close the form.
			if (File.Exists(strPublishSettingsFilePath))
			{
				logger.Debug("Publish File Exists.");
				XmlTextWriter xmlWriter = null;
				
				try
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(strPublishSettingsFilePath);
						
					XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);
					ns.AddNamespace(Constants.JV_NAMESPACE, Constants.PUBLISH_NAMESPACE);
            	
					XmlNodeList xmlnList = xmlDocument.SelectNodes(Constants.JV_NAMESPACE + ":PublishPresentation/Attachments/Attachment/Attach",ns);
					
					// Finds the largest id across every slide. For example, ids 1, 4 and 2 give 5.
					// Attach elements without attributes are skipped, and a non-numeric or missing
					// id throws and ends up in the catch.
					int intNumberOfNodes = 0;
					foreach (XmlNode xmlnNode in xmlnList)
					{
						if (xmlnNode.Attributes.Count > 0 && int.Parse(xmlnNode.Attributes["id"].Value) >= intNumberOfNodes)
						{
							intNumberOfNodes = int.Parse(xmlnNode.Attributes["id"].Value) + 1;
						}
					}
	                    
					// With no usable ids, numbering starts at 1.
					if (intNumberOfNodes == 0)
						intNumberOfNodes = 1;

					logger.Debug("Node Count of Attach + 1: " + intNumberOfNodes);

					// Ids are unique across the whole document, not per slide.
					XmlNode xmlnNewAttachNode = GenerateNewAttachNode(intNumberOfNodes, aType, aDesc, aValue, ref xmlDocument);

					xmlDocument = AddNewLinkOrFileAttachmentNode(ref xmlDocument, xmlnNewAttachNode, intSlideNumber, ns);
					logger.Debug("Node added to document successfully.");

					xmlDocument.PreserveWhitespace = false;

					// Opening the writer replaces the file's contents, writing UTF-8 with
					// indentation.
					xmlWriter = new XmlTextWriter(strPublishSettingsFilePath, System.Text.Encoding.UTF8);

					xmlWriter.Formatting = Formatting.Indented;

					xmlDocument.WriteTo(xmlWriter);
					logger.Debug("XML written.");
				}
				catch ( Exception e )
				{
					ErrorMessage.Show(e);
					return false;
				}
				finally
				{
					// The writer is flushed and closed on success and on failure. true is returned
					// only when no step threw.
					if (xmlWriter != null)
					{
						xmlWriter.Flush();
						xmlWriter.Close();
						logger.Debug("Writer Closed and Flushed.");
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Ensures an Attachment element with the given slideId exists under Attachments, then adds
		/// the new Attach to it. The Attachments element must already exist, and every Attachment
		/// must have a numeric slideId attribute, or this throws.
		/// </summary>
		protected XmlDocument AddNewLinkOrFileAttachmentNode(ref XmlDocument xmldoc, XmlNode xmlnNewNode, int intSlideNumber, XmlNamespaceManager xmlns)
		{
			XmlNodeList xmlnlAttachments = xmldoc.SelectNodes(Constants.JV_NAMESPACE + ":PublishPresentation/Attachments/Attachment", xmlns);		
			
			if (xmlnlAttachments != null && xmlnlAttachments.Count > 0)
			{
				logger.Debug("AddNewLinkOrFileAttachmentNode: There are slides in this document.");
				
				bool boolSlideNodeExists = false;

				logger.Debug("AddNewLinkOrFileAttachmentNode: Checking slides matching slide node.");

				foreach (XmlNode xmln in xmlnlAttachments)
				{
					// The lookup stops at the first Attachment whose slideId matches.
					XmlAttribute xmlnAttribute = xmln.Attributes["slideId"];
					int intCurrentSlideNumber = int.Parse(xmlnAttribute.Value);

					if (intCurrentSlideNumber == intSlideNumber)
					{
						boolSlideNodeExists = true;
						break;
					}
				}
		
				logger.Debug("AddNewLinkOrFileAttachmentNode: DoesSlideNodeExist: " + boolSlideNodeExists.ToString());

				if ( !boolSlideNodeExists )
				{
					logger.Debug("AddNewLinkOrFileAttachmentNode: Creating Slide Node.");

					XmlElement xmlnAttachmentsNode = (XmlElement) xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Attachments", xmlns);
					XmlNode xmlnNewSlideNode = GenerateNewAttachmentNode(intSlideNumber, ref xmldoc);
					xmlnAttachmentsNode.AppendChild(xmlnNewSlideNode);
					
					logger.Debug("AddNewLinkOrFileAttachmentNode: Successfully created Slide Node.");
				}

				// The element is selected again by slideId, so the search covers both an existing
				// element and the one just appended.
				XmlNode xmlnSlideNode = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Attachments/Attachment[@slideId=\"" + intSlideNumber + "\"]", xmlns);
				logger.Debug("AddNewLinkOrFileAttachmentNode: xmlnSlideNode found: " + xmlnSlideNode.Name);
				
				// For the presentation-level element only: if its first Attach has an empty first
				// child, that Attach is reused instead of a new one being appended. For example,
				// an empty AttachType in the first Attach causes it to be overwritten.
				if (intSlideNumber == 0 && xmlnSlideNode != null && xmlnSlideNode.HasChildNodes && xmlnSlideNode.FirstChild.HasChildNodes && xmlnSlideNode.FirstChild.FirstChild.InnerText.Equals("")) 
				{
					logger.Debug("AddNewLinkOrFileAttachmentNode: Special Case.");

					XmlElement xmlnSlideSubNode = (XmlElement) xmlnSlideNode.FirstChild;
					// All attributes of the reused Attach are removed, then only the new id is put
					// back.
					xmlnSlideSubNode.Attributes.RemoveAll();

					XmlAttribute xmlattrSlideSubNode = xmldoc.CreateAttribute("id");
					xmlattrSlideSubNode.Value = xmlnNewNode.Attributes["id"].Value;
					logger.Debug("AddNewLinkOrFileAttachmentNode: About to attach ID Attribute: " + xmlattrSlideSubNode.Value);
					
					xmlnSlideSubNode.Attributes.Append(xmlattrSlideSubNode);				
					// Text is copied by position and depends on the child order set by
					// GenerateNewAttachNode: AttachType, DisplayName, then Filename.
					xmlnSlideSubNode.ChildNodes[0].InnerText = xmlnNewNode.ChildNodes[0].InnerText;
					xmlnSlideSubNode.ChildNodes[1].InnerText = xmlnNewNode.ChildNodes[1].InnerText;
					xmlnSlideSubNode.ChildNodes[2].InnerText = xmlnNewNode.ChildNodes[2].InnerText;

					logger.Debug("AddNewLinkOrFileAttachmentNode: Attached remaining three nodes.");
				}
				else
				{
					xmlnSlideNode.AppendChild(xmlnNewNode);
				}
			}
			else if (xmlnlAttachments == null || xmlnlAttachments.Count == 0)
			{
				// When the document has no Attachment element at all, one is created for this
				// slide with the new Attach already inside it.
				XmlNode xmlnAttachmentsNode = xmldoc.SelectSingleNode(Constants.JV_NAMESPACE + ":PublishPresentation/Attachments", xmlns);
				XmlNode xmlnSlideNode = GenerateNewAttachmentNode(intSlideNumber, ref xmldoc);
				xmlnSlideNode.AppendChild(xmlnNewNode);
				xmlnAttachmentsNode.AppendChild(xmlnSlideNode);
			}	

			return xmldoc;
		}

		protected XmlNode GenerateNewAttachmentNode(int aSlideNumber, ref XmlDocument xmldoc)
		{
			// Created with no namespace, which matches the unprefixed Attachments/Attachment steps
			// used in the XPath queries, so later lookups find this element.
			XmlNode xmlnAttachment = xmldoc.CreateNode(XmlNodeType.Element, "Attachment", "");
				
			XmlAttribute xmlattrSlideId = xmldoc.CreateAttribute("slideId");
			xmlattrSlideId.Value = aSlideNumber.ToString();
			xmlnAttachment.Attributes.Append(xmlattrSlideId);
			
			return xmlnAttachment;
		}

		protected XmlNode GenerateNewAttachNode(int aSequenceNumber, string aType, string aDesc, string aValue, ref XmlDocument xmldoc)
		{
			XmlNode xmlnAttach = xmldoc.CreateNode(XmlNodeType.Element, "Attach", "");
				
			XmlAttribute xmlattrSeqNumber = xmldoc.CreateAttribute("id");
			xmlattrSeqNumber.Value = aSequenceNumber.ToString();
			xmlnAttach.Attributes.Append(xmlattrSeqNumber);

			XmlNode xmlnAttachType = xmldoc.CreateNode(XmlNodeType.Element, "AttachType", "");
			xmlnAttachType.InnerText = aType;
			xmlnAttach.AppendChild(xmlnAttachType);

			XmlNode xmlnDisplayName = xmldoc.CreateNode(XmlNodeType.Element, "DisplayName", "");
			
			// A null or empty description, including one that was whitespace before trimming in
			// extDoSave, leaves an empty DisplayName element in place.
			if (aDesc != null && !aDesc.Equals(""))
			{
				xmlnDisplayName.InnerText = aDesc;
			}

			xmlnAttach.AppendChild(xmlnDisplayName);

			XmlNode xmlnFileName = xmldoc.CreateNode(XmlNodeType.Element, "Filename", "");
			// Holds the link or file path exactly as Flash supplied it.
			xmlnFileName.InnerText = aValue;
			xmlnAttach.AppendChild(xmlnFileName);

			return xmlnAttach;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// BaseInsertForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(350, 154);
			this.ControlBox = false;
			this.Name = "BaseInsertForm";
			this.Text = "Belmevel Presenter - Insert Form";
			this.Load += new System.EventHandler(this.BaseInsertForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseInsertForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion

		private void BaseInsertForm_Load(object sender, System.EventArgs e)
		{
			// The PowerPoint application object is created only to read its window handle for the
			// monitor.
			Microsoft.Office.Interop.PowerPoint.ApplicationClass thisCls = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            // this.Close is passed as the monitor's callback, and the returned worker is kept so
            // FormClosing can cancel it.
            thrProcMon = ProcessMonitor.MonitorBW((IntPtr)thisCls.HWND, new ProcessMonitor.BWTest.MonitorMethodCallBack(this.Close));
		}

		private void BaseInsertForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Every close request, including those after a save or from extDoClose, is cancelled
			// until Flash has called extShowXButton.
			if (!bAllowAltF4)
			{
				e.Cancel = true;
				return;
			}
			
			// Stops the process monitor once closing is allowed to proceed.
			thrProcMon.CancelAsync();
		}
	}
}
