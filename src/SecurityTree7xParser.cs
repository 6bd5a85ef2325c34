using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using BrariVan.Utility.Common;

namespace BrariVan.Core.Security.ClientSecurityImpl {
	/// <summary>
	/// Contains methods for parsing legacy version 7.x security tree xml into a 
	/// SecurableOperationPermissionDictionary and SecurableDataPermissionDictionary.
	/// </summary>
	internal static class SecurityTree7xParser {

		private const string _keyAttributeName = "KEY";
		private const string _valueAttributeName = "VALUE";
		private const string _flagsAttributeName = "FLAGS";

		private const string _moduleName = "MODULE";
		private const string _DdeModuleName = "DDEMODULE";
		private const string _staffName = "STAFF";
		private const string _departmentName = "DEPARTMENT";
		private const string _locationName = "LOCATION";

		private const string _administrationOperationName = "ADMINISTRATION";
		private const string _auditingOperationName = "AUDITING";
		private const string _remoteControlOperationName = "REMOTE_CONTROL";
		
		private const string _DdeDomainName = "DROPDOWNEDIT";
		private const string _secureOpView = "View";
		private const string _secureOpModify = "Modify";
		private const string _secureOpDelete = "Delete";
		private const string _secureOpAdd = "Add";

		private const string _flagOn = "1";

		private static readonly string _securityTreeNodeName = "SECURITYTREE";
		private static readonly string _securityNodeName = "SECURITYNODE";

		/// <summary>
		/// Interprets the xml and returns a SecurableOperationPermissionDictionary
		/// </summary>
		/// <param name="securityTreeXml">Xml to be read</param>
		/// <returns>Exposed through delegation, the SecurableOperationPermissionsDictionary will the
		/// parsed version of the incoming xml.</returns>
		public static SecurableOperationPermissionDictionary BuildSecurableOperationPermissionDictionary(string securityTreeXml) {
			SecurableOperationPermissionDictionary opPermissions = new SecurableOperationPermissionDictionary();
			// check for null
			if (!string.IsNullOrEmpty(securityTreeXml)) {
				using (System.IO.StringReader stream = new System.IO.StringReader(securityTreeXml.Trim())) {
					XmlReader reader = XmlReader.Create(stream);
					// read to the first node. Ignore the xml node
					reader.ReadToFollowing(_securityNodeName);
					// A do/while is used because ReadToFollowing has already positioned the reader
					// on the first SECURITYNODE, and that node must be examined before Read moves
					// past it. Every later node is visited too, including end elements, which
					// carry no attributes.
					do {
						if (reader.HasAttributes) {
							string key = reader.GetAttribute(_keyAttributeName);
							//if not a datapermissionnode, continue
							if (!IsDataPermissionNode(key)) {
								// Get the other attributes
								string value = reader.GetAttribute(_valueAttributeName);
								string flags = reader.GetAttribute(_flagsAttributeName);

								// Nodes missing any of the three attributes are skipped rather
								// than rejected.
								if (key != null && value != null && flags != null)
									ProcessOperationNode(key, value, flags, opPermissions);
							}
						}
					} while (reader.Read());
				}
			}
			return opPermissions;
		}

		/// <summary>
		/// Interprets the xml and returns a SecurableDataPermissionDictionary
		/// </summary>
		/// <param name="securityTreeXml">Xml to be read</param>
		/// <returns>Exposed through delegation, the SecurableDataPermissionDictionary will the
		/// parsed version of the incoming xml.</returns>
		public static SecurableDataPermissionDictionary BuildSecurableDataPermissionDictionary(string securityTreeXml) {
			SecurableDataPermissionDictionary dataPermissions = new SecurableDataPermissionDictionary();
			// check for null
			if (!string.IsNullOrEmpty(securityTreeXml)) {
				using (System.IO.StringReader stream = new System.IO.StringReader(securityTreeXml.Trim())) {
					XmlReader reader = XmlReader.Create(stream);
					// read to the first node. Ignore the xml node
					reader.ReadToFollowing(_securityNodeName);
					do {
						if (reader.HasAttributes) {
							string key = reader.GetAttribute(_keyAttributeName);
							//if a datapermissionnode, continue
							if (IsDataPermissionNode(key)) {
								// Get the other attributes
								string value = reader.GetAttribute(_valueAttributeName);
								string flags = reader.GetAttribute(_flagsAttributeName);

								// Data nodes need a non-empty VALUE because it becomes the record
								// name; operation nodes only need it to be present.
								if (key != null && flags != null && ValueUtility.IsNotEmptyOrNullString(value))
									ProcessDataNode(key, value, flags, dataPermissions);
							}
						}
					} while (reader.Read());
				}
			}
			return dataPermissions;
		}

