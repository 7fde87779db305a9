using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.TwoNHardware.Switch.Json;

internal class Result
{
    /// <summary>
    /// Список включенных переключателей
    /// </summary>
    public List<SwitchStatus> Switches { get; set; }
        
}

internal class SwitchStatus
{
    /// <summary>
    /// ID реле
    /// </summary>
    [JsonProperty(propertyName: "switch")]
    public uint Id { set; get; }

    /// <summary>
    /// Включен или отключен переключатель
    /// </summary>
    public bool Active { set; get; }
}
