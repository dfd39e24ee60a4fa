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
            // SQLite's EF6 provider cannot create the database: App_Data/schema.sql does
            Database.SetInitializer<FIFISContext>(null);
            WebSecurity.InitializeDatabaseConnection("FIFISContext", "UserProfiles", "UserId", "UserName", autoCreateTables: true);
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Archive", action = "Index", id = UrlParameter.Optional });
        }
    }
}
