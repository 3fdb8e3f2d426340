using Ixmeno.Diagnostics;
using Ixmeno.Geometry;
using Ixmeno.Graphics;
using Ixmeno.Graphics.Text;

namespace Ixmeno.Application;

public partial class Director
{
	/// <summary>
	/// With ShowDebugText set, gathers the debug text of the subsystems and the states, lets the
	/// RetrievingDebugText handlers add theirs, draws it in the top left corner with the default
	/// font and keeps its rect in DebugTextRect. Otherwise nothing is drawn and the rect is null.
	/// </summary>
	private void DrawDebugText()
	{
		if( ( DebugMode & DebugMode.ShowDebugText ) == 0 )
		{
			DebugTextRect = null;
			return;
		}

		var args = new DebugTextEventArgs();
		AppendDebugLines( args, $"FPS: {Fps:0.0}  frame: {FrameCount}" );
		AppendDebugLines( args, App.Window?.GetDebugText() );
		AppendDebugLines( args, App.Graphics?.GetDebugText() );
		AppendDebugLines( args, App.Audio?.GetDebugText() );
		AppendDebugLines( args, App.Input?.GetDebugText() );
		AppendDebugLines( args, App.Clock?.GetDebugText() );
		AppendDebugLines( args, CallGetDebugText() );
		RetrievingDebugText?.Invoke( this, args );

		// A trailing newline would only add an empty line at the bottom. The builder is the one
		// Font.DrawText uses, kept here so the drawn text can also be measured.
		var text = new TextBuilder( args.GetDebugText().TrimEnd( '\r', '\n' ), IntVector2.Zero )
		{
			Font = Font.Default,
			Color = Color.White,
			BackgroundColor = new Color( 0, 0, 0, 0.5f ),
			FontSize = 16,
		};

		using( App.Graphics.PushTransform( Matrix.ProjectionOrthographic( App.Graphics ) ) )
		{
			text.Draw( App.Graphics );
		}

		DebugTextRect = new Rect( Vector2.Zero, text.MeasureSize() );
	}

	/// <summary>
	/// The subsystems' texts may or may not end in a newline; each one is ended here so the next
	/// starts on a line of its own. Null or empty text adds nothing.
	/// </summary>
	private static void AppendDebugLines( DebugTextEventArgs args, string? text )
	{
		if( string.IsNullOrEmpty( text ) )
			return;

		args.AppendDebugText( text );
		if( !text.EndsWith( '\n' ) )
			args.AppendDebugText( "\n" );
	}
}
