// DBShell: the program's database library. The maker's library can't be had; this is a
// replacement written for this program from its callers. SQL Server goes through
// System.Data.SqlClient, Firebird and InterBase through FirebirdSql.Data.FirebirdClient.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;

namespace DBShell
{
    /// <summary>
    /// Сервер базы данных. MicrosoftSQL, MSSQL, MSSql и SQLServer - одно и то же значение.
    /// </summary>
    public enum DBMS
    {
        MicrosoftSQL = 0, MSSQL = 0, MSSql = 0, SQLServer = 0,
        Firebird = 1,
        InterBase = 2
    }

    /// <summary>
    /// Отношение между левой и правой частью условия.
    /// </summary>
    public enum ExpressionRelation
    {
        EQUAL, Equally, equal, Равно, равно, равенство,
        NotEqual, notequal, неравно, неравенство,
        great, больше, больше_равно,
        less, меньше, меньше_равно,
        like, IN
    }

    /// <summary>
    /// Работа с одним соединением с базой данных.
    /// </summary>
    public static class Translator
    {
        private class Parametres
        {
            public string Server, Port, Database, User, Password;
            public bool Network;
        }

        private static readonly Dictionary<DBMS, Parametres> parametres = new Dictionary<DBMS, Parametres>();
        private static DbConnection connection;
        private static DBMS connectionType;
        private static DbTransaction transaction;

        /// <summary>
        /// Сервер, с которым работают следующие команды.
        /// </summary>
        public static DBMS DBType { get; set; }

        public static ConnectionState DBState
        {
            get { return connection == null ? ConnectionState.Closed : connection.State; }
        }

        /// <summary>
        /// Запоминает параметры подключения для текущего DBType.
        /// </summary>
        /// <param name="server">Имя сервера</param>
        /// <param name="network">Подключение по TCP/IP (SQL Server: порт 1433; Firebird: сервер, а не встроенная библиотека)</param>
        /// <param name="port">Порт, пустая строка - порт по умолчанию</param>
        /// <param name="database">База данных (для Firebird - файл)</param>
        public static void SetConnectionParametres(string server, bool network, string port, string database, string user, string password)
        {
            parametres[DBType] = new Parametres { Server = server, Network = network, Port = port, Database = database, User = user, Password = password };
        }

        private static DbConnection CreateConnection()
        {
            Parametres p;
            if (!parametres.TryGetValue(DBType, out p))
                return null;
            if (DBType == DBMS.MicrosoftSQL)
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
                sb.DataSource = p.Network ? p.Server + "," + (string.IsNullOrEmpty(p.Port) ? "1433" : p.Port) : p.Server;
                if (!string.IsNullOrEmpty(p.Database))
                    sb.InitialCatalog = p.Database;
                sb.UserID = p.User;
                sb.Password = p.Password;
                sb.Pooling = false;
                return new SqlConnection(sb.ConnectionString);
            }
            FbConnectionStringBuilder fb = new FbConnectionStringBuilder();
            fb.DataSource = p.Server;
            if (!string.IsNullOrEmpty(p.Port))
                fb.Port = Convert.ToInt32(p.Port);
            fb.Database = p.Database.Replace('\\', System.IO.Path.DirectorySeparatorChar);
            fb.UserID = p.User;
            fb.Password = p.Password;
            fb.ServerType = p.Network ? FbServerType.Default : FbServerType.Embedded;
            fb.Pooling = false;
            return new FbConnection(fb.ConnectionString);
        }

        /// <summary>
        /// Открывает соединение с параметрами текущего DBType. Удалось ли - показывает DBState.
        /// </summary>
        public static void OpenConnection()
        {
            CloseConnection();
            try
            {
                connection = CreateConnection();
                connectionType = DBType;
                if (connection != null)
                    connection.Open();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("DBShell: " + e.Message);
                CloseConnection();
            }
        }

