using System;
using System.Data;
using System.Windows.Forms;

namespace ReportGeneration
{
    /// <summary>
    /// Окно отчета: таблица report_table под именем отчета reportXml.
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
            base.OnLoad(e);
        }
    }
}
