/*
 * Modal dialog over a darkened backdrop that asks before a new game starts. OK resets the current
 * user profile and turns off autosave. Both buttons then detach the dialog and add a
 * NewspaperWindow to the same parent. Escape only detaches it.
 */
using System;
using System.Collections.Generic;

using Engine.Renderer;
using Engine.UISystem;
using Engine.MathEx;

using GameEntities;
using Game;
using GameCommon;
using Engine;

namespace Game
{
	public class HOConfirmNewGameWindow : Control
	{
		private Control window;

		protected override void OnAttach()
		{
			base.OnAttach();

			window = ControlDeclarationManager.Instance.CreateControl("Gui\\MyGUI\\HOConfirmNewGame.gui");
			Controls.Add(window);

			//Отрисовка
			BackColor = new ColorValue(0.0f, 0.0f, 0.0f, 0.75f);

			//Регистрация клика мыши
			MouseCover = true;

			((Button)window.Controls["OK"]).Click += new Button.ClickDelegate( OK_Click );
			((Button)window.Controls["Cancel"]).Click += new Button.ClickDelegate( Cancel_Click );
		} // OnAttach

		private void OK_Click( Button sender )
		{
			// Only OK touches the profile and AutoSave; Cancel leaves both as they were.
			HOUserProfileManager.Instance.CurentUserProfile.Reset();
			GameEngineApp.Instance.AutoSave = false;
			SetShouldDetach();
			Parent.Controls.Add( new NewspaperWindow() );
		} // OK_Click

		private void Cancel_Click( Button sender )
		{
			SetShouldDetach();
			Parent.Controls.Add( new NewspaperWindow() );
		} // Cancel_Click

		/// <summary>
		/// Linear search of SavesForSlots by exact file name; the first match wins, and null means
		/// no save has that file.
		/// </summary>
		private SaveInfo GetSaveInfoByName( String a_name )
		{
			List<SaveInfo> saves = HOUserProfileManager.Instance.CurentUserProfile.SavesForSlots;
			foreach ( SaveInfo save in saves )
			{
				if ( save.SaveFile == a_name )
				{
					return save;
				}
			}
			return null;
		} // GetSaveInfoByName

		protected override bool OnKeyDown(KeyEvent e)
		{
			if (base.OnKeyDown(e))
				return true;

			// Escape skips the NewspaperWindow that both buttons add, so the parent gets nothing
			// in its place.
			if ( e.Key == EKeys.Escape )
			{
				SetShouldDetach();
				return true;
			}

			return false;
		} // OnKeyDown()
	} // HOConfirmNewGameWindow : Control class
} // Game namespace
