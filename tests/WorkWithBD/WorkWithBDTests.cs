/*
 * Tests that build the dormitory model, write it to a configuration folder as XML and create or
 * alter database tables from it through Transaction. Model writes the folder with
 * ConvertTypeToXML, which is reached by reflection. The folder is then read back by Create_BD or
 * GetObjectsFromXMLFiles. CreateTests holds the database checks, and each subclass constructor
 * points Translator at a new Firebird or SQL Server database that has a MetaObjects table.
 * ModelTests covers property grid rows, transliterated names and XML round trips without any
 * database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DBShell;
using FirebirdSql.Data.FirebirdClient;
using Tests;
using WorkWithBD;
using Xunit;

/// <summary>
/// Helpers that build the sample objects and write them out as a configuration the program can
/// read.
/// </summary>
static class Model {
    /// <summary>
    /// Looks up the public static method by name on SyvoLio.ConvertTypeToXML in Book's assembly and
    /// invokes it. The arguments are passed unchanged, and callers cast the result themselves.
    /// </summary>
    public static object Xml(string method, params object[] args) {
        return typeof(Book).Assembly.GetType("SyvoLio.ConvertTypeToXML").GetMethod(method).Invoke(null, args);
    }

    /// <summary>
    /// Reads a string property by name through reflection, so Book and Document are handled alike.
    /// </summary>
    static string Get(object o, string property) {
        return (string)o.GetType().GetProperty(property).GetValue(o, null);
    }

    /// <summary>
    /// Defaults give a length of 10 and a precision of 0. For a reference, the referenced object's
    /// ID string is stored as ReferenceObjectGuid.
    /// </summary>
    public static Prop Add(List<Prop> props, string name, string type, int length = 10, int precision = 0, object reference = null) {
        Prop p = new Prop(name) { DataType = type, Length = length, Precision = precision };
        if (reference != null)
            p.ReferenceObjectGuid = Get(reference, "ID");
        props.Add(p);
        return p;
    }

    // Общежития; Комнаты (ссылка на Общежития, табличная часть Мебель); документ Заявление (ссылка на Комнаты).
    public static object[] Dormitory() {
        // Objects are built in reference order, because each reference reads the ID of an object
        // made earlier.
        Book hostels = new Book("Общежития") { ID = Guid.NewGuid().ToString(), ListOfFields = new CatalogOfFields() };
        Add(hostels.Data.Props, "Наименование", "Строка", 100);
        Book rooms = new Book("Комнаты") { ID = Guid.NewGuid().ToString(), ListOfFields = new CatalogOfFields() };
        Add(rooms.Data.Props, "Номер", "Строка");
        // Length 6 with precision 2 makes the column decimal, which is why the tests expect 0m.
        Add(rooms.Data.Props, "Площадь", "Число", 6, 2);
        Add(rooms.Data.Props, "ДатаРемонта", "Дата");
        Add(rooms.Data.Props, "ИдОбщежития", "Ссылка", reference: hostels);
        TablePart furniture = rooms.Data.addTablePart("Мебель");
        Add(furniture.Props, "Предмет", "Строка", 50);
        Add(furniture.Props, "Количество", "Число", 3);
        Document claim = new Document("Заявление") { ID = Guid.NewGuid().ToString(), ListOfFields = new CatalogOfFields() };
        Add(claim.Data.Props, "ИдКомнаты", "Ссылка", reference: rooms);
        // Callers depend on this order: index 1 is rooms, and the MetaObjects check compares rows
        // in this order.
        return new object[] { hostels, rooms, claim };
    }

    /// <summary>
    /// Папка конфигурации: main.xml и по файлу на объект, записанному ConvertTypeToXML.
    /// </summary>
    public static string WriteConfiguration(params object[] objects) {
        // A new temp folder per call keeps the configurations of different tests apart.
        string dir = Path.Combine(Path.GetTempPath(), "conf" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Every ID maps to its table name while the object files below are written.
        foreach (object o in objects)
            GuidToNameDictionary.GuidToName[Get(o, "ID")] = Get(o, "TableName");
        XmlDocument main = new XmlDocument();
        XmlNode metaObjects = main.AppendChild(main.CreateElement("Project")).AppendChild(main.CreateElement("MetaObjects"));
        // Objects are grouped by runtime type name, so Book and Document each get their own
        // Category. Any key other than "Book" gets the document default name.
        foreach (IGrouping<string, object> category in objects.GroupBy(o => o.GetType().Name)) {
            XmlElement c = (XmlElement)metaObjects.AppendChild(main.CreateElement("Category"));
            c.SetAttribute("objectName", category.Key);
            c.SetAttribute("defaultName", category.Key == "Book" ? "Справочник" : "Документ");
            foreach (object o in category) {
                XmlElement m = (XmlElement)c.AppendChild(main.CreateElement("MetaObject"));
                m.SetAttribute("ID", Get(o, "ID"));
                m.AppendChild(main.CreateElement("Name")).InnerText = Get(o, "Name");
                // The File entry and the saved file share TableName + ".xml", so main.xml points
                // at each object's file.
                m.AppendChild(main.CreateElement("File")).InnerText = Get(o, "TableName") + ".xml";
                ((XmlDocument)Xml("AnyTypeToXML", o)).Save(Path.Combine(dir, Get(o, "TableName") + ".xml"));
            }
        }
        main.Save(Path.Combine(dir, "main.xml"));
        // Как при входе в программу (EnterForm): словарь имён собирается заново при чтении конфигурации.
        GuidToNameDictionary.GuidToName = new Dictionary<string, string>();
        return dir;
    }
}

/// <summary>
/// Задания 1 и 2 на новой базе, которую готовит наследник: таблица MetaObjects, как в скрипте создания базы,
/// и Translator, направленный на эту базу.
/// </summary>
public abstract class CreateTests {
    /// <summary>
    /// Builds InsertInto lists for the subclasses.
    /// </summary>
    protected static List<string> L(params string[] items) { return items.ToList(); }

    /// <summary>
    /// The four tables made from Dormitory: two catalogues, the Mebel table part and the Zayavlenie
    /// document.
    /// </summary>
    static readonly string[] Tables = { "Obshhezhitiya", "Komnaty", "Mebel", "Zayavlenie" };

    [Fact]
    public void CreateBuildsTablesDefaultsKeysAndMetaObjects() {
        object[] objects = Model.Dormitory();
        string dir = Model.WriteConfiguration(objects);
        bool ok = false;
        // Distinct allows the confirmation to appear more than once, as long as no other dialog
        // does.
        List<string> seen = Dialogs.Answer(() => ok = Transaction.Create_BD(dir), DialogResult.Yes);
        Assert.True(ok);
        Assert.Equal(new[] { "Подтверждение изменений базы данных" }, seen.Distinct());
        // Upper-casing makes the comparison independent of how each DBMS reports name case.
        Assert.Equal(new[] { "ID", "NOMER", "PLOSHHAD", "DATAREMONTA", "IDOBSHHEZHITIYA" },
            Translator.SelectTable("Komnaty", new[] { "*" }).Columns.Cast<DataColumn>().Select(c => c.ColumnName.ToUpper()));
        // ID даёт сервер (IDENTITY или генератор с триггером), пропущенные столбцы получают значения по умолчанию.
        Translator.InsertInto("Obshhezhitiya", L("Naimenovanie"), L("Общежитие 1"));
        // "1" is the hostel row just inserted, the first ID the server hands out.
        Translator.InsertInto("Komnaty", L("IdObshhezhitiya"), L("1"));
        // FORKEY links the Mebel row to room 1.
        Translator.InsertInto("Mebel", L("FORKEY", "Predmet"), L("1", "Стол"));
        Translator.InsertInto("Zayavlenie", L("IdKomnaty"), L("1"));
        DataRow room = Translator.SelectTable("Komnaty", new[] { "*" }).Rows[0];
        Assert.Equal(1, Convert.ToInt32(room["ID"]));
        Assert.Equal("", room["Nomer"]);
        Assert.Equal(0m, room["Ploshhad"]);
        Assert.IsType<DateTime>(room["DataRemonta"]);
        // The document's Provodka column defaults to 0.
        Assert.Equal(0, Convert.ToInt32(Translator.SelectScalar("Zayavlenie", "Provodka")));
        // Внешние ключи: ссылки и FORKEY табличной части.
        Assert.ThrowsAny<Exception>(() => Translator.InsertInto("Komnaty", L("IdObshhezhitiya"), L("2")));
        Assert.ThrowsAny<Exception>(() => Translator.InsertInto("Mebel", L("FORKEY"), L("2")));
        Assert.ThrowsAny<Exception>(() => Translator.InsertInto("Zayavlenie", L("IdKomnaty"), L("2")));
        // ObjectTypeID is 1 for a Book and 2 for a Document. Rows are compared, in the order
        // returned, against the objects in Dormitory order.
        DataTable meta = Translator.SelectTable("MetaObjects", new[] { "ObjectTypeID", "ObjectID" });
        Assert.Equal(objects.Select(o => (o is Book ? "1 " : "2 ") + o.GetType().GetProperty("ID").GetValue(o, null)),
            meta.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
    }

    [Fact]
    public void AnsweringNoLeavesDatabaseAsItWas() {
        string dir = Model.WriteConfiguration(Model.Dormitory());
        // Answering No must leave every table uncreated and MetaObjects empty.
        Dialogs.Answer(() => Transaction.Create_BD(dir), DialogResult.No);
        foreach (string table in Tables)
            Assert.Null(Translator.SelectTable(table, new[] { "*" }));
        // COUNT(*) is passed as the column expression to SelectScalar.
        Assert.Equal(0, Convert.ToInt32(Translator.SelectScalar("MetaObjects", "COUNT(*)")));
    }

    [Fact]
    public void ReferenceWithoutTableIsNamedAndLeftWithoutKey() {
        Book rooms = new Book("Комнаты") { ID = Guid.NewGuid().ToString(), ListOfFields = new CatalogOfFields() };
        // No reference is passed, so ReferenceObjectGuid stays unset.
        Model.Add(rooms.Data.Props, "ИдОбщежития", "Ссылка");
        string dir = Model.WriteConfiguration(rooms);
        bool ok = false;
        List<string> seen = Dialogs.Answer(() => ok = Transaction.Create_BD(dir), DialogResult.Yes);
        Assert.True(ok);
        // The message is matched exactly, including its trailing space. Answering Yes still lets
        // the creation succeed.
        Assert.Equal("Реквизит IdObshhezhitiya, таблицы Komnaty содержит ссылку на не существующий объект ", seen[0]);
        // No foreign key exists, so any value is accepted.
        Translator.InsertInto("Komnaty", L("IdObshhezhitiya"), L("5"));
    }
}

public class ModelTests {
    [Fact]
    public void PropRowsComeSortedFilteredByTypeWithListsAndNamesTransliterated() {
        // The single entry becomes the only standard value offered for ReferenceTable below.
        GuidToNameDictionary.GuidToName = new Dictionary<string, string> { { Guid.NewGuid().ToString(), "Obshhezhitiya" } };
        Prop prop = new Prop("Проживающие");
        // The converter supplies the grid rows in the order asserted next.
        PropertyDescriptorCollection rows = TypeDescriptor.GetConverter(prop).GetProperties(prop);
        Assert.Equal(new[] { "ColumnNumber", "DataType", "ID", "Name", "Password", "IsNull", "Length", "Synonym", "ToolTip",
            "Comment", "Precision", "ColumnName", "NonNegative" }, rows.Cast<PropertyDescriptor>().Select(d => d.Name));
        Assert.Equal(Types.types, rows["DataType"].Converter.GetStandardValues());
        Assert.Equal("Prozhivayushhie", prop.ColumnName);
        // DataType is set through its descriptor, then only the Length, Precision and Reference
        // rows still shown are listed. For example, Строка shows Length and Дата shows none.
        Func<string, string> shown = type => {
            TypeDescriptor.GetProperties(prop)["DataType"].SetValue(prop, type);
            return string.Join(" ", TypeDescriptor.GetConverter(prop).GetProperties(prop).Cast<PropertyDescriptor>()
                .Select(d => d.Name).Where(n => n.StartsWith("Length") || n.StartsWith("Precision") || n.StartsWith("Reference")));
        };
        Assert.Equal("Length", shown("Строка"));
        Assert.Equal("", shown("Дата"));
        Assert.Equal("Length Precision", shown("Число"));
        Assert.Equal("ReferenceTable ReferenceObjectGuid", shown("Ссылка"));
        Assert.Equal(new[] { "Obshhezhitiya" }, TypeDescriptor.GetProperties(prop)["ReferenceTable"].Converter.GetStandardValues());
        // A rename through the descriptor recomputes the transliterated ColumnName.
        TypeDescriptor.GetProperties(prop)["Name"].SetValue(prop, "ЖурналНачисленийИОплат");
        Assert.Equal("ZHurnalNachislenijIOplat", prop.ColumnName);
        Book book = new Book("Факультеты");
        TablePart part = book.Data.addTablePart("КвитанцияОбОплате");
        // A book rename changes its TableName, while the table part keeps a name made from its
        // own.
        TypeDescriptor.GetProperties(book)["Name"].SetValue(book, "Этажи2Б");
        Assert.Equal("Etazhi2B", book.TableName);
        Assert.Equal("KvitanciyaObOplate", part.TableName);
    }

    [Fact]
    public void BookComesBackEqualFromXml() {
        object[] objects = Model.Dormitory();
        Book rooms = (Book)objects[1];
        // Fields, a tab and a hierarchy are filled in, so the round trip covers them too.
        rooms.ListOfFields.ListOfGuids.Add(rooms.Data.Props[0].ID);
        rooms.Tabs.Add(new Tabs("Основное") { Synonym = "Основное", Number = 1 });
        rooms.Tabs[0].addprop(rooms.Data.Props[1]);
        rooms.Hierarchy = new Hierarchy(true, true, 3);
        GuidToNameDictionary.GuidToName = new Dictionary<string, string> { { ((Book)objects[0]).ID, "Obshhezhitiya" } };
        XmlDocument xml = (XmlDocument)Model.Xml("AnyTypeToXML", rooms);
        Book back = new Book();
        Model.Xml("XMLToAnyType", back, xml);
        // Writing the read-back book again must give identical XML.
        Assert.Equal(xml.OuterXml, ((XmlDocument)Model.Xml("AnyTypeToXML", back)).OuterXml);
        // Props[3] is ИдОбщежития, whose reference must survive the trip.
        Assert.Equal(((Book)objects[0]).ID, back.Data.Props[3].ReferenceObjectGuid);
        Assert.Equal("Obshhezhitiya", back.Data.Props[3].ReferenceTable);
        Assert.Equal("Mebel", back.Data.TableParts[0].TableName);
        // Количество has precision 0 and Площадь has 2, giving a sum of 2.
        Assert.Equal(2, back.Data.TableParts[0].Props[1].Precision + back.Data.Props[1].Precision);
    }

    [Fact]
    public void NullsNullablesReadOnlyAndMissingElementsComeBackFromXml() {
        Guid room = Guid.NewGuid();
        XmlDocument xml = (XmlDocument)Model.Xml("AnyTypeToXML", new Stay { Before = new Stay { Note = "Комната 101", Floor = 1 }, Room = room });
        // Without a Floor element the nullable stays null. The null top-level Note comes back as
        // "", and the nested null Before stays null.
        xml.DocumentElement.RemoveChild(xml.DocumentElement["Floor"]);
        Stay back = new Stay();
        Model.Xml("XMLToAnyType", back, xml);
        Assert.Equal(new object[] { room, null, "", 1, null }, new object[] { back.Room, back.Floor, back.Note, back.Before.Floor, back.Before.Before });
        // A Document built with two strings writes a NumLength of 9 typed as Int32.
        Assert.Contains("<NumLength Type=\"Int32\">9</NumLength>", ((XmlDocument)Model.Xml("AnyTypeToXML", new Document("Заявление", "Заявление о заселении"))).OuterXml);
    }

    [Fact]
    public void ConfigurationIsReadAgain() {
        string dir = Model.WriteConfiguration(Model.Dormitory());
        List<object> objects = new List<object>();
        // A second read into the same list still leaves three objects.
        Transaction.GetObjectsFromXMLFiles(objects, dir);
        Transaction.GetObjectsFromXMLFiles(objects, dir);
        Assert.Equal(3, objects.Count);
    }
}

public class FirebirdCreateTests : CreateTests {
    /// <summary>
    /// Falls back to "masterkey" when FB_PASSWORD is unset.
    /// </summary>
    static readonly string Password = Environment.GetEnvironmentVariable("FB_PASSWORD") ?? "masterkey";

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own database file.
    /// </summary>
    public FirebirdCreateTests() {
        string file = Path.Combine(Path.GetTempPath(), "wwbd" + Guid.NewGuid().ToString("N") + ".fdb");
        FbConnection.CreateDatabase(new FbConnectionStringBuilder { DataSource = "localhost", Database = file, UserID = "SYSDBA", Password = Password, Charset = "UTF8" }.ConnectionString, 4096, true, false);
        Translator.DBType = DBMS.Firebird;
        Translator.SetConnectionParametres("localhost", true, "", file, "SYSDBA", Password);
        Translator.OpenConnection();
        // This is the Firebird form of the MetaObjects table, with an identity ID.
        Translator.ExecuteDDLCommand("CREATE TABLE MetaObjects (ID int GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY, ObjectTypeID int NOT NULL, "
            + "ObjectName varchar(255), ObjectDefinition blob sub_type text, ObjectID varchar(50) NOT NULL)");
    }
}

public class SqlServerCreateTests : CreateTests {
    /// <summary>
    /// No fallback: the test needs SA_PASSWORD set.
    /// </summary>
    static readonly string Password = Environment.GetEnvironmentVariable("SA_PASSWORD");

    public SqlServerCreateTests() {
        string name = "wwbd" + Guid.NewGuid().ToString("N");
        Translator.DBType = DBMS.MicrosoftSQL;
        // The new database is created from master, then the connection moves to it.
        Translator.SetConnectionParametres("127.0.0.1", true, "", "master", "sa", Password);
        Translator.ExecuteDDLCommand("CREATE DATABASE " + name);
        Translator.SetConnectionParametres("127.0.0.1", true, "", name, "sa", Password);
        Translator.OpenConnection();
        Translator.ExecuteDDLCommand("CREATE TABLE MetaObjects ( ID int IDENTITY PRIMARY KEY NOT NULL, ObjectTypeID int NOT NULL, "
            + "ObjectName nvarchar(255) NULL, ObjectDefinition nvarchar(max) NULL, ObjectID nvarchar(50) NOT NULL)");
    }

    [Fact]
    public void ChangedObjectAltersItsTablesAndMetaObjectsRow() {
        object[] objects = Model.Dormitory();
        Book rooms = (Book)objects[1];
        string dir = Model.WriteConfiguration(objects);
        Dialogs.Answer(() => Transaction.Create_BD(dir), DialogResult.Yes);
        // Renames a field, turns Площадь into a string, deletes ДатаРемонта, adds Этаж and adds a
        // Жильцы table part.
        rooms.Data.Props[0].Name = "НомерКомнаты";
        rooms.Data.Props[1].DataType = "Строка";
        rooms.Data.deleteprop(rooms.Data.Props[2]);
        rooms.Data.addprop("Этаж");
        Model.Add(rooms.Data.addTablePart("Жильцы").Props, "ФИО", "Строка", 100);
        bool ok = false;
        List<string> seen = Dialogs.Answer(() => ok = Transaction.AddObjectToBD(rooms, false), DialogResult.Yes);
        Assert.True(ok);
        Assert.Equal(new[] { "Подтверждение изменений базы данных" }, seen);
        // Sorting makes the check independent of where altered or added columns end up.
        Assert.Equal(new[] { "ETAZH", "ID", "IDOBSHHEZHITIYA", "NOMERKOMNATY", "PLOSHHAD" },
            Translator.SelectTable("Komnaty", new[] { "*" }).Columns.Cast<DataColumn>().Select(c => c.ColumnName.ToUpper()).OrderBy(c => c));
        Translator.InsertInto("Komnaty", L("NomerKomnaty"), L("101"));
        DataRow room = Translator.SelectTable("Komnaty", new[] { "*" }).Rows[0];
        // Ploshhad is now a string, so its default is "". The new Etazh defaults to 0m.
        Assert.Equal("", room["Ploshhad"]);
        Assert.Equal(0m, room["Etazh"]);
        Translator.InsertInto("ZHilcy", L("FORKEY", "FIO"), L(room["ID"].ToString(), "Иванов"));
        // Room 999 does not exist, so the new part's FORKEY rejects the row.
        Assert.ThrowsAny<Exception>(() => Translator.InsertInto("ZHilcy", L("FORKEY"), L("999")));
        // The MetaObjects row must hold the object's current XML, found by its quoted ObjectID.
        Assert.Equal(((XmlDocument)Model.Xml("AnyTypeToXML", rooms)).OuterXml,
            Translator.SelectScalar("MetaObjects", "ObjectDefinition", new Translator.Condition("ObjectID", "'" + rooms.ID + "'")));
    }

    [Fact]
    public void HierarchyTurnedOnOverExistingRows() {
        object[] objects = Model.Dormitory();
        Book rooms = (Book)objects[1];
        Dialogs.Answer(() => Transaction.Create_BD(Model.WriteConfiguration(objects)), DialogResult.Yes);
        Translator.InsertInto("Komnaty", L("Nomer"), L("101"));
        rooms.Hierarchy.IsHierarchy = true;
        bool ok = false;
        Dialogs.Answer(() => ok = Transaction.AddObjectToBD(rooms, false), DialogResult.Yes);
        Assert.True(ok);
        // The row that existed before the hierarchy was turned on gets Parent 0.
        Assert.Equal(0, Convert.ToInt32(Translator.SelectScalar("Komnaty", "Parent")));
    }
}

namespace Tests {
    /// <summary>
    /// Round-trip sample: a nested Stay, a string, a Guid, a nullable int and the read-only Nights.
    /// </summary>
    public class Stay {
        public Stay Before { get; set; }
        public string Note { get; set; }
        public Guid Room { get; set; }
        public int? Floor { get; set; }
        public int Nights { get { return 3; } }
    }
}
