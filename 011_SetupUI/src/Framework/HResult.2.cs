namespace SetupUI.Framework
{
    /// <summary>
    /// Utility methods that deal with extracting information from HRESULT values.
    /// </summary>
    public static class HResult
    {
        /// <summary>
        /// Indicates whether the HRESULT indicates success.
        /// </summary>
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
