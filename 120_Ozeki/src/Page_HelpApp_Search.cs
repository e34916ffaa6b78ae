/*
 * Builds a horizontal help search page with a search heading and form on the left, a vertical
 * rule, and a results iframe on the right. The form is written as separate open and close elements
 * around the keyword box, two hidden inputs and the submit button, so their order in the list
 * decides what the form contains. CreateRightContent points the form's Target at the iframe's
 * name. It relies on CreateLeftContent having already created _form, which the constructor's call
 * order ensures.
 */
namespace Ozeki;

using System.Collections.Generic;
using Ozeki.Ozbase.GPC;

public class Page_HelpApp_Search : OzGPC_List
{
    /// <summary>
    /// Kept as a field so CreateRightContent can set its Target; it is disposed in Dispose.
    /// </summary>
    private OzGPC_FormOpen _form;

    protected override List<OzHtmlHead> HeadElements()
    {
        var elementList = base.HeadElements();
        elementList.Add(new OzHtmlHead_CSS(ResCSS.OzAppHelpSearch_css));
        return elementList;
    }
    
    public Page_HelpApp_Search()
    {
        Orientation = OzListItemType.Horizontal;
        ItemDistance = "0";
        AddClass(cls.HelpSearch);
        
        Add(CreateLeftContent());
        Add(CreateHR());
        Add(CreateRightContent());
    }

    private OzGPC CreateLeftContent()
    {
        OzGPC_List list = new OzGPC_List
        {
            ItemDistance = "10px"
        };
        list.AddClass(cls.HelpSearchLeftContent);

        // Search header
        OzGPC_List header = new OzGPC_List
        {
            Orientation = OzListItemType.Horizontal,
            ItemDistance = "5px"
        };
        
        var magnifierImg = new OzGPC_Image(ResIconSource.magnifier_svg);
        magnifierImg.CSS.Box.Width = "22px";
        magnifierImg.CSS.Box.Height = "22px";
        magnifierImg.CSSUpdate();
        
        var titleLabel = new OzGPC_Label("Search the Online Documentation");
        titleLabel.AddClass(cls.HelpSearchTitle);

        header.AddItems(magnifierImg, titleLabel);

        // Search form
        OzGPC_List searchList = new OzGPC_List
        {
            Orientation = OzListItemType.Horizontal
        };

        // GET sends the keyword and the hidden fields as query-string parameters to the Action
        // address.
        _form = new OzGPC_FormOpen
        {
            Action = "http://www.manual.example/index.php",
            Method = MethodType.Get
        };
        
        var txtKeyword = new OzGPC_TextBox("keyword", string.Empty, "Search the Manual...");
        txtKeyword.AddClass(cls.HelpSearchInput);

        // These fixed values are submitted together with every keyword.
        var hdnDomain = new OzGPC_HiddenInput("domain_searchroot", "1");
        var hdnOwpn = new OzGPC_HiddenInput("owpn", "1468");

        OzGPC_Submit btnSearch = new OzGPC_Submit("Search");
        btnSearch.Class = "OzBlueControlButton OzControlButton";
        btnSearch.CSS.Box.MarginLeft = "10px";
        btnSearch.CSS.Box.Display = BoxDisplay.Inline_Block;
        btnSearch.CSSUpdate();
        // A submit-type input, so clicking it posts the surrounding form rather than running an
        // AJAX handler.
        btnSearch.InputType = OzSubmitInputType.Submit;

        OzGPC_FormClose endForm = new OzGPC_FormClose();

        // The form open element must come first and the close element last, so the inputs between
        // them belong to the form.
        searchList.AddItems(_form, txtKeyword, hdnDomain, hdnOwpn, btnSearch, endForm);
        list.AddItems(header, searchList);
        return list;
    }

    private OzGPC CreateHR()
    {
        return new OzGPC_HRVertical("auto", "1px")
        {
            Style = HRStyle.Style1
        };
    }

    private OzGPC CreateRightContent()
    {
        OzGPC_IFrame iframe = new OzGPC_IFrame("SearchResult_Frame", null);
        iframe.AddClass(cls.HelpSearchFrame);

        if (_form != null)
        {
            // Submitting the form loads its response into this iframe instead of replacing the
            // page.
            _form.Target = iframe.Name;
        }

        return iframe;
    }

    /// <summary>
    /// Disposes the form once, using a check both outside and inside the SYNC lock, then disposes
    /// the base.
    /// </summary>
    public override void Dispose()
    {
        if (IsDisposed) { return; }

        lock (SYNC)
        {
            if (IsDisposed) { return; }

            if (_form != null)
            {
                _form.Dispose();
                _form = null;
            }

            base.Dispose();
        }
    }
}
