using System.Drawing;
using System.Windows.Forms;

namespace AppEnter
{
    public class ConnectOnEnter : UserControl
    {
        private System.ComponentModel.IContainer components;
        public Label SERVERNAME_LABEL;
        public Label DataTableName_LABEL;
        public ComboBox DB_SELECT;
        public ComboBox SERVER_SELECT;
        public Button createNewDBButton;

        public ConnectOnEnter()
        {
            InitializeComponent();
            createNewDBButton.Left = this.Width / 2 - createNewDBButton.Width / 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
this.SERVERNAME_LABEL = new System.Windows.Forms.Label();
this.DataTableName_LABEL = new System.Windows.Forms.Label();
this.SERVER_SELECT = new System.Windows.Forms.ComboBox();
this.DB_SELECT = new System.Windows.Forms.ComboBox();
this.createNewDBButton = new System.Windows.Forms.Button();
this.SuspendLayout();
// 
// SERVERNAME_LABEL
// 
this.SERVERNAME_LABEL.AutoEllipsis = true;
this.SERVERNAME_LABEL.AutoSize = true;
this.SERVERNAME_LABEL.FlatStyle = System.Windows.Forms.FlatStyle.System;
this.SERVERNAME_LABEL.Location = new System.Drawing.Point(22, 6);
this.SERVERNAME_LABEL.Name = "SERVERNAME_LABEL";
this.SERVERNAME_LABEL.Size = new System.Drawing.Size(44, 13);
this.SERVERNAME_LABEL.TabIndex = 0;
this.SERVERNAME_LABEL.Text = "Сервер";
// 
// DataTableName_LABEL
// 
this.DataTableName_LABEL.AutoEllipsis = true;
this.DataTableName_LABEL.AutoSize = true;
this.DataTableName_LABEL.FlatStyle = System.Windows.Forms.FlatStyle.System;
this.DataTableName_LABEL.Location = new System.Drawing.Point(22, 30);
this.DataTableName_LABEL.Name = "DataTableName_LABEL";
this.DataTableName_LABEL.Size = new System.Drawing.Size(72, 13);
this.DataTableName_LABEL.TabIndex = 0;
this.DataTableName_LABEL.Text = "База данных";
// 
// SERVER_SELECT
// 
this.SERVER_SELECT.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.SERVER_SELECT.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.SERVER_SELECT.FlatStyle = System.Windows.Forms.FlatStyle.System;
this.SERVER_SELECT.FormattingEnabled = true;
this.SERVER_SELECT.Location = new System.Drawing.Point(95, 3);
this.SERVER_SELECT.Name = "SERVER_SELECT";
this.SERVER_SELECT.Size = new System.Drawing.Size(118, 21);
this.SERVER_SELECT.TabIndex = 7;
// 
// DB_SELECT
// 
this.DB_SELECT.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
this.DB_SELECT.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
this.DB_SELECT.FlatStyle = System.Windows.Forms.FlatStyle.System;
this.DB_SELECT.FormattingEnabled = true;
this.DB_SELECT.Location = new System.Drawing.Point(95, 27);
this.DB_SELECT.Name = "DB_SELECT";
this.DB_SELECT.Size = new System.Drawing.Size(118, 21);
this.DB_SELECT.TabIndex = 8;
// 
// createNewDBButton
// 
this.createNewDBButton.Location = new System.Drawing.Point(34, 54);
this.createNewDBButton.Name = "createNewDBButton";
this.createNewDBButton.Size = new System.Drawing.Size(169, 23);
this.createNewDBButton.TabIndex = 9;
this.createNewDBButton.Text = "Создать новую базу данных";
this.createNewDBButton.UseVisualStyleBackColor = true;
// 
// ConnectOnEnter
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this.Controls.Add(this.createNewDBButton);
this.Controls.Add(this.DB_SELECT);
this.Controls.Add(this.SERVER_SELECT);
this.Controls.Add(this.DataTableName_LABEL);
this.Controls.Add(this.SERVERNAME_LABEL);
this.DoubleBuffered = true;
this.Name = "ConnectOnEnter";
this.Size = new System.Drawing.Size(229, 82);
this.ResumeLayout(false);
this.PerformLayout();
        }
    }
}
