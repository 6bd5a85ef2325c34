/*
 * Defines the component's error codes and its exceptions. All of them are rooted in
 * SecurityException over the framework's BaseException, so one catch of SecurityException, as in
 * Program, also covers AuthenticationException, AuthorizationException and
 * InvalidCredentialsException.
 */
using System;
using BrariVan.Framework.ErrorHandling;

namespace BrariVan.Core.Security {
  /// <summary>
  /// Error Codes Of The Security Component
  /// </summary>
  public enum SecurityErrorCode {
    InvalidCredentials,
    InvalidLoginInformation,
    InvalidLoginTypeSpecification,
    InvalidSystemComponentLogin,
    LoginNotSetupForTrustedAuthentication,
    NotAuthorized,
    NullSecurityRole,
    PasswordChangeError,
    TechnicianNotSetupForTrustedAuthentication,
    TestCredentialsAuthenticationNotSupported,
    TrustedAuthenticationForTechniciansDisabled
  } // SecurityErrorCode

  /// <summary>
  /// The Security Subsystem Failed
  /// </summary>
  public class SecurityException : BaseException {
    /// <summary>
    /// Wraps another exception with a null code.
    /// </summary>
    public SecurityException(Exception inner) : base(inner, null) {
    }

    /// <summary>
    /// The code is typed Enum, so any enum value is accepted, not only SecurityErrorCode; the args
    /// go to BaseException with it.
    /// </summary>
    public SecurityException(Enum code, params object[] args) : base(code, args) {
    }

    public SecurityException(Exception inner, Enum code, params object[] args) : base(inner, code, args) {
    }
  } // SecurityException

  /// <summary>
  /// Sign-In Refused
  /// </summary>
  public class AuthenticationException : SecurityException {
    /// <summary>
    /// There is no parameterless form, so a sign-in refusal needs a code argument.
    /// </summary>
    public AuthenticationException(Enum code, params object[] args) : base(code, args) {
    }

    public AuthenticationException(Exception inner, Enum code, params object[] args) : base(inner, code, args) {
    }
  } // AuthenticationException

  /// <summary>
  /// Permission Refused
  /// </summary>
  public class AuthorizationException : SecurityException {
    /// <summary>
    /// Without arguments the code defaults to NotAuthorized.
    /// </summary>
    public AuthorizationException() : base(SecurityErrorCode.NotAuthorized) {
    }

    public AuthorizationException(Enum code, params object[] args) : base(code, args) {
    }
  } // AuthorizationException

  /// <summary>
  /// Missing Or Unknown Credentials
  /// </summary>
  public class InvalidCredentialsException : SecurityException {
    /// <summary>
    /// Without arguments the code defaults to InvalidCredentials.
    /// </summary>
    public InvalidCredentialsException() : base(SecurityErrorCode.InvalidCredentials) {
    }

    public InvalidCredentialsException(Enum code, params object[] args) : base(code, args) {
    }
  } // InvalidCredentialsException
}
