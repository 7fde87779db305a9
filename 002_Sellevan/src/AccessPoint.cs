/*
 * Holds one entry of Access.AccessPoints. Its attributes set no NullValueHandling.Ignore, so a
 * null Enabled or Profiles is written as JSON null.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class AccessPoint
{
    private bool? _enabled;
    private string _profiles;

    [JsonProperty("enabled")]
    public bool? Enabled
    {
        get => _enabled;
        set => _enabled = value;
    }

    [JsonProperty("profiles")]
    public string Profiles
    {
        get => _profiles;
        set => _profiles = value;
    }
}
