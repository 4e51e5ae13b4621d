/*
 * Dialog that lets the user confirm locking one file, optionally blocking downloads and setting an
 * expiry from fixed buckets. A caller constructs it, calls Initialize with the lock manager, path
 * and current settings, then shows it. The expiry checkbox shows or hides the duration row and
 * resizes the dialog to match. The combo's selected index is mapped to and from the seconds held
 * in _duration. Continue closes the form and starts a BackgroundWorker that locks the file with a
 * snapshot of the choices and then refreshes Explorer for the file's folder; Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Remoting;
using BelraTec.CSharpPyUtils;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    public class LockFileForm : Form
    {

        #region Helper Data Structures

        /// <summary>
        /// Holds everything the background lock needs, built on the UI thread so the worker never
        /// reads form controls from its own thread.
        /// </summary>
        private class WorkRec
        {
            public FileLockUnlockManager FileLockManager;
            public string FilePath;
            public bool PreventDownload;
            public long Duration;

            public WorkRec(FileLockUnlockManager fileLockManager, string filePath, bool preventDownload, long duration)
            {
                this.FileLockManager = fileLockManager;
                this.FilePath = filePath;
                this.PreventDownload = preventDownload;
                this.Duration = duration;
            }
        }

        #endregion


        #region GUI Dimensions

        /// <summary>
        /// Duration units in seconds, the unit used by _duration, SetDuration and the value passed
        /// to BoxLockFile; month is counted as 30 days.
        /// </summary>
        private const long sec = 1;
        private const long min = 60 * sec;
        private const long hour = 60 * min;
        private const long day = 24 * hour;
        private const long week = 7 * day;
        private const long month = 30 * day;

        /// <summary>
        /// Designer position of the Continue button. ShowDurationControls moves the buttons back to
        /// its Y after HideDurationControls has moved them up.
        /// </summary>
        System.Drawing.Point _durationControlsRestorePt = new System.Drawing.Point(0, 0);

        #endregion
        #region Data Members

        FileLockUnlockManager _fileLockManager;
        private string _filePath = string.Empty;
        /// <summary>
        /// Expiry in seconds, where 0 means none; durationCmb_SelectedIndexChanged keeps it in step
        /// with the combo.
        /// </summary>
        long _duration;

        #endregion
        #region Designer Members

        private IContainer components;
        private Panel panel1;
        private PictureBox pictureBox1;
        private Label label1;
        private Panel panel2;
        private Button cancelBtn;
        private Button continueBtn;
        private CheckBox expirationCkb;
        private CheckBox preventDownloadCkb;
        private Label label3;
        private ComboBox durationCmb;
        private Label durationLbl;
        private Label lockPromptLbl;
        private Label fileNameLbl;

        #endregion
        #region Constructor

        public LockFileForm()
        {
            InitializeComponent();

            // Must run after InitializeComponent, so the saved point is the designer layout and is
            // taken before any hide moves the buttons.
            _durationControlsRestorePt = continueBtn.Location;
        }

        #endregion
        #region GUI Utilities

        /// <summary>
        /// Maps seconds to the smallest bucket that is at least as long. For example, 600 (10 min)
        /// falls in (300, 900] and selects index 2, "15 min". Zero, negative values and anything
        /// over 60 days leave index 0, "Unlimited". Each index change raises SelectedIndexChanged,
        /// which overwrites _duration with the bucket's value, so 600 becomes 900. The checks read
        /// the duration parameter, not the field, so the first reset to index 0, which may zero
        /// _duration, does not change the outcome.
        /// </summary>
        private void SetDuration(long duration)
        {
            durationCmb.SelectedIndex = 0;
            if (duration > 0 && duration <= 5 * min)
            {
                durationCmb.SelectedIndex = 1;
            }
            else if (duration > 5 * min && duration <= 15 * min)
            {
                durationCmb.SelectedIndex = 2;
            }
            else if (duration > 15 * min && duration <= 1 * hour)
            {
                durationCmb.SelectedIndex = 3;
            }
            else if (duration > 1 * hour && duration <= 2 * hour)
            {
                durationCmb.SelectedIndex = 4;
            }
            else if (duration > 2 * hour && duration <= 1 * day)
            {
                durationCmb.SelectedIndex = 5;
            }
            else if (duration > 1 * day && duration <= 2 * day)
            {
                durationCmb.SelectedIndex = 6;
            }
            else if (duration > 2 * day && duration <= 7 * day)
            {
                durationCmb.SelectedIndex = 7;
            }
            else if (duration > 7 * day && duration <= 14 * day)
            {
                durationCmb.SelectedIndex = 8;
            }
            else if (duration > 14 * day && duration <= 30 * day)
            {
                durationCmb.SelectedIndex = 9;
            }
            else if (duration > 30 * day && duration <= 60 * day)
            {
                durationCmb.SelectedIndex = 10;
            }
            else
            {
                // do nothing (this will keep index 0 set)
            }
        }

        /// <summary>
        /// Inverse of SetDuration, following the order of the combo items; for example, index 4
        /// gives 2 * 3600 = 7200. Returns 0 when the expiry box is unchecked, for index 0, and for
        /// no selection (-1).
        /// </summary>
        private long GetDuration()
        {
            long duration = 0;

            if (expirationCkb.Checked)
            {
                switch (durationCmb.SelectedIndex)
                {
                    case 0: duration = 0; break;
                    case 1: duration = 5 * 60; break;
                    case 2: duration = 15 * 60; break;
                    case 3: duration = 1 * 60 * 60; break;
                    case 4: duration = 2 * 60 * 60; break;
                    case 5: duration = 1 * 60 * 60 * 24; break;
                    case 6: duration = 2 * 60 * 60 * 24; break;
                    case 7: duration = 7 * 60 * 60 * 24; break;
                    case 8: duration = 14 * 60 * 60 * 24; break;
                    case 9: duration = 30 * 60 * 60 * 24; break;
                    case 10: duration = 60 * 60 * 60 * 24; break;

                    default: duration = 0; break;
                }
            }

            return duration;
        }

        /// <summary>
        /// Moves both buttons up to the combo's top and shrinks the form by the same distance; with
        /// buttons at 228 and the combo at 188, the form loses 40 pixels. A second call finds the
        /// buttons already at the combo's top and changes nothing.
        /// </summary>
        private void HideDurationControls()
        {
            // Hide duration controls
            durationLbl.Visible = false;
            durationCmb.Visible = false;

            // Move buttons in place
            int buttonTopDelta = continueBtn.Top - durationCmb.Top;
            continueBtn.Top = durationCmb.Top;
            cancelBtn.Top = durationCmb.Top;

            // Shrink dialog box
            this.Height -= buttonTopDelta;
        }

        /// <summary>
        /// While the row is hidden the delta is negative (188 - 228 = -40), so subtracting it grows
        /// the form back by 40. When the row is already shown the delta is 0, so repeated calls are
        /// harmless.
        /// </summary>
        private void ShowDurationControls()
        {
            // Show duration controls
            durationLbl.Visible = true;
            durationCmb.Visible = true;

            // Move buttons in place                        
            int buttonTopDelta = continueBtn.Top - _durationControlsRestorePt.Y;
            continueBtn.Top = _durationControlsRestorePt.Y;
            cancelBtn.Top = _durationControlsRestorePt.Y;

            // Grow dialog box
            this.Height -= buttonTopDelta;
        }

        #endregion
        #region Functional Utilities

        /// <summary>
        /// Call before showing the dialog. Setting expirationCkb.Checked to true raises
        /// expirationCkb_CheckedChanged, which already shows the row and snaps the combo to a
        /// bucket; the ShowDurationControls call that follows is then a no-op.
        /// </summary>
        public void Initialize(FileLockUnlockManager fileLockManager, string filePath, 
                               bool preventDownload, long duration)
        {
            _fileLockManager = fileLockManager;
            
            _filePath =  filePath;
            fileNameLbl.Text = Path.GetFileName(filePath);
            
            preventDownloadCkb.Checked = preventDownload;
            
            _duration = duration;
            if (duration == 0)
            {
                expirationCkb.Checked = false;
                HideDurationControls();
            }
            else
            {
                expirationCkb.Checked = true;
                ShowDurationControls();
            }
        }

        #endregion
        #region Properties

        public bool PreventDownload { get { return this.preventDownloadCkb.Checked; } }

        /// <summary>
        /// Last duration chosen in the combo, or the initial value if the combo never changed; 0
        /// when the expiration box is unchecked.
        /// </summary>
        public long Duration { get { return this.expirationCkb.Checked ? this._duration : 0; } }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Unchecking hides the row but leaves _duration as it is, so checking again restores the
        /// earlier bucket; while unchecked, Duration reports 0.
        /// </summary>
        private void expirationCkb_CheckedChanged(object sender, EventArgs e)
        {
            if (expirationCkb.Checked)
            {
                ShowDurationControls();
                SetDuration(_duration);
            }
            else
            {
                HideDurationControls();
            }
        }

        /// <summary>
        /// Also runs when SetDuration changes the index in code, not only when the user picks an
        /// item.
        /// </summary>
        private void durationCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            _duration = GetDuration();
        }

        #endregion

        /// <summary>
        /// Closes first, then starts the lock without waiting for it; when no manager was given,
        /// nothing is locked. The WorkRec takes Duration, so an unchecked expiry sends 0.
        /// </summary>
        private void continueBtn_Click(object sender, EventArgs e)
        {
            this.Close();

            if (_fileLockManager != null)
            {
                BackgroundWorker bwLockThread = new BackgroundWorker();
                bwLockThread.DoWork += new DoWorkEventHandler(worker_DoWork);
                bwLockThread.RunWorkerAsync(new WorkRec(this._fileLockManager, this._filePath, this.PreventDownload, this.Duration));
            }
        }

        /// <summary>
        /// Runs on a worker thread. Explorer is refreshed only when BoxLockFile returns without
        /// throwing. A BoxPyMethodFailedEx shows its own message. Any other failure, including the
        /// missing-WorkRec exception thrown here, shows the generic lock-failed message.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                WorkRec workRec = e.Argument as WorkRec;
                if (workRec != null)
                {
                    workRec.FileLockManager.BoxLockFile(workRec.FilePath, workRec.PreventDownload, workRec.Duration);
                    
                    // Refresh the shell and icons
                    BoxUtilObj.RefreshExplorer(Path.GetDirectoryName(workRec.FilePath));
                }
                else
                {
                    throw new Exception("LockFileForm(): work rec is empty.");
                }
            }
            catch(BoxPyMethodFailedEx bpNoLogFileEx)
            {
                MessageBox.Show(bpNoLogFileEx.Message, MessageStr.SYNC_RALLELIN_APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(MessageStr.SYNC_LOCK_FILE_FAILED, MessageStr.SYNC_RALLELIN_APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of the durationCmb items is the index mapping used by SetDuration and
        /// GetDuration, so adding or reordering items means changing both. DropDownList style
        /// allows only these entries.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LockFileForm));
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.panel2 = new Panel();
            this.fileNameLbl = new Label();
            this.lockPromptLbl = new Label();
            this.durationCmb = new ComboBox();
            this.durationLbl = new Label();
            this.cancelBtn = new Button();
            this.continueBtn = new Button();
            this.expirationCkb = new CheckBox();
            this.preventDownloadCkb = new CheckBox();
            this.label3 = new Label();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.BackColor = SystemColors.Window;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(425, 53);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.Transparent;
            this.label1.Font = new Font("Arial", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.SteelBlue;
            this.label1.Location = new Point(56, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(87, 22);
            this.label1.TabIndex = 1;
            this.label1.Text = "Lock File";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = Color.Transparent;
            this.pictureBox1.Image = global::BelraTec.MainUI.Properties.Resources.icon_lock;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new Point(15, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel2.BackColor = SystemColors.Control;
            this.panel2.BackgroundImageLayout = ImageLayout.None;
            this.panel2.Controls.Add(this.fileNameLbl);
            this.panel2.Controls.Add(this.lockPromptLbl);
            this.panel2.Controls.Add(this.durationCmb);
            this.panel2.Controls.Add(this.durationLbl);
            this.panel2.Controls.Add(this.cancelBtn);
            this.panel2.Controls.Add(this.continueBtn);
            this.panel2.Controls.Add(this.expirationCkb);
            this.panel2.Controls.Add(this.preventDownloadCkb);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Location = new Point(0, 55);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(425, 265);
            this.panel2.TabIndex = 1;
            // 
            // fileNameLbl
            // 
            this.fileNameLbl.AutoEllipsis = true;
            this.fileNameLbl.BackColor = Color.Transparent;
            this.fileNameLbl.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.fileNameLbl.Location = new Point(23, 37);
            this.fileNameLbl.Name = "fileNameLbl";
            this.fileNameLbl.Size = new Size(378, 15);
            this.fileNameLbl.TabIndex = 9;
            this.fileNameLbl.Text = "<filename>";
            // 
            // lockPromptLbl
            // 
            this.lockPromptLbl.AutoEllipsis = true;
            this.lockPromptLbl.BackColor = Color.Transparent;
            this.lockPromptLbl.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lockPromptLbl.Location = new Point(23, 16);
            this.lockPromptLbl.Name = "lockPromptLbl";
            this.lockPromptLbl.Size = new Size(378, 15);
            this.lockPromptLbl.TabIndex = 8;
            this.lockPromptLbl.Text = "You are about to lock";
            // 
            // durationCmb
            // 
            this.durationCmb.DropDownStyle = ComboBoxStyle.DropDownList;
            this.durationCmb.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.durationCmb.FormattingEnabled = true;
            this.durationCmb.Items.AddRange(new object[] {
                "Unlimited",
                "5 min",
                "15 min",
                "1 hour",
                "2 hours",
                "1 day",
                "2 days",
                "1 week",
                "2 weeks",
                "1 month",
                "2 months"});
            this.durationCmb.Location = new Point(132, 188);
            this.durationCmb.Name = "durationCmb";
            this.durationCmb.Size = new Size(160, 23);
            this.durationCmb.TabIndex = 2;
            this.durationCmb.SelectedIndexChanged += new EventHandler(this.durationCmb_SelectedIndexChanged);
            // 
            // durationLbl
            // 
            this.durationLbl.AutoSize = true;
            this.durationLbl.BackColor = Color.Transparent;
            this.durationLbl.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.durationLbl.Location = new Point(49, 191);
            this.durationLbl.Name = "durationLbl";
            this.durationLbl.Size = new Size(55, 15);
            this.durationLbl.TabIndex = 6;
            this.durationLbl.Text = "Duration";
            // 
            // cancelBtn
            // 
            this.cancelBtn.BackColor = Color.Transparent;
            this.cancelBtn.DialogResult = DialogResult.Cancel;
            this.cancelBtn.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.cancelBtn.Location = new Point(215, 228);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new Size(77, 26);
            this.cancelBtn.TabIndex = 4;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = false;
            this.cancelBtn.Click += new EventHandler(this.cancelBtn_Click);
            // 
            // continueBtn
            // 
            this.continueBtn.BackColor = Color.Transparent;
            this.continueBtn.DialogResult = DialogResult.OK;
            this.continueBtn.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.continueBtn.Location = new Point(132, 228);
            this.continueBtn.Name = "continueBtn";
            this.continueBtn.Size = new Size(77, 26);
            this.continueBtn.TabIndex = 3;
            this.continueBtn.Text = "Continue";
            this.continueBtn.UseVisualStyleBackColor = false;
            this.continueBtn.Click += new EventHandler(this.continueBtn_Click);
            // 
            // expirationCkb
            // 
            this.expirationCkb.AutoSize = true;
            this.expirationCkb.BackColor = Color.Transparent;
            this.expirationCkb.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.expirationCkb.Location = new Point(31, 151);
            this.expirationCkb.Name = "expirationCkb";
            this.expirationCkb.Size = new Size(206, 19);
            this.expirationCkb.TabIndex = 1;
            this.expirationCkb.Text = "Set an expiration time for the lock";
            this.expirationCkb.UseVisualStyleBackColor = false;
            this.expirationCkb.CheckedChanged += new EventHandler(this.expirationCkb_CheckedChanged);
            // 
            // preventDownloadCkb
            // 
            this.preventDownloadCkb.AutoSize = true;
            this.preventDownloadCkb.BackColor = Color.Transparent;
            this.preventDownloadCkb.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.preventDownloadCkb.Location = new Point(31, 125);
            this.preventDownloadCkb.Name = "preventDownloadCkb";
            this.preventDownloadCkb.Size = new Size(370, 19);
            this.preventDownloadCkb.TabIndex = 0;
            this.preventDownloadCkb.Text = "Prevent other users from downloading this file while it is locked";
            this.preventDownloadCkb.UseVisualStyleBackColor = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.Transparent;
            this.label3.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(23, 63);
            this.label3.Name = "label3";
            this.label3.Size = new Size(379, 45);
            this.label3.TabIndex = 1;
            this.label3.Text = "Locking this file lets you indicate to collaborators that you are actively\r\nediting this document and prevents other users from uploading a\r\nnew version.";
            // 
            // LockFileForm
            // 
            this.AcceptButton = this.continueBtn;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.SkyBlue;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new Size(425, 321);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LockFileForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Cloud Mirror";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
