/*
 * Pins down the rules that the security jobs rest on. The tree tests feed XML straight into
 * SecurityTreeHelper and compare the dictionaries it reads or writes. They use the 7.x bit order 1
 * View, 2 Modify, 4 Delete, 8 Add. The permission and credential-row tests sign in a technician
 * whose policy holds a given tree, and then check the permission order or the rows kept under the
 * token. The sign-in tests read the SecurityErrorCode inside each refusal through Refusal, and the
 * registration test checks which parts of an operation must be unique.
 */
using System;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.BOM.Security;
using BrariVan.Core.Credential;
using BrariVan.Core.Security.ClientSecurityImpl;
using BrariVan.Utility.Encryption;
using Xunit;

namespace BrariVan.Core.Security.Tests {
  /// <summary>
  /// The rules the jobs rest on: the tree readers and writer, the permission rule, the credential
  /// rows and the sign-in branches that refuse.
  /// </summary>
  public class RuleTests {
    private const SecurableOperationPermission Allow = SecurableOperationPermission.Allow;
    private const SecurableOperationPermission Deny = SecurableOperationPermission.Deny;

    #region 8.0 tree
    [Fact]
    public void Tree80_RoundTripsARoleButNotItsFullDataPermissions() {
      SecurableOperationPermissionDictionary operations = new SecurableOperationPermissionDictionary {
        { new SecurableOperation("Tickets", "Open", "Open"), SecurableOperationPermission.Execute },
        { new SecurableOperation("Tickets", "Close", "Close"), Deny },
        { new SecurableOperation("Reports", "Sales", "Print", "Print"), Allow } };
      SecurableDataPermissionDictionary data = new SecurableDataPermissionDictionary {
        { new SecurableData(SecureDataField.Department, "Payroll"), SecurableDataPermission.View | SecurableDataPermission.Modify },
        { new SecurableData(SecureDataField.Location, "North"), SecurableDataPermission.Deny },
        { new SecurableData("Reports", SecureDataField.Staff, "bob"), SecurableDataPermission.Add },
        { new SecurableData(SecureDataField.Department, "Marketing"), SecurableDataPermission.All } };

      // The expected data drops Marketing after the XML is built, because the writer leaves out
      // data held with All. The three remaining entries must read back exactly.
      string xml = SecurityTreeHelper.BuildSecurityTreeXmlFromRole(new SecurityRole("Role", "A role", false, operations, data));
      data.Remove(new SecurableData(SecureDataField.Department, "Marketing"));

      Assert.Equal(operations, SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(xml));
      Assert.Equal(data, SecurityTreeHelper.BuildSecurableDataPermissionDictionary(xml));
      Assert.DoesNotContain("Marketing", xml);
      // The Execute entry is written as OperationGranted and still reads back equal to the
      // original dictionary.
      Assert.Contains("permission=\"OperationGranted\"", xml);
    }

    [Fact]
    public void Tree80_EmptyApplicationAndDomainComeBackAsBrariVanAndGlobal() {
      SecurityRole role = new SecurityRole("Role", "A role", false, new SecurableOperationPermissionDictionary {
        { new SecurableOperation(string.Empty, string.Empty, "ADMINISTRATION", "Administration"), Allow } }, new SecurableDataPermissionDictionary());

      // An operation written with empty application and domain comes back as the built-in
      // Administrator operation. Per the test name, those parts become BrariVan and Global.
      SecurableOperationPermissionDictionary read = SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(SecurityTreeHelper.BuildSecurityTreeXmlFromRole(role));

      Assert.Equal(SecuritySecurableOperations.Administrator, Assert.Single(read.Keys));
      Assert.Equal(Allow, read[SecuritySecurableOperations.Administrator]);
    }

