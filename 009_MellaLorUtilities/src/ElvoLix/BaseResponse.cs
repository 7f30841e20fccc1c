using System;

namespace MellaLor.Utilities.ElvoLix
{
    /// <summary>
    /// Base of the responses that only report whether the operation succeeded; the public
    /// parameterless constructor lets the payload serializer rebuild derived responses.
    /// </summary>
    [Serializable]
    public class BaseResponse
    {
        public BaseResponse()
        {
        }

        public BaseResponse(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; set; }
    }
}
