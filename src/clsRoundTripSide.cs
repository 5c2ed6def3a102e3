/*
 * Computes the results of a round-trip distance measurement from two single-direction
 * observations, each loaded as a clsSide from its own file. A constructor takes the two front and
 * back measurements of each instrument constant and builds both sides, and CalcuteResult must then
 * be called to fill the public result fields. It derives the date label, both slope distances,
 * their difference and mean, the permissible difference, and the constant-corrected distance. It
 * then shifts the raw readings of both sides to a common base, pools them into a mean square
 * error, and derives the relative error from that.
 */
using System;
using System.Linq;

namespace InfraredDistanceToolkit
{
    public class clsRoundTripSide
	{
        public clsSide sideA;
        public clsSide sideB;
        public string SideName;
        public string Date;
        public double LightSegmentA;
        public double LightSegmentB;
        public double MeasuredValue;
        public double PermissibleValue;
        public double LightSegmentMidNumber;
        public double CorrectedDistance;
        public double ObservationError;
        public double RelativeError;

        private double AddConstofFrontMeasure; //仪器加常数测定值（前测）
        private double AddConstofBackMeasure; //仪器加常数测定值（后测）
        private double MultiConstofFrontMeasure; //仪器乘常数测定值前测
        private double MultiConstofBackMeasure; //仪器乘常数测定值后测

		/// <summary>
		/// Leaves sideA and sideB null, so CalcuteResult called afterwards throws, and the
		/// exception is rethrown from its catch block.
		/// </summary>
		public clsRoundTripSide()
		{
            AddConstofFrontMeasure = 0;
            AddConstofBackMeasure = 0;
            MultiConstofFrontMeasure = 0;
            MultiConstofBackMeasure = 0;
		}

        public clsRoundTripSide(double a, double b, double c, double d,
            string sideAFilePath, string sideBFilePath)
        {
            AddConstofFrontMeasure = a;
            AddConstofBackMeasure = b;
            MultiConstofFrontMeasure = c;
            MultiConstofBackMeasure = d;
            sideA = new clsSide(sideAFilePath);
            sideB = new clsSide(sideBFilePath);
        }