    [Fact]
    public void Tree80_WithoutSecurityRoleElementIsReadAs7x() {
      const string body = "<application name=\"BrariVan!\"><module name=\"Tickets\"><operation name=\"Close\" permission=\"OperationGranted\" /></module>" +
        "<secureData><dataValue type=\"Department\" value=\"Payroll\" permissionFlags=\"1\" /></secureData></application>";

      // Without the securityRole wrapper, the 8.0 body is not read at all, and both dictionaries
      // come back empty. Wrapping the same body gives the Close operation.
      Assert.Empty(SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(body));
      Assert.Empty(SecurityTreeHelper.BuildSecurableDataPermissionDictionary(body));
      Assert.Single(SecurityTreeHelper.BuildSecurableOperationPermissionDictionary("<securityRole version=\"8.0\">" + body + "</securityRole>"));
    }
    #endregion
    #region 7.x tree
    [Fact]
    public void Tree7x_ModuleFlagsSplitIntoViewModifyDeleteAdd() {
      SecurableOperationPermissionDictionary read = SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(
        "<SECURITYTREE><SECURITYNODE KEY=\"MODULE\" VALUE=\"Tickets\" FLAGS=\"5\" /></SECURITYTREE>");

      // FLAGS 5 = 1 + 4: View (1) and Delete (4) are allowed, while Modify (2) and Add (8) are
      // denied. Each bit becomes its own operation under the module.
      Assert.Equal(new SecurableOperationPermissionDictionary {
        { new SecurableOperation("Tickets", "View", "View"), Allow }, { new SecurableOperation("Tickets", "Modify", "Modify"), Deny },
        { new SecurableOperation("Tickets", "Delete", "Delete"), Allow }, { new SecurableOperation("Tickets", "Add", "Add"), Deny } }, read);
    }

    [Fact]
    public void Tree7x_DropDownEditAndGlobalModulesStayOneOperationEach() {
      SecurableOperationPermissionDictionary read = SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(
        "<SECURITYTREE><SECURITYNODE KEY=\"MODULE\" VALUE=\"DROPDOWNEDIT\" FLAGS=\"1\">" +
        "<SECURITYNODE KEY=\"DDEMODULE\" VALUE=\"Priorities\" FLAGS=\"2\" /><SECURITYNODE KEY=\"DDEMODULE\" VALUE=\"Statuses\" FLAGS=\"0\" /></SECURITYNODE>" +
        "<SECURITYNODE KEY=\"MODULE\" VALUE=\"ADMINISTRATION\" FLAGS=\"1\" /><SECURITYNODE KEY=\"MODULE\" VALUE=\"AUDITING\" FLAGS=\"0\" />" +
        "<SECURITYNODE KEY=\"MODULE\" VALUE=\"REMOTE_CONTROL\" FLAGS=\"1\" /></SECURITYTREE>");

      // Each DDEMODULE child becomes one operation under DROPDOWNEDIT: FLAGS 2 gives Allow and
      // FLAGS 0 gives Deny. The parent node adds no entry of its own. ADMINISTRATION, AUDITING and
      // REMOTE_CONTROL each become one operation with an empty module.
      Assert.Equal(new SecurableOperationPermissionDictionary {
        { new SecurableOperation("DROPDOWNEDIT", "Priorities", "Priorities"), Allow }, { new SecurableOperation("DROPDOWNEDIT", "Statuses", "Statuses"), Deny },
        { new SecurableOperation(string.Empty, "ADMINISTRATION", "ADMINISTRATION"), Allow },
        { new SecurableOperation(string.Empty, "AUDITING", "AUDITING"), Deny },
        { new SecurableOperation(string.Empty, "REMOTE_CONTROL", "REMOTE_CONTROL"), Allow } }, read);
    }

