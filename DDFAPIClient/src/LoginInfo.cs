/*
 * Credentials sent to the API to log in. Json.NET writes the account type as its integer value by
 * default, 1 or 2.
 */
using Newtonsoft.Json;

namespace DDFAPIClient.jsonModels
{
    public class LoginInfo
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("account_type")]
        public AccountType AccountType { get; set; }

        public LoginInfo(string username, string password, AccountType account)
        {
            Username = username;
            Password = password;
            AccountType = account;
        }
    }

    public enum AccountType : int
    {
        SYMEFENForum = 1,
        LDAP = 2
    }
}
