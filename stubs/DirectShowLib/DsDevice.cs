// Stand-in for DirectShowLib (DsDevice): the devices of a filter category, each with its name and
// moniker. The stand-in knows one device, the default audio renderer; its moniker binds to the
// stand-in AudioRenderer (FilterGraph.AddSourceFilterForMoniker).
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib.Managed;

namespace DirectShowLib
{
    public class DsDevice : IDisposable
    {
        private DsDevice(IMoniker mon, string name)
        {
            Mon = mon;
            Name = name;
        }

        public IMoniker Mon { get; private set; }

        public string Name { get; }

        public static DsDevice[] GetDevicesOfCat(Guid FilterCategory)
        {
            // Only the audio renderer category yields a device here: the single default renderer
            // built on the managed AudioRenderer. DirectShowLib lists the devices installed in the
            // system for any category through the system device enumerator.
            if (FilterCategory == DirectShowLib.FilterCategory.AudioRendererCategory)
                return new[] { new DsDevice(new DeviceMoniker(AudioRenderer.DefaultName, () => new AudioRenderer()), AudioRenderer.DefaultName) };
            return new DsDevice[0];
        }

        public void Dispose()
        {
            Mon = null;
        }
    }

    /// <summary>
    /// A device moniker that can bind to its filter and tell its name; other moniker operations
    /// are not implemented.
    /// </summary>
    internal sealed class DeviceMoniker : IMoniker
    {
        private readonly string _name;
        private readonly Func<ManagedFilter> _createFilter;

        public DeviceMoniker(string name, Func<ManagedFilter> createFilter)
        {
            _name = name;
            _createFilter = createFilter;
        }

        public ManagedFilter CreateFilter() => _createFilter();

        /// <summary>
        /// The interface id and bind context are ignored, and each call makes a new filter, whereas
        /// a real device moniker returns the interface asked for.
        /// </summary>
        public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) => ppvResult = CreateFilter();

        public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) => ppszDisplayName = "@device:sw:" + _name;

        public int IsEqual(IMoniker pmkOtherMoniker) => (pmkOtherMoniker as DeviceMoniker)?._name == _name ? HResults.S_OK : HResults.S_FALSE;

        public void Hash(out int pdwHash) => pdwHash = _name.GetHashCode();

        public void GetClassID(out Guid pClassID) => pClassID = Guid.Empty;

        public int IsDirty() => HResults.S_FALSE;

        public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) => HResults.S_FALSE;

        public int IsSystemMoniker(out int pdwMksys)
        {
            pdwMksys = 0;
            return HResults.S_FALSE;
        }

        public void Load(IStream pStm) => throw NotImplemented();

        public void Save(IStream pStm, bool fClearDirty) => throw NotImplemented();

        public void GetSizeMax(out long pcbSize) => throw NotImplemented();

        public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj) => throw NotImplemented();

        public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) => throw NotImplemented();

        public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) => throw NotImplemented();

        public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) => throw NotImplemented();

        public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) => throw NotImplemented();

        public void Inverse(out IMoniker ppmk) => throw NotImplemented();

        public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) => throw NotImplemented();

        public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) => throw NotImplemented();

        public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) => throw NotImplemented();

        private static COMException NotImplemented() => new COMException("Not implemented by the stand-in device moniker.", HResults.E_NOTIMPL);
    }
}
