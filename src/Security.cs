/*
 * Declares the abstract Security component and the way callers get one. SecurityFactory builds a
 * ClientSecurityImpl.SecurityLocal, calls OnInit(null) on it and returns it, so each GetInstance
 * call yields a new, initialised instance that the caller owns and disposes. The category string
 * "Security" in ServiceLoggingCategory is the key under which both Configuration and
 * ConfigurationManager.DeploymentSpec look up settings. Both getters call the configuration reader
 * on every access, and nothing is cached here.
 */
using System;
using System.Collections.Generic;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.Component;

namespace BrariVan.Core.Security {
  #region Security
  /// <summary>
  /// The Security component: authentication, authorization, roles and the database password.
  /// Callers obtain it from <see cref="SecurityFactory.GetInstance"/>.
  /// </summary>
  public abstract class Security : IDisposable {
    #region Configuration
    /// <summary>
    /// Logging Category Of The Security Service
    /// </summary>
    public static readonly string ServiceLoggingCategory = "Security";

    /// <summary>
    /// The Security Parameters Of The Settings File, Read Afresh On Each Access
    /// </summary>
    public static ConfigurationSection Configuration {
      get { return RampComponentConfiguration.GetComponentConfigurationSection(ServiceLoggingCategory); }
    } // Configuration
    #endregion
    #region Authentication
    /// <summary>
    /// Program treats a SecurityException from this overload as a refused sign-in.
    /// </summary>
    public abstract SecurityCredentials Authenticate(LoginInfo loginInformation);
    public abstract SecurityCredentials Authenticate(ComponentName componentName);
    public abstract SecurityCredentials Authenticate(TestName testName);
    /// <summary>
    /// Answers with a bool, whereas ValidateLoginInformation returns nothing; both take the same
    /// LoginInfo.
    /// </summary>
    public abstract bool IsValidLoginNameAndPassword(LoginInfo loginInformation);
    public abstract void ValidateLoginInformation(LoginInfo loginInformation);
    /// <summary>
    /// Program calls this to sign out before the using block disposes the component.
    /// </summary>
    public abstract void InvalidateCredentials(SecurityCredentials credentials);
    #endregion
    #region Authorization
    public abstract void AuthorizeSystemAccess(SecurityCredentials credentials);
    public abstract bool IsAuthorizedSystemAccess(SecurityCredentials credentials);
    /// <summary>
    /// IsAuthorized answers as a bool; the Authorize pair below takes the same arguments and
    /// returns nothing.
    /// </summary>
    public abstract bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission);
    public abstract bool IsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission);
    public abstract void Authorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission);
    public abstract void Authorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission);
    /// <summary>
    /// Operation results are OperationDenied (0) or OperationGranted (1). Deny, Allow and Execute
    /// share those values, so comparing against any of the names gives the same answer.
    /// </summary>
    public abstract SecurableOperationPermission GetPermissions(SecurityCredentials credentials, SecurableOperation operation);
    public abstract SecurableDataPermission GetPermissions(SecurityCredentials credentials, SecurableData data);
    /// <summary>
    /// The enumerable overloads return dictionaries keyed by SecurableOperation or SecurableData.
    /// These keys compare by application, domain or field, and name, so a newly built key such as
    /// Program's Department/Payroll finds its entry.
    /// </summary>
    public abstract SecurableOperationPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations);
    public abstract SecurableDataPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data);
    public abstract void RegisterSecurableOperations(IEnumerable<SecurableOperation> operations);
    public abstract SecurableOperationCollection GetRegisteredSecurableOperations();
    /// <summary>
    /// Program passes the credentials from Authenticate; the LoginInfo overload takes the sign-in
    /// input instead.
    /// </summary>
    public abstract bool IsAdministrator(SecurityCredentials credentials);
    public abstract bool IsAdministrator(LoginInfo loginInformation);
    #endregion
    #region Roles
    /// <summary>
    /// Role changes take a DBSession from DataAccess and the acting credentials; GetRoleForPolicy
    /// needs neither.
    /// </summary>
    public abstract void AddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    public abstract SecurityRole GetRoleForPolicy(Policy policy);
    public abstract void DeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    public abstract SecurityRole GetRole(DBSession dbSession, SecurityCredentials credentials, int roleId);
    public abstract void UpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    /// <summary>
    /// Returns roles keyed by name; Program prints only the keys.
    /// </summary>
    public abstract SecurityRoleDictionary GetRolesForCredentials(SecurityCredentials credentials);
    public abstract void ChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword);
    #endregion
    #region Component
    /// <summary>
    /// Pre- And Post-Operation Behaviours Around Every Call
    /// </summary>
    public abstract AbstractSecurityObserver Observer { get; set; }
    public abstract string Host { get; set; }
    public abstract int Port { get; set; }
    public abstract InstanceInformation GetInstanceInformation();
    /// <summary>
    /// Called by the using statement that owns the instance from GetInstance.
    /// </summary>
    public abstract void Dispose();
    /// <summary>
    /// The factory calls this with null before handing out the instance.
    /// </summary>
    public abstract void OnInit(object initData);
    public abstract void OnReinit(object initData);
    public abstract void OnRegister();
    public abstract void OnDispose();
    public abstract void OnRelease();
    #endregion
  } // Security
  #endregion
  #region SecurityFactory
  /// <summary>
  /// Gives Callers The Security Component
  /// </summary>
  public static class SecurityFactory {
    /// <summary>
    /// A New Initialised Local Security Component
    /// </summary>
    /// <returns>Security</returns>
    public static Security GetInstance() {
      // Always the local implementation, and each call builds a new one.
      Security security = new ClientSecurityImpl.SecurityLocal();
      // OnInit runs here, so callers receive the component already initialised.
      security.OnInit(null);
      return security;
    } // GetInstance()
  } // SecurityFactory
  #endregion
  #region ConfigurationManager
  /// <summary>
  /// The Security Deployment Of The Settings File
  /// </summary>
  internal static class ConfigurationManager {
    /// <summary>
    /// Looked up under the same category as Configuration.
    /// </summary>
    public static ComponentDeploymentSpec DeploymentSpec {
      get { return RampComponentConfiguration.GetComponentDeploymentSpec(Security.ServiceLoggingCategory); }
    } // DeploymentSpec
  } // ConfigurationManager
  #endregion
}
