/*
 * Fetches the Firebase Cloud Messaging registration token in the background and exposes it through
 * Token. The constructor starts this fetch without awaiting it, so Token stays null until a
 * non-empty token arrives. Callers must not assume a token exists right after construction.
 */
using Android.Gms.Extensions;
using Firebase.Messaging;

namespace Services;

public class FirebasePushNotifications : INotificationService
{
    private readonly AndroidAppLifecycleService _lifecycleService;

    private static readonly Logger Log = ServicesLoggerBuilder.Get();

    public FirebasePushNotifications(AndroidAppLifecycleService lifecycleService)
    {
        _lifecycleService = lifecycleService;
        Init();
    }

    public string Token { get; private set; }

    public string ProviderName { get; } = "FirebaseMessaging";

    public IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications
        => throw new NotImplementedException();

    public IReadOnlyList<NotificationReaction> NotificationReactions
        => throw new NotImplementedException();

    public event Action NotificationReactionsChanged
    {
        add => throw new NotImplementedException();
        remove => throw new NotImplementedException();
    }

    public async void Init()
    {
        // Waits until an activity is available before the first token request.
        var app = await _lifecycleService.GetActivityAsync();

        // Retries back off linearly with no attempt limit: the first failure waits 5 s, the second
        // 10 s, the third 15 s, and so on.
        var retryDelay = 5000;
        while (true)
        {
            try
            {
                var result = await FirebaseMessaging.Instance.GetToken();
                // Interpolation turns the awaited result into a string. A null result becomes an
                // empty string and leads to another retry.
                var token = $"{result}";
                if (!string.IsNullOrEmpty(token))
                {
                    SetToken(token);
                    break;
                }
            }
            catch (Exception e)
            {
                // A failed request is logged and then falls through to the delay, so the loop
                // keeps retrying.
                Log.Error(e?.Message);
            }

            await Task.Delay(retryDelay);
            retryDelay += 5000;
        }
    }

    private void SetToken(string token)
    {
        Log.Info($"token: {token}");
        Token = token;
    }

    public Task<bool> HasPermissionAsync()
        => throw new NotImplementedException();

    public Task<bool> CanRequestPermissionAsync()
        => throw new NotImplementedException();

    public Task RequestPermissionAsync()
        => throw new NotImplementedException();

    public void Schedule(LocalNotificationRequest notification)
        => throw new NotImplementedException();

    public void Cancel(LocalNotificationRequest notification)
        => throw new NotImplementedException();

    public void Consume(NotificationReaction notificationReaction)
        => throw new NotImplementedException();

    public void CancelAllDisplayedNotifications()
        => throw new NotImplementedException();
}
