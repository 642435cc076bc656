/*
 * XML namespace the contracts' attributes reference; changing it alters their serialized names.
 */
namespace IxleLia.Analysis5.Contracts
{
    public static class ServiceConstants
    {
        public const string ContractsNamespace = "http://schemas.ixlelia.com/lanravan/2011/3";
    }
}
