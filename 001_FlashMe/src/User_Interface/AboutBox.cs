/*
 * Builds a fixed-size About dialog in code: the product name and version come from the assembly
 * that holds this class, and one OK button closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FlashMe.User_Interface
{
    /// <summary>
    /// Help > About: the product name and version of this program, and an OK button.
    /// </summary>
    public class AboutBox : Form
    {
        private Label productLabel = new Label();
        private Label versionLabel = new Label();
        private Button okButton = new Button();

        public AboutBox()
        {
            // Read from this assembly rather than Application, whose entry assembly may be another
            // program's.
            Assembly assembly = typeof(AboutBox).Assembly;
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            // With no product attribute the assembly's simple name is shown instead; the same text
            // also goes into the window title.
            string productName = product != null ? product.Product : assembly.GetName().Name;

            productLabel.AutoSize = true;
            productLabel.Font = new Font(Font.FontFamily, 12f, FontStyle.Bold);
            productLabel.Location = new Point(12, 12);
            productLabel.Text = productName;

            versionLabel.AutoSize = true;
            versionLabel.Location = new Point(12, 44);
            versionLabel.Text = "Version " + assembly.GetName().Version;

            // A button with a DialogResult closes a modal dialog with that result, so no click
            // handler is needed.
            okButton.DialogResult = DialogResult.OK;
            // 197 plus the width 75 ends at 272, leaving 12 pixels to the 284-wide client edge,
            // the same margin the labels keep on the left.
            okButton.Location = new Point(197, 80);
            okButton.Size = new Size(75, 23);
            okButton.Text = "OK";

            ClientSize = new Size(284, 115);
            Controls.Add(productLabel);
            Controls.Add(versionLabel);
            Controls.Add(okButton);
            AcceptButton = okButton;
            // Enter and Escape both press OK, so closing the dialog in either way gives
            // DialogResult.OK.
            CancelButton = okButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "About " + productName;
        }
    }
}
