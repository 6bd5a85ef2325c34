using System;
using System.Collections.Generic;
using BrariVan.Core.Credential;

namespace BrariVan.Core.Security.ClientSecurityImpl {
	/// <summary>
	/// The key for this dictionary is the instance of the SecurityCredential for this
	/// profile.  The value is the SecurityProfile instance associated with that Credential.
	/// </summary>
	internal class ProfileDictionary : Dictionary<SecurityCredentials, SecurityProfile>{
		/// <summary>
		/// Locate a SecurityProfile based on its PrincipalName
		/// </summary>
		/// <param name="name">Principal name of the SecurityCredentials to look up in this dictionary</param>
		/// <returns></returns>
		public SecurityProfile GetProfileByName(string name) {
			// This is a linear scan with a case-sensitive comparison, and the first match wins. A
			// credential with a null PrincipalName throws here.
			foreach (SecurityCredentials key in Keys)
				if (key.PrincipalName.Equals(name))
					return this[key];
			return null;
		}
	}
}
