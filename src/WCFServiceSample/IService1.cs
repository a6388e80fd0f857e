/*
 * Defines a WCF contract with one operation mapping an integer to text.
 */
using System.ServiceModel;

namespace WCFServiceSample
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string GetData(int value);
    }
}
