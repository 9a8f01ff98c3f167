/*
 * Plain data holders describe one report: ReportXML groups a name, a type, a list of FieldsRow
 * columns, one QueryData and a list of CalculatedField entries. Each type only stores what callers
 * assign, with no validation or behaviour of its own. ReportXML, CalculatedField and QueryData
 * create their lists in their constructors, so callers can add items through the getters straight
 * after construction. Every list getter returns the stored list itself, so changes made through it
 * are seen by every holder of that object.
 */
using System.Collections.Generic;
using static DBShell.Translator;

namespace ReportGeneration
{
    /// <summary>
    /// Root object of a report; it owns its column rows, query description and calculated fields.
    /// </summary>
    public class ReportXML
    {
        private string _ReportName;
        private string _ReportType;
        /// <summary>
        /// Collection properties pass references straight through, so assigning null here or below
        /// replaces the list the constructor created and later getter users see null.
        /// </summary>
        private List<FieldsRow> _fields_row;
        private QueryData _Query_Data;
        private List<CalculatedField> _CalculatedFields;

        public string ReportName
        {
            set
            {
                _ReportName = value;
            }
            get
            {
                return (_ReportName);
            }
        }

        public string ReportType
        {
            set
            {
                _ReportType = value;
            }
            get
            {
                return (_ReportType);
            }
        }

        public List<FieldsRow> fields_row
        {
            set
            {
                _fields_row = value;
            }
            get
            {
                return (_fields_row);
            }
        }

        public QueryData Query_Data
        {
            set
            {
                _Query_Data = value;
            }
            get
            {
                return (_Query_Data);
            }
        }

        public List<CalculatedField> CalculatedFields
        {
            set
            {
                _CalculatedFields = value;
            }
            get
            {
                return (_CalculatedFields);
            }
        }

        /// <summary>
        /// Starts every collection empty rather than null, so a fresh report has zero rows, an
        /// empty query and zero calculated fields; the two string properties stay null until set.
        /// </summary>
        public ReportXML()
        {
            _fields_row = new List<FieldsRow>();
            _Query_Data = new QueryData();
            _CalculatedFields = new List<CalculatedField>();
        }
    }

    /// <summary>
    /// Names a derived field and keeps its function entries as an ordered list of strings.
    /// </summary>
    public class CalculatedField
    {
        private string _FieldsName;
        private List<string> _Function;

        public string FieldsName
        {
            set
            {
                _FieldsName = value;
            }
            get
            {
                return (_FieldsName);
            }
        }

        public List<string> Function
        {
            set
            {
                _Function = value;
            }
            get
            {
                return (_Function);
            }
        }

        /// <summary>
        /// Only the function list is created; FieldsName stays null until assigned.
        /// </summary>
        public CalculatedField()
        {
            _Function = new List<string>();
        }
    }

    /// <summary>
    /// One column of the report; it has no constructor, so its fields take their default values.
    /// </summary>
    public class FieldsRow
    {
        private string _TableName;
        private string _FieldsName;
        /// <summary>
        /// Defaults to false, so a newly created row is hidden until IsShown is set to true.
        /// </summary>
        private bool _IsShown;
        private string _Sort;
        private string _View_Text;
        private string _Location;
        private string _Function;
        /// <summary>
        /// Defaults to 0; two rows left unset both report position 0, and nothing here rejects the
        /// duplicate.
        /// </summary>
        private int _PositionNumber;

        public string TableName
        {
            set
            {
                _TableName = value;
            }
            get
            {
                return (_TableName);
            }
        }

        public string FieldsName
        {
            set
            {
                _FieldsName = value;
            }
            get
            {
                return (_FieldsName);
            }
        }

        public bool IsShown
        {
            set
            {
                _IsShown = value;
            }
            get
            {
                return (_IsShown);
            }
        }

        public string Sort
        {
            set
            {
                _Sort = value;
            }
            get
            {
                return (_Sort);
            }
        }

        public string View_Text
        {
            set
            {
                _View_Text = value;
            }
            get
            {
                return (_View_Text);
            }
        }

        public string Location
        {
            set
            {
                _Location = value;
            }
            get
            {
                return (_Location);
            }
        }

        public string Function
        {
            set
            {
                _Function = value;
            }
            get
            {
                return (_Function);
            }
        }

        public int PositionNumber
        {
            set
            {
                _PositionNumber = value;
            }
            get
            {
                return (_PositionNumber);
            }
        }
    }

    /// <summary>
    /// Holds the parts of a query as separate lists; nothing ties entries in one list to entries in
    /// another, so any pairing by index is up to the code that fills and reads them.
    /// </summary>
    public class QueryData
    {
        private List<string> _MainTable;
        private List<string> _Parameters;
        private List<string> _JoinTable;
        private List<string> _JoinCondition;
        /// <summary>
        /// Unlike the other parts, WHERE entries are Condition objects rather than plain strings.
        /// </summary>
        private List<Condition> _WhereCondition;
        private List<string> _Order;
        private List<string> _Group;

        public List<string> MainTable
        {
            set
            {
                _MainTable = value;
            }
            get
            {
                return (_MainTable);
            }
        }

        public List<string> Parameters
        {
            set
            {
                _Parameters = value;
            }
            get
            {
                return (_Parameters);
            }
        }

        public List<string> JoinTable
        {
            set
            {
                _JoinTable = value;
            }
            get
            {
                return (_JoinTable);
            }
        }

        public List<string> JoinCondition
        {
            set
            {
                _JoinCondition = value;
            }
            get
            {
                return (_JoinCondition);
            }
        }

        public List<Condition> WhereCondition
        {
            set
            {
                _WhereCondition = value;
            }
            get
            {
                return (_WhereCondition);
            }
        }

        public List<string> Order
        {
            set
            {
                _Order = value;
            }
            get
            {
                return (_Order);
            }
        }

        public List<string> Group
        {
            set
            {
                _Group = value;
            }
            get
            {
                return (_Group);
            }
        }
        /// <summary>
        /// Creates all seven lists empty, so a new QueryData has zero entries in every part rather
        /// than null.
        /// </summary>
        public QueryData()
        {
            _MainTable = new List<string>();
            _Parameters = new List<string>();
            _JoinTable = new List<string>();
            _JoinCondition = new List<string>();
            _WhereCondition = new List<Condition>();
            _Order = new List<string>();
            _Group = new List<string>();
        }
    }
}
