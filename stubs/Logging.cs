// Stand-in for the platform's logging: writes to standard error.
using System;

namespace BrariVan.Utility.Common.Logging {
  /// <summary>
  /// Times a traced call.
  /// </summary>
  public class Stopwatch : System.Diagnostics.Stopwatch {
  }

  /// <summary>
  /// The log. Warnings, errors and forced information are always written; debug and trace lines
  /// only while debug logging is enabled.
  /// </summary>
  public static class Log {
    public static bool IsDebugLoggingEnabled { get; set; }

    public static Stopwatch TraceIn(string category) {
      Stopwatch sw = new Stopwatch();
      sw.Start();
      return sw;
    }

    public static void TraceOut(string category, Stopwatch sw) {
      sw.Stop();
      Debug(category, "Call took " + sw.ElapsedMilliseconds + " ms");
    }

    public static void Debug(string message) {
      Debug(null, message);
    }

    public static void Debug(string category, string message) {
      if (IsDebugLoggingEnabled) {
        Write("DEBUG", category, message);
      } // if
    }

    public static void Warn(string message) {
      Warn(null, message);
    }

    public static void Warn(string category, string message) {
      Write("WARN", category, message);
    }

    public static void Error(string message) {
      Write("ERROR", null, message);
    }

    public static void InfoForce(string category, string message) {
      Write("INFO", category, message);
    }

    private static void Write(string level, string category, string message) {
      Console.Error.WriteLine(category == null ? level + " " + message : level + " [" + category + "] " + message);
    }
  }
}
