/*
 * Backs a browsable item list. The load command refills an ObservableCollection from DataStore
 * while IsBusy is set. Selecting an item navigates to the detail route with the item's id as a
 * query parameter, and the add command navigates to the new-item page. OnAppearing sets the busy
 * state and clears the selection so that the same item can be chosen again.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;

using Xamarin.Forms;

using androidcctv.Models;
using androidcctv.Views;

namespace androidcctv.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; }
        public Command LoadItemsCommand { get; }
        public Command AddItemCommand { get; }
        public Command<Item> ItemTapped { get; }

        public ItemsViewModel()
        {
            Title = "Browse";
            // Created once; reloading clears and refills this same instance, so bindings to it
            // stay valid.
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            ItemTapped = new Command<Item>(OnItemSelected);

            AddItemCommand = new Command(OnAddItem);
        }

        async Task ExecuteLoadItemsCommand()
        {
            // The finally block clears IsBusy even when loading throws.
            IsBusy = true;

            try
            {
                // The list is cleared before fetching, so a failed fetch leaves it empty, and the
                // error is only written to debug output.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnAppearing()
        {
            IsBusy = true;
            // Setting the selection to null also calls OnItemSelected, which returns at once for
            // null.
            SelectedItem = null;
        }

        Item _selectedItem;
        public Item SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Every assignment, including the same item or null, passes through
                // OnItemSelected.
                SetProperty(ref _selectedItem, value);
                OnItemSelected(value);
            }
        }

        async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(NewItemPage));
        }

        async void OnItemSelected(Item item)
        {
            if (item == null)
                return;

            // This will push the ItemDetailPage onto the navigation stack
            await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}={item.Id}");
        }
    }
}
