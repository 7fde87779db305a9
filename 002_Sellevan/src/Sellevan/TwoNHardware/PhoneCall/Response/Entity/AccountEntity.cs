using System;

namespace Sellevan.TwoNHardware.PhoneCall.Response.Entity;

public class AccountEntity
{
    private uint _id;
    private string _sipNumber;
    private bool _registered;
    private DateTime _registerTime;

    public AccountEntity()
    {
    }

    /// <summary>
    /// ID аккаунта
    /// </summary>
    public uint Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// SIP номер пользователя
    /// </summary>
    public string SipNumber
    {
        get => _sipNumber;
        set => _sipNumber = value;
    }

    /// <summary>
    /// Статус аккаунта (зарегистрирован/не зарегистрирован)
    /// </summary>
    public bool Registered
    {
        get => _registered;
        set => _registered = value;
    }

    /// <summary>
    /// Дата-время регистрации аккаунта
    /// </summary>
    public DateTime RegisterTime
    {
        get => _registerTime;
        set => _registerTime = value;
    }
}
