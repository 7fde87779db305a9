/*
 * Wraps the phone accounts of a status reply. The enumerable is stored as given, so a lazy
 * sequence is enumerated again on each read.
 */
using System.Collections.Generic;
using Sellevan.TwoNHardware.Common.Interfaces;
using Sellevan.TwoNHardware.PhoneCall.Response.Entity;

namespace Sellevan.TwoNHardware.PhoneCall.Response;

public class PhoneStatusResponse : IResponse
{
    private readonly IEnumerable<AccountEntity> _accounts;

    public PhoneStatusResponse(IEnumerable<AccountEntity> accounts)
    {
        _accounts = accounts;
    }

    public IEnumerable<AccountEntity> Accounts => _accounts;

    public bool Success => true;
}
