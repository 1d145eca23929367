/*
 * Builds TypeScript interface text by reflection. Convert writes one interface per type, and
 * TypeName maps each member type, calling Convert for any type it can't map to a built-in, so
 * every referenced class gets its own interface too. m_Done holds the types already handled, and
 * ToString returns all the text written so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Welririx.UI.Web
{
    /// <summary>
    /// Writes TypeScript interface declarations of types' public properties and fields, and of the types they use,
    /// for the web client.
    /// </summary>
    public class TypescriptDefinitionGenerator
    {
        private readonly StringBuilder m_Text = new StringBuilder();
        private readonly HashSet<Type> m_Done = new HashSet<Type>();

        public void Convert(Type type)
        {
            // A type is marked done before its members are mapped, so a cycle such as A having a B
            // property and B an A property stops when B's member reaches A again.
            if (!m_Done.Add(type))
                return;
            var members = new StringBuilder();
            var valueType = DictionaryValueType(type);
            if (valueType != null)
                members.AppendFormat("    [key: string]: {0};\n", TypeName(valueType));
            else
            {
                // Properties with index parameters (indexers) are left out.
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
                    members.AppendFormat("    {0}: {1};\n", p.Name, TypeName(p.PropertyType));
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    members.AppendFormat("    {0}: {1};\n", f.Name, TypeName(f.FieldType));
            }
            // Nested Convert calls made while the members are built have already appended their
            // own interfaces, so a referenced type comes before the type that uses it.
            m_Text.AppendFormat("interface {0} {{\n{1}}}\n", type.Name, members);
        }

        private static Type DictionaryValueType(Type type)
        {
            // The type itself is included so that IDictionary<,> itself matches, and not just
            // types that implement it.
            var dictionary = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary == null ? null : dictionary.GetGenericArguments()[1];
        }

        private string TypeName(Type type)
        {
            // A nullable type maps like its underlying type; for example, int? gives number.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(char) || type == typeof(Guid))
                return "string";
            if (type == typeof(bool))
                return "boolean";
            if (type.IsPrimitive || type.IsEnum || type == typeof(decimal))
                return "number";
            if (type == typeof(object))
                return "any";
            var valueType = DictionaryValueType(type);
            if (valueType != null)
                return "{ [key: string]: " + TypeName(valueType) + " }";
            // Strings and dictionaries also implement IEnumerable<>, so they must be handled
            // first. For example, List<int> gives number[].
            var enumerable = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null)
                return TypeName(enumerable.GetGenericArguments()[0]) + "[]";
            // Every other type becomes an interface of its own, named by its simple Name.
            Convert(type);
            return type.Name;
        }

        public override string ToString()
        {
            return m_Text.ToString();
        }
    }
}
