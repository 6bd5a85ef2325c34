using System;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.Credential;
using BrariVan.Core.DataAccess;
using BrariVan.Framework.Component;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Common;
using BrariVan.Core.Configuration;
using BrariVan.Utility.Common.Logging;
using System.Collections.Generic;

namespace BrariVan.Core.Security.ClientSecurityImpl
{
	/// <summary>Delegates the security component operation calls to a
	/// local implementation.
	/// <seealso cref="Security"/>
	/// </summary>
	[System.Diagnostics.DebuggerNonUserCode]
	public sealed class SecurityLocal : Security
	{
		///<exclude/>
		private static string ImplementationClassName;
		///<exclude/>
		private static InstanceInformation InstanceInfo;
		///<exclude/>
		private static IInstanceCreationStrategy CreationStrategy;
		///<exclude/>
		private static bool IsCreationStrategyInitialized = false;
		///<exclude/>
		private static InstanceCreationStrategyType ConfiguredCreationStrategyType;
		///<exclude/>
		private static object ObjectLock = new object();
		///<exclude/>
		private static bool _logOnDisposeError = true;
		///<exclude/>
		private static bool _logOnReleaseError = true;

		///<exclude/>
		private bool _disposed = false;
		///<exclude/>
		private SecurityCredentials _credentials;
		///<exclude/>
		private SecurityInterceptor _interceptor;
		///<exclude/>
		private AbstractSecurityObserver _observer;

		/// <summary>Holds the assembly version for this class.
		/// <exclude/>
		/// </summary>
		private string _implementationAssemblyVersion;
		#region Public Member Functions

		/// <summary>
		/// A <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security.Observer"/> property that can be used to
		/// add pre- and post-operation behaviors (in the form of an object
		/// that extends <see cref="BrariVan.Core.Security.ClientSecurityImpl.AbstractSecurityObserver"/>) to any of
		/// the methods of this component.
		/// </summary>
		/// <remarks>
		/// Use with caution:  Implementing  an
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.AbstractSecurityObserver"/> that
		/// alters the state of the component is an acceptable way of
		/// extending BrariVan Ramp's base functionality.  However, improperly
		/// implemented pre- and post-operation observer methods could
		/// cause this component to malfunction. You should read
		/// the product documentation and examine this component's
		/// source code thoughtfully before extending its behavior
		/// with Observer methods.
		/// </remarks>
		public override AbstractSecurityObserver Observer
		{
			get
			{
				return _observer;
			}
			set
			{
				_observer = value;
			}
		}

		/// <summary>
		/// In local Security, the host is always the local machine.
		/// </summary>
		public override string Host
		{
			get
			{
				// Always reports the local machine; the setter ignores assignments.
				return Environment.MachineName;
			}
			set
			{
				// N/A
			}
		}

		/// <summary>
		/// In local Security, the port is always undefined.
		/// </summary>
		public override int Port
		{
			get
			{
				// Always -1 here because a local component has no port; the setter ignores
				// assignments.
				return -1;
			}
			set
			{
				// N/A
			}
		}

		//-----------------------------------------------------------------

		/// <seealso cref="BrariVan.Framework.Component.Component.GetInstanceInformation"/>
		public override InstanceInformation GetInstanceInformation()
		{
			// Built once for the whole process on first call and then shared by every instance; a
			// race may build it twice, and either result is kept.
			return InstanceInfo ?? (InstanceInfo = new InstanceInformation(
				"N/A",
				"Security",
				"Component",
				"N/A",
				"localhost",
				"N/A",
				"N/A",
				ImplementationClassName,
				ComponentInstanceType.Implementation.ToString(),
				ImplementationAssemblyVersion));
		}

		/// <summary>
		/// Gets the version of the .NET assembly containing this component implementation.
		/// <exclude/>
		/// </summary>
		/// <value>A string indicating the assembly version.</value>
		private string ImplementationAssemblyVersion
		{
			get
			{
				// Cached per instance because reading the assembly version is done through
				// reflection.
				if (_implementationAssemblyVersion == null)
				{
					_implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
				}

				return _implementationAssemblyVersion;
			}
		}

		/// <summary>Initializes a new instance of the <see cref="SecurityLocal"/> class.</summary>
		public SecurityLocal()
		{
		}

