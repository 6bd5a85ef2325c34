// Stand-in for the platform's encryption: a one-way hash (SHA-256) of stored passwords and the
// passwords that components derive from their names.
using System;
using System.Security.Cryptography;
using System.Text;

namespace BrariVan.Utility.Encryption {
  /// <summary>
  /// Password hashing and component passwords.
  /// </summary>
  public static class ComponentEncryption {
    /// <summary>
    /// The stored form of a plain value.
    /// </summary>
    public static string Hash(string plainValue) {
      return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(plainValue)));
    }

    /// <summary>
    /// Whether a plain value hashes to the stored value.
    /// </summary>
    public static bool AreValuesEqual(string plainValue, string storedValue) {
      return Hash(plainValue) == storedValue;
    }

    public static string CreateComponentPassword(string componentName) {
      return Hash("component:" + componentName);
    }

    public static bool IsValidComponentPassword(string componentName, string password) {
      return componentName != null && password != null && CreateComponentPassword(componentName) == password;
    }
  }
}
