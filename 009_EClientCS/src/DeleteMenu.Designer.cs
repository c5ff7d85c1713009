namespace E_ClientCS
{
    partial class DeleteMenu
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
            this.lblQuestion = new System.Windows.Forms.Label();
            this.cbRepeat = new System.Windows.Forms.CheckBox();
            this.btnDeleteTask = new System.Windows.Forms.Button();
            this.btnKeepTask = new System.Windows.Forms.Button();
            this.btnEditTask = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.Location = new System.Drawing.Point(12, 9);
            this.lblQuestion.Size = new System.Drawing.Size(330, 44);
            this.lblQuestion.Name = "lblQuestion";
            // 
            // cbRepeat
            // 
            this.cbRepeat.AutoSize = true;
            this.cbRepeat.Location = new System.Drawing.Point(12, 56);
            this.cbRepeat.TabIndex = 3;
            this.cbRepeat.UseVisualStyleBackColor = true;
            this.cbRepeat.Name = "cbRepeat";
            // 
            // btnDeleteTask
            // 
            this.btnDeleteTask.Location = new System.Drawing.Point(105, 82);
            this.btnDeleteTask.Size = new System.Drawing.Size(75, 23);
            this.btnDeleteTask.TabIndex = 0;
            this.btnDeleteTask.Text = "Delete Task";
            this.btnDeleteTask.UseVisualStyleBackColor = true;
            this.btnDeleteTask.Name = "btnDeleteTask";
            this.btnDeleteTask.Click += new System.EventHandler(this.btnDeleteTask_Click);
            // 
            // btnKeepTask
            // 
            this.btnKeepTask.Location = new System.Drawing.Point(186, 82);
            this.btnKeepTask.Size = new System.Drawing.Size(75, 23);
            this.btnKeepTask.TabIndex = 1;
            this.btnKeepTask.Text = "Keep Task";
            this.btnKeepTask.UseVisualStyleBackColor = true;
            this.btnKeepTask.Name = "btnKeepTask";
            this.btnKeepTask.Click += new System.EventHandler(this.btnKeepTask_Click);
            // 
            // btnEditTask
            // 
            this.btnEditTask.Location = new System.Drawing.Point(267, 82);
            this.btnEditTask.Size = new System.Drawing.Size(75, 23);
            this.btnEditTask.TabIndex = 2;
            this.btnEditTask.Text = "Edit Task...";
            this.btnEditTask.UseVisualStyleBackColor = true;
            this.btnEditTask.Name = "btnEditTask";
            this.btnEditTask.Click += new System.EventHandler(this.btnEditTask_Click);
            // 
            // DeleteMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 117);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Task Without Messages";
            this.Controls.Add(this.btnEditTask);
            this.Controls.Add(this.btnKeepTask);
            this.Controls.Add(this.btnDeleteTask);
            this.Controls.Add(this.cbRepeat);
            this.Controls.Add(this.lblQuestion);
            this.Name = "DeleteMenu";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.CheckBox cbRepeat;
        private System.Windows.Forms.Button btnDeleteTask;
        private System.Windows.Forms.Button btnKeepTask;
        private System.Windows.Forms.Button btnEditTask;
    }
}
