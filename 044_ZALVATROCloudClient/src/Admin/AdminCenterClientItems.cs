/*
 * JSON shapes for administration API payloads, mapped with System.Text.Json property names: link
 * sets for users and groups, company details, a generic list with user and group subclasses, and
 * per-licence quota figures. Reference-typed properties stay null when their key is absent, while
 * bool and int properties fall back to false and 0.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    public class AdminCenterGroupLinks
    {
        [JsonPropertyName("self")]
        public AdminCenterLink? Self { get; set; }

        [JsonPropertyName("duplicate")]
        public AdminCenterLink? Duplicate { get; set; }

        [JsonPropertyName("users")]
        public AdminCenterLink? Users { get; set; }

        [JsonPropertyName("policies")]
        public AdminCenterLink? Policies { get; set; }
    }

    public class AdminCenterUserLinks
    {
        [JsonPropertyName("self")]
        public AdminCenterLink? Self { get; set; }

        [JsonPropertyName("duplicate")]
        public AdminCenterLink? Duplicate { get; set; }

        [JsonPropertyName("groups")]
        public AdminCenterLink? Groups { get; set; }

        [JsonPropertyName("policies")]
        public AdminCenterLink? Policies { get; set; }
    }

    public class AdminCenterCompany
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Both bool flags read as false when the key is absent, which cannot be told apart from an
        /// explicit false.
        /// </summary>
        [JsonPropertyName("isInternal")]
        public bool IsInternal { get; set; }

        [JsonPropertyName("sfAccountId")]
        public string? SfAccountId { get; set; }

        [JsonPropertyName("cmwUrl")]
        public string? CmwUrl { get; set; }

        [JsonPropertyName("cpwebUrl")]
        public string? CpwebUrl { get; set; }

        [JsonPropertyName("eulaEnabled")]
        public bool EulaEnabled { get; set; }
    }

    /// <summary>
    /// ItemsCount comes from numberOfItems and is read independently of Items, so it is not checked
    /// against the list length; Items is null when itemListElement is missing.
    /// </summary>
    public class AdminCenterList<T>
    {
        [JsonPropertyName("numberOfItems")]
        public long ItemsCount { get; set; }

        [JsonPropertyName("itemListElement")]
        public List<AdminCenterListElement<T>>? Items { get; set; }
    }

    /// <summary>
    /// Adds no members; it fixes T to AdminCenterUser as the result type of GetUsers.
    /// </summary>
    public class AdminCenterUserList : AdminCenterList<AdminCenterUser>
    {
        public AdminCenterUserList()
        {
        }
    }

    public class AdminCenterGroupList : AdminCenterList<AdminCenterGroup>
    {
        public AdminCenterGroupList()
        {
        }
    }

    /// <summary>
    /// Keys match the licence type constants in ZalvatroCloudConstants; a type missing from the
    /// response stays null.
    /// </summary>
    public class AdminCenterQuotas
    {
        [JsonPropertyName("AUTHOR")]
        public AdminCenterQuotaValues? Author { get; set; }

        [JsonPropertyName("CONTRIBUTOR")]
        public AdminCenterQuotaValues? Contributor { get; set; }

        [JsonPropertyName("VIEWER")]
        public AdminCenterQuotaValues? Viewer { get; set; }
    }

    /// <summary>
    /// Three separate fields copied as sent; Remaining is not computed from Capacity and Used, and
    /// a missing field reads as 0.
    /// </summary>
    public class AdminCenterQuotaValues
    {
        [JsonPropertyName("quotaCap")]
        public int Capacity { get; set; }

        [JsonPropertyName("quotaUsed")]
        public int Used { get; set; }

        [JsonPropertyName("quotaRemaining")]
        public int Remaining { get; set; }
    }
}
