/*
 * Serves the photo archive: browsing courses, albums and photos, uploading, deleting, commenting,
 * publishing and downloading. Every photo exists as three files under Content/Archive/Original,
 * Display and Thumbnail, each at courseId/albumId/year/fileName, so each action rebuilds that
 * relative path from the photo's album. Database rows go through the shared context, and each
 * write action calls SaveChanges before redirecting. Access rules repeat across actions:
 * non-public photos are shown only to their owner or to the admin role. PhotoDetail reads camera
 * data from the original file through readExif.
 */
using System.Web;
using System.Web.Mvc;
using evvotro.Models;
using evvotro.DAL;
using PagedList;
using System.Collections.Generic;
using WebMatrix.WebData;
using System;
using System.IO;
using System.Linq;
using ImageResizer;
using ExifLib;
using FileTypeDetective;

namespace evvotro.Controllers
{
	public class ArchiveController : BaseController
	{
		/// <summary>
		/// One context per controller instance, shared by every action; changes persist only when
		/// an action calls SaveChanges.
		/// </summary>
		private FIFISContext db = new FIFISContext();

		/// <summary>
		/// Shows the delete confirmation page, or returns 404 when no photo has this id.
		/// </summary>
		public ActionResult Delete(int id = 0)
		{
			Photo photo = db.Photos.Find(id);
			if (photo == null)
			{
				return HttpNotFound();
			}
			return View(photo);
		}

		//
		// POST: /Archive/Delete/5

		[HttpPost, ActionName("Delete")]
		[ValidateAntiForgeryToken]
		public ActionResult DeletePhoto(int id)
		{
			Photo photo = db.Photos.Find(id);
			// Only the photo's owner or an admin may delete it.
			if (WebSecurity.CurrentUserId != photo.UserId && !User.IsInRole("admin"))
			{
				return RedirectToAction("NotAuthor", "Error");
			}
			// The log event and the removal are written by the same SaveChanges call.
			CustomEvent userEvent = new CustomEvent("Smazaná fotografie", "Uživatel " + User.Identity.Name + " smazal fotografii (" + photo.Name + ")", photo.PhotoId);
			db.Events.Add(userEvent);
			db.Photos.Remove(photo);
			db.SaveChanges();

			// The removed photo object is still in memory, so its AlbumId and FileName can be used
			// to locate the files after the row is gone.
			Album album = db.Albums.Find(photo.AlbumId);
			string albumId = Convert.ToString(photo.AlbumId);
			string courseId = Convert.ToString(album.CourseId);
			string year = album.Year;
			string fileLocation = courseId + "/" + albumId + "/" + year + "/" + photo.FileName;

			string thumbPath = Path.Combine(Server.MapPath("~/Content/Archive/Thumbnail/"), fileLocation);
			System.IO.File.Delete(thumbPath);

			string displayPath = Path.Combine(Server.MapPath("~/Content/Archive/Display/"), fileLocation);
			System.IO.File.Delete(displayPath);

			string originalPath = Path.Combine(Server.MapPath("~/Content/Archive/Original/"), fileLocation);
			System.IO.File.Delete(originalPath);

			return RedirectToAction("AlbumDetail", "Archive", new { id = photo.AlbumId });

		}

		// GET: /Archive/
		public ActionResult Index()
		{
			ViewBag.Message = "Archív študentských prác";
			return View(db.Courses.ToList());
		}

