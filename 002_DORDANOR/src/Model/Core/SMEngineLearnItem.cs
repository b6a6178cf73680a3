namespace DORDANOR.Model.Core {

/// <summary>
/// One page's scheduling state as SMEngine reads and rewrites it. Days are day numbers, grades
/// run 0..5, forgetting indices are percent.
/// </summary>
public class SMEngineLearnItem {
    // Difficulty: 1.2 (hardest) .. 6.9 (easiest).
    public float aFactor;
    // Factor the last passed answer applied to the interval.
    public float uFactor;
    // Forgetting index the course's retention table gives for the last answer.
    public float estimatedFI;
    // Forgetting index the current interval was made for.
    public float expectedFI;
    // Last grade corrected for an early or late answer.
    public float normalizedGrade;
    public float requestedFI;

    // Last five grades, one per nibble, the newest in the lowest.
    public int grades;
    public int lastRepetition;
    // In: the current interval; out: the new one.
    public int newInterval;
    public int today;
    // Not used by the engine; callers pass 0.
    public int oldInterval;
    public int flags;

    public short firstGrade;
    public short lapses;
    public short repetitions;
    // Passed answers since the page was new or last lapsed.
    public int repetitionsCategory;

    public byte grade;
}
}
