// Stands in for Microsoft Office Word interop (Microsoft.Office.Interop.Word) for this program.
// Nothing is shown: a document lives in memory, SaveAs writes it and Documents.Open/Add read it
// back as WordprocessingML 2003 XML (which Word opens too), whatever the file's extension.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone }
    public enum WdOriginalFormat { wdOriginalDocumentFormat, wdWordDocument }
    public enum WdSaveOptions { wdDoNotSaveChanges, wdPromptToSaveChanges }
    public enum WdSaveFormat { wdFormatDocument }
    public enum WdNewDocumentType { wdNewBlankDocument }
    public enum WdUnderline { wdUnderlineSingle }
    // Values are colours as 0xBBGGRR.
    public enum WdColor { wdColorBlack }

    public class Application
    {
        /// <summary>
        /// Only stored here: no window is shown or hidden, whereas setting Visible in Word shows or
        /// hides Word's window.
        /// </summary>
        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public Documents Documents { get; } = new Documents();
        // Closes the documents; nothing is saved.
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { Documents.L.Clear(); }
    }

    public class ApplicationClass : Application { }

    public class Documents
    {
        internal List<Document> L = new List<Document>();

        /// <summary>
        /// Only FileName is used here, and ConfirmConversions, ReadOnly and the other arguments are
        /// ignored, though Word honours them.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object p4, ref object p5, ref object p6,
            ref object p7, ref object p8, ref object p9, ref object p10, ref object p11, ref object p12, ref object p13, ref object p14, ref object p15, ref object p16)
        {
            var d = new Document((string)FileName);
            L.Add(d);
            return d;
        }

        // A new document with the template's content; it has no file name until SaveAs.
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            var d = new Document(Template as string);
            L.Add(d);
            return d;
        }
    }

    // Formatting of a character: the children of its w:rPr.
    internal class Fmt
    {
        static readonly string[] Order = ("rStyle rFonts b b-cs i i-cs caps smallCaps strike dstrike outline shadow emboss imprint noProof snapToGrid " +
            "vanish webHidden color spacing w kern position sz sz-cs highlight u effect bdr shd fitText vertAlign rtl cs em hyphen lang asianLayout specVanish").Split(' ');
        internal static readonly Fmt None = new Fmt(new XmlElement[0]);
        internal readonly XmlElement[] E;
        internal readonly string K;
        internal Fmt(IEnumerable<XmlElement> e) { E = e.ToArray(); K = string.Concat(E.Select(x => x.OuterXml)); }

        // Replaces or adds one property, in the schema's order.
        internal Fmt With(XmlElement x)
        {
            var l = E.Where(y => y.LocalName != x.LocalName || y.NamespaceURI != x.NamespaceURI).ToList();
            int i = l.FindIndex(y => y.NamespaceURI == Document.W && Array.IndexOf(Order, y.LocalName) > Array.IndexOf(Order, x.LocalName));
            l.Insert(i < 0 ? l.Count : i, x);
            return new Fmt(l);
        }
    }

    // One character of a paragraph; a tab, line break or other inline object keeps its element.
    internal class Ch
    {
        public char C;
        public Fmt F;
        public XmlElement Raw;
    }

    public class Document
    {
        internal const string W = "http://schemas.microsoft.com/office/word/2003/wordml", WX = "http://schemas.microsoft.com/office/word/2003/auxHint";
        static readonly XmlDocument Scratch = new XmlDocument();
        // Body content: Paragraph, Table, or an element kept as it was (section properties).
        internal List<object> B = new List<object>();
        List<XmlElement> head = new List<XmlElement>();
        List<XmlAttribute> attrs = new List<XmlAttribute>();

        internal Document(string file)
        {
            if (file == null) return;
            var d = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            using (var f = File.OpenRead(file)) d.Load(f);
            attrs.AddRange(d.DocumentElement.Attributes.Cast<XmlAttribute>());
            foreach (var e in Kids(d.DocumentElement))
                if (Is(e, "body")) Blocks(e, B);
                else head.Add(e);
        }

        public Paragraphs Paragraphs => new Paragraphs(Layout().Select(s => s.P).ToList());
        public Tables Tables => new Tables(B.OfType<Table>().ToList());
        public Range Range(ref object Start, ref object End) => new Range(this, Convert.ToInt32(Start), Convert.ToInt32(End));
        /// <summary>
        /// Does nothing here, because there is no window to bring forward as Word's Activate does.
        /// </summary>
        public void Activate() { }

        /// <summary>
        /// FileFormat is ignored too, so wdFormatDocument, for which Word writes its binary .doc
        /// format, still gives the XML.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object p3, ref object p4, ref object p5, ref object p6, ref object p7, ref object p8,
            ref object p9, ref object p10, ref object p11, ref object p12, ref object p13, ref object p14, ref object p15, ref object p16)
        {
            using (var w = XmlWriter.Create(File.Create((string)FileName), new XmlWriterSettings { NewLineHandling = NewLineHandling.Entitize, CloseOutput = true }))
            {
                w.WriteStartDocument(true);
                w.WriteProcessingInstruction("mso-application", "progid=\"Word.Document\"");
                w.WriteStartElement("w", "wordDocument", W);
                foreach (var a in attrs.Where(a => a.Name != "xmlns:w" && a.Name != "xml:space"))
                    w.WriteAttributeString(a.Prefix, a.LocalName, a.NamespaceURI, a.Value);
                w.WriteAttributeString("xml", "space", null, "preserve");
                foreach (var e in head) e.WriteTo(w);
                Out(w, "body", B);
                w.WriteEndElement();
            }
        }

        internal static IEnumerable<XmlElement> Kids(XmlNode e) => e.ChildNodes.OfType<XmlElement>();
        static bool Is(XmlElement e, string name) => e.NamespaceURI == W && e.LocalName == name;

        internal static XmlElement El(string name, string val = null)
        {
            var e = Scratch.CreateElement("w", name, W);
            if (val != null) e.SetAttributeNode(Scratch.CreateAttribute("w", "val", W)).Value = val;
            return e;
        }

        internal static Ch Make(char c, Fmt f) => new Ch { C = c, F = f, Raw = c == '\t' ? El("tab") : c == '\v' ? El("br") : null };

        // Word's section wrappers (wx:sect, wx:sub-section) are read through.
        void Blocks(XmlElement e, List<object> l)
        {
            foreach (var x in Kids(e))
                if (Is(x, "p")) l.Add(ReadPara(x));
                else if (Is(x, "tbl")) l.Add(ReadTable(x));
                else if (x.NamespaceURI == WX) Blocks(x, l);
                else l.Add(x);
        }

        Paragraph ReadPara(XmlElement x)
        {
            var pPr = x["pPr", W];
            var mark = pPr?["rPr", W];
            var p = new Paragraph(this, pPr, mark == null ? Fmt.None : new Fmt(Kids(mark)));
            Runs(x, p);
            return p;
        }

        // Text of w:t; w:tab is '\t', w:br and w:cr '\v', any other run content '\u0001'. Runs inside
        // hyperlinks, fields and tags count; annotations (bookmarks, comments) are left out.
        void Runs(XmlElement x, Paragraph p)
        {
            foreach (var e in Kids(x))
                if (Is(e, "r"))
                {
                    var rPr = e["rPr", W];
                    var f = rPr == null ? Fmt.None : new Fmt(Kids(rPr));
                    foreach (var k in Kids(e).Where(k => k != rPr))
                        if (Is(k, "t")) p.C.AddRange(k.InnerText.Select(c => new Ch { C = c, F = f }));
                        else p.C.Add(new Ch { C = Is(k, "tab") ? '\t' : Is(k, "br") || Is(k, "cr") ? '\v' : '\u0001', F = f, Raw = k });
                }
                else if (!Is(e, "pPr") && e.NamespaceURI != "http://schemas.microsoft.com/aml/2001/core") Runs(e, p);
        }

        Table ReadTable(XmlElement x)
        {
            var t = new Table { D = this };
            foreach (var r in Kids(x))
                if (!Is(r, "tr")) t.B.Add(r);
                else
                {
                    var row = new Row { T = t };
                    t.B.Add(row);
                    foreach (var c in Kids(r))
                        if (!Is(c, "tc")) row.B.Add(c);
                        else
                        {
                            var cell = new Cell { Row = row };
                            row.B.Add(cell);
                            Blocks(c, cell.B);
                        }
                }
            return t;
        }

        void Out(XmlWriter w, string name, List<object> l)
        {
            w.WriteStartElement("w", name, W);
            foreach (var b in l)
                if (b is XmlElement x) x.WriteTo(w);
                else if (b is Table t) Out(w, "tbl", t.B);
                else if (b is Row r) Out(w, "tr", r.B);
                else if (b is Cell c) Out(w, "tc", c.B);
                else Out(w, (Paragraph)b);
            w.WriteEndElement();
        }

        // Characters of equal formatting make one run.
        static void Out(XmlWriter w, Paragraph p)
        {
            w.WriteStartElement("w", "p", W);
            p.P?.WriteTo(w);
            var sb = new StringBuilder();
            void Text() { if (sb.Length > 0) w.WriteElementString("w", "t", W, sb.ToString()); sb.Clear(); }
            for (int i = 0; i < p.C.Count;)
            {
                var f = p.C[i].F;
                w.WriteStartElement("w", "r", W);
                if (f.E.Length > 0)
                {
                    w.WriteStartElement("w", "rPr", W);
                    foreach (var e in f.E) e.WriteTo(w);
                    w.WriteEndElement();
                }
                for (; i < p.C.Count && p.C[i].F.K == f.K; i++)
                    if (p.C[i].Raw == null) sb.Append(p.C[i].C);
                    else { Text(); p.C[i].Raw.WriteTo(w); }
                Text();
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        internal class Seg
        {
            public Paragraph P;
            public List<object> Owner;
            public int Start;
            public string Mark;
        }

        // The document's text as Word gives it: each paragraph ends with "\r"; in a table the last
        // paragraph of a cell ends with the end-of-cell mark "\r\a" and each row with "\r\a".
        // One character is one position, so Range(start, end) covers Text.Substring(start, end - start).
        internal List<Seg> Layout(StringBuilder sb = null)
        {
            var l = new List<Seg>();
            Walk(B, false, l, sb ?? new StringBuilder());
            return l;
        }

        void Walk(List<object> blocks, bool inCell, List<Seg> l, StringBuilder sb)
        {
            var last = inCell ? blocks.OfType<Paragraph>().LastOrDefault() : null;
            foreach (var b in blocks)
                if (b is Paragraph p)
                {
                    var s = new Seg { P = p, Owner = blocks, Start = sb.Length, Mark = p == last ? "\r\a" : "\r" };
                    l.Add(s);
                    sb.Append(p.Text).Append(s.Mark);
                }
                else if (b is Table t)
                    foreach (var r in t.B.OfType<Row>())
                    {
                        foreach (var c in r.B.OfType<Cell>())
                        {
                            c.S = sb.Length;
                            Walk(c.B, true, l, sb);
                            c.E = sb.Length;
                        }
                        sb.Append("\r\a");
                    }
        }
    }

    // A 1-based collection, as Word's are.
    public class Items<T> : IEnumerable<T>
    {
        readonly List<T> L;
        internal Items(List<T> l) { L = l; }
        public int Count => L.Count;
        public T this[int Index] => L[Index - 1];
        public IEnumerator<T> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }

    public class Paragraphs : Items<Paragraph>
    {
        internal Paragraphs(List<Paragraph> l) : base(l) { }
    }

    public class Paragraph
    {
        internal readonly Document D;
        internal readonly XmlElement P;
        // Formatting of the paragraph mark, taken by text put into an empty paragraph.
        internal readonly Fmt M;
        internal List<Ch> C = new List<Ch>();
        internal Paragraph(Document d, XmlElement pPr, Fmt mark) { D = d; P = pPr; M = mark; }
        internal string Text => new string(C.Select(x => x.C).ToArray());

        public Range Range
        {
            get
            {
                var s = D.Layout().First(x => x.P == this);
                return new Range(D, s.Start, s.Start + C.Count + s.Mark.Length);
            }
        }

        // Puts text at a position; "\r" (or "\n") in it starts new paragraphs like this one.
        internal void Insert(int at, string t, Fmt f, List<object> owner)
        {
            var parts = t.Replace("\r\n", "\r").Replace('\n', '\r').Split('\r');
            var tail = C.GetRange(at, C.Count - at);
            C.RemoveRange(at, C.Count - at);
            var p = this;
            for (int k = 0; k < parts.Length; k++)
            {
                if (k > 0) owner.Insert(owner.IndexOf(p) + 1, p = new Paragraph(D, (XmlElement)P?.CloneNode(true), M));
                p.C.AddRange(parts[k].Where(c => c >= ' ' || c == '\t' || c == '\v').Select(c => Document.Make(c, f)));
            }
            p.C.AddRange(tail);
        }
    }

    public class Tables : Items<Table>
    {
        internal Tables(List<Table> l) : base(l) { }
    }

    public class Table
    {
        internal Document D;
        // Table properties kept as they were, and the rows.
        internal List<object> B = new List<object>();
        public Rows Rows => new Rows(this);
        public Columns Columns => new Columns { Count = B.OfType<Row>().Select(r => r.B.OfType<Cell>().Count()).DefaultIfEmpty(0).Max() };
        public Cell Cell(int Row, int Column) => B.OfType<Row>().ElementAt(Row - 1).B.OfType<Cell>().ElementAt(Column - 1);
    }

    public class Columns
    {
        public int Count { get; internal set; }
    }

    public class Rows
    {
        readonly Table T;
        internal Rows(Table t) { T = t; }
        public int Count => T.B.OfType<Row>().Count();
        public Row this[int Index] => T.B.OfType<Row>().ElementAt(Index - 1);

        // A new empty row before BeforeRow (at the end when missing), with that row's cell
        // properties and the formatting of each cell's first character.
        public Row Add(ref object BeforeRow)
        {
            var before = BeforeRow as Row;
            var src = before ?? T.B.OfType<Row>().Last();
            var n = new Row { T = T };
            foreach (var b in src.B)
                if (b is XmlElement x) n.B.Add(x.CloneNode(true));
                else if (b is Cell c)
                {
                    var cell = new Cell { Row = n };
                    cell.B.AddRange(c.B.OfType<XmlElement>().Select(x => x.CloneNode(true)));
                    var p0 = c.B.OfType<Paragraph>().FirstOrDefault();
                    cell.B.Add(p0 == null ? new Paragraph(T.D, null, Fmt.None) : new Paragraph(T.D, (XmlElement)p0.P?.CloneNode(true), p0.C.Count > 0 ? p0.C[0].F : p0.M));
                    n.B.Add(cell);
                }
            T.B.Insert(before == null ? T.B.LastIndexOf(src) + 1 : T.B.IndexOf(before), n);
            return n;
        }
    }

    public class Row
    {
        internal Table T;
        // Row properties kept as they were, and the cells.
        internal List<object> B = new List<object>();
        public Cells Cells => new Cells(B.OfType<Cell>().ToList());
        public void Delete() { T.B.Remove(this); }
    }

    public class Cells
    {
        readonly List<Cell> L;
        internal Cells(List<Cell> l) { L = l; }
        public Cell this[int Index] => L[Index - 1];
    }

    public class Cell
    {
        internal Row Row;
        // Cell properties kept as they were, paragraphs and tables.
        internal List<object> B = new List<object>();
        internal int S, E;

        public Range Range
        {
            get
            {
                Row.T.D.Layout();
                return new Range(Row.T.D, S, E) { Cell = this };
            }
        }
    }

    public class Range
    {
        readonly Document D;
        internal Cell Cell;
        internal Range(Document d, int start, int end) { D = d; Start = start; End = end; }
        /// <summary>
        /// Start and End are read-only here, unlike Word, where both can be set to move the range.
        /// </summary>
        public int Start { get; private set; }
        public int End { get; private set; }
        public Font Font => new Font(this);
        /// <summary>
        /// Does nothing here, because there is no selection, while Word's Select makes this range
        /// the current selection.
        /// </summary>
        public void Select() { }

        // Setting replaces the range's characters; the new text takes the formatting of the first
        // replaced character. Paragraph marks stay: a trailing mark in the new text is the kept
        // one, and a cell's text replaces all its paragraphs.
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                D.Layout(sb);
                int s = Math.Min(Start, sb.Length);
                return sb.ToString(s, Math.Max(s, Math.Min(End, sb.Length)) - s);
            }
            set
            {
                string t = value ?? "";
                var segs = D.Layout();
                if (Cell != null)
                {
                    var p = Cell.B.OfType<Paragraph>().First();
                    var f = p.C.Count > 0 ? p.C[0].F : p.M;
                    Cell.B.RemoveAll(b => b != p && !(b is XmlElement));
                    p.C.Clear();
                    if (t.EndsWith("\r\a")) t = t.Substring(0, t.Length - 2);
                    p.Insert(0, t, f, Cell.B);
                }
                else
                {
                    // Only the paragraph holding Start is changed, and the part of the range that
                    // lies in later paragraphs is kept, whereas Word replaces the whole range,
                    // paragraph marks included.
                    var s = segs.Last(x => x.Start <= Start);
                    int a = Math.Min(Start - s.Start, s.P.C.Count), e = Math.Max(a, Math.Min(End - s.Start, s.P.C.Count));
                    if (End - s.Start > s.P.C.Count && t.EndsWith(s.Mark)) t = t.Substring(0, t.Length - s.Mark.Length);
                    var f = a < e ? s.P.C[a].F : a > 0 ? s.P.C[a - 1].F : s.P.M;
                    s.P.C.RemoveRange(a, e - a);
                    s.P.Insert(a, t, f, s.Owner);
                }
                End = Start + t.Length;
            }
        }

        internal void Apply(XmlElement x)
        {
            foreach (var s in D.Layout())
                for (int i = Math.Max(0, Start - s.Start); i < Math.Min(s.P.C.Count, End - s.Start); i++)
                    s.P.C[i].F = s.P.C[i].F.With(x);
        }
    }

    public class Font
    {
        readonly Range R;
        internal Font(Range r) { R = r; }
        /// <summary>
        /// Underline and Color can only be set here, while Word also lets both be read.
        /// </summary>
        public WdUnderline Underline { set => R.Apply(Document.El("u", value.ToString().Substring(11).ToLowerInvariant())); }
        public WdColor Color { set => R.Apply(Document.El("color", $"{(int)value & 255:X2}{(int)value >> 8 & 255:X2}{(int)value >> 16 & 255:X2}")); }
    }
}
