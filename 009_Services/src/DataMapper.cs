using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Services
{
    /// <summary>
    /// Converts values from one type to another through converters registered per pair of types,
    /// which is how notification data becomes JSON nodes and back.
    /// </summary>
    public class DataMapper
    {
        private readonly List<(Type From, Type To, Func<DataMapper, object, object> Map)> _maps = new();
        private readonly List<Type> _interfaces = new();

        public void Register<TFrom, TTo>(Func<DataMapper, TFrom, TTo> map)
        {
            _maps.Add((typeof(TFrom), typeof(TTo), (m, it) => map(m, (TFrom)it)));
        }

        /// <summary>
        /// A source whose runtime type only derives from T (parsed JSON values are internal
        /// subclasses of JsonValue) then finds the converters registered from T.
        /// </summary>
        public void RegisterInterface<T>()
        {
            _interfaces.Add(typeof(T));
        }

        /// <summary>
        /// Key/value pair arrays are written as JSON objects, one property per pair.
        /// </summary>
        public void RegisterBuiltin()
        {
            Register<(string Key, string Value)[], JsonObject>((m, pairs) =>
            {
                var jsonObject = new JsonObject();
                foreach (var (key, value) in pairs)
                {
                    jsonObject[key] = value;
                }
                return jsonObject;
            });
        }

        public void RegisterJsonObject<T>(Func<JsonObjectReader, T> read, Func<DataMapper, T, JsonObject> write)
        {
            Register<JsonObject, T>((m, it) => read(new JsonObjectReader(m, it)));
            Register(write);
        }

        /// <summary>
        /// Enums are written by name; a name this build does not know reads as fallback.
        /// </summary>
        public void RegisterJsonEnum<TEnum>(TEnum fallback) where TEnum : struct, Enum
        {
            Register<JsonValue, TEnum>((m, it) =>
                it.TryGetValue<string>(out var name) && Enum.TryParse<TEnum>(name, out var value) ? value : fallback);
            Register<TEnum, JsonValue>((m, it) => JsonValue.Create(it.ToString()));
        }

        public void RegisterJsonList<T>()
        {
            Register<JsonArray, List<T>>((m, it) => it.Select(node => m.Get<T>(node)).ToList());
            Register<List<T>, JsonArray>((m, it) => new JsonArray(it.Select(item => m.Get<JsonNode>(item)).ToArray()));
        }

        public T Get<T>(object source)
        {
            if (TryMap<T>(source, out var result))
            {
                return result;
            }
            throw new InvalidOperationException($"No mapping from {source.GetType()} to {typeof(T)}");
        }

        /// <summary>
        /// Null maps to default and a source that already is a T to itself. Otherwise the first
        /// converter from the source's type whose result is a T is used, so asking for JsonNode
        /// accepts a converter to JsonObject. False when there is none.
        /// </summary>
        public bool TryMap<T>(object source, out T result)
        {
            result = default;
            if (source is null)
            {
                return true;
            }
            if (source is T same)
            {
                result = same;
                return true;
            }

            var type = source.GetType();
            foreach (var (from, to, map) in _maps)
            {
                var fromMatches = from == type || (_interfaces.Contains(from) && from.IsInstanceOfType(source));
                if (fromMatches && typeof(T).IsAssignableFrom(to))
                {
                    result = (T)map(this, source);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// What an object converter reads from: the JSON object and the mapper for its fields.
    /// </summary>
    public class JsonObjectReader
    {
        public JsonObjectReader(DataMapper mapper, JsonObject data)
        {
            Mapper = mapper;
            Data = data;
        }

        public DataMapper Mapper { get; }

        public JsonObject Data { get; }

        /// <summary>
        /// A missing or null field reads as default.
        /// </summary>
        public T GetField<T>(string name) => Mapper.Get<T>(Data[name]);
    }
}
