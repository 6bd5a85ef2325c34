using System;
using System.Diagnostics;
using BrariVan.Utility.Common;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Core.Security.ClientSecurityImpl {

	/// <summary>
	/// The InterceptorHelper has all the methods related to the
	/// loading and instantiating of the Interceptor.  In this class, we don't hold
	/// an instance to our interceptor of any kind.  An instance is returned for the 
	/// specified implementation class, and the default is used if it is not specified.
	/// </summary>
	[DebuggerNonUserCodeAttribute()]
	internal static class InterceptorHelper {
		private static Type _interceptorClassReflectedType;
		private static volatile bool _interceptorClassInitialized;

		/// <summary>
		/// Return and instance of the specified Interceptor implementation.  This method
		/// does not cache the instance.
		/// </summary>
		/// <returns>SecurityInterceptor instance</returns>
		/// <exception cref="SecurityException">If unable to reflect the Interceptor class; or if unable to 
		/// read the configured Interceptor class.</exception>
		public static SecurityInterceptor GetInterceptorInstance() {
			SecurityInterceptor interceptorInstance = null;

			// The flag is set only once the config read has succeeded, so a thread that sees it set
			// also sees the configured type, and a failed read is retried by the next call.
			if (!_interceptorClassInitialized) {
				lock (_interceptorCreationLock) {
					// Checked a second time inside the lock so that only one thread reads the
					// configuration.
					if (!_interceptorClassInitialized) {
						// Read the .config file
						try {
							string interceptorClassName = ConfigurationManager.DeploymentSpec.InterceptorClass;
							if (ValueUtility.IsNotEmptyOrNullString(interceptorClassName)) {
								// Reflect the interceptor class
								_interceptorClassReflectedType = Type.GetType(interceptorClassName);
								// Type.GetType returns null for a name it cannot resolve, so an
								// unresolvable configured name is reported here instead of
								// silently using the default.
								if (_interceptorClassReflectedType == null) {
									throw new SecurityException(ErrorCode.ComponentInitializationError,
										"Service Interceptor type: " + interceptorClassName);
								}
							}
							_interceptorClassInitialized = true;
						} catch(BaseException) {
							// Framework exceptions pass through unchanged; any other failure is
							// wrapped as a component initialization error.
							throw;
						} catch (Exception e) {
							throw new SecurityException(e, ErrorCode.ComponentInitializationError, "Service Interceptor");
						}
					}
				}
			}

			// If the a class exists, use it; otherwise, use the default interceptor
			if (_interceptorClassReflectedType != null) {
				// A new instance is created on every call; only the reflected type is cached. The
				// configured type must have a public parameterless constructor and derive from
				// SecurityInterceptor, or this cast throws.
				interceptorInstance = (SecurityInterceptor) Activator.CreateInstance(_interceptorClassReflectedType);
			} else {
				// Return the standard interceptor
				interceptorInstance = new SecurityInterceptor();
			}

			return interceptorInstance;
		}

		#region Private fields

		private static object _interceptorCreationLock = new object();
		#endregion

	}
}
