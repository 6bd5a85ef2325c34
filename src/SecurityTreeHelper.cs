using System;
using System.Xml;
using System.IO;

namespace BrariVan.Core.Security.ClientSecurityImpl {
	/// <summary>
	/// Determines the version of the incoming xml and returns an instance of the xml parser
	/// suited the the version.
	/// </summary>
	internal static class SecurityTreeHelper {
		private static readonly string _securityRoleNodeName = "securityRole";
		private static readonly string _securityRoleVersionAttrName = "version";
		private static readonly string _version8_0 = "8.0";
		private static readonly string _version7_x = "7.x";

		/// <summary>
		/// Returns the version of the xml that was passed in.
		/// </summary>
		/// <param name="securityTreeXml">Incoming xml</param>
		/// <returns>version number as a string</returns>
		private static string GetSecurityTreeXmlVersion(string securityTreeXml) {
			// no xml, no version
			if (!string.IsNullOrEmpty(securityTreeXml)) {
				using (StringReader stream = new StringReader(securityTreeXml.Trim())) {
					XmlReader reader = XmlReader.Create(stream);
					// A document with no securityRole element is treated as the old format.
					if (reader.ReadToFollowing(_securityRoleNodeName))
						return reader.GetAttribute(_securityRoleVersionAttrName);
				}
				// Non-empty XML without a securityRole node is reported as 7.x. A securityRole
				// node with no version attribute yields null, which also falls through to the 7.x
				// parser.
				return _version7_x;
			}
			// Empty or null input gives an empty string, which is not "8.0", so the 7.x parser
			// runs and returns an empty dictionary.
			return string.Empty;
		}

		/// <summary>
		/// Interprets the incoming xml by determining it's version and then delegating
		/// the parsing to more specialized parsers that return a SecurableDataPermissionDictionary
		/// from the incoming xml.
		/// </summary>
		/// <param name="securityTreeXml">Xml to be read</param>
		/// <returns>Populated SecurableDataPermissionDictionary</returns>
		public static SecurableDataPermissionDictionary BuildSecurableDataPermissionDictionary(string securityTreeXml) {
			string version = GetSecurityTreeXmlVersion(securityTreeXml);
			if (version == _version8_0)
				return SecurityTreeParser.BuildSecurableDataPermissionDictionary(securityTreeXml);
			// the delegation version
			return SecurityTree7xParser.BuildSecurableDataPermissionDictionary(securityTreeXml);
		}

		/// <summary>
		/// Interprets the incoming xml by determining it's version and then delegating
		/// the parsing to more specialized parsers that return a SecurableOperationPermissionDictionary
		/// from the incoming xml.
		/// </summary>
		/// <param name="securityTreeXml">Xml to be read</param>
		/// <returns>Populated SecurableOperationPermissionDictionary</returns>
		public static SecurableOperationPermissionDictionary BuildSecurableOperationPermissionDictionary(string securityTreeXml) {
			string version = GetSecurityTreeXmlVersion(securityTreeXml);
			if (version == _version8_0)
				return SecurityTreeParser.BuildSecurableOperationPermissionDictionary(securityTreeXml);
			// the delegation version
			return SecurityTree7xParser.BuildSecurableOperationPermissionDictionary(securityTreeXml);
		}

		/// <summary>
		/// Takes the info in the incoming role object and returns version 8 xml
		/// </summary>
		/// <param name="role">Holds the permission info to script into xml</param>
		/// <returns></returns>
		public static string BuildSecurityTreeXmlFromRole(SecurityRole role) {
			// Roles are always written in the current format, even when they were loaded from 7.x
			// XML.
			return SecurityTreeParser.BuildSecurityTreeXmlFromRole(role);
		}

	}// end class

}
