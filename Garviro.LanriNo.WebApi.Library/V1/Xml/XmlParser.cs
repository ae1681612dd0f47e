/*
 * Checks LanriNo XML against an XSD embedded in the assembly and turns it into command objects.
 * The constructor loads that schema into _xmlSchemaSet or throws XmlException, so a constructed
 * parser holds a schema set. For device messages, ValidateAndReadXML turns raw bytes into the
 * XmlDocument that ParseXmlDocument reads into credentials and a command queue. For replies,
 * ParseXmlResponse validates with ValidateXml, then parses through ParseXmlBytes and ParseCommand,
 * folding every failure into XmlResponse.ErrorMsg instead of throwing. Both validation paths share
 * the _schemaValidationError flag, which SchemaValidationErrorHandler sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Garviro.LanriNo.WebApi.Library.Commands;
using Garviro.LanriNo.WebApi.Library.Models;

namespace Garviro.LanriNo.WebApi.Library.V1.Xml
{
	/// <summary>
	/// Reads LanriNo XML in two directions: ParseXmlDocument turns an incoming device message
	/// into a queue of commands, ParseXmlResponse turns a reply into command results and an error
	/// text.
	/// </summary>
	public class XmlParser
	{
		#region Private Fields

		/// <summary>
		/// LoadSchema joins this with the assembly name and the V1.Xml folder to form the manifest
		/// resource name it opens.
		/// </summary>
		private const string SCHEMA_FILE_NAME = "lanrino.xsd";
		/// <summary>
		/// SchemaLoadErrorHandler sets this while XmlSchema.Read runs. LoadSchema clears it first
		/// and rejects the schema if it ends up true.
		/// </summary>
		private bool _schemaLoadError;
		/// <summary>
		/// Either validation path sets this on a handler event or an exception. It is reset at the
		/// start of each validation, so it reflects only the latest call on this instance.
		/// </summary>
		private bool _schemaValidationError;
		/// <summary>
		/// The schemas that ValidateXml and ValidateAndReadXML attach to each XmlDocument they
		/// load. LoadSchema replaces it with a set holding the embedded schema.
		/// </summary>
		private XmlSchemaSet _xmlSchemaSet;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// Throws XmlException wrapping the cause when the embedded schema is missing or reports
		/// any read event, so no instance is returned without a loaded schema.
		/// </summary>
		public XmlParser()
		{
			_xmlSchemaSet = new XmlSchemaSet();
			LoadSchema();
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Parse the xml response, which is in string format.
		/// </summary>
		/// <param name="response">The response to parse.</param>
		/// <returns></returns>
		public XmlResponse ParseXmlResponse(string response)
		{
			// UTF-8, as the reply's XML declaration says, so accented text stays as it is.
			byte[] xmlBuffer = Encoding.UTF8.GetBytes(response);
			// Returned only on failure. Its constructor starts LanriNoCommandResults as an empty
			// list, so callers get an empty list plus ErrorMsg.
			XmlResponse failed = new XmlResponse();

			// Any failure, including the invalid-schema exception thrown just below, gives an
			// empty XmlResponse that carries the failure in its error message.
			try
			{
				// ValidateXml turns load and validation exceptions into a false result. A
				// malformed reply therefore reaches the throw below and yields the fixed
				// invalid-response message, not the XML reader's own text.
				if (ValidateXml(xmlBuffer))
					return ParseXmlBytes(xmlBuffer);
				else
					throw new Exception("ERROR: Xml Response is not valid.");
			}
			catch (Exception exception)
			{
				// Only the message is kept; the exception type and stack are dropped.
				failed.ErrorMsg = exception.Message;
			}

			return failed;
		}

		/// <summary>
		/// Reads device bytes as ISO-8859-1, re-encodes them to UTF-8 and loads the resulting
		/// string. Schema violations set _schemaValidationError through the handler. Load or parse
		/// exceptions set the flag and propagate to the caller unchanged.
		/// </summary>
		public XmlDocument ValidateAndReadXML(byte[] xmlData)
		{
			// The constructor either assigns a schema set or throws, so this check guards only
			// against the field being cleared.
			if (_xmlSchemaSet == null)
					throw new XmlException("ERROR: The xml schema is not available to validate the current xml file.");

			// Cleared because the flag is instance state that may be left over from an earlier
			// validation.
			_schemaValidationError = false;

			try
			{
                // Latin-1 maps every byte value to one character, so this step accepts any byte
                // sequence. For example, byte 0xE9 becomes é, which takes two bytes in UTF-8. The
                // UTF-8 decode below then yields the same characters as a string.
                byte[] convertedData = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"),
                    Encoding.UTF8,
                    xmlData);
                string finalXml = Encoding.UTF8.GetString(convertedData);


                // A null XmlResolver stops the document from fetching external DTDs or entities.
                // The shared schema set is what Validate checks against.
                XmlDocument xmlDocument = new XmlDocument
                {
                    XmlResolver = null,
                    Schemas = _xmlSchemaSet
                };

                xmlDocument.LoadXml(finalXml);

                // Schema violations go to SchemaValidationErrorHandler, which sets the flag;
                // Validate itself returns normally for them.
                xmlDocument.Validate(SchemaValidationErrorHandler);

                return xmlDocument;
            }
            catch
			{
				_schemaValidationError = true;
                // Rethrowing keeps the original exception and stack for the caller once the flag
                // is recorded.
                throw;
			}
        }

        /// <summary>
        /// Walks the root's direct children in document order. A login element fills Credentials,
        /// and a later one replaces an earlier one. Each command wrapper adds at most one command.
        /// Unrecognised element names are skipped silently, and with no login element Credentials
        /// keeps its default new instance.
        /// </summary>
        public LanriNoUserData ParseXmlDocument(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
            {
                // A null document fails at once with ArgumentNullException, before any state is
                // built.
                throw new ArgumentNullException(nameof(xmlDocument), "Parameter is null.");
            }

            LanriNoUserData lanriNoUserData = new LanriNoUserData();

            XmlElement docRoot = xmlDocument.DocumentElement;

            // The queue keeps commands in the order their wrappers appear, for first-in-first-out
            // processing.
            Queue<CommandBase> commandResults = new Queue<CommandBase>();

            foreach (XmlNode node in docRoot)
            {
                string nodeName = node.Name;

                // String.CompareTo compares using the current culture. A result of 0 counts as a
                // name match here and in every other name test in this class.
                if (nodeName.CompareTo(XmlNodeIds.LOGIN_NODE) == 0)
                    lanriNoUserData.Credentials = ParseUserLoginNode(node);

                else if (0 == nodeName.CompareTo(XmlNodeIds.SL_CMD_NODE))
                {
                    // Only the wrapper's first child node is examined; any further commands inside
                    // the same wrapper are ignored.
                    XmlNode commandNode = node.ChildNodes[0];

                    // Each command's NAME constant selects its parser. The Get* commands carry no
                    // payload, so a fresh instance is enough for them.
                    if (0 == commandNode.Name.CompareTo(OkCommand.NAME))
                        commandResults.Enqueue(ParseOkCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(EmergencyCommand.NAME))
                        commandResults.Enqueue(ParseEmergencyCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(MotionEmergencyCommand.NAME))
                        commandResults.Enqueue(
                            ParseMotionEmergencyCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(GPSCommand.NAME))
                        commandResults.Enqueue(ParseGPSCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(SetNextCommand.NAME))
                        commandResults.Enqueue(ParseSetNextCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(ReportDataCommand.NAME))
                        commandResults.Enqueue(
                            ParseReportDataCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(ReportAudioCommand.NAME))
                        commandResults.Enqueue(
                            ParseReportAudioCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(ReportVideoCommand.NAME))
                        commandResults.Enqueue(
                            ParseReportVideoCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(EndCommand.NAME))
                        commandResults.Enqueue(ParseEndCmdNode(commandNode));

                    else if (0 == commandNode.Name.CompareTo(GetStatusCommand.NAME))
                        commandResults.Enqueue(new GetStatusCommand());

                    else if (0 == commandNode.Name.CompareTo(GetNextCommand.NAME))
                        commandResults.Enqueue(new GetNextCommand());

                    else if (0 == commandNode.Name.CompareTo(GetLastCommand.NAME))
                        commandResults.Enqueue(new GetLastCommand());

                    else if (0 == commandNode.Name.CompareTo(GetUserNameCommand.NAME))
                        commandResults.Enqueue(new GetUserNameCommand());

                    else if (0 == commandNode.Name.CompareTo(GetUserInfoCommand.NAME))
                        commandResults.Enqueue(new GetUserInfoCommand());
                }
            }

            // Replaces the default empty queue that came with the new LanriNoUserData.
            lanriNoUserData.Commands = commandResults;

            return lanriNoUserData;
        }

        #endregion Public Methods

        #region Private Methods

        #region Parsing

        /// <summary>
        /// Takes company id, user id and password from matching children, trimmed. A missing child
        /// leaves the UserCredentials default, and a repeated child overwrites the earlier value.
        /// </summary>
        private UserCredentials ParseUserLoginNode(XmlNode node)
        {
            UserCredentials userCredentials = new UserCredentials();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.LOGIN_COMPANY_ID_NODE) == 0)
                    // Remove leading and trailing whitespaces
                    userCredentials.CompanyId = childNode.InnerText.Trim();

                else if (childNode.Name.CompareTo(XmlNodeIds.LOGIN_USER_ID_NODE) == 0)
                    // Remove leading and trailing whitespaces
                    userCredentials.UserId = childNode.InnerText.Trim();

                else if (childNode.Name.CompareTo(XmlNodeIds.LOGIN_PASSWORD_NODE) == 0)
                    // Remove leading and trailing whitespaces
                    userCredentials.Password = childNode.InnerText.Trim();
            }

            return userCredentials;
        }

        /// <summary>
        /// A command may carry an audio and a video attachment. Format and data come from fixed
        /// child positions given by XmlNodeIds, not from child names, so their order in the XML
        /// matters. A second attachment of the same kind overwrites the first.
        /// </summary>
        private OkCommand ParseOkCmdNode(XmlNode node)
        {
            OkCommand okCmd = new OkCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.REPORT_AUDIO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    // Both values are raw InnerText, so Base64 or other encoded data is stored as
                    // it appears, without decoding.
                    okCmd.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    okCmd.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_VIDEO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    okCmd.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    okCmd.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
            }

            return okCmd;
        }

        /// <summary>
        /// Reads attachments the same way as ParseOkCmdNode, writing them to an EmergencyCommand.
        /// </summary>
        private EmergencyCommand ParseEmergencyCmdNode(XmlNode node)
        {
            EmergencyCommand emergencyCmd = new EmergencyCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.REPORT_AUDIO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    emergencyCmd.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    emergencyCmd.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_VIDEO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    emergencyCmd.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    emergencyCmd.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
            }

            return emergencyCmd;
        }

        /// <summary>
        /// Reads attachments the same way as ParseOkCmdNode, writing them to a
        /// MotionEmergencyCommand.
        /// </summary>
        private MotionEmergencyCommand ParseMotionEmergencyCmdNode(XmlNode node)
        {
            MotionEmergencyCommand motEmergencyCmd = new MotionEmergencyCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.REPORT_AUDIO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    motEmergencyCmd.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    motEmergencyCmd.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_VIDEO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    motEmergencyCmd.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    motEmergencyCmd.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
            }

            return motEmergencyCmd;
        }

        /// <summary>
        /// Latitude, longitude and details stay raw, untrimmed strings; no numeric parsing happens
        /// here, and a missing child leaves the command's default.
        /// </summary>
        private GPSCommand ParseGPSCmdNode(XmlNode node)
        {
            GPSCommand gpsCommand = new GPSCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.GPS_LATITUDE_NODE) == 0)
                    gpsCommand.Latitude = childNode.InnerText;

                else if (childNode.Name.CompareTo(XmlNodeIds.GPS_LONGITUDE_NODE) == 0)
                    gpsCommand.Longitude = childNode.InnerText;

                else if (childNode.Name.CompareTo(XmlNodeIds.GPS_DETAILS_NODE) == 0)
                    gpsCommand.GPSDetails = childNode.InnerText;
            }

            return gpsCommand;
        }

        /// <summary>
        /// Adds a Time child, kept as raw text, to the same audio and video attachment handling the
        /// other commands use.
        /// </summary>
        private SetNextCommand ParseSetNextCmdNode(XmlNode node)
        {
            SetNextCommand setNextCmd = new SetNextCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.SET_NEXT_TIME_NODE) == 0)
                    setNextCmd.Time = childNode.InnerText;

                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_AUDIO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    setNextCmd.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    setNextCmd.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_VIDEO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    setNextCmd.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    setNextCmd.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
            }

            return setNextCmd;
        }

        /// <summary>
        /// Reads attachments the same way as ParseOkCmdNode, writing them to an EndCommand.
        /// </summary>
        private EndCommand ParseEndCmdNode(XmlNode node)
        {
            EndCommand endCommand = new EndCommand();

            foreach (XmlNode childNode in node)
            {
                if (childNode.Name.CompareTo(XmlNodeIds.REPORT_AUDIO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    endCommand.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    endCommand.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
                else if (childNode.Name.CompareTo(XmlNodeIds.REPORT_VIDEO_CMD_NODE) == 0)
                {
                    XmlNodeList children = childNode.ChildNodes;
                    endCommand.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
                    endCommand.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;
                }
            }

            return endCommand;
        }

        /// <summary>
        /// InnerText joins the text of all descendants, so any nested markup is flattened into
        /// Data.
        /// </summary>
        private ReportDataCommand ParseReportDataCmdNode(XmlNode node)
        {
            return new ReportDataCommand
            {
                Data = node.InnerText
            };
        }

        /// <summary>
        /// Unlike the attachment handling, the command node itself holds format and data at the
        /// XmlNodeIds positions.
        /// </summary>
        private ReportAudioCommand ParseReportAudioCmdNode(XmlNode node)
        {
            ReportAudioCommand command = new ReportAudioCommand();

            XmlNodeList children = node.ChildNodes;
            command.AudioType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
            command.AudioData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;

            return command;
        }

        /// <summary>
        /// Mirrors ParseReportAudioCmdNode for video: format and data are read by position from the
        /// node's own children.
        /// </summary>
        private ReportVideoCommand ParseReportVideoCmdNode(XmlNode node)
        {
            ReportVideoCommand command = new ReportVideoCommand();

            XmlNodeList children = node.ChildNodes;
            command.VideoType = children[XmlNodeIds.MEDIA_FORMAT_TYPE_INDEX].InnerText;
            command.VideoData = children[XmlNodeIds.MEDIA_DATA_INDEX].InnerText;

            return command;
        }

        /// <summary>
        /// Parse the xml byte data and extract the LanriNo commands and the error message.
        /// </summary>
        /// <param name="xmlData">The byte data to parse</param>
        private XmlResponse ParseXmlBytes(byte[] xmlData)
        {
            // Reads only root children that are response command wrappers or error elements; all
            // others are ignored. With several error elements, the text of the last one wins.
            XmlResponse parseResult = new XmlResponse();

            try
            {
                // XmlDocument.Load on a stream detects the encoding from the byte order mark or
                // the XML declaration.
                using (MemoryStream stream = new MemoryStream(xmlData))
                {
                    XmlDocument doc = new XmlDocument
                    {
                        XmlResolver = null
                    };

                    // Load the stream into an XML doc
                    doc.Load(stream);

                    XmlElement docRoot = doc.DocumentElement;

                    List<CommandBase> commandResults = new List<CommandBase>();

                    foreach (XmlNode node in docRoot)
                    {
                        string nodeName = node.Name;

                        if (nodeName.CompareTo(XmlNodeIds.RESPONSE_SL_CMD_NODE) == 0)
                        {
                            // ParseCommand throws on an empty or unrecognised wrapper. That ends
                            // the whole parse in the catch below, and commands already collected
                            // are not returned, because the list is assigned only after the loop.
                            CommandBase command = ParseCommand(node);

                            if (command != null)
                                commandResults.Add(command);
                        }
                        else if (nodeName.CompareTo(XmlNodeIds.RESPONSE_ERROR_NODE) == 0)
                        {
                            parseResult.ErrorMsg = node.InnerText;
                        }
                    }

                    // Commands and an error text can both be returned. The default message is used
                    // only when neither was found; for example, a reply with only an error element
                    // keeps that element's text.
                    if (commandResults.Count > 0)
                        parseResult.LanriNoCommandResults = commandResults;

                    else if (string.IsNullOrEmpty(parseResult.ErrorMsg))
                        parseResult.ErrorMsg = "ERROR: No LanriNo commands were processed.";
                }
            }
            catch (Exception exception)
            {
                // Replaces any error text read so far with the exception's message behind a fixed
                // prefix.
                parseResult.ErrorMsg = "ERROR: An exception occured while parsing the xml response. " +
               exception.Message;
            }

            return parseResult;
        }

        /// <summary>
        /// Returns the first recognised child; an empty or unrecognised lanrino_command throws
        /// ArgumentException.
        /// </summary>
        private CommandBase ParseCommand(XmlNode node)
        {
            // Child nodes that match no name, such as comments, are passed over until a recognised
            // one returns.
            foreach (XmlNode childNode in node)
            {
                string nodeName = childNode.Name;

                // Ok, Emergency, MotionEmergency, SetNext and End reuse the request parsers, so
                // their attachments are read. Every other command instead stores the element's
                // InnerText as CommandResult.
                if (nodeName.CompareTo(OkCommand.NAME) == 0)
                    return ParseOkCmdNode(childNode);

                else if (nodeName.CompareTo(EmergencyCommand.NAME) == 0)
                    return ParseEmergencyCmdNode(childNode);

                else if (nodeName.CompareTo(MotionEmergencyCommand.NAME) == 0)
                    return ParseMotionEmergencyCmdNode(childNode);

                else if (nodeName.CompareTo(GPSCommand.NAME) == 0)
                    return new GPSCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(SetNextCommand.NAME) == 0)
                    return ParseSetNextCmdNode(childNode);

                else if (nodeName.CompareTo(ReportDataCommand.NAME) == 0)
                    return new ReportDataCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(ReportAudioCommand.NAME) == 0)
                    return new ReportAudioCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(ReportVideoCommand.NAME) == 0)
                    return new ReportVideoCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(EndCommand.NAME) == 0)
                    return ParseEndCmdNode(childNode);

                else if (nodeName.CompareTo(GetStatusCommand.NAME) == 0)
                    return new GetStatusCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(GetNextCommand.NAME) == 0)
                    return new GetNextCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(GetLastCommand.NAME) == 0)
                    return new GetLastCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(GetUserNameCommand.NAME) == 0)
                    return new GetUserNameCommand
                    {
                        CommandResult = childNode.InnerText
                    };

                else if (nodeName.CompareTo(GetUserInfoCommand.NAME) == 0)
                    return new GetUserInfoCommand
                    {
                        CommandResult = childNode.InnerText
                    };
            }

            // Reached only when no child matched. ParseXmlBytes turns this into its prefixed error
            // message.
            throw new ArgumentException("node");
        }

        #endregion Parsing

        #region Schema Loading and Validation

        /// <summary>
        /// Load the xml schema and set the schema set.
        /// </summary>
        private void LoadSchema()
        {
			// Any failure, including the two exceptions thrown below, is rethrown as an
			// XmlException with the cause as InnerException, and the constructor lets it escape.
			try
			{
				Assembly assembly = Assembly.GetExecutingAssembly();

				string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

				// The resource name is the assembly name, then ".V1.Xml.", then the file name: for
				// an assembly named A it is "A.V1.Xml.lanrino.xsd". The stream is disposed once
				// the schema has been read.
				using (Stream stream = assembly.GetManifestResourceStream(assemblyName + ".V1.Xml." + SCHEMA_FILE_NAME))
				{
                    // GetManifestResourceStream returns null when no resource has exactly that
                    // name.
                    if (stream != null)
                    {
						// Reset before the read so the flag reflects only events from this schema.
						_schemaLoadError = false;

						_xmlSchemaSet = new XmlSchemaSet();

						// With a handler supplied, XmlSchema.Read reports schema errors to
						// SchemaLoadErrorHandler instead of throwing them.
						XmlSchema schema = XmlSchema.Read(stream, SchemaLoadErrorHandler);

						// Any event the handler received rejects the schema. The message-less
						// Exception only routes control to the wrapping catch.
						if (!_schemaLoadError)
							_xmlSchemaSet.Add(schema);
						else
							throw new Exception();
                    }
                    else
                        throw new Exception("Stream is null.");
                }
			}
			catch (Exception exception)
			{
                throw new XmlException("ERROR: An error has occured while loading the schema file.", exception);
			}
        }

        /// <summary>
        /// Validate the xml byte data against the loaded schema.
        /// </summary>
        /// <param name="xmlData">The byte data to validate</param>
        /// <returns>True if the xml data is valid, false otherwise.</returns>
        private bool ValidateXml(byte[] xmlData)
        {
            // Returns false instead of throwing when the bytes fail to load as XML or break the
            // schema. Either way, only the flag remains and the details are lost.
            if (_xmlSchemaSet == null)
                throw new XmlException("ERROR: The xml schema is not available to validate the current xml file.");

            _schemaValidationError = false;

            try
            {
                using (MemoryStream stream = new MemoryStream(xmlData))
                {
                    XmlDocument xmlDocument = new XmlDocument
                    {
                        XmlResolver = null,
                        Schemas = _xmlSchemaSet
                    };

                    // Unlike ValidateAndReadXML, the bytes are loaded directly, so their encoding
                    // comes from the byte order mark or declaration rather than a Latin-1
                    // conversion.
                    xmlDocument.Load(stream);

                    xmlDocument.Validate(SchemaValidationErrorHandler);
                }
            }
            catch (Exception)
            {
                // Load or parse errors become a false result rather than an exception.
                _schemaValidationError = true;
            }

            return !_schemaValidationError;
        }

        /// <summary>
        /// Ignores the event's severity, so a warning also counts as a load error.
        /// </summary>
        private void SchemaLoadErrorHandler(object sender, ValidationEventArgs args)
        {
            _schemaLoadError = true;
        }

        /// <summary>
        /// Likewise ignores severity, so a warning fails validation. Both validation paths read
        /// this flag.
        /// </summary>
        private void SchemaValidationErrorHandler(object sender, ValidationEventArgs args)
        {
            _schemaValidationError = true;
        }

        #endregion Schema Loading and Validation

        #endregion Private Methods
    }
}
