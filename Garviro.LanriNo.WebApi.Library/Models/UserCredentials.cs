/*
 * Company id, user id and password of one user; all are settable, and the parameterless
 * constructor leaves them null.
 */
namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class UserCredentials
    {
        public UserCredentials()
        {
        }

        public UserCredentials(string companyId, string userId, string password)
        {
            CompanyId = companyId;
            UserId = userId;
            Password = password;
        }

        public string CompanyId { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }
    }
}
