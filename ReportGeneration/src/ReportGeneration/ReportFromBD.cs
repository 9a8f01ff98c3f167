/*
 * Builds report queries over tables described by metadata objects, runs them through the static
 * DBShell Translator, reshapes the results and stores report definitions as XML.
 * GetAllObjectsFromBD loads the metadata objects and fills the shared GUID-to-table map that
 * GetReport later uses to turn reference props into joins. GetReport converts grid rows into
 * select, join, where, order and group lists, copies them into a ReportXML through FillReportXml,
 * and fills Data_table; GetReportXML reruns such a stored query. After a query,
 * SetColumnNameFromReport must run before AddCalculatedFieldsFromReport, while
 * SummaryTableFromReport needs the unrenamed fieldsN columns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Data;
using System.Xml;
using DBShell;               // для работы с бд
using WorkWithBD;           // для взаимодействия с объектами метаданных
using SyvoLio;          // для преобразования объекта в xml
using Condition = DBShell.Translator.Condition;

namespace ReportGeneration
{
    /// <summary>
    /// Instances hold state only in Data_table, so the query methods and the post-processing
    /// methods must be called on the same instance; the static members work only with the
    /// Translator connection and the GUID map.
    /// </summary>
    public class ReportFromBD
    {
        /// <summary>
        /// Result of the last query. GetReport and GetReportXML replace it, with null when
        /// SelectTable returns null. SetColumnNameFromReport and AddCalculatedFieldsFromReport
        /// change it in place, and SummaryTableFromReport swaps in a new pivoted table.
        /// </summary>
        public DataTable Data_table;
        
        public ReportFromBD()
        {
            // Starts as an empty table, so the field is not null before the first query runs.
            Data_table = new DataTable();
        }
        
        
        // для работы с БД
        public static bool OpenConnect(string DBName)           // открыть соединение
        {
            // Opens only when the shared Translator connection is not already open, so repeated
            // calls reuse one connection. The result is read back from Translator.DBState after
            // OpenConnection: true when the state is Open, false when the open attempt left it in
            // any other state.
            if (Translator.DBState != ConnectionState.Open)
            {
                Translator.OpenConnection();
                // OpenConnection gives no result here, so the state is checked again to tell
                // success from failure.
                if (Translator.DBState != ConnectionState.Open)
                {
                    return false;
                }
                return true;
            }
            return true;
        }
        
        public void CloseConnect()                             // закрыть соединение
        {
            // Closes the static Translator connection, which every instance and the static methods
            // share, so a later query needs OpenConnect again.
            Translator.CloseConnection();
        }
        //*************************/
        
        
        // для изъятия метаданных из базы, создания на их основе объектов метаданных
        public static void GetAllObjectsFromBD(List<object> object_list, string DBName)     // получение объектов из базы
        {
            DataTable table = new DataTable();
            // The list is cleared before the connection check, so a failed open leaves the caller
            // with an empty list rather than objects from an earlier call.
            object_list.Clear();
            // открытие соединения
            if (!OpenConnect(DBName))
            {
                return;
            }
            // получение таблицы с объектами метаданных из базы
            table = Translator.SelectTable("MetaObjects", new string[] { "*" });
            //---------------/
            // заполнение словаря соответствия GUID объекта и имени его таблицы
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // First pass over the MetaObjects rows: column 3 is read as the XML definition and
                // column 4 as the object's GUID. The map is filled for every row before any object
                // is built in the second pass, so GetReport can later resolve references to any
                // table listed there. A column 4 value that is not a GUID makes the Guid
                // constructor throw FormatException.
                XmlDocument xmlRead = new XmlDocument();
                xmlRead.LoadXml(table.Rows[i][3].ToString());
                Guid guidRead = new Guid(table.Rows[i][4].ToString());
                System.Xml.XmlElement elem_mo = null;
                // Only direct children of the root are checked for a TableName element. The
                // foreach casts each child to XmlElement, so a comment or text node among them
                // throws InvalidCastException.
                foreach (XmlElement n in xmlRead.DocumentElement.ChildNodes)
                {
                    if (n.Name == "TableName")
                    {
                        elem_mo = n;
                        break;
                    }
                }
                // Rows without a direct TableName child get no map entry. The key is
                // guidRead.ToString(), the lowercase hyphenated form, so a lookup must pass a GUID
                // string in that same form to find it.
                if (elem_mo != null)
                {
                    string tablename = xmlRead.DocumentElement.GetElementsByTagName("TableName")[0].InnerText;
                    WorkWithBD.GuidToNameDictionary.GuidToName.Add(guidRead.ToString(), tablename);
                }
            }
            //--------------/
            // добавление в список всех объектов метаданных, полученных из базы
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Second pass: the same XML is parsed again and column 1 chooses the object class,
                // "1" giving Book and "2" giving Document. Rows with any other code are skipped
                // and never reach object_list.
                XmlDocument xmlRead = new XmlDocument();
                xmlRead.LoadXml(table.Rows[i][3].ToString());
                object objectMO = null;
                if (table.Rows[i][1].ToString() == "1")
                {
                    objectMO = new Book();
                }
                if (table.Rows[i][1].ToString() == "2")
                {
                    objectMO = new Document();
                }
                if (objectMO != null)
                {
                    // XMLToAnyType fills the fresh object from the XML definition. The object is
                    // added only after that, so a conversion exception leaves object_list holding
                    // the rows converted so far.
                    SyvoLio.ConvertTypeToXML.XMLToAnyType(objectMO, xmlRead);
                    object_list.Add(objectMO);
                }
            }
            //----------------/
        }
        //*************************************************************************/
        
        
        // для составления запросов и изъятия данных из бд для формирования таблиц в отчетах
        public bool GetReport(TypeOfReport type_of_report, object[,] object_array, DataGridViewRowCollection row_collection, List<string[]> list_calculated_fields, ReportXML reportXml)
        {
            // Returns false when an object lacks a Data or TableName property, when the query
            // yields null, or when type_of_report is none of the three handled values. It returns
            // true only after SelectTable gives a table.
            PropertyInfo pi;
            Data данные;
            string TableName;

            int RowColCount = row_collection.Count;
            // object_array is read as an n×2 array whose column 0 holds the metadata objects, so
            // half its total Length is the row count: a 3×2 array has Length 6 and gives count 3.
            // Column 1 is not read here.
            int count = object_array.Length / 2;
            // JoinTable and JoinCond are parallel lists of tables already joined and their ON
            // conditions, and they are the lists passed to SelectTable.
            // JoinTable1/JoinCond1/JoinTable2 hold table-part joins whose owner table was not yet
            // reachable, with the owner in JoinTable2 at the same index.
            // JoinTable3/JoinCond2/JoinTable4 hold reference joins deferred the same way,
            // JoinTable3 being the referenced table and JoinTable4 the referencing one.
            List<string> JoinTable = new List<string>();
            List<Condition> JoinCond = new List<Condition>();
            List<string> JoinTable1 = new List<string>();
            List<Condition> JoinCond1 = new List<Condition>();
            List<string> JoinTable2 = new List<string>();
            List<string> JoinTable3 = new List<string>();
            List<Condition> JoinCond2 = new List<Condition>();
            List<string> JoinTable4 = new List<string>();
            List<string> MainTable = new List<string>();            // основной объект метаданных для запроса
            List<Condition> WhereCond = new List<Condition>();      // параметры уловия запроса
            List<string> ParamsForSelect = new List<string>();
            List<string> ParamsForOrder = new List<string>();
            List<string> ParamsForGroup = new List<string>();
            List<string> formulas = new List<string>();
            ParamsForGroup.Clear();
            for (int i = 0; i < count; i++)
            {
                // The objects are reached only through reflection: each must have a Data property
                // holding a Data instance and a string TableName property. If either property is
                // missing, the method returns false before anything is sent to the database; a
                // Data property of another type makes the cast throw.
                object MO = object_array[i, 0];
                pi = MO.GetType().GetProperty("Data");
                if (pi != null)
                {
                    данные = (Data)pi.GetValue(MO, null);
                }
                else
                {
                    return false;
                }
                pi = MO.GetType().GetProperty("TableName");
                if (pi != null)
                {
                    TableName = (string)pi.GetValue(MO, null);
                }
                else
                {
                    return false;
                }
                // Only the first object's table becomes MainTable[0], the FROM table that all
                // later join decisions are measured against.
                if (i == 0)
                {
                    MainTable.Add(TableName);
                }
                // Every grid row is checked against each object, and a row is handled only in the
                // iteration whose TableName equals its Cells[0] text. Cells[0] and Cells[1] must
                // be non-null, since ToString is called on them directly.
                for (int j = 0; j < RowColCount; j++)
                {
                    if (row_collection[j].Cells[0].Value.ToString() == TableName)
                    {
                        string FieldsName = row_collection[j].Cells[1].Value.ToString();
                        // A field name with no '#' that does not contain the table's own name
                        // belongs to the object's table itself. Any other name must have the form
                        // table#field, naming a field of a table part: for "P#Qty" the else branch
                        // selects P.Qty and joins P. A name that contains TableName but no '#'
                        // also reaches that branch, where arrys[1] throws
                        // IndexOutOfRangeException.
                        if (!FieldsName.Contains(TableName) && !FieldsName.Contains("#"))      // если выбранное поле есть в основном объекте метаданных, то...
                        {
                            // In a plain table, grid column 4 holds the function choice. "Нет"
                            // selects the field as it is, "Есть" selects it and adds it to GROUP
                            // BY, and any other text is used as an SQL function wrapped around it;
                            // SUM on T.F in grid row 2 gives "SUM(T.F) as fields2". Column 3 only
                            // switches ORDER BY on or off: every value except "Не учитывать" adds
                            // the field, and the value itself is not passed on.
                            if (type_of_report == TypeOfReport.Таблица)
                            {
                                if (row_collection[j].Cells[4].Value.ToString() == "Нет")
                                {
                                    // The alias uses the grid row index j, so the result column
                                    // for grid row j is named fieldsj. SetColumnNameFromReport and
                                    // SummaryTableFromReport rely on that numbering matching the
                                    // fields_row indices.
                                    ParamsForSelect.Add(TableName + "." + FieldsName + " as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(TableName + "." + FieldsName);
                                    }
                                }
                                else if (row_collection[j].Cells[4].Value.ToString() == "Есть")
                                {
                                    ParamsForGroup.Add(TableName + "." + FieldsName);
                                    ParamsForSelect.Add(TableName + "." + FieldsName + " as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(TableName + "." + FieldsName);
                                    }
                                }
                                else
                                {
                                    ParamsForSelect.Add(row_collection[j].Cells[4].Value.ToString() + "(" + TableName + "." + FieldsName + ") as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(row_collection[j].Cells[4].Value.ToString() + "(" + TableName + "." + FieldsName + ")");
                                    }
                                }
                                // Column 5 holds a free-text WHERE condition for this field. The
                                // first condition added gets no Union and every later one gets
                                // "and", so all field filters must hold together.
                                if (row_collection[j].Cells[5].Value != null && row_collection[j].Cells[5].Value.ToString() != "")
                                {
                                    Condition Condition1 = new Condition(row_collection[j].Cells[5].Value.ToString());
                                    if (WhereCond.Count > 0)
                                    {
                                        Condition1.Union = "and";
                                    }
                                    WhereCond.Add(Condition1);
                                }
                            }
                            // In a pivot table the columns shift: column 5 is the placement and
                            // column 6 the aggregate, while column 4 holds the condition. Fields
                            // placed anywhere but "В центре" become grouped headers, and "В
                            // центре" fields are the aggregated cell values; COUNT on T.F in grid
                            // row 1 gives "COUNT(T.F) as fields1". Column 5 must be non-null here
                            // because ToString is called on it without a check.
                            if (type_of_report == TypeOfReport.Сводная_таблица)
                            {
                                if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                {
                                    ParamsForOrder.Add(TableName + "." + FieldsName);
                                }
                                if (row_collection[j].Cells[5].Value.ToString() != "В центре")
                                {
                                    // Grouping by every header field gives one result row per
                                    // header combination, which SummaryTableFromReport later
                                    // spreads into pivot cells.
                                    ParamsForSelect.Add(TableName + "." + FieldsName + " as fields" + j.ToString());
                                    ParamsForGroup.Add(TableName + "." + FieldsName);
                                }
                                else
                                { 
                                    ParamsForSelect.Add(row_collection[j].Cells[6].Value.ToString() + "(" + TableName + "." + FieldsName + ") as fields" + j.ToString());
                                }
                                if (row_collection[j].Cells[4].Value != null && row_collection[j].Cells[4].Value.ToString() != "")
                                {
                                    Condition Condition2 = new Condition(row_collection[j].Cells[4].Value.ToString());
                                    if (WhereCond.Count > 0)
                                    {
                                        Condition2.Union = "and";
                                    }
                                    WhereCond.Add(Condition2);
                                }
                            }
                        }
                        else
                        {
                            // Only the first two pieces of the split are used: the part table name
                            // and its field.
                            string[] arrys = FieldsName.Split('#');
                            string TableName1 = arrys[0];
                            string FieldsName1 = arrys[1];
                            if (type_of_report == TypeOfReport.Таблица)
                            {
                                if (row_collection[j].Cells[4].Value.ToString() == "Нет")
                                {
                                    ParamsForSelect.Add(TableName1 + "." + FieldsName1 + " as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(TableName1 + "." + FieldsName1);
                                    }
                                }
                                else if (row_collection[j].Cells[4].Value.ToString() == "Есть")
                                {
                                    ParamsForGroup.Add(TableName1 + "." + FieldsName1);
                                    ParamsForSelect.Add(TableName1 + "." + FieldsName1 + " as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(TableName1 + "." + FieldsName1);
                                    }
                                }
                                else
                                {
                                    ParamsForSelect.Add(row_collection[j].Cells[4].Value.ToString() + "(" + TableName1 + "." + FieldsName1 + ") as fields" + j.ToString());
                                    if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                    {
                                        ParamsForOrder.Add(row_collection[j].Cells[4].Value.ToString() + "(" + TableName1 + "." + FieldsName1 + ")");
                                    }
                                }
                                if (row_collection[j].Cells[5].Value != null && row_collection[j].Cells[5].Value.ToString() != "")
                                {
                                    Condition Condition3 = new Condition(row_collection[j].Cells[5].Value.ToString());
                                    if (WhereCond.Count > 0)
                                    {
                                        Condition3.Union = "and";
                                    }
                                    WhereCond.Add(Condition3);
                                }
                            }
                            if (type_of_report == TypeOfReport.Сводная_таблица)
                            {
                                if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                                {
                                    ParamsForOrder.Add(TableName1 + "." + FieldsName1);
                                }
                                if (row_collection[j].Cells[5].Value.ToString() != "В центре")
                                {
                                    ParamsForSelect.Add(TableName1 + "." + FieldsName1 + " as fields" + j.ToString());
                                    ParamsForGroup.Add(TableName1 + "." + FieldsName1);
                                }
                                else
                                {
                                    ParamsForSelect.Add(row_collection[j].Cells[6].Value.ToString() + "(" + TableName1 + "." + FieldsName1 + ") as fields" + j.ToString());
                                }
                                if (row_collection[j].Cells[4].Value != null && row_collection[j].Cells[4].Value.ToString() != "")
                                {
                                    Condition Condition3 = new Condition(row_collection[j].Cells[4].Value.ToString());
                                    if (WhereCond.Count > 0)
                                    {
                                        Condition3.Union = "and";
                                    }
                                    WhereCond.Add(Condition3);
                                }
                            }

                            // A table part is joined once, on owner.ID = part.FORKEY, however many
                            // of its fields are chosen. If the owner table is MainTable[0] or
                            // already joined, the join goes straight into JoinTable; otherwise it
                            // is parked in JoinTable1, with its owner in JoinTable2, and resolved
                            // after all objects are processed. For example, main table A and field
                            // A_P#X give JoinTable [A_P] with A.ID = A_P.FORKEY.
                            if (!JoinTable.Contains(TableName1) && !JoinTable1.Contains(TableName1))      // если присоединяемая таблица ещё не учтена, то...
                            {
                                if (JoinTable.Contains(TableName) || MainTable[0] == TableName)
                                {
                                    JoinTable.Add(TableName1);
                                    // The condition is created empty and its sides are set
                                    // afterwards: Left is the owner's ID and Right the part's
                                    // FORKEY.
                                    Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                    Condition1.Left = TableName + ".ID";
                                    Condition1.relation = ExpressionRelation.Равно;
                                    Condition1.Right = TableName1 + ".FORKEY";
                                    JoinCond.Add(Condition1);
                                }
                                else
                                {
                                    JoinTable1.Add(TableName1);
                                    Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                    Condition1.Left = TableName + ".ID";
                                    Condition1.relation = ExpressionRelation.Равно;
                                    Condition1.Right = TableName1 + ".FORKEY";
                                    JoinCond1.Add(Condition1);
                                    JoinTable2.Add(TableName);
                                }
                            }
                        }
                    }
                }

                foreach (Prop prop in данные.Props)                                                            // здесь находятся Ссылки
                {
                    // Only props of type "Ссылка" produce joins. The referenced GUID is mapped to
                    // a table name through the map filled by GetAllObjectsFromBD. If the map has
                    // no entry, the name matches no object below (for a Dictionary a miss yields
                    // null), and the prop adds no join.
                    if (prop.DataType == "Ссылка")
                    {
                        string referenceTableName = "";
                        WorkWithBD.GuidToNameDictionary.GuidToName.TryGetValue(prop.ReferenceObjectGuid, out referenceTableName);
                        string objectTableName = "";
                        // The referenced table is joined only when it belongs to one of the
                        // report's own objects. The loop stops at the first object with that
                        // table, and objects without a TableName property count as "".
                        for (int j = 0; j < count; j++)
                        {
                            MO = object_array[j, 0];
                            pi = MO.GetType().GetProperty("TableName");
                            if (pi != null)
                            {
                                objectTableName = pi.GetValue(object_array[j, 0], null).ToString();
                            }
                            else
                            {
                                objectTableName = "";
                            }
                            if (objectTableName == referenceTableName)
                            {
                                // When the referenced table is not the main table, the ON
                                // condition is referencing.column = referenced.ID. If the
                                // referencing table is neither main nor joined yet, the join
                                // cannot be attached now: it is deferred into
                                // JoinTable3/JoinTable4, unless the referenced table is already
                                // joined, in which case the referencing table is joined instead.
                                // When the referencing table is already reachable, the referenced
                                // table is joined to it.
                                if (MainTable[0] != objectTableName)
                                {
                                    Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                    Condition1.Left = TableName + "." + prop.ColumnName;
                                    Condition1.relation = ExpressionRelation.Равно;
                                    Condition1.Right = objectTableName + ".ID";
                                    if (!JoinTable.Contains(TableName) && MainTable[0] != TableName)
                                    {
                                        if (!JoinTable.Contains(objectTableName))
                                        {
                                            JoinTable3.Add(objectTableName);
                                            JoinCond2.Add(Condition1);
                                            JoinTable4.Add(TableName);
                                        }
                                        else
                                        {
                                            JoinTable.Add(TableName);
                                            JoinCond.Add(Condition1);
                                        }
                                    }
                                    else
                                    {
                                        JoinTable.Add(objectTableName);
                                        JoinCond.Add(Condition1);
                                    }
                                }
                                else
                                {
                                    // The reference points at the main table, so the referencing
                                    // table is joined with main.ID = referencing.column, which
                                    // reaches it from the FROM table directly.
                                    JoinTable.Add(TableName);
                                    Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                    Condition1.Left = objectTableName + ".ID";
                                    Condition1.relation = ExpressionRelation.Равно;
                                    Condition1.Right = TableName + "." + prop.ColumnName;
                                    JoinCond.Add(Condition1);
                                }
                                break;
                            }
                        }
                    }
                }
                // Reference props of table parts follow the same rules, with TableName switched to
                // the part's own table so the ON condition names the part's column.
                foreach (TablePart tp in данные.TableParts)
                {
                    TableName = tp.TableName;
                    foreach (Prop prop in tp.Props)
                    {
                        if (prop.DataType == "Ссылка")
                        {
                            string referenceTableName = "";
                            WorkWithBD.GuidToNameDictionary.GuidToName.TryGetValue(prop.ReferenceObjectGuid, out referenceTableName);
                            string objectTableName = "";
                            for (int j = 0; j < count; j++)
                            {
                                MO = object_array[j, 0];
                                pi = MO.GetType().GetProperty("TableName");
                                if (pi != null)
                                {
                                    objectTableName = pi.GetValue(object_array[j, 0], null).ToString();
                                }
                                else
                                {
                                    objectTableName = "";
                                }
                                if (objectTableName == referenceTableName)
                                {
                                    if (MainTable[0] != objectTableName)
                                    {
                                        Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                        Condition1.Left = TableName + "." + prop.ColumnName;
                                        Condition1.relation = ExpressionRelation.Равно;
                                        Condition1.Right = objectTableName + ".ID";
                                        if (!JoinTable.Contains(TableName) && MainTable[0] != TableName)
                                        {
                                            if (!JoinTable.Contains(objectTableName))
                                            {
                                                JoinTable3.Add(objectTableName);
                                                JoinCond2.Add(Condition1);
                                                JoinTable4.Add(TableName);
                                            }
                                            else
                                            {
                                                JoinTable.Add(TableName);
                                                JoinCond.Add(Condition1);
                                            }
                                        }
                                        else
                                        {
                                            JoinTable.Add(objectTableName);
                                            JoinCond.Add(Condition1);
                                        }
                                    }
                                    else
                                    {
                                        JoinTable.Add(TableName);
                                        Condition Condition1 = new Condition("", "", ExpressionRelation.Равно);
                                        Condition1.Left = objectTableName + ".ID";
                                        Condition1.relation = ExpressionRelation.Равно;
                                        Condition1.Right = TableName + "." + prop.ColumnName;
                                        JoinCond.Add(Condition1);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // создание ключей между таблицами
            for (int i = 0; i < JoinTable3.Count; i++)
            {
                // Deferred reference joins are resolved in one pass, in the order they were found,
                // each with its stored condition. If only the referencing table is reachable, the
                // referenced one is joined; if only the referenced one is reachable, the
                // referencing one is joined. If both are reachable, the referencing table is
                // joined when the referenced one is a FROM table, and the referenced one is joined
                // otherwise.
                if (!JoinTable.Contains(JoinTable3[i]) && !MainTable.Contains(JoinTable3[i]))
                {
                    if (JoinTable.Contains(JoinTable4[i]) || MainTable.Contains(JoinTable4[i]))
                    {
                        JoinTable.Add(JoinTable3[i]);
                        JoinCond.Add(JoinCond2[i]);
                        continue;
                    }
                }
                if (!JoinTable.Contains(JoinTable4[i]) && !MainTable.Contains(JoinTable4[i]))
                {
                    if (JoinTable.Contains(JoinTable3[i]) || MainTable.Contains(JoinTable3[i]))
                    {
                        JoinTable.Add(JoinTable4[i]);
                        JoinCond.Add(JoinCond2[i]);
                        continue;
                    }
                }
                if (JoinTable.Contains(JoinTable4[i]) || MainTable.Contains(JoinTable4[i]))
                {
                    if (JoinTable.Contains(JoinTable3[i]) || MainTable.Contains(JoinTable3[i]))
                    {
                        if (MainTable.Contains(JoinTable3[i]))
                        {
                            JoinTable.Add(JoinTable4[i]);
                            JoinCond.Add(JoinCond2[i]);
                            continue;
                        }
                        JoinTable.Add(JoinTable3[i]);
                        JoinCond.Add(JoinCond2[i]);
                        continue;
                    }
                }
                // If neither side is reachable yet, the referencing table becomes an extra FROM
                // table and the referenced one is joined to it. An earlier entry is not revisited
                // when a later one makes it reachable.
                MainTable.Add(JoinTable4[i]);            // таблица, с которой начинается порядок запроса на сортировку, группировку
                JoinTable.Add(JoinTable3[i]);
                JoinCond.Add(JoinCond2[i]);
            }
            for (int i = 0; i < JoinTable1.Count; i++)
            {
                // Deferred table-part joins come last. An owner not in JoinTable is appended to
                // MainTable as an extra FROM table, and the part is then joined with its stored
                // owner.ID = part.FORKEY condition.
                if (!JoinTable.Contains(JoinTable2[i]))
                {
                    MainTable.Add(JoinTable2[i]);        // таблица, с которой начинается порядок запроса на сортировку, группировку
                }
                JoinTable.Add(JoinTable1[i]);
                JoinCond.Add(JoinCond1[i]);
            }
            //------------------/
            // добавление вычисляемых полей в запрос
            if (type_of_report == TypeOfReport.Таблица)
            {
                // Calculated fields exist only in plain tables. Their grid rows carry
                // "Вычисляемое_поле" in column 0 and the 1-based field number in column 1.
                // list_calculated_fields[n - 1] must hold at least five strings: first table,
                // first field, operation, second table and second field.
                for (int j = 0; j < RowColCount; j++)
                {
                    if (row_collection[j].Cells[0].Value.ToString() == "Вычисляемое_поле")
                    {
                        string formula = "(";
                        // Convert.ToInt32 must give a number from 1 to the list's size; 0 or a
                        // larger value makes the list index throw ArgumentOutOfRangeException.
                        int posit_calcul = System.Convert.ToInt32(row_collection[j].Cells[1].Value);
                        string[] strings = list_calculated_fields[posit_calcul - 1];
                        // Each operand is written as table.field, or is taken from the table#field
                        // form the same way as grid fields.
                        if (!strings[1].Contains(strings[0]) && !strings[1].Contains("#"))
                        {
                            formula = formula + strings[0] + "." + strings[1];
                        }
                        else
                        {
                            string[] arrays = strings[1].Split('#');
                            string FormTableName = arrays[0];
                            string FormFieldsName = arrays[1];
                            formula = formula + FormTableName + "." + FormFieldsName;
                        }
                        // The operation text picks the operator: {"T","A","Сумма","T","B"} gives
                        // the formula "(T.A+T.B)". Any other operation text puts no operator
                        // between the operands.
                        if (strings[2] == "Сумма")
                        {
                            formula = formula + "+";
                        }
                        if (strings[2] == "Умножение")
                        {
                            formula = formula + "*";
                        }
                        if (strings[2] == "Деление")
                        {
                            formula = formula + "/";
                        }
                        if (strings[2] == "Вычитание")
                        {
                            formula = formula + "-";
                        }
                        if (!strings[4].Contains(strings[3]) && !strings[4].Contains("#"))
                        {
                            formula = formula + strings[3] + "." + strings[4];
                        }
                        else
                        {
                            string[] arrays = strings[4].Split('#');
                            string FormTableName = arrays[0];
                            string FormFieldsName = arrays[1];
                            formula = formula + FormTableName + "." + FormFieldsName;
                        }
                        if (row_collection[j].Cells[3].Value.ToString() != "Не учитывать")
                        {
                            // Ordering uses the select alias calculatedN rather than the formula
                            // text.
                            ParamsForOrder.Add("calculated" + posit_calcul.ToString());
                        }
                        formula += ")";
                        // formulas[n - 1] holds the formula of calculated field n.
                        while (formulas.Count < posit_calcul)
                        {
                            // Padding with null lets field numbers arrive in any order. If field 3
                            // comes first, formulas becomes [null, null, "(…)"], and fields 1 and
                            // 2 fill their slots later.
                            formulas.Add(null);
                        }
                        formulas[posit_calcul - 1] = formula;
                        // For calculated fields only "Нет" means no function. Any other column 4
                        // text is written as a function around the formula: AVG gives
                        // "AVG((T.A+T.B)) as calculated1".
                        if (row_collection[j].Cells[4].Value.ToString() == "Нет")
                        {
                            ParamsForSelect.Add(formula + " as calculated" + posit_calcul.ToString());
                        }
                        else
                        {
                            ParamsForSelect.Add(row_collection[j].Cells[4].Value.ToString() + "(" + formula + ") as calculated" + posit_calcul.ToString());
                        }
                        if (row_collection[j].Cells[5].Value != null && row_collection[j].Cells[5].Value.ToString() != "")
                        {
                            Condition Условие4 = new Condition(row_collection[j].Cells[5].Value.ToString());
                            if (WhereCond.Count > 0)
                            {
                                Условие4.Union = "and";
                            }
                            WhereCond.Add(Условие4);
                        }
                    }
                }
                // A WHERE clause cannot refer to select aliases. Conditions that mention
                // calculatedN therefore have the alias replaced by the formula text, and the
                // condition is rebuilt from that string.
                for (int j = 0; j < WhereCond.Count; j++)
                {
                    Condition Cond = WhereCond[j];
                    if (Cond.ToString().Contains("calculated"))
                    {
                        string STR = Cond.ToString();
                        // From the last number down, so that calculated1 is not found inside calculated10.
                        for (int k = formulas.Count - 1; k >= 0; k--)
                        {
                            // Trace with ten fields: for "calculated10 > 5", k = 9 replaces the
                            // alias first, so by k = 0 the text no longer holds "calculated1".
                            // Numbers without a stored formula are left as written.
                            if (formulas[k] != null && STR.Contains("calculated" + (k + 1).ToString()))
                            {
                                STR = STR.Replace("calculated" + (k + 1).ToString(), formulas[k]);
                            }
                        }
                        WhereCond[j] = new Condition(STR);
                    }
                }
                //----------------/
                // организация запроса с параметрами: группировка, сортировка
                    Translator.OrderBy.Params(ParamsForOrder.ToArray());                                  // поля из таблиц, которые указал пользователь
                    // The order and group lists are handed to the static Translator and activated
                    // before SelectTable runs, so they are set up for this query even when empty.
                    // GetReportXML repeats the same steps from the stored lists.
                    Translator.OrderBy.Activate();
                    Translator.GroupBy.Params(ParamsForGroup.ToArray());
                    Translator.GroupBy.Activate();
                //----------------/

                FillReportXml(reportXml, MainTable, ParamsForSelect, JoinTable, JoinCond, WhereCond, ParamsForOrder, ParamsForGroup);
                // The query definition is written into reportXml before the select runs, so it is
                // filled even when the query fails. With no join conditions, the overload without
                // joins is used; MainTable may list several FROM tables after the deferred joins
                // above.
                if (JoinCond.Count == 0)
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), WhereCond.ToArray());
                }
                else
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), JoinTable, JoinCond, WhereCond.ToArray());
                }

                // A null result from SelectTable is taken as a failed query, and Data_table is
                // left null in that case.
                if (Data_table == null)
                {
                    return false;
                }
                return true;
            }

            // Pivot tables use the same query steps, but with no calculated fields and no alias
            // rewriting in the conditions.
            if (type_of_report == TypeOfReport.Сводная_таблица)
            {
                //----------------/
                // организация запроса с параметрами: группировка, сортировка
                    Translator.OrderBy.Params(ParamsForOrder.ToArray());                                  // поля из таблиц, которые указал пользователь
                    Translator.OrderBy.Activate();
                    Translator.GroupBy.Params(ParamsForGroup.ToArray());
                    Translator.GroupBy.Activate();
                //----------------/

                FillReportXml(reportXml, MainTable, ParamsForSelect, JoinTable, JoinCond, WhereCond, ParamsForOrder, ParamsForGroup);
                if (JoinCond.Count == 0)
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), WhereCond.ToArray());
                }
                else
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), JoinTable, JoinCond, WhereCond.ToArray());
                }

                if (Data_table == null)
                {
                    return false;
                }
                return true;
            }

            // For a Gantt chart the field loop above adds no select items or conditions, since it
            // fills them only for the other two types. This query is built from MainTable and the
            // joins alone; order and group are not set, and the definition is not written into
            // reportXml.
            if (type_of_report == TypeOfReport.Диаграмма_Ганта)
            {
                // организация запроса с параметрами
                if (JoinCond.Count == 0)
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), WhereCond.ToArray());
                }
                else
                {
                    Data_table = Translator.SelectTable(MainTable.ToArray(), ParamsForSelect.ToArray(), JoinTable, JoinCond, WhereCond.ToArray());
                }
                if (Data_table == null)
                {
                    return false;
                }
                return true;
            }
            // Any other report type runs no query and leaves Data_table unchanged.
            return false;
        }

        /// <summary>
        /// Static, so the value is shared by all instances. CompareName reads it, which lets that
        /// method serve as a one-argument predicate matching a Prop whose ColumnName equals it; set
        /// the field before each use.
        /// </summary>
        static string ColumnName_dop = "";
        private static bool CompareName(Prop item)
        {
            if (item.ColumnName == ColumnName_dop)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the main table, select, joined table, order and group lists to Query_Data. Join
        /// conditions are appended as their text and WHERE conditions as objects to the lists
        /// already there, so filling the same ReportXML twice adds the conditions again while the
        /// other parts are replaced.
        /// </summary>
        void FillReportXml(ReportXML reportXml, List<string> MainTableName, List<string> Params, List<string> JoinTableName, List<Condition> JoinCondition, List<Condition> WhereCondition,
            List<string> OrderParams, List<string> GroupParams)
        {
            reportXml.Query_Data.MainTable = MainTableName;
            reportXml.Query_Data.Parameters = Params;
            reportXml.Query_Data.JoinTable = JoinTableName;
            foreach (Condition item in JoinCondition)
            {
                reportXml.Query_Data.JoinCondition.Add(item.ToString());
            }
            foreach (Condition item in WhereCondition)
            {
                reportXml.Query_Data.WhereCondition.Add(item);
            }
            reportXml.Query_Data.Order = OrderParams;
            reportXml.Query_Data.Group = GroupParams;
        }

        /// <summary>
        /// Reruns a stored query without the grid. Order and group are restored on Translator,
        /// WHERE conditions are reused as stored, and join conditions are rebuilt from their text
        /// with the Condition(string) constructor. Only the three report type names below are
        /// accepted; any other returns false without querying.
        /// </summary>
        public bool GetReportXML(ReportXML reportXml)
        {
            List<Condition> JoinCond = new List<Condition>();
            List<Condition> WhereCond = new List<Condition>();
            if (reportXml.ReportType == "Таблица" ||  reportXml.ReportType == "Сводная_таблица" || reportXml.ReportType == "Диаграмма_Ганта")
            {
                // организация запроса с параметрами: группировка, сортировка
                Translator.OrderBy.Params(reportXml.Query_Data.Order.ToArray());
                Translator.OrderBy.Activate();
                Translator.GroupBy.Params(reportXml.Query_Data.Group.ToArray());
                Translator.GroupBy.Activate();
                //----------------/
                foreach (Condition item in reportXml.Query_Data.WhereCondition)
                {
                    WhereCond.Add(item);
                }
                foreach (string str in reportXml.Query_Data.JoinCondition)
                {
                    JoinCond.Add(new Condition(str));
                }

                // The choice of overload follows the stored join conditions, matching the check
                // GetReport makes on JoinCond.
                if (reportXml.Query_Data.JoinCondition.Count == 0)
                {
                    Data_table = Translator.SelectTable(reportXml.Query_Data.MainTable.ToArray(), reportXml.Query_Data.Parameters.ToArray(),
                        WhereCond.ToArray());
                }
                else
                {
                    Data_table = Translator.SelectTable(reportXml.Query_Data.MainTable.ToArray(), reportXml.Query_Data.Parameters.ToArray(), reportXml.Query_Data.JoinTable,
                        JoinCond, WhereCond.ToArray());
                }

                if (Data_table == null)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pivots Data_table. Fields placed "Вверху" supply column headers and fields placed
        /// "Сбоку" supply row headers; the first of each kind is the outer level and the second the
        /// inner level. Columns are found as fieldsN, so this must run before
        /// SetColumnNameFromReport renames them. Every other column of a matching source row
        /// becomes cell content.
        /// </summary>
        public void SummaryTableFromReport(ReportXML reportXml)
        {
            List<object> CenterFirst_union_list = new List<object>();
            List<object> CenterSecond_union_list = new List<object>();
            List<object> SideFirst_union_list = new List<object>();
            List<object> SideSecond_union_list = new List<object>();

            string CenterFirst_unionColumnName = "";
            string CenterSecond_unionColumnName = "";
            string SideFirst_unionColumnName = "";
            string SideSecond_unionColumnName = "";

            for (int i = 0; i < reportXml.fields_row.Count; i++)
            {
                if (reportXml.fields_row[i].Location == "Вверху")
                {
                    // Distinct values are collected in order of first appearance and compared with
                    // object Equals. A later field of the same placement goes to the second list,
                    // and a third one would overwrite the second column name and add its values to
                    // that same list. If the first field yields no rows, its list stays empty and
                    // the next field of that placement fills it instead.
                    if (CenterFirst_union_list.Count == 0)
                    {
                        CenterFirst_unionColumnName = "fields" + i.ToString();
                        for (int j = 0; j < Data_table.Rows.Count; j++)
                        {
                            if (!CenterFirst_union_list.Contains(Data_table.Rows[j]["fields" + i.ToString()]))
                            {
                                CenterFirst_union_list.Add(Data_table.Rows[j]["fields" + i.ToString()]);
                            }
                        }
                    }
                    else
                    {
                        CenterSecond_unionColumnName = "fields" + i.ToString();
                        for (int j = 0; j < Data_table.Rows.Count; j++)
                        {
                            if (!CenterSecond_union_list.Contains(Data_table.Rows[j]["fields" + i.ToString()]))
                            {
                                CenterSecond_union_list.Add(Data_table.Rows[j]["fields" + i.ToString()]);
                            }
                        }
                    }
                }

                if (reportXml.fields_row[i].Location == "Сбоку")
                {
                    if (SideFirst_union_list.Count == 0)
                    {
                        SideFirst_unionColumnName = "fields" + i.ToString();
                        for (int j = 0; j < Data_table.Rows.Count; j++)
                        {
                            if (!SideFirst_union_list.Contains(Data_table.Rows[j]["fields" + i.ToString()]))
                            {
                                SideFirst_union_list.Add(Data_table.Rows[j]["fields" + i.ToString()]);
                            }
                        }
                    }
                    else
                    {
                        SideSecond_unionColumnName = "fields" + i.ToString();
                        for (int j = 0; j < Data_table.Rows.Count; j++)
                        {
                            if (!SideSecond_union_list.Contains(Data_table.Rows[j]["fields" + i.ToString()]))
                            {
                                SideSecond_union_list.Add(Data_table.Rows[j]["fields" + i.ToString()]);
                            }
                        }
                    }
                }
            }

            // Four layouts follow, chosen by whether a second column level and a second row level
            // exist; exactly one of the four conditions holds.
            DataTable Data_table2 = new DataTable();
            if (CenterSecond_union_list.Count == 0 && SideSecond_union_list.Count == 0)
            {
                // Single column level and single row level: one read-only row header column, then
                // one column per distinct top value, named by its text. Two values with the same
                // text would make Columns.Add throw DuplicateNameException.
                DataColumn dataColumn = Data_table2.Columns.Add("Поле сбоку №1");
                dataColumn.ReadOnly = true;
                for (int i = 0; i < CenterFirst_union_list.Count; i++)
                {
                    Data_table2.Columns.Add(CenterFirst_union_list[i].ToString());
                }
                for (int j = 0; j < SideFirst_union_list.Count; j++)
                {
                    // Each row starts with only its header value; the other array entries are null
                    // and become DBNull in the row.
                    object[] elements = new object[CenterFirst_union_list.Count + 1];
                    elements[0] = SideFirst_union_list[j];
                    DataRow dr = Data_table2.Rows.Add(elements);
                    for (int i = 0; i < CenterFirst_union_list.Count; i++)
                    {
                        for (int k = 0; k < Data_table.Rows.Count; k++)
                        {
                            // Values are matched by their text. A cell collects every non-header
                            // value of the matching source row, each followed by "__", and the
                            // trailing two characters are then cut: remaining values 5 and 7 give
                            // "5__", then "5__7__", then "5__7". DBNull adds as empty text, so the
                            // first value starts the string.
                            if (Data_table.Rows[k][SideFirst_unionColumnName].ToString() == SideFirst_union_list[j].ToString()
                                    && Data_table.Rows[k][CenterFirst_unionColumnName].ToString() == CenterFirst_union_list[i].ToString())
                            {
                                for (int l = 0; l < Data_table.Columns.Count; l++)
                                {
                                    if (Data_table.Columns[l].ColumnName != SideFirst_unionColumnName && Data_table.Columns[l].ColumnName != CenterFirst_unionColumnName)
                                    {
                                        dr[i + 1] += Data_table.Rows[k][l].ToString() + "__";
                                    }
                                }
                                if (dr[i + 1] != null)
                                {
                                    dr[i + 1] = dr[i + 1].ToString().Substring(0, dr[i + 1].ToString().Length - 2);
                                }
                            }
                        }
                    }
                }
            }
            // Two column levels: one column per pair of top values, named outer__inner. With A and
            // B outer and x and y inner, the columns after the header are A__x, A__y, B__x, B__y.
            if (CenterSecond_union_list.Count != 0 && SideSecond_union_list.Count == 0)
            {
                DataColumn dataColumn = Data_table2.Columns.Add("Поле сбоку №1");
                dataColumn.ReadOnly = true;
                for (int i = 0; i < CenterFirst_union_list.Count; i++)
                {
                    for (int k = 0; k < CenterSecond_union_list.Count; k++)
                    {
                        Data_table2.Columns.Add(CenterFirst_union_list[i].ToString() + "__" + CenterSecond_union_list[k].ToString());
                    }
                }
                for (int j = 0; j < SideFirst_union_list.Count; j++)
                {
                    object[] elements = new object[CenterFirst_union_list.Count * CenterSecond_union_list.Count + 1];
                    elements[0] = SideFirst_union_list[j];
                    DataRow dr = Data_table2.Rows.Add(elements);
                    for (int i = 0; i < CenterFirst_union_list.Count; i++)
                    {
                        for (int k = 0; k < CenterSecond_union_list.Count; k++)
                        {
                            for (int l = 0; l < Data_table.Rows.Count; l++)
                            {
                                if (Data_table.Rows[l][SideFirst_unionColumnName].ToString() == SideFirst_union_list[j].ToString()
                                        && Data_table.Rows[l][CenterFirst_unionColumnName].ToString() == CenterFirst_union_list[i].ToString()
                                        && Data_table.Rows[l][CenterSecond_unionColumnName].ToString() == CenterSecond_union_list[k].ToString())
                                {
                                    for (int m = 0; m < Data_table.Columns.Count; m++)
                                    {
                                        if (Data_table.Columns[m].ColumnName != SideFirst_unionColumnName && Data_table.Columns[m].ColumnName != CenterFirst_unionColumnName
                                            && Data_table.Columns[m].ColumnName != CenterSecond_unionColumnName)
                                        {
                                            // The cell for outer value i and inner value k is
                                            // column i × innerCount + k + 1, where the 1 skips the
                                            // header: with 3 inner values, i = 1 and k = 2 give
                                            // column 6.
                                            dr[i * CenterSecond_union_list.Count + k + 1] += Data_table.Rows[l][m].ToString() + "__";
                                        }
                                    }
                                    if (dr[i * CenterSecond_union_list.Count + k + 1] != null)
                                    {
                                        dr[i * CenterSecond_union_list.Count + k + 1] = dr[i * CenterSecond_union_list.Count + k + 1].ToString().Substring(0, dr[i * CenterSecond_union_list.Count + k + 1].ToString().Length - 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Two row levels: two read-only header columns, and one row per pair of side values in
            // outer-major order. Combinations with no data still get a row, with empty cells.
            if (CenterSecond_union_list.Count == 0 && SideSecond_union_list.Count != 0)
            {
                DataColumn dataColumn1 = Data_table2.Columns.Add("Поле сбоку №1");
                DataColumn dataColumn2 = Data_table2.Columns.Add("Поле сбоку №2");
                dataColumn1.ReadOnly = true;
                dataColumn2.ReadOnly = true;
                for (int i = 0; i < CenterFirst_union_list.Count; i++)
                {
                    Data_table2.Columns.Add(CenterFirst_union_list[i].ToString());
                }
                for (int j = 0; j < SideFirst_union_list.Count; j++)
                {
                    for (int k = 0; k < SideSecond_union_list.Count; k++)
                    {
                        object[] elements = new object[CenterFirst_union_list.Count + 2];
                        elements[0] = SideFirst_union_list[j];
                        elements[1] = SideSecond_union_list[k];
                        DataRow dr = Data_table2.Rows.Add(elements);
                        for (int i = 0; i < CenterFirst_union_list.Count; i++)
                        {
                            for (int l = 0; l < Data_table.Rows.Count; l++)
                            {
                                if (Data_table.Rows[l][SideFirst_unionColumnName].ToString() == SideFirst_union_list[j].ToString()
                                        && Data_table.Rows[l][CenterFirst_unionColumnName].ToString() == CenterFirst_union_list[i].ToString()
                                        && Data_table.Rows[l][SideSecond_unionColumnName].ToString() == SideSecond_union_list[k].ToString())
                                {
                                    for (int m = 0; m < Data_table.Columns.Count; m++)
                                    {
                                        if (Data_table.Columns[m].ColumnName != SideFirst_unionColumnName && Data_table.Columns[m].ColumnName != CenterFirst_unionColumnName
                                            && Data_table.Columns[m].ColumnName != SideSecond_unionColumnName)
                                        {
                                            // Cells start at index 2 because both header columns
                                            // come first.
                                            dr[i + 2] += Data_table.Rows[l][m].ToString() + "__";
                                        }
                                    }
                                    if (dr[i + 2] != null)
                                    {
                                        dr[i + 2] = dr[i + 2].ToString().Substring(0, dr[i + 2].ToString().Length - 2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (CenterSecond_union_list.Count != 0 && SideSecond_union_list.Count != 0)
            {
                DataColumn dataColumn1 = Data_table2.Columns.Add("Поле сбоку №1");
                DataColumn dataColumn2 = Data_table2.Columns.Add("Поле сбоку №2");
                dataColumn1.ReadOnly = true;
                dataColumn2.ReadOnly = true;
                for (int i = 0; i < CenterFirst_union_list.Count; i++)
                {
                    for (int k = 0; k < CenterSecond_union_list.Count; k++)
                    {
                        Data_table2.Columns.Add(CenterFirst_union_list[i].ToString() + "__" + CenterSecond_union_list[k].ToString());
                    }
                }
                // Both axes have two levels: rows are side pairs and columns are top pairs. Each
                // cell scans every source row, so the work grows with the number of cells times
                // the number of source rows.
                for (int j = 0; j < SideFirst_union_list.Count; j++)
                {
                    for (int o = 0; o < SideSecond_union_list.Count; o++)
                    {
                        object[] elements = new object[CenterFirst_union_list.Count * CenterSecond_union_list.Count + 2];
                        elements[0] = SideFirst_union_list[j];
                        elements[1] = SideSecond_union_list[o];
                        DataRow dr = Data_table2.Rows.Add(elements);
                        for (int i = 0; i < CenterFirst_union_list.Count; i++)
                        {
                            for (int k = 0; k < CenterSecond_union_list.Count; k++)
                            {
                                for (int l = 0; l < Data_table.Rows.Count; l++)
                                {
                                    if (Data_table.Rows[l][SideFirst_unionColumnName].ToString() == SideFirst_union_list[j].ToString()
                                            && Data_table.Rows[l][CenterFirst_unionColumnName].ToString() == CenterFirst_union_list[i].ToString()
                                            && Data_table.Rows[l][CenterSecond_unionColumnName].ToString() == CenterSecond_union_list[k].ToString()
                                            && Data_table.Rows[l][SideSecond_unionColumnName].ToString() == SideSecond_union_list[o].ToString())
                                    {
                                        for (int m = 0; m < Data_table.Columns.Count; m++)
                                        {
                                            if (Data_table.Columns[m].ColumnName != SideFirst_unionColumnName && Data_table.Columns[m].ColumnName != CenterFirst_unionColumnName
                                                && Data_table.Columns[m].ColumnName != CenterSecond_unionColumnName && Data_table.Columns[m].ColumnName != SideSecond_unionColumnName)
                                            {
                                                // The cell sits at i × innerCount + k + 2: with 2
                                                // inner values, i = 0 and k = 1 give column 3.
                                                dr[i * CenterSecond_union_list.Count + k + 2] += Data_table.Rows[l][m].ToString() + "__";
                                            }
                                        }
                                        if (dr[i * CenterSecond_union_list.Count + k + 2] != null)
                                        {
                                            dr[i * CenterSecond_union_list.Count + k + 2] = dr[i * CenterSecond_union_list.Count + k + 2].ToString().Substring(0, dr[i * CenterSecond_union_list.Count + k + 2].ToString().Length - 2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The pivoted table replaces the query result, so its fieldsN columns are gone
            // afterwards.
            Data_table = Data_table2;
        }

        /// <summary>
        /// Copies the grid into reportXml.fields_row, one FieldsRow per grid row with
        /// PositionNumber set to the row index, in the same order GetReport used for the fieldsN
        /// aliases. Values are read only for "Таблица" and "Сводная_таблица"; for any other type,
        /// each row is added with default values.
        /// </summary>
        public void CreateReportXml(ReportXML reportXml, string report_name, string report_type, DataGridViewRowCollection row_collection, List<string> calculated_fields_name)
        {
            reportXml.ReportName = report_name;
            reportXml.ReportType = report_type;
            for (int i = 0; i < row_collection.Count; i++)
            {
                FieldsRow row = new FieldsRow();
                if (reportXml.ReportType == "Таблица")
                {
                    // Plain table layout: 0 table, 1 field, 2 shown flag, 3 sort, 4 function, 6
                    // shown name; the condition in column 5 is not stored. Column 2 must hold a
                    // bool, because the cast throws on null or on another type.
                    row.TableName = row_collection[i].Cells[0].Value.ToString();
                    row.FieldsName = row_collection[i].Cells[1].Value.ToString();
                    row.IsShown = (bool)row_collection[i].Cells[2].Value;
                    row.Sort = row_collection[i].Cells[3].Value.ToString();
                    row.View_Text = row_collection[i].Cells[6].Value.ToString();
                    row.Location = "";
                    if (row_collection[i].Cells[4].Value != null)
                    {
                        row.Function = row_collection[i].Cells[4].Value.ToString();
                    }
                    else
                    {
                        row.Function = "";
                    }
                    row.PositionNumber = i;
                }
                else if (reportXml.ReportType == "Сводная_таблица")
                {
                    // Pivot layout: 0 table, 1 field, 2 shown flag, 3 sort, 5 placement, 6
                    // function, 7 shown name; the condition in column 4 is not stored.
                    row.TableName = row_collection[i].Cells[0].Value.ToString();
                    row.FieldsName = row_collection[i].Cells[1].Value.ToString();
                    row.IsShown = (bool)row_collection[i].Cells[2].Value;
                    row.Sort = row_collection[i].Cells[3].Value.ToString();
                    row.Location = row_collection[i].Cells[5].Value.ToString();
                    if (row_collection[i].Cells[6].Value != null)
                    {
                        row.Function = row_collection[i].Cells[6].Value.ToString();
                    }
                    else
                    {
                        row.Function = "";
                    }
                    row.View_Text = row_collection[i].Cells[7].Value.ToString();
                    row.PositionNumber = i;
                }
                
                reportXml.fields_row.Add(row);
            }
            if (reportXml.ReportType == "Таблица")
            {
                int RowCount = row_collection.Count;
                int CalculatedFieldsCount = calculated_fields_name.Count;
                // Each calculated field d reads grid column d + 7 on every row, giving one
                // function name per fields_row entry, or "" for an empty cell.
                // AddCalculatedFieldsFromReport indexes Function by the same row position, so the
                // two lists must stay equally long.
                for (int d = 0; d < CalculatedFieldsCount; d++)
                {
                    CalculatedField row = new CalculatedField();
                    row.FieldsName = calculated_fields_name[d];
                    for (int i = 0; i < RowCount; i++)
                    {
                        if (row_collection[i].Cells[d + 7].Value != null)
                        {
                            row.Function.Add(row_collection[i].Cells[d + 7].Value.ToString());
                        }
                        else
                        {
                            row.Function.Add("");
                        }
                    }
                    reportXml.CalculatedFields.Add(row);
                }
            }
        }

        public void SetColumnNameFromReport(ReportXML reportXml)
        {
            // Renames the alias columns to their shown names by position, so fields_row[i] renames
            // fieldsi. For calculated rows FieldsName holds the field number, so "1" addresses
            // calculated1. A missing column makes Columns[...] return null and the rename throw
            // NullReferenceException, and two equal shown names throw DuplicateNameException.
            for (int i = 0; i < reportXml.fields_row.Count; i++)
            {
                if (reportXml.fields_row[i].TableName != "Вычисляемое_поле")
                {
                    Data_table.Columns["fields" + i.ToString()].ColumnName = reportXml.fields_row[i].View_Text;
                }
                else
                {
                    string calculated_str = "calculated" + reportXml.fields_row[i].FieldsName;
                    Data_table.Columns[calculated_str].ColumnName = reportXml.fields_row[i].View_Text;
                }
            }
        }

        /// <summary>
        /// Appends one summary row per calculated field definition below the query rows.
        /// Data_table_rows_count is taken before any row is added, so summary rows never feed later
        /// aggregates. A fields_row entry with an empty function leaves its cell empty in the
        /// summary row.
        /// </summary>
        public void AddCalculatedFieldsFromReport(ReportXML reportXml)
        {
            int fields_row_count = reportXml.fields_row.Count;
            int CalculatedFields_count = reportXml.CalculatedFields.Count;
            int Data_table_rows_count = Data_table.Rows.Count;
            for (int j = 0; j < CalculatedFields_count; j++)
            {
                object[] obj = new object[fields_row_count];
                // The new row gets one null value per fields_row entry, and each becomes DBNull.
                // Rows.Add throws ArgumentException if there are more values than table columns.
                DataRow dataRow = Data_table.Rows.Add(obj);
                for (int i = 0; i < fields_row_count; i++)
                {
                    // The columns already carry their shown names (SetColumnNameFromReport).
                    string Name_of_the_column = reportXml.fields_row[i].View_Text;
                    if (reportXml.CalculatedFields[j].Function[i] != "")
                    {
                        if (reportXml.CalculatedFields[j].Function[i] == "AVG")
                        {
                            double arithmetic_average = 0;
                            int count = 0;
                            for (int k = 0; k < Data_table_rows_count; k++)
                            {
                                if (Data_table.Rows[k][Name_of_the_column].ToString() != "")
                                {
                                    arithmetic_average = arithmetic_average + System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]);
                                    count++;
                                }
                            }
                            if (count > 0)
                            {
                                dataRow[Name_of_the_column] = System.Convert.ToDecimal(arithmetic_average / count);
                            }
                        }
                        // SUM always writes a value: with no non-empty cells it writes 0.
                        if (reportXml.CalculatedFields[j].Function[i] == "SUM")
                        {
                            double summa = 0;
                            for (int k = 0; k < Data_table_rows_count; k++)
                            {
                                if (Data_table.Rows[k][Name_of_the_column].ToString() != "")
                                {
                                    summa = summa + System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]);
                                }
                            }
                            dataRow[Name_of_the_column] = System.Convert.ToDecimal(summa);
                        }
                        // MIN starts from row 0 when that cell is filled and from double.MaxValue
                        // otherwise, then scans from row 1. If every cell is empty, the start
                        // value is still MaxValue and nothing is written; for 9, empty, 4 the
                        // result is 4.
                        if (reportXml.CalculatedFields[j].Function[i] == "MIN")
                        {
                            double minimum = 0;
                            if (Data_table_rows_count > 0 && Data_table.Rows[0][Name_of_the_column].ToString() != "")
                            {
                                minimum = System.Convert.ToDouble(Data_table.Rows[0][Name_of_the_column]);
                            }
                            else
                            {
                                minimum = double.MaxValue;
                            }
                            for (int k = 1; k < Data_table_rows_count; k++)
                            {
                                if (Data_table.Rows[k][Name_of_the_column].ToString() != "" && minimum > System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]))
                                {
                                    minimum = System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]);
                                }
                            }
                            if (minimum != double.MaxValue)
                            {
                                dataRow[Name_of_the_column] = System.Convert.ToDecimal(minimum);
                            }
                        }
                        // MAX mirrors MIN, using double.MinValue as the start when row 0 is empty.
                        if (reportXml.CalculatedFields[j].Function[i] == "MAX")
                        {
                            double maximum = 0;
                            if (Data_table_rows_count > 0 && Data_table.Rows[0][Name_of_the_column].ToString() != "")
                            {
                                maximum = System.Convert.ToDouble(Data_table.Rows[0][Name_of_the_column]);
                            }
                            else
                            {
                                maximum = double.MinValue;
                            }
                            for (int k = 1; k < Data_table_rows_count; k++)
                            {
                                if (Data_table.Rows[k][Name_of_the_column].ToString() != "" && maximum < System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]))
                                {
                                    maximum = System.Convert.ToDouble(Data_table.Rows[k][Name_of_the_column]);
                                }
                            }
                            if (maximum != double.MinValue)
                            {
                                dataRow[Name_of_the_column] = System.Convert.ToDecimal(maximum);
                            }
                        }
                        // COUNT counts only non-empty cells, so for 2, empty, 4 it writes 2.
                        if (reportXml.CalculatedFields[j].Function[i] == "COUNT")
                        {
                            int count = 0;
                            for (int k = 0; k < Data_table_rows_count; k++)
                            {
                                if (Data_table.Rows[k][Name_of_the_column].ToString() != "")
                                {
                                    count++;
                                }
                            }
                            dataRow[Name_of_the_column] = System.Convert.ToDecimal(count);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores reportXml as an XML document in the Otchety table, keyed by ObjectName. Returns
        /// false when the lookup query yields null or the user declines the update, and true after
        /// an update or insert.
        /// </summary>
        public static bool SaveReportToBD(ReportXML reportXml)
        {
            XmlDocument xml = ConvertTypeToXML.AnyTypeToXML(reportXml);
            // The name is wrapped in quotes with each apostrophe doubled, so it forms one SQL
            // string literal; a null name is searched as an empty string.
            Condition conditiondop = new Condition("Otchety.ObjectName", "'" + (reportXml.ReportName ?? "").Replace("'", "''") + "'", ExpressionRelation.Равно);
            DataTable table = Translator.SelectTable("Otchety", new string[] { "*" }, conditiondop);
            if (table != null)
            {
                if (table.Rows.Count != 0)
                {
                    // An existing report is replaced only after a Yes in the modal message box,
                    // which blocks until answered. Column 0 of the first matching row must hold an
                    // int ID, because the unboxing cast throws otherwise.
                    if (MessageBox.Show("Отчет с таким именем уже имеется в БД. Обновить?", "Отчет уже есть в БД", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        int id = (int)table.Rows[0][0];
                        conditiondop = new Condition("Otchety.ID", id.ToString(), ExpressionRelation.Равно);
                        // Apostrophes in the stored XML are replaced with "##", and
                        // GetReportFromBD turns "##" back into apostrophes when loading.
                        Translator.Update("Otchety", new List<string> { "ObjectDefinition" },
                            new List<string> { xml.OuterXml.Replace("'", "##") }, conditiondop);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // A new report gets a freshly generated GUID as ObjectID. The name is passed
                    // as it is here, unlike the quoted form used in the lookup.
                    Translator.InsertInto("Otchety", new List<string> { "ObjectName", "ObjectDefinition" , "ObjectID" },
                        new List<string> { reportXml.ReportName, xml.OuterXml.Replace("'", "##"), Guid.NewGuid().ToString() });
                    return true;
                }

            }
            return false;
        }

        public static void SaveReportToFile(ReportXML reportXml)
        {
            XmlDocument xml = ConvertTypeToXML.AnyTypeToXML(reportXml);
            // The file is named after ReportName plus .xml, relative to the process's current
            // directory, and an existing file of that name is deleted first.
            string st = reportXml.ReportName + ".xml";
            if (System.IO.File.Exists(st))
            {
                System.IO.File.Delete(st);
            }
            xml.Save(st);
        }

        public static bool GetReportFromBD(ReportXML reportXml)
        {
            // The name is quoted the same way as in SaveReportToBD. Column 2 of the first matching
            // row is read as the stored definition, its "##" is turned back into apostrophes, and
            // the XML is loaded into the passed reportXml in place. Returns false when no row
            // matches or the query yields null, leaving reportXml unchanged.
            Condition conditiondop = new Condition("Otchety.ObjectName", "'" + (reportXml.ReportName ?? "").Replace("'", "''") + "'", ExpressionRelation.Равно);
            DataTable table = Translator.SelectTable("Otchety", new string[] { "*" }, conditiondop);
            XmlDocument xml;
            if (table != null && table.Rows.Count > 0)
            {
                xml = new XmlDocument();
                xml.LoadXml(table.Rows[0][2].ToString().Replace("##", "'"));
                ConvertTypeToXML.XMLToAnyType(reportXml, xml);
                return true;
            }
            return false;
        }
    }
}
