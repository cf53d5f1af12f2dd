using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace AKJson
{
    /// <summary>
    /// Which members of a class go into its JSON.
    /// </summary>
    public enum SerializableModes
    {
        Fields,
        Properties
    }

    /// <summary>
    /// On a class it picks the member kind that is written; on a member it puts that member in
    /// whatever the class mode is.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SerializableAttribute : Attribute
    {
        public readonly SerializableModes Mode;

        public SerializableAttribute(SerializableModes mode)
        {
            Mode = mode;
        }
    }

    public static class Json
    {
        /// <summary>
        /// System.Text.Json options that follow the attribute: names are kept as declared, and a
        /// class marked Fields leaves its properties out (and the other way round) unless the
        /// member itself is marked. Unmarked classes keep both kinds.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { ApplyModes } }
        };

        private static void ApplyModes(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object ||
                info.Type.GetCustomAttribute<SerializableAttribute>(false) is not { } classMode)
                return;
            for (var i = info.Properties.Count - 1; i >= 0; i--)
            {
                var member = info.Properties[i].AttributeProvider as MemberInfo;
                var kept = member?.IsDefined(typeof(SerializableAttribute), false) == true ||
                           (classMode.Mode == SerializableModes.Fields ? member is FieldInfo : member is PropertyInfo);
                if (!kept)
                    info.Properties.RemoveAt(i);
            }
        }
    }
}
