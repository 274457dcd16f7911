/*
 * Gathers the app's fixed values: display decimals for each unit system, the default speed and
 * A-scan length, the Bluetooth name filter, the NFC MIME type, sample and strobe defaults, gain
 * and B-scan speed limits, and the sampling frequency.
 */
namespace A1207AndroidApp.Utils
{
    public class Consts
    {
        public const string DEVELOPER_PIN = "1234";
        public const string DEFAULT_LANGUAGE = "en";

		public const int DEFAULT_VIBRATE_TIME = 10;

		public const int DEFAULT_DECIMALS_MM = 1;
		public const int DEFAULT_DECIMALS_INCH = 2;

        public const int DEFAULT_DECIMALS_VELOCITY_METRIC = 0;
        public const int DEFAULT_DECIMALS_VELOCITY_AMERICAN = 4;

		public const int DEFAULT_DECIMALS_THICKNESS = 2;

        public const double DEFAULT_SPEED = 5920;
        public const double DEFAULT_ASCAN_LENGTH = 10;

        public const string BT_FILTER_NAME = "A1207";

        public const string NFC_MIMETYPE = "a1207/device";
        public const string DEVICE_PIN = "0000";

        public const int DEFAULT_MAX_SAMPLES = 2720;
        public const double DEFAULT_STROBE_AMPLITUDE = 50;
        public const double DEFAULT_STROBE_MAX = 5.0;
        public const int DEFAULT_ACF_PEAK_INTERVAL = 5;

        public const int HARDWARE_GAIN_MAX = 60;
        public const int HARDWARE_GAIN_MIN = 0;

        public const int BSCAN_SPEED_MIN = 1;
        public const int BSCAN_SPEED_MAX = 10;

        public const double BSCAN_MIN = 0.0;
        public const double BSCAN_STEP = 1.0;
        /// <summary>
        /// 50,000,000 samples per second, so one sample lasts 20 ns.
        /// </summary>
        public const double SAMPLING_FREQUENCY = 50000000;
        /// <summary>
        /// A static property rather than a const, so it cannot be used where a compile-time
        /// constant is required.
        /// </summary>
        public static double BSCAN_RESOLUTION => 1.0;
        public const double MAX_VALUE = 512;
    }
}
