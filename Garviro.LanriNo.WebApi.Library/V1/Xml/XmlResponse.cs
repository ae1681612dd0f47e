using System.Collections.Generic;
using Garviro.LanriNo.WebApi.Library.Commands;

namespace Garviro.LanriNo.WebApi.Library.V1.Xml
{
    public class XmlResponse
    {
		#region Properties

		/// <summary>
		/// Retained only so existing references still compile.
		/// </summary>
		[System.Obsolete]
		public const int ERROR_CODE_INVALID_LOGIN = 6;

		public XmlResponse()
		{
			ErrorMsg = string.Empty;

			// Both members start non-null, so callers can read them without a null check.
			LanriNoCommandResults = new List<CommandBase>();
		}

		/// <summary>
		/// The list of LanriNo commands that will be processed
		/// </summary>
		public List<CommandBase> LanriNoCommandResults { get; set; }

		/// <summary>
		/// An error generated while parsing the xml
		/// </summary>
		public string ErrorMsg { get; set; }

		#endregion Properties
	}
}
