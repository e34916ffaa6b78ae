namespace Ozeki;

/// <summary>
/// Undefined = 0 is what a default or uninitialised value reads as.
/// </summary>
public enum OzUpdateEventType : sbyte {
    Undefined = 0,
    Added = 1,
    Deleted = 2,
    Updated = 3,
    Loaded = 4,
    /// <summary>The item's configuration changed (reconnect, rewrite what depends on it).</summary>
    Configuration = 5,
    /// <summary>The manager's persistent storage was replaced and its items read again.</summary>
    PersistentStorageReloaded = 6,
    /// <summary>An update forced by code (a reset), not by a change of the item.</summary>
    Forced = 7,
    /// <summary>The layer below (e.g. of a protocol stack) was updated.</summary>
    BelowUpdated = 8,
    /// <summary>The terminal (top) layer was updated.</summary>
    TermUpdated = 9,
    /// <summary>Nothing changed.</summary>
    NoChange = 10,
    /// <summary>The item was taken out of memory (not deleted).</summary>
    ItemUnloaded = 11,
    /// <summary>The item was initialised after being loaded or created.</summary>
    InitLoadedOrCreated = 12,
}
