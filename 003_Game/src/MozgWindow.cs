/*
 * Runs a timed matching puzzle in which buttons named Pair<i>0 and Pair<i>1 must be clicked in
 * pairs, and each matched pair reveals the connector control Poloska<i>. The first click starts a
 * countdown. A mismatched click or an expired timer shows the error panel and resets the unmatched
 * state through StartPuzzle(false). Matched pairs are tracked as bits in _pairStates, and
 * completion means every bit in _completePairStates is set. Mouse movement highlights unmatched
 * buttons under the cursor while no first button is selected.
 */
using System;
using System.Collections.Generic;

using Engine;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.UISystem;
using Engine.MathEx;
using Engine.EntitySystem;
using System.Text.RegularExpressions;
using Engine.SoundSystem;

namespace Game
{
	public class MozgWindow : PuzzleTemplate
	{
		private const string LINK_NAME				= "Poloska";
		private const string BUTTON_NAME			= "Pair";

		/// <summary>
		/// First button of a pair in progress; null while nothing is selected.
		/// </summary>
		private Engine.UISystem.Control _pairButton	= null;
		/// <summary>
		/// Bit i is set once pair i has been matched.
		/// </summary>
		private int _pairStates						= 0;
		private bool _puzzleStarted					= false;
		private Dictionary<string, string> _buttons	= new Dictionary<string, string>();

		private Engine.UISystem.Control _timeControl		= null;
		private Engine.UISystem.Control _timeLabelControl	= null;
		private Engine.UISystem.Control _errorControl		= null;

		/// <summary>
		/// Countdown length in seconds. The string-only constructor sets it to 20.
		/// </summary>
		private float _timeDelta		= 15.0f;
		private float _timeRest			= 0.0f;

		private int _numPairs			= 0;

		/// <summary>
		/// Mask with one bit for each pair. For example, 3 pairs give 0b111 = 7.
		/// </summary>
		private int _completePairStates = 0;


		public MozgWindow()
		{
			resourceName = "Gui\\MyGUI\\MozgPuzzle.gui";
		}

		public MozgWindow(string resource)
		{
			if (string.IsNullOrEmpty(resource))
				resource = "MozgPuzzle.gui";
			resourceName = resourcePath + resource;
			_timeDelta = 20f;
		}

		public MozgWindow(string resource, float timeDelta)
		{
			// Unlike the other constructor, the resource is used as given, without resourcePath
			// prepended.
			resourceName = resource;
			_timeDelta = timeDelta;
		}

		protected override void OnAttach()
		{
			base.OnAttach();

			window.MouseMove += OnMouseMovePairToggle;

			// The match is unanchored and case-insensitive, so any name containing "Pair" followed
			// by digits is counted.
			System.Text.RegularExpressions.Regex buttonReg = new Regex(string.Format("{0}\\d+", BUTTON_NAME), RegexOptions.IgnoreCase | RegexOptions.Compiled);
			System.Text.RegularExpressions.Regex linkReg = new Regex(string.Format("{0}\\d+", LINK_NAME), RegexOptions.IgnoreCase | RegexOptions.Compiled);

			int linksNum = 0;

			foreach (Control ctrl in window.Controls)
			{
				if (buttonReg.Match(ctrl.Name).Success)
					_numPairs++;
				if (linkReg.Match(ctrl.Name).Success)
					linksNum++;
			}

			// Each pair has two buttons, so halving gives the pair count. For example, six Pair
			// buttons give 3 pairs.
			_numPairs >>= 1; // 2 items <--> 1 id (Button Pair0, Button Pair1 both ->'0')

			// Handlers and the completion mask are set up only when every pair has exactly one
			// connector control.
			if (_numPairs == linksNum && _numPairs > 0)
			{
				for (int i = 0; i < _numPairs; i++)
				{
					window.Controls[BUTTON_NAME + i + "0"].MouseUp += OnMouseUpPair;
					window.Controls[BUTTON_NAME + i + "1"].MouseUp += OnMouseUpPair;

					_buttons[BUTTON_NAME + i + "0"] = BUTTON_NAME + i + "1";
					_buttons[BUTTON_NAME + i + "1"] = BUTTON_NAME + i + "0";

					_completePairStates |= (1 << i);
				}
			}


			_timeControl = window.Controls["Time"].Controls["TimeBoard"];
			_timeLabelControl = window.Controls["Time"].Controls["TimeLabel"];
			_errorControl = window.Controls["Time"].Controls["Error"];
		}

		protected override void OnTick(float delta)
		{
			base.OnTick(delta);

			if (!enabled)
				return;

			if (_puzzleStarted)
			{
				_timeRest -= delta;
				
				if (_timeRest <= 0.0f)
				{
					if(!TestForComplite())
					{
						ShowError(true);
						StartPuzzle(false);
					}
				}
				else
				{
					// ToString("00") rounds the remaining seconds. For example, 14.6 shows as
					// "00:15".
					_timeControl.Text = "00:" + _timeRest.ToString("00");
				}
			}
		}
		
