using System;
using System.Linq;
using System.IO;
using System.Text;

using System.Xml;

namespace InfraredDistanceToolkit
{
    /// <summary>
    /// Every constructor allocates ten readings and four meteorological samples per array, and
    /// every parser and writer indexes these arrays at those fixed sizes.
    /// </summary>
    public class clsSide
    {

        #region 引用属性

        // 文件全路径（目录+文件名）
        public String FilePath;
        /// <summary>
        /// FilePath always ends with a backslash, so the code joins FilePath + FileName directly to
        /// get the full path.
        /// </summary>
        public String FileName;

        // 观测成果是否被取舍。true： 该边最终采用
        public Boolean IsValid;

        // 仪器名称、编号、气象仪器编号
        public String InstrumentName;
        public String InstrumnetNo;
        public String InstruBarometerNo;
        public String InstruThermometerNo;
        public String MirrorBarometerNo;
        public String MirrorThermometerNo;

        // 观测时间
        public DateTime ObserveDate;
        /// <summary>
        /// ObserveDateString is always yyyy-MM-dd. ObserveTimeSpan holds the start and end joined
        /// by '-', for example "08:10-09:25", and ExportContent needs both parts.
        /// </summary>
        public String ObserveDateString;
        public String ObserveTimeSpan;

        /// <summary>
        /// When a file's name without its extension equals this marker, both readers skip the file
        /// and instead set SideName to this value and ObserveLightSegment to INVALID_LIGHT_SEGMENT.
        /// </summary>
        public static String INVALID_FILE_NAME = "空白边";
        public static String INVALID_LIGHT_SEGMENT = "100"; 

        // 观测模式
        public String ObserveMode;

        // 光段
        public String ObserveLightSegment;

        // 天气、风向、风力、观测气象条件
        public String WeatherString;
        /// <summary>
        /// In .ALL files the codes come from one hyphen-joined token group, and WindScale and
        /// WindScaleCode get the same value. In XML files the codes and their text forms are
        /// separate attributes.
        /// </summary>
        public String WeatherCode;
        public String WindDirection;
        public String WindDirectionCode;
        public String WindScale;
        public String WindScaleCode;
        public String Visibility;

        // 测区经纬度
        public String GroundLongitude;
        /// <summary>
        /// Decimal degrees are recomputed by ConvertLonLat from the DMS string in the field just
        /// above, so they carry that string's truncation to whole seconds.
        /// </summary>
        public Double Longitude;
        public String GroundLatitude;
        public Double Latitude;

        public String InstruFrequency;
        public String MirroFrequency;

        /// <summary>
        /// SideName is built from these two names joined by "─".
        /// </summary>
        public String InstrStationName;
        public String MirroStationName;
        public String SideName;
        public String MirrorNo;

        /// <summary>
        /// Elevations are kept as text and parsed to decimal only when CaclResult computes the
        /// distances.
        /// </summary>
        public String InstruStationHeight;
        public String MirroStationHeight;


        // 气压、干温、湿温
        public double[] BarometricValue;
        /// <summary>
        /// Indexes 0 and 1 hold instrument-station samples and indexes 2 and 3 hold mirror-station
        /// samples, as CaclResult's half split and ExportContent's column order both assume.
        /// </summary>
        public double[] DryTempValue;
        public double[] WetTempValue;

        // 粗侧长
        public double LooseMeasureSideLength;

        // 读数值
        public double[] Readings;
        /// <summary>
        /// Filled from the full XML reading text, or by CaclResult for .ALL files as reconstructed
        /// lengths. For XML sides, CaclResult needs all ten entries to parse as numbers.
        /// </summary>
        public String[] ReadingsString;

        // 仪器高、反射镜高
        public String InstruHeight;
        /// <summary>
        /// Parsed to decimal in CaclResult, so each must hold a plain number.
        /// </summary>
        public String MirroHeight;

        // 斜距
        public double SlantDistance;

        // 平距
        public Double HorizontalDistance;
        /// <summary>
        /// For .ALL files, Read(String) derives each name from its code, and Write10 rebuilds each
        /// code from its name.
        /// </summary>
        public String ObserverName;
        public String ObserverCode;
        public String RecorderName;
        public String RecorderCode;

        // 返工序号
        public String ReworkNo;
        // 返工原因
        public String ReworkResion;

        // 仪器预制常数
        public String MultConst;
        // 棱镜常数
        public String AddConst;

        // 成果序号
        public String ResultNo;

        #endregion

        #region 扩充属性

        // 工区
        public String Workplace;
        /// <summary>
        /// Of these grouping fields, this file assigns only Workplace, in Read20, and Write20
        /// writes it back to the workplace element.
        /// </summary>
        public String WorkplaceID;
        // 小组
        public String GroupName;          // 小组名称
        public String GroupID;
        // 观测员
        public String ObserverID;
        // 记录员
        public String RecorderID;
        // 测区
        public String GroundName;
        public String GroundCode;
        public String GroundID;
        // 仪器
        public String InstruID;
        public String InstruBrand;

        // 数据是否DES加密
        public Boolean Encrypted;

        #endregion


        #region 构造与析构

        /// <summary>
        /// FilePath and FileName stay null, so a caller must read a file through Read(String) or
        /// Read20 before calling Read(), Write() or CaclResult.
        /// </summary>
        public clsSide()
        {
            Readings = new double[10];
            ReadingsString = new String[10];
            BarometricValue = new double[4];
            DryTempValue = new double[4];
            WetTempValue = new double[4];

            // The arrays start as zeros, so any sample or reading a file does not supply stays 0.
            IsValid = false;
        }

        /// <summary>
        /// Parses the file immediately, and any parse failure reaches the caller as an exception.
        /// IsValid keeps its default of false.
        /// </summary>
        public clsSide(String sFilePath)
        {
            Readings = new double[10];
            ReadingsString = new String[10];
            BarometricValue = new double[4];
            DryTempValue = new double[4];
            WetTempValue = new double[4];

            FilePath = Path.GetDirectoryName(sFilePath) + "\\";
            FileName = Path.GetFileName(sFilePath);

            Read();
        }

        /// <summary>
        /// IsValid and ResultNo are set before Read() runs, and neither reader touches them, so
        /// they survive the load.
        /// </summary>
        public clsSide(String sFilePath, Boolean valid, String resutlno)
        {
            Readings = new double[10];
            ReadingsString = new String[10];
            BarometricValue = new double[4];
            DryTempValue = new double[4];
            WetTempValue = new double[4];

            IsValid = valid;
            ResultNo = resutlno;

            FilePath = Path.GetDirectoryName(sFilePath) + "\\";
            FileName = Path.GetFileName(sFilePath);

            Read();
        }

        /// <summary>
        /// The finalizer only drops the array references.
        /// </summary>
        ~clsSide()
        {
            Readings = null;
            ReadingsString = null;
            BarometricValue = null;
            DryTempValue = null;
            WetTempValue = null;
        }

        #endregion


        #region 私有函数

        /// <summary>
        /// Turns a DMS string into decimal degrees. Three parts give degrees, minutes and seconds,
        /// for example "116.23.45" becomes 116 + 23/60 + 45/3600 = 116.39583. Two parts give
        /// degrees and minutes. Any other count gives 0.
        /// </summary>
        private double ConvertLonLat(String latlon, char splitchar)
        {
            String[] latlons = latlon.Split(new char[] { splitchar }, StringSplitOptions.RemoveEmptyEntries);
            double dLatLon = 0;
            if (latlons.Length == 3)
            {
                // int.Parse accepts whole numbers only, so any part that is not a whole number
                // throws.
                dLatLon = int.Parse(latlons[0]);
                dLatLon += int.Parse(latlons[1]) / 60.0;
                dLatLon += int.Parse(latlons[2]) / 3600.0;
            }
            else if (latlons.Length == 2)
            {
                dLatLon = int.Parse(latlons[0]);
                dLatLon += int.Parse(latlons[1]) / 60.0;
            }
            else
                dLatLon = 0;

            return dLatLon;
        }

        /// <summary>
        /// Ignores its splitchar argument: the number is formatted with ToString and then handed to
        /// the string overload with '.'.
        /// </summary>
        private String ConvertLonLatDegree2DMS(double latlon, char splitchar)
        {
            return ConvertLonLatDegree2DMS(latlon.ToString(), '.');
        }

