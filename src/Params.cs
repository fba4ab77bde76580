using System.Collections.Generic;

namespace Xtract
{
    /// <summary>
    /// The run's settings, from the command-line options or the configuration file.
    /// </summary>
    public class Params
    {
        public bool cent = true;
        public bool mono = true;
        /// <summary>
        /// ALL holds every activation type in one file; NONE splits them.
        /// </summary>
        public ActivationType act = ActivationType.NONE;
        public int intensityDecimal = 1;
        public int mzDecimal = 5;
        public int lowerCharge = 2;
        public int upperCharge = 3;
        public HashSet<ExtensionType> exts = new HashSet<ExtensionType>();
        /// <summary>
        /// Empty: each output goes beside its input.
        /// </summary>
        public string outputDir = "";
        public List<string> inputs = new List<string>();
    }
}
