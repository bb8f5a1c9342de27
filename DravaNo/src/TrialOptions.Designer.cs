using System.Windows.Forms;

namespace DravaNo
{
    partial class TrialOptions
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTrial = new System.Windows.Forms.Label();
            this.radioWeb = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnOk = new System.Windows.Forms.Button();
            this.radioCancel = new System.Windows.Forms.RadioButton();
            this.radioReg = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTrial
            // 
            this.labelTrial.AutoSize = true;
            this.labelTrial.Location = new System.Drawing.Point(12, 9);
            this.labelTrial.Name = "labelTrial";
            this.labelTrial.Size = new System.Drawing.Size(346, 13);
            this.labelTrial.TabIndex = 1;
            this.labelTrial.Text = "You are using a trial version.  Do you want to register a full version now?";
            // 
            // radioWeb
            // 
            this.radioWeb.AutoSize = true;
            this.radioWeb.Checked = true;
            this.radioWeb.Location = new System.Drawing.Point(15, 43);
            this.radioWeb.Name = "radioWeb";
            this.radioWeb.Size = new System.Drawing.Size(249, 30);
            this.radioWeb.TabIndex = 5;
            this.radioWeb.TabStop = true;
            this.radioWeb.Text = "Yes, I would like to purchase license key now.  \r\nPlease guide me to the online " +
                "store.";
            this.radioWeb.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnOk);
            this.panel1.Controls.Add(this.radioCancel);
            this.panel1.Controls.Add(this.radioReg);
            this.panel1.Controls.Add(this.labelTrial);
            this.panel1.Controls.Add(this.radioWeb);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(392, 160);
            this.panel1.TabIndex = 3;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(305, 125);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.button1_Click);
            // 
            // radioCancel
            // 
            this.radioCancel.AutoSize = true;
            this.radioCancel.Location = new System.Drawing.Point(15, 101);
            this.radioCancel.Name = "radioCancel";
            this.radioCancel.Size = new System.Drawing.Size(74, 17);
            this.radioCancel.TabIndex = 8;
            this.radioCancel.Text = "Not now.!!";
            this.radioCancel.UseVisualStyleBackColor = true;
            // 
            // radioReg
            // 
            this.radioReg.AutoSize = true;
            this.radioReg.Location = new System.Drawing.Point(15, 73);
            this.radioReg.Name = "radioReg";
            this.radioReg.Size = new System.Drawing.Size(335, 17);
            this.radioReg.TabIndex = 6;
            this.radioReg.Text = "I have got a payment license key and would like to register it now.";
            this.radioReg.UseVisualStyleBackColor = true;
            // 
            // TrialOptions
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 160);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrialOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Register Coral";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.TrialOptions_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public Label labelTrial;
        public RadioButton radioWeb;
        private Panel panel1;
        public RadioButton radioReg;
        public Button btnOk;
        public RadioButton radioCancel;
    }
}