    [Fact]
    public void Tree7x_DepartmentLocationAndStaffKeepTheirFlags() {
      const string tree = "<SECURITYTREE><SECURITYNODE KEY=\"DEPARTMENT\" VALUE=\"Payroll\" FLAGS=\"3\" />" +
        "<SECURITYNODE KEY=\"LOCATION\" VALUE=\"North\" FLAGS=\"0\" /><SECURITYNODE KEY=\"STAFF\" VALUE=\"bob\" FLAGS=\"12\" />" +
        "<SECURITYNODE KEY=\"MODULE\" VALUE=\"Tickets\" FLAGS=\"5\" /></SECURITYTREE>";

      // Data flags are kept as they are: 3 = View | Modify, 0 = Deny and 12 = 4 + 8 = Delete |
      // Add.
      Assert.Equal(new SecurableDataPermissionDictionary {
        { new SecurableData(SecureDataField.Department, "Payroll"), SecurableDataPermission.View | SecurableDataPermission.Modify },
        { new SecurableData(SecureDataField.Location, "North"), SecurableDataPermission.Deny },
        { new SecurableData(SecureDataField.Staff, "bob"), SecurableDataPermission.Delete | SecurableDataPermission.Add } },
        SecurityTreeHelper.BuildSecurableDataPermissionDictionary(tree));
      // The Tickets module node alone yields four operations (View, Modify, Delete, Add). The data
      // nodes add none.
      Assert.Equal(4, SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(tree).Count);
    }
    #endregion
    #region Permission rule
    [Fact]
    public void Permission_NeedsEveryDesiredBitOfTheHeldDataPermission() {
      SecurableData payroll = new SecurableData(SecureDataField.Department, "Payroll");
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = SignIn(security, Tree80("<secureData><dataValue type=\"Department\" value=\"Payroll\" permissionFlags=\"3\" /></secureData>"));

        // The held flags 3 give View | Modify. Asking View | Add fails because bit 8 is missing,
        // even though View is held.
        Assert.False(security.IsAuthorized(credentials, payroll, SecurableDataPermission.View | SecurableDataPermission.Add));
        Assert.True(security.IsAuthorized(credentials, payroll, SecurableDataPermission.View | SecurableDataPermission.Modify));
        // Sales is not in the tree, so any request on it is allowed.
        Assert.True(security.IsAuthorized(credentials, new SecurableData(SecureDataField.Department, "Sales"), SecurableDataPermission.View | SecurableDataPermission.Add));
      } // using
    }

