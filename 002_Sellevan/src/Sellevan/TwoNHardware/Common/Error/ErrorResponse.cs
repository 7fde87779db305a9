using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.Common.Error
{
    /// <inheritdoc />
    /// <summary>
    /// class that implements IResponse interface
    /// is returned when request failed
    /// </summary>
    public class ErrorResponse : IResponse
    {
        public ErrorResponse(int code, string param, string description)
        {
            Code = code;
            Param = param;
            Description = description;
        }

        /// <inheritdoc />
        /// <summary>
        /// integer number of event in response
        /// </summary>
        public int Code { get; }

        /// <inheritdoc />
        /// <summary>
        /// place, where error occured
        /// </summary>
        public string Param { get; }

        /// <inheritdoc />
        /// <summary>
        /// textual description
        /// </summary>
        public string Description { get; }

        /// <inheritdoc />
        /// <summary>
        /// returned false, when request failed
        /// </summary>
        public bool Success => false;
    }
}
