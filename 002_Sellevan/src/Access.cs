/*
 * Holds one access record as a JSON data object for Newtonsoft.Json. Each property maps a backing
 * field to a JSON key. Every property is nullable, so a value never set is left out on write
 * instead of being sent as null, false or zero. AccessPoints nests AccessPoint objects, which
 * follow a different null rule.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
public class Access
{
    /// <summary>
    /// Nullable so that an unset bound is omitted from the JSON rather than written as 0.
    /// </summary>
    private long? _validFrom;
    private long? _validTo;
    private List<AccessPoint> _accessPoints;
    private bool? _pairingExpired;
    private string _virtCard;
    private List<string> _card;
    private string _mobKey;
    private string _fingerprintTemplate;
    private string _pin;
    private bool? _apbException;
    private List<string> _code;
    private string _liftFloors;
    private string _licensePlates;

    /// <summary>
    /// With NullValueHandling.Ignore, a null ValidFrom is skipped on write, and a missing key on
    /// read leaves the field null.
    /// </summary>
    [JsonProperty("validFrom", NullValueHandling = NullValueHandling.Ignore)]
    public long? ValidFrom
    {
        get => _validFrom;
        set => _validFrom = value;
    }

    [JsonProperty("validTo", NullValueHandling = NullValueHandling.Ignore)]
    public long? ValidTo
    {
        get => _validTo;
        set => _validTo = value;
    }

    /// <summary>
    /// A null list is omitted, but an empty list is still written as [].
    /// </summary>
    [JsonProperty("accessPoints", NullValueHandling = NullValueHandling.Ignore)]
    public List<AccessPoint> AccessPoints
    {
        get => _accessPoints;
        set => _accessPoints = value;
    }

    [JsonProperty("pairingExpired", NullValueHandling = NullValueHandling.Ignore)]
    public bool? PairingExpired
    {
        get => _pairingExpired;
        set => _pairingExpired = value;
    }

    [JsonProperty("virtCard", NullValueHandling = NullValueHandling.Ignore)]
    public string VirtCard
    {
        get => _virtCard;
        set => _virtCard = value;
    }

    /// <summary>
    /// Card and Code are string lists, while the other credential fields hold a single string each.
    /// </summary>
    [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Card
    {
        get => _card;
        set => _card = value;
    }

    /// <summary>
    /// The JSON key is lower-case "mobkey", unlike the camel-case pattern of the other keys, so the
    /// attribute must stay as it is if the property is renamed.
    /// </summary>
    [JsonProperty("mobkey", NullValueHandling = NullValueHandling.Ignore)]
    public string MobKey
    {
        get => _mobKey;
        set => _mobKey = value;
    }

    /// <summary>
    /// The property is serialized under the short key "fpt", not its own name.
    /// </summary>
    [JsonProperty("fpt", NullValueHandling = NullValueHandling.Ignore)]
    public string FingerprintTemplate
    {
        get => _fingerprintTemplate;
        set => _fingerprintTemplate = value;
    }

    [JsonProperty("pin", NullValueHandling = NullValueHandling.Ignore)]
    public string Pin
    {
        get => _pin;
        set => _pin = value;
    }

    [JsonProperty("apbException", NullValueHandling = NullValueHandling.Ignore)]
    public bool? ApbException
    {
        get => _apbException;
        set => _apbException = value;
    }

    [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Code
    {
        get => _code;
        set => _code = value;
    }

    [JsonProperty("liftFloors", NullValueHandling = NullValueHandling.Ignore)]
    public string LiftFloors
    {
        get => _liftFloors;
        set => _liftFloors = value;
    }

    [JsonProperty("licensePlates", NullValueHandling = NullValueHandling.Ignore)]
    public string LicensePlates
    {
        get => _licensePlates;
        set => _licensePlates = value;
    }
}
