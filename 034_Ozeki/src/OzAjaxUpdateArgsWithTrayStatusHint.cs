/*
 * Pairs the click details of a status hint item with the hint itself, so a handler gets both in
 * one argument.
 */
using System;

namespace Ozeki
{
    public class OzAjaxUpdateArgsWithTrayStatusHint : EventArgs
    {
        public OzTrayStatusHint StatusHint;
        public OzAjaxUpdateArgs EventArgs;

        public OzAjaxUpdateArgsWithTrayStatusHint(OzAjaxUpdateArgs eventArgs, OzTrayStatusHint statusHint)
        {
            StatusHint = statusHint;
            EventArgs = eventArgs;
        }
    }
}
