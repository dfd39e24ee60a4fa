/*
 * At start-up, turns off Entity Framework's initializer so the existing schema is used as it is,
 * and maps controller/action/id with Archive/Index as the default.
 */
using evvotro.DAL;
using System.Data.Entity;
using System.Web.Mvc;
using System.Web.Routing;
using WebMatrix.WebData;

namespace evvotro
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            Database.SetInitializer<FIFISContext>(null);
            // This has to run before any account call, because WebSecurity keeps these names in
            // static fields.
            WebSecurity.InitializeDatabaseConnection("FIFISContext", "UserProfiles", "UserId", "UserName", autoCreateTables: true);
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Archive", action = "Index", id = UrlParameter.Optional });
        }
    }
}
