/*
 * Shows the registration dialog: it displays a request code made from this machine's value and
 * takes the answer code the user types. On the Register button it stores both codes and their
 * letter forms in protect.kod, runs protect.Check and saves them to a per-user file. The static
 * Check reads that file and validates it again, and the Load handler closes the dialog at once
 * when it passes. DialogResult becomes OK only after a successful check and save, or when a valid
 * saved file is found.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Protect {
    public class ProtectForm : Form {
        private static int left_border = 5;
        private static int margin = 12;

        public Label l1;
        public Label l2;
        public Label l3;
        public Label l4;
        public Label l5;
        public TextBox tb1;
        public TextBox tb2;
        public Button b1;
        public Button b2;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Path under the local application data folder: the folder, then the product name with ':'
        /// removed, then the executable name without extension. GetDirectoryName drops the trailing
        /// separator added just before it, giving for example ...\Local\Prod\App.
        /// </summary>
        private static string proFileName =
            Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\") +
            @"\" + Application.ProductName.Replace(":", "") + @"\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath);

        public ProtectForm(Form parentForm, string PathToUsersGuide) {
            // Runs first because it sets the client size from which the widths and positions below
            // are computed.
            InitializeComponent();
            l1 = new Label();
            l1.Text = "Внимание!";
            l1.AutoSize = true;
            l1.Font = new Font("Arial", 15, FontStyle.Bold);
            l1.Location = new Point(left_border, 5);
            Controls.Add(l1);

            l2 = new Label();
            l2.AutoSize = true;
            // Each label and box below is placed under the previous one using its measured height,
            // so the order of creation matters.
            l2.Text = "Данная копия программы не зарегистрирована! Для регистрации программы сообщите Иванову Ивану Ивановичу"
                + " по электронной почте registration@mail.example или по телефону в г.Кирове Кировской обл. 8 (0000) 00-00-00"
                + " наименование и версию программы, номер и дату лицензии,"
                + " наименование организации и данный исходный код:";
            // Limits the width so the auto-sized label wraps inside the form's margins.
            l2.MaximumSize = new Size(this.Width - margin * 2, 0);
            l2.Location = new Point(left_border, l1.Location.Y + l1.Height + margin);
            Controls.Add(l2);

            tb1 = new TextBox();
            tb1.ReadOnly = true;

            tb1.Location = new Point(left_border + 78, l2.Location.Y + l2.Height + margin / 4);
            tb1.Width = 225;
            tb1.TextAlign = HorizontalAlignment.Center;
            // Clicking the request code box selects all of it for copying.
            tb1.Click += this.tb1_GotFocus;
            this.Controls.Add(tb1);


            l3 = new Label();
            l3.AutoSize = true;
            l3.TextChanged += l3_TextChanged;
            l3.Location = new Point(tb1.Left + tb1.Width + 10, tb1.Top + 2);
            l3.Font = new Font("Arial", 12, FontStyle.Bold);
            l3.Text = "Версия " + Application.ProductVersion;
            Controls.Add(l3);
            // Called again after the label is added, so it is shifted left until it fits the
            // client area.
            l3_TextChanged(l3, new EventArgs());

            tb2 = new TextBox();
            tb2.Location = new Point(tb1.Left, tb1.Top + tb1.Height + margin);
            tb2.Size = tb1.Size;
            tb2.TextAlign = HorizontalAlignment.Center;
            // Room for 15 digits plus the four spaces between groups of three.
            tb2.MaxLength = 19;
            Controls.Add(tb2);

            l4 = new Label();
            l4.Location = new Point(left_border, tb2.Top - margin / 2 - 2);
            l4.AutoSize = true;
            l4.MaximumSize = new Size(tb2.Left - l4.Left - margin, 0);
            l4.Text = "Введите код ответа:";
            Controls.Add(l4);

            l5 = new Label();
            l5.Location = new Point(left_border, tb2.Top + tb2.Height + margin);
            l5.AutoSize = true;
            l5.MaximumSize = new Size(this.Width - margin * 2, 0);
            l5.Text = "Для регистрации нажмите кнопку \"Регистрация\", "
                + "для получения более подробной информации нажмите кнопку \"Помощь\", см. раздел \"Регистрация программы\".";
            Controls.Add(l5);

            b1 = new Button();
            b1.Size = new Size(125, 25);
            b1.Text = "Регистрация";
            // Placed against the bottom edge and anchored there, so the later change to Height
            // keeps the buttons at the bottom.
            b1.Location = new Point(left_border, ClientRectangle.Height - b1.Height - margin);
            b1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            b1.Click += this.b1_Click;
            Controls.Add(b1);

            b2 = new Button();
            b2.Size = new Size(125, 25);
            b2.Text = "Помощь";
            b2.Location = new Point(ClientSize.Width - b2.Width - margin, ClientRectangle.Height - b1.Height - margin);
            b2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Opens the user guide with its associated program; errors when starting it are
            // ignored, and a missing file is reported in a message.
            b2.Click += delegate {
                if (File.Exists(PathToUsersGuide)) {
                    try {
                        System.Diagnostics.Process.Start(PathToUsersGuide);
                    } catch { }
                } else {
                    MessageBox.Show("Отсутствует либо переименован файл Руководство пользователя.",
                        Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            };
            Controls.Add(b2);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            AcceptButton = b1;
            MaximizeBox = false;
            MinimizeBox = false;
            Height -= 10;
            Text = Application.ProductName + " - Регистрация";
            if (parentForm != null) {
                Icon = parentForm.Icon;
            } else {
                Icon = null;
            }
            // kod1 uses random keys, so the request code shown can differ each time the dialog
            // opens; an empty machine value gives an empty code.
            string t0 = protect.VolSN();
            tb1.Text = protect.ArrangeTheSpaces(protect.kod1(t0), 3);
            DialogResult = DialogResult.None;
            this.Load += ProtectForm_Load;
        }


        /// <summary>
        /// A valid saved registration closes the dialog before the user works with it; Check has
        /// already set DialogResult to OK.
        /// </summary>
        void ProtectForm_Load(object sender, EventArgs e) {
            if (Check(this)) {
                Close();
            }
        }


        void tb1_GotFocus(object sender, EventArgs e) {
            // Selects the whole text of the clicked box.
            if (sender is TextBox && sender != null) {
                TextBox t = sender as TextBox;
                t.SelectAll();
            }
        }


        /// <summary>
        /// Trims the answer and, if it is empty, asks for it and pauses the UI thread for a second.
        /// Otherwise it loads the digits of both codes and their letter forms into protect.kod;
        /// inNum drops the grouping spaces.
        /// </summary>
        private void b1_Click(object sender, EventArgs e) {
            tb2.Text = tb2.Text.Trim();
            if (string.IsNullOrEmpty(tb2.Text)) {
                pop1++;
                MessageBox.Show("Введите 15 цифр кода ответа и нажмите кнопку Регистрация.",
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                System.Threading.Thread.Sleep(1000);
                return;
            }
            pop1++;
            protect.kod[0] = protect.inNum(tb1.Text);
            protect.kod[1] = protect.inNum(tb2.Text);
            protect.kod[2] = protect.inABC(protect.kod[0]);
            protect.kod[3] = protect.inABC(protect.kod[1]);
            if (protect.Check()) {
                // DialogResult becomes OK only when the file is saved; the success message is
                // shown either way.
                if (protect.SaveToFile(proFileName)) {
                    DialogResult = DialogResult.OK;
                }
                MessageBox.Show("Регистрация закончена успешно!", Application.ProductName, MessageBoxButtons.OK,
                   MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                return;
            } else {
                MessageBox.Show("Введенный код ошибочен! Программа не зарегистрирована.",
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Pauses the UI thread for a second after a wrong code before another attempt can
                // be made.
                System.Threading.Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// Moves the label left one pixel at a time until its right edge is at least 3 pixels
        /// inside the client area.
        /// </summary>
        private void l3_TextChanged(object sender, EventArgs e) {
            if (sender is Label && sender != null) {
                Label t = sender as Label;
                while (t.Left + t.Width > ClientSize.Width - 3) {
                    t.Left = t.Left - 1;
                }
            }
        }


        //переменная количества нажатий кнопки Регистрация
        private static int pop1 = 0;

        /// <summary>
        /// Reads the saved file as Base64 ASCII text and splits it into four 15-character slots of
        /// protect.kod. It passes when the answer decodes back to the request and the request
        /// matches this machine; the letter slots are loaded but not compared here. Only
        /// FileNotFoundException is caught, so other read or decode errors reach the caller.
        /// </summary>
        public static bool Check(ProtectForm f) {
            try {
                if (File.Exists(proFileName)) {
                    using (FileStream fs = new FileStream(proFileName, FileMode.Open)) {
                        using (StreamReader r = new StreamReader(fs)) {
                            byte[] chars = Convert.FromBase64String(r.ReadToEnd());
                            r.Close();
                            string st = System.Text.Encoding.ASCII.GetString(chars);
                            for (int i = 0; i < 4; i++) {
                                protect.kod[i] = st.Substring(i * 15, 15);
                            }
                            if (protect.kod3(protect.kod[0], protect.kod[1]) == protect.kod[0]
                                && protect.kod0(protect.kod[0]) == protect.VolSN()) {
                                if (f != null) {
                                    f.DialogResult = DialogResult.OK;
                                }
                                return true;
                            } else {
                                if (f != null) {
                                    f.DialogResult = DialogResult.None;
                                }
                                return false;
                            }
                        }
                    }
                } else {
                    return false;
                }
            } catch (FileNotFoundException) {
                return false;
            }
        }


        /// <summary>
        /// Disposes the designer container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets a 459 by 266 client area, centred on screen, which the constructor's layout builds
        /// on.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(459, 266);
            this.Name = "ProtectForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ProtectForm";
            this.ResumeLayout(false);
        }
    }
}
