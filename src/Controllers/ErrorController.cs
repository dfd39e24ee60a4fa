using System.Web.Mvc;

namespace evvotro.Controllers
{
    public class ErrorController : BaseController
    {
        public ActionResult FileTooBig()
        {
            return Error("Fotografie je větší než 5 MB.");
        }

        public ActionResult AlbumClosed()
        {
            return Error("Album je uzavřené, nelze do něj nahrávat.");
        }

        public ActionResult OnlyJpg()
        {
            return Error("Nahrávat lze pouze fotografie ve formátu JPEG.");
        }

        public ActionResult NotAuthor()
        {
            return Error("Komentovat může jen autor fotografie.");
        }

        public ActionResult PhotoDetailPermissions()
        {
            return Error("Tuto fotografii nemáte oprávnění zobrazit.");
        }

        private ActionResult Error(string message)
        {
            ViewBag.Message = message;
            return View("Error");
        }
    }
}
