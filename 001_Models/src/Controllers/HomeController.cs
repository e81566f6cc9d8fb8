/*
 * Renders the default view for Index with no model.
 */
using System.Web.Mvc;

namespace lorraTix.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
