/*
 * A course with a code and a name that groups albums; the empty constructor leaves Albums null.
 */
using System.Collections.Generic;

namespace evvotro.Models
{
    public class Course
    {
        public int CourseId { get; set; }
        public string CourseCode { get; set; }
        public string CourseName { get; set; }

        public virtual ICollection<Album> Albums { get; set; }

        public Course()
        {

        }
    }
}
