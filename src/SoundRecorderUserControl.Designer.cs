namespace SharpAnimator
{
    partial class SoundRecorderUserControl
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SoundRecorderUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.DoubleBuffered = true;
            this.Name = "SoundRecorderUserControl";
            this.Size = new System.Drawing.Size(530, 173);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
