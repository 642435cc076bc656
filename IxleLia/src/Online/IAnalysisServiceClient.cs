/*
 * The analysis service client as the program takes it from the container: the service's calls,
 * synchronous and Begin/End, on a client that is disposed (through Owned<>) after each use.
 */
using System;

namespace IxleLia.Online
{
    public interface IAnalysisServiceClient : IAnalysisServiceAsync, IDisposable
    {
    }
}
