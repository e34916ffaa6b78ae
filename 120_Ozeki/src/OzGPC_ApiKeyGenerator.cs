/*
 * Provides the web UI control for managing a service user's API key: a status label, a hidden row
 * holding the full key and a Copy button, and a right-aligned row with Generate new and Delete
 * buttons. SetValue must run first with an OzC_ServiceUser, because both click handlers
 * dereference the stored user and reach its OzPowerApiKey through PowerHost. The label only ever
 * shows the short stored chunk, while the full key appears in the text box only right after
 * generation. If the user is not registered with the connection manager, both buttons are disabled
 * and a prompt to create the user is shown instead.
 */
using System;

namespace Ozeki
{
  public class OzGPC_ApiKeyGenerator : OzGPC_List, IInput, IName
  {
    /// <summary>
    /// Assigned only by SetValue; the click handlers use it with the null-forgiving operator, so a
    /// click before SetValue would throw.
    /// </summary>
    private OzC_ServiceUser _serviceUser;
    private OzGPC_Label? _lblApiKey;
    private OzGPC_TextBox? _tbApiKey;
    /// <summary>
    /// Holds the text box and the Copy button on one horizontal row, created with Display None so
    /// the full key stays hidden until a key is generated.
    /// </summary>
    private OzGPC_List? _listApiKeyContainer;
    private OzGPC_Button? _btnGenerateNew;
    private OzGPC_Button? _btnDelete;

    public OzGPC_ApiKeyGenerator()
    {
      // The text box is built before the Copy button because the button's client script is bound
      // to the text box's ID. The final row's MarginLeft of auto pushes Generate new and Delete to
      // the right edge.
      this.CSS.Box.Width = "100%";
      this._lblApiKey = this.createLblApiKey();
      this._tbApiKey = this.createTbApiKey();
      this._btnGenerateNew = this.createBtnGenerateNew();
      this._btnDelete = this.createBtnDelete();
      this._listApiKeyContainer = this.createListApiKeyContainer();
      this._listApiKeyContainer.Add<OzGPC_TextBox>(this._tbApiKey);
      this._listApiKeyContainer.Add<OzGPC_Button>(this.createBtnCopy(this._tbApiKey.ID));
      OzGPC_List container = new OzGPC_List();
      container.Orientation = OzListItemType.Horizontal;
      container.ItemDistance = "5px";
      container.CSS.Box.MarginLeft = "auto";
      container.CSSUpdate();
      container.Add<OzGPC_Button>(this._btnGenerateNew);
      container.Add<OzGPC_Button>(this._btnDelete);
      this.Add<OzGPC_Label>(this._lblApiKey);
      this.Add<OzGPC_List>(this._listApiKeyContainer);
      this.Add<OzGPC_List>(container);
    }

    private void btnGenerateNew_OnClick(object? sender, OzAjaxUpdateArgs? e)
    {
      // GenerateNew replaces any stored key data and saves it, so the key shown before this click
      // stops verifying. The chunk is read after generation so the label matches the new key.
      OzPowerApiKey power = this._serviceUser!.PowerHost.GetPower<OzPowerApiKey>();
      string apiKey = power.GenerateNew();
      string apiKeyChunk = power.ApiKeyChunk;
      this.showLblApiKey(apiKeyChunk);
      this.showTbApiKey(apiKey);
    }

    /// <summary>
    /// Deleting clears and saves the key data, and the text box is emptied so an old full key
    /// cannot be copied afterwards.
    /// </summary>
    private void btnDelete_OnClick(object? sender, OzAjaxUpdateArgs? e)
    {
      this._serviceUser!.PowerHost.GetPower<OzPowerApiKey>().Delete();
      this.showLblNoApiKey();
      this.hideTbApiKey();
    }

