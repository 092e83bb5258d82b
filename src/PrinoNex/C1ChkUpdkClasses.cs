/*
 * Declares integer-backed enumerations of choices and flags. Changing a value, or reordering
 * members that have no explicit value, changes the numbers these enums carry.
 */
using System;
using System.IO;

namespace PrinoNex
{
    /// <summary>
    /// With no explicit values, HGlobal is 0 and CoTaskMem is 1.
    /// </summary>
    internal enum AllocMethod
    {
        HGlobal, CoTaskMem
    };

    /// <summary>
    /// Numbering starts at 1, so Catalog is 2 and Cert is 5.
    /// </summary>
    internal enum UnionChoice
    {
        File = 1, 
        Catalog,
        Blob,
        Signer,
        Cert,
    };

    internal enum UiChoice
    {
        All = 1, 
        NoUI,
        NoBad,
        NoGood
    };

    internal enum RevocationCheckFlags
    {
        None = 0, WholeChain,
    };

    /// <summary>
    /// The values run from 0 to 4 rather than being single bits, so AutoCache (3) equals Verify |
    /// Close.
    /// </summary>
    [System.FlagsAttribute]
    internal enum StateAction : int
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    /// <summary>
    /// Each member is a distinct bit, so members can be combined with |.
    /// </summary>
    [System.FlagsAttribute]
    internal enum TrustProviderFlags : int
    {
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    }

    [System.FlagsAttribute]
    internal enum UIContext : int
    {
        Execute = 0,
        Install = 1,
    }
}
