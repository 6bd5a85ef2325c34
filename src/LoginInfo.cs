namespace BrariVan.Core.Security {
  /// <summary>
  /// Who Signs In
  /// </summary>
  public enum LoginType {
    Administrator,
    TrustedAdministrator,
    User,
    TrustedUser,
    Component
  } // LoginType

  /// <summary>
  /// How The Sign-In Is Proven
  /// </summary>
  public enum AuthenticationType {
    Password,
    WindowsAuthenticated
  } // AuthenticationType

  /// <summary>
  /// Sign-In Input: A Technician (Administrator), A Self-Service User Or A Component. The Trusted
  /// Types Are A Component (LoginName, LoginPassword) Signing In For Someone Else
  /// (ImpersonationLoginName, ImpersonationLoginPassword).
  /// </summary>
  public class LoginInfo {
    public string LoginName { get; set; }
    public string LoginPassword { get; set; }
    public string DomainLoginName { get; set; }
    public string ImpersonationLoginName { get; set; }
    public string ImpersonationLoginPassword { get; set; }
    public LoginType LoginType { get; set; }
    public AuthenticationType AuthenticationType { get; set; }
    public bool GrantFullRights { get; set; }
    public string CredentialsToken { get; set; }

    /// <summary>
    /// The Person Signed In: The Impersonated Login For The Trusted Types, Else The Login Name
    /// </summary>
    public string PrincipalName {
      get {
        if (LoginType == LoginType.TrustedAdministrator || LoginType == LoginType.TrustedUser) {
          return ImpersonationLoginName;
        } // if
        return LoginName;
      } // get
    } // PrincipalName
  } // LoginInfo

  /// <summary>
  /// A Platform Component Signing In With The Password Derived From Its Name
  /// </summary>
  public class ComponentName {
    public ComponentName(string name, string password) {
      Name = name;
      Password = password;
    }

    public string Name { get; }
    public string Password { get; }
  } // ComponentName

  /// <summary>
  /// A Test Harness Signing In With The Permissions It Brings
  /// </summary>
  public class TestName {
    public TestName(string name, SecurableOperationPermissionDictionary operationPermissions, SecurableDataPermissionDictionary dataPermissions) {
      Name = name;
      OperationPermissions = operationPermissions;
      DataPermissions = dataPermissions;
    }

    public string Name { get; }
    public SecurableOperationPermissionDictionary OperationPermissions { get; }
    public SecurableDataPermissionDictionary DataPermissions { get; }
  } // TestName
}
