/*
 * Declares Apple sign-in: whether it is available, the state of a stored user id's credential, and
 * an interactive sign-in that returns an account. EmptyAppleSignInService reports unavailable,
 * returns null from sign-in and throws on credential queries. AppleAccount holds the returned
 * fields read-only.
 */
namespace Services;

using System.Threading.Tasks;
using System;

public interface IAppleSignInService
{
  bool IsAvailable { get; }
  Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

  /// <summary>
  /// Null when the user cancels or sign-in is not available.
  /// </summary>
  Task<AppleAccount?> SignInAsync();
}

/// <summary>
/// What Apple says of a user's earlier sign-in.
/// </summary>
public enum AppleSignInCredentialState
{
  Revoked,
  Authorized,
  NotFound,
  Transferred,
}

public class EmptyAppleSignInService : IAppleSignInService
{
  public bool IsAvailable { get; } = false;

  /// <summary>
  /// Throws NotImplementedException, so callers must check IsAvailable before querying a credential
  /// state.
  /// </summary>
  public Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId) => throw new NotImplementedException();

  public Task<AppleAccount?> SignInAsync() => Task.FromResult<AppleAccount?>(null);
}

/// <summary>
/// The primary-constructor parameters are copied into get-only properties, and ToString prints
/// every field, the token included.
/// </summary>
public class AppleAccount(string userId, string token, string email, string familyName, string givenName, string realUserStatus)
{
  public string UserId { get; } = userId;
  public string Token { get; } = token;
  public string Email { get; } = email;
  public string FamilyName { get; } = familyName;
  public string GivenName { get; } = givenName;
  public string RealUserStatus { get; } = realUserStatus;

  public override string ToString()
  {
    return $"AppleAccount({this.UserId}, {this.Token}, {this.Email}, {this.FamilyName}, {this.GivenName}, {this.RealUserStatus})";
  }
}
