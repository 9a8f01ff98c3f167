/*
 * Looks up a stored report definition by name, adjusts its query data and runs it to get the
 * report table. Every method follows the same order: set ReportName, load the definition with
 * GetReportFromBD, change Query_Data, call GetReportXML, then apply type-specific steps to
 * ReportFB.Data_table. GeneraitReport shows the table in a modal ReportForm. The other three
 * methods hand the table back through a ref parameter and show nothing. A failed load or fetch
 * shows a message box and returns false, leaving the caller's table as it was.
 */
using System;
using System.Collections.Generic;
using DBShell;
using System.Data;
using System.Windows.Forms;
using static DBShell.Translator;
using SyvoLio;

namespace ReportGeneration
{
    /// <summary>
    /// Has no fields. Each call builds its own ReportXML and ReportFromBD, so calls share no state
    /// through this class.
    /// </summary>
    public class Report
    {
        //вариант - сформировать отчет по имени. 
        // Остальные исходные данные (столбцы,условия и т.д.) должны быть перечислены в форме от отчета
        public bool GeneraitReport(string DBName, string ReportName)
        {
            // ReportName is set first because GetReportFromBD receives only this object. Its false
            // result ("no report with this name in the DB") ends the call.
            ReportXML Report = new ReportXML();
            Report.ReportName = ReportName;
            if (!ReportFromBD.GetReportFromBD(Report))
            {
                MessageBox.Show("Отчета с таким именем нет в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            ReportFromBD ReportFB = new ReportFromBD();
            // GetReportXML runs on the same ReportXML that GetReportFromBD loaded. The resulting
            // table is read afterwards from ReportFB.Data_table.
            if (!ReportFB.GetReportXML(Report))
            {
                MessageBox.Show("Ошибка при получении отчета", "Ошибка", MessageBoxButtons.OK);
                return false;
            }

            // The check is an exact, case-sensitive string comparison against two TypeOfReport
            // names. Any other type, for example Диаграмма_Ганта, gets neither step and is used as
            // GetReportXML left it. Column names are set before calculated fields are added.
            if (Report.ReportType == "Таблица")
            {
                ReportFB.SetColumnNameFromReport(Report);
                ReportFB.AddCalculatedFieldsFromReport(Report);
            }
            if (Report.ReportType == "Сводная_таблица")
            {
                ReportFB.SummaryTableFromReport(Report);
            }
            ReportForm ReportForm = new ReportForm();
            ReportForm.report_table = ReportFB.Data_table;
            ReportForm.reportXml = Report;
            // ShowDialog blocks until the form closes. Only then are the table references dropped
            // and the form disposed, so nothing keeps the table after this call.
            ReportForm.ShowDialog();
            ReportForm.report_table = null;
            ReportFB.Data_table = null;
            ReportForm.Dispose();
            ReportFB = null;
            return true;
        }

        /// <summary>
        /// Adds the caller's conditions and parameters to the stored ones rather than replacing
        /// them. It shows no form and returns the table through Data_table, which is assigned only
        /// on success.
        /// </summary>
        public bool GeneraitReportWithCondition(ref DataTable Data_table, string ReportName, List<string> Params, List<Condition> WhereCondition)
        {
            ReportXML Report = new ReportXML();
            Report.ReportName = ReportName;
            if (!ReportFromBD.GetReportFromBD(Report))
            {
                MessageBox.Show("Отчета с таким именем нет в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }

            if (WhereCondition != null)
            {
                foreach (Condition item in WhereCondition)
                {
                    // A condition gets Union "and" whenever the list already has an entry.
                    // Example: stored list empty and caller passes [a, b] gives a its own Union
                    // and b "and". With one stored condition, both a and b get "and". The passed
                    // Condition objects themselves are changed.
                    if (Report.Query_Data.WhereCondition.Count > 0)
                    {
                        item.Union = "and";
                    }
                    Report.Query_Data.WhereCondition.Add(item);
                }
            }
            if (Params != null)
            {
                foreach (string item in Params)
                {
                    // Parameters are appended after the stored ones, in the order given.
                    Report.Query_Data.Parameters.Add(item);
                }
            }
            ReportFromBD ReportFB = new ReportFromBD();
            if (!ReportFB.GetReportXML(Report))
            {
                MessageBox.Show("Ошибка при получении отчета", "Ошибка", MessageBoxButtons.OK);
                return false;
            }

            if (Report.ReportType == "Таблица")
            {
                ReportFB.SetColumnNameFromReport(Report);
                ReportFB.AddCalculatedFieldsFromReport(Report);
            }
            if (Report.ReportType == "Сводная_таблица")
            {
                ReportFB.SummaryTableFromReport(Report);
            }
            Data_table = ReportFB.Data_table;
            return true;
        }
        /// <summary>
        /// Folds the stored joins into the main table text according to TableName, then appends
        /// grouping fields and conditions to the stored ones. A null argument leaves that part of
        /// the definition unchanged.
        /// </summary>
        public bool GeneraitReportWithJoinCondition(ref DataTable Data_table, string ReportName, List<string> GroupFields, List<Condition> WhereCondition, List<string> TableName)
        {
            ReportXML Report = new ReportXML();
            Report.ReportName = ReportName;
            if (!ReportFromBD.GetReportFromBD(Report))
            {
                MessageBox.Show("Отчета с таким именем нет в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            //пробуем добавить внешние соединения в запрос:
            if (TableName != null)
            {
                // A single "ALL" entry makes every join a LEFT JOIN. Example: MainTable[0] "A",
                // JoinTable ["B"], JoinCondition ["A.id=B.id"] gives "A LEFT JOIN B ON A.id=B.id".
                if (TableName.Count == 1 && TableName[0] == "ALL")
                {
                    for (int i = 0; i < Report.Query_Data.JoinTable.Count; i++)
                    {
                        string join_table = Report.Query_Data.JoinTable[i];//название таблицы соединения
                        // JoinCondition is read with the same index as JoinTable, so it needs an
                        // entry for each join table.
                        Report.Query_Data.MainTable[0] += " LEFT JOIN " + join_table + " ON " + Report.Query_Data.JoinCondition[i];
                    }
                }
                else
                {
                    for (int j = 0; j < Report.Query_Data.JoinTable.Count; j++)
                    {
                        string join_table = Report.Query_Data.JoinTable[j];//название таблицы соединения
                        //если join_table не содержится в TableName, то считаем, что все, что не содержится в TableName грузим 
                        //путем правого соединения. все что имеется - левым соединением
                        if (!TableName.Contains(join_table))//название таблицы которая не была включена в TableName - значит это таблица
                        //доп. соединений. все, что содержится в TableName - следует грузить
                        {
                            Report.Query_Data.MainTable[0] += " RIGHT JOIN " + join_table + " ON " + Report.Query_Data.JoinCondition[j];
                        }
                        else//все что имеется в TableName - грузим при помощи обычного соединения
                        {
                            Report.Query_Data.MainTable[0] += " LEFT JOIN " + join_table + " ON " + Report.Query_Data.JoinCondition[j];
                        }
                    }
                }
                // Once the joins are written into the MainTable[0] text, the join lists are
                // emptied, so each join remains only in that text.
                Report.Query_Data.JoinTable.Clear();
                Report.Query_Data.JoinCondition.Clear();
            }
            //пробуем добавить группировку:
            if (GroupFields != null)
            {
                // Grouping fields are appended to the stored grouping, not substituted for it.
                foreach (string item in GroupFields)
                {
                    Report.Query_Data.Group.Add(item);
                }
            }
            //пробуем добавить условия запроса:
            if (WhereCondition != null)
            {
                foreach (Condition item in WhereCondition)
                {
                    // Same Union rule as in GeneraitReportWithCondition: only a condition added to
                    // an empty list keeps its own Union.
                    if (Report.Query_Data.WhereCondition.Count > 0)
                    {
                        item.Union = "and";
                    }
                    Report.Query_Data.WhereCondition.Add(item);
                }
            }
            ReportFromBD ReportFB = new ReportFromBD();
            if (!ReportFB.GetReportXML(Report))
            {
                MessageBox.Show("Ошибка при получении отчета", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            if (Report.ReportType == "Таблица")
            {
                ReportFB.SetColumnNameFromReport(Report);
                ReportFB.AddCalculatedFieldsFromReport(Report);
            }
            if (Report.ReportType == "Сводная_таблица")
            {
                ReportFB.SummaryTableFromReport(Report);
            }
            Data_table = ReportFB.Data_table;
            return true;
        }
        /// <summary>
        /// Unlike the other methods, each non-null argument replaces the stored part instead of
        /// extending it. A null argument keeps the stored value, and an empty list clears it.
        /// </summary>
        public bool GeneraitReportWithAllCondition(ref DataTable Data_table, string ReportName, string TableName, List<string> Params, List<string> OrderFields, List<string> GroupFields, List<Condition> WhereCondition, List<string> HavingParams)
        {
            ReportXML Report = new ReportXML();
            Report.ReportName = ReportName;
            if (!ReportFromBD.GetReportFromBD(Report))
            {
                MessageBox.Show("Отчета с таким именем нет в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            if (TableName != null)
            {
                // The given table replaces MainTable[0] and the stored joins are dropped, so the
                // query uses that table alone.
                Report.Query_Data.MainTable[0] = TableName;
                Report.Query_Data.JoinTable.Clear();
                Report.Query_Data.JoinCondition.Clear();
            }
            if (Params != null)
            {
                Report.Query_Data.Parameters.Clear();
                foreach (string item in Params)
                {
                    Report.Query_Data.Parameters.Add(item);
                }
            }
            if (GroupFields != null)
            {
                Report.Query_Data.Group.Clear();
                foreach (string item in GroupFields)
                {
                    Report.Query_Data.Group.Add(item);
                }
            }
            if (OrderFields != null)
            {
                Report.Query_Data.Order.Clear();
                foreach (string item in OrderFields)
                {
                    Report.Query_Data.Order.Add(item);
                }
            }
            if (WhereCondition != null)
            {
                Report.Query_Data.WhereCondition.Clear();
                foreach (Condition item in WhereCondition)
                {
                    // After the Clear above, the first passed condition keeps its own Union and
                    // every later one gets "and". Example: [a, b, c] gives b and c "and".
                    if (Report.Query_Data.WhereCondition.Count > 0)
                    {
                        item.Union = "and";
                    }
                    Report.Query_Data.WhereCondition.Add(item);
                }
            }
            if (HavingParams != null)
            {
                // HAVING is set up before GetReportXML runs. Nothing in this method resets it
                // afterwards.
                HAVING.Params(HavingParams.ToArray());
                HAVING.Activate();
            }
            ReportFromBD ReportFB = new ReportFromBD();
            if (!ReportFB.GetReportXML(Report))
            {
                MessageBox.Show("Ошибка при получении отчета", "Ошибка", MessageBoxButtons.OK);
                return false;
            }

            if (Report.ReportType == "Таблица")
            {
                ReportFB.SetColumnNameFromReport(Report);
                ReportFB.AddCalculatedFieldsFromReport(Report);
            }
            if (Report.ReportType == "Сводная_таблица")
            {
                ReportFB.SummaryTableFromReport(Report);
            }
            // Data_table is replaced only on this success path.
            Data_table = ReportFB.Data_table;
            return true;    
        }
    }
}
