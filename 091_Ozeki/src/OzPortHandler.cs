using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;


namespace Ozeki
{
  [OzA_NiceTypeName("Used port number")]
  public class OzPortHandler : OzManagedItem
  {
    object Owner;

    /// <summary>
    /// Owner name
    /// </summary>
    [OzA_List("Owner name")]
    public string OwnerName
    {
      get
      {
        if (Owner == null)
        {
          return string.Empty;
        }

        // Protocol owners are matched before named items, so an owner that is both gets its
        // protocol Description.
        if (Owner is OzP)
        {
          return (Owner as OzP).Description;
        }
        else if (Owner is OzManagedItemWithName)
        {
          return (Owner as OzManagedItemWithName).Name;
        }
        else
        {
          // Other owner types fall back to the display name of their type.
          return OzA_NiceTypeName.GetName(Owner);
        }
      }
    }

    /// <summary>
    /// Owner description (to be displayed in F4 managers)
    /// </summary>
    [OzA_List("Owner description")]
    public string Description
    {
      get
      {
        if (Owner == null)
        {
          return string.Empty;
        }

        if (Owner is OzP)
        {
          return (Owner as OzP).RecursiveDescription;
        }
        else if (Owner is OzManagedItemWithName)
        {
          return (Owner as OzManagedItemWithName).EntityDescription.Description;
        }
        else
        {
          // Uses the type's OzA_Description attribute when there is one, and prefixes it to the
          // owner's text.
          string description = GetDescription(Owner.GetType());
          if (!string.IsNullOrEmpty(description))
          {
            return description + ": " + Owner.ToString();
          }
          else
          {
            return Owner.ToString();
          }
        }

      }
    }

    /// <summary>
    /// Gets the description of the specified entity
    /// </summary>
    /// <param name="type">The entity to get the description of</param>
    /// <returns>The description of the entity</returns>
    public static string GetDescription(Type type)
    {
      if (type == null)
      {
        return string.Empty;
      }

      OzA_Description attr = OzReflection.GetCustomAttribute<OzA_Description>(type);
      if (attr == null)
      {
        return string.Empty;
      }
      else
      {
        return attr.Description;
      }
    }

    /// <summary>
    /// The port number
    /// </summary>
    [OzA_List("Port")]
    public int Port { get; set; }

    public ProtocolType Transport { get; set; }

    /// <summary>
    /// The type of the process
    /// </summary>
    [OzA_List("Process type")]
    public OzPortHandlerType Type { get; set; }

    public OzPortHandler()
    {
    }

    /// <summary>
    /// Creates a new instance of OzPortHandler, for holding the information about used ports
    /// </summary>
    /// <param name="transport">The transport protocol, like UDP or TCP.</param>
    /// <param name="owner">The owner of the port.</param>
    /// <param name="port">The used ip port.</param>
    public OzPortHandler(object owner, ProtocolType transport, int port)
    {
      Port = port;
      Transport = transport;
      Owner = owner;
      // Every handler built through this constructor starts as a server port. RegisterClientPort
      // overrides this afterwards.
      Type = OzPortHandlerType.Server;
    }

  }
}
