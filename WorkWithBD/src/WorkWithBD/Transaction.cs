/*
 * Builds and changes a database schema from an XML configuration of metaobjects, and records each
 * object's XML definition in a MetaObjects table. GetObjectsFromXMLFiles reads main.xml and every
 * metaobject file, fills the GUID-to-table-name map and creates the objects by reflection.
 * Create_BD and UpDate_BD pass each object to AddObjectToBD or DeleteObjectFromBD. AddObjectToBD
 * first calls TypeOfObject, which loads the object into static fields and prepares the MetaObjects
 * insert and update. Create_Table or GetObjectFromBD plus UpDate_Table then turn those fields into
 * DDL lists, while foreign keys collect in command_references and run last, after every table
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using DBShell;
using System.Reflection;
using System.Data;
using System.IO;
using System.Xml;

namespace WorkWithBD
{
    /// <summary>
    /// В данном классе находятся все функции с реляционной базой данных
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Ридер строк
        /// </summary>
        public SqlDataReader sqlreader;
        /// <summary>
        /// Строка соединения с базой данной
        /// </summary>
        public static string ConnectionString = "Data Source=(local);Initial Catalog=MyBase;Persist Security Info=True;User ID=programmer;Password=<password>";
        /// <summary>
        /// Соединение с базой данных
        /// </summary>
        private static SqlConnection SQLConnection;
        /// <summary>
        /// Текущий табличный документ
        /// </summary>
        private static Data MyData;
        /// <summary>
        /// Текущая иерархия
        /// </summary>
        private static Hierarchy MyHierarchy;
        /// <summary>
        /// Имя текущей таблицы
        /// </summary>
        private static string TableName = "";
        /// <summary>
        /// Имя изменяемого объекта
        /// </summary>
        private static string Myobject_Name = "";
        /// <summary>
        /// Флаг определяющии тип текущего объекта 1-Справочник, 2-Документ
        /// </summary>
        private static int Myobject_type;
        /// <summary>
        /// Старый табличный документ
        /// </summary>
        private static Data OldData;
        /// <summary>
        /// Старая таблица 
        /// </summary>
        private static Hierarchy OldHierarchy;
        /// <summary>
        /// Старое имя таблицы
        /// </summary>
        private static string OldTableName;
        /// <summary>
        /// Строка первого шаблона функции по добавлению строки с текущим объектом
        /// </summary>
        static private string command_insert = "";
        /// <summary>
        /// Строки команды первого шаблона функции по добавлению строки с текущим объектом
        /// </summary>
        static private List<string>[] command_insert_list = new List<string>[2];
        /// <summary>
        /// Строка первого шаблона функции по обновлению строки с текущим объектом
        /// </summary>
        static private string command_update = "";
        /// <summary>
        /// Строки команды второго шаблона функции по обновлению строки с текущим объектом
        /// </summary>
        static private List<string>[] command_update_list = new List<string>[3];
        /// <summary>
        /// ID текущего объекта
        /// </summary>
        private static string Myobject_ID = "0";
        /// <summary>
        /// Лист описания SQL команд для блока транзакицй производимый выбранным пользователем
        /// </summary>
        static public List<string> command_for_user = new List<string>();
        /// <summary>
        /// Лист, содержащий строки с командами создания ссылок между объектами
        /// </summary>
        static private List<string> command_references = new List<string>();
        /// <summary>
        /// Лист содержащий sql команды для обновления БД
        /// </summary>
        public static List<string> script_update_bd = new List<string>();
        /// <summary>
        /// Лист, содержащий строки с командами создания генераторов и тригеров
        /// </summary>
        static public List<string> generator_trigger_list = new List<string>();

        /// <summary>
        /// GetObjectsFromXMLFiles clears GuidToName and PropToCommand reads it, neither with a null
        /// check, so the dictionary must exist before either one runs.
        /// </summary>
        static Transaction()
        {
            // The static constructor runs once per process, so GuidToName lives for the whole
            // session; each configuration read refills it.
            GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
            GuidToNameDictionary.ListOfNames = new List<string>();
        }

        /// <summary>
        /// Подключение к нуждной базе данной
        /// </summary>
        /// <param name="Path">Путь к файлу БД</param>
        /// <param name="ProjectName">Имя проекта</param>
        /// <param name="ConnectParams">Параметры для подключения к SQL базе</param>
        /// <returns>Подключение выполненно или нет</returns>
        public static bool ConnectToBD(string Path, string ProjectName, string[] ConnectParams)
        {
            // ConnectParams holds the server in [0], the user in [1] and the password in [2]; [3]
            // chooses the network form, and the method returns false instead of throwing when the
            // connection fails.
            bool result;
            try
            {
                SQLConnection = new SqlConnection();
                // The comparison is exact, so only the text "true" chooses TCP on port 1433
                // through DBMSSOCN. For Path "C:\db" and ProjectName "Shop", both branches attach
                // C:\db\Shop.mdf as database Shop.
                if (ConnectParams[3] == "true")
                    ConnectionString = "Data Source=" + ConnectParams[0] + ",1433;Network Library=DBMSSOCN;AttachDbFilename=" + Path + "\\" + ProjectName + ".mdf;Database=" + ProjectName + ";Trusted_Connection=Yes;Persist Security Info=True;User ID=" + ConnectParams[1] + ";Password=" + ConnectParams[2] + ";";
                else
                    ConnectionString = "Data Source=" + ConnectParams[0] + ";AttachDbFilename=" + Path + "\\" + ProjectName + ".mdf;Database=" + ProjectName + ";Trusted_Connection=Yes;Persist Security Info=True;User ID=" + ConnectParams[1] + ";Password=" + ConnectParams[2] + ";";
                // The static ConnectionString is replaced before Open, so it holds the new text
                // even when the connection then fails.
                SQLConnection.ConnectionString = ConnectionString;
                SQLConnection.Open();
                result = true;
            }
            catch (Exception e)
            {
                string message;
                // SQLConnection is assigned at the start of the try block, so after a failed Open
                // the static field keeps pointing to the disposed object until ConnectToBD
                // succeeds again.
                if (SQLConnection != null)
                {
                    SQLConnection.Dispose();
                }
                message = "Произошла ошибка при подключении к базе данных.";
                message += Environment.NewLine;
                message += Environment.NewLine;
                message += e.Message;
                MessageBox.Show(message, "Connection error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The error is shown to the user here rather than thrown, so callers learn of a
                // failure only from this false result.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Отключает базу данных от текущего соеднинения
        /// </summary>
        /// <param name="ProjectName"></param>
        /// <param name="ConnectParams">параметры подключения</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool DisconnectBD(string ProjectName, string[] ConnectParams)
        {
            // Only SQL Server is handled; for any other Translator.DBType the method goes straight
            // to the final return true without doing anything.
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                // Closing the working connection and clearing every pool leaves no pooled session
                // on the project database, and sp_detach_db needs that to detach it.
                SQLConnection.Close();
                // Очищаем хеш-таблицу соединений
                SqlConnection.ClearAllPools();
            }
            // This second connection names neither AttachDbFilename nor Database, so it opens on
            // the server's default database instead of the project database it is about to detach.
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                SqlConnection connect = new SqlConnection();
                string connectionString = "";
                // The same exact "true" check as in ConnectToBD picks TCP on port 1433 or the
                // plain server name.
                if (ConnectParams[3] == "true")
                    connectionString = "Data Source=" + ConnectParams[0] + ",1433;Network Library=DBMSSOCN;"
                    + "User ID=" + ConnectParams[1] + ";Password=" + ConnectParams[2] + ";";
                else
                    connectionString = "Data Source=" + ConnectParams[0] + ";"
                    + "User ID=" + ConnectParams[1] + ";Password=" + ConnectParams[2] + ";";
                try
                {
                    connect.ConnectionString = connectionString;
                    connect.Open();
                }
                catch (Exception ex)
                {
                    // When the server cannot be reached, the main connection is disposed as well,
                    // so the next database work needs a fresh ConnectToBD.
                    if (SQLConnection != null)
                    {
                        SQLConnection.Dispose();
                    }
                    MessageBox.Show("Не удалось подключиться к серверу\n" + ex.ToString(), "Ошибка", MessageBoxButtons.OK);
                    return false;
                }

                // Switching this session to master first means it is not itself using the database
                // that the next command detaches.
                string detachCommand = "use["+"master"+"]";
                // The project name is put inside an N'...' literal with every single quote
                // doubled, so a name like a'b is sent as a''b; a null name becomes an empty
                // string.
                string detach = "EXEC master.dbo.sp_detach_db  @dbname = N'" + (ProjectName ?? "").Replace("'", "''") + "'";
                SqlCommand command = new SqlCommand();
                try
                {
                    command.Connection = connect;
                    command.CommandText = detachCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = detach;
                    command.ExecuteNonQuery();
                    connect.Close();
                    // The helper connection is closed on both the success and the failure path, so
                    // it never outlives the call.
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось отключить БД от сервера\n" + ex.ToString(), "Ошибка", MessageBoxButtons.OK);
                    connect.Close();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Создание базы данных для проекта
        /// </summary>
        /// <param name="PathConfiguration">Путь для файла конфигурации</param>
        /// <returns>Базы данных создана или нет</returns>
        public static bool Create_BD(string PathConfiguration)
        {
            // Creates the schema for every metaobject of a configuration from scratch, treating
            // each one as new, and then adds all queued foreign keys in one final batch.
            List<object> ObjectList = new List<object>();
            // Clearing command_references first keeps foreign keys queued by an earlier run from
            // being executed again against this database.
            command_references.Clear();
            GetObjectsFromXMLFiles(ObjectList, PathConfiguration);
            bool result;
            foreach (object obj in ObjectList)
            {
                //объект успешно создан в БД
                result = true;
                // Each AddObjectToBD call runs its own transaction and confirmation dialog. A
                // failure here asks the user whether to stop; answering No moves on to the next
                // object, and tables already created stay in place.
                result = AddObjectToBD(obj, true);
                if (!result)
                {

                    string Name = null;
                    // The name is read by reflection only to build the message; an object without
                    // a Name property is shown with an empty name.
                    PropertyInfo p1 = obj.GetType().GetProperty("Name");
                    if (p1 != null)
                        Name = (string)p1.GetValue(obj, null);
                    else
                        Name = "";

                    DialogResult dr = MessageBox.Show("Объект " + Name + " не был добавлен в БД.\nПрервать изменение БД?",
                         "Запрос на прерывание создания БД", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                        return false;
                }
            }
            // Foreign keys run only after every object's tables exist, because a reference may
            // point at a table created later in ObjectList.
            Translator.Transaction.Begin();
            // One_Transaction_NonExecute returns false on the first DbException, and the commands
            // executed before it are then rolled back through Translator.Transaction.
            if (!One_Transaction_NonExecute(command_references))
            {
                Translator.Transaction.Rollback();
                MessageBox.Show("Изменение таблицы Metaobjects не выполнено. Транзакция отменена.", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            Translator.Transaction.Commit();
            return true;
        }
        /// <summary>
        /// Получение объектов из конфигурации
        /// </summary>
        /// <param name="ObjectList">Список объектов</param>
        /// <param name="PathConfiguration">Путь для файла конфигурации</param>
        public static void GetObjectsFromXMLFiles(List<object> ObjectList, string PathConfiguration)
        {
            // Both the caller's list and the shared GuidToName map are emptied here, so after the
            // call they describe this configuration alone.
            ObjectList.Clear();
            GuidToNameDictionary.GuidToName.Clear();

            XmlDocument mainXmlDoc = new XmlDocument();
            // XmlDocument.Load throws if main.xml is missing or malformed; nothing here catches
            // that, so the exception reaches the caller.
            mainXmlDoc.Load(PathConfiguration + "\\main.xml");
            //получение из файла конфигурации objMetaObjects - список объектов метаданных 
            PropertyInfo p = null;
            // The expected layout is Project/MetaObjects/Category/MetaObject, where each
            // MetaObject has an ID attribute, a Name child and a File child naming its XML file
            // relative to PathConfiguration. Both loops below take every MetaObject of a Category.
            XmlElement projectmetaobjects = (mainXmlDoc.GetElementsByTagName("Project")[0] as XmlElement).GetElementsByTagName("MetaObjects")[0] as XmlElement;
            // Each Category's objectName attribute serves two purposes: the first loop uses it as
            // the root tag inside each metaobject file, and the second uses it as a class name in
            // the WorkWithBD namespace. For objectName "Book", that means the <Book> element and
            // the type WorkWithBD.Book.
            XmlNodeList metaobjectsgroup = projectmetaobjects.GetElementsByTagName("Category");
            //Получение объектов из конфигурации
            foreach (XmlElement item in metaobjectsgroup)
            {
                // The first pass covers every Category before any object is built, so every
                // referenced table name is in GuidToName by the time PropToCommand looks
                // references up.
                string ObjectCategoryName = item.GetAttributeNode("objectName").InnerText;
                foreach (XmlElement metaobjectNode in item.GetElementsByTagName("MetaObject"))
                {
                    // new Guid throws a FormatException on a malformed ID. Guid.ToString gives the
                    // lowercase hyphenated form, so map keys take that form whatever the case or
                    // braces in main.xml, and ReferenceObjectGuid values must match that form to
                    // be found.
                    Guid id = new Guid(metaobjectNode.GetAttributeNode("ID").InnerText);
                    string file = (metaobjectNode.GetElementsByTagName("File")[0] as XmlElement).InnerText;
                    XmlDocument xmlDocument = new XmlDocument();
                    // Each File value is a path relative to PathConfiguration, and every
                    // metaobject file is loaded once in each of the two passes.
                    xmlDocument.Load(PathConfiguration + "\\" + file);
                    //Record Document
                    string object_table_name = (xmlDocument.GetElementsByTagName(ObjectCategoryName)[0] as XmlElement).GetElementsByTagName("TableName")[0].InnerText;
                    // Dictionary.Add throws on a duplicate key, so every MetaObject ID must be
                    // unique across all categories. GuidToName is emptied above, so it holds this
                    // configuration's objects alone.
                    GuidToNameDictionary.GuidToName.Add(id.ToString(), object_table_name);
                }
            }
            //Получение объектов из файла конфигурации
            foreach (XmlElement MetaobjectGroup in metaobjectsgroup)
            {
                string ObjectCategoryDefalultName = MetaobjectGroup.GetAttributeNode("defaultName").InnerText;
                foreach (XmlElement metaobjectNode in MetaobjectGroup.GetElementsByTagName("MetaObject"))
                {
                    string file = (metaobjectNode.GetElementsByTagName("File")[0] as XmlElement).InnerText;
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(PathConfiguration + "\\" + file);
                    //Record Document
                    Type objectType = Type.GetType("WorkWithBD." + MetaobjectGroup.GetAttributeNode("objectName").InnerText);
                    // The class needs a public constructor taking one string; the object's Name
                    // text from main.xml is passed to it.
                    ConstructorInfo constructor = objectType.GetConstructor(new Type[] { typeof(string) });
                    object metaobject = constructor.Invoke(new object[] { (metaobjectNode.GetElementsByTagName("Name")[0] as XmlElement).InnerText });
                    // The loaded metaobject file and the new object go to
                    // SyvoLio.ConvertTypeToXML.XMLToAnyType before the ID is assigned, so the ID
                    // from main.xml is the value the object ends up with.
                    SyvoLio.ConvertTypeToXML.XMLToAnyType(metaobject, xmlDocument);
                    Guid id = new Guid(metaobjectNode.GetAttributeNode("ID").InnerText);
                    // The ID is stored as the normalised GUID string, the same form used for the
                    // GuidToName keys; a class without an ID property is added without one.
                    p = metaobject.GetType().GetProperty("ID");
                    //Уникальный идентификатор объекта  
                    if (p != null) p.SetValue(metaobject, id.ToString(), null);

                    // Objects are added in main.xml order, category by category, and Create_BD and
                    // UpDate_BD process them in that order.
                    ObjectList.Add(metaobject);
                }
            }
            foreach (object Myobject in ObjectList)
            {
                p = Myobject.GetType().GetProperty("Name");
                string object_name;
                if (p != null) object_name = (string)p.GetValue(Myobject, null);
                p = Myobject.GetType().GetProperty("Data");
                Data MyData = null;
                if (p != null) MyData = (Data)p.GetValue(Myobject, null);
                // Every object must expose a non-null Data property, because its TableParts list
                // is read here without a null check.
                List<TablePart> TableParts = MyData.TableParts;
                if (TableParts != null)
                {
                    foreach (TablePart my_tablepart in TableParts)
                    {
                        my_tablepart.Name = my_tablepart.Name;
                    }
                }
            }
        }
      

        /// <summary>
        /// Обновление БД при изменении конфигурации
        /// </summary>
        /// <param name="PathConfiguration">Путь для файла конфигурации</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool UpDate_BD(string PathConfiguration)
        {

            // Brings an existing database in line with the configuration. Objects whose ID is
            // already in MetaObjects are updated, objects missing from it are created, and
            // MetaObjects rows with no object in the configuration are deleted together with their
            // tables. Queued foreign keys run last.
            List<object> ObjectList = new List<object>();
            command_references.Clear();
            GetObjectsFromXMLFiles(ObjectList, PathConfiguration);
            //получаем идентификаторы объектов которые находятся в таблице БД
            List<string> ObjectIDfromBD = new List<string>();
            List<string> BDObjectid = new List<string>();
            //В таблице БД меняются объекты

            string ObjectID = null;
            SqlTransaction sql_transaction = null;
            // GetMetaObjects reads the ObjectID of every MetaObjects row into ObjectIDfromBD. Its
            // false result for an empty table is ignored, which leaves the list empty, so every
            // configured object is then treated as new.
            sql_transaction = SQLConnection.BeginTransaction();
            GetMetaObjects( ObjectIDfromBD);
            sql_transaction.Commit();
            PropertyInfo p;
            //в том случае, если данный файл конфигурации содержит объект, которого нет в БД - то он будет туда добавлен
            foreach (object MyObject in ObjectList)
            {
                //получение ObjectID
                p = MyObject.GetType().GetProperty("ID");
                // An object without an ID property gets an empty ID, which matches no stored row
                // unless a stored ObjectID is itself empty.
                if (p != null) ObjectID = (string)p.GetValue(MyObject, null);
                else ObjectID = "";

                bool add_new_object = true;
                // A linear search over the stored IDs. For a configuration {A, B} and a database
                // {B, C}, A is created, B is updated and recorded in BDObjectid, and C is later
                // deleted.
                foreach (string item in ObjectIDfromBD)
                {
                    if (item.Equals(ObjectID))
                    {
                        bool result = true;
                        // An update has the same stop-or-continue prompt as Create_BD. The ID is
                        // recorded as matched even when the update fails, so the object's tables
                        // are never dropped by the deletion pass below.
                        result = AddObjectToBD(MyObject, false);
                        if (!result)
                        {
                            string Name = null;
                            p = MyObject.GetType().GetProperty("Name");
                            if (p != null)
                                Name = (string)p.GetValue(MyObject, null);
                            else
                                Name = "";

                            DialogResult dr = MessageBox.Show("Объект " + Name + " не был добавлен в БД.\nПрервать изменение БД?",
                                "Запрос на прерывание изменений БД", MessageBoxButtons.YesNo);
                            if (dr == DialogResult.Yes)
                                return false;
                        }
                        add_new_object = false;
                        BDObjectid.Add(item);
                        break;
                    }
                }
                if (add_new_object)
                {
                   // The result of creating a new object is not checked here; AddObjectToBD has
                   // already shown its own error message.
                   AddObjectToBD(MyObject, true);
                }
            }
            //Проверка того,есть ли в БД объекты, отсутствующие в конфигурации,если Да, то они удаляются из БД.
            foreach (string item in ObjectIDfromBD)
            {
                if (!BDObjectid.Contains(item))
                {
                    bool result = true;
                    result = DeleteObjectFromBD(item);
                    if (!result)
                    {
                        DialogResult dr = MessageBox.Show("Объект " + item + " не был удален из БД.\nПрервать изменение БД",
                            "Запрос на прерывание изменений БД", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                            return false;
                    }
                }
            }
            //Создание транзакции на создание сылок
            sql_transaction = SQLConnection.BeginTransaction();
            if (!One_Transaction_NonExecute(command_references))
            {
                sql_transaction.Rollback();
                MessageBox.Show("Создание ссылок закончилось не удачно. Транзакция отменена.", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            sql_transaction.Commit();
            return true;
        }

        /// <summary>
        /// Получение всех объектов метаданных из БД
        /// </summary>
        /// <param name="ObjectID">Список идентификаторов объектов</param>
        /// <returns>Успешно или нет</returns>
        public static bool  GetMetaObjects(List<string> ObjectID)
        {
            // The list is cleared first, and the method returns false both when SelectTable yields
            // null and when MetaObjects has no rows.
            ObjectID.Clear();
            string tablename = "MetaObjects";
            DataTable table = Translator.SelectTable(tablename, new string[] { "*" });
            if (table != null && table.Rows.Count > 0)
            {
                int row_index = 0;
                do
                {
                    // Columns are read by position. This file uses index 1 of MetaObjects as the
                    // type code, index 3 as the XML definition and index 4 as ObjectID, so this
                    // code depends on that column order.
                    ObjectID.Add(table.Rows[row_index][4].ToString());
                    row_index++;
                }
                while (row_index < table.Rows.Count);
                return true;
            }

            //объект не найден
            return false;

        }
        /// <summary>
        /// Удаление объекта из БД
        /// </summary>
        /// <param name="object_ID">Идентификатор удаляемого объекта</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool DeleteObjectFromBD(string object_ID)
        {
            // command_for_user is cleared although nothing is shown to the user here, so the
            // description lists of a previous object are dropped.
            List<string> command_for_transaction = new List<string>();
            command_for_transaction.Clear();
            command_for_user.Clear();
            // начинаем транзакцию
            SqlTransaction sql_transaction = null;
            sql_transaction = SQLConnection.BeginTransaction();

            // GetObjectFromBD loads the stored definition into OldData and OldTableName; those two
            // fields decide which tables are dropped below.
            if (!GetObjectFromBD(object_ID))
            {
                sql_transaction.Rollback();
                MessageBox.Show("Старый объект не найден в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            List<string> TablesName = new List<string>();
            // Table parts come first and the main table last, because each table part's FORKEY
            // references the main table's ID, and the main table cannot be dropped while those
            // references exist.
            foreach (TablePart tp in OldData.TableParts)
            {
                TablesName.Add(tp.TableName);
            }
            TablesName.Add(OldTableName);
            foreach (string table_name in TablesName)
            {
                bool result;
                // Prov_Table returns false only when the catalog query yields nothing; a table
                // that simply does not exist sets result to false and is skipped without an error.
                if (!Prov_Table(table_name, out result, sql_transaction))
                {
                    sql_transaction.Rollback();
                    MessageBox.Show("Таблица с именем " + table_name + " не найдена в БД", "Ошибка", MessageBoxButtons.OK);
                    return false;
                }
                if (result)
                    if (!Delete_Table(table_name, sql_transaction))
                    {
                        sql_transaction.Rollback();
                        MessageBox.Show("Не получилось удалить таблицу " + table_name, "Ошибка", MessageBoxButtons.OK);
                        return false;
                    }
            }
            // The MetaObjects row is deleted only after all of the object's tables are dropped,
            // and quotes in the ID are doubled in the same way as in the other statements.
            string command = "DELETE MetaObjects WHERE ObjectID = '" + (object_ID ?? "").Replace("'", "''") + "'";
            command_for_transaction.Add(command);
            if (!One_Transaction_NonExecute(command_for_transaction))
            {
                sql_transaction.Rollback();
                MessageBox.Show("Создание ссылок закончилось не удачно. Транзакция отменена.", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            sql_transaction.Commit();
            return true;
        }
        /// <summary>
        /// Создание транзакции для изменения и создания таблиц
        /// </summary>
        /// <param name="commandlist">Строки транзакции</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool One_Transaction_NonExecute(List<string> commandlist)
        {
            
            // Runs each command in list order through Translator.ExecuteDDLCommand. It has no
            // transaction of its own, so rolling back is left to the caller.
            try
            {
                foreach (string command in commandlist)
                {
                    // Empty strings are skipped; PropToCommand leaves a constraint empty when a
                    // reference cannot be resolved or a data type has no default.
                    if (command != "")
                    {
                        Translator.ExecuteDDLCommand(command);
                        // Only commands that succeeded are appended to script_update_bd. Nothing
                        // in this class clears that list, so it grows across every call for the
                        // session.
                        script_update_bd.Add(command);
                    }
                }
                return true;
            }
            catch (System.Data.Common.DbException e)
            {
                // Only DbException is caught, and execution stops at the first failing command;
                // any other exception type goes on to the caller.
                MessageBox.Show("Ошибка выполнения транзакции без результата:\n" + e.ToString(), "Ошибка", MessageBoxButtons.OK);
                return false;
            }
        }
        /// <summary>
        /// Создание транзакции для изменнения и создания таблиц
        /// </summary>
        /// <param name="command_text">Скдрипт запроса</param>
        /// <returns>Ридер строк</returns>
        public static SqlDataReader One_Transaction_Execute(string command_text)
        {
            // The reader stays open on the shared SQLConnection, so the caller must close it
            // before another command uses that connection.
            SqlCommand command_query = new SqlCommand();
            command_query.Connection = SQLConnection;
            command_query.CommandText = command_text;
            SqlDataReader sqlreader = command_query.ExecuteReader();
            return sqlreader;
        }

        /// <summary>
        /// Создание таблицы
        /// </summary>
        /// <param name="command_for_transaction">Указатель не функцию добавляющую таблицы подчиненные объекту Data</param>
        public static void Create_Table(List<string> command_for_transaction)
        {
            // Builds the CREATE TABLE for the object loaded by TypeOfObject, using the static
            // TableName, MyData, MyHierarchy and Myobject_type. The output order is CREATE, then
            // default constraints, then table parts.
            List<string> command_dop = new List<string>();
            string command = "CREATE TABLE " + TableName + " ( ";
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                // SQL Server numbers IDs with IDENTITY. For other DBMS, CreateGeneratorTrigger
                // queues a generator and a trigger that fill ID, and AddObjectToBD runs them after
                // the table commands.
                command += "ID int IDENTITY PRIMARY KEY NOT NULL,";
            }
            else
            {
                command += "ID int PRIMARY KEY NOT NULL,";
                CreateGeneratorTrigger(TableName);
            }
            // Type 2, a Document, gets the extra Provodka column, defaulting to '0'.
            if (Myobject_type == 2)
            {
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    command += "Provodka bit DEFAULT '0' NOT NULL,";
                }
                else
                {
                    // On non-SQL Server databases, the default for Provodka is set by a separate
                    // ALTER placed in command_dop, so it runs only after CREATE TABLE.
                    command += "Provodka char(1) NOT NULL,";
                    string command2 = "ALTER TABLE " + TableName + " ALTER Provodka SET DEFAULT '0';";
                    command_dop.Add(command2);
                }

            }
            //строка для вывода того, что сделала транзакция
            string to_user = "Добавление таблицы " + TableName + "(ID";
            // Separators go only between props. For props Name (Строка, length 50) and Sum (Число,
            // 10 and 2), both with IsNull false, SQL Server gets "...NOT NULL,Name varchar(50)
            // NULL, Sum decimal(10, 2) NULL" followed by ");".
            for (int i = 0; i < MyData.Props.Count; i++)
            {
                Prop item_prop = MyData.Props[i];
                string constraint;
                command += PropToCommand(item_prop, TableName, out constraint);
                if (i < MyData.Props.Count - 1)
                {
                    command += ", ";
                }
                // Reference constraints go to command_references and wait until every table
                // exists. Default constraints go to command_dop, because they alter this table and
                // must follow its CREATE.
                if (item_prop.DataType == "Ссылка")
                    command_references.Add(constraint);
                else
                    command_dop.Add(constraint);
                to_user += ", " + item_prop.ColumnName;

            }
            // The hierarchy columns start with a comma so they continue the list after the last
            // prop. Both are NOT NULL, because the hierarchy is present from the table's creation.
            if (MyHierarchy != null)
                if (MyHierarchy.IsHierarchy)
                {
                    command += ", Parent int NOT NULL,";
                    if (Translator.DBType == DBMS.MicrosoftSQL)
                    {
                        command += "IsGroup bit NOT NULL";
                    }
                    else
                    {
                        command += "IsGroup char(1) NOT NULL";
                    }
                    to_user += ", Parent, IsGroup";
                }
            command += ");";
            // command_for_user receives a readable summary for each statement group, separate from
            // the SQL text itself.
            command_for_transaction.Add(command);
            to_user += ")";
            command_for_user.Add(to_user);
            // Default constraints are added after CREATE TABLE because they are ALTER statements
            // on the new table.
            foreach (string command_1 in command_dop)
            {
                command_for_transaction.Add(command_1);
            }

            //Создание табличных документов
            command_dop.Clear();
            foreach (TablePart tablepart in MyData.TableParts)
            {
                CreateTableParts(tablepart, command_for_transaction, command_dop);
            }
            //Конец создания табличных документов
        }
        /// <summary>
        /// Преобразование объекта Prop в sql команду
        /// </summary>
        /// <param name="item_prop">Объект prop</param>
        /// <param name="Table">Имя таблицы</param>
        /// <param name="constraint">Команда для ссылки</param>
        /// <returns>Sql команда</returns>
        private static string PropToCommand(Prop item_prop, string Table, out string constraint)
        {
            // Turns one prop into a column definition and returns its constraint through the out
            // parameter. On SQL Server, defaults and foreign keys are named DF__Table__Column, and
            // UpDate_Table and CompareProps rebuild that exact name to rename or drop them. A
            // DataType outside the five known ones gives only the column name and null clause,
            // with an empty constraint.
            string command = "";
            constraint = "";
            command += item_prop.ColumnName;
            if (item_prop.DataType == "Число")
            {
                // Length and Precision are written as given, so Length 10 and Precision 2 give
                // "Sum decimal(10, 2)" with a default of 0.
                command += " decimal(" + item_prop.Length + ", " + item_prop.Precision + ")";
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT DF__" + Table + "__" + item_prop.ColumnName + " DEFAULT '0' FOR " + item_prop.ColumnName;
                }
                else
                {
                    constraint = "ALTER TABLE " + Table + " ALTER " + item_prop.ColumnName + " SET DEFAULT 0;";
                }
            }
            else if (item_prop.DataType == "Строка")
            {
                // Strings become varchar of Length characters, with an empty-string default.
                command += " varchar(" + item_prop.Length.ToString() + ")";
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT DF__" + Table + "__" + item_prop.ColumnName + " DEFAULT '' FOR " + item_prop.ColumnName;
                }
                else
                {
                    constraint = "ALTER TABLE " + Table + " ALTER " + item_prop.ColumnName + " SET DEFAULT '';";
                }
            }
            else if (item_prop.DataType == "Булево")
            {
                // Booleans are bit on SQL Server and char(1) elsewhere, with a default of 0 in
                // both cases.
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    command += " bit";
                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT DF__" + Table + "__" + item_prop.ColumnName + " DEFAULT '0' FOR " + item_prop.ColumnName;
                }
                else
                {
                    command += " char(1)";
                    constraint = "ALTER TABLE " + Table + " ALTER " + item_prop.ColumnName + " SET DEFAULT 0;";
                }
            }
            else if (item_prop.DataType == "Дата")
            {
                // Dates default to the current time: GetDate() on SQL Server and 'NOW' elsewhere.
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    command += " datetime";
                }
                else
                {
                    command += " timestamp";
                }
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT DF__" + Table + "__" + item_prop.ColumnName + " DEFAULT GetDate() FOR " + item_prop.ColumnName;
                }
                else
                {
                    constraint = "ALTER TABLE " + Table + " ALTER " + item_prop.ColumnName + " SET DEFAULT 'NOW';";
                }
            }
            else if (item_prop.DataType == "Ссылка")
            {
                // A reference column is an int pointing to the ID of the target object's main
                // table, whose name is looked up by GUID in GuidToName.
                command += " int";
                string name = "";
                // TryGetValue sets name to null when the GUID is missing; the int column is still
                // created, but the constraint stays empty and One_Transaction_NonExecute skips it.
                GuidToNameDictionary.GuidToName.TryGetValue(item_prop.ReferenceObjectGuid, out name);
                if ((name == "") || (name == null))
                {
                    MessageBox.Show("Реквизит " + item_prop.ColumnName + ", таблицы " + Table +
                        " содержит ссылку на не существующий объект " + item_prop.ReferenceObjectGuid, "Ошибка", MessageBoxButtons.OK);
                    constraint = "";
                }
                else if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    // On SQL Server the foreign key also uses the DF__Table__Column name, so
                    // CompareProps can drop it the same way it drops a default.
                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT DF__" + Table + "__" +
                        item_prop.ColumnName + " FOREIGN KEY (" + item_prop.ColumnName +
                        ") REFERENCES " + name + "(ID)";
                }
                else
                {
                    constraint = "";
                    string cons_table = "";
                    // Elsewhere names are shortened. A table longer than 10 characters keeps its
                    // first five plus the current count of command_references; a column longer
                    // than 10 keeps its first five. Table Nomenclature with 3 queued references
                    // and column Counterparty give Nomen3Count.
                    if (Table.Length > 10)
                        cons_table = Table.Substring(0, 5) + command_references.Count;
                    else
                        cons_table = Table;
                    string cons_column = "";
                    if (item_prop.ColumnName.Length > 10)
                        cons_column = item_prop.ColumnName.Substring(0, 5);
                    else
                        cons_column = item_prop.ColumnName;

                    constraint = "ALTER TABLE " + Table + " ADD CONSTRAINT " + cons_table
                        + cons_column + " FOREIGN KEY (" + item_prop.ColumnName +
                        ") REFERENCES " + name + "(ID);";
                }
            }
            // A true IsNull produces NOT NULL. Otherwise SQL Server gets an explicit NULL, and
            // other DBMS get no clause and keep their default nullability.
            if (item_prop.IsNull)
            {
                command += " NOT NULL";
            }
            else
            {
                if (Translator.DBType == DBMS.MicrosoftSQL)
                {
                    command += " NULL";
                }
            }
            return command;
        }

     

        /// <summary>
        /// Функция вернёт истину, если таблица найдена
        /// </summary>
        /// <param name="TableName">Имя таблицы для поиска</param>
        /// <param name="result">Истинности есть table</param>
        /// <param name="sql_transaction">Отслеживатель транзакций для наших действий</param>
        /// <returns>в случае проблем с запросом ложь</returns>
        public static bool Prov_Table(string TableName, out bool result, SqlTransaction sql_transaction)
        {
            // Reads every row of sys.tables and compares the first column, the table name, with
            // TableName using exact, case-sensitive string equality.
            List<string> command_for_find = new List<string>();
            string tableSoures = "sys.tables";
            DataTable table = Translator.SelectTable(tableSoures, new string[] { "*" });
            // An empty or failed catalog query is treated as an error: result is false and the
            // method returns false.
            if (table == null || table.Rows.Count == 0)
            {
                MessageBox.Show("Ошибка выполнения транзакции с результатом", "Ошибка", MessageBoxButtons.OK);
                result = false;
                return false;
            }
            int row_index = 0;
            do
            {
                // The do-while is only reached with at least one row, so row 0 always exists.
                if (table.Rows[row_index][0].ToString() == TableName)
                {
                    result = true;
                    return true;
                }
                row_index++;
            }
            while (row_index < table.Rows.Count);
            // Returning true with result false means the query worked but no table of that name
            // exists.
            result = false;
            return true;
        }
        /// <summary>
        /// Удаление таблицы
        /// </summary>
        /// <param name="TableName">Имя таблицы для удаления</param>
        /// <param name="sql_transaction">Отслеживатель транзации</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool Delete_Table(string TableName, SqlTransaction sql_transaction)
        {
            List<string> command_del = new List<string>();
            // The DROP goes through One_Transaction_NonExecute, so it is also recorded in
            // script_update_bd.
            string commandSQl = "DROP TABLE " + TableName;
            command_del.Add(commandSQl);
            if (!One_Transaction_NonExecute(command_del)) { return false; }
            return true;
        }
        /// <summary>
        /// Добавление объекта в БД
        /// </summary>
        /// <param name="Myobject">Объект типа Metadata</param>
        /// <param name="flag_new_object">Истино- новый объект, не найден в БД, ложь-ранее был добавлен</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool AddObjectToBD(object Myobject, bool flag_new_object)
        {
            //Создаем список строк для запроса
            List<string> command_for_transaction = new List<string>();
            // The per-object lists are cleared here, but command_references is not; foreign keys
            // from every object build up until the caller runs them as one batch.
            generator_trigger_list.Clear();
            command_for_transaction.Clear();
            command_for_user.Clear();
            #region TypeOfObject
            // TypeOfObject must run first, because it fills the static fields that Create_Table,
            // GetObjectFromBD and UpDate_Table read and prepares command_insert and
            // command_update.
            if (!TypeOfObject(Myobject))
            {
                MessageBox.Show("Объект данного класса не может быть добавлен в БД", "Ошибка", MessageBoxButtons.OK);
                return false;
            }
            #endregion
            try
            {
                // The check comes before Translator.Transaction.Begin, so no transaction is opened
                // without a connection.
                if (Translator.DBState != System.Data.ConnectionState.Open)
                {
                    MessageBox.Show("Не установлено соединение с БД", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                //Создаем новую транзакцию
                Translator.Transaction.Begin();
                string to_user;
                if (flag_new_object)
                {
                    //добавление таблицы в БД из Xml объекта
                    Create_Table(command_for_transaction);
                    // The MetaObjects insert follows the table DDL in the same list, so it runs
                    // only if every table command before it succeeded.
                    command_for_transaction.Add(command_insert);
                    to_user = "Добавление строки с новым объектом " + Myobject_Name +
                        " в таблицу MetaObjects";
                    command_for_user.Add(to_user);
                }
                else
                {
                    // The existing object is loaded into OldData, OldHierarchy and OldTableName by
                    // Myobject_ID, and UpDate_Table compares those with the new fields.
                    if (!GetObjectFromBD(Myobject_ID))
                    {
                        Translator.Transaction.Rollback();
                        MessageBox.Show("Старый объект не найден в БД", "Ошибка", MessageBoxButtons.OK);
                        return false;
                    }
                    UpDate_Table(command_for_transaction);
                    command_for_transaction.Add(command_update);
                    to_user = "Изменение строки объекта " + Myobject_Name + " в таблице MetaObjects";
                    command_for_user.Add(to_user);
                }
                AskForTransaction AskForTransaction = new AskForTransaction();
                // All statements are only queued up to this point; nothing reaches the database
                // unless the user answers Yes in AskForTransaction.
                AskForTransaction.ShowDialog();
                if (AskForTransaction.DialogResult == DialogResult.Yes)
                {

                    if (!One_Transaction_NonExecute(command_for_transaction))
                    {
                        Translator.Transaction.Rollback();
                        MessageBox.Show("Функция создания или изменения таблицы окончиалсь не удачно. Транзакция отменена.",
                            "Ошибка", MessageBoxButtons.OK);
                        return false;
                    }
                    // Generators and triggers run after the table commands, because each trigger
                    // is declared on a table that must already exist.
                    if (!One_Transaction_NonExecute(generator_trigger_list))
                    {
                        Translator.Transaction.Rollback();
                        MessageBox.Show("Функция создания генераторов окончилась неудачно. Транзакция отменена.",
                            "Ошибка", MessageBoxButtons.OK);
                        return false;
                    }
                }
                else
                {
                    // A cancellation rolls back and returns true, so Create_BD and UpDate_BD do
                    // not offer to stop the whole run.
                    Translator.Transaction.Rollback();
                    MessageBox.Show("Пользователь отменил изменение БД.",
                        "Внимание", MessageBoxButtons.OK);
                    return true;
                }
                Translator.Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                // Any exception in the block, including from the dialog or the DDL builders, rolls
                // back the object's transaction and returns false.
                Translator.Transaction.Rollback();
                MessageBox.Show("Объект не добавлен в БД\n" + e.ToString(), "Ошибка", MessageBoxButtons.OK);
                return false;
            }
        }
        /// <summary>
        /// Проверка типа объекта
        /// </summary>
        /// <param name="Myobject">Проверяемый объект</param>
        /// <returns>TRUE- Успешно</returns>
        public static bool TypeOfObject(object Myobject)
        {
            bool on_begin;
            // The whole object is serialised to XML; that text becomes ObjectDefinition, which
            // GetObjectFromBD later reads back to rebuild the old schema.
            XmlDocument Xml = SyvoLio.ConvertTypeToXML.AnyTypeToXML(Myobject);
            //проверяем, что это Book
            if (Myobject.GetType().Name == "Book")
            {
                on_begin = true;
            }
            else
            //или, что это Document
            if (Myobject.GetType().Name == "Document")
            {
                on_begin = true;
            }
            else
            {
                //Проверяем, что  объект является объектом Book или Document
                return false;
            }
            //получение MyData
            PropertyInfo p;
            // A missing property gives null for MyData, MyHierarchy, TableName and Myobject_Name,
            // and "0" for Myobject_ID.
            p = Myobject.GetType().GetProperty("Data");
            if (p != null) MyData = (Data)p.GetValue(Myobject, null);
            else MyData = null;
            //получение MyHierarchy
            p = Myobject.GetType().GetProperty("Hierarchy");
            if (p != null) MyHierarchy = (Hierarchy)p.GetValue(Myobject, null);
            else MyHierarchy = null;
            //получение имени таблицы
            p = Myobject.GetType().GetProperty("TableName");
            if (p != null) TableName = (string)p.GetValue(Myobject, null);
            else TableName = null;
            p = Myobject.GetType().GetProperty("ID");
            //Уникальный идентификатор объекта  
            if (p != null) Myobject_ID = (string)p.GetValue(Myobject, null);
            else Myobject_ID = "0";
            p = Myobject.GetType().GetProperty("Name");

            if (p != null) Myobject_Name = (string)p.GetValue(Myobject, null);
            else Myobject_Name = null;
            //установка типа объекта
            if (Myobject.GetType().Name == "Book")
            {
                // The type code 1 for Book or 2 for Document goes into ObjectTypeID, and
                // GetObjectFromBD uses the same codes to choose the class to rebuild.
                Myobject_type = 1;
            }
            if (Myobject.GetType().Name == "Document")
            {
                Myobject_type = 2;
            }

            // Single quotes are doubled in the name, the XML and the ID, so each stays one SQL
            // literal inside the statements built below.
            string object_name = (Myobject_Name ?? "").Replace("'", "''");
            string definition = Xml.OuterXml.Replace("'", "''");
            string object_id = Myobject_ID.ToString().Replace("'", "''");

            // Parallel lists: index 0 holds column names and index 1 holds quoted values; the
            // update version also holds its WHERE condition in index 2.
            command_insert_list[0] = (new List<string>(new string[] { "ObjectTypeID", "ObjectName", "ObjectDefinition", "ObjectID" }));
            command_insert_list[1] = (new List<string>(new string[] { Myobject_type.ToString(), "'" + object_name + "'", 
                "'" + definition + "'", "'" + object_id + "'" }));
            // Every value, the numeric type code included, is written as a quoted literal. A Book
            // named Goods with ID g gives VALUES ('1', 'Goods', '<xml>', 'g').
            command_insert = "INSERT INTO MetaObjects (ObjectTypeID, ObjectName, ObjectDefinition, ObjectID) VALUES ('" + Myobject_type.ToString()
                + "', '" + object_name + 
                "', '" + definition + 
                "', '" + object_id + "')";


            command_update_list[0] = (new List<string>(new string[] { "ObjectTypeID", "ObjectName", "ObjectDefinition" }));
            command_update_list[1] = (new List<string>(new string[] { Myobject_type.ToString(), "'" + object_name + "'", "'" + definition + "'" }));
            command_update_list[2] = (new List<string>(new string[] { "ObjectID = '" + object_id + "'" }));
            command_update = "UPDATE MetaObjects SET ObjectTypeID = '" + Myobject_type.ToString()
                + "', ObjectName = '" + object_name + "', ObjectDefinition = '" + definition + "'"
                + "WHERE ObjectID = '" + object_id + "'";
            return true;
        }
        /// <summary>
        /// Загрузка старого объекта с БД
        /// </summary>
        /// <param name="object_ID">Идентификатор объекта</param>
        /// <returns>Успешно/Не успешно</returns>
        public static bool GetObjectFromBD(string object_ID)
        {
            // The ID is quoted and its single quotes doubled before it goes into the condition,
            // matching how TypeOfObject stored it.
            Translator.Condition[] conditions = new Translator.Condition[1];
            conditions[0] = new Translator.Condition("ObjectID", "'" + (object_ID ?? "").Replace("'", "''") + "'", ExpressionRelation.Equally);
            string tablename = "MetaObjects";
            DataTable Table = Translator.SelectTable(tablename, new string[] { "*" }, conditions);
            if (Table != null && Table.Rows.Count > 0)
            {
                XmlDocument Xml = new XmlDocument();
                // Column 3 holds the stored XML and column 1 the type code; only the first
                // matching row is used.
                Xml.LoadXml(Table.Rows[0][3].ToString());
                // Only a Book sets OldHierarchy; for a Document it keeps whatever an earlier call
                // left there. Any type code other than 1 or 2 returns false.
                if (Table.Rows[0][1].ToString() == "1")
                {
                    Book Book = new Book();
                    SyvoLio.ConvertTypeToXML.XMLToAnyType(Book, Xml);
                    OldData = Book.Data;
                    OldHierarchy = Book.Hierarchy;
                    OldTableName = Book.TableName;
                }
                else
                    if (Table.Rows[0][1].ToString() == "2")
                    {
                        Document Document = new Document();
                        SyvoLio.ConvertTypeToXML.XMLToAnyType(Document, Xml);
                        OldData = Document.Data;
                        OldTableName = Document.TableName;
                    }
                    else return false;
                return true;
            }
            //объект не найден
            return false;
        }
        /// <summary>
        /// Создание транзакции для добавления в БД достоверных комманд и объекта
        /// </summary>
        /// <param name="command_for_transaction">Комманда запроса на добавление/ удаление</param>
        public static void UpDate_Table(List<string> command_for_transaction)
        {
            // Turns the old definition into the new one through queued DDL. The steps run in
            // order: rename the main table, compare its props, adjust the hierarchy, then match,
            // create or drop table parts. GetObjectFromBD and TypeOfObject must both have run
            // beforehand.
            string command = "";
            string to_user;
            List<TablePart> OldTableParts = new List<TablePart>();
            #region TableName
            if (OldTableName != TableName)
            {
                // Each DF__ constraint is renamed along with the table, so that later drops and
                // renames that use the new table name still find it.
                command = "EXEC sp_rename @objname ='" + OldTableName + "', @newname ='" + TableName + "'";
                command_for_transaction.Add(command);
                foreach (Prop item_prop in OldData.Props)
                {
                    command = "EXEC sp_rename @objname ='DF__" + OldTableName + "__" + item_prop.ColumnName + "', @newname ='DF__" + TableName + "__" + item_prop.ColumnName + "'";
                    command_for_transaction.Add(command);
                }
                //добавляем строку с действием транзации
                to_user = "Переименование таблицы " + OldTableName + " в " + TableName;
                command_for_user.Add(to_user);
            }
            #endregion
            // Props are compared under the new TableName, because the rename is queued ahead of
            // the compare commands.
            CompareProps(MyData.Props, OldData.Props, TableName, command_for_transaction);
            #region Hierarchy
            //Если данная таблица имеет иерархию , то
            if ((MyHierarchy != null) && (MyHierarchy.IsHierarchy != OldHierarchy.IsHierarchy))
            {
                // This step runs only when MyHierarchy exists and its IsHierarchy flag differs
                // from the old one; a Document with no Hierarchy property never gets here.
                if (MyHierarchy.IsHierarchy)
                {
                    // Rows already in the table get 0 through a default that is dropped at once,
                    // so the columns end as Create_Table makes them.
                    command = "ALTER TABLE " + TableName + " ADD Parent int NOT NULL CONSTRAINT DF__" + TableName + "__Parent DEFAULT 0";
                    command_for_transaction.Add(command);
                    command = "ALTER TABLE " + TableName + " ADD IsGroup bit NOT NULL CONSTRAINT DF__" + TableName + "__IsGroup DEFAULT 0";
                    command_for_transaction.Add(command);
                    command_for_transaction.Add("ALTER TABLE " + TableName + " DROP CONSTRAINT DF__" + TableName + "__Parent");
                    command_for_transaction.Add("ALTER TABLE " + TableName + " DROP CONSTRAINT DF__" + TableName + "__IsGroup");
                    //добавляем строку с действием транзации
                    to_user = "Добавление в таблицу " + TableName + " столбцов Parent и IsGroup";
                    command_for_user.Add(to_user);
                }
                else
                {
                    // Turning the hierarchy off drops both Parent and IsGroup, and any values in
                    // them are lost.
                    command = "ALTER TABLE " + TableName + " DROP COLUMN Parent";
                    command_for_transaction.Add(command);
                    command = "ALTER TABLE " + TableName + " DROP COLUMN IsGroup";
                    command_for_transaction.Add(command);
                    //добавляем строку с действием транзации
                    to_user = "Удаление из таблицы " + TableName + " столбцов Parent и IsGroup";
                    command_for_user.Add(to_user);
                }
            }
            #endregion
            // 1)--Проверка таблицы Data в БД и в конфигурации
            #region UpDateTableParts
            foreach (TablePart item_tablepart in MyData.TableParts)
            {
                //Проверяем данный объект Data в старом объекте
                bool new_tablepart = true;
                // Table parts are matched by ID rather than by name, so renaming a part keeps its
                // data instead of dropping and re-creating its table.
                foreach (TablePart item_oldtablepart in OldData.TableParts)
                {
                    if (item_tablepart.ID == item_oldtablepart.ID)
                    {
                        if (item_tablepart.TableName != item_oldtablepart.TableName)
                        {
                            command = "EXEC sp_rename @objname ='" + item_oldtablepart.TableName + "', @newname ='" + item_tablepart.TableName + "'";
                            command_for_transaction.Add(command);
                            foreach (Prop item_prop in item_oldtablepart.Props)
                            {
                                command = "EXEC sp_rename @objname ='DF__" + item_oldtablepart.TableName + "__" + item_prop.ColumnName + "', @newname ='DF__" + item_tablepart.TableName + "__" + item_prop.ColumnName + "'";
                                command_for_transaction.Add(command);
                            }
                            //добавляем строку с действием транзации
                            to_user = "Переименование таблицы " + item_oldtablepart.TableName + " в " + item_tablepart.TableName;
                            command_for_user.Add(to_user);
                        }
                        // Props of a matched part are compared under its new table name, which the
                        // queued rename makes valid.
                        CompareProps(item_tablepart.Props, item_oldtablepart.Props, item_tablepart.TableName, command_for_transaction);
                        OldTableParts.Add(item_oldtablepart);
                        new_tablepart = false;
                        break;

                    }
                }
                //если объект Data не найден в старом объекте, то создаем таблицу
                if (new_tablepart)
                {
                    // A new part gets a scratch list; CreateTableParts copies its defaults
                    // straight into command_for_transaction, so the scratch list itself is
                    // discarded.
                    List<string> command_for_other_FK = new List<string>();
                    CreateTableParts(item_tablepart, command_for_transaction, command_for_other_FK);
                }
            }
            //2)Проверка старого объекта
            foreach (TablePart item_oldtablepart in OldData.TableParts)
            {
                // Old parts that no new part matched by ID are dropped together with their data.
                if (!OldTableParts.Contains(item_oldtablepart))
                {
                    command = "DROP TABLE " + item_oldtablepart.TableName;
                    command_for_transaction.Add(command);
                    //добавляем строку с действием транзации
                    to_user = "Удаление из таблицы " + TableName + " табличной части " + item_oldtablepart.TableName;
                    command_for_user.Add(to_user);
                }
            }
            #endregion
        }
        /// <summary>
        /// Сравнение реквизитов
        /// </summary>
        /// <param name="MyProps">Реквизиты нового объекта</param>
        /// <param name="OldProps">Реквизиты старого объекта</param>
        /// <param name="Table">Имя таблицы</param>
        /// <param name="command_for_transaction">Команда для транзакции</param>
        public static void CompareProps(List<Prop> MyProps, List<Prop> OldProps, string Table, List<string> command_for_transaction)
        {
            // Matches new props to old ones by ID. A changed data type, or a changed IsNull,
            // Length or Precision, re-creates the column and loses its data. A changed reference
            // target replaces only the foreign key, and a changed name alone renames the column.
            // Unmatched new props are added and unmatched old ones dropped.
            string command = "";
            string to_user;
            List<Prop> Old_Prop = new List<Prop>();
            foreach (Prop item_prop in MyProps)
            {
                bool new_prop = true;
                bool new_column_type = false;
                foreach (Prop item_oldprop in OldProps)
                {
                    //если свойство найдено, то наши действия
                    if (item_prop.ID == item_oldprop.ID)
                    {
                        #region PropDataType
                        //проверяем свойства на тип данных
                        if (item_oldprop.DataType != item_prop.DataType)
                        {
                            //удаляем столбец и добавляем новый
                            command = "ALTER TABLE " + Table + " DROP CONSTRAINT DF__" + Table + "__" + item_oldprop.ColumnName; ;
                            // The named constraint is dropped before its column, because SQL
                            // Server will not drop a column while a default or foreign key still
                            // depends on it.
                            command_for_transaction.Add(command);
                            command = "ALTER TABLE " + Table + " DROP COLUMN " + item_oldprop.ColumnName; ;
                            command_for_transaction.Add(command);
                            command = "ALTER TABLE " + Table + " ADD ";
                            string constraint = null;
                            command += PropToCommand(item_prop, Table, out constraint);
                            command_for_transaction.Add(command);
                            // A new reference waits for the final foreign key batch; any other
                            // constraint follows the ADD straight away.
                            if (item_prop.DataType == "Ссылка")
                                command_references.Add(constraint);
                            else
                                command_for_transaction.Add(constraint);
                            //добавляем строку с действием транзации
                            to_user = "Измение типа столбца (удаление и создание нового) в таблице " + Table + " " + item_oldprop.ColumnName + " в " + item_prop.ColumnName;
                            to_user += "\n в связи с изменением типа данные теряются";
                            command_for_user.Add(to_user);
                            new_column_type = true;
                        }
                        #endregion
                        //если тип данных не число, если это число, то придаться проверять IsNull, Length и Precision
                        //это не базовая ссылка ( в таком случае у неё не будет данных в теге IsNull, Length)
                        if ((item_oldprop.DataType == item_prop.DataType) && (item_prop.DataType != "Ссылка"))
                        {
                            #region PropOtherColumn
                            if ((item_prop.IsNull != item_oldprop.IsNull) || (item_prop.Length != item_oldprop.Length)
                                || (item_prop.Precision != item_oldprop.Precision))
                            {
                                command = "ALTER TABLE " + Table + " DROP CONSTRAINT DF__" + Table + "__" + item_oldprop.ColumnName; ;
                                command_for_transaction.Add(command);
                                command = "ALTER TABLE " + Table + " DROP COLUMN " + item_oldprop.ColumnName; ;
                                command_for_transaction.Add(command);
                                command = "ALTER TABLE " + Table + " ADD ";
                                string constraint = null;
                                command += PropToCommand(item_prop, Table, out constraint);
                                command_for_transaction.Add(command);
                                command_for_transaction.Add(constraint);
                                //добавляем строку с действием транзации
                                to_user = "Измение типа столбца (удаление и создание нового) в таблице " + Table + " " + item_oldprop.ColumnName + " в " + item_prop.ColumnName;
                                to_user += ". В связи с изменением типа данные теряются";
                                command_for_user.Add(to_user);
                                new_column_type = true;
                            }
                            #endregion
                        }
                        //если тип данных ссылка, то при изменении значения ID в теге ReferenceObjectGuid, нужно делать новый констрен
                        //если тип данных не менялся, только ID в ReferenceObjectGuid
                        if ((item_prop.DataType == "Ссылка") && (item_prop.DataType == item_oldprop.DataType))
                        {
                            #region PropReference
                            if (item_prop.ReferenceObjectGuid != item_oldprop.ReferenceObjectGuid)
                            {
                                command = "ALTER TABLE " + Table + " DROP CONSTRAINT DF__" + Table + "__" + item_oldprop.ColumnName; ;
                                command_for_transaction.Add(command);
                                string constraint = null;
                                // Only the constraint is needed, so the returned column text is
                                // discarded.
                                PropToCommand(item_prop, Table, out constraint);
                                command_references.Add(constraint);
                                //добавляем строку с действием транзации
                                to_user = "Измение типа столбца (удаление и создание нового) в таблице " + Table + " " + item_oldprop.ColumnName + " в " + item_prop.ColumnName;
                                to_user += ". В связи с изменением типа данные теряются";
                                command_for_user.Add(to_user);
                            }
                            #endregion
                        }
                        //Не менялся тип данных и значения полей тега реквизита, то проверяем имя реквизита
                        if ((item_prop.ColumnName != item_oldprop.ColumnName) && !new_column_type)
                        {
                            #region PropName
                            // The old column is given as Table.[Old], and its DF__ constraint is
                            // then renamed too, to keep the naming rule intact.
                            command = "EXEC sp_rename @objname ='" + Table + ".["+item_oldprop.ColumnName + "]', @newname ='" + item_prop.ColumnName + "'";
                            command_for_transaction.Add(command);
                            command = "EXEC sp_rename @objname ='DF__" + Table + "__" + item_oldprop.ColumnName + "', @newname ='DF__" + Table + "__" + item_prop.ColumnName + "'";
                            command_for_transaction.Add(command);
                            //добавляем строку с действием транзации
                            to_user = "Переименование столбца в таблице " + Table + " " + item_oldprop.ColumnName + " в " + item_prop.ColumnName;
                            command_for_user.Add(to_user);
                            #endregion
                        }
                        // Matched old props are collected so that the pass below drops only the
                        // ones no new prop claimed.
                        Old_Prop.Add(item_oldprop);
                        new_prop = false;
                        break;
                    }
                }
                if (new_prop)
                {
                    command = "ALTER TABLE " + Table + " ADD ";
                    string constraint = null;
                    command += PropToCommand(item_prop, Table, out constraint);
                    command_for_transaction.Add(command);
                    if (item_prop.DataType == "Ссылка")
                        command_references.Add(constraint);
                    else
                        command_for_transaction.Add(constraint);
                    //добавляем строку с действием транзации
                    to_user = "Добавление в таблицу " + Table + " столбца " + item_prop.ColumnName;
                    command_for_user.Add(to_user);

                }
            }
            //Проверяем есть ли старые свойства в таблице, которых нет в новом объекте
            //Если такие есть, то надо их удалить
            foreach (Prop item_oldprop in OldProps)
            {
                // Old props with no new match lose their constraint and then their column.
                if (!Old_Prop.Contains(item_oldprop))
                {
                    command = "ALTER TABLE " + Table + " DROP CONSTRAINT DF__" + Table + "__" + item_oldprop.ColumnName; ;
                    command_for_transaction.Add(command);
                    command = "ALTER TABLE " + Table + " DROP COLUMN " + item_oldprop.ColumnName;
                    command_for_transaction.Add(command);
                    //добавляем строку с действием транзации
                    to_user = "Удаление из таблицы " + Table + " столбца " + item_oldprop.ColumnName;
                    command_for_user.Add(to_user);
                }
            }
        }
        /// <summary>
        /// Создание табличных документов
        /// </summary>
        /// <param name="table_part">Табличный документ, с которым будет работать функция</param>
        /// <param name="command_for_transaction">Команда для краткого создания</param>
        /// <param name="command_dop">Дополнительные команды</param>
        public static void CreateTableParts(TablePart table_part, List<string> command_for_transaction, List<string> command_dop)
        {
            // Each table part gets its own ID and a FORKEY pointing to the main table's ID. The
            // main table's name comes from the static TableName, so TypeOfObject must already have
            // loaded the parent object.
            string command = "CREATE TABLE " + table_part.TableName + " ( ";
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                command += "ID int IDENTITY PRIMARY KEY NOT NULL,";
            }
            else
            {
                command += "ID int PRIMARY KEY NOT NULL,";
                CreateGeneratorTrigger(table_part.TableName);
            }
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                // On SQL Server the foreign key is written inline and runs with the CREATE, so the
                // main table must be created earlier in the same list.
                command += "FORKEY int FOREIGN KEY REFERENCES " + TableName + "(ID) NOT NULL,";
            }
            else
            {
                command += "FORKEY int NOT NULL,";
                // Elsewhere the key is deferred to command_references and named after the part, so
                // part Goods_Lines gives constraint Goods_Lines_ID.
                string name = "ALTER TABLE " + table_part.TableName + " ADD CONSTRAINT " + table_part.TableName + "_ID" +
                        " FOREIGN KEY (FORKEY) REFERENCES " + TableName + "(ID);";
                command_references.Add(name);
            }
            //строка для вывода того, что сделала транзакция
            string to_user = "Добавление в таблицу " + TableName + " табличной части " +
                table_part.TableName + "(ID, FORKEY int FOREING KEY REFERENCES " + TableName + "(ID)";
            // Columns and constraints are built exactly as in Create_Table's loop.
            for (int j = 0; j < table_part.Props.Count; j++)
            {
                Prop item_prop = table_part.Props[j];
                string constraint;
                command += PropToCommand(item_prop, table_part.TableName, out constraint);

                if (j < table_part.Props.Count - 1)
                {
                    command += ", ";
                }
                if (item_prop.DataType == "Ссылка")
                    command_references.Add(constraint);
                else
                    command_dop.Add(constraint);
                to_user += ", " + item_prop.ColumnName;

            }
            command += ");";
            command_for_transaction.Add(command);
            to_user += ")";
            command_for_user.Add(to_user);
            // Defaults run after the part's CREATE, and the list is then cleared so the caller can
            // pass it to the next part.
            foreach (string command_1 in command_dop)
            {
                command_for_transaction.Add(command_1);
            }
            command_dop.Clear();
        }
        /// <summary>
        /// Подключение к базе данных
        /// </summary>
        /// <param name="Path">Путь к файлу BD</param>
        /// <param name="ProjectName">Имя проекта</param>
        /// <param name="ConnectParams">Параметры подключения к базе данных</param>
        /// <param name="CreationQueries">Запросы для создания базы данных</param>
        /// <returns>TRUE- успешно</returns>
        public static bool ConnectToNewBD(string Path, string ProjectName, string[] ConnectParams, string[] CreationQueries)
        {
            // ConnectParams[4] selects the DBMS: "0" for SQL Server, "1" for InterBase, "2" for
            // Firebird. Any other value leaves Translator.DBType and its connection parameters as
            // they were.
            if (ConnectParams[4] == "0")
            {
                Translator.DBType = DBMS.MicrosoftSQL;
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws a
                // FormatException on other text.
                Translator.SetConnectionParametres(ConnectParams[0], Convert.ToBoolean(ConnectParams[3])
                    , "", "", ConnectParams[1], ConnectParams[2]);
            }
            if (ConnectParams[4] == "1")
            {
                Translator.DBType = DBMS.InterBase;
                // InterBase and Firebird use the file ProjectName.FDB inside Path as their
                // database.
                Translator.SetConnectionParametres(ConnectParams[0], Convert.ToBoolean(ConnectParams[3]), ""
                    , Path + "\\" + ProjectName + ".FDB", ConnectParams[1], ConnectParams[2]);
            }
            if (ConnectParams[4] == "2")
            {
                Translator.DBType = DBMS.Firebird;
                Translator.SetConnectionParametres(ConnectParams[0], Convert.ToBoolean(ConnectParams[3]), ""
                                    , Path + "\\" + ProjectName + ".FDB", ConnectParams[1], ConnectParams[2]);
            }
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                    string FileName = Path + "\\" + ProjectName + ".mdf";
                // An existing .mdf is deleted, along with ProjectName_log.ldf, only if the user
                // agrees. Refusing, or failing to delete either file, returns false.
                if (File.Exists(FileName))
                {
                    DialogResult dr = MessageBox.Show("Файл базы данных уже существует. Удалить его?",
                    Application.ProductName, MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        try
                        {
                            File.Delete(FileName);
                        }
                        catch
                        { return false; }
                        FileName = Path + "\\" + ProjectName + "_log.ldf";
                        try
                        {
                            File.Delete(FileName);
                        }
                        catch
                        { return false; }
                    }
                    else return false;
                    
                }
            }
            // A connection is opened only if none is open, and the method returns false if it
            // still is not open afterwards.
            if (Translator.DBState != ConnectionState.Open)
            {
                Translator.OpenConnection();
                if (Translator.DBState != ConnectionState.Open)
                {
                    return false;
                }
            }
            if (Translator.DBType == DBMS.MicrosoftSQL)
            {
                List<string> command_for_transaction = new List<string>();
                string[] command = CreationQueries;
                // The first 13 entries have MyBase replaced by ProjectName. At index 1, entries 1
                // to 4 form one query with Path inserted twice: c1, Path, c2, c3, Path, c4. After
                // i += 4 and the loop step, work resumes at index 6. CreationQueries needs at
                // least 13 entries.
                for (int i = 0; i < 13; i++)
                {
                    string query = command[i].Replace("MyBase", ProjectName);
                    if (i == 1)
                    {
                        query += Path + command[i + 1].Replace("MyBase", ProjectName);
                        query += command[i + 2].Replace("MyBase", ProjectName) + Path + command[i + 3].Replace("MyBase", ProjectName);
                        i += 4;
                    }
                    command_for_transaction.Add(query);
                }
                // Entries from index 13 onward are run as given, with no MyBase replacement.
                for (int i = 13; i < command.Length; i++)
                {
                    string query = command[i];
                    command_for_transaction.Add(query);
                }
                try
                {
                    // The statements run one by one without a transaction. The first SqlException
                    // stops the run and leaves earlier statements in effect, and other exception
                    // types are not caught here.
                    foreach (string item_command in command_for_transaction)
                    {
                        Translator.ExecuteDDLCommand(item_command);
                    }
                    return true;
                }
                catch (SqlException e)
                {
                    MessageBox.Show("Ошибка выполнения транзакции без результата:\n" + e.ToString(), "Ошибка", MessageBoxButtons.OK);
                    return false;
                }
            }
            else
                return true;
        }
        /// <summary>
        /// Метод, создающий генератор и тригер
        /// </summary>
        /// <param name="TableName"></param>
        public static void CreateGeneratorTrigger(string TableName)
        {
            // Builds the generator and trigger names from the table name with underscores removed.
            // Over five characters, the first five are joined to the last six; since such a name
            // has at least six characters, the second Substring is always in range. Goods_Lines
            // becomes GoodssLines, giving genGoodssLines and trigGoodssLines.
            string nameWithoutUnderscores = TableName.Replace("_", "");
            string nameTname;
            if (nameWithoutUnderscores.Length > 5)
            {
                nameTname = nameWithoutUnderscores.Substring(0, 5) + nameWithoutUnderscores.Substring(nameWithoutUnderscores.Length - 6, 6);
            }
            else
            {
                nameTname = nameWithoutUnderscores;
            }
            string nameGen = "gen" + nameTname;
            string nameTrig = "trig" + nameTname;
            string createGeneratorScript = "CREATE generator " + nameGen + ";";
            generator_trigger_list.Add(createGeneratorScript);

            // The generator starts at 0, so the trigger's gen_id step of 1 gives the first
            // inserted row ID 1.
            string toGenInitScript = "SET GENERATOR " + nameGen + " TO 0;";
            generator_trigger_list.Add(toGenInitScript);

            // The trigger fills ID only when an insert supplies null or 0, so an explicit non-zero
            // ID is kept.
            string createTriggerScript = "CREATE TRIGGER " + nameTrig +
             " for " + TableName +
             " active before insert position 0 as begin" +
             " if ((new.id is null) or (new.id = 0)) " +
             " then new.id = gen_id(" + nameGen + ", 1); end;";

            // The scripts only go into generator_trigger_list, which AddObjectToBD runs after the
            // table commands and clears at the start of each object.
            generator_trigger_list.Add(createTriggerScript);
        }
    }
}