        /// <summary>
        /// Turns "degrees.fraction" into "DDD.MM.SS" by truncating, not rounding. For example
        /// "116.3958" becomes "116"; 0.3958 * 60 = 23.748 gives "23"; 0.748 * 60 = 44.88 gives
        /// "44", so the result is "116.23.44".
        /// </summary>
        private String ConvertLonLatDegree2DMS(String latlon, char splitchar)
        {
            String[] latlons = latlon.Split(new char[] { splitchar }, StringSplitOptions.RemoveEmptyEntries);
            String rs = "";
            // Input that is already DMS ("116.23.44" splits into three parts) or has no decimal
            // point comes back unchanged. ConvertLonLat then turns a one-part string into 0.
            if (latlons.Length == 2)
            {
                double dv = double.Parse(latlons[0]);
                rs = String.Format("{0:000}", (int)dv);

                // Prefixing "0." turns the fractional digits back into a fraction, so "3958"
                // becomes 0.3958, which is then scaled to minutes.
                dv = double.Parse("0."+latlons[1]) * 60.0;
                rs += "." +String.Format("{0:00}", (int)dv);

                // Keeps only the leftover fraction of a minute, which is then scaled to seconds.
                dv -= (int)dv;
                dv *= 60.0;
                rs += "." +String.Format("{0:00}", (int)dv);
            }
            else
                rs = latlon;

            return rs;
        }

        #endregion

        #region 函数

        /// <summary>
        /// The extension check ignores case. Any extension other than .ALL or .XML returns false
        /// without opening the file.
        /// </summary>
        public Boolean Read()
        {
            // 根据文件后缀判断数据格式

            if (Path.GetExtension(FileName).ToUpper().Equals(".ALL"))
            {
                return Read(FilePath + FileName);
            }
            else if (Path.GetExtension(FileName).ToUpper().Equals(".XML"))
            {
                return Read20(FilePath + FileName);
            }

            return false;
        }

