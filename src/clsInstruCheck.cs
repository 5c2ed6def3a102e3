/*
 * Loads one instrument-check record from an XML file and copies its values into a copy of a
 * matching Excel template. Read picks the record type from the underscore-separated file name,
 * stores its index in DocTypeIndex and the path in srcFileName, then runs the matching reader,
 * which fills the private fields. Write later uses the same index to choose the template, the
 * output file name and the matching writer. The fields are the only link between the two halves,
 * so Read must run before Write on the same instance. Each reader and writer catches its own
 * exceptions and returns false instead of throwing.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace InfraredDistanceToolkit
{
    class clsInstruCheck
    {
        /// <summary>
        /// Record-type keywords matched against the file name; the position of a match becomes
        /// DocTypeIndex and also selects the entry at the same position in TemplatesFileName, so
        /// both arrays must keep the same order and length.
        /// </summary>
        private string[] fileTypeKeyWords = { "K", "R", "BarometerVerify", "ThermometerVerify", "PrismVerify" };
        /// <summary>
        /// Template paths relative to the process's current directory, indexed by DocTypeIndex in
        /// parallel with fileTypeKeyWords.
        /// </summary>
        private string[] TemplatesFileName = {"Templates\\K_Template.xls",
                                                        "Templates\\R_Template.xls" ,
                                                        "Templates\\BarometerCheck_Template.xls" ,
                                                        "Templates\\ThermometerCheck_Template.xls",
                                                        "Templates\\Prism_Template.xls"
                                                    };
        /// <summary>
        /// Index into fileTypeKeyWords and TemplatesFileName for the last file passed to Read; -1
        /// means no keyword matched, and Write then refuses to run.
        /// </summary>
        private int DocTypeIndex = -1;

        /// <summary>
        /// Path given to Read; every reader opens it, and Write splits its name again to build the
        /// output file name.
        /// </summary>
        private string srcFileName;
        private string workplaceName;
        private string workplaceID;
        private string groupName;
        private string groupID;
        private string obseverName;
        private string obseverID;
        private string recorderName;
        private string recorderID;
        private string groundName;
        private string groundCode;
        private string groundID;
        private string groundLatitude;
        private string groundLongitude;

        /// <summary>
        /// dtEnd is set only by the R and Prism readers, which write a start–end time range; the
        /// other record types use dtStart alone.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtEnd;

        /// <summary>
        /// Also filled by ReadPrismVerify and read back by WritePrismVerify, so it holds the
        /// instrument text for prism records as well as K records.
        /// </summary>
        private string K_InstrumentType;
        private string[] K_observedvalue;
        private string[] K_CorrectedNum;
        private string K_KValue;
        private string K_M;
        private string K_Mk;
        private string K_SumVV;

        private string R_EndDataTime;
        private string R_InstruID;
        private string R_Brandname;
        private string R_Model;
        private string R_SN;
        private string R_FreqMeterID;
        private string R_FreqMeterBrandname;
        private string R_FreqMeterModel;
        private string R_FreqMeterSN;
        private string[] R_DiastiMeterObservedValue;
        private string[] R_FreqMeterObservedValue;
        private string R_avgDisasti;
        private string R_avgFreq;
        private string[] R_FreqDiff;
        private string R_FreqDiffResult;
        private string R_RValue;

        /// <summary>
        /// Parallel arrays, one entry per Barometer element, all sized by ReadBaroVerify to the
        /// same count so that index i refers to the same instrument in each of them.
        /// </summary>
        private string[] BarometerNo;
        private string[] BarometerReading;
        private string[] BarometerFinalResult;
        private string[] BarometerCorrected;
        private string[] BarometerTempCorrect;
        private string[] BarometerSuppleCorrect;
        private string[] BarometerDiff;
        /// <summary>
        /// Starts as an empty string and is only overwritten when a DryTemp element exists, so a
        /// file without one leaves whatever an earlier Read stored on this instance.
        /// </summary>
        private string BaroDryTemp = "";


        private string[] ThermometerNo;
        private string[] ThermometerReading;
        private string[] ThermometerFinalResult;
        private string[] ThermometerCorrected;
        private string[] ThermometerDiff;

        /// <summary>
        /// PrismResult is always sized 2 and holds the two Result attributes; the other three
        /// arrays have one entry per VerifyReading element.
        /// </summary>
        private string[] PrismNo;
        private string[] PrismName;
        private string[] PrismReading;
        private string[] PrismResult;

        /// <summary>
        /// Returns true only when the file name maps to a known record type and that type's reader
        /// finishes without error. Fields are not cleared between calls, so values from a previous
        /// file can remain in fields the new reader does not set.
        /// </summary>
        public bool Read(string FileName)
        {
            DocTypeIndex = -1;
            string FileNameOnly = Path.GetFileNameWithoutExtension(FileName);

            // The record type sits in a fixed slot of the name: with two parts it is the first,
            // with three the middle. For example, "K_12" gives "K" and "Site_BarometerVerify_03"
            // gives "BarometerVerify"; any other part count leaves the whole name for an exact
            // match.
            string[] InsName = FileNameOnly.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (InsName.Length==2)
                FileNameOnly = InsName[0];
            else if (InsName.Length == 3)
                FileNameOnly = InsName[1];
            
            // The match is exact and case-sensitive, so "k_12" or "KConstant_12" is rejected and
            // DocTypeIndex stays -1.
            for (int i = 0; i < fileTypeKeyWords.Count(); i++)
            {
                if (FileNameOnly.Equals(fileTypeKeyWords[i]))
                {
                    DocTypeIndex = i;
                    break;
                }
            }
            // DocTypeIndex stays set even if the reader below fails, so Write can still find a
            // type for a file whose data did not load.
            if (DocTypeIndex == -1) return false;

            // The readers take the path from this field rather than a parameter, so it must be
            // assigned before the switch.
            srcFileName = FileName;
            bool r = false;
            switch (fileTypeKeyWords[DocTypeIndex])
            {
                case "K":
                    r = ReadK();
                    break;

                case "R":
                    r = ReadR();
                    break;

                case "BarometerVerify":
                    r = ReadBaroVerify();
                    break;

                case "ThermometerVerify":
                    r = ReadTherVerify();
                    break;

                case "PrismVerify":
                    r = ReadPrismVerify();
                    break;

                default:
                    break;
            }

            return r;
        }

        /// <summary>
        /// Reads a K record: workplace, date, instrument, group with optional observer and
        /// recorder, paired observed and corrected values, and the result attributes. Any missing
        /// required element or attribute throws inside the try, and the method returns false.
        /// </summary>
        private bool ReadK()
        {
            bool r = false;
            try
            {
                UserXmlReader xml = new UserXmlReader(srcFileName);

                //workplace
                string strPath = "/KConstant/workplace";
                XmlNode node = xml.GetNode(strPath);
                workplaceName = node.Attributes["name"].Value;
                workplaceID = node.Attributes["id"].Value;

                //DateTime
                strPath = "/KConstant/DateTime";
                node = xml.GetNode(strPath);
                dtStart = DateTime.Parse(node.Attributes["DateTime"].Value);

                //Instru
                strPath = "/KConstant/Instrument";
                node = xml.GetNode(strPath);
                // When the InstrumentType attribute is absent the indexer returns null and .Value
                // throws; the catch then builds the text from the model and sn attributes, and
                // throws again if those are missing too.
                try
                {
                    K_InstrumentType = node.Attributes["InstrumentType"].Value;
                }
                catch (System.Exception ex)
                {
                    K_InstrumentType = node.Attributes["model"].Value + " №" + node.Attributes["sn"].Value;
                }

                //group
                strPath = "/KConstant/group";
                node = xml.GetNode(strPath);
                groupName = node.Attributes["name"].Value;
                groupID = node.Attributes["id"].Value;

                // Observer and recorder are optional here: an absent element leaves the name and
                // id fields with their previous values rather than clearing them.
                strPath = "/KConstant/group/obsever";
                node = xml.GetNode(strPath);
                if (node != null)
                {
                    obseverName = node.Attributes["name"].Value;
                    obseverID = node.Attributes["id"].Value;
                }
                strPath = "/KConstant/group/recorder";
                node = xml.GetNode(strPath);
                if (node != null)
                {
                    recorderName = node.Attributes["name"].Value;
                    recorderID = node.Attributes["id"].Value;
                }

                //observedvalue 
                strPath = "/KConstant/observedvalue/value";
                // An empty observation list is rejected before any array is allocated, so
                // K_observedvalue keeps its previous contents.
                XmlNodeList nl = xml.GetNodeList(strPath);
                if (nl.Count == 0)
                {
                    return false;
                }
                strPath = "/KConstant/CorrectedNum/value";
                XmlNodeList nlCorrectedNum = xml.GetNodeList(strPath);

                // The two lists are consumed pairwise by index, both here and in WriteK, so
                // unequal counts are rejected instead of indexing past the shorter list.
                if (nl.Count != nlCorrectedNum.Count)
                {
                    return false;
                }

                K_observedvalue = new string[nl.Count];
                K_CorrectedNum = new string[nl.Count];

                for (int i = 0; i < nl.Count; i++)
                {
                    K_observedvalue[i] = nl[i].InnerText;
                    K_CorrectedNum[i] = nlCorrectedNum[i].InnerText;
                }

                //Result 
                strPath = "/KConstant/result";
                // The result attributes are kept as strings; WriteK parses K_KValue as a double,
                // so it must be numeric in the current culture.
                node = xml.GetNode(strPath);
                K_KValue = node.Attributes["K"].Value;
                K_M = node.Attributes["M"].Value;
                K_Mk = node.Attributes["Mk"].Value;
                K_SumVV = node.Attributes["SumVV"].Value;

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }
        /// <summary>
        /// Reads an R record: workplace, group, optional observer and recorder, a start–end time,
        /// the distance-meter and frequency-meter identities, their averages, the paired observed
        /// values and the result. The distance-meter and frequency-meter lists must be non-empty
        /// and of equal length.
        /// </summary>
        private bool ReadR()
        {
            bool r = false;
            try
            {
                UserXmlReader xml = new UserXmlReader(srcFileName);

                //workplace
                string strPath = "/RConstant/workplace";
                XmlNode node = xml.GetNode(strPath);
                workplaceName = node.Attributes["name"].Value;
                workplaceID = node.Attributes["id"].Value;

                //group
                strPath = "/RConstant/group";
                node = xml.GetNode(strPath);
                groupName = node.Attributes["name"].Value;
                groupID = node.Attributes["id"].Value;

                // The observer and recorder are looked up directly under the root here, not under
                // group as in the K format.
                strPath = "/RConstant/obsever";
                node = xml.GetNode(strPath);
                if (node != null)
                {
                    obseverName = node.Attributes["name"].Value;
                    obseverID = node.Attributes["id"].Value;
                }
                strPath = "/RConstant/recorder";
                node = xml.GetNode(strPath);
                if (node != null)
                {
                    recorderName = node.Attributes["name"].Value;
                    recorderID = node.Attributes["id"].Value;
                }

                //DateTime
                strPath = "/RConstant/observerDateTime";
                node = xml.GetNode(strPath);
                // Both start and end must parse as dates; WriteR prints only their time of day as
                // a range.
                dtStart = DateTime.Parse(node.Attributes["start"].Value);
                dtEnd = DateTime.Parse(node.Attributes["end"].Value);
                
                //Instru and FreqMeter
                strPath = "/RConstant/DiastiMeter";
                node = xml.GetNode(strPath);
                R_InstruID = node.Attributes["instruid"].Value;
                R_Brandname = node.Attributes["brandname"].Value;
                R_Model = node.Attributes["model"].Value;
                R_SN = node.Attributes["sn"].Value;

                strPath = "/RConstant/FreqMeter";
                node = xml.GetNode(strPath);
                R_FreqMeterID = node.Attributes["instruid"].Value;
                R_FreqMeterBrandname = node.Attributes["brandname"].Value;
                R_FreqMeterModel = node.Attributes["model"].Value;
                R_FreqMeterSN = node.Attributes["sn"].Value;

                strPath = "/RConstant/DiastiMeterObservedValue";
                node = xml.GetNode(strPath);
                // The averages come from attributes on the parent elements, while the individual
                // readings are their value children read below.
                R_avgDisasti = node.Attributes["AverageValue"].Value;

                strPath = "/RConstant/FreqMeterObservedValue";
                node = xml.GetNode(strPath);
                R_avgFreq = node.Attributes["AverageValue"].Value;

                //observedvalue 
                strPath = "/RConstant/DiastiMeterObservedValue/value";
                // The count of distance readings sets the size of all three arrays, including
                // R_FreqDiff.
                XmlNodeList nlDisastiValue = xml.GetNodeList(strPath);
                if (nlDisastiValue.Count == 0)
                {
                    return false;
                }
                strPath = "/RConstant/FreqMeterObservedValue/value";
                XmlNodeList nlFreqValue = xml.GetNodeList(strPath);

                if (nlDisastiValue.Count != nlFreqValue.Count)
                {
                    return false;
                }

                R_DiastiMeterObservedValue = new string[nlDisastiValue.Count];
                R_FreqMeterObservedValue = new string[nlDisastiValue.Count];
                R_FreqDiff = new string[nlDisastiValue.Count];

                // FreqDiff values are optional: if none exist, every R_FreqDiff entry stays null.
                // If some exist but fewer than the readings, the index throws and the method
                // returns false.
                strPath = "/RConstant/FreqDiff/value";
                XmlNodeList nlFreqDiff = xml.GetNodeList(strPath);

                for (int i = 0; i < nlDisastiValue.Count; i++)
                {
                    R_DiastiMeterObservedValue[i] = nlDisastiValue[i].InnerText;
                    R_FreqMeterObservedValue[i] = nlFreqValue[i].InnerText;
                    if (nlFreqDiff.Count!=0)
                    {
                        R_FreqDiff[i] = nlFreqDiff[i].InnerText;
                    }
                }

                //Result
                strPath = "/RConstant/result";
                node = xml.GetNode(strPath);
                R_FreqDiffResult = node.Attributes["FreqDiff"].Value;
                R_RValue = node.Attributes["R"].Value;

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Reads a barometer check: workplace, group with required observer and recorder, an
        /// optional date, the ground station, an optional dry temperature and one Barometer element
        /// per instrument. Unlike ReadK, a missing observer or recorder element throws here and
        /// fails the read.
        /// </summary>
        private bool ReadBaroVerify()
        {
            bool r = false;
            try
            {
                UserXmlReader xml = new UserXmlReader(srcFileName);

                //workplace
                string strPath = "/BarometerVerify";
                string strItemPath = strPath + "/workplace";
                XmlNode node = xml.GetNode(strItemPath);
                workplaceName = node.Attributes["name"].Value;
                workplaceID = node.Attributes["id"].Value;

                //group
                strItemPath = strPath + "/group";
                node = xml.GetNode(strItemPath);
                groupName = node.Attributes["name"].Value;
                groupID = node.Attributes["id"].Value;
                // node.Attributes is read without a null check, so an absent element throws and
                // the method returns false.
                strItemPath = strPath + "/group/obsever";
                node = xml.GetNode(strItemPath);
                obseverName = node.Attributes["name"].Value;
                obseverID = node.Attributes["id"].Value;
                strItemPath = strPath + "/group/recorder";
                node = xml.GetNode(strItemPath);
                recorderName = node.Attributes["name"].Value;
                recorderID = node.Attributes["id"].Value;

                //DateTime
                strItemPath = strPath + "/DateTime";
                node = xml.GetNode(strItemPath);
                // When DateTime is absent, dtStart keeps its previous value, which is
                // default(DateTime) on a new instance.
                if (node != null)
                    dtStart = DateTime.Parse(node.Attributes["DateTime"].Value);

                strItemPath = strPath + "/ground";
                node = xml.GetNode(strItemPath);
                groundName = node.Attributes["name"].Value;
                groundCode = node.Attributes["code"].Value;
                groundID = node.Attributes["id"].Value;
                groundLatitude = node.Attributes["latitude"].Value;
                groundLongitude = node.Attributes["longitude"].Value;

                //DryTemp
                strItemPath = strPath + "/DryTemp";
                // The single dry-temperature value is later copied into the same row for every
                // barometer column.
                node = xml.GetNode(strItemPath);
                if (node != null)
                    BaroDryTemp = node.Attributes["value"].Value;

                // Each Barometer element gives one column in the output sheet.
                strItemPath = strPath + "/Barometer";
                XmlNodeList nl = xml.GetNodeList(strItemPath);
                if (nl.Count == 0)
                {
                    return false;
                }
                BarometerNo = new string[nl.Count];
                BarometerReading = new string[nl.Count];
                BarometerFinalResult = new string[nl.Count];
                BarometerCorrected = new string[nl.Count];
                BarometerTempCorrect = new string[nl.Count];
                BarometerSuppleCorrect = new string[nl.Count];
                BarometerDiff = new string[nl.Count];

                for (int i = 0; i < nl.Count; i++)
                {
                    BarometerNo[i] = nl[i].Attributes["No"].Value;
                    // InnerText must hold at least six comma-separated fields in the order
                    // reading, corrected, temperature correction, supplementary correction, final
                    // result, difference. Empty entries are dropped, so "1,,2,3,4,5,6" shifts
                    // fields left and the reading at index 5 is 6; fewer than six fields throws
                    // and fails the read.
                    string[] r1 = nl[i].InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    BarometerReading[i] = r1[0];
                    BarometerCorrected[i] = r1[1];
                    BarometerTempCorrect[i] = r1[2];
                    BarometerSuppleCorrect[i] = r1[3];
                    BarometerFinalResult[i] = r1[4];
                    BarometerDiff[i] = r1[5];
                }

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Reads a thermometer check with the same header layout as ReadBaroVerify and one
        /// Thermometer element per instrument; there is no dry-temperature element in this format.
        /// </summary>
        private bool ReadTherVerify()
        {
            bool r = false;
            try
            {
                UserXmlReader xml = new UserXmlReader(srcFileName);

                //workplace
                string strPath = "/ThermometerVerify";
                string strItemPath = strPath + "/workplace";
                XmlNode node = xml.GetNode(strItemPath);
                workplaceName = node.Attributes["name"].Value;
                workplaceID = node.Attributes["id"].Value;

                //group
                strItemPath = strPath + "/group";
                node = xml.GetNode(strItemPath);
                groupName = node.Attributes["name"].Value;
                groupID = node.Attributes["id"].Value;
                strItemPath = strPath + "/group/obsever";
                node = xml.GetNode(strItemPath);
                obseverName = node.Attributes["name"].Value;
                obseverID = node.Attributes["id"].Value;
                strItemPath = strPath + "/group/recorder";
                node = xml.GetNode(strItemPath);
                recorderName = node.Attributes["name"].Value;
                recorderID = node.Attributes["id"].Value;


                //DateTime
                strItemPath = strPath + "/DateTime";
                node = xml.GetNode(strItemPath);
                if (node != null)
                    dtStart = DateTime.Parse(node.Attributes["DateTime"].Value);

                strItemPath = strPath + "/ground";
                node = xml.GetNode(strItemPath);
                groundName = node.Attributes["name"].Value;
                groundCode = node.Attributes["code"].Value;
                groundID = node.Attributes["id"].Value;
                groundLatitude = node.Attributes["latitude"].Value;
                groundLongitude = node.Attributes["longitude"].Value;

                strItemPath = strPath + "/Thermometer";
                XmlNodeList nl = xml.GetNodeList(strItemPath);
                if (nl.Count == 0)
                {
                    return false;
                }
                ThermometerNo = new string[nl.Count];
                ThermometerReading = new string[nl.Count];
                ThermometerFinalResult = new string[nl.Count];
                ThermometerCorrected = new string[nl.Count];

                ThermometerDiff = new string[nl.Count];

                for (int i = 0; i < nl.Count; i++)
                {
                    ThermometerNo[i] = nl[i].Attributes["No"].Value;
                    // Each text needs at least four comma-separated fields: reading, corrected
                    // value, final result and difference. Empty entries are dropped before
                    // indexing, as in the barometer reader.
                    string[] r1 = nl[i].InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    ThermometerReading[i] = r1[0];
                    ThermometerCorrected[i] = r1[1];
                    ThermometerFinalResult[i] = r1[2];
                    ThermometerDiff[i] = r1[3];
                }

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Reads a prism check: workplace, group with required observer and recorder, the
        /// observation instrument, a start–end time, one VerifyReading per prism and a Result with
        /// two values.
        /// </summary>
        private bool ReadPrismVerify()
        {
            bool r = false;
            try
            {
                UserXmlReader xml = new UserXmlReader(srcFileName);

                //workplace
                string strPath = "/PrismVerify";
                string strItemPath = strPath + "/workplace";
                XmlNode node = xml.GetNode(strItemPath);
                workplaceName = node.Attributes["name"].Value;
                workplaceID = node.Attributes["id"].Value;

                //group
                strItemPath = strPath + "/group";
                node = xml.GetNode(strItemPath);
                groupName = node.Attributes["name"].Value;
                groupID = node.Attributes["id"].Value;
                strItemPath = strPath + "/group/obsever";
                node = xml.GetNode(strItemPath);
                obseverName = node.Attributes["name"].Value;
                obseverID = node.Attributes["id"].Value;
                strItemPath = strPath + "/group/recorder";
                node = xml.GetNode(strItemPath);
                recorderName = node.Attributes["name"].Value;
                recorderID = node.Attributes["id"].Value;

                //Instru
                strItemPath = strPath + "/observationInstrument";
                node = xml.GetNode(strItemPath);
                // Stored in the same field the K format uses, and WritePrismVerify reads it from
                // there.
                K_InstrumentType = node.Attributes["model"].Value + " №" + node.Attributes["sn"].Value;

                //DateTime
                strItemPath = strPath + "/observerDateTime";
                node = xml.GetNode(strItemPath);
                dtStart = DateTime.Parse(node.Attributes["start"].Value);
                dtEnd = DateTime.Parse(node.Attributes["end"].Value);

                //PrismVerifyReadings
                strItemPath = strPath + "/PrismVerifyReadings/VerifyReading";
                XmlNodeList nl = xml.GetNodeList(strItemPath);
                if (nl.Count == 0)
                {
                    return false;
                }
                PrismNo = new string[nl.Count];
                PrismName = new string[nl.Count];
                PrismReading = new string[nl.Count];
                // Always two slots, filled from the FreqDiff1 and FreqDiff2 attributes of Result
                // below.
                PrismResult = new string[2];

                for (int i = 0; i < nl.Count; i++)
                {
                    PrismNo[i] = nl[i].Attributes["PrismNo"].Value;
                    PrismName[i] = nl[i].Attributes["PrismName"].Value;
                    // The whole comma-separated reading list is kept as one string;
                    // WritePrismVerify splits it and needs at least 23 fields.
                    PrismReading[i] = nl[i].InnerText;
                }
                
                strItemPath = strPath + "/Result";
                node = xml.GetNode(strItemPath);
                PrismResult[0] = node.Attributes["FreqDiff1"].Value;
                PrismResult[1] = node.Attributes["FreqDiff2"].Value;

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Writes the data loaded by Read into a copy of the matching template and saves it under
        /// BaseDir. Returns false when no type is set, when the template file is missing, when
        /// Excel or saving fails, or when the type-specific writer fails. In that last case the
        /// workbook has still been saved.
        /// </summary>
        public bool Write(string BaseDir)
        {
            Excel.Application excel = null;
            try
            {
                string FileNameOnly = Path.GetFileNameWithoutExtension(srcFileName);
                string[] InsName = FileNameOnly.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                
                // This is the only check on Read's state; the data fields are not checked, so
                // callers should call Write only after Read returned true.
                if (DocTypeIndex == -1) return false;
                string templatesFileName = TemplatesFileName[DocTypeIndex];
                string resultFileName = "";
                clsGround g = new clsGround();
                UIMisc uiMisc = new UIMisc();

                //打开Excel
                excel = new Excel.Application();
                if (excel == null)
                {
                    Console.WriteLine("EXCEL could not be started. Check that your office installation and project references are correct.");
                    return false;
                }
                // Alerts are turned off so that saving over an existing file does not stop for a
                // prompt.
                excel.Visible = true;
                excel.DisplayAlerts = false;

               
                // The template is resolved against the current directory, not the executable's
                // folder, so the working directory must contain the Templates folder.
                string filefullname = Path.Combine(System.Environment.CurrentDirectory, templatesFileName);
                FileInfo fi = new FileInfo(filefullname);
                if (!fi.Exists)
                {
                    // This exception is caught by the catch below, which closes Excel, and the
                    // method returns false.
                    throw new Exception("模板文件" + filefullname + "不存在。");
                }

                // Every optional argument of Workbooks.Open is passed as Type.Missing so Excel
                // uses its default.
                Excel.Workbook wb = excel.Workbooks.Open(filefullname, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                excel.ActiveWindow.View = Excel.XlWindowView.xlPageBreakPreview;
                uiMisc.StopWatchStart();
                // Worksheet indexes in Excel interop start at 1, so this is the first sheet of the
                // template.
                Excel.Worksheet ws = (Excel.Worksheet)wb.Worksheets[1];
                // A half-filled sheet is still saved, but Write then returns false.
                bool filled = true;
                switch (fileTypeKeyWords[DocTypeIndex])
                {
                    case "K":
                        // The part at index 1 is the suffix for a two-part name such as "K_12",
                        // giving the suffix "12". A three-part name puts the type keyword itself
                        // at index 1. A one-part name throws, which the catch turns into false.
                        resultFileName = "测距仪加常数测定表_" + InsName[1];
                        filled = WriteK(ws);
                        break;

                    case "R":
                        resultFileName = "测距仪工作频率偏差的检验与校正记录表_" + InsName[1];
                        filled = WriteR(ws);
                        break;

                    case "BarometerVerify":
                        // Barometer and thermometer names must have three parts, because both the
                        // prefix at index 0 and the suffix at index 2 are used.
                        resultFileName = InsName[0] + "_空盒气压表校核表_" + InsName[2];
                        filled = WriteBaroVerify(ws);
                        break;

                    case "ThermometerVerify":
                        resultFileName = InsName[0] + "_通风干湿温度表的校核_" + InsName[2];
                        filled = WriteTherVerify(ws);
                        break;

                    case "PrismVerify":
                        resultFileName = "反射棱镜的校核_" + InsName[1];
                        filled = WritePrismVerify(ws);
                        break;

                    default:
                        break;
                }
                // A fallback name so the save path always has a file name, used only if the type
                // matched no case above.
                if (resultFileName == "") resultFileName = "未知仪检类型";

                excel.DisplayAlerts = false;
                resultFileName += @".xls";
                string resultFileFullName = Path.Combine(BaseDir, resultFileName);

                // The workbook is saved whether or not the writer succeeded, so a partly filled
                // sheet still reaches disk.
                g.SaveAsExcelFile(wb, resultFileFullName, true, 2);

                // Quit alone may leave the Excel process running, so excelKill is called right
                // after on the same application object.
                excel.Quit();
                g.excelKill(excel); //强行杀死忽略的进程
                excel = null;

                return filled;
            }
            catch (System.Exception ex)
            {
                //出错时关闭已启动的Excel
                if (excel != null)
                {
                    // Cleanup for any failure after Excel has started, so a failed export does not
                    // leave a visible Excel instance open.
                    excel.Quit();
                    new clsGround().excelKill(excel);
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the K template: names after the labels in row 2, the instrument and date in row 3,
        /// observed values from row 5, adjusted values from row 18 and the result lines in rows
        /// 30–32.
        /// </summary>
        private bool WriteK(Excel.Worksheet ws)
        {
            bool r = false;
            try
            {
                int iRow = 2;
                // The template cell holds a label; reading its Text and writing label + value
                // keeps the label in front of the name.
                string str = ws.Cells[iRow, "B"].Text;
                ws.Cells[iRow, "B"] = str + obseverName;
                str = ws.Cells[iRow, "C"].Text;
                ws.Cells[iRow, "C"] = str + recorderName;

                iRow = 3;
                ws.Cells[iRow, "C"] = K_InstrumentType;
                ws.Cells[iRow, "E"] = dtStart.ToString("yyyy年MM月dd日");

                iRow = 5;
                // The same observed value goes into both column C and column E of each row,
                // starting at row 5, one row per reading.
                for (int j = 0; j < K_observedvalue.Length; j++)
                {
                    ws.Cells[iRow+j, "C"] = K_observedvalue[j];
                    ws.Cells[iRow + j, "E"] = K_observedvalue[j];
                }

                iRow = 18;
                for (int j = 0; j < K_observedvalue.Length; j++)
                {
                    // Any value that does not parse as a double throws and makes WriteK return
                    // false, though the cells written so far stay on the sheet.
                    double t1 = double.Parse(K_observedvalue[j]);
                    double t2 = double.Parse(K_CorrectedNum[j]);
                    double t3 = double.Parse(K_KValue);
                    // K and the correction are divided by 1000 before they are added to the
                    // observation. For example, 100.0 with K = 2.5 and a correction of 1.5 gives
                    // 100.0 + 0.0025 + 0.0015 = 100.004, which is passed to Misc.jw with 5.
                    ws.Cells[iRow + j, "C"] = Misc.jw((t1 + t3 / 1000 + t2 / 1000).ToString(),5);
                    ws.Cells[iRow + j, "E"] = K_CorrectedNum[j];
                }

                // For the result rows the value goes before the template text, the reverse of the
                // name cells, so any label in column D ends up after it.
                iRow = 30;
                str = ws.Cells[iRow, "D"].Text;
                ws.Cells[iRow, "D"] = K_KValue + str;
                iRow = 31;
                str = ws.Cells[iRow, "D"].Text;
                ws.Cells[iRow, "D"] = K_Mk + str;
                iRow = 32;
                str = ws.Cells[iRow, "D"].Text;
                ws.Cells[iRow, "D"] = K_SumVV + str;

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }
        /// <summary>
        /// Fills the R template: the names in row 5, the instruments with the date and time range
        /// in rows 6–7, one row per reading from row 11, and the averages and results in row 31.
        /// </summary>
        private bool WriteR(Excel.Worksheet ws)
        {
            bool r = false;
            try
            {
                int iRow = 5;
                string str = ws.Cells[iRow, "B"].Text;
                ws.Cells[iRow, "B"] = str + obseverName;
                str = ws.Cells[iRow, "D"].Text;
                ws.Cells[iRow, "D"] = str + recorderName;

                iRow = 6;
                str = ws.Cells[iRow, "B"].Text;
                ws.Cells[iRow, "B"] = str + R_Model + " №" + R_SN;
                str = ws.Cells[iRow, "E"].Text;
                ws.Cells[iRow, "E"] = str + dtStart.ToString("yyyy年MM月dd日");

                iRow = 7;
                str = ws.Cells[iRow, "B"].Text;
                ws.Cells[iRow, "B"] = str + R_FreqMeterModel + " №" + R_FreqMeterSN;
                str = ws.Cells[iRow, "E"].Text;
                // Only the hours and minutes of the start and end are shown, for example
                // "09:00-09:45"; the date is written in row 6.
                ws.Cells[iRow, "E"] = str + dtStart.ToString("HH:mm") + "-" + dtEnd.ToString("HH:mm");

                iRow = 8;
                for (int j = 0; j < R_DiastiMeterObservedValue.Length; j++)
                {
                    // Readings start at row 11 regardless of iRow. Row 31 holds the averages, so
                    // up to 20 readings fit (rows 11–30).
                    ws.Cells[11 + j, "D"] = R_DiastiMeterObservedValue[j];
                    ws.Cells[11 + j, "E"] = R_FreqMeterObservedValue[j];
                    // Entries stay null when the file had no FreqDiff values, and the cells are
                    // assigned null.
                    ws.Cells[11 + j, "F"] = R_FreqDiff[j];
                }

                iRow = 31;
                ws.Cells[iRow, "D"] = R_avgDisasti;
                ws.Cells[iRow, "E"] = R_avgFreq;
                ws.Cells[iRow, "F"] = R_FreqDiffResult;
                ws.Cells[iRow, "H"] = R_RValue;
                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Fills the barometer template: the station name, its coordinates, the names and the date,
        /// then one column per barometer starting at column C (3).
        /// </summary>
        private bool WriteBaroVerify(Excel.Worksheet ws)
        {
            bool r = false;
            try
            {
                int iRow = 4;
                ws.Cells[iRow, "C"] = groundName;

                iRow = 5;
                // The coordinate must contain a "."; the digits before it become degrees and those
                // after it minutes, so "116.25" becomes "116°25′". Without a dot, IndexOf returns
                // -1, Substring throws and the method returns false.
                int ind = groundLongitude.IndexOf(".");
                ws.Cells[iRow, "C"] = groundLongitude.Substring(0, ind) + "°" + groundLongitude.Substring(ind + 1) + "′";
                ind = groundLatitude.IndexOf(".");
                ws.Cells[iRow, "F"] = groundLatitude.Substring(0, ind) + "°" + groundLatitude.Substring(ind + 1) + "′";

                iRow = 6;
                ws.Cells[iRow, "C"] = obseverName;
                ws.Cells[iRow, "E"] = recorderName;

                iRow = 7;
                ws.Cells[iRow, "C"] = dtStart.ToString("yyyy年MM月dd日");

                // Column 3 + i puts barometer 0 in C, barometer 1 in D and so on; rows 15 and 16
                // are left as the template has them.
                for (int i = 0; i < BarometerNo.Length; i++)
                {
                    iRow = 9;
                    ws.Cells[iRow, 3 + i] = BarometerNo[i];

                    iRow = 10;
                    ws.Cells[iRow, 3 + i] = BarometerReading[i];

                    iRow = 11;
                    // The same dry temperature goes into row 11 for every column; the null check
                    // covers a null field, while an absent DryTemp element leaves the field as
                    // written by an earlier read.
                    ws.Cells[iRow, 3 + i] = (BaroDryTemp == null) ? "" : BaroDryTemp;

                    iRow = 12;
                    ws.Cells[iRow, 3 + i] = BarometerSuppleCorrect[i];

                    iRow = 13;
                    ws.Cells[iRow, 3 + i] = BarometerCorrected[i];

                    iRow = 14;
                    ws.Cells[iRow, 3 + i] = BarometerTempCorrect[i];

                    iRow = 17;
                    ws.Cells[iRow, 3 + i] = BarometerFinalResult[i];

                    iRow = 18;
                    ws.Cells[iRow, 3 + i] = BarometerDiff[i];
                }

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Fills the thermometer template with the same header layout as the barometer sheet and
        /// one column per thermometer from column C.
        /// </summary>
        private bool WriteTherVerify(Excel.Worksheet ws)
        {
            bool r = false;
            try
            {
                int iRow = 4;
                ws.Cells[iRow, "C"] = groundName;

                iRow = 5;
                int ind = groundLongitude.IndexOf(".");
                ws.Cells[iRow, "C"] = groundLongitude.Substring(0, ind) + "°" + groundLongitude.Substring(ind + 1) + "′";
                ind = groundLatitude.IndexOf(".");
                ws.Cells[iRow, "F"] = groundLatitude.Substring(0, ind) + "°" + groundLatitude.Substring(ind + 1) + "′";

                iRow = 6;
                ws.Cells[iRow, "C"] = obseverName;
                ws.Cells[iRow, "E"] = recorderName;

                iRow = 7;
                ws.Cells[iRow, "C"] = dtStart.ToString("yyyy年MM月dd日");

                for (int i = 0; i < ThermometerNo.Length; i++)
                {
                    iRow = 9;
                    ws.Cells[iRow, 3 + i] = ThermometerNo[i];

                    iRow = 10;
                    ws.Cells[iRow, 3 + i] = ThermometerReading[i];

                    // Row 11, which holds the dry temperature on the barometer sheet, is left as
                    // the template has it here.
                    iRow = 12;
                    ws.Cells[iRow, 3 + i] = ThermometerCorrected[i];

                    iRow = 13;
                    ws.Cells[iRow, 3 + i] = ThermometerFinalResult[i];

                    iRow = 14;
                    ws.Cells[iRow, 3 + i] = ThermometerDiff[i];
                }

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }

        /// <summary>
        /// Fills the prism template: the names and instrument with the date and time range in rows
        /// 4–5, then two rows per prism starting at row 7, and the two results in row 27.
        /// </summary>
        private bool WritePrismVerify(Excel.Worksheet ws)
        {
            bool r = false;
            try
            {
                int iRow = 4;
                ws.Cells[iRow, "C"] = obseverName;
                ws.Cells[iRow, "G"] = recorderName;

                iRow = 5;
                ws.Cells[iRow, "C"] = K_InstrumentType;
                ws.Cells[iRow, "H"] = dtStart.ToString("yyyy年MM月dd日");
                ws.Cells[iRow, "M"] = dtStart.ToString("HH:mm") + "-" + dtEnd.ToString("HH:mm");
               
                for (int i = 0; i < PrismNo.Length; i++)
                {
                    // Each prism takes a pair of rows: prism 0 uses rows 7–8, prism 1 rows 9–10,
                    // so ten prisms fill rows 7–26 before the results row.
                    iRow = 7 + 2 * i;
                    ws.Cells[iRow, 2] = PrismNo[i];
                    ws.Cells[iRow, 3] = "正镜";
                    ws.Cells[iRow + 1, 3] = "倒镜";
                    // The reading string needs at least 23 fields after empty entries are dropped;
                    // fewer makes the index below throw and the method returns false with the
                    // earlier prisms already written.
                    string[] testResut = PrismReading[i].Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Fields 0–10 go across columns D–N (4–14) of the first row of the pair, and
                    // fields 11–21 across the same columns of the second row, each passed through
                    // Misc.jw with 4.
                    for (int j = 0; j < 11; j++)
                    {
                        ws.Cells[iRow, 4 + j] = Misc.jw(testResut[j], 4);
                        ws.Cells[iRow + 1, 4 + j] = Misc.jw(testResut[11 + j], 4);
                    }
                    // Field 22 goes only into column O (15) of the first row of the pair, with 5
                    // passed to Misc.jw instead of 4.
                    ws.Cells[iRow, 15] = Misc.jw(testResut[22], 5);

                }

                // The results are written after the prism loop, so they take columns 5 and 12 of
                // row 27 even if an eleventh prism had reached that row.
                iRow = 27;
                ws.Cells[iRow, 5] = Misc.jw(PrismResult[0], 1);
                ws.Cells[iRow, 12] = Misc.jw(PrismResult[1], 2);

                r = true;
            }
            catch (System.Exception ex)
            {
            }
            return r;
        }
    }

}
