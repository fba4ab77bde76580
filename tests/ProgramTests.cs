/*
 * Runs Program.Main and Program.Run end to end on inputs built in a temporary folder, comparing
 * console output and the files left behind. The tests cover the licence check, command-line
 * switches, configuration files, directory inputs, the usage text, refused values, and inputs that
 * fail partway.
 */
using System.IO;
using Xunit;

namespace Xtract.Tests
{
    /// <summary>
    /// The start: licence check, options, configuration file, inputs and their failures.
    /// </summary>
    public class ProgramTests : Inputs
    {
        /// <summary>
        /// The three H lines that begin every MS1/MS2/MS3 file.
        /// </summary>
        const string Header = "H\tExtractor\txtract\nH\tExtractorVersion\t3.0.0\nH\tComments\tOwned by soldeNia Studio, 2014\n";

        [Fact]
        public void MainRefusesToRunPastTheLicenceDate()
        {
            string input = Save("in.mzXML", SampleMzXml());

            // Unlike Run, Main checks the licence first; the test expects the expired error alone
            // and no output file.
            string output = Capture(() => Program.Main(new[] { input }));

            Assert.Equal("[pXtract] <Exception>: " + ConstantParams.LICENSEEXPRIREDERROR + "\n", output);
            Assert.Equal(new[] { "in.mzXML" }, Files());
        }

        [Fact]
        public void OptionsOnAnMzXmlFileWriteMs1AndMs2SplitByActivationAndInstrument()
        {
            string input = Save("in.mzXML", SampleMzXml());
            string outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

            // This runs under a comma-decimal culture, yet the expected files use dots, which
            // shows that the formatting is culture-independent.
            RunWithCommaDecimals("-ms", "-o", outDir, input);

            Assert.Equal(new[] { "in.CID.FTMS.ms2", "in.ETD.ITMS.ms2", "in.HCD.FTMS.ms2", "in.ms1" }, Files(outDir));
            // RetTime 1.5 comes from PT1.5S. IonInjectionTime is 0 because mzXML gives none. m/z
            // uses five places and intensity one.
            Assert.Equal(Header + "S\t1\t1\nI\tRetTime\t1.5\nI\tIonInjectionTime\t0\nI\tInstrumentType\tFTMS\n"
                + "100.00000 10.0\n200.00000 20.0\n", Read("out/in.ms1"));
            // The Z mass 999.49272 is MHMass(500.25, 2), and the precursor scan is the MS1 scan
            // just before.
            Assert.Equal(Header + "S\t2\t2\t500.25000\nI\tRetTime\t2.5\nI\tIonInjectionTime\t0\nI\tInstrumentType\tFTMS\n"
                + "I\tActivationType\tHCD\nI\tPrecursorScan\t1\nI\tActivationCenter\t500.25000\nI\tMonoisotopicMz\t500.25000\n"
                + "Z\t2\t999.49272\n150.00000 5.5\n250.00000 7.5\n", Read("out/in.HCD.FTMS.ms2"));

            // activationMethod is optional; without it the scan stays HCD.
            string noMethod = Save("plain.mzXML", MzXml(Scan(2, 2, 1, "<precursorMz precursorCharge=\"2\">500.25</precursorMz>", new[] { 150.0, 5.5 })));
            Run("-ms2", noMethod);
            Assert.Contains("S\t2\t2\t500.25000\n", Read("plain.HCD.FTMS.ms2"));
        }

        [Fact]
        public void AnMzMLFileIsWrittenBesideItWithMs1AndMs2ByDefault()
        {
            string input = Save("in.mzML", SampleMzML());

            // With no switches, an mzML input gives MS1 and MS2 files beside it.
            RunWithCommaDecimals(input);

            Assert.Equal(new[] { "in.HCD.FTMS.ms2", "in.ms1", "in.mzML" }, Files());
            // The activation centre 500.3 comes from the isolation window target, while the
            // monoisotopic m/z and the S-line precursor come from the selected ion at 500.25. A
            // start time of 0.5 minutes becomes 30.
            Assert.Equal(Header + "S\t2\t2\t500.25000\nI\tRetTime\t30\nI\tIonInjectionTime\t20\nI\tInstrumentType\tFTMS\n"
                + "I\tActivationType\tHCD\nI\tPrecursorScan\t1\nI\tActivationCenter\t500.30000\nI\tMonoisotopicMz\t500.25000\n"
                + "Z\t2\t999.49272\n150.00000 5.5\n250.00000 7.5\n", Read("in.HCD.FTMS.ms2"));

            // A start time already given in seconds stays at 30.
            string seconds = Save("seconds.mzML", SampleMzML().Replace("value=\"0.5\" unitName=\"minute\"", "value=\"30\" unitName=\"second\""));
            Run(seconds);
            Assert.Contains("I\tRetTime\t30\n", Read("seconds.ms1"));
        }

