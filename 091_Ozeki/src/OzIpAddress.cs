using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.Serialization;

namespace Ozeki;

/// <summary>
/// Class for representing IP addresses
/// </summary>
[OzA_SQLTable("ozipaddress")]
[OzA_NiceTypeName("IP Address", Plural = "IP Addresses")]
[OzA_Icon("ClusterIP_top_menu.png")]
[DataContract(Name = "OzIpAddress", Namespace = "Ozeki")]
[OzA_FormHeader(ButtonType = OzButtonSet.Ok,
  DisplayStyle = OzFormStyle.FullFormWithoutHeader,
  DescriptionLabel = "Please enter the IP address details. Set the IP address, the subnet mask, the gateway address, and the DNS servers.")]
public class OzIpAddress : OzManagedItemWithName
{
  /// <summary>
  /// Returns the IP address
  /// </summary>
  [OzA_ComboOption]
  public override string Name
  {
    get
    {
      return IPAddress;
    }
  }

  /// <summary>
  /// Gets the or sets the create date of the ow.
  /// </summary>
  /// <value>The create date.</value>
  [OzA_SQLColumn("datecreated", DataType = OzDataType.DateTime)]
  [DataMember]
  public DateTime CreateDate { get; set; } = default(DateTime);

  /// <summary>
  /// Gets the or sets the i p.
  /// </summary>
  /// <value>The Ip.</value>
  public IPAddress IP
  {
    get
    {
      // Parses on every read and keeps no cached IPAddress, so an empty or malformed stored string
      // throws FormatException here.
      return System.Net.IPAddress.Parse(_ip);
    }

    set
    {
      // Goes through the string property, so the change check and the "IP" notification run the
      // same way as for text input.
      IPAddress = value.ToString();
    }
  }

  string _ip;

  /// <summary>
  /// The IP address
  /// </summary>
  [OzA_Form("IP", Type = typeof(OzGPC_TextBox),
    Label = "IP", GroupBox = "IP Address", TabPage = "General")]
  [OzA_List("IP")]
  [OzA_SQLColumn("ip", DataType = OzDataType.Varchar255)]
  [DataMember(Name = "Ip")]
  public string IPAddress
  {
    get
    {
      return _ip;
    }
    set
    {
      if (_ip != value)
      {
        _ip = value;
        // Raises "IP" rather than the member's own name, and the same notification covers both IP
        // and IPAddress.
        CallOnPropertyChanged("IP");
      }
    }
  }


  public enum IPType : byte
  {
    [OzA_NiceTypeName("Static")]
    Static,

    [OzA_NiceTypeName("DHCP")]
    DHCP
  }

  /// <summary>
  /// The type of the Internet Protocol (IP) address has
  /// </summary>
  public AddressFamily AddressFamily;
  public IPType AddressSource;

  int _prefixLength = 0;

  /// <summary>
  /// The subnet mask
  /// </summary>
  [OzA_Form("Netmask", Type = typeof(OzGPC_TextBox), Label = "Netmask", GroupBox = "IP Address", TabPage = "General")]
  [DataMember(Name = "Netmask")]
  [OzA_SQLColumn("netmask", DataType = OzDataType.Varchar40)]
  [OzA_List("Netmask")]
  public string SubnetMask
  {
    get
    {
      // The mask text is built for IPv4 only, so a prefix above 32 (allowed for IPv6 by the 0..128
      // validator) is shown as 0.0.0.0.
      if (_prefixLength < 0 || _prefixLength > 32)
      {
        return "0.0.0.0";
      }

      try
      {
        return PrefixLengthToSubnetMask((byte)_prefixLength, AddressFamily.InterNetwork).ToString();
      }
      catch (Exception)
      {
        return "0.0.0.0";
      }
    }

    set
    {
      int newPrefixLength = SubnetMaskToPrefixLength(System.Net.IPAddress.Parse(value));
      // A mask that comes down to the current prefix raises no change event, because only the
      // prefix length is stored.
      if (_prefixLength != newPrefixLength)
      {
        _prefixLength = newPrefixLength;
        CallOnPropertyChanged("Netmask");
        CallOnPropertyChanged("PrefixLength");
      }
    }
  }