		public ActionResult PhotoDetail(int id, int? page)
		{
			var photo = db.Photos.Find(id);

			if (photo == null)
			{
				return HttpNotFound();
			}

			else
			{
				var album = db.Albums.Find(photo.AlbumId);

				// A private photo is visible to its owner, and to anyone else only with the admin
				// role.
				if (!photo.isPublic && WebSecurity.CurrentUserId != photo.UserProfile.UserId)
				{
					if (!User.IsInRole("admin"))
					{
						return RedirectToAction("PhotoDetailPermissions", "Error");
					}
				}

				string albumId = Convert.ToString(photo.AlbumId);
				string courseId = Convert.ToString(album.CourseId);
				string year = album.Year;
				// The {0} placeholder is left for the view to fill with the file name;
				// originalPath is a virtual folder that readExif maps to disk.
				string displayPath = "~/Content/Archive/Display/" + courseId + "\\" + albumId + "\\" + year + "\\{0}";
				string originalPath = "~/Content/Archive/Original/" + courseId + "/" + albumId + "/" + year + "/";

				ViewBag.image = displayPath;

				// A missing page number means the first page; comments are shown three per page.
				int pageNumber = (page ?? 1);
				ViewBag.comments = photo.Comments.ToPagedList(pageNumber, 3);

				var user = db.UserProfiles.Find(photo.UserId);
				ViewBag.author = user.FullName + " (" + user.UCO + ")";
				// readExif yields the display values in a fixed order: model, exposure, ISO, focal
				// length, aperture, date.
				ViewBag.exif = this.readExif(originalPath, photo.FileName);

				return View(photo);
			}
		}

		//
		// GET: /Archive/AlbumDetail/5
		public ActionResult AlbumDetail(int? page, int id = 0)
		{
			IQueryable<Photo> photos;

			// Admins see every photo in the album; others see public photos plus their own private
			// ones.
			if (User.IsInRole("admin"))
			{
				photos = db.Photos
					.Where(p => p.AlbumId == id)
					.OrderBy(p => p.PhotoId);
			}
			else
			{
				photos = db.Photos
					.Where(p => (p.AlbumId == id && p.isPublic == true) || (p.AlbumId == id && p.UserId == WebSecurity.CurrentUserId))
					.OrderBy(p => p.PhotoId);
			}

			var album = db.Albums.Find(id);
			string courseId = Convert.ToString(album.CourseId);
			string albumId = Convert.ToString(album.AlbumId);
			string year = album.Year;
			// Virtual path pattern for thumbnails; the view substitutes each photo's FileName for
			// {0}.
			ViewBag.path = "~/Content/Archive/Thumbnail/" + courseId + "/" + albumId + "/" + year + "/{0}";
			ViewBag.AlbumName = album.Name;
			ViewBag.AlbumYear = album.Year;
			ViewBag.AlbumId = album.AlbumId;
			ViewBag.active = album.Active;
			ViewBag.courseId = album.CourseId;

			int pageNumber = (page ?? 1);

			// Photos are ordered by PhotoId so that pages are stable, twelve per page.
			return View(photos.ToPagedList(pageNumber, 12));
		}

		public ActionResult CourseDetail(string year, int courseId)
		{
			IOrderedQueryable<Album> albums;

			// Albums are matched on both the year string and the course id.
			albums = db.Albums
				.Where(p => p.Year == year && p.CourseId == courseId)
				.OrderBy(p => p.AlbumId);

			ViewBag.courseId = courseId;
			ViewBag.courseName = db.Courses.Find(courseId).CourseName;
			ViewBag.currentYear = year;

			return View(albums);
		}

		//
		// GET: /Archive/Upload
		public ActionResult Upload(int id)
		{
			ViewBag.AlbumId = id;
			return View();
		}

