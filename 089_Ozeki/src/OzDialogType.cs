/*
 * Dialog kinds stored as int, with Null as zero and so the default.
 */
namespace Ozeki;

public enum OzDialogType
{
    [OzA_NiceTypeName("Null")]
    Null = 0,

    [OzA_NiceTypeName("Info")]
    Info = 1,

    [OzA_NiceTypeName("Warning")]
    Warning = 2,

    [OzA_NiceTypeName("Error")]
    Error = 3
}
