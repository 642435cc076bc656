using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class DemoUsage
    {
        /// <summary>
        /// The number of songs you can still process (demos have a limit)
        /// </summary>
        [DataMember]
        public int RemainingSongs { get; set; }
    }
}
