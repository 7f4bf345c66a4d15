/*
 * Clips the child named LeftBar to run horizontally from 0 to the center of the bar control and
 * vertically from 0 to 1, so it fills the track to the left of the bar. This is skipped in the map
 * editor.
 */
using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class ScrollBarEx : ScrollBar
	{
		protected override void OnRenderUI( GuiRenderer renderer )
		{
			if( EngineApp.Instance.ApplicationType != EngineApp.ApplicationTypes.MapEditor )
			{
				Control control = Controls[ "LeftBar" ];
				if( control != null && BarControl != null )
				{
					Vec2 center = BarControl.GetScreenRectangle().GetCenter();
					control.SetScreenClipRectangle( new Rect( 0, 0, center.X, 1 ) );
				}
			}

			base.OnRenderUI( renderer );
		}
	}
}
