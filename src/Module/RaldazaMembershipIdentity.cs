/*
 * Carries a user name and a settable authenticated flag for the request's principal. The
 * authentication type is a fixed text, and Name starts empty rather than null.
 */
using System.Security.Principal;


namespace BelvaLix.Membership.Module {
    public class RaldazaMembershipIdentity : IIdentity {


        #region IIdentity Members
        public string AuthenticationType {
            get { return "示例软件成员管理(标准版)"; }
        }

        bool _IsAuthenticated;
        public bool IsAuthenticated {
            get { return _IsAuthenticated; }
            set { _IsAuthenticated = value; }
        }

        string _Name = "";
        public string Name {
            get { return _Name; }
            set { _Name = value; }
        }

        #endregion
    }
}
