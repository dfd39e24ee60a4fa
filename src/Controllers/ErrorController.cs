/*
 * Shows fixed Czech error messages, one action per case, all through the shared Error view with
 * the text in ViewBag.Message.
 */
using System.Web.Mvc;

namespace evvotro.Controllers
{
    public class ErrorController : BaseController
    {
        public ActionResult FileTooBig() => Error("Fotografie je větší než 5 MB.");
        public ActionResult AlbumClosed() => Error("Album je uzavřené, nelze do něj nahrávat.");
        public ActionResult OnlyJpg() => Error("Nahrávat lze pouze fotografie ve formátu JPEG.");
        public ActionResult NotAuthor() => Error("Toto smí jen autor fotografie.");
        public ActionResult PhotoDetailPermissions() => Error("Tuto fotografii nemáte oprávnění zobrazit.");

        /// <summary>
        /// The tests expect refusals to redirect here, so the action's name alone chooses the
        /// message.
        /// </summary>
        private ActionResult Error(string message)
        {
            ViewBag.Message = message;
            return View("Error");
        }
    }
}
