using System;
using System.Collections;
using System.Collections.Generic;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.BOM.Security;
using BrariVan.Core.BOM.Base;
using BrariVan.Utility.Filter;

namespace BrariVan.Core.Security.ClientSecurityImpl {
	using DataAccess = BrariVan.Core.DataAccess.DataAccess;
	/// <summary>
	/// The SecurityProfile is an in-memory object that contains a cached security profile for
	/// a particular user (SecurityCredentials).  The security profile contains one, and only one, role.
	/// That rule contains all the security restrictions (operations) for the user's role and any data
	/// restrictions.
	/// </summary>
	internal class SecurityProfile {

		/// <summary>
		/// Required to allow us to remove the security credential dbcredential connection
		/// </summary>
		private SecurityCredentials SystemCredentials {
			get { return _systemCredentials; }
			set { _systemCredentials = value; }
		}

		/// <summary>
		/// Get and set the principal credentials for this profile
		/// </summary>
		public SecurityCredentials Credentials {
			get { return _credentials; }
			set { _credentials = value; }
		}

		/// <summary>
		/// A SecurityRoleDictionary
		/// </summary>
		public SecurityRoleDictionary Roles {
			get { return _roles; }
		}

		/// <summary>
		/// Used when generating the list of profiles on the administration module
		/// </summary>
		/// <param name="credentials">The security credentials for the profile to construct</param>
		/// <param name="policy">The policy associated with this profile</param>
		/// <param name="systemCredentials">The credentials required to set the db credentials object for system types</param>
		public SecurityProfile(SecurityCredentials credentials, Policy policy, SecurityCredentials systemCredentials) : this(credentials, policy.SecurityTreeXml, policy.Name, policy.Description, policy.IsPublic, systemCredentials, true) { 
		}

		/// <summary>
		/// Creates an instance of SecurityProfile by building data to all the tables where credentials
		/// are stored.
		/// </summary>
		/// <param name="credentials">Security credentials</param>
		/// <param name="securityTreeXml">The security tree the user will recieve</param>
		/// <param name="roleName">The name of the policy linked to the user</param>
		/// <param name="roleDescription">description of the policy linked to the user</param>
		/// <param name="roleIsPublic">true if the policy, and this profile, is public</param>
		/// <param name="systemCredentials">Required to add the db credentials object for system types</param>
		/// <param name="doPersist">true if this is a db user, false otherwise</param>
		public SecurityProfile(SecurityCredentials credentials, string securityTreeXml, 
			string roleName, string roleDescription, bool roleIsPublic, SecurityCredentials systemCredentials, bool doPersist) {

			// Set initial profile info
			_credentials = credentials;
			// The system credentials are kept so that Invalidate can later open a system session
			// to remove the credential rows.
			_systemCredentials = systemCredentials;

			// Create a SecurityRole from the policy's SecurityTreeXml
			_roles = new SecurityRoleDictionary();
			// The XML is parsed twice, once for operations and once for data permissions; each
			// call detects the format version on its own.
			SecurableOperationPermissionDictionary opPermissions = 
					SecurityTreeHelper.BuildSecurableOperationPermissionDictionary(securityTreeXml);
			SecurableDataPermissionDictionary dataPermissions =
					SecurityTreeHelper.BuildSecurableDataPermissionDictionary(securityTreeXml);

			SecurityRole role = new SecurityRole(roleName, roleDescription, roleIsPublic, opPermissions, dataPermissions);
			// The role name is the dictionary key, so a null roleName may throw here.
			_roles.Add(roleName, role);

			// We need to only setup the db credential rows as required
			if (doPersist)
				SetDBCredentials(credentials, dataPermissions);
		}// end constructor

