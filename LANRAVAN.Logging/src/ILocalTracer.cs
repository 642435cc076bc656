/*
 * Contract for tracing a handled error with any number of arbitrary data values.
 */
namespace LANRAVAN.Logging
{
    public interface ILocalTracer
    {
        void TraceHandledError(params object[] data);
    }
}
