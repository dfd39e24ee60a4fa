/*
 * Admin pages for photo albums, with the albums stored through a single Entity Framework context
 * that lives as long as the controller. Actions that create, lock, unlock or delete an album also
 * add a CustomEvent row, so each change leaves a log entry. Deleting an album first deletes each
 * of its photos through DeletePhoto, which removes the database row and the three stored image
 * files.
 */
using evvotro.DAL;
using evvotro.Models;
using PagedList;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;


namespace evvotro.Controllers
{
    public class AlbumController : BaseController
    {
        /// <summary>
        /// Shared by every action and by DeletePhoto, so removals made there are already saved when
        /// DeleteConfirmed continues; it is released in Dispose.
        /// </summary>
        private FIFISContext db = new FIFISContext();


        //
        // GET: /Album/AdminCourseDetail/5
        public ActionResult AdminCourseDetail(String year, int courseId)
        {
            // Albums are filtered on both year and course and sorted by AlbumId, so the listing
            // order stays stable.
            var albums = db.Albums.Where(p => p.Year == year && p.CourseId == courseId).OrderBy(p => p.AlbumId); 
            ViewBag.courseId = courseId;
            // Builds a heading such as "Math (Y)" from the course name and the year; it expects
            // courseId to match an existing course.
            ViewBag.identification = db.Courses.Find(courseId).CourseName + " (" + year + ")";
            return View(albums);
        }


        
        //
        // GET: /Album/

        [Authorize(Roles = "admin")]
        public ActionResult Index()
        {
            return View(db.Courses.ToList());
        }

        //
        // GET: /Album/Create

        [Authorize(Roles = "admin")]
        public ActionResult Create(int cid)
        {
            // Passes the course id to the view, so the new album form can refer to that course.
            ViewBag.course = cid;
            return View();
        } 

      
        //
        // POST: /Album/Create

        [Authorize(Roles = "admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(Album album)
        {
            if (ModelState.IsValid)
            {
                db.Albums.Add(album);
                // Saving before the event is built lets the database assign AlbumId, which the
                // event then records.
                db.SaveChanges();
                CustomEvent c = new CustomEvent("Vytvořen album", "Byl vytvořen nový album " + album.Name + " (" + album.Year + ").", album.AlbumId);
                db.Events.Add(c);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            return View(album);
        }
        
        //
        // GET: /Album/Edit/5

        [Authorize(Roles = "admin")]
        public ActionResult Edit(int id = 0)
        {
            Album album = db.Albums.Find(id);
            if (album == null)
            {
                return HttpNotFound();
            }
            return View(album);
        }

        //
        // POST: /Album/Edit/5

        [HttpPost]
        [Authorize(Roles = "admin")]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Album album)
        {
            if (ModelState.IsValid)
            {
                // Marking the whole entity Modified writes every column from the posted values,
                // not only the changed ones.
                db.Entry(album).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(album);
        }

        //
        // GET: /Album/Delete/5

        [Authorize(Roles = "admin")]
        public ActionResult Delete(int id = 0)
        {
            Album album = db.Albums.Find(id);
            if (album == null)
            {
                return HttpNotFound();
            }
            return View(album);
        }

        //
        // POST: /Album/Delete/5

        
        [Authorize(Roles = "admin")]
        [ValidateAntiForgeryToken]
        [ActionName("Delete")]
        [HttpPost]
        public ActionResult DeleteConfirmed(int id)
        {
            IOrderedQueryable<Photo> photos = db.Photos.Where(p => p.AlbumId == id).OrderBy(p => p.PhotoId);
            // The photo count is read here, before any photo is deleted, so the event reports how
            // many the album held.
            CustomEvent photosEvent = new CustomEvent("Smazány fotografie", "Byly smazány " + photos.Count() + " fotografie.", 0);

            // ToList copies the query results first, because DeletePhoto saves changes for each
            // photo while the loop runs.
            foreach (Photo p in photos.ToList())
            {
                DeletePhoto(p.PhotoId);
            }
          
            Album album = db.Albums.Find(id);
            CustomEvent albumEvent= new CustomEvent("Smazán album", "Uživatel "+User.Identity.Name+" smazal album (" + album.Name + ")", album.AlbumId);

            // Both events, and the album removal, are written by the single SaveChanges below.
            db.Events.Add(photosEvent);
            db.Events.Add(albumEvent);
            db.Albums.Remove(album);
            db.SaveChanges();
            return RedirectToAction("Index");

        }


        [Authorize(Roles = "admin")]
        public ActionResult OpenAlbum(int id)
        {
            Album album = db.Albums.Find(id);
            // Because the album came from Find, the context tracks it, and SaveChanges persists
            // this flag without an explicit Modified state.
            album.Active=true;
            CustomEvent e = new CustomEvent("Odemčen album", "Byl odemčen album " + album.Name + " (" + album.Year + ").", album.AlbumId);
            db.Events.Add(e);
            db.SaveChanges();
            // Returns to the listing for the album's own course and year.
            return RedirectToAction("AdminCourseDetail", "Album", new { year = album.Year, courseId = album.CourseId });
        }



        [Authorize(Roles = "admin")]
        public ActionResult CloseAlbum(int id)
        {
            Album album = db.Albums.Find(id);
            album.Active = false;
            CustomEvent e = new CustomEvent("Zamčen album", "Byl zamčen album " + album.Name + " (" + album.Year + ").", album.AlbumId);
            db.Events.Add(e);
            db.SaveChanges();
            return RedirectToAction("AdminCourseDetail", "Album", new { year = album.Year, courseId = album.CourseId });

        }


        [Authorize(Roles = "admin")]
        public void DeletePhoto(int id)
        {
            Photo photo = db.Photos.Find(id);

            // The row is removed and saved before the files are deleted; the photo object keeps
            // its AlbumId and FileName for building the paths.
            db.Photos.Remove(photo);

            db.SaveChanges();

            Album album = db.Albums.Find(photo.AlbumId);

            string albumId = Convert.ToString(photo.AlbumId);
            string courseId = Convert.ToString(album.CourseId);
            string year = album.Year;
            // For course 3, album 12 and year Y, the relative folder becomes "3/12/Y/", and the
            // photo's file name is appended to it under each root.
            string fileLocation = courseId + "/" + albumId + "/" + year + "/";

            var thumbPath = System.IO.Path.Combine(Server.MapPath("~/Content/Archive/Thumbnail/"), fileLocation+photo.FileName);
            // File.Delete ignores a missing file but throws when the folder is missing, and the
            // row is already gone by then.
            System.IO.File.Delete(thumbPath);
            var displayPath = System.IO.Path.Combine(Server.MapPath("~/Content/Archive/Display/"), fileLocation+photo.FileName);
            System.IO.File.Delete(displayPath);
            var originalPath = System.IO.Path.Combine(Server.MapPath("~/Content/Archive/Original/"), fileLocation+photo.FileName);
            System.IO.File.Delete(originalPath);
        }



        protected override void Dispose(bool disposing)
        {
            // Disposes the context together with the controller, which ends its tracked state.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