        // 文本文件中读取数据
        public Boolean Read(String PathFileName)  
        {

            Boolean bRead = false;
            StreamReader sr = null;

            try
            {
                String[] dataTemp = null;
                int nIndex = 0;

                FilePath = Path.GetDirectoryName(PathFileName) + "\\";
                FileName = Path.GetFileName(PathFileName);

                // The blank-side marker is checked before the StreamReader is opened, so a
                // placeholder name needs no readable file behind it.
                if (Path.GetFileNameWithoutExtension(FileName).Equals(INVALID_FILE_NAME))
                {
                    SideName       = INVALID_FILE_NAME;
                    ObserveLightSegment      = INVALID_LIGHT_SEGMENT;
                    return false;
                }

                sr = new StreamReader(FilePath + FileName);

                String s = sr.ReadToEnd();
                // Turning CRLF into LF first keeps stray '\r' characters out of the last token on
                // each line.
                s = s.Replace("\r\n", "\n");
                String[] datas = s.Split(new char[] { '\n' }, StringSplitOptions.None);

                // 观测仪器
                dataTemp = datas[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                InstrumentName = dataTemp[1];
                InstrumnetNo = dataTemp[3];

                // 仪器气象仪器编号
                dataTemp = datas[2].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The tokens are "(Instrument)", "Barometer:", number, "Thermometer:", number,
                // which is why indexes 2 and 4 are taken.
                InstruBarometerNo = dataTemp[2];
                InstruThermometerNo = dataTemp[4];

                // 反光镜气象仪器编号
                dataTemp = datas[3].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                MirrorBarometerNo = dataTemp[2];
                MirrorThermometerNo = dataTemp[4];

                // 观测时间
                dataTemp = datas[5].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The date and the time span are taken as the first two space-separated tokens.
                // The span keeps its hyphen, because this line is not split on '-'.
                ObserveDate = DateTime.Parse(dataTemp[0]);
                ObserveDateString = String.Format("{0:yyyy-MM-dd}", ObserveDate);
                ObserveTimeSpan = dataTemp[1];

                // 天气、风向、风力、观测气象条件
                dataTemp = datas[6].Split(new char[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting on '-' as well as on spaces turns "1-E-3    5" into weather 1, wind
                // direction E, wind scale 3 and visibility 5.
                WeatherCode = dataTemp[0];
                WindDirectionCode = dataTemp[1];
                WindScale = WindScaleCode = dataTemp[2];
                Visibility = dataTemp[3];

                // Weather codes 1 to 4 map to fixed text labels. Any other code gets the error
                // label rather than an exception.
                switch (WeatherCode)
                {
                    case "1":
                        WeatherString = "晴天";
                        break;
                    case "2":
                        WeatherString = "少云";
                        break;
                    case "3":
                        WeatherString = "多云";
                        break;
                    case "4":
                        WeatherString = "阴天";
                        break;
                    default:
                        WeatherString = "错误";
                        break;
                }

                // The compass codes and "*" map to text. Any code not listed gets the error label.
                switch (WindDirectionCode)
                {
                    case "*":
                        WindDirection = "无风";
                        break;
                    case "E":
                        WindDirection = "东风";
                        break;
                    case "W":
                        WindDirection = "西风";
                        break;
                    case "S":
                        WindDirection = "南风";
                        break;
                    case "N":
                        WindDirection = "北风";
                        break;
                    case "ES":
                        WindDirection = "东南风";
                        break;
                    case "WN":
                        WindDirection = "西北风";
                        break;
                    case "WS":
                        WindDirection = "西南风";
                        break;
                    case "EN":
                        WindDirection = "东北风";
                        break;
                    default:
                        WindDirection = "错误";
                        break;
                }

                // 测区经纬度
                // 文件中是DD的格式，转换为DMS格式
                dataTemp = datas[7].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // When the text already holds a DMS value, as Write10 writes it, it splits into
                // three parts and passes through unchanged. Only a "degrees.fraction" value is
                // actually converted.
                GroundLongitude = ConvertLonLatDegree2DMS(dataTemp[0], '.');
                GroundLatitude = ConvertLonLatDegree2DMS(dataTemp[1], '.');
                Longitude = ConvertLonLat(GroundLongitude, '.');
                Latitude = ConvertLonLat(GroundLatitude, '.');

                // 观测模式
                dataTemp = datas[8].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ObserveMode = dataTemp[0];

                // 光段
                ObserveLightSegment = dataTemp[1];

                // 频率
                dataTemp = datas[9].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                InstruFrequency = dataTemp[0];
                MirroFrequency = dataTemp[1];

                // 侧站名

                nIndex = datas[10].IndexOf("Side name:");
                // 10 is the length of "Side name:". The text after the label supplies the
                // instrument station as token 0 and the mirror station as token 1.
                nIndex += 10;
                dataTemp = datas[10].Substring(nIndex).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                InstrStationName = dataTemp[0];
                MirroStationName = dataTemp[1];

                SideName = InstrStationName + "─" + MirroStationName;                           // 侧站名

                // 反射镜编号
                dataTemp = datas[11].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // " Mirror No:" splits into two label tokens, so the mirror number is token 2.
                MirrorNo = dataTemp[2];

                // 高程
                dataTemp = datas[12].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Tokens 0 and 1 are "Height:" and "(m)", followed by the instrument and mirror
                // station elevations.
                InstruStationHeight = dataTemp[2];
                MirroStationHeight = dataTemp[3];

                //  粗测边长
                nIndex = datas[13].IndexOf("Big number (m)");
                // 14 is the length of "Big number (m)". The rest of the line, trimmed, must parse
                // as a double.
                nIndex += 14;
                LooseMeasureSideLength = double.Parse(datas[13].Substring(nIndex).Trim());

                //  气压、干温、湿温
                dataTemp = datas[14].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                BarometricValue[0] = double.Parse(dataTemp[0]);
                DryTempValue[0] = double.Parse(dataTemp[1]);
                WetTempValue[0] = double.Parse(dataTemp[2]);

                dataTemp = datas[15].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                BarometricValue[1] = double.Parse(dataTemp[0]);
                DryTempValue[1] = double.Parse(dataTemp[1]);
                WetTempValue[1] = double.Parse(dataTemp[2]);

                dataTemp = datas[16].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                BarometricValue[2] = double.Parse(dataTemp[0]);
                DryTempValue[2] = double.Parse(dataTemp[1]);
                WetTempValue[2] = double.Parse(dataTemp[2]);

                dataTemp = datas[17].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                BarometricValue[3] = double.Parse(dataTemp[0]);
                DryTempValue[3] = double.Parse(dataTemp[1]);
                WetTempValue[3] = double.Parse(dataTemp[2]);

                // 仪器、反射镜高
                nIndex = datas[18].IndexOf("Instrument height");
                // 17 and 13 below are the lengths of the "Instrument height" and "Mirror height"
                // labels. The heights stay as trimmed text.
                nIndex += 17;
                InstruHeight = datas[18].Substring(nIndex).Trim();

                nIndex = datas[19].IndexOf("Mirror height");
                nIndex += 13;
                MirroHeight = datas[19].Substring(nIndex).Trim();

                // 观测值
                dataTemp = datas[20].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < 5; i++)
                {
                    Readings[i] = int.Parse(dataTemp[i]);
                }

                dataTemp = datas[21].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < 5; i++)
                {
                    Readings[5 + i] = int.Parse(dataTemp[i]);
                }

                // 斜距
                nIndex = datas[22].IndexOf("Slant distance:      (m)");
                // 24 is the length of the label, spaces included, and the same holds for the
                // horizontal distance label below.
                nIndex += 24;
                SlantDistance = double.Parse(datas[22].Substring(nIndex).Trim());

                // 平距
                nIndex = datas[23].IndexOf("Horizontal distance: (m)");
                nIndex += 24;
                HorizontalDistance = double.Parse(datas[23].Substring(nIndex).Trim());                // 改正后平距

                // 观测员、记录员
                nIndex = datas[24].IndexOf("G.C.Z: (");
                nIndex += 8;
                // Removing ")" across the whole line leaves just the code after the 8-character
                // "G.C.Z: (" label, and the same happens for the "J.L.Z: (" line.
                datas[24] = datas[24].Replace(")", "");
                ObserverCode = datas[24].Substring(nIndex).Trim();
                // The observer name is not stored in the file; it is rebuilt from the code by the
                // helper.
                ObserverName = CharacterAreaCodingConvertHelper.CodingToCharacter(ObserverCode);

                nIndex = datas[25].IndexOf("J.L.Z: (");
                nIndex += 8;
                datas[25] = datas[25].Replace(")", "");
                RecorderCode = datas[25].Substring(nIndex).Trim();
                RecorderName = CharacterAreaCodingConvertHelper.CodingToCharacter(RecorderCode);

                sr.Close();
                dataTemp = null;
                bRead = true;
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception whose message is the full text of
                // the original, so callers can only catch Exception.
                throw new Exception(ex.ToString());
            }
            finally
            {
                // This also runs after the blank-side early return, when sr is still null, which
                // is why the null check is needed.
                if (sr != null)
                    sr.Close();

            }

            return bRead;
        }


        // 从XML20文件中读取数据
        public Boolean Read20(String PathFileName)
        {
            // Parses a version 2.x XML handbook through UserXmlReader and XPath. It returns true
            // on success, including the DES branch, and throws a wrapped Exception on any missing
            // node or attribute the code needs.
            Boolean bRead = false;

            try
            {
                FilePath = Path.GetDirectoryName(PathFileName) + "\\";
                FileName = Path.GetFileName(PathFileName);

                // Like the text reader, a blank-side placeholder is never opened.
                if (Path.GetFileNameWithoutExtension(FileName).Equals(INVALID_FILE_NAME))
                {
                    SideName = INVALID_FILE_NAME;
                    ObserveLightSegment = INVALID_LIGHT_SEGMENT;
                    return false;
                }

                UserXmlReader xr = new UserXmlReader(PathFileName);

                #region 判断是否加密

                string xpath = @"/handbook/workplace";
                XmlNode xn = xr.GetNode(xpath);
                // Workplace is read before the encryption check, so it is set for plain and DES
                // files alike. It is null when the workplace element is absent.
                Workplace = xn == null ? null : xn.Attributes["name"].Value;

                xpath = @"/handbook/Format";
                xn = xr.GetNode(xpath);
                XmlAttribute xa = xn.Attributes["encryption"];
                string ver = xn.Attributes["version"].Value; 

                // Only the integer part of the version counts: "2.1" passes and "3.0" throws. A
                // missing Format element fails at the attribute lookup above.
                if (!((int)Convert.ToDouble(ver) == 2))
                {
                    throw new Exception("数据格式不是2.X。");
                }

                // Encrypted is cleared first, so a plain file never keeps the flag from an earlier
                // load; Write20 reads it to decide whether to decrypt the copy.
                this.Encrypted = false;

                if (xa != null)
                {
                    // DES is the only accepted scheme. The DES reader fills every field, and this
                    // method then returns true and skips the plain parsing below.
                    if (xn.Attributes["encryption"].Value == "DES")
                    {
                        Read20DESCryption(xr);
                        this.Encrypted = true;
                        return true;
                    }
                    else
                    {
                        throw new Exception("加密格式不能识别。");
                    }
                }
                #endregion

                // 观测仪器
                xpath = @"/handbook/observationInstrument";
                xn = xr.GetNode(xpath);
                InstrumentName = xn.Attributes["model"].Value;
                InstrumnetNo = xn.Attributes["sn"].Value;

                // 仪器气象仪器编号
                xpath = @"/handbook/InstruBaroTherGroup";
                xn = xr.GetNode(xpath);
                InstruBarometerNo = xn.Attributes["BarometerNo"].Value;
                InstruThermometerNo = xn.Attributes["ThermometerNo"].Value;

                // 反光镜气象仪器编号
                xpath = @"/handbook/MirrorBaroTherGroup";
                xn = xr.GetNode(xpath);
                MirrorBarometerNo = xn.Attributes["BarometerNo"].Value;
                MirrorThermometerNo = xn.Attributes["ThermometerNo"].Value;

                // 观测时间
                xpath = @"/handbook/observerDateTime";
                xn = xr.GetNode(xpath);
                // Either spelling of the time element is accepted; the second is tried only when
                // the first is absent.
                if (xn==null)
                {
                    xpath = @"/handbook/observerDataTime";
                    xn = xr.GetNode(xpath);
                }
                ObserveDate = DateTime.Parse(xn.Attributes["start"].Value);
                ObserveDateString = String.Format("{0:yyyy-MM-dd}", ObserveDate);
                // Builds "HH:mm-HH:mm" from the start and end attributes, the form ExportContent
                // splits on '-'.
                ObserveTimeSpan = String.Format("{0:HH:mm}", ObserveDate);
                DateTime end = DateTime.Parse(xn.Attributes["end"].Value);
                ObserveTimeSpan += "-" + String.Format("{0:HH:mm}", end);

                // 天气、风向、风力、观测气象条件
                xpath = @"/handbook/Weather";
                xn = xr.GetNode(xpath);
                // The Weather element is optional. Without it, every weather field becomes an
                // empty string instead of throwing.
                if (xn != null)
                {
                    WeatherCode = xn.Attributes["weathercode"].Value;
                    WindDirectionCode = xn.Attributes["winddirectioncode"].Value;
                    WindScaleCode = xn.Attributes["windscalecode"].Value;
                    Visibility = xn.Attributes["visibilitycode"].Value;

                    WeatherString = xn.Attributes["weatherstring"].Value;
                    WindDirection = xn.Attributes["winddirectionstring"].Value;
                    WindScale = xn.Attributes["windscalestring"].Value;
                }
                else
                {
                    WeatherCode = "";
                    WindDirectionCode = "";
                    WindScaleCode = "";
                    Visibility = "";

                    WeatherString = "";
                    WindDirection = "";
                    WindScale = "";
                }

                // 测区经纬度
                // 文件中是DD的格式，转换为DMS格式
                xpath = @"/handbook/ground";
                xn = xr.GetNode(xpath);
                // Goes through the same "degrees.fraction" to DMS to decimal-degree chain as the
                // .ALL reader.
                GroundLongitude = ConvertLonLatDegree2DMS(xn.Attributes["longitude"].Value, '.');
                GroundLatitude = ConvertLonLatDegree2DMS(xn.Attributes["latitude"].Value, '.');
                Longitude = ConvertLonLat(GroundLongitude, '.');
                Latitude = ConvertLonLat(GroundLatitude, '.');

                // 观测模式
                xpath = @"/handbook/ObserveMode";
                xn = xr.GetNode(xpath);
                ObserveMode = xn.Attributes["name"].Value;

                // 光段
                xpath = @"/handbook/LightSegment";
                xn = xr.GetNode(xpath);
                ObserveLightSegment = xn.Attributes["code"].Value;

                // 频率
                xpath = @"/handbook/InstruFreq";
                xn = xr.GetNode(xpath);
                InstruFrequency = xn.Attributes["beforeObs"].Value;
                MirroFrequency = xn.Attributes["afterObs"].Value;

                //  测站名、镜站名
                xpath = @"/handbook/ground/instruStation";
                xn = xr.GetNode(xpath);
                InstrStationName = xn.Attributes["name"].Value;
                InstruStationHeight = xn.Attributes["altitude"].Value;

                xpath = @"/handbook/ground/mirrorStation";
                xn = xr.GetNode(xpath);
                MirroStationName = xn.Attributes["name"].Value;
                MirroStationHeight = xn.Attributes["altitude"].Value;

                SideName = InstrStationName + "─" + MirroStationName;                           // 侧站名

                // 反射镜编号
                xpath = @"/handbook/Mirror";
                xn = xr.GetNode(xpath);
                MirrorNo = xn.Attributes["mirrorno"].Value;


                // 气压、干温、湿温
                xpath = @"/handbook/Baro/value";
                // Each value's text may be comma-separated, and only its first field is used. Node
                // i fills index i, so more than four nodes throws, and with fewer the missing
                // entries stay 0.
                XmlNodeList xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String[] xx = xn.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    BarometricValue[i] = double.Parse(xx[0]);
                }

                // 干温、湿温
                xpath = @"/handbook/DryTemp/value";
                xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String[] xx = xn.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    DryTempValue[i] = double.Parse(xx[0]);
                }

                xpath = @"/handbook/WetTemp/value";
                xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String[] xx = xn.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    WetTempValue[i] = double.Parse(xx[0]);
                }

