/*
 * Holds what ParseXmlDocument reads from one device message: login credentials and a
 * first-in-first-out queue of commands, both marked Required and both non-null by default.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Garviro.LanriNo.WebApi.Library.Commands;

namespace Garviro.LanriNo.WebApi.Library.Models
{
    public class LanriNoUserData
    {
        #region Properties

        [Required]
        public UserCredentials Credentials { get; set; } = new UserCredentials();

        [Required]
        public Queue<CommandBase> Commands { get; set; } = new Queue<CommandBase>();

        #endregion Properties
    }
}
