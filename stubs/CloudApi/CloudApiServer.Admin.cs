// Stand-in for the cloud REST API, a service that is not here: the admin center (a company's users, groups and
// licence quotas). Items are addressed by the "self" links it hands out, relative to administration/v1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private static readonly string[] LicenseTypes = { "AUTHOR", "CONTRIBUTOR", "VIEWER" };

        /// <summary>
        /// Seats of one licence type a company may use (25 of each until set).
        /// </summary>
        public void SetQuota(Guid companyId, string licenseType, int capacity)
        {
            lock (_lock)
            {
                Company(companyId).QuotaCaps[licenseType] = capacity;
            }
        }

        protected partial class CompanyData
        {
            public Dictionary<string, UserData> Users { get; } = new Dictionary<string, UserData>();
            public Dictionary<string, GroupData> Groups { get; } = new Dictionary<string, GroupData>();
            public Dictionary<string, int> QuotaCaps { get; } = LicenseTypes.ToDictionary(t => t, t => 25);
        }

        protected class UserData
        {
            public string Id { get; } = Guid.NewGuid().ToString();
            public string? FirstName, LastName, Email, Description, LicenseType;
            public bool IsAdministrator, IsTermsAndConditionsApprover;
            public string Status = "PENDING";
            public DateTime? LastAccess;
            public int ActivationLinksSent;
        }

        protected class GroupData
        {
            public string Id { get; } = Guid.NewGuid().ToString();
            public string? Name, Description;
            public DateTime LastModified = DateTime.UtcNow;
            public List<string> UserIds = new List<string>();
        }

        private void AddAdminRoutes()
        {
            const string users = "administration/v1/companies/{company}/users";
            const string groups = "administration/v1/companies/{company}/groups";
            Map("GET", "administration/v2/auth", GetCurrentUser);
            Map("GET", users, r => List(r, Company(r).Users.Values.OrderBy(u => u.Email).Select(u => UserJson(Company(r), u))));
            Map("POST", users, r => SaveUser(r, new UserData()));
            Map("GET", users + "/{id}", r => WithUser(r, u => CloudResponse.Json(UserJson(Company(r), u))));
            Map("PUT", users + "/{id}", r => WithUser(r, u => SaveUser(r, u)));
            Map("DELETE", users + "/{id}", r => WithUser(r, DeleteUser));
            Map("POST", users + "/{id}/resend-activation-link", r => WithUser(r, u =>
            {
                u.ActivationLinksSent++;
                return CloudResponse.Empty(202);
            }));
            Map("GET", groups, r => List(r, Company(r).Groups.Values.OrderBy(g => g.Name).Select(g => GroupJson(Company(r), g))));
            Map("POST", groups, r => SaveGroup(r, new GroupData()));
            Map("PUT", groups + "/{id}", r => WithGroup(r, g => SaveGroup(r, g)));
            Map("DELETE", groups + "/{id}", r => WithGroup(r, g =>
            {
                Company(r).Groups.Remove(g.Id);
                return CloudResponse.Empty();
            }));
            Map("GET", "administration/v1/companies/{company}/quotas", GetQuotas);
        }

        private CloudResponse GetCurrentUser(CloudRequest request)
        {
            var company = Company(request.Session!.CompanyId);
            return company.Users.TryGetValue(request.Session.UserId, out var user)
                ? CloudResponse.Json(UserJson(company, user))
                : CloudResponse.Error(404, "UserNotFound", "The signed-in user no longer exists.");
        }

        /// <summary>
        /// {"numberOfItems": n, "itemListElement": [...]}; each element holds the item itself with expand=item, else
        /// only its link.
        /// </summary>
        private static CloudResponse List(CloudRequest request, IEnumerable<JsonObject> items)
        {
            bool expand = (request.Query["expand"] ?? string.Empty).Split(',').Contains("item");
            var elements = new JsonArray();
            foreach (var item in items)
            {
                elements.Add(expand ? new JsonObject { ["item"] = item } : new JsonObject { ["href"] = item["_links"]!["self"]!["href"]!.DeepClone() });
            }
            return CloudResponse.Json(new JsonObject { ["numberOfItems"] = elements.Count, ["itemListElement"] = elements });
        }

        private CloudResponse WithUser(CloudRequest request, Func<UserData, CloudResponse> action) =>
            Company(request).Users.TryGetValue(request["id"], out var user)
                ? action(user)
                : CloudResponse.Error(404, "UserNotFound", $"No user {request["id"]}.");

        private CloudResponse WithGroup(CloudRequest request, Func<GroupData, CloudResponse> action) =>
            Company(request).Groups.TryGetValue(request["id"], out var group)
                ? action(group)
                : CloudResponse.Error(404, "GroupNotFound", $"No group {request["id"]}.");

        /// <summary>
        /// Creates (POST, 201) or replaces (PUT) a user from an edit body; "groups" sets the groups it belongs to.
        /// </summary>
        private CloudResponse SaveUser(CloudRequest request, UserData user)
        {
            var company = Company(request);
            var body = request.Json();
            string email = (string?)body["email"] ?? string.Empty;
            string licenseType = (string?)body["licenseType"] ?? string.Empty;
            string[] groupIds = (body["groups"] as JsonArray)?.Select(g => (string)g!).ToArray() ?? new string[0];
            if (email.Length == 0 || !email.Contains("@"))
            {
                return CloudResponse.Error(400, "InvalidEmail", $"\"{email}\" is not an e-mail address.");
            }
            if (!LicenseTypes.Contains(licenseType))
            {
                return CloudResponse.Error(400, "InvalidLicenseType", $"Unknown licence type \"{licenseType}\".");
            }
            if (company.Users.Values.Any(u => u != user && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
            {
                return CloudResponse.Error(409, "UserAlreadyExists", $"A user with e-mail {email} already exists.");
            }
            if (user.LicenseType != licenseType && company.Users.Values.Count(u => u.LicenseType == licenseType) >= company.QuotaCaps[licenseType])
            {
                return CloudResponse.Error(409, "QuotaExceeded", $"No {licenseType} licence is left.");
            }
            string? unknownGroup = groupIds.FirstOrDefault(id => !company.Groups.ContainsKey(id));
            if (unknownGroup != null)
            {
                return CloudResponse.Error(400, "GroupNotFound", $"No group {unknownGroup}.");
            }

            bool created = !company.Users.ContainsKey(user.Id);
            user.FirstName = (string?)body["firstName"];
            user.LastName = (string?)body["lastName"];
            user.Email = email;
            user.Description = (string?)body["description"];
            user.LicenseType = licenseType;
            user.IsAdministrator = (bool?)body["isAdministrator"] ?? false;
            user.IsTermsAndConditionsApprover = (bool?)body["isTermsAndConditionsApprover"] ?? false;
            company.Users[user.Id] = user;
            foreach (var group in company.Groups.Values)
            {
                bool member = groupIds.Contains(group.Id);
                if (member != group.UserIds.Contains(user.Id))
                {
                    if (member) group.UserIds.Add(user.Id); else group.UserIds.Remove(user.Id);
                    group.LastModified = DateTime.UtcNow;
                }
            }
            return CloudResponse.Json(UserJson(company, user), created ? 201 : 200);
        }

        /// <summary>
        /// Creates (POST, 201) or replaces (PUT) a group from an edit body; "users" sets its members.
        /// </summary>
        private CloudResponse SaveGroup(CloudRequest request, GroupData group)
        {
            var company = Company(request);
            var body = request.Json();
            string name = ((string?)body["name"] ?? string.Empty).Trim();
            string[] userIds = (body["users"] as JsonArray)?.Select(u => (string)u!).Distinct().ToArray() ?? new string[0];
            if (name.Length == 0)
            {
                return CloudResponse.Error(400, "InvalidName", "A group needs a name.");
            }
            if (company.Groups.Values.Any(g => g != group && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return CloudResponse.Error(409, "GroupAlreadyExists", $"A group named \"{name}\" already exists.");
            }
            string? unknownUser = userIds.FirstOrDefault(id => !company.Users.ContainsKey(id));
            if (unknownUser != null)
            {
                return CloudResponse.Error(400, "UserNotFound", $"No user {unknownUser}.");
            }

            bool created = !company.Groups.ContainsKey(group.Id);
            group.Name = name;
            group.Description = (string?)body["description"];
            group.UserIds = userIds.ToList();
            group.LastModified = DateTime.UtcNow;
            company.Groups[group.Id] = group;
            return CloudResponse.Json(GroupJson(company, group), created ? 201 : 200);
        }

        private CloudResponse DeleteUser(UserData user)
        {
            var company = _companies.Values.First(c => c.Users.ContainsKey(user.Id));
            company.Users.Remove(user.Id);
            foreach (var group in company.Groups.Values)
            {
                group.UserIds.Remove(user.Id);
            }
            _sessions.RemoveAll(s => s.UserId == user.Id);
            return CloudResponse.Empty();
        }

        private CloudResponse GetQuotas(CloudRequest request)
        {
            var company = Company(request);
            var quotas = new JsonObject();
            foreach (var cap in company.QuotaCaps)
            {
                int used = company.Users.Values.Count(u => u.LicenseType == cap.Key);
                quotas[cap.Key] = new JsonObject { ["quotaCap"] = cap.Value, ["quotaUsed"] = used, ["quotaRemaining"] = Math.Max(0, cap.Value - used) };
            }
            return CloudResponse.Json(quotas);
        }

        private static JsonObject UserJson(CompanyData company, UserData user)
        {
            string self = $"/companies/{company.Id}/users/{user.Id}";
            return new JsonObject
            {
                ["id"] = user.Id, ["firstName"] = user.FirstName, ["lastName"] = user.LastName, ["email"] = user.Email,
                ["description"] = user.Description, ["provider"] = "ZALVATRO", ["status"] = user.Status,
                ["licenseType"] = user.LicenseType, ["isAdministrator"] = user.IsAdministrator,
                ["isTermsAndConditionsApprover"] = user.IsTermsAndConditionsApprover, ["lastAccess"] = user.LastAccess,
                ["groupIds"] = new JsonArray(company.Groups.Values.Where(g => g.UserIds.Contains(user.Id)).Select(g => (JsonNode?)g.Id).ToArray()),
                ["_links"] = Links(("self", self), ("groups", self + "/groups"))
            };
        }

        private static JsonObject GroupJson(CompanyData company, GroupData group)
        {
            string self = $"/companies/{company.Id}/groups/{group.Id}";
            return new JsonObject
            {
                ["id"] = group.Id, ["name"] = group.Name, ["description"] = group.Description, ["lastModified"] = group.LastModified,
                ["userIds"] = new JsonArray(group.UserIds.Select(id => (JsonNode?)id).ToArray()),
                ["_links"] = Links(("self", self), ("users", self + "/users"))
            };
        }

        private static JsonObject Links(params (string Name, string Href)[] links)
        {
            var result = new JsonObject();
            foreach (var link in links)
            {
                result[link.Name] = new JsonObject { ["href"] = link.Href };
            }
            return result;
        }
    }
}
