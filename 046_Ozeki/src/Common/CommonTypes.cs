using System;

namespace Ozeki.Common
{
  public class DisposableClass : IDisposable
  {
    /// <summary>
    /// The ID is the hash code as text, which is not guaranteed unique across instances.
    /// </summary>
    public DisposableClass()
    {
      ID = GetHashCode().ToString();
    }
    public string ID { get; private set; }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Override point: disposing is true from Dispose and false from the finalizer, where other
    /// managed objects must not be touched.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    // This object will be cleaned up by the Dispose method.
    // Therefore, you should call GC.SupressFinalize to
    // take this object off the finalization queue 
    // and prevent finalization code for this object
    // from executing a second time.
    ~DisposableClass()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(false) is optimal in terms of
      // redability and maintainability.
      Dispose(false);
    }
  }

  public class MediaException : SDKException
  {
    public MediaException(int errorCode, string message, Exception innerException = null) : base(errorCode, message, innerException)
    {
    }
  }

	public class SDKException : Exception
	{
		/// <summary>
		/// The message is prefixed with the code, e.g. "Error Code: 20001. Cannot create RTP
		/// transport".
		/// </summary>
		public SDKException(int errorCode, string message, Exception innerException = null) : base(string.Format("Error Code: {0}. {1}", errorCode, message), innerException)
		{
			ErrorCode = errorCode;
			HelpLink = "http://www.help.example/";
		}

		public int ErrorCode { get; private set; }
	}

  public class GenericEventArgs<T> : OzEventArgs<T>
  {
    public GenericEventArgs(T item) : base(item)
    {
    }

    /// <summary>
    /// Hides the base Item with a public getter and setter that forward to the base, so both views
    /// share one value.
    /// </summary>
    public T Item
    {
      get
      {
        return base.Item;
      }
      set
      {
        base.Item = value;
      }
    }
  }

}
