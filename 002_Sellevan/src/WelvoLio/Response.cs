/*
 * Plain data classes for an API reply. ApiResponse holds the success flag and an ErrorInfo with
 * code, param and description, which ResponseParser.ParseError fills from JSON.
 */
namespace WelvoLio
{
    internal sealed class ApiResponse
    {
        private bool _success;
        /// <summary>
        /// ParseError reads Error without a null check, so it must only receive content that holds
        /// an error object.
        /// </summary>
        private ErrorInfo _error;

        public bool Success
        {
            get => _success;

            set => _success = value;
        }

        public ErrorInfo Error
        {
            get => _error;

            set => _error = value;
        }
    }

    internal sealed class ErrorInfo
    {
        private int _code;
        private string _param;
        private string _description;

        public int Code
        {
            get => _code;
            set => _code = value;
        }

        public string Param
        {
            get => _param;
            set => _param = value;
        }

        public string Description
        {
            get => _description;
            set => _description = value;
        }
    }
}