		// Pair selection
		protected void OnMouseUpPair(Control sender, EMouseButtons button)
		{
			if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
			{
				if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
				{
					if (sender.Name.StartsWith(BUTTON_NAME))
					{
						StartPuzzle(true);

						if (_pairButton == null)
						{
							_pairButton = sender;
							FlipPairButton(sender, true);
						}
						else
						{
							if (_pairButton == sender)
								return;

							int index = GetPairIndex(_pairButton, sender);
							if (index > -1)
							{
								// Record pair index as matched, show the second button, and reveal
								// its connector before checking for completion.
								_pairStates |= 1 << index;
								FlipPairButton(sender, true);
								DrawConnectorLine(index, true);
								_pairButton = null;
								TestForComplite();
							}
							else
							{
								// A click on a button from a different pair resets the unmatched
								// pairs and shows the error panel.
								StartPuzzle(false);
								ShowError(true);
							}
						}
					}
				}
			}
		}


		protected void OnMouseMovePairToggle(Control sender)
		{
			if (sender.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition))
			{
				if (_pairButton == null)
				{
					Control tmpControl = null;
					bool on = false;
					for (int i = 0; i < _numPairs; i++)
					{
						// Only unmatched pairs are highlighted by hover. Their connectors are kept
						// hidden.
						if (((_pairStates >> i) & 1) == 0)
						{
							tmpControl = window.Controls[BUTTON_NAME + i + "0"];
							on = tmpControl.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition);
							FlipPairButton(tmpControl, on);

							tmpControl = window.Controls[BUTTON_NAME + i + "1"];
							on = tmpControl.GetScreenRectangle().IsContainsPoint(EngineApp.Instance.MousePosition);
							FlipPairButton(tmpControl, on);

							tmpControl = window.Controls[LINK_NAME + i];
							tmpControl.Visible = false;
						}
					}
				}
			}
		}

		protected void FlipPairButton(Control btnCtrl, bool on)
		{
			// Only alpha changes, so the button's tint is preserved while it is shown or made
			// invisible.
			ColorValue btnColor = btnCtrl.ColorMultiplier;
			btnColor.Alpha = on ? 1 : 0;
			btnCtrl.ColorMultiplier = btnColor;
		}


		protected bool TestForComplite()
		{
			// Bits are only ever set below _numPairs, so this holds only once every pair bit is
			// set.
			if (_pairStates >= _completePairStates)
			{
				PuzzleComplete();
				return true;
			}
			else
				return false;
		}


		protected int GetPairIndex(Control a_button1, Control a_button2)
		{
			if (a_button1 != null && a_button2 != null && a_button1 != a_button2)
			{
				// The greedy \d+ leaves only the final digit to the second group. For example,
				// "Pair120" yields pair "12" and side "0", so both buttons of a pair share group
				// 1.
				Regex buttonReg = new Regex(@"Pair(\d+)(\d)");
				Match match1 = buttonReg.Match(a_button1.Name);
				Match match2 = buttonReg.Match(a_button2.Name);

				if (match1.Success && match2.Success && a_button1.Name != a_button2.Name)
				{
					if (match1.Groups[1].Value == match2.Groups[1].Value)
					{
						int pairIndex;
						if (int.TryParse(match1.Groups[1].Value, out pairIndex))
						{
							return pairIndex;
						}
					}
				}
			}

			return -1;
		}


		protected void StartPuzzle(bool a_bYes)
		{
			// Starting is idempotent: the timer is loaded only on the first click of a run, and
			// later clicks leave it running.
			if (a_bYes && !_puzzleStarted)
			{
				_puzzleStarted = true;
				_timeRest = _timeDelta;
				ShowError(false);
			}
			else if (!a_bYes)
			{
				_puzzleStarted = false;


				for (int i = 0; i < _numPairs; i++)
				{
					// unclosed chain found, open all product with chain and hide chain ( or reset/hide all interactive part ande chain)
					if (((_pairStates >> i) & 1) == 0)
					{
						string pairName = BUTTON_NAME + i + "0";

						Control tmpControl = window.Controls[pairName];
						FlipPairButton(tmpControl, false);

						tmpControl = window.Controls[_buttons[pairName]];
						FlipPairButton(tmpControl, false);

						DrawConnectorLine(i, false);
					}
				}

				_pairStates = 0;
				_pairButton = null;
				_timeRest = 0;

				_timeControl.Text = "00.00";
			}
		}

		private void DrawConnectorLine(int a_index, bool a_bYes)
		{
			Control tmpCtrl = window.Controls[LINK_NAME + a_index];
			tmpCtrl.Visible = a_bYes;
		}

		private void ShowError(bool yes)
		{
			if (_errorControl != null)
				_errorControl.Visible = yes;

			if (_timeControl != null)
				_timeControl.Visible = !yes;

			if (_timeLabelControl != null)
				_timeLabelControl.Visible = !yes;
		}
	}
}
