/*
 * Mutable holder for one call session's id, direction and state, filled in through its setters.
 */
using Sellevan.TwoNHardware.PhoneCall.Common;

namespace Sellevan.TwoNHardware.PhoneCall.Response.Entity;

public class SessionEntity
{
    private uint _id;
    private SessionDirection _direction;
    private SessionState _state;

    /// <summary>
    /// The constructor is parameterless, so a new instance has Id 0 and both enums at their zero
    /// value until a setter runs.
    /// </summary>
    public SessionEntity()
    {
    }

    /// <summary>
    /// ID сессии
    /// </summary>
    public uint Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Направление сессии (исходящая/входящая)
    /// </summary>
    public SessionDirection Direction
    {
        get => _direction;
        set => _direction = value;
    }

    /// <summary>
    /// Состояние сессии
    /// </summary>
    public SessionState State
    {
        get => _state;
        set => _state = value;
    }
}
