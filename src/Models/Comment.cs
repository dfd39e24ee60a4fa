/*
 * A comment on a photo. Its validation rules come from data-annotation attributes, with error
 * messages and labels looked up by name in the Resources class. Summary is required and limited to
 * 50 characters, Content is required and limited to 300, and the constructor stamps the creation
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Web;

namespace evvotro.Models
{
    public class Comment
    {
        /// <summary>
        /// ScaffoldColumn(false) keeps the key and Created out of scaffolded views, so users never
        /// edit them.
        /// </summary>
        [ScaffoldColumn(false)]
        public int CommentId { get; set; }
        public int PhotoId { get; set; }

        public String CommentAuthor { get; set; }
        [ScaffoldColumn(false)]
        public DateTime Created { get; set; }
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "CommentSummaryRequired")]
        [StringLength(50, ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "CommentSummaryLong")]
        [Display(Name = "CommentSummaryLabel", ResourceType = typeof(Resources.Resources))]
        public String Summary { get; set; }

        [Display(Name = "CommentContentLabel", ResourceType = typeof(Resources.Resources))]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "CommentContentRequired")]
        [StringLength(300, ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "CommentContentLong")]
        [DataType(DataType.MultilineText)]
        public String Content { get; set; }
        /// <summary>
        /// Navigation to the photo matched by PhotoId; being virtual lets Entity Framework
        /// substitute a lazy-loading proxy.
        /// </summary>
        public virtual Photo Photo { get; set; }
        
        public Comment()
        {
            // Uses local server time, not UTC.
            this.Created = DateTime.Now;
        }
    }
}
