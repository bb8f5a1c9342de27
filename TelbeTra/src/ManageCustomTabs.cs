/*
 * Shows InsertCustomTab's movie under the "ManageCustomTabs" screen name and overrides only two
 * calls. isInsertFunction answers "false", and the screenName label comes from the
 * ManageCustomTabs label section. Every other call, including getLabel with other keys, is passed
 * to InsertCustomTab's dispatcher.
 */
using System;
using System.Windows.Forms;

using Flash.External;

using TelbeTra.Base;

namespace TelbeTra
{
  public class ManageCustomTabs : InsertCustomTab
  {
    public ManageCustomTabs()
      : base("ManageCustomTabs")
    {
    }

    public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
    {
      try
      {
        CloseSettingsFile();
        switch (e.FunctionCall.FunctionName)
        {
          case "isInsertFunction":
            return "false";
          case "getLabel":
            if (e.FunctionCall.Arguments[0].ToString() == "screenName")
              return Globals.LANGUAGELOADER.GetLabelValue("ManageCustomTabs", "screenName");
            break;
        }

      }
      catch (Exception e2)
      {
        ErrorMessage.Show(e2);
        return null;
      }
      finally
      {
        LockSettingsFile();
      }
      object result = null;
      result = result ?? base.proxy_ExternalInterfaceCall(sender, e);
      return result;
    }

  } //class
} //namespace
