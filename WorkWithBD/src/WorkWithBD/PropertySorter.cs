/*
 * Orders the properties a PropertyGrid shows for an expandable object by the number in a
 * PropertyOrderAttribute on each property. The converter reads the attribute from every property
 * descriptor, sorts name/order pairs, and passes the sorted names back to the descriptor
 * collection.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace WorkWithBD
{
    /// <summary>
    /// Sorting for the PropertyGrid
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // Tells the grid to ask this converter for the property list, which routes it through
            // the ordering in GetProperties.
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(
        ITypeDescriptorContext context, Object value, Attribute[] attributes)
        {

            PropertyDescriptorCollection pdc =
            TypeDescriptor.GetProperties(value, attributes);
            ArrayList orderedProperties = new ArrayList();
            foreach (PropertyDescriptor pd in pdc)
            {
                Attribute attribute =
                        pd.Attributes[typeof(PropertyOrderAttribute)];
                
                // A property without the attribute gets order 0, so it sorts among properties
                // marked 0 rather than at the end.
                if (attribute != null)
                {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute;
                    orderedProperties.Add(
                    new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                    orderedProperties.Add(
                    new PropertyOrderPair(pd.Name, 0));
            }
            // ArrayList.Sort relies on PropertyOrderPair's own comparison; this method only
            // supplies the order values it compares.
            orderedProperties.Sort();
            ArrayList propertyNames = new ArrayList();
            foreach (PropertyOrderPair pop in orderedProperties)
            {
                propertyNames.Add(pop.Name);
            }
            // PropertyDescriptorCollection.Sort places the listed names first in the given order,
            // and since every property is listed, the whole set follows the sorted order.
            return pdc.Sort((string[])propertyNames.ToArray(typeof(string)));
        }
    }
    /// <summary>
    /// PropertyOrderAttribute class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        /// <summary>
        /// The order is fixed at construction and can only be read afterward.
        /// </summary>
        private int _order;
        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
        }
    }
}
