// Stand-in for the platform's data access objects: look-ups of technicians, self-service users
// and policies in the in-memory database, comparing names without regard to case as it does.
using System;
using System.Collections.Generic;
using System.Linq;
using BrariVan.Core.BOM.Administration;
using BrariVan.Core.DataAccess;

namespace BrariVan.Core.DAO {
  /// <summary>
  /// No stored object matched a look-up.
  /// </summary>
  [Serializable]
  public class ObjectNotFoundException : Exception {
    public ObjectNotFoundException(string message) : base(message) {
    }
  }

  /// <summary>
  /// Several stored objects matched a look-up that expects one.
  /// </summary>
  [Serializable]
  public class MultipleObjectsFoundException : Exception {
    public MultipleObjectsFoundException(string message) : base(message) {
    }
  }
}

namespace BrariVan.Core.DAO.Administration {
  // The look-ups the DAOs share, over the committed objects.
  internal static class Lookup {
    internal static List<T> Matching<T>(DBSession session, Func<T, bool> match) {
      if (session == null) {
        throw new ArgumentNullException(nameof(session));
      } // if
      session.EnsureOpen();
      return ObjectStore.Committed<T>().Where(match).ToList();
    }

    // The one object that matches; throws when none or several do.
    internal static T ExactlyOne<T>(DBSession session, Func<T, bool> match, string what) {
      List<T> found = Matching(session, match);
      if (found.Count == 0) {
        throw new ObjectNotFoundException("No " + typeof(T).Name + " with " + what + ".");
      } // if
      if (found.Count > 1) {
        throw new MultipleObjectsFoundException(found.Count + " " + typeof(T).Name + " objects with " + what + ".");
      } // if
      return found[0];
    }

    // Equal without regard to case; a missing value equals nothing, as NULL in SQL.
    internal static bool SameName(string a, string b) {
      return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
  }

  /// <summary>
  /// Technician look-ups.
  /// </summary>
  public class TechnicianDAO {
    private static readonly TechnicianDAO _instance = new TechnicianDAO();

    public static TechnicianDAO Instance() => _instance;

    public Technician GetByLogin(DBSession session, string login) {
      return Lookup.ExactlyOne<Technician>(session, t => Lookup.SameName(t.Login, login), "login " + login);
    }

    public Technician GetByDomainUser(DBSession session, string domainUser) {
      return Lookup.ExactlyOne<Technician>(session, t => Lookup.SameName(t.DomainUser, domainUser), "domain user " + domainUser);
    }
  }

  /// <summary>
  /// Self-service user look-ups.
  /// </summary>
  public class UserDAO {
    private static readonly UserDAO _instance = new UserDAO();

    public static UserDAO Instance() => _instance;

    /// <summary>
    /// The user whose self-service internal user name is <paramref name="userName"/>.
    /// </summary>
    public User GetByLogin(DBSession session, string userName) {
      return Lookup.ExactlyOne<User>(session, u => Lookup.SameName(u.SelfService.AuthorizationInfo.Internal.UserName, userName), "user name " + userName);
    }

    public User GetByDomainUser(DBSession session, string domainUser) {
      return Lookup.ExactlyOne<User>(session, u => Lookup.SameName(u.DomainUser, domainUser), "domain user " + domainUser);
    }
  }

  /// <summary>
  /// Policy storage and look-ups. The default policy is the one with Id 1.
  /// </summary>
  public class PolicyDAO {
    private const int DefaultPolicyId = 1;
    private static readonly PolicyDAO _instance = new PolicyDAO();

    public static PolicyDAO Instance() => _instance;

    /// <summary>
    /// Stores a new policy when the session commits (it gets its Id then); a stored policy's
    /// changes are already in place.
    /// </summary>
    public void Persist(DBSession session, Policy policy) => session.Add(true, policy);

    /// <summary>
    /// Deletes the policy when the session commits.
    /// </summary>
    public void Delete(DBSession session, Policy policy) => session.Add(false, policy);

    public Policy Get(DBSession session, string name) {
      return Lookup.ExactlyOne<Policy>(session, p => Lookup.SameName(p.Name, name), "name " + name);
    }

    public Policy GetById(DBSession session, int id) {
      return Lookup.Matching<Policy>(session, p => p.Id == id).FirstOrDefault();
    }

    /// <summary>
    /// The default policy (Id 1); throws <see cref="ObjectNotFoundException"/> when none is stored.
    /// </summary>
    public Policy GetDefault(DBSession session) {
      Policy policy = GetById(session, DefaultPolicyId);
      if (policy == null) {
        throw new ObjectNotFoundException("No default policy (Id " + DefaultPolicyId + ").");
      } // if
      return policy;
    }
  }
}
