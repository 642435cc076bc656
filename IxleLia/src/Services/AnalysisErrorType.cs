/*
 * Analysis error kinds, with display text taken from Description attributes; most show just
 * "Error". None through TraktorOpen take the values 0 to 6, and Unknown is fixed at 9999.
 * FileNotFound is 10000, which makes UnauthorizedAccess 10001.
 */
using System.ComponentModel;

namespace IxleLia.Services
{
    public enum AnalysisErrorType
    {
        [Description("")]
        None,
        [Description("Error")]
        InvalidLicense,
        [Description("Error")]
        ConnectionFailure,
        [Description("Error")]
        DamagedFile,
        [Description("Error")]
        IOException,
        [Description("File too long")]
        FileTooLong,
        [Description("Error")]
        TraktorOpen,
        [Description("Error")]
        Unknown = 9999,
        [Description("File Not Found")]
        FileNotFound = 10000,
        [Description("Unauthorized Access")]
        UnauthorizedAccess
    }
}
