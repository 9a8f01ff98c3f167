namespace fromFBtoMSSQL {
	partial class MigrationForm {
		/// <summary>
		/// Обязательная переменная конструктора.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Освободить все используемые ресурсы.
		/// </summary>
		/// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
		protected override void Dispose( bool disposing ) {
			if( disposing && ( components != null ) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Требуемый метод для поддержки конструктора — не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent() {
			this.distinctProgress = new System.Windows.Forms.ProgressBar();
			this.totalProgress = new System.Windows.Forms.ProgressBar();
			this.distinctProgressLabel = new System.Windows.Forms.Label();
			this.totalProgressLabel = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOpenAndBegin = new System.Windows.Forms.Button();
			this.bgWorker = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// distinctProgress
			// 
			this.distinctProgress.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.distinctProgress.Location = new System.Drawing.Point( 12, 24 );
			this.distinctProgress.Name = "distinctProgress";
			this.distinctProgress.Size = new System.Drawing.Size( 424, 23 );
			this.distinctProgress.TabIndex = 1;
			this.distinctProgress.Visible = false;
			// 
			// totalProgress
			// 
			this.totalProgress.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.totalProgress.Location = new System.Drawing.Point( 12, 65 );
			this.totalProgress.Name = "totalProgress";
			this.totalProgress.Size = new System.Drawing.Size( 424, 23 );
			this.totalProgress.TabIndex = 3;
			// 
			// distinctProgressLabel
			// 
			this.distinctProgressLabel.AutoSize = true;
			this.distinctProgressLabel.Location = new System.Drawing.Point( 12, 21 );
			this.distinctProgressLabel.Name = "distinctProgressLabel";
			this.distinctProgressLabel.Size = new System.Drawing.Size( 168, 17 );
			this.distinctProgressLabel.TabIndex = 0;
			this.distinctProgressLabel.Text = "Получение данных из таблицы";
			this.distinctProgressLabel.UseCompatibleTextRendering = true;
			// 
			// totalProgressLabel
			// 
			this.totalProgressLabel.Anchor = ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
			this.totalProgressLabel.AutoSize = true;
			this.totalProgressLabel.Location = new System.Drawing.Point( 12, 45 );
			this.totalProgressLabel.Name = "totalProgressLabel";
			this.totalProgressLabel.Size = new System.Drawing.Size( 121, 17 );
			this.totalProgressLabel.TabIndex = 2;
			this.totalProgressLabel.Text = "Всего выполнено: 0 %";
			this.totalProgressLabel.UseCompatibleTextRendering = true;
			// 
			// btCancel
			// 
			this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btCancel.Location = new System.Drawing.Point( 187, 159 );
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btCancel.TabIndex = 5;
			this.btCancel.Text = "Отмена";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler( this.btCancel_Click );
			// 
			// btOpenAndBegin
			// 
			this.btOpenAndBegin.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btOpenAndBegin.Location = new System.Drawing.Point( 131, 110 );
			this.btOpenAndBegin.Name = "btOpenAndBegin";
			this.btOpenAndBegin.Size = new System.Drawing.Size( 188, 43 );
			this.btOpenAndBegin.TabIndex = 4;
			this.btOpenAndBegin.Text = "Открыть файл БД FireBird и начать";
			this.btOpenAndBegin.UseVisualStyleBackColor = true;
			this.btOpenAndBegin.Click += new System.EventHandler( this.btOpenAndBegin_Click );
			// 
			// bgWorker
			// 
			this.bgWorker.WorkerReportsProgress = true;
			this.bgWorker.WorkerSupportsCancellation = true;
			this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler( this.bgWorker_DoWork );
			this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler( this.bgWorker_RunWorkerCompleted );
			this.bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler( this.bgWorker_ProgressChanged );
			// 
			// MigrationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 448, 194 );
			this.Controls.Add( this.btOpenAndBegin );
			this.Controls.Add( this.btCancel );
			this.Controls.Add( this.totalProgress );
			this.Controls.Add( this.totalProgressLabel );
			this.Controls.Add( this.distinctProgressLabel );
			this.Controls.Add( this.distinctProgress );
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MigrationForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form1";
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		private System.ComponentModel.BackgroundWorker bgWorker;
		private System.Windows.Forms.ProgressBar distinctProgress;
		private System.Windows.Forms.ProgressBar totalProgress;
		private System.Windows.Forms.Label distinctProgressLabel;
		private System.Windows.Forms.Label totalProgressLabel;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOpenAndBegin;
	}
}
