/*
 * Gives each of the Security component's domain calls a pair of hooks, Pre and Post, whose
 * parameters match the Security method of the same name. Every hook body is empty, so a subclass
 * overrides only the hooks it needs and the rest stay no-ops. Post hooks take the same arguments
 * as their Pre partners and no result, so an observer cannot read a call's outcome through them.
 * Component calls such as OnInit, Dispose and GetInstanceInformation have no hooks.
 */
using System.Collections.Generic;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;

namespace BrariVan.Core.Security {
  /// <summary>
  /// Pre- And Post-Operation Behaviours Around The Component's Calls. Every Hook Does Nothing, So
  /// An Observer Overrides Only What It Needs.
  /// </summary>
  public abstract class AbstractSecurityObserver {
    /// <summary>
    /// Receives the raw sign-in input; for the trusted login types, LoginInfo.PrincipalName gives
    /// the impersonated login rather than LoginName.
    /// </summary>
    public virtual void PreAuthenticate(LoginInfo loginInformation) {
    }

    public virtual void PostAuthenticate(LoginInfo loginInformation) {
    }

    /// <summary>
    /// The ComponentName and TestName overloads cover component and test sign-ins, so an observer
    /// of all sign-ins overrides all three Pre hooks.
    /// </summary>
    public virtual void PreAuthenticate(ComponentName componentName) {
    }

    public virtual void PostAuthenticate(ComponentName componentName) {
    }

    public virtual void PreAuthenticate(TestName testName) {
    }

    public virtual void PostAuthenticate(TestName testName) {
    }

    /// <summary>
    /// Takes the same LoginInfo as the Authenticate hooks; the Post hook is not told whether the
    /// name and password matched.
    /// </summary>
    public virtual void PreIsValidLoginNameAndPassword(LoginInfo loginInformation) {
    }

    public virtual void PostIsValidLoginNameAndPassword(LoginInfo loginInformation) {
    }

    public virtual void PreValidateLoginInformation(LoginInfo loginInformation) {
    }

    public virtual void PostValidateLoginInformation(LoginInfo loginInformation) {
    }

    /// <summary>
    /// Receives the credentials being signed out, as Program does before disposing the component.
    /// </summary>
    public virtual void PreInvalidateCredentials(SecurityCredentials credentials) {
    }

    public virtual void PostInvalidateCredentials(SecurityCredentials credentials) {
    }

    public virtual void PreAuthorizeSystemAccess(SecurityCredentials credentials) {
    }

    public virtual void PostAuthorizeSystemAccess(SecurityCredentials credentials) {
    }

    public virtual void PreIsAuthorizedSystemAccess(SecurityCredentials credentials) {
    }

    public virtual void PostIsAuthorizedSystemAccess(SecurityCredentials credentials) {
    }

    /// <summary>
    /// Operation and data checks are separate overloads. The data form takes
    /// SecurableDataPermission flags, so a desired View | Modify arrives as 3.
    /// </summary>
    public virtual void PreIsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
    }

    public virtual void PostIsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
    }

    public virtual void PreIsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
    }

    public virtual void PostIsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
    }

    public virtual void PreAuthorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
    }

    public virtual void PostAuthorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
    }

    public virtual void PreAuthorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
    }

    public virtual void PostAuthorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
    }

    /// <summary>
    /// There are four GetPermissions overloads: one operation, one datum, and an enumeration of
    /// each. An observer that must see every permission query overrides all eight hooks.
    /// </summary>
    public virtual void PreGetPermissions(SecurityCredentials credentials, SecurableOperation operation) {
    }

    public virtual void PostGetPermissions(SecurityCredentials credentials, SecurableOperation operation) {
    }

    public virtual void PreGetPermissions(SecurityCredentials credentials, SecurableData data) {
    }

    public virtual void PostGetPermissions(SecurityCredentials credentials, SecurableData data) {
    }

    /// <summary>
    /// The enumerable arrives as the caller passed it; if it is a one-pass sequence, enumerating it
    /// in a hook can leave nothing for any later reader.
    /// </summary>
    public virtual void PreGetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations) {
    }

    public virtual void PostGetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations) {
    }

    public virtual void PreGetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data) {
    }

    public virtual void PostGetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data) {
    }

    /// <summary>
    /// Receives the operations about to be registered; SecuritySecurableOperations.Operations lists
    /// the component's own one, Global/ADMINISTRATION.
    /// </summary>
    public virtual void PreRegisterSecurableOperations(IEnumerable<SecurableOperation> operations) {
    }

    public virtual void PostRegisterSecurableOperations(IEnumerable<SecurableOperation> operations) {
    }

    public virtual void PreGetRegisteredSecurableOperations() {
    }

    public virtual void PostGetRegisteredSecurableOperations() {
    }

    /// <summary>
    /// Role hooks other than GetRoleForPolicy receive the DBSession and the caller's credentials;
    /// the GetRole hooks get only the id, not the role found.
    /// </summary>
    public virtual void PreAddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    public virtual void PostAddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    /// <summary>
    /// Takes only the policy; no session or credentials reach this pair.
    /// </summary>
    public virtual void PreGetRoleForPolicy(Policy policy) {
    }

    public virtual void PostGetRoleForPolicy(Policy policy) {
    }

    public virtual void PreDeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    public virtual void PostDeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    public virtual void PreGetRole(DBSession dbSession, SecurityCredentials credentials, int roleId) {
    }

    public virtual void PostGetRole(DBSession dbSession, SecurityCredentials credentials, int roleId) {
    }

    public virtual void PreUpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    public virtual void PostUpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
    }

    /// <summary>
    /// IsAdministrator has two overloads, by credentials or by raw LoginInfo, and each has its own
    /// pair of hooks.
    /// </summary>
    public virtual void PreIsAdministrator(SecurityCredentials credentials) {
    }

    public virtual void PostIsAdministrator(SecurityCredentials credentials) {
    }

    public virtual void PreIsAdministrator(LoginInfo loginInformation) {
    }

    public virtual void PostIsAdministrator(LoginInfo loginInformation) {
    }

    public virtual void PreGetRolesForCredentials(SecurityCredentials credentials) {
    }

    public virtual void PostGetRolesForCredentials(SecurityCredentials credentials) {
    }

    /// <summary>
    /// Receives the new password as the caller passed it, together with the connection it is meant
    /// for.
    /// </summary>
    public virtual void PreChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword) {
    }

    public virtual void PostChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword) {
    }
  } // AbstractSecurityObserver
}
