using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DBShell;

namespace ShowPreferences
{
    /// <summary>
    /// Форма отображения настроек
    /// </summary>
    public partial class Preferences : Form
    {

        
        /// <summary>
        /// Вертикальный сдвиг для формы.
        /// используется при заполнении элементами данных контрола
        /// </summary>
        public int TopShift { get; set; }
        /// <summary>
        /// Свидетельствует об изменении данных. Если * - то данные изменялись. 
        /// При сохранении следует просто ответить каждый элемент управления в списке
        /// </summary>
        private string modified { get; set; }
               

       /// <summary>
       /// При создании элементов управления необходимо задавать доступность по таб-у
       /// </summary>
        private int TabStopInd{get;set;}


        /// <summary>
        /// Конструктор класса Форма Preferences
        /// </summary>
        public Preferences()
        {
            //Инициализируем компонент
            InitializeComponent();
            // Sets the caption before FillForm builds the rows.
            this.Text = "Настройки";
            
            // Must be an empty string, not null, because the change and closing handlers call
            // Contains on it.
            modified = "";           
            
            //Подцепляем обработчик закрытия формы, чтобы проверить на наличие НЕСОХРАНЕННЫХ данных
            this.FormClosing += new FormClosingEventHandler(Prefs_FormClosing);
                     
            // Rows are built in the constructor, so the database is read each time the form is
            // created.
            FillForm();


        }


        void MakePrefItem(DataRow dr)
        {
            // The editor type is chosen from the "dataType" column; the title, name and value
            // columns are read below.
            PrefItemControl prefItem = new PrefItemControl(Convert.ToString(dr["dataType"]));
            this.panel1.Controls.Add(prefItem);
            prefItem.TabIndex = TabStopInd;
            prefItem.Left = 1;
            prefItem.Top = TopShift;
            // Row width follows the form width at creation time; SetMaxWidthToForm resizes the
            // form afterwards and the Right anchor stretches each row.
            prefItem.Width = this.Width-10;
            // The comment and value columns have different names on MSSQL and on the other
            // database types.
            prefItem.prefTitle.Text = Convert.ToString(dr[(Translator.DBType == DBMS.MSSQL ? "Comment" : "Komment")]);
            prefItem.Name = Convert.ToString(dr["ConstantName"]);
            // The row ID is kept in Tag and becomes the WHERE condition in SavePrefItem.
            prefItem.Tag = dr["ID"];
            prefItem.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            
            // The initial value is set before the change handlers are attached, so loading does
            // not mark the form as modified.
            Set_prefValueText(prefItem, dr[(Translator.DBType == DBMS.MSSQL ? "Value" : "CValue")]);
            
            if (prefItem.type == Types.Текст || prefItem.type == Types.Перечисления || prefItem.type == Types.Булево)
            {
                prefItem.prefValue.TextChanged += new EventHandler(TextBoxText_Changed);
            }
            else if (prefItem.type == Types.Дата || prefItem.type == Types.Число)
            {
                if (prefItem.prefValue.GetType() == typeof(DateTimePicker))
                {
                    ((DateTimePicker)prefItem.prefValue).ValueChanged += new EventHandler(prefValue_ValueChanged);
                }
                else if (prefItem.prefValue.GetType() == typeof(NumericUpDown))
                {
                    ((NumericUpDown)prefItem.prefValue).ValueChanged += new EventHandler(prefValue_ValueChanged);
                }

            }
            
                        
            // Next row starts 3 px below this one; Height here already includes any growth from a
            // wrapped title.
            this.TopShift = this.TopShift + prefItem.Height + 3;
            this.TabStopInd = this.TabStopInd+1;
        }


