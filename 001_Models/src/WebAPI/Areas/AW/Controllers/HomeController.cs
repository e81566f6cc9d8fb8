/*
 * Serves the AW area's default Home/Index page by returning its default view.
 */
using System.Web.Mvc;

namespace lorraTix.Areas.AW.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

    }
}
