/*
 * Shows a modal window asking the user to choose between an e-commerce and a professional edition,
 * unless a stored choice can be loaded first. The static ShowDialog tries
 * VersionSelection.LoadVersionSelection and returns OK with that object when it succeeds.
 * Otherwise it shows the form, whose constructor creates an empty selection. Clicking either card
 * sets the selection type and the form's DialogResult, and the same object is handed back through
 * the out parameter. WndProc and OnFormClosing block the usual close paths while no choice has
 * been made.
 */
using NortaRix;
using NortaRix.Local;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using VZUtils;
using VZUtils.Comparer;

namespace Startup;

/// <summary>
/// 选择芯象版本的页面
/// </summary>
public class FrmSelectVersion : CustomCaptionForm
{
    /// <summary>
    /// Windows message carrying system-menu and title-bar commands; WndProc inspects its WParam.
    /// </summary>
    private const int WM_SYSCOMMAND = 0x0112;
    public const int SC_MINIMIZE = 0xF020;
    public const int SC_MAXIMIZE = 0xF030;

    private IContainer components;
    private Label label1;
    private UISeparator uiSeparator1;
    private Panel pEcommerce;
    private Label label3;
    private Label label2;
    private PictureBox pictureBox1;
    private Panel pNormal;
    private Label label4;
    private Label label5;
    private PictureBox pictureBox2;

    /// <summary>
    /// 显示选择芯象版本的页面
    /// </summary>
    /// <param name="vs"></param>
    /// <returns></returns>
    public static DialogResult ShowDialog(out VersionSelection vs)
    {
        // The out value stays null if loading throws and the dialog is not shown, so callers must
        // check the result before using it.
        vs = null;
        VersionSelection vs1 = null;
        try
        {
            // A load failure is treated like having no stored choice, so the user is asked
            // instead.
            vs1 = VersionSelection.LoadVersionSelection();
        }
        catch (Exception e)
        {
            Trace.WriteLine(e.Message);
        }

        // A stored selection skips the dialog entirely and reports OK, so the choice is asked for
        // only when none could be loaded.
        if (vs1 != null)
        {
            vs = vs1;
            return DialogResult.OK;
        }

        using (var frm = new FrmSelectVersion())
        {
            var res = frm.ShowDialog();
            // The selection object is created in the constructor, so it is never null here, but
            // its type is set only when a panel, label or picture was clicked.
            vs = frm.VersionSelection;
            return res;
        }
    }

    /// <summary>
    /// 选择信息
    /// </summary>
    public VersionSelection VersionSelection { get; private set; }

    /// <summary>
    /// 构造FrmSelectVersion
    /// </summary>
    public FrmSelectVersion()
    {
        InitializeComponent();
        // Created after the controls exist, so the click handlers always have an object to write
        // into.
        VersionSelection = new VersionSelection();
    }

    /// <summary>
    /// 选择芯象专业版
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void normal_Click(object sender, EventArgs e)
    {
        // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
        VersionSelection.VersionSelectType = VersionSelectType.Normal;
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// 选择芯象电商版
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ecommerce_Click(object sender, EventArgs e)
    {
        // Same pattern as normal_Click: record the type first, then end the dialog with OK.
        VersionSelection.VersionSelectType = VersionSelectType.ECommerce;
        DialogResult = DialogResult.OK;
    }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == WM_SYSCOMMAND)
        {
            // 0xF060 is the Windows close system command. The form is hidden instead of closed, so
            // the title bar or Alt+F4 cannot dismiss it.
            if (m.WParam.ToInt32() == 0xF060)
            {
                Hide();
                return;
            }
        }

