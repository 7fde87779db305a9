/*
 * Holds one user directory record and turns it into a dictionary for JSON output. The named fields
 * are plain get/set properties with no validation. ToJsonObject copies only the fields that are
 * set, then merges AdditionalFields.
 */
using System.Collections.Generic;

public class UserDirectoryEntry
{
    private string uuid;
    private string name;
    private string email;
    private string owner;
    private Access access;
    /// <summary>
    /// Starts empty, so ToJsonObject can iterate it unless the setter replaces it with null.
    /// </summary>
    private Dictionary<string, object> additionalFields = new Dictionary<string, object>();

    public UserDirectoryEntry() { }

    public string Uuid
    {
        get { return uuid; }
        set { uuid = value; }
    }

    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public string Email
    {
        get { return email; }
        set { email = value; }
    }

    public string Owner
    {
        get { return owner; }
        set { owner = value; }
    }

    public Access Access
    {
        get { return access; }
        set { access = value; }
    }

    public Dictionary<string, object> AdditionalFields
    {
        get { return additionalFields; }
        set { additionalFields = value; }
    }

    /// <summary>
    /// Null or empty strings and a null Access are left out. For example, with Name set and Email
    /// empty, the result holds only the name key plus any additional fields.
    /// </summary>
    public object ToJsonObject()
    {
        var jsonObject = new Dictionary<string, object>();

        if (!string.IsNullOrEmpty(this.Uuid))
            jsonObject[WelvoLio.StringDecryptor.Decrypt("VgiI")] = this.Uuid;

        if (!string.IsNullOrEmpty(this.Name))
            jsonObject[WelvoLio.StringDecryptor.Decrypt("UQ==")] = this.Name;

        if (!string.IsNullOrEmpty(this.Email))
            jsonObject[WelvoLio.StringDecryptor.Decrypt("YAiazu8=")] = this.Email;

        if (!string.IsNullOrEmpty(this.Owner))
            jsonObject[WelvoLio.StringDecryptor.Decrypt("ZwiG")] = this.Owner;

        if (this.Access != null)
            jsonObject[WelvoLio.StringDecryptor.Decrypt("ZAaYwvCR")] = this.Access;

        // Runs last, so an additional field whose key equals a fixed key overwrites that value; a
        // null AdditionalFields makes this loop throw.
        foreach (var pair in this.AdditionalFields)
        {
            jsonObject[pair.Key] = pair.Value;
        }

        return jsonObject;
    }
}