		/// <summary>
		/// Builds a profile with a temporary role from the incoming permissions
		/// and stores its data permissions in the database
		/// </summary>
		/// <param name="credentials">security credentials</param>
		/// <param name="opPermissions">operation permissions of the role</param>
		/// <param name="dataPermissions">data permissions of the role</param>
		/// <param name="systemCredentials">credentials used to open the system session</param>
		public SecurityProfile(SecurityCredentials credentials, SecurableOperationPermissionDictionary opPermissions,
			SecurableDataPermissionDictionary dataPermissions, SecurityCredentials systemCredentials) {
			string roleName = "Temporary role for testing";

			// Set initial profile info
			_credentials = credentials;
			_systemCredentials = systemCredentials;

			// Create a SecurityRole from the input info
			_roles = new SecurityRoleDictionary();
			SecurityRole role = new SecurityRole(roleName, roleName, false, opPermissions, dataPermissions);
			_roles.Add(roleName, role);

			// Set up the db credential rows
			SetDBCredentials(credentials, dataPermissions);
		}// end constructor

		/// <summary>
		/// Determines whether a user is authorized to execute the specified 
		/// operation (returns bool)
		/// </summary>
		/// <param name="operation">Identifies the operation to check</param>
		/// <param name="desiredPermission">permission desired</param>
		/// <param name="defaultPermission">Indicates the desired authorization</param>
		/// <returns>Flag indicating whether user is authorized or note</returns>
		public bool IsAuthorized(SecurableOperation operation, SecurableOperationPermission desiredPermission, 
				SecurableOperationPermission defaultPermission) {
			// The first role that holds the operation decides the result, and the default is not
			// consulted. Granting requires every desired bit: for example, a role value of 1
			// against a desired 3 returns false.
			foreach (SecurityRole role in _roles.Values) {
				if (role.HasPermission(operation)) {
					SecurableOperationPermission rolePermission = role.GetPermissions(operation);
					return (rolePermission & desiredPermission) == desiredPermission;
				}
			}
			// Not in the operations dictionary, use default
			return (defaultPermission & desiredPermission) == desiredPermission;
		}

		/// <summary>
		/// Determines whether a user is authorized to access the specified 
		/// data (returns bool)
		/// </summary>
		/// <param name="data">Data being checked for authorization</param>
		/// <param name="desiredPermission">permission desired</param>
		/// <param name="defaultPermission">Indicates the desired authorization</param>
		/// <returns>Flag indicating whether user is authorized or note</returns>
		public bool IsAuthorized(SecurableData data, SecurableDataPermission desiredPermission, SecurableDataPermission defaultPermission) {
			foreach (SecurityRole role in _roles.Values) {
				if (role.HasPermission(data)) {
					SecurableDataPermission rolePermission = role.GetPermissions(data);
					return (rolePermission & desiredPermission) == desiredPermission;
				}
			}
			// Not in the data dictionary, use default
			return (defaultPermission & desiredPermission) == desiredPermission;
		}

		/// <summary>
		/// Returns the operation permission if one is found. Otherwise,
		/// the default operation permission is passed back to the caller
		/// </summary>
		/// <param name="operation">Possible securable operation</param>
		/// <param name="defaultPermission">Default permission passed back</param>
		/// <returns>SecurableOperationPermission</returns>
		public SecurableOperationPermission GetPermissions(SecurableOperation operation, SecurableOperationPermission defaultPermission) {
			if (operation == null)
				return defaultPermission;

			foreach (SecurityRole role in _roles.Values) {
				if (role.HasPermission(operation)) {
					// return the associated permissions that have
					// been specified by the role
					return role.GetPermissions(operation);
				}
			}
			// no permission in the dictionary
			return defaultPermission;
		}

		/// <summary>
		/// Get the permissions from the SecurityRole, falling back on the
		/// incoming defaultPermission if one is not found.
		/// </summary>
		/// <param name="data">Data object used as the key in the SecurityRole</param>
		/// <param name="defaultPermission">Default to use incase nothing is found in SecurityRole</param>
		/// <returns></returns>
		public SecurableDataPermission GetPermissions(SecurableData data, SecurableDataPermission defaultPermission) {
			if (data == null)
				return defaultPermission;

			foreach (SecurityRole role in _roles.Values) {
				if (role.HasPermission(data)) {
					// return the associated permissions that have
					// been specified by the role
					return role.GetPermissions(data);
				}
			}
			// no permission in the dictionary
			return defaultPermission;
		}

