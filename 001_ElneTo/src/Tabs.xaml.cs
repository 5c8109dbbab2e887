/*
 * A strip of Tab views with a count fixed when it is created. ConfigureTabs sets each tab's
 * labels, its selected state and a tap action. SetSubTextOfTab later colours a secondary label
 * with the highlight colour from the last ConfigureTabs call.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tabs : ContentView
    {
        private Color highlightColor = Color.Black;

        /// <summary>
        /// Private, so instances come only from CreateTabs; each created Tab is added to the
        /// container once.
        /// </summary>
        private Tabs(int numTabs)
        {
            InitializeComponent();
            for (int i = 0; i < numTabs; i++) {
                var tab = new Tab();
                tabs.Children.Add(tab);
            }
        }

        public void SetSubTextOfTab(int i, string subtext)
        {
            GetTabAt(i).SetSecondaryLabel(subtext, highlightColor);
        }

        public void ConfigureTabs(List<string> mainLabels, List<string> secondaryLabels, List<Action> actions, Color highlightColor, int selectedTab)
        {
            this.highlightColor = highlightColor;

            // The highlight colour is stored before this check, so it is kept even when the check
            // throws.
            if (mainLabels.Count != secondaryLabels.Count || mainLabels.Count != actions.Count) {
                throw new System.Exception("ConfigureTabs requires lists of the same length!");
            }
            // Needs at least as many tabs as labels, because GetTabAt returns null past the end
            // and calling on that null throws.
            for (var i = 0; i < mainLabels.Count; i++) {
                if (i == selectedTab) {
                    GetTabAt(i).MarkSelected(highlightColor);
                } else {
                    GetTabAt(i).MarkUnselected();
                }
                GetTabAt(i).SetTabLabels(mainLabels[i], secondaryLabels[i], highlightColor);
                // A copy of the loop index, so each tap closure keeps its own index rather than
                // the final value of i.
                var indexForClosure = i;
                var numTabs = mainLabels.Count;
                GetTabAt(i).GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => {
                        // A tap clears every tab, highlights the tapped one and then runs its
                        // action.
                        for (var j = 0; j < numTabs; j++) {
                            GetTabAt(j).MarkUnselected();
                        }
                        GetTabAt(indexForClosure).MarkSelected(highlightColor);
                        actions[indexForClosure]();
                    })
                });
            }
        }

        Tab GetTabAt(int index)
        {
            if (tabs.Children.Count > index)
            {
                return (Tab)tabs.Children[index];
            }
            return null;
        }

        public static Tabs CreateTabs(int numTabs)
        {
            return new Tabs(numTabs);
        }
    }
}
