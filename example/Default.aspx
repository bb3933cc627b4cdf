<%@ Page Language="C#" %>
<%@ Import Namespace="BelvaLix.Membership" %>
<script runat="server">
    // The example page: creates a user, logs in with User.Login, and shows what RaldazaMembershipModule
    // put into Context.User, and its answer for a role typed in.
    string message = "";

    void Page_Load(object sender, EventArgs e)
    {
        if (Request["create"] != null)
        {
            message = "CreateUser: " + BelvaLix.Membership.User.CreateUser(Request["user"], Request["name"], Request["password"], true);
        }
        if (Request["login"] != null)
        {
            message = "Login: " + BelvaLix.Membership.User.Login(Request["user"], Request["password"]);
        }
    }
</script>
<html>
<body>
    <form method="get" action="Default.aspx">
        User <input name="user" /> Name <input name="name" /> Password <input name="password" type="password" />
        <input type="submit" name="create" value="Create" /> <input type="submit" name="login" value="Log in" />
    </form>
    <form method="get" action="Default.aspx">
        Role <input name="role" /> <input type="submit" value="IsInRole" />
    </form>
    <p><%= HttpUtility.HtmlEncode(message) %></p>
    <p>Name: <%= HttpUtility.HtmlEncode(Context.User.Identity.Name) %></p>
    <p>IsAuthenticated: <%= Context.User.Identity.IsAuthenticated %></p>
    <% if (!String.IsNullOrEmpty(Request["role"])) { %>
    <p>IsInRole(<%= HttpUtility.HtmlEncode(Request["role"]) %>): <%= Context.User.IsInRole(Request["role"]) %></p>
    <% } %>
</body>
</html>
