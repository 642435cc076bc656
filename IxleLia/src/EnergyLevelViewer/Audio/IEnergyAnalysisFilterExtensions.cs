using DirectShowLib.DMO;
using EnergyAnalysisLib;

namespace EnergyLevelViewer.Audio
{
    /// <summary>
    /// Extension methods that map per-band settings onto numeric parameter indexes of the filter's
    /// IMediaParams interface. Each call casts the filter, so an object that does not implement
    /// IMediaParams fails with InvalidCastException.
    /// </summary>
    public static class IEnergyAnalysisFilterExtensions
    {
        #region Public Methods

        public static void SetBatch(this IEnergyAnalysisFilter filter, bool batch)
        {
            // Booleans are passed as 1 or 0 in the integer field of MPData.
            var data = new MPData { vInt = batch ? 1 : 0 };
            ((IMediaParams)filter).SetParam(1, data);
        }

        /// <summary>
        /// Band parameters are numbered (band + 1) * 100 + offset, so band 0 uses 101 to 110 and
        /// band 2 uses 301 to 310. Band numbers start at zero, and the slot below 100 is left for
        /// global parameters such as batch mode at index 1.
        /// </summary>
        public static void SetEnableRMSCalculation(this IEnergyAnalysisFilter filter, int band, bool enable)
        {
            var data = new MPData { vInt = enable ? 1 : 0 };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 1, data);
        }

        public static void SetFrequencyStart(this IEnergyAnalysisFilter filter, int band, float hz)
        {
            var data = new MPData { vFloat = hz };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 2, data);
        }

        public static void SetFrequencyEnd(this IEnergyAnalysisFilter filter, int band, float hz)
        {
            var data = new MPData { vFloat = hz };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 3, data);
        }

        public static void SetFrequencyRange(this IEnergyAnalysisFilter filter, int band, float startHz, float endHz)
        {
            // The start is set before the end, so the filter briefly holds the new start with the
            // old end.
            filter.SetFrequencyStart(band, startHz);
            filter.SetFrequencyEnd(band, endHz);
        }

        public static void SetNoiseGateThreshold(this IEnergyAnalysisFilter filter, int band, float db)
        {
            var data = new MPData { vFloat = db };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 4, data);
        }

        public static void SetNoiseGateAttack(this IEnergyAnalysisFilter filter, int band, float ms)
        {
            var data = new MPData { vFloat = ms };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 5, data);
        }

        public static void SetNoiseGateRelease(this IEnergyAnalysisFilter filter, int band, float ms)
        {
            var data = new MPData { vFloat = ms };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 6, data);
        }

        public static void SetVolumeAnalysisThreshold(this IEnergyAnalysisFilter filter, int band, float db)
        {
            var data = new MPData { vFloat = db };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 7, data);
        }

        public static float GetRMSLeft(this IEnergyAnalysisFilter filter, int band)
        {
            // Both RMS readers ignore GetParam's return code and return whatever vFloat holds.
            MPData data;
            ((IMediaParams)filter).GetParam((band + 1) * 100 + 8, out data);

            return data.vFloat;
        }

        public static float GetRMSRight(this IEnergyAnalysisFilter filter, int band)
        {
            MPData data;
            ((IMediaParams)filter).GetParam((band + 1) * 100 + 9, out data);

            return data.vFloat;
        }

        public static void SetEnableTransientAnalysis(this IEnergyAnalysisFilter filter, int band, bool enable)
        {
            var data = new MPData { vInt = enable ? 1 : 0 };
            ((IMediaParams)filter).SetParam((band + 1) * 100 + 10, data);
        }

        #endregion
    }
}
