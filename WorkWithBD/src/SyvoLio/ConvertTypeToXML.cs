using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;
using DBShell;
using static DBShell.Translator;

namespace SyvoLio
{
    /// <summary>
    /// Writes an object graph to XML and fills an existing object back from it through its public
    /// properties. Each property becomes an element named after it, with a Type attribute; a null
    /// nested object is left out. Reading matches child elements by name only and never reads that
    /// attribute; a property without its element keeps its value.
    /// </summary>
    class ConvertTypeToXML
    {
        // Конструктор
        public ConvertTypeToXML()
        {
        }
        // Statik Methods
        // Создает и инициализирует XML документ

        public static XmlDocument CreateXmlDoc(string classname)
        {
            XmlDocument xmlDoc = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(xmldecl);

            XmlElement xmlElem = xmlDoc.CreateElement(classname);
            xmlDoc.InsertAfter(xmlElem, xmldecl);

            return xmlDoc;
        }



        // преобразование любого объекта в XML
        public static XmlDocument AnyTypeToXML(object Myobject)
        {
            //анализируем классы, если есть не системные классы -> вызываем
            //анализ подклассов и т.д. до тех пор пока не будут просчитаны все
            //вложенные классы
            // анализируем какие типы элементов, если тип элемента List или
            // объясняем

            XmlDocument doc;
            Type MyObjectType = Myobject.GetType();
            string classname = MyObjectType.Name.ToString();
            // The root element takes the short type name without namespace. XMLToAnyType looks for
            // exactly this name, so the object read into must have the same short type name.
            doc = CreateXmlDoc(classname);
            Reflection_Class(Myobject, doc, (doc.GetElementsByTagName(classname)[0]) as XmlElement);
            return doc;
        }

