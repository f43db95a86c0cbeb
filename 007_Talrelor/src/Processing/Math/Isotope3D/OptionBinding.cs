/*
 * Binds one command-line style option to a field or property of an object and uses reflection to
 * write parsed text arguments into it. ParseAndSet takes the option's argument list and reads the
 * member's type, then sends each string through ParseValue. ParseValue tries a TypeConverter first
 * and falls back to a per-type TryParse switch. Results go straight into a scalar member, or into
 * elements of an existing array or list, starting at an index taken from the numeric suffix of the
 * option key. Problems are written as lines to a shared StringBuilder, and some of them also clear
 * the caller's isValid flag; GetValueStr and SetDefault go the other way, turning the member's
 * current value back into text.
 */
namespace Talrelor.Processing.Math.Isotope3D
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using Talrelor.IADBs;

    internal class OptionBinding
    {
        
        /// <summary>
        /// Type codes that a scalar member, array element or list element must have to be parsed;
        /// arrays and lists have code Object, so they fall outside this set and take the collection
        /// path in ParseAndSet.
        /// </summary>
        HashSet<TypeCode> HandledParseTypes = new HashSet<TypeCode>()
        {
           TypeCode.Boolean
          ,TypeCode.Char
          ,TypeCode.Byte
          ,TypeCode.Int32
          ,TypeCode.Int64
          ,TypeCode.Single
          ,TypeCode.Double
          ,TypeCode.String
        };

        public OptionAttribute Attribute { get; set; }
        /// <summary>
        /// Object whose Field or Property is read and written by every method here.
        /// </summary>
        public object Instance { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>
        /// Field is checked first throughout this class; Property is used only when Field is null.
        /// </summary>
        public FieldInfo Field { get; set; }
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// Captures the member's current value as text, so it must run before ParseAndSet to keep
        /// the original value rather than a parsed one.
        /// </summary>
        public void SetDefault()
        {
            DefaultValue = this.GetValueStr();
        }

        /// <summary>
        /// Accepts FALSE/NO and TRUE/YES in any case, then any Int32, where zero is false and
        /// anything else true: "yes" gives true, "0" gives false, "-3" gives true. Any other text
        /// returns false with value false.
        /// </summary>
        private static bool BoolTryParse(string strIn, out bool value)
        {
            value = false;
            if (String.Compare(strIn, "FALSE", true) == 0 || String.Compare(strIn, "NO", true) == 0)
            {
                value = false;
                return true;
            }

            if (String.Compare(strIn, "TRUE", true) == 0 || String.Compare(strIn, "YES", true) == 0)
            {
                value = true;
                return true;
            }

            int result;
            if (int.TryParse(strIn, out result))
            {
                value = (result != 0);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the option's arguments into the bound member. A member whose type code is in
        /// HandledParseTypes is set once per argument, so with several values the last one that
        /// parses wins. Any other member must already hold an array or IList, whose elements are
        /// filled starting at index n.
        /// </summary>
        public void ParseAndSet(Dictionary<string, List<string>> argMap, KeyValuePair<string, List<string>> argPair, StringBuilder errorStream, ref bool isValid)
        {
            var values = argPair.Value;

            // An option given with no values takes Attribute.DefaultArgument, which is added to
            // the caller's own list object, so the caller sees it too; with no values and no
            // default argument, nothing is written.
            if (values.Count == 0 && Attribute.DefaultArgument != null)
            {
                values.Add(Attribute.DefaultArgument);
            }

            Type t;

            if (Field != null)
            {
                t = Field.FieldType;
            }
            else
            {
                t = Property.PropertyType;
            }

            bool handledType = HandledParseTypes.Contains(Type.GetTypeCode(t));

            if (handledType)
            {
                foreach (string arg in values)
                {
                    object value = ParseValue(t, arg, errorStream, argPair, ref isValid);

                    // A null result means ParseValue failed and already reported it, so the member
                    // keeps its previous value.
                    if (value != null)
                    {
                        if (Field != null)
                        {
                            Field.SetValue(Instance, value);
                        }
                        else
                        {
                            Property.SetValue(Instance, value);
                        }
                    }
                }
            }
            else
            {
                // The key may extend the option name with a start index: for option "-w", the key
                // "-w2" gives n = 2. A key equal to the option leaves n at 0, and a non-numeric
                // suffix is reported and stops the method before anything is written.
                int n = 0;
                if (argPair.Key.Length > Attribute.Option.Length)
                {
                    string suffix = argPair.Key.Substring(Attribute.Option.Length);
                    if (!Int32.TryParse(suffix, out n))
                    {
                        errorStream.AppendLine("Bad option: " + suffix);
                        return;
                    }
                }

                object obj;
                if (Field != null)
                {
                    // The existing collection object is read and filled in place; no new array or
                    // list is created, so the member must already hold one.
                    obj = Field.GetValue(Instance);
                }
                else
                {
                    obj = Property.GetValue(Instance);
                }

                if (t.IsArray)
                {
                    Array arr = obj as Array;

                    Type elementType = t.GetElementType();

                    // Element types are checked against the same set as scalar members, and an
                    // unsupported one stops the method before any element is written.
                    if (!HandledParseTypes.Contains(Type.GetTypeCode(elementType)))
                    {
                        errorStream.AppendLine(String.Format("Option: {0} is applied to an unsupported array type: {1}", Attribute.Option, elementType.Name));
                        return;
                    }

                    // Value i goes to index n + i. With a length-3 array, n = 2 and two values,
                    // index 2 is set and index 3 is reported as too small. A value that fails to
                    // parse leaves its slot untouched, but the index still advances.
                    for (int i = 0; i < values.Count; ++i)
                    {
                        string arg = values[i];

                        var value = ParseValue(elementType, arg, errorStream, argPair, ref isValid);

                        if (value != null)
                        {
                            if (n + i < arr.Length)
                            {
                                arr.SetValue(value, n + i);
                            }
                            else
                            {
                                errorStream.AppendFormat("Unable to parse option {0} array {1} is too small{2}", argPair.Key, ((Field != null) ? Field.Name : Property.Name), Environment.NewLine);
                            }
                        }
                    }

                    return;
                }

                // Only reached for non-array types. Any object implementing the non-generic IList
                // qualifies, and the element type is taken from its IList<T> interface.
                var iList = obj as IList;
                if (iList != null)
                {
                    // loop through the generic types.
                    var genericInterfaces = t.GetInterfaces();

                    // Every implemented IList<T> interface found here triggers its own padding and
                    // fill pass.
                    foreach (var genericInterface in genericInterfaces)
                    {
                        if (genericInterface.IsGenericType && (genericInterface.GetGenericTypeDefinition() == typeof(IList<>)))
                        {
                            var genericInterArguments = genericInterface.GenericTypeArguments;

                            // grab the first one
                            var elementType = genericInterArguments.First();

                            if (!HandledParseTypes.Contains(Type.GetTypeCode(elementType)))
                            {
                                errorStream.AppendLine(String.Format("Option: {0} is applied to an unsupported list type: {1}", Attribute.Option, elementType.Name));
                                return;
                            }

                            // The padding value is default(T) for value types, such as 0 for int,
                            // and null for reference types such as string.
                            var defaultValue = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;

                            // Ordinary lists are padded so indexes n through n + values.Count - 1
                            // exist. With n = 2 and 3 values, Count grows to 5, enough for the
                            // last index 4. AutoGrowList is left to grow by itself when
                            // indexed.
                            if (t.GetGenericTypeDefinition() != typeof(AutoGrowList<>))
                            {
                                int index = values.Count + n - 1;

                                while (iList.Count <= index)
                                {
                                    iList.Add(defaultValue);
                                }
                            }

                            // allow for setting the list starting at list item n
                            for (int i = 0; i < values.Count; ++i)
                            {
                                string arg = values[i];

                                var value = ParseValue(elementType, arg, errorStream, argPair, ref isValid);

                                if (value != null)
                                {
                                    // Writes through the non-generic indexer, so a value that
                                    // fails to parse leaves the padding or the old value at that
                                    // index.
                                    iList[i + n] = value;
                                }
                            }

                        }
                    }

                    return;
                }

                // Reached for a non-array member whose current value is not an IList, which
                // includes a null value.
                errorStream.AppendLine(String.Format("Property: {0} is applied to an unsupported type: {1}", Attribute.Option, t.Name));
            }
        }

        /// <summary>
        /// Runs the type's TypeDescriptor converter on the whole string. value starts as default(T)
        /// for value types, or null otherwise. Any exception from the converter is swallowed, so
        /// the caller can fall back to its own parsing; on success, value is whatever the converter
        /// returned.
        /// </summary>
        private bool TryParse(Type t, string input, out object value)
        {
            if (t.IsValueType)
            {
                value = Activator.CreateInstance(t);
            }
            else
            {
                value = null;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(t);

                if (converter != null)
                {
                    value = converter.ConvertFromString(input);
                    return true;
                }
            }
            catch
            {               
            }

            return false;
        }


        /// <summary>
        /// Turns one argument into a boxed value of type t, or returns null after appending a
        /// message and clearing isValid. Strings pass through unchanged. Boolean skips the
        /// converter so that the YES/NO and numeric forms of BoolTryParse apply. Other types try
        /// the converter first and reach the switch only when the converter fails.
        /// </summary>
        private object ParseValue(Type t, string arg, StringBuilder errorStream, KeyValuePair<string, List<string>> argPair, ref   bool isValid)
        {
            object value = null;
            TypeCode tc = Type.GetTypeCode(t);

            if (tc == TypeCode.String)
            {
                value = arg;
                return value;
            }

            if (tc != TypeCode.Boolean && TryParse(t, arg, out value))
            {
                return value;
            }

            // For int, "12" is already returned by the converter above. "abc" makes the converter
            // throw, Int32.TryParse then also fails, and the message names both the key and the
            // argument.
            switch (tc)
            {
                case TypeCode.Boolean:
                    bool valueAsBool;
                    if (BoolTryParse(arg, out valueAsBool))
                    {
                        value = valueAsBool;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as bool{2}", argPair.Key, arg, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Char:
                    // Only the first character is kept: "xyz" gives 'x'.
                    value = arg[0];
                    break;

                case TypeCode.Byte:
                    byte valueAsByte;
                    if (Byte.TryParse(arg, out valueAsByte))
                    {
                        value = valueAsByte;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.UInt16:
                    ushort valueAsUint16;
                    if (UInt16.TryParse(arg, out valueAsUint16))
                    {
                        value = valueAsUint16;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.UInt32:
                    uint valueAsUint32;
                    if (UInt32.TryParse(arg, out valueAsUint32))
                    {
                        value = valueAsUint32;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.UInt64:
                    ulong valueAsUint64;
                    if (UInt64.TryParse(arg, out valueAsUint64))
                    {
                        value = valueAsUint64;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.SByte:
                    sbyte valueAsInt8;
                    if (SByte.TryParse(arg, out valueAsInt8))
                    {
                        value = valueAsInt8;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Int16:
                    short valueAsInt16;
                    if (Int16.TryParse(arg, out valueAsInt16))
                    {
                        value = valueAsInt16;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Int32:
                    int valueAsInt32;
                    if (Int32.TryParse(arg, out valueAsInt32))
                    {
                        value = valueAsInt32;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Int64:
                    long valueAsInt64;
                    if (Int64.TryParse(arg, out valueAsInt64))
                    {
                        value = valueAsInt64;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Decimal:
                    decimal valueAsDecimal;
                    if (Decimal.TryParse(arg, out valueAsDecimal))
                    {
                        value = valueAsDecimal;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Single:
                    float valueAsSingle;
                    if (Single.TryParse(arg, out valueAsSingle))
                    {
                        value = valueAsSingle;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.Double:
                    Double valueAsDouble;
                    if (Double.TryParse(arg, out valueAsDouble))
                    {
                        value = valueAsDouble;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                case TypeCode.DateTime:
                    DateTime valueAsDateTime;
                    if (DateTime.TryParse(arg, out valueAsDateTime))
                    {
                        value = valueAsDateTime;
                    }
                    else
                    {
                        errorStream.AppendFormat("Unable to parse option {0} argument {1} as {2}{3}", argPair.Key, arg, t.Name, Environment.NewLine);
                        isValid = false;
                    }
                    break;

                // Type codes not listed, such as Object, are reported with the member's name
                // instead of being parsed.
                default:
                    if (Field != null)
                        errorStream.AppendFormat("Unrecognized field type for option: {0} field: {1}{2}", argPair.Key, Field.Name, Environment.NewLine);
                    else
                        errorStream.AppendFormat("Unrecognized property type for option: {0} property: {1}{2}", argPair.Key, Property.Name, Environment.NewLine);
                    isValid = false;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Reads the member's current value and formats it with Attribute.Format, where the value
        /// is argument {0}: a Format of "{0}x" turns 3 into "3x". Without a Format it uses
        /// ToString, and a null value gives an empty string.
        /// </summary>
        public string GetValueStr()
        {
            object obj;

            if (Field != null)
            {
                obj = Field.GetValue(this.Instance);
            }
            else
            {
                obj = Property.GetValue(this.Instance);
            }

            if (obj != null)
            {
                string str;
                if (Attribute.Format != null)
                {
                    str = string.Format(Attribute.Format, obj);
                }
                else
                {
                    str = obj.ToString();
                }
                return str;
            }

            return string.Empty;
        }
    }
}