		//
		// POST: /Archive/Upload
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult Upload(HttpPostedFileBase file, Photo photo)
		{
			//omezeni 5MB na fotografii
			if (file != null && file.ContentLength > 5242880) //pocet bytu
			{
				return RedirectToAction("FileTooBig", "Error");
			}
			//nelze nahrat do neaktivni sbirky
			if (!db.Albums.Find(photo.AlbumId).Active)
			{
				return RedirectToAction("AlbumClosed", "Error");
			}

			if (ModelState.IsValid)
			{
				// With no file or an empty one, nothing is stored and the user is simply
				// redirected to the album.
				if (file != null && file.ContentLength > 0)
				{
					var fileName = Path.GetFileName(file.FileName);
					// The GUID prefix keeps names unique within a folder, so two uploads of
					// "photo.jpg" do not overwrite each other.
					var newFileName = Guid.NewGuid() + fileName;

					Album album = db.Albums.Find(photo.AlbumId);
					string courseId = Convert.ToString(album.CourseId);
					string albumId = Convert.ToString(album.AlbumId);
					string year = album.Year;
					string fileLocation = courseId + "\\" + albumId + "\\" + year;
					string originalPath = Path.Combine(Server.MapPath("~/Content/Archive/Original/"), fileLocation);
					string displayPath = Path.Combine(Server.MapPath("~/Content/Archive/Display/"), fileLocation);
					string thumbPath = Path.Combine(Server.MapPath("~/Content/Archive/Thumbnail/"), fileLocation);

					string uploadedFileOriginalLocation = Path.Combine(originalPath, newFileName);
					string uploadedFileDisplayLocation = Path.Combine(displayPath, newFileName);
					string uploadedFileThumbLocation = Path.Combine(thumbPath, newFileName);

					// Only the original folder is created here; the resized copies create their
					// folders through CreateParentDirectory.
					if (!Directory.Exists(originalPath))
					{
						Directory.CreateDirectory(originalPath);
					}

					// The upload is written to disk first because the JPEG check inspects the
					// saved file; a non-JPEG is deleted again before any resized copy exists.
					file.SaveAs(uploadedFileOriginalLocation);

					if (!new FileInfo(uploadedFileOriginalLocation).IsJpeg())
					{
						System.IO.File.Delete(uploadedFileOriginalLocation);
						return RedirectToAction("OnlyJpg", "Error");
					}

					// mode=max fits the image inside 900×900 and keeps the aspect ratio, e.g.
					// 4000×3000 becomes 900×675.
					new ImageJob(file, uploadedFileDisplayLocation, new Instructions("width=900;height=900;mode=max;"))
					{ CreateParentDirectory = true }.Build();

					// mode=crop fills a 263×263 square and trims the excess, keeping the top
					// centre of the image.
					new ImageJob(file, uploadedFileThumbLocation, new Instructions("width=263;height=263;mode=crop;anchor=topcenter;"))
					{ CreateParentDirectory = true }.Build();

					photo.FileName = newFileName;
					photo.UserId = WebSecurity.CurrentUserId;
					db.Photos.Add(photo);
					// The photo is saved before the event is created because the event takes
					// photo.PhotoId, which is read only after this save.
					db.SaveChanges();

					CustomEvent userEvent = new CustomEvent("Nová fotografie", "Uživatel " + User.Identity.Name + " nahrál novou fotografii (" + photo.Name + ")", photo.PhotoId);
					db.Events.Add(userEvent);
					db.SaveChanges();
				}
			}

			return RedirectToAction("AlbumDetail", "Archive", new { id = photo.AlbumId });
		}

		//
		// GET: /Archive/CreateComment
		public ActionResult CreateComment(int id)
		{
			ViewBag.PhotoId = id;
			return View();
		}

		//
		// POST: /Archive/CreateComment
		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult CreateComment(Comment comment)
		{
			Photo photo = db.Photos.Find(comment.PhotoId);

			// Only the photo's owner or an admin may add a comment.
			if (WebSecurity.CurrentUserId != photo.UserId)
			{
				if (!User.IsInRole("admin"))
				{
					return RedirectToAction("NotAuthor", "Error");
				}
			}
			// The author name comes from the current user's profile, not from the posted form.
			comment.CommentAuthor = db.UserProfiles.Find(WebSecurity.CurrentUserId).FullName;

			if (ModelState.IsValid)
			{
				CustomEvent userEvent = new CustomEvent("Nový komentář", "Uživatel " + User.Identity.Name + " komentoval fotografii (" + photo.Name + ")", photo.PhotoId);
				db.Events.Add(userEvent);

				db.Comments.Add(comment);
				db.SaveChanges();

				return RedirectToAction("PhotoDetail", new { id = comment.PhotoId });
			}

			// When validation fails, the PhotoDetail view is rendered again with the posted
			// comment's photo.
			ViewBag.PhotoId = new SelectList(db.Photos, "PhotoId", "Name", comment.PhotoId);
			return View("PhotoDetail", photo);
		}

		/// <summary>
		/// Publishing and unpublishing are limited to admins; both only flip isPublic and return to
		/// the photo.
		/// </summary>
		[Authorize(Roles = "admin")]
		public ActionResult PublishPhoto(int id)
		{
			Photo photo = db.Photos.Find(id);
			photo.isPublic = true;
			db.SaveChanges();
			return RedirectToAction("PhotoDetail", new { id = photo.PhotoId });
		}

