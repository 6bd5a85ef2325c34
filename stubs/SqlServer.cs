// Stand-in for SQL Server behind the platform's raw connections: a table of logins, a
// connection that signs in against it, and a command that runs the password change statement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrariVan.Core.DataAccess {
  /// <summary>
  /// The SQL Server stand-in's logins (user names without regard to case, as the server does).
  /// </summary>
  public static class SqlServerStandIn {
    private static readonly Dictionary<string, string> _logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Adds a login, or sets its password if it exists (for seeding).
    /// </summary>
    public static void AddLogin(string user, string password) {
      lock (_logins) {
        _logins[user] = password;
      }
    }

    internal static bool IsValidLogin(string user, string password) {
      lock (_logins) {
        return user != null && _logins.TryGetValue(user, out string stored) && stored == password;
      }
    }

    internal static void ChangePassword(string user, string oldPassword, string newPassword) {
      lock (_logins) {
        if (!IsValidLogin(user, oldPassword)) {
          throw new DataException("Old password is not correct for login '" + user + "'.");
        } // if
        _logins[user] = newPassword;
      }
    }
  }

  /// <summary>
  /// A connection to the SQL Server stand-in; <c>Open</c> checks the connection string's login.
  /// </summary>
  internal class SqlServerStandInConnection : IDbConnection {
    internal SqlServerStandInConnection(string connectionString) {
      ConnectionString = connectionString;
    }

    public string ConnectionString { get; set; }
    public ConnectionState State { get; private set; } = ConnectionState.Closed;
    /// <summary>
    /// Always 15 here, and any Connect Timeout in the connection string is ignored. SqlConnection
    /// also defaults to 15 but takes the value from the string.
    /// </summary>
    public int ConnectionTimeout => 15;
    /// <summary>
    /// Always empty here, unlike SqlConnection, which reports the database named in the connection
    /// string, or the current one once open.
    /// </summary>
    public string Database => "";

    internal string User => Setting("User Id", "uid");

    public void Open() {
      if (State == ConnectionState.Open) {
        throw new InvalidOperationException("The connection is already open.");
      } // if
      if (!SqlServerStandIn.IsValidLogin(User, Setting("Password", "pwd"))) {
        throw new DataException("Login failed for user '" + User + "'.");
      } // if
      State = ConnectionState.Open;
    }

    public void Close() => State = ConnectionState.Closed;
    public void Dispose() => Close();
    public IDbCommand CreateCommand() => new SqlServerStandInCommand(this);

    /// <summary>
    /// Transactions throw NotSupportedException in this stub, while SqlConnection can begin them.
    /// </summary>
    public IDbTransaction BeginTransaction() => throw new NotSupportedException();
    public IDbTransaction BeginTransaction(IsolationLevel level) => throw new NotSupportedException();
    public void ChangeDatabase(string databaseName) => throw new NotSupportedException();

    private string Setting(params string[] keys) {
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString ?? "" };
      return keys.Select(key => builder.TryGetValue(key, out object value) ? value as string : null).FirstOrDefault(v => v != null);
    }
  }

  /// <summary>
  /// A command on the SQL Server stand-in: runs only the password change statement.
  /// </summary>
  internal class SqlServerStandInCommand : IDbCommand {
    private const string ChangePasswordSql = "EXEC sp_password @old = @oldPassword, @new = @newPassword";
    private readonly SqlServerStandInConnection _connection;
    private readonly ParameterList _parameters = new ParameterList();

    internal SqlServerStandInCommand(SqlServerStandInConnection connection) {
      _connection = connection;
    }

    public string CommandText { get; set; }
    public CommandType CommandType { get; set; } = CommandType.Text;
    public int CommandTimeout { get; set; } = 30;
    public IDataParameterCollection Parameters => _parameters;
    public IDbConnection Connection { get => _connection; set => throw new NotSupportedException(); }
    public IDbTransaction Transaction { get => null; set => throw new NotSupportedException(); }
    public UpdateRowSource UpdatedRowSource { get; set; }

    public IDbDataParameter CreateParameter() => new CommandParameter();

    // Changes the connection's login password; returns -1 as SQL Server does.
    public int ExecuteNonQuery() {
      if (_connection.State != ConnectionState.Open) {
        throw new InvalidOperationException("ExecuteNonQuery requires an open connection.");
      } // if
      // Only the sp_password statement is run here, matched after collapsing whitespace and
      // ignoring case. Any other text throws NotSupportedException, where the server would run any
      // valid statement.
      string sql = Regex.Replace(CommandText ?? "", @"\s+", " ").Trim();
      if (!string.Equals(sql, ChangePasswordSql, StringComparison.OrdinalIgnoreCase)) {
        throw new NotSupportedException("The SQL Server stand-in does not run: " + CommandText);
      } // if
      SqlServerStandIn.ChangePassword(_connection.User, Argument("@oldPassword"), Argument("@newPassword"));
      return -1;
    }

    public object ExecuteScalar() => throw new NotSupportedException();
    public IDataReader ExecuteReader() => throw new NotSupportedException();
    public IDataReader ExecuteReader(CommandBehavior behavior) => throw new NotSupportedException();
    public void Prepare() => throw new NotSupportedException();
    public void Cancel() => throw new NotSupportedException();
    public void Dispose() { }

    private string Argument(string name) {
      int index = _parameters.IndexOf(name);
      if (index < 0) {
        throw new DataException("Must declare the scalar variable \"" + name + "\".");
      } // if
      object value = ((IDataParameter)_parameters[index]).Value;
      return value == null || value == DBNull.Value ? null : Convert.ToString(value);
    }

    private class CommandParameter : IDbDataParameter {
      public string ParameterName { get; set; }
      public object Value { get; set; }
      public DbType DbType { get; set; } = DbType.String;
      public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
      public bool IsNullable => true;
      public string SourceColumn { get; set; }
      public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
      public byte Precision { get; set; }
      public byte Scale { get; set; }
      public int Size { get; set; }
    }

    // The command's parameters, found by name without regard to case.
    private class ParameterList : ArrayList, IDataParameterCollection {
      public object this[string parameterName] {
        get => this[IndexOf(parameterName)];
        set => this[IndexOf(parameterName)] = value;
      }

      public bool Contains(string parameterName) => IndexOf(parameterName) >= 0;
      public void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));

      public int IndexOf(string parameterName) => this.Cast<IDataParameter>().ToList().FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
    }
  }
}
