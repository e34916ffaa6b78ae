/*
 * Builds the SMS wall's control column: three image buttons for showing the welcome messages and
 * for starting and stopping message display, a row with a countdown to the next message, and a
 * fullscreen button for a given component. Each control is stored in a public property before it
 * is added, so the owning display can attach click handlers and drive the countdown afterwards.
 * The order of the Add calls is the order in which the controls appear in the vertical list.
 */
using Ozeki.Common;
using Ozeki.Ext.SMS;
using Ozeki.Gui;
using Ozeki.Gui.InspectorModels;
using System;

namespace Ozeki
{
    public class OzGPC_WelcomeButtons : OzGPC_List
    {
        /// <summary>
        /// These are set once while the constructor runs. OzGPC_WelcomeDisplay reads them to hook
        /// clicks and to enable or dim Start and Stop.
        /// </summary>
        public OzGPC_Button ShowWelcomeButton { get; private set; }
        public OzGPC_Button StartButton { get; private set; }
        public OzGPC_Button StopButton { get; private set; }
        public OzGPC_ButtonFullscreen FullscreenButton { get; private set; }
        public OzGPC_CounterLabel DisplayCounter { get; private set; }

        public OzGPC_WelcomeButtons(OzGPC ozgpcToFullscreen)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "5px";
            initCSS();

            Add(createWelcomeButton());
            Add(createStartButton());
            Add(createStopButton());
            // The counter row sits between Stop and Fullscreen. createCounterButton must run here
            // because it fills DisplayCounter, which the row wraps.
            Add(createCounterButton());
            Add(createFullscreenButton(ozgpcToFullscreen));
        }

        private OzGPC createWelcomeButton()
        {
            ShowWelcomeButton = new OzGPC_ButtonWithImage(
                image: "SMSWall_show.svg",
                label: "Show welcome",
                width: "20px",
                height: "20px"
                );
            ShowWelcomeButton.Class = "OzBlueControlButton OzControlButton";
            // Inline display with a right margin lets the three colored buttons sit side by side
            // when there is room.
            ShowWelcomeButton.CSS.Box.Display = BoxDisplay.Inline;
            ShowWelcomeButton.CSS.Box.MarginRight = "10px";
            ShowWelcomeButton.CSS.Box.MarginBottom = "5px";
            ShowWelcomeButton.CSSUpdate();
            return ShowWelcomeButton;
        }

        private OzGPC createStartButton()
        {
            StartButton = new OzGPC_ButtonWithImage(
                image: "SMSWall_start.svg",
                label: "Start",
                width: "20px",
                height: "20px"
                );
            StartButton.Class = "OzGreenControlButton OzControlButton";
            StartButton.CSS.Box.Display = BoxDisplay.Inline;
            StartButton.CSS.Box.MarginRight = "10px";
            StartButton.CSS.Box.MarginBottom = "5px";
            StartButton.CSSUpdate();
            return StartButton;
        }

        private OzGPC createStopButton()
        {
            StopButton = new OzGPC_ButtonWithImage(
                image: "SMSWall_stop.svg",
                label: "Stop",
                width: "20px",
                height: "20px");
            StopButton.Class = "OzRedControlButton OzControlButton";
            StopButton.CSS.Box.Display = BoxDisplay.Inline;
            StopButton.CSS.Box.MarginRight = "10px";
            StopButton.CSS.Box.MarginBottom = "5px";
            StopButton.CSSUpdate();
            return StopButton;
        }

        private OzGPC createFullscreenButton(OzGPC ozgpcToFullscreen)
        {
            FullscreenButton = new OzGPC_ButtonFullscreen(ozgpcToFullscreen, "Fullscreen");
            FullscreenButton.CSS.Box.Display = BoxDisplay.Inline_Block;
            // Floated right, so it lines up at the far edge rather than following the other
            // buttons.
            FullscreenButton.CSS.Box.Float = BoxFloat.Right;
            FullscreenButton.CSS.Box.MarginBottom = "5px";
            FullscreenButton.CSSUpdate();
            return FullscreenButton;
        }

        private OzGPC createCounterButton()
        {
            // The countdown length matches the display delay read from the SMS wall config at
            // construction. Later config changes reach it through Reconfigure in the display.
            Int32 delay = OzAppSMSWall.SMSWallConfig.DisplayConfig.DisplayDelay;
            // DisplayDelay is in seconds and one second is 10,000,000 ticks, so a delay of 5 gives
            // 50,000,000 ticks. The long literal keeps the multiplication in 64 bits.
            TimeSpan runningTimeSpan = new TimeSpan(delay * (1000 * 10000L));
            OzCounter counter = new OzCounter(runningTimeSpan);
            DisplayCounter = new OzGPC_CounterLabel(counter);
            DisplayCounter.CSS.Text.FontSize = "18px";
            DisplayCounter.CSSUpdate();

            // Returns the wrapping row rather than the label, so the caller adds the caption and
            // the counter together.
            return createCounter();
        }

        private OzGPC createCounter()
        {
            // The trailing HTML non-breaking space keeps a gap between the caption and the counter
            // value.
            OzGPC_Label nextMessage = new OzGPC_Label("Next message will be shown in:&nbsp;", "18px");
            OzGPC_List counterPanel = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                CSS = { Box = { Display = BoxDisplay.Inline_Flex } }
            };
            counterPanel.CSSUpdate();
            counterPanel.Add(nextMessage);
            counterPanel.Add(DisplayCounter);

            return counterPanel;
        }

        private void initCSS()
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Display = BoxDisplay.Block;
            this.CSSUpdate();
        }
    }
}
