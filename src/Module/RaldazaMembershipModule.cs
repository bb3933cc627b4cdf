using System;
using System.Web;
using System.Web.Security;
using System.Security.Principal;

namespace BelvaLix.Membership.Module
{
    /// <summary>
    /// Module used to determine WHO we are, who made the current request, etc.
    /// </summary>
    public class RaldazaMembershipModule : IHttpModule
    {
        #region IHttpModule Members
        public void Dispose()
        {
        }

        /// <summary>
        /// AuthenticateRequest runs before session state is loaded, so it can only set an anonymous
        /// user. PostAcquireRequestState runs once Session is readable and replaces that user. Both
        /// handlers are needed in this order.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.AuthenticateRequest += new EventHandler(context_AuthenticateRequest);
            context.PostAcquireRequestState += new EventHandler(context_PostAcquireRequestState);
        }

        /// <summary>
        /// The request becomes authenticated only when the session flag reads "true" in any case
        /// and the session user name is not empty. Any other state gives an anonymous identity with
        /// an empty name.
        /// </summary>
        private void context_PostAcquireRequestState(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpContext context = app.Context;
            string isAuth = String.Empty;
            string userName = String.Empty;

            // A request whose handler takes no session state (a static file) has no Session.
            if (context.Session != null && context.Session["BelvaLix_IsAuthenticated"] != null)
            {
                isAuth = context.Session["BelvaLix_IsAuthenticated"].ToString();
            }
            if (context.Session != null && context.Session["BelvaLix_UserName"] != null)
            {
                userName = context.Session["BelvaLix_UserName"].ToString();
            }
            RaldazaMembershipIdentity userIdentity = new RaldazaMembershipIdentity();
            // The comparison is lower-cased so that a stored bool, whose ToString gives "True",
            // still matches.
            if (isAuth.ToLower() != "true" || String.IsNullOrEmpty(userName))
            {

                userIdentity.IsAuthenticated = false;
                userIdentity.Name = String.Empty;
            }
            else
            {

                userIdentity.IsAuthenticated = true;
                userIdentity.Name = userName;
            }
            //update the current user with the authenticated identity
            context.User = new RaldazaMembershipPrincipal(userIdentity);

        }

        private void context_AuthenticateRequest(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpContext context = app.Context;
            // The client's own cookies prove nothing, so the request is anonymous until
            // PostAcquireRequestState reads the session that User.Login wrote.
            RaldazaMembershipIdentity userIdentity = new RaldazaMembershipIdentity();
            userIdentity.IsAuthenticated = false;
            userIdentity.Name = String.Empty;
            //update the current user with the anonymous identity
            context.User = new RaldazaMembershipPrincipal(userIdentity);
        }
        #endregion
    }
}