		/// <summary>
		/// Invalidates the the current instance of the SecurityProfile
		/// </summary>
		public void Invalidate() {
			// The session is committed only after the rows are removed, and is closed without
			// commit on failure before the exception is rethrown.
			using (DataAccess dataAccess = DataAccessFactory.GetInstance()) {
				// Open a system session
				DBSession systemSession = dataAccess.OpenSystemSession(SystemCredentials);
				try {
					// Remove all associated sec_DBCredential* items
					RemoveDBCredentialByToken(_credentials, dataAccess, systemSession);
					dataAccess.CloseSession(systemSession);
				} catch {
					dataAccess.CloseSession(systemSession, false);
					throw;
				}
			}
		}

		#region Private methods

		/// <summary>
		/// Stores the incoming secdatapermissions in the database tables in preparation for
		/// the server and siles to use them
		/// </summary>
		/// <param name="credentials">Credentials to use in lookup</param>
		/// <param name="dataPermissions">Permissiosn to be stored in the db</param>
		private void SetDBCredentials(SecurityCredentials credentials, SecurableDataPermissionDictionary dataPermissions) {

			// Convert the keys and permissions in each SecurableDataPermission into a DBCredential*
			DBCredential newDBCredential = BuildDBCredential(dataPermissions);
			newDBCredential.Key = credentials.Token;
			newDBCredential.PrincipalName = credentials.PrincipalName;
			// IsPermanent starts false, so that Invalidate's token cleanup covers ordinary users;
			// component users are switched to permanent below.
			newDBCredential.CreatedTime = DateTime.Now;
			newDBCredential.IsPermanent = false;

			// Now set the DBCredential credentials rows

			using (DataAccess dataAccess = DataAccessFactory.GetInstance()) {
				// Flags for closing the session
				bool commit = true;
				bool shouldCreateDBCredential = true;
				// Open a system sessio0n
				DBSession systemSession = dataAccess.OpenSystemSession(SystemCredentials);
				try {
					if (credentials is ComponentCredentials) {
						// if we're trying to add a component user, we will never be
						// removing it from the tables, so we treat it differently here
						IList objects = FindDbCredentialsByName(credentials, dataAccess, systemSession);
						// A component user that already has rows keeps them untouched, and nothing
						// is committed.
						if (objects != null && objects.Count > 0) {
							commit = false;
							shouldCreateDBCredential = false;
						}
						// mark that it's suppsoed to be permanet in case some bit of
						// functionality decides it needs to clear the dbtables out
						newDBCredential.IsPermanent = true;
					} 
					// Old rows for the same principal name are deleted before the insert, so a
					// principal has only the newly built row set.
					if (shouldCreateDBCredential) {
						// Locate existing rows in the DBCredential tables
						RemoveDBCredentialByName(credentials, dataAccess, systemSession);

						// Create the new row from the memory object we've constructed
						dataAccess.CreateObject(systemSession, newDBCredential);
					}
				} catch (Exception e) {
					commit = false;
					// Rethrowing with "throw e" resets the stack trace; the finally block still
					// closes the session without commit.
					throw e;
				} finally {
					dataAccess.CloseSession(systemSession, commit);
				}
			}// end using block
		}

		/// <summary>
		/// Remove the security related tables by the credentials principal name
		/// </summary>
		/// <param name="credentials">Credentials referencing the db items to be removed</param>
		/// <param name="dataAccess">Routines for managing database items</param>
		///<param name="systemSession">A session with database elevated permissions</param> 
		private void RemoveDBCredentialByName(SecurityCredentials credentials, DataAccess dataAccess, DBSession systemSession) {
			// Find existing objects and remove them
			IList existingDbCredentials = FindDbCredentialsByName(credentials, dataAccess, systemSession);
			RemoveDBCredential(existingDbCredentials, dataAccess, systemSession);
		}

