// Stand-in for the platform's settings reader. It reads Security.config beside the running
// program, or the file that the environment variable BRARIVAN_CONFIG names, afresh on each read.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BrariVan.Framework.Component;

namespace BrariVan.Core.Configuration {
  /// <summary>
  /// Reads the sections of the settings file.
  /// </summary>
  public static class RampComponentConfiguration {
    /// <summary>
    /// Environment variable naming another settings file.
    /// </summary>
    public const string ConfigurationFileVariable = "BRARIVAN_CONFIG";

    public static ConfigurationSection GetComponentFrameworkConfigurationSection() {
      return ConfigurationSection.For(Load().Element("componentFramework"));
    }

    public static ConfigurationSection GetComponentConfigurationSection(string componentName) {
      return ConfigurationSection.For(GetComponentElement(componentName));
    }

    public static ConfigurationSection GetDatabaseConfigurationSection() {
      return ConfigurationSection.For(Load().Element("database"));
    }

    /// <summary>
    /// The deployment of a component: its implementation class, creation strategy and interceptor.
    /// </summary>
    public static ComponentDeploymentSpec GetComponentDeploymentSpec(string componentName) {
      XElement deployment = GetComponentElement(componentName).Element("deployment");
      return new ComponentDeploymentSpec {
        ImplementationClass = (string)deployment.Attribute("implementationClass"),
        InstanceCreationStrategy = (InstanceCreationStrategyType)Enum.Parse(typeof(InstanceCreationStrategyType), (string)deployment.Attribute("instanceCreationStrategy")),
        InterceptorClass = (string)deployment.Attribute("interceptorClass")
      };
    }

    private static XElement GetComponentElement(string componentName) {
      return Load().Elements("component").FirstOrDefault(e => (string)e.Attribute("name") == componentName);
    }

    private static XElement Load() {
      string path = Environment.GetEnvironmentVariable(ConfigurationFileVariable);
      if (string.IsNullOrEmpty(path)) {
        path = Path.Combine(AppContext.BaseDirectory, "Security.config");
      } // if
      return XDocument.Load(path).Root;
    }
  }

  /// <summary>
  /// A component's deployment from the settings file.
  /// </summary>
  public class ComponentDeploymentSpec {
    public string ImplementationClass { get; set; }
    public InstanceCreationStrategyType InstanceCreationStrategy { get; set; }
    public string InterceptorClass { get; set; }
  }

  /// <summary>
  /// A section of the settings file: its parameter elements.
  /// </summary>
  public class ConfigurationSection {
    private readonly XElement _element;

    private ConfigurationSection(XElement element) {
      _element = element;
    }

    internal static ConfigurationSection For(XElement element) {
      return element == null ? null : new ConfigurationSection(element);
    }

    /// <summary>
    /// The named parameter, typed by its type attribute ("string", "integer"), or null.
    /// </summary>
    public ConfigurationParameter GetParameter(string name) {
      XElement parameter = _element.Elements("parameter").FirstOrDefault(e => (string)e.Attribute("name") == name);
      if (parameter == null) {
        return null;
      } // if
      switch ((string)parameter.Attribute("type")) {
        case "string":
          return new StringConfigurationParameter(parameter);
        case "integer":
          return new IntegerConfigurationParameter(parameter);
        default:
          return new ConfigurationParameter(parameter);
      } // switch
    }

    public StringConfigurationParameter GetStringParameter(string name) {
      return GetParameter(name) as StringConfigurationParameter;
    }
  }

  /// <summary>
  /// A parameter element and its attributes.
  /// </summary>
  public class ConfigurationParameter {
    protected readonly XElement Element;

    internal ConfigurationParameter(XElement element) {
      Element = element;
    }

    public ConfigurationAttribute GetAttribute(string name) {
      XAttribute attribute = Element.Attribute(name);
      return attribute == null ? null : new ConfigurationAttribute(attribute.Value);
    }
  }

  /// <summary>
  /// An attribute of a parameter.
  /// </summary>
  public class ConfigurationAttribute {
    public ConfigurationAttribute(string value) {
      Value = value;
    }

    public string Value { get; }
  }

  /// <summary>
  /// A parameter whose value attribute is a string.
  /// </summary>
  public class StringConfigurationParameter : ConfigurationParameter {
    internal StringConfigurationParameter(XElement element) : base(element) {
    }

    public string Value {
      get { return (string)Element.Attribute("value"); }
    }
  }

  /// <summary>
  /// A parameter whose value attribute is an integer.
  /// </summary>
  public class IntegerConfigurationParameter : ConfigurationParameter {
    internal IntegerConfigurationParameter(XElement element) : base(element) {
    }

    public int Value {
      get { return (int)Element.Attribute("value"); }
    }
  }
}
