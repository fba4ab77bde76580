/*
 * Turns each parsed scan into output, opening a file the first time a spectrum needs it and
 * keeping its writer in a dictionary keyed by full path, so later spectra append to the same file.
 * Write works out the file names, the precursor m/z and the charge range once per scan. It then
 * writes the MS1/MS2/MS3 text, one MGF block per charge and a binary PFD record, each only when
 * its extension is asked for. Finish must follow the last Write: it patches each PFD's leading
 * count and closes every writer. Drop is the path taken on failure: it closes every writer and
 * deletes each file that Create opened.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Xtract
{
    /// <summary>
    /// Writes the spectra of one input file as MS1/MS2/MS3, MGF and PFD files, named after the
    /// input and, for MS2 and MS3, after the activation and instrument types. Each file is created
    /// with its first spectrum.
    /// </summary>
    public class SpectraWriter
    {
        private Params pars;
        private string name;
        private string basePath;
        /// <summary>
        /// Keyed by full output path, so an MS2 file and its MGF file, whose paths differ only in
        /// extension, get separate writers.
        /// </summary>
        private Dictionary<string, StreamWriter> textFiles = new Dictionary<string, StreamWriter>();
        private Dictionary<string, BinaryWriter> pfdFiles = new Dictionary<string, BinaryWriter>();
        /// <summary>
        /// Spectra written to each PFD file, with the same keys as pfdFiles; Finish writes these
        /// counts over the zero placed at the start of each file.
        /// </summary>
        private Dictionary<string, int> pfdCounts = new Dictionary<string, int>();
        /// <summary>
        /// Every path Create opened, in order, so that Drop can delete them.
        /// </summary>
        private List<string> createdFiles = new List<string>();

        public SpectraWriter(string xmlFilePath, Params pars)
        {
            this.pars = pars;
            name = Path.GetFileNameWithoutExtension(xmlFilePath);
            // With no output folder, files go beside the input: data/in.mzXML gives the base path
            // data/in, and outputs such as data/in.ms1.
            string dir = pars.outputDir != "" ? pars.outputDir : Path.GetDirectoryName(Path.GetFullPath(xmlFilePath));
            basePath = Path.Combine(dir, name);
        }

        public void Write(TandemMS spec)
        {
            if (spec.spectrumType == SpectrumType.NONE)
            {
                return;
            }
            // The cast goes by underlying number, so it relies on each SpectrumType sharing its
            // value with the ExtensionType of the same level.
            ExtensionType ext = (ExtensionType)spec.spectrumType;
            string path = basePath;
            if (ext != ExtensionType.MS1)
            {
                // With ALL the file name says ALL, but each scan's own type is still written in
                // its I ActivationType line.
                ActivationType act = pars.act == ActivationType.ALL ? ActivationType.ALL : spec.activationType;
                path += "." + act + "." + spec.instrumentType;
            }
            // A monoisotopic m/z of zero or below EPS counts as not read. In the mzML sample, mono
            // 500.25 wins over centre 500.3; with mono off, 500.3 is used.
            double precursorMz = pars.mono && spec.monoIsotopicMz > ConstantParams.EPS ? spec.monoIsotopicMz : spec.activationCenter;
            // Both bounds come from the scan when it has a lower charge, otherwise both from the
            // run's settings; a CID scan without a charge under -z 1-3 gives charges 1 to 3.
            int lowerCharge = spec.lowerCharge > 0 ? spec.lowerCharge : pars.lowerCharge;
            int upperCharge = spec.lowerCharge > 0 ? spec.upperCharge : pars.upperCharge;

            if (pars.exts.Contains(ext))
            {
                StreamWriter w = GetTextFile(path + "." + ext.ToString().ToLower(), true);
                // The scan number is written twice, as both the first and the last scan of the
                // entry.
                w.Write("S\t{0}\t{0}", spec.scanNo);
                if (ext != ExtensionType.MS1)
                {
                    w.Write("\t" + Mz(precursorMz));
                }
                w.WriteLine();
                w.WriteLine("I\tRetTime\t" + spec.retentionTime.ToString(CultureInfo.InvariantCulture));
                w.WriteLine("I\tIonInjectionTime\t" + spec.ionInjectionTime.ToString(CultureInfo.InvariantCulture));
                w.WriteLine("I\tInstrumentType\t" + spec.instrumentType);
                if (ext != ExtensionType.MS1)
                {
                    w.WriteLine("I\tActivationType\t" + spec.activationType);
                    w.WriteLine("I\tPrecursorScan\t" + spec.precursorScan);
                    w.WriteLine("I\tActivationCenter\t" + Mz(spec.activationCenter));
                    // The MonoisotopicMz line appears only when monoisotopic m/z is on.
                    if (pars.mono)
                    {
                        w.WriteLine("I\tMonoisotopicMz\t" + Mz(spec.monoIsotopicMz));
                    }
                    for (int charge = lowerCharge; charge <= upperCharge; charge++)
                    {
                        // One Z line per charge in the range, each with the [M+H]+ mass computed
                        // from the chosen precursor m/z.
                        w.WriteLine("Z\t" + charge + "\t" + Mz(MHMass(precursorMz, charge)));
                    }
                }
                WritePeaks(w, spec);
            }
            if (ext == ExtensionType.MS2 && pars.exts.Contains(ExtensionType.MGF))
            {
                // MGF files carry no H header lines.
                StreamWriter w = GetTextFile(path + ".mgf", false);
                for (int charge = lowerCharge; charge <= upperCharge; charge++)
                {
                    w.WriteLine("BEGIN IONS");
                    // The title is name.scan.scan.charge.dta, for example in.3.3.1.dta.
                    w.WriteLine("TITLE={0}.{1}.{1}.{2}.dta", name, spec.scanNo, charge);
                    w.WriteLine("CHARGE=" + charge + "+");
                    w.WriteLine("RTINSECONDS=" + spec.retentionTime.ToString(CultureInfo.InvariantCulture));
                    w.WriteLine("PEPMASS=" + Mz(precursorMz));
                    WritePeaks(w, spec);
                    w.WriteLine("END IONS");
                }
            }
            if (ext == ExtensionType.MS2 && pars.exts.Contains(ExtensionType.PFD))
            {
                path += ".pfd";
                BinaryWriter b;
                // The first record for a path creates the file and reserves four bytes for the
                // spectrum count.
                if (!pfdFiles.TryGetValue(path, out b))
                {
                    b = new BinaryWriter(Create(path));
                    // The number of spectra, written again by Finish.
                    b.Write(0);
                    pfdFiles[path] = b;
                    pfdCounts[path] = 0;
                }
                // Each record holds the scan number, the peak count, the m/z and intensity doubles
                // in pairs, the charge count, and then an [M+H]+ mass and a charge for each
                // charge.
                b.Write(spec.scanNo);
                b.Write(spec.masses.Count);
                for (int i = 0; i < spec.masses.Count; i++)
                {
                    b.Write(spec.masses[i]);
                    b.Write(spec.intensities[i]);
                }
                b.Write(upperCharge - lowerCharge + 1);
                for (int charge = lowerCharge; charge <= upperCharge; charge++)
                {
                    b.Write(MHMass(precursorMz, charge));
                    b.Write(charge);
                }
                pfdCounts[path]++;
            }
        }

        /// <summary>
        /// Writes the PFD files' spectrum counts and closes every file.
        /// </summary>
        public void Finish()
        {
            foreach (KeyValuePair<string, BinaryWriter> pfd in pfdFiles)
            {
                // BinaryWriter.Seek flushes and moves to the start, so the count replaces the
                // reserved zero; this has to happen before Close disposes the writer.
                pfd.Value.Seek(0, SeekOrigin.Begin);
                pfd.Value.Write(pfdCounts[pfd.Key]);
            }
            Close();
        }

        public void Close()
        {
            foreach (StreamWriter w in textFiles.Values)
            {
                w.Dispose();
            }
            foreach (BinaryWriter b in pfdFiles.Values)
            {
                b.Dispose();
            }
        }

        /// <summary>
        /// Closes and deletes every file this writer created.
        /// </summary>
        public void Drop()
        {
            // The writers are closed first, which releases the files before they are deleted.
            Close();
            foreach (string path in createdFiles)
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The header argument is true only for MS1/MS2/MS3 files, so the three H lines start those
        /// files alone.
        /// </summary>
        private StreamWriter GetTextFile(string path, bool header)
        {
            StreamWriter w;
            if (!textFiles.TryGetValue(path, out w))
            {
                w = new StreamWriter(Create(path));
                textFiles[path] = w;
                if (header)
                {
                    w.WriteLine("H\tExtractor\t" + ConstantParams.PRODUCTNAME);
                    w.WriteLine("H\tExtractorVersion\t" + ConstantParams.PRODUCTVERSION);
                    w.WriteLine("H\tComments\t" + ConstantParams.PRODUCTOWNER);
                }
            }
            return w;
        }

        private FileStream Create(string path)
        {
            // FileMode.Create truncates any existing file. The path is recorded only after the
            // stream opens, so Drop never deletes something that failed to open here, such as a
            // directory already at that path.
            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read, ConstantParams.MAXBUFFLEN);
            createdFiles.Add(path);
            return stream;
        }

        private void WritePeaks(StreamWriter w, MS spec)
        {
            string intensityFormat = "F" + pars.intensityDecimal;
            for (int i = 0; i < spec.masses.Count; i++)
            {
                // Invariant culture keeps a dot even under a comma-decimal culture; with the
                // default intensityDecimal of 1, an intensity of 10 prints as 10.0.
                w.WriteLine(Mz(spec.masses[i]) + " " + spec.intensities[i].ToString(intensityFormat, CultureInfo.InvariantCulture));
            }
        }

        private string Mz(double mz)
        {
            return mz.ToString("F" + pars.mzDecimal, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The singly protonated mass [M+H]+ of a precursor m/z at the given charge.
        /// </summary>
        private static double MHMass(double mz, int charge)
        {
            // For 500.25 at charge 2, this gives (500.25 − HMASS)·2 + HMASS = 1000.5 − HMASS,
            // which the tests expect as 999.49272.
            return (mz - ConstantParams.HMASS) * charge + ConstantParams.HMASS;
        }
    }
}
