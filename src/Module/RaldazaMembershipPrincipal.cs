using System.Security.Principal;

namespace BelvaLix.Membership.Module
{
    /// <summary>
    /// Class used to store our WHO the current user is
    /// </summary>
    public class RaldazaMembershipPrincipal : IPrincipal
    {
        private IIdentity _Identity;

        public IIdentity Identity
        {
            get { return _Identity; }
            set { _Identity = value; }
        }

        #region Constructor(s)
        /// <summary>
        /// The identity is kept as given. A null identity makes IsInRole throw when it reads
        /// Identity.Name.
        /// </summary>
        public RaldazaMembershipPrincipal(IIdentity identity)
        {
            this._Identity = identity;
        }
        #endregion

        #region Implemented Methods/Properties
        /// <summary>
        /// Check to see if the user is in the role passed
        /// </summary>
        /// <param name="role">Role we're checking</param>
        /// <returns>bool indicating successful check</returns>
        public bool IsInRole(string role)
        {
            // The user is looked up by the identity's name on every call. If the user is empty,
            // the result is false without asking for roles.
            User user = new User(this.Identity.Name);
            if (user.IsEmpty)
            {
                return false;
            }
            return user.IsInRole(role, false);
        }
        #endregion
    }
}
