/*
 * Holds the account fields a login returns (user and app ids, token, email and name parts) as
 * readonly strings that are set once.
 */
namespace Services
{
    public class FacebookUserProfile
    {
        public readonly string UserId;
        public readonly string AppId;
        public readonly string Token;
        public readonly string Email;
        public readonly string GivenName;
        public readonly string FamilyName;

        public FacebookUserProfile(string userId, string appId, string token, string email, string givenName, string familyName)
        {
            UserId = userId;
            AppId = appId;
            Token = token;
            Email = email;
            GivenName = givenName;
            FamilyName = familyName;
        }

        /// <summary>
        /// GetType().Name makes a subclass print its own type name, and a null field prints as
        /// empty text after its label.
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name}(" +
                   $"UserId:{UserId}, " +
                   $"AppId:{AppId}, " +
                   $"Email:{Email}, " +
                   $"GivenName:{GivenName}, " +
                   $"FamilyName:{FamilyName}, " +
                   $"Token:{Token})";
        }
    }
}
