namespace Install
{
    partial class Install
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.installResults = new System.Windows.Forms.ListView();
            this.messageID = new System.Windows.Forms.ColumnHeader();
            this.transactionName = new System.Windows.Forms.ColumnHeader();
            this.transactionAction = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.scriptName = new System.Windows.Forms.Label();
            this.logOutput = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.logLocation = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // installResults
            // 
            this.installResults.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.installResults.Columns.Add(this.messageID);
            this.installResults.Columns.Add(this.transactionName);
            this.installResults.Columns.Add(this.transactionAction);
            this.installResults.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.installResults.Location = new System.Drawing.Point(3, 16);
            this.installResults.Name = "installResults";
            this.installResults.Size = new System.Drawing.Size(312, 96);
            this.installResults.TabIndex = 2;
            this.installResults.View = System.Windows.Forms.View.Details;
            // 
            // messageID
            // 
            this.messageID.Text = "ID";
            this.messageID.Width = 30;
            // 
            // transactionName
            // 
            this.transactionName.Text = "Transaction Name";
            this.transactionName.Width = 273;
            // 
            // transactionAction
            // 
            this.transactionAction.Text = "Action";
            this.transactionAction.Width = 166;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 13);
            this.label1.Text = "Install script:";
            // 
            // scriptName
            // 
            this.scriptName.Location = new System.Drawing.Point(83, 9);
            this.scriptName.Name = "scriptName";
            this.scriptName.Size = new System.Drawing.Size(0, 13);
            // 
            // logOutput
            // 
            this.logOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.logOutput.Location = new System.Drawing.Point(3, 131);
            this.logOutput.Multiline = true;
            this.logOutput.Name = "logOutput";
            this.logOutput.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.logOutput.Size = new System.Drawing.Size(312, 81);
            this.logOutput.TabIndex = 5;
            this.logOutput.WordWrap = false;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(3, 115);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.Text = "Log contents:";
            // 
            // logLocation
            // 
            this.logLocation.Location = new System.Drawing.Point(89, 208);
            this.logLocation.Name = "logLocation";
            this.logLocation.Size = new System.Drawing.Size(0, 13);
            // 
            // Install
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(318, 215);
            this.Controls.Add(this.logLocation);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.logOutput);
            this.Controls.Add(this.scriptName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.installResults);
            this.Name = "Install";
            this.Text = "Lorlerix Installation Control";
            this.Load += new System.EventHandler(this.Install_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView installResults;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label scriptName;
        private System.Windows.Forms.ColumnHeader transactionName;
        private System.Windows.Forms.ColumnHeader transactionAction;
        private System.Windows.Forms.TextBox logOutput;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label logLocation;
        private System.Windows.Forms.ColumnHeader messageID;
    }
}
