using System;
using System.Collections.Generic;
using System.Linq;

namespace IxleLia.Audio
{
    using DirectShowLib;

    public static class IFilterGraphExtensions
    {
        /// <summary>
        /// Returns null when no device in the category has exactly this friendly name; the match is
        /// case-sensitive.
        /// </summary>
        public static IBaseFilter AddFilterByName(this IFilterGraph filterGraph, Guid deviceCategory, string friendlyName)
        {
            DsDevice[] devList = null;
            try
            {
                devList = DsDevice.GetDevicesOfCat(deviceCategory);
                DsDevice d = devList.FirstOrDefault(dsDevice => dsDevice.Name == friendlyName);
                if (d == null)
                    return null;
                return AddFilterByDevice(filterGraph, d);
            }
            finally
            {
                // Every enumerated device is disposed, including the one just added, once its
                // filter has been created.
                if (devList != null)
                    DisposeAll(devList);
            }
        }

        public static IBaseFilter AddFilterByDevice(this IFilterGraph filterGraph, DsDevice device)
        {
            // The cast throws if the graph does not implement IFilterGraph2.
            var filterGraph2 = (IFilterGraph2)filterGraph;
            IBaseFilter retval = null;
            DsError.ThrowExceptionForHR(filterGraph2.AddSourceFilterForMoniker(device.Mon, null, device.Name, out retval));
            return retval;
        }

        private static void DisposeAll(IEnumerable<IDisposable> disposables)
        {
            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }
    }
}
