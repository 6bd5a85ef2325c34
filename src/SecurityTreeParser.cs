using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using BrariVan.Utility.Common;

namespace BrariVan.Core.Security.ClientSecurityImpl
{
   /// <summary>
   /// Provides methods to parse an XML document containing the role definition.  This document
   /// stores the information in a hierarchical, top-down method; whereas the Securable objects
   /// and classes are modeled around bottom-up approach.
   /// </summary>
   /// <remarks>
   /// Three main methods are provided to parse through the security information:
   /// <list type="bullet">
   /// <item>
   /// <b>BuildSecurityTreeXmlFromRole</b> - Converts a role into an XML document.
   /// </item>
   /// <item>
   /// <b>BuildSecurableDataPermissionDictionary</b> - Converts an XML document into a dictionary object
   ///   that stores <see cref="SecurableData"/> and its permission value.
   /// </item>
   /// <item>
   /// <b>BuildSecurableOperationPermissionDictionary</b> - Converts an XML document into a dictionary object
   ///   that stores <see cref="SecurableOperation"/> and its permission value.
   /// </item>
   /// </list>
   /// </remarks>
   internal static class SecurityTreeParser
   {
      #region Private Constants
      const string _version8_0 = "8.0";
      const string _BrariVan = "BrariVan!";
      const string _globalModuleName = "Global";

      const string _securityRoleVersionAttrName   = "version";
      const string _securityRoleNodeName          = "securityRole";
      const string _securityRoleNameAttrName      = "name";
      const string _securityRoleDescAttrName      = "description";

      const string _applicationNodeName           = "application";
      const string _applicationNameAttrName       = "name";

      const string _secureDataNodeName            = "secureData";

      const string _dataValueNodeName             = "dataValue";
      const string _dataValueAttrName             = "value";
      const string _dataTypeAttrName              = "type";
      const string _dataPermissionAttrName        = "permissionFlags";

      const string _operationNodeName             = "operation";
      const string _operationNameAttrName         = "name";
      const string _operationPermissionAttrName   = "permission";

      const string _moduleNodeName                = "module";
      const string _moduleNameAttrName            = "name";
      #endregion // Private Constants

      #region Public Static Methods
      /// <summary>
      /// Parses an XML definition of the the permissions of the data in the securable tree.
      /// The definition must conform to the schema defined in 
      /// the BrariVan!_Securable_Tree_ver1.0.doc.
      /// </summary>
      /// <param name="securityTreeXml">XML document defining the securables in the tree.</param>
      /// <returns>A dictionary object comprised of each <see cref="SecurableData"/> encountered and
      /// its corresponding permission.</returns>
      public static SecurableDataPermissionDictionary BuildSecurableDataPermissionDictionary(string securityTreeXml) 
      {
         SecurableDataPermissionDictionary permissions = new SecurableDataPermissionDictionary();
         // A null or empty definition yields an empty dictionary rather than an exception.
         if (!string.IsNullOrEmpty(securityTreeXml))
         {
            using (StringReader reader = new StringReader(securityTreeXml.Trim()))
            {
               XmlReader r = XmlReader.Create(reader);
               // get the tree under the Application node
               while (r.ReadToFollowing(_applicationNodeName))
               {
                  // An application element without attributes is skipped, and its subtree is then
                  // walked by the next ReadToFollowing, so nested securable nodes under it are
                  // still not read for this application.
                  if (r.HasAttributes)
                  {
                     string appName = r.GetAttribute(_applicationNameAttrName);
                     // ReadSubtree confines the nested reads to this application element; when the
                     // subtree reader finishes, the outer reader sits on the application's end tag
                     // and the loop moves on to the next application.
                     ProcessApplicationSecureData(appName, r.ReadSubtree(), permissions);
                  }
               }
            }
         }
         return permissions;
      }

