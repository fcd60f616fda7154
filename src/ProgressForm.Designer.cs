namespace EIPDIOUtility
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ProgressForm
        : Form
    {
        private IContainer components;
        public ProgressBar pBar;

        public ProgressForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressForm));
            this.pBar = new ProgressBar();
            base.SuspendLayout();
            this.pBar.AccessibleRole = AccessibleRole.ProgressBar;
            this.pBar.Location = new Point(12, 3);
            this.pBar.Name = "pBar";
            this.pBar.Size = new Size(322, 23);
            this.pBar.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(346, 34);
            base.Controls.Add(this.pBar);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "ProgressForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Reboot Progess";
            base.ResumeLayout(false);
        }
    }
}
