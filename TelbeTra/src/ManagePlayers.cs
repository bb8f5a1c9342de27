/*
 * Runs the Flash player-management screen. It picks a players XML file, preferring the local copy
 * under application data and otherwise using the folder read from the registry. Each player's id,
 * name and custom label is loaded into a list sorted by name. The movie reads players by index,
 * opens clone, edit and import dialogs that reload the list and call the movie's loadPlayers, and
 * exports selected players. It also queues deletions, which deleteAndClose applies to the file and
 * to the thumbnails before closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Flash.External;

using TelbeTra.Base;
using TelbeTra.Util;

namespace TelbeTra
{
  public class ManagePlayers : FlashBaseForm
  {
    private string playersFile;
    /// <summary>
    /// Rebuilt on each getPlayers call, so the indexes the movie passes always refer to the current
    /// name-sorted order.
    /// </summary>
    private List<Dictionary<string, string>> playerList;

    /// <summary>
    /// Stays null until the first deletePlayer call; nothing is written to the file until
    /// deleteAndClose.
    /// </summary>
    private List<string> playersToDelete;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash1;

    public ManagePlayers()
      : base("ManagePlayers", "ManagePlayers.swf", 741, 590, SettingsToUse.NONE, false)
    {
      // Local path is AppData, PRODUCTNAME, "players", PLAYERS_FILENAME; the network path uses the
      // same tail under the registry folder.
      string localPlayersFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME + Path.DirectorySeparatorChar + "players" + Path.DirectorySeparatorChar + Constants.PLAYERS_FILENAME;
      string networkPlayersFile = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH) + Path.DirectorySeparatorChar + "players" + Path.DirectorySeparatorChar + Constants.PLAYERS_FILENAME;
			//use the local players file if it exists, otherwise the network file
      if (File.Exists(localPlayersFile))
        playersFile = localPlayersFile;
      else
        playersFile = networkPlayersFile;
      filesRead.Add(playersFile);
      getPlayers();
    }

    /// <summary>
    /// Unlike InsertCustomTab, the dispatcher itself does not close the settings file around each
    /// call; the helper methods do that. An out-of-range index or a bad argument throws, shows the
    /// error and returns null.
    /// </summary>
    public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
    {
      object result = null;
      try
      {
        switch (e.FunctionCall.FunctionName)
        {
          case "getImagePath":
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME
                + Path.DirectorySeparatorChar + Constants.PLAYERS_THUMBNAIL_FOLDER + Path.DirectorySeparatorChar;
          case "getGeneralLabel":
            return Globals.LANGUAGELOADER.GetLabelValue("general", e.FunctionCall.Arguments[0].ToString());
          case "getLabel":
            return Globals.LANGUAGELOADER.GetLabelValue("manageplayers", e.FunctionCall.Arguments[0].ToString());
          case "getPlayerCount":
            return playerList.Count;
          case "getPlayerID":
            // The argument is a zero-based index into the sorted list, so "0" gives the id of the
            // alphabetically first player.
            return playerList[int.Parse(e.FunctionCall.Arguments[0].ToString())]["id"];
          case "getPlayerName":
            return playerList[int.Parse(e.FunctionCall.Arguments[0].ToString())]["name"];
          case "cloneTemplate":
            editTemplate(e.FunctionCall.Arguments[0].ToString(), true);
            break;
          case "edit":
            editTemplate(e.FunctionCall.Arguments[0].ToString(), false);
            break;
          case "import":
            import();
            break;
          case "export":
            export(e.FunctionCall.Arguments[0].ToString());
            break;
          case "deletePlayer":
            if (playersToDelete == null)
              playersToDelete = new List<string>();
            // Duplicate ids are queued again, and each one is deleted again by deleteAndClose.
            playersToDelete.Add(e.FunctionCall.Arguments[0].ToString());
            break;
          case "deleteAndClose":
            deleteAndClose();
            break;
          case "close":
            Close();
            break;
        }
      }
      catch (Exception err)
      {
        ErrorMessage.Show(err);
        return null;
      }
      result = result ?? base.proxy_ExternalInterfaceCall(sender, e);
      return result;
    }

    /// <summary>
    /// On OK the list is reloaded, and getPlayers relocks the settings file in its own finally
    /// block. The flag makes this finally relock only when that path did not finish.
    /// </summary>
    private void import()
    {
      CloseSettingsFile();
      bool unlockSettingsFile = false;
      try
      {
        ImportTemplate importTemplate = new ImportTemplate();
        if (importTemplate.ShowDialog() == DialogResult.OK)
        {
          getPlayers();
          proxy.Call("loadPlayers");
          unlockSettingsFile = true;
        }
      }
      finally
      {
        if (!unlockSettingsFile)
          LockSettingsFile();
      }
    }

    /// <summary>
    /// The list is reloaded whatever result the dialog returned, because the dialog's outcome is
    /// not checked.
    /// </summary>
    private void editTemplate(string playerID, bool clone)
    {
      CloseSettingsFile();
      bool unlockSettingsFile = false;
      try
      {
        TemplateForm form = new TemplateForm(playerID, clone);
        form.ShowDialog();
        getPlayers();
        proxy.Call("loadPlayers");
        unlockSettingsFile = true;
      }
      finally
      {
        if (!unlockSettingsFile)
          LockSettingsFile();
      }
    }

    private void export(string playerIDs)
    {
      CloseSettingsFile();
      try
      {
        // Builds one XPath from the comma-separated ids, using each id exactly as given. For
        // example, "1,2" becomes //player[@id='1'  or @id='2' ]. An id with a leading space, as in
        // "1, 2", matches nothing.
        string[] ids = playerIDs.Split(new char[] { ',' });
        XmlDocument doc = new XmlDocument();
        doc.Load(playersFile);
        System.Text.StringBuilder sb = new System.Text.StringBuilder(@"//player[");
        for(int i=0; i<ids.Length; i++)
        {
          if(i>0)
            sb.Append(" or ");
          sb.Append(@"@id='" + ids[i] + @"' ");
        }
        sb.Append(@"]");
        XmlNodeList nodes = doc.SelectNodes(sb.ToString());
        ExportTemplate template = new ExportTemplate(nodes);
        template.ShowDialog();
      }
      finally
      {
        LockSettingsFile();
      }             
    }

    private void deleteAndClose()
    {
      try
      {
        CloseSettingsFile();
        XML playersXML = new XML(playersFile);
        string thumbnailFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + Constants.PRODUCTNAME
               + Path.DirectorySeparatorChar + Constants.PLAYERS_THUMBNAIL_FOLDER + Path.DirectorySeparatorChar;
        // A null queue counts as empty, so the file is saved unchanged and the form closes.
        foreach(string pid in playersToDelete ?? new List<string>())
        {
          playersXML.DeleteDataRow("player", "id", pid);
          try
          {
            // File.Delete does not throw for a missing file, so a player without a thumbnail is no
            // error.
            File.Delete(thumbnailFolder + pid + ".png");
          }
          catch(Exception)
          {
            // Returning here skips Save, so none of the queued row deletions reach the file and
            // the form stays open. Thumbnails already deleted stay gone.
            proxy.Call("errorFailedToDeleteThumbnail", new string[] { string.Format(Globals.LANGUAGELOADER.GetLabelValue("manageplayers", "ErrorFailedToDeleteThumbnail"), thumbnailFolder + pid + ".png") });
            return;
          }
        }
        playersXML.Save();
        Close();
      }
      catch(Exception e)
      {
        ErrorMessage.Show(e);
      }
    }

    /// <summary>
    /// The custom value is read from the i-th "labels" row, paired with the i-th player row only by
    /// position.
    /// </summary>
    private void getPlayers()
    {
      try
      {
        CloseSettingsFile();
        playerList = new List<Dictionary<string, string>>();
        XML playersXML = new XML(playersFile);
        int playerCount = playersXML.GetRowCount("player");
        Dictionary<string, string> data;
        for(int i=0; i<playerCount; i++)
        {
          data = new Dictionary<string, string>();
          data.Add("id", playersXML.RetrieveValue("player", "id", i));
          data.Add("name", playersXML.RetrieveValue("player", "name", i));
          data.Add("custom", playersXML.RetrieveValue("labels", "custom", i));
          playerList.Add(data);
        }
        // Uses string.CompareTo, which is culture-sensitive. A player whose name came back null
        // would throw here and leave the list unsorted.
        playerList.Sort(delegate(Dictionary<string, string> d1, Dictionary<string, string> d2) { return d1["name"].CompareTo(d2["name"]); });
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
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManagePlayers));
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
      this.axShockwaveFlash1.Size = new System.Drawing.Size(741, 600);
      this.axShockwaveFlash1.TabIndex = 0;
      // 
      // ManagePlayers
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.ClientSize = new System.Drawing.Size(741, 600);
      this.Controls.Add(this.axShockwaveFlash1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ManagePlayers";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash1)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
