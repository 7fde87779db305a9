using Sellevan.TwoNHardware.Switch.Common;

namespace Sellevan.TwoNHardware.Switch.Response.Entity;

public class SwitchEntity
{
    private uint _id;

    private bool _enabled;

    private SwitchMode _mode;

    private uint _switchOnDuration;

    private SwitchType _type;

    public SwitchEntity()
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
    /// Включен или отключен переключатель
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        set => _enabled = value;
    }

    /// <summary>
    /// Режим работы переключателя
    /// </summary>
    public SwitchMode Mode
    {
        get => _mode;
        set => _mode = value;
    }

    /// <summary>
    /// Продолжительность включения
    /// </summary>
    public uint SwitchOnDuration
    {
        get => _switchOnDuration;
        set => _switchOnDuration = value;
    }

    /// <summary>
    /// Тип переключателя
    /// </summary>
    public SwitchType Type
    {
        get => _type;
        set => _type = value;
    }
}
