/*
 * Runs a Flash screen for editing custom tabs and answers the movie's ExternalInterface calls from
 * data loaded when the form is built. Construction reads the last-used tab colors from the global
 * settings file, and reads every "Tab" row of the publish settings file into a list of hashtables.
 * clearTabsList adds a placeholder row with id 999 and deletes the rows with ids 0 to 4. Each
 * addCustomTab call appends one row and removes that placeholder again. saveChanges stores the
 * colors. Each call runs with the settings file closed and relocks it afterwards.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using Flash.External;

using TelbeTra.Base;

namespace TelbeTra
{
  public class InsertCustomTab : FlashBaseForm
  {
    /// <summary>
    /// Stays -1 until readDataFromXML stores the row count, so getTabCount reports -1 if reading
    /// failed before that point.
    /// </summary>
    private int tabCount = -1;
    /// <summary>
    /// These three colors stay null unless the LastUsedSettings table has exactly one row.
    /// </summary>
    private string lastUsedColor1;
    private string lastUsedColor2;
    private string lastUsedFontColor;
    /// <summary>
    /// Holds one hashtable per Tab row, in file order, and is handed to the movie as it is by
    /// getTabsList.
    /// </summary>
    private ArrayList alCustomTabList = new ArrayList();
    /// <summary>
    /// Set by the movie's "cancel" call so that Form_PreClosing skips the movie's close checks;
    /// Form_Closing clears it again.
    /// </summary>
    private bool closedByFlash;
    private string aboutTab;
    private string commentTab;

    public InsertCustomTab()
      : base("InsertCustomTabs", "ManageCustomTabs.swf", 836, 620, FlashBaseForm.SettingsToUse.BOTH, false)
    {
      readDataFromXML();
    }

    /// <summary>
    /// Lets a subclass show the same movie at the same size under its own screen name.
    /// </summary>
    public InsertCustomTab(string aScreenName)
      : base(aScreenName, "ManageCustomTabs.swf", 836, 620, FlashBaseForm.SettingsToUse.BOTH, false)
    {
      readDataFromXML();
    }

    /// <summary>
    /// Getter cases return at once; action cases break and then fall through to the base handler.
    /// Unknown names also go to the base handler. An exception shows the error and returns null
    /// without consulting the base handler. The finally block relocks the settings file on every
    /// path.
    /// </summary>
    public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
    {
      try
      {
        CloseSettingsFile();
        switch (e.FunctionCall.FunctionName)
        {
          case "getLabel":
            return Globals.LANGUAGELOADER.GetLabelValue("InsertCustomTabs", e.FunctionCall.Arguments[0].ToString());
          case "getMessage":
            return Globals.LANGUAGELOADER.GetLabelValue("messages", e.FunctionCall.Arguments[0].ToString());
          case "getLastUsedColor1":
            return lastUsedColor1;
          case "getLastUsedColor2":
            return lastUsedColor2;
          case "getLastUsedFontColor":
            return lastUsedFontColor;
          case "getTabCount":
            return tabCount;
          case "getTabsList":
            return alCustomTabList;
          case "getSupportURL":
            return Globals.LANGUAGELOADER.GetLabelValue("others", "SupportURL");
          case "isInsertFunction":
            return "true";
          case "clearTabsList":
            clearCustomTabsTable();
            break;
          case "addCustomTab":
            // Expects eight arguments in this order: id, order, title, hint, color 1, color 2,
            // font color and content. Fewer than eight throws, and the error is shown.
            addCustomTab(e.FunctionCall.Arguments[0].ToString(), e.FunctionCall.Arguments[1].ToString(), 
                         e.FunctionCall.Arguments[2].ToString(), e.FunctionCall.Arguments[3].ToString(), 
                         e.FunctionCall.Arguments[4].ToString(), e.FunctionCall.Arguments[5].ToString(), 
                         e.FunctionCall.Arguments[6].ToString(), e.FunctionCall.Arguments[7].ToString());
            break;
          case "saveChanges":
            saveChanges(e.FunctionCall.Arguments[0].ToString(), e.FunctionCall.Arguments[1].ToString(), 
                        e.FunctionCall.Arguments[2].ToString());
            break;
          case "cancel":
            closedByFlash = true;
            this.Close();
            break;
        }
      }
      catch (Exception err)
      {
        ErrorMessage.Show(err);
        return null;
      }
      finally
      {
        LockSettingsFile();
      }

      object result = null;
      // result is always null here, so every call that breaks out of the switch, or matches no
      // case, is passed on to the base handler.
      result = result ?? base.proxy_ExternalInterfaceCall(sender, e);
      return result;
    }

    private void readDataFromXML()
    {
      try
      {
			  CloseSettingsFile();
        XML sgXML = new XML(strGlobalSettingsFile);
        int rowCount = sgXML.GetRowCount("LastUsedSettings");

        // With zero or several rows the colors keep their previous values.
        if (rowCount == 1)
        {
          lastUsedColor1 = sgXML.RetrieveValue("LastUsedSettings", "CustomTabColor1");
          lastUsedColor2 = sgXML.RetrieveValue("LastUsedSettings", "CustomTabColor2");
          lastUsedFontColor = sgXML.RetrieveValue("LastUsedSettings", "CustomTabFontColor");
        }

        sgXML = new XML(strPublishSettingsFile);
        rowCount = sgXML.GetRowCount("Tab");
        tabCount = rowCount;
        // Cleared first so that reading the file again cannot duplicate entries.
        alCustomTabList.Clear();
        for (int i = 0; i < rowCount; i++)
        {
          alCustomTabList.Add(sgXML.RetrieveDataRow("Tab", i).getHashTable());
        }
      }
      catch (Exception e)
      {
        ErrorMessage.Show(e);
      }
      finally
      {
        LockSettingsFile();
      }
    }

    /// <summary>
    /// Only the global settings file is written; the publish settings file with the tabs is left
    /// untouched.
    /// </summary>
    private void saveChanges(string aColor1, string aColor2, string aFontColor)
    {
      try
      {
        XML sgXML = new XML(strGlobalSettingsFile);
        sgXML.SetValue("LastUsedSettings", "CustomTabColor1", aColor1);
        sgXML.SetValue("LastUsedSettings", "CustomTabColor2", aColor2);
        sgXML.SetValue("LastUsedSettings", "CustomTabFontColor", aFontColor);
        sgXML.Save();
      }
      catch (Exception e)
      {
        ErrorMessage.Show(e);
      }
    } //saveChanges

    private void clearCustomTabsTable()
    {
      try
      {
        XML sgXML = new XML(strPublishSettingsFile);

        //add a dummy tab to make sure that the underlying table exists
        Fields testRow0 = new Fields();
        testRow0.Add("id", "999");
        testRow0.Add("TabOrder", "999");
        testRow0.Add("TabTitle", "dummy");
        testRow0.Add("HintText", "dummy");
        testRow0.Add("Color1", "dummy");
        testRow0.Add("Color2", "dummy");
        testRow0.Add("FontColor", "dummy");
        testRow0.Add("TabContent", "dummy");

        sgXML.AddDataRow("Tab", "CustomTabs", testRow0);

        //delete max 5 custom tabs, array starts from 0
        for (int i = 0; i < 5; i++)
        {
          // Deletes rows with ids "0" to "4"; rows with any other id survive the clear.
          sgXML.DeleteDataRow("Tab", "id", i.ToString());
        }

        sgXML.Save();
      }
      catch (Exception e)
      {
        ErrorMessage.Show(e);
      }
    } //clearCustomTabsTable

    private void addCustomTab(string aId, string aTabOrder, string aTabTitle, string aHintText, string aColor1, string aColor2,
                              string aFontColor, string aTabContent)
    {
      try
      {
        // The file is reopened from disk for each tab, so every call saves a single row.
        XML sgXML = new XML(strPublishSettingsFile);

        Fields testRow0 = new Fields();
        testRow0.Add("id", aId);
        testRow0.Add("TabOrder", aTabOrder);
        testRow0.Add("TabTitle", aTabTitle);
        testRow0.Add("HintText", aHintText);
        testRow0.Add("Color1", aColor1);
        testRow0.Add("Color2", aColor2);
        testRow0.Add("FontColor", aFontColor);
        testRow0.Add("TabContent", aTabContent);

        sgXML.AddDataRow("Tab", "CustomTabs", testRow0);
        sgXML.DeleteDataRow("Tab", "id", "999"); //delete dummy tab added in order to create the original table
        sgXML.Save();
      }
      catch (Exception e)
      {
        ErrorMessage.Show(e);
      }
    } //addCustomTab

    /// <summary>
    /// Unless the movie itself asked to close, the movie decides. If it blocks the X button, the
    /// close is cancelled. If the form is modified, the movie receives the close event to handle it
    /// and the window stays open. A non-bool reply from either query throws at the cast.
    /// </summary>
    protected override void Form_PreClosing(ref object sender, ref System.Windows.Forms.FormClosingEventArgs e)
    {
      if (!closedByFlash && (bool)proxy.Call("extIsXButtonPrevented"))
      {
        e.Cancel = true;
        return;
      }
      if (!closedByFlash && (bool)proxy.Call("extIsFormModified"))
      {
        proxy.Call("extHandleCloseFormEvent");
        e.Cancel = true;
      }
    }//Form_PreClosing

    protected override void Form_Closing(ref object sender, ref System.Windows.Forms.FormClosingEventArgs e)
    {
      // Reset so that the next close started by the user is checked by the movie again.
      closedByFlash = false;
    }//Form_Closing

  } //class
} //namespace
