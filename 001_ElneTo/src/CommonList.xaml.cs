using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    public partial class CommonList : ContentView
    {
        // keep track of the time between taps and block any taps occurring too fast after the previous one
        private Stopwatch tapTimer;

        public CommonList()
        {
            InitializeComponent();
            tapTimer = new Stopwatch();
            tapTimer.Start();
        }

        private void OnSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // clearing the selection below raises this event again with a null item, which ends
            // here
            if (e.SelectedItem == null)
                return; //ignore when selection is reset
            CommonListViewModel data = e.SelectedItem as CommonListViewModel;
            ((ListView)sender).SelectedItem = null;
            // the timer restarts only after a handler runs, so dropped taps don't lengthen the
            // wait; taps within 400 ms of construction are also dropped
            if (data != null && data.OnTap != null && tapTimer.ElapsedMilliseconds > 400)
            {
                data.OnTap();
                tapTimer.Restart();
            }
        }

        public void SetSource(ObservableCollection<CommonListViewModel> rows)
        {
            listView.ItemsSource = rows;
        }

        public void SetRefresh(Func<Task> refresh)
        {
            this.listView.RefreshCommand = new Command(async () =>
            {
                await refresh();
                // the spinner clears only after refresh has completed
                this.listView.IsRefreshing = false;
            });
        }

        public void Delete(object menuItem, EventArgs e = null)
        {
            // expects ItemsSource to be the collection passed to SetSource
            CommonListViewModel delete = (CommonListViewModel)((MenuItem)menuItem).CommandParameter;
            ((ObservableCollection<CommonListViewModel>)listView.ItemsSource).Remove(delete);
        }

        void OnCellBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            // the row's context actions are its view model's menu items; each carries the view
            // model as CommandParameter, which Delete and the item handlers read back. An item
            // with no text is a menu the row does not offer.
            ViewCell cell = (ViewCell)sender;
            cell.ContextActions.Clear();
            CommonListViewModel model = cell.BindingContext as CommonListViewModel;
            if (model == null)
                return;
            foreach (MenuItem action in new[] { model.ContextAction1, model.ContextAction2 })
            {
                if (action == null || action.Text == null)
                    continue;
                action.CommandParameter = model;
                cell.ContextActions.Add(action);
            }
        }
    }
}
