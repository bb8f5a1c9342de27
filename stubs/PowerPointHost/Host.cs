// Stand-in for PowerPoint as the host of the Coral add-in: it opens a presentation in the Office stand-in, loads
// DravaNo.Connect as PowerPoint loads a COM add-in (OnConnection, OnStartupComplete), takes the ribbon XML from
// GetCustomUI and calls the callbacks it names, by name, as the ribbon does. Dialogs the add-in opens are answered
// like a user who takes the default button; their texts are kept in Dialogs.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Extensibility;
using Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace PowerPointHost
{
    public class Host
    {
        public readonly PowerPoint.Application Application = new PowerPoint.ApplicationClass();
        public readonly RibbonUI Ribbon = new RibbonUI();
        public readonly List<string> Dialogs = new List<string>();
        public DravaNo.Connect AddIn;
        public XmlDocument RibbonXml;
        /// <summary>The answer given to the add-in's dialogs; None takes each dialog's first button.</summary>
        public DialogResult Answer = DialogResult.None;

        public PowerPoint.Presentation Open(string aPath)
        {
            return Application.Presentations.Open(aPath);
        }

        /// <summary>Loads the add-in and its ribbon, as PowerPoint does at start-up.</summary>
        public void Load()
        {
            AddIn = new DravaNo.Connect();
            Array custom = new object[0];
            Run(delegate
            {
                AddIn.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                AddIn.OnStartupComplete(ref custom);
                // PowerPoint asks for a ribbon from 2007 (12.0) on; earlier versions show the command bars only.
                string xml = double.Parse(Application.Version, System.Globalization.CultureInfo.InvariantCulture) < 12
                    ? null : ((IRibbonExtensibility)AddIn).GetCustomUI("Microsoft.PowerPoint.Presentation");
                if (xml != null)
                {
                    RibbonXml = new XmlDocument();
                    RibbonXml.LoadXml(xml);
                    Call(RibbonXml.DocumentElement.GetAttribute("onLoad"), Ribbon);
                }
            });
        }

        /// <summary>Unloads the add-in, as PowerPoint does when it quits: OnBeginShutdown, OnDisconnection, and the
        /// add-in's application event handlers are let go.</summary>
        public void Unload()
        {
            foreach (EventInfo ev in typeof(PowerPoint.EApplication_Event).GetEvents())
            {
                MethodInfo handler = typeof(DravaNo.Connect).GetMethod("_applicationObject_" + ev.Name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (handler != null)
                    ev.RemoveEventHandler(Application, Delegate.CreateDelegate(ev.EventHandlerType, AddIn, handler));
            }
            Array custom = new object[0];
            AddIn.OnBeginShutdown(ref custom);
            AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        /// <summary>Calls the add-in's callback of that name, as the ribbon does.</summary>
        public object Call(string aCallback, params object[] aArgs)
        {
            object result = null;
            Run(delegate
            {
                try
                {
                    result = typeof(DravaNo.Connect).GetMethod(aCallback).Invoke(AddIn, aArgs);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
            });
            return result;
        }

        /// <summary>The ribbon's controls with an id, the dynamic menus' buttons included.</summary>
        public List<XmlElement> Controls()
        {
            List<XmlElement> controls = new List<XmlElement>();
            foreach (XmlElement control in RibbonXml.SelectNodes("//*[@id]"))
            {
                controls.Add(control);
                string getContent = control.GetAttribute("getContent");
                if (getContent != "")
                {
                    XmlDocument menu = new XmlDocument();
                    menu.LoadXml((string)Call(getContent, new RibbonControl(control)));
                    foreach (XmlElement item in menu.SelectNodes("//*[@id]"))
                        controls.Add(item);
                }
            }
            return controls;
        }

        /// <summary>What the ribbon shows of a control: its label (or the label it carries), image and visibility.</summary>
        public string Describe(XmlElement aControl)
        {
            RibbonControl control = new RibbonControl(aControl);
            string label = aControl.HasAttribute("getLabel") ? (string)Call(aControl.GetAttribute("getLabel"), control) : aControl.GetAttribute("label");
            bool visible = !aControl.HasAttribute("getVisible") || (bool)Call(aControl.GetAttribute("getVisible"), control);
            string image = aControl.GetAttribute("image");
            if (image != "")
                Call(RibbonXml.DocumentElement.GetAttribute("loadImage"), image);
            return aControl.LocalName + " " + control.Id + ": " + label + (image != "" ? " [" + image + "]" : "") + (visible ? "" : " (hidden)");
        }

        /// <summary>Presses the ribbon button with that id: calls the callback its onAction names.</summary>
        public void Press(string aId)
        {
            XmlElement button = Controls().Find(c => c.GetAttribute("id") == aId && c.HasAttribute("onAction"));
            if (button == null)
                throw new ArgumentException("No ribbon button " + aId);
            Call(button.GetAttribute("onAction"), new RibbonControl(button));
        }

        /// <summary>Clicks a command bar button (toolbar, menu or shortcut menu), as PowerPoint versions before 2007 do.</summary>
        public void Click(CommandBarControl aButton)
        {
            Run(delegate { aButton.Execute(); });
        }

        /// <summary>Runs the add-in's code while a user answers the dialogs it opens.</summary>
        public void Run(MethodInvoker aCode)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate { AnswerDialogs(); };
            timer.Start();
            try
            {
                aCode();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        private void AnswerDialogs()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in System.Windows.Forms.Application.OpenForms)
                forms.Add(form);
            foreach (Form form in forms)
            {
                if (!form.Modal || !form.Visible)
                    continue;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                string dialog = form.Text + ": " + (text != null ? (string)text.GetValue(form) : form.GetType().Name);
                Dialogs.Add(dialog);
                Console.WriteLine("[dialog] " + dialog);
                DialogResult answer = Answer;
                if (answer == DialogResult.None)
                {
                    foreach (Control control in form.Controls)
                        if (control is Button && ((Button)control).DialogResult != DialogResult.None && answer == DialogResult.None)
                            answer = ((Button)control).DialogResult;
                }
                form.DialogResult = answer == DialogResult.None ? DialogResult.Cancel : answer;
                form.Close();
            }
        }
    }

    /// <summary>The control the ribbon hands to a callback.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(XmlElement aControl)
        {
            Id = aControl.GetAttribute("id");
            Tag = aControl.GetAttribute("tag");
        }

        public string Id { get; private set; }
        public string Tag { get; private set; }
        public object Context { get { return null; } }
    }

    /// <summary>The ribbon the add-in is handed at onLoad; keeps what it was asked to redraw.</summary>
    public class RibbonUI : IRibbonUI
    {
        public readonly List<string> Invalidated = new List<string>();

        public void Invalidate()
        {
            Invalidated.Add("*");
        }

        public void InvalidateControl(string ControlID)
        {
            Invalidated.Add(ControlID);
        }
    }
}
