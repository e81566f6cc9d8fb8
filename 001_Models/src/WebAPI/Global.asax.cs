/*
 * Sets up routing when the application starts: MVC areas first, then two Web API routes, then the
 * default MVC route to Home/Index, limited to controllers in lorraTix.Controllers.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace lorraTix
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute(
                    name: "ActionApi",
                    routeTemplate: "api/{controller}/{action}/{id}",
                    defaults: new { id = RouteParameter.Optional }
                );
                // ActionApi has no default action, so a URL without one, such as api/Jobs, fails
                // it and lands here with action Get.
                config.Routes.MapHttpRoute(
                    name: "DefaultApi",
                    routeTemplate: "api/{controller}/{id}",
                    defaults: new { action = "Get", id = RouteParameter.Optional }
                );
            });

            RouteTable.Routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                new string[] { "lorraTix.Controllers" }
            );
        }
    }
}
