/*
 * Exposes the player service's web endpoints, each guarded by HTTP Basic authentication. The data
 * endpoints first read the response format from the "format" query parameter, authenticate, and
 * normalize an id. They then ask Program.Service or its deployment configuration manager for
 * profile, device, channel or file data and pass it to CreateResponse, which serializes it with
 * Newtonsoft as JSON when that format is set and with XmlSerializer otherwise. Command endpoints
 * build a PlayerCommand, run it through a ServiceCommandHandler and map its result to HTTP faults.
 * Missing data becomes a 404 WebFaultException, and a missing deployment manager becomes a 500.
 */
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DataModel.Extensions;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.FileUploads;
using ZALVATRO.DeviceManagement;
using ZalvaTro.WebServicesShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using ContentManager.DataModel;
using static Logging;
using ContentManager.Util;

namespace ContentPlayerService
{
    public class PlayerService : IContentPlayerService, IContentPlayerStreamingService
    {
        public PlayerService()
        {
            // Hack HttpWebResponse to allow us to set the WWW-Authenticate
            // response header with authentication scheme but without a challenge.
            object hInfo = typeof (WebHeaderCollection).GetField("HInfo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object hInfoItem = hInfo.GetType().GetMethod("get_Item", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hInfo, new object[] {"WWW-Authenticate"});
            FieldInfo fi = hInfoItem.GetType().GetField("IsResponseRestricted", BindingFlags.NonPublic | BindingFlags.Instance);
            // The header table read through HInfo is static, so clearing IsResponseRestricted on
            // its WWW-Authenticate entry changes behaviour for the whole process, not just this
            // instance. That change is what lets the header be written later through the outgoing
            // response headers.
            fi.SetValue(hInfoItem, false);
            
            // The authenticator raises BasicReceived with a user name and password, and the
            // handler below decides whether they are valid.
            _httpAuth = new HttpAuthenticator();
            _httpAuth.BasicReceived += HttpAuth_BasicReceived;
        }

        /// <summary>
        /// Checks the credentials against the service's configured player-service user. On success
        /// it sets the user name as the token.
        /// </summary>
        private void HttpAuth_BasicReceived(object sender, HttpAuthenticator.BasicArgs e)
        {
            e.Authenticated = Program.Service.AuthenticatePlayerServiceUser(e.UserName, e.Password);
            if (e.Authenticated)
                e.Token = e.UserName;
        }

        #region Helper methods

        /// <summary>
        /// Only "json" and "xml", in any letter case, change the format. A missing or unrecognized
        /// value leaves the outgoing format as it was, and CreateResponse treats that as XML unless
        /// it is already JSON.
        /// </summary>
        private void CheckFormatParameter()
        {
            // look for "format" query parameter and set response format appropriately.
            WebOperationContext ctx = WebOperationContext.Current;
            string format = ctx.IncomingRequest.UriTemplateMatch.QueryParameters["format"];

            if (format != null)
            {
                switch (format.ToLower())
                {
                    case "json":
                        ctx.OutgoingResponse.Format = WebMessageFormat.Json;
                        break;
                    case "xml":
                        ctx.OutgoingResponse.Format = WebMessageFormat.Xml;
                        break;
                }
            }
        }

        private void Authenticate()
        {
            Authenticate(null);
        }

        /// <summary>
        /// Throws a 401 WebFaultException unless Basic credentials succeed. With a null header, the
        /// credentials are read from the incoming request headers; otherwise the given header
        /// string is checked, as UploadFile does with the message's authorization header. Either
        /// way TryBasic also gets the outgoing headers and the realm "Player Service". When
        /// authentication is not configured, every call fails.
        /// </summary>
        private void Authenticate(string authHeader)
        {
            bool authd;

            if (Program.Service.IsPlayerServiceAuthenticationConfigured)
            {
                // Try authenticating.
                WebOperationContext ctx = WebOperationContext.Current;
                object token;

                if (authHeader == null)
                    authd = _httpAuth.TryBasic(ctx.IncomingRequest.Headers, ctx.OutgoingResponse.Headers, "Player Service", out token);
                else
                    authd = _httpAuth.TryBasic(authHeader, ctx.OutgoingResponse.Headers, "Player Service", out token);
            }
            else
            {
                // Authentication is not configured, so no user can be authenticated.
                authd = false;
            }

            // Fail if authentication failed.
            if (!authd)
                throw new WebFaultException<string>("Incorrect user name or password.", HttpStatusCode.Unauthorized);
        }

        #endregion

        #region File transfer services

        /// <summary>
        /// Unlike the other endpoints, this one reports faults in the returned FileUploadResponse
        /// instead of throwing them. Any WebFaultException&lt;string&gt;, whether from Authenticate
        /// or from StoreData, becomes the response's status code and description, and other
        /// exception types propagate. A successful store answers 201 Created.
        /// </summary>
        public FileUploadResponse UploadFile(FileUploadMessage message)
        {
            FileUploadResponse response = new FileUploadResponse();

            try
            {
                Authenticate(message.AuthorizationHeader);

                // Consume and write stream to destination.
                Program.Service.StoreData(message.DestinationPath, message.DestinationChannelId, message.SourceStream);

                response.StatusCode = HttpStatusCode.Created;
            }
            catch (WebFaultException<string> wfe)
            {
                response.StatusCode = wfe.StatusCode;
                response.StatusDescription = wfe.Detail;
            }
            return response;
        }

        #endregion

        #region Streaming services

        public void GetReaderId(string readerId, string profileName)
        {
            // The GET form only forwards to the POST form, so both verbs authenticate and build
            // the same command.
            PostReaderId(readerId, profileName);
        }

        public void PostReaderId(string readerId, string profileName)
        {
            Authenticate();
            // This command targets a profile. PostReaderIdByChannel builds the same command but
            // sets TargetChannelId instead.
            PlayerCommandSendReaderId c = new PlayerCommandSendReaderId { ReaderId = readerId };
            c.Profile = profileName;
            ExecuteCommand(c);
        }

        public void GetReaderIdByChannel(string readerId, string channelId)
        {
            PostReaderIdByChannel(readerId, channelId);
        }

        public void PostReaderIdByChannel(string readerId, string channelId)
        {
            Authenticate();
            PlayerCommandSendReaderId c = new PlayerCommandSendReaderId { ReaderId = readerId };
            c.TargetChannelId = channelId;
            ExecuteCommand(c);
        }

        public void GetCommand(string commandName)
        {
            PostCommand(commandName);
        }

        /// <summary>
        /// Builds a named command from the request's query parameters with the default internal
        /// time-to-live. "SetChannel", in any case, is accepted as an alias for
        /// PlayerCommandOverrideChannel, and every other name goes to CreatePlayerCommand
        /// unchanged.
        /// </summary>
        public void PostCommand(string commandName)
        {
            Authenticate();

            if ("SetChannel".Equals(commandName, StringComparison.OrdinalIgnoreCase))
            {
                commandName = "PlayerCommandOverrideChannel";
            }

            PlayerCommand c = PlayerCommand.CreatePlayerCommand(
                commandName,
                ContentManager.DataModel.PlayerCommandMetadata.DefaultInternalTimeToLive,
                WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters,
                true
                );
            ExecuteCommand(c);
        }

        /// <summary>
        /// Runs one command through a new ServiceCommandHandler and turns its result into HTTP.
        /// Completed returns normally, Executed becomes 500, Rejected becomes 400, and any other
        /// status returns without a fault. The non-generic faults thrown here are rethrown as they
        /// are, so the general catch does not rewrap them; any other exception becomes a 500 whose
        /// body is the exception message.
        /// </summary>
        private void ExecuteCommand(PlayerCommand command)
        {
            try
            {
                ServiceCommandHandler handler = new ServiceCommandHandler(Program.Service);
                CommandExecutionResult result = handler.PerformPlayerCommands(Enumerable.Repeat(command, 1));

                switch (result.Status)
                {
                    // Succeeded, don't throw.
                    case CommandExecutionResultStatus.Completed:
                        break;

                    // Completed, but failed in some way.
                    case CommandExecutionResultStatus.Executed:
                        throw new WebFaultException(HttpStatusCode.InternalServerError);

                    // Rejected.
                    case CommandExecutionResultStatus.Rejected:
                        throw new WebFaultException(HttpStatusCode.BadRequest);
                }
            }
            catch (WebFaultException)
            {
                throw;
            }
            catch (Exception exc)
            {
                throw new WebFaultException<string>(exc.Message, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Streams screenshot.png from the profile's log folder. CheckConditionalRetrieve compares
        /// the file's UTC last-write time with the request's conditional headers and throws a 304
        /// fault when the client's copy is current. On success the open stream is returned; the
        /// catch disposes it only when a later step fails.
        /// </summary>
        public Stream GetPlayerScreenshot(string profileName)
        {
            CheckFormatParameter();
            Authenticate();

            WebOperationContext ctx = WebOperationContext.Current;
            profileName = MassageId(profileName);

            FileInfo screenshotFile = new FileInfo(Path.Combine(ContentManager.Util.Paths.LocalContentPlayerProfileLogPath(profileName), "screenshot.png"));
            Stream stream = null;
            try
            {
                if (!screenshotFile.Exists)
                    throw new FileNotFoundException();

                DateTime lastWriteTime = screenshotFile.LastWriteTimeUtc;
                ctx.IncomingRequest.CheckConditionalRetrieve(lastWriteTime);

                // FileShare.ReadWrite lets the file be opened even while another process holds it
                // open for writing.
                stream = screenshotFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite); // will be disposed

                string ext = screenshotFile.Extension;
                var rsp = ctx.OutgoingResponse;
                rsp.LastModified = lastWriteTime;

                // With the ".png" extension this yields "image/png". A file with no extension
                // keeps the default content type.
                if (!string.IsNullOrEmpty(ext))
                {
                    ext = ext.Substring(1); // Remove leading period.
                    if (ext.Length > 0)
                        rsp.ContentType = "image/" + ext;
                }

                return stream;
            }
            catch (Exception e)
            {
                if (stream != null)
                {
                    try { stream.Dispose(); } catch {}
                }

                // A FileNotFoundException from Open, when the file disappears after the Exists
                // check, also takes this path and becomes 404. Every other error, including the
                // 304 fault, is rethrown.
                if (e is FileNotFoundException)
                {
                    throw new WebFaultException<string>("Screenshot file not found.", HttpStatusCode.NotFound);
                }
                else
                {
                    throw;
                }
            }
        }

        public Message GetPlayerSettings(string profileName)
        {
            CheckFormatParameter();
            Authenticate();
            profileName = MassageId(profileName);

            // A null profile name from MassageId is passed to the lookup as it is, and a null
            // result becomes 404.
            ProfileSettings settings = Program.Service.ProfileSettingsFor(profileName);

            if (settings == null)
            {
                throw new WebFaultException<string>("Settings not found for profile \""+profileName+"\".", HttpStatusCode.NotFound);
            }

            return CreateResponse(settings);
        }

        public Message GetPlayerStatus(string profileName)
        {
            CheckFormatParameter();
            Authenticate();
            profileName = MassageId(profileName);

            ProfileStatus status = Program.Service.ProfileStatusFor(profileName);
            
            if (status == null)
            {
                throw new WebFaultException<string>("Status not found for profile \""+profileName+"\".", HttpStatusCode.NotFound);
            }

            return CreateResponse(status);
        }

        /// <summary>
        /// Gathers every layer of status for one profile: its settings and status, the deployment
        /// settings and status of its override channel, and the device settings and status.
        /// channelId is null when the profile has no ChannelOverride, and StatusFor and SettingsFor
        /// then receive that null. Each missing piece fails with 404, and a missing deployment
        /// manager with 500.
        /// </summary>
        public Message GetPlayerCompleteStatus(string profileName)
        {
            CheckFormatParameter();
            Authenticate();
            profileName = MassageId(profileName);
            ProfileStatus profileStatus = Program.Service.ProfileStatusFor(profileName);
            
            if (profileStatus == null)
            {
                throw new WebFaultException<string>("Status not found for profile \""+profileName+"\".", HttpStatusCode.NotFound);
            }

            ProfileSettings profileSettings = Program.Service.ProfileSettingsFor(profileName);
            
            if (profileSettings == null)
            {
                throw new WebFaultException<string>("Settings not found for profile \""+profileName+"\".", HttpStatusCode.NotFound);
            }

            string channelId = profileSettings.ChannelOverride?.ChannelId;

            DeploymentConfigurationManager deploymentManager = Program.Service.DeploymentConfigurationManager;
            
            if (deploymentManager == null)
            {
                throw new WebFaultException<string>("Deployment manager was null.", HttpStatusCode.InternalServerError);
            }

            DeploymentStatus deploymentStatus = deploymentManager.StatusFor(channelId);
            
            if (deploymentStatus == null)
            {
                throw new WebFaultException<string>("Status not found for " + DeploymentUtil.ForWhat(channelId) + ".", HttpStatusCode.NotFound);
            }

            DeploymentSettings deploymentSettings = deploymentManager.SettingsFor(channelId);
            
            if (deploymentSettings == null)
            {
                throw new WebFaultException<string>("Settings not found for " + DeploymentUtil.ForWhat(channelId) + ".", HttpStatusCode.NotFound);
            }

            // The six entities are combined into one XML node named SignageStatus and flattened
            // into key/value pairs. The result is therefore a flat map, not the nested objects the
            // other endpoints return.
            IDictionary<string, string> kvs = StatusUtils.XmlElementToKvs(
                StatusContainer.GetXmlNodeForEntities(
                deploymentSettings,
                deploymentStatus,
                profileSettings,
                profileStatus,
                Program.Service.DeviceSettings,
                Program.Service.DeviceStatus,
                "SignageStatus"),
                true);

            // JSON serializes the flat dictionary directly. Any other format rebuilds a
            // SignageStatus element from the same pairs and returns it as XML.
            if (WebOperationContext.Current.OutgoingResponse.Format.HasValue && WebOperationContext.Current.OutgoingResponse.Format.Value == WebMessageFormat.Json)
            {
                return CreateJsonResponse(kvs);
            }

            XmlElement element = StatusUtils.KvsToXmlElement(
                "SignageStatus",
                new XmlDocument(),
                kvs);
            return CreateXmlResponse(element);
        }

        public Message GetDeviceSettings()
        {
            CheckFormatParameter();
            Authenticate();
            return CreateResponse(Program.Service.DeviceSettings);
        }

        public Message GetDeviceStatus()
        {
            CheckFormatParameter();
            Authenticate();
            return CreateResponse(Program.Service.DeviceStatus);
        }

        /// <summary>
        /// Treats an empty id, "-" or "_" as no id (null).
        /// </summary>
        private string MassageId(string id)
        {
            // For example, "  " and "-" both become null, while "main" is returned unchanged.
            if (string.IsNullOrWhiteSpace(id) || id == "-" || id == "_")
                id = null;
            return id;
        }

        /// <summary>
        /// A null file info is turned into DirectoryNotFoundException, so it and a missing folder
        /// reported by ChannelFileInfo share one 404 path.
        /// </summary>
        public Message GetChannelFileInfo(string channelId)
        {
            CheckFormatParameter();
            Authenticate();
            channelId = MassageId(channelId);

            ContentFileInfo fileInfo;
            try
            {
                fileInfo = Program.Service.ChannelFileInfo(channelId);
                if (fileInfo == null)
                {
                    throw new DirectoryNotFoundException();
                }
            }
            catch (DirectoryNotFoundException)
            {
                throw new WebFaultException<string>("Folder not found for " + DeploymentUtil.ForWhat(channelId) + ".", HttpStatusCode.NotFound);
            }

            return CreateResponse(fileInfo);
        }

        public Message GetChannelsFileInfo(string expr)
        {
            CheckFormatParameter();
            Authenticate();

            ContentFileInfo[] infos;
            try
            {
                IEnumerable<string> ids;
                // "-" or "_" selects a single null entry, the same null id that MassageId gives
                // single-channel calls. A blank or null expr keeps every channel id. Any other
                // value is a case-insensitive, unanchored regular expression, so "^lobby" keeps
                // "Lobby1" and "lobby-2". The Where filter is deferred and runs inside
                // ChannelFileInfos, still within this try.
                if (expr == "-" || expr == "_")
                    ids = new string[1];
                else
                {
                    ids = DeploymentUtil.AllChannelIds;
                    if (!string.IsNullOrWhiteSpace(expr))
                    {
                        Regex r = new Regex(expr, RegexOptions.IgnoreCase);
                        ids = ids.Where(x => r.IsMatch(x));
                    }
                }

                infos = Program.Service.ChannelFileInfos(ids);
            }
            catch (DirectoryNotFoundException)
            {
                // The message is built from the raw expression, not from a single channel id.
                throw new WebFaultException<string>("Folder not found for " + DeploymentUtil.ForWhat(expr) + ".", HttpStatusCode.NotFound);
            }

            return CreateResponse(infos);
        }

        public Message GetChannelSettings(string channelId)
        {
            CheckFormatParameter();
            Authenticate();
            channelId = MassageId(channelId);

            DeploymentConfigurationManager manager = Program.Service.DeploymentConfigurationManager;
            if (manager == null)
            {
                throw new WebFaultException<string>("Deployment manager was null.", HttpStatusCode.InternalServerError);
            }

            DeploymentSettings settings = manager.SettingsFor(channelId);
            if (settings == null)
            {
                throw new WebFaultException<string>("Settings not found for " + DeploymentUtil.ForWhat(channelId) + ".", HttpStatusCode.NotFound);
            }

            return CreateResponse(settings);
        }

        /// <summary>
        /// Uses the same selection rules as GetChannelsFileInfo, applied to deployment
        /// configurations. "-" or "_" gives only the configuration FindConfiguration returns for
        /// null; otherwise all configurations are kept, filtered by a case-insensitive match on
        /// ChannelId. The settings of each selected configuration are returned as an array.
        /// </summary>
        public Message GetChannelsSettings(string expr)
        {
            CheckFormatParameter();
            Authenticate();

            DeploymentConfigurationManager manager = Program.Service.DeploymentConfigurationManager;
            if (manager == null)
            {
                throw new WebFaultException<string>("Deployment manager was null.", HttpStatusCode.InternalServerError);
            }
            
            IEnumerable<DeploymentConfiguration> configs;
            if (expr == "-" || expr == "_")
            {
                DeploymentConfiguration config = manager.FindConfiguration(null);
                if (config == null)
                {
                    throw new WebFaultException<string>("Deployment manager returned null main config.", HttpStatusCode.InternalServerError);
                }
                configs = Enumerable.Repeat(config, 1);
            }
            else
            {
                configs = manager.AllConfigurations;
                if (configs == null)
                {
                    throw new WebFaultException<string>("Deployment manager returned null configs.", HttpStatusCode.InternalServerError);
                }
                if (!string.IsNullOrWhiteSpace(expr))
                {
                    Regex r = new Regex(expr, RegexOptions.IgnoreCase);
                    configs = configs.Where(x => r.IsMatch(x.ChannelId));
                }                
            }

            IEnumerable<DeploymentSettings> settings = configs.Select(c => c.Settings);
            // ToArray runs the deferred filter now and gives XmlSerializer a concrete
            // DeploymentSettings[] type.
            return CreateResponse(settings.ToArray());
        }

        public Message GetChannelStatus(string channelId)
        {
            CheckFormatParameter();
            Authenticate();
            channelId = MassageId(channelId);

            DeploymentConfigurationManager manager = Program.Service.DeploymentConfigurationManager;
            if (manager == null)
            {
                throw new WebFaultException<string>("Deployment manager was null.", HttpStatusCode.InternalServerError);
            }

            DeploymentStatus status = manager.StatusFor(channelId);
            if (status == null)
            {
                throw new WebFaultException<string>("Status not found for " + DeploymentUtil.ForWhat(channelId) + ".", HttpStatusCode.NotFound);
            }
            return CreateResponse(status);
        }

        /// <summary>
        /// Mirrors GetChannelsSettings but returns each selected configuration's Status instead of
        /// its Settings.
        /// </summary>
        public Message GetChannelsStatuses(string expr)
        {
            CheckFormatParameter();
            Authenticate();

            DeploymentConfigurationManager manager = Program.Service.DeploymentConfigurationManager;
            if (manager == null)
            {
                throw new WebFaultException<string>("Deployment manager was null.", HttpStatusCode.InternalServerError);
            }

            IEnumerable<DeploymentConfiguration> configs;
            if (expr == "-" || expr == "_")
            {
                DeploymentConfiguration config = manager.FindConfiguration(null);
                if (config == null)
                {
                    throw new WebFaultException<string>("Deployment manager returned null main config.", HttpStatusCode.InternalServerError);
                }
                configs = Enumerable.Repeat(config, 1);
            }
            else
            {
                configs = manager.AllConfigurations;
                if (configs == null)
                {
                    throw new WebFaultException<string>("Deployment manager returned null configs.", HttpStatusCode.InternalServerError);
                }
                if (!string.IsNullOrWhiteSpace(expr))
                {
                    Regex r = new Regex(expr, RegexOptions.IgnoreCase);
                    configs = configs.Where(x => r.IsMatch(x.ChannelId));
                }                
            }

            IEnumerable<DeploymentStatus> statuses = configs.Select(c => c.Status);
            return CreateResponse(statuses.ToArray());
        }

        /// <summary>
        /// Only an explicitly set JSON format produces JSON; when no format has been chosen, XML is
        /// returned. T is the compile-time type, which CreateXmlResponse uses for its serializer.
        /// </summary>
        private Message CreateResponse<T>(T value)
        {
            if (WebOperationContext.Current.OutgoingResponse.Format.HasValue && WebOperationContext.Current.OutgoingResponse.Format.Value == WebMessageFormat.Json)
            {
                return CreateJsonResponse(value);
            }

            return CreateXmlResponse(value);
        }

        /// <summary>
        /// Sets the outgoing format to match and writes Newtonsoft's serialization of the value's
        /// runtime type as UTF-8 text with the JSON content type.
        /// </summary>
        private Message CreateJsonResponse(object value)
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.Format = WebMessageFormat.Json;
            return ctx.CreateTextResponse(
                JsonConvert.SerializeObject(value),
                ContentTypeJson,
                Encoding.UTF8);
        }

        /// <summary>
        /// The XmlSerializer is built for typeof(T), the declared type, not for the value's runtime
        /// type.
        /// </summary>
        private Message CreateXmlResponse<T>(T value)
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.Format = WebMessageFormat.Xml;
            return ctx.CreateXmlResponse(value, new XmlSerializer(typeof(T)));
        }

        private const string ContentTypeJson = "application/json; charset=utf-8";
        private const string ContentTypeXml = "application/xml; charset=utf-8";

        #endregion
        /// <summary>
        /// Created once per PlayerService instance and shared by every request it handles.
        /// </summary>
        private readonly HttpAuthenticator _httpAuth;
        
    }
}
