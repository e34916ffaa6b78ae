/*
 * Stacks a button above a thin progress bar in one vertical list, for actions whose work continues
 * after the click. The bar starts hidden. Derived classes override Button_OnClick and drive the
 * bar through InitProgressBar, SetProgressBarMax, SetProgressBarValue and HideProgressBar. Dispose
 * releases both child controls and nulls them, after which the helpers return early on their null
 * checks.
 */
using System;
using Ozeki.Ext.Services.Base;

namespace Ozeki
{
  public class OzGPC_ButtonWithProgress : OzGPC_List
  {
    protected readonly string OriginalButtonClass;

    protected OzGPC_Button Button;

    protected OzGPC_Progress Progress;

    public OzGPC_ButtonWithProgress(string label)
      :this(label, "OzBlueControlButton OzControlButton")
    {
    }


    public OzGPC_ButtonWithProgress(string label, string htmlClass)
    {
      Orientation = OzListItemType.Vertical;
      ItemDistance = "3px";
      OriginalButtonClass = htmlClass;
      createButton(label, htmlClass);
      createProgressBar();
      // The button is added before the bar, so with vertical orientation the bar sits 3px below
      // the button.
      AddItems(Button, Progress);
    }

    public void AddClassToButton(string htmlClass)
    {
      if (Button == null || Button.IsDisposed)
        return;
      Button.AddClass(htmlClass);
    }

    public void RemoveClassFromButton(string htmlClass)
    {
      if (Button == null || Button.IsDisposed)
        return;
      Button.RemoveClass(htmlClass);
    }

    #region Button

    private void createButton(string label, string style)
    {
      Button = new OzGPC_Button(label);
      Button.Class = style;
      // Clicks go to the virtual Button_OnClick, so subclasses react without wiring the event
      // again.
      Button.JS.OnClick += Button_OnClick;
    }

    virtual protected void Button_OnClick(object sender, OzAjaxUpdateArgs e)
    {
    }

    protected void ButtonEnabled(bool isEnabeled)
    {
      // Returns without a refresh when the state already matches, so repeated calls cause no
      // redraw.
      if (Button == null || Button.Enabled == isEnabeled)
        return;
      Button.Enabled = isEnabeled;
      Button.Refresh();
    }
    #endregion

    #region Progressbar
    private void createProgressBar()
    {
      Progress = new OzGPC_Progress(100);
      Progress.ProgressColor = "#156cc2";
      Progress.ProgressBackgroundColor = "#dedede";
      Progress.CSS.Box.Visibility = BoxVisibility.Hidden;
      // Setting Display None as well as Visibility Hidden takes the 5px bar out of the layout
      // entirely, instead of leaving an empty gap under the button.
      Progress.CSS.Box.Display = BoxDisplay.None;
      Progress.CSS.Box.Width = "100%";
      Progress.CSS.Box.Height = "5px";
      Progress.CSSUpdate();
    }

    protected void SetProgressBarValue(int value)
    {
      if (Progress == null)
        return;
      Progress.Progress = value;
      Progress.Refresh();
    }

    protected void SetProgressBarMax(int max)
    {
      if (Progress == null)
        return;
      Progress.Max = max;
      Progress.Refresh();
    }

    protected void InitProgressBar()
    {
      if (Progress == null)
        return;
      // Resets to zero before showing the bar, so a retried run does not start from the previous
      // value.
      Progress.Progress = 0;
      Progress.CSS.Box.Visibility = BoxVisibility.Visible;
      Progress.CSS.Box.Display = BoxDisplay.Block;
      Progress.CSSUpdate();
      Progress.Refresh();
    }

    protected void HideProgressBar()
    {
      if (Progress == null)
        return;
      
      Progress.CSS.Box.Visibility = BoxVisibility.Hidden;
      Progress.CSS.Box.Display = BoxDisplay.None;
      Progress.CSSUpdate();
      Progress.Refresh();
    }

    #endregion

    public override void Dispose()
    {
      if (IsDisposed)
        return;
      lock (SYNC)
      {
        // The second check inside the lock stops two concurrent Dispose calls from both disposing
        // the children.
        if (IsDisposed)
          return;
        if (Button != null)
        {
          Button.Dispose();
          Button = null;
        }
        if (Progress != null)
        {
          Progress.Dispose();
          Progress = null;
        }
        base.Dispose();
      }
    }
  }
}