		/// <summary>
		/// Remove the security related tables by the credentials token
		/// </summary>
		/// <param name="credentials">Credentials referencing the db items to be removed</param>
		/// <param name="dataAccess">Routines for managing database items</param>
		///<param name="systemSession">A session with database elevated permissions</param> 
		private void RemoveDBCredentialByToken(SecurityCredentials credentials, DataAccess dataAccess, DBSession systemSession) {
			IList existingDbCredentials = FindDbCredentialsByToken(credentials, dataAccess, systemSession);
			RemoveDBCredential(existingDbCredentials, dataAccess, systemSession);
		}

		/// <summary>
		/// Remove all sec_DBCredential* rows in the incoming list
		/// </summary>
		/// <param name="existingDbCredentials">objects representing the rows to remove</param>
		/// <param name="dataAccess">Routines for managing database items</param>
		///<param name="systemSession">A session with database elevated permissions</param> 
		private void RemoveDBCredential(IList existingDbCredentials, DataAccess dataAccess, DBSession systemSession) {
			foreach (DBCredential dbCredential in existingDbCredentials)
				dataAccess.DeleteObject(systemSession, dbCredential);
		}

		/// <summary>
		/// Convert from a Dictionary of SecurableDataPermission to a 
		/// DBCredential [C] which contains C-DBCredentialStaff [] etc...
		/// </summary>
		/// <param name="dataPermissions">securable data permissions dictionary</param>
		private DBCredential BuildDBCredential(SecurableDataPermissionDictionary dataPermissions) {
			DBCredential dbCredential = new DBCredential();

			// Iterate across all items in the dataPermissions and move them into the
			// appropriate individual collection based on SecureDataID
			SecurableDataPermission perm;
			foreach (SecurableData sdID in dataPermissions.Keys) {
				perm = dataPermissions[sdID];
				switch (sdID.Field) {
					case SecureDataField.Department:
						// A row is written only when the value is below 15, the value with all
						// four flags set. Full access (15) needs no restriction row, and any value
						// of 15 or more is skipped.
						if (perm < (SecurableDataPermission.View | 
								SecurableDataPermission.Modify | SecurableDataPermission.Delete | SecurableDataPermission.Add)) {
							DBCredentialDepartment dbCredentialDepartment = new DBCredentialDepartment();
							dbCredentialDepartment.Name = sdID.Name;
							// turn the flags on if the appropriate permission is in the rold permission variable
							dbCredentialDepartment.PermitAdd = (perm & SecurableDataPermission.Add) == SecurableDataPermission.Add;
							dbCredentialDepartment.PermitDelete = (perm & SecurableDataPermission.Delete) == SecurableDataPermission.Delete;
							dbCredentialDepartment.PermitModify = (perm & SecurableDataPermission.Modify) == SecurableDataPermission.Modify;
							dbCredentialDepartment.PermitView = (perm & SecurableDataPermission.View) == SecurableDataPermission.View;
							
							// add it to the collection in DBCredential
							dbCredential.DbCredentialDepartments.Add(dbCredentialDepartment);
						}
						break;
					case SecureDataField.Location:
						if (perm < (SecurableDataPermission.View |
								SecurableDataPermission.Modify | SecurableDataPermission.Delete | SecurableDataPermission.Add)) {
							DBCredentialLocation dbCredentialLocation = new DBCredentialLocation();
							dbCredentialLocation.Name = sdID.Name;
							dbCredentialLocation.PermitAdd = ((perm & SecurableDataPermission.Add) == SecurableDataPermission.Add);
							dbCredentialLocation.PermitDelete = ((perm & SecurableDataPermission.Delete) == SecurableDataPermission.Delete);
							dbCredentialLocation.PermitModify = ((perm & SecurableDataPermission.Modify) == SecurableDataPermission.Modify);
							dbCredentialLocation.PermitView = ((perm & SecurableDataPermission.View) == SecurableDataPermission.View);

							dbCredential.DbCredentialLocations.Add(dbCredentialLocation);
						}
						break;
					case SecureDataField.Staff:
						// The security system crashes if we have a credential record for the SYSTEM account, since loading the SYSTEM
						// DBCredential leads to recursion in the security system.  Because the SYSTEM account does not have permissions
						// like typical accounts do, we don't really need a credential record for it, so we only create them for other
						// users, as these are really the only accounts that have permissions.
						if(sdID.Name != Credentials.FullName.ToLower() && perm < (SecurableDataPermission.View | 
								SecurableDataPermission.Modify | SecurableDataPermission.Delete | SecurableDataPermission.Add)) {
							DBCredentialStaff dbCredentialStaff = new DBCredentialStaff();
							dbCredentialStaff.Name = sdID.Name;
							dbCredentialStaff.PermitAdd = ((perm & SecurableDataPermission.Add) == SecurableDataPermission.Add);
							dbCredentialStaff.PermitDelete = ((perm & SecurableDataPermission.Delete) == SecurableDataPermission.Delete);
							dbCredentialStaff.PermitModify = ((perm & SecurableDataPermission.Modify) == SecurableDataPermission.Modify);
							dbCredentialStaff.PermitView = ((perm & SecurableDataPermission.View) == SecurableDataPermission.View);

							dbCredential.DbCredentialStaffs.Add(dbCredentialStaff);
						}
						break;
					default:
						// Not a credential we're interested in
						break;
				}
			}
			return dbCredential;
		}

