using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Core.DAO;
using BrariVan.Core.DAO.Administration;
using BrariVan.Core.DataAccess;
using BrariVan.Core.Security;
using BrariVan.Utility.Common;
using BrariVan.Utility.Common.Logging;
using BrariVan.Utility.Encryption;
using BrariVan.Framework.Component;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Filter;


namespace BrariVan.Core.Security.ClientSecurityImpl {
#region Internal Class ClientSecurityImpl
  /// <summary>
  /// Client Security Implementation
  /// </summary>
  internal sealed class ClientSecurityImpl : Security {
    #region Constants
    /// <summary>
    /// Config Param To Enable/Disable Checking of Credentials
    /// </summary>
    private static readonly string _enableSecurityCredentialsConfigParam = "enableSecurityCredentials";

    /// <summary>
    /// The Test Credentials Check
    /// </summary>
    private static readonly string EnableTestCredentialsConfigParam = "enableTestCredentials";

    /// <summary>
    /// Default Operation Permission
    /// </summary>
    private const string _defaultOperationPermissionName = "defaultOperationPermission";

    private const string TechnicianWindowsAuthenticationEnabledConfigParam = "technicianWindowsAuthenticationEnabled";
    #endregion
    #region Private Static Constants
    /// <summary>
    /// Technician Login Field Name
    /// </summary>
    private const string _technicianLoginFieldName = "Login";

    /// <summary>
    /// Session Management Name
    /// </summary>
    private static readonly string _sessionManagementName = "SessionManagement";
    /// <summary>
    /// Session Management Credentials Class Name
    /// </summary>
    private static readonly string _sessionManagementCredentialsClassName = "SessionManagementComponentCredentials";
    /// <summary>
    /// Session Management Namespace
    /// </summary>
    private static readonly string _sessionManagementNamespace = "BrariVan.Core.SessionManagement.ClientSessionManagementImpl";

    /// <summary>
    /// Security Component Name
    /// </summary>
    private static readonly string _securityName = "Security";
    /// <summary>
    /// Security Credentials Class Name
    /// </summary>
    private static readonly string _securityCredentialsClassName = "SecurityComponentCredentials";
    /// <summary>
    /// Security Namespace
    /// </summary>
    private static string _securityNamespace = typeof(ClientSecurityImpl).Namespace;

    /// <summary>
    /// BOM Test Name
    /// </summary>
    private static readonly string _BOMTestName = "Test-BOMTest";

    /// <summary>
    /// Administration Operation
    /// </summary>
    private static readonly string _administrationDomainName = "Global";
    /// <summary>
    /// Administration Operation
    /// </summary>
    private static readonly string _administrationOperationName = "ADMINISTRATION";

    /// <summary>
    /// DB PASSWORD SQL
    /// </summary>
    private static readonly string ChangeDBPasswordSQL = "EXEC sp_password @old = @oldPassword, @new = @newPassword";

    /// <summary>
    /// Default Policy Id
    /// </summary>
    private const int _defaultPolicyId = 1;

    /// <summary>
    /// Default Data Permission
    /// </summary>
    private const string _defaultDataPermissionName = "defaultDataPermission";
    #endregion
    #region Member variables
    /// <summary>
    /// The Test Credentials Check
    /// </summary>
    private bool _isTestCredentialsEnabled = false;

    /// <summary>
    /// Enable Security Credentials
    /// </summary>
    private bool _isSecurityCredentialsEnabled = true;

    /// <summary>
    /// Default Data Permission
    /// </summary>
    private SecurableDataPermission _defaultDataPermission = SecurableDataPermission.All;

    /// <summary>
    /// Default Operation Permission
    /// </summary>
    private SecurableOperationPermission _defaultOperationPermission = SecurableOperationPermission.Execute;

    /// <summary>
    /// Security Profile List
    /// </summary>
    private ProfileDictionary _profiles;

    /// <summary>
    /// Registered Operations
    /// </summary>
    private List<SecurableOperation> _registeredOperations;

    /// <summary>
    /// Registered Operations
    /// </summary>
    private SecurableOperationCollection _readOnlyRegisteredOperations;

    /// <summary>
    /// Default Policy
    /// </summary>
    private Policy _defaultPolicy = null;

    /// <summary>
    /// Session The Default Policy Was Loaded In
    /// </summary>
    private DBSession _defaultPolicySession = null;

    /// <summary>
    /// Flag For Globally Enabling/Disabling Windows Authentication For Technicians.
    /// </summary>
    private bool _technicianWindowsAuthenticationEnabled = true;
    #endregion
    #region Public Functions
    #region Authentication
    #region IsValidLoginNameAndPassword
    /// <summary>
    /// Is Valid Login Name And Password?
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Succeeded</returns>
    public override bool IsValidLoginNameAndPassword(LoginInfo loginInformation) {
      // Make Sure That Security Credentials Are Enabled
      if (!_isSecurityCredentialsEnabled) {
        return true;
      }

      // Valid Login Information?
      return IsValidLoginInformation(loginInformation);
    } // IsValidLoginNameAndPassword()
    #endregion
    #region ValidateLoginInformation
    /// <summary>
    /// Validate Login Information
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <exception cref="AuthenticationException">AuthenticationException</exception>
    public override void ValidateLoginInformation(LoginInfo loginInformation) {
      // Make Sure That Security Credentials Are Enabled
      if (!_isSecurityCredentialsEnabled) {
        return;
      }

      // Valid Login Information?
      if (!IsValidLoginNameAndPassword(loginInformation)) {
        // Get Login Information
        String loginName = "null";
        // Null login information is reported with the texts "null" for both name and type.
        String loginType = "null";
        if (loginInformation != null) {
          loginName = loginInformation.LoginName;
          loginType = loginInformation.LoginType.ToString();
        } // if

        // Only a false result reaches here. Exceptions thrown by the login checks pass through
        // unchanged.
        throw new AuthenticationException(SecurityErrorCode.InvalidLoginInformation, loginName, loginType);
      } // if
    } // ValidateLoginInformation()
    #endregion
    #region Authenticate
    /// <summary>
    /// Authenticate
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Security Credentials</returns>
    /// <exception cref="AuthenticationException">AuthenticationException</exception>
    public override SecurityCredentials Authenticate(LoginInfo loginInformation) {
      // Any failure, including a throw from the login checks, is rewrapped as an invalid-login
      // AuthenticationException, with the original kept as the inner exception.
      try {
        // Create Login Credentials
        return CreateLoginCredentials(loginInformation);
      }
      catch (Exception e) {
        // Get Login Information
        String loginName = "null";
        String loginType = "null";
        if (loginInformation != null) {
          loginName = loginInformation.LoginName;
          loginType = loginInformation.LoginType.ToString();
        } // if

        throw new AuthenticationException(e, SecurityErrorCode.InvalidLoginInformation, loginName, loginType);
      }
    } // Authenticate(LoginInfo)

    /// <summary>
    /// Authenticate Component
    /// </summary>
    /// <param name="componentName">Component Name</param>
    /// <returns>Credentials</returns>
    /// <exception cref="AuthenticationException">AuthenticationException</exception>
    public override SecurityCredentials Authenticate(ComponentName componentName) {
      // Invalid Credentials
      if (componentName == null) {
        throw new InvalidCredentialsException();
      } // if

      // Authenticate The Component Login
      AuthenticateComponent(componentName);
      try {
        // The first component that passes the password check creates the cached credentials and
        // their profile. After that, the same instance is returned for every component name that
        // passes the check, and no new profile is created.
        if (_authenticatedComponentCredentials == null) {
          // Create Credentials
          _authenticatedComponentCredentials = new ComponentCredentials(componentName.Name);

          // Create A Profile Entry For This Entity
          CreateSecurityProfile(_authenticatedComponentCredentials, null, null, null);
        } // if

        // Return Credentials
        return _authenticatedComponentCredentials;
      }
      catch (Exception e) {
        // Clearing the cache on failure makes the next call build the credentials and profile
        // again instead of returning a half-set-up object.
        _authenticatedComponentCredentials = null;

        throw new AuthenticationException(e, SecurityErrorCode.InvalidSystemComponentLogin, componentName.Name);
      } // catch
    } // Authenticate(ComponentName)

    /// <summary>
    /// Authenticate Test - For Development Of Test Component Only
    /// </summary>
    /// <param name="testName">Test Name</param>
    /// <returns>Credentials</returns>
    /// <exception cref="AuthenticationException">AuthenticationException</exception>
    public override SecurityCredentials Authenticate(TestName testName) {
      try {
        // Invalid Credentials
        if (testName == null) {
          throw new InvalidCredentialsException();
        } // if

        // Test Disabled
        if (!_isTestCredentialsEnabled) {
          // This throw is caught below, so callers see InvalidLoginInformation with this exception
          // as the inner one.
          throw new AuthenticationException(SecurityErrorCode.TestCredentialsAuthenticationNotSupported);
        } // if

        // Create Credentials
        SecurityCredentials credentials = new ClientCredentials(testName.Name, testName.Name);

        // Create A Profile Entry For This Entity
        CreateSecurityProfile(credentials, null, testName.OperationPermissions, testName.DataPermissions);
 
        // Return Credentials
        return credentials;
      }
      catch (Exception e) {
        // Get Name
        String name = "null";
        // The test name's own name is reported only when the argument itself was not null.
        if (testName != null) {
          name = testName.Name;
        } // if

        // A null test name is reported as "null", and the login type is always given as "test".
        throw new AuthenticationException(e, SecurityErrorCode.InvalidLoginInformation, name, "test");
      } // catch
    } // Authenticate(TestName)
    #endregion
    #endregion
    #region Authorization
    #region Authorize
    /// <summary>
    /// Authorize
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="operation">Operation</param>
    /// <param name="desiredPermission">Desired Permission</param>
    /// <exception cref="AuthorizationException"></exception>
    public override void Authorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
      // Is Credentials Checking Enabled?  If Not Operation Is Allowed
      if (!_isSecurityCredentialsEnabled) {
        // When checking is off, this returns before any argument check, so null credentials or
        // operations are accepted.
        return;
      } // if

      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Operation
      if (operation == null) {
        throw new ArgumentNullException();        
      } // if

