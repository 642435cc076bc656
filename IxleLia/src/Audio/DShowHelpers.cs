using DirectShowLib;
using IxleLia.Properties;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IxleLia.Audio
{
    /// <summary>
    /// Builds the source end of a DirectShow chain for a music file by trying several source
    /// filters in turn until one connects to the target pin.
    /// </summary>
    internal static class DShowHelpers
    {
        public static IFileSourceFilter ConnectSourceReaderToPin(string sourceFileName, IGraphBuilder graphBuilder, IPin targetPin)
        {
            IFileSourceFilter sourceFilter = null;
            string extension = Path.GetExtension(sourceFileName).ToLowerInvariant();

            // The settings flag decides whether the graph builder's own filter selection is tried
            // before or after the explicit readers; exactly one of this line and the matching
            // check below runs it.
            if (Settings.Default.TryIntelligentConnectFirst && TryIntelligentConnect(graphBuilder, sourceFileName, targetPin, 0, out sourceFilter))
                return sourceFilter;

            if (extension == ".wma" && TrySourceFilter<WMAsfReader>(graphBuilder, sourceFileName, targetPin, 0, out sourceFilter))
                return sourceFilter;

            // For .wmv files the reader's second pin (index 1) is used instead of the first.
            if (extension == ".wmv" && TrySourceFilter<WMAsfReader>(graphBuilder, sourceFileName, targetPin, 1, out sourceFilter))
                return sourceFilter;
            // Tried for every extension, including .wma and .wmv files whose reader attempt
            // failed.
            if (TrySourceFilter<MP3SourceFilter>(graphBuilder, sourceFileName, targetPin, 0, out sourceFilter))
                return sourceFilter;

            if (!Settings.Default.TryIntelligentConnectFirst && TryIntelligentConnect(graphBuilder, sourceFileName, targetPin, 0, out sourceFilter))
                return sourceFilter;

            // Reached only when every strategy failed; each failed attempt has already removed
            // what it added to the graph.
            throw new IxleLiaException("Unable to decode audio file.");
        }

        /// <summary>
        /// Try to connect a reader to the specified pin using the graph builder's Render method.
        /// </summary>
        private static bool TryIntelligentConnect(IGraphBuilder graphBuilder, string sourceFileName, IPin targetPin, int sourceFilterOutputPinNumber, out IFileSourceFilter filter)
        {
            filter = null;

            //  Add a souce filter.
            IBaseFilter sourceFilter;
            if (graphBuilder.AddSourceFilter(sourceFileName, "Source Filter", out sourceFilter) < 0)
                return false;

            IPin audioOutputPin = sourceFilter.GetAudioOutputPinOrJustOutputPin();
            if (audioOutputPin == null)
            {
                if (Marshal.IsComObject(sourceFilter))
                    Marshal.FinalReleaseComObject(sourceFilter);
                return false;
            }

            // Connect may insert intermediate filters such as decoders, so on failure the whole
            // chain up to the target pin is removed, not just the source filter.
            if (graphBuilder.Connect(audioOutputPin, targetPin) < 0)
            {
                RemoveFilterChainEndingBeforePin(graphBuilder, sourceFilter, targetPin);
                if (Marshal.IsComObject(sourceFilter))
                    Marshal.FinalReleaseComObject(sourceFilter);
                return false;
            }
            filter = (IFileSourceFilter)sourceFilter;
            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when the COM class cannot be created, for example when
        /// the filter is not registered on this machine.
        /// </summary>
        private static T TryCreateFilter<T>() where T : class, new()
        {
            try
            {
                return new T();
            }
            catch (COMException)
            {
                return null;
            }
        }

        private static bool TrySourceFilter<T>(IGraphBuilder graphBuilder, string sourceFileName,
                                               IPin targetPin, int sourceFilterOutputPinNumber, out IFileSourceFilter filter)
            where T : class, new()
        {
            if (!TryCreateAndInitialiseSourceFilter<T>(sourceFileName, out filter))
                return false;

            // Once the filter has loaded the file, a failure to add it to the graph throws instead
            // of returning false.
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter((IBaseFilter)filter, ""));

            if (graphBuilder.Connect(((IBaseFilter)filter).GetPin(sourceFilterOutputPinNumber), targetPin) < 0)
            {
                RemoveFilterChainEndingBeforePin(graphBuilder, (IBaseFilter)filter, targetPin);
                if (Marshal.IsComObject(filter))
                    Marshal.FinalReleaseComObject(filter);
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success the filter has been created and has opened the file but is not yet in any
        /// graph.
        /// </summary>
        private static bool TryCreateAndInitialiseSourceFilter<T>(string sourceFileName, out IFileSourceFilter filter) where T : class, new()
        {
            // Add a filter of type T
            filter = TryCreateFilter<T>() as IFileSourceFilter;
            if (filter == null)
                return false;

            var imp3Source = filter as IMP3Source;
            if (imp3Source != null)
            {
                // These options are set before Load so that they apply when the file is opened.
                imp3Source.MP3DecodeVBRTagFrame = true;
                imp3Source.MP3KeepPadding = true;
                imp3Source.DecodeAllStreams = false;
            }

            // Open the file in it
            if (filter.Load(sourceFileName, null) < 0)
                return false;
            return true;
        }

        /// <summary>
        /// Removes every filter from startFilter up to, but not including, the filter that owns the
        /// given pin. If the pin is unconnected, the end filter is null and the removal runs to the
        /// end of the chain.
        /// </summary>
        private static void RemoveFilterChainEndingBeforePin(IGraphBuilder graphBuilder, IBaseFilter startFilter, IPin pin)
        {
            IPin pinConnectedToPin;
            pin.ConnectedTo(out pinConnectedToPin);
            IBaseFilter connectedFilter = null;
            if (pinConnectedToPin != null)
            {
                PinInfo pinInfo;
                DsError.ThrowExceptionForHR(pinConnectedToPin.QueryPinInfo(out pinInfo));
                connectedFilter = pinInfo.filter;
                DsUtils.FreePinInfo(pinInfo);
            }
            DsError.ThrowExceptionForHR(((IFilterChain)graphBuilder).RemoveChain(startFilter, connectedFilter));
        }

        /// <summary>
        /// Builds an async file reader followed by a wave parser, joined directly, and then
        /// connects the parser to the target pin.
        /// </summary>
        private static bool TryWavFilter(IGraphBuilder graphBuilder, string sourceFileName, IPin targetPin, out IFileSourceFilter filter)
        {
            IBaseFilter wavParserFilter;
            if (!TryCreateAndInitialiseSourceFilter<AsyncReader>(sourceFileName, out filter))
                return false;

            wavParserFilter = (IBaseFilter)TryCreateFilter<WaveParserFilter>();
            if (wavParserFilter == null)
            {
                if (Marshal.IsComObject(filter))
                    Marshal.FinalReleaseComObject(filter);
                return false;
            }

            DsError.ThrowExceptionForHR(graphBuilder.AddFilter((IBaseFilter)filter, "Wav Source Filter"));
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(wavParserFilter, "Wav Parser Filter"));

            // ConnectDirect adds no intermediate filters, so the reader must feed the parser's
            // first pin as it is.
            if (graphBuilder.ConnectDirect(((IBaseFilter)filter).GetOutputPin(), wavParserFilter.GetPin(0), null) < 0)
            {
                RemoveFilterChainEndingBeforePin(graphBuilder, wavParserFilter, wavParserFilter.GetPin(0));
                if (Marshal.IsComObject(wavParserFilter))
                    Marshal.FinalReleaseComObject(wavParserFilter);
                if (Marshal.IsComObject(filter))
                    Marshal.FinalReleaseComObject(filter);
                return false;
            }

            if (graphBuilder.Connect(wavParserFilter.GetOutputPin(), targetPin) < 0)
            {
                RemoveFilterChainEndingBeforePin(graphBuilder, wavParserFilter, wavParserFilter.GetPin(0));
                if (Marshal.IsComObject(wavParserFilter))
                    Marshal.FinalReleaseComObject(wavParserFilter);
                if (Marshal.IsComObject(filter))
                    Marshal.FinalReleaseComObject(filter);
                return false;
            }

            return true;
        }
    }
}
