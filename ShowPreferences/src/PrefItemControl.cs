/*
 * Builds one editable settings row: a wrapped caption on the left and, from a data-type string,
 * one editor control on the right. The editor is always named "prefValue", and the prefValue
 * property finds it by that name, so the settings form can read and write any row without knowing
 * the editor's class. Choice lists hold comboItem values: the shown text comes from ToString and
 * the stored value from Tag. When the caption grows past the editor's height, the row grows taller
 * so the form can stack rows by their real height.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace ShowPreferences
{
    /// <summary>
    /// Элемент выпадающего списка: отображаемый текст и связанное значение
    /// </summary>
    public struct comboItem
    {
        /// <summary>
        /// Caption shown in the drop-down, because ToString returns it.
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// Value written to and matched against the database. Preferences compares it with
        /// Convert.ToString, so the int 2 matches a stored "2" and true matches "True" or "true".
        /// </summary>
        public object Tag { get; set; }
        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>
    /// Элемент управления для отображения строки с одной настройкой
    /// </summary>
    public partial class PrefItemControl : UserControl
    {
               

        /// <summary>
        /// Тип данных, возвращаемых элементом управления
        /// </summary>
        public Types type { get; set; }

        /// <summary>
        /// dataType must not be null because Contains is called on it. Any string containing "enum"
        /// gets a list, and unknown strings keep the text-box default set below.
        /// </summary>
        public PrefItemControl(string dataType)
        {
            //Инициализирует компонент
            InitializeComponent();
            type = Types.Текст;

            
            if (dataType.Contains("enum"))
            {
                string enumName = dataType.Substring(dataType.IndexOf("enum_")+1);
                //Выбираем перечисленияв соответствии с именем
                type = Types.Перечисления;
            }
            else if (dataType == "text")
            {
                type = Types.Текст;
                
            }
            else if (dataType == "int")
            {
                type = Types.Число;

            }
            else if (dataType == "date")
            {
                type = Types.Дата;

            }
            else if (dataType == "bool") 
            {
                type = Types.Булево;

            }

            // Every branch adds the editor before sizing it, so prefTitle_Resize and prefValue see
            // it from then on.
            switch (type)
            {
                // Editors start at x 206, to the right of the 200-pixel-wide caption. Their width
                // fills the rest less 5 pixels: 437 − 206 − 5 = 226 at the designer width. The
                // Right anchor then stretches them when the form widens the row.
                case Types.Текст: TextBox prefTextBox = new TextBox();
                    this.Controls.Add(prefTextBox);

                    // This exact name is what the prefValue property searches for; renaming it
                    // hides the editor from every caller.
                    prefTextBox.Name = "prefValue";
                    prefTextBox.Left = 206;
                    prefTextBox.Top = 4;
                    prefTextBox.Width = this.Width - prefTextBox.Left - 5;
                    prefTextBox.TabStop = true;
                    prefTextBox.TabIndex = 1;
                    prefTextBox.TextAlign = HorizontalAlignment.Left;
                    prefTextBox.ShortcutsEnabled = true;
                    prefTextBox.HideSelection = true;
                    prefTextBox.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
                    // Only text boxes and number boxes get select-all on focus; Control_Enter
                    // ignores other types.
                    prefTextBox.Enter+=new EventHandler(Control_Enter);
                    break;
                // DropDownList style allows picking only from the items, so saving always reads a
                // comboItem's Tag.
                case Types.Перечисления: ComboBox enumCtrl = new ComboBox();
                    this.Controls.Add(enumCtrl);
                    enumCtrl.Name = "prefValue";
                    enumCtrl.Left = 206;
                    enumCtrl.Top = 4;
                    enumCtrl.Width = this.Width - enumCtrl.Left - 5;
                    enumCtrl.TabStop = true;
                    enumCtrl.TabIndex = 1;
                    enumCtrl.DropDownStyle = ComboBoxStyle.DropDownList;
                    enumCtrl.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);                    
                    //Заполняем мутный контрол данными из Енумов
                    FillComboBox(enumCtrl);
                    
                    break;
                case Types.Число: NumericUpDown numUpDown = new NumericUpDown();
                    this.Controls.Add(numUpDown);

                    numUpDown.Name = "prefValue";
                    numUpDown.Left = 206;
                    numUpDown.Top = 4;
                    numUpDown.Width = this.Width - numUpDown.Left - 5;
                    numUpDown.TabStop = true;
                    numUpDown.TabIndex = 1;
                    numUpDown.TextAlign = HorizontalAlignment.Left;
                    numUpDown.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
                    // A stored number outside this range makes the Value assignment in Preferences
                    // throw.
                    numUpDown.Minimum = -32767;
                    numUpDown.Maximum = 32767;
                    numUpDown.Enter+=new EventHandler(Control_Enter);
                    break;
                case Types.Дата: DateTimePicker dateTimeControl = new DateTimePicker();
                    this.Controls.Add(dateTimeControl);

                    dateTimeControl.Name = "prefValue";
                    dateTimeControl.Left = 206;
                    dateTimeControl.Top = 4;
                    dateTimeControl.Width = this.Width - dateTimeControl.Left - 5;
                    dateTimeControl.TabStop = true;
                    dateTimeControl.TabIndex = 1;
                    dateTimeControl.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
                    // Stored dates outside these bounds make the Value assignment throw.
                    dateTimeControl.MinDate = new DateTime(1961, 4, 12);
                    dateTimeControl.MaxDate = new DateTime(2100, 1, 1);
                    break;
                case Types.Булево:
                    ComboBox boolCtrl = new ComboBox();                    
                    this.Controls.Add(boolCtrl);
                    boolCtrl.Name = "prefValue";
                    boolCtrl.Left = 206;
                    boolCtrl.Top = 4;
                    boolCtrl.Width = this.Width - boolCtrl.Left - 5;
                    boolCtrl.TabStop = true;
                    boolCtrl.TabIndex = 1;
                    boolCtrl.DropDownStyle = ComboBoxStyle.DropDownList;
                    boolCtrl.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
                    // Saved values become "True" or "False" through Convert.ToString on the Tag.
                    FillBoolComboBox(boolCtrl);
                                        
                                        
                    break;
            }

            
        }


        /// <summary>
        /// Заполняет комбо бокс данными
        /// </summary>
        /// <param name="cb"></param>
        void FillComboBox(ComboBox cb)
        {
           // The list is the same for every enum setting: three window states whose Tags are the
           // int values of FormWindowState.
           comboItem ci = new comboItem();
           ci.text = "Развернутое на весь экран";
           ci.Tag = (int)System.Windows.Forms.FormWindowState.Maximized;
           cb.Items.Add(ci);
           ci = new comboItem();
           ci.text = "Нормальное";
           ci.Tag = (int)System.Windows.Forms.FormWindowState.Normal;
           cb.Items.Add(ci);
           ci = new comboItem();
           ci.Tag = (int)System.Windows.Forms.FormWindowState.Minimized;
           ci.text = "Свернутое";
           cb.Items.Add(ci);
                
            

        }

        void FillBoolComboBox(ComboBox boolCB)
        {
            
           comboItem ci = new comboItem();
           ci.text = "Да";
           ci.Tag = true;
           boolCB.Items.Add(ci);           
           ci = new comboItem();
           ci.Tag = false;
           ci.text = "Нет";
           boolCB.Items.Add(ci);


        }



        /// <summary>
        /// Если некорректно выводится текст надписи, растискиваем элемент управления по высоте
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void prefTitle_Resize(object sender, EventArgs e)
        {
            // prefValue is null while InitializeComponent adds the title: Mono's auto-size raises
            // Resize then, before the constructor adds the editor.
            if (prefValue != null && prefTitle.Height > prefValue.Height)
            {
                // A caption wrapped to two lines, for example 26 px tall, makes the row 36 px.
                // Preferences reads this height to place the next row.
                this.Height = prefTitle.Height + 10; 
            }
        }

        /// <summary>
        /// Выделяем весь текст, если получили фокус
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Control_Enter(object sender, EventArgs e)
        {
            // Types are compared exactly, so subclasses of TextBox or NumericUpDown get no
            // selection.
            if (sender.GetType() == typeof(TextBox))
            {
                ((TextBox)sender).SelectAll();
            }
            else if (sender.GetType() == typeof(NumericUpDown))
            {
                ((NumericUpDown)sender).Select(0, Convert.ToString(((NumericUpDown)sender).Value).Length);
            }
        }

        /// <summary>
        /// Возвращает элемент контрола со значением
        /// </summary>
        public Control prefValue {
            // Scans the child controls in order and returns the first one named "prefValue". It
            // returns null until the constructor has added the editor, and callers cast the result
            // to the editor type matching the row's type.
            get {
                Control ctrl = null;
                foreach (Control c in this.Controls)
                {
                    if (c.Name == "prefValue")
                    {
                        ctrl = c;
                        break;
                    }
                }
                return ctrl;
            }
        }
        
    }

    /// <summary>
    /// Доступные типа данных вывода
    /// </summary>
    public enum Types { Перечисления = 1, Текст = 2, Число = 4, Дата = 8, Булево=16 };

}
