// Stand-in for the maker's JSON helper (Calleno.OpenCNC.Json.Converter): writes an object's public fields and properties,
// in declaration order, as compact JSON (strings, numbers, booleans, null, lists/arrays, dictionaries, nested objects).
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Calleno.OpenCNC
{
    public static class Json
    {
        public static class Converter
        {
            public static string Serialize(object obj)
            {
                StringBuilder sb = new StringBuilder();
                Write(sb, obj);
                return sb.ToString();
            }

            static void Write(StringBuilder sb, object o)
            {
                if (o == null) { sb.Append("null"); return; }
                if (o is string || o is char || o is Enum || o is DateTime) { Str(sb, o.ToString()); return; }
                if (o is bool) { sb.Append((bool)o ? "true" : "false"); return; }
                if (o.GetType().IsPrimitive || o is decimal) { sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture)); return; }
                if (o is IDictionary)
                {
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in (IDictionary)o)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Str(sb, Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                        sb.Append(':');
                        Write(sb, e.Value);
                    }
                    sb.Append('}');
                    return;
                }
                if (o is IEnumerable)
                {
                    sb.Append('[');
                    bool first = true;
                    foreach (object x in (IEnumerable)o)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Write(sb, x);
                    }
                    sb.Append(']');
                    return;
                }
                sb.Append('{');
                bool firstMember = true;
                Type t = o.GetType();
                foreach (MemberInfo m in Concat(t.GetFields(BindingFlags.Public | BindingFlags.Instance), t.GetProperties(BindingFlags.Public | BindingFlags.Instance)))
                {
                    PropertyInfo p = m as PropertyInfo;
                    if (p != null && (!p.CanRead || p.GetIndexParameters().Length > 0)) continue;
                    if (!firstMember) sb.Append(',');
                    firstMember = false;
                    Str(sb, m.Name);
                    sb.Append(':');
                    Write(sb, p == null ? ((FieldInfo)m).GetValue(o) : p.GetValue(o, null));
                }
                sb.Append('}');
            }

            static MemberInfo[] Concat(MemberInfo[] a, MemberInfo[] b)
            {
                MemberInfo[] r = new MemberInfo[a.Length + b.Length];
                a.CopyTo(r, 0);
                b.CopyTo(r, a.Length);
                return r;
            }

            static void Str(StringBuilder sb, string s)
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
                        default:
                            if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                            break;
                    }
                }
                sb.Append('"');
            }
        }
    }
}