        /// <summary>
        /// Устанавливает текстовое значение для переданного контрола. 
        /// </summary>
        /// <param name="pic"></param>
        /// <param name="value"></param>
        void Set_prefValueText(PrefItemControl pic, object value)
        {
            if (pic.type == Types.Текст)
            {
                pic.prefValue.Text = Convert.ToString(value);
            }
            else if (pic.type == Types.Перечисления)
            {
                foreach (comboItem item in ((ComboBox)pic.prefValue).Items)
                {
                    //перебираем элементы списка, и если у одного из них тег совпадет с значением из таблицы.
                    //соответственно сработает выделение записи в списке
                    if (Convert.ToString(item.Tag) == Convert.ToString(value))
                    {
                        ((ComboBox)pic.prefValue).SelectedItem = item;
                    }
                }
            }
            else if (pic.type == Types.Дата)
            {
                ((DateTimePicker)pic.prefValue).Value = DateTime.ParseExact(Convert.ToString(value), "yyyyMMdd HH:mm:ss", null);
            }
            else if (pic.type == Types.Число)
            {
                ((NumericUpDown)pic.prefValue).Value = Convert.ToDecimal(value);
            }
            else if (pic.type == Types.Булево)
            {
              foreach (object item in ((ComboBox)pic.prefValue).Items)
                {

                    if (Convert.ToString(((comboItem)item).Tag).ToLower() == Convert.ToString(value).ToLower())
                    {
                        ((ComboBox)pic.prefValue).SelectedItem = item;
                    }
                }
            }
            
           
        }



        /// <summary>
        /// Заполняет форму элементами управления выбора
        /// </summary>
        void FillForm()
        {
            const string tableName = "Constants";


            DataTable prefs = Translator.SelectTable(tableName, new string[] { "*" });
            if (prefs != null)
            {
                this.TopShift = 1;
                this.TabStopInd = 0;
                foreach (DataRow dr in prefs.Rows)
                {
                    // The main window state row is never shown, so OK never saves it.
                    if (Convert.ToString(dr["ConstantName"]) != "MainWindowState")
                    {
                        MakePrefItem(dr);
                    }
                }
            }
                
            SetMaxWidthToForm();
        }
        /// <summary>
        /// Устанавливает максимальную ширину для формы, исходя из тех надписей, которые в ней содержатся
        /// </summary>
        private void SetMaxWidthToForm()
        {
            // The bitmap only supplies a Graphics for text measurement; its size does not limit
            // the result.
            System.Drawing.Bitmap bm = new Bitmap(1000,1000);
            Graphics g = Graphics.FromImage(bm);
            SizeF size = new SizeF();
            Int32 maxWidth=0;
            foreach (Control c in this.panel1.Controls)
            {
                if (c is ShowPreferences.PrefItemControl)
                {
                    ShowPreferences.PrefItemControl prefItem = c as ShowPreferences.PrefItemControl;
                    size.Width = 0;
                    try
                    {
                        // Measures the current editor text with a 500 px wrap width, so no row
                        // widens the form by more than 500 px.
                        size = g.MeasureString(prefItem.prefValue.Text, prefItem.prefValue.Font, 500);
                    }
                    catch//не смогли измерить размер текста, возможно это дата
                    {
                        try
                        {
                            size = g.MeasureString(((DateTimePicker)prefItem.prefValue).Value.ToString("d MMMM yyyy"), prefItem.prefValue.Font, 500);
                        }
                        catch//не получилось замерить дату, значит это цифра
                        {
                            size = g.MeasureString(Convert.ToString(((NumericUpDown)prefItem.prefValue).Value), prefItem.prefValue.Font, 500);
                        }
                    }
                    // Only the widest editor text counts; titles are not measured.
                    if (size.Width >= maxWidth)
                    {
                        maxWidth = Convert.ToInt32(size.Width);
                    }
                }
            }

            // 206 is the editor's left offset, 10 the margin used for row width, 25 extra room;
            // e.g. a 120 px value gives 120 + 206 + 10 + 25 = 361.
            this.Width = maxWidth + 206 + 10+25;
            
            g.Dispose();
            bm.Dispose();
        }
        

