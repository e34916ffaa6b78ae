/*
 * Summarises an extension as four strings: its ID, number, display type name and connection state.
 */
using Ozeki.Common;
using Ozeki.PBX;

namespace Ozeki.OzML.Models;

public class OzExtensionSummaryModel
{
    public string? Id { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Type { get; set; }
    public string? State { get; set; }

    public OzExtensionSummaryModel()
    {

    }

    public OzExtensionSummaryModel(IOzPbxExtensionWithNumber extension)
    {
        Id = extension.ID;
        PhoneNumber = extension.ExtensionID;
        // The cast throws InvalidCastException for an extension that is not an OzManagedItem.
        Type = ((OzManagedItem)extension).M.EntityDescription.NiceTypeName;
        State = extension.ConnectionState.ToString();
    }
}
