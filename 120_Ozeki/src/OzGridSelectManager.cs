using System.Collections.Concurrent;
using System.Collections.Generic;
namespace Ozeki
{
    // OzGridSelectManager<T>
    // Handles server-side selection state for a grid.
    // Selection is stored in a concurrent dictionary keyed by the item ID.
    // T must be a managed item and must have a public parameterless constructor.
    internal class OzGridSelectManager<T> where T : OzManagedItem, new()
    {
        // OnAllRowSelect
        // Selects all records in the provided result set.
        //
        // Parameters:
        // - records: collection of OzGridRecord
        // - getSelectedRows:
        //   - reference to target dictionary to add items to
        //
        // Behavior:
        // - Iterates though all loaded records
        // - skips records without an ID
        // - adds them to the provided dictionary
        //   - if dictionary already contains the record, it does nothing
        public static void OnAllRowSelect(List<OzGridRecord> records, ConcurrentDictionary<string, T> getSelectedRows)
        {
            // A null records list throws here, since only OnAllPageRowSelect guards against a null
            // input.
            foreach (var record in records)
            {
                // Records with a null or empty ID are skipped because they cannot serve as
                // dictionary keys.
                if (!string.IsNullOrEmpty(record.ID))
                {
                    // The ContainsKey check runs before TryAdd, and TryAdd keeps the first value
                    // anyway, so a duplicate ID never replaces the item already selected.
                    if (!getSelectedRows.ContainsKey(record.ID))
                    {
                        // The cast throws if the record's object is not a T.
                        getSelectedRows.TryAdd(record.ID, (T)record.Object);
                    }
                }
            }
        }

        // OnAllRowUnSelect
        // Unselects all records in the provided result set
        // by removing them from the getSelectedRows dictionary.
        public static void OnAllRowUnSelect(List<OzGridRecord> records, ConcurrentDictionary<string, T> getSelectedRows)
        {
            foreach (var record in records)
            {
                // TryRemove overwrites this value with the removed item, or with default when the
                // ID is absent, so the cast matters only for its exception on a non-T object.
                var remove = (T)record.Object;
                // An ID that is not present is ignored. A null ID throws from the dictionary.
                getSelectedRows.TryRemove(record.ID, out remove);
            }
        }

        // OnAllPageRowUnSelect
        // Clears all selections for any grid.
        // It simply clears the dictionary
        public static void OnAllPageRowUnSelect(
            ConcurrentDictionary<string, T> getSelectedRows)
        {
            // A null dictionary is a no-op here, while the other methods dereference it unchecked.
            if (getSelectedRows != null)
                getSelectedRows.Clear();
        }

        // OnAllPageRowSelect
        // Selects all provided items for a normal grid
        public static void OnAllPageRowSelect(
            IEnumerable<T> records,
            ConcurrentDictionary<string, T> getSelectedRows)
        {
            // A null sequence is ignored, but each item must still carry a non-null ID.
            if (records == null)
                return;

            foreach (var record in records)
            {
                if (!getSelectedRows.ContainsKey(record.ID))
                {
                    getSelectedRows.TryAdd(record.ID, record);
                }
            }
        }
    }
}
