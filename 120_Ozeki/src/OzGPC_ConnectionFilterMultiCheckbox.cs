/*
 * Extends a multi-checkbox grid filter with two extra checkboxes, Connected and Not connected,
 * shown below a separator after the base items. On the first build, static hide and show type
 * lists, built once per closed generic type, decide which base checkboxes start unchecked.
 * GetExpression keeps at most one connection-state predicate in Filter, swapping the earlier one
 * out on each call. IndexB keeps the HTTP session and restores unchecked values from persistent
 * session data; check changes and manager changes write them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki;

public class OzGPC_ConnectionFilterMultiCheckbox<T, Tkey> : OzGridFilterMultiCheckbox<T, Tkey>
    where T : OzC, new()
{
    private const string CONNECTION_FILTER = "ConnectionFilter";
    private const string CONNECTED = "Connected";
    private const string DISCONNECTED = "Not connected";
    private static List<Type> _defaultHide;
    private static List<Type> _defaultShow;
    /// <summary>
    /// Set before loading so that later AddItems calls skip both loads.
    /// </summary>
    private static bool excludesLoaded;

    private bool _showConnected = true;
    private bool _showDisconnected = true;

    private OzGPC_CheckBox _cbConnected;
    private OzGPC_CheckBox _cbDisconnected;

    /// <summary>
    /// The connection-state predicate last added to Filter, kept so the next GetExpression call can
    /// remove it.
    /// </summary>
    private Expression<Func<T, bool>> _previousExp;

    private OzHttpSession _session;

    public OzGPC_ConnectionFilterMultiCheckbox(OzItemFilter<T> filter, OzItemManager<T> manager, Expression<Func<T, Tkey>> predicate, string label)
        : base(filter, manager, predicate, label)
    {
    }

    private void loadSettings()
    {
        if (excludesLoaded)
            return;

        excludesLoaded = true;
        loadExcludes();
        loadIncludes();
    }

    protected override void AddItems(bool init = false)
    {
        // Must run before base.AddItems, because the init path of createCheckbox reads
        // _defaultHide and _defaultShow.
        loadSettings();

        base.AddItems(init);
        // The checkboxes are rebuilt on each AddItems and seeded from _showConnected and
        // _showDisconnected, so their state survives a rebuild.
        createConnectionCheckboxes();

        Items.Add(createSeparator());

        Items.Add(CreateLabeledList(_cbConnected));
        Items.Add(CreateLabeledList(_cbDisconnected));
    }

    private void createConnectionCheckboxes()
    {
        _cbConnected = new OzGPC_CheckBox(CONNECTED, _showConnected);
        _cbConnected.OnInputValueChanged += Check_OnInputValueChanged;

        _cbDisconnected = new OzGPC_CheckBox(DISCONNECTED, _showDisconnected);
        _cbDisconnected.OnInputValueChanged += Check_OnInputValueChanged;
    }

    private OzGPC createSeparator()
    {
        var separator = new OzGPC_HR("100%", "1px");
        separator.CSS.Border.Border = "none";
        separator.CSS.Background.Background = "#9e9e9e";
        separator.CSS.Box.Margin = "4px 3px";
        separator.CSS.Box.Width = "calc(100% - 6px)";
        separator.CSSUpdate();

        return separator;
    }

    protected override OzGPC_CheckBox createCheckbox(Tkey item, bool isChecked = false, bool init = false)
    {
        // Outside init, the caller's isChecked is used; in the init path the state comes only from
        // the type lists.
        if (!init)
            return base.createCheckbox(item, isChecked);

        bool check = true;

        if (_defaultHide.FirstOrDefault(x => OzA_NiceTypeName.Get(x).Name == item.ToString()) != null)
            check = false;

        // Show wins over hide: OzUser is in both lists, so its checkbox starts checked.
        if (_defaultShow.FirstOrDefault(x => OzA_NiceTypeName.Get(x).Name == item.ToString()) != null)
            check = true;

        return base.createCheckbox(item, check);
    }

    /// <summary>
    /// Hide list: every type derived from OzApp, the types of hidden connections, OzC_Any, OzUser
    /// and the registered excludes. Duplicates are harmless because only membership is tested.
    /// </summary>
    private static void loadExcludes()
    {
        if (_defaultHide != null)
            return;

        _defaultHide = new List<Type>();
        var appTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzApp), false);
        _defaultHide.AddRange(appTypes);

        var conns = OzConnectionManager.Instance.Select()
            .Where(x => x.GetVisiblity() == OzVisibility.Hidden)
            .Query()
            .Select(x => x.GetType());

        foreach (var conn in conns)
            if (!_defaultHide.Contains(conn))
                _defaultHide.Add(conn);

        _defaultHide.Add(typeof(OzC_Any));
        _defaultHide.Add(typeof(OzUser));

        var registeredTypes = getRegisteredExcludesCopy();
        _defaultHide.AddRange(registeredTypes);
    }

    private static void loadIncludes()
    {
        if (_defaultShow != null)
            return;

        _defaultShow = new List<Type>();

        _defaultShow.Add(typeof(OzUser));
        _defaultShow.Add(typeof(OzUserAdmin));

        var userTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzC_ServiceUser), false);
        _defaultShow.AddRange(userTypes);
    }

    /// <summary>
    /// Read only when _defaultHide is first built, so types registered after that do not change the
    /// defaults.
    /// </summary>
    private static List<Type> _registeredExcludes;

    /// <summary>
    /// Register the Type to be excluded from the list by default.
    /// </summary>
    public static void RegisterExclude(Type t)
    {
        if (_registeredExcludes == null)
            _registeredExcludes = new List<Type>();

        lock (_registeredExcludes)
        {
            // Registering the same type twice has no effect.
            if (_registeredExcludes.Contains(t))
                return;

            _registeredExcludes.Add(t);
        }
    }

    /// <summary>
    /// Returns a snapshot taken under the lock, so the caller can iterate without holding it. If
    /// nothing was registered, it returns an empty list.
    /// </summary>
    private static List<Type> getRegisteredExcludesCopy()
    {
        if (_registeredExcludes == null)
            return new List<Type>();

        lock (_registeredExcludes)
        {
            return _registeredExcludes.ToList();
        }
    }

    protected override void ClearItems()
    {
        disposeConnectionCheckboxes();
        base.ClearItems();
    }

    public override void Dispose()
    {
        // IsDisposed is checked again inside the SYNC lock so that concurrent calls dispose only
        // once.
        if (IsDisposed)
            return;

        lock (SYNC)
        {
            if (IsDisposed)
                return;

            disposeConnectionCheckboxes();
            base.Dispose();
        }
    }

    /// <summary>
    /// Handlers are detached before disposal, and the fields are nulled so that GetExpression falls
    /// back to the base expression.
    /// </summary>
    private void disposeConnectionCheckboxes()
    {
        if (_cbConnected != null)
        {
            _cbConnected.OnInputValueChanged -= Check_OnInputValueChanged;
            _cbConnected.Dispose();
            _cbConnected = null;
        }

        if (_cbDisconnected != null)
        {
            _cbDisconnected.OnInputValueChanged -= Check_OnInputValueChanged;
            _cbDisconnected.Dispose();
            _cbDisconnected = null;
        }
    }

    protected override Expression<Func<T, bool>> GetExpression()
    {
        if (_cbConnected == null || _cbDisconnected == null)
            return base.GetExpression();

        // Cached so that checkboxes recreated in AddItems keep the user's choice.
        _showConnected = _cbConnected.Checked;
        _showDisconnected = _cbDisconnected.Checked;

        Expression<Func<T, bool>> exp = base.GetExpression();

        // The old predicate is removed first; otherwise predicates would pile up in Filter across
        // calls.
        if (_previousExp != null)
        {
            Filter.Remove(_previousExp);
            _previousExp = null;
        }

        // Both checked and both unchecked are treated alike, and no connection predicate is added.
        if ((_showConnected && _showDisconnected) || (!_showConnected && !_showDisconnected))
            return exp;

        // Example: Connected checked and Not connected unchecked adds x => x.ConnectionState ==
        // Connected to Filter. The returned value is still the base expression.
        if (_showConnected)
        {
            var x = Expression.Parameter(typeof(T), "x");
            _previousExp = Expression.Lambda<Func<T, bool>>(
            Expression.Equal(
                Expression.Property(x, typeof(OzC).GetProperty(nameof(OzC.ConnectionState))),
                Expression.Constant(OzConnectionState.Connected, typeof(OzConnectionState))
                ),
            x
                );
            Filter.Add(_previousExp);
        }

        if (_showDisconnected)
        {
            var x = Expression.Parameter(typeof(T), "x");
            _previousExp = Expression.Lambda<Func<T, bool>>(
            Expression.NotEqual(
                Expression.Property(x, typeof(OzC).GetProperty(nameof(OzC.ConnectionState))),
                Expression.Constant(OzConnectionState.Connected, typeof(OzConnectionState))
                ),
            x
                );
            Filter.Add(_previousExp);
        }

        return exp;
    }

    public override void IndexB(OzHttpRequestParams requestParams)
    {
        // Stored first because LoadCheckedValues and SaveUncheckedValues return early without a
        // session.
        _session = requestParams.Session;
        LoadCheckedValues();
        base.IndexB(requestParams);
    }

    protected override void OnCheckInputValueChanged()
    {
        SaveUncheckedValues();
    }

    protected override void ManagerModified()
    {
        SaveUncheckedValues();
    }

    private void SaveUncheckedValues()
    {
        if (_session == null)
            return;

        // Base unchecked keys plus the labels of the unchecked extra boxes are saved joined by
        // ";;", for example "Foo;;Not connected".
        var unchecked_values = UncheckedValues;

        if (!_cbConnected.Checked)
            unchecked_values.Add(CONNECTED);

        if (!_cbDisconnected.Checked)
            unchecked_values.Add(DISCONNECTED);

        _session.AddOrUpdatePersistentSessionData(CONNECTION_FILTER, string.Join(";;", unchecked_values));
    }

    private void LoadCheckedValues()
    {
        if (_session == null)
            return;

        if (!_session.TryGetPersistentSessionData(CONNECTION_FILTER, out string result))
            return;

        // Empty entries are dropped, so an empty stored string leaves the unchecked list empty.
        var unchecked_values = result.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);

        var checkboxes_unchecked = new List<OzGPC_CheckBox>();

        foreach (var unchecked_value in unchecked_values)
        {
            // Only saved keys that still match a current base checkbox are applied; stale keys are
            // ignored.
            if (TryFindCheckBox(unchecked_value, out var checkbox)
                && checkbox != null)
                checkboxes_unchecked.Add(checkbox);
        }

        foreach (var checkbox in CheckList.Values)
        {
            if (checkbox == null)
                continue;

            // Every base checkbox not in the saved list is checked, so the saved string alone sets
            // each box's state.
            if (checkboxes_unchecked.Contains(checkbox))
                checkbox.UnCheck(false, null);
            else
                checkbox.Check(false, null);
        }

        // Presence of the label in the saved list means unchecked.
        _cbConnected.Checked = !unchecked_values.Contains(CONNECTED);
        _cbDisconnected.Checked = !unchecked_values.Contains(DISCONNECTED);

        // Reapplies the filter once all restored states are set.
        OnFilterMethod();
    }

    private bool TryFindCheckBox(string key, out OzGPC_CheckBox checkBox)
    {
        checkBox = null;

        try
        {
            // When nothing matches, the default pair has a null Value, which gives false. Any
            // exception, such as a null key, also gives false.
            var checkResult = CheckList.FirstOrDefault(x => x.Key.ToString() == key);
            checkBox = checkResult.Value;

            if (checkBox == null)
                return false;

            return true;
        }
        catch
        {
            return false;
        }
    }
}
