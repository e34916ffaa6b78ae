namespace Ozeki
{
  /// <summary>
  /// Displays the product software actions with big buttons, without repair and uninstall buttons.
  /// </summary>
	public class OzGPC_ProductSoftwareActions_BigButtons : OzGPC_ProductSoftwareActions
	{
    /// <summary>
    /// This CSS class is added on top of each button's own classes to enlarge it.
    /// </summary>
    public const string ControlButtonBig = "OzControlButtonBig";

    public OzGPC_ProductSoftwareActions_BigButtons(OzProductSoftware software)
      : base(software)
    {
    }

    protected override OzGPC_ButtonWithProgress CreateButton_Install()
    {
      OzGPC_ButtonWithProgress button = base.CreateButton_Install();
      button.AddClassToButton(ControlButtonBig);
      return button;
    }

    protected override OzGPC_ButtonWithProgress CreateButton_Update()
    {
      OzGPC_ButtonWithProgress button = base.CreateButton_Update();
      button.AddClassToButton(ControlButtonBig);
      return button;
    }

    protected override OzGPC_Button CreateButton_Open()
    {
      OzGPC_Button button = base.CreateButton_Open();
      button.AddClass(ControlButtonBig);
      return button;
    }

    /// <summary>
    /// Do not create button.
    /// </summary>
    protected override OzGPC_ButtonWithProgress CreateButton_Repair(OzProductSoftware productInstalled)
    {
      // Returning null leaves the repair action out of the big-button layout.
      return null;
    }

    /// <summary>
    /// Do not create button.
    /// </summary>
    protected override OzGPC_Button CreateButton_Uninstall(OzProductSoftware productInstalled)
    {
      // With null here, the uninstall slot in the shared layout receives null.
      return null;
    }
  }
}
