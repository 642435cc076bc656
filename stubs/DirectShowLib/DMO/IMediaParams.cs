// Stand-in for DirectShowLib.DMO (IMediaParams, MPData): numbered parameters of a DirectX Media
// Object. MPData is a union: an int, float or bool read from the same four bytes.
using System.Runtime.InteropServices;

namespace DirectShowLib.DMO
{
    [StructLayout(LayoutKind.Explicit)]
    public struct MPData
    {
        [FieldOffset(0)]
        public int vInt;

        [FieldOffset(0)]
        public float vFloat;

        [FieldOffset(0)]
        public bool vBool;
    }

    public interface IMediaParams
    {
        int GetParam(int dwParamIndex, out MPData pValue);

        int SetParam(int dwParamIndex, MPData value);
    }
}
