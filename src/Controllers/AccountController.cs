/*
 * Signs users in and out and registers them through WebSecurity, then sends them to the archive
 * index. The GET Login and both Register actions render the Login view. Failures are added to
 * ModelState so that the view shows them again, and every POST action requires an anti-forgery
 * token.
 */
using System.Web.Mvc;
using System.Web.Security;
using WebMatrix.WebData;

namespace evvotro.Controllers
{
    public class AccountController : BaseController
    {
        public ActionResult Login() => View();

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
            if (WebSecurity.Login(userName, password))
            {
                // Only a local returnUrl is followed; an empty or external one leads to
                // Archive/Index.
                return Url.IsLocalUrl(returnUrl) ? (ActionResult)Redirect(returnUrl) : RedirectToAction("Index", "Archive");
            }
            ModelState.AddModelError("", "Uživatelské jméno nebo heslo není správné.");
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult LogOff()
        {
            WebSecurity.Logout();
            return RedirectToAction("Index", "Archive");
        }

        public ActionResult Register() => View("Login");

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Register(string userName, string password, string fullName, int uco = 0)
        {
            try
            {
                // Each property of the anonymous object becomes one more column of the user row,
                // so FullName and UCO are stored beside the name; uco is 0 when the form leaves it
                // out.
                WebSecurity.CreateUserAndAccount(userName, password, new { FullName = fullName, UCO = uco });
            }
            catch (MembershipCreateUserException)
            {
                ModelState.AddModelError("", "Účet nelze vytvořit: jméno je obsazené nebo chybí jméno či heslo.");
                return View("Login");
            }
            // Registration signs the new user straight in with the credentials that just created
            // the account, so the result is not checked.
            WebSecurity.Login(userName, password);
            return RedirectToAction("Index", "Archive");
        }
    }
}