		/// <summary>
		/// Locate and return an IList containing all the DBCredential BOM objects 
		/// that contain our token in  the Key field
		/// </summary>
		/// <param name="credentials">Contains the Token needed to locate the rows</param>
		/// <param name="dataAccess">Interface for database routines</param>
		/// <param name="systemSession">A session with database elevated permissions</param> 
		/// <returns></returns>
		private IList FindDbCredentialsByToken(SecurityCredentials credentials, DataAccess dataAccess, DBSession systemSession) {
			// Find all existing objects using the Token that match the 
			// one we're looking for
			IList searchParams = new ArrayList();

			// Search by token
			searchParams.Add(Parameter.Equal(_principalKey, credentials.Token));
			// Invalidate looks rows up by token, while SetDBCredentials looks them up by principal
			// name before recreating them.
			return FindDbCredentials(credentials, dataAccess, systemSession, searchParams);
		}

		/// <summary>
		/// Locate and return an IList containing all the DBCredential BOM objects 
		/// that contain our PrincipalName
		/// </summary>
		/// <param name="credentials">Contains the principalname needed to do the lookup</param>
		/// <param name="dataAccess">Interface for the database routines</param>
		///<param name="systemSession">A session with database elevated permissions</param> 
		/// <returns></returns>
		private IList FindDbCredentialsByName(SecurityCredentials credentials, DataAccess dataAccess, DBSession systemSession) {
			// Find all existing objects using the PrincipalName that match the 
			// one we're attempting to add again
			IList searchParams = new ArrayList();

			// Search by principal name always
			searchParams.Add(Parameter.Equal(_principalName, credentials.PrincipalName));
			return FindDbCredentials(credentials, dataAccess, systemSession, searchParams);
		}

		/// <summary>
		/// Common method to do the technical searching for db credential objects.
		/// Stripped this out from both the FindDBCredentialsByName and ByToken and
		/// placed it here so this method could grow at a latert time easily
		/// </summary>
		/// <param name="credentials">SecurityCredentials</param>
		/// <param name="dataAccess">Database routine instance</param>
		///<param name="systemSession">A session with database elevated permissions</param> 
		/// <param name="searchParams">Assembled search info to pass to the db search routine</param>
		/// <returns>IList containg results</returns>
		private IList FindDbCredentials(SecurityCredentials credentials, DataAccess dataAccess, DBSession systemSession, IList searchParams) {
			return dataAccess.RetrieveObjects(systemSession, typeof(DBCredential), searchParams, null);
		}

		#endregion

		#region Private fields
		readonly private static string _principalKey = "Key";
		readonly private static string _principalName = "PrincipalName";

		private SecurityCredentials _systemCredentials;
		private SecurityCredentials _credentials;
		private SecurityRoleDictionary _roles;
		#endregion
	}
}
