/*
 * Defines the contract of the secured implementation and a default interceptor that forwards to
 * it. ISecuritySecureDelegator mirrors Security's domain methods and its component hooks.
 * SecurityInterceptor holds one in SecureDelegator and, for each domain method and for OnRegister,
 * OnDispose and OnRelease, calls the same method with the same arguments and returns its result
 * unchanged. A subclass overrides single methods to add checks or change arguments, and can call
 * the base method to keep forwarding. The interceptor has no method for GetInstanceInformation or
 * OnReinit, and its OnInit does not forward.
 */
using System.Collections.Generic;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.Component;

namespace BrariVan.Core.Security {
  /// <summary>
  /// The Secured Implementation That An Interceptor Hands Every Call To
  /// </summary>
  public interface ISecuritySecureDelegator {
    /// <summary>
    /// Each signature matches the Security method of the same name.
    /// </summary>
    SecurityCredentials Authenticate(LoginInfo loginInformation);
    SecurityCredentials Authenticate(ComponentName componentName);
    SecurityCredentials Authenticate(TestName testName);
    bool IsValidLoginNameAndPassword(LoginInfo loginInformation);
    void ValidateLoginInformation(LoginInfo loginInformation);
    void InvalidateCredentials(SecurityCredentials credentials);
    void AuthorizeSystemAccess(SecurityCredentials credentials);
    bool IsAuthorizedSystemAccess(SecurityCredentials credentials);
    bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission);
    bool IsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission);
    void Authorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission);
    void Authorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission);
    SecurableOperationPermission GetPermissions(SecurityCredentials credentials, SecurableOperation operation);
    SecurableDataPermission GetPermissions(SecurityCredentials credentials, SecurableData data);
    SecurableOperationPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations);
    SecurableDataPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data);
    void RegisterSecurableOperations(IEnumerable<SecurableOperation> operations);
    SecurableOperationCollection GetRegisteredSecurableOperations();
    void AddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    SecurityRole GetRoleForPolicy(Policy policy);
    void DeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    SecurityRole GetRole(DBSession dbSession, SecurityCredentials credentials, int roleId);
    void UpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role);
    bool IsAdministrator(SecurityCredentials credentials);
    bool IsAdministrator(LoginInfo loginInformation);
    SecurityRoleDictionary GetRolesForCredentials(SecurityCredentials credentials);
    void ChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword);
    /// <summary>
    /// The component hooks follow; Security's Host, Port, Observer and Dispose have no counterpart
    /// here.
    /// </summary>
    InstanceInformation GetInstanceInformation();
    void OnInit(object initData);
    void OnReinit(object initData);
    void OnRegister();
    void OnDispose();
    void OnRelease();
  } // ISecuritySecureDelegator

  /// <summary>
  /// The Default Interceptor: Hands Every Call On To <see cref="SecureDelegator"/>. An Interceptor
  /// Class Named In The Settings Derives From It And Overrides What It Needs.
  /// </summary>
  public class SecurityInterceptor {
    /// <summary>
    /// The Secured Implementation
    /// </summary>
    public virtual ISecuritySecureDelegator SecureDelegator { get; set; }

    /// <summary>
    /// Called Before The Delegator Is Set
    /// </summary>
    public virtual void OnInit(object initData) {
    } // OnInit(object)

    /// <summary>
    /// Until SecureDelegator is assigned it holds null, so this and every other forwarding method
    /// throw NullReferenceException; set it before the first call.
    /// </summary>
    public virtual SecurityCredentials Authenticate(LoginInfo loginInformation) {
      // Nothing here catches exceptions, so any exception from the delegator reaches the caller
      // unchanged.
      return SecureDelegator.Authenticate(loginInformation);
    }

    public virtual SecurityCredentials Authenticate(ComponentName componentName) {
      return SecureDelegator.Authenticate(componentName);
    }

    public virtual SecurityCredentials Authenticate(TestName testName) {
      return SecureDelegator.Authenticate(testName);
    }

    /// <summary>
    /// A subclass that overrides this and not ValidateLoginInformation changes only the bool check;
    /// both forward the same LoginInfo.
    /// </summary>
    public virtual bool IsValidLoginNameAndPassword(LoginInfo loginInformation) {
      return SecureDelegator.IsValidLoginNameAndPassword(loginInformation);
    }

    public virtual void ValidateLoginInformation(LoginInfo loginInformation) {
      SecureDelegator.ValidateLoginInformation(loginInformation);
    }

    /// <summary>
    /// Sign-out is forwarded as is; an override that omits the base call stops the call from
    /// reaching the delegator.
    /// </summary>
    public virtual void InvalidateCredentials(SecurityCredentials credentials) {
      SecureDelegator.InvalidateCredentials(credentials);
    }

    public virtual void AuthorizeSystemAccess(SecurityCredentials credentials) {
      SecureDelegator.AuthorizeSystemAccess(credentials);
    }

    public virtual bool IsAuthorizedSystemAccess(SecurityCredentials credentials) {
      return SecureDelegator.IsAuthorizedSystemAccess(credentials);
    }

    /// <summary>
    /// Operation and data checks are separate overloads, so an interceptor that vets every
    /// authorization check overrides both, and the two Authorize overloads too.
    /// </summary>
    public virtual bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
      return SecureDelegator.IsAuthorized(credentials, operation, desiredPermission);
    }

    public virtual bool IsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
      return SecureDelegator.IsAuthorized(credentials, data, desiredPermission);
    }

    public virtual void Authorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
      SecureDelegator.Authorize(credentials, operation, desiredPermission);
    }

    public virtual void Authorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
      SecureDelegator.Authorize(credentials, data, desiredPermission);
    }

    /// <summary>
    /// Returns the delegator's value untouched; a subclass that narrows permissions can mask the
    /// result here. For data, for example, masking All (15) with View gives View (1).
    /// </summary>
    public virtual SecurableOperationPermission GetPermissions(SecurityCredentials credentials, SecurableOperation operation) {
      return SecureDelegator.GetPermissions(credentials, operation);
    }

    public virtual SecurableDataPermission GetPermissions(SecurityCredentials credentials, SecurableData data) {
      return SecureDelegator.GetPermissions(credentials, data);
    }

    /// <summary>
    /// The enumerable is passed on without being read, so a one-pass sequence is still whole when
    /// the delegator gets it.
    /// </summary>
    public virtual SecurableOperationPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations) {
      return SecureDelegator.GetPermissions(credentials, operations);
    }

    public virtual SecurableDataPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data) {
      return SecureDelegator.GetPermissions(credentials, data);
    }

    /// <summary>
    /// Registration goes straight through; an override can add or filter operations before the
    /// delegator sees them.
    /// </summary>
    public virtual void RegisterSecurableOperations(IEnumerable<SecurableOperation> operations) {
      SecureDelegator.RegisterSecurableOperations(operations);
    }

    /// <summary>
    /// The read-only collection from the delegator is returned as it is.
    /// </summary>
    public virtual SecurableOperationCollection GetRegisteredSecurableOperations() {
      return SecureDelegator.GetRegisteredSecurableOperations();
    }

    /// <summary>
    /// Role methods pass the caller's DBSession along; the interceptor neither opens nor closes it.
    /// </summary>
    public virtual void AddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      SecureDelegator.AddRole(dbSession, credentials, role);
    }

    /// <summary>
    /// This is the only role lookup that takes no session or credentials.
    /// </summary>
    public virtual SecurityRole GetRoleForPolicy(Policy policy) {
      return SecureDelegator.GetRoleForPolicy(policy);
    }

    public virtual void DeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      SecureDelegator.DeleteRole(dbSession, credentials, role);
    }

    /// <summary>
    /// The role id is passed unchanged, and a zero or unknown id is left to the delegator.
    /// </summary>
    public virtual SecurityRole GetRole(DBSession dbSession, SecurityCredentials credentials, int roleId) {
      return SecureDelegator.GetRole(dbSession, credentials, roleId);
    }

    public virtual void UpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      SecureDelegator.UpdateRole(dbSession, credentials, role);
    }

    /// <summary>
    /// The credentials and LoginInfo overloads forward separately, so overriding one leaves the
    /// other untouched.
    /// </summary>
    public virtual bool IsAdministrator(SecurityCredentials credentials) {
      return SecureDelegator.IsAdministrator(credentials);
    }

    public virtual bool IsAdministrator(LoginInfo loginInformation) {
      return SecureDelegator.IsAdministrator(loginInformation);
    }

    public virtual SecurityRoleDictionary GetRolesForCredentials(SecurityCredentials credentials) {
      return SecureDelegator.GetRolesForCredentials(credentials);
    }

    /// <summary>
    /// The new password is forwarded as given.
    /// </summary>
    public virtual void ChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword) {
      SecureDelegator.ChangeDatabasePassword(credentials, connectionInfo, newPassword);
    }

    /// <summary>
    /// These three forward like the domain methods, so the delegator must already be set when the
    /// component is registered, disposed or released.
    /// </summary>
    public virtual void OnRegister() {
      SecureDelegator.OnRegister();
    }

    public virtual void OnDispose() {
      SecureDelegator.OnDispose();
    }

    public virtual void OnRelease() {
      SecureDelegator.OnRelease();
    }
  } // SecurityInterceptor
}
