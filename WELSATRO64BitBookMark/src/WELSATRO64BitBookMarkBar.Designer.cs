#pragma warning disable 1591

using System;

namespace WELSATRO64BitBookMark
{
    partial class WELSATRO64BitBookMarkBar
        : ValraTo.WELSATRO64BitBandObject
    {
        private System.ComponentModel.IContainer components = null;
        private System.EventHandler mouseHoverHandler;

        public WELSATRO64BitBookMarkBar()
        {
            InitializeComponent();

            mouseHoverHandler = new EventHandler(welsatroButton_MouseHover);

            welsatroButton.MouseHover += mouseHoverHandler;

            welsatroButton.Visible = true;
        }

        private void welsatroButton_Click(object sender, EventArgs e)
        {
            try
            {
                ProcessContextMenu(null, null);
            }
            catch
            {
                //swallow.
            }
        }

        [System.Runtime.InteropServices.ComVisible(true)]        
        public void ProcessContextMenuInfo(object varUnk, object varEvent)
        {
            ProcessContextMenu(varUnk, varEvent);
        }

        /// <summary>
        /// Processes the right click.
        /// </summary>
        /// <param name="varUnk">The var unk.</param>
        [System.Runtime.InteropServices.ComVisible(true)]
        public void Process64BitContextMenuInfo(object varUnk)
        {
            Process64BitContextMenu(varUnk);
        }

        private void welsatroButton_MouseHover(object sender, EventArgs e)
        {
            //format the tool tip
            toolTip1.SetToolTip(this.welsatroButton, "Create a Post-it® Note");
        }

        private void WELSATROBookMarkBar_Load(object sender, EventArgs e)
        {
            if (this.BrowserName == "Windows Internet Explorer")
            {
                welsatroButton.Visible = true;
            }

            //fire the mouse hover event for the buttons to show the tooltip
            welsatroButton.Visible = true;
            this.toolTip1.SetToolTip(this.welsatroButton, "Create a Post-it® Note");
            welsatroButton.Invoke(this.mouseHoverHandler);

            //set this button to be the focus
            this.ActiveControl = welsatroButton;
        }

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WELSATRO64BitBookMarkBar));
            this.welsatroButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // welsatroButton
            // 
            this.welsatroButton.AutoEllipsis = true;
            this.welsatroButton.BackColor = System.Drawing.Color.Transparent;
            this.welsatroButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("welsatroButton.BackgroundImage")));
            this.welsatroButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.welsatroButton.FlatAppearance.BorderColor = System.Drawing.SystemColors.Control;
            this.welsatroButton.FlatAppearance.BorderSize = 0;
            this.welsatroButton.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.welsatroButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.welsatroButton.ForeColor = System.Drawing.Color.Transparent;
            this.welsatroButton.Location = new System.Drawing.Point(0, 0);
            this.welsatroButton.Margin = new System.Windows.Forms.Padding(0);
            this.welsatroButton.Name = "welsatroButton";
            this.welsatroButton.Size = new System.Drawing.Size(38, 21);
            this.welsatroButton.TabIndex = 0;
            this.welsatroButton.UseVisualStyleBackColor = true;
            this.welsatroButton.Click += new System.EventHandler(this.welsatroButton_Click);
            // 
            // BackColor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.welsatroButton);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MinSize = new System.Drawing.Size(38, 21);
            this.Name = "WELSATROBookMarkBar";
            this.Size = new System.Drawing.Size(38, 21);
            this.Title = "";
            this.Load += new System.EventHandler(this.WELSATROBookMarkBar_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button welsatroButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;

    }
}

#pragma warning restore 1591
