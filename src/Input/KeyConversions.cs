namespace Ixmeno.Input;

/// <summary>
/// Conversions between the key enums and <see cref="InputButtonID"/>. Each enum mirrors one block
/// of the id enum (and Key mirrors HwKey then ViKey), so every conversion shifts by the start of
/// that block and keeps the name.
/// </summary>
public static class KeyConversions {
	public static Key ToKey(this HwKey key) => (Key)((int)key + (int)Key.HwD0);
	public static Key ToKey(this ViKey key) => (Key)((int)key + (int)Key.ViD0);

	public static InputButtonID ToInputButtonID(this Key key) => (InputButtonID)((int)key + (int)InputButtonID.HwKeyD0);
	public static InputButtonID ToInputButtonID(this HwKey key) => (InputButtonID)((int)key + (int)InputButtonID.HwKeyD0);
	public static InputButtonID ToInputButtonID(this ViKey key) => (InputButtonID)((int)key + (int)InputButtonID.ViKeyD0);
	public static InputButtonID ToInputButtonID(this MouseButton button) => (InputButtonID)((int)button + (int)InputButtonID.MouseLeft);
}
