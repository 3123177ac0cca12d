/*
 * Wraps a request id and a list of users as the JSON reply, keyed "rID" and "users". ToString
 * joins each user's text with a comma after every item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Resto.Front.Api.qualaTec
{
    public class UserResponse : OperationInfoI
    {
        [JsonProperty("rID")]
        string rId;

        [JsonProperty("users")]
        public List<UserInfo> users;

        public UserResponse(string rId, List<UserInfo> users)
        {
            this.rId = rId;
            this.users = users;
        }

        public override String ToString()
        {
            return "{rId=" + rId + ", users={" + buildUsersInfo() + "}}";
        }

        /// <summary>
        /// users must be non-null. UsersInfoLogic always passes a list, which may be empty and then
        /// gives "".
        /// </summary>
        private String buildUsersInfo()
        {
            StringBuilder sb = new StringBuilder();

            foreach (UserInfo ui in users)
            {
                sb.Append(ui.ToString()).Append(",");
            }

            return sb.ToString();
        }
    }
}
