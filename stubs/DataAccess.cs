// Stand-in for the platform's data access over SQL Server (NHibernate): an in-memory store for
// the process, sessions whose creates and deletes take effect on commit, and the dialect check.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrariVan.Core.BOM.Base;
using BrariVan.Core.Configuration;
using BrariVan.Core.Credential;
using BrariVan.Framework.ErrorHandling;
using BrariVan.Utility.Filter;

namespace BrariVan.Core.DataAccess {
  /// <summary>
  /// The database of the process: the committed objects, guarded by one lock.
  /// </summary>
  internal static class ObjectStore {
    private static readonly List<object> _objects = new List<object>();

    // A snapshot of the committed objects of type T.
    internal static List<T> Committed<T>() {
      lock (_objects) {
        return _objects.OfType<T>().ToList();
      }
    }

    // Applies a session's changes in order. A created business object with Id 0 gets the next
    // Id after the highest committed one of its type.
    internal static void Commit(IEnumerable<(bool Create, object Obj)> changes) {
      lock (_objects) {
        foreach ((bool create, object obj) in changes) {
          if (!create) {
            _objects.Remove(obj);
          }
          else if (!_objects.Contains(obj)) {
            if (obj is BusinessObject bo && bo.Id == 0) {
              bo.Id = _objects.OfType<BusinessObject>().Where(o => o.GetType() == obj.GetType()).Select(o => o.Id).DefaultIfEmpty(0).Max() + 1;
            } // if
            _objects.Add(obj);
          } // if
        } // foreach
      }
    }
  }

  /// <summary>
  /// A unit of work on the database: creates and deletes are kept until it is closed with commit.
  /// </summary>
  public class DBSession : IDisposable {
    private readonly List<(bool Create, object Obj)> _pending = new List<(bool Create, object Obj)>();
    private bool _closed;

    public static DBSession OpenNew(SecurityCredentials credentials) => new DBSession();

    public DBSession Connect() => this;

    /// <summary>
    /// Closes the session, committing its changes. Closing again does nothing.
    /// </summary>
    public void Close() => Close(true);

    public void Dispose() => Close();

    internal void Close(bool commit) {
      (bool Create, object Obj)[] changes;
      lock (_pending) {
        if (_closed) {
          return;
        } // if
        _closed = true;
        changes = _pending.ToArray();
        _pending.Clear();
      }
      if (commit) {
        ObjectStore.Commit(changes);
      } // if
    }

    internal void Add(bool create, object obj) {
      if (obj == null) {
        throw new ArgumentNullException(nameof(obj));
      } // if
      lock (_pending) {
        EnsureOpen();
        _pending.Add((create, obj));
      }
    }

    internal void EnsureOpen() {
      if (_closed) {
        throw new InvalidOperationException("The database session is closed.");
      } // if
    }
  }

  /// <summary>
  /// Creates data access objects.
  /// </summary>
  public static class DataAccessFactory {
    public static DataAccess GetInstance() => new DataAccess();
  }

  /// <summary>
  /// Sessions, object creation, deletion and retrieval, and raw connections.
  /// </summary>
  public class DataAccess : IDisposable {
    public DBSession OpenSystemSession(SecurityCredentials credentials) => DBSession.OpenNew(credentials);

    public void CloseSession(DBSession session) => session.Close(true);

    /// <summary>
    /// Closes the session; without commit its creates and deletes are dropped.
    /// </summary>
    public void CloseSession(DBSession session, bool commit) => session.Close(commit);

    public void CreateObject(DBSession session, object obj) => session.Add(true, obj);

    public void DeleteObject(DBSession session, object obj) => session.Add(false, obj);

    /// <summary>
    /// The committed objects of the type whose named public properties equal the parameters'
    /// values. The order is not applied.
    /// </summary>
    public IList RetrieveObjects(DBSession session, Type type, IList parameters, IList order) {
      session.EnsureOpen();
      var conditions = (parameters ?? new ArrayList()).Cast<Parameter>().Select(p => (Value: p.Value,
        Property: type.GetProperty(p.PropertyName) ?? throw new ArgumentException("No property " + p.PropertyName + " on " + type.Name + "."))).ToList();
      return new ArrayList(ObjectStore.Committed<object>().Where(obj => type.IsInstanceOfType(obj)
        && conditions.All(c => Equals(c.Property.GetValue(obj), c.Value))).ToList());
    }

    /// <summary>
    /// A new, closed connection to the SQL Server stand-in.
    /// </summary>
    public IDbConnection GetConnection(string connectionString) => new SqlServerStandInConnection(connectionString);

    public void Dispose() { }
  }

  /// <summary>
  /// A data access error with a framework error code.
  /// </summary>
  [Serializable]
  public class DataAccessException : BaseException {
    public DataAccessException(ErrorCode code) : base(code) {
    }
  }

  /// <summary>
  /// The login and connection string for a direct database connection.
  /// </summary>
  public class ConnectionInformation {
    public string User { get; set; }
    public string Password { get; set; }
    public string ConnectionString { get; set; }
  }

  /// <summary>
  /// The database dialect named in the settings file.
  /// </summary>
  public static class DatabaseDialectHelper {
    public static DialectSettings NhibernateConfiguration => new DialectSettings();
  }

  /// <summary>
  /// Reads the settings file's <c>dialect</c> afresh on each question.
  /// </summary>
  public class DialectSettings {
    public bool IsSQLServerDialect {
      get {
        var section = RampComponentConfiguration.GetDatabaseConfigurationSection();
        var dialect = section == null ? null : section.GetStringParameter("dialect");
        return dialect != null && dialect.Value != null && dialect.Value.IndexOf("MsSql", StringComparison.OrdinalIgnoreCase) >= 0;
      }
    }
  }
}