      /// <summary>
      /// Parses an XML definition of the the permissions of the modules in the securable tree.
      /// The definition must conform to the schema defined in 
      /// the BrariVan!_Securable_Tree_ver1.0.doc.
      /// </summary>
      /// <param name="securityTreeXml">XML document defining the securables in the tree.</param>
      /// <returns>A dictionary object comprised of each <see cref="SecurableOperation"/> encountered and
      /// its corresponding permission.</returns>
      public static SecurableOperationPermissionDictionary BuildSecurableOperationPermissionDictionary(string securityTreeXml) 
      {
         SecurableOperationPermissionDictionary permissions = new SecurableOperationPermissionDictionary();
         if (!string.IsNullOrEmpty(securityTreeXml))
         {
            using (StringReader reader = new StringReader(securityTreeXml.Trim()))
            {
               XmlReader r = XmlReader.Create(reader);
               // get the tree under the Application node
               while (r.ReadToFollowing(_applicationNodeName))
               {
                  // Module operations are keyed by the application name taken here, so an
                  // application element missing its name attribute still passes this check and
                  // yields a null application name.
                  if (r.HasAttributes)
                  {
                     string appName = r.GetAttribute(_applicationNameAttrName);
                     ProcessApplicationModule(appName, r.ReadSubtree(), permissions);
                  }
               }
            }
         }
         return permissions;
      }

      /// <summary>
      /// Parses the specified <see cref="SecurityRole"/> object and returns an XML document representing it.
      /// </summary>
      /// <param name="role">The <see cref="SecurityRole"/> to parse.</param>
      /// <returns>An XML doc representing the specified <see cref="SecurityRole"/>.</returns>
      public static string BuildSecurityTreeXmlFromRole(SecurityRole role) 
      {
         XmlDocument xmlDoc = new XmlDocument();

         XmlNode root = BuildSecurityRoleNode(role, xmlDoc);
         // Operations are written before data permissions, so within an application created by the
         // operation pass the module elements come before the secureData element.
         BuildOperationSecurityXml(role, root, xmlDoc);
         BuildDataSecurityXml(role, root, xmlDoc);

         return xmlDoc.OuterXml;
      }
      #endregion // Public Static Methods

      #region Private Static Methods
      private static XmlNode BuildSecurityRoleNode(SecurityRole role, XmlDocument secTreeXml) 
      {
         XmlNode root = secTreeXml.CreateNode(XmlNodeType.Element, _securityRoleNodeName, string.Empty);
         secTreeXml.AppendChild(root);

         XmlNode versionAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _securityRoleVersionAttrName , string.Empty);
         versionAttr.Value = _version8_0;
         root.Attributes.SetNamedItem(versionAttr);

         XmlNode nameAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _securityRoleNameAttrName, string.Empty);
         nameAttr.Value = role.Name;
         root.Attributes.SetNamedItem(nameAttr);

