/*
 * Checks the files Program.Run writes for the sample inputs: their names, lines and binary
 * records. Each test drives one switch or input shape, including activation grouping, charge
 * ranges, PFD layout, decimal places, centroiding, 32-bit peaks, MS3 and a failed write.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Xtract.Tests
{
    /// <summary>
    /// The files that Program.Run writes: MS1/MS2/MS3, MGF and PFD, and the settings that shape them.
    /// </summary>
    public class SpectraWriterTests : Inputs
    {
        [Fact]
        public void ActivationSwitchHoldsAllActivationTypesInOneFilePerInstrument()
        {
            string input = Save("in.mzXML", SampleMzXml());

            // The -a switch puts HCD and CID scans in one FTMS file, while each entry still names
            // its own activation.
            Run("-a", "-ms2", input);

            Assert.Equal(new[] { "in.ALL.FTMS.ms2", "in.ALL.ITMS.ms2", "in.mzXML" }, Files());
            string ms2 = Read("in.ALL.FTMS.ms2");
            Assert.Contains("S\t2\t2\t500.25000\n", ms2);
            Assert.Contains("I\tActivationType\tHCD\n", ms2);
            Assert.Contains("S\t3\t3\t600.50000\n", ms2);
            Assert.Contains("I\tActivationType\tCID\n", ms2);
        }

        [Fact]
        public void MgfHasOneBlockPerChargeTakingTheRunsRangeWhenAScanHasNone()
        {
            string input = Save("in.mzXML", SampleMzXml());

            Run("-mgf", "-z", "1-3", input);

            Assert.Equal(new[] { "in.CID.FTMS.mgf", "in.ETD.ITMS.mgf", "in.HCD.FTMS.mgf", "in.mzXML" }, Files());
            // Scan 2 carries charge 2, so it gets a single block despite -z 1-3.
            Assert.Equal("BEGIN IONS\nTITLE=in.2.2.2.dta\nCHARGE=2+\nRTINSECONDS=2.5\nPEPMASS=500.25000\n"
                + "150.00000 5.5\n250.00000 7.5\nEND IONS\n", Read("in.HCD.FTMS.mgf"));
            string mgf = Read("in.CID.FTMS.mgf");
            // Scan 3 has no charge, so it gets one block for each of the charges 1, 2 and 3.
            Assert.Equal(3, mgf.Split("BEGIN IONS").Length - 1);
            Assert.Contains("TITLE=in.3.3.1.dta\nCHARGE=1+\n", mgf);
            Assert.Contains("TITLE=in.3.3.3.dta\nCHARGE=3+\n", mgf);
        }

        [Fact]
        public void PfdReadsBackToTheSameScansPeaksAndCharges()
        {
            string input = Save("in.mzXML", SampleMzXml());

            Run("-a", "-pfd", input);

            using BinaryReader pfd = new BinaryReader(File.OpenRead(Path.Combine(dir, "in.ALL.FTMS.pfd")));
            List<string> spectra = new List<string>();
            // The file is read back in the order SpectraWriter writes it: the count, then per
            // spectrum the scan number, the peaks and the charges.
            for (int n = pfd.ReadInt32(); n > 0; n--)
            {
                string spectrum = "scan " + pfd.ReadInt32() + ":";
                for (int peaks = pfd.ReadInt32(); peaks > 0; peaks--)
                {
                    spectrum += " " + pfd.ReadDouble() + "/" + pfd.ReadDouble();
                }
                for (int charges = pfd.ReadInt32(); charges > 0; charges--)
                {
                    spectrum += " " + pfd.ReadDouble() + "@" + pfd.ReadInt32();
                }
                spectra.Add(spectrum);
            }
            // Reaching exactly the end shows that the patched count matches the records.
            Assert.Equal(pfd.BaseStream.Length, pfd.BaseStream.Position);
            // Scan 3 has no charge, so it takes the default range 2-3 from Params.
            Assert.Equal(new[] { "scan 2: 150/5.5 250/7.5 " + MHMass(500.25, 2) + "@2",
                "scan 3: 160/1 260/2 " + MHMass(600.5, 2) + "@2 " + MHMass(600.5, 3) + "@3" }, spectra);
        }

        /// <summary>
        /// The same formula SpectraWriter uses for [M+H]+.
        /// </summary>
        static double MHMass(double mz, int charge)
        {
            return (mz - ConstantParams.HMASS) * charge + ConstantParams.HMASS;
        }

        [Fact]
        public void NoMonoisotopicSwitchTakesTheActivationCenterAsPrecursor()
        {
            string input = Save("in.mzML", SampleMzML());

            // The -h switch turns monoisotopic m/z off, so the precursor becomes the centre 500.3,
            // and the Z mass rises by 0.1 to 999.59272.
            Run("-h", "-ms2", input);

            string ms2 = Read("in.HCD.FTMS.ms2");
            Assert.Contains("S\t2\t2\t500.30000\n", ms2);
            Assert.Contains("Z\t2\t999.59272\n", ms2);
            Assert.DoesNotContain("MonoisotopicMz", ms2);
        }

        [Fact]
        public void DecimalOptionsSetThePlacesOfIntensityAndMz()
        {
            string input = Save("in.mzXML", SampleMzXml());

            // Three decimal places for intensity and two for m/z.
            Run("-ms1", "-i", "3", "-m", "2", input);

            Assert.EndsWith("\n100.00 10.000\n200.00 20.000\n", Read("in.ms1"));
        }

        [Fact]
        public void AProfileScanIsCentroidedByDefaultAndKeptWithP()
        {
            // Two peaks, the first starting at the scan's first point, which is zero.
            string scan = Scan(1, 1, 1, "", new[] {
                399.97, 0, 399.98, 10, 399.99, 50, 400.00, 100, 400.01, 50, 400.02, 10, 400.03, 0,
                400.97, 0, 400.98, 20, 400.99, 80, 401.00, 200, 401.01, 80, 401.02, 20, 401.03, 0 }, centroided: false);
            string input = Save("in.mzXML", MzXml(scan));
            string profile = Directory.CreateDirectory(Path.Combine(dir, "profile")).FullName;

            Run("-ms1", input);
            Run("-ms1", "-p", "-o", profile, input);

            Assert.EndsWith("\n400.00000 100.0\n401.00000 200.0\n", Read("in.ms1"));
            Assert.Equal(14 + 7, File.ReadAllLines(Path.Combine(profile, "in.ms1")).Length);
        }

        [Fact]
        public void ThirtyTwoBitPeaksAreReadInTheirOrder()
        {
            // These values are exact as 32-bit floats, so they come back unchanged after the
            // big-endian decode.
            string input = Save("in.mzXML", MzXml(Scan(1, 1, 1, "", new[] { 100.5, 10, 200.25, 20, 300.0, 30 }, precision: 32)));

            Run("-ms1", input);

            Assert.EndsWith("\n100.50000 10.0\n200.25000 20.0\n300.00000 30.0\n", Read("in.ms1"));
        }

        [Fact]
        public void Ms3SpectraAreWrittenOnlyWhenAskedFor()
        {
            string input = Save("in.mzXML", MzXml(
                Scan(1, 1, 1, "", new[] { 100.0, 10 }),
                Scan(2, 3, 2, PrecursorMz("400.5", "CID", 2), new[] { 120.0, 3 })));

            // By default the MS3 scan is skipped, and no MS2 file appears because the input has no
            // MS2 scan.
            Run(input);
            Assert.Equal(new[] { "in.ms1", "in.mzXML" }, Files());

            Run("-ms3", input);
            Assert.Equal(new[] { "in.CID.ITMS.ms3", "in.ms1", "in.mzXML" }, Files());
            Assert.Contains("S\t2\t2\t400.50000\n", Read("in.CID.ITMS.ms3"));
        }

        [Fact]
        public void AFailedWriteLeavesNoOutputFiles()
        {
            string input = Save("in.mzXML", SampleMzXml());
            // A folder at the MS2 output path makes that file fail to open at scan 2. The writer
            // is then dropped, deleting in.ms1, which was created from scan 1, while the folder
            // itself stays.
            Directory.CreateDirectory(Path.Combine(dir, "in.HCD.FTMS.ms2"));

            string output = Run("-ms", "-mgf", input);

            Assert.Contains("<Exception>: ScanNo: 2: Error happened while writing this scan.", output);
            Assert.Equal(new[] { "in.HCD.FTMS.ms2", "in.mzXML" }, Files());
        }
    }
}
