/*
 * Finds echo positions in a signed sample vector and turns them into delay results. The search
 * methods scan for negative dips below both a per-band noise threshold and a caller threshold. The
 * single variant returns the first confirmed minimum, and the dual variant returns the first
 * minimum as the fifth signal and a zero-crossing point before it as the fourth. The Calculate
 * methods run a search, subtract the packet's pulse delay, apply the VCorrection piecewise
 * correction for the dual cases and clamp negative results to zero. Each result is zero when the
 * inputs are unusable or nothing is found.
 */
using System;
using System.Linq;

namespace A1207Packet
{
    public struct ResultData
    {
        public ResultData(double result, int amplitude)
        {
            Result = result;
            Amplitude = amplitude;
        }

        public double Result;
        public int Amplitude;
    }

    public static class ResultMath
    {

        /// <summary>
        /// Subtracting the delay can drive the position below zero, so it is clamped; an unfound
        /// signal (0) therefore also ends up as 0.
        /// </summary>
        public static ResultData CalculateBySingle(BT_ParametersWithVector packet, int start, int end, int level)
        {
            ResultData res;

            FindSignalOverThresholdsBySingle(out res, packet, start, end, level);

            res.Result -= packet.Parameters.PepDelay_samples;// наносек.
            if (res.Result < 0.0f)
                res.Result = 0.0f;
            return res;
        }

        public static void FindSignalOverThresholdsBySingle(out ResultData res, BT_ParametersWithVector packet, int start = 0, int end = Const.VECTOR_LENGTH, int threshold = 0 )
        {
            // The search may not start before the packet's own pulse delay.
            int min_start = (int)packet.Parameters.PepDelay_samples;
            FindSignalOverThresholdsBySingle(out res, packet.RawVector, packet.Parameters.Noise, start, end, threshold, min_start);
        }

        public static void FindSignalOverThresholdsBySingle(out ResultData res, Int16[] vector, Int16[] noise, int start = 0, int end = Const.VECTOR_LENGTH, int threshold = 0, int minStart = 26)
        {
            res = new ResultData(0, 0);

            // Arrays that are too short or missing give the zero result instead of an index error.
            if ((noise == null) || (noise.Length < 10) || (vector == null) || (vector.Length < Const.VECTOR_LENGTH))
            {
                return;
            }

            // Echoes are sought as negative values, so a positive threshold is flipped: 30 becomes
            // -30, and zero or negative values are used as given.
            if (threshold > 0)
            {
                threshold = -threshold;
            }

            if (start < minStart)
                start = minStart;

            const int vectorMaxSize = Const.VECTOR_LENGTH;
            if (end > vectorMaxSize - 1)
                end = vectorMaxSize - 1;

            // The noise threshold depends on position: band = (i - 50) / 50, limited to 0 and 9,
            // so sample 260 gives band 4 and uses noise[4], and anything from 550 on uses
            // noise[9].
            int noiseBandOffset = 50;
            int noiseStep = 50;

            bool signalFound = false;
            int amplitude = 0;
            int time = 0;
            for (int i = start; (i < end - 1) && !signalFound; i++)
            {
                time = i - noiseBandOffset;
                if (time < 0)
                    time = 0;
                int noiseBand = time / noiseStep;

                int noiseThreshold = (noiseBand > 9) ? noise[9] : noise[noiseBand];

                if ((vector[i] < noiseThreshold) && (vector[i] < threshold))
                {
                    int runStart = i;
                    // Advances over the whole run of samples below both thresholds; the outer loop
                    // then resumes after the run.
                    while ((vector[i] < noiseThreshold) && (vector[i] < threshold) && (i < (end - 1)))
                        i++;
                    int runEnd = i;

                    // The deepest sample in the run becomes the candidate; on a tie the earlier
                    // sample is kept.
                    amplitude = vector[runStart];
                    time = runStart;
                    for (int j = runStart; j < runEnd; j++)
                    {
                        if (vector[j] < amplitude)
                        {
                            amplitude = vector[j];
                            time = j;
                        }
                    }

                    // The candidate counts only if it is no higher than either neighbour; if not,
                    // the search goes on after the run.
                    if ((vector[time] <= vector[time - 1]) && (vector[time] <= vector[time + 1])) // точно минимум
                    {
                        signalFound = true;
                    }

                }
            }

            if (signalFound)
            {
                res.Result = time;
                res.Amplitude = amplitude;
            }

            // The whole-sample index is replaced by the value Interpolation.Max returns for it; a
            // zero result skips this call.
            if (res.Result > 0.0f)
                res.Result = Interpolation.Max(vector, (int)res.Result);
        }

        public static ResultData Calculate5ByDual(BT_ParametersWithVector packet, int start, int end, int level)
        {
            ResultData res4;
            ResultData res5;
            VCorrection.Params correctionParams5;

            // Both signals are found, but only the fifth is returned here.
            FindSignalOverThresholdsByDual(out res4, out res5, packet, start, end, level);//возвращает 2 ргумента!!

            correctionParams5 = VCorrection.Calculate5(packet.Parameters.CalibrationSpeed, (int)packet.Parameters.PepDelay_samples, packet.Parameters.VDelay51, packet.Parameters.VDelay52);

            res5.Result = res5.Result - packet.Parameters.PepDelay_samples;

            // The same parameters go in both places, so the segment past Tn2 ends at this signal's
            // own Tn3.
            res5.Result = VCorrection.Apply(res5.Result, correctionParams5, correctionParams5);

            if (res5.Result < 0.0f)
                res5.Result = 0.0f;

            return res5;
        }

