/*
 * Immutable name and value pair for combo box lists; ToString returns the name, so the name is
 * what a list shows by default.
 */
namespace ContentManager.UI.Controls;

public class ComboBoxItem
{
	public const string NamePropertyName = "Name";

	private readonly string _name;
	public string Name => _name;

	public const string ValuePropertyName = "Value";

	private readonly string _value;

	public string Value => _value;

	public ComboBoxItem( string name, string value )
	{
		_name = name;
		_value = value;
	}

	public override string ToString() => _name;
}
