/*
 * Registers the "AW" MVC area with one route, AW/{controller}/{action}/{id}. The route falls back
 * to Home/Index with an optional id and looks for controllers only in
 * lorraTix.Areas.AW.Controllers, so same-named controllers elsewhere are not matched.
 */
using System.Web.Mvc;

namespace lorraTix.Areas.AW
{
    public class AWAreaRegistration : AreaRegistration 
    {
        public override string AreaName 
        {
            get 
            {
                return "AW";
            }
        }

        public override void RegisterArea(AreaRegistrationContext context) 
        {
            context.MapRoute(
                "AW_default",
                "AW/{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional },
                new string[]{"lorraTix.Areas.AW.Controllers"}
            );
        }
    }
}
