/*
 * A status counts as success when it is non-negative, following the HRESULT convention.
 */
/*
 * A status counts as success when it is non-negative, following the HRESULT convention.
 */
namespace SetupUI.Framework
{
	public static class HResult
	{
		public static bool Succeeded(int status)
		{
			return status >= 0;
		}
	}
}
