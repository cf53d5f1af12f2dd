namespace Services
{
    /// <summary>
    /// The name and e-mail a Google sign-in gives, used to prefill the checkout form.
    /// </summary>
    public class GoogleUserProfile
    {
        public readonly string Email;
        public readonly string FirstName;
        public readonly string LastName;

        public GoogleUserProfile(string email, string firstName, string lastName)
        {
            Email = email;
            FirstName = firstName;
            LastName = lastName;
        }
    }
}
