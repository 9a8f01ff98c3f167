/*
 * Models Book and Document definitions as trees of named tables and fields, with
 * System.ComponentModel attributes that label, group and order each property for a
 * PropertyGrid-style editor. A Book or Document owns a Data holding Prop fields and TablePart
 * sub-tables, plus Tabs that hold their own Prop and TablePart lists. Setting Name on Prop,
 * TablePart, Book or Document also derives a database name through transliteration.Front and a
 * synonym through HelpClass.SplitOnTheUppers, so the order of assignments in constructors decides
 * which synonym remains. Prop keeps DataType, its foreign-key flag, ReferenceTable and
 * ReferenceObjectGuid in step by looking up the pairs in GuidToNameDictionary.GuidToName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WorkWithBD
{
    public static class Types
    {
        /// <summary>
        /// One shared, mutable list for the whole process; the setter replaces it for every reader.
        /// "Ссылка" is the value that Prop.DataType tests for.
        /// </summary>
        private static List<string> _Types = new List<string>() { "Число", "Строка", "Дата", "Ссылка" };

        [DisplayName("Типы даных")]
        [Category("1. Основные")]
        [Description("Типы данных")]
        public static List<string> types { get { return _Types; } set { _Types = value; } }
    }
    /// <summary>
    /// One field of a table. Name drives ColumnName and, only while Synonym is "", Synonym as well;
    /// DataType gates the reference fields. The named constructors fill defaults, while Prop() runs
    /// no setters at all.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Prop : FilterablePropertyBase
    {
        private string _Name;
        private string _Synonym;
        private string _Comment;
        private string _ColumnName;
        private string _DataType;
        private int _Length;
        private bool _NonNegative;
        private int _Precision;
        private bool _Password;
        private string _ToolTip;
        private int _ColumnNumber;
        private bool _IsNull;
        /// <summary>
        /// Written only by the DataType setter; as a public field it can also be set directly
        /// without DataType changing.
        /// </summary>
        public bool _IsForeingKey;
        private string _ReferenceTable;
        private string _ReferenceObjectGuid;

        private string _ID;
        [DisplayName("Имя")]
        [Description("Имя реквизита")]
        [Category("1. Основные")]
        [PropertyOrder(10)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                // ColumnName is recomputed on every rename, replacing any value set by hand.
                ColumnName = transliteration.Front(_Name);
                // Null is not equal to "", so in the constructors, where Synonym is still null at
                // this point, nothing is derived; once Synonym is "", the next rename derives it,
                // and later renames then leave it alone.
                if (Synonym == "")
                {
                    Synonym = HelpClass.SplitOnTheUppers(_Name);
                }
            }
        }
        /// <summary>
        /// Shares PropertyOrder 10 with Name; it is read-only for the editor but can still be
        /// assigned from code.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("ID")]
        [Description("ID")]
        [Category("1. Основные")]
        [PropertyOrder(10)]
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        [PropertyOrder(20)]
        [DisplayName("Синоним")]
        [Description("Синоним")]
        [Category("1. Основные")]
        public string Synonym { get => _Synonym; set => _Synonym = value; }

        [PropertyOrder(30)]
        [DisplayName("Комментарий")]
        [Description("Комментарий")]
        [Category("1. Основные")]
        public string Comment { get => _Comment; set => _Comment = value; }

        [Category("1. Основные")]
        [PropertyOrder(40)]
        [DisplayName("Заголовок в БД")]
        [Description("Имя колонки в таблице базы данных")]
        public string ColumnName { get => _ColumnName; set => _ColumnName = value; }

        [TypeConverter(typeof(DataTypeConverter))]
        [DisplayName("Тип данных")]
        [Description("Тип данных")]
        [PropertyOrder(10)]
        [Category("2. Данные")]
        public string DataType
        {
            get
            {
                return _DataType;
            }
            set
            {
                _DataType = value;
                // The foreign-key flag follows DataType alone (the public field _IsForeingKey). Any type
                // other than "Ссылка" also clears the reference through the ReferenceTable setter,
                // which empties ReferenceObjectGuid.
                if (_DataType == "Ссылка")
                {
                    // Switching to "Ссылка" keeps whatever ReferenceTable and ReferenceObjectGuid
                    // already hold; no lookup runs here.
                    _IsForeingKey = true;
                }
                else
                {
                    _IsForeingKey = false;
                    // Passing "" takes the setter's else branch, so no GuidToName scan runs. The
                    // test above is an ordinal, case-sensitive comparison, so "ссылка" or null
                    // also ends up here.
                    ReferenceTable = "";
                }
            }
        }

        [DynamicPropertyFilter("DataType", "Число, Строка")]
        [DisplayName("Длина")]
        [Description("Максимальная длина")]
        [Category("2. Данные")]
        [PropertyOrder(20)]
        public int Length { get => _Length; set => _Length = value; }

        [DynamicPropertyFilter("DataType", "Число")]
        [DisplayName("Точность")]
        [Description("Количество разрядов после запятой")]
        [Category("2. Данные")]
        [PropertyOrder(30)]
        public int Precision { get => _Precision; set => _Precision = value; }

        [DynamicPropertyFilter("DataType", "Число")]
        [DisplayName("Неотрицательное")]
        [Description("Неотрицательное число")]
        [Category("2. Данные")]
        [PropertyOrder(40)]
        public bool NonNegative { get => _NonNegative; set => _NonNegative = value; }

        [DisplayName("Режим пароля")]
        [Description("Вобщем тут понятно")]
        [Category("3. Представление")]
        [PropertyOrder(10)]
        public bool Password { get => _Password; set => _Password = value; }

        [DisplayName("Всплывающая подсказка")]
        [Description("Всплывающая подсказка")]
        [Category("3. Представление")]
        [PropertyOrder(20)]
        public string ToolTip { get => _ToolTip; set => _ToolTip = value; }

        [DisplayName("Обязательное")]
        [Description("Обязательно ли для заполнения")]
        [Category("3. Представление")]
        [PropertyOrder(20)]
        public bool IsNull { get => _IsNull; set => _IsNull = value; }

        /// <summary>
        /// Plain storage with no editor attributes; the constructors set it to 0.
        /// </summary>
        public int ColumnNumber
        {
            get
            {
                return _ColumnNumber;
            }
            set
            {
                _ColumnNumber = value;
            }
        }
        /// <summary>
        /// The stored guid decides the result. The getter rebuilds the name from the guid and the
        /// setter rebuilds the guid from the name, each by a full scan of
        /// GuidToNameDictionary.GuidToName.
        /// </summary>
        [DynamicPropertyFilter("DataType", "Ссылка")]
        [DisplayName("Наименование таблицы")]
        [Description("Имя таблицы, на которую ссылается")]
        [Category("2. Данные")]
        [PropertyOrder(50)]
        [TypeConverter(typeof(ForeignKeyTypeConverter))]
        public string ReferenceTable
        {
            get
            {
                // A null guid, as left by Prop(), is not "", so it goes through the scan as well;
                // no key matches it, and the result is null.
                if (_ReferenceObjectGuid != "")
                {
                    string val = _ReferenceObjectGuid;
                    KeyValuePair<string, string> userNamePair = default(KeyValuePair<string, string>);
                    // There is no break, so if several pairs share this key the last one wins;
                    // with no match, the default pair supplies a null Value.
                    foreach (KeyValuePair<string, string> pair in GuidToNameDictionary.GuidToName)
                    {
                        if (pair.Key == val)
                        {
                            userNamePair = pair;
                        }
                    }
                    // The resolved name is cached in _ReferenceTable, so a table renamed in
                    // GuidToName shows up on the next read. An unknown guid leaves null there.
                    _ReferenceTable = userNamePair.Value;
                    return _ReferenceTable;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                _ReferenceTable = value;
                // Non-empty names are mapped back to a guid. For pairs {g1:"Goods", g2:"Goods"},
                // setting "Goods" stores g2; an unknown name stores a null guid, after which the
                // getter returns null.
                if (value != "")
                {
                    string val = _ReferenceTable;
                    KeyValuePair<string, string> userGuidPair = default(KeyValuePair<string, string>);
                    foreach (KeyValuePair<string, string> pair in GuidToNameDictionary.GuidToName)
                    {
                        if (pair.Value == val)
                        {
                            userGuidPair = pair;
                        }
                    }
                    _ReferenceObjectGuid = userGuidPair.Key;

                }
                else
                {
                    // Clearing the name clears the guid, so the getter returns "" from then on.
                    _ReferenceObjectGuid = "";
                }
            }
        }

        /// <summary>
        /// Writing the guid directly skips the name lookup; ReferenceTable resolves it on its next
        /// read.
        /// </summary>
        [DynamicPropertyFilter("DataType", "Ссылка")]
        [DisplayName("ID Таблицы")]
        [Description("ID таблицы")]
        [Category("2. Данные")]
        [ReadOnly(true)]
        [PropertyOrder(60)]
        public string ReferenceObjectGuid { get => _ReferenceObjectGuid; set => _ReferenceObjectGuid = value; }


        /// Конструктор
        public Prop(string name, Guid ID)
        {
            // A null name becomes "" before the Name setter runs, so transliteration.Front
            // receives "" rather than null.
            if (name == null) { name = ""; };
            // Name is assigned while Synonym is still null, so no synonym is derived; Synonym is
            // then fixed at "".
            Name = name;
            Synonym = "";
            Comment = "";
            // Goes through the DataType setter: "Число" clears the foreign-key flag and, through
            // ReferenceTable = "", the reference guid.
            DataType = "Число";
            Length = 10;
            Precision = 0;
            NonNegative = false;
            ColumnNumber = 0;
            Password = false;
            ToolTip = "";
            IsNull = false;
            // The caller's Guid is stored as a string, so a known ID can be kept across calls.
            this.ID = ID.ToString();
            ReferenceObjectGuid = "";
        }
        /// Конструктор
        public Prop(string name)
        {
            if (name == null) { name = ""; };
            Name = name;
            Synonym = "";
            Comment = "";
            DataType = "Число";
            Length = 10;
            Precision = 0;
            NonNegative = false;
            ColumnNumber = 0;
            Password = false;
            ToolTip = "";
            IsNull = false;
            // Each call draws a fresh Guid, so two Props with the same name still have distinct
            // IDs.
            ID = Guid.NewGuid().ToString();
            ReferenceObjectGuid = "";
        }
        /// <summary>
        /// Every field keeps its default: strings are null, numbers 0 and flags false, and no
        /// setter side effects run.
        /// </summary>
        public Prop() { }
    }


    /// <summary>
    /// A named sub-table with its own Prop list. Unlike Prop, its Name setter overwrites both
    /// TableName and Synonym every time.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class TablePart
    {
        private string _Name;
        private string _Synonym;
        private string _Comment;
        private string _TableName;
        private UsingOfTablePart _Using;
        private List<Prop> _Props;
        private string _ID;

        [Category("1. Основные")]
        [PropertyOrder(10)]
        [DisplayName("Имя")]
        [Description("Имя реквизита")]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                TableName = transliteration.Front(_Name);
                // Synonym is replaced on every rename, including one edited by hand.
                Synonym = HelpClass.SplitOnTheUppers(_Name);
            }
        }
        [Category("1. Основные")]
        [PropertyOrder(10)]
        [ReadOnly(true)]
        [DisplayName("ID")]
        [Description("ID")]
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        [PropertyOrder(20)]
        [Description("Синоним")]
        [Category("1. Основные")]
        [DisplayName("Синоним")]
        public string Synonym { get => _Synonym; set => _Synonym = value; }

        [PropertyOrder(30)]
        [Description("Комментарий")]
        [DisplayName("Комментарий")]
        [Category("1. Основные")]
        public string Comment { get => _Comment; set => _Comment = value; }

        [Category("1. Основные")]
        [DisplayName("Имя таблицы в БД")]
        [PropertyOrder(40)]
        [Description("Имя таблицы в БД")]
        public string TableName { get => _TableName; set => _TableName = value; }

        [Category("3")]
        [Description("Реквизиты табличной части")]
        [DisplayName("Ревизиты")]
        public List<Prop> Props { get => _Props; set => _Props = value; }

        [Description("Кому принадлежит")]
        [Category("2. Использование")]
        [DisplayName("Использование")]
        public UsingOfTablePart Using { get => _Using; set => _Using = value; }

        /// <summary>
        /// Takes the ID string as given, without checks; the other constructor draws a new Guid.
        /// </summary>
        public TablePart(string name, string ID)
        {
            // A null name is replaced by "" so the Name setter never sees null. Synonym comes only
            // from that setter; Comment and Using get fixed defaults.
            if (name == null) { this.Name = ""; }
            else { this.Name = name; }
            Comment = "";
            this.ID = ID;
            Using = UsingOfTablePart.Для_Элемента;
            Props = new List<Prop>();
        }
        public TablePart(string name)
        {
            if (name == null) { this.Name = ""; }
            else { this.Name = name; }
            Comment = "";
            Using = UsingOfTablePart.Для_Элемента;
            ID = Guid.NewGuid().ToString();
            Props = new List<Prop>();
        }
        /// <summary>
        /// Creates the Prop with a fresh Guid ID and appends it. The returned instance is the one
        /// stored in the list, so edits to it show up in Props.
        /// </summary>
        public Prop addprop(string name)
        {
            Prop NewProp = new Prop(name);
            Props.Add(NewProp);
            return NewProp;
        }
        public void deleteprop(Prop deletedProp)
        {
            // List.Remove drops only the first item equal to deletedProp and ignores one that is
            // not in the list; its bool result is discarded here.
            Props.Remove(deletedProp);
        }
    }
    /// <summary>
    /// Stores settings exactly as given. Book creates it as (false, false, 2), so Levels is 2 even
    /// while IsHierarchy is false.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Hierarchy // Иерархия
    {
        private bool _IsHierarchy;
        private bool _IsLimited;
        private int _Levels;
        [Category("1")]
        [Description("Есть ли иерархия?")]
        [DisplayName("Иерархический справочник")]
        public bool IsHierarchy { get => _IsHierarchy; set => _IsHierarchy = value; }
        [Category("1")]
        [Description("")]
        [DisplayName("Ограничение числа уровней")]
        public bool IsLimited { get => _IsLimited; set => _IsLimited = value; }
        [DisplayName("Количество уровней")]
        [Description("Количество уровней иерархии")]
        [Category("1")]
        public int Levels { get => _Levels; set => _Levels = value; }

        public Hierarchy(bool ishierarchy, bool islimited, int levels)
        {
            IsHierarchy = ishierarchy;
            Levels = levels;
            IsLimited = islimited;
        }
    }
    [TypeConverter(typeof(PropertySorter))]
    public class Numeration // Нумерация
    {
        private bool _IsNumeration;
        private int _NumLength;
        private bool _IsUnique;
        private Period _NumPeriod;
        [DisplayName("Автонумерация")]
        [Category("1")]
        [Description("Присутствует ли нумерация")]
        public bool IsNumeration { get => _IsNumeration; set => _IsNumeration = value; }
        [DisplayName("Длина номера")]
        [Category("1")]
        [Description("Длина номера")]
        public int NumLength { get => _NumLength; set => _NumLength = value; }
        [Description("Есть ли контроль уникальности")]
        [Category("1")]
        [DisplayName("Контроль уникальности")]
        public bool IsUnique { get => _IsUnique; set => _IsUnique = value; }
        [Category("1")]
        [Description("Какова периодичность")]
        [DisplayName("Периодичность")]
        public Period NumPeriod { get => _NumPeriod; set => _NumPeriod = value; }

        /// <summary>
        /// Defaults: numbering and uniqueness are on, length is 9 and the period is
        /// В_пределах_года. Only Document(string) and Document(string, string) create one.
        /// </summary>
        public Numeration()
        {
            IsNumeration = true;
            IsUnique = true;
            NumLength = 9;
            NumPeriod = Period.В_пределах_года;
        }
    }
    /// <summary>
    /// Groups Props and TableParts, and has no PropertySorter converter. Its add methods store
    /// instances the caller has already built, so one Prop or TablePart object can sit in a Tabs
    /// and in Data at once.
    /// </summary>
    public class Tabs
    {
        private string _Name;
        private string _Synonym;
        private int _Number;
        private List<Prop> _Props;
        private List<TablePart> _TableParts;

        [Category("1. Основные")]
        [DisplayName("Имя")]
        [Description("Имя реквизита")]
        public string Name { get => _Name; set => _Name = value; }

        [Description("Синоним")]
        [DisplayName("Синоним")]
        [Category("1. Основные")]
        public string Synonym { get => _Synonym; set => _Synonym = value; }

        [DisplayName("Номер")]
        [Category("1. Основные")]
        [Description("Номер")]
        public int Number { get => _Number; set => _Number = value; }

        [Category("3")]
        [DisplayName("Ревизиты")]
        [Description("Реквизиты табличной части")]
        public List<Prop> Props { get => _Props; set => _Props = value; }

        [DisplayName("Табличные части")]
        [Category("3")]
        [Description("Табличные части справочника")]
        public List<TablePart> TableParts { get => _TableParts; set => _TableParts = value; }

        public Tabs()
        {
            TableParts = new List<TablePart>();
            Props = new List<Prop>();
        }
        /// <summary>
        /// Only Name is set: Synonym stays null and Number stays 0.
        /// </summary>
        public Tabs(string Name)
        {
            this.Name = Name;
            TableParts = new List<TablePart>();
            Props = new List<Prop>();
        }
        /// <summary>
        /// Returns its argument so calls can be chained; a null argument is stored as a null entry.
        /// </summary>
        public TablePart addTablePart(TablePart NewTablePart)
        {
            TableParts.Add(NewTablePart);
            return NewTablePart;
        }
        public void deleteTablePart(TablePart deletedTablePart)
        {
            TableParts.Remove(deletedTablePart);
        }
        public Prop addprop(Prop NewProp)
        {
            Props.Add(NewProp);
            return NewProp;
        }
        public void deleteprop(Prop deletedProp)
        {
            Props.Remove(deletedProp);
        }
    }
    /// <summary>
    /// Props and TableParts are read-only for the editor, but both setters are public, and the add
    /// and delete methods change the lists in place.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Data
    {
        private List<Prop> _Props;
        private List<TablePart> _TableParts;

        [ReadOnly(true)]
        [DisplayName("Ревизиты")]
        [Category("3")]
        [Description("Реквизиты справочника")]
        public List<Prop> Props { get => _Props; set => _Props = value; }

        [ReadOnly(true)]
        [DisplayName("Табличные части")]
        [Category("3")]
        [Description("Табличные части справочника")]
        public List<TablePart> TableParts { get => _TableParts; set => _TableParts = value; }

        public Data()
        {
            TableParts = new List<TablePart>();
            Props = new List<Prop>();
        }
        /// <summary>
        /// Unlike Tabs.addTablePart, builds the TablePart from a name, which gives it a new Guid
        /// ID, a TableName from transliteration.Front and a derived Synonym.
        /// </summary>
        public TablePart addTablePart(string name)
        {
            TablePart NewTablePart = new TablePart(name);
            TableParts.Add(NewTablePart);
            return NewTablePart;
        }
        public void deleteTablePart(TablePart deletedTablePart)
        {
            TableParts.Remove(deletedTablePart);
        }
        public Prop addprop(string name)
        {
            Prop NewProp = new Prop(name);
            Props.Add(NewProp);
            return NewProp;
        }
        public void deleteprop(Prop deletedProp)
        {
            Props.Remove(deletedProp);
        }
    }
    /// <summary>
    /// Wraps a list of string ids that starts empty; nothing in these classes adds to it.
    /// </summary>
    public class CatalogOfFields
    {
        private List<string> _ListOfGuids;
        public List<string> ListOfGuids
        {
            get => _ListOfGuids;
            set => _ListOfGuids = value;
        }
        public CatalogOfFields()
        {
            ListOfGuids = new List<string>();
        }
    }

    /// <summary>
    /// Each constructor sets ID to "0" and creates Hierarchy (false, false, 2), Data and Tabs. None
    /// creates ListOfFields, which stays null until assigned.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Book /// справочник
    {
        private string _Name;
        private string _ID;
        private string _Synonym;
        private string _Comment;
        private string _TableName;
        private bool _IsVisible;
        private CatalogOfFields _ListOfFields;
        // Реквизиты:
        private Hierarchy _Hierarchy;
        private Data _Data;
        private List<Tabs> _Tabs;

        [Description("Имя реквизита")]
        [DisplayName("Имя")]
        [Category("1. Основные")]
        [PropertyOrder(10)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                // Renaming rewrites both TableName and Synonym from the new name.
                TableName = transliteration.Front(_Name);
                Synonym = HelpClass.SplitOnTheUppers(_Name);
            }
        }
        [ReadOnly(true)]
        [Category("none")]
        [PropertyOrder(10)]
        [DisplayName("ID")]
        [Description("ID")]
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        [Category("none")]
        [DisplayName("ListOfFields")]
        [PropertyOrder(10)]
        [ReadOnly(true)]
        [Description("ListOfFields")]
        public CatalogOfFields ListOfFields
        {
            get => _ListOfFields;
            set => _ListOfFields = value;
        }

        [Description("Синоним")]
        [PropertyOrder(20)]
        [DisplayName("Синоним")]
        [Category("1. Основные")]
        public string Synonym { get => _Synonym; set => _Synonym = value; }

        [DisplayName("Комментарий")]
        [Description("Комментарий")]
        [Category("1. Основные")]
        [PropertyOrder(30)]
        public string Comment { get => _Comment; set => _Comment = value; }

        [PropertyOrder(40)]
        [Description("Имя таблицы в базе данных")]
        [Category("1. Основные")]
        [DisplayName("Имя таблицы в БД")]
        public string TableName { get => _TableName; set => _TableName = value; }

        [PropertyOrder(50)]
        [Category("1. Основные")]
        [DisplayName("Видимость для пользователя")]
        [Description("Видимость для пользователя")]
        public bool IsVisible { get => _IsVisible; set => _IsVisible = value; }

        [Description("Иерархия")]
        [Category("2. Иерархия")]
        [DisplayName("Иерархия")]
        public Hierarchy Hierarchy { get => _Hierarchy; set => _Hierarchy = value; }

        [DisplayName("Данные")]
        [Category("3. Данные")]
        [Description("Данные")]
        public Data Data { get => _Data; set => _Data = value; }

        [Category("4. Вкладки")]
        [DisplayName("Вкладки")]
        [Description("Вкладки")]
        public List<Tabs> Tabs { get => _Tabs; set => _Tabs = value; }
        /// Конструктор
        public Book(string name, string synonym)
        {
            // The Name setter derives a synonym first, and the next line replaces it with the
            // argument; TableName is then recomputed from the same name.
            Name = name;
            Synonym = synonym;
            TableName = transliteration.Front(name);
            Hierarchy = new Hierarchy(false, false, 2);
            Data = new Data();
            Tabs = new List<Tabs>();
            ID = "0";
        }
        public Book(string name)
        {
            Name = name;
            // Clears the synonym that the Name setter just derived, so Book(name) ends with
            // Synonym equal to "".
            Synonym = "";
            Comment = "";
            TableName = transliteration.Front(name);
            Hierarchy = new Hierarchy(false, false, 2);
            Data = new Data();
            Tabs = new List<Tabs>();
            ID = "0";
        }
        public Book()
        {
            // The Name setter never runs here, so Name, Synonym, Comment and TableName stay null.
            Hierarchy = new Hierarchy(false, false, 2);
            Data = new Data();
            Tabs = new List<Tabs>();
            ID = "0";
        }
    }
    /// <summary>
    /// Mirrors Book, with Numeration in place of Hierarchy. Each constructor sets ID to "0", and
    /// none creates ListOfFields.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class Document /// документ
    {
        private string _Name;
        private string _ID;
        private string _Synonym;
        private string _Comment;
        private string _TableName;
        private bool _IsVisible;
        private CatalogOfFields _ListOfFields;
        // Реквизиты:
        private Numeration _Numeration;
        private Data _Data;
        private List<Tabs> _Tabs;

        [DisplayName("Имя")]
        [Description("Имя реквизита")]
        [Category("1. Основные")]
        [PropertyOrder(10)]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                TableName = transliteration.Front(_Name);
                Synonym = HelpClass.SplitOnTheUppers(_Name);
            }
        }
        [DisplayName("ID")]
        [PropertyOrder(10)]
        [Description("ID")]
        [Category("none")]
        [ReadOnly(true)]
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
        [DisplayName("Синоним")]
        [PropertyOrder(20)]
        [Description("Синоним")]
        [Category("1. Основные")]
        public string Synonym { get => _Synonym; set => _Synonym = value; }
        [PropertyOrder(30)]
        [DisplayName("Комментарий")]
        [Description("Комментарий")]
        [Category("1. Основные")]
        public string Comment { get => _Comment; set => _Comment = value; }

        [PropertyOrder(10)]
        [Description("ListOfFields")]
        [ReadOnly(true)]
        [Category("none")]
        [DisplayName("ListOfFields")]
        public CatalogOfFields ListOfFields
        {
            get => _ListOfFields;
            set => _ListOfFields = value;
        }

        [Description("Имя таблицы в базе данных")]
        [PropertyOrder(40)]
        [DisplayName("Имя таблицы в БД")]
        [Category("1. Основные")]
        public string TableName { get => _TableName; set => _TableName = value; }

        [Description("Видимость для пользователя")]
        [DisplayName("Видимость для пользователя")]
        [PropertyOrder(50)]
        [Category("1. Основные")]
        public bool IsVisible { get => _IsVisible; set => _IsVisible = value; }

        [Category("2. Нумерация")]
        [Description("Нумерация")]
        [DisplayName("Нумерация")]
        public Numeration Numeration { get => _Numeration; set => _Numeration = value; }

        [Category("3. Данные")]
        [DisplayName("Данные")]
        [Description("Данные")]
        public Data Data { get => _Data; set => _Data = value; }

        [Category("4. Вкладки")]
        [DisplayName("Вкладки")]
        [Description("Вкладки")]
        public List<Tabs> Tabs { get => _Tabs; set => _Tabs = value; }

        /// Конструктор
        public Document()
        {
            // Numeration is not created by this constructor. Document(string) and
            // Document(string, string) set it, so code reading Numeration must allow for null.
            Data = new Data();
            Tabs = new List<Tabs>();
            ID = "0";
        }
        public Document(string Name)
        {
            this.Name = Name;
            // Clears the synonym derived by the Name setter; Document(Name, Synonym) puts the
            // argument there instead.
            Synonym = "";
            Comment = "";
            // Each Document gets its own Numeration with that class's defaults.
            Numeration = new Numeration();
            Data = new Data();
            Tabs = new List<Tabs>();
            ID = "0";
        }
        public Document(string Name, string Synonym)
        {
            this.Name = Name;
            this.Synonym = Synonym;
            Comment = "";
            Numeration = new Numeration();
            Data = new Data();
            Tabs = new List<Tabs>();

            ID = "0";
        }
    }
}
