/*
 * Code-behind for an on-screen numeric keypad that edits the attached NumericUserInputViewModel.
 * Digit buttons, command buttons and keyboard keys all lead to the same view-model changes: digits
 * are appended to Text, while submit and cancel set Result, each optionally with a system beep.
 * When the view model is attached, the control copies the text format's effect onto its canvas
 * and, if numbers aren't drawn, onto every label in the keypad and command grids. Dispose clears
 * the canvas effect.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using ContentManager.DataModel;
using Effects = ZalvaTro.UtilWpf.ViewModels.Effects;

namespace ZalvaTro.PlayerViewWpf.Input
{
	public partial class NumericUserInputControl : UserControl, IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Button Tag values: digit buttons carry their digit and the two command buttons carry
		/// these negative codes; any other command tag is ignored.
		/// </summary>
		const int SubmitButtonTag = -2;
		const int CancelButtonTag = -1;

		/// <summary>
		/// Set on the first touch and never cleared, so from then on mouse-down events on any
		/// button are ignored for the control's lifetime.
		/// </summary>
		bool _receivedTouchEvent;
		bool _isDisposed;

		#endregion

		public NumericUserInputControl()
		{
			InitializeComponent();
		}

		private void CommandButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//
			// On WinPoint and newer mods, mouse down events will also be raised when touching the screen. In
			// order to process mouse events only when someone is actually using a mouse, we must suppress
			// mouse events when we have a received a touch event.
			//
			if (!_receivedTouchEvent)
			{
				var button = (FrameworkElement) e.Source;
				HandleCommandButtonInteraction(button);
			}

			e.Handled = true;
		}

		private void CommandButton_TouchDown(object sender, TouchEventArgs e)
		{
			_receivedTouchEvent = true;

			var button = (FrameworkElement) e.Source;
			HandleCommandButtonInteraction(button);

			e.Handled = true;
		}

		private void HandleCommandButtonInteraction(FrameworkElement button)
		{
			var viewModel = UserInputViewModel.GetUserInputViewModel(this) as NumericUserInputViewModel;

			if (viewModel != null)
			{
				BeepIfUsingAudio(viewModel);

				// Tag must parse as an integer, otherwise int.Parse throws.
				int tag = int.Parse(button.Tag.ToString());

				switch (tag)
				{
					case SubmitButtonTag:
						viewModel.Result = UserInputResult.Submitted;
						break;

					case CancelButtonTag:
						viewModel.Result = UserInputResult.Canceled;
						break;
				}
			}
		}

		private void DigitButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			//
			// On WinPoint and newer mods, mouse down events will also be raised when touching the screen. In
			// order to process mouse events only when someone is actually using a mouse, we must suppress
			// mouse events when we have a received a touch event.
			//
			if(!_receivedTouchEvent)
			{
				var button = (FrameworkElement) e.Source;
				HandleDigitButtonInteraction(button);
			}

			e.Handled = true;
		}

		private void DigitButton_TouchDown(object sender, TouchEventArgs e)
		{
			_receivedTouchEvent = true;

			var button = (FrameworkElement) e.Source;
			HandleDigitButtonInteraction(button);

			e.Handled = true;
		}

		private void HandleDigitButtonInteraction(FrameworkElement button)
		{
			var viewModel = UserInputViewModel.GetUserInputViewModel(this) as NumericUserInputViewModel;

			if (viewModel != null)
			{
				BeepIfUsingAudio(viewModel);
				// The base Text setter truncates to MaxTextLength, so presses beyond the limit
				// still beep but change nothing.
				viewModel.Text += button.Tag.ToString();
			}
		}

		~NumericUserInputControl()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Guarded so repeated calls do nothing; the canvas effect is released only on the explicit
		/// Dispose path, not from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;

			if (disposing)
			{
				Effects.EffectUtils.SetEffectAndRelease(_canvas, null);
			}
		}

		public virtual bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Runs when the attached view-model property changes; with no numeric view model
			// nothing is applied and existing effects stay.
			if (e.Property.Name == UserInputViewModel.UserInputViewModelProperty.Name)
			{
				var viewModel = UserInputViewModel.GetUserInputViewModel(this) as NumericUserInputViewModel;

				if (viewModel != null)
				{
					ApplyEffects(viewModel, _canvas);

					if (!viewModel.DrawNumbers)
					{
						var buttons = _keypadGrid.Children.Cast<UIElement>()
						                         .Concat(_commandGrid.Children.Cast<UIElement>());

						foreach (UIElement element in buttons)
						{
							var label = element as Label;

							if (label != null)
							{
								ApplyEffects(viewModel, label);

								var content = label.Content as FrameworkElement;

								if (content != null)
								{
									ApplyEffects(viewModel, content);
								}
							}
						}
					}
				}
			}

			base.OnPropertyChanged(e);
		}

		private void BeepIfUsingAudio(NumericUserInputViewModel vm)
		{
			if (vm.UseAudio)
				PlayerViewCommon.PInvoke.MessageBeep(PlayerViewCommon.PInvoke.BeepType.SimpleBeep);
		}

		private void NumericUserInputControl_KeyUp(object sender, KeyEventArgs e)
		{
			var vm = UserInputViewModel.GetUserInputViewModel(this) as NumericUserInputViewModel;
			if (vm != null)
			{
				if (e.Key == Key.Escape)
				{
					BeepIfUsingAudio(vm);
					vm.Result = UserInputResult.Canceled;
				}
				else if (e.Key == Key.Return || e.Key == Key.Enter)
				{
					BeepIfUsingAudio(vm);
					vm.Result = UserInputResult.Submitted;
				}
				else
				{
					string inp = e.Key.ToString();
					// Top-row digit keys are named D0 to D9, so Key.D7 appends "7"; keys with
					// other names, including numpad keys, add nothing.
					if(inp.StartsWith("D") && inp.Length == 2)
					{
						BeepIfUsingAudio(vm);
						vm.Text += inp.Substring(1);
					}
				}
			}

			// Every key-up is marked handled, whether or not it changed anything.
			e.Handled = true;
		}

		private void ApplyEffects(NumericUserInputViewModel viewModel, FrameworkElement element)
		{
			EffectData effectData = viewModel.TextFormat.EffectData;

			// Without effect data the element keeps whatever effect it had; a null result from
			// EffectFromData clears it instead.
			if (effectData == null)
			{
				return;
			}

			System.Windows.Media.Effects.Effect newEffect = Effects.EffectUtils.EffectFromData(effectData.Name, effectData.Attributes);

			if (newEffect != null)
			{
				// Effects that are not ZalvatroShaderEffect instances are frozen when possible;
				// shader effects of that type stay unfrozen.
				var _effect = newEffect as ShaderEffectLibrary.ZalvatroShaderEffect;

				//leak fix
				if (_effect == null && newEffect.CanFreeze)
				{
					newEffect.Freeze();
				}
			}

			element.Effect = newEffect;
		}
	}
}
