/*
 * Filters a stream of samples one at a time through two second-order IIR sections in series. The
 * constructor picks one coefficient set from the sampling rate. CalcurateIIR scales each input by
 * G0 and passes it through section 1 and then section 2. Each section keeps its last two
 * intermediate values between calls, so samples must be fed in order, and Init clears that state
 * before an unrelated stream.
 */
using TS_500PC.SoundLogic;

namespace SoundApp.SoundLogic
{
    /// <summary>
    /// IIRフィルタークラス
    /// </summary>
    public class CIIRFilter
    {
        private IIR_FACTOR IIRFactor;
        /// <summary>
        /// These are struct fields of the class, so assigning IIR_UN1.UN1 updates the stored state
        /// in place; copying one into a local would lose the update.
        /// </summary>
        private IIR_FILTER_UN IIR_UN1;
        private IIR_FILTER_UN IIR_UN2;
        public int ConvertSamplingBase = 7056000;

        /// <summary>
        /// フィルタークラスのコンストラクタ
        /// </summary>
        public CIIRFilter(CWaveHeader.Frequency fs)
        {
            // A Frequency value not listed here leaves IIRFactor at its default with all
            // coefficients zero, and CalcurateIIR then returns 0 for every input.
            switch (fs)
            {
                case CWaveHeader.Frequency.Frequency_8kHz:
                    IIRFactor = IIR_8K;
                    break;
                case CWaveHeader.Frequency.Frequency_16kHz:
                    IIRFactor = IIR_16K;
                    break;
                case CWaveHeader.Frequency.Frequency_22kHz:
                    IIRFactor = IIR_22K;
                    break;
                case CWaveHeader.Frequency.Frequency_44kHz:
                    IIRFactor = IIR_44K;
                    break;
            }

            // With zero state, the first output equals the input times G0; with IIR_8K, an input
            // of 1000 gives about 9.98.
            IIR_UN1 =  new IIR_FILTER_UN(0,0);
            IIR_UN2 = new IIR_FILTER_UN(0,0);
        }

        /// <summary>フィルターの状態を初期化するメソッド</summary>
        public void Init()
        {
            IIR_UN1.UN1 = 0.0;
            IIR_UN1.UN2 = 0.0;
            IIR_UN2.UN1 = 0.0;
            IIR_UN2.UN2 = 0.0;
        }


        /// <summary>
        /// IIRフィルター計算メソッド
        /// </summary>
        /// <param name="x">入力値</param>
        /// <returns>出力値</returns>
        public double CalcurateIIR(double x)
        {
            double d = 0.0;
            double y = 0.0;
            //入力
            y = x * IIRFactor.G0;
            //フィルタ１の計算
            d = (IIRFactor.CM1.A1 * IIR_UN1.UN1) + (IIRFactor.CM1.A2 * IIR_UN1.UN2) + y;
            // This line must use the stored values before they are shifted below, because d and
            // the output use the same two past values.
            y = d + (IIRFactor.CM1.B1 * IIR_UN1.UN1) + (IIRFactor.CM1.B2 * IIR_UN1.UN2);
            //フィルターJKの逆対応
            IIR_UN1.UN2 = IIR_UN1.UN1;
            // The oldest value is dropped and the new d becomes the most recent one.
            IIR_UN1.UN1 = d;

            //フィルタ２の計算
            d = (IIRFactor.CM2.A1 * IIR_UN2.UN1) + (IIRFactor.CM2.A2 * IIR_UN2.UN2) + y;
            // Section 2 takes section 1's output y as its input, with its own coefficients and
            // state.
            y = d + (IIRFactor.CM2.B1 * IIR_UN2.UN1) + (IIRFactor.CM2.B2 * IIR_UN2.UN2);
            //フィルターJKの逆対応
            IIR_UN2.UN2 = IIR_UN2.UN1;
            IIR_UN2.UN1 = d;

            //出力
            return y;
        }

        /// <summary>IIRフィルター周波数定義・8KHzオーバーサンプリング対応8KHzフィルター</summary>
        public static CIIRFilter.IIR_FACTOR IIR_8K = new CIIRFilter.IIR_FACTOR(
            new CIIRFilter.IIR_FILTER_FACTOR(1.9967686968, -0.99677436839, -1.9998108405, 1),
            new CIIRFilter.IIR_FILTER_FACTOR(1.9990184701, -0.9990319293, -1.9999618241, 1),
            0.0099795255833,8000);

        /// <summary>IIRフィルター周波数定義・16KHzオーバーサンプリング対応8KHzフィルター</summary>
        public static CIIRFilter.IIR_FACTOR IIR_16K = new CIIRFilter.IIR_FACTOR(
            new CIIRFilter.IIR_FILTER_FACTOR(1.9935364816, -0.99355913172, -1.9992434646, 1),
            new CIIRFilter.IIR_FILTER_FACTOR(1.998010998, -0.9980648087, -1.9998472996, 1),
            0.0099602240973,16000);

        /// <summary>IIRフィルター周波数定義・22KHzオーバーサンプリング対応8KHzフィルター</summary>
        public static CIIRFilter.IIR_FACTOR IIR_22K = new CIIRFilter.IIR_FACTOR(
            new CIIRFilter.IIR_FILTER_FACTOR(1.9911117286, -0.9911544999, -1.9985699055, 1),
            new CIIRFilter.IIR_FILTER_FACTOR(1.9972384005, -0.99734009896, -1.9997113085, 1),
            0.0099464447885,22050);

        /// <summary>IIRフィルター周波数定義・44KHzオーバーサンプリング対応8KHzフィルター</summary>
        public static CIIRFilter.IIR_FACTOR IIR_44K = new CIIRFilter.IIR_FACTOR(
            new CIIRFilter.IIR_FILTER_FACTOR(1.9822167074, -0.98238704192, -1.9942854771, 1),
            new CIIRFilter.IIR_FILTER_FACTOR(1.9942812992,-0.99468754119,-1.9988454286, 1),
            0.0099011745348,44100);

        //係数保存用構造体定義
        public struct IIR_FILTER_FACTOR
        {
            /// <summary>
            /// A1 and A2 weight the two stored values when computing d; B1 and B2 weight them again
            /// when forming the section output.
            /// </summary>
            public double A1;
            public double A2;
            public double B1;
            public double B2;

            public IIR_FILTER_FACTOR(double a1, double a2, double b1, double b2)
            {
                this.A1 = a1;
                this.A2 = a2;
                this.B1 = b1;
                this.B2 = b2;
            }
        }

        /// <summary>
        /// Holds one complete filter setup: two sections, the input gain G0, and Fs, the sampling
        /// rate the set is meant for.
        /// </summary>
        public struct IIR_FACTOR
        {
            public IIR_FILTER_FACTOR CM1;
            public IIR_FILTER_FACTOR CM2;
            public double G0;
            public int Fs;

            public IIR_FACTOR(IIR_FILTER_FACTOR cm1, IIR_FILTER_FACTOR cm2, double g0,int fs)
            {
                this.CM1 = cm1;
                this.CM2 = cm2;
                this.G0 = g0;
                this.Fs = fs;
            }
        }

        /// <summary>フィルターの状態の保存用の構造体定義</summary>
        public struct IIR_FILTER_UN
        {
            /// <summary>
            /// UN1 holds the most recent intermediate value d and UN2 holds the one before it.
            /// </summary>
            public double UN1;
            public double UN2;

            public IIR_FILTER_UN(double un1, double un2)
            {
                this.UN1 = un1;
                this.UN2 = un2;
            }
        }
    }
}
