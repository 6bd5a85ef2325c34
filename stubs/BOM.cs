// Stand-in for the platform's business objects (the database's mapped rows): technicians,
// self-service users, policies and the credential rows the Security component writes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrariVan.Core.BOM.Base {
  /// <summary>
  /// Base of the business objects: the row's Id (0 until first committed).
  /// </summary>
  public abstract class BusinessObject {
    public int Id { get; set; }
  }
}

namespace BrariVan.Core.BOM.Administration {
  using BrariVan.Core.BOM.Base;

  /// <summary>
  /// How a technician or self-service user signs in.
  /// </summary>
  public enum AuthorizationType {
    Internal = 0,
    WindowsAuthenticated = 1
  }

  /// <summary>
  /// A security policy: a named security tree and the technicians it applies to.
  /// </summary>
  public class Policy : BusinessObject {
    public Policy() {
      Technicians = new TechnicianCollection(this);
    }

    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsPublic { get; set; }
    public string SecurityTreeXml { get; set; }
    public TechnicianCollection Technicians { get; }
  }

  /// <summary>
  /// A policy's technicians, kept as the database's foreign key keeps them: a technician is in
  /// the list of its policy only. Enumeration walks a snapshot.
  /// </summary>
  public class TechnicianCollection : IEnumerable<Technician> {
    private readonly Policy _owner;
    private readonly List<Technician> _items = new List<Technician>();

    internal TechnicianCollection(Policy owner) {
      _owner = owner;
    }

    public int Count => _items.Count;

    /// <summary>
    /// Makes this policy the technician's policy, taking it out of its old policy's list.
    /// </summary>
    public void Add(Technician technician) {
      technician.Policy?.Technicians._items.Remove(technician);
      technician.Policy = _owner;
      _items.Add(technician);
    }

    public IEnumerator<Technician> GetEnumerator() => ((IEnumerable<Technician>)_items.ToArray()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>
  /// A technician: signs in with a login and stored password hash, or a domain account.
  /// </summary>
  public class Technician : BusinessObject {
    public string Name { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
    public string DomainUser { get; set; }
    public AuthorizationType AuthorizationType { get; set; }

    /// <summary>
    /// The technician's policy, set by adding the technician to the policy's Technicians.
    /// </summary>
    public Policy Policy { get; internal set; }
  }

  /// <summary>
  /// A self-service user.
  /// </summary>
  public class User : BusinessObject {
    public string FullName { get; set; }
    public string DomainUser { get; set; }
    public SelfServiceInfo SelfService { get; } = new SelfServiceInfo();
  }

  /// <summary>
  /// A user's self-service sign-in settings.
  /// </summary>
  public class SelfServiceInfo {
    public AuthorizationType AuthorizationType { get; set; }
    public AuthorizationInfo AuthorizationInfo { get; } = new AuthorizationInfo();
  }

  /// <summary>
  /// A user's sign-in details.
  /// </summary>
  public class AuthorizationInfo {
    public InternalAuthorization Internal { get; } = new InternalAuthorization();
  }

  /// <summary>
  /// The password form of sign-in: user name and stored password hash.
  /// </summary>
  public class InternalAuthorization {
    public string UserName { get; set; }
    public string Password { get; set; }
  }
}

namespace BrariVan.Core.BOM.Security {
  using BrariVan.Core.BOM.Base;

  /// <summary>
  /// The data restrictions written for signed-in credentials, found by token or principal.
  /// </summary>
  public class DBCredential : BusinessObject {
    public string Key { get; set; }
    public string PrincipalName { get; set; }
    public DateTime CreatedTime { get; set; }
    public bool IsPermanent { get; set; }
    public List<DBCredentialDepartment> DbCredentialDepartments { get; } = new List<DBCredentialDepartment>();
    public List<DBCredentialLocation> DbCredentialLocations { get; } = new List<DBCredentialLocation>();
    public List<DBCredentialStaff> DbCredentialStaffs { get; } = new List<DBCredentialStaff>();
  }

  /// <summary>
  /// One restriction row: a named datum and what may be done with it.
  /// </summary>
  public abstract class DBCredentialPermission : BusinessObject {
    public string Name { get; set; }
    public bool PermitAdd { get; set; }
    public bool PermitDelete { get; set; }
    public bool PermitModify { get; set; }
    public bool PermitView { get; set; }
  }

  /// <summary>
  /// A department restriction row.
  /// </summary>
  public class DBCredentialDepartment : DBCredentialPermission {
  }

  /// <summary>
  /// A location restriction row.
  /// </summary>
  public class DBCredentialLocation : DBCredentialPermission {
  }

  /// <summary>
  /// A staff restriction row.
  /// </summary>
  public class DBCredentialStaff : DBCredentialPermission {
  }
}