  /// <summary>
  /// Converts a prefix (integer) to a subnet mask address.
  /// </summary>
  /// <param name="prefixLength">The integer representation of the prefix.</param>
  /// <returns>A new <see cref="IPAddress"/> instance.</returns>
  public static IPAddress PrefixLengthToSubnetMask(byte prefixLength, AddressFamily family)
  {
    // The buffer is 16 bytes for any family other than InterNetwork. A prefix longer than the
    // buffer holds (over 32 for IPv4) indexes past its end and throws.
    Span<byte> address = family == AddressFamily.InterNetwork ? stackalloc byte[4] : stackalloc byte[16];
    address.Clear();

    for (int i = 0; i < prefixLength; i++)
    {
      int octet = i / 8;
      // Fills bits from the most significant bit of each octet. Example: i = 9 sets 0x40 in octet
      // 1.
      int mask = 128 >> i % 8;

      address[octet] |= (byte)mask;
    }

    return new IPAddress(address);
  }

  /// <summary>
  /// Converts a subnet mask address to a prefix (integer).
  /// </summary>
  /// <param name="subnetMask">A subnet mask.</param>
  /// <returns>The integer representation of the subnet mask.</returns>
  /// <exception cref="ArgumentNullException"><paramref name="subnetMask"/> is <see langword="null"/>.</exception>
  public static int SubnetMaskToPrefixLength(IPAddress subnetMask)
  {
    ArgumentNullException.ThrowIfNull(subnetMask);

    byte[] bits = subnetMask.GetAddressBytes();

    int prefixLength = 0;
    foreach (byte bit in bits)
    {
      // Counts set bits only, so the result is 0..32 for IPv4 and 0..128 for IPv6.
      prefixLength += BitOperations.PopCount(bit);
    }

    return prefixLength;
  }

  /// <summary>
  /// The prefix length
  /// </summary>
  [OzA_List("PrefixLength", Label = "Prefix length")]
  [OzA_Form("PrefixLength", Type = typeof(OzGPC_NumberPickerInt), Label = "Subnet prefix length", GroupBox = "IP Address", TabPage = "General")]
  [OzA_Validator(typeof(OzValidator_IntInRange), Parameters = new object[] { 0, 128 })]
  [OzA_SQLColumn("prefix_length", DataType = OzDataType.Int)]
  [DataMember]
  public int PrefixLength
  {
    get
    {
      return _prefixLength;
    }

    set
    {
      // Takes any int without a range check. Values outside 0..32 only make SubnetMask read as
      // 0.0.0.0.
      if (_prefixLength != value)
      {
        _prefixLength = value;
        CallOnPropertyChanged("Netmask");
        CallOnPropertyChanged("PrefixLength");
      }
    }
  }

  /// <summary>
  /// IP address of the router 
  /// </summary>
  [OzA_Form("Gateway", Type = typeof(OzGPC_TextBox), Label = "Gateway", GroupBox = "IP Address", TabPage = "General")]
  [DataMember(Name = "Gateway")]
  [OzA_SQLColumn("gateway", DataType = OzDataType.Varchar255)]
  [OzA_List("Gateway")]
  public string DefaultGateway
  {
    get
    {
      return _gateway;
    }
    set
    {
      if (_gateway != value)
      {
        _gateway = value;
        CallOnPropertyChanged("Gateway");
      }
    }
  }

  string _gateway;

  /// <summary>
  /// The address of the primary DNS server
  /// </summary>
  [OzA_Form("DNS", Type = typeof(OzGPC_TextBox), Label = "DNS 1", GroupBox = "IP Address", TabPage = "General")]
  [OzA_SQLColumn("dns1", DataType = OzDataType.Varchar255)]
  [OzA_List("Dns")]
  public string Dns
  {
    get
    {
      // Reading through DNSAddresses creates an empty list first if none exists yet.
      if (DNSAddresses.Count > 0)
      {
        return _DNSAddresses[0];
      }

      return null;
    }
    set
    {
      // A null value is ignored, so the primary DNS cannot be cleared through this property.
      if (value == null)
      {
      }
      else
      {
        if (DNSAddresses.Count > 0)
        {
          _DNSAddresses[0] = value;
        }
        else
        {
          // With an empty list the value becomes element 0.
          _DNSAddresses.Add(value);
        }
        CallOnPropertyChanged("DNS");
      }
    }
  }

  /// <summary>
  /// The address of the alernative DNS server
  /// </summary>
  [OzA_Form("AlternativeDNS", Type = typeof(OzGPC_TextBox), Label = "DNS 2", GroupBox = "IP Address", TabPage = "General")]
  [OzA_SQLColumn("dns2", DataType = OzDataType.Varchar255)]
  [OzA_List("Alt DNS")]
  public string Altdns
  {
    get
    {
      if (DNSAddresses.Count > 1)
      {
        return _DNSAddresses[1];
      }

      return null;
    }
    set
    {
      if (value == null)
      {
      }
      else
      {
        // With fewer than two entries the value is appended. On an empty list this makes it the
        // primary DNS, not the alternative one.
        if (DNSAddresses.Count > 1)
        {
          _DNSAddresses[1] = value;
        }
        else
        {
          _DNSAddresses.Add(value);
        }
        CallOnPropertyChanged("AlternativeDNS");
      }
    }
  }

