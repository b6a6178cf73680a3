using System;

namespace DORDANOR.Model.Core {

/// <summary>
/// Spaced-repetition scheduler. A page's difficulty d (0 hardest .. 19 easiest) follows its
/// A-factor; its category c counts passed answers since it was new or last lapsed. The course's
/// OptimizationRecord holds what the engine learns, for a forgetting index of 10%:
/// DFM[d] first interval in days x100; RFM[c-1, d] learned interval factor x100 and OFM the
/// factor in use, derived from RFM on commit; Ret[c, d, b] retention percent when answered at
/// b tenths of the interval; FirstGradeGraph[d] mean first grade of pages of difficulty d;
/// FIGradeGraph[fi] mean grade at a forgetting index of fi%. The *Cases tables count answers.
/// </summary>
public class SMEngine {
    const int PASS_GRADE = 3;
    const int MAX_INTERVAL = 10000;
    const float MIN_AFACTOR = 1.2f;
    const float MAX_AFACTOR = 6.9f;
    const float AFACTOR_STEP = 0.3f;
    const int MIN_FACTOR = 110;
    const int MAX_FACTOR = 1000;

    public SMEngineLearnItem Item { get; set; }

    public OptimizationRecord OptRec { get; set; }

    public void CreateNewOptRec() {
        var r = new OptimizationRecord();
        for (int d = 0; d < 20; d++) {
            // First interval 1 day for the hardest pages, 4.8 for the easiest.
            r.DFM[d] = (ushort)(100 + 20 * d);
            r.FirstGradeGraph[d] = 5.0 * d / 19;
            for (int i = 0; i < 20; i++) {
                // Factors grow with ease and shrink over the first repetitions: 1.35 .. 4.2.
                r.OFM[i, d] = r.RFM[i, d] = (ushort)(130 + 10 * d + 100 / (i + 1));
                // 90% remembered at the scheduled day (b = 10), one point less per tenth.
                for (int b = 0; b < 20; b++)
                    r.Ret[i, d, b] = (byte)(100 - b);
            }
        }
        for (int fi = 0; fi < 30; fi++)
            r.FIGradeGraph[fi] = 5 - 3.0 * fi / 29;
        OptRec = r;
    }

    public void InitializeOptRec() {
        if (OptRec == null)
            CreateNewOptRec();
    }

