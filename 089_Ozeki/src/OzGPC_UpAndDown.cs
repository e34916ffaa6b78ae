/*
 * Two 11-pixel arrow boxes placed in a list, each showing part of one icon sprite through a
 * background offset. A click on either box stops propagation and raises OnChange with the Up or
 * Down direction. Dispose detaches both click handlers, disposes the boxes and clears the
 * references before the base list is disposed.
 */
using System;

namespace Ozeki
{
    public class OzArrowArgs : EventArgs
    {
        public enum UpAndDown : byte
        {
            [OzA_NiceTypeName("Up")] Up,
            [OzA_NiceTypeName("Down")] Down
        }
        public UpAndDown Direction { get; private set; }
        public OzArrowArgs(UpAndDown direction)
        {
            Direction = direction;
        }
    }
    public class OzGPC_UpAndDown : OzGPC_List
    {
        public OzGPC_Container Up { get; set;}
        public OzGPC_Container Down { get; set;}
        public event EventHandler<OzArrowArgs> OnChange;

        /// <summary>
        /// The orientation defaults to vertical, so the arrows stack; ItemDistance "0" is set
        /// before the boxes are added.
        /// </summary>
        public OzGPC_UpAndDown(OzListItemType type = OzListItemType.Vertical)
        {
            Orientation = type;
            ItemDistance = "0";

            Up = new OzGPC_Container();
            Up.CSS.Box.Width = "11px";
            Up.CSS.Box.Height = "11px";
            // Up and Down share one sprite: Up shifts it by -11px to show the lower 11px region,
            // and Down shows the top region at 0 0.
            Up.CSS.Background.Background = "url('UpAndDown/Images/UpAndDownIcons.png') 0 -11px";
            Up.CSSUpdate();
            // The script is initialised before its OnClick function is configured and the handler
            // is attached.
            Up.JS.Script.InitScript();
            Up.JS.Script.OnClick.Function.IsStopPropagation = true;
            Up.JS.OnClick += CallOnUp;
            
            Add(Up);


            Down = new OzGPC_Container();
            Down.CSS.Box.Width = "11px";
            Down.CSS.Box.Height = "11px";
            Down.CSS.Background.Background = "url('UpAndDown/Images/UpAndDownIcons.png') 0 0";
            Down.CSSUpdate();
            Down.JS.Script.InitScript();
            Down.JS.Script.OnClick.Function.IsStopPropagation = true;
            Down.JS.OnClick += CallOnDown;

            Add(Down);
        }

        /// <summary>
        /// Each click handler maps to a fixed direction and passes it to CallOnChange.
        /// </summary>
        private void CallOnDown(object sender, OzAjaxUpdateArgs e)
        {
            
            CallOnChange(OzArrowArgs.UpAndDown.Down);
        }

        private void CallOnChange(OzArrowArgs.UpAndDown arrow)
        {
            OnChange.Raise(this, new OzArrowArgs(arrow));
        }

        private void CallOnUp(object sender, OzAjaxUpdateArgs e)
        {
            CallOnChange(OzArrowArgs.UpAndDown.Up);
        }
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                // Handlers are detached before disposal. The JS null check covers a box whose
                // script is already gone.
                if (Up != null)
                {
                    if(Up.JS != null) Up.JS.OnClick -= CallOnUp;
                    Up.Dispose();
                    // Clearing the references leaves no disposed box reachable through Up or Down.
                    Up = null;
                }
                if (Down != null)
                {
                    if (Down.JS != null) Down.JS.OnClick -= CallOnDown;
                    Down.Dispose();
                    Down = null;
                }
                
                base.Dispose();
            }
        }

    }
}
