using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  ///   Defines an Event Args class which holds a PDU object.
  /// </summary>
  public class OzPDUArgs : EventArgs
  {
    /// <summary>
    /// Held as an object so a layer can pass a PDU of any type it uses.
    /// </summary>
    public object PDU { get; private set; }

    public OzPDUArgs(object pdu)
    {
      PDU = pdu;
    }
  }

  /// <summary>
  /// Defines a PDU (protocol data unit) of a protocol like SMPP (Short Message Peer-to-Peer), SMGP (Short Message Gateway Protocols), CMPP(China Mobile Peer to Peer Protocols).
  /// </summary>
  [Serializable]
  [DataContract(Name = "OzPDU", Namespace = "Ozeki")]
  public class OzPDU : OzManagedItem
  {
    /// <summary>
    /// Free slot for caller data; it is never read here.
    /// </summary>
    public object Tag;

    byte[] _bytes;

    /// <summary>
    /// Gets or sets the bytes.
    /// </summary>
    /// <value>The bytes.</value>
    public virtual byte[] Bytes
    {
      get
      {
        // A null or missing byte array reads back as an empty array, so callers never get null
        // from this getter.
        return _bytes ?? (_bytes = new byte[0]);
      }
      set
      {
        _bytes = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OzPDU"/> class.
    /// </summary>
    public OzPDU()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OzPDU"/> class.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    public OzPDU(byte[] bytes)
    {
      Bytes = bytes;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Always formats from Bytes, which the getter guarantees is not null.
      return CyneTraStrings.ByteArrayToString(Bytes);
    }
  }

  /// <summary>
  /// <para>
  /// Defines a class for applications where the PDU containes 
  /// string and binary data.</para>
  /// <para>
  /// The PDU is built from a string. This string is converted 
  /// or encoded to a byte array.</para>
  /// <para>
  /// The byte array is converted or decoded to a string.</para>
  /// <para>
  /// <see cref="Bytes"/> property contains the binary PDU and 
  /// <see cref="Str"/> contains its string representation.</para>
  /// </summary>
  [DataContract(Name = "OzPDUString", Namespace = "Ozeki")]
  public class OzPDUString : OzPDU
  {
    /// <summary>
    /// String representation of the PDU.
    /// </summary>
    string _str;

    /// <summary>
    /// Gets or sets the binary PDU.
    /// </summary>
    /// <value>The binary PDU.</value>
    public override byte[] Bytes
    {
      get
      {
        return base.Bytes;
      }
      set
      {
        // Setting Bytes directly leaves Str unchanged, so the two can stop matching after this
        // setter is used.
        base.Bytes = value;
      }
    }

    /// <summary>
    /// Gets or sets the string.
    /// </summary>
    /// <value>The string.</value>
    [DataMember]
    public string Str
    {
      get
      {
        return _str;
      }
      set
      {
        _str = value;
        // The string is the source here: Bytes is always regenerated from it.
        Bytes = CyneTraStrings.GetBytesIter(_str);
      }
    }

    /// <summary>
    ///   Initializes a new instance 
    ///   of the OzPDUString class.
    /// </summary>
    public OzPDUString()
    {
    }

    /// <summary>
    ///   Initializes a new instance 
    ///   of the OzPDUString class.
    /// </summary>
    public OzPDUString(byte[] bytes, int length)
    {
      Bytes = bytes;
      // Only the first length bytes are decoded, but the whole array is kept in Bytes.
      _str = CyneTraStrings.GetStringIter(bytes, length);
    }


    /// <summary>
    ///   Initializes a new instance 
    ///   of the OzPDUString class.
    /// </summary>
    public OzPDUString(byte[] bytes)
      : this(bytes, bytes.Length)
    {
    }

    /// <summary>
    ///   Initializes a new instance 
    ///   of the OzPDUString class.
    /// </summary>
    public OzPDUString(string s)
    {
      Str = s;
    }

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Returns the string form, which can be null if the object was built from nothing.
      return _str;
    }

  }

}