        public static ResultData Calculate4ByDual(BT_ParametersWithVector packet, int start, int end, int level)
        {
            ResultData res4;
            ResultData res5;
            VCorrection.Params correctionParams4;
            VCorrection.Params correctionParams5;

            FindSignalOverThresholdsByDual(out res4, out res5, packet, start, end, level);//возвращает 2 ргумента!!

            correctionParams4 = VCorrection.Calculate4(packet.Parameters.CalibrationSpeed, (int)packet.Parameters.PepDelayPseudo_samples, packet.Parameters.VDelay41, packet.Parameters.VDelay42);
            // The fifth-signal parameters are built only to supply Tn3, the upper limit of the
            // last correction segment for the fourth signal.
            correctionParams5 = VCorrection.Calculate5(packet.Parameters.CalibrationSpeed, (int)packet.Parameters.PepDelay_samples, packet.Parameters.VDelay51, packet.Parameters.VDelay52);

            res4.Result = res4.Result - packet.Parameters.PepDelayPseudo_samples;

            res4.Result = VCorrection.Apply(res4.Result, correctionParams4, correctionParams5);

            if (res4.Result < 0.0f)
                res4.Result = 0.0f;

            return res4;
        }

        public static void FindSignalOverThresholdsByDual(out ResultData res4, out ResultData res5, BT_ParametersWithVector packet, int start = 0, int end = Const.VECTOR_LENGTH, int threshold = 0)
        {
            // Adds a fixed margin to the pulse delay and truncates, with a floor of 150: a delay
            // of 200 gives 205, and a delay of 100 gives 150.
            int shiftedDelay = (int)((packet.Parameters.PepDelay_samples + 5.55555) * 1);
            int min_start = (shiftedDelay > 150.0f) ? shiftedDelay : 150;
            FindSignalOverThresholdsByDual(out res4, out res5, packet.RawVector, packet.Parameters.Noise, start, end, threshold, min_start);
        }

        public static void FindSignalOverThresholdsByDual(out ResultData res4, out ResultData res5, Int16[] vector, Int16[] noise, int start = 0, int end = Const.VECTOR_LENGTH, int threshold = 0, int minStart = 150)
        {

            res4 = new ResultData(0, 0);
            res5 = new ResultData(0, 0);

            if ((noise == null) || (noise.Length < 10) || (vector == null) || (vector.Length < Const.VECTOR_LENGTH))
            {
                return;
            }

            if (threshold > 0)
            {
                threshold = -threshold;
            }

            if (start < minStart)
                start = minStart;

            const int vectorMaxSize = Const.VECTOR_LENGTH;
            if (end > vectorMaxSize - 1)
                end = vectorMaxSize - 1;

            int noiseStep = 50;

            // нахождение 5-го сигнала

            bool signal5Found = false;
            int signalPoint = 0;

            // The fifth signal is the first sample that is negative, below both thresholds and a
            // local minimum; unlike the single search, the band is measured from minStart with no
            // 50-sample offset.
            for (int i = start; i < end - 1; i++)
            {
                if (vector[i] < 0)
                {
                    int time = (i - minStart);
                    if (time < 0)
                        time = 0;
                    int noiseBand = time / noiseStep;
                    short noiseThreshold = (noiseBand > 9) ? noise[9] : noise[noiseBand];

                    if ((vector[i] < noiseThreshold) && (vector[i] < threshold))
                    {
                        if ((vector[i] <= vector[i - 1]) && (vector[i] <= vector[i + 1]))
                        {
                            signalPoint = i;
                            signal5Found = true;
                            break;
                        }
                    }
                }
            }

            // With no fifth signal, both results stay zero.
            if (!signal5Found)
                return;

            // нахождение 4-го сигнала (придет всегда первым)
            int prevPointPlus = 0;
            // Walks back to the last positive sample before the dip; if it lands on start or
            // before, the fourth result stays zero.
            for (int i = signalPoint; i > start; i--)
            {
                if (vector[i] > 0)
                {
                    prevPointPlus = i;
                    break;
                }
            }
            double result4 = 0.0f;
            if (prevPointPlus > start)
            {
                for (int i = prevPointPlus; i > start; i--)
                {
                    // Scans further back for local maxima whose negated value is under the band's
                    // noise threshold; each match writes the same value, based only on
                    // prevPointPlus.
                    if ((vector[i] >= vector[i - 1]) && (vector[i] >= vector[i + 1])) // в локальном максимуме
                    {
                        int time = i - minStart;
                        if (time < 0)
                            time = 0;
                        int noiseBand = time / noiseStep;
                        short noiseThreshold = (noiseBand > 9) ? noise[9] : noise[noiseBand];

                         if (-vector[i] < noiseThreshold)
                          {
                            double valueBefore = vector[prevPointPlus];
                            double valueAfter = vector[prevPointPlus + 1];
                            // Linear zero crossing between the last positive sample and the next
                            // one, which is not positive: values 30 and -10 give |30 / -40| =
                            // 0.75, so result4 = prevPointPlus + 0.75.
                            double interpolation = valueBefore / (valueAfter - valueBefore);
                            if (interpolation < 0.0f)
                                interpolation = -interpolation;

                            result4 = prevPointPlus + interpolation;
                        }
                    }
                }
            }
            // заполнение результатов

            res5.Result = signalPoint;
            res5.Amplitude = vector[signalPoint];
            res4.Result = result4;
            // The fourth signal has no amplitude; only its position is reported.
            res4.Amplitude = 0;

            if (res5.Result > 0.0f)
                res5.Result = Interpolation.Max(vector, (int)res5.Result);
        }
    }
}
