using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
	/// <summary>
	/// Data for one clickable editor button; Handler runs on click.
	/// </summary>
	public class EditorButton
	{
		public gxCursorClick Handler;
		public Rectangle Rect;
		public int ButtonIcon;
		public object UserData;
		public Color Color = Color.White;
		/// <summary>
		/// -1 means the button has no tooltip.
		/// </summary>
		public int ToolTip = -1;
		public bool Hilite;
		public bool Disabled;
		/// <summary>
		/// Construct an editor button
		/// </summary>
		public EditorButton( int icon, Rectangle rc, gxCursorClick handler )
		{
			Handler = handler;
			Rect = rc;
			ButtonIcon = icon;
			UserData = 0;
			Color = Color.White;
		}
		/// <summary>
		/// Construct an editor button with userdata
		/// </summary>
		public EditorButton( int icon, Rectangle rc, gxCursorClick handler, object userdata )
		{
			Handler = handler;
			Rect = rc;
			ButtonIcon = icon;
			UserData = userdata;
			Color = Color.White;
		}
		/// <summary>
		/// Construct an editor button with userdata (converted to string) and a user specified color
		/// </summary>
		public EditorButton( int icon, Rectangle rc, gxCursorClick handler, int userdata, Color color )
		{
			Handler = handler;
			Rect = rc;
			ButtonIcon = icon;
			// This overload stores userdata as a string, not a boxed int as the other constructors
			// do.
			UserData = Convert.ToString( userdata );
			Color = color;
		}
	}
}
