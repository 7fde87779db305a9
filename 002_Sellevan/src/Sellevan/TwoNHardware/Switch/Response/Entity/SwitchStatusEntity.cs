/*
 * Mutable pair of a switch id and its active state. A new instance starts with id 0, inactive,
 * until its setters run.
 */
namespace Sellevan.TwoNHardware.Switch.Response.Entity;

public class SwitchStatusEntity
{
    private uint _id;

    private bool _active;

    public SwitchStatusEntity()
    {
    }

    /// <summary>
    /// ID системного переключателя
    /// </summary>
    public uint Id
    {
        get => _id;
        set => _id = value;
    }

    /// <summary>
    /// Состояние переключателя
    /// </summary>
    public bool Active
    {
        get => _active;
        set => _active = value;
    }
}
