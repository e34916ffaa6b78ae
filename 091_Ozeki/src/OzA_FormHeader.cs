/*
 * Class-level attribute describing a form's header: button set, widths, display and view styles,
 * and a description title and label.
 */
using System;

namespace Ozeki;

[Serializable]
public class OzA_FormHeader : Attribute
{
    /// <summary>
    /// Group box width given by the parameterless constructor; TabControlWidth starts empty
    /// instead.
    /// </summary>
    public const string GROUPBOXWIDTH = "400px";

    public OzButtonSet     ButtonType   {get;set;}
    public string           GroupBoxWidth{get;set;}
    public string           TabControlWidth{get;set;}
    public OzFormStyle     DisplayStyle {get;set;}
    public OzFormViewMode  ViewStyle    {get;set;}
    public string           DescriptionTitle   {get;set;}
    public string           DescriptionLabel   {get;set;}

    public OzA_FormHeader()
    {
        GroupBoxWidth   = GROUPBOXWIDTH;
        TabControlWidth = string.Empty;
        DisplayStyle    = OzFormStyle.FullForm;
        ViewStyle       = OzFormViewMode.Edit;
        ButtonType      = OzButtonSet.OkCancel;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so the width, style and button defaults are
    /// kept.
    /// </summary>
    public OzA_FormHeader(string descriptionTitle, string descriptionLabel): this()
    {
        DescriptionTitle = descriptionTitle;
        DescriptionLabel = descriptionLabel;
    }
}
