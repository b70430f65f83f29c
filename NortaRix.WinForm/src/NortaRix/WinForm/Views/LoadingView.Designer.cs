using System.Windows.Forms;

namespace NortaRix.WinForm.Views
{
    partial class LoadingView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbMessage = new Label();
            this.close = new UIButton();
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            // 
            // lbMessage
            // 
            this.lbMessage.BackColor = System.Drawing.Color.Black;
            this.lbMessage.BorderStyle = BorderStyle.FixedSingle;
            this.lbMessage.Dock = DockStyle.Fill;
            this.lbMessage.FlatStyle = FlatStyle.Flat;
            this.lbMessage.Font = new System.Drawing.Font("微软雅黑", 15.75F);
            this.lbMessage.ForeColor = System.Drawing.Color.White;
            this.lbMessage.Location = new System.Drawing.Point(0, 0);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(429, 61);
            this.lbMessage.TabIndex = 0;
            this.lbMessage.Text = "加载中，请稍候......";
            this.lbMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // close
            // 
            this.close.BackColor = System.Drawing.Color.Black;
            this.close.Corner = 0;
            this.close.DialogResult = DialogResult.Abort;
            this.close.FlatAppearance.BorderSize = 0;
            this.close.FlatStyle = FlatStyle.Flat;
            this.close.Font = new System.Drawing.Font("Webdings", 11.25F, System.Drawing.FontStyle.Bold);
            this.close.ForeColor = System.Drawing.Color.White;
            this.close.HoverForeColor = null;
            this.close.IsMouseHover = false;
            this.close.Location = new System.Drawing.Point(399, 3);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(25, 20);
            this.close.TabIndex = 1;
            this.close.Text = "r";
            this.close.ToolTip = null;
            this.close.UseCompatibleTextRendering = true;
            this.close.UseVisualStyleBackColor = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = DockStyle.Bottom;
            this.progressBar1.ForeColor = System.Drawing.Color.Green;
            this.progressBar1.Location = new System.Drawing.Point(0, 59);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(429, 2);
            this.progressBar1.TabIndex = 2;
            // 
            // LoadingView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(429, 61);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.close);
            this.Controls.Add(this.lbMessage);
            this.Font = new System.Drawing.Font("微软雅黑", 12F);
            this.Location = new System.Drawing.Point(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadingView";
            this.Padding = new Padding(0);
            this.ShowInTaskbar = false;
            this.Text = "Nortarix Loading...";
            this.ResumeLayout(false);
        }

        internal Label lbMessage;
        private ProgressBar progressBar1;
        private UIButton close;
    }
}
