// Stand-in for the platform's component framework: instance information and the instance
// creation strategies that the settings file names.
using System;
using System.Collections.Generic;

namespace BrariVan.Framework.Component {
  /// <summary>
  /// Kind of component instance.
  /// </summary>
  public enum ComponentInstanceType {
    Implementation
  }

  /// <summary>
  /// How a component's implementation instances are obtained.
  /// </summary>
  public enum InstanceCreationStrategyType {
    Singleton,
    AlwaysCreate
  }

  /// <summary>
  /// Obtains an instance of an implementation class named by its assembly-qualified name.
  /// </summary>
  public interface IInstanceCreationStrategy {
    object GetInstance(string className);
  }

  /// <summary>
  /// One shared instance per class name for the whole process.
  /// </summary>
  public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy {
    private static readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

    public object GetInstance(string className) {
      lock (_instances) {
        object instance;
        if (!_instances.TryGetValue(className, out instance)) {
          instance = Activator.CreateInstance(Type.GetType(className, true));
          _instances[className] = instance;
        } // if
        return instance;
      } // lock
    } // GetInstance(string)
  }

  /// <summary>
  /// A new instance on every call.
  /// </summary>
  public class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy {
    public object GetInstance(string className) {
      return Activator.CreateInstance(Type.GetType(className, true));
    } // GetInstance(string)
  }

  /// <summary>
  /// Describes a component instance: application, name, kind, protocol, host, port, address,
  /// implementation class, instance type and version.
  /// </summary>
  public class InstanceInformation {
    private readonly string[] _values;

    public InstanceInformation(string application, string name, string kind, string protocol, string host,
        string port, string address, string className, string instanceType, string version) {
      _values = new string[] { application, name, kind, protocol, host, port, address, className, instanceType, version };
    }

    public override string ToString() {
      return string.Join(", ", _values);
    }
  }
}
