/*
 * Pairs a property name with an order number and compares pairs by that number, lower first,
 * breaking ties with string.Compare on the names.
 */
using System;

namespace WorkWithBD
{
    public class PropertyOrderPair : System.IComparable
    {
        private int _order;          // Property order
        private string _name;        // Property name

        public string Name
        {
            get { return _name; }
        }

        public PropertyOrderPair(string name, int order)
        {
            _order = order;
            _name = name;
        }

        /// <summary>
        /// Example: (x,10) against (a,20) gives -1, while equal orders fall back to
        /// string.Compare(x, a); obj must be a non-null PropertyOrderPair, or the cast or field
        /// read throws.
        /// </summary>
        public int CompareTo(Object obj)
        {
            int intOrder = ((PropertyOrderPair)obj)._order;
            if (intOrder == _order)
            {
                string strName = ((PropertyOrderPair)obj)._name;
                return string.Compare(_name, strName);
            }
            else if (intOrder > _order)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
