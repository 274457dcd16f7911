/*
 * Corrects a measured delay along a piecewise-linear curve built from two calibration delays.
 * Calculate4 and Calculate5 derive the curve parameters from calibration speed, pulse delay and
 * the delay pair, and Apply maps one result through the segments. ResultMath builds the parameters
 * first and then calls Apply on a result that already has the pulse delay subtracted.
 */
using System.Runtime.Serialization;

namespace A1207Packet
{
    public static class VCorrection
    {
        [DataContract]

        public struct Params
        {
            [DataMember]
            public double Kn1;   //ЭТО НАКЛОН ЛУЧА - используется для корректировки
            [DataMember]
            public double Kn2;   //ЭТО НАКЛОН ЛУЧА - используется для корректировки
            [DataMember]
            public double Dtn2;  //ЗАДЕРЖКА - на сколько наносек сдвинуть луч
            [DataMember]
            public double Tn2;    //точка пересечения линий
            [DataMember]
            public double Tn3;    //конец корректировки 
        }

        /// <summary>
        /// Results at or below delayN2V become 0. Above it, bands up to Tn2/9, /8.5, /8, /5, /2 and
        /// Tn2 subtract factor × (delayN2V - result × Kn1), with the factor falling from 1.41 to 1.
        /// Up to parameters5.Tn3 the Kn2 line is used, and beyond that the result is unchanged.
        /// Example: Dtn2 10, Tn2 900, Kn1 0.01 give delayN2V 19; a result of 50 is ≤ 100, so delay
        /// = 18.5 and the output is 50 - 26.085 = 23.915.
        /// </summary>
        public static double Apply(double result, Params parameters, Params parameters5) // корректировка соответствующего луча на произведенные расчеты
        {
            double delayN2V = parameters.Dtn2 + parameters.Tn2 * parameters.Kn1;
            double myDelayV = result;

            if (myDelayV <= delayN2V)
            {
                myDelayV = 0;
            }

            else if (myDelayV <= (parameters.Tn2 / 9))
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - 1.41 * delay;
            }
            else if (myDelayV <= (parameters.Tn2 / 8.5))
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - 1.37 * delay;
            }
            else if (myDelayV <= (parameters.Tn2 / 8))
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - 1.32 * delay;
            }
            else if (myDelayV <= (parameters.Tn2 / 5))
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - 1.25 * delay;
            }
            else if (myDelayV <= (parameters.Tn2 / 2))
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - 1.12 * delay;
            }
            else if (myDelayV <= parameters.Tn2)
            {
                double delay = delayN2V - myDelayV * parameters.Kn1;
                myDelayV = myDelayV - delay;
            }
            else if (myDelayV <= parameters5.Tn3)
            {
                // Past the crossing point Tn2, the shift starts at Dtn2 and changes by Kn2 per
                // unit beyond Tn2.
                double delay = parameters.Dtn2 - (myDelayV - parameters.Tn2) * parameters.Kn2;
                myDelayV = myDelayV - delay;
            }

            return myDelayV;
        }

        /// <summary>
        /// Worked through with calSpeed 5000, pepDelay 20, delay1 220, delay2 420: n1 100, n2 200,
        /// n3 500, tr1 100, tr2 200, Tn2 400, Kn1 |2 × (100 - 200) / 400| = 0.5, Kn2 200 / (500 -
        /// 400) = 2, Dtn2 200 and Tn3 500.
        /// </summary>
        public static Params Calculate4(double calSpeed, double pepDelay, double delay1, double delay2) // расчет коэффициентов для корректировки
        {
            Params parameters = new Params();

            double n1 = 500000.0f / calSpeed;
            double n2 = 2 * n1;
            double n3 = 2500000.0f / calSpeed;

            double tr1 = delay1 - pepDelay - n1;//бумс, как в c++коде написано было (по идее, Д1 - 2*Н1)
            double tr2 = delay2 - pepDelay - n2;
            double tr1tr2 = 2 * (tr1 - tr2);
            double etn3tr2 = n3 - (delay2 - pepDelay);

            // Both slopes are made non-negative, so the sign of the differences never reaches
            // Apply.
            parameters.Kn1 = tr1tr2 / (delay2 - pepDelay);
            if (parameters.Kn1 < 0)
                parameters.Kn1 = -parameters.Kn1;
            parameters.Kn2 = tr2 / etn3tr2;
            if (parameters.Kn2 < 0)
                parameters.Kn2 = -parameters.Kn2;

            parameters.Dtn2 = tr2;
            parameters.Tn2 = delay2 - pepDelay;
            parameters.Tn3 = n3;
            return parameters;
        }
        /// <summary>
        /// Uses the same formulas as Calculate4; only the order of the subtracted terms differs.
        /// </summary>
        public static Params Calculate5(double calSpeed, double pepDelay, double delay1, double delay2) // расчет коэффициентов для корректировки
        {
            Params parameters = new Params();

            double n1 = 500000.0f / calSpeed;
            double n2 = 2 * n1;
            double n3 = 2500000.0f / calSpeed;

            double tr1 = delay1 - n1 - pepDelay;//бумс, как в c++коде написано было (по идее, Д1 - 2*Н1)
            double tr2 = delay2 - n2 - pepDelay;
            double tr1tr2 = 2 * (tr1 - tr2);
            double etn3tr2 = n3 - (delay2 - pepDelay);

            parameters.Kn1 = tr1tr2 /( delay2 - pepDelay);
            if (parameters.Kn1 < 0)
                parameters.Kn1 = -parameters.Kn1;
            parameters.Kn2 = tr2 / etn3tr2;
            if (parameters.Kn2 < 0)
                parameters.Kn2 = -parameters.Kn2;

            parameters.Dtn2 = tr2;
            parameters.Tn2 = delay2 - pepDelay;
            parameters.Tn3 = n3;
            return parameters;
        }

    }
}
