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
    Forced = 5,
}
