/*
 * A TextBox that keeps its text fitted to a fixed-length input mask and overwrites positions in
 * place instead of inserting. Setting InputMask makes RebuildMask turn each mask character into a
 * MaskCharacter, which is either an editable slot with validation flags or a literal.
 * UpdateInputMask chooses that mask from LatitudeLongitude and the shared GPS display setting.
 * Every Text assignment goes through CoerceText and TryFormatText, so while a mask is set the text
 * has the template's length. The key, text and paste handlers edit single positions or spans,
 * track the caret in caretPosition and skip literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LorroZo.Core.Geo.Display;

namespace Views
{
	public sealed partial class MaskedTextBox : TextBox
	{
		public static readonly DependencyProperty InputMaskProperty;
		public static readonly DependencyProperty LatitudeLongitudeProperty;

		/// <summary>
		/// Holds one entry per mask position. When it is empty, every handler returns early and the
		/// box behaves as a plain TextBox.
		/// </summary>
		private readonly List<MaskCharacter> maskCharacters;
		/// <summary>
		/// Caret position as last set by these handlers or by a mouse click; the movement helpers
		/// start from this value, not from CaretIndex.
		/// </summary>
		private int caretPosition;

		static MaskedTextBox()
		{
			TextProperty.OverrideMetadata(typeof(MaskedTextBox), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceText)));
			InputMaskProperty = DependencyProperty.Register(StringResources.cfa(997682863), typeof(string), typeof(MaskedTextBox), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnInputMaskChanged)));
			LatitudeLongitudeProperty = DependencyProperty.Register(StringResources.cfa(997682879), typeof(eLatitudeLongitude), typeof(MaskedTextBox), new PropertyMetadata(eLatitudeLongitude.Latitude, new PropertyChangedCallback(OnLatitudeLongitudeChanged)));
		}

		public MaskedTextBox()
		{
			maskCharacters = new List<MaskCharacter>();
			DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(this.OnPasting));
			this.FontFamily = new FontFamily(StringResources.cfa(997682823));
			// Assigns InputMask from the current settings, which runs RebuildMask;
			// LatitudeLongitude still has its default here, so changing it later rebuilds the mask
			// again.
			this.UpdateInputMask();
		}

		public string InputMask
		{
			get { return this.GetValue(InputMaskProperty) as string; }
			set { this.SetValue(InputMaskProperty, value); }
		}

		public eLatitudeLongitude LatitudeLongitude
		{
			get { return (eLatitudeLongitude)this.GetValue(LatitudeLongitudeProperty); }
			set { this.SetValue(LatitudeLongitudeProperty, value); }
		}

		/// <summary>
		/// Text holds '\0' in unfilled slots, and '\0' passes none of the flag checks, so this is
		/// false until every slot is filled; with no mask it is always true.
		/// </summary>
		public bool IsTextValid()
		{
			string formatted;
			return TryFormatText(Text, out formatted);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			caretPosition = CaretIndex;
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Delete clears all the text whatever the selection. Back erases one slot or the
			// selection. Left, Right and Space only move between editable slots. Other keys go on
			// to the base TextBox.
			this.OnKeyDown(e);
			if (maskCharacters.Count == 0)
			{
				return;
			}
			if (e.Key == Key.Delete)
			{
				Text = GetEmptyMaskText();
				caretPosition = CaretIndex = 0;
				e.Handled = true;
				return;
			}
			if (e.Key == Key.Back)
			{
				caretPosition = CaretIndex;
				if (caretPosition > 0 || SelectionLength > 0)
				{
					if (SelectionLength > 0)
					{
						DeleteSelectedMaskText();
					}
					else
					{
						// Steps back over literals to the previous editable slot, or to position
						// 0, and writes the template character there; with the caret at 3 and a
						// literal at 2, slot 1 is cleared.
						MoveCaretLeft();
						char[] characters = Text.ToCharArray();
						characters[caretPosition] = maskCharacters[caretPosition].Character;
						Text = new string(characters);
					}
					// Replacing Text can move the caret, so the tracked position is written back.
					CaretIndex = caretPosition;
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Left)
			{
				MoveCaretLeft();
				e.Handled = true;
			}
			else if (e.Key == Key.Right || e.Key == Key.Space)
			{
				MoveCaretRight();
				e.Handled = true;
			}
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
			if (maskCharacters.Count == 0)
			{
				return;
			}
			caretPosition = CaretIndex = SelectionStart;
			// Input at the end position, or a composition longer than one character, is swallowed
			// with no change.
			if (caretPosition == maskCharacters.Count || e.Text.Length != 1)
			{
				e.Handled = true;
				return;
			}
			// The check uses the upper-case form but the original character is stored; the Text
			// assignment then upper-cases it through coercion.
			if (IsCharAllowed(char.ToUpper(char.Parse(e.Text)), maskCharacters[caretPosition].ValidationFlags))
			{
				if (SelectionLength > 0)
				{
					DeleteSelectedMaskText();
				}
				char[] characters = Text.ToCharArray();
				characters[caretPosition] = char.Parse(e.Text);
				Text = new string(characters);
				MoveCaretRight();
			}
			// Always marked handled, so the base TextBox never inserts and rejected characters are
			// dropped without notice.
			e.Handled = true;
		}

		protected bool IsCharAllowed(char character, InputMaskValidationFlags flags)
		{
			// Flags of None accept any character; otherwise the character passes if any set flag
			// accepts it.
			bool allowed = flags == InputMaskValidationFlags.None;
			if (!allowed)
			{
				foreach (InputMaskValidationFlags flag in Enum.GetValues(typeof(InputMaskValidationFlags)))
				{
					if ((flag & flags) != 0 && this.IsCharValidForFlag(character, flag))
					{
						allowed = true;
						break;
					}
				}
			}
			return allowed;
		}

		/// <summary>
		/// Example: with three AllowInteger slots, the text "1a2" gives '1', the template '\0' and
		/// '2', and returns false, because a rejected character keeps the template character while
		/// the loop continues. Empty text, or text longer than the mask, returns the bare template
		/// as invalid. Characters at literal positions are ignored.
		/// </summary>
		protected bool TryFormatText(string text, out string formatted)
		{
			if (maskCharacters.Count == 0)
			{
				formatted = text;
				return true;
			}
			StringBuilder builder = new StringBuilder(GetEmptyMaskText());
			bool valid = !string.IsNullOrEmpty(text) && !(text.Length > maskCharacters.Count);
			if (valid)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (!maskCharacters[i].IsLiteral)
					{
						// A '.' is refused once the builder holds one, and that includes a '.'
						// that came from a literal.
						if (IsCharAllowed(char.ToUpper(text[i]), maskCharacters[i].ValidationFlags) && !(text[i] == '.' && builder.ToString().Contains('.')))
						{
							builder[i] = char.ToUpper(text[i]);
						}
						else
						{
							valid = false;
						}
					}
				}
			}
			formatted = builder.ToString();
			return valid;
		}

		protected void DeleteSelectedMaskText()
		{
			StringBuilder builder = new StringBuilder(Text);
			string emptyText = GetEmptyMaskText();
			int start = SelectionStart;
			int length = SelectionLength;
			builder.Remove(start, length);
			// Puts the matching span of the template back in place, so the length still equals the
			// mask's.
			builder.Insert(start, emptyText.Substring(start, length));
			Text = builder.ToString();
			CaretIndex = caretPosition = start;
		}

		protected bool GetValidationFlags(char maskCharacter, out InputMaskValidationFlags flags)
		{
			flags = InputMaskValidationFlags.None;
			// Upper-casing makes mask characters case-insensitive; a character that matches no key
			// becomes a literal in RebuildMask.
			string key = maskCharacter.ToString().ToUpper();
			if (key == StringResources.cfa(997682836))
			{
				flags = InputMaskValidationFlags.AllowInteger;
			}
			else if (key == StringResources.cfa(997682924))
			{
				flags = InputMaskValidationFlags.AllowDecimal;
			}
			else if (key == StringResources.cfa(997682916))
			{
				flags = InputMaskValidationFlags.AllowAlphabet;
			}
			else if (key == StringResources.cfa(997682940))
			{
				flags = InputMaskValidationFlags.AllowAlphanumeric;
			}
			else if (key == StringResources.cfa(997682932))
			{
				flags = InputMaskValidationFlags.AllowLatitudeDirection;
			}
			else if (key == StringResources.cfa(997682892))
			{
				flags = InputMaskValidationFlags.AllowLongitudeDirection;
			}
			return flags != InputMaskValidationFlags.None;
		}

		private static object CoerceText(DependencyObject d, object baseValue)
		{
			MaskedTextBox textBox = (MaskedTextBox)d;
			// Null or empty text becomes the empty template; any other text is replaced by its
			// formatted form even when TryFormatText reports it invalid.
			if (baseValue == null || baseValue.Equals(string.Empty))
			{
				baseValue = textBox.GetEmptyMaskText();
			}
			else if (baseValue.ToString().Length > 0)
			{
				string formatted;
				textBox.TryFormatText(baseValue.ToString(), out formatted);
				baseValue = formatted;
			}
			return baseValue;
		}

		private static void OnInputMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MaskedTextBox).RebuildMask();
		}

		private static void OnLatitudeLongitudeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MaskedTextBox).RefreshInputMask();
		}

		private void UpdateInputMask()
		{
			// The prefix uses the same resources that GetValidationFlags compares for the latitude
			// and longitude direction slots.
			string direction = LatitudeLongitude == eLatitudeLongitude.Latitude ? StringResources.cfa(997682932) : StringResources.cfa(997682892);
			eGPSDisplaySetting displaySetting = GeoSettings.Instance.GPSDisplaySetting;
			switch (displaySetting)
			{
				case eGPSDisplaySetting.DecimalDegrees:
					InputMask = direction + StringResources.cfa(997682884);
					// Each += assigns InputMask again, so every step runs a full RebuildMask; a
					// display setting outside these three cases leaves the mask as it was.
					for (int i = 0; i < 6; i++)
					{
						InputMask += StringResources.cfa(997682905);
					}
					return;
				case eGPSDisplaySetting.DegreesDecimalMinutes:
					InputMask = direction + StringResources.cfa(997682897);
					return;
				case eGPSDisplaySetting.DegreesMinutesSeconds:
					InputMask = direction + StringResources.cfa(997682976);
					return;
				default:
					return;
			}
		}

		private void RefreshInputMask()
		{
			this.UpdateInputMask();
		}

		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			// Only string data is used: valid text replaces the whole box regardless of the caret,
			// and invalid text is ignored.
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				string pastedText = e.DataObject.GetData(typeof(string)).ToString();
				string formatted;
				if (TryFormatText(pastedText, out formatted))
				{
					Text = formatted;
				}
			}
			// Cancelled in every case so that the TextBox's own paste never runs.
			e.CancelCommand();
		}

		private void RebuildMask()
		{
			string previousText = Text;
			maskCharacters.Clear();
			Text = string.Empty;
			string mask = InputMask;
			if (string.IsNullOrEmpty(mask))
			{
				return;
			}
			InputMaskValidationFlags flags = InputMaskValidationFlags.None;
			for (int i = 0; i < mask.Length; i++)
			{
				if (GetValidationFlags(mask[i], out flags))
				{
					maskCharacters.Add(new MaskCharacter(flags));
				}
				else
				{
					maskCharacters.Add(new MaskCharacter(mask[i]));
				}
			}
			string formatted;
			// The previous text was built under the old mask and holds '\0' in unfilled slots, so
			// it survives a mask change only if it was fully filled and fits the new mask;
			// otherwise the box resets to the template.
			if (previousText.Length > 0 && TryFormatText(previousText, out formatted))
			{
				Text = formatted;
				return;
			}
			Text = GetEmptyMaskText();
		}

		private bool IsCharValidForFlag(char character, InputMaskValidationFlags flag)
		{
			bool valid = false;
			switch (flag)
			{
				case InputMaskValidationFlags.AllowInteger:
				case InputMaskValidationFlags.AllowDecimal:
					// The decimal point is accepted here; TryFormatText keeps only the first one.
					if (flag == InputMaskValidationFlags.AllowDecimal && character == '.')
					{
						valid = true;
					}
					else
					{
						int digit;
						// A single character parses as an int only for '0' through '9'.
						valid = int.TryParse(character.ToString(), out digit);
					}
					break;
				case InputMaskValidationFlags.AllowAlphabet:
					valid = char.IsLetter(character);
					break;
				case InputMaskValidationFlags.AllowAlphanumeric:
					valid = char.IsLetter(character) || char.IsNumber(character);
					break;
				case InputMaskValidationFlags.AllowLatitudeDirection:
					// Only upper-case letters match, which is why callers upper-case the character
					// before checking.
					valid = character == 'S' || character == 'N';
					break;
				case InputMaskValidationFlags.AllowLongitudeDirection:
					valid = character == 'E' || character == 'W';
					break;
			}
			return valid;
		}

		/// <summary>
		/// Slots add '\0' and literals add themselves, so the result's length equals the number of
		/// mask entries.
		/// </summary>
		private string GetEmptyMaskText()
		{
			StringBuilder builder = new StringBuilder();
			foreach (MaskCharacter maskCharacter in maskCharacters)
			{
				builder.Append(maskCharacter.Character);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Moves to the next editable slot or to the end position Count; from 1, with a literal at
		/// 2, the caret lands on 3. At Count it stays where it is.
		/// </summary>
		private void MoveCaretRight()
		{
			int index = caretPosition;
			while (index < maskCharacters.Count)
			{
				index++;
				if (index == maskCharacters.Count || !maskCharacters[index].IsLiteral)
				{
					caretPosition = CaretIndex = index;
					return;
				}
			}
		}

		/// <summary>
		/// Moves to the previous editable slot, but stops at 0 even when 0 is a literal.
		/// </summary>
		private void MoveCaretLeft()
		{
			int index = caretPosition;
			while (index > 0)
			{
				index--;
				if (index == 0 || !maskCharacters[index].IsLiteral)
				{
					caretPosition = CaretIndex = index;
					return;
				}
			}
		}

		private sealed partial class MaskCharacter
		{
			private InputMaskValidationFlags validationFlags;
			private char character;

			/// <summary>
			/// An editable slot whose template character is '\0', which GetEmptyMaskText emits and
			/// IsTextValid treats as unfilled.
			/// </summary>
			public MaskCharacter(InputMaskValidationFlags flags)
			{
				ValidationFlags = flags;
				Character = '\0';
			}

			public MaskCharacter(char literal)
			{
				Character = literal;
			}
		}

		/// <summary>
		/// Single-bit values, so IsCharAllowed can test each one with a bitwise AND;
		/// GetValidationFlags assigns only one per slot.
		/// </summary>
		[Flags]
		protected enum InputMaskValidationFlags
		{
			None = 0,
			AllowInteger = 1,
			AllowDecimal = 2,
			AllowAlphabet = 4,
			AllowAlphanumeric = 8,
			AllowLatitudeDirection = 16,
			AllowLongitudeDirection = 32,
		}

		public enum eLatitudeLongitude
		{
			Latitude = 0,
			Longitude = 1,
		}
	}
}