        // преобразование объекта в XML формат
        public static void Reflection_Class(object Myobject, XmlDocument doc, XmlElement Element)
        {
            XmlElement xmlElem;
            // GetProperties does not guarantee an order. This does not matter because reading
            // looks elements up by name.
            PropertyInfo[] myPropertyInfo = Myobject.GetType().GetProperties();

            foreach (PropertyInfo property in myPropertyInfo)
            {
                // если элемент klassa является системный тип.
                if (property.PropertyType.Namespace == "System" & !property.PropertyType.ToString().Contains("List"))
                {
                    xmlElem = doc.CreateElement(property.Name.ToString());
                    // сохраняем тип элемента до преобразования его в строчный элемент
                    XmlAttribute attribute1 = doc.CreateAttribute("Type");
                    attribute1.Value = property.PropertyType.Name.ToString();
                    xmlElem.SetAttributeNode(attribute1);
                    // \конец cохраняем тип элемента до преобразования его в строчный элемент

                    // преобразовываем любой элемент в строчный элемент
                    xmlElem.InnerText = Convert.ToString(property.GetValue(Myobject, null));
                    Element.AppendChild(xmlElem);
                }
                // если элемент класса является другим классом
                if (!(property.PropertyType.Namespace.ToString().Contains("System")) 
                    & !(property.PropertyType.ToString().Contains("List")) & property.GetValue(Myobject, null) != null)
                {
                    xmlElem = doc.CreateElement(property.Name.ToString());
                    // сохраняем тип элемента до преобразования его в строчный элемент
                    XmlAttribute attribute1 = doc.CreateAttribute("Type");
                    attribute1.Value = property.PropertyType.Name.ToString();
                    xmlElem.SetAttributeNode(attribute1);
                    // \конец cохраняем тип элемента до преобразования его в строчный элемент

                    Element.AppendChild(xmlElem);
                    // преобразовываем класс в XML
                    Reflection_Class(property.GetValue(Myobject, null), doc, xmlElem);
                }
                // если элемент класса является класом List\Array
                if ((property.PropertyType.Namespace.ToString().Contains("System"))
                    & (property.PropertyType.ToString().Contains("List")))
                {
                    xmlElem = doc.CreateElement(property.Name.ToString());
                    // сохраняем тип элемента до преобразования его в строчный элемент
                    XmlAttribute attribute1 = doc.CreateAttribute("Type");
                    attribute1.Value = "List";
                    xmlElem.SetAttributeNode(attribute1);
                    // \конец cохраняем тип элемента до преобразования его в строчный элемент

                    // преобразовываем класс в XML
                    Element.AppendChild(xmlElem);
                    // Узнаем количество элементов в списке с помощью Count и получаем доступ
                    // к элементам по индексатору Item
                    object ListObject = property.GetValue(Myobject, null);
                    Type ListObjectType = ListObject.GetType();
                    // -1 stays when there is no int Count property. Such a list, like an empty
                    // one, is written as an element with no children.
                    int CountOfElem = -1;
                    if ((ListObjectType.GetProperty("Count") != null) && (ListObjectType.GetProperty("Count").PropertyType == typeof(int)))
                    {
                        CountOfElem = (int)ListObjectType.GetProperty("Count").GetValue(ListObject, null);
                    }
                    // Если список не пустой
                    if (CountOfElem > 0)
                    {
                        PropertyInfo PropertyItem = null;
                        // Если объект имеет свойство индексации   
                        if (ListObjectType.GetProperty("Item") != null)
                        {
                            PropertyItem = ListObjectType.GetProperty("Item");
                            for (int i = 0; i < CountOfElem; i++)
                            {
                                // полученный элемент списка
                                object ElemFromList = PropertyItem.GetValue(ListObject, new object[] { i });
                                // Создаем xml - печатаем тип каждого элемента
                                XmlElement IndexElem = doc.CreateElement("index" + i.ToString());
                                // сохраняем тип элемента до преобразования его в строчный элемент
                                XmlAttribute attribute2 = doc.CreateAttribute("Type");
                                attribute2.Value = ElemFromList.GetType().Name.ToString();
                                IndexElem.SetAttributeNode(attribute2);
                                // \конец cохраняем тип элемента до преобразования его в строчный элемент

                                // преобразовываем список в XML
                                xmlElem.AppendChild(IndexElem);
                                // если элемент класса является любым из допустимых типов и это список

                                if ((ElemFromList.GetType().Namespace == "System") & (!ElemFromList.GetType().ToString().Contains("List")))
                                {
                                    // преобразовываем любой элемент в строчный элемент
                                    IndexElem.InnerText = ElemFromList.ToString();
                                }
                                else
                                {
                                    // если нет, то переобразовываем его в XML
                                    Reflection_Class(ElemFromList, doc, IndexElem);
                                }
                            }
                        }
                    // \конец обработки приводимых типов элементов
                    }
                }
            }
            // Если один из элементов является классом Condition
            if (Myobject.GetType().Name.Contains("Condition"))
            {
                Condition MyCondition = (Condition)Myobject;
                xmlElem = doc.CreateElement("left");
                xmlElem.InnerText = MyCondition.Left;
                Element.AppendChild(xmlElem);
                xmlElem = doc.CreateElement("right");
                xmlElem.InnerText = MyCondition.Right;
                Element.AppendChild(xmlElem);
                xmlElem = doc.CreateElement("relation");
                // The enum member name is written, and the reader compares it against literal
                // member names.
                xmlElem.InnerText = MyCondition.relation.ToString();
                Element.AppendChild(xmlElem);
                xmlElem = doc.CreateElement("union");
                xmlElem.InnerText = MyCondition.Union;
                Element.AppendChild(xmlElem);
            }
        }

        // преобразование XML в любой объект
        public static void XMLToAnyType(object Myobject, XmlDocument loadXmlDocument)
        {
            //анализируем классы, если есть не системный класс -> вызываем
            //анализ подклассов и т.д. до тех пор пока не будут просчитаны все
            //вложенные классы
            // анализируем какие типы элементов, если тип элемента List или
            // объясняем

            Type MyObjectType = Myobject.GetType();
            string classname = MyObjectType.Name.ToString();
            // The first element with the type's name anywhere in the document is used. If there is
            // none, the user is told and the object is left unchanged.
            XmlNodeList node = loadXmlDocument.GetElementsByTagName(classname);
            if (node.Count == 0)
            {
                MessageBox.Show("Тип класса не совпадает со структурой XML документа", "Ошибка", MessageBoxButtons.OK);
                return;
            }
            Reflection_Class_XML(ref Myobject, (node[0] as XmlElement));
        }

