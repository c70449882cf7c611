/*
 * Turns a WPF text box into a fixed-length masked input for GPS coordinates. The mask string is
 * parsed into one InputMaskChar per position: either a placeholder with validation flags or a
 * fixed literal. Every Text assignment goes through a coercion callback that reshapes it to the
 * mask, with '_' in unfilled placeholders. Key, text-input and paste handlers overwrite characters
 * in place and never insert, so the text stays as long as the mask. Caret moves skip literal
 * positions. The constructor builds the mask from the latitude/longitude choice and the
 * application's GPS display setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static GalteZo.Controls.GPSCoordinateTextBox;
using GalteZo.ViewModels;
using LorroZo.Core.Geo.Display;
using GPSDisplaySettings = LorroZo.Core.Geo.Display.eGPSDisplaySetting;

namespace GalteZo.Controls
{
	public class GPSCoordinateTextBox : TextBox
	{
		#region dependency properties

		public static readonly DependencyProperty InputMaskProperty;
		public static readonly DependencyProperty LatitudeLongitudeProperty;



		#endregion

		#region fields

		/// <summary>
		/// One entry per mask character, so Count is the required text length. An empty list means
		/// no mask, and the key and text handlers then leave input to the base TextBox.
		/// </summary>
		private readonly List<InputMaskChar> _maskChars;
		/// <summary>
		/// Caret position the handlers work from, kept in step with CaretIndex by the move helpers,
		/// mouse clicks, Backspace and typed input.
		/// </summary>
		private int _caretIndex;
        #endregion

        #region static constructor

        static GPSCoordinateTextBox()
		{
			// Coercion runs on every Text set, including the null default, so Text always has the
			// mask's shape once a mask exists.
			TextProperty.OverrideMetadata(typeof(GPSCoordinateTextBox), new FrameworkPropertyMetadata(null, Text_CoerceValue));

			InputMaskProperty = DependencyProperty.Register(nameof(InputMask), typeof(string), typeof(GPSCoordinateTextBox),
				new PropertyMetadata(string.Empty, InputMask_Changed));

			LatitudeLongitudeProperty = DependencyProperty.Register(nameof(LatitudeLongitude), typeof(eLatitudeLongitude), typeof(GPSCoordinateTextBox),
                new PropertyMetadata(eLatitudeLongitude.Latitude, LatitudeLongitude_Changed));
        }

		#endregion

		#region constructor

		public GPSCoordinateTextBox()
		{
			_maskChars = new List<InputMaskChar>();
			DataObject.AddPastingHandler(this, MaskedTextBox_Paste);

			FontFamily = new System.Windows.Media.FontFamily("Consolas");
			// LatitudeLongitude still has its default value here, so the latitude prefix is used
			// until that property changes and rebuilds the mask.
			SetGPSDirectionMask();
		}

		#endregion

		#region properties

		public string InputMask
		{
			get { return GetValue(InputMaskProperty) as string; }
			set { SetValue(InputMaskProperty, value); }
		}

		public eLatitudeLongitude LatitudeLongitude
		{
			get { return (eLatitudeLongitude)GetValue(LatitudeLongitudeProperty); }
			set { SetValue(LatitudeLongitudeProperty, value); }
		}


		#endregion

		#region methods

		#region public methods

		/// <summary>
		/// Because coercion writes '_' into unfilled placeholders and '_' fails every character
		/// check, this returns true only when every placeholder holds a valid character.
		/// </summary>
		public bool IsTextValid()
		{
			string display;
			return ValidateTextInternal(Text, out display);
		}
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			// Records the caret position after a click so later moves and edits start from it.
			_caretIndex = CaretIndex;
		}
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			this.OnKeyDown(e);

			if (_maskChars.Count == 0)
			{
				return;
			}

			// Delete clears the whole field rather than one character. For example, mask
			// "Tiii.ii.ii" resets the text to "____.__.__".
			if (e.Key == Key.Delete)
			{
				Text = GetDefaultText();
				_caretIndex = CaretIndex = 0;
				e.Handled = true;

				return;
			}
			else if (e.Key == Key.Back)
			{
				// Backspace resets the selection, or else the previous editable position, to its
				// default character. Text length never changes. The caret may have moved without a
				// tracked key (Home, End), so the index is taken from it first.
				_caretIndex = CaretIndex;
				// At position 0 with no selection, the key is not marked handled and falls through
				// to the base behaviour.
				if ((_caretIndex > 0) || (SelectionLength > 0))
				{
					if (SelectionLength > 0)
					{
						DeleteSelectedText();
					}
					else
					{
                        // Steps back to the previous placeholder, then resets it. For example,
                        // with mask "Tiii.ii.ii" and the caret at 5, index 4 is the literal '.',
                        // so position 3 becomes '_'.
                        MoveBack();

                        char[] text = Text.ToCharArray();
						text[_caretIndex] = _maskChars[_caretIndex].GetDefaultChar();
						Text = new string(text);
					}

					CaretIndex = _caretIndex;
					e.Handled = true;

					return;
				}
			}
			else if (e.Key == Key.Left)
			{
                MoveBack();
				e.Handled = true;

				return;
			}
			else if ((e.Key == Key.Right) || (e.Key == Key.Space))
			{
                MoveForward();
				e.Handled = true;

				return;
			}
		}
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);

			if (_maskChars.Count == 0)
			{
				return;
			}
			// The index follows the selection start, so with a selection the typed character lands
			// at its first position.
			_caretIndex = SelectionStart;

			// caret is already at the end of the mask
			if (_caretIndex == _maskChars.Count)
			{
				e.Handled = true;
				return;
			}
			// Only single-character input is accepted, checked in upper case against the flags of
			// this position. The character is stored as typed, and the Text coercion then
			// upper-cases it.
			if ((e.Text.Length == 1) && ValidateInputChar(char.ToUpper(char.Parse(e.Text)), _maskChars[_caretIndex].ValidationFlags))
			{
				// delete only after successful validation
				if (SelectionLength > 0)
				{
					DeleteSelectedText();
				}

				char[] text = Text.ToCharArray();
				text[_caretIndex] = char.Parse(e.Text);
				Text = new string(text);
				MoveForward();
			}

			// Always handled, so the base TextBox never inserts; rejected characters are simply
			// dropped.
			e.Handled = true;
		}
		/// <summary>
		/// With no flags, any character passes. Otherwise the input passes if any one set flag
		/// accepts it. None is skipped, because ANDing it with any flags gives zero.
		/// </summary>
		protected virtual bool ValidateInputChar(char input, InputMaskValidationFlags validationFlags)
		{
            bool isValid = (validationFlags == InputMaskValidationFlags.None);
            if (!isValid)
            {
                foreach (InputMaskValidationFlags validationType in Enum.GetValues(typeof(InputMaskValidationFlags)))
                {
                    if (((validationType & validationFlags) != 0) && (ValidateCharInternal(input, validationType)))
                    {
                        isValid = true;
                        break;
                    }
                }
            }
			return isValid;
		}
		/// <summary>
		/// Starts from the default text and writes each valid upper-cased input character into its
		/// placeholder. Literal positions always keep the mask's literal, and invalid characters
		/// leave '_' but make the result false. Null, empty or over-long text returns false with
		/// the plain default text. For example, mask "Tiii.ii.ii" with "n12" gives "N12_.__.__" and
		/// true.
		/// </summary>
		protected virtual bool ValidateTextInternal(string text, out string displayText)
		{
			if (_maskChars.Count == 0)
			{
				displayText = text;
				return true;
			}

			StringBuilder sb = new StringBuilder(GetDefaultText());
			bool isValid = !(String.IsNullOrEmpty(text) || (text.Length > _maskChars.Count));

			if (isValid)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (!_maskChars[i].IsLiteral())
						{
						if (ValidateInputChar(char.ToUpper(text[i]), _maskChars[i].ValidationFlags))	// Force New letter to upper
						{
							sb[i] = char.ToUpper(text[i]);
						}
						else
						{
							isValid = false;
						}
					}
				}
			}

			displayText = sb.ToString();
			return isValid;
		}
		/// <summary>
		/// Overwrites the selected range with the default characters from the same range, so the
		/// length stays the same, and moves the caret to the selection start.
		/// </summary>
		protected virtual void DeleteSelectedText()
		{
			StringBuilder sb = new StringBuilder(Text);
			string defaultText = GetDefaultText();
			int selectionStart = SelectionStart;
			int selectionLength = SelectionLength;

			sb.Remove(selectionStart, selectionLength);
			sb.Insert(selectionStart, defaultText.Substring(selectionStart, selectionLength));
			Text = sb.ToString();
			CaretIndex = _caretIndex = selectionStart;
		}
		/// <summary>
		/// Matching is case-insensitive. Any mask character not listed here becomes a literal.
		/// </summary>
		protected virtual bool IsPlaceholderChar(char character, out InputMaskValidationFlags validationFlags)
		{
            validationFlags = InputMaskValidationFlags.None;

            switch (character.ToString().ToUpper())
            {
                case "I":
                    // allow positive integers
                    validationFlags = InputMaskValidationFlags.AllowInteger;
                    break;
                case "D":
                    validationFlags = InputMaskValidationFlags.AllowDecimal;
                    break;
                case "A":
                    // letters
                    validationFlags = InputMaskValidationFlags.AllowAlphabet;
                    break;
                case "W":
                    // allow alphanumerics
                    validationFlags = InputMaskValidationFlags.AllowAlphanumeric;
                    break;
                case "T":
                    validationFlags = InputMaskValidationFlags.AllowLatitudeDirection;
                    break;
                case "G":
                    validationFlags = InputMaskValidationFlags.AllowLongitudeDirection;
                    break;
            }
			return (validationFlags != InputMaskValidationFlags.None);
		}

		#endregion

		#region private helpers

		/// <summary>
		/// Returns null or empty text as the default text, which is empty while no mask exists.
		/// Other text is returned in its reshaped form even if validation fails, so invalid
		/// characters quietly become '_'.
		/// </summary>
		private static object Text_CoerceValue(DependencyObject obj, object value)
		{
			GPSCoordinateTextBox tb = (GPSCoordinateTextBox)obj;

			if ((value == null) || value.Equals(String.Empty))
			{
				value = tb.GetDefaultText();
			}
			else if (value.ToString().Length > 0)
			{
				string display;
				tb.ValidateTextInternal(value.ToString(), out display);
				value = display;
			}

			return value;
		}
		private static void InputMask_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as GPSCoordinateTextBox).UpdateInputMask();
		}

		private static void LatitudeLongitude_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            (obj as GPSCoordinateTextBox).UpdateLatitudeLongitude();
        }

        /// <summary>
        /// The prefix placeholder is T for latitude and G for longitude. For example, Seconds with
        /// latitude builds "Tiii.iiiiii". Each assignment and += below sets InputMask again and so
        /// rebuilds the mask. Any other setting leaves the mask unchanged.
        /// </summary>
        private void SetGPSDirectionMask()
        {
            string direction = (LatitudeLongitude == eLatitudeLongitude.Latitude) ? "T" : "G";
            switch (ApplicationSettingsViewModel.Instance.GPSDisplaySetting)
            {
                case GPSDisplaySettings.Seconds:
                    InputMask = direction + "iii.";
                    for (int i = 0; i < 6; i++) 
                    {
                        InputMask += "i";
                    }
                    break;
                case GPSDisplaySettings.Minutes:
                    InputMask = direction + "iii.ii.iii";
                    break;
                case GPSDisplaySettings.Degrees:
                    InputMask = direction + "iii.ii.ii";
                    break;
                default:
                    break;
            }
        }


		private void UpdateLatitudeLongitude()
		{
			SetGPSDirectionMask();
		}
		/// <summary>
		/// Replaces the whole field only when the pasted string validates completely. The command
		/// is always cancelled, so the base paste never inserts, and non-string data is ignored.
		/// </summary>
		private void MaskedTextBox_Paste(object sender, DataObjectPastingEventArgs e)
		{
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				string text = e.DataObject.GetData(typeof(string)).ToString();
				string displayText;

				if (ValidateTextInternal(text, out displayText))
				{
					Text = displayText;
				}
			}

			e.CancelCommand();
		}
		/// <summary>
		/// Keeps the old text and clears the mask. Setting Text to empty then coerces to "". The
		/// mask list is rebuilt, and the old text is applied again if it fits the new mask;
		/// otherwise the field falls back to the default text.
		/// </summary>
		private void UpdateInputMask()
		{
			string text = Text;

			_maskChars.Clear();
			Text = string.Empty;

			string inputMask = InputMask;

			if (string.IsNullOrEmpty(inputMask))
			{
				return;
			}

			InputMaskValidationFlags validationFlags = InputMaskValidationFlags.None;

			for (int i = 0; i < inputMask.Length; i++)
			{
				if (IsPlaceholderChar(inputMask[i], out validationFlags))
				{
					_maskChars.Add(new InputMaskChar(validationFlags));
				}
				else
				{
					_maskChars.Add(new InputMaskChar(inputMask[i]));
				}
			}

			string displayText;

			if ((text.Length > 0) && ValidateTextInternal(text, out displayText))
			{
				Text = displayText;
			}
			else
			{
				Text = GetDefaultText();
			}
		}
		private bool ValidateCharInternal(char input, InputMaskValidationFlags validationType)
		{
			bool isValid = false;

			switch (validationType)
			{
				case InputMaskValidationFlags.AllowInteger:
				case InputMaskValidationFlags.AllowDecimal:

					// The check for an existing '.' looks at the control's current Text, not at
					// the string being validated.
					if ((validationType == InputMaskValidationFlags.AllowDecimal) && (input == '.') && (!Text.Contains('.')))
                    {
						isValid = true;
                    }
					else
					{
						int i;
						// Parsing a single character succeeds only for a digit, so a sign or any
						// other symbol fails.
						isValid = int.TryParse(input.ToString(), out i);
					}
					break;

				case InputMaskValidationFlags.AllowAlphabet:
					isValid = char.IsLetter(input);
					break;

				case InputMaskValidationFlags.AllowAlphanumeric:
					isValid = char.IsLetter(input) || char.IsNumber(input);
					break;
				case InputMaskValidationFlags.AllowLatitudeDirection:
					isValid = ((input == 'S') || (input == 'N'));
					break;
				case InputMaskValidationFlags.AllowLongitudeDirection:
					isValid = ((input == 'E') || (input == 'W'));
					break;
			}
			return isValid;
		}
		/// <summary>
		/// Gives each literal as itself and each placeholder as '_'. The length always equals the
		/// mask length.
		/// </summary>
		private string GetDefaultText()
		{
			StringBuilder sb = new StringBuilder();

			foreach (InputMaskChar maskChar in _maskChars)
			{
				sb.Append(maskChar.GetDefaultChar());
			}
			return sb.ToString();
		}
		/// <summary>
		/// Advances to the next placeholder, or to the end position Count. For example, with mask
		/// "Tiii.ii.ii", moving from 3 skips the '.' at 4 and lands on 5. Nothing changes when the
		/// caret is already at Count.
		/// </summary>
		private void MoveForward()
		{
			int index = _caretIndex;
			while (index < _maskChars.Count)
			{
				index++;
				if (index == _maskChars.Count || !_maskChars[index].IsLiteral())
				{
					_caretIndex = CaretIndex = index;
					return;
				}
			}

		}
		/// <summary>
		/// Goes back to the previous placeholder but stops at 0 even if that position is a literal.
		/// </summary>
		private void MoveBack()
		{
			int index = _caretIndex;
			while (index > 0)
			{
				index--;
				if (index == 0 || !_maskChars[index].IsLiteral())
				{
					_caretIndex = CaretIndex = index;
					return;
				}
			}

		}

		#endregion

		#endregion

		#region private class

		/// <summary>
		/// A '\0' literal marks a placeholder. A NUL character in the mask therefore becomes a
		/// placeholder with no flags, which accepts any character.
		/// </summary>
		private class InputMaskChar
		{
			public InputMaskChar(InputMaskValidationFlags validationFlags)
			{
				ValidationFlags = validationFlags;
				Literal = '\0';
			}
			public InputMaskChar(char literal)
			{
				Literal = literal;
			}

			public InputMaskValidationFlags ValidationFlags { get; set; }
			public char Literal { get; set; }

			public bool IsLiteral()
			{
				return Literal != '\0';
			}
			public char GetDefaultChar()
			{
				return IsLiteral() ? Literal : '_';
			}
		}

		#endregion

		#region enums

		/// <summary>
		/// Single-bit values, so flags can be combined, although IsPlaceholderChar assigns only one
		/// per position.
		/// </summary>
		[Flags]
		protected enum InputMaskValidationFlags
		{
			None = 0x0,
			AllowInteger = 0x1,
			AllowDecimal = 0x02,
			AllowAlphabet = 0x4,
			AllowAlphanumeric = 0x8,
			AllowLatitudeDirection = 0x10,
			AllowLongitudeDirection = 0x20,
		}
		/// <summary>
		/// Decides whether the mask starts with the T (N/S) or the G (E/W) direction placeholder.
		/// </summary>
		public enum eLatitudeLongitude
		{
			Latitude,
			Longitude
		}

		#endregion
	}
}
