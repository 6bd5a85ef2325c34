// The start: does the platform's part (seeds the database stand-in, takes the component from its
// factory), then signs a technician in, shows what the component says of them and signs out.
// Usage: dotnet run --project example [loginName password]
using System;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Core.Security;
using BrariVan.Utility.Encryption;

namespace BrariVan.Example {
  internal static class Program {
    /// <summary>
    /// An 8.0 security tree for the Administrators policy. It grants Global/ADMINISTRATION in
    /// application BrariVan!, which has the same application, domain and name as
    /// SecuritySecurableOperations.Administrator. It also sets flag value 1, which is View in
    /// SecurableDataPermission, on department Payroll.
    /// </summary>
    private const string AdministratorsTree =
      "<securityRole version=\"8.0\" name=\"Administrators\" description=\"Run the platform\">" +
      "<application name=\"BrariVan!\">" +
      "<module name=\"Global\"><operation name=\"ADMINISTRATION\" permission=\"OperationGranted\" /></module>" +
      "<secureData><dataValue type=\"Department\" value=\"Payroll\" permissionFlags=\"1\" /></secureData>" +
      "</application></securityRole>";

    /// <summary>
    /// Returns 0 after a full sign-in and sign-out, and 1 when sign-in is refused.
    /// </summary>
    private static int Main(string[] args) {
      // With no arguments the login is ada with password ada-secret, the technician that Seed
      // stores; one argument replaces only the login name.
      string loginName = args.Length > 0 ? args[0] : "ada";
      string password = args.Length > 1 ? args[1] : "ada-secret";
      Seed();

      // The using block disposes the component on both exits, including the early return of 1.
      using (Security security = SecurityFactory.GetInstance()) {
        LoginInfo login = new LoginInfo { LoginType = LoginType.Administrator, LoginName = loginName, LoginPassword = password };
        SecurityCredentials credentials;
        try {
          // A SecurityException, or a subclass such as AuthenticationException, is printed and
          // ends the run before any later query.
          credentials = security.Authenticate(login);
        }
        catch (SecurityException e) {
          Console.WriteLine("Sign-in refused: " + e.Message);
          return 1;
        }
        Console.WriteLine("Login valid: " + security.IsValidLoginNameAndPassword(login));
        Console.WriteLine("Principal: " + credentials.PrincipalName);
        Console.WriteLine("Administrator: " + security.IsAdministrator(credentials));
        Console.WriteLine("Roles: " + string.Join(", ", security.GetRolesForCredentials(credentials).Keys));
        // This freshly built key falls in the default application BrariVan!, the application named
        // in the tree, and compares equal to a stored key by application, field and name.
        Console.WriteLine("Department Payroll: " + security.GetPermissions(credentials, new SecurableData(SecureDataField.Department, "Payroll")));
        security.InvalidateCredentials(credentials);
        Console.WriteLine("Signed out.");
      }
      return 0;
    }

    /// <summary>
    /// The default policy (id 1), an administrators' policy and one technician in it.
    /// </summary>
    private static void Seed() {
      Policy defaultPolicy = new Policy { Name = "Default", Description = "Default policy", SecurityTreeXml = string.Empty };
      Policy administrators = new Policy { Name = "Administrators", Description = "Run the platform", SecurityTreeXml = AdministratorsTree };
      // Only the hash of the password is stored, while Main passes the plain text in LoginInfo.
      Technician technician = new Technician { Name = "Ada Lovelace", Login = "ada", Password = ComponentEncryption.Hash("ada-secret") };
      administrators.Technicians.Add(technician);
      using (DataAccess dataAccess = DataAccessFactory.GetInstance()) {
        DBSession session = dataAccess.OpenSystemSession(null);
        dataAccess.CreateObject(session, defaultPolicy);
        dataAccess.CreateObject(session, administrators);
        dataAccess.CreateObject(session, technician);
        dataAccess.CloseSession(session);
      }
    }
  }
}