                // 仪器、反射镜高
                xpath = @"/handbook/InstrumentHeight";
                xn = xr.GetNode(xpath);
                InstruHeight = xn.Attributes["value"].Value;

                xpath = @"/handbook/MirrorHeight";
                xn = xr.GetNode(xpath);
                MirroHeight = xn.Attributes["value"].Value;

                // 观测值

                xpath = @"/handbook/Readings/value";
                xnl = xr.GetNodeList(xpath);
                // Each reading text holds a rough length plus a three-digit reading that share one
                // digit. For "1234.567", the first value sets the rough length to "1234.5"
                // (everything but the last two characters) and the reading to 567 (the last
                // three). More than ten values throws.
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String xx = xn.InnerText;
                    if (i == 0)
                    {
                        LooseMeasureSideLength = double.Parse(xx.Substring(0, xx.Length - 2));         // 粗侧长
                    }
                    Readings[i] = double.Parse(xx.Substring(xx.Length - 3));
                    // The full text is kept so that CaclResult can average the ten values as
                    // lengths for XML sides.
                    ReadingsString[i] = xx;
                }

                // 斜距
                xpath = @"/handbook/slantDistance";
                xn = xr.GetNode(xpath);
                SlantDistance = double.Parse(xn.Attributes["value"].Value);

                // 平距
                xpath = @"/handbook/horizontalDistance";
                xn = xr.GetNode(xpath);
                HorizontalDistance = double.Parse(xn.Attributes["value"].Value);                // 改正后平距

                // 观测员、记录员

                xpath = @"/handbook/group/obsever";
                xn = xr.GetNode(xpath);
                // Unlike the .ALL format, the name and code are read directly here and are not
                // converted from each other.
                ObserverCode = xn.Attributes["id"].Value;
                ObserverName = xn.Attributes["name"].Value;