		/// <summary>Destructor.</summary>
		~ SecurityLocal()
		{
			// On the finalizer thread; OnDispose swallows and logs exceptions, so none escapes
			// from here.
			Dispose(false);
		}
		/// <summary>
		/// Authenticates to the
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/>
		/// subsystem.
		/// </summary>
		/// <param name="loginInformation">User information used when authenticating.</param>
		/// <returns>A <see cref="BrariVan.Core.Credential.SecurityCredentials"/> object.</returns>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.InvalidLoginInformationException"/>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override SecurityCredentials Authenticate(LoginInfo loginInformation)
		{
			try
			{
				// Every operation below follows this pattern: trace in, pre-hook, interceptor
				// call, post-hook, trace out. If anything throws, the post-hook and TraceOut are
				// skipped.
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				// Observer can be replaced or cleared at any time and is read afresh for each
				// hook, so the pre-hook and post-hook may see different observers.
				if (Observer != null) { Observer.PreAuthenticate(loginInformation); }
				SecurityCredentials securityCredentials = _interceptor.Authenticate(loginInformation);
				if (Observer != null) { Observer.PostAuthenticate(loginInformation); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return securityCredentials;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				// Any other exception, including a NullReferenceException when called before
				// OnInit or after dispose, becomes a SecurityException wrapping the original.
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Authenticates using the specified component name.
		/// This function exists to allow a 'Core Component' to provide the username and password.
		/// </summary>
		/// <param name="componentName">Name of the core component.</param>
		/// <returns>SecurityCredentials.</returns>
		public override SecurityCredentials Authenticate(ComponentName componentName)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (Observer != null) { Observer.PreAuthenticate(componentName); }
				// Here the component name, not user input, identifies who is signing in; the
				// username and password are supplied by the layer below.
				SecurityCredentials securityCredentials = _interceptor.Authenticate(componentName);
				if (Observer != null) { Observer.PostAuthenticate(componentName); }
				Log.TraceOut(ServiceLoggingCategory, sw);
				return securityCredentials;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Authenticates using the specified test name.
		/// This function exists to allow a 'Test Harness' to provide the username and password.
		/// </summary>
		/// <param name="testName">Name of the Test.</param>
		/// <returns>SecurityCredentials.</returns>
		public override SecurityCredentials Authenticate(TestName testName)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				if (Observer != null) { Observer.PreAuthenticate(testName); }
				// Same as the component overload, but the name identifies a test.
				SecurityCredentials securityCredentials = _interceptor.Authenticate(testName);
				if (Observer != null) { Observer.PostAuthenticate(testName); }
				Log.TraceOut(ServiceLoggingCategory, sw);
				return securityCredentials;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Indicates whether or not a user is authorized to
		/// access the
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</summary>
		/// <param name="loginInformation">User identification credentials.</param>
		/// <returns>True if the LoginInformation is valid, false otherwise.
		/// </returns>
		public override bool IsValidLoginNameAndPassword(LoginInfo loginInformation)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsValidLoginNameAndPassword(loginInformation); }
				bool isValid = _interceptor.IsValidLoginNameAndPassword(loginInformation);
				if (Observer != null) { Observer.PostIsValidLoginNameAndPassword(loginInformation); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return isValid;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Validates the login information.</summary>
		/// <param name="loginInformation">User identification credentials.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.InvalidLoginInformationException">Occurs when
		/// the login information is invalid.</exception>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Occurs when
		/// the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem is inaccessible.</exception>
		public override void ValidateLoginInformation(LoginInfo loginInformation)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreValidateLoginInformation(loginInformation); }
				// Signals invalid login only by throwing; returns normally when the information is
				// valid.
				_interceptor.ValidateLoginInformation(loginInformation);
				if (Observer != null) { Observer.PostValidateLoginInformation(loginInformation); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Invalidates credentials.
		/// </summary>
		/// <param name="credentials">Credentials.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Occurs when
		/// the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem is inaccessible.</exception>
		public override void InvalidateCredentials(SecurityCredentials credentials)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreInvalidateCredentials(credentials); }
				_interceptor.InvalidateCredentials(credentials);
				if (Observer != null) { Observer.PostInvalidateCredentials(credentials); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Verifies that the user associated with the specified
		/// credentials IS authorized (i.e. should be granted) to
		/// access all parts of the system.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <exception cref="UserNotAuthorizedException">Thrown if the credentials
		/// are not authorized for system access.</exception>
		public override void AuthorizeSystemAccess(SecurityCredentials credentials)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreAuthorizeSystemAccess(credentials); }
				// Throws instead of returning false when access is denied; the post-hook runs only
				// when access is granted.
				_interceptor.AuthorizeSystemAccess(credentials);
				if (Observer != null) { Observer.PostAuthorizeSystemAccess(credentials); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Indicates whether or not the user associated with the specified
		/// credentials is authorized (i.e. should be granted) to
		/// access system.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.UserNotAuthorizedException">Thrown if the
		/// credentials are not authorized for system access.</exception>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <returns><c>true</c> if the user associated with the specified credentials
		/// is authorized to access system.</returns>
		public override bool IsAuthorizedSystemAccess(SecurityCredentials credentials)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsAuthorizedSystemAccess(credentials); }
				bool isAuthorized = _interceptor.IsAuthorizedSystemAccess(credentials);
				if (Observer != null) { Observer.PostIsAuthorizedSystemAccess(credentials); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return isAuthorized;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Determines whether the user associated with the specified
		/// credentials is authorized (i.e. should be granted) to
		/// the specified operation.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <param name="operation">Operation that user is trying to use.</param>
		/// <param name="desiredPermission"><see cref="SecurableOperationPermission"/> required to perform the operation.</param>
		/// <returns>True/False indicating if the user is authorized (i.e. should be granted access).</returns>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		public override bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsAuthorized(credentials, operation, desiredPermission); }
				bool isAuthorized = _interceptor.IsAuthorized(credentials, operation, desiredPermission);
				if (Observer != null) { Observer.PostIsAuthorized(credentials, operation, desiredPermission); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return isAuthorized;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Determines whether the user associated with the specified
		/// credentials is authorized (i.e. should be granted) to
		/// the specified data.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <param name="data">The <see cref="SecurableData"/> object to use for the
		/// authorization check.</param>
		/// <param name="desiredPermission"><see cref="SecurableDataPermission"/> required to perform the operation.</param>
		/// <returns>True/False indicating if the user is authorized (i.e. should be granted access).</returns>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		public override bool IsAuthorized(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsAuthorized(credentials, data, desiredPermission); }
				bool isAuthorized = _interceptor.IsAuthorized(credentials, data, desiredPermission);
				if (Observer != null) { Observer.PostIsAuthorized(credentials, data, desiredPermission); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return isAuthorized;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Verifies that the user associated with the specified
		/// credentials IS authorized (i.e. should be granted) to
		/// the specified operation.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <param name="operation">Operation that user is trying to use.</param>
		/// <param name="desiredPermission"><see cref="SecurableOperationPermission"/> required to perform the operation.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <exception cref="UserNotAuthorizedException">Thrown if the credentials are
		/// not authorized for the desired permissions for the specified
		/// operation.</exception>
		public override void Authorize(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission desiredPermission)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreAuthorize(credentials, operation, desiredPermission); }
				// Denial surfaces as an exception, so PostAuthorize runs only for granted
				// requests.
				_interceptor.Authorize(credentials, operation, desiredPermission);
				if (Observer != null) { Observer.PostAuthorize(credentials, operation, desiredPermission); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Verifies that the user associated with the specified
		/// credentials IS authorized (i.e. should be granted) to
		/// the specified data.</summary>
		/// <param name="credentials">Credentials for the user or application
		/// that is requesting an access check.</param>
		/// <param name="data">The <see cref="SecurableData"/> object to use for the
		/// authorization check.</param>
		/// <param name="desiredPermission"><see cref="SecurableDataPermission"/> required to access the data.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <exception cref="UserNotAuthorizedException">Thrown if the credentials are
		/// not authorized for the desired permissions for the specified
		/// data.</exception>
		public override void Authorize(SecurityCredentials credentials, SecurableData data, SecurableDataPermission desiredPermission)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreAuthorize(credentials, data, desiredPermission); }
				_interceptor.Authorize(credentials, data, desiredPermission);
				if (Observer != null) { Observer.PostAuthorize(credentials, data, desiredPermission); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Retrieves the <see cref="SecurableOperationPermission"/> that
		/// the provided <see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> has for the
		/// specified operation.</summary>
		/// <param name="credentials"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> for which to
		/// retrieve permissions.</param>
		/// <param name="operation">Operation for which to retrieve permissions.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <returns>Permissions for the specified operation.</returns>
		public override SecurableOperationPermission GetPermissions(SecurityCredentials credentials, SecurableOperation operation)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetPermissions(credentials, operation); }
				SecurableOperationPermission permissions = _interceptor.GetPermissions(credentials, operation);
				if (Observer != null) { Observer.PostGetPermissions(credentials, operation); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return permissions;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>Retrieves the <see cref="SecurableDataPermission"/> that
		/// the provided <see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> has for the
		/// specified SecurableData.</summary>
		/// <param name="credentials"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> for which to
		/// retrieve permissions.</param>
		/// <param name="data">The <see cref="SecurableData"/> object to use for the
		/// authorization check.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <returns>Permissions for the specified operation.</returns>
		public override SecurableDataPermission GetPermissions(SecurityCredentials credentials, SecurableData data)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetPermissions(credentials, data); }
				SecurableDataPermission permissions = _interceptor.GetPermissions(credentials, data);
				if (Observer != null) { Observer.PostGetPermissions(credentials, data); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return permissions;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Retrieves all of the <see cref="SecurableOperationPermission"/>s that
		/// the provided <see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> has for the
		/// specified operations.
		/// </summary>
		/// <param name="credentials"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> for which to
		/// retrieve permissions.</param>
		/// <param name="operations"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurableOperation"/> for which to
		/// retrieve permissions.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <returns>A dictionary containing all found operations and their
		/// corresponding permissions.</returns>
		public override SecurableOperationPermissionDictionary GetPermissions(SecurityCredentials credentials,
			IEnumerable<SecurableOperation> operations)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				// The same sequence is handed to the pre-hook, the interceptor and the post-hook,
				// so a lazily evaluated sequence may be enumerated several times.
				if (Observer != null) { Observer.PreGetPermissions(credentials, operations); }
				SecurableOperationPermissionDictionary permissions = _interceptor.GetPermissions(credentials, operations);
				if (Observer != null) { Observer.PostGetPermissions(credentials, operations); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return permissions;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Retrieves all of the <see cref="SecurableDataPermission"/>s that
		/// the provided <see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> has for the
		/// specified SecurableData.
		/// </summary>
		/// <param name="credentials"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityCredentials"/> for which to
		/// retrieve permissions.</param>
		/// <param name="data"><see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurableData"/> for which to
		/// retrieve permissions.</param>
		/// <exception cref="SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <returns>A dictionary containing all found operations and their
		/// corresponding permissions.</returns>
		public override SecurableDataPermissionDictionary GetPermissions(SecurityCredentials credentials,
			IEnumerable<SecurableData> data)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetPermissions(credentials, data); }
				SecurableDataPermissionDictionary permissions = _interceptor.GetPermissions(credentials, data);
				if (Observer != null) { Observer.PostGetPermissions(credentials, data); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return permissions;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Registers securable operations and their corresponding
		/// permissions. </summary>
		/// <param name="operations">An list of <see cref="BrariVan.Core.Security.ClientSecurityImpl.SecurableOperation"/>
		/// whose permissions are to be registered.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Thrown if there is a
		/// problem accessing the <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem.</exception>
		/// <seealso cref="BrariVan.Core.Security.ClientSecurityImpl.SecurableOperation"/>
		/// <seealso cref="BrariVan.Core.Security.ClientSecurityImpl.SecurablePermission"/>
		public override void RegisterSecurableOperations(IEnumerable<SecurableOperation> operations)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreRegisterSecurableOperations(operations); }
				// The pre-hook, interceptor and post-hook all receive the same sequence, so a
				// lazily evaluated one may be enumerated more than once.
				_interceptor.RegisterSecurableOperations(operations);
				if (Observer != null) { Observer.PostRegisterSecurableOperations(operations); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Returns all the registered operations.
		/// </summary>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException">Occurs when the
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> subsystem is inaccessible.</exception>
		/// <returns>Operations list containing registered operations.</returns>
		public override SecurableOperationCollection GetRegisteredSecurableOperations()
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetRegisteredSecurableOperations(); }
				SecurableOperationCollection resultsCollection = _interceptor.GetRegisteredSecurableOperations();
				if (Observer != null) { Observer.PostGetRegisteredSecurableOperations(); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return resultsCollection;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Adds the role.
		/// </summary>
		/// <param name="dbSession">The db session.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="role">The role.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override void AddRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreAddRole(dbSession, credentials, role); }
				_interceptor.AddRole(dbSession, credentials, role);
				if (Observer != null) { Observer.PostAddRole(dbSession, credentials, role); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Gets the (automatically generated) role for the given administration policy.
		/// </summary>
		/// <param name="policy">The policy.</param>
		/// <returns>SecurityRole.</returns>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override SecurityRole GetRoleForPolicy(Policy policy)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetRoleForPolicy(policy); }
				SecurityRole result = _interceptor.GetRoleForPolicy(policy);
				if (Observer != null) { Observer.PostGetRoleForPolicy(policy); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return result;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Deletes the role.
		/// </summary>
		/// <param name="dbSession">The db session.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="role">The role.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override void DeleteRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreDeleteRole(dbSession, credentials, role); }
				_interceptor.DeleteRole(dbSession, credentials, role);
				if (Observer != null) { Observer.PostDeleteRole(dbSession, credentials, role); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Gets the role.
		/// </summary>
		/// <param name="dbSession">The db session.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="roleId">The role id.</param>
		/// <returns>SecurityRole.</returns>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override SecurityRole GetRole(DBSession dbSession, SecurityCredentials credentials, int roleId)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetRole(dbSession, credentials, roleId); }
				SecurityRole result = _interceptor.GetRole(dbSession, credentials, roleId);
				if (Observer != null) { Observer.PostGetRole(dbSession, credentials, roleId); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return result;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Updates the role.
		/// </summary>
		/// <param name="dbSession">The db session.</param>
		/// <param name="credentials">The credentials.</param>
		/// <param name="role">The role.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override void UpdateRole(DBSession dbSession, SecurityCredentials credentials, SecurityRole role)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreUpdateRole(dbSession, credentials, role); }
				_interceptor.UpdateRole(dbSession, credentials, role);
				if (Observer != null) { Observer.PostUpdateRole(dbSession, credentials, role); }

				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Same delegation as the other members, identifying the user by credentials instead of
		/// login information.
		/// </summary>
		public override bool IsAdministrator(SecurityCredentials credentials)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsAdministrator(credentials); }
				bool result = _interceptor.IsAdministrator(credentials);
				if (Observer != null) { Observer.PostIsAdministrator(credentials); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return result;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Determines whether the user specified by the given <see cref="LoginInfo"/> object
		/// is an administrator.
		/// </summary>
		/// <param name="loginInformation">The login information.</param>
		/// <returns><c>true</c> if [is administrator] [the specified login information]; otherwise, <c>false</c>.</returns>
		public override bool IsAdministrator(LoginInfo loginInformation)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreIsAdministrator(loginInformation); }
				bool result = _interceptor.IsAdministrator(loginInformation);
				if (Observer != null) { Observer.PostIsAdministrator(loginInformation); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return result;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Gets the roles for credentials.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <returns>SecurityRoleDictionary.</returns>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		public override SecurityRoleDictionary GetRolesForCredentials(SecurityCredentials credentials)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);

				if (Observer != null) { Observer.PreGetRolesForCredentials(credentials); }
				SecurityRoleDictionary result = _interceptor.GetRolesForCredentials(credentials);
				if (Observer != null) { Observer.PostGetRolesForCredentials(credentials); }

				Log.TraceOut(ServiceLoggingCategory, sw);

				return result;
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <summary>
		/// Changes the password used for the architecture database.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="connectionInfo">The connection information.</param>
		/// <param name="newPassword">The new password.</param>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.SecurityException"/>
		/// <exception cref="BrariVan.Core.Security.ClientSecurityImpl.UserNotAuthorizedException"/>
		public override void ChangeDatabasePassword(SecurityCredentials credentials, ConnectionInformation connectionInfo, string newPassword)
		{
			try
			{
				Stopwatch sw = Log.TraceIn(ServiceLoggingCategory);
				// The new password is passed in plain form to both observer hooks, so observers
				// receive it.
				if (Observer != null) { Observer.PreChangeDatabasePassword(credentials, connectionInfo, newPassword); }
				_interceptor.ChangeDatabasePassword(credentials, connectionInfo, newPassword);
				if (Observer != null) { Observer.PostChangeDatabasePassword(credentials, connectionInfo, newPassword); }
				Log.TraceOut(ServiceLoggingCategory, sw);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}
		/// <summary>Releases all the resources used by this
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/>
		/// instance.</summary>
		public override void Dispose()
		{
			Dispose(true);
			// The finalizer would only repeat OnDispose, which the _disposed flag already guards
			// against.
			GC.SuppressFinalize(this);
		}

		/// <summary>Releases all the resources used by this
		/// <see cref="BrariVan.Core.Security.ClientSecurityImpl.Security"/> instance.</summary>
		/// <param name="disposeManagedResources">Indicates that managed resources should be freed.</param>
		private void Dispose(bool disposeManagedResources)
		{
			// Makes dispose run at most once, whether from Dispose or the finalizer.
			if (! _disposed)
			{
				// Runs the same cleanup for both managed and finalizer paths;
				// disposeManagedResources is not consulted.
				OnDispose();
				_disposed = true;
			}
		}
		#endregion

		#region Start-Up & Shutdown Member Functions

		/// <exclude/>
		public override void OnInit(object initData)
		{
			// Kept for later reinit and for initializing the interceptor and implementation; the
			// cast throws if initData is not SecurityCredentials, and that is wrapped below.
			_credentials = (SecurityCredentials) initData;

			try
			{
				InitializeInterceptorInstance();
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				// Only initialization failures carry the ComponentInitializationError code;
				// failures in later operations are wrapped without a code.
				throw new SecurityException(e, ErrorCode.ComponentInitializationError, "SecurityLocal");
			}
		}

		/// <exclude/>
		public override void OnReinit(object initData)
		{
			// Only a singleton implementation is re-initialized; with other strategies this does
			// nothing, and nothing happens before the first OnInit has initialized the strategy.
			if (IsCreationStrategyInitialized)
			{
				if (CreationStrategy is SingletonInstanceCreationStrategy)
				{
					// Held so reinit of the shared singleton cannot overlap its first
					// initialization or another reinit.
					lock (ObjectLock)
					{
						ClientSecurityImpl result = (ClientSecurityImpl) CreationStrategy.GetInstance(ImplementationClassName);
						// Re-initializes with the credentials saved by OnInit, not with initData.
						result.OnReinit(_credentials);
					}
				}
			}
		}

		///<exclude/>
		private void InitializeInterceptorInstance()
		{
			// The implementation must exist before the secure delegator wraps it and before the
			// interceptor is initialized.
			ClientSecurityImpl implementationInstance = GetImplementationInstance();
			ISecuritySecureDelegator secureDelegator = new SecuritySecure(implementationInstance);

			_interceptor = InterceptorHelper.GetInterceptorInstance();

			_interceptor.OnInit(_credentials);
			// Assigned after OnInit on the interceptor; every public operation calls through
			// _interceptor, so they all require OnInit to have completed.
			_interceptor.SecureDelegator = secureDelegator;
		}

		///<exclude/>
		private ClientSecurityImpl GetImplementationInstance()
		{
			ClientSecurityImpl instance = null;

			if (! IsCreationStrategyInitialized)
			{
				// Double-checked lock: only the first instance in the process reads the deployment
				// spec and builds the shared creation strategy, so every later SecurityLocal
				// reuses the same ImplementationClassName and CreationStrategy.
				lock (ObjectLock)
				{
					// Re-tested inside the lock because another thread may have finished
					// initialization while this one was waiting; without it the strategy would be
					// built twice.
					if (! IsCreationStrategyInitialized)
					{
						ImplementationClassName = ConfigurationManager.DeploymentSpec.ImplementationClass;

						ConfiguredCreationStrategyType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

						ConfigurationSection section = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();
						// The parameter name is the enum member's name with
						// "InstanceCreationStrategy" appended; the strategy class name is read from
						// its "Class" attribute.
						string creationStrategyClassName = section.GetParameter(Enum.GetName(typeof(InstanceCreationStrategyType), ConfiguredCreationStrategyType) + "InstanceCreationStrategy").GetAttribute("Class").Value;
						Type creationStrategyType = Type.GetType(creationStrategyClassName);
						// A missing parameter, attribute or unresolvable type fails here with a
						// non-BaseException, which OnInit wraps as a ComponentInitializationError.
						CreationStrategy = (IInstanceCreationStrategy) Activator.CreateInstance(creationStrategyType);

						Log.Debug(ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of ClientSecurityImpl");
					}

					if (CreationStrategy == null)
					{
						// Reached only if Activator returned null; a missing type or a failed cast
						// would already have thrown.
						throw new SecurityException(ErrorCode.ComponentInitializationError, "Security Strategy");
					}

					// For a singleton strategy, only the first caller to pass through
					// initialization runs OnInit, with its own credentials; later callers get the
					// shared instance without re-initializing it.
					if (CreationStrategy is SingletonInstanceCreationStrategy)
					{
						instance = (ClientSecurityImpl) CreationStrategy.GetInstance(ImplementationClassName);
						instance.OnInit(_credentials);
					}

					// Set last, after the strategy and the first singleton init succeed, so an
					// exception above leaves the flag false and the next call retries the whole
					// setup.
					IsCreationStrategyInitialized = true;
				}
			}

			// Reached by every call after the first, and by the first call when the strategy is
			// not a singleton.
			if (instance == null)
			{
				instance = (ClientSecurityImpl) CreationStrategy.GetInstance(ImplementationClassName);

				// Only an always-create strategy hands back a fresh object needing OnInit here;
				// any other non-singleton strategy is assumed to return an instance already
				// initialized.
				if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
				{
					instance.OnInit(_credentials);
				}
			}

			// The type read by the one-time initialization, for every instance.
			instance.CreationStrategyType = ConfiguredCreationStrategyType;

			return instance;
		}

		///<exclude/>
		public override void OnRegister()
		{
			try
			{
				// Serialized on the same static lock as initialization, dispose and release, so
				// one instance's registration cannot interleave with another's lifecycle step.
				lock (ObjectLock)
				{
					_interceptor.OnRegister();
				}
			}
			catch (BaseException)
			{
				throw;
			}
			catch (System.Exception e)
			{
				throw new SecurityException(e);
			}
		}

		/// <exclude/>
		public override void OnDispose()
		{
			try
			{
				// The static lock is shared by all instances, so dispose of one instance waits for
				// any other instance's init, register or release.
				lock (ObjectLock)
				{
					if (_interceptor != null)
					{
						_interceptor.OnDispose();
					}
					// Resets the warn-once flag after a clean dispose, so the next failure is
					// logged again.
					_logOnDisposeError = true;
				}
			}
			catch(Exception e)
			{
				// Dispose errors are logged rather than thrown, so finalizer and Dispose calls
				// never raise; consecutive failures across all instances produce only one warning.
				if (_logOnDisposeError)
				{
					Log.Warn(ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + e.Message);
					_logOnDisposeError = false;
				}
			}
			finally
			{
				// Cleared even on failure, so after dispose every operation that uses _interceptor
				// fails, and the observer hooks stop firing.
				_interceptor = null;
				Observer = null;
			}
		}

		///<exclude/>
		public override void OnRelease()
		{
			try
			{
				lock (ObjectLock)
				{
					if (_interceptor != null)
					{
						_interceptor.OnRelease();
					}
					// Same warn-once pattern as dispose, with its own flag; release does not clear
					// the interceptor, so the instance stays usable.
					_logOnReleaseError = true;
				}
			}
			catch(Exception e)
			{
				if (_logOnReleaseError)
				{
					Log.Warn(ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + e.Message);
					_logOnReleaseError = false;
				}
			}
		}

		#endregion
	}
}
