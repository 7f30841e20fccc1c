/*
 * Builds a "Trace" element with no value of its own and eight child parameters in a fixed order.
 * Each constructor argument becomes the value of the child with the matching name. A null argument
 * leaves that child with no value and no children, so OnePassRequestParameter writes it with
 * xsi:nil.
 */
namespace CyvaVio.Desktop.Agent.OnePass
{
    public class OnePassTrace : OnePassRequestParameter
    {
        public OnePassTrace(
            string executionType = null,
            string parentGuid = null,
            string product = null,
            string rootGuid = null,
            string serverInformation = null,
            string sessionGuid = null,
            string transactionGuid = null,
            string userGuid = null
            )
            : base("Trace", null)
        {

            // The array's order sets the order in which the children are added.
            WebServiceRequestParameter[] parameters =
            {
                new OnePassRequestParameter("ExecutionType", executionType),
                new OnePassRequestParameter("ParentGuid", parentGuid),
                new OnePassRequestParameter("Product", product),
                new OnePassRequestParameter("RootGuid", rootGuid),
                new OnePassRequestParameter("ServerInformation", serverInformation),
                new OnePassRequestParameter("SessionGuid", sessionGuid),
                new OnePassRequestParameter("TransactionGuid", transactionGuid),
                new OnePassRequestParameter("UserGuid", userGuid)
            };
            // Adding the children makes this element's child list non-empty, so "Trace" itself is
            // not marked nil even though its value is null.
            _elements.AddRange(parameters);
        }
    }
}
