using System.Collections.Generic;

namespace Xtract
{
    /// <summary>
    /// A mass spectrum: its peaks as parallel lists of m/z and intensity.
    /// </summary>
    public class MS
    {
        public List<double> masses = new List<double>();
        public List<double> intensities = new List<double>();
    }

    /// <summary>
    /// A scan as the parsers read it. The NONE types and the zero charges and m/z mean "not read
    /// yet", which the parsers check before they set a default.
    /// </summary>
    public class TandemMS : MS
    {
        public int scanNo = 0;
        public SpectrumType spectrumType = SpectrumType.NONE;
        public int precursorScan = -1;
        public ActivationType activationType = ActivationType.NONE;
        public InstrumentType instrumentType = InstrumentType.NONE;
        public bool polarity = true;
        public bool is_centroid = false;
        public double retentionTime = 0;
        public int lowerCharge = 0;
        public int upperCharge = 0;
        public double monoIsotopicMz = 0;
        public double activationCenter = 0;
        public string extraInfo = "";
        public double ionInjectionTime = 0;
    }
}
