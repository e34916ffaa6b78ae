/*
 * Gathers the client-side events of one owner control. ProcessOnClientAction reads the "ca"
 * request parameter, wraps the request in OzAjaxUpdateArgs and calls the matching CallOn method,
 * which raises the event with the owner as sender. Click is the exception: the owner's CallOnClick
 * runs first and can cancel it. A script object bound to the owner is created on first use.
 * Dispose releases both the script and the owner.
 */
using System;

namespace Ozeki
{
    public class OzGPC_JSEvents : IDisposable
    {
        public OzGPC_JSEvents(OzGPC owner)
        {
            // The owner is the sender of every raised event and the owner of the lazily created
            // script.
            _owner = owner;
        }

        /// <summary>
        /// After Dispose, _owner is null, so reading this property again would build a new script
        /// with a null owner.
        /// </summary>
        public OzJavaScript Script
        {
            get
            {
                if (_script == null)
                {
                    _script = new OzJavaScript(_owner);
                }
                return _script;
            }
            private set
            {
                _script = value;
            }
        }

        /// <summary>
        /// Creates the script object on the first call if needed, then delegates to it.
        /// </summary>
        public OzScript InitScript(OzScriptType type, string jsFunction = null)
        {
            return Script.InitScript(type, jsFunction);
        }

        #region javascript

        public void ProcessOnClientAction(OzHttpRequestParams ozRequest)
        {
            // A single args object is built per request and handed to whichever event matches.
            var args = new OzAjaxUpdateArgs(ozRequest);

            // Matching is exact and case-sensitive; an action name not listed falls to default and
            // raises nothing.
            switch (ozRequest.RequestParamList["ca"])
            {
                case "OnMouseEnter":
                    CallOnMouseEnter(args);
                    break;
                case "OnMouseLeave":
                    CallOnMouseLeave(args);
                    break;
                case "OnMouseDown":
                    CallOnMouseDown(args);
                    break;
                case "OnClick":
                    CallOnClick(args);
                    break;
                case "OnDoubleClick":
                    CallOnDoubleClick(args);
                    break;
                case "OnMouseUp":
                    CallOnMouseUp(args);
                    break;
                case "OnMouseOver":
                    CallOnMouseOver(args);
                    break;
                case "OnMouseOut":
                    CallOnMouseOut(args);
                    break;
                case "OnKeyUp":
                    CallOnKeyUp(args);
                    break;
                case "OnFocusOut":
                    CallOnFocusOut(args);
                    break;
                case "OnChange":
                    CallOnChange(args);
                    break;
                case "OnBlur":
                    CallOnBlur(args);
                    break;
                case "OnContextMenu":
                    CallOnContextMenu(args);
                    break;
                case "OnInput":
                    CallOnInput(args);
                    break;
                default:
                    break;
            }

        }


        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra
        /// OnMouseEnter (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseEnter;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra
        /// OnMouseLeave (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseLeave;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra
        /// OnMouseDown (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseDown;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra
        /// OnClick (volt)
        /// </summary>
        private event EventHandler<OzAjaxUpdateArgs>
            innerOnClick;

        /// <summary>
        /// The custom accessors store handlers in the private innerOnClick, which only CallOnClick
        /// raises, after the owner has had its say.
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs> OnClick
        {
            add
            {
                innerOnClick += value;
            }
            remove
            {
                innerOnClick -= value;
            }
        }

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnDoubleClick 
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnDoubleClick;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnMouseUp
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseUp;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnMouseOver (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseOver;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        ///  OnMouseOut (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnMouseOut;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnKeyUp (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnKeyUp;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnFocusOut (volt)
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnFocusOut;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnChange
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnChange;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        ///  OnBlur 
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnBlur;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        /// OnContextMenu
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnContextMenu;

        /// <summary>
        /// Vonatkozik (page)-re,(grid)-re (control)-ra:
        ///  OnInput
        /// </summary>
        public event EventHandler<OzAjaxUpdateArgs>
            OnInput;
        /// <summary>
        /// OnMouseEnter 
        /// </summary>
        public void CallOnMouseEnter(OzAjaxUpdateArgs e)
        {
            // Unlike the other CallOn methods, this one is not virtual, so subclasses cannot
            // override mouse-enter handling.
            OnMouseEnter.Raise(_owner, e);
        }

        /// <summary>
        /// OnMouseLeave
        /// </summary>
        public virtual void CallOnMouseLeave(OzAjaxUpdateArgs e)
        {
            OnMouseLeave.Raise(_owner, e);
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        public virtual void CallOnMouseDown(OzAjaxUpdateArgs e)
        {
            OnMouseDown.Raise(_owner, e);
        }

        public virtual void CallOnClick(OzAjaxUpdateArgs e)
        {
            // The owner decides first; returning Kill cancels the click and no subscriber is
            // raised.
            if (_owner.CallOnClick(e) == OzEventPropagation.Kill)
                return;
            innerOnClick.Raise(_owner, e);
        }

        /// <summary>
        /// OnDoubleClick
        /// </summary>
        public virtual void CallOnDoubleClick(OzAjaxUpdateArgs e)
        {
            OnDoubleClick.Raise(_owner, e);
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        public virtual void CallOnMouseUp(OzAjaxUpdateArgs e)
        {
            OnMouseUp.Raise(_owner, e);
        }

        /// <summary>
        /// OnMouseOver
        /// </summary>
        public virtual void CallOnMouseOver(OzAjaxUpdateArgs e)
        {
            OnMouseOver.Raise(_owner, e);
        }

        /// <summary>
        /// OnMouseOut
        /// </summary>
        public virtual void CallOnMouseOut(OzAjaxUpdateArgs e)
        {
            OnMouseOut.Raise(_owner, e);
        }

        /// <summary>
        /// OnKeyUp
        /// </summary>
        public virtual void CallOnKeyUp(OzAjaxUpdateArgs e)
        {
            OnKeyUp.Raise(_owner, e);
        }

        /// <summary>
        /// Each CallOn method can also be called directly, which raises the event without going
        /// through ProcessOnClientAction.
        /// </summary>
        public virtual void CallOnFocusOut(OzAjaxUpdateArgs e)
        {
            OnFocusOut.Raise(_owner, e);
        }

        public virtual void CallOnChange(OzAjaxUpdateArgs e)
        {
            OnChange.Raise(_owner, e);
        }

        public virtual void CallOnBlur(OzAjaxUpdateArgs e)
        {
            OnBlur.Raise(_owner, e);
        }

        public virtual void CallOnContextMenu(OzAjaxUpdateArgs e)
        {
            OnContextMenu.Raise(_owner, e);
        }

        public virtual void CallOnInput(OzAjaxUpdateArgs e)
        {
            OnInput.Raise(_owner, e);
        }

        /// <summary>
        /// Event subscriptions are not removed. Events raised after Dispose would pass a null
        /// sender.
        /// </summary>
        public virtual void Dispose()
        {
            DisposeScript();

            _owner = null;
        }

        #endregion

        #region additional properties

        /// <summary>
        /// Disposes the script only if it was created. A second call finds _script null and
        /// returns.
        /// </summary>
        private void DisposeScript()
        {
            if (_script == null)
                return;

            _script.Dispose();
            _script = null;
        }

        #endregion

        #region private fields

        /// <summary>
        /// Set by the constructor and cleared by Dispose.
        /// </summary>
        private OzGPC _owner;
        private OzJavaScript _script;

        private static int _onClickValue;

        #endregion
    }
}