    [Fact]
    public void Permission_HeldOperationDecidesThenRegisteredDefaultThenSettingsDefault() {
      string module = Db.NewName("Module");
      // Sets the settings default to 0 (Deny), which makes the last fallback visible.
      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          SecurityCredentials credentials = SignIn(security, Tree80("<module name=\"" + module + "\"><operation name=\"Open\" permission=\"OperationGranted\" />" +
            "<operation name=\"Export\" permission=\"OperationDenied\" /></module>"));
          security.RegisterSecurableOperations(new[] { new SecurableOperation(module, "Export", "Export") { DefaultPermission = Allow },
            new SecurableOperation(module, "Import", "Import") { DefaultPermission = Allow } });

          // Open is granted in the tree. Export is denied in the tree, which outranks its
          // registered Allow. Import is absent from the tree, so its registered Allow decides.
          // Print is in neither, so it falls to the settings default of Deny.
          Assert.True(security.IsAuthorized(credentials, new SecurableOperation(module, "Open", "Open"), SecurableOperationPermission.Execute));
          Assert.False(security.IsAuthorized(credentials, new SecurableOperation(module, "Export", "Export"), SecurableOperationPermission.Execute));
          Assert.True(security.IsAuthorized(credentials, new SecurableOperation(module, "Import", "Import"), SecurableOperationPermission.Execute));
          Assert.False(security.IsAuthorized(credentials, new SecurableOperation(module, "Print", "Print"), SecurableOperationPermission.Execute));
          Assert.Equal(Deny, security.GetPermissions(credentials, new SecurableOperation(module, "Print", "Print")));
        } // using
      }, ("defaultOperationPermission", "0"));
    }
    #endregion
    #region Credential rows
    [Fact]
    public void CredentialRows_OnlyForDataBelowFullAccess() {
      using (Security security = SecurityFactory.GetInstance()) {
        // FLAGS 15 = 1 + 2 + 4 + 8 is full access and keeps no row. FLAGS 1 keeps a row.
        SecurityCredentials credentials = SignIn(security, "<SECURITYTREE><SECURITYNODE KEY=\"DEPARTMENT\" VALUE=\"Full\" FLAGS=\"15\" />" +
          "<SECURITYNODE KEY=\"DEPARTMENT\" VALUE=\"ViewOnly\" FLAGS=\"1\" /></SECURITYTREE>");

        DBCredentialDepartment department = Assert.Single(Assert.Single(Db.Rows<DBCredential>("Key", credentials.Token)).DbCredentialDepartments);
        Assert.Equal("ViewOnly", department.Name);
        // The kept row sets only PermitView, matching FLAGS 1.
        Assert.Equal((true, false, false, false), (department.PermitView, department.PermitModify, department.PermitDelete, department.PermitAdd));
      } // using
    }

    [Fact]
    public void CredentialRows_NoneForTheSignedInPersonsOwnStaffEntry() {
      Policy policy = Db.Policy(string.Empty);
      Technician technician = Db.Technician(policy);
      // The tree is set after the technician is made and before sign-in. The lower-cased own name
      // still matches, so the entry for the signed-in person gets no staff row.
      policy.SecurityTreeXml = "<SECURITYTREE><SECURITYNODE KEY=\"STAFF\" VALUE=\"" + technician.Name.ToLower() + "\" FLAGS=\"1\" />" +
        "<SECURITYNODE KEY=\"STAFF\" VALUE=\"someone else\" FLAGS=\"1\" /></SECURITYTREE>";
      using (Security security = SecurityFactory.GetInstance()) {
        SecurityCredentials credentials = security.Authenticate(Db.Login(technician));

        DBCredential row = Assert.Single(Db.Rows<DBCredential>("Key", credentials.Token));
        Assert.Equal("someone else", Assert.Single(row.DbCredentialStaffs).Name);
      } // using
    }
    #endregion
    #region Sign-in
    [Fact]
    public void SignIn_WindowsRefusedWhenSwitchedOffOrNotSetUp() {
      Technician windows = Db.Technician(Db.Policy(string.Empty), AuthorizationType.WindowsAuthenticated);
      Technician internalOnly = Db.Technician(Db.Policy(string.Empty));
      User user = Db.User();
      using (Security security = SecurityFactory.GetInstance()) {
        // A technician without a Windows account setup is refused with a technician-specific code.
        // A user without one gets the general login code.
        Assert.Equal(SecurityErrorCode.TechnicianNotSetupForTrustedAuthentication, Refusal(() => security.Authenticate(WindowsLogin(internalOnly))));
        Assert.Equal(SecurityErrorCode.LoginNotSetupForTrustedAuthentication, Refusal(() => security.Authenticate(new LoginInfo {
          LoginType = LoginType.User, AuthenticationType = AuthenticationType.WindowsAuthenticated, LoginName = user.DomainUser })));
      } // using
      Settings.With(() => {
        using (Security security = SecurityFactory.GetInstance()) {
          // Switching technician Windows sign-in off refuses even a technician who is set up for
          // it, and gives its own code.
          Assert.Equal(SecurityErrorCode.TrustedAuthenticationForTechniciansDisabled, Refusal(() => security.Authenticate(WindowsLogin(windows))));
        } // using
      }, ("technicianWindowsAuthenticationEnabled", "false"));
    }

    [Fact]
    public void SignIn_TrustedRefusedWithAWrongComponentPassword() {
      Technician technician = Db.Technician(Db.Policy(string.Empty));
      LoginInfo trusted = new LoginInfo { LoginType = LoginType.TrustedAdministrator, LoginName = "Reports",
        LoginPassword = ComponentEncryption.CreateComponentPassword("Portal"), ImpersonationLoginName = technician.Login, ImpersonationLoginPassword = Db.Password };
      using (Security security = SecurityFactory.GetInstance()) {
        // The password derived from Portal does not match the Reports component. Correcting it on
        // the same LoginInfo then signs in.
        Assert.Equal(SecurityErrorCode.InvalidLoginInformation, Refusal(() => security.Authenticate(trusted)));
        trusted.LoginPassword = ComponentEncryption.CreateComponentPassword("Reports");
        Assert.Equal(technician.Login, security.Authenticate(trusted).PrincipalName);
      } // using
    }

    [Theory]
    [InlineData(false, "", true)]
    [InlineData(true, "", false)]
    [InlineData(false, Db.Password, false)]
    public void SignIn_EmptyPasswordMatchesOnlyAnEmptyStoredOne(bool storedPassword, string password, bool signsIn) {
      Technician technician = Db.Technician(Db.Policy(string.Empty));
      if (!storedPassword) {
        technician.Password = string.Empty;
      } // if
      using (Security security = SecurityFactory.GetInstance()) {
        if (signsIn) {
          Assert.Equal(technician.Login, security.Authenticate(Db.Login(technician, password)).PrincipalName);
        }
        else {
          Assert.Equal(SecurityErrorCode.InvalidLoginInformation, Refusal(() => security.Authenticate(Db.Login(technician, password))));
        } // if
      } // using
    }

    [Fact]
    public void SignIn_UnknownLoginRefused() {
      using (Security security = SecurityFactory.GetInstance()) {
        // An unknown login gives the same code as a wrong password.
        Assert.Equal(SecurityErrorCode.InvalidLoginInformation, Refusal(() => security.Authenticate(new LoginInfo {
          LoginType = LoginType.Administrator, LoginName = Db.NewName("nobody"), LoginPassword = Db.Password })));
      } // using
    }

    #endregion
    #region Registration
    [Fact]
    public void Register_AnOperationTwiceFails() {
      SecurableOperation operation = new SecurableOperation("Reports", Db.NewName("Export"), "Export");
      using (Security security = SecurityFactory.GetInstance()) {
        security.RegisterSecurableOperations(new[] { operation });

        // Only the description differs from the first registration, yet it fails, so the
        // description is not part of the key.
        SecurityException e = Assert.Throws<SecurityException>(() => security.RegisterSecurableOperations(new[] { new SecurableOperation("Reports", operation.Name, "Again") }));
        Assert.Contains("cannot be added twice", e.Message);
        // A different first argument makes a different key, so this registration succeeds.
        security.RegisterSecurableOperations(new[] { new SecurableOperation("Other", "Reports", operation.Name, "Export") });
      } // using
    }
    #endregion
    #region Helpers
    private static string Tree80(string body) {
      return "<securityRole version=\"8.0\" name=\"Role\" description=\"Role\"><application name=\"BrariVan!\">" + body + "</application></securityRole>";
    }

    private static SecurityCredentials SignIn(Security security, string tree) {
      return security.Authenticate(Db.Login(Db.Technician(Db.Policy(tree))));
    }

    private static LoginInfo WindowsLogin(Technician technician) {
      // Carries only DomainLoginName, with no LoginName or password.
      return new LoginInfo { LoginType = LoginType.Administrator, AuthenticationType = AuthenticationType.WindowsAuthenticated, DomainLoginName = technician.DomainUser };
    }

    /// <summary>
    /// The reason a refused sign-in gives: the code of the error that the sign-in wraps.
    /// </summary>
    private static SecurityErrorCode Refusal(Func<SecurityCredentials> signIn) {
      AuthenticationException refused = Assert.Throws<AuthenticationException>(() => signIn());
      // IsAssignableFrom fails the test unless the inner exception is a SecurityException. Its
      // Code is then cast to SecurityErrorCode.
      return (SecurityErrorCode)Assert.IsAssignableFrom<SecurityException>(refused.InnerException).Code;
    }
    #endregion
  }
}
