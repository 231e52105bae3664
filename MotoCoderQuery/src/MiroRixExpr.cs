/*
 * Converts between .NET lists or objects and a text notation of quoted brace lists and struct(...)
 * calls, and holds the list and XML helpers shared by the query classes and MotoCoderEnvironment.
 * The query Run methods build their results through Expr2Str and Structs2Str, and BehaviorQuery
 * parses its input with Str2Expr. MotoCoderEnvironment uses Unique, AssignFromXML and
 * RecursiveOptionToString while reading module descriptors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MotoCoderQuery
{

    static public class MiroRixExpr
    {
        /// <summary>
        /// Quotes each trimmed item and joins the items with commas inside braces; null or empty
        /// input gives an empty string, not {}. With spaceSeparatedVector set, an item that
        /// contains whitespace becomes its own nested brace group, so ["A B", "C"] gives
        /// {{'A','B'},'C'}.
        /// </summary>
        public static string Expr2Str(List<string> source, bool spaceSeparatedVector)
        {
            if (source == null || source.Count == 0)
            {
                return "";
            }
            string result = "{";
            for (int i = 0; i < source.Count; i++)
            {
                string trimmedString = source[i].Trim();
                if (spaceSeparatedVector && Regex.IsMatch(trimmedString, @"\s"))
                {
                    // Tabs, newlines and space runs are collapsed to single spaces first, so
                    // splitting on ' ' alone finds every word.
                    string collapsedSpaces = Regex.Replace(trimmedString, @"\s+", " ");
                    result += "{";
                    string[] spaceSeparatedItems = collapsedSpaces.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = 0; j < spaceSeparatedItems.Length; j++)
                    {
                        result += string.Format("'{0}'{1}", spaceSeparatedItems[j],
                            j == spaceSeparatedItems.Length - 1 ? "" : ",");
                    }
                    result += "}";
                    // The comma after a nested group is added here because the item separator in
                    // the else branch is never reached for this item.
                    if (i < source.Count - 1)
                    {
                        result += ",";
                    }
                }
                else
                {
                    result += string.Format("'{0}'{1}", trimmedString,
                        i == source.Count - 1 ? "" : ",");
                }
            }      
            result += "}";
            
            return result;
        }

        /// <summary>
        /// Writes one object's public fields as quoted name/value pairs: an object with fields
        /// A="1" and B="2" gives struct('A', '1','B', '2'). An object with no public fields gives
        /// struct().
        /// </summary>
        public static string Struct2Str(object src)
        {
            string rc = string.Empty;
            Type type = src.GetType();
            FieldInfo[] fields = type.GetFields();
            if (fields != null)
            {
                rc += "struct(";            
                bool firstTime = true;
                foreach (FieldInfo fi in fields)
                {
                    if (!firstTime)
                    {
                        rc += ",";
                    }
                    else
                    {
                        firstTime = false;
                    }
                    rc += string.Format("'{0}', '{1}'", fi.Name, fi.GetValue(src));
                }
                rc += ")";
            }
            return rc;
        }

        /// <summary>
        /// Builds one struct whose field names come from the first element's type, each followed by
        /// a brace list of that field's value across all elements. Two HardwareVersions with
        /// MajorName a and b give struct('MajorName', {'a','b'},'MajorValue', {...},...). An empty
        /// array gives an empty string and null throws ArgumentNullException. Every element must
        /// have the fields of the first one, because the first type's FieldInfo objects are read
        /// from each element.
        /// </summary>
        public static string Structs2Str(object[] src)
        {
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }
            string rc = string.Empty;
            if (src.Length > 0)
            {
                Type type = src[0].GetType();
                FieldInfo[] fields = type.GetFields();
                if (fields != null)
                {
                    rc += "struct(";
                    bool firstTime = true;
                    foreach (FieldInfo fi in fields)
                    {
                        if (!firstTime)
                        {
                            rc += ",";
                        }
                        else
                        {
                            firstTime = false;
                        }
                        rc += string.Format("'{0}', ", fi.Name);
                        List<string> values = new List<string>();
                        foreach (object thisObj in src)
                        {
                            values.Add(fi.GetValue(thisObj).ToString());
                        }
                        rc += Expr2Str(values, false);
                    }
                    rc += ")";
                }
            }
            return rc;
        }

        /// <summary>
        /// Parses the brace notation back into strings. The text is trimmed, every leading { and
        /// trailing } is removed, and the rest is split on commas and semicolons; each piece is
        /// then trimmed and all its single quotes are dropped, so " { 'one val' , 'two' } " gives
        /// ["one val", "two"]. Text that does not start with { comes back as one trimmed element,
        /// and null input throws NullReferenceException.
        /// </summary>
        public static List<string> Str2Expr(string source)
        {
            List<string> rc = new List<string>();
            source = source.Trim();
            if (source.StartsWith("{"))
            {
                source = source.TrimStart(new char[] { '{' });
                source = source.TrimEnd(new char[] { '}' });
                string[] vectorStringElements = source.Split(new char[]{',', ';'}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string elem in vectorStringElements)
                {
                    rc.Add(elem.Trim().Replace("'", string.Empty));
                }
            }
            else
            {
                rc.Add(source);
            }

            return rc;
        }

        public static void Test()
        {
            MiroRixExpr.Str2Expr(" { 'one val' , 'two' } ");
        }
    }

    static public class Utilities
    {
        /// <summary>
        /// Removes repeated strings in place and keeps the first occurrence of each in its original
        /// order. The same list instance is returned, so the caller's list changes too, and null or
        /// empty input comes back as it is. Each Contains scans the list, so the cost grows with
        /// the square of the count.
        /// </summary>
        public static List<string> Unique(List<string> source)
        {
            if (source == null || source.Count == 0)
            {
                return source;
            }
            List<string> tempSource = new List<string>(source);
            source.Clear();
            foreach (string item in tempSource)
            {
                if (!source.Contains(item))
                {
                    source.Add(item);
                }
            }
            return source;
        }

        /// <summary>
        /// For each public field of source, copies the string value of the child element with the
        /// same name, so a &lt;Vendor&gt; child sets Toolchain.Vendor. Fields with no matching
        /// child keep their value. The value is stored as a string, so the fields must be
        /// string-typed, as they are in Toolchain and NativeSize.
        /// </summary>
        public static void AssignFromXML(object source, System.Xml.XPath.XPathNavigator navigator)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (navigator == null)
            {
                throw new ArgumentNullException("navigator");
            }
            Type type = source.GetType();
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo fi in fields)
            {
                System.Xml.XPath.XPathNavigator navChild = 
                    navigator.SelectSingleNode(fi.Name);
                if (navChild != null)
                {
                    fi.SetValue(source, navChild.ToString());
                }
            }
        }

        /// <summary>
        /// Renders an element's attributes and nested Option children as a struct: &lt;Option
        /// name="x"&gt;&lt;Option name="y"/&gt;&lt;/Option&gt; gives struct('name', {'x'},
        /// 'Option', {{ struct('name', {'y'}) }}). An element with neither attributes nor Option
        /// children gives an empty string. The navigator moves into attributes and children but
        /// returns to the element before the method ends, so the caller's iterator position stays
        /// valid.
        /// </summary>
        public static string RecursiveOptionToString(System.Xml.XPath.XPathNavigator current)
        {
            if (current == null)
            {
                return string.Empty;
            }
            string rc = "";
            bool hasAttributes = false;
            if (current.HasAttributes && current.MoveToFirstAttribute())
            {
                hasAttributes = true;
                rc += string.Format("struct('{0}', {{'{1}'}}", current.Name, current.Value);
                while (current.MoveToNextAttribute())
                {
                    rc += string.Format(", '{0}', {{'{1}'}}", current.Name, current.Value);
                }
                // Returns from the attribute axis to the element; without this step the child
                // search below would start from the last attribute.
                current.MoveToParent();
            }
            bool hasOptionChildren = false;
            if (current.MoveToChild("Option", ""))
            {
                if (!hasAttributes)
                {
                    // These braces are appended literally, not through string.Format, so the
                    // output really contains {{ here and }} after the children.
                    rc += "struct('Option', {{ ";
                }
                else
                {
                    rc += ", 'Option', {{ ";
                }
                rc += RecursiveOptionToString(current);
                hasOptionChildren = true;
                // MoveToNext with a name skips siblings that have other names, so only Option
                // siblings are rendered.
                while (current.MoveToNext("Option", ""))
                {
                    rc += ", ";
                    rc += RecursiveOptionToString(current);
                }
                current.MoveToParent();
            }
            if (hasOptionChildren)
            {
                rc += " }}";
            }
            if (hasAttributes || hasOptionChildren)
            {
                rc += ")";
            }
            return rc;
        }
    }
}
