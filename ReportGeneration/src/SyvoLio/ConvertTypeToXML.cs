/*
 * Writes the public properties of any object into an XmlDocument by reflection and reads such a
 * document back into an existing object. AnyTypeToXML creates a root element named after the
 * object's class, and Reflection_Class fills it recursively. Properties of types in the System
 * namespace become text elements, other types become nested elements, and lists become elements
 * with one child per item. XMLToAnyType finds that root by class name and Reflection_Class_XML
 * fills properties from it, building missing objects and list items with the first public
 * constructor found. Condition objects get four extra elements (left, right, relation, union) that
 * both directions handle separately.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;
using DBShell;
using static DBShell.Translator;

namespace SyvoLio
{
    /// <summary>
    /// Has only static members; the constructor does nothing.
    /// </summary>
    class ConvertTypeToXML
    {
        public ConvertTypeToXML()
        {
        }
        //создает корневой элемент по имени класса. 
        public static XmlDocument CreateXmlDoc(string classname)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement mainSheme = xmlDoc.CreateElement(classname);
            // The root is placed right after the declaration, so it is the document element that
            // AnyTypeToXML then finds by tag name.
            xmlDoc.InsertAfter(mainSheme, xmldecl);
            return xmlDoc;
            /////создает корневой элемент по имени класса. заполнение полей класса производится в рекурсивном методе Reflection_Class
        }
        //для серилизации.  без попытки конвертации свойств в строки - любой класс можно сконвертировать. 
        //отличается от param_to_string тем, что не нужны копии конвертирующих функций в дочерних классах
        public static XmlDocument AnyTypeToXML(Object Myobject)
        {
            XmlDocument xmlDoc;
            // Myobject must not be null, since GetType is called on it. The root takes the short
            // type name, without namespace.
            Type TypeOfMyObject = Myobject.GetType();
            string ClassName = TypeOfMyObject.Name;
            xmlDoc = CreateXmlDoc(ClassName);
            Reflection_Class(Myobject, xmlDoc, xmlDoc.GetElementsByTagName(ClassName)[0] as XmlElement);
            return xmlDoc;
        }
        //рекурсивный метод создания xml документа по структуре класса.
        public static void Reflection_Class(Object Myobject, XmlDocument doc, XmlElement Element)
        {
            XmlElement childElement;
            // GetProperties returns public properties only, so public fields are not written. Each
            // property meets at most one of the three tests below. A type in a System
            // sub-namespace without "List" in its full name, or a non-System type whose full name
            // contains "List", meets none and is left out.
            PropertyInfo[] properties = Myobject.GetType().GetProperties();
            foreach (PropertyInfo info in properties)
            {
                #region подход для простого примитивного типа
                // Example: an int property Count = 5 is written as <Count Type="Int32">5</Count>.
                // A null string is written as empty text, and numbers are formatted with the
                // current culture.
                if (info.PropertyType.Namespace == "System" && !info.PropertyType.ToString().Contains("List"))//тип параметра System - т.е. это простейший тип -стринг или инт и т.д.,
                {
                    childElement = doc.CreateElement(info.Name);//в этой ветви на последний уровень попадают все простейшие свойства объекта, которые необходимо заполнить
                    XmlAttribute Attribute1;
                    Attribute1 = doc.CreateAttribute("Type");
                    Attribute1.Value = info.PropertyType.Name;
                    childElement.SetAttributeNode(Attribute1);
                    childElement.InnerText = Convert.ToString(info.GetValue(Myobject, null));
                    Element.AppendChild(childElement);
                }
                #endregion
                #region подход для нестандартного типа
                // Any type outside System is written as a nested element, and its value, unless null,
                // is walked recursively.
                if (!info.PropertyType.Namespace.Contains("System") && !info.PropertyType.ToString().Contains("List"))
                {
                    childElement = doc.CreateElement(info.Name);//здесь попадают объекты классов методов, объектов, 
                    XmlAttribute Attribute2;
                    Attribute2 = doc.CreateAttribute("Type");
                    Attribute2.Value = info.PropertyType.Name;
                    childElement.SetAttributeNode(Attribute2);
                    Element.AppendChild(childElement);
                    // A null value leaves an element carrying only its Type attribute. An enum
                    // from outside System also ends up empty, since enums have no instance
                    // properties.
                    if (info.GetValue(Myobject, null) != null) Reflection_Class(info.GetValue(Myobject, null), doc, childElement);//особый рекурсивный подход - попадаем кудато глубже
                }
                #endregion
                #region список
                //если класс - список - то заполняем его содержимое рекурсивно
                if (info.PropertyType.Namespace.Contains("System") && info.PropertyType.ToString().Contains("List"))
                {
                    childElement = doc.CreateElement(info.Name);//здесь попадают объекты классов методов, объектов, 
                    XmlAttribute Attribute3;
                    Attribute3 = doc.CreateAttribute("Type");
                    Attribute3.Value = "List";
                    childElement.SetAttributeNode(Attribute3);
                    Element.AppendChild(childElement);
                    // The list must not be null here, since GetType is called on it.
                    object k = info.GetValue(Myobject, null);
                    Type TypeOfList = k.GetType();
                    int count = -1;
                    // Count is read by reflection. If there is no int Count, count stays -1, so an
                    // uncountable or empty list writes just the element with Type="List".
                    if (TypeOfList.GetProperty("Count") != null && TypeOfList.GetProperty("Count").PropertyType == typeof(int))
                    {
                        count = (int)TypeOfList.GetProperty("Count").GetValue(k, null);
                    }
                    if (count > 0)
                    {
                        PropertyInfo ListItem = null;
                        //методом отражения получаем параметры методов .Add и . Item
                        if (TypeOfList.GetProperty("Item") != null)
                        {
                            ListItem = TypeOfList.GetProperty("Item");
                            // Items are read through the Item indexer. Example: List<string> {"x",
                            // "y"} gives <index0 Type="String">x</index0><index1
                            // Type="String">y</index1>. Items must not be null, and their Type
                            // attribute is the runtime type rather than the declared one.
                            for (int i = 0; i < count; i++)
                            {
                                object KList = ListItem.GetValue(k, new object[] { i });
                                XmlElement element_list = doc.CreateElement("index" + i.ToString());
                                XmlAttribute node_list_Attribute;
                                node_list_Attribute = doc.CreateAttribute("Type");
                                node_list_Attribute.Value = KList.GetType().Name;
                                element_list.SetAttributeNode(node_list_Attribute);
                                childElement.AppendChild(element_list);
                                if (KList.GetType().Namespace == "System" && !KList.GetType().ToString().Contains("List"))
                                { element_list.InnerText = KList.ToString(); }
                                else
                                {
                                    Reflection_Class(KList, doc, element_list);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            // Any type whose name contains "Condition" is cast to Condition, and the cast fails
            // for a type that is not one. Its four elements are appended after the property
            // elements. The relation is written as the enum member name through ToString.
            if (Myobject.GetType().Name.Contains("Condition"))
            {
                Condition My_Condition = (Condition)Myobject;
                //условие: левая часть условия:
                childElement = doc.CreateElement("left");
                childElement.InnerText = My_Condition.Left;
                Element.AppendChild(childElement);
                //условие: правая часть условия:
                childElement = doc.CreateElement("right");
                childElement.InnerText = My_Condition.Right;
                Element.AppendChild(childElement);
                //условие: отношение
                childElement = doc.CreateElement("relation");
                childElement.InnerText = My_Condition.relation.ToString();
                Element.AppendChild(childElement);
                //условие: "отношение" со следующим выражением
                childElement = doc.CreateElement("union");
                childElement.InnerText = My_Condition.Union;
                Element.AppendChild(childElement);
            }
        }
        ////обратный процесс - после завершения порта XML-документа в объект
        public static void XMLToAnyType(object Myobject, XmlDocument loadXmlDocument)
        {
            // Myobject must already be constructed; it is filled in place. The first element
            // anywhere in the document with the short class name is taken as its source.
            Type TypeOfMyObject = Myobject.GetType();
            string ClassName = TypeOfMyObject.Name;
            XmlNodeList list1 = loadXmlDocument.GetElementsByTagName(ClassName);
            if (list1.Count == 0)
            {
                MessageBox.Show("Тип класса не совпадает со структурой XML документа", "Ошибка", MessageBoxButtons.OK);
                return;
            }
            Reflection_Class_XML(ref Myobject, list1[0] as XmlElement);
        }
        //рекурсивный метод заполнения класса
        public static void Reflection_Class_XML(ref Object Myobject, XmlElement Element)
        {
            // Uses the same three tests as Reflection_Class, so a property left out when writing
            // is also left out here.
            PropertyInfo[] properties = Myobject.GetType().GetProperties();
            foreach (PropertyInfo info in properties)
            {
                #region подход для простого примитивного типа
                if (info.PropertyType.Namespace == "System" && !info.PropertyType.ToString().Contains("List"))
                {
                    // Only the direct children of Element are searched, not those of nested objects.
                    XmlNodeList node_e1 = Element.SelectNodes(info.Name);
                    XmlElement element = (node_e1.Count > 0) ? node_e1[0] as XmlElement : null;
                    Type TypeElem = info.PropertyType;
                    object ElementValue = new object();
                    // A property without an element (one written before the class had it) or
                    // without a setter keeps its value.
                    if (element != null && info.CanWrite)
                    {
                        // Text is converted with the current culture. Example: "5" becomes 5 for
                        // an Int32 property. A null string written as empty text reads back as "".
                        ElementValue = Convert.ChangeType(element.InnerText, TypeElem);
                        info.SetValue(Myobject, ElementValue, null);
                    }
                }
                #endregion
                #region подход для нестандартного типа
                if (!info.PropertyType.Namespace.Contains("System") && !info.PropertyType.ToString().Contains("List"))
                {
                    XmlNodeList node_e2 = Element.SelectNodes(info.Name);
                    XmlElement element = (node_e2.Count > 0) ? node_e2[0] as XmlElement : null;
                    Object k = info.GetValue(Myobject, null);
                    // An existing object is reused and filled in place. Only a null value gets a
                    // new instance.
                    if (k == null)
                    {
                        Type TypeOfElement = info.PropertyType;
                        // The first public constructor in GetConstructors order is used, with or
                        // without parameters. A parameterised one receives an all-null argument
                        // array, and value-type parameters then get their default values.
                        System.Reflection.ConstructorInfo[] TypeElemConstr = TypeOfElement.GetConstructors();
                        foreach (System.Reflection.ConstructorInfo item in TypeElemConstr)
                        {
                            ParameterInfo[] TypeElemConstrParameters = item.GetParameters();
                            int p_count = 0;
                            foreach (ParameterInfo p in TypeElemConstrParameters)
                            {
                                p_count++;
                            }
                            if (p_count != 0 & item.IsPublic == true)
                            {
                                k = item.Invoke(new object[p_count]);
                                break;
                            }
                            if (p_count == 0 & item.IsPublic == true)
                            {
                                k = item.Invoke(null);
                                break;
                            }
                        }
                    }
                    // k is stored even when the XML has no element for it, so a property that was
                    // null gets a freshly constructed object.
                    if (element != null) Reflection_Class_XML(ref k, element);
                    if (info.CanWrite) info.SetValue(Myobject, k, null);
                }
                #endregion
                #region список
                //если класс - список - то заполняем его содержимое рекурсивно
                if (info.PropertyType.Namespace.Contains("System") && info.PropertyType.ToString().Contains("List"))
                {
                    XmlNodeList node_list = Element.SelectNodes(info.Name);
                    XmlElement element = (node_list.Count > 0) ? node_list[0] as XmlElement : null;
                    // The list must not be null. Items read from the XML are added to whatever it
                    // already holds; it is not cleared first.
                    Object k = info.GetValue(Myobject, null);
                    Type TypeOfList = k.GetType();
                    System.Reflection.MethodInfo addMethod = TypeOfList.GetMethod("Add");
                    PropertyInfo ListItem = null;
                    Type TypeOfElem = null;
                    ConstructorInfo TypeElemConstr = null;
                    int p_count = 0;
                    //методом отражения получаем параметры методов .Add и . Item
                    if (element != null && TypeOfList.GetProperty("Item") != null)
                    {
                        ListItem = TypeOfList.GetProperty("Item");
                        // For List<T> the indexer type is T. It decides whether each item is
                        // converted from text or built as an object.
                        TypeOfElem = ListItem.PropertyType;
                        if (TypeOfElem.Namespace == "System" && !TypeOfElem.ToString().Contains("List"))
                        {
                            Object ElementValue = new object();
                            // Child element names such as index0 are ignored; items are added in
                            // document order.
                            foreach (XmlElement item in element.ChildNodes)
                            {
                                ElementValue = Convert.ChangeType(item.InnerText, TypeOfElem);
                                addMethod.Invoke(k, new object[] { ElementValue });
                            }
                        }
                        else
                        {
                            // The constructor is chosen once and then used for every item of this
                            // list.
                            System.Reflection.ConstructorInfo[] TypeElemConstrS = TypeOfElem.GetConstructors();
                            foreach (System.Reflection.ConstructorInfo item in TypeElemConstrS)
                            {
                                ParameterInfo[] TypeElemConstrParameters = item.GetParameters();
                                int p_c = 0;
                                foreach (ParameterInfo p in TypeElemConstrParameters)
                                {
                                    p_c++;
                                }
                                if (p_c != 0 & item.IsPublic == true)
                                {
                                    TypeElemConstr = item;
                                    p_count = p_c;
                                    break;
                                }
                                if (p_c == 0 & item.IsPublic == true)
                                {
                                    TypeElemConstr = item;
                                    p_count = 0;
                                    break;
                                }
                            }
                            if (TypeElemConstr != null)
                            {
                                foreach (XmlElement i in element.ChildNodes)
                                {
                                    Object ElementValue;
                                    if (p_count == 0)
                                    {
                                        ElementValue = TypeElemConstr.Invoke(null);
                                    }
                                    else
                                    {
                                        ElementValue = TypeElemConstr.Invoke(new object[p_count]);
                                    }
                                    // Each new item is filled recursively before Add. Through ref,
                                    // a Condition item can be replaced by its rebuilt copy first.
                                    Reflection_Class_XML(ref ElementValue, i);
                                    addMethod.Invoke(k, new object[] { ElementValue });
                                }
                            }
                        }
                    }
                    // The list reference is written back when the property has a setter. It is the
                    // same instance that was filled above.
                    if (info.CanWrite) info.SetValue(Myobject, k, null);
                }
                #endregion
            }
            // Runs after the property loop. GetElementsByTagName searches all descendants, so the
            // first matching element in document order is taken. All four elements must exist,
            // because InnerText is read without a null check.
            if (Myobject.GetType().Name.Contains("Condition"))
            {
                // Starts from empty sides and равно; the relation keeps равно unless a text below
                // matches.
                Condition My_Condition = new Condition("", "", ExpressionRelation.равно);
                XmlNodeList node = Element.GetElementsByTagName("left");
                XmlElement elem = (node.Count > 0) ? node[0] as XmlElement : null;
                My_Condition.Left = elem.InnerText;

                node = Element.GetElementsByTagName("right");
                elem = (node.Count > 0) ? node[0] as XmlElement : null;
                My_Condition.Right = elem.InnerText;

                node = Element.GetElementsByTagName("relation");
                elem = (node.Count > 0) ? node[0] as XmlElement : null;
                // These texts and the names of ExpressionRelation that mean the same are recognised.
                // Any other text leaves the relation at равно, which was set by the constructor.
                if (elem.InnerText == "равенство") My_Condition.relation = ExpressionRelation.равно;
                if (elem.InnerText == "неравенство" || elem.InnerText == "неравно" || elem.InnerText == "NotEqual" || elem.InnerText == "notequal") My_Condition.relation = ExpressionRelation.неравно;
                if (elem.InnerText == "больше" || elem.InnerText == "great") My_Condition.relation = ExpressionRelation.больше;
                if (elem.InnerText == "больше_равно") My_Condition.relation = ExpressionRelation.больше_равно;
                if (elem.InnerText == "меньше" || elem.InnerText == "less") My_Condition.relation = ExpressionRelation.меньше;
                if (elem.InnerText == "меньше_равно") My_Condition.relation = ExpressionRelation.меньше_равно;
                if (elem.InnerText == "like") My_Condition.relation = ExpressionRelation.like;
                if (elem.InnerText == "IN") My_Condition.relation = ExpressionRelation.IN;
                node = Element.GetElementsByTagName("union");
                elem = (node.Count > 0) ? node[0] as XmlElement : null;
                My_Condition.Union = elem.InnerText;

                // Myobject becomes this new Condition. It carries only the four values read here
                // plus what its constructor set, not values the property loop put into the old
                // object.
                Myobject = My_Condition;
            }
        }
    }
}