        public static void Reflection_Class_XML(ref object Myobject, XmlElement Element)
        {
            PropertyInfo[] myPropertyInfo = Myobject.GetType().GetProperties();
            foreach (PropertyInfo property in myPropertyInfo)
            {
                // если элемент klassa является системный тип.
                if (property.PropertyType.Namespace == "System" && !property.PropertyType.ToString().Contains("List"))
                {
                    XmlNodeList nameNodeList = Element.SelectNodes(property.Name.ToString());
                    XmlElement ValueElement = (nameNodeList.Count>0)?((nameNodeList[0]) as XmlElement):null;
                    if (ValueElement == null) continue;
                    // преобразовываем любой элемент в строчный элемент
                    Type TypeOfElem = property.PropertyType;
                    object valueObj = new Object();
                    valueObj = System.ComponentModel.TypeDescriptor.GetConverter(TypeOfElem).ConvertFromString(ValueElement.InnerText);
                    if (property.CanWrite) property.SetValue(Myobject, valueObj, null);
                }
                 // если элемент класса является другим классом
                if (!(property.PropertyType.Namespace.ToString().Contains("System"))
                    & !(property.PropertyType.ToString().Contains("List")))
                {
                    XmlNodeList nameNodeList = Element.SelectNodes(property.Name.ToString());
                    XmlElement ValueElement = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                    if (ValueElement == null) continue;
                    // конструируем объект соответсвующего типа
                    object ObjectClass = property.GetValue(Myobject, null);
                    // Если элемент является объектом, биндинг которого mode = onewaytosourse в момент создания на форме 
                    if (ObjectClass == null)
                    {
                        // Uses the first public constructor GetConstructors returns. A constructor
                        // with parameters is called with every argument null, which reflection
                        // turns into default values for value-type parameters.
                        Type TypeOfElem = property.PropertyType;
                        ConstructorInfo[] constructorinfo = TypeOfElem.GetConstructors();
                        foreach (ConstructorInfo item in constructorinfo)
                        {
                            ParameterInfo[] infoparam = item.GetParameters();
                            // NumberOfPer ends equal to infoparam.Length.
                            int NumberOfPer = 0;
                            foreach (ParameterInfo param in infoparam)
                            {
                                NumberOfPer++;
                            }
                            if (NumberOfPer != 0 && item.IsPublic)
                            {
                                ObjectClass = item.Invoke(new object[NumberOfPer]);
                                break;
                            }
                            if (NumberOfPer == 0 && item.IsPublic)
                            {
                                ObjectClass = item.Invoke(null);
                                break;
                            }
 
                        }   
                    }

                    // конструируем класс из XML
                    Reflection_Class_XML(ref ObjectClass, ValueElement);
                    if (property.CanWrite) property.SetValue(Myobject, ObjectClass, null);
                }
                // если элемент класса является класом List\Array
                if ((property.PropertyType.Namespace.ToString().Contains("System"))
                    & (property.PropertyType.ToString().Contains("List")))
                {
                    XmlNodeList nameNodeList = Element.SelectNodes(property.Name.ToString());
                    XmlElement ListElement = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                    if (ListElement == null) continue;
                    // конструируем объект соответсвующего типа
                    object ObjectClass = property.GetValue(Myobject, null);
                    Type ObjectType = ObjectClass.GetType();
                    MethodInfo addMethod = ObjectType.GetMethod("Add");
                    PropertyInfo PropertyItem = null;
                    Type ParamItemType = null;
                    ConstructorInfo ConstructorItem = null;
                    int NumberConstructorParam = 0;


                    // Если объект имеет свойство индексации   
                    if (ObjectType.GetProperty("Item") != null)
                    {
                        PropertyItem = ObjectType.GetProperty("Item");
                        // The item type comes from the indexer's return type, for example int for
                        // List<int>, not from the Type attribute of each index element.
                        ParamItemType = PropertyItem.PropertyType;
                        // Если элементы списка типа DataType
                        if (ParamItemType.Namespace == "System" && !ParamItemType.ToString().Contains("List"))
                        {
                            object FirstParamObject = new Object();
                            // проходимся циклом по всем элементам
                            foreach (XmlElement item in ListElement.ChildNodes)
                            {
                                FirstParamObject = System.ComponentModel.TypeDescriptor.GetConverter(ParamItemType).ConvertFromString(item.InnerText);
                                addMethod.Invoke(ObjectClass, new object[] { FirstParamObject });
                            }
                        }
                        // Если элементы списка не стандартного типа
                        else
                        {
                            // The constructor is chosen once, by the same rule as for nested
                            // objects, and a new instance is made from it for every child element.
                            ConstructorInfo[] constructorinfo = ParamItemType.GetConstructors();
                            // Проходимся по всем конструкторам класса и находим
                            // первый открытый конструктор

                            foreach (ConstructorInfo item in constructorinfo)
                            {
                                ParameterInfo[] infoparam = item.GetParameters();
                                int NumberOfPer = 0;
                                foreach (ParameterInfo param in infoparam)
                                {
                                    NumberOfPer++;
                                }
                                if (NumberOfPer != 0 && item.IsPublic)
                                {
                                    ConstructorItem = item;
                                    NumberConstructorParam = NumberOfPer;
                                    break;
                                }
                                if (NumberOfPer == 0 && item.IsPublic)
                                {
                                    ConstructorItem = item;
                                    NumberConstructorParam = 0;
                                    break;
                                }
                            }
                            if (ConstructorItem != null)
                            {
                                foreach (XmlElement item in ListElement.ChildNodes)
                                {
                                    object ObjectItemList;
                                    if (NumberConstructorParam == 0)
                                    {
                                        ObjectItemList = ConstructorItem.Invoke(null);
                                    }
                                    else
                                    {
                                        ObjectItemList = ConstructorItem.Invoke(new object[NumberConstructorParam]);
                                    }
                                    // By ref so that a Condition item replaced inside the call is
                                    // the one added to the list.
                                    Reflection_Class_XML(ref ObjectItemList, item);
                                    addMethod.Invoke(ObjectClass, new object[] { ObjectItemList });
                                }
                            }
                        }
                    }
                    // перезаполняем свойство
                    if (property.CanWrite) property.SetValue(Myobject, ObjectClass, null);

                }
            }
            // Если один из элементов является классом Condition
            if (Myobject.GetType().Name.Contains("Condition"))
            {
                // A fresh Condition starts with empty sides and равенство. Relation text matching
                // none of the names below keeps равенство.
                Condition TempCondition = new Condition ("", "", DBShell.ExpressionRelation.равенство);
                XmlNodeList nameNodeList = Element.GetElementsByTagName("left");
                XmlElement ItemXML = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                TempCondition.Left = ItemXML.InnerText;
                nameNodeList = Element.GetElementsByTagName("right");
                ItemXML = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                TempCondition.Right = ItemXML.InnerText;
                nameNodeList = Element.GetElementsByTagName("relation");
                ItemXML = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                if (ItemXML.InnerText == "равенство")
                    TempCondition.relation = ExpressionRelation.равенство;
                if (ItemXML.InnerText == "неравенство")
                    TempCondition.relation = ExpressionRelation.неравенство;
                if (ItemXML.InnerText == "больше")
                    TempCondition.relation = ExpressionRelation.больше;
                if (ItemXML.InnerText == "больше_равно")
                    TempCondition.relation = ExpressionRelation.больше_равно;
                if (ItemXML.InnerText == "меньше")
                    TempCondition.relation = ExpressionRelation.меньше;
                if (ItemXML.InnerText == "меньше_равно")
                    TempCondition.relation = ExpressionRelation.меньше_равно;
                if (ItemXML.InnerText == "like")
                    TempCondition.relation = ExpressionRelation.like;
                if (ItemXML.InnerText == "IN")
                    TempCondition.relation = ExpressionRelation.IN;
                nameNodeList = Element.GetElementsByTagName("union");
                ItemXML = (nameNodeList.Count > 0) ? ((nameNodeList[0]) as XmlElement) : null;
                TempCondition.Union = ItemXML.InnerText;
                // Replaces the object seen by the caller through the ref parameter.
                Myobject = TempCondition;
            }
        }
    }
}
