using System;
using System.Security.Cryptography;

namespace Ozeki
{
    /// <summary>
    /// Named input that reads its value from request parameters and can also be set directly.
    /// </summary>
    public interface IInput : IName
    {
        /// <summary>
        /// Tries to parses an object from the request params with the given name
        /// </summary>
        /// <param name="request">Http get-post-cookie-json parameters</param>
        /// <param name="sender">Who is asking this input?</param>
        /// <param name="from">From where the input is from 'get' or 'post'? </param>
        bool TryParse(OzHttpRequestParams request, object sender, string from, out object to);

        /// <summary>
        /// Sets the value without parsing; the accepted types are left to each implementation.
        /// </summary>
        void SetValue(object value);
    }

    /// <summary>
    /// Typed form of IInput that also raises an event when its value changes.
    /// </summary>
    public interface IInput<T> : IInput, IName, IValue<T>
    {
        event EventHandler<OzAjaxUpdateArgs_WithItemT<T>> OnInputValueChanged;
    }
}