		/// <summary>
		/// Creates an XML tree that represents the current state of the
		/// user's security roles, data permissions, etc.
		/// </summary>
		/// <returns>System.String</returns>
		public static string BuildSecurityTreeXmlFromRole(SecurityRole role) {
			StringBuilder stringBuilder = new StringBuilder();
			XmlWriter xmlWriter = XmlWriter.Create(stringBuilder);

			// Write the opening node of the document
			xmlWriter.WriteStartElement(_securityTreeNodeName);
			SecurableOperationPermissionDictionary DDOpPermission = new SecurableOperationPermissionDictionary();
			Dictionary<string, SecurableDataPermission> objectDomainOpName = new Dictionary<string,SecurableDataPermission>();
			if (role != null) {

				// Write data module permissions ---------
				SecurableDataPermission permission;
				foreach (SecurableData dataID in role.DataPermissions.Keys) {
					permission = role.DataPermissions[dataID];
					// Only department, location and staff restrictions are written; any other
					// field is skipped by the continue without opening an element.
					switch (dataID.Field) {
						case SecureDataField.Department:
							xmlWriter.WriteStartElement(_securityNodeName);
							xmlWriter.WriteAttributeString(_keyAttributeName, _departmentName);
							break;
						case SecureDataField.Location:
							xmlWriter.WriteStartElement(_securityNodeName);
							xmlWriter.WriteAttributeString(_keyAttributeName, _locationName);
							break;
						case SecureDataField.Staff:
							xmlWriter.WriteStartElement(_securityNodeName);
							xmlWriter.WriteAttributeString(_keyAttributeName, _staffName);
							break;
						default:
							continue;
					}
					xmlWriter.WriteAttributeString(_valueAttributeName, dataID.Name);
					// The flags value is the integer value of the permission, the same form that
					// ProcessDataNode parses back.
					xmlWriter.WriteAttributeString(_flagsAttributeName, ((int)permission).ToString());
					xmlWriter.WriteEndElement();
				}// end data module permissions

				// Write operation permissions ------- 
				SecurableOperationPermission operationPermission;
				foreach (SecurableOperation operationID in role.OperationsPermissions.Keys) {
					operationPermission = role.OperationsPermissions[operationID];
					// An operation with no domain is a global operation such as ADMINISTRATION and
					// is written directly as a MODULE node.
					if(string.IsNullOrEmpty(operationID.Domain)) {
						xmlWriter.WriteStartElement(_securityNodeName);
						xmlWriter.WriteAttributeString(_keyAttributeName, _moduleName);
						xmlWriter.WriteAttributeString(_valueAttributeName, operationID.Name);
						xmlWriter.WriteAttributeString(_flagsAttributeName, ((int)operationPermission).ToString());
						xmlWriter.WriteEndElement();
					} else {
						// check for the dropdown...they are treated differently in 7x
						if (operationID.Domain == _DdeDomainName)
							DDOpPermission.Add(operationID, operationPermission);
						else {
							// check for crud item. and if it's allowed
							if (OperationIsCrud(operationID.Name) && operationPermission ==  SecurableOperationPermission.Allow) {
								// see if it's already been added to the dictionary for this module
								if (objectDomainOpName.ContainsKey(operationID.Domain))
									objectDomainOpName[operationID.Domain] = objectDomainOpName[operationID.Domain] |
										GetPermissionFlagFromCrudOpName(operationID.Name);
								else
									objectDomainOpName[operationID.Domain] = GetPermissionFlagFromCrudOpName(operationID.Name);
							}
						}
					}
				}// end operation permissions

				// write Dropdown module permissions ...these are just gathered together under the dropdown module
				if (DDOpPermission.Count > 0) {
					// This MODULE node stays open so that the dropdown nodes are written as its
					// children; the outer end element below closes it.
					xmlWriter.WriteStartElement(_securityNodeName);
					xmlWriter.WriteAttributeString(_keyAttributeName, _moduleName);
					xmlWriter.WriteAttributeString(_valueAttributeName, _DdeDomainName);
					xmlWriter.WriteAttributeString(_flagsAttributeName, _flagOn);
					foreach (SecurableOperation DdeName in DDOpPermission.Keys) {
						xmlWriter.WriteStartElement(_securityNodeName);
						xmlWriter.WriteAttributeString(_keyAttributeName, _DdeModuleName);
						xmlWriter.WriteAttributeString(_valueAttributeName, DdeName.Name);
						xmlWriter.WriteAttributeString(_flagsAttributeName, ((int)DDOpPermission[DdeName]).ToString());
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement();
				}


				// write out the modules from the crud operations we found
				if (objectDomainOpName.Count > 0) {
					foreach (string domainName in objectDomainOpName.Keys) {
						xmlWriter.WriteStartElement(_securityNodeName);
						xmlWriter.WriteAttributeString(_keyAttributeName, _moduleName);
						xmlWriter.WriteAttributeString(_valueAttributeName, domainName);
						xmlWriter.WriteAttributeString(_flagsAttributeName, ((int)objectDomainOpName[domainName]).ToString());
						xmlWriter.WriteEndElement();
					}
				}
				
			}// end if role is present

			// Write the xml tree end node
			xmlWriter.WriteEndElement();
			// Flush is required before reading the StringBuilder, or buffered output is lost.
			xmlWriter.Flush();
			return stringBuilder.ToString();
		} // end BuildSecurityTreeXmlFromRole

		#region utility methods

		/// <summary>
		/// Based on the key, converts the data and flags into data peromissions and 
		/// places them into the incoming dictionary.
		/// </summary>
		/// <param name="key">Identifies the type of data to add to the dictionary</param>
		/// <param name="value">Name of the data to add</param>
		/// <param name="flags">Integer flag value representing the user's permissions</param>
		/// <param name="dataPermissions">Dictionary to populate</param>
		private static void ProcessDataNode(string key, string value, string flags, SecurableDataPermissionDictionary dataPermissions) {
			// if no value, nothing to do
			if (string.IsNullOrEmpty(value))
				return;
			if (key.Equals(_staffName)) {
				// int.Parse throws on a FLAGS value that is not numeric, so one bad node aborts
				// the whole parse. The same applies to the other int.Parse calls below.
				SecurableDataPermission permission = (SecurableDataPermission)(int.Parse(flags));
				AddSecureData(value, SecureDataField.Staff, permission, dataPermissions);
			} else if (key.Equals(_departmentName)) {
				SecurableDataPermission permission = (SecurableDataPermission)(int.Parse(flags));
				AddSecureData(value, SecureDataField.Department, permission, dataPermissions);
			} else if (key.Equals(_locationName)) {
				SecurableDataPermission permission = (SecurableDataPermission)(int.Parse(flags));
				AddSecureData(value, SecureDataField.Location, permission, dataPermissions);
			}
			return;
		}

		/// <summary>
		/// Uses the key, flags, and value to build operation permissions and
		/// places them in the incoming dictionary
		/// </summary>
		/// <param name="key">Identifies the type of operation to add to the dictionary</param>
		/// <param name="value">Name of the operation to add</param>
		/// <param name="flags">Integer flag value representing the user's permissions</param>
		/// <param name="opPermissions">Dictionary to populate</param>
		private static void ProcessOperationNode(string key, string value, string flags, SecurableOperationPermissionDictionary opPermissions) {
			// return if no value
			if (string.IsNullOrEmpty(value))
				return;
			// see if an operation permission
			if (key.Equals(_moduleName)) {
				// ADMINISTRATION, AUDITING and REMOTE_CONTROL keep their flag as a single
				// operation; every other module is split into CRUD operations.
				if (IsGlobalOperation(value)) {
					AddGlobalOperation(value, flags, opPermissions);
					return;
				}
				AddModuleOperations(value, flags, opPermissions);
			} else if (key.Equals(_DdeModuleName)){
				AddDDEOperation(value, flags, opPermissions);
			}
		}

		/// <summary>
		/// Build and add the specified operation to the dictionary with the specified
		/// permission.
		/// </summary>
		/// <param name="ddeTableName">Name of the database table used in the dropdown</param>
		/// <param name="flags">String containing integer, just gives the allow or not value</param>
		/// <param name="opPermissions">The dictionary to add the data to</param> 
		private static void AddDDEOperation(string ddeTableName, string flags, SecurableOperationPermissionDictionary opPermissions) {
			// create the operation
			SecurableOperation operation = new SecurableOperation(_DdeDomainName, ddeTableName, ddeTableName);
			// create the permission. 
			SecurableOperationPermission permission;
			// Any positive flag means allow; zero or a negative flag means deny.
			int flagValue = int.Parse(flags);
			if (flagValue > 0)
				permission = SecurableOperationPermission.Allow;
			else
				permission = SecurableOperationPermission.Deny;
			// Add is used rather than assignment, so a repeated node may throw if the dictionary
			// rejects duplicate keys. The same applies to the other Add calls in this file.
			opPermissions.Add(operation, permission);
		}

		/// <summary>
		/// Build a SecurableData object and add it to the dictionary
		/// </summary>
		/// <param name="dataValue">Name of the data to add</param>
		/// <param name="dataField">Enumeration value for the type of data this is</param>
		/// <param name="flags">Integer value pulled in with the data</param>
		/// <param name="dataPermissions">Data permissions dictionary that will recieve this data and permissions</param>
		private static void AddSecureData(string dataValue, SecureDataField dataField, SecurableDataPermission flags, SecurableDataPermissionDictionary dataPermissions) {
			// create the secure data object
			SecurableData secureData = new SecurableData(dataField, dataValue);
			dataPermissions.Add(secureData, flags);
		}

		/// <summary>
		/// Return true if the key is what we're looking for
		/// </summary>
		/// <param name="key">Value of the key tag attribute on the node</param>
		/// <returns></returns>
		private static bool IsDataPermissionNode(string key) {
			if (key != null)
				if (key == _departmentName || key == _locationName || key == _staffName) 
					return true;
			return false;
		}

		/// <summary>
		/// Return true if the operation we are checking is one of
		/// the ones we know to be global.  Otherwise, it's an operation on some module.
		/// </summary>
		/// <param name="operationName">Name of the operation (i.e., Administration)</param>
		/// <returns></returns>
		private static bool IsGlobalOperation(string operationName) {
			if (operationName.Equals(_administrationOperationName) || operationName.Equals(_auditingOperationName) || 
				operationName.Equals(_remoteControlOperationName)) 
				return true;
			return false;
		}

		/// <summary>
		/// Create a global operation and add it to the incoming dictionary
		/// </summary>
		/// <param name="operationName">Name of the operation</param>
		/// <param name="flags">String containing framework integer flag for permission</param>
		/// <param name="opPermissions">Operation permissions dictionary tha twill recieve this operation</param>
		private static void AddGlobalOperation(string operationName, string flags, SecurableOperationPermissionDictionary opPermissions) {
			// convert the flags to permission enumeratin vlaue
			SecurableOperationPermission permission = (SecurableOperationPermission)(int.Parse(flags));
			// create the new operation object
			SecurableOperation globalOp = new SecurableOperation(string.Empty, operationName, operationName);

			opPermissions.Add(globalOp, permission);
		}

		/// <summary>
		/// Add the permissions flags to the dictionary for the module based
		/// on the falues read in.
		/// </summary>
		/// <param name="module"></param>
		/// <param name="flags"></param>
		/// <param name="opPermissions"></param>
		private static void AddModuleOperations(string module, string flags, SecurableOperationPermissionDictionary opPermissions) {
			// return right away if this is the dropdown domain since
			// it should have been handled already as an operationID
			if (module == _DdeDomainName)
				return;
			// get the flag values
			SecurableDataPermission permission = (SecurableDataPermission)(int.Parse(flags));
			// Bit 1 is View, 2 is Modify, 4 is Delete and 8 is Add. For example, FLAGS "5" allows
			// View and Delete and denies Modify and Add.
			bool viewFlag = (permission & SecurableDataPermission.View) == SecurableDataPermission.View;
			bool modifyFlag = (permission & SecurableDataPermission.Modify) == SecurableDataPermission.Modify;
			bool deleteFlag = (permission & SecurableDataPermission.Delete) == SecurableDataPermission.Delete;
			bool addFlag = (permission & SecurableDataPermission.Add) == SecurableDataPermission.Add;

			// add the view opwerations
			SecurableOperation opID = new SecurableOperation(module, _secureOpView, _secureOpView);
			SecurableOperationPermission opPermission = GetOperationPermissionFromBool(viewFlag);
			opPermissions.Add(opID, opPermission);

			// add the modify operation
			opID = new SecurableOperation(module, _secureOpModify, _secureOpModify);
			opPermission = GetOperationPermissionFromBool(modifyFlag);
			opPermissions.Add(opID, opPermission);

			// add the delete operation
			opID = new SecurableOperation(module, _secureOpDelete, _secureOpDelete);
			opPermission = GetOperationPermissionFromBool(deleteFlag);
			opPermissions.Add(opID, opPermission);

			// add the add operation
			opID = new SecurableOperation(module, _secureOpAdd, _secureOpAdd);
			opPermission = GetOperationPermissionFromBool(addFlag);
			opPermissions.Add(opID, opPermission);
		}// end addModuleOps

		/// <summary>
		/// Convert a boolean flag to its  enumeration permission. Default
		/// is to return deny if the argument is false.
		/// </summary>
		/// <param name="allowed">Flag indicating if the user is allowed or not</param>
		/// <returns></returns>
		private static SecurableOperationPermission GetOperationPermissionFromBool(bool allowed) {
			if (allowed)
				return SecurableOperationPermission.Allow;
			return SecurableOperationPermission.Deny;
		}

		/// <summary>
		/// From a string containing the framework-based CRUD permissions, return the matching 
		/// crud flags from 7.x
		/// </summary>
		/// <param name="operationName">Framework string containing the operration name</param>
		/// <returns></returns>
		private static SecurableDataPermission GetPermissionFlagFromCrudOpName(string operationName) {
			if (operationName == _secureOpView)
				return SecurableDataPermission.View;
			else if (operationName == _secureOpAdd)
				return SecurableDataPermission.Add;
			else if (operationName == _secureOpDelete)
				return SecurableDataPermission.Delete;
			else if (operationName == _secureOpModify)
				return SecurableDataPermission.Modify;
			// Non-CRUD names map to Deny, which contributes nothing when ORed.
			return SecurableDataPermission.Deny;
		}

		/// <summary>
		/// Return true if the operation is a crud operation
		/// </summary>
		/// <param name="opName">String containing the name to check</param>
		/// <returns></returns>
		private static bool OperationIsCrud(string opName) {
			return (opName == _secureOpAdd || opName == _secureOpDelete ||
				opName == _secureOpModify || opName == _secureOpView);
		}
		#endregion
	}
}
