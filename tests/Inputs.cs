using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ionic.Zlib;
using Xunit;

// The tests swap Console.Out, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xtract.Tests
{
    /// <summary>
    /// Small mzXML and mzML inputs made in code, a temporary folder per test, and Program.Run with
    /// its console output captured.
    /// </summary>
    public abstract class Inputs : IDisposable
    {
        protected readonly string dir = Directory.CreateTempSubdirectory("xtract").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string Save(string fileName, string text)
        {
            string path = Path.Combine(dir, fileName);
            File.WriteAllText(path, text);
            return path;
        }

        protected string Read(string fileName)
        {
            return File.ReadAllText(Path.Combine(dir, fileName));
        }

        protected string[] Files(string folder = null)
        {
            return Directory.GetFileSystemEntries(folder ?? dir).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
        }

        protected static string Run(params string[] args)
        {
            return Capture(() => Program.Run(args));
        }

        /// <summary>
        /// Program.Run under a culture that writes decimals with a comma.
        /// </summary>
        protected static string RunWithCommaDecimals(params string[] args)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return Run(args);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        protected static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Base64 of zlib-compressed values, big-endian (mzXML) or in platform order (mzML).
        /// </summary>
        static string Zlib64(double[] values, bool bigEndian, bool single = false)
        {
            byte[] data = values.SelectMany(v =>
            {
                byte[] b = single ? BitConverter.GetBytes((float)v) : BitConverter.GetBytes(v);
                if (bigEndian)
                {
                    Array.Reverse(b);
                }
                return b;
            }).ToArray();
            return Convert.ToBase64String(ZlibStream.CompressBuffer(data));
        }

        /// <summary>
        /// Instrument 1 is an orbitrap (FTMS), instrument 2 an ion trap (ITMS).
        /// </summary>
        protected static string MzXml(params string[] scans)
        {
            return "<?xml version=\"1.0\"?><mzXML><msRun>"
                + "<msInstrument msInstrumentID=\"1\"><msModel value=\"x\"/><msMassAnalyzer value=\"orbitrap\"/></msInstrument>"
                + "<msInstrument msInstrumentID=\"2\"><msMassAnalyzer value=\"radial ejection linear ion trap\"/></msInstrument>"
                + string.Concat(scans) + "</msRun></mzXML>";
        }

        /// <summary>
        /// A scan whose retention time is its number + 0.5 seconds; peaks are m/z, intensity pairs.
        /// </summary>
        protected static string Scan(int num, int level, int instrument, string precursor, double[] peaks,
            bool centroided = true, int precision = 64)
        {
            return $"<scan num=\"{num}\" msLevel=\"{level}\" centroided=\"{(centroided ? 1 : 0)}\" polarity=\"+\" "
                + $"retentionTime=\"PT{num}.5S\" msInstrumentID=\"{instrument}\">{precursor}"
                + $"<peaks compressionType=\"zlib\" precision=\"{precision}\">{Zlib64(peaks, true, precision == 32)}</peaks></scan>";
        }

        protected static string PrecursorMz(string mz, string activation, int charge = 0)
        {
            string chargeAttribute = charge > 0 ? $" precursorCharge=\"{charge}\"" : "";
            return $"<precursorMz activationMethod=\"{activation}\"{chargeAttribute}>{mz}</precursorMz>";
        }

        /// <summary>
        /// An mzXML run: MS1 scan 1 on FTMS; MS2 scans 2 (HCD, charge 2) and 3 (CID, no charge)
        /// on FTMS; MS2 scan 4 (ETD, charge 3) on ITMS.
        /// </summary>
        protected static string SampleMzXml()
        {
            return MzXml(
                Scan(1, 1, 1, "", new[] { 100.0, 10, 200.0, 20 }),
                Scan(2, 2, 1, PrecursorMz("500.25", "HCD", 2), new[] { 150.0, 5.5, 250.0, 7.5 }),
                Scan(3, 2, 1, PrecursorMz("600.5", "CID"), new[] { 160.0, 1, 260.0, 2 }),
                Scan(4, 2, 2, PrecursorMz("700.75", "ETD", 3), new[] { 170.0, 3, 270.0, 4 }));
        }

        /// <summary>
        /// A spectrum whose scan start time is 0.5 minutes and ion injection time 20.
        /// </summary>
        protected static string Spectrum(int scan, int level, string filter, string precursor, double[] mz, double[] intensity)
        {
            return $"<spectrum index=\"{scan - 1}\" id=\"controllerType=0 controllerNumber=1 scan={scan}\">"
                + $"<cvParam name=\"ms level\" value=\"{level}\"/><cvParam name=\"centroid spectrum\"/>"
                + $"<scanList><scan><cvParam name=\"scan start time\" value=\"0.5\" unitName=\"minute\"/><cvParam name=\"filter string\" value=\"{filter}\"/>"
                + "<cvParam name=\"ion injection time\" value=\"20\"/></scan></scanList>" + precursor
                + "<binaryDataArrayList>" + BinaryDataArray(mz, "m/z array") + BinaryDataArray(intensity, "intensity array")
                + "</binaryDataArrayList></spectrum>";
        }

        static string BinaryDataArray(double[] values, string arrayType)
        {
            return "<binaryDataArray><cvParam name=\"64-bit float\"/><cvParam name=\"zlib compression\"/>"
                + $"<cvParam name=\"{arrayType}\"/><binary>{Zlib64(values, false)}</binary></binaryDataArray>";
        }

        /// <summary>
        /// Isolation window target 500.3, selected ion 500.25 and, when above 0, its charge state.
        /// </summary>
        protected static string Precursor(int charge)
        {
            string chargeState = charge > 0 ? $"<cvParam name=\"charge state\" value=\"{charge}\"/>" : "";
            return "<precursorList><precursor><isolationWindow><cvParam name=\"isolation window target m/z\" value=\"500.3\"/>"
                + "</isolationWindow><selectedIonList><selectedIon><cvParam name=\"selected ion m/z\" value=\"500.25\"/>"
                + chargeState + "</selectedIon></selectedIonList></precursor></precursorList>";
        }

        /// <summary>
        /// An mzML run: MS1 spectrum 1 and HCD MS2 spectrum 2 on FTMS.
        /// </summary>
        protected static string SampleMzML(int charge = 2)
        {
            return "<?xml version=\"1.0\"?><mzML><run><spectrumList>"
                + Spectrum(1, 1, "FTMS + c NSI Full ms", "", new[] { 100.0, 200.0 }, new[] { 10.0, 20.0 })
                + Spectrum(2, 2, "FTMS + c NSI d Full ms2 500.25@hcd30.00", Precursor(charge), new[] { 150.0, 250.0 }, new[] { 5.5, 7.5 })
                + "</spectrumList></run></mzML>";
        }
    }
}
