using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Utility.Encryption;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrariVan.Core.Security.Tests {
  /// <summary>
  /// The settings the tests run with: the shipped file, with the test interceptor named and the
  /// given parameters changed. The deployment is read once per process, so the module
  /// initializer points BRARIVAN_CONFIG at these settings before the component is first used,
  /// and seeds the default policy (id 1).
  /// </summary>
  internal static class Settings {
    internal static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Security.config");

    [ModuleInitializer]
    internal static void Initialize() {
      Use();
      Db.Commit(new Policy { Name = "Default", Description = "Default policy", SecurityTreeXml = string.Empty });
    }

    /// <summary>
    /// Writes the test settings with the given parameter values and points BRARIVAN_CONFIG at them.
    /// </summary>
    internal static void Use(params (string Name, string Value)[] parameters) {
      XDocument settings = XDocument.Load(Shipped);
      XElement component = settings.Root.Element("component");
      component.Element("deployment").SetAttributeValue("interceptorClass", typeof(CountingInterceptor).AssemblyQualifiedName);
      foreach ((string name, string value) in parameters) {
        XElement parameter = settings.Descendants("parameter").First(p => (string)p.Attribute("name") == name);
        parameter.SetAttributeValue("value", value);
      } // foreach
      string path = Path.Combine(Path.GetTempPath(), "security-tests-" + Environment.ProcessId + ".config");
      settings.Save(path);
      Environment.SetEnvironmentVariable(RampComponentConfiguration.ConfigurationFileVariable, path);
    }

    /// <summary>
    /// Re-reads the settings into the running component.
    /// </summary>
    internal static void Reinit() {
      using (Security security = SecurityFactory.GetInstance()) {
        security.OnReinit(null);
      } // using
    }

    /// <summary>
    /// Runs <paramref name="test"/> with changed parameters, then goes back to the test settings.
    /// </summary>
    internal static void With(Action test, params (string Name, string Value)[] parameters) {
      Use(parameters);
      Reinit();
      try {
        test();
      }
      finally {
        Use();
        Reinit();
      } // try finally
    }
  }

  /// <summary>
  /// Seeds the database stand-in; every name is new, so tests do not meet each other's data.
  /// </summary>
  internal static class Db {
    internal const string Password = "s3cret";

    internal const string AdministratorTree =
      "<securityRole version=\"8.0\" name=\"Admins\" description=\"Admins\"><application name=\"BrariVan!\">" +
      "<module name=\"Global\"><operation name=\"ADMINISTRATION\" permission=\"OperationGranted\" /></module>" +
      "<module name=\"Tickets\"><operation name=\"Close\" permission=\"OperationDenied\" /></module>" +
      "<secureData><dataValue type=\"Department\" value=\"Payroll\" permissionFlags=\"1\" /></secureData>" +
      "</application></securityRole>";

    internal static string NewName(string prefix) {
      return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    internal static void Commit(params object[] objects) {
      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance()) {
        DBSession session = dataAccess.OpenSystemSession(null);
        foreach (object obj in objects) {
          dataAccess.CreateObject(session, obj);
        } // foreach
        dataAccess.CloseSession(session);
      } // using
    }

    internal static Policy Policy(string tree) {
      Policy policy = new Policy { Name = NewName("policy"), Description = "Test policy", SecurityTreeXml = tree };
      Commit(policy);
      return policy;
    }

    internal static Technician Technician(Policy policy, AuthorizationType type = AuthorizationType.Internal) {
      string login = NewName("tech");
      Technician technician = new Technician { Name = "Tech " + login, Login = login, Password = ComponentEncryption.Hash(Password),
        DomainUser = "DOMAIN\\" + login, AuthorizationType = type };
      policy.Technicians.Add(technician);
      Commit(technician);
      return technician;
    }

    internal static User User(AuthorizationType type = AuthorizationType.Internal) {
      string login = NewName("user");
      User user = new User { FullName = "User " + login, DomainUser = "DOMAIN\\" + login };
      user.SelfService.AuthorizationType = type;
      user.SelfService.AuthorizationInfo.Internal.UserName = login;
      user.SelfService.AuthorizationInfo.Internal.Password = ComponentEncryption.Hash(Password);
      Commit(user);
      return user;
    }

    internal static LoginInfo Login(Technician technician, string password = Password) {
      return new LoginInfo { LoginType = LoginType.Administrator, LoginName = technician.Login, LoginPassword = password };
    }

    /// <summary>
    /// An administrator signed in through the factory, with the component that signed it in.
    /// </summary>
    internal static SecurityCredentials SignInAdministrator(Security security) {
      return security.Authenticate(Login(Technician(Policy(AdministratorTree))));
    }

    internal static DBSession Session() {
      return DBSession.OpenNew(null).Connect();
    }

    internal static IList<T> Rows<T>(string property, object value) {
      using (DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance()) {
        DBSession session = dataAccess.OpenSystemSession(null);
        try {
          return dataAccess.RetrieveObjects(session, typeof(T), new List<object> { Utility.Filter.Parameter.Equal(property, value) }, null).Cast<T>().ToList();
        }
        finally {
          dataAccess.CloseSession(session, false);
        } // try finally
      } // using
    }
  }

  /// <summary>
  /// The interceptor the test settings name: counts sign-ins, then hands on.
  /// </summary>
  public class CountingInterceptor : SecurityInterceptor {
    public static int Authentications;

    public override SecurityCredentials Authenticate(LoginInfo loginInformation) {
      Authentications++;
      return base.Authenticate(loginInformation);
    }
  }

  /// <summary>
  /// An observer that records the hooks it sees.
  /// </summary>
  public class RecordingObserver : AbstractSecurityObserver {
    public readonly List<string> Hooks = new List<string>();

    public override void PreIsAuthorizedSystemAccess(SecurityCredentials credentials) {
      Hooks.Add("pre " + credentials.PrincipalName);
    }

    public override void PostIsAuthorizedSystemAccess(SecurityCredentials credentials) {
      Hooks.Add("post " + credentials.PrincipalName);
    }
  }
}
