// Stand-in for the Google and Microsoft SDKs: Play services tasks, Firebase Messaging and Analytics, Play Core review, Clarity.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;

namespace Android.Gms.Tasks
{
    /// <summary>
    /// Imitates Play services tasks, Firebase Messaging and Analytics, Play Core review and Clarity
    /// without any Google or Microsoft service behind them. This Task wraps a .NET task that has
    /// already finished, so awaiting it through TasksExtensions gives its result at once, whereas a
    /// real Play services task completes later and can fail.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal readonly System.Threading.Tasks.Task<Java.Lang.Object?> Inner;

        internal Task(Java.Lang.Object? result)
        {
            Inner = System.Threading.Tasks.Task.FromResult(result);
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object?> GetAwaiter(this Tasks.Task task) => task.Inner.GetAwaiter();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        /// <summary>The registration token this install gets from Firebase.</summary>
        public const string Token = "standin-fcm-token";

        public static FirebaseMessaging Instance { get; } = new();

        /// <summary>
        /// Always gives the fixed Token at once; real Firebase fetches a token from its servers,
        /// which can take time or fail.
        /// </summary>
        public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.Object(Token));
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnDeletedMessages()
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification? _notification;

        internal RemoteMessage(string? messageId, IDictionary<string, string> data, string? title, string? body)
        {
            (MessageId, Data) = (messageId, data);
            _notification = title == null && body == null ? null : new Notification(title, body);
        }

        public string? MessageId { get; }

        public IDictionary<string, string> Data { get; }

        public Notification? GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string? title, string? body)
            {
                (Title, Body) = (title, body);
            }

            public string? Title { get; }
            public string? Body { get; }
        }
    }
}

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics Instance = new();
        private static readonly List<(string Name, Bundle? Parameters)> Logged = new();

        /// <summary>Every event logged in this process, in order.</summary>
        public static IReadOnlyList<(string Name, Bundle? Parameters)> Events
        {
            get
            {
                lock (Logged)
                {
                    return Logged.ToArray();
                }
            }
        }

        public static FirebaseAnalytics GetInstance(Context context) => Instance;

        public void LogEvent(string name, Bundle? parameters)
        {
            lock (Logged)
            {
                Logged.Add((name, parameters));
            }
            // As Firebase does in its debug mode, the event shows in the device log.
            Console.WriteLine($"I/FA: Logging event: {name} {parameters}");
        }
    }
}

namespace Xamarin.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object? p0);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception p0);
    }

    /// <summary>Always a task that has succeeded: listeners hear its result as they are added.</summary>
    public class Task : Java.Lang.Object
    {
        private readonly Java.Lang.Object? _result;

        internal Task(Java.Lang.Object? result)
        {
            _result = result;
        }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            listener.OnSuccess(_result);
            return this;
        }

        /// <summary>
        /// The listener is dropped and never called, because these tasks never fail; in Play Core a
        /// failed task calls it.
        /// </summary>
        public Task AddOnFailureListener(IOnFailureListener listener) => this;
    }
}

namespace Xamarin.Google.Android.Play.Core.Review
{
    public interface IReviewManager
    {
        Tasks.Task RequestReviewFlow();
        Tasks.Task LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo);
    }

    public abstract class ReviewInfo : Java.Lang.Object
    {
    }

    public static class ReviewManagerFactory
    {
        /// <summary>There is no Play Store here: the testing manager stands in for it.</summary>
        public static IReviewManager Create(Context context) => new Testing.FakeReviewManager(context);
    }
}

namespace Xamarin.Google.Android.Play.Core.Review.Testing
{
    public class FakeReviewManager : Java.Lang.Object, IReviewManager
    {
        public FakeReviewManager(Context context)
        {
        }

        public Tasks.Task RequestReviewFlow() => new(new Info());

        public Tasks.Task LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo)
        {
            // The flow shows no sheet here; the device log tells that it ran.
            Console.WriteLine("I/PlayCore: review flow launched");
            return new(null);
        }

        private sealed class Info : ReviewInfo
        {
        }
    }
}

namespace Com.Microsoft.Clarity
{
    public class ClarityConfig : Java.Lang.Object
    {
        public ClarityConfig(string projectId)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }

    public static class ClaritySdk
    {
        public static bool Initialize(Context context, ClarityConfig config)
        {
            Console.WriteLine($"I/Clarity: initialized for project {config.ProjectId}");
            return true;
        }

        public static bool SendCustomEvent(string value)
        {
            Console.WriteLine($"I/Clarity: custom event {value}");
            return true;
        }
    }
}
