/*
 * Common base for the site's controllers; it adds nothing to Controller.
 */
using System.Web.Mvc;

namespace evvotro.Controllers
{
    public class BaseController : Controller
    {
    }
}
