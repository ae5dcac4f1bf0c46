// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's field rules over Newtonsoft.Json tokens;
// engine object references are skipped, ISerializationCallbackReceiver is called.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            var w = new JsonTextWriter(sw);
            Write(obj, obj.GetType()).WriteTo(w);
            w.Flush();
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (typeof(Object).IsAssignableFrom(typeof(T)))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{typeof(T).Name}.'");
            return (T)ReadInto(JObject.Parse(json), Serialized.New(typeof(T)));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            ReadInto(JObject.Parse(json), objectToOverwrite);
        }

        static bool IsEngineRef(Type t) => typeof(Object).IsAssignableFrom(Serialized.ElementOf(t) ?? t);

        static JToken Write(object v, Type t)
        {
            if (v == null)
            {
                if (t == typeof(string)) return new JValue("");
                if (Serialized.ElementOf(t) != null) return new JArray();
                v = Serialized.New(t);
            }
            if (v is string || v.GetType().IsPrimitive) return new JValue(v);
            if (v.GetType().IsEnum) return new JValue(Convert.ToInt64(v));
            var e = Serialized.ElementOf(t) ?? Serialized.ElementOf(v.GetType());
            if (v is IList list && e != null)
            {
                var a = new JArray();
                foreach (var x in list) a.Add(Write(x, e));
                return a;
            }
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var o = new JObject();
            foreach (var f in Serialized.Fields(v.GetType()))
                if (!IsEngineRef(f.FieldType)) o[f.Name] = Write(f.GetValue(v), f.FieldType);
            return o;
        }

        static object ReadInto(JObject jo, object target)
        {
            foreach (var f in Serialized.Fields(target.GetType()))
                if (!IsEngineRef(f.FieldType) && jo.TryGetValue(f.Name, out var tok))
                    f.SetValue(target, Read(tok, f.FieldType, f.GetValue(target)));
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        static object Read(JToken tok, Type t, object existing)
        {
            if (tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return tok.Type == JTokenType.String ? tok.Value<string>() : tok.ToString();
            if (t.IsEnum) return Enum.ToObject(t, tok.Value<long>());
            if (t.IsPrimitive) return tok.ToObject(t, JsonSerializer.CreateDefault());
            var e = Serialized.ElementOf(t);
            if (e != null)
            {
                var items = tok as JArray ?? new JArray();
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(Read(items[i], e, null), i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(Read(x, e, null));
                return list;
            }
            return tok is JObject o ? ReadInto(o, existing ?? Serialized.New(t)) : existing;
        }
    }
}
