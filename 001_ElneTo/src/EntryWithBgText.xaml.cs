/*
 * Wraps a text entry and a label shown behind it in one view, forwarding each setter to the named
 * child controls that the markup defines.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryWithBgText : ContentView
    {
        public EntryWithBgText()
        {
            // Must run before any setter, since they all use the entry and label it creates.
            InitializeComponent();
        }

		public void SetBackgroundText(string text) => backgroundText.Text = text;

		public void SetPlaceholderText(string text) => entry.Placeholder = text;

		public void SetAlignment(TextAlignment alignment)
		{
			entry.HorizontalTextAlignment = alignment;

			// Only End alignment changes the label, moving it to the layout's left edge; other
			// values keep its markup-defined position.
			if (alignment == TextAlignment.End)
			{
				AbsoluteLayout.SetLayoutBounds(backgroundText, new Rectangle(0, 0.5, 0.3, 0.5));
				backgroundText.HorizontalTextAlignment = TextAlignment.Start;
			}
		}

		public void SetTextSize(double size) => entry.FontSize = size;

		public void SetText(string text) => entry.Text = text;

		public string GetText() => entry.Text;

		/// <summary>
		/// Any exception from the callback is swallowed, and each call adds another handler.
		/// </summary>
		public void SetOnTextChanged(Action<TextChangedEventArgs> a) => entry.TextChanged += (sender, e) => { try { a(e); } catch { } };

		public void SetKeyboard(Keyboard keyboard) => entry.Keyboard = keyboard;

		public void SetOnUnfocused(Action a) => entry.Unfocused += (sender, e) => a();
	}
}
