using System;

namespace Ozeki
{
    #region OzA_DoNotCapture

    /// <summary>
    /// Marker with no data, for classes, structs, constructors and methods.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotCaptureVariablesAttribute : Attribute
    {
    }

    /// <summary>
    /// Marker also allowed on fields; Inherited = true passes it to subclasses.
    /// </summary>
    [Serializable]
    [DoNotPruneAttribute]
    [DoNotObfuscateAttribute]
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public sealed class DoNotCaptureAttribute : Attribute
    {
    }

    #endregion

    #region OzA_DoNotSealType

    /// <summary>
    /// Decorating a type with DoNotSealTypeAttribute inhibits the compiler from sealing
    /// the class when applying optimizations.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotSealTypeAttribute : Attribute
    {
    }

    #endregion

    #region OzA_ReportException


    [Serializable]
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReportExceptionAttribute : Attribute
    {
    }

    #endregion

    #region OzA_ReportUsage

    /// <summary>
    /// The feature name is accepted but not stored.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public class ReportUsageAttribute : Attribute
    {
        public ReportUsageAttribute()
        {
        }

        public ReportUsageAttribute(String featureName)
        {
        }
    }

    #endregion
    
    #region OzA_ObfuscateControlFlow

    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ObfuscateControlFlowAttribute : Attribute
    {
    }

    #endregion

    #region OzA_DoNotObfuscateControlFlow

    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotObfuscateControlFlowAttribute : Attribute
    {
    }
    #endregion

    #region OzA_EncodeStringsAttribute

    /// <summary>
    /// Explicit or implicit decoration of a method, type, or enum with the EncodeStringsAttribute
    /// gives a hint to obfuscators that they should automatically encode all strings within decorated
    /// elements.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class EncodeStringsAttribute : Attribute
    {
    }

    #endregion
}
