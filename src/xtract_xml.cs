/*
 * Command-line entry point that converts mzXML and mzML files into the spectrum output formats
 * chosen by the user. Main stops when the date in ConstantParams has passed, shows a warning or an
 * info message, then hands the arguments to Run. Run fills one Params object, either from a
 * key=value configuration file or from command-line switches, and adds MS1 and MS2 output when no
 * extension was chosen. It then expands each input into a list of XML files and runs an
 * MZXMLExtractor or MZMLExtractor on each file in turn. A failure on one file is reported and its
 * partial output dropped, and the loop goes on to the next file.
 */
using Mono.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Xtract
{
    public enum ActivationType { HCD, CID, ETD, ETCID, ETHCD, ALL, NONE };
    public enum InstrumentType { ITMS, FTMS, ALL, NONE };
    public enum SpectrumType { MS1, MS2, MS3, NONE };
    /// <summary>
    /// Each ExtensionType member has its own command-line switch, but a configuration file accepts
    /// only MS1, MS2, MGF and PFD.
    /// </summary>
    public enum ExtensionType { MS1, MS2, MS3, MGF, PFD, NONE };

    class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                // The exception is thrown and caught right here, so the date check only prints the
                // message and returns before Run is reached.
                if (DateTime.Now > ConstantParams.LICENSEEXPIREDATE)
                {
                    throw new LicenseExpiredException();
                }
            }
            catch (LicenseExpiredException e)
            {
                Utils.MyError(e.Message);
                return;
            }
            // The date has not passed at this point, so the difference is the time left; the
            // warning appears only when that is shorter than the warning interval.
            if (ConstantParams.LICENSEEXPIREDATE - DateTime.Now < ConstantParams.LICENSEEXPIREWARNINGINTERVAL)
            {
                Utils.MyWarning(ConstantParams.LICENSEEXPRIREWARNING);
            }
            else
            {
                Utils.MyInfo(ConstantParams.LICENSEEXPRIRENORMAL);
            }
            Run(args);
        }

        /// <summary>
        /// Reads the options or the configuration file, then extracts each input in turn.
        /// </summary>
        public static void Run(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(ConstantParams.INVALIDARG);
                return;
            }
            Params pars = new Params();
            // A single existing argument that is not .mzxml or .mzml is read as a configuration
            // file, while a lone XML file or a directory still goes through switch parsing,
            // because File.Exists is false for directories.
            if (args.Length == 1 && File.Exists(args[0]) && !IsXmlFile(args[0]))
            {
                try
                {
                    ReadConfiguration(args[0], pars);
                }
                catch (InvalidConfigurationException e)
                {
                    Utils.MyError(e.Message);
                    return;
                }
            }
            else
            {
                bool help = false;
                // Switches are applied in order, so the last one wins: with "-c -p" cent ends up
                // false. Bad -i, -m or -z values raise OptionException, which is caught below.
                OptionSet options = new OptionSet()
                {
                    { "a", ConstantParams.CMDAPROMPT, v => pars.act = ActivationType.ALL },
                    { "c", ConstantParams.CMDCPROMPT, v => pars.cent = true },
                    { "p", ConstantParams.CMDPPROMPT, v => pars.cent = false },
                    { "h", ConstantParams.CMDHPROMPT, v => pars.mono = false },
                    { "i=", ConstantParams.CMDIPROMPT, v => pars.intensityDecimal = ParseDecimal(v) },
                    { "m=", ConstantParams.CMDMPROMPT, v => pars.mzDecimal = ParseDecimal(v) },
                    { "z=", ConstantParams.CMDZPROMPT, v => { if (!SetCharge(v, pars)) throw new OptionException(ConstantParams.INVALIDARG, "z"); } },
                    { "ms", ConstantParams.CMDMSPROMPT, v => { pars.exts.Add(ExtensionType.MS1); pars.exts.Add(ExtensionType.MS2); } },
                    { "ms1", ConstantParams.CMDMS1PROMPT, v => pars.exts.Add(ExtensionType.MS1) },
                    { "ms2", ConstantParams.CMDMS2PROMPT, v => pars.exts.Add(ExtensionType.MS2) },
                    { "ms3", ConstantParams.CMDMS3PROMPT, v => pars.exts.Add(ExtensionType.MS3) },
                    { "pfd", ConstantParams.CMDPFDPROMPT, v => pars.exts.Add(ExtensionType.PFD) },
                    { "mgf", ConstantParams.CMDMGFPROMPT, v => pars.exts.Add(ExtensionType.MGF) },
                    { "o=", ConstantParams.CMDOPROMPT, v => pars.outputDir = v },
                    { "help", ConstantParams.CMDHELP, v => help = true },
                };
                try
                {
                    // Parse returns the arguments that matched no switch, and these become the
                    // inputs.
                    pars.inputs = options.Parse(args);
                }
                catch (OptionException)
                {
                    Console.WriteLine(ConstantParams.INVALIDARG);
                    return;
                }
                if (help)
                {
                    // Help is checked only after every switch has been parsed, and it returns
                    // before any extraction.
                    Console.WriteLine(ConstantParams.HELPINFO);
                    options.WriteOptionDescriptions(Console.Out);
                    return;
                }
            }
            // This default applies to both paths, when neither switches nor "extension" keys added
            // anything.
            if (pars.exts.Count == 0)
            {
                pars.exts.Add(ExtensionType.MS1);
                pars.exts.Add(ExtensionType.MS2);
            }

            List<string> xmlFiles = new List<string>();
            foreach (string input in pars.inputs)
            {
                if (Directory.Exists(input))
                {
                    // Only files directly inside the directory are listed, not files in
                    // subfolders, and they are sorted by path so the processing order is
                    // predictable.
                    string[] found = Directory.GetFiles(input).Where(IsXmlFile).OrderBy(f => f).ToArray();
                    if (found.Length == 0)
                    {
                        Utils.MyWarning(string.Format(ConstantParams.XMLNOEXISTSWARNING, input));
                    }
                    xmlFiles.AddRange(found);
                }
                else if (IsXmlFile(input))
                {
                    xmlFiles.Add(input);
                }
                else
                {
                    // A configuration file takes no more arguments.
                    Console.WriteLine(File.Exists(input) ? ConstantParams.INVALIDARGNUMERROR : ConstantParams.INVALIDARG);
                    return;
                }
            }

            foreach (string xmlFile in xmlFiles)
            {
                XmlExtractor extractor = null;
                try
                {
                    // The extension comparison ignores case, and any other XML file, meaning .mzml
                    // here, goes to the mzML extractor.
                    if (Path.GetExtension(xmlFile).ToLower() == ".mzxml")
                    {
                        extractor = new MZXMLExtractor(pars, xmlFile);
                    }
                    else
                    {
                        extractor = new MZMLExtractor(pars, xmlFile);
                    }
                    extractor.Extract();
                }
                catch (Exception e) when (e is InvalidXmlFileException || e is XmlException || e is IOException || e is ScanWriteException)
                {
                    // extractor is still null when its constructor threw, so Drop is called only
                    // on an extractor that was created. Exception types not listed in the filter
                    // are not caught and end the run.
                    Utils.MyError(e.Message);
                    if (extractor != null)
                    {
                        extractor.Drop();
                    }
                }
            }
        }

        static bool IsXmlFile(string path)
        {
            // Lower-casing lets ".mzXML" and ".MZML" match.
            string ext = Path.GetExtension(path).ToLower();
            return ext == ".mzxml" || ext == ".mzml";
        }

        static int ParseDecimal(string v)
        {
            int n;
            // Accepts only 1 to 9: "0", "10" and "abc" all throw OptionException.
            if (!int.TryParse(v, out n) || n < 1 || n > 9)
            {
                throw new OptionException(ConstantParams.INVALIDARG, v);
            }
            return n;
        }

        /// <summary>
        /// Sets the charge range from "A-B", 1 &lt;= A &lt;= B &lt;= 9; false when it is not one.
        /// </summary>
        static bool SetCharge(string v, Params pars)
        {
            // "2-4" gives lower 2 and upper 4. "3" splits into one part, "4-2" fails lower <=
            // upper, and "-1-3" splits into three parts, so each of these returns false and leaves
            // pars unchanged.
            string[] range = v.Split('-');
            int lower, upper;
            if (range.Length != 2 || !int.TryParse(range[0], out lower) || !int.TryParse(range[1], out upper)
                || lower < 1 || lower > upper || upper > 9)
            {
                return false;
            }
            pars.lowerCharge = lower;
            pars.upperCharge = upper;
            return true;
        }

        /// <summary>
        /// Reads key=value lines; blank lines are skipped.
        /// </summary>
        static void ReadConfiguration(string path, Params pars)
        {
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                int lineno = i + 1;
                // Lines that hold only whitespace count as blank. Line numbers still count them,
                // so error messages match the file.
                if (lines[i].Trim() == "")
                {
                    continue;
                }
                // The line is split at the first '=', so "input=a=b.mzML" gives key "input" and
                // value "a=b.mzML".
                int eq = lines[i].IndexOf('=');
                if (eq < 0)
                {
                    throw new InvalidConfigurationException(InvalidConfigurationException.ETYPE.FORMAT, lineno);
                }
                string key = lines[i].Substring(0, eq).Trim();
                string value = lines[i].Substring(eq + 1).Trim();
                // Values are compared in upper case, so "ms1" and "On" are accepted, but keys must
                // match exactly in lower case.
                string upper = value.ToUpper();
                switch (key)
                {
                    case "input":
                        // An "input" key may repeat, and each occurrence adds one more input.
                        pars.inputs.Add(value);
                        break;
                    case "output":
                        pars.outputDir = value;
                        break;
                    case "extension":
                        if (upper != "MS1" && upper != "MS2" && upper != "MGF" && upper != "PFD")
                        {
                            throw new InvalidConfigurationException(InvalidConfigurationException.ETYPE.EXT, lineno);
                        }
                        // upper has already been checked against the allowed names, so Enum.Parse
                        // finds the member of the same name.
                        pars.exts.Add((ExtensionType)Enum.Parse(typeof(ExtensionType), upper));
                        break;
                    case "activation":
                        if (upper != "ALL" && upper != "NONE")
                        {
                            throw new InvalidConfigurationException(InvalidConfigurationException.ETYPE.ACT, lineno);
                        }
                        pars.act = upper == "ALL" ? ActivationType.ALL : ActivationType.NONE;
                        break;
                    case "centroided":
                        pars.cent = IsOn(upper, InvalidConfigurationException.ETYPE.CENT, lineno);
                        break;
                    case "isotope":
                        pars.mono = IsOn(upper, InvalidConfigurationException.ETYPE.ISOTOPE, lineno);
                        break;
                    case "charge":
                        // The original value is passed, which makes no difference here since a
                        // charge range contains only digits and '-'.
                        if (!SetCharge(value, pars))
                        {
                            throw new InvalidConfigurationException(InvalidConfigurationException.ETYPE.CHARGE, lineno);
                        }
                        break;
                    default:
                        // An unknown key stops reading at that line, and the key is passed along
                        // for the message.
                        throw new InvalidConfigurationException(InvalidConfigurationException.ETYPE.KEY, lineno, key);
                }
            }
        }

        /// <summary>
        /// Used for on/off keys: the already upper-cased value must be exactly ON or OFF, otherwise
        /// the exception carries the caller's error type and line number.
        /// </summary>
        static bool IsOn(string value, InvalidConfigurationException.ETYPE t, int lineno)
        {
            if (value != "ON" && value != "OFF")
            {
                throw new InvalidConfigurationException(t, lineno);
            }
            return value == "ON";
        }
    }
}
