/*
 * A Refresh button with a loading image for a refreshable address book. A click runs
 * RefreshAndLoadingButton.js in the browser and calls Refresh on the book on the server. When the
 * book raises OnRefreshed, the image is hidden, the button is enabled, and the next IsDirty
 * reports a change once so the page updates. For a book that is not refreshable, or with no book,
 * nothing is built and Index renders nothing.
 */
namespace Ozeki;

using System.Collections.Generic;
using System.Linq;

public class OzGPC_RefreshAndLoadingButton : OzGPC_List
{
   /// <summary>
   /// True only when a book was given and it is refreshable. It decides whether Index renders.
   /// </summary>
   private bool _flag;
   /// <summary>
   /// Set by EnableButton and cleared by the next IsDirty call, so a finished refresh is reported
   /// only once.
   /// </summary>
   private bool _isRefresh;
   private OzAddressBook _address;
   private OzGPC_Image _loadingImage;
   private OzGPC_Button _refreshButton;

   protected override List<OzHtmlHead> HeadElements()
   {
      var heads = base.HeadElements();

      heads.Add(new OzHtmlHead_Script("RefreshAndLoadingButton.js"));

      return heads;
   }

   public OzGPC_RefreshAndLoadingButton()
   {
      _flag = false;
   }

   public OzGPC_RefreshAndLoadingButton(OzAddressBook address)
   {
      Orientation = OzListItemType.Horizontal;
      ItemDistance = "5px";

      if (address == null)
         return;

      _address = address;
      _flag = _address.IsRefreshable;

      if (_flag)
      {
         _address.OnRefreshed += Address_OnRefreshed;

         _loadingImage = new OzGPC_Image("loading.svg", "Loading...");

         _loadingImage.CSS.Box.MinWidth = "20px";
         _loadingImage.CSS.Box.MinHeight = "20px";
         _loadingImage.CSS.Box.Width = "20px";
         _loadingImage.CSS.Box.Height = "20px";
         // The image starts hidden and is hidden again by EnableButton when the refresh ends.
         _loadingImage.CSS.Box.Visibility = BoxVisibility.Hidden;
         _loadingImage.CSSUpdate();

         _refreshButton = new OzGPC_Button("Refresh");
         _refreshButton.JS.Script.OnClick.Function.IsStopPropagation = true;
         // Appended with +=, so the script runs after any custom click code the button already
         // has.
         _refreshButton.JS.Script.OnClick.Function.Custom +=
            " RefreshAndLoadingButton('" +_refreshButton.ID + "', '" + _loadingImage.ID+ "'); ";
         _refreshButton.JS.OnClick += AddressBook_Refresh;

         Add(_refreshButton);
         Add(_loadingImage);
      }
   }

   private void AddressBook_Refresh(object sender, OzAjaxUpdateArgs e)
   {
      if (_address == null)
         return;
      _address.Refresh();
   }

   private void EnableButton()
   {
      _loadingImage.CSS.Box.Visibility = BoxVisibility.Hidden;
      _loadingImage.RefreshStyle();

      _refreshButton.Enabled = true;
      _refreshButton.Label = "Refresh";
      _refreshButton.Refresh();

      _isRefresh = true;
   }

   private void Address_OnRefreshed(object sender, OzAddressBookRefreshArgs e)
   {
      EnableButton();
   }

   public override bool IsDirty(OzHttpRequestParams request, out object dirty)
   {
      // After a refresh, the control is reported dirty whenever GetDirty gives a value, without
      // asking the base class.
      if (_isRefresh)
      {
         _isRefresh = false;
         dirty = GetDirty(request);
         return dirty != null;
      }

      return base.IsDirty(request, out dirty);
   }

   public override OzHttpRespPage Index(OzHttpRequestParams r)
   {
      if (_flag)
         return base.Index(r);

      // Returning null keeps the control off the page when there is no refreshable book.
      return null;
   }

   public override void Dispose()
   {
      if (IsDisposed)
         return;

      lock (SYNC)
      {
         if (IsDisposed)
            return;

         if (_address != null)
         {
            _address.OnRefreshed -= Address_OnRefreshed;
         }

         if (_refreshButton != null)
         {
            if (_refreshButton.JS != null)
            {
               _refreshButton.JS.OnClick -= AddressBook_Refresh;
            }

            _refreshButton.Dispose();
            _refreshButton = null;
         }

         if (_loadingImage != null)
         {
            _loadingImage.Dispose();
            _loadingImage = null;
         }

         base.Dispose();
      }
   }
}
