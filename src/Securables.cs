using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrariVan.Core.BOM.Administration;

namespace BrariVan.Core.Security {
  #region Permissions
  /// <summary>
  /// Permission On An Operation. OperationDenied/OperationGranted Are The Names The 8.0 Tree
  /// Stores; Deny, Allow And Execute Are The Same Values Under The Names Callers Use.
  /// </summary>
  public enum SecurableOperationPermission {
    OperationDenied = 0,
    OperationGranted = 1,
    Deny = 0,
    Allow = 1,
    Execute = 1
  } // SecurableOperationPermission

  /// <summary>
  /// Permission Flags On Data
  /// </summary>
  [Flags]
  public enum SecurableDataPermission {
    Deny = 0,
    View = 1,
    Modify = 2,
    Delete = 4,
    Add = 8,
    All = View | Modify | Delete | Add
  } // SecurableDataPermission

  /// <summary>
  /// Kind Of Secured Data. The ...ObjID Names Are The Same Values, As The 8.0 Reader Gives Them.
  /// </summary>
  public enum SecureDataField {
    None,
    Department,
    Location,
    Staff,
    DepartmentObjID = Department,
    LocationObjID = Location,
    StaffObjID = Staff
  } // SecureDataField
  #endregion
  #region SecurableOperation
  /// <summary>
  /// An Operation Of An Application's Domain (Module). Equal When Application, Domain And Name
  /// Are Equal.
  /// </summary>
  public class SecurableOperation {
    /// <summary>
    /// The Platform's Own Application, Used When None Is Given
    /// </summary>
    public const string DefaultApplication = "BrariVan!";

    public SecurableOperation(string domain, string name, string displayName) : this(DefaultApplication, domain, name, displayName) {
    }

    public SecurableOperation(string application, string domain, string name, string displayName) {
      Application = application;
      Domain = domain;
      Name = name;
    }

    public string Application { get; }
    public string Domain { get; }
    public string Name { get; }

    /// <summary>
    /// Permission For Credentials Whose Role Does Not Hold The Operation, Once Registered
    /// </summary>
    public SecurableOperationPermission DefaultPermission { get; set; }

    public override bool Equals(object obj) {
      SecurableOperation other = obj as SecurableOperation;
      return other != null && Application == other.Application && Domain == other.Domain && Name == other.Name;
    }

    public override int GetHashCode() {
      return HashCode.Combine(Application, Domain, Name);
    }

    public override string ToString() {
      return Application + "/" + Domain + "/" + Name;
    }
  } // SecurableOperation
  #endregion
  #region SecurableData
  /// <summary>
  /// A Named Datum (A Department, Location Or Staff Member). Equal When Application, Field And
  /// Name Are Equal.
  /// </summary>
  public class SecurableData {
    public SecurableData(SecureDataField field, string name) : this(SecurableOperation.DefaultApplication, field, name) {
    }

    public SecurableData(string application, SecureDataField field, string name) {
      Application = application;
      Field = field;
      Name = name;
    }

    public string Application { get; }
    public SecureDataField Field { get; }
    public string Name { get; }

    public override bool Equals(object obj) {
      SecurableData other = obj as SecurableData;
      return other != null && Application == other.Application && Field == other.Field && Name == other.Name;
    }

    public override int GetHashCode() {
      return HashCode.Combine(Application, Field, Name);
    }

    public override string ToString() {
      return Application + "/" + Field + "/" + Name;
    }
  } // SecurableData
  #endregion
  #region Collections
  /// <summary>
  /// Operations And Their Permissions
  /// </summary>
  public class SecurableOperationPermissionDictionary : Dictionary<SecurableOperation, SecurableOperationPermission> {
  }

  /// <summary>
  /// Data And Their Permissions
  /// </summary>
  public class SecurableDataPermissionDictionary : Dictionary<SecurableData, SecurableDataPermission> {
  }

  /// <summary>
  /// Read-Only View Over The Registered Operations
  /// </summary>
  public class SecurableOperationCollection : ReadOnlyCollection<SecurableOperation> {
    public SecurableOperationCollection(IList<SecurableOperation> operations) : base(operations) {
    }
  }

  /// <summary>
  /// Roles By Name
  /// </summary>
  public class SecurityRoleDictionary : Dictionary<string, SecurityRole> {
  }
  #endregion
  #region SecurityRole
  /// <summary>
  /// A Role (A Policy): Its Technicians And Its Operation And Data Permissions
  /// </summary>
  public class SecurityRole {
    public SecurityRole(string name, string description, bool isPublic, SecurableOperationPermissionDictionary operationsPermissions, SecurableDataPermissionDictionary dataPermissions)
      : this(name, description, isPublic, new List<Technician>(), operationsPermissions, dataPermissions, 0) {
    }

    public SecurityRole(string name, string description, bool isPublic, List<Technician> technicians, SecurableOperationPermissionDictionary operationsPermissions, SecurableDataPermissionDictionary dataPermissions, int id) {
      Name = name;
      Description = description;
      IsPublic = isPublic;
      Technicians = technicians;
      OperationsPermissions = operationsPermissions;
      DataPermissions = dataPermissions;
      Id = id;
    }

    public string Name { get; }
    public string Description { get; }
    public bool IsPublic { get; }
    public int Id { get; }
    public List<Technician> Technicians { get; }
    public SecurableOperationPermissionDictionary OperationsPermissions { get; }
    public SecurableDataPermissionDictionary DataPermissions { get; }

    public bool HasPermission(SecurableOperation operation) {
      return OperationsPermissions.ContainsKey(operation);
    }

    public bool HasPermission(SecurableData data) {
      return DataPermissions.ContainsKey(data);
    }

    public SecurableOperationPermission GetPermissions(SecurableOperation operation) {
      return OperationsPermissions[operation];
    }

    public SecurableDataPermission GetPermissions(SecurableData data) {
      return DataPermissions[data];
    }
  } // SecurityRole
  #endregion
  #region SecuritySecurableOperations
  /// <summary>
  /// The Security Component's Own Operations, Registered When It Starts
  /// </summary>
  public sealed class SecuritySecurableOperations {
    /// <summary>
    /// Administration Of The Platform; Denied Unless A Policy Grants It
    /// </summary>
    public static readonly SecurableOperation Administrator = new SecurableOperation(SecurableOperation.DefaultApplication, "Global", "ADMINISTRATION", "Administration") {
      DefaultPermission = SecurableOperationPermission.Deny
    };

    public static readonly SecuritySecurableOperations Instance = new SecuritySecurableOperations();

    private SecuritySecurableOperations() {
    }

    public IEnumerable<SecurableOperation> Operations {
      get { return new SecurableOperation[] { Administrator }; }
    }
  } // SecuritySecurableOperations
  #endregion
}
