/*
 * Adds up progress steps and reports to the sink only when the running total reaches MinimumStep.
 */
namespace RalvaBex.DataReducer.ProgressHandlers
{
    internal class ProgressHandler
    {
        internal int PointCount;
        internal void Step(IDataReducerProgress progress, int Step) {
            PointCount += Step;
            // With MinimumStep 100 and steps of 40, the third call reports 120, and the count then
            // restarts at 0.
            if (PointCount >= progress.MinimumStep)
            {
                progress.Step(PointCount);
                PointCount = 0;
            }
        }
    }
}
