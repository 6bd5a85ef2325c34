/*
 * Drives each public job of the security component the way a caller would, with every instance
 * taken from SecurityFactory.GetInstance. The sign-in tests cover passwords, Windows accounts,
 * trusted impersonation, components and test credentials, and they check the credential rows kept
 * under each token. The authorization tests set permissions from a tree against registered
 * operation defaults and the settings default. The role tests add, read, update and delete
 * policies and check which policy each technician ends on. Several tests repeat a call inside
 * Settings.With with one setting pair and expect a different result there; some also expect the
 * old result again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.BOM.Security;
using BrariVan.Core.Credential;
using BrariVan.Core.DAO.Administration;
using BrariVan.Core.DataAccess;
using BrariVan.Utility.Encryption;
using Xunit;

namespace BrariVan.Core.Security.Tests {
  /// <summary>
  /// One test a job of the component, each through the factory as a caller uses it.
  /// </summary>
  public class JobTests {
    /// <summary>
    /// Shared by several tests: sign-ins from Db.SignInAdministrator expect it denied, the test
    /// credentials deny it explicitly, and switched-off security allows it.
    /// </summary>
    private static readonly SecurableOperation CloseTicket = new SecurableOperation("Tickets", "Close", "Close");
    /// <summary>
    /// Administrator sign-ins hold only View on Payroll, while an unlisted department such as Sales
    /// gets All. Payroll is therefore the data the tree limits.
    /// </summary>
    private static readonly SecurableData Payroll = new SecurableData(SecureDataField.Department, "Payroll");
    /// <summary>
    /// Uses the 7.x bit order 1 View, 2 Modify, 4 Delete, 8 Add. FLAGS 5 = 1 + 4 allows View and
    /// Delete on Tickets and denies Modify and Add. FLAGS 3 = 1 + 2 gives Payroll View | Modify.
    /// </summary>
    private const string Tree7x = "<SECURITYTREE><SECURITYNODE KEY=\"MODULE\" VALUE=\"Tickets\" FLAGS=\"5\" />" +
      "<SECURITYNODE KEY=\"DEPARTMENT\" VALUE=\"Payroll\" FLAGS=\"3\" /></SECURITYTREE>";

    [Fact]
    public void TechnicianSignsInByPasswordWindowsAccountAndTrusted() {
      using (Security security = SecurityFactory.GetInstance()) {
        // This technician is set up for Windows authentication, so the same person can sign in by
        // password, by Windows account and through a trusted component below.
        Technician technician = Db.Technician(Db.Policy(Db.AdministratorTree), AuthorizationType.WindowsAuthenticated);

        SecurityCredentials byPassword = security.Authenticate(Db.Login(technician));
        Assert.Equal(technician.Name, byPassword.FullName);
        Assert.True(security.IsAdministrator(byPassword));
        // The token keys exactly one credential row. Payroll is its only department because a row
        // is kept only for data held below full access (see RuleTests).
        DBCredential row = Assert.Single(Db.Rows<DBCredential>("Key", byPassword.Token));
        Assert.Equal("Payroll", Assert.Single(row.DbCredentialDepartments).Name);

        // This Windows sign-in sends the domain user and no password. It yields a token other than
        // the password sign-in's, so each sign-in is its own session.
        SecurityCredentials byWindows = security.Authenticate(new LoginInfo { LoginType = LoginType.Administrator,
          AuthenticationType = AuthenticationType.WindowsAuthenticated, LoginName = technician.DomainUser, DomainLoginName = technician.DomainUser });
        Assert.Equal(SecurableDataPermission.View, security.GetPermissions(byWindows, Payroll));
        Assert.NotEqual(byPassword.Token, byWindows.Token);

        // The Reports component proves itself with the password derived from its name and
        // impersonates the technician. GrantFullRights lifts Payroll to All, although the
        // technician alone holds only View.
        SecurityCredentials trusted = security.Authenticate(new LoginInfo { LoginType = LoginType.TrustedAdministrator, GrantFullRights = true,
          LoginName = "Reports", LoginPassword = ComponentEncryption.CreateComponentPassword("Reports"),
          ImpersonationLoginName = technician.Login, ImpersonationLoginPassword = Db.Password });
        // A trusted sign-in reports the impersonated login as its principal, not the component
        // name.
        Assert.Equal(technician.Login, trusted.PrincipalName);
        Assert.Equal(SecurableDataPermission.All, security.GetPermissions(trusted, Payroll));
      } // using
    }

    [Fact]
    public void UserSignsInThreeWaysAndComponentByLoginType() {
      using (Security security = SecurityFactory.GetInstance()) {
        User user = Db.User(AuthorizationType.WindowsAuthenticated);
        string name = user.SelfService.AuthorizationInfo.Internal.UserName;
        // The upper-cased user name still signs in, so the login name is matched without regard to
        // case. The three logins use password, Windows account and trusted Portal impersonation,
        // and all three give the same person.
        LoginInfo[] logins = {
          new LoginInfo { LoginType = LoginType.User, LoginName = name.ToUpper(), LoginPassword = Db.Password },
          new LoginInfo { LoginType = LoginType.User, AuthenticationType = AuthenticationType.WindowsAuthenticated, LoginName = user.DomainUser },
          new LoginInfo { LoginType = LoginType.TrustedUser, LoginName = "Portal", LoginPassword = ComponentEncryption.CreateComponentPassword("Portal"),
            ImpersonationLoginName = name, ImpersonationLoginPassword = Db.Password }
        };
        foreach (LoginInfo login in logins) {
          SecurityCredentials credentials = security.Authenticate(login);
          Assert.Equal(user.FullName, credentials.FullName);
          Assert.False(security.IsAdministrator(credentials));
        } // foreach

        // A plain component login has the component name as its principal and still gets one
        // credential row under its token.
        SecurityCredentials component = security.Authenticate(new LoginInfo { LoginType = LoginType.Component, LoginName = "Portal",
          LoginPassword = ComponentEncryption.CreateComponentPassword("Portal") });
        Assert.Equal("Portal", component.PrincipalName);
        Assert.Single(Db.Rows<DBCredential>("Key", component.Token));
      } // using
    }

    [Fact]
    public void ComponentSignsInWithThePasswordDerivedFromItsName() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = security.Authenticate(new ComponentName("Security", ComponentEncryption.CreateComponentPassword("Security")));
        Assert.IsType<ComponentCredentials>(credentials);
        // A password other than the one derived from the name is refused with
        // AuthenticationException.
        Assert.Throws<AuthenticationException>(() => security.Authenticate(new ComponentName("Security", "guess")));
      } // using
    }

    [Fact]
    public void TestSignInOnlyWhereTheSettingsEnableIt() {
      // Test credentials carry their own permission dictionaries. NewName keeps the name apart
      // from other tests.
      SecurableOperationPermissionDictionary operations = new SecurableOperationPermissionDictionary { { CloseTicket, SecurableOperationPermission.Deny } };
      SecurableDataPermissionDictionary data = new SecurableDataPermissionDictionary { { Payroll, SecurableDataPermission.Modify } };
      TestName test = new TestName(Db.NewName("Test-"), operations, data);
      using (Security security = SecurityFactory.GetInstance()) {
        // Test credentials are refused while enableTestCredentials is not set to true.
        Assert.Throws<AuthenticationException>(() => security.Authenticate(test));
      } // using
      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          SecurityCredentials credentials = security.Authenticate(test);
          Assert.False(security.IsAuthorized(credentials, CloseTicket, SecurableOperationPermission.Execute));
          Assert.Equal(SecurableDataPermission.Modify, security.GetPermissions(credentials, Payroll));
        } // using
      }, ("enableTestCredentials", "true"));
      // Once the block has ended, a new instance refuses the same test credentials again.
      using (Security security = SecurityFactory.GetInstance()) {
        Assert.Throws<AuthenticationException>(() => security.Authenticate(test));
      } // using
    }

    [Fact]
    public void ChecksALogin() {
      using (Security security = SecurityFactory.GetInstance()) {
        // The policy has an empty tree, because only the login check matters here.
        Technician technician = Db.Technician(Db.Policy(string.Empty));
        Assert.True(security.IsValidLoginNameAndPassword(Db.Login(technician)));
        Assert.False(security.IsValidLoginNameAndPassword(Db.Login(technician, "wrong")));
        // ValidateLoginInformation is the throwing form of IsValidLoginNameAndPassword: it returns
        // quietly on a good login and throws AuthenticationException on a bad one.
        security.ValidateLoginInformation(Db.Login(technician));
        Assert.Throws<AuthenticationException>(() => security.ValidateLoginInformation(Db.Login(technician, "wrong")));
      } // using
    }

    [Fact]
    public void SignOutDropsTheProfileAndItsRows() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        security.InvalidateCredentials(credentials);
        // Signing out deletes the credential row under the token.
        Assert.Empty(Db.Rows<DBCredential>("Key", credentials.Token));
        // Credentials that were signed out throw SecurityException on use rather than giving
        // false.
        Assert.Throws<SecurityException>(() => security.IsAuthorized(credentials, Payroll, SecurableDataPermission.View));
        // A second sign-out of the same credentials is refused with InvalidCredentialsException.
        Assert.Throws<InvalidCredentialsException>(() => security.InvalidateCredentials(credentials));
      } // using
    }

    [Fact]
    public void SystemAccessOnlyForTheSecurityComponent() {
      // These credentials are built directly, without signing in.
      SecurityCredentials system = new ClientSecurityImpl.SecurityComponentCredentials();
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials person = Db.SignInAdministrator(security);
        Assert.False(security.IsAuthorizedSystemAccess(person));
        // The failing form throws InvalidCredentialsException for a person, not
        // AuthorizationException.
        Assert.Throws<InvalidCredentialsException>(() => security.AuthorizeSystemAccess(person));
        Assert.True(security.IsAuthorizedSystemAccess(system));
        security.AuthorizeSystemAccess(system);
      } // using
      // The test expects credentials made before securityComponentToken changed to fail under the
      // new value, and credentials made under it to pass.
      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          Assert.False(security.IsAuthorizedSystemAccess(system));
          Assert.True(security.IsAuthorizedSystemAccess(new ClientSecurityImpl.SecurityComponentCredentials()));
        } // using
      }, ("securityComponentToken", "another-key"));
    }

    [Fact]
    public void OperationPermissionFromTreeRegisteredDefaultAndSettingsDefault() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        // NewName keeps the registration unique, since registering the same operation twice fails
        // (see RuleTests). The Deny default decides only because the administrator's tree does not
        // list this operation.
        SecurableOperation registered = new SecurableOperation("Reports", Db.NewName("Export"), "Export") { DefaultPermission = SecurableOperationPermission.Deny };
        security.RegisterSecurableOperations(new[] { registered });

        Assert.False(security.IsAuthorized(credentials, CloseTicket, SecurableOperationPermission.Execute));
        Assert.Throws<AuthorizationException>(() => security.Authorize(credentials, CloseTicket, SecurableOperationPermission.Execute));
        // A separately built operation with the same module and name finds the registered default,
        // so lookup goes by value.
        Assert.False(security.IsAuthorized(credentials, new SecurableOperation("Reports", registered.Name, "Export"), SecurableOperationPermission.Execute));
        SecurableOperation unknown = new SecurableOperation("Reports", "Print", "Print");
        // An operation that is neither in the tree nor registered falls to the settings default,
        // which allows Execute here.
        Assert.True(security.IsAuthorized(credentials, unknown, SecurableOperationPermission.Execute));
        security.Authorize(credentials, unknown, SecurableOperationPermission.Execute);
      } // using
    }

    [Fact]
    public void DataPermissionFromTreeAndSettingsDefault() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        Assert.True(security.IsAuthorized(credentials, Payroll, SecurableDataPermission.View));
        Assert.False(security.IsAuthorized(credentials, Payroll, SecurableDataPermission.Modify));
        Assert.Throws<AuthorizationException>(() => security.Authorize(credentials, Payroll, SecurableDataPermission.Modify));
        // Sales is absent from the tree, so even All is authorized and Authorize returns without
        // throwing.
        security.Authorize(credentials, new SecurableData(SecureDataField.Department, "Sales"), SecurableDataPermission.All);
      } // using
    }

    [Fact]
    public void ReadsPermissions() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        SecurableData sales = new SecurableData(SecureDataField.Department, "Sales");
        Assert.Equal(SecurableOperationPermission.Deny, security.GetPermissions(credentials, CloseTicket));
        Assert.Equal(SecurableDataPermission.View, security.GetPermissions(credentials, Payroll));
        // The batch form gives the same answers as the single form. The built-in Administrator
        // operation comes back as Execute.
        SecurableOperationPermissionDictionary operations = security.GetPermissions(credentials, new[] { CloseTicket, SecuritySecurableOperations.Administrator });
        Assert.Equal(SecurableOperationPermission.Deny, operations[CloseTicket]);
        Assert.Equal(SecurableOperationPermission.Execute, operations[SecuritySecurableOperations.Administrator]);
        SecurableDataPermissionDictionary data = security.GetPermissions(credentials, new[] { Payroll, sales });
        Assert.Equal(SecurableDataPermission.View, data[Payroll]);
        Assert.Equal(SecurableDataPermission.All, data[sales]);
      } // using
    }

    [Fact]
    public void RegistersAndListsOperations() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurableOperation operation = new SecurableOperation("Reports", Db.NewName("Export"), "Export");
        security.RegisterSecurableOperations(new[] { operation });
        SecurableOperationCollection registered = security.GetRegisteredSecurableOperations();
        Assert.Contains(operation, registered);
        // The listing also holds the built-in Administrator operation, not only the registrations
        // made by callers.
        Assert.Contains(SecuritySecurableOperations.Administrator, registered);
      } // using
    }

    [Fact]
    public void AdministratorByCredentialsAndByLogin() {
      using (Security security = SecurityFactory.GetInstance()) {
        Technician administrator = Db.Technician(Db.Policy(Db.AdministratorTree));
        // Swapping OperationGranted for OperationDenied in the administrator tree must remove
        // administrator rights. Tree7x has no Administrator entry at all.
        Technician denied = Db.Technician(Db.Policy(Db.AdministratorTree.Replace("OperationGranted", "OperationDenied")));
        Technician without = Db.Technician(Db.Policy(Tree7x));
        // IsAdministrator takes either a login, checked without signing in, or credentials that
        // are already signed in. Both forms must agree.
        Assert.True(security.IsAdministrator(Db.Login(administrator)));
        Assert.True(security.IsAdministrator(security.Authenticate(Db.Login(administrator))));
        foreach (Technician technician in new[] { denied, without }) {
          Assert.False(security.IsAdministrator(Db.Login(technician)));
          Assert.False(security.IsAdministrator(security.Authenticate(Db.Login(technician))));
        } // foreach
        // An unknown login gives false instead of throwing.
        Assert.False(security.IsAdministrator(new LoginInfo { LoginType = LoginType.Administrator, LoginName = Db.NewName("nobody") }));
      } // using
    }

    [Fact]
    public void RolesOfSignedInCredentials() {
      using (Security security = SecurityFactory.GetInstance()) {
        Policy policy = Db.Policy(Db.AdministratorTree);
        SecurityCredentials credentials = security.Authenticate(Db.Login(Db.Technician(policy)));
        // A sign-in carries exactly one role, named after the technician's policy, and that role
        // still lists Payroll.
        SecurityRole role = Assert.Single(security.GetRolesForCredentials(credentials).Values);
        Assert.Equal(policy.Name, role.Name);
        Assert.True(role.HasPermission(Payroll));
      } // using
    }

    [Fact]
    public void ReadsARoleFrom80And7xTrees() {
      using (Security security = SecurityFactory.GetInstance())
      using (DBSession session = Db.Session()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        Policy policy80 = Db.Policy(Db.AdministratorTree);
        Technician technician = Db.Technician(policy80);
        // GetRole looks a policy up by id inside a session and needs signed-in credentials.
        // Technicians lists the technician on that policy.
        SecurityRole role80 = security.GetRole(session, credentials, policy80.Id);
        Assert.Equal(policy80.Name, role80.Name);
        Assert.Equal(technician, Assert.Single(role80.Technicians));
        Assert.Equal(SecurableOperationPermission.OperationGranted, role80.GetPermissions(SecuritySecurableOperations.Administrator));

        SecurityRole role7x = security.GetRoleForPolicy(Db.Policy(Tree7x));
        // From Tickets FLAGS 5, the Delete bit (4) is set, so Delete is allowed. Payroll FLAGS 3
        // gives View | Modify.
        Assert.Equal(SecurableOperationPermission.Allow, role7x.GetPermissions(new SecurableOperation("Tickets", "Delete", "Delete")));
        Assert.Equal(SecurableDataPermission.View | SecurableDataPermission.Modify, role7x.GetPermissions(Payroll));
        // An id that matches no policy throws SecurityException.
        Assert.Throws<SecurityException>(() => security.GetRole(session, credentials, -1));
      } // using
    }

    [Fact]
    public void AddsARoleAndMovesItsTechnicians() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        Technician technician = Db.Technician(Db.Policy(string.Empty));
        SecurityRole role = new SecurityRole(Db.NewName("role"), "Added", true,
          new SecurableOperationPermissionDictionary { { CloseTicket, SecurableOperationPermission.Allow }, { SecuritySecurableOperations.Administrator, SecurableOperationPermission.Deny } },
          new SecurableDataPermissionDictionary { { Payroll, SecurableDataPermission.View | SecurableDataPermission.Add }, { new SecurableData(SecureDataField.Location, "HQ"), SecurableDataPermission.Deny } });
        // A technician listed in the new role is moved onto the policy that the role creates.
        role.Technicians.Add(technician);
        using (DBSession session = Db.Session()) {
          security.AddRole(session, credentials, role);
        } // using

        using (DBSession session = Db.Session()) {
          // The policy is stored under the role's name. The technician's Policy is expected to be
          // the very object that is fetched here.
          Policy policy = PolicyDAO.Instance().Get(session, role.Name);
          Assert.Same(policy, technician.Policy);
          SecurityRole stored = security.GetRole(session, credentials, policy.Id);
          // Both permission dictionaries round-trip through the stored tree unchanged.
          Assert.Equal(role.OperationsPermissions, stored.OperationsPermissions);
          Assert.Equal(role.DataPermissions, stored.DataPermissions);
        } // using
        SecurityCredentials moved = security.Authenticate(Db.Login(technician));
        // Signing in again picks up the new role.
        Assert.Equal(role.Name, Assert.Single(security.GetRolesForCredentials(moved).Keys));
      } // using
    }

    [Fact]
    public void UpdatesARole() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        Policy policy = Db.Policy(Tree7x);
        Technician stays = Db.Technician(policy);
        Technician leaves = Db.Technician(policy);
        Technician joins = Db.Technician(Db.Policy(string.Empty));
        using (DBSession session = Db.Session()) {
          SecurityRole role = security.GetRole(session, credentials, policy.Id);
          role.DataPermissions[Payroll] = SecurableDataPermission.Deny;
          // The leaves technician is left out of the list, and joins is added to it.
          SecurityRole updated = new SecurityRole(role.Name, "Updated", true, new List<Technician> { stays, joins }, role.OperationsPermissions, role.DataPermissions, role.Id);
          security.UpdateRole(session, credentials, updated);
        } // using

        Assert.Equal("Updated", policy.Description);
        // Technicians dropped from a role go to the default policy. Listed technicians end on the
        // updated policy, whether they were on it before or not.
        Assert.Equal(new[] { policy, policy, PolicyDAO.Instance().GetDefault(Db.Session()) }, new[] { stays.Policy, joins.Policy, leaves.Policy });
        SecurityCredentials joined = security.Authenticate(Db.Login(joins));
        Assert.False(security.IsAuthorized(joined, Payroll, SecurableDataPermission.View));
      } // using
    }

    [Fact]
    public void DeletesARoleAndMovesItsTechniciansToTheDefaultPolicy() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        Policy policy = Db.Policy(Db.AdministratorTree);
        Technician technician = Db.Technician(policy);
        using (DBSession session = Db.Session()) {
          security.DeleteRole(session, credentials, security.GetRoleForPolicy(policy));
        } // using

        using (DBSession session = Db.Session()) {
          Assert.Null(PolicyDAO.Instance().GetById(session, policy.Id));
          // After the delete, the technician's policy is the one with id 1.
          Assert.Equal(1, technician.Policy.Id);
        } // using
        Assert.False(security.IsAdministrator(security.Authenticate(Db.Login(technician))));
      } // using
    }

    [Fact]
    public void ChangesTheDatabasePassword() {
      string user = Db.NewName("sa");
      SqlServerStandIn.AddLogin(user, "old-password");
      ConnectionInformation connection = new ConnectionInformation { User = user, Password = "old-password", ConnectionString = "User Id=" + user + ";Password=old-password" };
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        security.ChangeDatabasePassword(credentials, connection, "new-password");
        // The connection still holds old-password, which no longer matches, so a second change is
        // refused.
        Assert.Throws<SecurityException>(() => security.ChangeDatabasePassword(credentials, connection, "newer-password"));
        SecurityCredentials notAdministrator = security.Authenticate(Db.Login(Db.Technician(Db.Policy(string.Empty))));
        // Only an administrator may change the password.
        Assert.Throws<AuthorizationException>(() => security.ChangeDatabasePassword(notAdministrator, connection, "newer-password"));
      } // using

      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance()) {
        // The new password opens a connection, and the old connection string no longer does.
        dataAccess.GetConnection("User Id=" + user + ";Password=new-password").Open();
        Assert.ThrowsAny<Exception>(() => dataAccess.GetConnection(connection.ConnectionString).Open());
      } // using

      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          connection.Password = "new-password";
          // Under an Oracle dialect the change is refused, even though the password now matches.
          Assert.Throws<SecurityException>(() => security.ChangeDatabasePassword(Db.SignInAdministrator(security), connection, "newer-password"));
        } // using
      }, ("dialect", "NHibernate.Dialect.Oracle10gDialect"));
    }

    [Fact]
    public void LifecycleAndInstanceInformation() {
      Security security = SecurityFactory.GetInstance();
      Assert.Contains("ClientSecurityImpl", security.GetInstanceInformation().ToString());
      Assert.Equal(Environment.MachineName, security.Host);
      // The test expects Port to be -1 and Host to be the machine name.
      Assert.Equal(-1, security.Port);
      security.OnRegister();
      security.OnRelease();
      // OnRegister and OnRelease leave the instance usable, while Dispose ends it: later calls
      // throw SecurityException.
      SecurityCredentials credentials = Db.SignInAdministrator(security);
      security.Dispose();
      Assert.Throws<SecurityException>(() => security.IsAdministrator(credentials));
    }

    [Fact]
    public void ObserverHooksAroundACall() {
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = Db.SignInAdministrator(security);
        RecordingObserver observer = new RecordingObserver();
        security.Observer = observer;
        security.IsAuthorizedSystemAccess(credentials);
        // One call gives exactly one pre hook and one post hook, in that order, each with the
        // principal name.
        Assert.Equal(new[] { "pre " + credentials.PrincipalName, "post " + credentials.PrincipalName }, observer.Hooks);
      } // using
    }

    [Fact]
    public void InterceptorNamedInTheSettingsIsUsed() {
      // The interceptor's count is static, so the test compares it with the value it read first.
      // One sign-in must add exactly one.
      int before = CountingInterceptor.Authentications;
      using (Security security = SecurityFactory.GetInstance()) {
        Db.SignInAdministrator(security);
      } // using
      Assert.Equal(before + 1, CountingInterceptor.Authentications);
    }

    [Fact]
    public void SecuritySwitchedOffBySettingsAllowsEverything() {
      Technician technician = Db.Technician(Db.Policy(Db.AdministratorTree));
      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          // With enableSecurityCredentials set to false, even a wrong password counts as valid,
          // and every check after it passes with full rights.
          Assert.True(security.IsValidLoginNameAndPassword(Db.Login(technician, "wrong")));
          SecurityCredentials credentials = security.Authenticate(Db.Login(technician));
          Assert.Equal(SecurableDataPermission.All, security.GetPermissions(credentials, Payroll));
          Assert.True(security.IsAuthorizedSystemAccess(credentials));
          Assert.True(security.IsAuthorized(credentials, CloseTicket, SecurableOperationPermission.Execute));
          Assert.True(security.IsAuthorized(credentials, Payroll, SecurableDataPermission.All));
        } // using
      }, ("enableSecurityCredentials", "false"));
    }
  }
}
