using System.Collections.Generic;

namespace MelriLor.PCubed
{
    /// <summary>
    /// One way a user signs in: the service ("guid", "facebook" ...), the user's id there and the
    /// token that proves it.
    /// </summary>
    public class UserAuthService
    {
        public string Type { get; set; }
        public string ID { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// A PCubed user as the server sends it: {"id", "alias", "name", "auth": [{"type", "id",
    /// "token"}]}, the first auth service being the primary one. A user is anonymous when its
    /// primary service is "guid", and authenticated once a login gave it a session.
    /// </summary>
    public class User
    {
        List<UserAuthService> m_authServices = new List<UserAuthService>();

        public User()
        {
        }

        public User(string type, string authId, string token)
        {
            m_authServices.Add(new UserAuthService() { Type = type, ID = authId, Token = token });
        }

        public long PCubedID { get; set; }
        public string Alias { get; set; }
        public string Name { get; private set; }
        public string SessionID { get; set; }
        public List<UserAuthService> AllAuthServices { get { return m_authServices; } }

        public UserAuthService PrimaryAuthService
        {
            get { return m_authServices.Count > 0 ? m_authServices[0] : null; }
        }

        public bool IsAnonymous
        {
            get { return PrimaryAuthService == null || PrimaryAuthService.Type == "guid"; }
        }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(SessionID); }
        }

        public bool HasAuthService(string type)
        {
            return m_authServices.Exists(a => a.Type == type);
        }

        /// <summary>
        /// False, leaving the user as it was, when the data has no id.
        /// </summary>
        public bool Load(IDictionary<string, object> data)
        {
            long id;
            if (data == null || !data.TryGetTypedValue("id", out id))
            {
                return false;
            }
            PCubedID = id;
            string text;
            Alias = data.TryGetTypedValue("alias", out text) ? text : string.Empty;
            Name = data.TryGetTypedValue("name", out text) ? text : string.Empty;
            IList<object> auths;
            if (data.TryGetTypedValue("auth", out auths))
            {
                m_authServices.Clear();
                foreach (var item in auths)
                {
                    var auth = item as IDictionary<string, object>;
                    if (auth != null)
                    {
                        var service = new UserAuthService();
                        auth.TryGetTypedValue("type", out text); service.Type = text;
                        auth.TryGetTypedValue("id", out text); service.ID = text;
                        auth.TryGetTypedValue("token", out text); service.Token = text;
                        m_authServices.Add(service);
                    }
                }
            }
            return true;
        }
    }
}
