/*
 * Shows a one-line message, optionally split into three parts with the middle part highlighted,
 * and forwards taps on the row and on a delete area to caller-supplied actions. Configure sets the
 * text and attaches both tap handlers, while UpdateText can be called again later to change only
 * the text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateRow : ContentView
    {
        public UpdateRow()
        {
            InitializeComponent();
        }

        public void Configure(string startText, string coloredText, string endText, Action deleteRow, Action onTapped, Color highlightColor = default(Color))
        {

            UpdateText(startText, coloredText, endText, highlightColor);
            // Row taps and delete taps go to separate elements, so tapping deleteArea runs
            // deleteRow.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (sender, e) => {
                onTapped();
            };

            updateContainer.GestureRecognizers.Add(tapGesture);
            var deleteTap = new TapGestureRecognizer();
            deleteTap.Tapped += (sender, e) => {
                deleteRow();
            };

            deleteArea.GestureRecognizers.Add(deleteTap);
        }

        public void UpdateText(string startText, string coloredText, string endText, Color highlightColor)
        {
            // With the default color, only startText is shown and the other two parts are dropped.
            if (highlightColor == default(Color))
            {
                update.Text = startText;
            }
            else
            {
                // For Korean, the parts are joined as plain text with no highlight.
                if (App.Language == "ko")
                {
                    update.Text = startText + coloredText + endText;
                    return;
                }


                // Otherwise, the outer parts are drawn black and the middle part in
                // highlightColor.
                FormattedString fStr = new FormattedString();
                fStr.Spans.Add(new Span { Text = startText, ForegroundColor = Color.Black });
                fStr.Spans.Add(new Span { Text = coloredText, ForegroundColor = highlightColor });
                fStr.Spans.Add(new Span { Text = endText, ForegroundColor = Color.Black });
                update.FormattedText = fStr;
            }
        }
    }
}
