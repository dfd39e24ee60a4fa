/*
 * A photo tied to an album and a user, with a validated name of 2 to 30 characters, a stored file
 * name, a public flag and its comments; Comments, Album and UserProfile are virtual navigation
 * properties.
 */
using System.Collections.Generic;

namespace evvotro.Models
{
    public class Photo
    {
        public int PhotoId { get; set; }
        public int AlbumId { get; set; }
        public int UserId { get; set; }
        [System.ComponentModel.DataAnnotations.Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "PhotoNameRequired")]
        [System.ComponentModel.DataAnnotations.StringLength(30, ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "PhotoNameLong", MinimumLength = 2)]
        public string Name { get; set; }
        public string FileName { get; set; }
        public bool isPublic { get; set; }
        public virtual ICollection<Comment> Comments { get; set; }
        public virtual Album Album { get; set; }
        public virtual UserProfile UserProfile { get; set; }

        public Photo()
        {

        }
        /// <summary>
        /// Sets only Name and AlbumId; UserId stays 0, isPublic false and FileName null until
        /// assigned.
        /// </summary>
        public Photo(string name, int albumId)
        {
            this.Name = name;
            this.AlbumId = albumId;
        }
    }
}
