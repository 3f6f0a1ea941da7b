/*
 * Takes the email and serial typed by the user, refuses the click when either is blank, and passes
 * both to Activate.Register, which asks the licence server and writes them under the registry key
 * only on acceptance. After acceptance the dialog has the main form switch to the full version and
 * then closes; on any refusal it stays open with the fields as typed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PhotoCollage
{
    /// <summary>
    /// The "buy full version" dialog: the email and serial go to the licence server, and only its
    /// acceptance turns the full version on.
    /// </summary>
    public class ActivateForm : Form
    {
        /// <summary>
        /// Set once by the constructor; ActivateClick calls SetFullVersionSwf on it, so it must be
        /// the form that opened the dialog.
        /// </summary>
        public MainForm mainForm;

        private TextBox emailText = new TextBox();
        private TextBox serialText = new TextBox();
        private Button activateButton = new Button();

        public ActivateForm(MainForm _mainForm)
        {
            this.mainForm = _mainForm;

            this.Text = Resources.Strings.ActivateTitle;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(380, 140);

            this.Controls.Add(new Label { Text = Resources.Strings.ActivateEmailLabel, Location = new Point(12, 18), AutoSize = true });
            emailText.SetBounds(120, 15, 245, 20);
            this.Controls.Add(emailText);

            this.Controls.Add(new Label { Text = Resources.Strings.ActivateSerialLabel, Location = new Point(12, 53), AutoSize = true });
            serialText.SetBounds(120, 50, 245, 20);
            this.Controls.Add(serialText);

            activateButton.Text = Resources.Strings.ActivateButton;
            activateButton.SetBounds(245, 95, 120, 30);
            activateButton.Click += (sender, e) => ActivateClick();
            this.Controls.Add(activateButton);
            // Pressing Enter in either text box runs ActivateClick as a button click would.
            this.AcceptButton = activateButton;
        }

        private void ActivateClick()
        {
            // Trimming makes a field of spaces count as empty, and no surrounding whitespace
            // reaches the server or the registry.
            string email = emailText.Text.Trim();
            string serial = serialText.Text.Trim();
            if (email == "" || serial == "")
            {
                MessageBox.Show(this, Resources.Strings.ActivateEmptyFieldsMessage);
                return;
            }

            // Register downloads the answer synchronously, so the dialog does not respond until
            // the server answers or the request fails.
            if (!PhotoCollage.Activate.Register(email, serial))
            {
                MessageBox.Show(this, Resources.Strings.ActivateRefusedMessage);
                return;
            }

            // Reached only after Register has saved both values, so Activate.Check now returns
            // them.
            this.mainForm.SetFullVersionSwf();
            this.Close();
        }
    }
}