    private void showLblApiKey(string apiKey)
    {
      // Break_All lets the long unbroken chunk wrap at any character. The two message methods
      // below switch back to Break_Word and italics for plain sentences. CSSUpdate runs before
      // Refresh so the new style reaches the page.
      this._lblApiKey.CSS.Text.WordBreak = new TextWordBreak?(TextWordBreak.Break_All);
      this._lblApiKey.CSS.Text.FontStyle = new OzFontStyle?(OzFontStyle.Normal);
      this._lblApiKey.CSSUpdate();
      this._lblApiKey!.Text = apiKey;
      this._lblApiKey.Refresh();
    }

    private void showLblNoApiKey()
    {
      this._lblApiKey.CSS.Text.WordBreak = new TextWordBreak?(TextWordBreak.Break_Word);
      this._lblApiKey.CSS.Text.FontStyle = new OzFontStyle?(OzFontStyle.Italic);
      this._lblApiKey.CSSUpdate();
      this._lblApiKey!.Text = "No API key created. To generate a new one, click on 'Generate new'.";
      this._lblApiKey.Refresh();
    }

    /// <summary>
    /// Used by disableFunctions when the user is not yet known to the connection manager, so no key
    /// can be tied to it.
    /// </summary>
    private void showLblCreateUser()
    {
      this._lblApiKey.CSS.Text.WordBreak = new TextWordBreak?(TextWordBreak.Break_Word);
      this._lblApiKey.CSS.Text.FontStyle = new OzFontStyle?(OzFontStyle.Italic);
      this._lblApiKey.CSSUpdate();
      this._lblApiKey!.Text = "No API key created. Please create the user first.";
      this._lblApiKey.Refresh();
    }

    private void showTbApiKey(string apiKey)
    {
      // Sets the value before showing the row, so the row never appears holding an old or empty
      // key.
      this._tbApiKey.Value = apiKey;
      this._tbApiKey.Refresh();
      this._listApiKeyContainer.CSS.Box.Display = new BoxDisplay?(BoxDisplay.Flex);
      this._listApiKeyContainer.CSSUpdate();
      this._listApiKeyContainer.Refresh();
    }

    private void hideTbApiKey()
    {
      // Clearing the value as well as hiding the row means the hidden markup keeps no full key.
      this._tbApiKey.Value = "";
      this._tbApiKey.Refresh();
      this._listApiKeyContainer.CSS.Box.Display = new BoxDisplay?(BoxDisplay.None);
      this._listApiKeyContainer.CSSUpdate();
      this._listApiKeyContainer.Refresh();
    }

    private void disableFunctions()
    {
      this.showLblCreateUser();
      // Enabled is a nullable bool, so false is wrapped explicitly, and each button is refreshed
      // to push the disabled state to the page.
      this._btnGenerateNew.Enabled = new bool?(false);
      this._btnGenerateNew.Refresh();
      this._btnDelete.Enabled = new bool?(false);
      this._btnDelete.Refresh();
    }

    private OzGPC_Label createLblApiKey()
    {
      OzGPC_Label ozGpcLabel = new OzGPC_Label((object) "");
      ozGpcLabel.CSSUpdate();
      return ozGpcLabel;
    }

    private OzGPC_TextBox createTbApiKey()
    {
      OzGPC_TextBox ozGpcTextBox = new OzGPC_TextBox();
      ozGpcTextBox.CSS.Box.Width = "100%";
      ozGpcTextBox.CSSUpdate();
      return ozGpcTextBox;
    }

    private OzGPC_Button createBtnCopy(string textBoxGpcId)
    {
      OzGPC_Button ozGpcButton = new OzGPC_Button("Copy");
      ozGpcButton.Class = "OzGreenControlButton OzControlButton";
      OzScript ozScript;
      // Removes any OnClick script the button already carries, then installs a client-side script
      // that selects the text box by ID and runs the browser copy command, so copying needs no
      // server round trip.
      ozGpcButton.JS.Script.Scripts.TryRemove(OzScriptType.OnClick, out ozScript);
      ozGpcButton.JS.Script.InitScript(OzScriptType.OnClick, $"const tb = document.getElementById('{textBoxGpcId}'); tb.select(); document.execCommand('copy');");
      return ozGpcButton;
    }


