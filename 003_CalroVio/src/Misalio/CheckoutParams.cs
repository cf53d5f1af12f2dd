using Services;
using Utils;

namespace Misalio
{
    /// <summary>
    /// What the three checkout steps share: the session, the account as last validated, and the
    /// entries of step 1, which steps 2 and 3 send with the account update.
    /// </summary>
    public class CheckoutParams
    {
        public Session Session { get; }

        /// <summary>
        /// Replaced when step 2 validates the account again after an update.
        /// </summary>
        public ValidateUserPayload Payload { get; set; }

        /// <summary>
        /// Read through Payload, so it always shows the account as last validated.
        /// </summary>
        public UserData User => Payload?.data;

        public string FirstNameEntry { get; set; }
        public string LastNameEntry { get; set; }
        public string PhoneEntry { get; set; }
        public string EmailEntry { get; set; }

        /// <summary>
        /// Fixed when checkout starts: an account without a valid e-mail (made by a social
        /// sign-in) must give one in step 1.
        /// </summary>
        public bool IsEmailRequired { get; }

        public GoogleUserProfile? GoogleProfile { get; init; }
        public FacebookUserProfile? FacebookProfile { get; init; }

        public CheckoutParams(Session session, ValidateUserPayload payload)
        {
            Session = session;
            Payload = payload;
            IsEmailRequired = !payload.data.email.IsEmail();
        }
    }

    /// <summary>
    /// What the thank-you page shows for a submitted order.
    /// </summary>
    public record ThankYouParams(Session Session, double TotalOffer, string OrderId);
}
