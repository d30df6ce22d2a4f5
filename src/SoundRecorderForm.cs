/*
 * Dialog that records sound to a file named in its text box inside the capture directory, with one
 * button toggling a SoundRecorder on and off. With Auto Dubb checked, starting also clears the
 * project's sound name and asks the owning Form1 to play, and stopping stores the recording name
 * back in the project settings. Level samples reach the embedded SoundRecorderUserControl through
 * a custom window message handled in WndProc. Closing the form stops any running recording before
 * the form is disposed.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using System.Reflection;

#endregion
namespace SharpAnimator {

    public class SoundRecorderForm : Form {
        /// <summary>
        /// Custom message id handled in WndProc; its lParam and wParam carry a sample pair for the
        /// level display.
        /// </summary>
        private const int WM_GRAPHNOTIFY = 0x0401;

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoundRecorderForm));
            this.startStopButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.soundNameTextBox = new System.Windows.Forms.TextBox();
            this.dubCheckBox = new System.Windows.Forms.CheckBox();
            this.soundRecorderUserControl1 = new SoundRecorderUserControl();
            this.SuspendLayout();
            // 
            // startStopButton
            // 
            this.startStopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.startStopButton.Location = new System.Drawing.Point(467, 195);
            this.startStopButton.Name = "startStopButton";
            this.startStopButton.Size = new System.Drawing.Size(75, 23);
            this.startStopButton.TabIndex = 1;
            this.startStopButton.Text = "Record";
            this.startStopButton.UseVisualStyleBackColor = true;
            this.startStopButton.Click += new System.EventHandler(this.startStopButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Location = new System.Drawing.Point(467, 229);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 201);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Recording Name";
            // 
            // soundNameTextBox
            // 
            this.soundNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.soundNameTextBox.Location = new System.Drawing.Point(122, 198);
            this.soundNameTextBox.Name = "soundNameTextBox";
            this.soundNameTextBox.Size = new System.Drawing.Size(227, 20);
            this.soundNameTextBox.TabIndex = 4;
            // 
            // dubCheckBox
            // 
            this.dubCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.dubCheckBox.AutoSize = true;
            this.dubCheckBox.Location = new System.Drawing.Point(355, 200);
            this.dubCheckBox.Name = "dubCheckBox";
            this.dubCheckBox.Size = new System.Drawing.Size(77, 17);
            this.dubCheckBox.TabIndex = 5;
            this.dubCheckBox.Text = "Auto Dubb";
            this.dubCheckBox.UseVisualStyleBackColor = true;
            // 
            // soundRecorderUserControl1
            // 
            this.soundRecorderUserControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.soundRecorderUserControl1.Location = new System.Drawing.Point(12, 12);
            this.soundRecorderUserControl1.Name = "soundRecorderUserControl1";
            this.soundRecorderUserControl1.Size = new System.Drawing.Size(530, 173);
            this.soundRecorderUserControl1.TabIndex = 0;
            // 
            // SoundRecorderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(551, 258);
            this.Controls.Add(this.dubCheckBox);
            this.Controls.Add(this.soundNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.startStopButton);
            this.Controls.Add(this.soundRecorderUserControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SoundRecorderForm";
            this.Text = "SoundRecorderForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        public SoundRecorderForm() {
            InitializeComponent();
            soundNameTextBox.Text = "SoundRecording.wav";
            this.FormClosed += new FormClosedEventHandler(SoundRecorderForm_FormClosed);
        }
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stops a running recording through the normal toggle so the dub setting is saved, then
        /// disposes the form.
        /// </summary>
        void SoundRecorderForm_FormClosed(object sender, FormClosedEventArgs e) {
            if (sr != null) {
                HandleStartStop();
            }
            Dispose();
        }
        /// <summary>
        /// Also disposes the recorder, so a recording is released even if the form is disposed
        /// without being closed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            if (disposing && sr != null) {
                sr.Dispose();
                sr = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Toggles recording: with sr set it stops and returns, otherwise it starts a new recorder.
        /// A null sr is what marks the idle state.
        /// </summary>
        private void HandleStartStop() {
            if (sr != null) {
                sr.Dispose();
                sr = null;
                if (dubCheckBox.Checked && _projectSettings != null) _projectSettings.SoundName = soundNameTextBox.Text;
                startStopButton.Text = "Record";
                return;
            }
            else if (dubCheckBox.Checked) StartDub();

            // The file path is the capture directory plus the name. For example, /home/me/Caps and
            // SoundRecording.wav give /home/me/Caps/SoundRecording.wav.
            sr = new SoundRecorder(ApplicationSettings.Instance.SoundName, _captureDirectory + System.IO.Path.DirectorySeparatorChar + soundNameTextBox.Text, this);
            sr.Start();
            startStopButton.Text = "Stop";
        }

        protected override void WndProc(ref Message m) {
            // The pair is built with lParam as key and wParam as value, and this message is not
            // passed on to the base handler.
            if (m.Msg == WM_GRAPHNOTIFY) {
                soundRecorderUserControl1.Sample = new KeyValuePair<int, int>(m.LParam.ToInt32(), m.WParam.ToInt32());
                logger.Debug("m.WParam " + m.WParam + " " + m.LParam);
            }
            else {
                base.WndProc(ref m);
            }
        }

        #region Designer
        private System.ComponentModel.IContainer components;
        private SoundRecorderUserControl soundRecorderUserControl1;
        private System.Windows.Forms.Button startStopButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox soundNameTextBox;
        private System.Windows.Forms.CheckBox dubCheckBox;
        #endregion

        private SoundRecorder sr;

        private void startStopButton_Click(object sender, EventArgs e) {
            HandleStartStop();
        }

        private void closeButton_Click(object sender, EventArgs e) {
            Close();
        }

        private string _captureDirectory;
        public string CaptureDirectory {
            // Ignored while recording: a message is shown and the old directory is kept.
            set {
                if (sr != null) {
                    MessageBox.Show("You aleardy have a recodring running!");
                }
                else _captureDirectory = value;
            }
        }
        ProjectSettings _projectSettings;
        public ProjectSettings ProjectSettings {
            // Same guard as CaptureDirectory: no change while a recording runs.
            set {
                if (sr != null)
                {
                    MessageBox.Show("You aleardy have a recodring running!");
                }
                else _projectSettings = value;
            }
        }

        /// <summary>
        /// Acts only with project settings and a non-empty recording name, and then needs Owner to
        /// be a Form1, or the cast throws.
        /// </summary>
        private void StartDub() {
            if (_projectSettings != null && !string.IsNullOrEmpty(soundNameTextBox.Text)) {
                // The project's sound name is cleared before playback starts; HandleStartStop sets
                // it to the new name when recording stops.
                _projectSettings.SoundName = string.Empty;
                var form1 = (Form1)Owner;
                form1.PlayIt();
            }
        }
    }
}
