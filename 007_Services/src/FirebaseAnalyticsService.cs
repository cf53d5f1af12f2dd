/*
 * Forwards analytics events to Firebase Analytics once an activity is available. The constructor
 * starts an asynchronous activity lookup without waiting for it, and events logged before that
 * lookup yields an instance are silently dropped.
 */
using Android.OS;
using Firebase.Analytics;

namespace Services;

public class FirebaseAnalyticsService : IAnalyticsService
{
    private readonly AndroidAppLifecycleService _lifecycleService;
    private FirebaseAnalytics _firebaseAnalytics;
    private bool _isAvailable;

    public FirebaseAnalyticsService(AndroidAppLifecycleService lifecycleService)
    {
        _lifecycleService = lifecycleService;
        InitAsync();
    }

    private async void InitAsync()
    {
        var app = await _lifecycleService.GetActivityAsync();
        _firebaseAnalytics = FirebaseAnalytics.GetInstance(app);
        _isAvailable = _firebaseAnalytics != null;
    }

    public void LogEvent(
        string name,
        Dictionary<string, string> parameters)
    {
        if (!_isAvailable)
        {
            return;
        }

        // Each parameter becomes a string entry in an Android Bundle, and a null dictionary still
        // logs the event with an empty bundle.
        var bundle = new Bundle();
        if (parameters != null)
        {
            foreach (var (key, value) in parameters)
            {
                bundle.PutString(key, value);
            }
        }

        _firebaseAnalytics?.LogEvent(name, bundle);
    }

    public void LogException(System.Exception e, bool isFatal)
    {
        return;
    }
}