        /// <summary>
        /// Закрывает форму Preferences без сохранения (при нажатии Отмена)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CancelButton_Click(Object sender, EventArgs e)
        {

            // Closing still runs Prefs_FormClosing, so unsaved edits prompt even on Cancel.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
               

        /// <summary>
        /// При закрытии формы проверяем, сохранялись ли ранее введенные, измененные данные. 
        /// Если нет, то сохранять?
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Prefs_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // The mark is " *" appended once by the change handlers and removed by DisableStar.
            if (modified.Contains("*"))
            {
                DialogResult res = MessageBox.Show("Сохранить изменения перед закрытием окна настроек?", Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                switch (res)
                {
                    // The mark is cleared before PerformClick so that the Close inside
                    // okButton_Click does not ask again.
                    case System.Windows.Forms.DialogResult.Yes: DisableStar(this);
                        this.okButton.PerformClick();
                        break;
                    // Answering No discards the edits and lets the form close; nothing is written.
                    case System.Windows.Forms.DialogResult.No: DisableStar(this);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// При изменении текста помечаем форму как измененую
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TextBoxText_Changed(object sender, EventArgs e)
        {
            // Appended only once, so repeated edits leave a single mark.
            if (!modified.Contains(" *"))
            {
                modified = modified + " *";
            }
        }
        /// <summary>
        /// При изменении данных помечаем форму как измененую
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void prefValue_ValueChanged(object sender, EventArgs e)
        {
            if (!modified.Contains(" *"))
            {
                modified = modified + " *";
            }
        }


        /// <summary>
        /// Убираем с окна меты об изменениях
        /// </summary>
        /// <param name="f"></param>
        public static void DisableStar(Preferences f)
        {
            if (f.modified.Contains(" *"))
            {
                // Trims every trailing '*' and space, leaving the empty string set in the
                // constructor.
                f.modified = f.modified.TrimEnd(new char[]{'*', ' '});
            }
        }

        /// <summary>
        /// Нажатие на Ок. Сначала записываем данные в БД затем закрываем форму
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void okButton_Click(Object sender, EventArgs e)
        {
            //проходимся по всем элементам, которые есть на панели
            foreach (Control c in panel1.Controls)
            {
                // Every row is written on OK, changed or not (a list with nothing selected keeps
                // its stored value); the result of each update is ignored.
                if (c is PrefItemControl)
                {
                    PrefItemControl dataItem = c as PrefItemControl;
                    SavePrefItem(dataItem);
                }
            }
            // Cleared before Close so the closing handler does not prompt again.
            DisableStar(this);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// По переданному ячейке элемента управления определяет тип данных и вносит записи в таблицу
        /// </summary>
        /// <param name="pic">Контрол, значения которого будут записаны в таблицу</param>
        /// <returns>Возвращает ИСТИНА, если операция по сохранению прошла успешно</returns>
        bool SavePrefItem(PrefItemControl pic)
        {
            bool success = false;

            List<String> columns = new List<string>();
            columns.AddRange(new string[] { (Translator.DBType == DBMS.MSSQL ? "Value" : "CValue") });

            List<String> values = new List<string>();
            // A list whose stored value matched no item has nothing selected: the stored value is kept.
            if (pic.prefValue is ComboBox && ((ComboBox)pic.prefValue).SelectedItem == null)
            {
                return success;
            }
            if (pic.type == Types.Текст)
            {
                values.AddRange(new string[] { pic.prefValue.Text });
            }
            else if (pic.type == Types.Перечисления)
            {
                values.AddRange(new string[] { Convert.ToString(((comboItem)((ComboBox)pic.prefValue).SelectedItem).Tag) });
            }
            else if (pic.type == Types.Дата)
            {
                // Written as text in a fixed "yyyyMMdd HH:mm:ss" form, e.g. 20240105 14:30:00,
                // independent of the current culture.
                values.AddRange(new string[] { ((DateTimePicker)pic.prefValue).Value.ToString("yyyyMMdd HH:mm:ss") });
                
            }
            else if (pic.type == Types.Число)
            {
                // Uses the current culture, so the decimal separator in the stored text depends on
                // system settings.
                values.AddRange(new string[] { Convert.ToString(((NumericUpDown)pic.prefValue).Value) });

            }
            else if (pic.type == Types.Булево)
            {
                values.AddRange(new string[] { Convert.ToString(((comboItem)((ComboBox)pic.prefValue).SelectedItem).Tag) });
            }

            Translator.Condition whereCon = new Translator.Condition("ID", Convert.ToString(pic.Tag));
            
            // Updates only the value column of the row whose ID was stored in Tag; returns true
            // only when at least one row changed.
            if (Translator.Update("Constants", columns, values, new Translator.Condition[] { whereCon }) > 0)
            {
                success = true;
            }
            return success;
        }

    }
}
