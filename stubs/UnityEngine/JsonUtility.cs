// Stand-in for Unity's UnityEngine.JsonUtility (DrainPlan runs without Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads objects as JSON by Unity's serialization rules: public or [SerializeField]
    /// instance fields (base classes first), not [NonSerialized], static or readonly. Supported field
    /// types are int, float, bool, strings, enums (as numbers), [Serializable] classes and structs (Vector3,
    /// Color... included), List&lt;T&gt; and T[] of those; Unity object references are written as
    /// {"instanceID":0}. Anything else is left out.
    /// </summary>
    public static class JsonUtility
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                object obj = NewInstance(typeof(T));
                ReadObject(doc.RootElement, obj, typeof(T));
                return (T)obj;
            }
        }

        // ---- which fields and types are serialized ----

        static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            // Walk up the base classes, stopping at the engine's own (Object, Component, MonoBehaviour...).
            for (Type t = type; t != null && t.Assembly != typeof(object).Assembly && !IsEngineBase(t); t = t.BaseType)
            {
                List<FieldInfo> own = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool notSerialized = f.IsDefined(typeof(NonSerializedAttribute), false);
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (marked && !notSerialized && !f.IsInitOnly && IsSupported(f.FieldType)) own.Add(f);
                }
                fields.InsertRange(0, own); // base class fields come first
            }
            return fields;
        }

        static bool IsEngineBase(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly;
        }

        static bool IsSimple(Type t)
        {
            return t == typeof(int) || t == typeof(float) || t == typeof(bool) || t == typeof(string) || t.IsEnum;
        }

        static bool IsUnityObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        // A [Serializable] class or struct of the program or the engine (not System types such as Dictionary).
        static bool IsCustom(Type t)
        {
            return !t.IsArray && !t.IsInterface && !t.IsAbstract && !t.IsPrimitive
                && t.Assembly != typeof(object).Assembly
                && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Element type of a List<T> or a one-dimensional T[], otherwise null.
        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool IsSupported(Type t)
        {
            if (IsSimple(t) || IsUnityObject(t) || IsCustom(t)) return true;
            Type e = ElementType(t);
            // Lists of lists (and arrays of arrays) are not serialized.
            return e != null && ElementType(e) == null && !e.IsArray && (IsSimple(e) || IsUnityObject(e) || IsCustom(e));
        }

        static object NewInstance(Type t)
        {
            bool hasDefaultConstructor = t.IsValueType
                || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            // Like Unity, a class without a parameterless constructor is made without running any constructor.
            return hasDefaultConstructor ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int indent)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in SerializedFields(type))
            {
                WriteKey(sb, f.Name, first, pretty, indent + 1);
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, indent + 1);
                first = false;
            }
            Close(sb, '}', first, pretty, indent);
        }

        static void WriteValue(StringBuilder sb, object value, Type t, bool pretty, int indent)
        {
            if (t == typeof(string))
            {
                WriteString(sb, (string)value ?? "");
            }
            else if (t == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (t == typeof(float))
            {
                float f = (float)value;
                sb.Append(Real(float.IsFinite(f), f.ToString("R", Inv)));
            }
            else if (t.IsEnum)
            {
                sb.Append(Convert.ToString(Convert.ChangeType(value, Enum.GetUnderlyingType(t)), Inv));
            }
            else if (t == typeof(int))
            {
                sb.Append(Convert.ToString(value, Inv));
            }
            else if (IsUnityObject(t))
            {
                sb.Append('{');
                WriteKey(sb, "instanceID", true, pretty, indent + 1);
                sb.Append('0');
                Close(sb, '}', false, pretty, indent);
            }
            else if (ElementType(t) != null)
            {
                // A null list or array is written as an empty one.
                IList list = (IList)value;
                int count = list == null ? 0 : list.Count;
                sb.Append('[');
                for (int i = 0; i < count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (pretty) NewLine(sb, indent + 1);
                    WriteValue(sb, list[i], ElementType(t), pretty, indent + 1);
                }
                Close(sb, ']', count == 0, pretty, indent);
            }
            else
            {
                // A null nested class is written as a default instance, as Unity does.
                WriteObject(sb, value ?? NewInstance(t), t, pretty, indent);
            }
        }

        // Shortest round-trip text; whole numbers keep a ".0". NaN and infinities are written as 0.0.
        static string Real(bool finite, string text)
        {
            if (!finite) return "0.0";
            return text.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? text + ".0" : text;
        }

        static void WriteKey(StringBuilder sb, string name, bool first, bool pretty, int indent)
        {
            if (!first) sb.Append(',');
            if (pretty) NewLine(sb, indent);
            WriteString(sb, name);
            sb.Append(pretty ? ": " : ":");
        }

        static void Close(StringBuilder sb, char bracket, bool empty, bool pretty, int indent)
        {
            if (pretty && !empty) NewLine(sb, indent);
            sb.Append(bracket);
        }

        static void NewLine(StringBuilder sb, int indent)
        {
            sb.Append('\n').Append(' ', indent * 4);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- reading ----

        // Sets the fields named in the JSON object; the others keep their values. Unknown keys are ignored.
        static void ReadObject(JsonElement json, object target, Type type)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (json.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
            }
        }

        // The value for a field of type t, or current when the JSON value does not fit the type.
        static object ReadValue(JsonElement v, Type t, object current)
        {
            JsonValueKind kind = v.ValueKind;
            if (t == typeof(string))
            {
                if (kind == JsonValueKind.String) return v.GetString();
                if (kind == JsonValueKind.Number) return v.GetRawText();
                return current;
            }
            if (t == typeof(bool))
            {
                if (kind == JsonValueKind.True) return true;
                if (kind == JsonValueKind.False) return false;
                return current;
            }
            if (IsSimple(t))
            {
                if (kind != JsonValueKind.Number) return current;
                if (t == typeof(float)) return (float)v.GetDouble();
                long n = v.TryGetInt64(out long l) ? l : (long)v.GetDouble(); // 3.0 reads as 3
                if (t.IsEnum) return Enum.ToObject(t, n);
                return (int)n;
            }
            if (IsUnityObject(t)) return current; // references cannot be restored from JSON
            Type e = ElementType(t);
            if (e != null)
            {
                if (kind != JsonValueKind.Array) return current;
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JsonElement item in v.EnumerateArray())
                {
                    object initial = e == typeof(string) ? "" : e.IsValueType ? Activator.CreateInstance(e) : null;
                    list.Add(ReadValue(item, e, initial));
                }
                if (!t.IsArray) return list;
                Array array = Array.CreateInstance(e, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            // A nested [Serializable] class or struct: fill the existing value, or a new one.
            if (kind != JsonValueKind.Object) return current;
            object target = current ?? NewInstance(t);
            ReadObject(v, target, t);
            return target;
        }
    }
}
