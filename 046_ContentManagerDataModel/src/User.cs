/*
 * Describes a user account with e-mail, administrator flag, group membership and three password
 * fields that cover two older hashing schemes and the current one. IsPasswordValid picks a scheme
 * from which fields are set. After a successful check under an older scheme, it calls SetPassword
 * to rewrite the record in the current form. Legacy XML element names map onto the Name and
 * Description inherited from the base class, and group ids are exposed both as a live sequence and
 * as an array for serialization.
 */
using ContentManager.DataModel.Security;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
[XmlInclude(typeof(AdGroupUser))]
public class User : Subject
{
public virtual string EmailAddress
{
    get { return _emailAddress; }
    set { this.ProcessChange(ref _emailAddress, value, "E-mail"); }
}

public virtual string Salt
{
    get { return _salt; }
    set { this.ProcessChange(ref _salt, value, "Salt", Changed); }
}

public virtual string PasswordHash
{
    get { return _passwordHash; }
    set { this.ProcessChange(ref _passwordHash, value, "Password Hash", Changed); }
}

public virtual string Hash
{
	get { return _hash; }
	set { this.ProcessChange(ref _hash, value, "Hash", Changed); }
}

public virtual bool IsAdministrator
{
    get { return _isAdministrator; }
    set { this.ProcessChange(ref _isAdministrator, value, "Administrator"); }
}

[XmlElement("UserName")]
public virtual string LegacyUserName
{
    // Reads and writes Name, so the old UserName element loads into the same field.
    get { return Name; }
    set { Name = value; }
}

[XmlElement("FullName")]
public virtual string LegacyFullName
{
    get { return Description; }
    set { Description = value; }
}

private readonly List<Guid> _groupIds = new List<Guid>();
private string _emailAddress;
private string _passwordHash;
private string _hash;
private string _salt;
private bool _isAdministrator;

[XmlIgnore]
public virtual IEnumerable<Guid> GroupIds
{
    get { return _groupIds; }
    set
    {
        // Clears before adding, so assigning null empties the list and never leaves it null.
        _groupIds.Clear();
        if(value != null)
            _groupIds.AddRange(value);
    }
}

public override string ToString()
{
    string name = Name;
    string fullName = Description;

    // With Name "admin" and Description "Admin Account", this gives "Admin Account (admin)"; with
    // no Description, it gives just "admin".
    if(!string.IsNullOrEmpty(fullName))
        name = fullName + " (" + name + ")";

    return name;
}

public override void Assign(object source)
{
    if(!ReferenceEquals(this, source))
    {
        base.Assign(source);

        User other = (User)source;

        EmailAddress = other.EmailAddress;

        IsAdministrator = other.IsAdministrator;

        PasswordHash = other.PasswordHash;

        Salt = other.Salt;
        Hash = other.Hash;
    }
}

public virtual Guid[] GroupRefs
{
    get { return GroupIds == null ? Array.Empty<Guid>() : GroupIds.ToArray(); }
    // A null array reaches GroupIds as null, which clears the groups.
    set { GroupIds = value != null ? new List<Guid>(value) : null; }
}

public virtual void SetPassword(string password)
{
    // Stores the hasher output as Base64 in Hash and clears both legacy fields, so later checks
    // take the Hash-only branch.
    byte[] hash = PasswordHasher.GenerateHashedPassword(password);

    // This is the new password storage mechanism
    Hash = Convert.ToBase64String(hash);

    // These are legacy properties no longer needed.
    Salt = null;
    PasswordHash = null;
}

public virtual bool IsPasswordValid(string testPassword)
{
    bool valid;
    bool upgradeOldPassword = false;

    // Neither Salt nor Hash set means the oldest format, checked against PasswordHash.
    if(string.IsNullOrWhiteSpace(Salt) && string.IsNullOrWhiteSpace(Hash))
    {
        valid = PasswordHasher.ValidateRipeMd160Password(PasswordHash, testPassword);
        upgradeOldPassword = valid;
    }
    else if (!string.IsNullOrWhiteSpace(Salt))
    {
        // A Salt means the salted format, which uses Hash and Salt together.
        valid = PasswordHasher.ValidateRfc2898Password(20, Hash, Salt, testPassword);
        upgradeOldPassword = valid;
    }
    else if(!string.IsNullOrWhiteSpace(Hash))
    {
        // Only Hash set means the current format; no upgrade follows.
        valid =  PasswordHasher.ValidatePassword(Convert.FromBase64String(Hash), testPassword);
    }
    else
    {
        valid = false;
    }

    // Only a valid check under an older format reaches this, and it changes Hash, Salt and
    // PasswordHash on this object.
    if (upgradeOldPassword)
    {
        // An old style password was entered (there's probably a lot) and they have authenticated
        // so we'll upgrade the password record.
        SetPassword(testPassword);
    }

    return valid;
}
}
}
