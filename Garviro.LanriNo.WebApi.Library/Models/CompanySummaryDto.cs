/*
 * Holds a company's numeric id, login and name, with the strings defaulting to empty.
 */
namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class CompanySummaryDto
    {
        public int Id { get; set; }

        public string Login { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }
}
