// Stand-in for the platform's error handling: the base exception that carries an error code and
// its arguments, the framework's error codes and the exception report.
using System;

namespace BrariVan.Framework.ErrorHandling {
  /// <summary>
  /// Error codes of the component framework.
  /// </summary>
  public enum ErrorCode {
    ComponentInitializationError,
    ConfigurationError
  }

  /// <summary>
  /// Base of the platform's exceptions: an error code and its arguments, shown in the message.
  /// </summary>
  [Serializable]
  public class BaseException : Exception {
    public BaseException(Enum code, params object[] args) : this(null, code, args) {
    }

    public BaseException(Exception inner, Enum code, params object[] args) : base(BuildMessage(inner, code, args), inner) {
      Code = code;
    }

    /// <summary>
    /// The error code, or null when the exception only wraps another.
    /// </summary>
    public Enum Code { get; }

    private static string BuildMessage(Exception inner, Enum code, object[] args) {
      string message = code != null ? code.ToString() : (inner != null ? inner.Message : "Error");
      if (args != null && args.Length > 0) {
        message += ": " + string.Join(", ", args);
      } // if
      return message;
    }
  }

  /// <summary>
  /// Error reports for the log.
  /// </summary>
  public static class ErrorUtility {
    public static string GetExceptionReport(Exception e) {
      return e.ToString();
    }
  }
}
