using System;
using System.Linq;

namespace Services
{
    /// <summary>
    /// A notification the app shows itself at Time. Compared by value, payload pairs included in
    /// order, so a request read back from storage equals the one that was scheduled.
    /// </summary>
    public class LocalNotificationRequest : IEquatable<LocalNotificationRequest>
    {
        public LocalNotificationRequest(string id, string title, string body, DateTimeOffset time, (string Key, string Value)[] payload)
        {
            Id = id;
            Title = title;
            Body = body;
            Time = time;
            Payload = payload;
        }

        public string Id { get; }
        public string Title { get; }
        public string Body { get; }
        public DateTimeOffset Time { get; }
        public (string Key, string Value)[] Payload { get; }

        /// <summary>
        /// Times compare as instants, so a time read back with another offset is still equal.
        /// </summary>
        public bool Equals(LocalNotificationRequest other)
        {
            return other != null && Id == other.Id && Title == other.Title && Body == other.Body && Time == other.Time
                && (Payload ?? []).SequenceEqual(other.Payload ?? []);
        }

        public override bool Equals(object obj) => Equals(obj as LocalNotificationRequest);

        public override int GetHashCode() => HashCode.Combine(Id, Title, Body, Time);

        public override string ToString()
        {
            return $"{GetType().Name}({Id}, {Time}, {Title}, {Body}, [{string.Join(", ", Payload ?? [])}])";
        }
    }
}
