using NortaRix;
using NortaRix.SelectVersion.Properties;
using System.Windows.Forms;
namespace Startup
{
    partial class FrmSelectVersion
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSelectVersion));
            label1 = new System.Windows.Forms.Label();
            uiSeparator1 = new System.Windows.Forms.UISeparator();
            pEcommerce = new System.Windows.Forms.Panel();
            label3 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            pNormal = new System.Windows.Forms.Panel();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            pictureBox2 = new System.Windows.Forms.PictureBox();
            pEcommerce.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            pNormal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold);
            label1.ForeColor = System.Drawing.Color.White;
            label1.Location = new System.Drawing.Point(264, 46);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(202, 26);
            label1.TabIndex = 5;
            label1.Text = "请选择合适的芯象版本";
            // 
            // uiSeparator1
            // 
            uiSeparator1.BackColor = System.Drawing.Color.FromArgb(50, 50, 53);
            uiSeparator1.Location = new System.Drawing.Point(374, 182);
            uiSeparator1.Name = "uiSeparator1";
            uiSeparator1.Size = new System.Drawing.Size(1, 187);
            uiSeparator1.TabIndex = 6;
            // 
            // pEcommerce
            // 
            pEcommerce.BackColor = System.Drawing.Color.FromArgb(44, 44, 46);
            pEcommerce.Controls.Add(label3);
            pEcommerce.Controls.Add(label2);
            pEcommerce.Controls.Add(pictureBox1);
            pEcommerce.Cursor = System.Windows.Forms.Cursors.Hand;
            pEcommerce.Location = new System.Drawing.Point(61, 115);
            pEcommerce.Name = "pEcommerce";
            pEcommerce.Size = new System.Drawing.Size(280, 320);
            pEcommerce.TabIndex = 8;
            pEcommerce.Click += ecommerce_Click;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Cursor = System.Windows.Forms.Cursors.Hand;
            label3.ForeColor = System.Drawing.Color.White;
            label3.Location = new System.Drawing.Point(58, 242);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(164, 34);
            label3.TabIndex = 11;
            label3.Text = "芯象电商版专为电商直播设计\r\n     适合电商竖屏直播用户";
            label3.Click += ecommerce_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Cursor = System.Windows.Forms.Cursors.Hand;
            label2.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold);
            label2.ForeColor = System.Drawing.Color.White;
            label2.Location = new System.Drawing.Point(106, 201);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(69, 26);
            label2.TabIndex = 10;
            label2.Text = "电商版";
            label2.Click += ecommerce_Click;
            // 
            // pictureBox1
            // 
            pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            pictureBox1.Image = Resources.ecommerce;
            pictureBox1.Location = new System.Drawing.Point(80, 59);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(120, 120);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            pictureBox1.Click += ecommerce_Click;
            // 
            // pNormal
            // 
            pNormal.BackColor = System.Drawing.Color.FromArgb(44, 44, 46);
            pNormal.Controls.Add(label4);
            pNormal.Controls.Add(label5);
            pNormal.Controls.Add(pictureBox2);
            pNormal.Cursor = System.Windows.Forms.Cursors.Hand;
            pNormal.Location = new System.Drawing.Point(404, 115);
            pNormal.Name = "pNormal";
            pNormal.Size = new System.Drawing.Size(280, 320);
            pNormal.TabIndex = 12;
            pNormal.Click += normal_Click;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Cursor = System.Windows.Forms.Cursors.Hand;
            label4.ForeColor = System.Drawing.Color.White;
            label4.Location = new System.Drawing.Point(46, 242);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(188, 34);
            label4.TabIndex = 11;
            label4.Text = "芯象专业版拥有强大专业导播功能\r\n            适合专业导播用户";
            label4.Click += normal_Click;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Cursor = System.Windows.Forms.Cursors.Hand;
            label5.Font = new System.Drawing.Font("微软雅黑", 14F, System.Drawing.FontStyle.Bold);
            label5.ForeColor = System.Drawing.Color.White;
            label5.Location = new System.Drawing.Point(106, 201);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(69, 26);
            label5.TabIndex = 10;
            label5.Text = "专业版";
            label5.Click += normal_Click;
            // 
            // pictureBox2
            // 
            pictureBox2.Cursor = System.Windows.Forms.Cursors.Hand;
            pictureBox2.Image = Resources.professional;
            pictureBox2.Location = new System.Drawing.Point(80, 59);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new System.Drawing.Size(120, 120);
            pictureBox2.TabIndex = 0;
            pictureBox2.TabStop = false;
            pictureBox2.Click += normal_Click;
            // 
            // FrmSelectVersion
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(30, 30, 31);
            BorderColor = System.Drawing.Color.FromArgb(89, 90, 93);
            CaptionColor = System.Drawing.Color.FromArgb(30, 30, 31);
            ClientSize = new System.Drawing.Size(750, 500);
            Controls.Add(pNormal);
            Controls.Add(pEcommerce);
            Controls.Add(uiSeparator1);
            Controls.Add(label1);
            Font = new System.Drawing.Font("微软雅黑", 9F);
            ForeColor = System.Drawing.Color.FromArgb(30, 30, 31);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Location = new System.Drawing.Point(0, 0);
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "FrmSelectVersion";
            ShowCloseButton = false;
            ShowIcon = false;
            Text = "请选择合适的芯象版本";
            StartPosition = FormStartPosition.CenterScreen;
            pEcommerce.ResumeLayout(false);
            pEcommerce.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            pNormal.ResumeLayout(false);
            pNormal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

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
    }
}
