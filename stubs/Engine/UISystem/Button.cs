// Stand-in for the absent engine's Engine.UISystem (headless): a push button.
// It consumes mouse presses. Click is raised on a left release over the button after a left press on it,
// when the button and all its ancestors are enabled and visible, before the MouseUp event of that release.
// The state controls (Default, Active, Disable, Push, Over) always exist as data; they belong to the button
// (Parent) but are not among its Controls, and are not switched headless. Active is a plain flag.
namespace Engine.UISystem
{
	public class Button : Control
	{
		public delegate void ClickDelegate( Button sender );

		public event ClickDelegate Click;

		bool active;
		bool pushed;
		string soundClick = "";
		Control defaultControl;
		Control activeControl;
		Control disableControl;
		Control pushControl;
		Control overControl;

		public Button()
		{
			defaultControl = CreateStateControl( "Default" );
			activeControl = CreateStateControl( "Active" );
			disableControl = CreateStateControl( "Disable" );
			pushControl = CreateStateControl( "Push" );
			overControl = CreateStateControl( "Over" );
		}

		Control CreateStateControl( string name )
		{
			Control control = new Control();
			control.Name = name;
			control.SetParent( this );
			return control;
		}

		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		/// <summary>Virtual path of the click sound (from the layout).</summary>
		public string SoundClick
		{
			get { return soundClick; }
			set { soundClick = value ?? ""; }
		}

		public Control DefaultControl
		{
			get { return defaultControl; }
		}

		public Control ActiveControl
		{
			get { return activeControl; }
		}

		public Control DisableControl
		{
			get { return disableControl; }
		}

		public Control PushControl
		{
			get { return pushControl; }
		}

		public Control OverControl
		{
			get { return overControl; }
		}

		protected override bool OnMouseDown( EMouseButtons button )
		{
			if( button == EMouseButtons.Left )
				pushed = true;
			base.OnMouseDown( button );
			return true;
		}

		protected override bool OnMouseUp( EMouseButtons button )
		{
			if( button == EMouseButtons.Left && pushed )
			{
				pushed = false;
				if( GetScreenRectangle().IsContainsPoint( ScreenMousePosition ) && IsEnabledAndVisibleInHierarchy() && Click != null )
					Click( this );
			}
			base.OnMouseUp( button );
			return true;
		}

		bool IsEnabledAndVisibleInHierarchy()
		{
			for( Control c = this; c != null; c = c.Parent )
			{
				if( !c.Enable || !c.Visible )
					return false;
			}
			return true;
		}
	}
}