      // Check Permission
      if (!IsAuthorized(credentials, operation, desiredPermission)) {
        throw new AuthorizationException();
      }
    } // Authorize(SecurityCredentials, SecurableOperation, SecurableOperationPermission)

    /// <summary>
    /// Authorize
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="data">Data</param>
    /// <param name="desiredPermission">Desired Permission</param>
    /// <exception cref="AuthorizationException"></exception>
    public override void Authorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
      // Is Credentials Checking Enabled?  If Not Operation Is Allowed
      if (!_isSecurityCredentialsEnabled) {
        return;
      } // if

      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Data
      if (data == null) {
        throw new ArgumentNullException();
      } // if

      // Check Permission
      if (!IsAuthorized(credentials, data, desiredPermission)) {
        throw new AuthorizationException();
      } // if
    } // Authorize(SecurityCredentials, SecurableData, SecurableDataPermission)
    #endregion
    #region IsAuthorized
    /// <summary>
    /// Is Authorized
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="operation">Operation</param>
    /// <param name="desiredPermission">Desired Permission</param>
    /// <returns>Authorized</returns>
    /// <exception cref="InvalidCredentialsException">InvalidCredentialsException</exception>
    public override bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission) {
      // If Credentials Checking Is Disabled Allow Operation
      if (!_isSecurityCredentialsEnabled) {
        // When checking is disabled, null arguments are allowed, and no profile lookup takes
        // place.
        return true;
      } // if

      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Operation
      if (operation == null) {
        throw new ArgumentNullException();
      } // if

      // Lookup Profile
      SecurityProfile profile = _profiles[credentials];

      // Get Default Operation Permissions
      SecurableOperationPermission defaultPermission;
      // A registered operation carries its own default permission. Any other operation falls back
      // to the configured default, which is Execute unless configuration sets it.
      int index = _registeredOperations.IndexOf(operation);
      if (index > -1) {
        defaultPermission = _registeredOperations[index].DefaultPermission;
      } 
      else {
        defaultPermission = _defaultOperationPermission; 
      } // if

      // Check Authorization
      return profile.IsAuthorized(operation, desiredPermission, defaultPermission);
    } // IsAuthorized(SecurityCredentials, SecurableOperation, SecurableOperationPermission)
    /// <summary>
    /// Is Authorized
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="data">Data</param>
    /// <param name="desiredPermission">Desired Permission</param>
    /// <returns>Authorized</returns>
    /// <exception cref="InvalidCredentialsException">InvalidCredentialsException</exception>
    public override bool IsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission) {
      // If Credentials Checking Is Disabled Allow Operation
      if (!_isSecurityCredentialsEnabled) {
        // When checking is disabled, data access is granted before any argument check.
        return true;
      } // if

      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Data
      if (data == null) {
        throw new ArgumentNullException();
      } // if

      // Lookup Profile
      SecurityProfile profile = _profiles[credentials];

      // Check Authorization
      return profile.IsAuthorized(data, desiredPermission, _defaultDataPermission);
    } // IsAuthorized(SecurityCredentials, SecurableData, SecurableDataPermission)
    #endregion
    #region System Credentials
    #region IsAuthorizedSystemAccess
    /// <summary>
    /// Is Authorized System Access?
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns>Succeeded</returns>    
    public override bool IsAuthorizedSystemAccess(SecurityCredentials credentials) {
      // If Credentials Checking Is Disabled Allow Operation
      if (!_isSecurityCredentialsEnabled) {
        return true;
      } // if
      
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Only Security And NHibernate Credentials Are Allowed
      if (CredentialsAreAllowedSystemAccess(credentials)) {
        return true;
      } // if

      return false;
    } // IsAuthorizedSystemAccess(SecurityCredentials)
    #endregion
    #region AuthorizeSystemAccess
    /// <summary>
    /// Authorize System Access
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <exception cref="InvalidCredentialsException">InvalidCredentialsException</exception>
    /// <exception cref="ArgumentNullException">ArgumentNullException</exception>
    public override void AuthorizeSystemAccess(SecurityCredentials credentials) {
      // Is Credentials Checking Enabled?  If Not Operation Is Allowed
      if (!_isSecurityCredentialsEnabled) {
        return;
      } // if
      
      // Invalid Credentials
      if ((credentials == null) || (!IsAuthorizedSystemAccess(credentials))) {
        // Null and disallowed credentials are reported the same way, as
        // InvalidCredentialsException.
        throw new InvalidCredentialsException();
      } // if
    } // AuthorizeSystemAccess(SecurityCredentials)
    #endregion
    #endregion
    #endregion
    #region Credentials
    #region InvalidateCredentials
    /// <summary>
    /// Invalidate Credentials
    /// </summary>
    /// <param name="credentials">Credentials</param>
    public override void InvalidateCredentials(SecurityCredentials credentials) {
      // Check If Credentials Are Null
      if (credentials == null) {
        return;
      } // if

      // Can Only Invalidate Client Credentials
      if (credentials is ComponentCredentials) {
        // Component credentials are never invalidated here, and their profiles stay in place.
        return;
      } // if

      // Get Security Profile
      SecurityProfile profile = null;
      if (_profiles.ContainsKey(credentials)) {
        profile = _profiles[credentials];
      }
      else {
        // Throw Invalid Credentials Exception
        throw new InvalidCredentialsException(SecurityErrorCode.InvalidCredentials, credentials.Token);
      } // if

      // Check If Profile Exist
      if (profile == null) {
        // Throw Invalid Credentials Exception
        throw new InvalidCredentialsException(SecurityErrorCode.InvalidCredentials, credentials.Token);
      } // if

      // The profile is invalidated before it is removed from the dictionary. Any failure in either
      // step is wrapped in SecurityException, so the entry may remain when invalidation throws.
      try {
        // Invalidate The Profile
        _profiles[credentials].Invalidate();

        // Remove Profile
        _profiles.Remove(credentials);
      }
      catch (Exception e) {
        // Wrap Exception
        throw new SecurityException(e);
      } // catch
    } // InvalidateCredentials(SecurityCredentials)
    #endregion
    #region GetRoleForPolicy
    /// <summary>
    /// Get Role For Policy
    /// </summary>
    /// <param name="policy">The Policy</param>
    /// <returns>Role</returns>
    public override SecurityRole GetRoleForPolicy(Policy policy) {
      // Build Dictionaries
      SecurableDataPermissionDictionary securableDataPermissions = SecurityTreeHelper.BuildSecurableDataPermissionDictionary(policy.SecurityTreeXml);
      SecurableOperationPermissionDictionary securableOperationsPermissions = SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(policy.SecurityTreeXml);

      // The role keeps the policy Id, which UpdateRole and GetRole use to find the policy again.
      // ToList gives the role its own list of technicians.
      SecurityRole role = new SecurityRole(policy.Name, policy.Description, policy.IsPublic, policy.Technicians.ToList(), securableOperationsPermissions, securableDataPermissions, policy.Id);

      return role;
    }

    public override SecurityRoleDictionary GetRolesForCredentials(SecurityCredentials credentials) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Make Sure That Security Credentials Are Enabled
      SecurityRoleDictionary returnVal = new SecurityRoleDictionary();
      // The null-credentials check runs even when checking is disabled. After that, the result is
      // empty and no profile is read.
      if (!_isSecurityCredentialsEnabled) {
        return returnVal;
      } // if

            // Find Profile
            SecurityProfile profile = _profiles[credentials];

            // Check If Profile Exist
            if (profile != null)
            {
                // Go Through And Add Roles
                foreach (SecurityRole role in profile.Roles.Values)
                {
                    // Roles are keyed by name in the result.
                    returnVal.Add(role.Name, role);
                } // foreach
            } // if

      return returnVal;
    }
    #endregion

    #region AddRole
    /// <summary>
    /// Add Role
    /// </summary>
    /// <param name="credentials">Security Credentials</param>
    /// <param name="role">Role To Add</param>
    public override void AddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Null Role
      if (role == null) {
        throw new SecurityException(SecurityErrorCode.NullSecurityRole, null);
      } // if

      // Check Rights
      if (!IsAdministrator(credentials)) {
				throw new AuthorizationException(SecurityErrorCode.NotAuthorized, null);
      } // if

      // Create Security Tree Xml
      String securityTreeXml = SecurityTreeHelper.BuildSecurityTreeXmlFromRole(role);

      // Create Policy
      Policy policy = new Policy();
      // A new policy is always created, even if a policy with this name already exists.
      policy.Name = role.Name;
      policy.Description = role.Description;
      policy.IsPublic = role.IsPublic;
      policy.SecurityTreeXml = securityTreeXml;

      // Move Users
      foreach (Technician technician in role.Technicians) {
        // The role's technicians are attached to the new policy before it is persisted in the
        // caller's session.
        policy.Technicians.Add(technician);
      } // foreach

      // Save Policy
      PolicyDAO.Instance().Persist(dbSession, policy);
    } // AddRole(SecurityCredentials, SecurityRole)
    #endregion
    #region UpdateRole
    /// <summary>
    /// Update Role
    /// </summary>
    /// <param name="dbSession"></param>
    /// <param name="credentials">The Security Credentials</param>
    /// <param name="role">The Role To Update</param>
    public override void UpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      // Null Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Null Role
      if (role == null) {
        throw new ArgumentNullException();
      } // if

      if(dbSession == null) {
        // Unlike AddRole and DeleteRole, this method rejects a null session explicitly.
        throw new ArgumentNullException("dbSession");
      } // if

      // Check Rights
      if (!IsAdministrator(credentials)) {
        throw new AuthorizationException(SecurityErrorCode.NotAuthorized, null);
      } // if

      // Get Policy By Id
      Policy policy = GetPolicyById(dbSession, role.Id);

      // Update Policy
      policy.Name = role.Name;
      policy.Description = role.Description;
      policy.IsPublic = role.IsPublic;

      // Build Security Tree Xml
      policy.SecurityTreeXml = SecurityTreeHelper.BuildSecurityTreeXmlFromRole(role);

      // Get Default Policy
      Policy defaultPolicy = GetDefaultPolicy(dbSession);

      // Move Users To Default Policy
      foreach (Technician technician in policy.Technicians) {
        // A technician currently on the policy but absent from the role is also placed on the
        // default policy. Membership is matched by Id.
        if (!TechnicianListHasTechnician(role.Technicians, technician)) {
          defaultPolicy.Technicians.Add(technician);
        } // if
      } // foreach
      // This loop must run after the loop above, because it adds to policy.Technicians. Running it
      // first would make newly added technicians look like current members when the other loop
      // checks them.
      foreach (Technician technician in role.Technicians) {
        if (!TechnicianListHasTechnician(policy.Technicians, technician)) {
          policy.Technicians.Add(technician);
        } // if
      } // foreach
    } // UpdateRole(SecurityCredentials, SecurityRole)
    #endregion
    #region GetRole
    /// <summary>
    /// Get Role
    /// </summary>
    /// <param name="credentials">Security Credentials</param>
    /// <param name="roleId">Role id To Get</param>
    public override SecurityRole GetRole(DBSession dbSession, SecurityCredentials credentials, Int32 roleId) {
      // Get Policy By Id
      Policy policy = GetPolicyById(dbSession, roleId);
      if (policy != null) {
        return GetRoleForPolicy(policy);
      }
      else {
        // A missing policy is reported as ApplicationException with the requested id. No
        // credentials check is made before the lookup.
        throw new System.ApplicationException(string.Format("No role for id={0}", roleId));
      } // if
    } // GetRole(SecurityCredentials, Int32)
    #endregion
    #region DeleteRole
    /// <summary>
    /// Delete Role
    /// </summary>
    /// <param name="credentials">Security Credentials</param>
    /// <param name="role">Role To Delete</param>
    public override void DeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Null Role
      if (role == null) {
        throw new ArgumentNullException();
      } // if

      // Check Rights
      if (!IsAdministrator(credentials)) {
				throw new AuthorizationException(SecurityErrorCode.NotAuthorized, null);
      } // if

      // Get Policy By Name
      Policy policy = GetPolicyByName(dbSession, role.Name);

      // Get Default Policy
      Policy defaultPolicy = GetDefaultPolicy(dbSession);

      // Move Users To Default Policy
      foreach (Technician technician in policy.Technicians) {
        // Technicians are moved to the default policy before the delete so that each of them still
        // has a policy once this one is gone.
        defaultPolicy.Technicians.Add(technician);
      } // foreach

      // Delete The Role
      PolicyDAO.Instance().Delete(dbSession, policy);
    } // DeleteRole(SecurityCredentials, SecurityRole)
    #endregion
    #endregion
    #region Operations
    #region RegisterSecurableOperations
    /// <summary>
    /// Register Securable Operations
    /// </summary>
    /// <param name="operations">IEnumerable Operations to register</param>
    public override void RegisterSecurableOperations(IEnumerable<SecurableOperation> operations) {
      // Null Operation
      if (operations == null) {
        return;
      } // if

      // Register Operations
      SecurableOperation registeredOperation;
      // Operations are added one at a time. When a duplicate throws, the operations before it in
      // the same call stay registered.
      foreach (SecurableOperation operation in operations) {
        // Find Operation
        registeredOperation = FindRegisteredOperation(operation);
        // Duplicates are detected with SecurableOperation.Equals, and the first registration of an
        // operation wins.
        if (registeredOperation == null) {
          // Save Operation
          _registeredOperations.Add(operation);
        }
        else {
          // Cannot Add Operation Twice
          throw new ApplicationException(String.Format("Operation cannot be added twice ({0})", operation));
        } // if
      } // foreach
    } // RegisterSecurableOperations(IEnumerable<SecurableOperation>)
    #endregion
    #region GetRegisteredSecurableOperations
    /// <summary>
    /// Get Registered Securable Operations
    /// </summary>
    /// <returns>Operations</returns>
    public override SecurableOperationCollection GetRegisteredSecurableOperations() {
      return _readOnlyRegisteredOperations;
    } // GetRegisteredSecurableOperations()
    #endregion
    #region GetPermissions
    /// <summary>
    /// Get Permissions
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="operation">Operation</param>
    /// <returns>SecurableOperationsPermissionsDictionary</returns>
    public override SecurableOperationPermission GetPermissions(SecurityCredentials credentials, SecurableOperation operation) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Operation
      if (operation == null) {
        throw new ArgumentNullException();    
      } // if

      // Get Profile
      SecurityProfile profile = _profiles[credentials];

      // Get Default Operation Permissions
      SecurableOperationPermission defaultPermission;
      int index = _registeredOperations.IndexOf(operation);
      if (index > -1) {
        defaultPermission = _registeredOperations[index].DefaultPermission;
      }
      else {
        defaultPermission = _defaultOperationPermission;
      } // if

      // Return Permissions
      return profile.GetPermissions(operation, defaultPermission);
    } // GetPermissions(SecurityCredentials, SecurableOperation)

    /// <summary>
    /// Get Permissions
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="data">Data</param>
    /// <returns>SecurableOperationsPermissionsDictionary</returns>
    public override SecurableDataPermission GetPermissions(SecurityCredentials credentials, SecurableData data) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Data
      if (data == null) {
        throw new ArgumentNullException();
      } // if

      // Get Profile
      SecurityProfile profile = _profiles[credentials];

      // Return Permissions
      return profile.GetPermissions(data, _defaultDataPermission);
    } // GetPermissions(SecurityCredentials, SecurableData)

    /// <summary>
    /// Get Permissions
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="operations">IEnumerable Operations</param>
    /// <returns>Dictionary of Operations to Access Rights</returns>
    public override SecurableOperationPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableOperation> operations) {
      // Invalid Credentials
      if (credentials == null) {
        throw new InvalidCredentialsException();
      } // if
      
      // Invalid Operation
      if (operations == null) {
        throw new ArgumentNullException();
      } // if

      // Get Profile
      SecurityProfile profile = _profiles[credentials];
      // Unlike IsAuthorized, these overloads do not consult the credentials-enabled flag. They
      // always look up the profile.
      if (profile == null) {
        throw new InvalidCredentialsException();
      } // if

      // Create Permission List
      SecurableOperationPermissionDictionary permissions = new SecurableOperationPermissionDictionary();

      // Loop On All Operations
      SecurableOperationPermission defaultPermission;
      int index;
      SecurableOperationPermission permission;
      foreach (SecurableOperation operation in operations) {
        // Get Default Operation Permissions
        index = _registeredOperations.IndexOf(operation);
        if (index > -1) {
          defaultPermission = _registeredOperations[index].DefaultPermission;
        }
        else {
          defaultPermission = _defaultOperationPermission;
        } // if

        // Get Permissions
        permission = profile.GetPermissions(operation, defaultPermission);
 
        // Add Permission To Dictionary
        permissions[operation] = permission;
      } // foreach

      // Return Permissions
      return permissions;
    } // GetPermissions(SecurityCredentials, IEnumerable<SecurableOperation>)

    /// <summary>
    /// Get Permissions
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="data">IEnumerable Operations</param>
    /// <returns>Dictionary of Data to Access Rights</returns>
    public override SecurableDataPermissionDictionary GetPermissions(SecurityCredentials credentials, IEnumerable<SecurableData> data) {
      // Invalid Credentials
      if( credentials == null) {
        throw new InvalidCredentialsException();
      } // if

      // Invalid Operation
      if (data == null) {
        throw new ArgumentNullException();
      } // if

      // Get Profile
      SecurityProfile profile = _profiles[credentials];
      if (profile == null) {
        throw new InvalidCredentialsException();
      } // if

      // Create Permission List
      SecurableDataPermissionDictionary permissions = new SecurableDataPermissionDictionary();

      // Loop On All Operations
      SecurableDataPermission permission;
      foreach (SecurableData operation in data) {
        // Get Permissions
        permission = profile.GetPermissions(operation, _defaultDataPermission);

        // Add Permission To Dictionary
        permissions[operation] = permission;
      } // foreach

      // Return Permissions
      return permissions;
    } // GetPermissions(SecurityCredentials, IEnumerable<SecurableData>)
    #endregion
    #endregion
    #region Miscellaneous
    #region IsAdministrator
    /// <summary>
    /// Is Administrator
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns>Administrator</returns>
    public override bool IsAdministrator(SecurityCredentials credentials) {
      // This depends on the caller's profile, so it needs credentials issued by Authenticate. When
      // checking is disabled, it is true for everyone.
      return IsAuthorized(credentials, SecuritySecurableOperations.Administrator, SecurableOperationPermission.Execute);
    } // IsAdministrator(SecurityCredentials)

    /// <summary>
    /// Is Administrator
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Administrator</returns>
    public override bool IsAdministrator(LoginInfo loginInformation) {
      // Get Technician
      Technician technician = GetTechnicianByLoginName(loginInformation.LoginName);

      // Unknown Login Is No Administrator
      if (technician == null) {
        // This variant reads the technician's policy tree directly, so it works for a login that
        // has no profile yet.
        return false;
      } // if

      // Get Operation Permissions Dictionary
      SecurableOperationPermissionDictionary permissions = SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(technician.Policy.SecurityTreeXml);

      // Find Administrator Operation
      SecurableOperation administratorOperation = null;
      foreach (SecurableOperation operation in permissions.Keys) {
        // The domain and operation names are compared ignoring case.
        if (String.Compare(operation.Domain, _administrationDomainName, true) == 0 && String.Compare(operation.Name, _administrationOperationName, true) == 0) {
          administratorOperation = operation;
          break;
        } // if
      } // foreach

      // Check If Operation Found
      if (administratorOperation != null) {
        // Get Permission
        SecurableOperationPermission permission = permissions[administratorOperation];
        // Only a permission exactly equal to Execute counts. Any other value, or no administrator
        // entry in the tree, means not an administrator.
        if (permission == SecurableOperationPermission.Execute) {
          return true;
        } // if
      } // if

      // Not An Administrator
      return false;
    } // IsAdministrator(LoginInfo)
    #endregion
    #region ChangeDatabasePassword
    /// <summary>
    /// Change Database Password
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="connectionInfo">Connection Information</param>
    /// <param name="newPassword">New Password</param>
    public override void ChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, String newPassword) {
      // Only Administrators Can Perform Operation
      Authorize(credentials, SecuritySecurableOperations.Administrator, SecurableOperationPermission.Execute);

      // Validate Parameters
      ValueUtility.AssertNotNullObject("connectionInfo", connectionInfo);
      // The current password must be present because it is passed as the old password, and a new
      // password must be given.
      ValueUtility.AssertNotEmptyOrNullString("connectionInfo.User", connectionInfo.User);
      ValueUtility.AssertNotEmptyOrNullString("password", connectionInfo.Password);
      ValueUtility.AssertNotEmptyOrNullString("newPassword", newPassword);

      // Get Connection String
      String connectionString = connectionInfo.ConnectionString;
      ValueUtility.AssertNotEmptyOrNullString("connectionInfo.ConnectionString", connectionString);

      // Every failure, including an unsupported dialect, is logged and rethrown as
      // PasswordChangeError for this user.
      try {
        // Get Change Password SQL
        String dbChangePasswordSql = GetDataBaseChangePasswordSQL();

        // Get Connection
        using (BrariVan.Core.DataAccess.DataAccess dataAccess = DataAccessFactory.GetInstance()) {
          // Get Connection
          using (IDbConnection connection = dataAccess.GetConnection(connectionString)) {
            // Create Command
            using (IDbCommand command = connection.CreateCommand()) {
              // Open Connection
              connection.Open();
              try {
                // Change Password
                command.CommandText = dbChangePasswordSql;
                command.CommandType = CommandType.Text;

                // Pass Passwords As Parameters
                IDbDataParameter oldPasswordParameter = command.CreateParameter();
                // Both passwords travel only as parameters, so the command text holds the
                // parameter names and no password values.
                oldPasswordParameter.ParameterName = "@oldPassword";
                oldPasswordParameter.Value = connectionInfo.Password;
                command.Parameters.Add(oldPasswordParameter);
                IDbDataParameter newPasswordParameter = command.CreateParameter();
                newPasswordParameter.ParameterName = "@newPassword";
                newPasswordParameter.Value = newPassword;
                command.Parameters.Add(newPasswordParameter);

                // The change runs against the connection string supplied by the caller, not
                // against the application's session.
                command.ExecuteNonQuery();

                // Log Password Change
                if (Log.IsDebugLoggingEnabled) {
                  // This logs only after the statement succeeds. The logged text is the
                  // parameterised SQL.
                  Log.Debug("Executing password change SQL: " + dbChangePasswordSql);
                } // if
              }
              finally{
                // Close Connection
                connection.Close();
              } // try catch finally
            } // using
          } // using
        } // using
      }
      catch (Exception e) {
        // Log Error
        Log.Error(ErrorUtility.GetExceptionReport(e));

        // Wrap Exception
        throw new SecurityException(e, SecurityErrorCode.PasswordChangeError, connectionInfo.User);
      } // try catch
    } // ChangeDatabasePassword(SecurityCredentials, ConnectionInformation, String)
    #endregion
    #region ChangeDatabasePasswordSql
    /// <summary>
    /// Change Database Password SQL For The Configured Dialect
    /// </summary>
    /// <value>SQL</value>
    private String ChangeDatabasePasswordSql {
      get {
        if (DatabaseDialectHelper.NhibernateConfiguration.IsSQLServerDialect) {
          return ChangeDBPasswordSQL;
        } // if

        // Dialect Not Supported
        Log.Error("Unsupported database dialect.");
        throw new DataAccessException(ErrorCode.ConfigurationError);
      } // get
    } // ChangeDatabasePasswordSql
    #endregion
    #region GetDataBaseChangePasswordSQL
    /// <summary>
    /// Get Database Change Password SQL
    /// </summary>
    /// <returns>SQL</returns>
    private String GetDataBaseChangePasswordSQL() {
      // Only the SQL Server dialect is supported. Any other dialect raises ConfigurationError, and
      // the property checks the dialect again.
      if (DatabaseDialectHelper.NhibernateConfiguration.IsSQLServerDialect) {
        return ChangeDatabasePasswordSql;
      } // if

      // Dialect Not Supported
      Log.Error("Unsupported database dialect.");
      throw new DataAccessException(ErrorCode.ConfigurationError);
    } // GetDataBaseChangePasswordSQL()
    #endregion
    #endregion
    #endregion
    #region Component Interface
    #region OnInit
    public override void OnInit(object initData) {
      // Check If Client Security Has Already Been Initialized
      if (_isInitialized) {
        // This makes repeated OnInit calls no-ops. OnReinit clears the flag first so that the full
        // setup runs again.
        return;
      } // if

      // Get Configuration Parameter:  Enable Security Credentials
      StringConfigurationParameter stringParam = Security.Configuration.GetStringParameter(_enableSecurityCredentialsConfigParam);
      String enableSecurityCredentialsVal;
      if (stringParam != null) {
        // Get Value
        enableSecurityCredentialsVal = stringParam.Value.ToLower();
  
        // Only the exact text "false", in any letter case, turns credential checking off. Any
        // other value or a missing parameter leaves it on.
        if (enableSecurityCredentialsVal.Equals("false")) {
          _isSecurityCredentialsEnabled = false;

          // Log That Security Credentials Are Disabled
          Log.Warn("*** Use of Security Credentials Disabled ***");
        } // if
      } // if

      // Get Configuration Parameter EnableTestCredentials
      StringConfigurationParameter enableTestCredentialsVal = Security.Configuration.GetStringParameter(EnableTestCredentialsConfigParam);
      String enableTestCredentialsValStr;
      if (enableTestCredentialsVal != null) {
        // Get Value
        enableTestCredentialsValStr = enableTestCredentialsVal.Value.ToLower();

        // Only "true", in any letter case, enables test credentials. Every other value leaves them
        // disabled.
        if (enableTestCredentialsValStr.Equals("true")) {
          _isTestCredentialsEnabled = true;

          // Log That Test Credentials Are Enabled
          Log.Warn("*** Use of Test Credentials Enabled ***");
        } // if
      } // if

      // Get Configuration Parameter : Technician Windows Authentication Enabled
      StringConfigurationParameter technicianWindowsAuthenticationEnabledVal = Security.Configuration.GetStringParameter(TechnicianWindowsAuthenticationEnabledConfigParam);
      String technicianWindowsAuthenticationEnabledValStr;
      if (technicianWindowsAuthenticationEnabledVal != null) {
        // Get Value
        technicianWindowsAuthenticationEnabledValStr = technicianWindowsAuthenticationEnabledVal.Value.ToLower();

        // The value is compared after lower-casing. Only "false" disables Windows authentication
        // for technicians, and any other present value enables it. When the parameter is absent,
        // the previous value is kept, which is true on first start.
        if (technicianWindowsAuthenticationEnabledValStr.Equals("false")) {
          _technicianWindowsAuthenticationEnabled = false;

          // Log That Security Credentials Are Disabled
          Log.Warn("*** Technician Windows Authentication Disabled ***");
        }
        else {
          _technicianWindowsAuthenticationEnabled = true;

          // Log That Security Credentials Are Disabled
          Log.Debug("*** Technician Windows Authentication Enabled ***");
        }
      } // if

      // Get Configuration Parameter: Default Operation Permission
      IntegerConfigurationParameter intParam = (IntegerConfigurationParameter)Security.Configuration.GetParameter(_defaultOperationPermissionName);
      if (intParam != null) {
        // The integer is cast straight to the enum with no range check, so any stored number is
        // accepted. A parameter of another type makes the cast throw InvalidCastException. When
        // the parameter is absent on a reinit, the value from the previous init is kept.
        _defaultOperationPermission = (SecurableOperationPermission)intParam.Value;
      } // if

      // Get Configuration Parameter: Default Data Permission
      intParam = (IntegerConfigurationParameter)Security.Configuration.GetParameter(_defaultDataPermissionName);
      if (intParam != null) {
        _defaultDataPermission = (SecurableDataPermission)intParam.Value;
      } // if

      // Create The Profile List And Register Operations
      _profiles = new ProfileDictionary();
      // The operation list must be new before RegisterSecuritySecurableOperations runs, because
      // registering an operation that is already present throws. Reusing the old list would make
      // every reinitialisation fail.
      _registeredOperations = new List<SecurableOperation>();
      _readOnlyRegisteredOperations = new SecurableOperationCollection(_registeredOperations);
      RegisterSecuritySecurableOperations();

      _isInitialized = true;      
    }// OnInit(Object)

    /// <summary>
    /// On Reinit
    /// </summary>
    /// <param name="initData">The data to init the component with; it semantics is specific to the component and is therefore unknown to and not enforced by BrariVanFramework.</param>
    public override void OnReinit(object initData)
    {
      // Log Reinit
      Log.InfoForce(Security.ServiceLoggingCategory, "Reinitializing Security Service...");

      // Reset Is Initialized 
      _isInitialized = false;

      // Back To The Defaults That OnInit Only Ever Switches One Way
      _isSecurityCredentialsEnabled = true;
      // OnInit only ever turns credentials off and test credentials on. Without this reset, a
      // configuration changed back to the defaults would be ignored on reinit.
      _isTestCredentialsEnabled = false;

      // Security Key Read Again From The Settings
      _securityComponentCredentials = null;

      // Invoke Normal Init
      OnInit(initData);
    } // OnReinit(object)

    /// <summary>
    /// On Register
    /// </summary>
    public override void OnRegister() {
    } // OnRegister()

    /// <summary>
    /// On Dispose
    /// </summary>
    public override void OnDispose() {
    } // OnDispose()

    /// <summary>
    /// On Release
    /// </summary>
    public override void OnRelease() {
    } // OnRelease()
    #endregion
    #endregion
    #region Remote Component Properties and Methods
    /// <summary>
    /// Remote Protocol
    /// </summary>
    /// <value>Remote Protocol</value>
    public override AbstractSecurityObserver Observer {
      [System.Diagnostics.DebuggerNonUserCode()]
      get { 
        // The observer is only stored and returned here.
        return _observer;
      } // get
      [System.Diagnostics.DebuggerNonUserCode()]
      set { 
        _observer = value;
      } // set
    } // Observer

    /// <summary>
    /// Host Name Or Address
    /// </summary>
    /// <value>Host Name</value>
    public override String Host {
      [System.Diagnostics.DebuggerNonUserCode()]
      get { return "N/A";}
      [System.Diagnostics.DebuggerNonUserCode()]
      set { ; }
    } // Host
    
    /// <summary>
    /// Remote Port
    /// </summary>
    /// <value>Port</value>
    [System.Diagnostics.DebuggerNonUserCode()]
    public override int Port {
      [System.Diagnostics.DebuggerNonUserCode()]
      get { return -1; }
      [System.Diagnostics.DebuggerNonUserCode()]
      set { ; }
    } // Port
    #endregion CRITICAL - BEGIN Internal Functions
    #region Internal Functions
    #region GetComponentCredentials
    /// <summary>
    /// Gets Component Credentials
    /// </summary>
    /// <returns>ComponentCredentials</returns>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal SecurityCredentials GetComponentCredentials() {
      // Check If Already Generated Component Credentials
      if (_generatedComponentCredentials != null) {
        // Return Existing Component Credentials
        return _generatedComponentCredentials;
      } // if

      // Create Component Name
      ComponentName componentName = CreateComponentName();

      // Authenticate Component
      using (Security security = SecurityFactory.GetInstance()) {
        // The component's own credentials come from a fresh Security instance's
        // Authenticate(ComponentName). The result is kept for every later database lookup, so only
        // the first lookup pays for authentication.
        _generatedComponentCredentials = security.Authenticate(componentName);
      } // using

      // Return Component Credentials
      return _generatedComponentCredentials;
    } // GetComponentCredentials()
    #endregion
    #region GetClientCredentialsFromContext
    /// <summary>
    /// Get Client Credentials From Context
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal SecurityCredentials GetClientCredentialsFromContext() {
      // Credentials are tied to the current thread id, and every access to the shared map holds
      // this lock. An entry stays until RemoveClientCredentialsFromContext runs on that same
      // thread.
      lock (ContextMapLock) {
        // Get Thread Information
        int threadId = SystemUtility.CurrentThreadId;

        // Look Up
        if (ThreadingContextMap.ContainsKey(threadId)) {
          // When the thread has no entry this does not return null; the exception below is thrown.
          return ThreadingContextMap[threadId];
        } //if 

        // Throw No Credentials Found
        throw new CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
      } //lock
    } // GetClientCredentialsFromContext()
    #endregion
    #region SetClientCredentialsInContext
    /// <summary>
    /// Set Client Credentials In Context
    /// </summary>
    /// <param name="credentials">Credentials To Add</param>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal void SetClientCredentialsInContext(SecurityCredentials credentials) {
      lock(ContextMapLock) {
        // Get Thread Information
        int threadId = SystemUtility.CurrentThreadId;

        // Remove Existing Credentials
        if (ThreadingContextMap.ContainsKey(threadId)) {
          // A thread keeps at most one set of credentials, and setting new ones replaces the old.
          ThreadingContextMap.Remove(threadId);
        } // if

        // Set Context Information
        ThreadingContextMap[threadId] = credentials;
      } //lock
    } // SetClientCredentialsInContext(SecurityCredentials)
    #endregion
    #region RemoveClientCredentialsFromContext
    /// <summary>
    /// Remove Client Credentials From Context
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode()]
    internal void RemoveClientCredentialsFromContext() {
      lock (ContextMapLock) {
        // Get Thread Information
        int threadId = SystemUtility.CurrentThreadId;

        // Remove Existing Credentials
        if (ThreadingContextMap.ContainsKey(threadId)) {
          ThreadingContextMap.Remove(threadId);
        } // if
      } //lock
    } // RemoveClientCredentialsFromContext()
    #endregion
    #region CreateComponentName
    /// <summary>
    /// Create Component Name
    /// </summary>
    /// <returns>Component Name</returns>
    [System.Diagnostics.DebuggerNonUserCode()]
    private ComponentName CreateComponentName() {
      // Create Name
      String componentName = _securityName;

      // Create Component Password
      String componentPassword = ComponentEncryption.CreateComponentPassword(componentName);

      // Create Component Name
      ComponentName componentInfo = new ComponentName(componentName, componentPassword);

      // Return Component
      return componentInfo;
    } // CreateComponentName()
    #endregion
    #endregion CRITICAL - END Internal Functions
    #region Component Instance Creation Strategy
    public InstanceCreationStrategyType CreationStrategyType {
      get { return _creationStrategyType; }
      internal set { _creationStrategyType = value; }
    } // CreationStrategyType
    #endregion
    #region Private Functions
    #region GetInstanceInformation
    /// <summary>
    /// Get Instance Information
    /// </summary>
    /// <returns>Information</returns>
    public override InstanceInformation GetInstanceInformation() {
      // No instance information is provided, so callers receive null.
      return null;
    } // GetInstanceInformation()
    #endregion
    #region Dispose
    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
    } // Dispose()
    #endregion
    #region CreateLoginCredentials
    /// <summary>
    /// Create Login Credentials
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Credentials</returns>
    private SecurityCredentials CreateLoginCredentials(LoginInfo loginInformation) {
      // Null Login Information
      if (loginInformation == null) {
        // Throw Exception
        throw new AuthenticationException(SecurityErrorCode.InvalidLoginInformation, "null", "null");
      } // if

      // Authentication Failed
      bool isAuthenticationFailed = false;

      // Security Credentials
      SecurityCredentials credentials = null;

      // Evaluate Login
      switch (loginInformation.LoginType)
      {
        case LoginType.Administrator:
        case LoginType.TrustedAdministrator:
          // Login Type Specified:
          //  technician login type - Verify The Password Is Correct And The Technician Is Allowed To Login

          // Get Technician
          Technician technician = null;
          if (loginInformation.LoginType == LoginType.Administrator) {
            if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
              // Windows technician logins are looked up by DomainLoginName. Password logins are
              // looked up by LoginName.
              technician = GetTechnicianByDomainUser(loginInformation.DomainLoginName);
            }
            else {
              technician = GetTechnicianByLoginName(loginInformation.LoginName);
            } // if
          }
          else {
            // A trusted administrator is looked up by the impersonated login, not by LoginName.
            technician = GetTechnicianByLoginName(loginInformation.ImpersonationLoginName);
          } // if

          // Valid Technician Login?
          if (!IsValidTechnicianLogin(technician, loginInformation)) {
            // Authentication Failed
            isAuthenticationFailed = true;
          }
          else {
            // Create Login Credentials
            credentials = new ClientCredentials(loginInformation.PrincipalName, technician.Name);

            // Only Profile If Not Grant Full Rights
            if (_isSecurityCredentialsEnabled) {
              // Create A Profile Entry For This Profile
              if (loginInformation.GrantFullRights) {
                // GrantFullRights gives a profile without the technician's policy.
                CreateSecurityProfile(credentials, null, null, null);
              } // if
              else {
                CreateSecurityProfile(credentials, technician.Policy, null, null);
              } // if
            }
            else {
              // When checking is disabled, the technician's policy is never loaded into the
              // profile.
              CreateSecurityProfile(credentials, null, null, null);
            } // if
          } // if

          break;
        case LoginType.User:
        case LoginType.TrustedUser:
          // Login Type Specified:
          //  user login type - Verify The Password Is Correct And The User Is Allowed To Login

          // Get User
          User user = null;
          if (loginInformation.LoginType == LoginType.User) {
            if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
              // User Windows logins are looked up by LoginName, not by DomainLoginName as for
              // technicians.
              user = GetUserByDomainUser(loginInformation.LoginName);
            }
            else {
              user = GetUserByLoginName(loginInformation.LoginName);
            } // if
          }
          else {
            user = GetUserByLoginName(loginInformation.ImpersonationLoginName);
          } // if

          // Valid User Login?
          if (!IsValidUserLogin(user, loginInformation)) {
            // Authentication Failed
            isAuthenticationFailed = true;
          }
          else {
            // Create Login Credentials
            credentials = new ClientCredentials(loginInformation.PrincipalName, user.FullName);

            // Create A Profile Entry For This Profile
            CreateSecurityProfile(credentials, null, null, null);
          } // if
          break;
        case LoginType.Component:
          // Login Type Specified:
          //  component login type - Verify The Password Is Correct

          // Check If Password For Component Is Valid
          if (!ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword)) {
            // Authentication Failed
            isAuthenticationFailed = true;
          }
          else {
            // Create Login Credentials
            credentials = new ClientCredentials(loginInformation.PrincipalName, loginInformation.LoginName, loginInformation.LoginPassword, "System Component Login", loginInformation.CredentialsToken); // Save Password For NHibernate Connection

            // Create A Profile Entry For This Profile
            Boolean doPersist = true;
            // A component login that arrives with a non-empty credentials token gets a profile
            // built with doPersist false. All other profiles, including every one made through the
            // four-argument overload, pass true.
            if (loginInformation.CredentialsToken != null && loginInformation.CredentialsToken.Length > 0) {
              doPersist = false;
            } // if
            CreateSecurityProfile(credentials, null, null, null, doPersist);
          } // if
          break;
      } // switch

      // Check For Authentication Failure
      if (isAuthenticationFailed) {
        // The name reported here may already be the stored login, because the validation above
        // rewrites LoginName.
        throw new AuthenticationException(SecurityErrorCode.InvalidLoginInformation, loginInformation.LoginName, loginInformation.LoginType);
      } // if

      // Return Credentials
      return credentials;
    } // CreateLoginCredentials(LoginInfo)
    #endregion
    #region CreateSecurityProfile
    /// <summary>
    /// Create Security Profile
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="securityPolicy">Security Policy</param>
    /// <param name="securableOperationsPermissions">Securable Operations Permissions</param>
    /// <param name="securableDataPermissions">Securable Data Permissions</param>
    private void CreateSecurityProfile(SecurityCredentials credentials, Policy securityPolicy, SecurableOperationPermissionDictionary securableOperationsPermissions, SecurableDataPermissionDictionary securableDataPermissions) {
       CreateSecurityProfile(credentials, securityPolicy, securableOperationsPermissions, securableDataPermissions, true);
    } // CreateSecurityProfile(SecurityCredentials, Policy, SecurableOperationPermissionDictionary, SecurableDataPermissionDictionary)

    /// <summary>
    /// Create Security Profile
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <param name="securityPolicy">Security Policy</param>
    /// <param name="securableOperationsPermissions">Securable Operations Permissions</param>
    /// <param name="securableDataPermissions">Securable Data Permissions</param>
    private void CreateSecurityProfile(SecurityCredentials credentials, Policy securityPolicy, SecurableOperationPermissionDictionary securableOperationsPermissions, SecurableDataPermissionDictionary securableDataPermissions, Boolean doPersist) {
      // Create Profile
      SecurityProfile profile = null;
      // The order matters. A policy wins even when permission dictionaries are also passed. The
      // dictionaries are used only when both are non-null. In every other case the profile is
      // built from the credentials' names alone.
      if (securityPolicy != null) {
        profile = new SecurityProfile(credentials, securityPolicy, GetSecurityComponentCredentials());
      }
      else if (securableOperationsPermissions != null && securableDataPermissions != null) {
        profile = new SecurityProfile(credentials, securableOperationsPermissions, securableDataPermissions, GetSecurityComponentCredentials());
      }
      else {
        String loginNameStr = credentials.PrincipalName;
        String fullnameStr = credentials.FullName;
        if (securityPolicy != null) {
          loginNameStr = securityPolicy.Name;
          fullnameStr = securityPolicy.Description;
        } // if
        profile = new SecurityProfile(credentials, String.Empty, loginNameStr, fullnameStr, false, GetSecurityComponentCredentials(), doPersist);
      } // if

      // Remove Old Profile For Same Profile
      SecurityProfile profileToRemove = _profiles.GetProfileByName(credentials.PrincipalName);
      // Profiles are keyed by credentials object, but only one may exist per principal name. An
      // older login under the same name is dropped before the new one is added, so a repeated
      // login replaces the earlier session's profile.
      if (profileToRemove != null) {
        _profiles.Remove(profileToRemove.Credentials);
      } // if

      // Save Profile
      _profiles.Add(credentials, profile);
    } // CreateSecurityProfile(SecurityCredentials, SecurityPolicy)
    #endregion
    #region IsValidLoginInformation
    /// <summary>
    /// Is Valid Login Information
    /// </summary>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Valid Login Information</returns>
    private bool IsValidLoginInformation(LoginInfo loginInformation) {
      // Null Login Information
      if (loginInformation == null) {
        return false;
      } // if

      switch (loginInformation.LoginType) {
        case LoginType.Administrator:
          // Get Technician
          Technician technician = null;
          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            technician = GetTechnicianByDomainUser(loginInformation.DomainLoginName);
          }
          else {
            technician = GetTechnicianByLoginName(loginInformation.LoginName);
          } // if

          // Valid Technician Login?
          return IsValidTechnicianLogin(technician, loginInformation);
        case LoginType.TrustedAdministrator:
          // Get Technician
          Technician technician2 = GetTechnicianByLoginName(loginInformation.ImpersonationLoginName);

          // Valid Technician Login?
          return IsValidTechnicianLogin(technician2, loginInformation);
        case LoginType.User:
          // Get User
          User user = null;
          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            user = GetUserByDomainUser(loginInformation.LoginName);
          }
          else {
            user = GetUserByLoginName(loginInformation.LoginName);
          } // if

          // Valid User Login?
          return IsValidUserLogin(user, loginInformation);
        case LoginType.TrustedUser:
          // Get User
          User user2 = GetUserByLoginName(loginInformation.ImpersonationLoginName);

          // Valid User Login?
          return IsValidUserLogin(user2, loginInformation);
        case LoginType.Component:
          return ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword);
      } // switch

      // Login Type Not Supported
      return false;
    } // IsValidLoginInformation(LoginInfo)
    #endregion
    #region GetTechnicianByDomainUser
    /// <summary>
    /// Get Technician By Domain User
    /// </summary>
    /// <param name="domainLoginName">Domain Login Name</param>
    /// <returns></returns>
    Technician GetTechnicianByDomainUser(string domainLoginName) {
      // The lookup runs under the component credentials, not the caller's, because no client
      // profile exists yet at login time.
      DBSession dbSession = DBSession.OpenNew(GetComponentCredentials());
      try {
        // Get User
        using (dbSession = dbSession.Connect()) {
          return TechnicianDAO.Instance().GetByDomainUser(dbSession, domainLoginName);
        } // using
      }
      catch (ObjectNotFoundException) {
        // Not found and more than one match both become null. The login checks treat null as a
        // failed login rather than an error.
        return null;
      }
      catch (MultipleObjectsFoundException) {
        return null;
      }
      finally {
        if (dbSession != null) {
          dbSession.Close();
        } // if
      } // try finally
    } // GetTechnicianByDomainUser(string)

    #endregion
    #region IsValidTechnicianLogin
    /// <summary>
    /// Is Valid Technician Login?
    /// </summary>
    /// <param name="technician">The technician to verify</param>
    /// <param name="loginInformation">Login Information</param>
    /// <returns></returns>
    private bool IsValidTechnicianLogin(Technician technician, LoginInfo loginInformation) {
      // Null Technician
      if (technician == null) {
        return false;
      } // if

      // Valid Authentication Type
      bool isValid = false;

      // Get Login Type
      LoginType loginType = loginInformation.LoginType;

      // Verify Authentication Type
      switch (loginType) {
        case LoginType.Administrator:
          // A Windows login for a technician fails by throwing, not by returning false, when
          // Windows authentication is switched off globally or the technician is not set up for
          // it. IsValidLoginNameAndPassword and ValidateLoginInformation can therefore throw these
          // codes directly instead of reporting an invalid login.
          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            // Get Global Setting
            if (_technicianWindowsAuthenticationEnabled) {
              if (technician.AuthorizationType == AuthorizationType.WindowsAuthenticated) {
                isValid = true;
              }
              else {
                throw new AuthenticationException(SecurityErrorCode.TechnicianNotSetupForTrustedAuthentication);
              } // if
            }
            else {
              throw new AuthenticationException(SecurityErrorCode.TrustedAuthenticationForTechniciansDisabled);
            } // if
          }
          else {
            // Set Login Name To Login User Name For Encrypted Passwords
            loginInformation.LoginName = technician.Login;

            // Validate Password
            isValid = VerifyEncryptedPassword(loginInformation.LoginPassword, technician.Password);
          } // if

          break;
        case LoginType.TrustedAdministrator:
          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            // Get Global Setting
            if (_technicianWindowsAuthenticationEnabled) {
              if (technician.AuthorizationType == AuthorizationType.WindowsAuthenticated) {
                // On the Windows path the technician password is skipped, but the caller must
                // still prove it is a component by its component password.
                isValid = ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword);
              }
              else {
                throw new AuthenticationException(SecurityErrorCode.TechnicianNotSetupForTrustedAuthentication);
              } // if
            }
            else {
              throw new AuthenticationException(SecurityErrorCode.TrustedAuthenticationForTechniciansDisabled);
            } // if
          }
          else {
            // Set Login Name To Login User Name For Encrypted Passwords
            loginInformation.ImpersonationLoginName = technician.Login;

            // Validate Impersonation Password
            if (VerifyEncryptedPassword(loginInformation.ImpersonationLoginPassword, technician.Password)) {
              // A trusted administrator login needs two checks to pass: the technician's own
              // password, sent as ImpersonationLoginPassword, and the component password for
              // LoginName. If the first check fails, isValid stays false and the component
              // password is never checked.
              isValid = ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword);
            } // if
          } // if
          break;
        default:
          // Reaching this means a user login type was routed to the technician check. Callers only
          // route Administrator and TrustedAdministrator here.
          throw new SecurityException(SecurityErrorCode.InvalidLoginTypeSpecification, loginInformation.LoginType.ToString(), LoginType.Administrator.ToString() + " or " + LoginType.TrustedAdministrator.ToString());
      } // switch

      // Return Valid Login
      return isValid;
    } // IsValidTechnicianLogin(Technician, LoginInfo)
    #endregion
    #region IsValidUserLogin
    /// <summary>
    /// Is Valid User Login?
    /// </summary>
    /// <param name="user">The user to verify</param>
    /// <param name="loginInformation">Login Information</param>
    /// <returns>Valid User Login</returns>
    private bool IsValidUserLogin(User user, LoginInfo loginInformation) {
      // Null User
      if (user == null) {
        return false;
      } // if

      // Valid Authentication Type
      bool isValid = false;

      // Get Login Type
      LoginType loginType = loginInformation.LoginType;

      // Verify Authorization Type
      switch (loginType)
      {
        case LoginType.User:
          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            if (user.SelfService.AuthorizationType == AuthorizationType.WindowsAuthenticated) {
              isValid = true;
            }
            else {
              throw new AuthenticationException(SecurityErrorCode.LoginNotSetupForTrustedAuthentication);
            } // if
          }
          else {
            // Set Login Name To Login User Name For Encrypted Passwords
            loginInformation.LoginName = user.SelfService.AuthorizationInfo.Internal.UserName;

            // Validate Password
            isValid = VerifyEncryptedPassword(loginInformation.LoginPassword, user.SelfService.AuthorizationInfo.Internal.Password);
          } // if

          break;
        case LoginType.TrustedUser:
          // Set Login Name To Login User Name For Encrypted Passwords
          loginInformation.ImpersonationLoginName = user.SelfService.AuthorizationInfo.Internal.UserName;

          if (loginInformation.AuthenticationType == AuthenticationType.WindowsAuthenticated) {
            if (user.SelfService.AuthorizationType == AuthorizationType.WindowsAuthenticated) {
              // A Windows-authenticated trusted user still needs a valid component password for
              // LoginName.
              isValid = ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword);
            }
            else {
              throw new AuthenticationException(SecurityErrorCode.LoginNotSetupForTrustedAuthentication);
            } // if
          }
          else {
            // Validate Impersonation Password
            if (VerifyEncryptedPassword(loginInformation.ImpersonationLoginPassword, user.SelfService.AuthorizationInfo.Internal.Password)) {
              // This mirrors the trusted technician rule: the user's password must match first,
              // then the caller's component password.
              isValid = ComponentEncryption.IsValidComponentPassword(loginInformation.LoginName, loginInformation.LoginPassword);
            } // if
          } // if
          break;
        default:
          // Reaching this means a technician login type was routed to the user check. Callers only
          // route User and TrustedUser here.
          throw new SecurityException(SecurityErrorCode.InvalidLoginTypeSpecification, loginInformation.LoginType.ToString(), LoginType.User.ToString() + " or " + LoginType.TrustedUser.ToString());
      } // switch

      // Return Valid Login
      return isValid;
    } // IsValidUserLogin(User, LoginInfo)
    #endregion
    #region VerifyEncryptedPassword
    private bool VerifyEncryptedPassword(String plainPassword, String encryptedPassword) {
      // If The Plain Password Is Empty And Encrypted Password Is Empty Then Match
      if (ValueUtility.IsEmptyOrNullString(plainPassword) && ValueUtility.IsEmptyOrNullString(encryptedPassword)) {
        return true;
      } // if

      // If The Plain Password Is Empty But The Ecrypted Password Is Not Empty
      if (ValueUtility.IsEmptyOrNullString(plainPassword) && ValueUtility.IsNotEmptyOrNullString(encryptedPassword)) {
        return false;
      } // if

      // If The Plain Password Is Not Empty But The Ecrypted Password Is Empty
      if (ValueUtility.IsNotEmptyOrNullString(plainPassword) && ValueUtility.IsEmptyOrNullString(encryptedPassword)) {
        return false;
      } // if

      // Otherwise Verify Password Normaly
      return ComponentEncryption.AreValuesEqual(plainPassword, encryptedPassword);
    } // VerifyEncryptedPassword(String, String)
    #endregion
    #region AuthenticateComponent
    /// <summary>
    /// Authenticate Component
    /// </summary>
    /// <param name="componentName">Component</param>
    /// <exception cref="AuthenticationException">AuthenticationException</exception>
    private void AuthenticateComponent(ComponentName componentName) {
      // Check Password
      if (componentName == null || !ComponentEncryption.IsValidComponentPassword(componentName.Name, componentName.Password)) {
        throw new AuthenticationException(SecurityErrorCode.InvalidSystemComponentLogin, componentName.Name);
      } // if
    } // AuthenticateComponent(ComponentName)
    #endregion
    #region GetSecurityComponentCredentials
    /// <summary>
    /// Get Security Component Credentials
    /// </summary>
    /// <returns>Security Component Credentials</returns>
    private SecurityComponentCredentials GetSecurityComponentCredentials() {
      // Check If Credentials Already Created
      if (_securityComponentCredentials != null) {
        // One instance is shared by all profiles until OnReinit clears it. IsSecurityCredentials
        // compares tokens against this instance.
        return _securityComponentCredentials;
      } // if 

      // Create Credentials
      _securityComponentCredentials = new SecurityComponentCredentials();

      // Return Credentials
      return _securityComponentCredentials;
    } // GetSecurityComponentCredentials()
    #endregion
    #region GetUserByLoginName
    /// <summary>
    /// Get User Information By LoginName
    /// </summary>
    /// <param name="loginName">Login Name</param>
    /// <returns></returns>
    private User GetUserByLoginName(String loginName) {
      DBSession dbSession = DBSession.OpenNew(GetComponentCredentials());
      try { 
        // Get User
        using (dbSession = dbSession.Connect()) {
          return UserDAO.Instance().GetByLogin(dbSession, loginName);
        } // using
      }
      catch (ObjectNotFoundException) {
        // Unknown or ambiguous login names become null, which IsValidUserLogin turns into false.
        return null;
      }
      catch (MultipleObjectsFoundException) {
        return null;
      }
      finally {
        if (dbSession != null) {
          dbSession.Close();
        } // if
      } // try finally
    } // GetUserByLoginName(string)

    /// <summary>
    /// Get User By Domain User
    /// </summary>
    /// <param name="loginName">Domain User Login Name</param>
    /// <returns>User</returns>
    private User GetUserByDomainUser(string loginName) {
      DBSession dbSession = DBSession.OpenNew(GetComponentCredentials());
      try {
        // Get User
        using (dbSession = dbSession.Connect()) {
          return UserDAO.Instance().GetByDomainUser(dbSession, loginName);
        } // using
      }
      catch (ObjectNotFoundException) {
        return null;
      }
      catch (MultipleObjectsFoundException) {
        return null;
      }
      finally {
        if(dbSession != null) {
          dbSession.Close();
        } // if
      } // try finally
    } // GetUserByDomainUser(string)
    #endregion
    #region GetTechnicianByLoginName
    /// <summary>
    /// Get Technician Information By LoginName
    /// </summary>
    /// <param name="loginName">Login Name</param>
    /// <returns></returns>
    private Technician GetTechnicianByLoginName(String loginName) {
      DBSession dbSession = DBSession.OpenNew(GetComponentCredentials());
      try {
        // Get User
        using (dbSession = dbSession.Connect()) {
          return TechnicianDAO.Instance().GetByLogin(dbSession, loginName);
        } // using
      }
      catch (ObjectNotFoundException) {
        // Unknown or ambiguous technician logins become null, which IsValidTechnicianLogin turns
        // into false.
        return null;
      }
      catch (MultipleObjectsFoundException) {
        return null;
      }
      finally {
        if(dbSession != null) {
          dbSession.Close();
        } // if
      } // try finally
    } // GetTechnicianByLoginName(string)
    #endregion
    #region TechnicianListHasTechnician
    /// <summary>
    /// Technician List Has Technician
    /// </summary>
    /// <param name="technicians">Technician List</param>
    /// <param name="desiredTechnician">The Technician To Find</param>
    /// <returns>True If Technician Is Found Else False</returns>
    private bool TechnicianListHasTechnician(IEnumerable<Technician> technicians, Technician desiredTechnician) {
      foreach (Technician technician in technicians) {
        // Matching is by Id, not by reference, so the same technician loaded in two sessions or
        // copied into a role still counts as present.
        if (technician.Id.Equals(desiredTechnician.Id)) {
          return true;
        } // if
      } // foreach

      return false;
    } // TechnicianListHasTechnician(IEnumerable<Technician>, Technician)
    #endregion
    #region GetDefaultPolicy
    /// <summary>
    /// Get Default Policy
    /// </summary>
    /// <returns>Default Policy</returns>
    private Policy GetDefaultPolicy(DBSession dbSession) {
      // If Already Have Reference Stored For This Session
      if (_defaultPolicy != null && _defaultPolicySession == dbSession) {
        // The cached default policy is reused only for the same session object (reference
        // equality). A different session reloads it, so technicians are always attached to a
        // policy loaded in the session that will save them.
        return _defaultPolicy;
      } // if

      // Get Default Policy
      _defaultPolicy = PolicyDAO.Instance().GetDefault(dbSession);
      _defaultPolicySession = dbSession;

      // Return Default Policy
      return _defaultPolicy;
    } // GetDefaultPolicy()
    #endregion
    #region GetPolicyByName
    /// <summary>
    /// Get Policy By Name
    /// </summary>
    /// <param name="dbSession"></param>
    /// <param name="policyName">Policy Name</param>
    /// <returns>Policy</returns>
    private Policy GetPolicyByName(DBSession dbSession, string policyName) {
      return PolicyDAO.Instance().Get(dbSession, policyName);
    } // GetPolicyByName(DBSession, string)
    #endregion
    #region GetPolicyById
    /// <summary>
    /// Get Policy By Id
    /// </summary>
    /// <param name="dbSession"></param>
    /// <param name="policyId">Policy Id</param>
    /// <returns>Policy</returns>
    private Policy GetPolicyById(DBSession dbSession, Int32 policyId) {
      return PolicyDAO.Instance().GetById(dbSession, policyId);
    } // GetPolicyById(DBSession, Int32)
    #endregion
    #region FindRegisteredOperation
    /// <summary>
    /// Find Registered Operation
    /// </summary>
    /// <param name="desiredOperation">Desired Operation</param>
    /// <returns>
    /// Found Operation
    /// </returns>
    private SecurableOperation FindRegisteredOperation(SecurableOperation desiredOperation) {
      // Find Operation
      foreach (SecurableOperation operation in _registeredOperations) {

        if (operation.Equals(desiredOperation)) {
          return operation;
        } // if
      } // foreach

      // Operation Not Found
      return null;
    } // FindRegisteredOperation(SecurableOperation)
    #endregion
    #region IsSecurityCredentials
    /// <summary>
    /// Is Security Credentials
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns>True If Security Credentials</returns>
    private bool IsSecurityCredentials(SecurityCredentials credentials) {
      // System credentials are recognised by the type's name and namespace strings, the fixed
      // principal name, and a token equal to this instance's own SecurityComponentCredentials
      // token. A different type with the same name in another namespace does not match.
      return (credentials.GetType().Name == _securityCredentialsClassName) 
        && (credentials.GetType().Namespace == _securityNamespace) 
        && (credentials.PrincipalName == _securityName) 
        && (credentials.Token == GetSecurityComponentCredentials().Token);
    } // IsSecurityCredentials(SecurityCredentials)
    #endregion
    #region IsSessionManagementCredentials
    /// <summary>
    /// Is Session Management Credentials
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns>True If Session Management Credentials</returns>
    private bool IsSessionManagementCredentials(SecurityCredentials credentials) {
      // Session management credentials are matched by type name, namespace, and a principal name
      // and token that must both equal the session management name.
      return (credentials.GetType().Name == _sessionManagementCredentialsClassName) 
        && (credentials.GetType().Namespace == _sessionManagementNamespace) 
        && (credentials.PrincipalName == _sessionManagementName) 
        && (credentials.Token == _sessionManagementName);
    } // IsSessionManagementCredentials(SecurityCredentials)
    #endregion
    #region CredentialsAreBOMTest
    /// <summary>
    /// Credentials Are BOMTest
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns></returns>
    private bool CredentialsAreBOMTest(SecurityCredentials credentials) {
      // This applies only while test credentials are enabled. The principal name must equal the
      // BOM test name exactly, with case-sensitive ordinal comparison.
      return _isTestCredentialsEnabled && credentials.PrincipalName.Equals(_BOMTestName);
    } // CredentialsAreBOMTest(SecurityCredentials)
    #endregion
    #region CredentialsAreAllowedSystemAccess
    /// <summary>
    /// Credentials Are Allowed System Access
    /// </summary>
    /// <param name="credentials">Credentials</param>
    /// <returns>True If Allowed System Access</returns>
    private bool CredentialsAreAllowedSystemAccess(SecurityCredentials credentials) {
      // These three kinds are the only ones granted system access. Every other credential,
      // including an administrator's, is refused.
      if (IsSecurityCredentials(credentials) || IsSessionManagementCredentials(credentials) || CredentialsAreBOMTest(credentials)) {
        return true;
      } // if

      return false;
    } // CredentialsAreAllowedSystemAccess(SecurityCredentials)
    #endregion
    #region RegisterSecuritySecurableOperations
    /// <summary>
    /// Register Security Securable Operations
    /// </summary>
    private void RegisterSecuritySecurableOperations() {
      // Register Operations
      RegisterSecurableOperations(SecuritySecurableOperations.Instance.Operations);
    } // RegisterSecuritySecurableOperations()
    #endregion
    #endregion Private Functions
    #region Member Variables
    /// <summary>
    /// Is Initialized
    /// </summary>
    private bool _isInitialized = false;

    /// <summary>
    /// Map of thread ids to credentials.  We will use a thread id to map the credentials
    /// to a thread of execution.
    /// </summary>
    private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();

    /// <summary>
    /// Context Map Lock
    /// </summary>
    private Object ContextMapLock = new Object();

    /// <summary>
    /// Authenticated Component Credentials
    /// </summary>
    private SecurityCredentials _authenticatedComponentCredentials = null;

    /// <summary>
    /// Security Component Credentials
    /// </summary>
    private SecurityComponentCredentials _securityComponentCredentials = null;

    /// <summary>
    /// Component Instantiation Strategy
    /// </summary>
    private InstanceCreationStrategyType _creationStrategyType;

    /// <summary>
    /// Observer
    /// </summary>
    private AbstractSecurityObserver _observer = null;

    /// <summary>
    /// Generated Component Credentials
    /// </summary>
    private SecurityCredentials _generatedComponentCredentials = null;
    #endregion
  } // ClientSecurityImpl
#endregion Internal Class ClientSecurityImpl
} // BrariVan.Core.Security.ClientSecurityImpl
