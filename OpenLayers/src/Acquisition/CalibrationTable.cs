/*
 * Supplies a constant sample count and a static seven-element array of calibration doubles.
 */
namespace Acquisition
{
    internal struct CalibrationTable
    {
        internal const uint SampleCount = 3;
        internal static double[] CalibrationValues = { 800.0, 6.25, 0, 0, 1, 1, 4096000 };
    }
}
