/*
 * Each cell is given a form type through SetActionForm. A click anywhere on the cell, its labels
 * included, creates that form by reflection and shows it modally over the owning window.
 * Afterwards the cell copies the text and colour of the returned status and message labels into
 * its own. The form is disposed after the copy, so the cell keeps only the copied values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRALADEX
{
    /// <summary>
    /// One cell of the Troubleshooting Center: shows its test name and the last result; a click
    /// opens the test form as a modal dialog and copies its result labels when it closes.
    /// </summary>
    public class TroubleshootCell : UserControl
    {
        /// <summary>
        /// Must be set before the first click to a TroubleshootCellForm type with a public
        /// parameterless constructor.
        /// </summary>
        private Type actionForm;
        private Label labelName;
        private Label labelStatus;
        private Label labelMessage;

        public TroubleshootCell()
        {
            this.labelName = new Label();
            this.labelStatus = new Label();
            this.labelMessage = new Label();
            this.labelName.Dock = DockStyle.Top;
            this.labelName.Height = 20;
            this.labelName.Font = new Font(this.Font, FontStyle.Bold);
            this.labelStatus.Dock = DockStyle.Top;
            this.labelStatus.Height = 20;
            this.labelStatus.Text = "Not Tested";
            this.labelMessage.Dock = DockStyle.Fill;
            // Added in reverse of display order: docking places the last added Top label highest,
            // giving name, then status, then the message filling the rest.
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelName);
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Cursor = Cursors.Hand;
            this.Click += this.OnCellClick;
            // Child labels would otherwise take the click themselves.
            foreach (Control c in this.Controls)
            {
                c.Click += this.OnCellClick;
            }
        }

        public string BoxName
        {
            get { return this.labelName.Text; }
            set { this.labelName.Text = value; }
        }

        public void SetActionForm(Type type)
        {
            this.actionForm = type;
        }

        private void OnCellClick(object sender, EventArgs e)
        {
            using (var form = (TroubleshootCellForm)Activator.CreateInstance(this.actionForm))
            {
                form.StartPosition = FormStartPosition.CenterParent;
                form.ShowDialog(this.FindForm());
                var (status, message) = form.GetResult();
                this.labelStatus.Text = status.Text;
                this.labelStatus.ForeColor = status.ForeColor;
                this.labelMessage.Text = message.Text;
                this.labelMessage.ForeColor = message.ForeColor;
            }
        }
    }
}
