/*
 * Async contract for a store of T: add an item, fetch one by string id, or fetch all, with an
 * optional refresh flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace androidcctv.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
