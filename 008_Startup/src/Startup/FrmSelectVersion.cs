/*
 * Shows two clickable cards and records which edition the user picks. Every label, picture and
 * panel in a card is wired to the same handler. That handler stores a new VersionSelection with
 * the matching type and calls Application.Exit to end the message loop. VersionSelection stays
 * null until a choice is made. Closes by the user or the task manager are cancelled, so the form
 * ends only through a choice or the system close command.
 */
using NortaRix;
using System;
using System.Windows.Forms;
namespace Startup
{
    public partial class FrmSelectVersion : CustomCaptionForm
    {
        private const int WM_SYSCOMMAND = 0x112;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public VersionSelection VersionSelection { get; private set; }
        public FrmSelectVersion()
        {
            this.DisableShutdown = false;
            InitializeComponent();
            this.CenterToScreen();
        }

        private void normal_Click(object sender, EventArgs e)
        {
            this.VersionSelection = new VersionSelection();
            VersionSelection.VersionSelectType = VersionSelectType.Normal;
            // Exit raises FormClosing with reason ApplicationExitCall, which OnFormClosing does
            // not cancel.
            Application.Exit();
        }

        private void ecommerce_Click(object sender, EventArgs e)
        {
            this.VersionSelection = new VersionSelection();
            VersionSelection.VersionSelectType = VersionSelectType.ECommerce;
            Application.Exit();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                // 0xF060 is the system close command; it ends the selection loop without a choice,
                // leaving VersionSelection null.
                if (m.WParam.ToInt32() == 0xF060)
                {
                    Application.Exit();
                    return;
                }
            }
            base.WndProc(ref m);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.TaskManagerClosing)
            {
                e.Cancel = true;
            }
        }
    }
}
