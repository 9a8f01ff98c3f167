using System;
using System.Data;
using System.Windows.Forms;

namespace ReportGeneration
{
    /// <summary>
    /// Окно отчета: таблица report_table под именем отчета reportXml, строки итогов под их именами.
    /// </summary>
    public class ReportForm : Form
    {
        public DataTable report_table;
        public ReportXML reportXml;
        DataGridView dataGridView = new DataGridView();

        public ReportForm()
        {
            dataGridView.Dock = DockStyle.Fill;
            dataGridView.ReadOnly = true;
            dataGridView.AllowUserToAddRows = false;
            Controls.Add(dataGridView);
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = reportXml.ReportName;
            dataGridView.DataSource = report_table;
            // Строки итогов (CalculatedFields) стоят после строк данных: каждая подписана своим именем.
            int first = dataGridView.Rows.Count - reportXml.CalculatedFields.Count;
            for (int i = 0; i < reportXml.CalculatedFields.Count; i++)
                dataGridView.Rows[first + i].HeaderCell.Value = reportXml.CalculatedFields[i].FieldsName;
            dataGridView.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
            base.OnLoad(e);
        }
    }
}
