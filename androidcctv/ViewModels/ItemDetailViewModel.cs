/*
 * Fills an item's Id, Text and Description from DataStore when Shell navigation supplies its id as
 * a query parameter. Setting ItemId starts the load, and the bound properties update when it
 * completes.
 */
using System;
using System.Diagnostics;

using Xamarin.Forms;

using androidcctv.Models;

namespace androidcctv.ViewModels
{
    /// <summary>
    /// Maps the "ItemId" query parameter to the ItemId property; this matches the route that
    /// ItemsViewModel builds when an item is selected.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class ItemDetailViewModel : BaseViewModel
    {
        private string itemId;
        private string text;
        private string description;
        public string Id { get; set; }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }

        /// <summary>
        /// The setter does not await this async void method, so the fields fill in later. Any
        /// failure, including a null item, is only logged and leaves the earlier values. Id raises
        /// no change notification.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var item = await DataStore.GetItemAsync(itemId);
                Id = item.Id;
                Text = item.Text;
                Description = item.Description;
            }
            catch (Exception)
            {
                Debug.WriteLine("Failed to Load Item");
            }
        }
    }
}