         XmlNode descAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _securityRoleDescAttrName, string.Empty);
         descAttr.Value = role.Description;
         root.Attributes.SetNamedItem(descAttr);

         return root;
      }

      private static void BuildOperationSecurityXml(SecurityRole role, XmlNode rootNode, XmlDocument secTreeXml) 
      {
         foreach(KeyValuePair<SecurableOperation, SecurableOperationPermission> entry in role.OperationsPermissions) 
         {
            string appName = entry.Key.Application;
            if (string.IsNullOrEmpty(appName))
               appName = _BrariVan;
            // Entries with a null or empty application are grouped under the default application
            // name, and a later read returns that name rather than the empty value.
            XmlNode appNode = GetApplicationNode(rootNode, secTreeXml, appName);
            
            string moduleName = entry.Key.Domain;
            if (string.IsNullOrEmpty(moduleName))
               moduleName = _globalModuleName;

            // The module name is placed inside a double-quoted XPath literal, so a module name
            // that itself contains a double quote produces an invalid query.
            XmlNode moduleNode = appNode.SelectSingleNode(string.Format("{0}[@{1}=\"{2}\"]", 
               _moduleNodeName, _moduleNameAttrName, moduleName));  // Requirement: WTS 5

            // Operations of the same module share one module element; it is created once on first
            // use and reused for every later operation of that module.
            if (moduleNode == null) 
            {
               moduleNode = secTreeXml.CreateNode(XmlNodeType.Element, _moduleNodeName, string.Empty);
               XmlNode moduleNameAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _moduleNameAttrName, string.Empty);
               moduleNameAttr.Value = moduleName;
               moduleNode.Attributes.SetNamedItem(moduleNameAttr);
               appNode.AppendChild(moduleNode);
            }

            XmlNode operationNode = secTreeXml.CreateNode(XmlNodeType.Element, _operationNodeName, string.Empty);
            XmlNode operationNameAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _operationNameAttrName, string.Empty);
            operationNameAttr.Value = entry.Key.Name;  // requirement WTS 3b and 7
            XmlNode operationPermissionAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _operationPermissionAttrName, string.Empty);
            // The permission is stored by its enum name, which GetOperationPermissionFromName
            // compares against when reading back.
            operationPermissionAttr.Value = entry.Value.ToString();
            operationNode.Attributes.SetNamedItem(operationNameAttr);
            operationNode.Attributes.SetNamedItem(operationPermissionAttr);

            moduleNode.AppendChild(operationNode);
         }
      }

      private static void BuildDataSecurityXml(SecurityRole role, XmlNode rootNode, XmlDocument secTreeXml) 
      {
         string applicationName = string.Empty;
         string dataTypeValue = string.Empty;
         string dataValue = string.Empty;
         string dataPermissionValue = string.Empty;

         foreach (KeyValuePair<SecurableData, SecurableDataPermission> entry in role.DataPermissions) 
         {
            // Data permissions equal to All are not written, so reading the document back returns
            // only the restricted entries.
            if (entry.Value != SecurableDataPermission.All) 
            {
               applicationName = entry.Key.Application;
               dataTypeValue = entry.Key.Field.ToString();
               dataValue = entry.Key.Name;
               // Data permissions are stored as their integer value, unlike operation permissions,
               // and AddDataOperations casts that integer back with int.Parse.
               dataPermissionValue = ((int) entry.Value).ToString();
               CreateAndAddDataSecurityNode(rootNode, secTreeXml, applicationName, dataTypeValue, dataValue, dataPermissionValue);
            }
         }
      }

      private static void CreateAndAddDataSecurityNode(XmlNode rootNode, XmlDocument secTreeXml, string applicationName, 
         string dataTypeValue, string dataValue, string dataPermissionValue) 
      {
         if (ValueUtility.IsEmptyOrNullString(applicationName))
            applicationName = _BrariVan;
         XmlNode appNode = GetApplicationNode(rootNode, secTreeXml, applicationName);

         // Each application holds at most one secureData element, created on the first data
         // permission and shared by all later ones.
         XmlNode secureDataNode = appNode.SelectSingleNode(_secureDataNodeName);
         if (secureDataNode == null) 
         {
            secureDataNode = secTreeXml.CreateNode(XmlNodeType.Element, _secureDataNodeName, string.Empty);
            appNode.AppendChild(secureDataNode);
         }

         XmlNode dataValueNode = secTreeXml.CreateNode(XmlNodeType.Element, _dataValueNodeName, string.Empty);
         XmlNode dataTypeAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _dataTypeAttrName, string.Empty);
         dataTypeAttr.Value = dataTypeValue;
         XmlNode dataValueAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _dataValueAttrName, string.Empty);
         dataValueAttr.Value = dataValue;

         // Requirement WT 4: save the permissions of a role with security tree
         XmlNode dataPermissionAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _dataPermissionAttrName, string.Empty);
         dataPermissionAttr.Value = dataPermissionValue;

         dataValueNode.Attributes.SetNamedItem(dataTypeAttr);
         dataValueNode.Attributes.SetNamedItem(dataValueAttr);
         dataValueNode.Attributes.SetNamedItem(dataPermissionAttr);

         secureDataNode.AppendChild(dataValueNode);
      }

      static readonly string applicationQuery = "/" + _securityRoleNodeName + "/" + _applicationNodeName + "[@" + _applicationNameAttrName + "=\"{0}\"]";
      private static XmlNode GetApplicationNode(XmlNode rootNode, XmlDocument secTreeXml, string appName) 
      {
         XmlNode appNode = rootNode.SelectSingleNode(string.Format(applicationQuery, appName));
         if (appNode == null) 
         { // look for an existing application (securable tree with same application name)
            // application not instantitated yet, must instantiate a new one
            appNode = secTreeXml.CreateNode(XmlNodeType.Element, _applicationNodeName, string.Empty);
            XmlNode appNameAttr = secTreeXml.CreateNode(XmlNodeType.Attribute, _applicationNameAttrName, string.Empty);
            appNameAttr.Value = appName;
            appNode.Attributes.SetNamedItem(appNameAttr);
            rootNode.AppendChild(appNode);
         }   
         return appNode;
      }

      private static void ProcessApplicationSecureData(string appName, XmlReader reader, SecurableDataPermissionDictionary dataPermissions) 
      {
         while (reader.ReadToFollowing(_secureDataNodeName)) 
         {
            // reader reads from secureDataNode
            AddDataOperations(appName, reader.ReadSubtree(), dataPermissions);
         }
      }

      private static void AddDataOperations(string appName, XmlReader reader, SecurableDataPermissionDictionary dataPermissions) 
      {
         while (reader.ReadToFollowing(_dataValueNodeName)) 
         {// each node has 3 attributes -- type, value, permissionFlags
            if (reader.HasAttributes) 
            {
               SecureDataField field = GetDataFieldFromString(reader.GetAttribute(_dataTypeAttrName));
               string fieldValue = reader.GetAttribute(_dataValueAttrName);
               // A missing or non-numeric permissionFlags attribute makes int.Parse throw, which
               // ends the whole parse.
               SecurableDataPermission permission = (SecurableDataPermission)int.Parse(reader.GetAttribute(_dataPermissionAttrName));
               SecurableData securableData = new SecurableData(appName, field, fieldValue);
               // put into securable tree dictionary
               dataPermissions.Add(securableData, permission);
            }
         }
      }

      /// <summary>
      /// Matching is exact and case-sensitive; any other name, including null, maps to
      /// SecureDataField.None.
      /// </summary>
      private static SecureDataField GetDataFieldFromString(string fieldName) 
      {
         const string _department   = "Department";
         const string _location     = "Location";
         const string _staff        = "Staff";

         if (fieldName == _department)
            return SecureDataField.DepartmentObjID;
         if (fieldName == _location)
            return SecureDataField.LocationObjID;
         if (fieldName == _staff)
            return SecureDataField.StaffObjID;

         return SecureDataField.None;
      }

      private static void ProcessApplicationModule(string appName, XmlReader reader, SecurableOperationPermissionDictionary opPermissions) 
      {
         while (reader.ReadToFollowing(_moduleNodeName)) 
         {
            // Operations are keyed by the module name read here; the Global module name written
            // for an empty domain comes back as "Global", not as empty.
            if (reader.HasAttributes) 
            {
               string moduleName = reader.GetAttribute(_moduleNameAttrName);
               AddSecurableOperations(appName, moduleName, reader.ReadSubtree(), opPermissions);
            }
         }
      }

      private static void AddSecurableOperations(string appName, string moduleName, XmlReader reader, SecurableOperationPermissionDictionary opPermissions) 
      {
         while (reader.ReadToFollowing(_operationNodeName)) 
         {
            if (reader.HasAttributes) 
            {
               string operationName = reader.GetAttribute(_operationNameAttrName);
               SecurableOperationPermission perm = GetOperationPermissionFromName(reader.GetAttribute(_operationPermissionAttrName));
               // The operation name is passed for both name arguments because the document stores
               // only the name.
               SecurableOperation operation = new SecurableOperation(appName, moduleName, operationName, operationName);
               // put into securable tree dictionary
               opPermissions.Add(operation, perm);
            }
         }
      }

      /// <summary>
      /// Any value other than the exact name of OperationGranted, including an unknown name, is
      /// read as denied; a missing attribute passes null here and throws.
      /// </summary>
      private static SecurableOperationPermission GetOperationPermissionFromName(string permissionName) 
      {
         if (permissionName.Equals(SecurableOperationPermission.OperationGranted.ToString()))
            return SecurableOperationPermission.OperationGranted;

         return SecurableOperationPermission.OperationDenied;
      }
      #endregion // Private Static Methods
   }
}
