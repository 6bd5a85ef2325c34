using System;
using BrariVan.Core.Credential;
using BrariVan.Utility.Common;

namespace BrariVan.Core.Security.ClientSecurityImpl {

	/// <summary>
	/// Credentials class to be used by the security component.  Will be flagged
	/// as a system user in our systemUser* tables, so its usage from within Security should
	/// bypass any DataAccess object security checks.
	/// </summary>
	[Serializable]
	internal sealed class SecurityComponentCredentials : SecurityCredentials {

		/// <summary>
		/// Constructor
		/// </summary>
		public SecurityComponentCredentials() : base() {
			// Set the unique credential info
			PrincipalName = "Security";

			// Security key for use with the database, from the settings
			Token = Security.Configuration.GetStringParameter(TokenConfigParam).Value;
		}

		/// <summary>
		/// Settings parameter holding the security key
		/// </summary>
		internal const string TokenConfigParam = "securityComponentToken";
	}
}
