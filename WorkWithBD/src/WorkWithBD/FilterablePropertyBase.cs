/*
 * An attribute and a base class let a PropertyGrid hide a property until another property of the
 * same object has one of the listed values. The grid asks the object for its properties through
 * ICustomTypeDescriptor.GetProperties. FilterablePropertyBase answers with the default descriptors
 * minus those whose filter does not match. Both converters make a property a fixed drop-down: one
 * of data types, one of table names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WorkWithBD
{
    /// <summary>
    /// Свойство с этим атрибутом показывается в PropertyGrid, только пока значение свойства
    /// PropertyName - одно из перечисленных через запятую в ShowOn.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        public string PropertyName { get; }
        public string ShowOn { get; }

        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            PropertyName = propertyName;
            ShowOn = showOn;
        }
    }

    /// <summary>
    /// Основа объектов, чьи свойства PropertyGrid показывает по DynamicPropertyFilter.
    /// Члены интерфейса явные, чтобы не попадать в открытые свойства наследников.
    /// </summary>
    public class FilterablePropertyBase : ICustomTypeDescriptor
    {
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The true argument (noCustomTypeDesc) gets the default descriptors without calling
            // back into this method, which would otherwise recurse.
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(this, attributes, true);
            List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor pd in all)
            {
                // A property without the attribute gets null here and is always shown.
                DynamicPropertyFilterAttribute filter = (DynamicPropertyFilterAttribute)pd.Attributes[typeof(DynamicPropertyFilterAttribute)];
                if (filter != null)
                {
                    // This reads the controlling property's current value with the default
                    // descriptors, so it is found even when it is filtered out itself. A null
                    // value becomes "", which matches only an empty entry in ShowOn.
                    string value = Convert.ToString(TypeDescriptor.GetProperties(this, true)[filter.PropertyName].GetValue(this));
                    // Entries are trimmed. For example, ShowOn "Ссылка, Строка" splits into
                    // "Ссылка" and " Строка", so the value "Строка" still matches.
                    if (!filter.ShowOn.Split(',').Any(shownOn => shownOn.Trim() == value))
                        continue;
                }
                shown.Add(pd);
            }
            // A new collection is built on every call, so visibility follows current values
            // whenever the grid asks again.
            return new PropertyDescriptorCollection(shown.ToArray());
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // The parameterless overload goes through the same filter, with no attribute
            // restriction.
            return ((ICustomTypeDescriptor)this).GetProperties(null);
        }

        /// <summary>
        /// This and the members below all fall back to the default descriptor (true = ignore this
        /// custom descriptor), so only the property list is filtered.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        /// <summary>
        /// Returning this makes descriptors get and set values on this object itself.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) { return this; }
    }

    /// <summary>
    /// Выпадающий список типов данных (Types.types).
    /// </summary>
    public class DataTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        /// <summary>
        /// Exclusive values make the grid show a drop-down that does not allow free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) { return true; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Types.types);
        }
    }

    /// <summary>
    /// Выпадающий список таблиц, на которые может ссылаться реквизит (GuidToNameDictionary.ListOfNames).
    /// </summary>
    public class ForeignKeyTypeConverter : DataTypeConverter
    {
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Names are copied from ListOfNames on each request, so the drop-down shows its
            // current contents.
            return new StandardValuesCollection(new List<string>(GuidToNameDictionary.ListOfNames));
        }
    }
}
