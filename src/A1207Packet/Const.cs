namespace A1207Packet
{
    public static class Const
    {
        /// <summary>
        /// Thickness values in mm; MIN_THICKNESS and MAX_THICKNESS below bound what is allowed.
        /// </summary>
        public const double THICKNESS_25 = 25.0;
        public const double THICKNESS_5 = 5.0;
        /// <summary>
        /// Минимальная разрешенная толщина
        /// </summary>
        public const double MIN_THICKNESS = 0.4;
        /// <summary>
        /// Максимальная разрешенная толщина
        /// </summary>
        public const double MAX_THICKNESS = 160.0;

        /// <summary>
        /// Vector lengths in samples, one for the single-element mode and one for the dual mode.
        /// </summary>
        public const int VECTOR_LENGTH = 2720;
        public const int VECTOR_LENGTH_DUAL = 1830;

        /// <summary>
        /// 1000 м/с минимальное значение скорости ультразвуковых волн
        /// </summary>
        public const double MIN_SPEED = 1000.0;
        /// <summary>
        /// 9999 м/с максимальное значение скорости ультразвуковых волн
        /// </summary>
        public const double MAX_SPEED = 9999.0;
        /// <summary>
        /// 50 МГц задающая частота кварца
        /// </summary>
        public const int ADC_FREQUENCY = 50;
        /// <summary>
        /// Частота генерации ZPD пакетов в Н-режиме
        /// </summary>
        public const double PEP_DUAL_FREQUENCY = 9.0;
        /// <summary>
        /// Дискретность управления задержкой
        /// </summary>
        public const int PEP_DELAY_MUL = 1000;
        /// <summary>
        /// Стандартное значение задержки
        /// </summary>
        public const int DEFAULT_PEP_DELAY = 26500;
        /// <summary>
        /// Минимальне значение задержки в Н-режиме
        /// </summary>
        public const double MIN_DELAY_PEP_DUAL = 150.0;
        /// <summary>
        /// Максимальне значение задержки в Н-режиме
        /// </summary>
        public const double MAX_DELAY_PEP_DUAL = 250.0;

        /// <summary>
        /// 511 выборок максимальная амплитуда сигнала
        /// </summary>
        public const int MAX_SIGNAL_AMPLITUDE = 511;
        /// <summary>
        /// -512 выборок минимальная амплитуда сигнала
        /// </summary>
        public const int MIN_SIGNAL_AMPLITUDE = -512;

        /// <summary>
        /// Absolute amplitude bound: 512 matches the magnitude of MIN_SIGNAL_AMPLITUDE, -512.
        /// </summary>
        public const int ABS_SIGNAL_AMPLITUDE = 512;

        /// <summary>
        /// 60 дБ Максимальное значение усиления дюалка
        /// </summary>
        public const short GAIN_RANGE_DUAL = 0x0003C;
        /// <summary>
        /// 40 дБ Максимальное значение усиления для дефектоскопа
        /// </summary>
        public const short GAIN_RANGE_SINGLE = 0x00028;
        /// <summary>
        /// 5 дБ дискретность усиления
        /// </summary>
        public const short GAIN_STEP = 5;
        /// <summary>
        /// 0 дБ Минимальное значение усиления
        /// </summary>
        public const short MIN_GAIN_RANGE = 0;
        /// <summary>
        /// 60 дБ Максимальное значение усиления
        /// </summary>
        public const short MAX_GAIN_RANGE = 0x0003C;
        /// <summary>
        /// 12 Количество дискретных значений усиления для Дюалка
        /// </summary>
        public const short GAIN_STEPS_NUMBER = 12;
        /// <summary>
        /// The dual gain range of 60 dB in steps of 5 dB gives 12 steps.
        /// </summary>
        public const short GAIN_STEPS_NUMBER_DUAL = 12;
        /// <summary>
        /// The single gain range of 40 dB in steps of 5 dB gives 8 steps.
        /// </summary>
        public const short GAIN_STEPS_NUMBER_SINGLE = 8;

        /// <summary>
        /// 20 выборок минимальное значение порога для Дюалка
        /// </summary>
        public const int MIN_NOISE_LEVEL_DUAL = 20;
        /// <summary>
        /// Minimum threshold level in samples for the single-element mode.
        /// </summary>
        public const int MIN_NOISE_LEVEL_SINGLE = 16;
        /// <summary>
        /// 512 выборок максимальный уровень экранной шумовой дорожки
        /// </summary>
        public const int MAX_NOISE_LEVEL = 512;
        /// <summary>
        /// 10 максимальное значение количества порогов шумовой дорожки
        /// </summary>
        public const byte MAX_NOISE_THRESHOLD_NUMBER = 10;
        /// <summary>
        /// Дискретность порога шумовой дорожки
        /// </summary>
        public const int STEP_NOISE_THRESHOLD = 50;

        /// <summary>
        /// Количество отсчётов для АКФ-режима
        /// </summary>
        public const int ACF_LENGTH = 512;
        /// <summary>
        /// Предельное количество отражённых импульсов
        /// </summary>
        public const int ACF_PEAKS_COUNT = 4;
        /// <summary>
        /// Максимальный критерий результата измерения толщины
        /// </summary>
        public const double ACF_MAX_CRITERION = 1.0;
        /// <summary>
        /// Частота отображения результата измерения в режиме АКФ
        /// </summary>
        public const double ACF_REZ_FREQUENCY = 20.0;

        /// <summary>
        /// Минимальное значнние задержки АКФ
        /// </summary>
        public const int MIN_DELAY_ACF = 75;
        /// <summary>
        /// Максимальное значнние задержки АКФ
        /// </summary>
        public const int MAX_DELAY_ACF = 275;
    }
}
