/*
 * Shared UI helpers and lookup state kept in static fields: finding a form that is already open by
 * its type, turning camel-case names into spaced words, and a guid-to-name dictionary whose list
 * of names is rebuilt from the dictionary on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static DBShell.Translator;

namespace WorkWithBD
{
    public static class HelpClass
    {
        /// <summary>
        /// Модель: все объекты метаданных (Book, Document), загруженные из MetaObjects.
        /// </summary>
        public static List<object> allMetaObjects = new List<object>();

        public static Form CheckForOpening(Type ftype)
        {
            // Compares exact runtime types, so a form of a derived class does not match; the first
            // match wins, and null means no such form is open.
            foreach (var item in Application.OpenForms)
                if (item.GetType() == ftype)
                    return (Form)item;
            return null;
        }

        public static string SplitOnTheUppers(string stringToSplit)
        {
            System.Text.StringBuilder newString = new System.Text.StringBuilder();
            // char.MinValue is not lower case, so the first character never gets a space before
            // it.
            char previousChar = char.MinValue;
            char newChar;
            foreach (var currentChar in stringToSplit)
            {
                newChar = currentChar;
                // A space goes in only at a lower-to-upper change: "MetaObjects" becomes "Meta
                // objects", while a run of capitals such as "XMLDoc" stays whole because each
                // previous char is upper.
                if (char.IsLower(previousChar) && char.IsUpper(currentChar))
                {
                    newString.Append(' ');
                    newChar = Convert.ToChar(currentChar.ToString().ToLower());
                }
                newString.Append(newChar);
                // Keeps the original char, not the lowered one, so in "aBC" the C still follows an
                // upper B and gets no space.
                previousChar = currentChar;
            }
            return newString.ToString();
        }
    }

    public static class GuidToNameDictionary
    {
        private static Dictionary<string, string> _GuidToName = new Dictionary<string, string>();
        private static List<string> _ListOfNames = new List<string>();

        public static  Dictionary<string, string> GuidToName
        {
            get { return _GuidToName; }
            set { _GuidToName = value; }
        }

        public static  List<string> ListOfNames
        {
            get
            {
                // Clears and refills the same list instance on each read, so a list obtained
                // earlier changes under its holder, and a list assigned through the setter is
                // overwritten with the dictionary values.
                _ListOfNames.Clear();
                foreach (var item in _GuidToName.Values)
                {
                    _ListOfNames.Add(item);
                }
                return _ListOfNames;
            }
            set { _ListOfNames = value; }
        }
    }

}
