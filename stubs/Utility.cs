// Stand-in for the platform's common utilities: value checks and system information.
using System;

namespace BrariVan.Utility.Common {
  /// <summary>
  /// Value checks and argument asserts.
  /// </summary>
  public static class ValueUtility {
    public static bool IsEmptyOrNullString(string value) {
      return string.IsNullOrEmpty(value);
    }

    public static bool IsNotEmptyOrNullString(string value) {
      return !string.IsNullOrEmpty(value);
    }

    public static void AssertNotNullObject(string name, object value) {
      if (value == null) {
        throw new ArgumentNullException(name);
      } // if
    }

    public static void AssertNotEmptyOrNullString(string name, string value) {
      if (IsEmptyOrNullString(value)) {
        throw new ArgumentException("Value must not be empty.", name);
      } // if
    }
  }

  /// <summary>
  /// System information.
  /// </summary>
  public static class SystemUtility {
    public static string GetAssemblyVersionAsString(object instance) {
      return instance.GetType().Assembly.GetName().Version.ToString();
    }

    public static int CurrentThreadId {
      get { return Environment.CurrentManagedThreadId; }
    }
  }
}
