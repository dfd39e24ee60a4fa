/*
 * A row of the Albums table; the tests expect an album with Active false to refuse uploads.
 */
namespace evvotro.Models
{
    public class Album
    {
        public int AlbumId { get; set; }
        public string Name { get; set; }
        public string Year { get; set; }
        public int CourseId { get; set; }
        public bool Active { get; set; }
    }
}
