using System;
using System.Collections.Generic;

namespace MellaLor.Utilities.ElvoLix
{
    /// <summary>
    /// A request made of independent steps, one per item; the agent processes each item on its own
    /// and answers with a <see cref="MultiStepResponse{TRequestType}"/>.
    /// </summary>
    [Serializable]
    public class MultiStepRequest<TRequestType>
    {
        public MultiStepRequest()
        {
            Requests = new List<TRequestType>();
        }

        public MultiStepRequest(List<TRequestType> requests)
        {
            Requests = requests ?? new List<TRequestType>();
        }

        public List<TRequestType> Requests { get; set; }
    }
}
