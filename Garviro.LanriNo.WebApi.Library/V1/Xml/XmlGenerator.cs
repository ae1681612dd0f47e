/*
 * Builds the XML strings for the request and response exchange. A request is assembled by string
 * concatenation: the root element, the login block, then one wrapper element per command, with
 * each command's runtime type choosing its formatter. Responses take caller-supplied fragments and
 * place them inside the response root through an XmlWriter. The result is reloaded into an
 * XmlDocument and returned as its OuterXml. XmlNodeIds supplies every element name except the
 * command names and the literal gps element.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;

namespace Garviro.LanriNo.WebApi.Library.V1.Xml
{
    public class XmlGenerator
    {
        /// <summary>
        /// Output order is credentials first, then the commands in array order. An empty array
        /// yields a root holding only the login block.
        /// </summary>
        public static string GenerateRequestXml(UserCredentials credentials, CommandBase[] commands)
        {
            // Commands are dequeued from a copy, so the caller's array is not changed.
            var commandsRemainingQueue = new System.Collections.Generic.Queue<CommandBase>(commands);
            var xml = new StringBuilder();

            // The declaration is literal text. The method returns a string, so nothing here
            // actually encodes the output as UTF-8.
            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.Append($"<{XmlNodeIds.ROOT_NODE}>");
            xml.Append(GenerateUserCredentialsXml(credentials));

            while (commandsRemainingQueue.Count != 0)
            {
                xml.Append(GenerateCommandXml(commandsRemainingQueue.Dequeue()));
            }

            xml.Append($"</{XmlNodeIds.ROOT_NODE}>");

            return xml.ToString();
        }

        /// <summary>
        /// A null array throws NullReferenceException at the Length check, and an empty one throws
        /// ArgumentException.
        /// </summary>
        public static string GenerateApiResponseXml(string[] nodes)
        {
            if (nodes.Length == 0)
            {
                throw new ArgumentException("nodes");
            }

            // With CloseOutput set, disposing the writer also closes the memory stream. The outer
            // using then disposes it a second time, which MemoryStream allows.
            var settings = new XmlWriterSettings
            {
                CloseOutput = true
            };
            using (var memoryStream = new System.IO.MemoryStream())
            {
                using (var writer = XmlWriter.Create(memoryStream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement(XmlNodeIds.RESPONSE_ROOT_NODE);

                    for (var i = 0; i < nodes.Length; i++)
                    {
                        // WriteRaw copies each fragment without escaping or checking it. A
                        // malformed fragment only shows up later, as an XmlException from Load.
                        writer.WriteRaw(nodes[i]);
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flushing pushes the buffered output into the stream, and the stream is
                    // rewound so that Load reads from the start rather than from the end.
                    writer.Flush();
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                    var xmlDocument = new XmlDocument();
                    xmlDocument.Load(memoryStream);
                    return xmlDocument.OuterXml;
                }
            }
        }

        /// <summary>
        /// Fields are written in the order company id, user id, password. A null field becomes an
        /// empty element, because EscapeText turns null into an empty string.
        /// </summary>
        private static string GenerateUserCredentialsXml(UserCredentials credentials)
        {
            var xml = new StringBuilder();

            xml.Append($"<{XmlNodeIds.LOGIN_NODE}>");
            xml.Append($"<{XmlNodeIds.LOGIN_COMPANY_ID_NODE}>" + EscapeText(credentials.CompanyId) + $"</{XmlNodeIds.LOGIN_COMPANY_ID_NODE}>");
            xml.Append($"<{XmlNodeIds.LOGIN_USER_ID_NODE}>" + EscapeText(credentials.UserId) + $"</{XmlNodeIds.LOGIN_USER_ID_NODE}>");
            xml.Append($"<{XmlNodeIds.LOGIN_PASSWORD_NODE}>" + EscapeText(credentials.Password) + $"</{XmlNodeIds.LOGIN_PASSWORD_NODE}>");
            xml.Append($"</{XmlNodeIds.LOGIN_NODE}>");

            return xml.ToString();
        }

        /// <summary>
        /// Convert.ToString maps null to an empty string and formats IFormattable values with the
        /// current culture. Escape then replaces &lt;, &gt;, &amp;, " and ' with entities, so
        /// "a&amp;b" becomes "a&amp;amp;b".
        /// </summary>
        private static string EscapeText(object value)
        {
            return System.Security.SecurityElement.Escape(Convert.ToString(value));
        }

        /// <summary>
        /// The type checks run in order and the first match wins. Emergency, End, MotionEmergency
        /// and Ok share the media layout, and GetUserInfo and GetUserName share the empty layout. A
        /// null or unlisted command matches none of them and throws ArgumentException.
        /// </summary>
        private static string GenerateCommandXml(CommandBase command)
        {
            string result;

            if (command is EmergencyCommand)
            {
                result = GenerateCommandWithMediaXml(command);
            }
            else if (command is EndCommand)
            {
                result = GenerateCommandWithMediaXml(command);
            }
            else if (command is GetUserInfoCommand)
            {
                result = GenerateCommandWithNoFieldsXml(command);
            }
            else if (command is GetUserNameCommand)
            {
                result = GenerateCommandWithNoFieldsXml(command);
            }
            else if (command is GPSCommand)
            {
                result = GenerateGpsCommandXml((GPSCommand)command);
            }
            else if (command is MotionEmergencyCommand)
            {
                result = GenerateCommandWithMediaXml(command);
            }
            else if (command is OkCommand)
            {
                result = GenerateCommandWithMediaXml(command);
            }
            else if (command is ReportDataCommand)
            {
                result = GenerateReportDataCommandXml((ReportDataCommand)command);
            }
            else if (command is SetNextCommand)
            {
                result = GenerateSetNextCommandXml((SetNextCommand)command);
            }
            else
            {
                throw new ArgumentException("command is not supported", nameof(command));
            }

            return result;
        }

        private static string GenerateCommandWithNoFieldsXml(CommandBase command)
        {
            // The command name is inserted unescaped as an element name. For a name "x" the result
            // is <lanrino_command><x/></lanrino_command>.
            return $"<{XmlNodeIds.SL_CMD_NODE}>" + $"<{command.Name}/>" + $"</{XmlNodeIds.SL_CMD_NODE}>";
        }

        private static string GenerateReportDataCommandXml(ReportDataCommand command)
        {
            // Only Data is escaped; the name is used as given for both tags.
            return $"<{XmlNodeIds.SL_CMD_NODE}>" + $"<{command.Name}>" + EscapeText(command.Data) + $"</{command.Name}>" + $"</{XmlNodeIds.SL_CMD_NODE}>";
        }

        private static string GenerateCommandWithMediaXml(CommandBase command)
        {
            var xml = new StringBuilder();

            xml.Append($"<{XmlNodeIds.SL_CMD_NODE}>");
            xml.Append("<" + command.Name + ">");
            xml.Append(GenerateMediaXml(command));
            xml.Append($"</{command.Name}>");
            xml.Append($"</{XmlNodeIds.SL_CMD_NODE}>");

            return xml.ToString();
        }

        /// <summary>
        /// Each media block is written only when both its data and its type are non-empty, with
        /// audio before video. If neither qualifies, this returns an empty string and the command
        /// element stays empty.
        /// </summary>
        private static string GenerateMediaXml(CommandBase command)
        {
            var xml = new StringBuilder();
            if (!string.IsNullOrEmpty(command.AudioData) && !string.IsNullOrEmpty(command.AudioType))
            {
                xml.Append($"<{XmlNodeIds.REPORT_AUDIO_CMD_NODE}>");
                xml.Append($"<{XmlNodeIds.MEDIA_FORMAT_TYPE_NODE}>" + EscapeText(command.AudioType) + $"</{XmlNodeIds.MEDIA_FORMAT_TYPE_NODE}>");
                xml.Append($"<{XmlNodeIds.MEDIA_DATA_NODE}>" + EscapeText(command.AudioData) + $"</{XmlNodeIds.MEDIA_DATA_NODE}>");
                xml.Append($"</{XmlNodeIds.REPORT_AUDIO_CMD_NODE}>");
            }

            if (!string.IsNullOrEmpty(command.VideoData) && !string.IsNullOrEmpty(command.VideoType))
            {
                xml.Append($"<{XmlNodeIds.REPORT_VIDEO_CMD_NODE}>");
                xml.Append($"<{XmlNodeIds.MEDIA_FORMAT_TYPE_NODE}>" + EscapeText(command.VideoType) + $"</{XmlNodeIds.MEDIA_FORMAT_TYPE_NODE}>");
                xml.Append($"<{XmlNodeIds.MEDIA_DATA_NODE}>" + EscapeText(command.VideoData) + $"</{XmlNodeIds.MEDIA_DATA_NODE}>");
                xml.Append($"</{XmlNodeIds.REPORT_VIDEO_CMD_NODE}>");
            }

            return xml.ToString();
        }

        private static string GenerateGpsCommandXml(GPSCommand command)
        {
            var xml = new StringBuilder();

            // The inner element is the literal gps and does not come from the command's Name.
            xml.Append($"<{XmlNodeIds.SL_CMD_NODE}>" + $"<gps>");
            // This overwrites the caller's command, so its coordinates stay changed after the
            // call. For example "59,91" becomes "59.91". A null coordinate throws
            // NullReferenceException here.
            command.Latitude = command.Latitude.Replace(',', '.');
            command.Longitude = command.Longitude.Replace(',', '.');
            xml.Append($"<{XmlNodeIds.GPS_LATITUDE_NODE}>" + EscapeText(command.Latitude) + $"</{XmlNodeIds.GPS_LATITUDE_NODE}>");
            xml.Append($"<{XmlNodeIds.GPS_LONGITUDE_NODE}>" + EscapeText(command.Longitude) + $"</{XmlNodeIds.GPS_LONGITUDE_NODE}>");
            // Details go through WebUtility.HtmlEncode instead of EscapeText. It may emit numeric
            // character references, and a null value returns null, which the concatenation turns
            // into an empty element.
            xml.Append($"<{XmlNodeIds.GPS_DETAILS_NODE}>" + WebUtility.HtmlEncode(command.GPSDetails) + $"</{XmlNodeIds.GPS_DETAILS_NODE}>");
            xml.Append($"</gps></{XmlNodeIds.SL_CMD_NODE}>");

            return xml.ToString();
        }

        private static string GenerateSetNextCommandXml(SetNextCommand command)
        {
            var xml = new StringBuilder();

            // The time element is written before any media blocks, inside an element named after
            // the command.
            xml.Append($"<{XmlNodeIds.SL_CMD_NODE}><" + command.Name + ">");
            // Time passes through Convert.ToString, so any non-string value is formatted with the
            // current culture.
            xml.Append($"<{XmlNodeIds.SET_NEXT_TIME_NODE}>" + EscapeText(command.Time) + $"</{XmlNodeIds.SET_NEXT_TIME_NODE}>");
            xml.Append(GenerateMediaXml(command));
            xml.Append($"</{command.Name}></{XmlNodeIds.SL_CMD_NODE}>");

            return xml.ToString();
        }

        /// <summary>
        /// Builds one command result element with no XML declaration. It has the shape of the
        /// fragments GenerateApiResponseXml writes raw. The command name is not escaped, but the
        /// three result texts are.
        /// </summary>
        public static string GenerateCommandWithResultXml(string commandResult, string commandName, string audioResult, string videoResult)
        {
            var xml = new StringBuilder();

            xml.Append($"<{XmlNodeIds.SL_CMD_NODE}>");
            xml.Append("<" + commandName + ">");
            // A null or empty result is replaced by a fixed error message, so a command_result
            // element is always present.
            if (!string.IsNullOrEmpty(commandResult))
            {
                xml.Append($"<{XmlNodeIds.RESPONSE_SL_CMD_RESULT_NODE}>" + System.Security.SecurityElement.Escape(commandResult) + $"</{XmlNodeIds.RESPONSE_SL_CMD_RESULT_NODE}>");
            }
            else
            {
                xml.Append($"<{XmlNodeIds.RESPONSE_SL_CMD_RESULT_NODE}>ERROR: The command was not processed.</{XmlNodeIds.RESPONSE_SL_CMD_RESULT_NODE}>");
            }

            // The audio and video result elements are left out entirely when their text is null or
            // empty.
            if (!string.IsNullOrEmpty(audioResult))
            {
                xml.Append($"<{XmlNodeIds.RESPONSE_AUDIO_RESULT_NODE}>" + System.Security.SecurityElement.Escape(audioResult) + $"</{XmlNodeIds.RESPONSE_AUDIO_RESULT_NODE}>");
            }

            if (!string.IsNullOrEmpty(videoResult))
            {
                xml.Append($"<{XmlNodeIds.RESPONSE_VIDEO_RESULT_NODE}>" + System.Security.SecurityElement.Escape(videoResult) + $"</{XmlNodeIds.RESPONSE_VIDEO_RESULT_NODE}>");
            }

            xml.Append($"</{commandName}>");
            xml.Append($"</{XmlNodeIds.SL_CMD_NODE}>");

            return xml.ToString();
        }

        [Obsolete("GenerateErrorResponse is deprecated, please use HTTP response codes instead.")]
        public static string GenerateErrorResponseXml(int errorCode)
        {
            var doc = new XmlDocument();
            var settings = new XmlWriterSettings
            {
                CloseOutput = true
            };
            using (var memoryStream = new System.IO.MemoryStream())
            {
                using (var writer = XmlWriter.Create(memoryStream, settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement(XmlNodeIds.RESPONSE_ROOT_NODE);

                    // The code is written as its decimal string, and WriteElementString escapes it
                    // as text.
                    writer.WriteElementString(XmlNodeIds.RESPONSE_ERROR_NODE, errorCode.ToString());

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);

                    // Reloading and returning OuterXml gives the same form of output as
                    // GenerateApiResponseXml.
                    doc.Load(memoryStream);
                    return doc.OuterXml;
                }
            }
        }
    }

    /// <summary>
    /// Element names shared by the request and response builders. RESPONSE_SL_CMD_NODE has the same
    /// value as SL_CMD_NODE, so command elements in requests and responses share one wrapper name.
    /// </summary>
    public class XmlNodeIds
    {
        public const int MEDIA_FORMAT_TYPE_INDEX = 0;
        public const int MEDIA_DATA_INDEX = 1;

        //XML file nodes 
        public const string ROOT_NODE = "lanrino_user";
        public const string LOGIN_NODE = "login";
        public const string LOGIN_COMPANY_ID_NODE = "company_id";
        public const string LOGIN_USER_ID_NODE = "user_id";
        public const string LOGIN_PASSWORD_NODE = "password";

        public const string SL_CMD_NODE = "lanrino_command";

        //GPS
        public const string GPS_LONGITUDE_NODE = "longitude";
        public const string GPS_LATITUDE_NODE = "latitude";
        public const string GPS_DETAILS_NODE = "gps_details";

        //Set Next
        public const string SET_NEXT_TIME_NODE = "time";
        public const string SET_NEXT_TIME_HOUR_NODE = "hours";
        public const string SET_NEXT_TIME_MINUTES_NODE = "minutes";

        public const string MEDIA_FORMAT_TYPE_NODE = "type";
        public const string MEDIA_DATA_NODE = "data";

        public const string RESPONSE_ROOT_NODE = "lanrino_response";
        public const string RESPONSE_SL_CMD_NODE = "lanrino_command";
        public const string RESPONSE_SL_CMD_RESULT_NODE = "command_result";
        public const string RESPONSE_AUDIO_RESULT_NODE = "audio_report_result";
        public const string RESPONSE_VIDEO_RESULT_NODE = "video_report_result";

        public const string RESPONSE_ERROR_NODE = "error";

        public const string REPORT_AUDIO_CMD_NODE = "report_audio";
        public const string REPORT_VIDEO_CMD_NODE = "report_video";
    }
}
