/*
 * Shows a form with a combo box of registered types, and raises OnTypeSelected with the chosen
 * type when the user submits. An optional Back button raises OnBackButtonClicked. The constructor
 * calls the virtual RegisterChildTypes to fill RegisteredTypeList, and InitGPC then builds the
 * description label, combo and submit button. A registered type whose entity description names a
 * TypeSelector is treated as a nested selector: the counting and lookup methods create that
 * selector by reflection and recurse into its own list. Dispose unhooks the click handlers and
 * disposes the child controls while holding SYNC.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

[OzA_FormHeader(DescriptionLabel = "Please select the type you wish to use.")]
public class OzTypeSelector: OzGPC_List
{
	private OzGPC_Button? backButton;
	public List<Type>? PreviousTypes;
	public List<Type> RegisteredTypeList = new List<Type>();
	private OzGPC_ComboBox? typeCombo;
	private OzGPC_Submit? submit;

	public OzTypeSelector()
	{
		// This virtual call runs before a subclass constructor body, so an override sees only
		// subclass fields that were set by initializers.
		RegisterChildTypes();
	}

	protected virtual void RegisterChildTypes()
	{
	}

	public void RegisterChildEntityType(Type t)
	{
		// This is the same lock that the submit handler takes on the list. Repeated types are
		// ignored, so each type appears once in the combo.
		lock (this.RegisteredTypeList)
		{
			if (this.RegisteredTypeList.Contains(t))
				return;
			this.RegisteredTypeList.Add(t);
		}
	}

	public OzGPC GetTypeSelectorGPC()
	{
		return this;
	}

	public virtual List<Type> OrderTypeList(List<Type> typeList)
	{
		return typeList;
	}

	public override string ToString()
	{
		return "Type selector " + this.GetType().Name;
	}

	public void AddBackButton()
	{
		// Any earlier Back button is unhooked and disposed before the new one is created, so only
		// one Back click handler stays attached.
		BackButtonDispose();

		backButton = new OzGPC_Button("Back");
		backButton.Class = "OzGrayControlButton OzControlButton";
		backButton.JS.OnClick += BackButton_OnClick;
		backButton.CSS.Box.Width = "77px";
		backButton.CSSUpdate();
		this.Add(backButton);
	}

	private void BackButton_OnClick(object sender, OzAjaxUpdateArgs e)
	{
		CallOnBackButtonClicked();
	}

	private void BackButtonDispose()
	{
		if (backButton == null)
		{
			return;
		}

		if (backButton.JS != null)
		{
			backButton.JS.OnClick -= BackButton_OnClick;
		}

		backButton.Dispose();
		backButton = null;
	}

	public override void Dispose()
	{
		if (IsDisposed) return;
		lock (this.SYNC)
		{
			// The check is repeated inside the lock so that two concurrent Dispose calls cannot
			// both dispose the children.
			if (IsDisposed) return;
			if (submit != null)
			{
				if (submit.JS != null)
				{
					submit.JS.OnClick -= OzGPC_EntityTypeSelector_OnSubmit;
				}

				submit.Dispose();
				submit = null;
			}

			BackButtonDispose();

			if (typeCombo != null)
			{
				typeCombo.Dispose();
				typeCombo = null;
			}

			base.Dispose();
		}
	}

	public event EventHandler<OzTypeArgs>? OnTypeSelected;

	protected void CallOnTypeSelected(OzTypeArgs typeArgs)
	{
		OnTypeSelected?.Raise(this, typeArgs);
	}

	public event EventHandler? OnBackButtonClicked;

	protected void CallOnBackButtonClicked()
	{
		OnBackButtonClicked?.Raise(this, EventArgs.Empty);
	}

/// <summary>
/// Counts leaf types recursively. A type with no TypeSelector counts 1, a nested selector adds its
/// own count, and a selector that cannot be created adds 0. For example, [A, S], where S registers
/// B and C, gives 3.
/// </summary>
public int GetRegisteredTypeCount()
{
	if (this.RegisteredTypeList.Count == 0)
	{
		return 0;
	}

	var count = 0;
	foreach (var registeredType in this.RegisteredTypeList)
	{
		var description = OzEntityDescription.Create(registeredType);
		if (description.TypeSelector == null)
		{
			count++;
		}
		else
		{
			var typeSelector = CreateNewTypeSelectorInstance(description.TypeSelector);
			if (typeSelector != null)
			{
				count += typeSelector.GetRegisteredTypeCount();
			}
		}
	}

	return count;
}

/// <summary>
/// Returns the first registered type that is itself a leaf, or whose nested selector contains a
/// leaf. In the second case it returns the registered type, not the leaf inside it. A nested
/// selector that cannot be created ends the search with null instead of moving on.
/// </summary>
public Type? GetFirstAtomicType()
{
	if (this.RegisteredTypeList.Count == 0)
	{
		return null;
	}

	foreach (var registeredType in this.RegisteredTypeList)
	{
		var description = OzEntityDescription.Create(registeredType);
		if (description.TypeSelector == null)
		{
			return registeredType;
		}

		var typeSelector = CreateNewTypeSelectorInstance(description.TypeSelector);
		if (typeSelector == null)
		{
			return null;
		}

		if (typeSelector.GetFirstAtomicType() != null)
		{
			return registeredType;
		}
	}

	return null;
}

/// <summary>
/// Decides whether this selector needs to be shown. thisIsSelectable is true only when at least two
/// branches offer something. Otherwise firstSelectableType holds the single type to use directly,
/// or null when nothing is usable.
/// </summary>
public void GetFirstSelectableType(out Type? firstSelectableType, out bool thisIsSelectable)
{
	if (this.RegisteredTypeList.Count == 0)
	{
		thisIsSelectable = false;
		firstSelectableType = null;
		return;
	}

	if (this.RegisteredTypeList.Count == 1)
	{
		// Only one type can be potentially selectable: look up the child type
		thisIsSelectable = false;
		var childType = this.RegisteredTypeList[0];
		var description = OzEntityDescription.Create(childType);
		if (description.TypeSelector == null)
		{
			firstSelectableType = childType;
			return;
		}

		var typeSelector = CreateNewTypeSelectorInstance(description.TypeSelector);
		if (typeSelector == null)
		{
			firstSelectableType = null;
			return;
		}

		// A nested selector with one leaf resolves to it through GetFirstAtomicType. With more
		// leaves, the nested selector's own answer decides: if it must be shown, the nested
		// selector's registered type is returned.
		var count = typeSelector.GetRegisteredTypeCount();
		if (count == 0)
		{
			firstSelectableType = null;
			return;
		}

		if (count == 1)
		{
			firstSelectableType = typeSelector.GetFirstAtomicType();
			return;
		}

		typeSelector.GetFirstSelectableType(out Type? tmpSelectableType, out bool tmpIsSelectable);
		if (tmpIsSelectable)
		{
			firstSelectableType = childType;
			return;
		}

		firstSelectableType = tmpSelectableType;
		return;
	}

	// At least two types can be potentially selectable
	var selectableTypes = new List<Type>();
	foreach (var registeredType in this.RegisteredTypeList)
	{
		// The loop stops after two candidates are found, because two are enough to make this a
		// real choice.
		if (selectableTypes.Count > 1)
		{
			break;
		}

		var description = OzEntityDescription.Create(registeredType);
		if (description.TypeSelector == null)
		{
			selectableTypes.Add(registeredType);
			continue;
		}

		var typeSelector = CreateNewTypeSelectorInstance(description.TypeSelector);
		if (typeSelector == null)
		{
			continue;
		}

		var count = typeSelector.GetRegisteredTypeCount();
		if (count == 0)
		{
			continue;
		}

		if (count == 1)
		{
			selectableTypes.Add(typeSelector.GetFirstAtomicType()!);
			continue;
		}

		typeSelector.GetFirstSelectableType(out var selectableType, out var isSelectable);
		if (isSelectable)
		{
			selectableTypes.Add(registeredType);
			continue;
		}

		if (selectableType != null)
		{
			selectableTypes.Add(selectableType);
		}
	}

	if (selectableTypes.Count == 0)
	{
		firstSelectableType = null;
		thisIsSelectable = false;
		return;
	}

	if (selectableTypes.Count == 1)
	{
		firstSelectableType = selectableTypes[0];
		thisIsSelectable = false;
		return; // The only actual type has priority, even if it is a selector class.
	}

	firstSelectableType = null;
	thisIsSelectable = true;
	return;
}

	/// <summary>
	/// Any failure, such as a missing parameterless constructor or a type that is not an
	/// OzTypeSelector, is caught and returns null. Callers treat null as an empty branch.
	/// </summary>
	protected static OzTypeSelector? CreateNewTypeSelectorInstance(Type typeSelectorType)
	{
		try
		{
			return (OzTypeSelector?)Activator.CreateInstance(typeSelectorType);
		}
		catch
		{
			return null;
		}
	}

	public virtual void InitGPC()
	{
		this.Add(CreateDescriptionLabel());
		this.Add(createForm());
	}

	protected OzGPC CreateDescriptionLabel()
	{
		// Falls back to a default header when the runtime type has no OzA_FormHeader attribute.
		var header = OzEntityDescription.Create(this).Attribute<OzA_FormHeader>();
		if (header == null)
		{
			header = new OzA_FormHeader();
		}

		OzGPC h = new OzGPC_Label(header.DescriptionLabel, OzGPC_Label.ContentMode.Auto);
		h.CSS.Box.MaxWidth = "420px";
		h.CSS.Box.Padding = "5px";
		h.CSSUpdate();
		return h;
	}

	private OzGPC createForm()
	{
		OzGPC_List h = new OzGPC_List();
		{
			h.Add(new OzGPC_FormOpen());
			{
				h.Add(new OzGPC_Label("Please select"));
				h.Add(createTypeCombo());
				h.Add(createSubmitButton());
			}
			h.Add(new OzGPC_FormClose());
		}
		return h;
	}

	private OzGPC createTypeCombo()
	{
		// The combo is built only once, so types registered after that point never appear in it.
		if (typeCombo == null)
		{
			// The request key read in the submit handler must match this field name.
			typeCombo = new OzGPC_ComboBox("selectedType");
			foreach (var x in this.RegisteredTypeList)
			{
				typeCombo.AddOption(OzA_NiceTypeName.GetName(x));
			}
		}

		return typeCombo;
	}

	private OzGPC createSubmitButton()
	{
		submit = new OzGPC_Submit("OK");
		submit.JS.OnClick += OzGPC_EntityTypeSelector_OnSubmit;
		return submit;
	}

	private void OzGPC_EntityTypeSelector_OnSubmit(object sender, OzAjaxUpdateArgs e)
	{
		if (!e.RequestParameters.ContainsKey("selectedType"))
		{
			// Select error!
			return;
		}

		Type? selectedType = null;
		// The posted value is a display name from OzA_NiceTypeName.GetName. The first registered
		// type whose name matches wins, and no event is raised when no name matches.
		string className = e.RequestParameters["selectedType"];

		lock (this.RegisteredTypeList)
		{
			foreach (var x in this.RegisteredTypeList)
			{
				if (OzA_NiceTypeName.GetName(x) == className)
				{
					selectedType = x;
					break;
				}
			}

			if (selectedType != null)
			{
				// The event handlers run while the list lock is still held.
				CallOnTypeSelected(new OzTypeArgs(e.Request, selectedType));
			}
		}
	}
}
