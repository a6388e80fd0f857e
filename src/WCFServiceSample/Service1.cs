/*
 * Implements the contract by placing the integer inside a fixed sentence.
 */
namespace WCFServiceSample
{
    public class Service1 : IService1
    {
        public string GetData(int value)
        {
            // For example, 5 yields "You entered: 5".
            return string.Format("You entered: {0}", value);
        }
    }
}