    private OzGPC_Button createBtnGenerateNew()
    {
      OzGPC_Button ozGpcButton = new OzGPC_Button("Generate new");
      ozGpcButton.Class = "OzBlueControlButton OzControlButton";
      // The handler is detached again in Dispose before the button is disposed.
      ozGpcButton.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(this.btnGenerateNew_OnClick);
      return ozGpcButton;
    }

    private OzGPC_Button createBtnDelete()
    {
      OzGPC_Button ozGpcButton = new OzGPC_Button("Delete");
      ozGpcButton.Class = "OzRedControlButton OzControlButton";
      ozGpcButton.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(this.btnDelete_OnClick);
      return ozGpcButton;
    }

    private OzGPC_List createListApiKeyContainer()
    {
      OzGPC_List ozGpcList = new OzGPC_List();
      ozGpcList.Orientation = OzListItemType.Horizontal;
      ozGpcList.ItemDistance = "5px";
      ozGpcList.CSS.Box.Width = "100%";
      // Starts hidden; showTbApiKey switches it to Flex and hideTbApiKey back to None.
      ozGpcList.CSS.Box.Display = new BoxDisplay?(BoxDisplay.None);
      ozGpcList.CSSUpdate();
      return ozGpcList;
    }

    public string? Name { get; set; }

    public void SetValue(object? value)
    {
      // Any value that is not an OzC_ServiceUser, including null, is ignored and leaves the
      // control unchanged.
      OzC_ServiceUser ozCServiceUser = value as OzC_ServiceUser;
      if (ozCServiceUser == null)
        return;
      this._serviceUser = ozCServiceUser;
      if (!this.isInstalled(ozCServiceUser))
      {
        this.disableFunctions();
      }
      else
      {
        string apiKeyChunk = ozCServiceUser.PowerHost.GetPower<OzPowerApiKey>().ApiKeyChunk;
        // An empty chunk means no key is stored, because ApiKeyChunk returns "" when the entry is
        // missing.
        if (string.IsNullOrEmpty(apiKeyChunk))
          this.showLblNoApiKey();
        else
          this.showLblApiKey(apiKeyChunk);
      }
    }

    public bool TryParse(
      OzHttpRequestParams request,
      object? sender,
      string? from,
      out object? to)
    {
      // Returns the posted string unchanged and always reports success, so this control adds no
      // parsing of its own.
      to = from;
      return true;
    }

    /// <summary>
    /// A user counts as installed only when the connection manager's singleton contains it.
    /// </summary>
    private bool isInstalled(OzC c) => OzConnectionManager.Instance.Contains(c);

    public override void Dispose()
    {
      // Checked once before taking the lock and again inside it, so two concurrent Dispose calls
      // dispose the children only once.
      if (this.IsDisposed)
        return;
      lock (this.SYNC)
      {
        if (this.IsDisposed)
          return;
        // Each child is disposed and then set to null, so a later pass skips it. base.Dispose runs
        // last, after the owned controls are released.
        if (this._lblApiKey != null)
        {
          this._lblApiKey.Dispose();
          this._lblApiKey = null;
        }
        if (this._tbApiKey != null)
        {
          this._tbApiKey.Dispose();
          this._tbApiKey = null;
        }
        if (this._listApiKeyContainer != null)
        {
          this._listApiKeyContainer.Dispose();
          this._listApiKeyContainer = null;
        }
        if (this._btnGenerateNew != null)
        {
          if (this._btnGenerateNew.JS != null)
            this._btnGenerateNew.JS.OnClick -= new EventHandler<OzAjaxUpdateArgs>(this.btnGenerateNew_OnClick);
          this._btnGenerateNew.Dispose();
          this._btnGenerateNew = null;
        }
        if (this._btnDelete != null)
        {
          if (this._btnDelete.JS != null)
            this._btnDelete.JS.OnClick -= new EventHandler<OzAjaxUpdateArgs>(this.btnDelete_OnClick);
          this._btnDelete.Dispose();
          this._btnDelete = null;
        }
        base.Dispose();
      }
    }
  }
}
