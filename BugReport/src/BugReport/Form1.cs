/*
 * Shows a log file's text in a scrolling label and uploads the file as soon as the window loads.
 * The constructor stores the upload arguments, Form1_Load fills bugBox through
 * Utils.ReadTextFromFile and then calls UploadBugFile, which passes the same stored fields to
 * Utils.UploadFile. A failed upload is shown in the err label, with the full exception text in a
 * tooltip. Form_SizeChanged moves the panel and buttons so they follow the window's outer size.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace BugReport
{
    public partial class Form1 : Form
    {
        private int dataFrom = 2;
        private string logPath = "";
        private string uid = "";
        private string deviceId = "";
        private string logType = "";
        private ToolTip tip;
        /// <summary>
        /// logType arrives already mapped to a name such as "breakerror", not the raw numeric code
        /// from the command line.
        /// </summary>
        public Form1(int dataFrom, string logPath, string uid, string deviceId, string logType)
        {
            this.logPath = logPath;
            this.dataFrom = dataFrom;
            this.uid = uid;
            this.deviceId = deviceId;
            this.logType = logType;
            InitializeComponent();
        }

        #region 加载日志文件内容
        /// <summary>
        /// 加载日志文件内容
        /// </summary>
        private void LoadBugFile()
        {
            //打开文本读取文件内容
            this.bugBox.Text = Utils.ReadTextFromFile(this.logPath);

        }
        #endregion

        #region 窗口加载事件
        private void Form1_Load(object sender, EventArgs e)
        {
            //加载日志文件内容
            this.LoadBugFile();
            // The log text is loaded first, so an exception from reading the file leaves this
            // handler before the upload starts.
            this.UploadBugFile();
        }
        #endregion

        #region 关闭窗口事件
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 提交日志文件
        /// <summary>
        /// Utils.UploadFile throws on every failure (missing file, empty reply, isok false), so
        /// reaching the next line means the server accepted the log.
        /// </summary>
        private void UploadBugFile()
        {
            try
            {
                Utils.UploadFile(logPath, dataFrom, uid, deviceId, logType);
                btnSubmit.Enabled = false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                this.err.Text = ex.Message;
                // Any earlier tooltip is disposed before a new one is made, so repeated calls keep
                // at most one ToolTip alive.
                if(tip != null)
                {
                    tip.Dispose();
                    tip = null;
                }
                tip = new ToolTip();
                tip.SetToolTip(err, ex.ToString());
            }
        }
        #endregion

        #region 提交按钮事件
        private void btnSubmit_Click(object sender, EventArgs e)
        {
        }
        #endregion

        private void Form1_Load1(object sender, EventArgs e)
        {
            Form_SizeChanged(this, e);
        }

        /// <summary>
        /// Sizes use the outer Width and Height, borders included. For 498x419 the panel becomes
        /// 458x300 and its Bottom is 312. btnClose goes to (498-80-30, 327) = (388, 327), btnSubmit
        /// to (388-82-20, 327) = (286, 327), and err to (10, 317).
        /// </summary>
        private void Form_SizeChanged(object sender, EventArgs e)
        {
            panel.Width = this.Width - 40;
            panel.Height = this.Height - 119;
            this.btnClose.Location = new System.Drawing.Point((this.Width - this.btnClose.Width) - 30, this.panel.Bottom + 15);
            this.btnSubmit.Location = new System.Drawing.Point((this.btnClose.Left - this.btnSubmit.Width) - 20, this.panel.Bottom + 15);
            this.err.Location = new System.Drawing.Point(10, this.panel.Bottom + 5);
        }
    }
}
