/*
 * Carries the users and series gathered by Query. Success is always true, even when Query returns
 * users gathered before a later page failed.
 */
using System.Collections.Generic;
using Sellevan.TwoNHardware.Common.Interfaces;

namespace Sellevan.TwoNHardware.Directory.Response
{
    public class DirectoryQueryResponse : IResponse
    {
        private readonly List<UserDirectoryEntry> _users;
        private readonly string _series;

        public DirectoryQueryResponse(List<UserDirectoryEntry> users, string series)
        {
            // The list is stored as given, so changes made by the caller show through Users.
            _users = users;
            _series = series;
        }

        public List<UserDirectoryEntry> Users => _users;

        public string Series => _series;

        public bool Success => true;
    }
}