        [Fact]
        public void ADirectoryStandsForEachMzXmlAndMzMLFileInIt()
        {
            string data = Directory.CreateDirectory(Path.Combine(dir, "data")).FullName;
            File.WriteAllText(Path.Combine(data, "a.MZXML"), SampleMzXml());
            File.WriteAllText(Path.Combine(data, "b.mzML"), SampleMzML());
            File.WriteAllText(Path.Combine(data, "notes.txt"), "");
            string empty = Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName;

            // The data folder expands to its mzXML and mzML files regardless of case, and
            // notes.txt is ignored. The empty folder only raises a warning.
            string output = Run("-ms1", data, empty);

            Assert.Equal(new[] { "a.MZXML", "a.ms1", "b.ms1", "b.mzML", "notes.txt" }, Files(data));
            Assert.Contains("<Warning>: " + string.Format(ConstantParams.XMLNOEXISTSWARNING, empty), output);
        }

        [Fact]
        public void AConfigurationFileSetsInputsOutputAndSettings()
        {
            string input = Save("in.mzXML", SampleMzXml());
            string outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
            // The blank line, the spaces around the equals sign and the lowercase mgf are all
            // accepted.
            string config = Save("xtract.cfg", $"input={input}\n\noutput = {outDir}\nextension=mgf\nextension=MS1\n"
                + "activation=ALL\ncentroided=OFF\nisotope=ON\ncharge=1-2\n");

            Run(config);

            // MGF is written only for MS2 scans, so ALL leaves one MGF file per instrument; MS1
            // names carry no activation type.
            Assert.Equal(new[] { "in.ALL.FTMS.mgf", "in.ALL.ITMS.mgf", "in.ms1" }, Files(outDir));
            // Scan 3 has no charge, so it takes the range 1-2 from the configuration.
            Assert.Contains("TITLE=in.3.3.1.dta\nCHARGE=1+", Read("out/in.ALL.FTMS.mgf"));
        }

        [Fact]
        public void HelpAndNoArgumentsPrintTheUsage()
        {
            // With no arguments, only the invalid-argument message is printed.
            Assert.Equal(ConstantParams.INVALIDARG + "\n", Run());

            string help = Run("--help");

            Assert.StartsWith(ConstantParams.HELPINFO, help);
            Assert.Contains(ConstantParams.CMDMS3PROMPT, help);
            Assert.Contains("-z=VALUE", help);
        }

        [Theory]
        [InlineData("-i", "0")]
        [InlineData("-z", "3-2")]
        public void AnOptionValueOutOfRangeIsRefused(string option, string value)
        {
            string input = Save("in.mzXML", SampleMzXml());

            // A decimal count of 0 and an inverted charge range are refused before any file is
            // written.
            Assert.Equal(ConstantParams.INVALIDARG + "\n", Run(option, value, input));
            Assert.Equal(new[] { "in.mzXML" }, Files());
        }

        [Fact]
        public void AConfigurationFileTakesNoFurtherArguments()
        {
            string input = Save("in.mzXML", SampleMzXml());
            string config = Save("xtract.cfg", $"input={input}\n");

            // A configuration file must be the only argument.
            Assert.Equal(ConstantParams.INVALIDARGNUMERROR + "\n", Run(config, input));
            Assert.Equal(new[] { "in.mzXML", "xtract.cfg" }, Files());
        }

        [Theory]
        [InlineData("extension=MS2\ncolour=red\n", "Line 3: no such key colour.")]
        [InlineData("extension=MS2\n\ncharge=0-4\n", "Line 4: invalid charge type, supporting values are e.g 1-9.")]
        [InlineData("isotope=maybe\n", "Line 2: invalid isotope type, supporting values are ON|OFF.")]
        [InlineData("extension=MS3\n", "Line 2: invalid extension type, supporting values are MS1|MS2|MGF|PFD.")]
        [InlineData("extension MS2\n", "Not an appropriate parameter file!")]
        public void AConfigurationErrorNamesItsLine(string lines, string message)
        {
            string input = Save("in.mzXML", SampleMzXml());
            string config = Save("xtract.cfg", $"input={input}\n" + lines);

            string output = Run(config);

            Assert.EndsWith(message + "\n", output);
            Assert.Equal(new[] { "in.mzXML", "xtract.cfg" }, Files());
        }

        [Fact]
        public void AFailedInputIsReportedAndDroppedWhileTheNextIsExtracted()
        {
            string whole = SampleMzML();
            // The mzML input is cut off after its first spectrum, so reading it fails at the end
            // of the file.
            string truncated = Save("bad.mzML", whole.Substring(0, whole.IndexOf("</spectrum>") + "</spectrum>".Length));
            string missing = Path.Combine(dir, "missing.mzXML");
            string good = Save("good.mzXML", SampleMzXml());

            // Each failure is printed, and the next input is still extracted; the cut-off input
            // leaves no files behind.
            string output = Run("-ms1", truncated, missing, good);

            Assert.Contains("<Exception>: Unexpected end of file", output);
            Assert.Contains("<Exception>: Could not find file '" + missing, output);
            Assert.Equal(new[] { "bad.mzML", "good.ms1", "good.mzXML" }, Files());
            // Both inputs are released, whether dropped or finished.
            File.Open(truncated, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Open(good, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
