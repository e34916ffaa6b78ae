using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Ozeki.Common;

/// <summary>
/// An safe handle alternative for native windows handles.
/// </summary>
[DebuggerDisplay("{" + nameof(DebuggerDisplay) + ",nq}")]
public class DelegatingSafeHandleZeroOneIsInvalid : SafeHandle
{
    private readonly Action<nint> _releaseAction;
    private readonly object _owner;

    /// <summary>
    /// Convenience constructor for passing in the owner.
    /// </summary>
    /// <param name="handle">The handle to manage.</param>
    /// <param name="releaseAction">The action which release the handle.</param>
    /// <param name="owner">The owner whose type name used in the DebuggerDisplay</param>
    public DelegatingSafeHandleZeroOneIsInvalid(nint handle, Action<nint> releaseAction, object owner)
        : this(handle, releaseAction)
    {
        // This reference keeps the owner reachable for as long as the handle lives.
        _owner = owner;
    }

    /// <summary>
    /// Constructor which initializes the instance.
    /// </summary>
    /// <param name="handle">The handle to manage.</param>
    /// <param name="releaseAction">The action which release the handle.</param>
    public DelegatingSafeHandleZeroOneIsInvalid(nint handle, Action<nint> releaseAction)
        : base(IntPtr.Zero, true)
    {
        ArgumentNullException.ThrowIfNull(releaseAction);
        _releaseAction = releaseAction;
        // Set only after the null check, so a failed constructor leaves a zero handle and
        // finalization never invokes a null action.
        SetHandle(handle);
    }

    /// <summary>
    /// Gets a value indicating whether the handle is invalid.
    /// </summary>
    public override bool IsInvalid => handle == IntPtr.Zero;

    /// <summary>
    /// Releases the handle.
    /// </summary>
    /// <returns>Returns true if the handle is released successfully; otherwise, false.</returns>
    protected override bool ReleaseHandle()
    {
        // Runs only for a non-zero handle; it always reports success, so any failure surfaces only
        // as an exception from the action.
        _releaseAction(handle);
        return true;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string DebuggerDisplay => _owner == null ? "Owner: null" : "Owner: " + _owner.GetType().Name;

}
