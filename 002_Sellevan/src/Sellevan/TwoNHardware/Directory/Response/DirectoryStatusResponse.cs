/*
 * Wraps a status Result together with the per-user error messages built by DirectoryService.
 * Errors is never null, because the constructor substitutes an empty list. Success is always true,
 * so callers must use HasErrors to detect per-user failures.
 */
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.Directory.Json;
using System.Collections.Generic;
using WelvoLio;

namespace Sellevan.TwoNHardware.Directory.Response
{
    public class DirectoryStatusResponse : IResponse
    {
        private readonly Result _result;
        private readonly List<string> _errors;

        public DirectoryStatusResponse(Result result, List<string> errors = null)
        {
            _result = result;
            _errors = errors ?? new List<string>();
        }

        public Result Result => _result;

        public List<string> Errors => _errors;

        /// <summary>
        /// True only when at least one message was supplied. For example, passing null errors gives
        /// an empty list and false.
        /// </summary>
        public bool HasErrors => Errors?.Count > 0;

        /// <summary>
        /// Returns one of two fixed strings, chosen by HasErrors. The messages themselves are not
        /// included.
        /// </summary>
        public override string ToString()
        {
            if (!HasErrors)
            {
                return StringDecryptor.Decrypt("");
            }

            return StringDecryptor.Decrypt("");
        }

        public bool Success => true;
    }
}
