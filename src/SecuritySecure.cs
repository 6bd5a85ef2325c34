/*
 * Wraps one ClientSecurityImpl and exposes its authentication, authorization, permission lookup,
 * role management and database password operations by passing each call and its arguments straight
 * through and returning the impl's result unchanged. The wrapper adds no checks or state of its
 * own beyond the impl reference. Its lifecycle methods decide when the impl is told about
 * disposal, reinitialisation, registration and release. Dispose clears the reference, so after it
 * only the guarded lifecycle methods remain callable; the forwarding methods would dereference
 * null.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using BrariVan.Core;
using BrariVan.Core.Credential;
using BrariVan.Core.DAO;
using BrariVan.Core.DataAccess;
using BrariVan.Core.Security;
using BrariVan.Core.BOM.Administration;

using BrariVan.Framework.Component;

namespace BrariVan.Core.Security.ClientSecurityImpl {
  #region SecuritySecure
  /// <summary>
  /// With Just My Code enabled, the debugger treats this class as non-user code, so stepping goes
  /// past the wrapper and does not stop inside it.
  /// </summary>
  [DebuggerNonUserCode]
  internal sealed class SecuritySecure : ISecuritySecureDelegator, IDisposable {

    /// <summary>
    /// Set once by the constructor and set to null by Dispose; only OnReinit, OnRegister, OnRelease
    /// and Dispose check it for null before use.
    /// </summary>
    private ClientSecurityImpl impl;

    /// <summary>
    /// No null check is made here, so passing null defers the failure to the first forwarded call.
    /// </summary>
    internal SecuritySecure(ClientSecurityImpl impl) {
      this.impl = impl;
    }

    [DebuggerNonUserCode]
    public SecurityCredentials Authenticate(LoginInfo loginInformation) {
      // The three Authenticate overloads are chosen by the static type of the argument, and each
      // reaches the impl overload with the same parameter type.
      return impl.Authenticate(loginInformation);
    }

    [DebuggerNonUserCode]
    public SecurityCredentials Authenticate(ComponentName componentName) {
      return impl.Authenticate(componentName);
    }

    [DebuggerNonUserCode]
    public SecurityCredentials Authenticate(TestName testName) {
      return impl.Authenticate(testName);
    }

    [DebuggerNonUserCode]
    public bool IsValidLoginNameAndPassword(LoginInfo loginInformation) {
      return impl.IsValidLoginNameAndPassword(loginInformation);
    }

    [DebuggerNonUserCode]
    public void ValidateLoginInformation(LoginInfo loginInformation) {
      impl.ValidateLoginInformation(loginInformation);
    }

    [DebuggerNonUserCode]
    public void InvalidateCredentials(SecurityCredentials credentials) {
      impl.InvalidateCredentials(credentials);
    }

    [DebuggerNonUserCode]
    public void AuthorizeSystemAccess(SecurityCredentials credentials) {
      impl.AuthorizeSystemAccess(credentials);
    }

    [DebuggerNonUserCode]
    public bool IsAuthorizedSystemAccess(SecurityCredentials credentials) {
      return impl.IsAuthorizedSystemAccess(credentials);
    }

    [DebuggerNonUserCode]
    public bool IsAuthorized(
        SecurityCredentials credentials,
        SecurableOperation operation,
        SecurableOperationPermission desiredPermission) {

      return impl.IsAuthorized(credentials, operation, desiredPermission);
    }

    [DebuggerNonUserCode]
    public bool IsAuthorized(
        SecurityCredentials credentials,
        SecurableData data,
        SecurableDataPermission desiredPermission) {

      return impl.IsAuthorized(credentials, data, desiredPermission);
    }

    [DebuggerNonUserCode]
    public void Authorize(
        SecurityCredentials credentials,
        SecurableOperation operation,
        SecurableOperationPermission desiredPermission) {

      impl.Authorize(credentials, operation, desiredPermission);
    }

    [DebuggerNonUserCode]
    public void Authorize(
        SecurityCredentials credentials,
        SecurableData data,
        SecurableDataPermission desiredPermission) {

      impl.Authorize(credentials, data, desiredPermission);
    }

    [DebuggerNonUserCode]
    public SecurableOperationPermission GetPermissions(
        SecurityCredentials credentials,
        SecurableOperation operation) {

      return impl.GetPermissions(credentials, operation);
    }

    [DebuggerNonUserCode]
    public SecurableDataPermission GetPermissions(
        SecurityCredentials credentials,
        SecurableData data) {

      return impl.GetPermissions(credentials, data);
    }

    /// <summary>
    /// The batch overloads return whatever dictionary the impl builds for the supplied sequence;
    /// nothing is enumerated or copied here.
    /// </summary>
    [DebuggerNonUserCode]
    public SecurableOperationPermissionDictionary GetPermissions(
        SecurityCredentials credentials,
        IEnumerable<SecurableOperation> operations) {

      return impl.GetPermissions(credentials, operations);
    }

    [DebuggerNonUserCode]
    public SecurableDataPermissionDictionary GetPermissions(
        SecurityCredentials credentials,
        IEnumerable<SecurableData> data) {

      return impl.GetPermissions(credentials, data);
    }

    [DebuggerNonUserCode]
    public void RegisterSecurableOperations(
        IEnumerable<SecurableOperation> operations) {

      impl.RegisterSecurableOperations(operations);
    }

    [DebuggerNonUserCode]
    public SecurableOperationCollection GetRegisteredSecurableOperations() {
      return impl.GetRegisteredSecurableOperations();
    }

    /// <summary>
    /// The caller's DBSession is passed through as is; this wrapper neither opens, commits nor
    /// closes it.
    /// </summary>
    [DebuggerNonUserCode]
    public void AddRole(
        DBSession dbSession,
        SecurityCredentials credentials,
        SecurityRole role) {

      impl.AddRole(dbSession, credentials, role);
    }

    [DebuggerNonUserCode]
    public SecurityRole GetRoleForPolicy(
        Policy policy) {

      return impl.GetRoleForPolicy(policy);
    }

    [DebuggerNonUserCode]
    public void DeleteRole(
        DBSession dbSession,
        SecurityCredentials credentials,
        SecurityRole role) {

      impl.DeleteRole(dbSession, credentials, role);
    }

    [DebuggerNonUserCode]
    public SecurityRole GetRole(
        DBSession dbSession,
        SecurityCredentials credentials,
        int roleId) {

      return impl.GetRole(dbSession, credentials, roleId);
    }

    [DebuggerNonUserCode]
    public void UpdateRole(
        DBSession dbSession,
        SecurityCredentials credentials,
        SecurityRole role) {

      impl.UpdateRole(dbSession, credentials, role);
    }

    [DebuggerNonUserCode]
    public bool IsAdministrator(SecurityCredentials credentials) {
      return impl.IsAdministrator(credentials);
    }

    [DebuggerNonUserCode]
    public bool IsAdministrator(LoginInfo loginInformation) {
      return impl.IsAdministrator(loginInformation);
    }

    [DebuggerNonUserCode]
    public SecurityRoleDictionary GetRolesForCredentials(
        SecurityCredentials credentials) {

      return impl.GetRolesForCredentials(credentials);
    }

    [DebuggerNonUserCode]
    public void ChangeDatabasePassword(
        SecurityCredentials credentials,
        ConnectionInformation connectionInfo,
        string newPassword) {

      impl.ChangeDatabasePassword(credentials, connectionInfo, newPassword);
    }


    /// <summary>
    /// Unlike the other forwarding members this one carries no DebuggerNonUserCode attribute, so
    /// the debugger can stop in it; like them, it has no null guard.
    /// </summary>
    public InstanceInformation GetInstanceInformation() {
      return impl.GetInstanceInformation();
    }

    /// <summary>
    /// Clears the impl reference but only notifies the impl when it was created as a singleton.
    /// </summary>
    public void Dispose() {
      if (impl != null) {

        // For any creation strategy other than Singleton the impl's OnDispose is not called here,
        // only the reference is dropped.
        if (impl.CreationStrategyType == InstanceCreationStrategyType.Singleton) {
          impl.OnDispose();
        }

        // Once null, a second Dispose or OnDispose skips the whole block, so a singleton impl
        // receives OnDispose at most once through this wrapper.
        impl = null;
      }
    }

    /// <summary>
    /// The init data is ignored and the impl is not notified.
    /// </summary>
    public void OnInit(object initData) {
    }

    public void OnReinit(object initData) {
      if (impl != null) {
        impl.OnReinit(initData);
      }
    }

    public void OnRegister() {
      if (impl != null) {
        impl.OnRegister();
      }
    }

    /// <summary>
    /// Routing through Dispose gives both entry points the same singleton check and the same
    /// one-time behaviour.
    /// </summary>
    public void OnDispose() {
      Dispose();
    }

    /// <summary>
    /// Unlike Dispose, release leaves the impl reference in place, so forwarding calls still reach
    /// the impl afterwards.
    /// </summary>
    public void OnRelease() {
      if (impl != null) {
        impl.OnRelease();
      }
    }
  }
  #endregion
}
