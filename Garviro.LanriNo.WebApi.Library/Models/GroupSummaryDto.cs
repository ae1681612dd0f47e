/*
 * Group id and name; Name starts empty rather than null.
 */
namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class GroupSummaryDto
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }
}
