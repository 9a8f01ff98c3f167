/*
 * The main window lists every Book and then every Document from HelpClass.allMetaObjects, shows
 * the rows of the selected one, and sends menu commands to the migration, import/export, print and
 * report parts. The constructor builds the controls and calls LoadModel. LoadModel passes the
 * shared allMetaObjects list and DBName to ReportFromBD.GetAllObjectsFromBD, then refills the
 * list. ShowRows runs on every selection change and after the migration and import dialogs. It
 * switches on only the menu that matches the selected type and keeps each row's ID in the item
 * Tag, where the print commands read it. The Отчёты menu is rebuilt from the Otchety table each
 * time it opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DBShell;
using WorkWithBD;

namespace AppEnter
{
    /// <summary>
    /// Главное окно: справочники и документы конфигурации, строки выбранного объекта и
    /// команды всех частей программы.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Имя базы данных приложения
        /// </summary>
        private string DBName;
        public ListBox objectsList;
        public ListView rowsList;
        public MenuStrip menu;
        /// <summary>
        /// These menus are fields because ShowRows enables bookMenu and documentMenu by selection
        /// type, and FillReports replaces the items of reportsMenu.
        /// </summary>
        private ToolStripMenuItem bookMenu;
        private ToolStripMenuItem documentMenu;
        private ToolStripMenuItem reportsMenu;

        public MainForm(string DBName)
        {
            // DBName is passed on to ReportFromBD when the model loads and to report generation
            // for each report.
            this.DBName = DBName;
            Text = Application.ProductName;
            Size = new System.Drawing.Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;

            // The list shows each object's Synonym property. With IntegralHeight off, the list
            // fills the docked height exactly.
            objectsList = new ListBox { Dock = DockStyle.Left, Width = 250, DisplayMember = "Synonym", IntegralHeight = false };
            // Any change of selection, including the one caused by clearing the list in LoadModel,
            // redraws the rows and menu state.
            objectsList.SelectedIndexChanged += delegate { ShowRows(); };
            // HideSelection is off so the chosen row stays highlighted while the user opens the
            // Документ menu, whose commands act on that row.
            rowsList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };

            menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("Файл");
            file.DropDownItems.Add("Загрузить конфигурацию...", null, delegate { ChooseConfiguration(); });
            // The rows are reloaded after migration because the data in the tables may have
            // changed.
            file.DropDownItems.Add("Миграция с FireBird...", null, delegate { new fromFBtoMSSQL.MigrationForm(Icon).ShowDialog(this); ShowRows(); });
            file.DropDownItems.Add("Настройки...", null, delegate { new ShowPreferences.Preferences().ShowDialog(this); });
            file.DropDownItems.Add("Выход", null, delegate { Close(); });
            bookMenu = new ToolStripMenuItem("Справочник");
            // The cast to Book holds because ShowRows enables bookMenu only while the selected
            // item is a Book.
            bookMenu.DropDownItems.Add("Экспорт в Excel...", null, delegate { new ExportImport.ExportForm((Book)objectsList.SelectedItem, rowsList, HelpClass.allMetaObjects).ShowDialog(this); });
            // ShowRows runs after the import dialog closes, so imported rows appear at once.
            bookMenu.DropDownItems.Add("Импорт...", null, delegate { new ExportImport.ImportForm((Book)objectsList.SelectedItem, HelpClass.allMetaObjects, this).ShowDialog(this); ShowRows(); });
            bookMenu.DropDownItems.Add("Печать списка", null, delegate { ExportImport.ExportListView.ShowListView(((Book)objectsList.SelectedItem).Synonym, rowsList, true, true); });
            // Шаблоны печати лежат в папке Шаблоны рядом с программой: <Имя документа>.xlt и .dot
            // для печати по меткам, <Имя документа>ПоАлгоритму.xlt, .dot и .xml - для печати по алгоритму.
            documentMenu = new ToolStripMenuItem("Документ");
            // In each print command, the first SelectedID call is only a guard: with no row
            // selected it shows its message and the command does nothing. Print by labels passes
            // the document Name as the template name, while print by algorithm passes the Synonym
            // and Name + "ПоАлгоритму".
            documentMenu.DropDownItems.Add("Печать в Excel", null, delegate { if (SelectedID() != null) PrintDocument.printDocument.PrintExcel(HelpClass.allMetaObjects, SelectedDocument().Name, SelectedID(), SelectedDocument().Name, true, "SUM"); });
            documentMenu.DropDownItems.Add("Печать в Word", null, delegate { if (SelectedID() != null) PrintDocument.printDocument.PrintWord(HelpClass.allMetaObjects, SelectedDocument().Name, SelectedID(), SelectedDocument().Name); });
            documentMenu.DropDownItems.Add("Печать по алгоритму в Word", null, delegate { if (SelectedID() != null) PrintDocumentInWord.PrintDocument.PrintWord(SelectedDocument().Synonym, SelectedID(), SelectedDocument().Name + "ПоАлгоритму"); });
            documentMenu.DropDownItems.Add("Печать по алгоритму в Excel", null, delegate { if (SelectedID() != null) PrintDocumentInWord.PrintDocument.PrintExcel(SelectedDocument().Synonym, SelectedID(), SelectedDocument().Name + "ПоАлгоритму"); });
            reportsMenu = new ToolStripMenuItem("Отчёты");
            // The empty item gives the menu a drop-down, so DropDownOpening is raised on open;
            // FillReports then replaces the item.
            reportsMenu.DropDownItems.Add("");
            reportsMenu.DropDownOpening += delegate { FillReports(); };
            menu.Items.AddRange(new ToolStripItem[] { file, bookMenu, documentMenu, reportsMenu });

            // Docking goes from the last added control to the first. The menu therefore takes the
            // top, objectsList the left, the splitter sits beside it, and rowsList, added first,
            // fills what is left.
            Controls.Add(rowsList);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(objectsList);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // The model is loaded before the form is shown, so the list is full at first display.
            LoadModel();
        }

        /// <summary>
        /// Загружает модель из MetaObjects и передаёт её частям программы.
        /// </summary>
        public void LoadModel()
        {
            // Each load starts with an empty GuidToName map, so names from an earlier load are
            // dropped.
            GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
            ReportGeneration.ReportFromBD.GetAllObjectsFromBD(HelpClass.allMetaObjects, DBName);
            // Clearing drops the selection. The ShowRows at the end then finds nothing selected:
            // it disables both menus and empties the rows.
            objectsList.Items.Clear();
            // There are two passes so that all books come before all documents, whatever their
            // order in allMetaObjects. Objects of any other type are not listed.
            foreach (object o in HelpClass.allMetaObjects)
                if (o is Book)
                    objectsList.Items.Add(o);
            foreach (object o in HelpClass.allMetaObjects)
                if (o is Document)
                    objectsList.Items.Add(o);
            ShowRows();
        }

        /// <summary>
        /// Показывает строки выбранного справочника или документа.
        /// </summary>
        public void ShowRows()
        {
            object selected = objectsList.SelectedItem;
            bookMenu.Enabled = selected is Book;
            documentMenu.Enabled = selected is Document;
            // The view is cleared before the null check, so an empty selection leaves an empty
            // view.
            rowsList.Items.Clear();
            rowsList.Columns.Clear();
            if (selected == null)
                return;
            // objectsList holds only Book and Document items, so anything that is not a Book is a
            // Document here.
            Data data = selected is Book ? ((Book)selected).Data : ((Document)selected).Data;
            // ID is selected first but gets no ListView column, so prop i is read from row[i + 1].
            // For example, with props A and B the query is SELECT ID, A, B, and row[1] fills
            // column 0.
            List<string> columns = new List<string> { "ID" };
            foreach (Prop prop in data.Props)
            {
                rowsList.Columns.Add(prop.Synonym, 150);
                columns.Add(prop.ColumnName);
            }
            DataTable rows = Translator.SelectTable(selected is Book ? ((Book)selected).TableName : ((Document)selected).TableName, columns.ToArray());
            // A null result leaves the column headers with no rows.
            if (rows == null)
                return;
            // Ссылка показывается полями ListOfFields объекта, на который она ссылается, как в экспорте.
            ExportImport.ExportForm references = data.Props.Exists(p => p.DataType == "Ссылка") ? new ExportImport.ExportForm(HelpClass.allMetaObjects.OfType<Book>().First(), rowsList, HelpClass.allMetaObjects) : null;
            foreach (DataRow row in rows.Rows)
            {
                string[] texts = new string[data.Props.Count];
                // A reference value that is not null is shown through GetSubColumnValue.
                // references is never null here, because it is created whenever any prop is
                // "Ссылка". Any other value, and a DBNull reference, goes through
                // Convert.ToString, so DBNull shows as an empty string.
                for (int i = 0; i < texts.Length; i++)
                    texts[i] = data.Props[i].DataType == "Ссылка" && row[i + 1] != DBNull.Value ? references.GetSubColumnValue(data.Props[i].ReferenceObjectGuid, Convert.ToString(row[i + 1])) : Convert.ToString(row[i + 1]);
                ListViewItem item = new ListViewItem(texts);
                // The raw ID is kept in Tag for SelectedID, which the print commands use.
                item.Tag = row["ID"];
                rowsList.Items.Add(item);
            }
            // The ExportForm was made only to look up reference values, so it is disposed once all
            // rows are built.
            references?.Dispose();
        }

        private Document SelectedDocument()
        {
            // This is called only from documentMenu commands, which ShowRows enables only when a
            // Document is selected.
            return (Document)objectsList.SelectedItem;
        }

        /// <summary>
        /// ID выбранной строки документа; null, если строка не выбрана.
        /// </summary>
        private string SelectedID()
        {
            if (rowsList.SelectedItems.Count == 0)
            {
                MessageBox.Show("Выберите документ в списке.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // Only the first selected row counts, although the ListView allows multi-select.
            return Convert.ToString(rowsList.SelectedItems[0].Tag);
        }

        private void ChooseConfiguration()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Папка конфигурации (main.xml)";
                // The dialog opens at the Configuration folder next to the executable.
                dialog.SelectedPath = Path.Combine(Application.StartupPath, "Configuration");
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    LoadConfiguration(dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Создаёт в базе данных таблицы конфигурации из папки и загружает модель заново.
        /// </summary>
        public void LoadConfiguration(string path)
        {
            // Create_BD runs with an empty GuidToName map; LoadModel then clears the map again
            // before reading the model.
            GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
            Transaction.Create_BD(path);
            LoadModel();
        }

        private void FillReports()
        {
            // The items are rebuilt on every opening, so reports added to Otchety appear without a
            // restart.
            reportsMenu.DropDownItems.Clear();
            DataTable reports = Translator.SelectTable("Otchety", new string[] { "ObjectName" });
            // When the query fails (null) or finds no rows, the menu holds one disabled item
            // instead.
            if (reports == null || reports.Rows.Count == 0)
            {
                reportsMenu.DropDownItems.Add("Отчётов нет").Enabled = false;
                return;
            }
            foreach (DataRow row in reports.Rows)
            {
                // name is declared inside the loop, so each menu item's delegate captures its own
                // report name.
                string name = Convert.ToString(row[0]);
                reportsMenu.DropDownItems.Add(name, null, delegate { new ReportGeneration.Report().GeneraitReport(DBName, name); });
            }
        }
    }
}
