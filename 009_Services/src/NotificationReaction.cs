/*
 * Defines the reaction kinds and notification sources, and an immutable record of one reaction
 * compared by value. Equality checks every field, treating the payload as an unordered set of
 * pairs, while the hash code leaves the payload out, so it stays consistent with that looser
 * payload check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Services
{
    public enum ReactionEnum
    {
        None,
        Delivered,
        BackgroundDisplayed,
        Clicked,
        OpenedByUser,
        AllowNotifications,
    }

    public enum NotificationSourceEnum
    {
        None,
        Remote,
    }

    /// <summary>
    /// What happened to one notification (delivered, shown, clicked...). Compared by value, payload
    /// entries included, so a reaction read back from storage equals the one that was stored.
    /// </summary>
    public class NotificationReaction : IEquatable<NotificationReaction>
    {
        public NotificationReaction(
            NotificationSourceEnum source,
            ReactionEnum reaction,
            string title,
            string body,
            DateTimeOffset timestamp,
            IReadOnlyDictionary<string, string> payload)
        {
            Source = source;
            Reaction = reaction;
            Title = title;
            Body = body;
            Timestamp = timestamp;
            Payload = payload;
        }

        public NotificationSourceEnum Source { get; }
        public ReactionEnum Reaction { get; }
        public string Title { get; }
        public string Body { get; }
        public DateTimeOffset Timestamp { get; }
        public IReadOnlyDictionary<string, string> Payload { get; }

        /// <summary>
        /// The same notification with another reaction.
        /// </summary>
        public NotificationReaction ChangeReaction(ReactionEnum reaction)
        {
            // The new reaction shares this one's payload dictionary rather than a copy of it.
            return new NotificationReaction(Source, reaction, Title, Body, Timestamp, Payload);
        }

        public bool Equals(NotificationReaction other)
        {
            // DateTimeOffset equality compares instants, so the same moment stored with another
            // offset still matches.
            return other != null && Source == other.Source && Reaction == other.Reaction && Title == other.Title
                && Body == other.Body && Timestamp == other.Timestamp && SamePayload(Payload, other.Payload);
        }

        /// <summary>
        /// A null payload equals an empty one, and key order is ignored: {a:1,b:2} equals
        /// {b:2,a:1}, while {a:1} differs from {a:1,b:2} by count.
        /// </summary>
        private static bool SamePayload(IReadOnlyDictionary<string, string> a, IReadOnlyDictionary<string, string> b)
        {
            a ??= new Dictionary<string, string>();
            b ??= new Dictionary<string, string>();
            return a.Count == b.Count && a.All(it => b.TryGetValue(it.Key, out var value) && value == it.Value);
        }

        public override bool Equals(object obj) => Equals(obj as NotificationReaction);

        /// <summary>
        /// Payload is left out so reactions that SamePayload judges equal, whatever their order,
        /// still hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Source, Reaction, Title, Body, Timestamp);

        public override string ToString()
        {
            // A null payload prints as empty brackets.
            var payload = string.Join(", ", (Payload ?? new Dictionary<string, string>()).Select(it => $"{it.Key}:{it.Value}"));
            return $"{GetType().Name}({Source}, {Reaction}, {Timestamp}, {Title}, {Body}, [{payload}])";
        }
    }
}
