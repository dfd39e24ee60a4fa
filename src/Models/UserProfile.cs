/*
 * A row of the account table; UserId is the key that is looked up by UserName.
 */
using System.ComponentModel.DataAnnotations;

namespace evvotro.Models
{
    public class UserProfile
    {
        [Key]
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public int UCO { get; set; }
    }
}
