/*
 * A small topmost notice with a wait cursor and no control box, shown while a project loads. The
 * constructor that takes a parent centres it over that form's bounds; the parameterless one keeps
 * the default start position.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace FlashMe.User_Interface
{
    // A form used as progress MessageForm for possibly-long-time-consuming 
    // initializations.
    public class WaitNotificationWindow : Form
    {
        private Form parent;

        public WaitNotificationWindow()
            : base()
        {
            InitializeComponent();
        }

        public WaitNotificationWindow(Form parent)
            : base()
        {
            InitializeComponent();

            this.parent = parent;
            // Uses integer halves of both sizes. A parent at (100, 50) sized 800x600 and a window
            // sized 370x90 give (100+400-185, 50+300-45) = (315, 305).
            Point pointToBeCenter = new Point(parent.Location.X + parent.Width / 2 - (Width / 2), parent.Location.Y + parent.Height / 2 - (Height / 2));

            // Manual makes the form use Location as set instead of letting Windows place it.
            StartPosition = FormStartPosition.Manual;
            Location = pointToBeCenter;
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

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label notificationLabel;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.notificationLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // notificationLabel
            // 
            this.notificationLabel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.notificationLabel.AutoSize = true;
            this.notificationLabel.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.notificationLabel.Location = new Point(12, 9);
            this.notificationLabel.Name = "notificationLabel";
            this.notificationLabel.Size = new Size(333, 24);
            this.notificationLabel.TabIndex = 0;
            this.notificationLabel.Text = "Please wait while loading the project,...";
            this.notificationLabel.UseWaitCursor = true;
            // 
            // WaitNotificationWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(358, 48);
            this.ControlBox = false;
            this.Controls.Add(this.notificationLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WaitNotificationWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Notification";
            this.TopMost = true;
            this.UseWaitCursor = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
