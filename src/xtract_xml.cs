using System.Xml.Serialization;
using Microsoft.Win32;
using System.Xml.Schema;
using Ionic.Zlib;
using Mono.Options;
using System.Security.Cryptography;

namespace Xtract
{
    public enum ActivationType { HCD, CID, ETD, ETCID, ETHCD, ALL, NONE };
    public enum InstrumentType { ITMS, FTMS, ALL, NONE };
    /// <summary>
    /// Unlike the activation and instrument enums, this one has no ALL member.
    /// </summary>
    public enum SpectrumType { MS1, MS2, MS3, NONE };
    /// <summary>
    /// Casting from SpectrumType works for MS1 to MS3 only; SpectrumType.NONE (3) becomes MGF.
    /// </summary>
    public enum ExtensionType { MS1, MS2, MS3, MGF, PFD, NONE };
}
