/*
 * Reads mzXML or mzML files as a stream, builds one TandemMS per scan and hands each to a
 * SpectraWriter. Extract walks the document with rootXmlReader; for every scan element and every
 * msInstrument element it opens a subtree reader in xmlReader and calls the virtual HandleElment
 * once per element node, so MZXMLExtractor or MZMLExtractor can fill the shared spectrum from
 * attributes, cvParams and base64 peak data. After a scan's subtree is read, the spectrum is
 * optionally centroided, written and counted. A successful run ends in Finish, while a write
 * failure goes through Drop before the exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Xml;

namespace Xtract
{
    public class XmlExtractor
    {
        /// <summary>
        /// Set true by the constructor and false by Drop, Close and Finish.
        /// </summary>
        public bool isOpen = false;
        /// <summary>
        /// mscnt counts every written scan, ms1cnt and ms2cnt only MS1 and MS2 scans; an MS3 scan
        /// adds to mscnt alone.
        /// </summary>
        protected int mscnt = 0;
        protected int ms1cnt = 0;
        protected int ms2cnt = 0;
        protected string xmlFilePath = "";
        protected Params pars;
        /// <summary>
        /// rootXmlReader walks the whole file; xmlReader is the subtree reader for the element
        /// being handled, and the HandleElment overrides read from it.
        /// </summary>
        protected XmlReader rootXmlReader;
        protected XmlReader xmlReader;
        protected SpectraWriter writer;
        /// <summary>
        /// Scan number of the most recently written MS1 scan, -1 until one is seen; MS2 scans copy
        /// it as their precursor.
        /// </summary>
        protected int lastMSNo = -1;
        /// <summary>
        /// Name of the per-scan element; MZMLExtractor replaces it with spectrum.
        /// </summary>
        protected string elementScanTag = "scan";
        protected string elementInstrumentTag = "msInstrument";
        /// <summary>
        /// Maps msInstrumentID to analyser type; Extract creates it empty and msInstrument elements
        /// fill it, so it is null before Extract runs.
        /// </summary>
        protected Dictionary<string, InstrumentType> instruments;

        public XmlExtractor(Params pars, string xmlFilePath)
        {
            isOpen = true;
            this.pars = pars;
            this.xmlFilePath = xmlFilePath;
            // Whitespace and comments are skipped so only meaningful nodes reach the loops; with
            // DtdProcessing.Prohibit a document containing a DTD makes the reader throw, and with
            // no resolver no external entities are fetched.
            XmlReaderSettings settings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true,
                IgnoreComments = true,
                XmlResolver = null,
                DtdProcessing = DtdProcessing.Prohibit
            };

            rootXmlReader = XmlReader.Create(xmlFilePath, settings);
            // Drop, Close and Finish release the writer together with the readers.
            writer = new SpectraWriter(xmlFilePath, pars);
            
        }

        /// <summary>
        /// Drop is the failure path: it disposes the readers and calls writer.Drop. Close and Finish
        /// call Close on the readers, and Finish also logs completion.
        /// </summary>
        public void Drop()
        {
            isOpen = false;
            if (xmlReader != null)
            {
                xmlReader.Dispose();
            }
            rootXmlReader.Dispose();
            if (writer != null)
            {
                writer.Drop();
            }
        }

        /// <summary>
        /// Closes the mzXML file.
        /// </summary>
        public void Close()
        {
            isOpen = false;
            if (xmlReader != null)
            {
                xmlReader.Close();
            }
            rootXmlReader.Close();
            if (writer != null)
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Called at the end of Extract; differs from Close in calling writer.Finish rather than
        /// writer.Close.
        /// </summary>
        public void Finish()
        {
            isOpen = false;
            if (xmlReader != null)
            {
                xmlReader.Close();
            }
            rootXmlReader.Close();
            if (writer != null)
            {
                writer.Finish();
            }
            Utils.MyInfo("Extracted " + xmlFilePath);
        }

        [HandleProcessCorruptedStateExceptions]//capture .Net corrupted state exceptions
        public virtual void HandleElment(TandemMS spec)
        {
        }

        [HandleProcessCorruptedStateExceptions]
        public void Extract()
        {
            // A missing file stops extraction here with FileNotFoundException before any scan is
            // read.
            if (!System.IO.File.Exists(xmlFilePath))
            {
                throw new FileNotFoundException("MZXml file doesn't exist.", xmlFilePath);
            }
            instruments = new Dictionary<string, InstrumentType>();

            Utils.MyInfo("Begin to extract " + xmlFilePath);

            TandemMS spec = new TandemMS();
            // Only element nodes of the outer reader are dispatched, and each handled subtree is
            // read to its end by xmlReader before the outer Read continues.
            while (rootXmlReader.Read())
            {
                if (rootXmlReader.NodeType == XmlNodeType.Element)
                {

                    if (rootXmlReader.Name == elementScanTag)
                    {
                        // Each scan gets a fresh TandemMS, and every element of its subtree,
                        // starting with the scan element itself, goes to HandleElment to fill it.
                        xmlReader = rootXmlReader.ReadSubtree();
                        spec = new TandemMS();
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                HandleElment(spec);
                            }
                        }

                        // Profile data is centroided only when the cent parameter is on and the
                        // file did not mark the scan as centroided.
                        if (pars.cent && !spec.is_centroid)
                        {
                            CentroidedMethods.MaxQuantCentroided(spec);
                        }
                        // A failed write drops the outputs and wraps the error with the scan
                        // number; exceptions from HandleElment are not caught here.
                        try
                        {
                            writer.Write(spec);
                        }
                        catch (Exception e)
                        {
                            Drop();
                            throw new ScanWriteException(spec.scanNo, e);
                        }
                        // Counting and the lastMSNo update happen only after a successful write,
                        // so an MS2 scan's precursor is the last MS1 scan before it in file order.
                        if (spec.spectrumType == SpectrumType.MS1)
                        {
                            lastMSNo = spec.scanNo;
                            ms1cnt++;
                        }
                        else if (spec.spectrumType == SpectrumType.MS2)
                        {
                            ms2cnt++;
                        }
                        mscnt++;// Add index 

                        //output log(Reading ScanBatch Scan num)
                        if (mscnt % 100 == 0)
                        {
                            // Logs progress once every 100 scans.
                            Utils.MyInfo(string.Format("Reading Scans, Scan Num = {0}", mscnt));
                        }
                    }
                    else if (rootXmlReader.Name == elementInstrumentTag)
                    {
                        // Instrument definitions go through the same HandleElment path into a
                        // spare spectrum; what matters is the instruments map they fill, which
                        // later scan elements look up.
                        xmlReader = rootXmlReader.ReadSubtree();
                        spec = new TandemMS();

                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                HandleElment(spec);
                            }
                        }
                    }
                }
            }


            // Summary log, after which Finish closes the readers and finishes the writer.
            Utils.MyInfo(string.Format("Reading MS1:{0}, MS2:{1}, total:{2}", ms1cnt, ms2cnt, mscnt));
            Finish();
        }
    }

    /// <summary>
    /// Handles the mzXML elements scan, peaks, precursorMz and msInstrument; any other element is
    /// ignored.
    /// </summary>
    public class MZXMLExtractor : XmlExtractor
    {
        public MZXMLExtractor(Params pars, string mzxmlFilePath) : base(pars, mzxmlFilePath)
        {
        }

        /* Read information about the scan */
        [HandleProcessCorruptedStateExceptions]
        public override void HandleElment(TandemMS spec)
        {
            if (xmlReader.Name == "scan")
            {
                // msLevel 1, 2 or 3 selects the spectrum type; any other value, including a
                // missing attribute, throws InvalidXmlElementException.
                if (xmlReader.GetAttribute("msLevel") == "1")
                {
                    spec.spectrumType = SpectrumType.MS1;
                }

                else if (xmlReader.GetAttribute("msLevel") == "2")
                {
                    spec.spectrumType = SpectrumType.MS2;
                    // The precursor is taken when the MS2 scan element is handled, from the last
                    // MS1 scan already written.
                    spec.precursorScan = lastMSNo;
                    // HCD and FTMS are fallbacks only: precursorMz may set the activation later,
                    // and the instrument lookup below replaces the instrument type.
                    if (spec.activationType == ActivationType.NONE)
                    {
                        //Set HCD as the default activation type
                        spec.activationType = ActivationType.HCD;
                    }
                    if (spec.instrumentType == InstrumentType.NONE)
                    {
                        spec.instrumentType = InstrumentType.FTMS;
                    }
                }

                else if (xmlReader.GetAttribute("msLevel") == "3")
                {
                    spec.spectrumType = SpectrumType.MS3;
                }
                else
                {
                    throw new InvalidXmlElementException("msLevel", "cannot handle type:" + xmlReader.GetAttribute("msLevel"), xmlFilePath);
                }
                // Only "+" counts as positive; any other or missing polarity gives false.
                spec.polarity = xmlReader.GetAttribute("polarity") == "+";
                spec.is_centroid = xmlReader.GetAttribute("centroided") == "1";
                spec.scanNo = Convert.ToInt32(xmlReader.GetAttribute("num"));
                // Strips two leading characters and one trailing one, so PT12.5S becomes 12.5; the
                // number keeps whatever unit the file used.
                string retentionTime = xmlReader.GetAttribute("retentionTime");
                retentionTime = retentionTime.Substring(2);
                spec.retentionTime = Convert.ToDouble(retentionTime.Substring(0, retentionTime.Length - 1), CultureInfo.InvariantCulture);
                string instrumentID = xmlReader.GetAttribute("msInstrumentID");
                // Without msInstrumentID, MS1 scans use instrument 1 and all other levels
                // instrument 2.
                if (instrumentID == null)
                {
                    //mzXML 3.2.5-p8
                    //<msInstrument msInstrumentID="1">
                    if (spec.spectrumType == SpectrumType.MS1)
                        instrumentID = "1";
                    else instrumentID = "2";
                }
                // The instrument must already be in the map, so msInstrument elements have to
                // precede the scans that refer to them.
                if (!instruments.ContainsKey(instrumentID))
                {
                    throw new XmlElementNotFoundException("msMassAnalyzer", xmlFilePath);
                }
                spec.instrumentType = instruments[instrumentID];
            }


            /* Extract mass spectrum data from this scan */
            else if (xmlReader.Name == "peaks")
            {
                string compressionType = xmlReader.GetAttribute("compressionType");
                string precision = xmlReader.GetAttribute("precision");
                // The base64 text is decoded, and only zlib compression is accepted; peaks with
                // any other or no compressionType throw.
                byte[] data = Convert.FromBase64String(xmlReader.ReadElementContentAsString());
                if (compressionType == "zlib")
                {
                    data = Ionic.Zlib.ZlibStream.UncompressBuffer(data);
                }
                else
                {
                    throw new InvalidXmlElementException("compressionType", string.Format("do not support {0} yet.", compressionType), xmlFilePath);
                }
                // The buffer holds big-endian (m/z, intensity) pairs. Reversing the whole buffer
                // fixes each value's byte order but also reverses the sequence, so m0,i0,m1,i1
                // becomes i1,m1,i0,m0. Even slots are therefore read as intensities and odd slots
                // as masses, and reversing both lists afterwards restores m0,m1 and i0,i1.
                if (precision == "64")
                {
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data);
                    }
                    // Each pair takes 8 + 8 bytes, so 48 bytes give 3 peaks.
                    int dataLen = data.Length / (8 + 8);
                    double[] tmp_array64 = new double[dataLen * 2];
                    spec.masses = new List<double>(dataLen);
                    spec.intensities = new List<double>(dataLen);
                    Buffer.BlockCopy(data, 0, tmp_array64, 0, data.Length);

                    for (int id = 0; id < dataLen; id++)
                    {
                        spec.intensities.Add(tmp_array64[id * 2]);
                        spec.masses.Add(tmp_array64[id * 2 + 1]);
                    }
                    if (BitConverter.IsLittleEndian)
                    {
                        spec.masses.Reverse();
                        spec.intensities.Reverse();
                    }
                }
                else if (precision == "32")
                {
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(data);
                    }
                    // Same layout with 4-byte floats, 8 bytes per pair, widened to double as each
                    // value is added.
                    int dataLen = data.Length / (4 + 4);
                    float[] tmp_array32 = new float[dataLen * 2];
                    spec.masses = new List<double>(dataLen);
                    spec.intensities = new List<double>(dataLen);
                    Buffer.BlockCopy(data, 0, tmp_array32, 0, data.Length);

                    for (int id = 0; id < dataLen; id++)
                    {
                        spec.intensities.Add(tmp_array32[id * 2]);
                        spec.masses.Add(tmp_array32[id * 2 + 1]);
                    }
                    if (BitConverter.IsLittleEndian)
                    {
                        spec.masses.Reverse();
                        spec.intensities.Reverse();
                    }
                }
                else
                {
                    throw new InvalidXmlElementException("precision", string.Format("do not support {0} yet.", precision), xmlFilePath);
                }
            }
            else if (xmlReader.Name == "precursorMz")
            {
                // Both charge bounds take the single precursor charge; Convert.ToInt32 gives 0
                // when the attribute is missing.
                spec.lowerCharge = spec.upperCharge = Convert.ToInt32(xmlReader.GetAttribute("precursorCharge"));
                string act = (xmlReader.GetAttribute("activationMethod") ?? "").ToUpper();
                // StartsWith also matches ETD-prefixed method names. Unrecognised or absent methods
                // keep the earlier default.
                if (act.StartsWith("ETD"))
                {
                    spec.activationType = ActivationType.ETD;
                }
                else if (act == "HCD")
                {
                    spec.activationType = ActivationType.HCD;
                }
                else if (act == "CID")
                {
                    spec.activationType = ActivationType.CID;
                }
                // The element text is the precursor m/z and seeds both monoIsotopicMz and
                // activationCenter. ReadElementContentAsDouble leaves the reader on the node after
                // the end tag, which the Read in Extract's loop would step over, so the recursive
                // call handles that node right away.
                spec.monoIsotopicMz = spec.activationCenter = xmlReader.ReadElementContentAsDouble();
                HandleElment(spec);
            }
            else if (xmlReader.Name == "msInstrument")
            {
                string instrumentID = xmlReader.GetAttribute("msInstrumentID");
                // Moves to the next msMassAnalyzer inside this instrument's subtree and classifies
                // it by a case-sensitive substring of its value: ion trap gives ITMS, orbitrap
                // gives FTMS, and anything else gives FTMS with a warning.
                xmlReader.ReadToFollowing("msMassAnalyzer");
                if (xmlReader.GetAttribute("value").Contains("ion trap"))
                {
                    instruments[instrumentID] = InstrumentType.ITMS;
                }
                else if (xmlReader.GetAttribute("value").Contains("orbitrap"))
                {
                    instruments[instrumentID] = InstrumentType.FTMS;
                }
                else
                {
                    instruments[instrumentID] = InstrumentType.FTMS;
                    Utils.MyWarning(string.Format("Cannot recognize instrument type of Mass Analyzer {0}, use FTMS for default.", xmlReader.GetAttribute("value")));
                }
            }
        }
        
    }

    public class MZMLExtractor : XmlExtractor
    {
        public MZMLExtractor(Params pars, string mzmlFilePath) : base(pars, mzmlFilePath)
        {
            // Set after the base constructor, which does not read it; Extract then treats spectrum
            // elements as scans.
            elementScanTag = "spectrum";
        }

        [HandleProcessCorruptedStateExceptions]
        public override void HandleElment(TandemMS spec)
        {
            if (xmlReader.Name == "spectrum")
            {
                // The scan number is the text after the last '=' in the id, so an id ending in
                // scan=42 gives 42; an id with no '=' is parsed whole.
                spec.scanNo = Convert.ToInt32(xmlReader.GetAttribute("id").Substring(xmlReader.GetAttribute("id").LastIndexOf('=') + 1));
            }
            else if (xmlReader.Name == "cvParam")
            {
                // Same level mapping and MS2 fallbacks as for mzXML, but the level comes from a
                // cvParam, so whether it precedes the filter string decides whether activation is
                // derived below.
                if (xmlReader.GetAttribute("name") == "ms level")
                {
                    if (xmlReader.GetAttribute("value") == "1")
                    {
                        spec.spectrumType = SpectrumType.MS1;
                    }

                    else if (xmlReader.GetAttribute("value") == "2")
                    {
                        spec.spectrumType = SpectrumType.MS2;
                        spec.precursorScan = lastMSNo;
                        if (spec.activationType == ActivationType.NONE)
                        {
                            spec.activationType = ActivationType.HCD;
                        }
                        if (spec.instrumentType == InstrumentType.NONE)
                        {
                            spec.instrumentType = InstrumentType.FTMS;
                        }
                    }
                    else if (xmlReader.GetAttribute("value") == "3")
                    {
                        spec.spectrumType = SpectrumType.MS3;
                    }
                    else
                    {
                        throw new InvalidXmlElementException("ms level", string.Format("do not support {0} yet.", xmlReader.GetAttribute("value")), xmlFilePath);
                    }
                }
                else if (xmlReader.GetAttribute("name") == "negative scan")
                {
                    // Only negative scans are marked; otherwise polarity stays as the new TandemMS
                    // has it.
                    spec.polarity = false;
                }
                else if (xmlReader.GetAttribute("name") == "centroid spectrum")
                {
                    spec.is_centroid = true;
                }
                else if (xmlReader.GetAttribute("name") == "scan start time")
                {
                    // Converts minutes to seconds, so 2.5 becomes 150; a time in seconds is kept.
                    spec.retentionTime = Convert.ToDouble(xmlReader.GetAttribute("value"), CultureInfo.InvariantCulture)
                        * (xmlReader.GetAttribute("unitName") == "second" ? 1 : 60);
                }
                else if (xmlReader.GetAttribute("name") == "filter string")
                {
                    // An ITMS prefix gives ITMS and anything else FTMS. Activation is set only if
                    // ms level 2 was already read; the combined checks come first, so a filter
                    // naming both ETD and HCD gives ETHCD rather than ETD. Matching ignores case.
                    spec.extraInfo = xmlReader.GetAttribute("value");
                    if (spec.extraInfo.StartsWith("ITMS"))
                    {
                        spec.instrumentType = InstrumentType.ITMS;
                    }
                    else
                    {
                        spec.instrumentType = InstrumentType.FTMS;
                    }
                    if (spec.spectrumType == SpectrumType.MS2)
                    {
                        string extraInfoUpper = spec.extraInfo.ToUpper();
                        if (extraInfoUpper.IndexOf("ETD") != -1 && extraInfoUpper.IndexOf("CID") != -1)
                        {
                            spec.activationType = ActivationType.ETCID;
                        }
                        else if (extraInfoUpper.IndexOf("ETD") != -1 && extraInfoUpper.IndexOf("HCD") != -1)
                        {
                            spec.activationType = ActivationType.ETHCD;
                        }
                        else if (extraInfoUpper.IndexOf("ETD") != -1)
                        {
                            spec.activationType = ActivationType.ETD;
                        }
                        else if (extraInfoUpper.IndexOf("HCD") != -1)
                        {
                            spec.activationType = ActivationType.HCD;
                        }
                        else if (extraInfoUpper.IndexOf("CID") != -1)
                        {
                            spec.activationType = ActivationType.CID;
                        }
                    }
                }
                else if (xmlReader.GetAttribute("name") == "ion injection time")
                {
                    spec.ionInjectionTime = Convert.ToDouble(xmlReader.GetAttribute("value"), CultureInfo.InvariantCulture);
                }
                else if (xmlReader.GetAttribute("name") == "isolation window target m/z")
                {
                    spec.activationCenter = Convert.ToDouble(xmlReader.GetAttribute("value"), CultureInfo.InvariantCulture);
                }
                else if (xmlReader.GetAttribute("name") == "selected ion m/z")
                {
                    // Used only while monoIsotopicMz is still below EPS, meaning unset or zero;
                    // the Thermo monoisotopic userParam below overwrites it unconditionally, so
                    // that value wins whichever comes first.
                    if (spec.monoIsotopicMz < ConstantParams.EPS)
                        spec.monoIsotopicMz = Convert.ToDouble(xmlReader.GetAttribute("value"), CultureInfo.InvariantCulture);
                }
                else if (xmlReader.GetAttribute("name") == "charge state")
                {
                    // Both charge bounds take the single charge state.
                    spec.lowerCharge = spec.upperCharge = Convert.ToInt32(xmlReader.GetAttribute("value"));
                }
            }
            else if (xmlReader.Name == "userParam" && xmlReader.GetAttribute("name") == "[Thermo Trailer Extra]Monoisotopic M/Z:")
            {
                spec.monoIsotopicMz = Convert.ToDouble(xmlReader.GetAttribute("value"), CultureInfo.InvariantCulture);
            }
            else if (xmlReader.Name == "binaryDataArray")
            {
                // Each binaryDataArray is read in its own subtree; its cvParams record precision,
                // compression and array kind, which the binary element then uses, so they must
                // come before it. Unknown cvParam names are only logged.
                XmlReader innerXmlReader = xmlReader.ReadSubtree();
                string precision = "";
                string compressionType = "";
                string arrayType = "";
                while (innerXmlReader.Read())
                {
                    if (innerXmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (innerXmlReader.Name == "cvParam")
                        {
                            if (innerXmlReader.GetAttribute("name") == "64-bit float")
                            {
                                precision = innerXmlReader.GetAttribute("name");
                            }
                            else if (innerXmlReader.GetAttribute("name") == "32-bit float")
                            {
                                precision = innerXmlReader.GetAttribute("name");
                            }
                            else if (innerXmlReader.GetAttribute("name") == "zlib compression")
                            {
                                compressionType = innerXmlReader.GetAttribute("name");
                            }
                            else if (innerXmlReader.GetAttribute("name") == "m/z array")
                            {
                                arrayType = innerXmlReader.GetAttribute("name");
                            }
                            else if (innerXmlReader.GetAttribute("name") == "intensity array")
                            {
                                arrayType = innerXmlReader.GetAttribute("name");
                            }
                            else
                            {
                                Utils.MyInfo(innerXmlReader.GetAttribute("name"));
                            }
                        }
                        else if (innerXmlReader.Name == "binary")
                        {
                            // Only zlib is accepted. The bytes are copied in machine byte order
                            // with no reversal as in mzXML, and their length sets the count: 24
                            // bytes give 3 doubles or 6 floats.
                            byte[] data = Convert.FromBase64String(innerXmlReader.ReadElementContentAsString());
                            if (compressionType == "zlib compression")
                            {
                                data = Ionic.Zlib.ZlibStream.UncompressBuffer(data);
                            }
                            else
                            {
                                throw new InvalidXmlElementException("compressionType", string.Format("do not support {0} yet.", compressionType), xmlFilePath);
                            }
                            double[] result;
                            if (precision == "64-bit float")
                            {
                                result = new double[data.Length / (8)];
                                Buffer.BlockCopy(data, 0, result, 0, data.Length);
                            }
                            else if (precision == "32-bit float")
                            {
                                float[] tmp_array32 = new float[data.Length / 4];
                                Buffer.BlockCopy(data, 0, tmp_array32, 0, data.Length);
                                result = Array.ConvertAll(tmp_array32, value => (double)value);
                            }
                            else
                            {
                                throw new InvalidXmlElementException("precision", string.Format("do not support {0} yet.", precision), xmlFilePath);
                            }
                            // The array kind chooses the target list, so masses and intensities
                            // come from separate arrays; a missing or unknown kind throws.
                            if (arrayType == "m/z array")
                            {
                                spec.masses = new List<double>(result);
                            }
                            else if (arrayType == "intensity array")
                            {
                                spec.intensities = new List<double>(result);
                            }
                            else
                            {
                                throw new InvalidXmlElementException("binary", string.Format("do not support {0} yet.", arrayType), xmlFilePath);
                            }
                        }
                    }
                }
            }
        }
    }
}