        public static void CloseConnection()
        {
            transaction = null;
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Команда на закрытом соединении открывает соединение текущего DBType.
        /// </summary>
        private static DbCommand Command(string sql)
        {
            if (connection == null || connection.State != ConnectionState.Open || connectionType != DBType)
                OpenConnection();
            if (DBState != ConnectionState.Open)
                throw new InvalidOperationException("Нет соединения с базой данных.");
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            return command;
        }

        /// <summary>
        /// Список серверов SQL Server в сети; null, если его не получить.
        /// </summary>
        public static DataTable GetDataSources()
        {
            try
            {
                return System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        public static DataTable SelectTable(string table, string[] columns, params Condition[] where)
        {
            return SelectTable(new string[] { table }, columns, null, null, where);
        }

        public static DataTable SelectTable(string[] tables, string[] columns, params Condition[] where)
        {
            return SelectTable(tables, columns, null, null, where);
        }

        /// <summary>
        /// Выборка из таблиц, к первой из которых присоединяются joinTables по joinConditions (LEFT JOIN).
        /// </summary>
        /// <returns>Таблица результата или null при ошибке</returns>
        public static DataTable SelectTable(string[] tables, string[] columns, List<string> joinTables, List<Condition> joinConditions, params Condition[] where)
        {
            string sql = "SELECT " + string.Join(", ", columns) + " FROM " + string.Join(", ", tables);
            for (int i = 0; joinTables != null && i < joinTables.Count; i++)
                sql += " LEFT JOIN " + joinTables[i] + " ON " + joinConditions[i];
            sql += Where(where) + GroupBy.Text() + HAVING.Text() + OrderBy.Text();
            try
            {
                using (DbCommand command = Command(sql))
                using (DbDataAdapter adapter = command is SqlCommand ? (DbDataAdapter)new SqlDataAdapter((SqlCommand)command) : new FbDataAdapter((FbCommand)command))
                {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    return table;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("DBShell: " + e.Message + " (" + sql + ")");
                return null;
            }
        }

        /// <summary>
        /// Первое значение выборки; null при ошибке или пустой выборке.
        /// </summary>
        public static object SelectScalar(string table, string column, params Condition[] where)
        {
            string sql = "SELECT " + column + " FROM " + table + Where(where);
            try
            {
                using (DbCommand command = Command(sql))
                    return command.ExecuteScalar();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("DBShell: " + e.Message + " (" + sql + ")");
                return null;
            }
        }

        /// <summary>
        /// Выполняет команду; ошибка сервера передаётся вызывающему.
        /// </summary>
        /// <returns>Число затронутых строк</returns>
        public static int ExecuteDDLCommand(string sql)
        {
            using (DbCommand command = Command(sql))
                return command.ExecuteNonQuery();
        }

        public static bool ExecuteScalarTextCommand(string sql, ref object result)
        {
            try
            {
                using (DbCommand command = Command(sql))
                    result = command.ExecuteScalar();
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("DBShell: " + e.Message + " (" + sql + ")");
                return false;
            }
        }

        /// <summary>
        /// Добавляет строку; значения передаются параметрами.
        /// </summary>
        /// <returns>Число добавленных строк</returns>
        public static int InsertInto(string table, List<string> columns, List<string> values)
        {
            using (DbCommand command = Command(""))
            {
                command.CommandText = "INSERT INTO " + table + " (" + string.Join(", ", columns) + ") VALUES ("
                    + string.Join(", ", values.Select((v, i) => AddParameter(command, i, v))) + ")";
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Изменяет строки, отвечающие условиям; значения передаются параметрами.
        /// </summary>
        /// <returns>Число изменённых строк</returns>
        public static int Update(string table, List<string> columns, List<string> values, params Condition[] where)
        {
            using (DbCommand command = Command(""))
            {
                command.CommandText = "UPDATE " + table + " SET "
                    + string.Join(", ", columns.Select((c, i) => c + " = " + AddParameter(command, i, values[i]))) + Where(where);
                return command.ExecuteNonQuery();
            }
        }

        private static string AddParameter(DbCommand command, int index, string value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@p" + index;
            parameter.Value = (object)value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter.ParameterName;
        }

        private static string Where(Condition[] where)
        {
            if (where == null || where.Length == 0)
                return "";
            string sql = " WHERE " + where[0];
            for (int i = 1; i < where.Length; i++)
                sql += " " + (string.IsNullOrEmpty(where[i].Union) ? "AND" : where[i].Union) + " " + where[i];
            return sql;
        }

        /// <summary>
        /// Условие: левая часть, отношение, правая часть; Union связывает его с предыдущим (AND, OR).
        /// Условие, записанное одной строкой, хранится в Left при пустой правой части.
        /// </summary>
        public class Condition
        {
            public string Left;
            public string Right;
            public ExpressionRelation relation;
            public string Union;

            public Condition(string condition) : this(condition, "", ExpressionRelation.EQUAL, "") { }

            public Condition(string left, string right) : this(left, right, ExpressionRelation.EQUAL, "") { }

            public Condition(string left, string right, string union) : this(left, right, ExpressionRelation.EQUAL, union) { }

            public Condition(string left, string right, ExpressionRelation relation) : this(left, right, relation, "") { }

            public Condition(string left, string right, ExpressionRelation relation, string union)
            {
                Left = left;
                Right = right;
                this.relation = relation;
                Union = union;
            }

            public override string ToString()
            {
                if (string.IsNullOrEmpty(Right))
                    return Left;
                return Left + " " + Operator() + " " + Right;
            }

            private string Operator()
            {
                switch (relation)
                {
                    case ExpressionRelation.NotEqual:
                    case ExpressionRelation.notequal:
                    case ExpressionRelation.неравно:
                    case ExpressionRelation.неравенство:
                        return "<>";
                    case ExpressionRelation.great:
                    case ExpressionRelation.больше:
                        return ">";
                    case ExpressionRelation.больше_равно:
                        return ">=";
                    case ExpressionRelation.less:
                    case ExpressionRelation.меньше:
                        return "<";
                    case ExpressionRelation.меньше_равно:
                        return "<=";
                    case ExpressionRelation.like:
                        return "LIKE";
                    case ExpressionRelation.IN:
                        return "IN";
                    default:
                        return "=";
                }
            }
        }

        /// <summary>
        /// Начало, фиксация и откат транзакции: команды между ними выполняются в ней.
        /// </summary>
        public static class Transaction
        {
            public static void Begin()
            {
                Command("").Dispose();
                transaction = connection.BeginTransaction();
            }

            public static void Commit()
            {
                if (transaction != null)
                    transaction.Commit();
                transaction = null;
            }

            public static void Rollback()
            {
                if (transaction != null)
                    transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Предложение, которое после Activate() несёт следующая выборка.
        /// </summary>
        public class Clause
        {
            private readonly string keyword, separator;
            private string[] items;
            private bool active;

            internal Clause(string keyword, string separator)
            {
                this.keyword = keyword;
                this.separator = separator;
            }

            public void Params(string[] parametres)
            {
                items = parametres;
            }

            public void Activate()
            {
                active = true;
            }

            internal string Text()
            {
                bool use = active && items != null && items.Length > 0;
                active = false;
                return use ? " " + keyword + " " + string.Join(separator, items) : "";
            }
        }

        public static readonly Clause OrderBy = new Clause("ORDER BY", ", ");
        public static readonly Clause GroupBy = new Clause("GROUP BY", ", ");
        public static readonly Clause HAVING = new Clause("HAVING", " AND ");
    }
}
