// Stand-in for the platform's query filters: a property-equals condition for data retrieval.
namespace BrariVan.Utility.Filter {
  /// <summary>
  /// A condition on a stored object: its property <see cref="PropertyName"/> equals <see cref="Value"/>.
  /// </summary>
  public class Parameter {
    private Parameter(string propertyName, object value) {
      PropertyName = propertyName;
      Value = value;
    }

    public string PropertyName { get; }
    public object Value { get; }

    public static Parameter Equal(string propertyName, object value) {
      return new Parameter(propertyName, value);
    }
  }
}
