/*
 * Holds program-wide values: a physical mass, a numeric tolerance, a buffer size, product and
 * licence settings, and the text of error messages, warnings and command-line help. Several
 * message strings are format templates filled in later with line numbers, paths, element names or
 * scan numbers, and some are built from a shared template when the class is initialised.
 */
using System;

namespace Xtract
{
    class ConstantParams
    {

        /// <summary>
        /// A const, so its value is copied into every use at compile time.
        /// </summary>
        public const bool INTERACTMODE = false;


        // Constant value : hydrogen atom mass
        public const double HMASS = 1.00727647012;
        /// <summary>
        /// Tolerance for treating a double as zero; XmlExtractor uses it to tell whether a
        /// monoisotopic m/z has been set yet.
        /// </summary>
        public const double EPS = 1e-10;

        /// <summary>
        /// 1024 * 1024 * 32 = 33,554,432.
        /// </summary>
        public const int MAXBUFFLEN = 1024 * 1024 * 32;
        public const string PRODUCTNAME = "xtract";
        public const string PRODUCTVERSION = "3.0.0";
        public const string PRODUCTOWNER = "Owned by soldeNia Studio, 2014";

        /// <summary>
        /// Builds a new DateTime on every read; the normal licence message below formats it.
        /// </summary>
        public static DateTime LICENSEEXPIREDATE
        {
            get
            {
                return new DateTime(2020, 01, 01);
            }
        }
        public static TimeSpan LICENSEEXPIREWARNINGINTERVAL = TimeSpan.FromDays(1);

        public static string INVALIDCONFFORMATERROR = "Not an appropriate parameter file!";
        public static string CONFERRORTEMPLATE = "** Error in parameter file **\r\nLine {{0}}: invalid {0} type, supporting values are {1}.";
        /// <summary>
        /// Static initialisers run in textual order, so these lines rely on CONFERRORTEMPLATE being
        /// declared above them; moved below, string.Format would receive null and the type
        /// initialiser would throw.
        /// </summary>
        public static string INVALIDCONFEXTERROR = string.Format(CONFERRORTEMPLATE, "extension", "MS1|MS2|MGF|PFD");
        public static string INVALIDCONFACTERROR = string.Format(CONFERRORTEMPLATE, "activation", "ALL|NONE");
        public static string INVALIDCONFCENTERROR = string.Format(CONFERRORTEMPLATE, "centroided", "ON|OFF");
        public static string INVALIDCONFISOTOPEERROR = string.Format(CONFERRORTEMPLATE, "isotope", "ON|OFF");
        public static string INVALIDCONFCHARGEERROR = string.Format(CONFERRORTEMPLATE, "charge", "e.g 1-9");
        /// <summary>
        /// {0} is the line number and {1} the unknown key.
        /// </summary>
        public static string INVALIDCONFKEYERROR =
            "** Error in parameter file **\r\nLine {0}: no such key {1}.";
        public static string LICENSEEXPRIREDERROR = "Sorry, the license has expired.\r\n" +
            "[pXtract] <Exception>: Please visit http://soldenia.example/ and download the newest version.";

        public static string LICENSEEXPRIREWARNING = "The current license will expire in a few days, you need to import a new valid license in time." +
            " Please contact support@soldenia.example";
        /// <summary>
        /// Built once at type initialisation, using the current culture's short date format.
        /// </summary>
        public static string LICENSEEXPRIRENORMAL = "The software will expire in " + LICENSEEXPIREDATE.ToShortDateString();

        public static string INVALIDARGNUMERROR = "Invalid number of command arguments.";


        /// <summary>
        /// {0} is the file path; InvalidXmlFileException appends a reason, such as the element
        /// messages below, directly after the period.
        /// </summary>
        public static string INVALIDXMLFILEERROR = "Unable to process {0}.";
        public static string XMLNOEXISTSWARNING = "Find no mzXMLs or mzMLs in {0}.";
        public static string XMLELEMENTNOTFOUNDERROR = "Cannot find Element: {0}.";
        public static string INVALIDXMLELEMENTERROR = "Invalid XML Element: {0} - {1}.";

        /// <summary>
        /// Placeholders are the scan number, the exception type and the exception message.
        /// </summary>
        public static string SCANPARSEERROR = "ScanNo: {0}: Error happened while parsing this scan. Error Type: {1}, Error message: {2}";
        public static string SCANWRITEERROR = "ScanNo: {0}: Error happened while writing this scan. Error Type: {1}, Error message: {2}";

        /* command-line help*/
        public static string INVALIDARG = "Usage: xtract.exe input_file_path ... [-options]\r\nFor more information, type xtract.exe --help or see the User Guide.";
        /// <summary>
        /// Plain help text laid out with \r\n line breaks and tab indents.
        /// </summary>
        public static string HELPINFO = "NAME\r\n\txtract.exe\r\nDESCRIPTION\r\n\tExtract text-plain spectra from binary ProteoWizard mzXML or mzML FILES. "
            + "\r\n\tWhen [FILE] is set to be a configuration file, no more options expected. "
            + "\r\n\tWhen [FILE] is a file with mzXML/mzML extension or a directory containing mzXML/mzML files , options will take effect. "
            + "\r\n\tSee User Guide to get more information on configuration file.\r\n"
            + "\r\nAUTHOR\r\n\tWritten by Chris Sample.\r\n"
            + "USAGE\r\n\txtract.exe parameter_file_path\r\n\tOR\r\n\txtract.exe [OPTION]... [FILE]...\r\n"
            + "\te.g.\txtract.exe config.ini\r\n\te.g.\txtract.exe -ms -h \"F:\\data\\input 1\" \"F:\\data\\input 2\\data1.mzML\" E:\\Data\\QE\\data1.mzXML";
        /// <summary>
        /// Per-option help lines; the defaults and ranges they mention are only text and are not
        /// enforced here.
        /// </summary>
        public static string CMDHELP = "Get help information.";
        public static string CMDAPROMPT = "Take effect for MS/MS. Turn on this switch to hold different activation types spectra in one file. Turn off to split in different files.";
        public static string CMDCPROMPT = "Make results centroided. In default case, this switch is on.";
        public static string CMDPPROMPT = "Make results profile. In default case, this switch is off.";
        public static string CMDHPROMPT = "Do NOT output monoisotopic Mz. In default case, we use monoisotopic Mz if possible.";
        public static string CMDIPROMPT = "The decimal place of intensity. The value goes from 1 to 9. Default is -i 1.";
        public static string CMDMPROMPT = "The decimal place of m/z ratio. The value goes from 1 to 9. Default is -m 5.";
        public static string CMDZPROMPT = "Charge range of the spectra. The range could be any interval between 1 and 9. Default is -z 2-3.";
        public static string CMDMSPROMPT = "Export MS1 and MS2 files.";
        public static string CMDMS1PROMPT = "Export MS1 file(s).";
        public static string CMDMS2PROMPT = "Export MS2 file(s).";
        public static string CMDMS3PROMPT = "Export MS3 file(s).";
        public static string CMDPFDPROMPT = "Export PFD file(s).";
        public static string CMDMGFPROMPT = "Export MGF file(s).";
        public static string CMDOPROMPT = "Outputs directory. e.g. -o \"F:\\data\\output 1\"";

    }
}
