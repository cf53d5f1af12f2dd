/*
 * Converts notification requests, reactions and lists of them to and from JSON text through one
 * static DataMapper built when the type loads. BuildSystemJsonDataMapper registers every
 * conversion needed: object shapes for the two record types, tick-string timestamps, enums, string
 * dictionaries and key/value tuple arrays. Decode and Encode wrap the shared mapper and turn
 * failures into default or null instead of exceptions. Each Test method builds its own mapper and
 * round-trips sample values through JSON text, throwing when the decoded result differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Services
{
    public class NotificationDataMapper
    {
        private static readonly Logger Log = ServicesLoggerBuilder.Get();
        /// <summary>
        /// Decode and Encode only call TryMap on this instance, so every call sees the same
        /// registrations.
        /// </summary>
        private static readonly DataMapper _notificationDataMapper = BuildSystemJsonDataMapper();
        /// <summary>
        /// Returns a new mapper on each call, so the tests never touch the instance that Decode and
        /// Encode use.
        /// </summary>
        private static DataMapper BuildSystemJsonDataMapper()
        {
            var dataMapper = new DataMapper();
            {
                dataMapper.RegisterBuiltin();
                dataMapper.RegisterInterface<JsonValue>();
                
                // Each RegisterJsonObject call pairs a reader that pulls named fields in
                // constructor order with a writer that builds the JsonObject; keys must be spelled
                // alike in both lambdas for a round trip to work.
                dataMapper.RegisterJsonObject<LocalNotificationRequest>(m => new LocalNotificationRequest(
                    m.GetField<string>("id"),
                    m.GetField<string>("title"),
                    m.GetField<string>("body"),
                    m.GetField<DateTimeOffset>("time"),
                    m.GetField<(string Key, string Value)[]>("payload")
                ), (m, v) => new JsonObject
                {
                    ["id"] = v.Id,
                    ["title"] = v.Title,
                    ["body"] = v.Body,
                    ["time"] = m.Get<JsonValue>(v.Time),
                    ["payload"] = m.Get<JsonObject>(v.Payload),
                });
                
                // Enum and timestamp fields go through m.Get<JsonValue>, so they use the enum and
                // tick converters registered below, while title and body are stored as plain JSON
                // strings.
                dataMapper.RegisterJsonObject<NotificationReaction>(m => new NotificationReaction(
                    m.GetField<NotificationSourceEnum>("source"),
                    m.GetField<ReactionEnum>("reaction"),
                    m.GetField<string>("title"),
                    m.GetField<string>("body"),
                    m.GetField<DateTimeOffset>("timestamp"),
                    m.GetField<Dictionary<string, string>>("payload")
                ), (m, v) => new JsonObject
                {
                    ["source"] = m.Get<JsonValue>(v.Source),
                    ["reaction"] = m.Get<JsonValue>(v.Reaction),
                    ["title"] = v.Title,
                    ["body"] = v.Body,
                    ["timestamp"] = m.Get<JsonValue>(v.Timestamp),
                    ["payload"] = m.Get<JsonObject>(v.Payload),
                });
                
                // Timestamps travel as a decimal string of UTC ticks and come back at zero offset,
                // so a value taken at +02:00 decodes as the same instant in UTC; DateTimeOffset
                // equality compares instants, so round trips still match. A non-numeric string
                // makes long.Parse throw, which Decode catches and logs.
                dataMapper.Register<JsonValue, DateTimeOffset>((m, it) => new DateTimeOffset(long.Parse((string)it), TimeSpan.Zero));
                dataMapper.Register<DateTimeOffset, JsonValue>((m, it) => JsonValue.Create(it.UtcTicks.ToString()));
                // The explicit cast only reads JSON string values; a number or boolean node throws
                // rather than being converted.
                dataMapper.Register<JsonValue, string>((m, it) => (string)it);
                // None is passed as each enum's fallback argument.
                dataMapper.RegisterJsonEnum<NotificationSourceEnum>(NotificationSourceEnum.None);
                dataMapper.RegisterJsonEnum<ReactionEnum>(ReactionEnum.None);
                
                // These let Decode and Encode handle List<T> of both record types, as Test_3 and
                // Test_4 check.
                dataMapper.RegisterJsonList<LocalNotificationRequest>();
                dataMapper.RegisterJsonList<NotificationReaction>();
                
                // Reading turns every property into a key with a string value; writing copies each
                // pair, so a null dictionary value is written as JSON null.
                dataMapper.RegisterJsonObject<Dictionary<string, string>>(
                    m => m.Data.ToDictionary(it => it.Key, it => m.Mapper.Get<string>(it.Value)),
                    (m, o) =>
                    {
                        var jsonObject = new JsonObject();
                        foreach (var (key, value) in o)
                        {
                            jsonObject[key] = value;
                        }
                        return jsonObject;
                    });
                
                // Builds one tuple per property, in the order the properties appear in the JSON
                // object.
                dataMapper.Register<JsonObject, (string Key, string Value)[]>((m, v) => v
                    .Select(it => (it.Key, m.Get<string>(it.Value))).ToArray());
            }

            return dataMapper;
        }

        /// <summary>
        /// Decode yields null for a list type on any failure, so callers always get a list, empty
        /// for null, malformed or unmappable input.
        /// </summary>
        public static List<T> DecodeList<T>(string json) => Decode<List<T>>(json) ?? new List<T>();
        
        /// <summary>
        /// Returns default(T) when json is null, when parsing or mapping throws, or when TryMap
        /// finds no conversion; only thrown exceptions are logged.
        /// </summary>
        public static T Decode<T>(string json)
        {
            try
            {
                if (json != null)
                {
                    // Parsing the text "null" gives a null node, which is still handed to TryMap.
                    var node = JsonNode.Parse(json);
                    if (_notificationDataMapper.TryMap<T>(node, out var val))
                    {
                        return val;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return default;
        }

        /// <summary>
        /// Returns null when the mapper cannot convert T or serialization throws; that exception
        /// goes to the console, not the logger Decode uses.
        /// </summary>
        public static string Encode<T>(T item)
        {
            if (_notificationDataMapper.TryMap<JsonNode>(item, out var node))
            {
                try
                {
                    return node.ToJsonString();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Runs the four round-trip checks in order; the first mismatch throws and skips the rest.
        /// </summary>
        public static void TestAll()
        {
            Test_1();
            Test_2();
            Test_3();
            Test_4();
        }

        /// <summary>
        /// Round-trips one reaction: object to JsonNode, to text, parsed back, mapped to
        /// NotificationReaction, then compared with Equals; success prints the JSON text.
        /// </summary>
        public static void Test_1()
        {
            var mapper = BuildSystemJsonDataMapper();
            var source = new NotificationReaction(
                NotificationSourceEnum.Remote,
                ReactionEnum.OpenedByUser,
                "title_2",
                "body_3",
                new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                new Dictionary<string, string>
                {
                    { "payload_key_4", "payload_value_5" },
                    { "payload_key_6", "payload_value_7" },
                });
            var str1 = mapper.Get<JsonNode>(source).ToJsonString();
            var node = JsonNode.Parse(str1);
            var actual = mapper.Get<NotificationReaction>(node);
            if (!source.Equals(actual))
            {
                throw new Exception();
            }

            Console.WriteLine("==== TEST ==== str1:" + str1);
        }

        /// <summary>
        /// Same round trip for a request whose payload is a tuple array, written through a
        /// JsonObject and read back by property key and value.
        /// </summary>
        public static void Test_2()
        {
            var mapper = BuildSystemJsonDataMapper();
            var source = new LocalNotificationRequest(
                "id_1",
                "title_2",
                "body_3",
                new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                new []{ 
                    ("payload_key_4", "payload_value_5"), 
                    ("payload_key_6", "payload_value_7"), 
                });
            var str1 = mapper.Get<JsonNode>(source).ToJsonString();
            var node = JsonNode.Parse(str1);
            var actual = mapper.Get<LocalNotificationRequest>(node);
            if (!source.Equals(actual))
            {
                throw new Exception();
            }

            Console.WriteLine("==== TEST ==== str1:" + str1);
        }
        
        /// <summary>
        /// Round-trips two requests through the list registration; SequenceEqual needs the same
        /// order and element-wise equality.
        /// </summary>
        public static void Test_3()
        {
            var mapper = BuildSystemJsonDataMapper();
            var source = new List<LocalNotificationRequest>()
            {
                new LocalNotificationRequest(
                    "id_1",
                    "title_2",
                    "body_3",
                    new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                    new []{ 
                        ("payload_key_4", "payload_value_5"), 
                        ("payload_key_6", "payload_value_7"), 
                    }), 
                
                new LocalNotificationRequest(
                    "id_11",
                    "title_12",
                    "body_13",
                    new DateTimeOffset(2018, 7, 16, 15, 14, 13, TimeSpan.Zero),
                    new []{ 
                        ("payload_key_14", "payload_value_15"), 
                        ("payload_key_16", "payload_value_17"), 
                    }), 
            };
            var str1 = mapper.Get<JsonNode>(source).ToJsonString();
            var node = JsonNode.Parse(str1);
            var actual = mapper.Get<List<LocalNotificationRequest>>(node);
            if (!source.SequenceEqual(actual))
            {
                throw new Exception();
            }

            Console.WriteLine("==== TEST ==== str1:" + str1);
        }

        /// <summary>
        /// Same list round trip for reactions, covering enum, timestamp and dictionary converters
        /// inside list elements.
        /// </summary>
        public static void Test_4()
        {
            var mapper = BuildSystemJsonDataMapper();
            var source = new List<NotificationReaction>()
            {
                new NotificationReaction(
                    NotificationSourceEnum.Remote,
                    ReactionEnum.OpenedByUser,
                    "title_2",
                    "body_3",
                    new DateTimeOffset(2008, 7, 6, 5, 4, 3, TimeSpan.Zero),
                    new Dictionary<string, string>
                    {
                        { "payload_key_4", "payload_value_5" },
                        { "payload_key_6", "payload_value_7" },
                    }), 
                new NotificationReaction(
                    NotificationSourceEnum.Remote,
                    ReactionEnum.OpenedByUser,
                    "title_12",
                    "body_13",
                    new DateTimeOffset(2018, 7, 16, 15, 14, 13, TimeSpan.Zero),
                    new Dictionary<string, string>
                    {
                        { "payload_key_14", "payload_value_15" },
                        { "payload_key_16", "payload_value_17" },
                    })
            };
            var str1 = mapper.Get<JsonNode>(source).ToJsonString();
            var node = JsonNode.Parse(str1);
            var actual = mapper.Get<List<NotificationReaction>>(node);
            if (!source.SequenceEqual(actual))
            {
                throw new Exception();
            }

            Console.WriteLine("==== TEST ==== str1:" + str1);
        }
    }
}