        /// <summary>
        /// The two flags are only stored on the sides; CalcuteResult does not read IsValid.
        /// </summary>
        public clsRoundTripSide(double a, double b, double c, double d, 
            string sideAFilePath, string sideBFilePath,bool AValid,bool BValid)
        {
            AddConstofFrontMeasure = a;
            AddConstofBackMeasure = b;
            MultiConstofFrontMeasure = c;
            MultiConstofBackMeasure = d;
            sideA = new clsSide(sideAFilePath);
            sideA.IsValid = AValid;
            sideB = new clsSide(sideBFilePath);
            sideB.IsValid = BValid;
        }
        #region CalcuteResult Function
        public bool CalcuteResult()
        {
            #region Declare Variable
            bool result = false;
            try
            {
                // 单向测站名称（行标志符）
                if (sideA.SideName == clsSide.INVALID_FILE_NAME ||
                    sideB.SideName == clsSide.INVALID_FILE_NAME)
                {
                    // Returning early leaves every result field unset.
                    return false;
                }

                SideName = sideA.SideName;

                // 当日期相同时，返回一个日期；当日期不同时，返回一个区间（起-止）
                if (sideA.ObserveDate.Year == sideB.ObserveDate.Year
                    && sideA.ObserveDate.Month == sideB.ObserveDate.Month
                    && sideA.ObserveDate.Day == sideB.ObserveDate.Day)
                    Date = string.Format("{0:M.d}", sideA.ObserveDate);
                else if (sideA.ObserveDate < sideB.ObserveDate)
                    Date = string.Format("{0:M.d}", sideA.ObserveDate) + "-\n" +
                        string.Format("{0:M.d}", sideB.ObserveDate);
                else if (sideA.ObserveDate > sideB.ObserveDate)
                    Date = string.Format("{0:M.d}", sideB.ObserveDate) + "-\n" +
                        string.Format("{0:M.d}", sideA.ObserveDate);

                // 斜距S1、S2（单位：m）
                LightSegmentA = Misc.jw(sideA.HorizontalDistance, 5);
                LightSegmentB = Misc.jw(sideB.HorizontalDistance, 5);
                // VS=S1-S2（单位：mm）
                MeasuredValue = Misc.jw((LightSegmentA - LightSegmentB) * 1000, 2);

                // 往返测斜距中数(S)
                LightSegmentMidNumber = Misc.jw((LightSegmentA + LightSegmentB) / 2f, 5);

                // 往返测准许值
                if ((LightSegmentA + LightSegmentB) / 2f > 300)
                {
                    // The mean distance is converted to kilometres, e.g. a 500 m mean gives 0.6 +
                    // 1.5 × 0.5 = 1.35.
                    PermissibleValue = Misc.jw(0.6 + 1.5 * 
                        ((LightSegmentA + LightSegmentB) / 2.0f / 1000),2);
                }
                else
                {
                    // Distances of 300 m or less use the fixed 0.3 km term, giving 1.05.
                    PermissibleValue = Misc.jw(0.6 + 1.5 * 0.3,2);
                }               

                // 仪器加常数测定值
                double _addConst = Misc.jw((AddConstofFrontMeasure + AddConstofBackMeasure) / 2f, 2);
                // 仪器乘常数测定值
                double _multiConst = Misc.jw((MultiConstofFrontMeasure + MultiConstofBackMeasure) / 2f, 2);

                // 经各项改正后的斜距
                double S = LightSegmentMidNumber;
                // The additive constant is converted from millimetres to metres.
                double K = _addConst / 1000;
                // The multiplicative constant is divided by a million so that S × R is a
                // per-million scale correction, e.g. S = 500, constants 2 and 3 give 500 + 0.002 +
                // 0.0015 = 500.0035.
                double R = _multiConst / 1000000;
                CorrectedDistance = Misc.jw(S + K + S * R, 5);

                #endregion

                #region 计算观测中误差
                // 计算读数平均值R，注意：需要将R按米与毫米进位规则进行改正，将R’化为R
                double R1 = sideA.Readings.Average();
                // Truncates the distance to whole decimetres; when N1 and N2 differ by exactly
                // one, the smaller is raised so both sides share one base.
                int N1 = (int)(LightSegmentA * 10);
                double R2 = sideB.Readings.Average();
                int N2 = (int)(LightSegmentB * 10);

                int delt = N1 - N2;
                if (delt == 1)
                    N2++;
                else if (delt == -1)
                    N1++;


                // N1 / 10 is integer division, so P1 is a whole number of metres plus the average
                // reading scaled by 1/10000.
                double P1 = N1 / 10 + R1 / 10000;
                // The offset between the recorded distance and P1 is added to every reading of
                // this side.
                double delta1 = (LightSegmentA - P1) * 10000;
                // Holds ten readings: more would throw IndexOutOfRangeException, and fewer would
                // leave trailing zeros that still enter the sums below.
                double[] A = new double[10];
                int idx = 0;
                foreach (double iv in sideA.Readings)
                {
                    A[idx++] = iv + delta1;
                }

                double P2 = N2 / 10 + R2 / 10000;
                double delta2 = (LightSegmentB - P2) * 10000;
                double[] B = new double[10];
                idx = 0;
                foreach (double iv in sideB.Readings)
                {
                    B[idx++] = iv + delta2;
                }

                // 中误差公式计算
                double _mean = (A.Sum() + B.Sum()) / 20;
                double[] D0 = new double[10];
                double[] D1 = new double[10];
                for (idx = 0; idx < 10; idx++)
                {
                    D0[idx] = (A[idx] - _mean) * (A[idx] - _mean);
                    D1[idx] = (B[idx] - _mean) * (B[idx] - _mean);
                }

                double _d0 = D0.Sum();
                double _d1 = D1.Sum();
                double _d2 = _d0 + _d1;
                // Sample standard deviation of the pooled values, divided by 10.
                double msd_mm = Math.Sqrt(_d2 / 19) / 10;
                // Divides by √20 for the error of the mean and rounds half up to three decimals by
                // adding 0.5 and truncating.
                ObservationError = Misc.jw((int)((msd_mm / Math.Sqrt(20) * 1000) + 0.5)/1000d,3);
                

                #endregion

                #region 计算相对中误差
                // Mean distance over the observation error divided by 10, rounded half up to an
                // integer.
                RelativeError = (int)((LightSegmentMidNumber /
                    ObservationError / 10) + 0.5);
                #endregion

               

                result = true;
            }
            catch (Exception e)
            {
                // Rewrapping keeps only the original text, so callers see a plain Exception rather
                // than the original type.
                throw new Exception(e.ToString());
            }
            // calculation end
            return result;
        }
        #endregion
    }
}