		[Authorize(Roles = "admin")]
		public ActionResult UnpublishPhoto(int id)
		{
			Photo photo = db.Photos.Find(id);
			photo.isPublic = false;
			db.SaveChanges();
			return RedirectToAction("PhotoDetail", new { id = photo.PhotoId });
		}

		// download photo in original quality
		public ActionResult Download(int id)
		{
			Photo photo = db.Photos.Find(id);
			// Uses the same visibility rule as PhotoDetail.
			if (!photo.isPublic && WebSecurity.CurrentUserId != photo.UserId && !User.IsInRole("admin"))
			{
				return RedirectToAction("PhotoDetailPermissions", "Error");
			}
			string albumId = Convert.ToString(photo.AlbumId);
			string courseId = Convert.ToString(photo.Album.CourseId);
			string year = photo.Album.Year;
			string file = "Original/" + courseId + "\\" + albumId + "\\" + year + "\\";

			string filePath = Path.Combine(Server.MapPath("~/Content/Archive/"), file, photo.FileName);
			ViewBag.image = file;

			// The octet-stream type with a file name makes the browser download the original
			// rather than display it.
			return File(filePath, "application/octet-stream", photo.FileName);
		}

		/// <summary>
		/// Returns one text entry per EXIF field, using "N/A" where a tag is absent or reads as
		/// zero.
		/// </summary>
		public List<string> readExif(string path, string filename)
		{
			List<string> exifData = new List<string>();
			try
			{
				var file = Path.Combine(Server.MapPath(path), filename);

				using var reader = new ExifReader(file);

				string makeAndModel;
				reader.GetTagValue<string>(ExifTags.Model, out makeAndModel);
				if (makeAndModel != null)
				{
					exifData.Add(makeAndModel);
				}
				else
				{
					exifData.Add("N/A");
				}

				int[] exposureTime;
				reader.GetTagValue<int[]>(ExifTags.ExposureTime, out exposureTime);
				if (exposureTime != null)
				{
					// Exposure is stored as a fraction: [1,250] gives "1/250 s", while [2,1] is
					// not below one second and gives "2 s".
					if (exposureTime[0] < exposureTime[1])
					{
						exifData.Add(exposureTime[0] + "/" + exposureTime[1] + " s");
					}
					else
					{
						exifData.Add((double)exposureTime[0] / exposureTime[1] + " s");
					}
				}
				else
				{
					exifData.Add("N/A");
				}

				ushort isoSpeed;
				reader.GetTagValue<ushort>(ExifTags.ISOSpeedRatings, out isoSpeed);
				// An ISO value of zero is treated as missing.
				if (isoSpeed != 0)
				{
					exifData.Add(Convert.ToString(isoSpeed));
				}
				else
				{
					exifData.Add("N/A");
				}

				int[] focalLength;
				reader.GetTagValue<int[]>(ExifTags.FocalLength, out focalLength);
				if (focalLength != null)
				{
					// The numerator is divided by the denominator, e.g. [50,1] gives "50 mm".
					exifData.Add(focalLength[0] / focalLength[1] + " mm");
				}
				else
				{
					exifData.Add("N/A");
				}


				double aperture;
				reader.GetTagValue<double>(ExifTags.FNumber, out aperture);
				// An aperture of zero counts as missing; 2.8 gives "f/2.8".
				if (aperture != 0)
				{
					exifData.Add("f/" + aperture);
				}
				else
				{
					exifData.Add("N/A");
				}

				DateTime dateTaken;
				// The bool returned by GetTagValue decides between the formatted date and "N/A".
				bool foundDate = reader.GetTagValue<DateTime>(ExifTags.DateTimeDigitized, out dateTaken);
				exifData.Add(foundDate ? Convert.ToString(dateTaken) : "N/A");
			}
			catch (ExifLibException ele)
			{
				Console.WriteLine("Error", ele.Message);
				// On a read error the list is padded with "N/A" entries so that the view still has
				// values to show.
				for (int k = 0; k <= 7; k++)
				{
					exifData.Add("N/A");
				}

				return exifData;
			}
			return exifData;
		}
	}
}
