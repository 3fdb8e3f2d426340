namespace Ixmeno.Graphics;

public partial struct Color
{
	/// <summary>
	/// Gets or sets the red, green and blue channels as a vector; alpha is left alone.
	/// </summary>
	public Vector3 RGB
	{
		readonly get => new Vector3(R, G, B);
		set
		{
			R = value.X;
			G = value.Y;
			B = value.Z;
		}
	}
}
