namespace ShowPreferences
{
    partial class PrefItemControl
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Label prefTitle;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code 
        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.prefTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // prefTitle
            // 
            this.prefTitle.AutoSize = true;
            this.prefTitle.Location = new System.Drawing.Point(4, 4);
            this.prefTitle.MaximumSize = new System.Drawing.Size(200, 0);
            this.prefTitle.Name = "prefTitle";
            this.prefTitle.Size = new System.Drawing.Size(0, 13);
            this.prefTitle.TabIndex = 0;
            this.prefTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.prefTitle.Resize += new System.EventHandler(this.prefTitle_Resize);
            // 
            // PrefItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.prefTitle);
            this.Name = "PrefItemControl";
            this.Size = new System.Drawing.Size(437, 28);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
