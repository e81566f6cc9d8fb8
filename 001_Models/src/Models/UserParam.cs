/*
 * Carries a username and a password as plain strings for a login request.
 */
namespace lorraTix.Models
{
    public class UserParam
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
