/*
 * Builds the tray icon and its menu, the stacked Sync, Help and Settings panels with their tab
 * headers, a status strip, and an hourly timer.
 */
using System;
using System.Drawing;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;
using System.Collections.Generic;
using System.Threading;
using AppLimit.NetSparkle;
using Python.Runtime;
using Newtonsoft.Json;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : Form
    {
        /// <summary>
        /// Every container suspends layout before its properties are set and resumes only at the
        /// end, and the version link text is read from the running assembly.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BelraTecForm));
            this.notifyIconBelraTec = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStripNotifyIcon = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SyncTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.RecentlyUpdatedFilesTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenRootSyncingFolderTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.RecentlyDeletedFilesTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.viewBoxWebSiteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.OpenBelraTecWindowTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.CheckForUpdateTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.ReportABugTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.LoggingLevelComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.CollectLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewLogsToolsStripMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.forceUploadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.forceDownloadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.ExitTrayBarMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.SubmitAndLogoutButton = new System.Windows.Forms.Button();
            this.labelLoginName = new System.Windows.Forms.Label();
            this.labelLoginEmail = new System.Windows.Forms.Label();
            this.SyncTabPicture = new System.Windows.Forms.PictureBox();
            this.SettingsTabPicture = new System.Windows.Forms.PictureBox();
            this.HelpTabPicture = new System.Windows.Forms.PictureBox();
            this.BoxTabPicture = new System.Windows.Forms.PictureBox();
            this.SyncTabLabel = new System.Windows.Forms.Label();
            this.SettingsTabLabel = new System.Windows.Forms.Label();
            this.HelpTabLabel = new System.Windows.Forms.Label();
            this.SyncTabPanel = new System.Windows.Forms.Panel();
            this.HelpTabPanel = new System.Windows.Forms.Panel();
            this.SettingsTabPanel = new System.Windows.Forms.Panel();
            this.SyncPanel = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.SyncPauseResumeButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.SyncPanel_FileTransfer = new System.Windows.Forms.Label();
            this.SyncPanel_SyncAction_SyncItem = new System.Windows.Forms.Label();
            this.LastSyncedTimeLabel = new System.Windows.Forms.Label();
            this.SyncProgressBar = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.SyncProgressPercentLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.surveyLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SyncPanel_Online_Label = new System.Windows.Forms.Label();
            this.SyncPanel_Box_Online_Picture = new System.Windows.Forms.PictureBox();
            this.SyncPanel_Online_SpaceUsed = new System.Windows.Forms.Label();
            this.HelpPanel = new System.Windows.Forms.Panel();
            this.versionLabel = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.CreateBoxAccountLink = new System.Windows.Forms.LinkLabel();
            this.HowToSyncAFolderLink = new System.Windows.Forms.LinkLabel();
            this.SystemRequirementsLink = new System.Windows.Forms.LinkLabel();
            this.DirectLinkingFilesLink = new System.Windows.Forms.LinkLabel();
            this.ProblemsSyncingLink = new System.Windows.Forms.LinkLabel();
            this.SubmitATicketLink = new System.Windows.Forms.LinkLabel();
            this.BrowseHelpArticulesLink = new System.Windows.Forms.LinkLabel();
            this.SettingsPanel = new System.Windows.Forms.Panel();
            this.uploadRateDropList = new System.Windows.Forms.ComboBox();
            this.limitUploadCheckBox = new System.Windows.Forms.CheckBox();
            this.downloadRateDropList = new System.Windows.Forms.ComboBox();
            this.limitDownloadCheckBox = new System.Windows.Forms.CheckBox();
            this.UseSingleSignOnCheckBox = new System.Windows.Forms.CheckBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.AutoSyncCheckBox = new System.Windows.Forms.CheckBox();
            this.OpenRootSyncFolderLabel = new System.Windows.Forms.Label();
            this.SetRootSyncFolderLocationPicture = new System.Windows.Forms.PictureBox();
            this.OpenRootSyncFolderPicture = new System.Windows.Forms.PictureBox();
            this.SetRootSyncFolderLocationLabel = new System.Windows.Forms.Label();
            this.RegisterBoxAccountLink = new System.Windows.Forms.LinkLabel();
            this.dontHaveAccountLabel = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.loginLabel = new System.Windows.Forms.Label();
            this.loginPictureBox = new System.Windows.Forms.PictureBox();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.EmailTextBox = new System.Windows.Forms.TextBox();
            this.BoxTabLabel = new System.Windows.Forms.Label();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.currentActionToolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.transferRateStatusLbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.BoxTabPanel = new System.Windows.Forms.Panel();
            this.ExceptionReportTimer = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStripNotifyIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SyncTabPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SettingsTabPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HelpTabPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BoxTabPicture)).BeginInit();
            this.SyncTabPanel.SuspendLayout();
            this.HelpTabPanel.SuspendLayout();
            this.SettingsTabPanel.SuspendLayout();
            this.SyncPanel.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SyncPanel_Box_Online_Picture)).BeginInit();
            this.HelpPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SettingsPanel.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SetRootSyncFolderLocationPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.OpenRootSyncFolderPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loginPictureBox)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.BoxTabPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIconBelraTec
            // 
            this.notifyIconBelraTec.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIconBelraTec.ContextMenuStrip = this.contextMenuStripNotifyIcon;
            this.notifyIconBelraTec.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIconBelraTec.Icon")));
            this.notifyIconBelraTec.Text = "Zeb Sync";
            this.notifyIconBelraTec.Visible = true;
            this.notifyIconBelraTec.BalloonTipClicked += new System.EventHandler(this.notifyIconBelraTec_BalloonTipClicked);
            this.notifyIconBelraTec.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIconBelraTec_MouseDoubleClick);
            // 
            // contextMenuStripNotifyIcon
            // 
            this.contextMenuStripNotifyIcon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SyncTrayBarMenu,
            this.toolStripSeparator1,
            this.RecentlyUpdatedFilesTrayBarMenu,
            this.OpenRootSyncingFolderTrayBarMenu,
            this.RecentlyDeletedFilesTrayBarMenu,
            this.viewBoxWebSiteMenu,
            this.toolStripSeparator6,
            this.OpenBelraTecWindowTrayBarMenu,
            this.CheckForUpdateTrayBarMenu,
            this.ReportABugTrayBarMenu,
            this.toolStripSeparator2,
            this.toolStripMenuItem2,
            this.toolStripSeparator3,
            this.ExitTrayBarMenu});
            this.contextMenuStripNotifyIcon.Name = "contextMenuStripNotifyIcon";
            this.contextMenuStripNotifyIcon.Size = new System.Drawing.Size(213, 226);
            this.contextMenuStripNotifyIcon.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripNotifyIcon_Opening);
            // 
            // SyncTrayBarMenu
            // 
            this.SyncTrayBarMenu.Enabled = false;
            this.SyncTrayBarMenu.Name = "SyncTrayBarMenu";
            this.SyncTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.SyncTrayBarMenu.Text = "Start Sync";
            this.SyncTrayBarMenu.Click += new System.EventHandler(this.SyncTrayBarMenu_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(209, 6);
            // 
            // RecentlyUpdatedFilesTrayBarMenu
            // 
            this.RecentlyUpdatedFilesTrayBarMenu.Enabled = false;
            this.RecentlyUpdatedFilesTrayBarMenu.Name = "RecentlyUpdatedFilesTrayBarMenu";
            this.RecentlyUpdatedFilesTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.RecentlyUpdatedFilesTrayBarMenu.Text = "Recently updated Zeb files";
            this.RecentlyUpdatedFilesTrayBarMenu.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.RecentlyUpdatedFilesTrayBarMenu_DropDownItemClicked);
            // 
            // OpenRootSyncingFolderTrayBarMenu
            // 
            this.OpenRootSyncingFolderTrayBarMenu.Enabled = false;
            this.OpenRootSyncingFolderTrayBarMenu.Name = "OpenRootSyncingFolderTrayBarMenu";
            this.OpenRootSyncingFolderTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.OpenRootSyncingFolderTrayBarMenu.Text = "View local Zeb folder";
            this.OpenRootSyncingFolderTrayBarMenu.Click += new System.EventHandler(this.OpenRootSyncFolder_Click);
            // 
            // RecentlyDeletedFilesTrayBarMenu
            // 
            this.RecentlyDeletedFilesTrayBarMenu.Enabled = false;
            this.RecentlyDeletedFilesTrayBarMenu.Name = "RecentlyDeletedFilesTrayBarMenu";
            this.RecentlyDeletedFilesTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.RecentlyDeletedFilesTrayBarMenu.Text = "View local Zeb Trash";
            this.RecentlyDeletedFilesTrayBarMenu.Click += new System.EventHandler(this.RecentlyDeletedFilesTrayBarMenu_Click);
            // 
            // viewBoxWebSiteMenu
            // 
            this.viewBoxWebSiteMenu.Name = "viewBoxWebSiteMenu";
            this.viewBoxWebSiteMenu.Size = new System.Drawing.Size(212, 22);
            this.viewBoxWebSiteMenu.Text = "View Zeb web site";
            this.viewBoxWebSiteMenu.Click += new System.EventHandler(this.viewBoxWebSiteMenu_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(209, 6);
            // 
            // OpenBelraTecWindowTrayBarMenu
            // 
            this.OpenBelraTecWindowTrayBarMenu.Name = "OpenBelraTecWindowTrayBarMenu";
            this.OpenBelraTecWindowTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.OpenBelraTecWindowTrayBarMenu.Text = "Settings...";
            this.OpenBelraTecWindowTrayBarMenu.Click += new System.EventHandler(this.OpenBelraTecWindowTrayBarMenu_Click);
            // 
            // CheckForUpdateTrayBarMenu
            // 
            this.CheckForUpdateTrayBarMenu.Name = "CheckForUpdateTrayBarMenu";
            this.CheckForUpdateTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.CheckForUpdateTrayBarMenu.Text = "Check for update";
            this.CheckForUpdateTrayBarMenu.Click += new System.EventHandler(this.CheckForUpdateTrayBarMenu_Click);
            // 
            // ReportABugTrayBarMenu
            // 
            this.ReportABugTrayBarMenu.Name = "ReportABugTrayBarMenu";
            this.ReportABugTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.ReportABugTrayBarMenu.Text = "Report a problem...";
            this.ReportABugTrayBarMenu.Click += new System.EventHandler(this.ReportABugTrayBarMenu_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(209, 6);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.LoggingLevelComboBox,
            this.CollectLogsMenuItem,
            this.viewLogsToolsStripMenu,
            this.toolStripSeparator4,
            this.forceUploadsToolStripMenuItem,
            this.forceDownloadsToolStripMenuItem});
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(212, 22);
            this.toolStripMenuItem2.Text = "Advanced";
            // 
            // LoggingLevelComboBox
            // 
            this.LoggingLevelComboBox.Items.AddRange(new object[] {
            MessageStr.SYNC_LOGGING_VERBOSE,
            MessageStr.SYNC_LOGGING_DEBUG,
            MessageStr.SYNC_LOGGING_NORMAL,
            MessageStr.SYNC_LOGGING_MINIMAL,
            MessageStr.SYNC_LOGGING_ERROR});
            this.LoggingLevelComboBox.Name = "LoggingLevelComboBox";
            this.LoggingLevelComboBox.Size = new System.Drawing.Size(239, 23);
            this.LoggingLevelComboBox.Text = "Set logging level";
            this.LoggingLevelComboBox.SelectedIndexChanged += new System.EventHandler(this.OnLoggingLevelChanged);
            // 
            // CollectLogsMenuItem
            // 
            this.CollectLogsMenuItem.Name = "CollectLogsMenuItem";
            this.CollectLogsMenuItem.Size = new System.Drawing.Size(299, 22);
            this.CollectLogsMenuItem.Text = "Save logs";
            this.CollectLogsMenuItem.Click += new System.EventHandler(this.CollectLogsMenuItem_Click);
            // 
            // viewLogsToolsStripMenu
            // 
            this.viewLogsToolsStripMenu.Name = "viewLogsToolsStripMenu";
            this.viewLogsToolsStripMenu.Size = new System.Drawing.Size(299, 22);
            this.viewLogsToolsStripMenu.Text = "View logs";
            this.viewLogsToolsStripMenu.Click += new System.EventHandler(this.viewLogsToolsStripMenu_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(296, 6);
            // 
            // forceUploadsToolStripMenuItem
            // 
            this.forceUploadsToolStripMenuItem.Name = "forceUploadsToolStripMenuItem";
            this.forceUploadsToolStripMenuItem.Size = new System.Drawing.Size(299, 22);
            this.forceUploadsToolStripMenuItem.Text = "Force Uploads...";
            this.forceUploadsToolStripMenuItem.Click += new System.EventHandler(this.forceUploadsToolStripMenuItem_Click);
            // 
            // forceDownloadsToolStripMenuItem
            // 
            this.forceDownloadsToolStripMenuItem.Name = "forceDownloadsToolStripMenuItem";
            this.forceDownloadsToolStripMenuItem.Size = new System.Drawing.Size(299, 22);
            this.forceDownloadsToolStripMenuItem.Text = "Force Downloads...";
            this.forceDownloadsToolStripMenuItem.Click += new System.EventHandler(this.forceDownloadToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(209, 6);
            // 
            // ExitTrayBarMenu
            // 
            this.ExitTrayBarMenu.Name = "ExitTrayBarMenu";
            this.ExitTrayBarMenu.Size = new System.Drawing.Size(212, 22);
            this.ExitTrayBarMenu.Text = "Exit";
            this.ExitTrayBarMenu.Click += new System.EventHandler(this.ExitTrayBarMenu_Click);
            // 
            // SubmitAndLogoutButton
            // 
            this.SubmitAndLogoutButton.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_wholegrey;
            this.SubmitAndLogoutButton.BackgroundImageLayout = ImageLayout.Center;
            this.SubmitAndLogoutButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.SubmitAndLogoutButton.Location = new System.Drawing.Point(127, 133);
            this.SubmitAndLogoutButton.Name = "SubmitAndLogoutButton";
            this.SubmitAndLogoutButton.Size = new System.Drawing.Size(95, 26);
            this.SubmitAndLogoutButton.TabIndex = 4;
            this.SubmitAndLogoutButton.Text = "Submit";
            this.SubmitAndLogoutButton.UseVisualStyleBackColor = true;
            this.SubmitAndLogoutButton.Click += new System.EventHandler(this.SubmitAndLogoutButton_Click);
            // 
            // labelLoginName
            // 
            this.labelLoginName.AutoSize = true;
            this.labelLoginName.BackColor = System.Drawing.Color.Transparent;
            this.labelLoginName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLoginName.Location = new System.Drawing.Point(208, 20);
            this.labelLoginName.Name = "labelLoginName";
            this.labelLoginName.Size = new System.Drawing.Size(0, 16);
            this.labelLoginName.TabIndex = 28;
            // 
            // labelLoginEmail
            // 
            this.labelLoginEmail.AutoSize = true;
            this.labelLoginEmail.BackColor = System.Drawing.Color.Transparent;
            this.labelLoginEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, (System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLoginEmail.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labelLoginEmail.Location = new System.Drawing.Point(326, 20);
            this.labelLoginEmail.Name = "labelLoginEmail";
            this.labelLoginEmail.Size = new System.Drawing.Size(0, 15);
            this.labelLoginEmail.TabIndex = 29;
            // 
            // SyncTabPicture
            // 
            this.SyncTabPicture.BackColor = Color.Transparent;
            this.SyncTabPicture.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.SyncTabPicture.Image = global::BelraTec.MainUI.Properties.Resources.icon_synced;
            this.SyncTabPicture.Location = new System.Drawing.Point(18, 5);
            this.SyncTabPicture.Name = "SyncTabPicture";
            this.SyncTabPicture.Size = new System.Drawing.Size(28, 24);
            this.SyncTabPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.SyncTabPicture.TabIndex = 32;
            this.SyncTabPicture.TabStop = false;
            this.SyncTabPicture.Click += new System.EventHandler(this.SyncTabPicture_Click);
            this.SyncTabPicture.MouseEnter += new System.EventHandler(this.SyncTabPicture_MouseEnter);
            this.SyncTabPicture.MouseLeave += new System.EventHandler(this.SyncTabPicture_MouseLeave);
            // 
            // SettingsTabPicture
            // 
            this.SettingsTabPicture.BackColor = Color.Transparent;
            this.SettingsTabPicture.Image = global::BelraTec.MainUI.Properties.Resources.icon_settings;
            this.SettingsTabPicture.Location = new System.Drawing.Point(19, 5);
            this.SettingsTabPicture.Name = "SettingsTabPicture";
            this.SettingsTabPicture.Size = new System.Drawing.Size(29, 24);
            this.SettingsTabPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.SettingsTabPicture.TabIndex = 33;
            this.SettingsTabPicture.TabStop = false;
            this.SettingsTabPicture.Click += new System.EventHandler(this.SettingsTabPicture_Click);
            this.SettingsTabPicture.MouseEnter += new System.EventHandler(this.SettingsTabPicture_MouseEnter);
            this.SettingsTabPicture.MouseLeave += new System.EventHandler(this.SettingsTabPicture_MouseLeave);
            // 
            // HelpTabPicture
            // 
            this.HelpTabPicture.BackColor = Color.Transparent;
            this.HelpTabPicture.Image = global::BelraTec.MainUI.Properties.Resources.icon_help;
            this.HelpTabPicture.Location = new System.Drawing.Point(19, 5);
            this.HelpTabPicture.Name = "HelpTabPicture";
            this.HelpTabPicture.Size = new System.Drawing.Size(20, 24);
            this.HelpTabPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.HelpTabPicture.TabIndex = 34;
            this.HelpTabPicture.TabStop = false;
            this.HelpTabPicture.Click += new System.EventHandler(this.HelpTabPicture_Click);
            this.HelpTabPicture.MouseEnter += new System.EventHandler(this.HelpTabPicture_MouseEnter);
            this.HelpTabPicture.MouseLeave += new System.EventHandler(this.HelpTabPicture_MouseLeave);
            // 
            // BoxTabPicture
            // 
            this.BoxTabPicture.BackColor = Color.Transparent;
            this.BoxTabPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BoxTabPicture.Image = global::BelraTec.MainUI.Properties.Resources.icon_box;
            this.BoxTabPicture.Location = new System.Drawing.Point(11, 5);
            this.BoxTabPicture.Name = "BoxTabPicture";
            this.BoxTabPicture.Size = new System.Drawing.Size(21, 21);
            this.BoxTabPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.BoxTabPicture.TabIndex = 35;
            this.BoxTabPicture.TabStop = false;
            this.BoxTabPicture.Click += new System.EventHandler(this.BoxTabPicture_Click);
            // 
            // SyncTabLabel
            // 
            this.SyncTabLabel.AutoSize = true;
            this.SyncTabLabel.BackColor = Color.Transparent;
            this.SyncTabLabel.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SyncTabLabel.Location = new System.Drawing.Point(48, 7);
            this.SyncTabLabel.Name = "SyncTabLabel";
            this.SyncTabLabel.Size = new System.Drawing.Size(40, 20);
            this.SyncTabLabel.TabIndex = 36;
            this.SyncTabLabel.Text = "Sync";
            this.SyncTabLabel.Click += new System.EventHandler(this.SyncTabLabel_Click);
            this.SyncTabLabel.MouseEnter += new System.EventHandler(this.SyncTabLabel_MouseEnter);
            this.SyncTabLabel.MouseLeave += new System.EventHandler(this.SyncTabLabel_MouseLeave);
            // 
            // SettingsTabLabel
            // 
            this.SettingsTabLabel.AutoSize = true;
            this.SettingsTabLabel.BackColor = Color.Transparent;
            this.SettingsTabLabel.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SettingsTabLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.SettingsTabLabel.Location = new System.Drawing.Point(48, 7);
            this.SettingsTabLabel.Name = "SettingsTabLabel";
            this.SettingsTabLabel.Size = new System.Drawing.Size(60, 20);
            this.SettingsTabLabel.TabIndex = 37;
            this.SettingsTabLabel.Text = "Settings";
            this.SettingsTabLabel.Click += new System.EventHandler(this.SettingsTabLabel_Click);
            this.SettingsTabLabel.MouseEnter += new System.EventHandler(this.SettingsTabLabel_MouseEnter);
            this.SettingsTabLabel.MouseLeave += new System.EventHandler(this.SettingsTabLabel_MouseLeave);
            // 
            // HelpTabLabel
            // 
            this.HelpTabLabel.AutoSize = true;
            this.HelpTabLabel.BackColor = Color.Transparent;
            this.HelpTabLabel.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HelpTabLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.HelpTabLabel.Location = new System.Drawing.Point(39, 6);
            this.HelpTabLabel.Name = "HelpTabLabel";
            this.HelpTabLabel.Size = new System.Drawing.Size(37, 20);
            this.HelpTabLabel.TabIndex = 38;
            this.HelpTabLabel.Text = "Help";
            this.HelpTabLabel.Click += new System.EventHandler(this.HelpTabLabel_Click);
            this.HelpTabLabel.MouseEnter += new System.EventHandler(this.HelpTabLabel_MouseEnter);
            this.HelpTabLabel.MouseLeave += new System.EventHandler(this.HelpTabLabel_MouseLeave);
            // 
            // SyncTabPanel
            // 
            this.SyncTabPanel.BackColor = Color.Transparent;
            this.SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            this.SyncTabPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.SyncTabPanel.Controls.Add(this.SyncTabLabel);
            this.SyncTabPanel.Controls.Add(this.SyncTabPicture);
            this.SyncTabPanel.Location = new System.Drawing.Point(18, 4);
            this.SyncTabPanel.Name = "SyncTabPanel";
            this.SyncTabPanel.Size = new System.Drawing.Size(107, 35);
            this.SyncTabPanel.TabIndex = 42;
            this.SyncTabPanel.Click += new System.EventHandler(this.SyncTabPanel_Click);
            this.SyncTabPanel.MouseEnter += new System.EventHandler(this.SyncTabPanel_MouseEnter);
            this.SyncTabPanel.MouseLeave += new System.EventHandler(this.SyncTabPanel_MouseLeave);
            // 
            // HelpTabPanel
            // 
            this.HelpTabPanel.BackColor = Color.Transparent;
            this.HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            this.HelpTabPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.HelpTabPanel.Controls.Add(this.HelpTabPicture);
            this.HelpTabPanel.Controls.Add(this.HelpTabLabel);
            this.HelpTabPanel.Location = new System.Drawing.Point(273, 4);
            this.HelpTabPanel.Name = "HelpTabPanel";
            this.HelpTabPanel.Size = new System.Drawing.Size(95, 35);
            this.HelpTabPanel.TabIndex = 44;
            this.HelpTabPanel.Click += new System.EventHandler(this.HelpTabPanel_Click);
            this.HelpTabPanel.MouseEnter += new System.EventHandler(this.HelpTabPanel_MouseEnter);
            this.HelpTabPanel.MouseLeave += new System.EventHandler(this.HelpTabPanel_MouseLeave);
            // 
            // SettingsTabPanel
            // 
            this.SettingsTabPanel.BackColor = Color.Transparent;
            this.SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            this.SettingsTabPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.SettingsTabPanel.Controls.Add(this.SettingsTabPicture);
            this.SettingsTabPanel.Controls.Add(this.SettingsTabLabel);
            this.SettingsTabPanel.Location = new System.Drawing.Point(136, 4);
            this.SettingsTabPanel.Name = "SettingsTabPanel";
            this.SettingsTabPanel.Size = new System.Drawing.Size(127, 35);
            this.SettingsTabPanel.TabIndex = 45;
            this.SettingsTabPanel.Click += new System.EventHandler(this.SettingsTabPanel_Click);
            this.SettingsTabPanel.MouseEnter += new System.EventHandler(this.SettingsTabPanel_MouseEnter);
            this.SettingsTabPanel.MouseLeave += new System.EventHandler(this.SettingsTabPanel_MouseLeave);
            // 
            // SyncPanel
            // 
            this.SyncPanel.BackColor = Color.Transparent;
            this.SyncPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.SyncBackground;
            this.SyncPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.SyncPanel.Controls.Add(this.label3);
            this.SyncPanel.Controls.Add(this.SyncPauseResumeButton);
            this.SyncPanel.Controls.Add(this.groupBox2);
            this.SyncPanel.Controls.Add(this.groupBox1);
            this.SyncPanel.Location = new System.Drawing.Point(0, 46);
            this.SyncPanel.Name = "SyncPanel";
            this.SyncPanel.Size = new System.Drawing.Size(527, 312);
            this.SyncPanel.TabIndex = 48;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(25, 34);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 16);
            this.label3.TabIndex = 0;
            this.label3.Text = "Space On Zeb:";
            // 
            // SyncPauseResumeButton
            // 
            this.SyncPauseResumeButton.BackColor = Color.Transparent;
            this.SyncPauseResumeButton.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_wholegrey;
            this.SyncPauseResumeButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.SyncPauseResumeButton.FlatAppearance.BorderSize = 0;
            this.SyncPauseResumeButton.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SyncPauseResumeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.SyncPauseResumeButton.Location = new System.Drawing.Point(409, 159);
            this.SyncPauseResumeButton.Margin = new System.Windows.Forms.Padding(0);
            this.SyncPauseResumeButton.Name = "SyncPauseResumeButton";
            this.SyncPauseResumeButton.Size = new System.Drawing.Size(95, 26);
            this.SyncPauseResumeButton.TabIndex = 1;
            this.SyncPauseResumeButton.UseVisualStyleBackColor = false;
            this.SyncPauseResumeButton.Click += new System.EventHandler(this.SyncPauseResumeButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.SyncPanel_FileTransfer);
            this.groupBox2.Controls.Add(this.SyncPanel_SyncAction_SyncItem);
            this.groupBox2.Controls.Add(this.LastSyncedTimeLabel);
            this.groupBox2.Controls.Add(this.SyncProgressBar);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.SyncProgressPercentLabel);
            this.groupBox2.Location = new System.Drawing.Point(18, 127);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(494, 172);
            this.groupBox2.TabIndex = 35;
            this.groupBox2.TabStop = false;
            // 
            // SyncPanel_FileTransfer
            // 
            this.SyncPanel_FileTransfer.AutoSize = true;
            this.SyncPanel_FileTransfer.BackColor = System.Drawing.Color.Transparent;
            this.SyncPanel_FileTransfer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.SyncPanel_FileTransfer.ForeColor = System.Drawing.Color.DimGray;
            this.SyncPanel_FileTransfer.Location = new System.Drawing.Point(14, 127);
            this.SyncPanel_FileTransfer.MaximumSize = new System.Drawing.Size(469, 50);
            this.SyncPanel_FileTransfer.Name = "SyncPanel_FileTransfer";
            this.SyncPanel_FileTransfer.Size = new System.Drawing.Size(16, 13);
            this.SyncPanel_FileTransfer.TabIndex = 34;
            this.SyncPanel_FileTransfer.Text = "   ";
            // 
            // SyncPanel_SyncAction_SyncItem
            //
            this.SyncPanel_SyncAction_SyncItem.AutoEllipsis = true;
            this.SyncPanel_SyncAction_SyncItem.BackColor = System.Drawing.Color.Transparent;
            this.SyncPanel_SyncAction_SyncItem.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.SyncPanel_SyncAction_SyncItem.ForeColor = System.Drawing.Color.DimGray;
            this.SyncPanel_SyncAction_SyncItem.Location = new System.Drawing.Point(14, 108);
            this.SyncPanel_SyncAction_SyncItem.MaximumSize = new System.Drawing.Size(469, 50);
            this.SyncPanel_SyncAction_SyncItem.Name = "SyncPanel_SyncAction_SyncItem";
            this.SyncPanel_SyncAction_SyncItem.Size = new System.Drawing.Size(469, 13);
            this.SyncPanel_SyncAction_SyncItem.TabIndex = 33;
            this.SyncPanel_SyncAction_SyncItem.Text = "sample";
            // 
            // LastSyncedTimeLabel
            // 
            this.LastSyncedTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.LastSyncedTimeLabel.ForeColor = System.Drawing.Color.DimGray;
            this.LastSyncedTimeLabel.Location = new System.Drawing.Point(245, 13);
            this.LastSyncedTimeLabel.Name = "LastSyncedTimeLabel";
            this.LastSyncedTimeLabel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.LastSyncedTimeLabel.Size = new System.Drawing.Size(244, 16);
            this.LastSyncedTimeLabel.TabIndex = 0;
            this.LastSyncedTimeLabel.Text = "sample";
            this.LastSyncedTimeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.LastSyncedTimeLabel.Visible = false;
            // 
            // SyncProgressBar
            // 
            this.SyncProgressBar.Location = new System.Drawing.Point(15, 78);
            this.SyncProgressBar.Maximum = int.MaxValue;
            this.SyncProgressBar.Name = "SyncProgressBar";
            this.SyncProgressBar.Size = new System.Drawing.Size(469, 23);
            this.SyncProgressBar.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(7, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(102, 16);
            this.label2.TabIndex = 12;
            this.label2.Text = "Sync Progress:";
            // 
            // SyncProgressPercentLabel
            // 
            this.SyncProgressPercentLabel.AutoSize = true;
            this.SyncProgressPercentLabel.BackColor = System.Drawing.Color.Transparent;
            this.SyncProgressPercentLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SyncProgressPercentLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.SyncProgressPercentLabel.Location = new System.Drawing.Point(111, 54);
            this.SyncProgressPercentLabel.Name = "SyncProgressPercentLabel";
            this.SyncProgressPercentLabel.Size = new System.Drawing.Size(27, 16);
            this.SyncProgressPercentLabel.TabIndex = 11;
            this.SyncProgressPercentLabel.Text = "0%";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.surveyLinkLabel);
            this.groupBox1.Controls.Add(this.SyncPanel_Online_Label);
            this.groupBox1.Controls.Add(this.SyncPanel_Box_Online_Picture);
            this.groupBox1.Controls.Add(this.SyncPanel_Online_SpaceUsed);
            this.groupBox1.Location = new System.Drawing.Point(18, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(495, 97);
            this.groupBox1.TabIndex = 34;
            this.groupBox1.TabStop = false;
            // 
            // surveyLinkLabel
            // 
            this.surveyLinkLabel.AutoSize = true;
            this.surveyLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.surveyLinkLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.surveyLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(24, 45);
            this.surveyLinkLabel.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.surveyLinkLabel.Location = new System.Drawing.Point(238, 20);
            this.surveyLinkLabel.Name = "surveyLinkLabel";
            this.surveyLinkLabel.Size = new System.Drawing.Size(238, 17);
            this.surveyLinkLabel.TabIndex = 33;
            this.surveyLinkLabel.TabStop = true;
            this.surveyLinkLabel.Text = "Have feedback on Sync?  Take a short survey.";
            this.surveyLinkLabel.UseCompatibleTextRendering = true;
            this.surveyLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.surveyLinkLabel_LinkClicked);
            // 
            // SyncPanel_Online_Label
            // 
            this.SyncPanel_Online_Label.AutoSize = true;
            this.SyncPanel_Online_Label.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SyncPanel_Online_Label.Font = new System.Drawing.Font("Arial", 9F);
            this.SyncPanel_Online_Label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.SyncPanel_Online_Label.Location = new System.Drawing.Point(37, 57);
            this.SyncPanel_Online_Label.Name = "SyncPanel_Online_Label";
            this.SyncPanel_Online_Label.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.SyncPanel_Online_Label.Size = new System.Drawing.Size(46, 15);
            this.SyncPanel_Online_Label.TabIndex = 32;
            this.SyncPanel_Online_Label.Text = "Online:";
            this.SyncPanel_Online_Label.Click += new System.EventHandler(this.SyncPanel_Online_Label_Click);
            this.SyncPanel_Online_Label.MouseEnter += new System.EventHandler(this.Links_MouseEnter);
            this.SyncPanel_Online_Label.MouseLeave += new System.EventHandler(this.Links_MouseLeave);
            // 
            // SyncPanel_Box_Online_Picture
            // 
            this.SyncPanel_Box_Online_Picture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SyncPanel_Box_Online_Picture.Image = ((System.Drawing.Image)(resources.GetObject("SyncPanel_Box_Online_Picture.Image")));
            this.SyncPanel_Box_Online_Picture.Location = new System.Drawing.Point(15, 55);
            this.SyncPanel_Box_Online_Picture.Name = "SyncPanel_Box_Online_Picture";
            this.SyncPanel_Box_Online_Picture.Size = new System.Drawing.Size(16, 16);
            this.SyncPanel_Box_Online_Picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.SyncPanel_Box_Online_Picture.TabIndex = 27;
            this.SyncPanel_Box_Online_Picture.TabStop = false;
            this.SyncPanel_Box_Online_Picture.Click += new System.EventHandler(this.SyncPanel_Box_Online_Picture_Click);
            // 
            // SyncPanel_Online_SpaceUsed
            // 
            this.SyncPanel_Online_SpaceUsed.AutoEllipsis = true;
            this.SyncPanel_Online_SpaceUsed.AutoSize = true;
            this.SyncPanel_Online_SpaceUsed.Font = new System.Drawing.Font("Arial", 9F);
            this.SyncPanel_Online_SpaceUsed.Location = new System.Drawing.Point(83, 57);
            this.SyncPanel_Online_SpaceUsed.Name = "SyncPanel_Online_SpaceUsed";
            this.SyncPanel_Online_SpaceUsed.Size = new System.Drawing.Size(139, 15);
            this.SyncPanel_Online_SpaceUsed.TabIndex = 29;
            this.SyncPanel_Online_SpaceUsed.Text = "10,024 GB of 80,192 GB";
            // 
            // HelpPanel
            // 
            this.HelpPanel.BackColor = Color.Transparent;
            this.HelpPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HelpPanel.BackgroundImage")));
            this.HelpPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.HelpPanel.Controls.Add(this.versionLabel);
            this.HelpPanel.Controls.Add(this.pictureBox2);
            this.HelpPanel.Controls.Add(this.pictureBox1);
            this.HelpPanel.Controls.Add(this.richTextBox2);
            this.HelpPanel.Controls.Add(this.richTextBox1);
            this.HelpPanel.Controls.Add(this.label20);
            this.HelpPanel.Controls.Add(this.label19);
            this.HelpPanel.Controls.Add(this.CreateBoxAccountLink);
            this.HelpPanel.Controls.Add(this.HowToSyncAFolderLink);
            this.HelpPanel.Controls.Add(this.SystemRequirementsLink);
            this.HelpPanel.Controls.Add(this.DirectLinkingFilesLink);
            this.HelpPanel.Controls.Add(this.ProblemsSyncingLink);
            this.HelpPanel.Controls.Add(this.SubmitATicketLink);
            this.HelpPanel.Controls.Add(this.BrowseHelpArticulesLink);
            this.HelpPanel.Location = new System.Drawing.Point(0, 46);
            this.HelpPanel.Name = "HelpPanel";
            this.HelpPanel.Size = new System.Drawing.Size(527, 312);
            this.HelpPanel.TabIndex = 49;
            // 
            // versionLabel
            // 
            this.versionLabel.ActiveLinkColor = System.Drawing.Color.Red;
            this.versionLabel.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(133)))), ((int)(((byte)(133)))), ((int)(((byte)(133)))));
            this.versionLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.versionLabel.LinkArea = new System.Windows.Forms.LinkArea(19, 13);
            this.versionLabel.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.versionLabel.Location = new System.Drawing.Point(33, 257);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(279, 20);
            this.versionLabel.TabIndex = 13;
            this.versionLabel.TabStop = true;
            string appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.versionLabel.Text = "Zeb Sync " + appVersion + " (Release Notes)";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.versionLabel.UseCompatibleTextRendering = true;
            this.versionLabel.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.versionLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.versionLabel_LinkClicked);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::BelraTec.MainUI.Properties.Resources.icon_email;
            this.pictureBox2.Location = new System.Drawing.Point(42, 151);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(34, 22);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 12;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::BelraTec.MainUI.Properties.Resources.icon_browse;
            this.pictureBox1.Location = new System.Drawing.Point(33, 53);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(56, 50);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // richTextBox2
            // 
            this.richTextBox2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.richTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox2.Font = new System.Drawing.Font("Arial", 10F);
            this.richTextBox2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.richTextBox2.Location = new System.Drawing.Point(99, 172);
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.Size = new System.Drawing.Size(196, 72);
            this.richTextBox2.TabIndex = 10;
            this.richTextBox2.Text = "If our help articles are unable\nto resolve your inquiry, then\nplease submit a ticket.";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Font = new System.Drawing.Font("Arial", 10F);
            this.richTextBox1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(102)))));
            this.richTextBox1.Location = new System.Drawing.Point(98, 72);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(196, 72);
            this.richTextBox1.TabIndex = 9;
            this.richTextBox1.Text = "Browse our help articles by\ncategory or tab sections. You\ncan even browse our list of\nmost common questions.";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(333, 176);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(105, 16);
            this.label20.TabIndex = 8;
            this.label20.Text = "Getting started:";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(333, 49);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(135, 16);
            this.label19.TabIndex = 7;
            this.label19.Text = "Common Questions:";
            // 
            // CreateBoxAccountLink
            // 
            this.CreateBoxAccountLink.AutoSize = true;
            this.CreateBoxAccountLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CreateBoxAccountLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.CreateBoxAccountLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.CreateBoxAccountLink.Location = new System.Drawing.Point(334, 199);
            this.CreateBoxAccountLink.Name = "CreateBoxAccountLink";
            this.CreateBoxAccountLink.Size = new System.Drawing.Size(145, 16);
            this.CreateBoxAccountLink.TabIndex = 6;
            this.CreateBoxAccountLink.TabStop = true;
            this.CreateBoxAccountLink.Text = "Create a Zeb account";
            this.CreateBoxAccountLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateBoxAccountLink_LinkClicked);
            // 
            // HowToSyncAFolderLink
            // 
            this.HowToSyncAFolderLink.AutoSize = true;
            this.HowToSyncAFolderLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HowToSyncAFolderLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.HowToSyncAFolderLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.HowToSyncAFolderLink.Location = new System.Drawing.Point(334, 220);
            this.HowToSyncAFolderLink.Name = "HowToSyncAFolderLink";
            this.HowToSyncAFolderLink.Size = new System.Drawing.Size(137, 16);
            this.HowToSyncAFolderLink.TabIndex = 5;
            this.HowToSyncAFolderLink.TabStop = true;
            this.HowToSyncAFolderLink.Text = "How to sync a folder";
            this.HowToSyncAFolderLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HowToSyncAFolderLink_LinkClicked);
            // 
            // SystemRequirementsLink
            // 
            this.SystemRequirementsLink.AutoSize = true;
            this.SystemRequirementsLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SystemRequirementsLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.SystemRequirementsLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.SystemRequirementsLink.Location = new System.Drawing.Point(334, 117);
            this.SystemRequirementsLink.Name = "SystemRequirementsLink";
            this.SystemRequirementsLink.Size = new System.Drawing.Size(142, 16);
            this.SystemRequirementsLink.TabIndex = 4;
            this.SystemRequirementsLink.TabStop = true;
            this.SystemRequirementsLink.Text = "System requirements";
            this.SystemRequirementsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SystemRequirementsLink_LinkClicked);
            // 
            // DirectLinkingFilesLink
            // 
            this.DirectLinkingFilesLink.AutoSize = true;
            this.DirectLinkingFilesLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DirectLinkingFilesLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.DirectLinkingFilesLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.DirectLinkingFilesLink.Location = new System.Drawing.Point(334, 95);
            this.DirectLinkingFilesLink.Name = "DirectLinkingFilesLink";
            this.DirectLinkingFilesLink.Size = new System.Drawing.Size(122, 16);
            this.DirectLinkingFilesLink.TabIndex = 3;
            this.DirectLinkingFilesLink.TabStop = true;
            this.DirectLinkingFilesLink.Text = "Direct linking files";
            this.DirectLinkingFilesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DirectLinkingFilesLink_LinkClicked);
            // 
            // ProblemsSyncingLink
            // 
            this.ProblemsSyncingLink.AutoSize = true;
            this.ProblemsSyncingLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ProblemsSyncingLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.ProblemsSyncingLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.ProblemsSyncingLink.Location = new System.Drawing.Point(334, 73);
            this.ProblemsSyncingLink.Name = "ProblemsSyncingLink";
            this.ProblemsSyncingLink.Size = new System.Drawing.Size(120, 16);
            this.ProblemsSyncingLink.TabIndex = 2;
            this.ProblemsSyncingLink.TabStop = true;
            this.ProblemsSyncingLink.Text = "Problems syncing";
            this.ProblemsSyncingLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ProblemsSyncingLink_LinkClicked);
            // 
            // SubmitATicketLink
            // 
            this.SubmitATicketLink.AutoSize = true;
            this.SubmitATicketLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubmitATicketLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.SubmitATicketLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.SubmitATicketLink.Location = new System.Drawing.Point(96, 151);
            this.SubmitATicketLink.Name = "SubmitATicketLink";
            this.SubmitATicketLink.Size = new System.Drawing.Size(103, 16);
            this.SubmitATicketLink.TabIndex = 1;
            this.SubmitATicketLink.TabStop = true;
            this.SubmitATicketLink.Text = "Submit a ticket";
            this.SubmitATicketLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.SubmitATicketLink_LinkClicked);
            // 
            // BrowseHelpArticulesLink
            // 
            this.BrowseHelpArticulesLink.AutoSize = true;
            this.BrowseHelpArticulesLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BrowseHelpArticulesLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.BrowseHelpArticulesLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(116)))), ((int)(((byte)(176)))));
            this.BrowseHelpArticulesLink.Location = new System.Drawing.Point(96, 53);
            this.BrowseHelpArticulesLink.Name = "BrowseHelpArticulesLink";
            this.BrowseHelpArticulesLink.Size = new System.Drawing.Size(139, 16);
            this.BrowseHelpArticulesLink.TabIndex = 0;
            this.BrowseHelpArticulesLink.TabStop = true;
            this.BrowseHelpArticulesLink.Text = "Browse Help Articles";
            this.BrowseHelpArticulesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BrowseHelpArticulesLink_LinkClicked);
            // 
            // SettingsPanel
            // 
            this.SettingsPanel.BackColor = Color.Transparent;
            this.SettingsPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.SyncSettingsBackground;
            this.SettingsPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.SettingsPanel.Controls.Add(this.uploadRateDropList);
            this.SettingsPanel.Controls.Add(this.limitUploadCheckBox);
            this.SettingsPanel.Controls.Add(this.downloadRateDropList);
            this.SettingsPanel.Controls.Add(this.limitDownloadCheckBox);
            this.SettingsPanel.Controls.Add(this.UseSingleSignOnCheckBox);
            this.SettingsPanel.Controls.Add(this.panel5);
            this.SettingsPanel.Controls.Add(this.RegisterBoxAccountLink);
            this.SettingsPanel.Controls.Add(this.dontHaveAccountLabel);
            this.SettingsPanel.Controls.Add(this.label18);
            this.SettingsPanel.Controls.Add(this.label14);
            this.SettingsPanel.Controls.Add(this.label13);
            this.SettingsPanel.Controls.Add(this.label12);
            this.SettingsPanel.Controls.Add(this.loginLabel);
            this.SettingsPanel.Controls.Add(this.loginPictureBox);
            this.SettingsPanel.Controls.Add(this.SubmitAndLogoutButton);
            this.SettingsPanel.Controls.Add(this.PasswordTextBox);
            this.SettingsPanel.Controls.Add(this.EmailTextBox);
            this.SettingsPanel.Location = new System.Drawing.Point(0, 46);
            this.SettingsPanel.Name = "SettingsPanel";
            this.SettingsPanel.Size = new System.Drawing.Size(527, 312);
            this.SettingsPanel.TabIndex = 50;
            // 
            // uploadRateDropList
            // 
            this.uploadRateDropList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uploadRateDropList.Enabled = false;
            this.uploadRateDropList.FormattingEnabled = true;
            this.uploadRateDropList.Location = new System.Drawing.Point(422, 222);
            this.uploadRateDropList.Name = "uploadRateDropList";
            this.uploadRateDropList.Size = new System.Drawing.Size(75, 21);
            this.uploadRateDropList.TabIndex = 26;
            this.uploadRateDropList.SelectedIndexChanged += new System.EventHandler(this.uploadRateDropList_SelectedIndexChanged);
            // 
            // limitUploadCheckBox
            // 
            this.limitUploadCheckBox.AutoSize = true;
            this.limitUploadCheckBox.Location = new System.Drawing.Point(306, 226);
            this.limitUploadCheckBox.Name = "limitUploadCheckBox";
            this.limitUploadCheckBox.Size = new System.Drawing.Size(118, 17);
            this.limitUploadCheckBox.TabIndex = 25;
            this.limitUploadCheckBox.Text = "Limit upload rate to:";
            this.limitUploadCheckBox.UseVisualStyleBackColor = true;
            this.limitUploadCheckBox.CheckedChanged += new System.EventHandler(this.limitUploadCheckBox_CheckedChanged);
            // 
            // downloadRateDropList
            // 
            this.downloadRateDropList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.downloadRateDropList.Enabled = false;
            this.downloadRateDropList.FormattingEnabled = true;
            this.downloadRateDropList.Location = new System.Drawing.Point(179, 222);
            this.downloadRateDropList.Name = "downloadRateDropList";
            this.downloadRateDropList.Size = new System.Drawing.Size(75, 21);
            this.downloadRateDropList.TabIndex = 24;
            this.downloadRateDropList.SelectedIndexChanged += new System.EventHandler(this.downloadRateDropList_SelectedIndexChanged);
            // 
            // limitDownloadCheckBox
            // 
            this.limitDownloadCheckBox.AutoSize = true;
            this.limitDownloadCheckBox.Location = new System.Drawing.Point(49, 226);
            this.limitDownloadCheckBox.Name = "limitDownloadCheckBox";
            this.limitDownloadCheckBox.Size = new System.Drawing.Size(132, 17);
            this.limitDownloadCheckBox.TabIndex = 23;
            this.limitDownloadCheckBox.Text = "Limit download rate to:";
            this.limitDownloadCheckBox.UseVisualStyleBackColor = true;
            this.limitDownloadCheckBox.CheckedChanged += new System.EventHandler(this.limitDownloadCheckBox_CheckedChanged);
            // 
            // UseSingleSignOnCheckBox
            // 
            this.UseSingleSignOnCheckBox.AutoSize = true;
            this.UseSingleSignOnCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.UseSingleSignOnCheckBox.Location = new System.Drawing.Point(49, 112);
            this.UseSingleSignOnCheckBox.Name = "UseSingleSignOnCheckBox";
            this.UseSingleSignOnCheckBox.Size = new System.Drawing.Size(236, 17);
            this.UseSingleSignOnCheckBox.TabIndex = 3;
            this.UseSingleSignOnCheckBox.Text = "Use my company’s single sign-on credentials";
            this.UseSingleSignOnCheckBox.UseVisualStyleBackColor = true;
            this.UseSingleSignOnCheckBox.CheckedChanged += new System.EventHandler(this.UseSingleSignOnCheckBox_CheckedChanged);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.AutoSyncCheckBox);
            this.panel5.Controls.Add(this.OpenRootSyncFolderLabel);
            this.panel5.Controls.Add(this.SetRootSyncFolderLocationPicture);
            this.panel5.Controls.Add(this.OpenRootSyncFolderPicture);
            this.panel5.Controls.Add(this.SetRootSyncFolderLocationLabel);
            this.panel5.Location = new System.Drawing.Point(296, 27);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(208, 128);
            this.panel5.TabIndex = 22;
            // 
            // AutoSyncCheckBox
            // 
            this.AutoSyncCheckBox.AutoSize = true;
            this.AutoSyncCheckBox.Checked = true;
            this.AutoSyncCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AutoSyncCheckBox.Location = new System.Drawing.Point(8, 31);
            this.AutoSyncCheckBox.Name = "AutoSyncCheckBox";
            this.AutoSyncCheckBox.Size = new System.Drawing.Size(114, 17);
            this.AutoSyncCheckBox.TabIndex = 25;
            this.AutoSyncCheckBox.Text = "Sync automatically";
            this.AutoSyncCheckBox.UseVisualStyleBackColor = true;
            this.AutoSyncCheckBox.CheckedChanged += new System.EventHandler(this.AutoSyncCheckBox_CheckedChanged);
            // 
            // OpenRootSyncFolderLabel
            // 
            this.OpenRootSyncFolderLabel.AutoSize = true;
            this.OpenRootSyncFolderLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.OpenRootSyncFolderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.OpenRootSyncFolderLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.OpenRootSyncFolderLabel.Location = new System.Drawing.Point(25, 86);
            this.OpenRootSyncFolderLabel.Name = "OpenRootSyncFolderLabel";
            this.OpenRootSyncFolderLabel.Size = new System.Drawing.Size(92, 13);
            this.OpenRootSyncFolderLabel.TabIndex = 24;
            this.OpenRootSyncFolderLabel.Text = "View My Zeb Files";
            this.OpenRootSyncFolderLabel.Click += new System.EventHandler(this.OpenRootSyncFolder_Click);
            this.OpenRootSyncFolderLabel.MouseEnter += new System.EventHandler(this.Links_MouseEnter);
            this.OpenRootSyncFolderLabel.MouseLeave += new System.EventHandler(this.Links_MouseLeave);
            // 
            // SetRootSyncFolderLocationPicture
            // 
            this.SetRootSyncFolderLocationPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SetRootSyncFolderLocationPicture.Image = global::BelraTec.MainUI.Properties.Resources.setlocation_icon;
            this.SetRootSyncFolderLocationPicture.Location = new System.Drawing.Point(6, 59);
            this.SetRootSyncFolderLocationPicture.Name = "SetRootSyncFolderLocationPicture";
            this.SetRootSyncFolderLocationPicture.Size = new System.Drawing.Size(19, 17);
            this.SetRootSyncFolderLocationPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.SetRootSyncFolderLocationPicture.TabIndex = 22;
            this.SetRootSyncFolderLocationPicture.TabStop = false;
            this.SetRootSyncFolderLocationPicture.Click += new System.EventHandler(this.SetRootSyncFolderLocation_Click);
            // 
            // OpenRootSyncFolderPicture
            // 
            this.OpenRootSyncFolderPicture.Cursor = System.Windows.Forms.Cursors.Hand;
            this.OpenRootSyncFolderPicture.Image = global::BelraTec.MainUI.Properties.Resources.ovnyb4xta5;
            this.OpenRootSyncFolderPicture.Location = new System.Drawing.Point(6, 84);
            this.OpenRootSyncFolderPicture.Name = "OpenRootSyncFolderPicture";
            this.OpenRootSyncFolderPicture.Size = new System.Drawing.Size(16, 16);
            this.OpenRootSyncFolderPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.OpenRootSyncFolderPicture.TabIndex = 21;
            this.OpenRootSyncFolderPicture.TabStop = false;
            this.OpenRootSyncFolderPicture.Click += new System.EventHandler(this.OpenRootSyncFolder_Click);
            // 
            // SetRootSyncFolderLocationLabel
            // 
            this.SetRootSyncFolderLocationLabel.AutoSize = true;
            this.SetRootSyncFolderLocationLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SetRootSyncFolderLocationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.SetRootSyncFolderLocationLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.SetRootSyncFolderLocationLabel.Location = new System.Drawing.Point(25, 60);
            this.SetRootSyncFolderLocationLabel.Name = "SetRootSyncFolderLocationLabel";
            this.SetRootSyncFolderLocationLabel.Size = new System.Drawing.Size(150, 13);
            this.SetRootSyncFolderLocationLabel.TabIndex = 23;
            this.SetRootSyncFolderLocationLabel.Text = "Change 'My Zeb Files' location";
            this.SetRootSyncFolderLocationLabel.Click += new System.EventHandler(this.SetRootSyncFolderLocation_Click);
            this.SetRootSyncFolderLocationLabel.MouseEnter += new System.EventHandler(this.Links_MouseEnter);
            this.SetRootSyncFolderLocationLabel.MouseLeave += new System.EventHandler(this.Links_MouseLeave);
            // 
            // RegisterBoxAccountLink
            // 
            this.RegisterBoxAccountLink.AutoSize = true;
            this.RegisterBoxAccountLink.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.RegisterBoxAccountLink.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.RegisterBoxAccountLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(127)))), ((int)(((byte)(176)))));
            this.RegisterBoxAccountLink.Location = new System.Drawing.Point(341, 95);
            this.RegisterBoxAccountLink.Name = "RegisterBoxAccountLink";
            this.RegisterBoxAccountLink.Size = new System.Drawing.Size(93, 15);
            this.RegisterBoxAccountLink.TabIndex = 19;
            this.RegisterBoxAccountLink.TabStop = true;
            this.RegisterBoxAccountLink.Text = "Sign up for Zeb";
            this.RegisterBoxAccountLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateBoxAccountLink_LinkClicked);
            // 
            // dontHaveAccountLabel
            // 
            this.dontHaveAccountLabel.AutoSize = true;
            this.dontHaveAccountLabel.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold);
            this.dontHaveAccountLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.dontHaveAccountLabel.Location = new System.Drawing.Point(320, 72);
            this.dontHaveAccountLabel.Name = "dontHaveAccountLabel";
            this.dontHaveAccountLabel.Size = new System.Drawing.Size(134, 16);
            this.dontHaveAccountLabel.TabIndex = 18;
            this.dontHaveAccountLabel.Text = "Don\'t have an account?";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.label18.Location = new System.Drawing.Point(33, 188);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(139, 16);
            this.label18.TabIndex = 17;
            this.label18.Text = "Upload/Download Speed";
            //
            // label14
            //
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label14.Location = new System.Drawing.Point(52, 86);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(69, 16);
            this.label14.TabIndex = 5;
            this.label14.Text = "Password:";
            //
            // label13
            //
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label13.Location = new System.Drawing.Point(52, 57);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(45, 16);
            this.label13.TabIndex = 4;
            this.label13.Text = "Email:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.label12.Location = new System.Drawing.Point(33, 30);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(117, 16);
            this.label12.TabIndex = 6;
            this.label12.Text = "Account Information";
            // 
            // loginLabel
            // 
            this.loginLabel.AutoSize = true;
            this.loginLabel.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loginLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.loginLabel.Location = new System.Drawing.Point(349, 104);
            this.loginLabel.Name = "loginLabel";
            this.loginLabel.Size = new System.Drawing.Size(89, 20);
            this.loginLabel.TabIndex = 7;
            this.loginLabel.Text = "Logging in...";
            this.loginLabel.Visible = false;
            // 
            // loginPictureBox
            // 
            this.loginPictureBox.Image = global::BelraTec.MainUI.Properties.Resources.Loading;
            this.loginPictureBox.Location = new System.Drawing.Point(370, 68);
            this.loginPictureBox.Name = "loginPictureBox";
            this.loginPictureBox.Size = new System.Drawing.Size(32, 32);
            this.loginPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.loginPictureBox.TabIndex = 6;
            this.loginPictureBox.TabStop = false;
            this.loginPictureBox.Visible = false;
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Location = new System.Drawing.Point(127, 85);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(152, 20);
            this.PasswordTextBox.TabIndex = 2;
            this.PasswordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordTextBox_KeyPress);
            // 
            // EmailTextBox
            // 
            this.EmailTextBox.Location = new System.Drawing.Point(127, 56);
            this.EmailTextBox.Name = "EmailTextBox";
            this.EmailTextBox.Size = new System.Drawing.Size(152, 20);
            this.EmailTextBox.TabIndex = 1;
            this.EmailTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EmailTextBox_KeyPress);
            // 
            // BoxTabLabel
            // 
            this.BoxTabLabel.AutoSize = true;
            this.BoxTabLabel.BackColor = Color.Transparent;
            this.BoxTabLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BoxTabLabel.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BoxTabLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(49)))), ((int)(((byte)(49)))), ((int)(((byte)(49)))));
            this.BoxTabLabel.Location = new System.Drawing.Point(38, 9);
            this.BoxTabLabel.Name = "BoxTabLabel";
            this.BoxTabLabel.Size = new System.Drawing.Size(61, 16);
            this.BoxTabLabel.TabIndex = 38;
            this.BoxTabLabel.Text = "Go to Zeb";
            this.BoxTabLabel.Click += new System.EventHandler(this.BoxTabLabel_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentActionToolStripStatusLabel,
            this.transferRateStatusLbl});
            this.statusStrip1.Location = new System.Drawing.Point(0, 358);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(527, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 51;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // currentActionToolStripStatusLabel
            // 
            this.currentActionToolStripStatusLabel.Margin = new System.Windows.Forms.Padding(0, 3, 2, 2);
            this.currentActionToolStripStatusLabel.Name = "currentActionToolStripStatusLabel";
            this.currentActionToolStripStatusLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.currentActionToolStripStatusLabel.Size = new System.Drawing.Size(510, 17);
            this.currentActionToolStripStatusLabel.Spring = true;
            this.currentActionToolStripStatusLabel.Text = "Ready";
            this.currentActionToolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // transferRateStatusLbl
            // 
            this.transferRateStatusLbl.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.transferRateStatusLbl.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.transferRateStatusLbl.Name = "transferRateStatusLbl";
            this.transferRateStatusLbl.Padding = new System.Windows.Forms.Padding(2, 0, 0, 0);
            this.transferRateStatusLbl.Size = new System.Drawing.Size(6, 17);
            this.transferRateStatusLbl.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            this.transferRateStatusLbl.Visible = false;
            // 
            // BoxTabPanel
            //
            this.BoxTabPanel.BackColor = Color.Transparent;
            this.BoxTabPanel.Controls.Add(this.BoxTabPicture);
            this.BoxTabPanel.Controls.Add(this.BoxTabLabel);
            this.BoxTabPanel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.BoxTabPanel.Location = new System.Drawing.Point(381, 4);
            this.BoxTabPanel.Name = "BoxTabPanel";
            this.BoxTabPanel.Size = new System.Drawing.Size(134, 35);
            this.BoxTabPanel.TabIndex = 52;
            this.BoxTabPanel.Click += new System.EventHandler(this.BoxTabPanel_Click);
            //
            // ExceptionReportTimer
            // 
            this.ExceptionReportTimer.Enabled = true;
            this.ExceptionReportTimer.Interval = 3600000;
            this.ExceptionReportTimer.Tick += new System.EventHandler(this.ExceptionReportTimer_Tick);
            // 
            // BelraTecForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(527, 380);
            this.Controls.Add(this.BoxTabPanel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.SettingsTabPanel);
            this.Controls.Add(this.HelpTabPanel);
            this.Controls.Add(this.SyncTabPanel);
            this.Controls.Add(this.labelLoginEmail);
            this.Controls.Add(this.labelLoginName);
            this.Controls.Add(this.SettingsPanel);
            this.Controls.Add(this.HelpPanel);
            this.Controls.Add(this.SyncPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BelraTecForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zeb Sync";
            this.Activated += new System.EventHandler(this.BelraTecForm_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BelraTecForm_FormClosing);
            this.Load += new System.EventHandler(this.BelraTecForm_Load);
            this.contextMenuStripNotifyIcon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SyncTabPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SettingsTabPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HelpTabPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BoxTabPicture)).EndInit();
            this.SyncTabPanel.ResumeLayout(false);
            this.SyncTabPanel.PerformLayout();
            this.HelpTabPanel.ResumeLayout(false);
            this.HelpTabPanel.PerformLayout();
            this.SettingsTabPanel.ResumeLayout(false);
            this.SettingsTabPanel.PerformLayout();
            this.SyncPanel.ResumeLayout(false);
            this.SyncPanel.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SyncPanel_Box_Online_Picture)).EndInit();
            this.HelpPanel.ResumeLayout(false);
            this.HelpPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.SettingsPanel.ResumeLayout(false);
            this.SettingsPanel.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SetRootSyncFolderLocationPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.OpenRootSyncFolderPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loginPictureBox)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.BoxTabPanel.ResumeLayout(false);
            this.BoxTabPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
