// GameEntities: the interactive scene objects of a level (HOCollected), the shared object states
// (HOBase.Status) and the hint effect (HOHelp). A click on an object checks the item the player holds,
// collects the object if it is collectable (it flies to the inventory slot and disappears), switches to
// a sub-scene if one is named, and fires the level's "Click:<name>" event. An object that took its item
// or ran its one-time click event has done its part and is disabled (Help and the cheat pass it by),
// unless it switches a sub-scene, which each click enters again.
// A dancer dances its "moves" after its action, one at a time, round and round; a move the player gives a
// dancer that "copies" another is judged against the other's current move. Map example:
//     HOCollected
//     {
//     	name = Key_0
//     	position = 1 2 0
//     	collectable = True
//     	helpIndex = 5
//     }
using System;
using Engine;
using Engine.EntitySystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace GameEntities
{
	/// <summary>Values shared by the scene objects' logic.</summary>
	public static class HOBase
	{
		/// <summary>Values of HOCollected.Status used by the dancers: no move yet / the player chose a move.</summary>
		public enum Status
		{
			dontKnow,
			playerPa,
		}
	}

	public class HOCollectedType : MapObjectType
	{
	}

	public class HOCollected : MapObject
	{
		const float FlyTime = 0.5f;
		const float MoveTime = 5;

		[FieldSerialize( "enabled" )]
		bool enabled = true;

		[FieldSerialize( "collected" )]
		bool collected;

		/// <summary>Hint priority: the highest wins; negative = no hint.</summary>
		[FieldSerialize( "helpIndex" )]
		int helpIndex;

		[FieldSerialize( "status" )]
		int status;

		[FieldSerialize( "disableGlow" )]
		bool disableGlow;

		/// <summary>Hover cursor: HO\Cursors\&lt;cursorType&gt;.cur.</summary>
		[FieldSerialize( "cursorType" )]
		string cursorType = "Standart-Click";

		/// <summary>A click collects the object.</summary>
		[FieldSerialize( "collectable" )]
		bool collectable;

		/// <summary>Inventory item (icon file name) the player must use on the object; "" = none.</summary>
		[FieldSerialize( "needItem" )]
		string needItem = "";

		/// <summary>Name of a ToggleSceneManager switched on by a click; "" = none.</summary>
		[FieldSerialize( "toggleScene" )]
		string toggleScene = "";

		/// <summary>The moves danced after the action, space separated (e.g. "Dance1 Dance2"); "" = none.</summary>
		[FieldSerialize( "moves" )]
		string moves = "";

		/// <summary>Name of the dancer whose current move a move given to this one must match; "" = none.</summary>
		[FieldSerialize( "copies" )]
		string copies = "";

		HOHelp help;
		int moveIndex = -1;
		float moveTimeLeft;
		bool animationEnabled = true;
		string animation = "";
		bool animationLooped = true;
		float flyTimeLeft;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool Collected
		{
			get { return collected; }
		}

		public int HelpIndex
		{
			get { return helpIndex; }
		}

		/// <summary>The hint effect shown on the object, if any.</summary>
		public HOHelp Help
		{
			get { return help; }
			set { help = value; }
		}

		/// <summary>Per-object state read by the object's logic (e.g. a torch: 1 = lit; see HOBase.Status).</summary>
		public int Status
		{
			get { return status; }
			set { status = value; }
		}

		public bool DisableGlow
		{
			get { return disableGlow; }
		}

		public string GetCursorType()
		{
			return cursorType;
		}

		/// <summary>Where a hint appears for this object.</summary>
		public virtual Vec3 GetPosition()
		{
			return Position;
		}

		/// <summary>World-space bound of the object's visuals.</summary>
		public Bounds GetBounds()
		{
			return MapBounds;
		}

		/// <summary>Precise hit test of a ray segment against the object's bound.</summary>
		public bool OnGetEditorSelectionByRay1( Ray ray, out Vec3 pos, out float distance )
		{
			float scale;
			if( SceneManager.RayIntersectsBounds( ray, GetBounds(), out scale ) )
			{
				pos = ray.GetPointOnRay( scale );
				distance = scale * ray.Direction.Length();
				return true;
			}
			pos = Vec3.Zero;
			distance = 0;
			return false;
		}

		/// <summary>Pauses or resumes the mesh animation.</summary>
		public void EnableAnimation( bool enable )
		{
			animationEnabled = enable;
		}

		public void SetAnimation( string name )
		{
			SetAnimation( name, true );
		}

		public void SetAnimation( string name, bool looped )
		{
			animation = name ?? "";
			animationLooped = looped;
		}

		/// <summary>Runs the object's scripted action (the level's "Action:&lt;name&gt;" event) and starts its moves; safe to repeat.</summary>
		public void doAction()
		{
			moveIndex = 0;
			moveTimeLeft = 0;
			GameMap map = GameMap.Instance;
			if( map != null )
				map.RaiseEvent( "Action:" + Name );
		}

		/// <summary>The player clicked the object (or the cheat key solved it).</summary>
		public virtual void OnClick()
		{
			GameMap map = GameMap.Instance;
			if( map == null || !Visible || !enabled || collected )
				return;

			// A held item that does not belong here goes back to its slot, and nothing happens.
			string held = map.Cursor;
			bool tookItem = needItem != "";
			if( tookItem || held != "none" )
			{
				if( held != needItem )
				{
					if( held != "none" )
						map.AddScreenMessage( "inv_reset" );
					return;
				}
				map.AddScreenMessage( "inv_remove:" + needItem );
				needItem = "";
			}

			Log.Info( "HOCollected: click on " + Name );

			if( help != null )
			{
				help.HideHelp();
				help = null;
			}

			if( collectable )
			{
				collected = true;
				flyTimeLeft = FlyTime;
			}

			if( toggleScene != "" )
			{
				ToggleSceneManager toggler = Engine.EntitySystem.Entities.Instance.GetByName( toggleScene ) as ToggleSceneManager;
				if( toggler != null )
					toggler.Toggle( true );
			}

			if( ( map.RaiseEvent( "Click:" + Name ) || tookItem ) && !map.CanRaise( "Click:" + Name ) && toggleScene == "" )
				enabled = false;
		}

		protected override void OnTick()
		{
			base.OnTick();

			// A collected object flies to the inventory slot and disappears there.
			if( flyTimeLeft > 0 )
			{
				GameMap map = GameMap.Instance;
				float step = Math.Min( TickDelta, flyTimeLeft );
				if( map != null )
					Position = Position + ( map.InvertoryPos - Position ) * ( step / flyTimeLeft );
				flyTimeLeft -= step;
				if( flyTimeLeft <= 0 )
					Visible = false;
			}

			if( moveIndex >= 0 && moves != "" && ( moveTimeLeft -= TickDelta ) <= 0 )
			{
				string[] list = moves.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
				SetAnimation( list[ moveIndex++ % list.Length ], false );
				moveTimeLeft = MoveTime;
				Log.Info( "HOCollected: " + Name + " dances " + animation );
			}

			if( copies != "" && status == (int)HOBase.Status.playerPa )
			{
				HOCollected model = Engine.EntitySystem.Entities.Instance.GetByName( copies ) as HOCollected;
				GameMap.Instance.AddScreenMessage( model != null && model.animation == TextUserData ? "wnd:dpRight" : "wnd:dpWrong" );
				status = (int)HOBase.Status.dontKnow;
			}
		}

		protected override void OnPostCreate( bool loaded )
		{
			base.OnPostCreate( loaded );
			// A collected object of a saved world (even one saved during its flight) is gone.
			if( collected && collectable )
				Visible = false;
		}
	}

	public class HOHelpType : MapObjectType
	{
	}

	/// <summary>The hint effect: shown at its position for a few seconds, then removed.</summary>
	public class HOHelp : MapObject
	{
		const float LifeTime = 5;

		float timeLeft = LifeTime;

		/// <summary>Removes the hint (a newer one replaces it, or its object was used).</summary>
		public void HideHelp()
		{
			Visible = false;
			SetShouldDelete();
		}

		protected override void OnTick()
		{
			base.OnTick();
			timeLeft -= TickDelta;
			if( timeLeft <= 0 )
				HideHelp();
		}
	}
}