  private List<string> _DNSAddresses;

  /// <summary>
  /// Gets the or sets the dns addresses of the ow.
  /// </summary>
  /// <value>The DNS addresses.</value>
  [DataMember(Name = "DNS")]
  public List<string> DNSAddresses
  {
    get
    {
      // Creates the list through the setter, so the first read raises the "AlternativeDNS"
      // notification.
      return _DNSAddresses ?? (DNSAddresses = new List<string>());
    }

    set
    {
      _DNSAddresses = value;
      CallOnPropertyChanged("AlternativeDNS");
    }
  }
  /// <summary>
  /// Returns ip address
  /// </summary>
  /// <returns> ip address as string</returns>
  public override string ToString()
  {
    return IPAddress;
  }

  /// <summary>
  /// Serves as a hash function for a particular type.
  /// </summary>
  /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
  public override int GetHashCode()
  {
    // Equals compares address text while the hash comes from the base class, so objects that
    // compare equal can hash differently in dictionaries and sets.
    return base.GetHashCode();
  }

  /// <summary>
  /// Determines whether the specified object is equal to the current object.
  /// <see cref="Ozeki.OzIpAddress" /> is equal to object <see cref="System.Net.IPAddress" /> if their <see cref="System.Net.IPAddress.ToString()"/> is equal.
  /// </summary>
  /// <returns>Returns true if the specified object matches the current object; otherwise false.</returns>
  /// <param name="obj">Specified the Object object to compare with the current Object.</param>
  /// <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
  /// <seealso cref="System.Net.IPAddress"/>
  public override bool Equals(object obj)
  {
    if (obj is OzIpAddress)
    {
      // Compares the stored address text exactly, so two spellings of the same address are not
      // equal.
      return (obj as OzIpAddress).IPAddress == this.IPAddress;
    }
    else if (obj is IPAddress)
    {
      return (obj as IPAddress).ToString() == this.IPAddress;
    }
    else if (obj is string)
    {
      return obj as string == this.IPAddress;
    }

    return false;
  }


  /// <summary>
  /// Initializes a new instance of the <see cref="OzIpAddress" /> class.
  /// </summary>
  public OzIpAddress()
    : this(string.Empty, 0, string.Empty, string.Empty, string.Empty)
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OzIpAddress"/> class.
  /// </summary>
  /// <param name="ip">IP address.</param>
  /// <param name="prefixlength">Subnet prefix length.</param>
  /// <param name="gw">IP address of the gateway.</param>
  /// <param name="dns">IP address of the primary DNS server.</param>
  /// <param name="altdns">IP address of the alternative Altdns server.</param>
  public OzIpAddress(string ip, int prefixlength, string gw, string dns, string altdns)
  {
    // Fields are assigned directly, so construction raises no property-change events for these
    // values.
    _ip = ip;
    _prefixLength = prefixlength;
    _gateway = gw;
    // Goes through the setters, which ignore null and append to the list in order, so dns becomes
    // entry 0 and altdns entry 1.
    Dns = dns;
    Altdns = altdns;
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OzIpAddress"/> class.
  /// </summary>
  /// <param name="address">The IP address.</param>
  public OzIpAddress(byte[] address)
  {
    IPAddress = new IPAddress(address).ToString();
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OzIpAddress"/> class.
  /// </summary>
  /// <param name="ip">The  Internet Protocol (IP) address.</param>
  public OzIpAddress(IPAddress ip)
  {
    IPAddress = ip.ToString();
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OzIpAddress"/> class.
  /// </summary>
  /// <param name="ip">The string which contains the IP address.</param>
  public OzIpAddress(string ip)
  {
    IPAddress = ip;
  }

  protected override void InitLoadedOrCreated(OzCreateAction createAction)
  {
    if (createAction == OzCreateAction.Created)
    {
      // A newly created item always starts with a fresh DNS list, replacing whatever the
      // constructor may have added.
      _DNSAddresses = new List<string>();
    }

    // A loaded item may have no serialized DNS list. This keeps later indexing from failing on
    // null.
    if (_DNSAddresses == null)
    {
      _DNSAddresses = new List<string>();
    }

    // Keeps the stored creation date of a loaded item and stamps only items that have none.
    if (CreateDate == default(DateTime))
    {
      CreateDate = OzDateTime.Now;
    }

    base.InitLoadedOrCreated(createAction);
  }
}
