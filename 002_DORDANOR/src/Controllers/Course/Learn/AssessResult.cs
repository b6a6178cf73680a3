/*
 * Holds interval values around one assessment; Clear zeroes all three so the object can be reused.
 */
namespace DORDANOR.Controllers.Course.Learn
{
    public class AssessResult
    {
        public int OldInterval;
        public int NewInterval;
        public int OldLastRepetition;

        public void Clear()
        {
            OldInterval = 0;
            NewInterval = 0;
            OldLastRepetition = 0;
        }
    }
}
