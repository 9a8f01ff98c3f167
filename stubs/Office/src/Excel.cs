// Stands in for Microsoft Office Excel interop (Microsoft.Office.Interop.Excel) for this program.
// Nothing is shown: a workbook lives in memory, SaveAs/Save write it and Open/Workbooks.Add(template)
// read it back as SpreadsheetML 2003 XML (which Excel opens too), whatever the file's extension.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlWorkbookNormal, xlExcel8 }
    public enum XlSaveAsAccessMode { xlNoChange }
    /// <summary>
    /// Members here are numbered from 0, unlike Excel's own constants such as xlLeft = -4131, so
    /// only passing the enum member, whose name Align writes, works as in Excel.
    /// </summary>
    public enum Constants { xlLeft, xlCenter, xlRight, xlBottom }
    public enum XlHAlign { xlHAlignCenter }
    // Values index Border.Styles, the SpreadsheetML names.
    public enum XlLineStyle { xlLineStyleNone, xlContinuous }
    // Values are the SpreadsheetML weights.
    public enum XlBorderWeight { xlThin = 1, xlMedium = 2 }
    public enum XlBordersIndex { xlEdgeLeft, xlEdgeTop, xlEdgeRight, xlEdgeBottom, xlInsideVertical, xlInsideHorizontal, xlDiagonalDown, xlDiagonalUp }
    public enum XlCellType { xlCellTypeLastCell }
    public enum XlFindLookIn { xlValues }
    public enum XlLookAt { xlPart }
    public enum XlSearchOrder { xlByRows }
    public enum XlSearchDirection { xlNext }
    public enum XlInsertShiftDirection { xlShiftDown }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove }
    public enum XlDeleteShiftDirection { xlShiftUp }

    public class Application
    {
        internal List<Workbook> Books = new List<Workbook>();
        /// <summary>
        /// Visible, DisplayAlerts and ScreenUpdating are only stored in this stub, whereas in Excel
        /// they show the window, turn prompts off and pause screen redraw.
        /// </summary>
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; }
        public int SheetsInNewWorkbook { get; set; } = 1;
        public Workbooks Workbooks => new Workbooks(this);
        // The sheets of the workbook added or opened last.
        public Sheets Worksheets => Books[Books.Count - 1].Worksheets;
        public void Quit() { Books.Clear(); }
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        readonly Application app;
        internal Workbooks(Application a) { app = a; }
        public Workbook this[object Index] => app.Books[Convert.ToInt32(Index) - 1];

        // A template file gives the new workbook its sheets; the workbook has no file name yet.
        public Workbook Add(object Template = null)
        {
            var b = new Workbook(app);
            if (Template is string t) b.Load(t);
            else for (int i = 1; i <= app.SheetsInNewWorkbook; i++) b.List.Add(new Worksheet("Лист" + i));
            app.Books.Add(b);
            return b;
        }

        /// <summary>
        /// Options such as a password or a read-only flag are ignored here. The file is read only
        /// as SpreadsheetML XML, whereas Excel also opens its binary and Open XML workbooks.
        /// </summary>
        public Workbook Open(string Filename, params object[] Options)
        {
            var b = Add(Filename);
            b.File = Filename;
            return b;
        }
    }

    public class Workbook
    {
        internal const string SS = "urn:schemas-microsoft-com:office:spreadsheet", X = "urn:schemas-microsoft-com:office:excel";
        internal readonly Application App;
        internal List<Worksheet> List = new List<Worksheet>();
        internal string File;
        // Parts of a read file that are kept as they were: workbook options and the Default style.
        List<XmlElement> extra = new List<XmlElement>();
        XmlElement defStyle;

        internal Workbook(Application a) { App = a; }
        public bool Saved { get; set; }
        public Sheets Worksheets => new Sheets(this);

        /// <summary>
        /// Options, the file format among them, are ignored here, so the workbook is always written
        /// as SpreadsheetML XML, whereas Excel writes the format asked for.
        /// </summary>
        public void SaveAs(object Filename, params object[] Options)
        {
            File = (string)Filename;
            Save();
        }

        public void Save()
        {
            if (File == null) throw new InvalidOperationException("Книга ещё не сохранялась.");
            Write();
            Saved = true;
        }

        /// <summary>
        /// Without SaveChanges set to true, changes are dropped silently here and RouteWorkbook is
        /// ignored, whereas Excel asks the user when changes are unsaved, SaveChanges is left out
        /// and DisplayAlerts is on.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (SaveChanges is bool s && s)
            {
                if (Filename is string f && f != "") File = f;
                Save();
            }
            App.Books.Remove(this);
        }

        static IEnumerable<XmlElement> Kids(XmlNode e) => e.ChildNodes.OfType<XmlElement>();
        static bool Is(XmlElement e, string name) => e.NamespaceURI == SS && e.LocalName == name;
        static string Att(XmlElement e, string name) => e.HasAttribute(name, SS) ? e.GetAttribute(name, SS) : null;
        static int Idx(XmlElement e, int prev) => int.TryParse(Att(e, "Index"), out int i) ? i : prev + 1;

        internal void Load(string path)
        {
            var d = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            using (var f = System.IO.File.OpenRead(path)) d.Load(f);
            var styles = new Dictionary<string, SortedDictionary<string, string>>();
            var names = new List<(Worksheet, XmlElement)>();
            foreach (var e in Kids(d.DocumentElement))
            {
                if (Is(e, "Styles"))
                    foreach (var st in Kids(e))
                        if (Att(st, "ID") == "Default") defStyle = st;
                        else styles[Att(st, "ID") ?? ""] = ReadStyle(st);
                else if (Is(e, "Names")) names.AddRange(Kids(e).Select(n => ((Worksheet)null, n)));
                else if (Is(e, "Worksheet"))
                {
                    var s = new Worksheet(Att(e, "Name") ?? "Лист" + (List.Count + 1));
                    List.Add(s);
                    foreach (var k in Kids(e))
                        if (Is(k, "Table")) ReadTable(s, k, styles);
                        else if (Is(k, "Names")) names.AddRange(Kids(k).Select(n => (s, n)));
                        else s.Extra.Add(k);
                }
                else extra.Add(e);
            }
            // A name refers to its sheet as =Sheet!R5C1:R7C6, =Sheet!R5:R7 or ='Sheet 1'!C2.
            foreach (var (scope, n) in names)
            {
                var m = Regex.Match(Att(n, "RefersTo") ?? "", @"^=(?:'((?:[^']|'')+)'|([^!']+))!(.+)$");
                int[] r = m.Success ? Worksheet.Rect(m.Groups[3].Value) : null;
                if (r == null) continue;
                string sheet = m.Groups[1].Success ? m.Groups[1].Value.Replace("''", "'") : m.Groups[2].Value;
                var s = List.FirstOrDefault(x => x.Name == sheet) ?? scope;
                if (s != null) s.Names[Att(n, "Name")] = new Range(s, r[0], r[1], r[2], r[3]);
            }
        }

        // A style is kept as "Element|attribute" (or "Border|Position|attribute") -> value.
        static SortedDictionary<string, string> ReadStyle(XmlElement st)
        {
            var s = new SortedDictionary<string, string>();
            void Put(string prefix, XmlElement e)
            {
                foreach (XmlAttribute a in e.Attributes)
                    if (a.NamespaceURI == SS || a.NamespaceURI == "") s[prefix + a.LocalName] = a.Value;
                    else if (a.NamespaceURI == X) s[prefix + "x:" + a.LocalName] = a.Value;
            }
            foreach (var e in Kids(st))
                if (e.LocalName == "Borders")
                    foreach (var b in Kids(e)) { Put("Border|" + Att(b, "Position") + "|", b); }
                else Put(e.LocalName + "|", e);
            foreach (var k in s.Keys.Where(k => k.EndsWith("|Position")).ToList()) s.Remove(k);
            return s;
        }

        static void ReadTable(Worksheet s, XmlElement t, Dictionary<string, SortedDictionary<string, string>> styles)
        {
            int r = 0, col = 0;
            foreach (var x in Kids(t))
                if (Is(x, "Column"))
                {
                    col = Idx(x, col);
                    int span = int.TryParse(Att(x, "Span"), out int n) ? n : 0;
                    if (Att(x, "Width") != null)
                        for (int i = 0; i <= span; i++) s.Widths[col + i] = Att(x, "Width");
                    col += span;
                }
                else if (Is(x, "Row"))
                {
                    r = Idx(x, r);
                    if (Att(x, "Height") != null) s.Heights[r] = Att(x, "Height");
                    int c = 0;
                    foreach (var e in Kids(x).Where(e => Is(e, "Cell")))
                    {
                        c = Idx(e, c);
                        var cell = s.At(r, c);
                        if (styles.TryGetValue(Att(e, "StyleID") ?? "", out var st)) cell.S = new SortedDictionary<string, string>(st);
                        int.TryParse(Att(e, "MergeAcross"), out cell.MA);
                        int.TryParse(Att(e, "MergeDown"), out cell.MD);
                        cell.F = Att(e, "Formula");
                        var data = e["Data", SS];
                        if (data != null)
                        {
                            string type = Att(data, "Type"), v = data.InnerText;
                            cell.V = type == "Number" ? double.Parse(v, CultureInfo.InvariantCulture) : type == "Boolean" ? v == "1" : (object)v;
                        }
                        c += cell.MA;
                    }
                }
        }

        static readonly string[] Order = { "Alignment", "Borders", "Font", "Interior", "NumberFormat", "Protection" };

        static void A(XmlWriter w, string name, object v)
        {
            if (name.StartsWith("x:")) w.WriteAttributeString("x", name.Substring(2), X, v.ToString());
            else w.WriteAttributeString("ss", name, SS, Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        // Starts an element with attributes given as name, value pairs; null values are left out.
        static void E(XmlWriter w, string name, params object[] a)
        {
            w.WriteStartElement("", name, SS);
            for (int i = 0; i < a.Length; i += 2)
                if (a[i + 1] != null) A(w, (string)a[i], a[i + 1]);
        }

        static void WriteStyle(XmlWriter w, string id, SortedDictionary<string, string> s)
        {
            E(w, "Style", "ID", id);
            foreach (var el in Order)
            {
                var keys = s.Where(p => p.Key.StartsWith(el == "Borders" ? "Border|" : el + "|")).ToList();
                if (keys.Count == 0) continue;
                E(w, el);
                if (el != "Borders") foreach (var p in keys) A(w, p.Key.Substring(el.Length + 1), p.Value);
                else
                    foreach (var g in keys.GroupBy(p => p.Key.Split('|')[1]).Where(g => g.Any(p => p.Key.EndsWith("|LineStyle"))))
                    {
                        E(w, "Border", "Position", g.Key);
                        foreach (var p in g) A(w, p.Key.Split('|')[2], p.Value);
                        w.WriteEndElement();
                    }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        void Write()
        {
            // Equal cell styles share one Style element.
            var ids = new Dictionary<string, string>();
            var defs = new List<SortedDictionary<string, string>>();
            var sid = new Dictionary<XCell, string>();
            foreach (var c in List.SelectMany(s => s.Data.Values).Where(c => c.S.Count > 0))
            {
                string k = string.Join("\n", c.S.Select(p => p.Key + "=" + p.Value));
                if (!ids.TryGetValue(k, out string id)) { ids[k] = id = "s" + (ids.Count + 21); defs.Add(c.S); }
                sid[c] = id;
            }
            var set = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, CloseOutput = true };
            using (var w = XmlWriter.Create(System.IO.File.Create(File), set))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                E(w, "Workbook");
                var ns = new[] { "o", "urn:schemas-microsoft-com:office:office", "x", X, "ss", SS, "html", "http://www.w3.org/TR/REC-html40" };
                for (int i = 0; i < ns.Length; i += 2) w.WriteAttributeString("xmlns", ns[i], null, ns[i + 1]);
                foreach (var e in extra) e.WriteTo(w);
                E(w, "Styles");
                defStyle?.WriteTo(w);
                for (int i = 0; i < defs.Count; i++) WriteStyle(w, "s" + (i + 21), defs[i]);
                w.WriteEndElement();
                var names = List.SelectMany(s => s.Names).ToList();
                if (names.Count > 0)
                {
                    E(w, "Names");
                    foreach (var n in names)
                    {
                        E(w, "NamedRange", "Name", n.Key, "RefersTo", "='" + n.Value.S.Name.Replace("'", "''") + "'!" + n.Value.R1C1);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                foreach (var s in List)
                {
                    E(w, "Worksheet", "Name", s.Name);
                    E(w, "Table");
                    foreach (var p in s.Widths)
                    {
                        E(w, "Column", "Index", p.Key, "Width", p.Value);
                        w.WriteEndElement();
                    }
                    var cov = s.Covered();
                    var cells = s.Data.Where(p => !cov.Contains(p.Key) && (p.Value.V != null || p.Value.F != null || p.Value.S.Count > 0 || p.Value.MA + p.Value.MD > 0))
                        .OrderBy(p => p.Key).ToLookup(p => Worksheet.RowOf(p.Key));
                    foreach (int r in cells.Select(g => g.Key).Union(s.Heights.Keys).OrderBy(r => r))
                    {
                        E(w, "Row", "Index", r, "Height", s.Heights.TryGetValue(r, out string h) ? h : null);
                        foreach (var p in cells[r])
                        {
                            var c = p.Value;
                            E(w, "Cell", "Index", Worksheet.ColOf(p.Key), "MergeAcross", c.MA > 0 ? (object)c.MA : null, "MergeDown", c.MD > 0 ? (object)c.MD : null,
                                "StyleID", sid.TryGetValue(c, out string id) ? id : null, "Formula", c.F);
                            if (c.V != null)
                            {
                                E(w, "Data", "Type", c.V is double ? "Number" : c.V is bool ? "Boolean" : "String");
                                w.WriteString(c.V is double d ? d.ToString("R", CultureInfo.InvariantCulture) : c.V is bool b ? (b ? "1" : "0") : c.V.ToString());
                                w.WriteEndElement();
                            }
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    foreach (var e in s.Extra) e.WriteTo(w);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }
    }

    public class Sheets
    {
        readonly Workbook book;
        internal Sheets(Workbook b) { book = b; }
        /// <summary>
        /// Only a number works as the index here, and a sheet name, which Excel accepts, fails in
        /// Convert.ToInt32.
        /// </summary>
        public object this[object Index] => book.List[Convert.ToInt32(Index) - 1];
    }

    // One cell: value (string, double or bool), formula as written, style, merge size.
    internal class XCell
    {
        public object V;
        public string F;
        public SortedDictionary<string, string> S = new SortedDictionary<string, string>();
        public int MA, MD;
    }

    public class Worksheet
    {
        internal const int MaxRow = 1048576, MaxCol = 16384;
        internal readonly string Name;
        internal Dictionary<long, XCell> Data = new Dictionary<long, XCell>();
        internal SortedDictionary<int, string> Heights = new SortedDictionary<int, string>(), Widths = new SortedDictionary<int, string>();
        internal Dictionary<string, Range> Names = new Dictionary<string, Range>(StringComparer.OrdinalIgnoreCase);
        internal List<XmlElement> Extra = new List<XmlElement>();
        // Ranges made so far, so that row inserts and deletes move them as Excel does.
        List<WeakReference<Range>> live = new List<WeakReference<Range>>();
        int prune = 256;

        internal Worksheet(string name) { Name = name; }

        internal static long K(int r, int c) => (long)r << 16 | (uint)c;
        internal static int RowOf(long k) => (int)(k >> 16);
        internal static int ColOf(long k) => (int)(k & 0xFFFF);
        internal XCell Get(int r, int c) => Data.TryGetValue(K(r, c), out var x) ? x : null;
        internal XCell At(int r, int c) => Get(r, c) ?? (Data[K(r, c)] = new XCell());

        public Range Cells => new Range(this, 1, 1, MaxRow, MaxCol);
        // Columns[i, Type.Missing] is column i.
        public Range Columns => Cells;
        // ws.Range[a] and ws.Range[a, b] are the same as get_Range.
        public Worksheet Range => this;
        public Range this[object Cell1, object Cell2 = null] => get_Range(Cell1, Cell2);

        // By an address ("A1", "A1:D5"), by a defined name, or by two cells.
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var a = Ref(Cell1);
            var b = Cell2 is Range || Cell2 is string ? Ref(Cell2) : a;
            return new Range(this, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
        }

        Range Ref(object x)
        {
            if (x is Range r) return r;
            string s = ((string)x).Replace("$", "");
            var m = Regex.Match(s, @"^([A-Z]+)(\d+)(?::([A-Z]+)(\d+))?$", RegexOptions.IgnoreCase);
            if (!m.Success)
                return Names.TryGetValue(s, out var n) ? n : throw new ArgumentException("Нет диапазона " + s);
            int Col(string l) => l.ToUpperInvariant().Aggregate(0, (v, ch) => v * 26 + ch - 'A' + 1);
            int r1 = int.Parse(m.Groups[2].Value), c1 = Col(m.Groups[1].Value);
            return m.Groups[3].Success ? new Range(this, r1, c1, int.Parse(m.Groups[4].Value), Col(m.Groups[3].Value)) : new Range(this, r1, c1, r1, c1);
        }

        // An R1C1 reference without relative parts: R5C1:R7C6, R5:R7, C2:C3, R5C1.
        internal static int[] Rect(string s)
        {
            var m = Regex.Match(s, @"^(?:R(\d+))?(?:C(\d+))?(?::(?:R(\d+))?(?:C(\d+))?)?$");
            if (!m.Success || !m.Groups[1].Success && !m.Groups[2].Success) return null;
            int G(int i, int d) => m.Groups[i].Success ? int.Parse(m.Groups[i].Value) : d;
            int r1 = G(1, 1), c1 = G(2, 1);
            return new[] { r1, c1, G(3, m.Groups[1].Success ? r1 : MaxRow), G(4, m.Groups[2].Success ? c1 : MaxCol) };
        }

        internal void Track(Range r)
        {
            if (r.R2 == MaxRow) return;
            live.Add(new WeakReference<Range>(r));
            if (live.Count > prune)
            {
                live.RemoveAll(x => !x.TryGetTarget(out _));
                prune = live.Count * 2 + 256;
            }
        }

        // Cells inside a merged area other than its top-left cell.
        internal HashSet<long> Covered()
        {
            var h = new HashSet<long>();
            foreach (var p in Data.Where(p => p.Value.MA + p.Value.MD > 0))
                for (int r = RowOf(p.Key); r <= RowOf(p.Key) + p.Value.MD; r++)
                    for (int c = ColOf(p.Key); c <= ColOf(p.Key) + p.Value.MA; c++)
                        if (K(r, c) != p.Key) h.Add(K(r, c));
            return h;
        }

        // Moves the cells of columns c1..c2 from row "at" down by n rows (n > 0), or deletes
        // -n rows from "at" and moves the cells below up (n < 0). Ranges and names move along.
        internal void Shift(int at, int c1, int c2, int n)
        {
            int Map(int x, bool end) => n > 0 ? (x >= at ? x + n : x) : x < at ? x : x >= at - n ? x + n : end ? at - 1 : at;
            bool whole = c1 == 1 && c2 == MaxCol;
            var old = Data;
            Data = new Dictionary<long, XCell>();
            foreach (var p in old)
            {
                int r = RowOf(p.Key), c = ColOf(p.Key);
                if (c < c1 || c > c2) Data[p.Key] = p.Value;
                else if (n > 0 || r < at || r >= at - n) Data[K(Map(r, false), c)] = p.Value;
            }
            if (whole)
                Heights = new SortedDictionary<int, string>(Heights.Where(p => n > 0 || p.Key < at || p.Key >= at - n).ToDictionary(p => Map(p.Key, false), p => p.Value));
            foreach (var x in live)
                if (x.TryGetTarget(out var g) && (whole || g.C1 >= c1 && g.C2 <= c2))
                {
                    int a = Map(g.R1, false), b = Map(g.R2, true);
                    g.R1 = a;
                    g.R2 = b;
                }
            foreach (var k in Names.Where(p => p.Value.R2 < p.Value.R1).Select(p => p.Key).ToList()) Names.Remove(k);
        }

        // Only =FUNC(ref) and =FUNC(ref:ref) with SUM, AVERAGE, MIN, MAX, COUNT are computed.
        internal object Eval(string f, int row, int col)
        {
            var m = Regex.Match(f ?? "", @"^=(\w+)\(R(\[-?\d+\]|\d+)?C(\[-?\d+\]|\d+)?(?::R(\[-?\d+\]|\d+)?C(\[-?\d+\]|\d+)?)?\)$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            int P(int i, int at) => !m.Groups[i].Success || m.Groups[i].Value == "" ? at : m.Groups[i].Value[0] == '[' ? at + int.Parse(m.Groups[i].Value.Trim('[', ']')) : int.Parse(m.Groups[i].Value);
            int r1 = P(2, row), c1 = P(3, col), r2 = m.Groups[4].Success ? P(4, row) : r1, c2 = m.Groups[5].Success ? P(5, col) : c1;
            var nums = new List<double>();
            foreach (var p in Data)
            {
                int r = RowOf(p.Key), c = ColOf(p.Key);
                if (r < Math.Min(r1, r2) || r > Math.Max(r1, r2) || c < Math.Min(c1, c2) || c > Math.Max(c1, c2)) continue;
                // Text that reads as a number counts, as Excel turns typed-in numbers into numbers.
                if (p.Value.V is double d || p.Value.V is string s && (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d)
                    || double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d))) nums.Add(d);
            }
            switch (m.Groups[1].Value.ToUpperInvariant())
            {
                case "SUM": return nums.Sum();
                case "COUNT": return (double)nums.Count;
                case "AVERAGE": return nums.Count > 0 ? nums.Average() : (object)null;
                case "MIN": return nums.Count > 0 ? nums.Min() : 0.0;
                case "MAX": return nums.Count > 0 ? nums.Max() : 0.0;
                default: return null;
            }
        }
    }

    public class Range
    {
        internal readonly Worksheet S;
        internal int R1, C1, R2, C2;
        bool rows;

        internal Range(Worksheet s, int r1, int c1, int r2, int c2)
        {
            if (r1 < 1 || c1 < 1 || r2 > Worksheet.MaxRow || c2 > Worksheet.MaxCol || r1 > r2 || c1 > c2)
                throw new ArgumentOutOfRangeException(null, "Неверная ссылка на ячейки");
            S = s; R1 = r1; C1 = c1; R2 = r2; C2 = c2;
            s.Track(this);
        }

        internal string R1C1 => C1 == 1 && C2 == Worksheet.MaxCol ? $"R{R1}:R{R2}" : R1 == 1 && R2 == Worksheet.MaxRow ? $"C{C1}:C{C2}" : $"R{R1}C{C1}:R{R2}C{C2}";

        // The cells of the range; a range of whole rows or columns gives only the cells in use.
        internal List<(int r, int c, XCell x)> Each()
        {
            var l = new List<(int, int, XCell)>();
            if (C2 == Worksheet.MaxCol || R2 == Worksheet.MaxRow)
            {
                foreach (var p in S.Data.ToList())
                {
                    int r = Worksheet.RowOf(p.Key), c = Worksheet.ColOf(p.Key);
                    if (r >= R1 && r <= R2 && c >= C1 && c <= C2) l.Add((r, c, p.Value));
                }
            }
            else
                for (int r = R1; r <= R2; r++)
                    for (int c = C1; c <= C2; c++) l.Add((r, c, S.At(r, c)));
            return l;
        }

        internal void Set(string key, string v)
        {
            foreach (var (_, _, x) in Each())
                if (v == null) x.S.Remove(key);
                else x.S[key] = v;
        }

        internal static string Hex(object ole)
        {
            int v = Convert.ToInt32(ole);
            return $"#{v & 255:X2}{v >> 8 & 255:X2}{v >> 16 & 255:X2}";
        }

        static string Num(object v) => Convert.ToDouble(v).ToString(CultureInfo.InvariantCulture);
        static string Align(object v) => Regex.Replace(v.ToString(), "^xl(HAlign)?", "");

        public int Row => R1;
        public int Column => C1;
        public int Count => rows ? R2 - R1 + 1 : (int)Math.Min(int.MaxValue, (long)(R2 - R1 + 1) * (C2 - C1 + 1));
        /// <summary>
        /// Rows here only changes Count, and indexing it still picks a column as the range's own
        /// indexer does, whereas Excel's Rows[i] is the i-th row.
        /// </summary>
        public Range Rows => new Range(S, R1, C1, R2, C2) { rows = true };
        public Range EntireRow => new Range(S, R1, 1, R2, Worksheet.MaxCol);

        // [row, column] is a cell counted from the range's top-left; [i, Type.Missing] is its i-th column.
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int i = Convert.ToInt32(RowIndex);
                if (ColumnIndex == null || ColumnIndex is System.Reflection.Missing) return new Range(S, R1, C1 + i - 1, R2, C1 + i - 1);
                int j = Convert.ToInt32(ColumnIndex);
                return new Range(S, R1 + i - 1, C1 + j - 1, R1 + i - 1, C1 + j - 1);
            }
        }

        // Reads the top-left cell. A value written to a merged area goes to its top-left cell.
        public object Value2
        {
            // A range of several cells gives only its top-left value here, whereas Excel gives a
            // two-dimensional array.
            get => S.Get(R1, C1)?.V;
            set
            {
                // An array is stored in every cell as its ToString text, whereas Excel spreads the
                // array's elements over the cells.
                object v = value is int || value is long || value is short || value is double || value is float || value is decimal ? Convert.ToDouble(value)
                    : value is bool || value == null ? value : value.ToString();
                var cov = R1 == R2 && C1 == C2 ? null : S.Covered();
                foreach (var (r, c, x) in Each())
                    if (cov == null || !cov.Contains(Worksheet.K(r, c))) { x.V = v; x.F = null; }
            }
        }

        public object FormulaR1C1
        {
            get => S.Get(R1, C1)?.F;
            set
            {
                foreach (var (r, c, x) in Each())
                {
                    x.F = (string)value;
                    x.V = S.Eval(x.F, r, c);
                }
            }
        }

        public object Calculate()
        {
            foreach (var (r, c, x) in Each())
                if (x.F != null) x.V = S.Eval(x.F, r, c);
            return true;
        }

        public object HorizontalAlignment { set => Set("Alignment|Horizontal", Align(value)); }
        public object VerticalAlignment { set => Set("Alignment|Vertical", Align(value)); }
        public object WrapText { set => Set("Alignment|WrapText", (bool)value ? "1" : null); }
        public object NumberFormat { set => Set("NumberFormat|Format", (string)value); }
        public object RowHeight { set { for (int r = R1; r <= R2; r++) S.Heights[r] = Num(value); } }
        public Font Font => new Font(this);
        public Borders Borders => new Borders(this);
        /// <summary>
        /// Does nothing here but return true, whereas Excel makes the range the selection.
        /// </summary>
        public object Select() => true;

        // Sets each column's width from its longest text line and font size.
        public object AutoFit()
        {
            var cov = S.Covered();
            foreach (var g in Each().Where(e => e.x.V != null && e.x.MA == 0 && !cov.Contains(Worksheet.K(e.r, e.c))).GroupBy(e => e.c))
                S.Widths[g.Key] = Num(Math.Round(g.Max(e => Convert.ToString(e.x.V).Split('\n').Max(l => l.Length)
                    * 0.6 * (e.x.S.TryGetValue("Font|Size", out string z) ? double.Parse(z, CultureInfo.InvariantCulture) : 10)) + 8));
            return true;
        }

        /// <summary>
        /// Across is ignored here and the whole range becomes one merged area, whereas Excel with
        /// Across true merges each row on its own.
        /// </summary>
        public object Merge(object Across = null)
        {
            foreach (var (r, c, x) in Each())
                if (r != R1 || c != C1) { x.V = null; x.F = null; x.MA = x.MD = 0; }
            var a = S.At(R1, C1);
            a.MA = C2 - C1;
            a.MD = R2 - R1;
            return true;
        }

        // Shifts cells down; the new cells take the format of the row above.
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // Shift and CopyOrigin are ignored here, so cells always move down and take the format
            // from above, whereas Excel can also shift cells right or copy the format from below.
            int n = R2 - R1 + 1, at = R1;
            S.Shift(at, C1, C2, n);
            if (at > 1)
            {
                foreach (var (_, c, x) in new Range(S, at - 1, C1, at - 1, C2).Each().Where(e => e.x.S.Count > 0).ToList())
                    for (int r = at; r < at + n; r++) S.At(r, c).S = new SortedDictionary<string, string>(x.S);
                if (C1 == 1 && C2 == Worksheet.MaxCol && S.Heights.TryGetValue(at - 1, out string h))
                    for (int r = at; r < at + n; r++) S.Heights[r] = h;
            }
            return true;
        }

        public object Delete(object Shift = null)
        {
            // Shift is ignored here and cells always move up, whereas Excel can also shift them
            // left.
            S.Shift(R1, C1, C2, -(R2 - R1 + 1));
            return true;
        }

        // Looks through cell values for a part equal to What (case-insensitive unless MatchCase),
        // by rows, starting after After (or the range's first cell) and wrapping around. A single
        // cell searches the whole sheet. Returns null when nothing matches.
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            object SearchDirection = null, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            // LookIn, LookAt, SearchOrder, SearchDirection, MatchByte and SearchFormat are ignored
            // here, so any part of a value matches, searching by rows and forward. Excel honours
            // these arguments and keeps the last ones used.
            bool all = R1 == R2 && C1 == C2;
            var from = After as Range ?? this;
            long after = Worksheet.K(from.R1, from.C1);
            var cmp = MatchCase is bool b && b ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var hits = (all ? S.Data.Select(p => (k: p.Key, x: p.Value)) : Each().Select(e => (k: Worksheet.K(e.r, e.c), e.x)))
                .Where(e => e.x.V != null && Convert.ToString(e.x.V).IndexOf(What.ToString(), cmp) >= 0).Select(e => e.k).OrderBy(k => k).ToList();
            if (hits.Count == 0) return null;
            long k0 = hits.Where(k => k > after).DefaultIfEmpty(hits[0]).First();
            return new Range(S, Worksheet.RowOf(k0), Worksheet.ColOf(k0), Worksheet.RowOf(k0), Worksheet.ColOf(k0));
        }

        // The last cell: the last row and last column that hold a value, a format or a merge.
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            int r = 1, c = 1;
            foreach (var p in S.Data)
            {
                r = Math.Max(r, Worksheet.RowOf(p.Key) + p.Value.MD);
                c = Math.Max(c, Worksheet.ColOf(p.Key) + p.Value.MA);
            }
            return new Range(S, r, c, r, c);
        }
    }

    /// <summary>
    /// Font properties can only be set here, whereas Excel also reads them back.
    /// </summary>
    public class Font
    {
        readonly Range R;
        internal Font(Range r) { R = r; }
        public object Name { set => R.Set("Font|FontName", (string)value); }
        public object Size { set => R.Set("Font|Size", Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture)); }
        public object Bold { set => R.Set("Font|Bold", (bool)value ? "1" : null); }
        public object Color { set => R.Set("Font|Color", Range.Hex(value)); }
    }

    public class Borders
    {
        static readonly XlBordersIndex[] Around = { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeRight,
            XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlInsideVertical, XlBordersIndex.xlInsideHorizontal };
        readonly Range R;
        internal Borders(Range r) { R = r; }
        Border All => new Border(R, Around);
        public Border this[XlBordersIndex Index] => new Border(R, new[] { Index });
        public object LineStyle { set => All.LineStyle = value; }
        public object Weight { set => All.Weight = value; }
        // Excel's first palette colours.
        public object ColorIndex { set => All.Put("Color", new[] { null, "#000000", "#FFFFFF", "#FF0000", "#00FF00", "#0000FF", "#FFFF00", "#FF00FF", "#00FFFF" }[Convert.ToInt32(value)]); }
    }

    public class Border
    {
        internal static readonly string[] Styles = { "None", "Continuous", "Dash", "Dot", "DashDot", "DashDotDot", "SlantDashDot", "Double" };
        readonly Range R;
        readonly XlBordersIndex[] I;
        internal Border(Range r, XlBordersIndex[] i) { R = r; I = i; }

        // The cell sides an index stands for: edges of the range, lines between its cells, diagonals.
        IEnumerable<(int r, int c, string p)> Sides()
        {
            foreach (var i in I)
                for (int r = R.R1; r <= R.R2; r++)
                    for (int c = R.C1; c <= R.C2; c++)
                    {
                        string p =
                            i == XlBordersIndex.xlEdgeLeft ? (c == R.C1 ? "Left" : null) :
                            i == XlBordersIndex.xlEdgeRight ? (c == R.C2 ? "Right" : null) :
                            i == XlBordersIndex.xlEdgeTop ? (r == R.R1 ? "Top" : null) :
                            i == XlBordersIndex.xlEdgeBottom ? (r == R.R2 ? "Bottom" : null) :
                            i == XlBordersIndex.xlInsideVertical ? (c < R.C2 ? "Right" : null) :
                            i == XlBordersIndex.xlInsideHorizontal ? (r < R.R2 ? "Bottom" : null) :
                            i == XlBordersIndex.xlDiagonalDown ? "DiagonalLeft" : "DiagonalRight";
                        if (p != null) yield return (r, c, p);
                    }
        }

        /// <summary>
        /// When several sides differ, Excel gives null for the setting, whereas this stub gives the
        /// first side's value.
        /// </summary>
        string Get(string a)
        {
            foreach (var (r, c, p) in Sides())
                return R.S.Get(r, c) is XCell x && x.S.TryGetValue("Border|" + p + "|" + a, out string v) ? v : null;
            return null;
        }

        internal void Put(string a, string v)
        {
            foreach (var (r, c, p) in Sides().ToList())
            {
                var s = R.S.At(r, c).S;
                if (v != null) s["Border|" + p + "|" + a] = v;
                else foreach (var k in s.Keys.Where(k => k.StartsWith("Border|" + p + "|")).ToList()) s.Remove(k);
            }
        }

        public object LineStyle
        {
            get => (XlLineStyle)Math.Max(0, Array.IndexOf(Styles, Get("LineStyle") ?? "None"));
            set => Put("LineStyle", Convert.ToInt32(value) == 0 ? null : Styles[Convert.ToInt32(value)]);
        }

        public object Weight
        {
            get => (XlBorderWeight)int.Parse(Get("Weight") ?? "0");
            set => Put("Weight", Convert.ToInt32(value).ToString());
        }

        public object Color
        {
            get
            {
                int x = Convert.ToInt32((Get("Color") ?? "#000000").Substring(1), 16);
                return (x >> 16 & 255) | (x & 0xFF00) | (x & 255) << 16;
            }
            set => Put("Color", Range.Hex(value));
        }
    }
}
