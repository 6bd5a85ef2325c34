// Stand-in for the platform's credentials: who a call is made for, and the token that names the
// credential rows in the database.
using System;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Core.Credential {
  /// <summary>
  /// Credentials of a signed-in principal.
  /// </summary>
  [Serializable]
  public abstract class SecurityCredentials {
    public string PrincipalName { get; protected set; }
    public string Token { get; protected set; }
    public string FullName { get; protected set; }
  }

  /// <summary>
  /// Credentials of a person or a component login, with a token of its own unless one is given.
  /// </summary>
  [Serializable]
  public class ClientCredentials : SecurityCredentials {
    public ClientCredentials(string principalName, string fullName) : this(principalName, null, null, fullName, null) {
    }

    public ClientCredentials(string principalName, string loginName, string password, string fullName, string token) {
      PrincipalName = principalName;
      LoginName = loginName;
      Password = password;
      FullName = fullName;
      Token = string.IsNullOrEmpty(token) ? Guid.NewGuid().ToString("N") : token;
    }

    public string LoginName { get; }
    public string Password { get; }
  }

  /// <summary>
  /// Credentials of a platform component, named and keyed by the component's name.
  /// </summary>
  [Serializable]
  public class ComponentCredentials : SecurityCredentials {
    public ComponentCredentials(string componentName) {
      PrincipalName = componentName;
      FullName = componentName;
      Token = componentName;
    }
  }

  /// <summary>
  /// Error codes of the credentials.
  /// </summary>
  public enum CredentialsErrorCode {
    NoCredentialsInContext
  }

  /// <summary>
  /// No credentials are set for the current thread.
  /// </summary>
  [Serializable]
  public class CredentialsNotInContextException : BaseException {
    public CredentialsNotInContextException(CredentialsErrorCode code) : base(code) {
    }
  }
}