        base.WndProc(ref m);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        base.OnFormClosing(e);
        // User and Task Manager closes are cancelled, so a close is only let through for other
        // reasons, such as the DialogResult set by a click (which Mono reports as UserClosing).
        if ((e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.TaskManagerClosing) && DialogResult == DialogResult.None)
        {
            // A set DialogResult means a card was clicked, so that close goes through.
            e.Cancel = true;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // components is not assigned in InitializeComponent, so this null check is what keeps
        // Dispose from failing.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Each card's panel, label and picture get the same handler, because a click on a child
    /// control does not raise the panel's Click.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(FrmSelectVersion));
        label1 = new Label();
        uiSeparator1 = new UISeparator();
        pEcommerce = new Panel();
        label3 = new Label();
        label2 = new Label();
        pictureBox1 = new PictureBox();
        pNormal = new Panel();
        label4 = new Label();
        label5 = new Label();
        pictureBox2 = new PictureBox();
        pEcommerce.SuspendLayout();
        ((ISupportInitialize)pictureBox1).BeginInit();
        pNormal.SuspendLayout();
        ((ISupportInitialize)pictureBox2).BeginInit();
        SuspendLayout();
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Font = new Font("微软雅黑", 14F, FontStyle.Bold);
        label1.ForeColor = Color.White;
        label1.Location = new Point(264, 46);
        label1.Name = "label1";
        label1.Size = new Size(202, 26);
        label1.TabIndex = 5;
        label1.Text = "请选择合适的芯象版本";
        // 
        // uiSeparator1
        // 
        uiSeparator1.BackColor = Color.FromArgb(50, 50, 53);
        uiSeparator1.Location = new Point(374, 182);
        uiSeparator1.Name = "uiSeparator1";
        uiSeparator1.Size = new Size(1, 187);
        uiSeparator1.TabIndex = 6;
        // 
        // pEcommerce
        // 
        pEcommerce.BackColor = Color.FromArgb(44, 44, 46);
        pEcommerce.Controls.Add(label3);
        pEcommerce.Controls.Add(label2);
        pEcommerce.Controls.Add(pictureBox1);
        pEcommerce.Cursor = Cursors.Hand;
        pEcommerce.Location = new Point(61, 115);
        pEcommerce.Name = "pEcommerce";
        pEcommerce.Size = new Size(280, 320);
        pEcommerce.TabIndex = 8;
        pEcommerce.Click += ecommerce_Click;
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Cursor = Cursors.Hand;
        label3.ForeColor = Color.White;
        label3.Location = new Point(58, 242);
        label3.Name = "label3";
        label3.Size = new Size(164, 34);
        label3.TabIndex = 11;
        label3.Text = "芯象电商版专为电商直播设计\r\n     适合电商竖屏直播用户";
        label3.Click += ecommerce_Click;
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Cursor = Cursors.Hand;
        label2.Font = new Font("微软雅黑", 14F, FontStyle.Bold);
        label2.ForeColor = Color.White;
        label2.Location = new Point(106, 201);
        label2.Name = "label2";
        label2.Size = new Size(69, 26);
        label2.TabIndex = 10;
        label2.Text = "电商版";
        label2.Click += ecommerce_Click;
        // 
        // pictureBox1
        // 
        pictureBox1.Cursor = Cursors.Hand;
        pictureBox1.Image = Startup.Properties.Resources.ecommerce;
        pictureBox1.Location = new Point(80, 59);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new Size(120, 120);
        pictureBox1.TabIndex = 0;
        pictureBox1.TabStop = false;
        pictureBox1.Click += ecommerce_Click;
        // 
        // pNormal
        // 
        pNormal.BackColor = Color.FromArgb(44, 44, 46);
        pNormal.Controls.Add(label4);
        pNormal.Controls.Add(label5);
        pNormal.Controls.Add(pictureBox2);
        pNormal.Cursor = Cursors.Hand;
        pNormal.Location = new Point(404, 115);
        pNormal.Name = "pNormal";
        pNormal.Size = new Size(280, 320);
        pNormal.TabIndex = 12;
        pNormal.Click += normal_Click;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Cursor = Cursors.Hand;
        label4.ForeColor = Color.White;
        label4.Location = new Point(46, 242);
        label4.Name = "label4";
        label4.Size = new Size(188, 34);
        label4.TabIndex = 11;
        label4.Text = "芯象专业版拥有强大专业导播功能\r\n            适合专业导播用户";
        label4.Click += normal_Click;
        // 
        // label5
        // 
        label5.AutoSize = true;
        label5.Cursor = Cursors.Hand;
        label5.Font = new Font("微软雅黑", 14F, FontStyle.Bold);
        label5.ForeColor = Color.White;
        label5.Location = new Point(106, 201);
        label5.Name = "label5";
        label5.Size = new Size(69, 26);
        label5.TabIndex = 10;
        label5.Text = "专业版";
        label5.Click += normal_Click;
        // 
        // pictureBox2
        // 
        pictureBox2.Cursor = Cursors.Hand;
        pictureBox2.Image = Startup.Properties.Resources.professional;
        pictureBox2.Location = new Point(80, 59);
        pictureBox2.Name = "pictureBox2";
        pictureBox2.Size = new Size(120, 120);
        pictureBox2.TabIndex = 0;
        pictureBox2.TabStop = false;
        pictureBox2.Click += normal_Click;
        // 
        // FrmSelectVersion
        // 
        AutoScaleDimensions = new SizeF(7F, 17F);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = Color.FromArgb(30, 30, 31);
        BorderColor = Color.FromArgb(89, 90, 93);
        CaptionColor = Color.FromArgb(30, 30, 31);
        ClientSize = new Size(750, 500);
        Controls.Add(pNormal);
        Controls.Add(pEcommerce);
        Controls.Add(uiSeparator1);
        Controls.Add(label1);
        Font = new Font("微软雅黑", 9F);
        ForeColor = Color.FromArgb(30, 30, 31);
        Icon = (Icon)resources.GetObject("$this.Icon");
        Location = new Point(0, 0);
        Margin = new Padding(3, 4, 3, 4);
        Name = "FrmSelectVersion";
        ShowCloseButton = false;
        ShowIcon = false;
        Text = "请选择合适的芯象版本";
        pEcommerce.ResumeLayout(false);
        pEcommerce.PerformLayout();
        ((ISupportInitialize)pictureBox1).EndInit();
        pNormal.ResumeLayout(false);
        pNormal.PerformLayout();
        ((ISupportInitialize)pictureBox2).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
