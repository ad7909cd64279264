namespace GalriVio.RemoteControlLibrary.Core.Enums;

/// <summary>Input kind mirroring the Figma data schema's fields[].type.</summary>
public enum RemoteFieldKind
{
	/// <summary>
	/// Value 0 and the RemoteField default.
	/// </summary>
	Text,
	Email,
	Phone,
	Number,
	Checkbox,
	Select,
	Textarea
}
