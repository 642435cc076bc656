// Stand-in for DirectShowLib: the DirectShow interfaces the program calls, with the members it
// calls. Methods return HRESULTs (0 = S_OK, 1 = S_FALSE, negative = failure) as in DirectShow.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IReferenceClock
    {
    }

    public interface IMediaFilter
    {
        /// <summary>Null makes the graph run as fast as it can, without a clock.</summary>
        int SetSyncSource(IReferenceClock pClock);
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);
    }

    public interface IPin
    {
        int ConnectedTo(out IPin ppPin);

        int QueryPinInfo(out PinInfo pInfo);

        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
    }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public interface IFileSourceFilter
    {
        int Load(string pszFileName, AMMediaType pmt);
    }

    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int RemoveFilter(IBaseFilter pFilter);

        int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt);

        int Disconnect(IPin ppin);
    }

    public interface IGraphBuilder : IFilterGraph
    {
        int Connect(IPin ppinOut, IPin ppinIn);

        int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IFilterChain
    {
        /// <summary>Removes the filters from start down to end, both included; a null end runs to the end of the chain.</summary>
        int RemoveChain(IBaseFilter pStartFilter, IBaseFilter pEndFilter);
    }

    public interface IMediaControl
    {
        int Run();

        int Pause();

        int Stop();

        int GetState(int msTimeout, out FilterState pfs);
    }

    public interface IMediaEvent
    {
        /// <summary>Returns E_ABORT when no event arrives within msTimeout milliseconds.</summary>
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);

        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
    }

    public interface IMediaEventEx : IMediaEvent
    {
        /// <summary>Posts lMsg with lInstanceData as lParam to the window for each event queued.</summary>
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    public interface IMediaSeeking
    {
        int GetDuration(out long pDuration);

        int GetCurrentPosition(out long pCurrent);

        int ConvertTimeFormat(out long pTarget, DsGuid pTargetFormat, long Source, DsGuid pSourceFormat);

        int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
    }

    public interface IBasicAudio
    {
        /// <summary>Volume in hundredths of a decibel, -10000 (silence) to 0 (full).</summary>
        int put_Volume(int lVolume);

        int get_Volume(out int plVolume);
    }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr ppBuffer);

        int GetActualDataLength();

        /// <summary>Start and end of the sample in reference time (100 ns) from the start of the media.</summary>
        int GetTime(out long pTimeStart, out long pTimeEnd);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pType);

        int GetConnectedMediaType(AMMediaType pType);

        /// <summary>whichMethodToCallback: 0 calls SampleCB, 1 calls BufferCB.</summary>
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);

        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }
}