                xpath = @"/handbook/group/recorder";
                xn = xr.GetNode(xpath);
                RecorderCode = xn.Attributes["id"].Value;
                RecorderName = xn.Attributes["name"].Value;
                bRead = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }

            return bRead;
        }

        /// <summary>
        /// Mirrors Read20's XPath layout, but every attribute value and element text goes through
        /// clsDESHelper.DESDecrypt before being parsed. It returns false whenever it completes, and
        /// Read20 ignores that result.
        /// </summary>
        private Boolean Read20DESCryption(UserXmlReader xr)
        {
            try{
                #region 读取加密文件

                string xpath = @"/handbook/workplace";
                XmlNode xn = xr.GetNode(xpath);

                // 观测仪器
                xpath = @"/handbook/observationInstrument";
                xn = xr.GetNode(xpath);
                InstrumentName = clsDESHelper.DESDecrypt(xn.Attributes["model"].Value);                
                InstrumnetNo = clsDESHelper.DESDecrypt(xn.Attributes["sn"].Value);

                // 仪器气象仪器编号
                xpath = @"/handbook/InstruBaroTherGroup";
                xn = xr.GetNode(xpath);
                InstruBarometerNo = clsDESHelper.DESDecrypt(xn.Attributes["BarometerNo"].Value);
                InstruThermometerNo = clsDESHelper.DESDecrypt(xn.Attributes["ThermometerNo"].Value);

                // 反光镜气象仪器编号
                xpath = @"/handbook/MirrorBaroTherGroup";
                xn = xr.GetNode(xpath);
                MirrorBarometerNo = clsDESHelper.DESDecrypt(xn.Attributes["BarometerNo"].Value);
                MirrorThermometerNo = clsDESHelper.DESDecrypt(xn.Attributes["ThermometerNo"].Value);

                // 观测时间
                xpath = @"/handbook/observerDateTime";
                xn = xr.GetNode(xpath);
                if (xn == null)
                {
                    xpath = @"/handbook/observerDataTime";
                    xn = xr.GetNode(xpath);
                }
                // Only decrypted text is parsed, so a value that fails to decrypt surfaces as a
                // wrapped exception.
                ObserveDate = DateTime.Parse(clsDESHelper.DESDecrypt(xn.Attributes["start"].Value));
                ObserveDateString = String.Format("{0:yyyy-MM-dd}", ObserveDate);
                ObserveTimeSpan = String.Format("{0:HH:mm}", ObserveDate);
                DateTime end = DateTime.Parse(clsDESHelper.DESDecrypt(xn.Attributes["end"].Value));
                ObserveTimeSpan += "-" + String.Format("{0:HH:mm}", end);

                // 天气、风向、风力、观测气象条件
                xpath = @"/handbook/Weather";
                xn = xr.GetNode(xpath);
                // An absent Weather element is handled as in Read20: every weather field becomes
                // empty.
                if (xn != null)
                {
                    WeatherCode = clsDESHelper.DESDecrypt(xn.Attributes["weathercode"].Value);
                    WindDirectionCode = clsDESHelper.DESDecrypt(xn.Attributes["winddirectioncode"].Value);
                    WindScaleCode = clsDESHelper.DESDecrypt(xn.Attributes["windscalecode"].Value);
                    Visibility = clsDESHelper.DESDecrypt(xn.Attributes["visibilitycode"].Value);

                    WeatherString = clsDESHelper.DESDecrypt(xn.Attributes["weatherstring"].Value);
                    WindDirection = clsDESHelper.DESDecrypt(xn.Attributes["winddirectionstring"].Value);
                    WindScale = clsDESHelper.DESDecrypt(xn.Attributes["windscalestring"].Value);
                }
                else
                {
                    WeatherCode = "";
                    WindDirectionCode = "";
                    WindScaleCode = "";
                    Visibility = "";

                    WeatherString = "";
                    WindDirection = "";
                    WindScale = "";
                    
                }

                // 测区经纬度
                // 文件中是DD的格式，转换为DMS格式
                xpath = @"/handbook/ground";
                xn = xr.GetNode(xpath);
                GroundLongitude = ConvertLonLatDegree2DMS(clsDESHelper.DESDecrypt(xn.Attributes["longitude"].Value), '.');
                GroundLatitude = ConvertLonLatDegree2DMS(clsDESHelper.DESDecrypt(xn.Attributes["latitude"].Value), '.');
                Longitude = ConvertLonLat(GroundLongitude, '.');
                Latitude = ConvertLonLat(GroundLatitude, '.');

                // 观测模式
                xpath = @"/handbook/ObserveMode";
                xn = xr.GetNode(xpath);
                ObserveMode = clsDESHelper.DESDecrypt(xn.Attributes["name"].Value);

                // 光段
                xpath = @"/handbook/LightSegment";
                xn = xr.GetNode(xpath);
                ObserveLightSegment = clsDESHelper.DESDecrypt(xn.Attributes["code"].Value);

                // 频率
                xpath = @"/handbook/InstruFreq";
                xn = xr.GetNode(xpath);
                InstruFrequency = clsDESHelper.DESDecrypt(xn.Attributes["beforeObs"].Value);
                MirroFrequency = clsDESHelper.DESDecrypt(xn.Attributes["afterObs"].Value);

                //  测站名、镜站名
                xpath = @"/handbook/ground/instruStation";
                xn = xr.GetNode(xpath);
                InstrStationName = clsDESHelper.DESDecrypt(xn.Attributes["name"].Value);
                InstruStationHeight = clsDESHelper.DESDecrypt(xn.Attributes["altitude"].Value);

                xpath = @"/handbook/ground/mirrorStation";
                xn = xr.GetNode(xpath);
                MirroStationName = clsDESHelper.DESDecrypt(xn.Attributes["name"].Value);
                MirroStationHeight = clsDESHelper.DESDecrypt(xn.Attributes["altitude"].Value);               

                SideName = InstrStationName + "─" + MirroStationName;                           // 侧站名

                // 反射镜编号
                xpath = @"/handbook/Mirror";
                xn = xr.GetNode(xpath);
                MirrorNo = clsDESHelper.DESDecrypt(xn.Attributes["mirrorno"].Value);

                // 气压、干温、湿温
                xpath = @"/handbook/Baro/value";
                XmlNodeList xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    // Each whole element text is decrypted first and then split on commas, in the
                    // same way as the plain reader.
                    String[] xx = clsDESHelper.DESDecrypt(xn.InnerText).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    BarometricValue[i] = double.Parse(xx[0]);                   
                }

                // 干温、湿温
                xpath = @"/handbook/DryTemp/value";
                xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String[] xx = clsDESHelper.DESDecrypt(xn.InnerText).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    DryTempValue[i] = double.Parse(xx[0]);
                }

                xpath = @"/handbook/WetTemp/value";
                xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    String[] xx = clsDESHelper.DESDecrypt(xn.InnerText).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    WetTempValue[i] = double.Parse(xx[0]);
                }

                // 仪器、反射镜高
                xpath = @"/handbook/InstrumentHeight";
                xn = xr.GetNode(xpath);
                InstruHeight = clsDESHelper.DESDecrypt(xn.Attributes["value"].Value);

                xpath = @"/handbook/MirrorHeight";
                xn = xr.GetNode(xpath);
                MirroHeight = clsDESHelper.DESDecrypt(xn.Attributes["value"].Value);

                // 观测值

                xpath = @"/handbook/Readings/value";
                xnl = xr.GetNodeList(xpath);
                for (int i = 0; i < xnl.Count; i++)
                {
                    xn = xnl[i];
                    // After decryption the reading is sliced like the plain form: all but the last
                    // two characters give the rough length, and the last three give the reading.
                    String xx = clsDESHelper.DESDecrypt(xn.InnerText);
                    if (i == 0)
                    {
                        LooseMeasureSideLength = double.Parse( xx.Substring(0, xx.Length - 2));         // 粗侧长
                    }
                    Readings[i] = double.Parse(xx.Substring(xx.Length - 3));
                    ReadingsString[i] = xx;
                }

                // 斜距
                xpath = @"/handbook/slantDistance";
                xn = xr.GetNode(xpath);
                SlantDistance = double.Parse(clsDESHelper.DESDecrypt(xn.Attributes["value"].Value));

                // 平距
                xpath = @"/handbook/horizontalDistance";
                xn = xr.GetNode(xpath);
                HorizontalDistance = double.Parse(clsDESHelper.DESDecrypt(xn.Attributes["value"].Value));                // 改正后平距

                // 观测员、记录员

                xpath = @"/handbook/group/obsever";
                xn = xr.GetNode(xpath);
                ObserverCode = clsDESHelper.DESDecrypt(xn.Attributes["id"].Value);
                ObserverName = clsDESHelper.DESDecrypt(xn.Attributes["name"].Value);

                xpath = @"/handbook/group/recorder";
                xn = xr.GetNode(xpath);
                RecorderCode = clsDESHelper.DESDecrypt(xn.Attributes["id"].Value);
                RecorderName = clsDESHelper.DESDecrypt(xn.Attributes["name"].Value);
                #endregion

            }
            catch (Exception ex)
            {
                // Failures are wrapped the same way as in Read20, and the wrapped exception is
                // wrapped once more when it passes back through Read20.
                throw new Exception(ex.ToString());
            }

            return false;
        }

        // 写数据
        public Boolean Write()
        {
            // Writes back to the file last read or written, so it overwrites that file in its own
            // format.
            return Write(FilePath + FileName);
        }

        /// <summary>
        /// The target's extension, not the source's, picks the writer, so a side loaded from XML
        /// can be written out as .ALL from its fields.
        /// </summary>
        public Boolean Write(String PathFileName)
        {
            // 根据文件后缀判断数据格式

            if (Path.GetExtension(PathFileName).ToUpper().Equals(".ALL"))
            {
                return Write10(PathFileName);
            }
            else if (Path.GetExtension(PathFileName).ToUpper().Equals(".XML"))
            {
                return Write20(PathFileName);
            }

            return false;
           
        }

        /// <summary>
        /// Rebuilds the .ALL layout line by line in the order Read(String) expects. It first points
        /// FilePath and FileName at the target, so later Write() and CaclResult calls treat the
        /// target as the current file.
        /// </summary>
        public Boolean Write10(String PathFileName)   // 向文本文件中写数据
        {
            Boolean bWrite = false;
            StreamWriter sw = null;

            try
            {
                FilePath = Path.GetDirectoryName(PathFileName) + "\\";
                FileName = Path.GetFileName(PathFileName);

                String sDatas = "";

                sDatas += " DI to T2 wheelbase (d)      0 \r\n";

                // 观测仪器
                sDatas += " Instrument: " + InstrumentName;      
                // A tab here becomes four spaces below, which keeps "No:" a separate token for the
                // reader.
                sDatas += "\tNo: " + InstrumnetNo;
                sDatas += "\r\n";

                // 仪器气象仪器编号
                sDatas += " (Instrument)  Barometer:\t" + InstruBarometerNo;
                sDatas += "\tThermometer:\t" + InstruThermometerNo;
                sDatas += "\r\n";

                // 反光镜气象仪器编号
                sDatas += " (Mirror)  Barometer:    \t" + MirrorBarometerNo;
                sDatas += "\tThermometer:\t" + MirrorThermometerNo;
                sDatas += "\r\n";

                sDatas += " ==============================================================";
                sDatas += "\r\n";

                // 观测时间
                sDatas += " " + ObserveDateString + "\t" + ObserveTimeSpan;      
                sDatas += "\r\n";

                // 天气、风向、风力、观测气象条件
                sDatas += " " + WeatherCode + "-" + WindDirectionCode + "-" + WindScale + "\t" + Visibility;    
                // The weather row above writes WindScale, which is the text form when the side
                // came from XML. Read(String) later stores that token into both WindScale and
                // WindScaleCode.
                sDatas += "\r\n";

                // 测区经纬度（DMS格式）
                sDatas += " " + GroundLongitude + "\t" + GroundLatitude;        
                sDatas += "\r\n";


                // 观测模式
                sDatas += " " + ObserveMode + "\t" + ObserveLightSegment;       
                sDatas += "\r\n";

                // 频率
                sDatas += " " + InstruFrequency + "\t" + MirroFrequency;        
                sDatas += "\r\n";

                // 测站名、镜站名
                sDatas += " Side name:\t" + InstrStationName + "\t" + MirroStationName;  
                // The reader finds this row by the "Side name:" label and takes the two names that
                // follow it.
                sDatas += "\r\n";
                                    
                // 反射镜编号
                sDatas += " Mirror No:\t" + MirrorNo;                           
                sDatas += "\r\n";

                // "Height:" and "(m)" are the two label tokens that the reader skips with index 2.
                sDatas += " Height: (m)\t" +InstruStationHeight + "\t" + MirroStationHeight;  
                sDatas += "\r\n";

                // The rough length is written with default double formatting and read back with
                // double.Parse.
                sDatas += " Big number (m)\t" + LooseMeasureSideLength;         
                sDatas += "\r\n";

                // 气压、干温、湿温
                sDatas += "   " + Misc.DoubletoString(BarometricValue[0], 1) + "\t" + Misc.DoubletoString(DryTempValue[0], 1) + "\t" + Misc.DoubletoString(WetTempValue[0], 1);      
                sDatas += "\r\n";

                sDatas += "   " + Misc.DoubletoString(BarometricValue[1], 1) + "\t" + Misc.DoubletoString(DryTempValue[1], 1) + "\t" + Misc.DoubletoString(WetTempValue[1], 1);      
                sDatas += "\r\n";

                sDatas += "   " + Misc.DoubletoString(BarometricValue[2], 1) + "\t" + Misc.DoubletoString(DryTempValue[2], 1) + "\t" + Misc.DoubletoString(WetTempValue[2], 1);      
                sDatas += "\r\n";


                sDatas += "   " + Misc.DoubletoString(BarometricValue[3], 1) + "\t" + Misc.DoubletoString(DryTempValue[3], 1) + "\t" + Misc.DoubletoString(WetTempValue[3], 1);      
                sDatas += "\r\n";

                // 仪器、反射镜高
                sDatas += " Instrument height\t" + InstruHeight;               
                sDatas += "\r\n";

                sDatas += " Mirror height\t" + MirroHeight;                     
                sDatas += "\r\n";

                // 观测值
                sDatas += " ";
                // Five readings per row, each preceded by a tab that becomes spaces. The reader
                // uses int.Parse, so the stored readings must be whole numbers to read back.
                for (int i = 0; i < 5; i++)
                {
                    sDatas += "\t" + Readings[i];
                }
                sDatas += "\r\n";

                sDatas += " ";
                for (int i = 0; i < 5; i++)
                {
                    sDatas += "\t" + Readings[5 + i];
                }
                sDatas += "\r\n";

                // 斜距
                sDatas += " Slant distance:      (m)\t" + Misc.DoubletoString(SlantDistance, 5);        
                sDatas += "\r\n";

                // 平距
                sDatas += " Horizontal distance: (m)\t" + Misc.DoubletoString(HorizontalDistance, 5);    
                sDatas += "\r\n";

                // 观测员、记录员
                ObserverCode = CharacterAreaCodingConvertHelper.CharacterToCoding(ObserverName);
                sDatas += " G.C.Z: (" + ObserverCode + ")";         
                sDatas += "\r\n";

                RecorderCode = CharacterAreaCodingConvertHelper.CharacterToCoding(RecorderName);
                sDatas += " J.L.Z: (" + RecorderCode + ")";     
                sDatas += "\r\n";

                // Tabs become four spaces because the reader splits on spaces only.
                sDatas = sDatas.Replace("\t", "    ");

                sw = new StreamWriter(FilePath + FileName);
                sw.Write(sDatas);

                sw.Close();
                sDatas = null;
                bWrite = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally
            {
                // The writer is closed a second time here, after the close in the try block, so it
                // is also released when an exception occurs.
                if (sw != null)
                    sw.Close();

            }

            return bWrite;
        }

        public Boolean Write20(String PathFileName)   // 向XML文件中写数据
        {
            // Needs a prior XML read: the source is the current FilePath + FileName, and the
            // target is PathFileName, which may be the same file.
            Boolean bWrite = false;

            try
            {
                //读取文件到内存中，修改之后再写入文件
                Encoding encode = EncodingType.GetType(FilePath + FileName);
                // The source encoding is detected first and reused for the copy, so the output
                // keeps that encoding.
                string text = File.ReadAllText(FilePath + FileName, encode);

                //修改DES加密属性为空白，各值随之解密
                text = text.Replace("encryption=\"DES\" ", "");
                // Only the exact text encryption="DES" followed by a space is removed. This strips
                // the marker, so the copy no longer declares itself encrypted.
                File.WriteAllText(PathFileName, text, encode);

                XmlHelper xh = new XmlHelper(PathFileName);
                // The workplace name is replaced with the current field value, so a renamed
                // workplace is saved even for plain files.
                xh.AttReplace("/handbook/workplace", "name", Workplace);
                // Encrypted was set by Read20. For a DES source, every value the DES reader
                // decrypts is decrypted in the copy too, so the saved file matches its now
                // unencrypted Format element.
                if (Encrypted)
                {
                    xh.Decrypt("/handbook/observationInstrument", "model", "sn");
                    xh.Decrypt("/handbook/InstruBaroTherGroup|/handbook/MirrorBaroTherGroup", "BarometerNo", "ThermometerNo");
                    xh.Decrypt("/handbook/observerDateTime|/handbook/observerDataTime", "start", "end");
                    xh.Decrypt("/handbook/Weather", "weathercode", "winddirectioncode", "windscalecode", "visibilitycode", "weatherstring", "winddirectionstring", "windscalestring");
                    xh.Decrypt("/handbook/ground", "longitude", "latitude");
                    xh.Decrypt("/handbook/ground/instruStation|/handbook/ground/mirrorStation", "name", "altitude");
                    xh.Decrypt("/handbook/ObserveMode", "name");
                    xh.Decrypt("/handbook/LightSegment", "code");
                    xh.Decrypt("/handbook/InstruFreq", "beforeObs", "afterObs");
                    xh.Decrypt("/handbook/Mirror", "mirrorno");
                    // These value lists are passed without attribute names, because on read their
                    // encrypted data is the element text.
                    xh.Decrypt("/handbook/Baro/value|/handbook/DryTemp/value|/handbook/WetTemp/value|/handbook/Readings/value");
                    xh.Decrypt("/handbook/InstrumentHeight|/handbook/MirrorHeight|/handbook/slantDistance|/handbook/horizontalDistance", "value");
                    xh.Decrypt("/handbook/group/obsever|/handbook/group/recorder", "id", "name");
                }
                xh.Save();

                bWrite = true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }

            return bWrite;
        }

        // 导出数据
        public String ExportContent(String Separator = "\t")
        {
            // Builds one data row whose 58 columns line up one for one with ExportCaption. An
            // empty separator falls back to a tab, and the last column has no trailing separator.
            String s = "";
            if (Separator == "")
                Separator = "\t";

            s += InstrStationName + Separator;              // 仪器站名
            s += MirroStationName + Separator;              // 镜站名
            s += ObserveLightSegment + Separator;                  // 光段数
            s += ReworkNo + Separator;                      // 返工次数
            s += ReworkResion + Separator;                  // 返工理由
            // The flag is written as "True" or "False".
            s += IsValid.ToString() + Separator;            // 成果最终采用标志
            // 观测时间
            String[] TimeSpan = ObserveTimeSpan.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            // The split gives TimeSpan[0] as the start and TimeSpan[1] as the end, so
            // "08:10-09:25" yields both. A span without '-' makes the end column throw an index
            // exception.
            s += ObserveDateString + " " + TimeSpan[0] + Separator;                 // 观测日期
            s += InstrumentName + Separator;                // 测距仪编码
            s += InstrumnetNo + Separator;                  // 测距仪编号
            s += MirrorNo + Separator;                      // 反射棱镜编码
            s += InstruBarometerNo + Separator;             // 测站气压表编码
            s += MirrorBarometerNo + Separator;             // 镜站气压表编码
            s += InstruThermometerNo + Separator;           // 测站温度表编码
            s += MirrorThermometerNo + Separator;           // 镜站温度表编码
            s += ObserveDateString + " " + TimeSpan[0] + Separator;                 // 开测时刻
            s += ObserveDateString + " " + TimeSpan[1] + Separator;                 // 收测时刻
            s += Visibility + Separator;                    // 成像区分
            s += WeatherCode + Separator;                   // 天气区分
            s += WindDirectionCode + Separator;               // 风向区分
            s += WindScaleCode + Separator;                      // 风力区分
            s += InstruStationHeight + Separator;                      // 测站高程
            s += InstruHeight + Separator;                  // 仪器高度
            // Null fields become empty text when concatenated. MultConst, AddConst, ReworkNo and
            // ReworkResion are not assigned by any method here, so they export empty unless set
            // from outside.
            s += MultConst + Separator;                     // 仪器预制乘常数
            s += DryTempValue[0] + Separator;                       // 测站一次干温
            s += DryTempValue[1] + Separator;                       // 测站二次干温
            s += WetTempValue[0] + Separator;                       // 测站一次湿温
            s += WetTempValue[1] + Separator;                       // 测站二次湿温
            s += BarometricValue[0] + Separator;                    // 测站一次气压
            s += BarometricValue[1] + Separator;                    // 测站二次气压
            s += InstruFrequency + Separator;               // 测站工作频率
            s += MirroStationHeight + Separator;                     // 镜站高程
            s += MirroHeight + Separator;                   // 镜高度
            s += AddConst + Separator;                      // 棱镜常数
            s += DryTempValue[2] + Separator;                      // 镜站一次干温
            s += DryTempValue[3] + Separator;                      // 镜站二次干温
            s += WetTempValue[2] + Separator;                      // 镜站一次湿温
            s += WetTempValue[3] + Separator;                      // 镜站二次湿温
            s += BarometricValue[2] + Separator;                  // 镜站一次气压
            s += BarometricValue[3] + Separator;                  // 镜站二次气压
            s += MirroFrequency + Separator;                // 镜站工作频率
            s += LooseMeasureSideLength + Separator;      // 粗侧长
            s += ObserveMode + Separator;              // 测量模式区分
            s += SlantDistance + Separator;                       // 标志间斜距
            s += HorizontalDistance + Separator;                // 标志间平距
            // The mean covers all ten readings, including any left at 0.
            s +=Readings.Average() +Separator;//读数平均数
            foreach (double d in Readings)
            {
                s += d + Separator;                             // 观测读数1到10
            }
            s += ResultNo + Separator;                      // 成果序号
            s += ObserverName + Separator;                  // 观测员姓名
            s += RecorderName;                         // 记录员姓名

            return s;
        }

        // 导出数据字段
        public String ExportCaption(String Separator = "\t")
        {
            // Returns an empty string for a side whose IsValid is false, so only an accepted side
            // yields a header row.
            String s = "";

            if (IsValid == false)
            {
                return "";
            }

            if (Separator == "")
                Separator = "\t";

            s += "仪器站名" + Separator;              // 仪器站名
            s += "镜站名" + Separator;              // 镜站名
            s += "光段数" + Separator;                  // 光段数
            s += "返工次数" + Separator;                      // 返工次数
            s += "返工理由" + Separator;                  // 返工理由
            s += "成果最终采用标志" + Separator;            // 成果最终采用标志

            // 观测时间                                             
            s += "观测时间" + Separator;                 // 观测日期
            s += "测距仪编码" + Separator;                   // 测距仪编码
            s += "测距仪编号" + Separator;                  // 测距仪编号
            s += "反射棱镜编码" + Separator;                      // 反射棱镜编码
            s += "测站气压表编码" + Separator;             // 测站气压表编码
            s += "镜站气压表编码" + Separator;             // 镜站气压表编码
            s += "测站温度表编码" + Separator;           // 测站温度表编码
            s += "镜站温度表编码" + Separator;           // 镜站温度表编码
            s += "开测时刻" + Separator;                 // 开测时刻
            s += "收测时刻" + Separator;                 // 收测时刻
            s += "成像区分" + Separator;                    // 成像区分
            s += "天气区分" + Separator;                   // 天气区分
            s += "风向区分" + Separator;               // 风向区分
            s += "风力区分" + Separator;                      // 风力区分
            s += "测站高程" + Separator;                      // 测站高程
            s += "仪器高度" + Separator;                  // 仪器高度
            s += "仪器预制乘常数" + Separator;                     // 仪器预制乘常数
            s += "测站一次干温" + Separator;                       // 测站一次干温
            s += "测站二次干温" + Separator;                       // 测站二次干温
            s += "测站一次湿温" + Separator;                       // 测站一次湿温
            s += "测站二次湿温" + Separator;                       // 测站二次湿温
            s += "测站一次气压" + Separator;                   // 测站一次气压
            s += "测站二次气压" + Separator;                    // 测站二次气压
            s += "测站工作频率" + Separator;               // 测站工作频率
            s += "镜站高程" + Separator;                     // 镜站高程
            s += "镜高度" + Separator;                   // 镜高度
            s += "棱镜常数" + Separator;                      // 棱镜常数
            s += "镜站一次干温" + Separator;                      // 镜站一次干温
            s += "镜站二次干温" + Separator;                      // 镜站二次干温
            s += "镜站一次湿温" + Separator;                      // 镜站一次湿温
            s += "镜站二次湿温" + Separator;                      // 镜站二次湿温
            s += "镜站一次气压" + Separator;                  // 镜站一次气压
            s += "镜站二次气压" + Separator;                  // 镜站二次气压
            s += "镜站工作频率" + Separator;                // 镜站工作频率
            s += "粗测边长" + Separator;      // 粗侧长
            s += "测量模式区分" + Separator;              // 测量模式区分
            s += "标志间斜距" + Separator;                       // 标志间斜距
            s += "标志间平距" + Separator;                // 标志间平距
            s += "读数平均数" + Separator;//读数平均数
            int indexRead = 1;
            // One caption per Readings element, "读数1" to "读数10", matching the ten reading columns
            // of ExportContent.
            foreach (double d in Readings)
            {
                s += "读数" + indexRead++ + Separator;                             // 观测读数1到10
            }            
            s += "成果序号" + Separator;                      // 成果序号
            s += "观测者姓名" + Separator;                  // 观测员姓名
            s += "记录者姓名";                         // 记录员姓名
            return s;

        }

        /// <summary>
        /// Works on clones of the three meteorological arrays, so the stored raw samples are never
        /// changed. It corrects them through clsAtmosphericCorrection built from hosmet.xml in the
        /// current directory, applies an atmospheric correction to the measured length, and then
        /// overwrites HorizontalDistance and SlantDistance. It returns true whenever it completes.
        /// </summary>
        public Boolean CaclResult()
        {
            // 气象改正后的参数
            double[] BarometricValue = (double[])this.BarometricValue.Clone();
            double[] DryTempValue = (double[])this.DryTempValue.Clone();
            double[] WetTempValue = (double[])this.WetTempValue.Clone();

            // 初始化气象改正类
            clsAtmosphericCorrection AtmoCorr = new clsAtmosphericCorrection(Path.Combine(Environment.CurrentDirectory, "hosmet.xml"));

            // 对气象数据进行改正
            for (int i = 0; i < BarometricValue.Length; i++)
            {
                // Indexes 0 and 1 are corrected with the instrument station's barometer and
                // thermometer numbers, and indexes 2 and 3 with the mirror station's. The pressure
                // correction receives the dry temperature before that value is corrected on the
                // next line.
                if (i < BarometricValue.Length / 2)
                {
                    BarometricValue[i] = AtmoCorr.GetBaroAfterCorrect(InstruBarometerNo, BarometricValue[i], DryTempValue[i]);

                    DryTempValue[i] = AtmoCorr.GetDryTempAfterCorrect(InstruThermometerNo, DryTempValue[i]);
                    WetTempValue[i] = AtmoCorr.GetWetTempAfterCorrect(InstruThermometerNo, WetTempValue[i]);
                }
                else
                {
                    BarometricValue[i] = AtmoCorr.GetBaroAfterCorrect(MirrorBarometerNo, BarometricValue[i], DryTempValue[i]);

                    DryTempValue[i] = AtmoCorr.GetDryTempAfterCorrect(MirrorThermometerNo, DryTempValue[i]);
                    WetTempValue[i] = AtmoCorr.GetWetTempAfterCorrect(MirrorThermometerNo, WetTempValue[i]);
                }
            }

            decimal a__, b__, c__, d__;

            // The vapor constants depend on whether the mean corrected wet temperature is above
            // zero: 7.5, 237.3 and 0.50 when it is, and 9.5, 265.5 and 0.43 at zero or below.
            if (WetTempValue.Average() > 0)
            {
                a__ = 7.5m;
                b__ = 237.3m;
                c__ = 0.6609m;

                d__ = 0.50m;
            }
            else
            {
                a__ = 9.5m;
                b__ = 265.5m;
                c__ = 0.6609m;

                d__ = 0.43m;
            }

            // The default measured length is the rough length plus the mean reading in
            // ten-thousandths. For example, 1234.5 + 567 / 10000 = 1234.5567.
            double x__ = Double.Parse(Misc.DoubletoString(LooseMeasureSideLength, 1)) + Readings.Average() / 10000.0;

            // Only the last four characters of FileName decide the branch. An extension other than
            // .ALL or .XML leaves the length from the line above.
            if (FileName.Substring(FileName.Length - 4).ToUpper().Equals(".ALL"))
            {
                // Takes the last character of the rough length's default text: 1234.5 gives "5",
                // and 1230 gives "0".
                String LooseSideLengthString = LooseMeasureSideLength.ToString().Substring(LooseMeasureSideLength.ToString().Length - 1);
                for (int i = 0; i < 10; i++)
                {
                    // Pads the reading to three digits so its first digit can be compared with the
                    // rough length's last digit: 45 becomes "045", with first digit "0".
                    String ss = String.Format("{0:000}", (int)Readings[i]);
                    String FirstDigit=ss.Substring(0,1);
                    // Rough length ends in 0 but the reading does not start with 0. The value is
                    // rough - (100 - reading) / 10000, so 1230 with reading 950 gives 1230 + 0.085
                    // = 1230.085.
                    if (LooseSideLengthString == "0" && FirstDigit != "0")
                    {
                        ReadingsString[i] = (Double.Parse(Misc.DoubletoString(LooseMeasureSideLength, 1)) - (100 -Readings[i] )/ 10000).ToString();
                    }
                    else if (LooseSideLengthString != "0" && FirstDigit =="0")
                    {
                        // The first digit is taken as rolled past zero, and the rough length's
                        // last digit is taken as its complement. For example, rough length 1234.5
                        // and reading "045" give Complement "5", so 1234.5 - 545 / 10000 =
                        // 1234.4455.
                        String Complement = (10 - int.Parse(LooseSideLengthString)).ToString();
                        ReadingsString[i] = (Double.Parse(Misc.DoubletoString(LooseMeasureSideLength, 1)) - Double.Parse(Complement+ss.Substring(1,2)) / 10000).ToString();
                    }   
                    else if (LooseSideLengthString == FirstDigit)
                    {
                        // When the digits agree, the rough length's text is followed by the
                        // reading's last two digits: 1234.5 and "567" give "1234.567". A reading
                        // that matches none of the three cases leaves its ReadingsString entry as
                        // it was.
                        ReadingsString[i] = LooseMeasureSideLength + ss.Substring(1,2);
                    }
                }


            }
            else if (FileName.Substring(FileName.Length - 4).ToUpper().Equals(".XML"))
            {
                // For XML sides the measured length is instead the mean of the ten full reading
                // texts, each of which must parse as a double.
                double[] ReadingTemp = new double[10];
                for (int i = 0; i < 10; i++)
                {
                    ReadingTemp[i] = Double.Parse(ReadingsString[i]);
                }
                x__ = ReadingTemp.Average();
            }



            // The means run over all four corrected samples, so both stations weigh equally.
            decimal averageBaro = (decimal)BarometricValue.Average();
            decimal averageDryTemp = (decimal)DryTempValue.Average();
            decimal averageWetTemp = (decimal)WetTempValue.Average();

            //残留水汽压
            decimal Vp_ = averageWetTemp * a__ / (b__ + averageWetTemp) + c__;
            //平均气温下饱和水汽压对数值 s与e保持一致 bg_x
            decimal s_ = 7.5m * averageDryTemp / (237.3m + averageDryTemp) + 0.6609m;
            // 湿温读数的一半，第一步计数Wb_y
            decimal WetHalf__ = 7.5m * averageDryTemp / (237.3m + averageDryTemp) + 0.7857m;
            //汽压差
            decimal DvpTemp = (decimal)(Math.Pow(10, (double)Vp_) * 1.33322) - d__ * (averageDryTemp - averageWetTemp) * (averageBaro / 755.0m);
            //饱和水汽压
            decimal e_ = (decimal)(Math.Pow(10, (double)s_) * 1.33322);
            //得出相对湿度
            decimal rh_ = DvpTemp / e_;

            // Gamma scales the mean dry temperature in the denominator of the correction term
            // below.
            decimal Gamma = 0.00366085810513984m;
            // row1 is applied next in parts per million: the length is multiplied by 1 + row1 *
            // 0.000001. The multiplicative and additive constants after that are zero, so the
            // corrected length equals hcx1.
            decimal row1 = 281.8m - (0.29065m * averageBaro - 0.04126m * rh_ * (decimal)Math.Pow(10, (double)WetHalf__)) / (1 + Gamma * averageDryTemp);  
            
            //列纳长度
            decimal hcx1 = (decimal)x__ * (decimal.One + row1 * 0.000001m);
            //乘常改正数
            decimal multConstTemp = 0;
            //加常改正数
            decimal addConstTemp = 0;
            //改正后的测量值
            decimal revisedMeasearValue = hcx1 * (decimal.One + multConstTemp * 0.000001m) + addConstTemp;

            // 仪器高、镜高、测站高程、镜站高程
            decimal InstrumentHigh = decimal.Parse(InstruHeight);
            decimal MirrorHigh = decimal.Parse(MirroHeight);
            decimal InstrumentSationHigh = decimal.Parse(InstruStationHeight);
            decimal MirrorSationHigh = decimal.Parse(MirroStationHeight);
            // The instrument height minus the mirror height; on the next line, the mirror
            // station's elevation minus the instrument station's.
            double HeightNumerator2 = (double)(InstrumentHigh - MirrorHigh);
            double HeightTemp2 = (double)(MirrorSationHigh - InstrumentSationHigh);

            // Removes the combined height offset from the corrected length. For example, with
            // length 1000, heights 1.5 and 1.2 and elevations 100 and 110, the offset is 0.3 - 10
            // = -9.7 and the result is sqrt(1000000 - 94.09) ≈ 999.95296. A negative radicand
            // gives NaN.
            HorizontalDistance = Math.Sqrt((double)(revisedMeasearValue * revisedMeasearValue) - (HeightNumerator2 - HeightTemp2) * (HeightNumerator2 - HeightTemp2));
            // Adds back only the station elevation difference. Continuing the example,
            // sqrt(999905.91 + 100) ≈ 1000.00296.
            SlantDistance = Math.Sqrt(HorizontalDistance * HorizontalDistance + HeightTemp2 * HeightTemp2);

            return true;
        }

        /// <summary>
        /// Computes the same atmospheric correction as CaclResult from the passed length, pressure
        /// and temperatures. It uses opposite sign conventions for the height differences and
        /// derives the slant distance from hcx1 before the horizontal one, returning both through
        /// out parameters without touching any field.
        /// </summary>
        private void CaclSlantHorizDistance(double D0, double p, double t, double t1,out  double SlantDist,out  double HorizDist)
        {
            double a__, b__, c__, d__;
            if (t1 > 0)
            {
                a__ = 7.5;
                b__ = 237.3;
                c__ = 0.6609;
                d__ = 0.5;
            }
            else
            {
                a__ = 9.5;
                b__ = 265.5;
                c__ = 0.6609;
                d__ = 0.43;
            }

            //残留水汽压
            double Vp_ = t1 * a__ / (b__ + t1) + c__;
            //平均气温下饱和水汽压对数值 s与e保持一致 bg_x
            double s_ = 7.5 * t / (237.3 + t) + 0.6609;
            // 湿温读数的一半，第一步计数Wb_y
            double WetHalf__ = 7.5 * t / (237.3 + t) + 0.7857;
            //汽压差
            double DvpTemp = Math.Pow(10, Vp_) * 1.33322 - d__ * (t - t1) * (p / 755.0);
            //饱和水汽压
            double e_ = Math.Pow(10, s_) * 1.33322;
            //得出相对湿度
            double rh_ = DvpTemp / e_;

            double Gamma = 0.0036608581051398447;
            double row1 = 281.8 - (0.29065 * p - 0.04126 * rh_ * Math.Pow(10,  WetHalf__)) / (1 + Gamma * t);

            //列纳长度
            double hcx1 = D0 * (1.0 + row1 * 1e-06);
            //乘常改正数
            double multConstTemp = 0;
            //加常改正数
            double addConstTemp = 0;
            //改正后的测量值
            double revisedMeasearValue = hcx1 * (1.0 + multConstTemp * 1e-06) + addConstTemp;

            double InstrumentHigh = double.Parse(InstruHeight);
            double MirrorHigh = double.Parse(MirroHeight);
            double HeightNumerator2 = MirrorHigh - InstrumentHigh;
            double InstrumentSationHigh = double.Parse(InstruStationHeight);
            double MirrorSationHigh = double.Parse(MirroStationHeight);
            double HeightTemp2 = InstrumentSationHigh - MirrorSationHigh;

            // The slant distance is sqrt(hcx1² - 2·HeightTemp2·HeightNumerator2 -
            // HeightNumerator2²), and the horizontal distance is then taken from it by removing
            // the station difference.
            double slant = Math.Sqrt(hcx1 * hcx1 - 2.0 * HeightTemp2 * HeightNumerator2 - HeightNumerator2 * HeightNumerator2);
            SlantDist = slant;
            HorizDist = Math.Sqrt(slant * slant - HeightTemp2 * HeightTemp2);
        }

        /// <summary>
        /// A decimal version of the same correction. Its intermediate values use decimal
        /// arithmetic, with Math.Pow and Math.Sqrt still evaluated in double and cast back.
        /// </summary>
        private void CaclSlantHorizDistance(decimal D0, decimal p, decimal t, decimal t1, out decimal SlantDist, out decimal HorizDist)
        {
            decimal a__, b__, c__, d__;
            if (t1 > 0)
            {
                a__ = 7.5m;
                b__ = 237.3m;
                c__ = 0.6609m;
                d__ = 0.50m;
            }
            else
            {
                a__ = 9.5m;
                b__ = 265.5m;
                c__ = 0.6609m;
                d__ = 0.43m;
            }

            //残留水汽压
            decimal Vp_ = t1 * a__ / (b__ + t1) + c__;
            //平均气温下饱和水汽压对数值 s与e保持一致 bg_x
            decimal s_ = 7.5m * t / (237.3m + t) + 0.6609m;
            // 湿温读数的一半，第一步计数Wb_y
            decimal WetHalf__ = 7.5m * t / (237.3m + t) + 0.7857m;
            //汽压差
            decimal DvpTemp = (decimal)Math.Pow(10, (double)Vp_) * 1.33322m - d__ * (t - t1) * (p / 755.0m);
            //饱和水汽压
            decimal e_ = (decimal)Math.Pow(10, (double)s_) * 1.33322m;
            //得出相对湿度
            decimal rh_ = DvpTemp / e_;

            decimal Gamma = 0.0036608581051398447796163421m;
            decimal row1 = 281.8m - (0.29065m * p - 0.04126m * rh_ * (decimal)Math.Pow(10, (double)WetHalf__)) / (1 + Gamma * t);

            //列纳长度
            decimal hcx1 = D0 * (1 + row1 * 0.000001m);

            //乘常改正数
            decimal multConstTemp = 0;
            //加常改正数
            decimal addConstTemp = 0;

            //改正后的测量值
            decimal revisedMeasearValue = hcx1 * (decimal.One + multConstTemp * 0.000001m) + addConstTemp;

            decimal InstrumentHigh =decimal.Parse( InstruHeight);
            decimal MirrorHigh = decimal.Parse(MirroHeight);
            decimal InstrumentSationHigh = decimal.Parse(InstruStationHeight);
            decimal MirrorSationHigh = decimal.Parse(MirroStationHeight);
            decimal HeightNumerator2 = InstrumentHigh - MirrorHigh;
            decimal HeightTemp2 = MirrorSationHigh - InstrumentSationHigh;

            // The horizontal distance uses the same height terms and formula as CaclResult.
            HorizDist = (decimal)Math.Sqrt((double)((revisedMeasearValue * revisedMeasearValue) - (InstrumentHigh - MirrorHigh - HeightTemp2) * (InstrumentHigh - MirrorHigh - HeightTemp2)));
            SlantDist = (decimal)Math.Sqrt((double)((decimal)(HorizontalDistance * HorizontalDistance) + HeightTemp2 * HeightTemp2));
        }

        #endregion
    }



}
