/*
 * Collects a user's name, country and e-mail address for a trial registration, and keeps them
 * between runs in a small text file under the roaming application data folder. The constructor
 * builds the controls, fills the country list, applies captions from the language loader and then
 * refills the fields from that file if it exists. Next validates the fields and uses name
 * resolution as a connectivity test. It then rewrites the file and posts its whole contents to the
 * licence URL, and deletes the file when the reply is anything but the string "5". The static
 * nextClicked flag is reset per instance and set by the Next and Back paths. The dialog result
 * tells the caller which path closed it: OK after a registration attempt, Retry when offline,
 * Cancel for Back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using TelbeTra.Util;
using TelbeTra.Base;
using System.IO;
using System.Net;

namespace BelmevelLicense
{
    /// <summary>
    /// The form holds no data of its own beyond its controls and the static fields. Everything that
    /// persists lives in the file at userInfoPath, which the constructor, btnNext_Click and
    /// getRegistrationFileContents all read or write.
    /// </summary>
    public class FormGetUserInfo : Form
    {
        #region InitializeComponent
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label lblUserInfo;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.Label lblCountry;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.ComboBox cmbCountries;
        private System.Windows.Forms.CheckBox checkBox1;
        /// <summary>
        /// Standard Windows Forms disposal: the component container is released only on an explicit
        /// Dispose, when disposing is true, and never from the finalizer path. The base Form is
        /// always disposed afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout code that creates every control, sets its position, size and tab order, and wires
        /// the click, checked-changed and Shown handlers. Button and label captions are left blank
        /// here and filled from the language loader in the constructor, which is why the auto-sized
        /// labels start at zero width. The form is a fixed, centred, top-most dialog with no
        /// minimize or maximize box, and it is hidden from the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormGetUserInfo));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblUserInfo = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.lblCountry = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.cmbCountries = new System.Windows.Forms.ComboBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(12, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(227, 200);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 12;
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(12, 64);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(289, 20);
            this.txtUser.TabIndex = 3;
            // 
            // lblUserInfo
            // 
            this.lblUserInfo.AutoSize = true;
            this.lblUserInfo.Location = new System.Drawing.Point(9, 9);
            this.lblUserInfo.Name = "lblUserInfo";
            this.lblUserInfo.Size = new System.Drawing.Size(0, 13);
            this.lblUserInfo.TabIndex = 4;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(12, 48);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(0, 13);
            this.lblUser.TabIndex = 5;
            // 
            // lblCountry
            // 
            this.lblCountry.AutoSize = true;
            this.lblCountry.Location = new System.Drawing.Point(12, 92);
            this.lblCountry.Name = "lblCountry";
            this.lblCountry.Size = new System.Drawing.Size(0, 13);
            this.lblCountry.TabIndex = 6;
            // 
            // lblEmail
            // 
            this.lblEmail.AutoSize = true;
            this.lblEmail.Location = new System.Drawing.Point(12, 131);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(0, 13);
            this.lblEmail.TabIndex = 8;
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(12, 147);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(289, 20);
            this.txtEmail.TabIndex = 9;
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(146, 200);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 11;
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // cmbCountries
            // 
            this.cmbCountries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCountries.FormattingEnabled = true;
            this.cmbCountries.Location = new System.Drawing.Point(12, 108);
            this.cmbCountries.Name = "cmbCountries";
            this.cmbCountries.Size = new System.Drawing.Size(289, 21);
            this.cmbCountries.TabIndex = 8;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(29, 173);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(257, 17);
            this.checkBox1.TabIndex = 13;
            this.checkBox1.Text = "I would like to receive news and offers from Coral";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // FormGetUserInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 238);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.cmbCountries);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.lblCountry);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.lblUserInfo);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGetUserInfo";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.FormGetUserInfo_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion InitializeComponent


        static string appPath = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
        /// <summary>
        /// Computed once, when the type is first used, from the roaming application data folder, a
        /// fixed subfolder and Constants.USERINFOFILE. getRegistrationFileContents builds the same
        /// path separately, so the two must stay in step.
        /// </summary>
        static string userInfoPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + Constants.USERINFOFILE;
        /// <summary>
        /// Static, so every instance of the form shares it. The constructor resets it to false, and
        /// Next and Back set it to true just before they close the dialog.
        /// </summary>
        static bool nextClicked;
        public FormGetUserInfo()
        {
            // Order matters here. InitializeComponent must create cmbCountries before
            // initializeCountries fills it, and the list must be filled before the saved country
            // is matched against it further down.
            InitializeComponent();
            initializeCountries();
            nextClicked = false;

            //Load the form language using the Loader Class
            this.Text = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "titleMain");
            // Every caption is looked up by section and key; the three navigation buttons use the
            // general section and the rest use the registration section.
            btnCancel.Text = Globals.LANGUAGELOADER.GetLabelValue("general", "Cancel");
            btnBack.Text = Globals.LANGUAGELOADER.GetLabelValue("general", "Previous");
            btnNext.Text = Globals.LANGUAGELOADER.GetLabelValue("general", "Next");
            lblUserInfo.Text = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "lblUserInfo");
            lblUser.Text = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "lblName");
            lblCountry.Text = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "lblCountry");
            lblEmail.Text = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "lblEmail");

            // Empty defaults leave the fields blank on a first run, when no file exists yet.
            string name_text = "";
            string country_text = "";
            string email_text = "";
            // try to open the user info file in the application data directory
            // read the lines back in to the form
            if (!Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\"))
                Directory.CreateDirectory(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\");

            // The folder was created just above if it was missing, so the later write on Next has
            // a place to put the file.
            if (File.Exists(userInfoPath))
            {
                Console.WriteLine("User info file found. Loading values.");
                using (StreamReader outputFile = new StreamReader(userInfoPath))
                {
                    // Lines are read in the order btnNext_Click writes them: name, country,
                    // e-mail. The fourth line, the timestamp, is never read back. A file with
                    // fewer lines leaves the missing values null.
                    name_text = outputFile.ReadLine();
                    country_text = outputFile.ReadLine();
                    email_text = outputFile.ReadLine();
                }
            }
            txtUser.Text = name_text;
            // The saved country is looked up by its whole text among the list items. When it
            // matches, for example a saved line "Chad", that item is selected. When it does not,
            // the selection stays at index 0 as set by initializeCountries, so the first entry in
            // the list shows.
            int countryIndex = cmbCountries.FindStringExact(country_text);
            if (countryIndex >= 0)
                cmbCountries.SelectedIndex = countryIndex;
            txtEmail.Text = email_text;
        }

        /// <summary>
        /// Gathers a message for every rule that fails, one per line, shows them together in a
        /// single error box and returns true only when nothing failed. With both fields blank the
        /// box holds the name-required message, then the e-mail-required one, and no
        /// invalid-address message, because that check runs only on non-blank input. The country
        /// needs no check because initializeCountries always leaves an item selected in the
        /// drop-down-only list.
        /// </summary>
        private bool validateFields()
        {
            string strErrMsg = String.Empty;

            // Trim makes input made only of spaces count as empty.
            if (txtUser.Text.Trim() == String.Empty)
            {
                // A newline goes in only between two messages, never before the first.
                if (strErrMsg != String.Empty)
                    strErrMsg += "\n";
                strErrMsg += Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "msgNameRequired");
            }
            if (txtEmail.Text.Trim() == String.Empty)
            {
                if (strErrMsg != String.Empty)
                    strErrMsg += "\n";
                strErrMsg += Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "msgEmailRequired");
            }
            System.Text.RegularExpressions.Regex rxEmail = new System.Text.RegularExpressions.Regex(@"^[\w-]+(?:\.[\w-]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7}$");
            if (txtEmail.Text.Trim() != String.Empty && !rxEmail.IsMatch(txtEmail.Text))
            {
                if (strErrMsg != String.Empty)
                    strErrMsg += "\n";
                strErrMsg += Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "msgEmailInvalid");
            }

            // The box appears only when at least one rule failed, so valid input passes silently.
            if (strErrMsg != String.Empty)
                MessageBox.Show(strErrMsg, Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "titleError"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            return strErrMsg == String.Empty;
        }

        /// <summary>
        /// Closes the dialog without setting DialogResult or nextClicked itself.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// A successful DNS lookup of a fixed public host name counts as being online. Any
        /// exception, such as having no network or no resolver, returns false. Only name resolution
        /// is tried, and no connection is opened.
        /// </summary>
        private bool internetConnected()
        {
            try
            {
                System.Net.Dns.GetHostByName("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {    
            // When validation fails the error box has already been shown, and the dialog stays
            // open for corrections.
            if (validateFields())
            {
                bool connect = internetConnected();

                // Offline path: the result is Retry, nothing is written to disk and nothing is
                // sent, and nextClicked marks the close as a deliberate one.
                if (!connect)
                {
                    this.DialogResult = DialogResult.Retry;
                    MessageBox.Show("Coral was not activated successfully.  Please check your internet connection.", "Coral Activation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    nextClicked = true;
                    Close();
                    return;
                }
                // The file is written inside its own using block, so it is flushed and closed
                // before getRegistrationFileContents reopens it to build the request body.
                try
                {
                    // try to write the contents of the form to the user info file
                    using (StreamWriter outputFile = new StreamWriter(userInfoPath))
                    {
                        outputFile.WriteLine(txtUser.Text);
                        outputFile.WriteLine(cmbCountries.Text);
                        outputFile.WriteLine(txtEmail.Text);
                        // The fourth line is the local time of this attempt, formatted by the
                        // current culture.
                        outputFile.WriteLine(DateTime.Now);
                    }

                    // try to register the trial at the license server
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Constants.LICENSE_URL);

                    // read in the lines to send
                    string strProductCode = getRegistrationFileContents();
                    string XMLMsg = "trial\n" + strProductCode;

                    // encode the message
                    System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                    byte[] postBytes = encoding.GetBytes(XMLMsg);

                    // set the parameters of the web request
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // ContentLength must be the byte count, not the character count. A name such
                    // as "Zoë" is 3 characters but 4 UTF-8 bytes, so measuring the string would
                    // cut the body short.
                    request.ContentLength = postBytes.Length;
                    // 60000 milliseconds is 60 seconds. It bounds both getting the request stream
                    // and waiting for the response.
                    request.Timeout = 60000;

                    // write the request and get the response
                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(postBytes, 0, postBytes.Length);

                    // GetResponse sends the request and waits for the reply. An HTTP error status
                    // raises a WebException, which goes to the catch below, so the deletion step
                    // is skipped and the saved file stays.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    StreamReader rStreamReader = new StreamReader(response.GetResponseStream());
                    string retVal = rStreamReader.ReadToEnd();

                    // The whole reply body must equal exactly "5". Any other text, including "5"
                    // with surrounding whitespace, deletes the saved file, so the next run opens
                    // with blank fields.
                    if (retVal != "5")
                    {
                        if (File.Exists(userInfoPath))
                            File.Delete(userInfoPath);
                    }

                    rStreamReader.Close();
                    response.Close();
                }
                catch (Exception)
                {

                }
                // Reached whether or not a step in the try block threw, so the result is OK even
                // when the file write or the post did not complete.
                this.DialogResult = DialogResult.OK;
                nextClicked = true;
                Close();
            }
        }

        /// <summary>
        /// Returns the full text of the user-info file, built from the same folder and file name as
        /// userInfoPath. Opening the StreamReader throws if the file is missing. btnNext_Click
        /// calls this method only right after it has written the file.
        /// </summary>
        public string getRegistrationFileContents()
        {
            string xmlInstallPath = BelmevelUtils.GetRegistryValue(Constants.REG_KEY_PATH);
            string xmlFilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Coral\\" + Constants.USERINFOFILE;
            StreamReader reader = new StreamReader(xmlFilePath);
            string s = reader.ReadToEnd();
            reader.Dispose();
            reader.Close();

            return s;
        }

        private void FormGetUserInfo_Closing(object sender, CancelEventArgs e)
        {
            if (!nextClicked)
            {
                string msg = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "lblExit");
                string title = Globals.LANGUAGELOADER.GetLabelValue("registerbelmevel", "titleExit");
                this.DialogResult = MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (this.DialogResult != DialogResult.Yes)
                {
                    e.Cancel = true;
                }
                this.DialogResult = DialogResult.Abort;
            }
        }

        /// <summary>
        /// Runs when the form first appears. With focus on Next, Enter or Space accepts the
        /// prefilled values at once.
        /// </summary>
        private void FormGetUserInfo_Shown(object sender, EventArgs e)
        {
            btnNext.Focus();
        }

        #region Fill the Country Dropdown

        /// <summary>
        /// Gives the result Cancel and sets nextClicked, which tells this close apart from Next
        /// (OK) and from the offline case (Retry).
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            nextClicked = true;
            Close();
        }

        /// <summary>
        /// Adds the entries in the order shown and then selects the first, so an item is always
        /// selected before the constructor tries to restore the saved one. Saved files are matched
        /// by exact item text, so renaming an entry stops older files from restoring that country.
        /// </summary>
        private void initializeCountries()
        {
            cmbCountries.Items.Add("Afghanistan");
            cmbCountries.Items.Add("Albania");
            cmbCountries.Items.Add("Algeria");
            cmbCountries.Items.Add("American Samoa");
            cmbCountries.Items.Add("Andorra");
            cmbCountries.Items.Add("Angola");
            cmbCountries.Items.Add("Anguilla");
            cmbCountries.Items.Add("Antarctica");
            cmbCountries.Items.Add("Antigua And Barbuda");
            cmbCountries.Items.Add("Argentina");
            cmbCountries.Items.Add("Armenia");
            cmbCountries.Items.Add("Aruba");
            cmbCountries.Items.Add("Austria");
            cmbCountries.Items.Add("Azerbaijan");
            cmbCountries.Items.Add("Bahamas");
            cmbCountries.Items.Add("Bahrain");
            cmbCountries.Items.Add("Bangladesh");
            cmbCountries.Items.Add("Barbados");
            cmbCountries.Items.Add("Belarus");
            cmbCountries.Items.Add("Belgium");
            cmbCountries.Items.Add("Belize");
            cmbCountries.Items.Add("Benin");
            cmbCountries.Items.Add("Bermuda");
            cmbCountries.Items.Add("Bhutan");
            cmbCountries.Items.Add("Bolivia");
            cmbCountries.Items.Add("Bosnia And Herzegowina");
            cmbCountries.Items.Add("Botswana");
            cmbCountries.Items.Add("Bouvet Island");
            cmbCountries.Items.Add("Brazil");
            cmbCountries.Items.Add("British Indian Ocean Territory");
            cmbCountries.Items.Add("Brunei Darussalam");
            cmbCountries.Items.Add("Bulgaria");
            cmbCountries.Items.Add("Burkina Faso");
            cmbCountries.Items.Add("Burundi");
            cmbCountries.Items.Add("Cambodia");
            cmbCountries.Items.Add("Cameroon");
            cmbCountries.Items.Add("Canada");
            cmbCountries.Items.Add("Cape Verde");
            cmbCountries.Items.Add("Cayman Islands");
            cmbCountries.Items.Add("Central African Republic");
            cmbCountries.Items.Add("Chad");
            cmbCountries.Items.Add("Chile");
            cmbCountries.Items.Add("Bouvet Island");
            cmbCountries.Items.Add("Brazil");
            cmbCountries.Items.Add("China");
            cmbCountries.Items.Add("Christmas Island");
            cmbCountries.Items.Add("Cocos (Keeling) Islands");
            cmbCountries.Items.Add("Colombia");
            cmbCountries.Items.Add("Comoros");
            cmbCountries.Items.Add("Congo");
            cmbCountries.Items.Add("Cook Islands");
            cmbCountries.Items.Add("Costa Rica");
            cmbCountries.Items.Add("Cote D'Ivoire");
            cmbCountries.Items.Add("Croatia (Local Name: Hrvatska)");
            cmbCountries.Items.Add("Cuba");
            cmbCountries.Items.Add("Cyprus");
            cmbCountries.Items.Add("Czech Republic");
            cmbCountries.Items.Add("Denmark");
            cmbCountries.Items.Add("Djibouti");
            cmbCountries.Items.Add("Dominica");
            cmbCountries.Items.Add("Dominican Republic");
            cmbCountries.Items.Add("East Timor");
            cmbCountries.Items.Add("Ecuador");
            cmbCountries.Items.Add("Egypt");
            cmbCountries.Items.Add("El Salvador");
            cmbCountries.Items.Add("Equatorial Guinea");
            cmbCountries.Items.Add("Eritrea");
            cmbCountries.Items.Add("Estonia");
            cmbCountries.Items.Add("Ethiopia");
            cmbCountries.Items.Add("Falkland Islands (Malvinas)");
            cmbCountries.Items.Add("Faroe Islands");
            cmbCountries.Items.Add("Fiji");
            cmbCountries.Items.Add("Finland");
            cmbCountries.Items.Add("France");
            cmbCountries.Items.Add("French Guiana");
            cmbCountries.Items.Add("French Polynesia");
            cmbCountries.Items.Add("French Southern Territories");
            cmbCountries.Items.Add("Gabon");
            cmbCountries.Items.Add("Gambia");
            cmbCountries.Items.Add("Georgia");
            cmbCountries.Items.Add("Germany");
            cmbCountries.Items.Add("Ghana");
            cmbCountries.Items.Add("Gibraltar");
            cmbCountries.Items.Add("Greece");
            cmbCountries.Items.Add("Greenland");
            cmbCountries.Items.Add("Grenada");
            cmbCountries.Items.Add("Guadeloupe");
            cmbCountries.Items.Add("Guam");
            cmbCountries.Items.Add("Guatemala");
            cmbCountries.Items.Add("Guinea");
            cmbCountries.Items.Add("Guinea-Bissau");
            cmbCountries.Items.Add("Guyana");
            cmbCountries.Items.Add("Haiti");
            cmbCountries.Items.Add("Heard And Mc Donald Islands");
            cmbCountries.Items.Add("Holy See (Vatican City State)");
            cmbCountries.Items.Add("Honduras");
            cmbCountries.Items.Add("Hong Kong");
            cmbCountries.Items.Add("Hungary");
            cmbCountries.Items.Add("Iceland");
            cmbCountries.Items.Add("India");
            cmbCountries.Items.Add("Indonesia");
            cmbCountries.Items.Add("Iran (Islamic Republic Of)");
            cmbCountries.Items.Add("Iraq");
            cmbCountries.Items.Add("Ireland");
            cmbCountries.Items.Add("Israel");
            cmbCountries.Items.Add("Italy");
            cmbCountries.Items.Add("Jamaica");
            cmbCountries.Items.Add("Japan");
            cmbCountries.Items.Add("Jordan");
            cmbCountries.Items.Add("Kazakhstan");
            cmbCountries.Items.Add("Kenya");
            cmbCountries.Items.Add("Kiribati");
            cmbCountries.Items.Add("Korea, Dem People'S Republic");
            cmbCountries.Items.Add("Korea, Republic Of");
            cmbCountries.Items.Add("Kuwait");
            cmbCountries.Items.Add("Kyrgyzstan");
            cmbCountries.Items.Add("Lao People'S Dem Republic");
            cmbCountries.Items.Add("Latvia");
            cmbCountries.Items.Add("Lebanon");
            cmbCountries.Items.Add("Lesotho");
            cmbCountries.Items.Add("Liberia");
            cmbCountries.Items.Add("Libyan Arab Jamahiriya");
            cmbCountries.Items.Add("Liechtenstein");
            cmbCountries.Items.Add("Lithuania");
            cmbCountries.Items.Add("Luxembourg");
            cmbCountries.Items.Add("Macau");
            cmbCountries.Items.Add("Macedonia");
            cmbCountries.Items.Add("Madagascar");
            cmbCountries.Items.Add("Malawi");
            cmbCountries.Items.Add("Malaysia");
            cmbCountries.Items.Add("Mali");
            cmbCountries.Items.Add("Malta");
            cmbCountries.Items.Add("Marshall Islands");
            cmbCountries.Items.Add("Martinique");
            cmbCountries.Items.Add("Mauritania");
            cmbCountries.Items.Add("Mauritius");
            cmbCountries.Items.Add("Mayotte");
            cmbCountries.Items.Add("Mexico");
            cmbCountries.Items.Add("Micronesia, Federated States");
            cmbCountries.Items.Add("Moldova, Republic Of");
            cmbCountries.Items.Add("Monaco");
            cmbCountries.Items.Add("Mongolia");
            cmbCountries.Items.Add("Montserrat");
            cmbCountries.Items.Add("Morocco");
            cmbCountries.Items.Add("Mozambique");
            cmbCountries.Items.Add("Myanmar");
            cmbCountries.Items.Add("Namibia");
            cmbCountries.Items.Add("Nauru");
            cmbCountries.Items.Add("Nepal");
            cmbCountries.Items.Add("Netherlands");
            cmbCountries.Items.Add("Netherlands Ant Illes");
            cmbCountries.Items.Add("New Caledonia");
            cmbCountries.Items.Add("New Zealand");
            cmbCountries.Items.Add("Nicaragua");
            cmbCountries.Items.Add("Niger");
            cmbCountries.Items.Add("Nigeria");
            cmbCountries.Items.Add("Niue");
            cmbCountries.Items.Add("Norfolk Island");
            cmbCountries.Items.Add("Northern Mariana Islands");
            cmbCountries.Items.Add("Norway");
            cmbCountries.Items.Add("Oman");
            cmbCountries.Items.Add("Pakistan");
            cmbCountries.Items.Add("Palau");
            cmbCountries.Items.Add("Panama");
            cmbCountries.Items.Add("Papua New Guinea");
            cmbCountries.Items.Add("Paraguay");
            cmbCountries.Items.Add("Peru");
            cmbCountries.Items.Add("Philippines");
            cmbCountries.Items.Add("Pitcairn");
            cmbCountries.Items.Add("Poland");
            cmbCountries.Items.Add("Portugal");
            cmbCountries.Items.Add("Puerto Rico");
            cmbCountries.Items.Add("Qatar");
            cmbCountries.Items.Add("Netherlands Ant Illes");
            cmbCountries.Items.Add("Reunion");
            cmbCountries.Items.Add("Romania");
            cmbCountries.Items.Add("Russian Federation");
            cmbCountries.Items.Add("Rwanda");
            cmbCountries.Items.Add("Saint Kitts And Nevis");
            cmbCountries.Items.Add("Saint Lucia");
            cmbCountries.Items.Add("Saint Vincent, The Grenadines");
            cmbCountries.Items.Add("Samoa");
            cmbCountries.Items.Add("San Marino");
            cmbCountries.Items.Add("Sao Tome And Principe");
            cmbCountries.Items.Add("Saudi Arabia");
            cmbCountries.Items.Add("Senegal");
            cmbCountries.Items.Add("Seychelles");
            cmbCountries.Items.Add("Sierra Leone");
            cmbCountries.Items.Add("Singapore");
            cmbCountries.Items.Add("Slovakia (Slovak Republic)");
            cmbCountries.Items.Add("Slovenia");
            cmbCountries.Items.Add("Solomon Islands");
            cmbCountries.Items.Add("Somalia");
            cmbCountries.Items.Add("South Africa");
            cmbCountries.Items.Add("South Georgia , S Sandwich Is.");
            cmbCountries.Items.Add("Spain");
            cmbCountries.Items.Add("Sri Lanka");
            cmbCountries.Items.Add("St. Helena");
            cmbCountries.Items.Add("St. Pierre And Miquelon");
            cmbCountries.Items.Add("Sudan");
            cmbCountries.Items.Add("Suriname");
            cmbCountries.Items.Add("Svalbard, Jan Mayen Islands");
            cmbCountries.Items.Add("Swaziland");
            cmbCountries.Items.Add("Sweden");
            cmbCountries.Items.Add("Switzerland");
            cmbCountries.Items.Add("Syrian Arab Republic");
            cmbCountries.Items.Add("Taiwan");
            cmbCountries.Items.Add("Tajikistan");
            cmbCountries.Items.Add("Tanzania, United Republic Of");
            cmbCountries.Items.Add("Thailand");
            cmbCountries.Items.Add("Togo");
            cmbCountries.Items.Add("Tokelau");
            cmbCountries.Items.Add("Tonga");
            cmbCountries.Items.Add("Trinidad And Tobago");
            cmbCountries.Items.Add("Tunisia");
            cmbCountries.Items.Add("Turkey");
            cmbCountries.Items.Add("Turkmenistan");
            cmbCountries.Items.Add("Turks And Caicos Islands");
            cmbCountries.Items.Add("Tuvalu");
            cmbCountries.Items.Add("Uganda");
            cmbCountries.Items.Add("Ukraine");
            cmbCountries.Items.Add("United Arab Emirates");
            cmbCountries.Items.Add("United Kingdom");
            cmbCountries.Items.Add("United States");
            cmbCountries.Items.Add("United States Minor Is.");
            cmbCountries.Items.Add("Uruguay");
            cmbCountries.Items.Add("Uzbekistan");
            cmbCountries.Items.Add("Vanuatu");
            cmbCountries.Items.Add("Venezuela");
            cmbCountries.Items.Add("Vietnam");
            cmbCountries.Items.Add("Virgin Islands (British)");
            cmbCountries.Items.Add("Virgin Islands (U.S.)");
            cmbCountries.Items.Add("Wallis And Futuna Islands");
            cmbCountries.Items.Add("Western Sahara");
            cmbCountries.Items.Add("Yemen");
            cmbCountries.Items.Add("Yugoslavia");
            cmbCountries.Items.Add("Zaire");
            cmbCountries.Items.Add("Zambia");
            cmbCountries.Items.Add("Zimbabwe");
            // Index 0 is what shows on a first run, and whenever the saved country cannot be found
            // in the list.
            cmbCountries.SelectedIndex = 0;
        }

        #endregion

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {

        }


    }
}
