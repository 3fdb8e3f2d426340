/*
 * Mutable box holding a quick-GUI variable's value, implicitly convertible to it.
 */
namespace Ixmeno.Gui.Quick;

public class QuickVar<T>
{
	public T Value;
	
	public QuickVar(T value)
	{
		Value = value;
	}
	
	public static implicit operator T(QuickVar<T> qv) => qv.Value;
}
