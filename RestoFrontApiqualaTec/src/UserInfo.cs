/*
 * Builds the user list reply. UsersInfoLogic reads the "all_employees" setting, takes the host's
 * users, and keeps either all of them or only those whose type has the lowest bit set. It then
 * drops users with no name and maps the rest to UserInfo, adding their role names, before wrapping
 * them in a UserResponse. UserInfo holds those values as private fields that Newtonsoft.Json
 * writes under fixed keys.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class UsersInfoLogic
    {
        private readonly PropertyHolder propertyHolder;

        public UsersInfoLogic(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
        }

        public OperationInfoI GetUsersInfo(string rId)
        {
            var allEmployeesSetting = propertyHolder.GetSettingByKey("all_employees");
            // Only the exact, case-sensitive text "true" enables all users. A missing setting,
            // "True" or "1" leaves the filter on.
            var allEmployees = allEmployeesSetting != null && "true".Equals(allEmployeesSetting);
            DalrarelLogger.Info(string.Format("all_employees ==> {0}; settings.all_employees ==> {1}", allEmployees, allEmployeesSetting));

            IEnumerable<IUser> users = PluginContext.Operations.GetUsers();
            users = allEmployees
                ? users
                : users.Where(user => ((int)user.Type & 1) == 1);

            // Users with a null or empty Name are dropped even when all users are requested. Roles
            // becomes a set, so duplicate role names collapse into one.
            var ourUsersInfo = users
                .Where(e => !string.IsNullOrEmpty(e.Name))
                .Select(e => new UserInfo(e.Id.ToString(), e.Name
                                                 , e.Card
                                                 , e.CellPhone
                                                 , e.IsSessionOpen
                                                 , e.Type.ToString())
                {
                    Roles = e.GetUserRoles().Select(v => v.Name).ToHashSet()
                })
                .ToList();

            return new UserResponse(rId, ourUsersInfo);
        }
    }

    /// <summary>
    /// A user as sent in the reply. Roles is the only public member and is set after construction.
    /// ToString leaves Roles out.
    /// </summary>
    public class UserInfo
    {
        [JsonProperty("id")]
        private string id;

        [JsonProperty("name")]
        private string name;

        [JsonProperty("login")]
        readonly string login;

        [JsonProperty("card")]
        private string card;

        [JsonProperty("cellPhone")]
        private string cellPhone;

        [JsonProperty("isSessionOpen")]
        private bool isSessionOpen;

        [JsonProperty("userType")]
        private string userType;

        [JsonProperty("roles")]
        public ISet<string> Roles {get; set;}

        public UserInfo(string id, string name, string card, string cellPhone, bool isSessionOpen, string userType)
        {
            this.id = id;
            this.name = name;
            // login is filled from name, so the two JSON values are always identical.
            this.login = name;
            this.card = card;
            this.cellPhone = cellPhone;
            this.isSessionOpen = isSessionOpen;
            this.userType = userType;
        }

        public override string ToString()
        {
            return "{id=" + id + ", name=" + name + ", login=" + login + ", card=" + card + ", cellPhone=" + cellPhone + ", isSessionOpen=" + isSessionOpen + ", userType=" + userType + "}";
        }
    }
}
