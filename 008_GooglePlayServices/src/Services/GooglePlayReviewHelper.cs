/*
 * Requests and launches the Google Play in-app review flow by turning Play Core task callbacks
 * into awaitable .NET tasks. LaunchReviewAsync creates a review manager on first use, asks it for
 * review info, and then launches the flow against the current activity. Any exception along the
 * way is written to the console and not rethrown. FakeGooglePlayReviewHelper overrides
 * CreateManager to use the Play Core testing FakeReviewManager instead.
 */
using System;
using System.Threading.Tasks;
using GooglePlayServices;
using Java.Lang;
using Xamarin.Google.Android.Play.Core.Review;
using Xamarin.Google.Android.Play.Core.Review.Testing;
using Xamarin.Google.Android.Play.Core.Tasks;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Task = System.Threading.Tasks.Task;

namespace Services
{
	public class FakeGooglePlayReviewHelper : GooglePlayReviewHelper
	{
		public FakeGooglePlayReviewHelper(AndroidAppLifecycleService lifecycleService)
			: base(lifecycleService)
		{
		}

		protected override async Task<IReviewManager> CreateManager()
		{
			return new FakeReviewManager ((await _lifecycleService.GetActivityAsync ()));
		}
	}

	public class GooglePlayReviewHelper : IReviewHelper
	{
		protected readonly AndroidAppLifecycleService _lifecycleService;

		/// <summary>
		/// Cached after the first successful CreateManager; if creation throws, it stays null and
		/// the next call tries again.
		/// </summary>
		IReviewManager _reviewManager;

		public GooglePlayReviewHelper (AndroidAppLifecycleService lifecycleService)
		{
			_lifecycleService = lifecycleService;
		}

		public async Task LaunchReviewAsync ()
		{
			try {
				if (_reviewManager is null) {
					_reviewManager = await CreateManager ();
				}

				// A failed Play task surfaces here as an exception, which the catch below handles.
				var reviewInfo = await _reviewManager.RequestReviewFlow ().AsAsync ();

				// We can get the ReviewInfo object
				if (reviewInfo is ReviewInfo ri) {
					// Only a ReviewInfo result reaches this point; any other result ends the call
					// without launching.
					var activity = await _lifecycleService.GetActivityAsync ();
					await _reviewManager.LaunchReviewFlow (activity, ri).AsAsync ();
				}
			} catch (Exception e) {
				Console.WriteLine (e);
			}
		}

		protected virtual async Task<IReviewManager> CreateManager()
		{
			var activity = await _lifecycleService.GetActivityAsync ();
			return ReviewManagerFactory.Create (activity);
		}
	}

	static class InternalTaskExtensions
	{
		/// <summary>
		/// The returned task completes from whichever listener fires, with the success result or
		/// the failure exception.
		/// </summary>
		public static Task<Object> AsAsync (this Xamarin.Google.Android.Play.Core.Tasks.Task playTask)
		{
			var tcs = new TaskCompletionSource<Object> ();

			playTask.AddOnSuccessListener (new OnSuccessListenerProxy (p => {
				// TrySetResult and TrySetException do not throw if the source is already
				// completed.
				tcs.TrySetResult (p);
			}));
			playTask.AddOnFailureListener (new OnFailureListenerProxy (p => {
				tcs.TrySetException (p);
			}));

			return tcs.Task;
		}

		class OnSuccessListenerProxy : Java.Lang.Object, Xamarin.Google.Android.Play.Core.Tasks.IOnSuccessListener
		{
			readonly Action<Java.Lang.Object> _action;

			public OnSuccessListenerProxy (Action<Object> action)
			{
				_action = action;
			}

			public void OnSuccess (Java.Lang.Object p0) => _action (p0);
		}

		class OnFailureListenerProxy : Java.Lang.Object, Xamarin.Google.Android.Play.Core.Tasks.IOnFailureListener
		{
			readonly Action<Java.Lang.Exception> _action;

			public OnFailureListenerProxy (Action<Java.Lang.Exception> action)
			{
				_action = action;
			}

			public void OnFailure (Java.Lang.Exception p0) => _action (p0);
		}
	}
}
