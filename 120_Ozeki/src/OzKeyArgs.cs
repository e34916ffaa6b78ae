/*
 * Event arguments bundling a keyboard hook event kind, its virtual key code and an input string,
 * all filled in by the constructor.
 */
using System;

namespace Ozeki
{
    public class OzKeyArgs : EventArgs
    {
        public OzKeyboardHook.OzKeyEvent KeyEvent;
        public string Input;
        public uint VkCode; // virtual key code

        public OzKeyArgs(OzKeyboardHook.OzKeyEvent keyEvent, uint vkCode, string input)
        {
            Input = input;
            KeyEvent = keyEvent;
            VkCode = vkCode;
        }
    }
}
