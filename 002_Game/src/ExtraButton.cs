/*
 * Shows a disabled button as recharging. OnTick counts elapsed time while Enable is false and
 * re-enables the button once that time passes RespawnTime. OnRenderUI shows the child named Fade,
 * clipped to that fraction of its height measured from the bottom.
 */
using Engine;
using Engine.UISystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Game
{
	public class ExtraButton : Button
	{
		float respawnTime;
		float currentTime = 0;

		[Serialize]
		public float RespawnTime
		{
			get { return respawnTime; }
			set { respawnTime = value; }
		}

		public float CurrentTime
		{
			get { return currentTime; }
			set { currentTime = value; }
		}
		
		public void ResetRespawnTime()
		{
			currentTime = 0;
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			if( EngineApp.Instance.ApplicationType != EngineApp.ApplicationTypes.MapEditor )
			{
				Control control = Controls["Fade"];
				if( control != null )
				{
					if( !Enable )
					{
						control.Visible = true;

						Rect rect = control.GetScreenRectangle();
						// With RespawnTime 4 and CurrentTime 1, progress is 0.25 and only the
						// bottom quarter shows.
						float progress = currentTime / respawnTime;
						float range = rect.Bottom - rect.Top;
						rect.Top = rect.Bottom - (range * progress);
						control.SetScreenClipRectangle( rect );
					}
					else
						control.Visible = false;
				}
			}

			base.OnRenderUI( renderer );
		}

		protected override void OnTick( float delta )
		{
			if( Enable == false )
			{
				currentTime += delta;
				if( currentTime > respawnTime )
				{
					// The counter stays at RespawnTime, so ResetRespawnTime must run before the
					// button is disabled again, or the next disabled period ends after one tick.
					currentTime = respawnTime;
					Enable = true;
				}
			}

			base.OnTick( delta );
		}
	}
}
