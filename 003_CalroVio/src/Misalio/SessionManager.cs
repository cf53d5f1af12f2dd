using System;
using System.Threading.Tasks;
using Services;

namespace Misalio
{
    /// <summary>
    /// The signed-in account as the service knows it. A new instance is made for every sign-in, so
    /// callers can tell a new session from the old one by reference.
    /// </summary>
    public class Session
    {
        public readonly string userId;
        public readonly string token;

        public Session(string userId, string token)
        {
            this.userId = userId;
            this.token = token;
        }
    }

    /// <summary>
    /// Holds the current session and keeps it in storage, so a restart stays signed in.
    /// </summary>
    public class SessionManager
    {
        private static readonly Logger Log = MisalioCoreLoggerBuilder.Get();
        private const string UserIdKey = "SessionManager.UserId";
        private const string TokenKey = "SessionManager.Token";
        private const string EmailKey = "SessionManager.Email";

        private readonly IStorage _storage;

        /// <summary>
        /// Raised after every sign-in, once the new session is stored.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// Null while signed out.
        /// </summary>
        public Session? CurrentSession { get; private set; }

        public SessionManager(IStorage storage)
        {
            _storage = storage;
            var userId = storage.LoadString(UserIdKey, null);
            var token = storage.LoadString(TokenKey, null);
            if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(token))
                CurrentSession = new Session(userId, token);
        }

        /// <summary>
        /// The account e-mail of the last session, to prefill the sign-in form; empty if unknown.
        /// </summary>
        public string GetEmail() => _storage.LoadString(EmailKey, "");

        /// <summary>
        /// Stores the session and asks the service for the account e-mail that GetEmail gives
        /// later. A failed e-mail lookup keeps the session: the sign-in itself has succeeded.
        /// </summary>
        public async Task<Session> UpdateSessionAsync(string userId, string token)
        {
            var session = new Session(userId, token);
            _storage.SaveString(UserIdKey, userId);
            _storage.SaveString(TokenKey, token);
            CurrentSession = session;
            try
            {
                var user = await MisalioApi.ValidateUser(session);
                _storage.SaveString(EmailKey, user.data?.email ?? "");
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            Changed?.Invoke();
            return session;
        }

        /// <summary>
        /// An absolute URL on the site that signs the web page in with the current session, so the
        /// page shows this account's data without a separate login.
        /// </summary>
        public string AutorizeWebUrl(string relativePathAndQuery)
        {
            var url = MisalioApi.BaseUrl + relativePathAndQuery;
            var session = CurrentSession;
            if (session == null)
                return url;
            return url + (url.Contains('?') ? "&" : "?") +
                   "userId=" + Uri.EscapeDataString(session.userId) +
                   "&token=" + Uri.EscapeDataString(session.token);
        }
    }
}
