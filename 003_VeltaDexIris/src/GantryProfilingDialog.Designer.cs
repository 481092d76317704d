namespace VeltaDex.Iris
{
    partial class GantryProfilingDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.cancel_Button = new System.Windows.Forms.Button();
            this.profile_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.moveNumber_Label = new System.Windows.Forms.Label();
            this.timeRemaining_Label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cancel_Button
            // 
            this.cancel_Button.Location = new System.Drawing.Point(283, 111);
            this.cancel_Button.Name = "cancel_Button";
            this.cancel_Button.Size = new System.Drawing.Size(75, 23);
            this.cancel_Button.TabIndex = 0;
            this.cancel_Button.Text = "Cancel";
            this.cancel_Button.UseVisualStyleBackColor = true;
            this.cancel_Button.Click += new System.EventHandler(this.cancel_Button_Click);
            // 
            // profile_ProgressBar
            // 
            this.profile_ProgressBar.Location = new System.Drawing.Point(12, 59);
            this.profile_ProgressBar.Name = "profile_ProgressBar";
            this.profile_ProgressBar.Size = new System.Drawing.Size(346, 23);
            this.profile_ProgressBar.TabIndex = 1;
            // 
            // moveNumber_Label
            // 
            this.moveNumber_Label.AutoSize = true;
            this.moveNumber_Label.Location = new System.Drawing.Point(112, 33);
            this.moveNumber_Label.Name = "moveNumber_Label";
            this.moveNumber_Label.Size = new System.Drawing.Size(156, 13);
            this.moveNumber_Label.TabIndex = 2;
            this.moveNumber_Label.Text = "Starting gantry profile operation.";
            this.moveNumber_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timeRemaining_Label
            // 
            this.timeRemaining_Label.AutoSize = true;
            this.timeRemaining_Label.Location = new System.Drawing.Point(112, 95);
            this.timeRemaining_Label.Name = "timeRemaining_Label";
            this.timeRemaining_Label.Size = new System.Drawing.Size(81, 13);
            this.timeRemaining_Label.TabIndex = 3;
            this.timeRemaining_Label.Text = "Time remaining:";
            this.timeRemaining_Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // GantryProfilingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 151);
            this.ControlBox = false;
            this.Controls.Add(this.timeRemaining_Label);
            this.Controls.Add(this.moveNumber_Label);
            this.Controls.Add(this.profile_ProgressBar);
            this.Controls.Add(this.cancel_Button);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "GantryProfilingDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Profiling gantry...";
            this.Load += new System.EventHandler(this.GantryProfilingDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button cancel_Button;
        private System.Windows.Forms.ProgressBar profile_ProgressBar;
        private System.Windows.Forms.Label moveNumber_Label;
        private System.Windows.Forms.Label timeRemaining_Label;
    }
}