    public void ComputeNewInterval() {
        SMEngineLearnItem it = Item;
        OptimizationRecord r = OptRec;
        int grade = Math.Min((int)it.grade, 5);
        bool first = it.repetitions == 0;
        bool pass = grade >= PASS_GRADE;
        int c = it.repetitionsCategory;
        int d = Difficulty(it.aFactor);
        int cur = it.newInterval;
        int elapsed = first ? 0 : Math.Max(0, it.today - it.lastRepetition);
        // An early pass still proves the whole interval, a late one the days that passed; a
        // failure proves at most the days that passed.
        int span = Math.Max(1, Math.Max(cur, elapsed));
        int proven = pass ? span : Math.Max(1, Math.Min(cur, elapsed));
        // The tables assume 10%; intervals scale by the requested forgetting index along an
        // exponential forgetting curve. expectedFI keeps the index the current interval was made
        // for, so a changed request rescales it once.
        float fi = Clamp(it.requestedFI, 1, 50);
        float oldFI = it.expectedFI > 0 ? Clamp(it.expectedFI, 1, 50) : fi;
        double scale = Scale(fi);
        double oldScale = Scale(oldFI);
        // How much longer (or shorter) the interval could have been, judged by the grade.
        double shown = 0.5 + 0.12 * grade;

        if (first) {
            it.firstGrade = (short)grade;
            d = 0;
            for (int k = 1; k < 20; k++) {
                if (Math.Abs(r.FirstGradeGraph[k] - grade) < Math.Abs(r.FirstGradeGraph[d] - grade))
                    d = k;
            }
            it.aFactor = MIN_AFACTOR + AFACTOR_STEP * d;
            it.normalizedGrade = grade;
        } else {
            double ratio = cur > 0 ? (double)elapsed / cur : 1;
            int b = (int)Math.Min(19, Math.Round(10 * ratio));
            int ci = Math.Min(c, 19);
            r.Ret[ci, d, b] = (byte)Math.Round(Mean(r.Ret[ci, d, b], pass ? 100 : 0, r.RetCases[ci, d, b]));
            if (r.RetCases[ci, d, b] < byte.MaxValue)
                r.RetCases[ci, d, b]++;
            it.estimatedFI = 100 - r.Ret[ci, d, b];

            // Grade corrected by the mean grades at the requested and the expected forgetting index.
            int fe = (int)Math.Min(29, oldFI * ratio);
            it.normalizedGrade = Clamp((float)(grade + r.FIGradeGraph[Math.Min(29, (int)fi)] - r.FIGradeGraph[fe]), 0, 5);
            r.FIGradeGraph[fe] = Mean(r.FIGradeGraph[fe], grade, r.FIGradeGraphCases[fe]);
            Count(ref r.FIGradeGraphCases[fe]);

            // Teach the table that made the current interval what the grade showed.
            if (c == 1) {
                r.DFM[d] = (ushort)Clamp((float)Mean(r.DFM[d], 100 * proven * shown / oldScale, r.DFCases[d]), 100, 10000);
                Count(ref r.DFCases[d]);
            } else if (c >= 2) {
                int i = Math.Min(c - 2, 19);
                double seen = Clamp(it.uFactor, 1, 100) * proven / Math.Max(1, cur) * shown;
                r.RFM[i, d] = (ushort)Clamp((float)Mean(r.RFM[i, d], 100 * seen, r.Cases[i, d]), MIN_FACTOR, MAX_FACTOR);
                Count(ref r.Cases[i, d]);
            }

            it.aFactor = Clamp(it.aFactor + 0.15f * (grade - PASS_GRADE), MIN_AFACTOR, MAX_AFACTOR);
            d = Difficulty(it.aFactor);
        }
        if (it.firstGrade <= 5) {
            r.FirstGradeGraph[d] = Mean(r.FirstGradeGraph[d], it.firstGrade, r.FirstGradeCases[d]);
            Count(ref r.FirstGradeCases[d]);
        }

        double next;
        if (!pass) {
            // A lapse restarts the page; a new page answered badly is simply not learned yet.
            next = 1;
            if (!first && it.lapses < short.MaxValue)
                it.lapses++;
            c = 0;
        } else if (c <= 0) {
            next = r.DFM[d] / 100.0 * scale;
            c = 1;
        } else {
            next = span * r.OFM[Math.Min(c - 1, 19), d] / 100.0 * scale / oldScale;
            // A passed repetition never shortens the interval.
            next = Math.Max(next, cur + 1);
            c = Math.Min(c + 1, short.MaxValue);
        }
        int interval = (int)Math.Round(Math.Max(1, Math.Min(MAX_INTERVAL, next)));

        it.uFactor = (float)interval / span;
        it.newInterval = interval;
        it.repetitionsCategory = c;
        it.expectedFI = fi;
        it.lastRepetition = it.today;
        it.grades = ((it.grades << 4) & 0xFFFF0) | grade;
        if (it.repetitions < short.MaxValue)
            it.repetitions++;
    }

    /// <summary>
    /// Derives the factors in use from the learned ones: within bounds, and never smaller for an
    /// easier page than for a harder one.
    /// </summary>
    public void CommitOptRec() {
        for (int i = 0; i < 20; i++) {
            int min = MIN_FACTOR;
            for (int d = 0; d < 20; d++) {
                OptRec.OFM[i, d] = (ushort)Math.Min(MAX_FACTOR, Math.Max(min, (int)OptRec.RFM[i, d]));
                min = OptRec.OFM[i, d];
            }
        }
    }

    static double Scale(float fi) {
        return Math.Log(1 - fi / 100.0) / Math.Log(0.9);
    }

    static int Difficulty(float aFactor) {
        return (int)Math.Round((Clamp(aFactor, MIN_AFACTOR, MAX_AFACTOR) - MIN_AFACTOR) / AFACTOR_STEP);
    }

    /// <summary>
    /// Moves a table value toward a sample. The starting value weighs as five answers and at most
    /// fifty are remembered, so the tables keep adapting.
    /// </summary>
    static double Mean(double value, double sample, int cases) {
        return value + (sample - value) / (Math.Min(cases, 50) + 5);
    }

    static void Count(ref ushort cases) {
        if (cases < ushort.MaxValue)
            cases++;
    }

    // Unlike Math.Min/Max, NaN gives the lower bound.
    static float Clamp(float value, float min, float max) {
        return value > max ? max : value >= min ? value : min;
    }
}
}
