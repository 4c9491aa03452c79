/*
 * Simulates a drive client without network access: each operation sets State, waits on Task.Delay
 * with the caller's cancellation token, and then returns fixed or generated results. Setting State
 * raises StateChanged every time, even for an unchanged value, so subscribers see Connecting then
 * Executing during upload, delete and duplicate. Cancelling the token makes the pending delay
 * throw, so the operation stops there and State keeps whatever it last held. Quota data comes from
 * an embedded JSON document deserialized into QuotaReport, and the drive list is always empty.
 */
using ZalvaTro.DriveClient;
using static Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZalvaTro.DriveClient
{
    public class ZalvatroDriveClientStub : IZalvatroDriveClient
    {
        /// <summary>
        /// Base URL that prefixes the generated download link in UploadFileAsync.
        /// </summary>
        readonly string _zalvatroDriveServerUrl;
        readonly string _userName;
        readonly string _password;
        /// <summary>
        /// Backing field for State; it starts at Connecting, the enum's first value, until a method
        /// assigns it.
        /// </summary>
        ZalvatroDriveClientState _state;

        /// <summary>
        /// Only stores the values; no connection is made and State is not assigned, so no event
        /// fires during construction.
        /// </summary>
        public ZalvatroDriveClientStub(string zalvatroDriveServerUrl, string userName, string password)
        {
            _zalvatroDriveServerUrl = zalvatroDriveServerUrl;
            _userName = userName;
            _password = password;

        }

        /// <summary>
        /// Authenticate and retrieve security token for communication with ZalvaTro Drive.
        /// </summary>
        public async Task<OperationAuthData> TestConnection(string instanceType, CancellationToken cancelToken)
        {
            // Raises StateChanged with Connecting before the one-second wait; this method never
            // moves State to Executing.
            State = ZalvatroDriveClientState.Connecting;
            // Cancellation makes this await throw, so no OperationAuthData is returned.
            await Task.Delay(1000, cancelToken);
            // Every string is empty and the HttpClient is null, which Dispose on the result
            // tolerates.
            return new OperationAuthData(string.Empty, string.Empty, string.Empty, string.Empty, null);
        }

        /// <summary>
        /// Transfer file to ZalvaTro Drive asynchronously.
        /// </summary>
        public async Task<string> UploadFileAsync(UploadRequest request, IProgress<int> onProgressChanged, CancellationToken cancelToken)
        {
            // Simulated timeline: Connecting, 3 s wait, 38% progress, Executing, 5 s wait, 100%
            // progress, about 8 s in total.
            State = ZalvatroDriveClientState.Connecting;

            await Task.Delay(3000, cancelToken);

            // onProgressChanged must not be null because it is called directly; the values
            // reported are percentages.
            onProgressChanged.Report(38);

            State = ZalvatroDriveClientState.Executing;

            await Task.Delay(5000, cancelToken);

            onProgressChanged.Report(100);

            // A null, empty or whitespace DownloadUrl yields a new link: the server URL followed
            // by /appStore/downloadObject/cust1/, a fresh Guid and ?sandbox=cust1, so each such
            // upload returns a different link. Any other DownloadUrl is returned unchanged.
            return string.IsNullOrWhiteSpace(request.DownloadUrl)
                ? $"{_zalvatroDriveServerUrl}/appStore/downloadObject/cust1/{Guid.NewGuid()}?sandbox=cust1"
                : request.DownloadUrl;
        }

        /// <summary>
        /// The setter calls OnStateChanged on every assignment, so assigning the same value twice
        /// raises two events; handlers run synchronously on the assigning thread before the setter
        /// returns.
        /// </summary>
        public ZalvatroDriveClientState State
        {
            get { return _state; }
            set
            {
                _state = value;

                OnStateChanged(value);
            }
        }

        /// <summary>
        /// Connecting for 0.5 s, then Executing for 2 s, and only then logs the request's
        /// DownloadUrl; cancellation during either wait skips the log entry.
        /// </summary>
        public async Task DeleteFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken)
        {
            State = ZalvatroDriveClientState.Connecting;

            await Task.Delay(500, cancelToken);

            State = ZalvatroDriveClientState.Executing;

            await Task.Delay(2000, cancelToken);

            Logger.InfoFormat("Deleting file {0}", request.DownloadUrl);
        }

        /// <summary>
        /// Same timeline as DeleteFileAsync; only the logged message differs.
        /// </summary>
        public async Task DuplicateFileAsync(DeleteOrDuplicateRequest request, CancellationToken cancelToken)
        {
            State = ZalvatroDriveClientState.Connecting;

            await Task.Delay(500, cancelToken);

            State = ZalvatroDriveClientState.Executing;

            await Task.Delay(2000, cancelToken);

            Logger.InfoFormat("Duplicating file {0}", request.DownloadUrl);
        }

        /// <summary>
        /// Waits 300 ms, then returns a new QuotaReport parsed from the constant on each call, so
        /// callers may change it without affecting later calls.
        /// </summary>
        public async Task<QuotaReport> FetchQuotaReportAsync(string instanceType, CancellationToken cancelToken)
        {
            // Fixed JSON sample; fields with no matching JsonProperty, such as metadataSize and
            // delta, are ignored, and numItems is absent so ItemsCount stays 0. The result shows
            // BytesUsed 538269180 against MaxBytes 550000000.
            const string quotaReport = "{\"totalBytes\":538269180,\"items\":[{\"key\":\"cust2/\",\"objectSize\":0,\"metadataSize\":2},{\"key\":\"cust2/40331ec9-c554-4a5a-855e-8608df8f2fef\",\"objectSize\":845941,\"metadataSize\":151},{\"key\":\"cust2/40331ec9-c554-4a5a-855e-8608df8f2fef_copy\",\"objectSize\":845941,\"metadataSize\":207},{\"key\":\"cust2/5_Drums_High.wmv\",\"objectSize\":6741801,\"metadataSize\":166},{\"key\":\"cust2/6_club_lg.jpg\",\"objectSize\":294451,\"metadataSize\":160},{\"key\":\"cust2/App_BirthdayBalloonHorizontal_1.1.1.dsapp\",\"objectSize\":560023,\"metadataSize\":220},{\"key\":\"cust2/App_BirthdayBalloonVertical_1.1.1.dsapp\",\"objectSize\":587301,\"metadataSize\":216},{\"key\":\"cust2/App_CreatureFeatures_1.1.1.dsapp\",\"objectSize\":559904,\"metadataSize\":143},{\"key\":\"cust2/App_EmergencyMessaging1080x1920_1.0.1.dsapp\",\"objectSize\":2950490,\"metadataSize\":224},{\"key\":\"cust2/App_EventPromotion_1.0.2.dsapp\",\"objectSize\":4876589,\"metadataSize\":198},{\"key\":\"cust2/App_FrontDeskPromotional_Windows1080x1920_1.0.0.dsapp\",\"objectSize\":5483028,\"metadataSize\":244},{\"key\":\"cust2/App_InteractiveVirtualConciergeV_1.1.0.dsapp\",\"objectSize\":2404379,\"metadataSize\":226},{\"key\":\"cust2/App_TodaysVisitors_1.1.0.dsapp\",\"objectSize\":7158663,\"metadataSize\":198},{\"key\":\"cust2/App_TopoftheChartsScreenfeed_1.1.1.dsapp\",\"objectSize\":1231900,\"metadataSize\":218},{\"key\":\"cust2/CS00014001.JPG\",\"objectSize\":136203,\"metadataSize\":162},{\"key\":\"cust2/CS00049316.ipad.mp4\",\"objectSize\":10426284,\"metadataSize\":126},{\"key\":\"cust2/CS00054298.png\",\"objectSize\":1986,\"metadataSize\":165},{\"key\":\"cust2/CS00062179.jpg\",\"objectSize\":1507021,\"metadataSize\":165},{\"key\":\"cust2/Content/\",\"objectSize\":0,\"metadataSize\":2},{\"key\":\"cust2/Content/123.png\",\"objectSize\":327443,\"metadataSize\":2},{\"key\":\"cust2/Content/3_second_test.mpg\",\"objectSize\":4673540,\"metadataSize\":151},{\"key\":\"cust2/Countdown_Talia_Parameter.dsapp\",\"objectSize\":10193,\"metadataSize\":202},{\"key\":\"cust2/Cyberduck-4.6.5.zip\",\"objectSize\":111617890,\"metadataSize\":132},{\"key\":\"cust2/Evernote_402628.dmg\",\"objectSize\":100874214,\"metadataSize\":141},{\"key\":\"cust2/LAN_WMV2.wmv\",\"objectSize\":19005647,\"metadataSize\":131},{\"key\":\"cust2/Talia/\",\"objectSize\":0,\"metadataSize\":2},{\"key\":\"cust2/Talia/135798-wvideo.mp4\",\"objectSize\":5437496,\"metadataSize\":2},{\"key\":\"cust2/Talia/1920x1080 Arizona.jpg\",\"objectSize\":465856,\"metadataSize\":2},{\"key\":\"cust2/Talia/1920x1080 Colorado Autumn.jpg\",\"objectSize\":894641,\"metadataSize\":2},{\"key\":\"cust2/Talia/1920x1080 House.jpg\",\"objectSize\":627627,\"metadataSize\":2},{\"key\":\"cust2/Talia/2010 PowerPoint Test File.pptx\",\"objectSize\":1089119,\"metadataSize\":2},{\"key\":\"cust2/Talia/Announcement.csv\",\"objectSize\":180,\"metadataSize\":2},{\"key\":\"cust2/Talia/Aqua Club.png\",\"objectSize\":6871,\"metadataSize\":2},{\"key\":\"cust2/Talia/Birthday List.csv\",\"objectSize\":726,\"metadataSize\":2},{\"key\":\"cust2/Talia/BirthdayApp.xml\",\"objectSize\":156,\"metadataSize\":2},{\"key\":\"cust2/Talia/Blue Club.png\",\"objectSize\":5453,\"metadataSize\":2},{\"key\":\"cust2/Talia/Brown Club.png\",\"objectSize\":10402,\"metadataSize\":2},{\"key\":\"cust2/Talia/CS00114516.png\",\"objectSize\":2779544,\"metadataSize\":2},{\"key\":\"cust2/Talia/Images.csv\",\"objectSize\":322,\"metadataSize\":2},{\"key\":\"cust2/Talia/LasVegas.m4v\",\"objectSize\":5029365,\"metadataSize\":2},{\"key\":\"cust2/Talia/WallofFame.csv\",\"objectSize\":200,\"metadataSize\":2},{\"key\":\"cust2/Talia/ads/JasonMraz.png\",\"objectSize\":45564,\"metadataSize\":2},{\"key\":\"cust2/Talia/ads/Thumbs.db\",\"objectSize\":167936,\"metadataSize\":2},{\"key\":\"cust2/Talia/ads/ladygaga.png\",\"objectSize\":35749,\"metadataSize\":2},{\"key\":\"cust2/Talia/bistro.png\",\"objectSize\":596212,\"metadataSize\":2},{\"key\":\"cust2/Talia/brunch.pdf\",\"objectSize\":361560,\"metadataSize\":2},{\"key\":\"cust2/Talia/fitness.JPG\",\"objectSize\":66405,\"metadataSize\":25},{\"key\":\"cust2/Talia/kade.png\",\"objectSize\":1745990,\"metadataSize\":2},{\"key\":\"cust2/Talia/yOFs.csv\",\"objectSize\":776,\"metadataSize\":2},{\"key\":\"cust2/ScribblePro_with_SubParameter.dsapp\",\"objectSize\":60026,\"metadataSize\":208},{\"key\":\"cust2/Scribble_Pro_New_Parameters.dsapp\",\"objectSize\":60210,\"metadataSize\":204},{\"key\":\"cust2/Sublime_Text_Build_3059.dmg\",\"objectSize\":18461535,\"metadataSize\":157},{\"key\":\"cust2/Touch_Animated.swf\",\"objectSize\":10231,\"metadataSize\":171},{\"key\":\"cust2/_Thumbs/11111q.jpg\",\"objectSize\":171613,\"metadataSize\":174},{\"key\":\"cust2/_Thumbs/Penguins.png\",\"objectSize\":21213,\"metadataSize\":175},{\"key\":\"cust2/_Thumbs/Tulips.png\",\"objectSize\":22686,\"metadataSize\":169},{\"key\":\"cust2/_Thumbs/greenball.png\",\"objectSize\":13907,\"metadataSize\":175},{\"key\":\"cust2/abundance_copy.png\",\"objectSize\":1096527,\"metadataSize\":171},{\"key\":\"cust2/afolder/-Desert.jpg\",\"objectSize\":845941,\"metadataSize\":2},{\"key\":\"cust2/afolder/123.png\",\"objectSize\":327443,\"metadataSize\":2},{\"key\":\"cust2/afolder/61fd1924-f9d7-4fbb-8f34-0f62fc43ed84\",\"objectSize\":845941,\"metadataSize\":108},{\"key\":\"cust2/afolder/786fa745-87f0-4f94-9a7a-01639896c5dd\",\"objectSize\":98457,\"metadataSize\":110},{\"key\":\"cust2/afolder/9d7f7b6f-c018-4c66-a28a-c8539c92ea60\",\"objectSize\":327443,\"metadataSize\":108},{\"key\":\"cust2/beer.jpg\",\"objectSize\":3477,\"metadataSize\":148},{\"key\":\"cust2/brightpinkrockstar-200x200.jpg\",\"objectSize\":14042,\"metadataSize\":194},{\"key\":\"cust2/robinfolder/123.png\",\"objectSize\":327443,\"metadataSize\":2},{\"key\":\"cust2/empathy.gif\",\"objectSize\":64195,\"metadataSize\":217},{\"key\":\"cust2/file_-1106737573hPA2nWhmqJ2XHW67J806PJMc7IWM8ctFbcIU0x+pmjiNJvVsoJrCBVD1D8XwCVHTYzxZYifHPLatqj-5243614.dsapp\",\"objectSize\":9187824,\"metadataSize\":219},{\"key\":\"cust2/file_-1316481448nvgsBEVN1mSHKYLyiHpnGcbjUVEPyXaikhp+hjqeMn1THbErZu8MSHG37YZYoHdNqDdlASfaixY9X+-912411498.dsapp\",\"objectSize\":7220535,\"metadataSize\":221},{\"key\":\"cust2/file_-674861218o26FcMOZA5aYeljpTNqyVSxQ+FTqxr1pVREkSG3y0DEGC8k4C71UqLx6lyF3lDkpKLLwejjJvxwSp-458113562.dsapp\",\"objectSize\":5024702,\"metadataSize\":219},{\"key\":\"cust2/file_-7670514+HwbCledmb3X4RKndaECKvUzNytAuqDAJsCaY+CzxLziDVDFgTVsU9WlXSVotC+ycVUetdSxqKmAL-354492809.dsapp\",\"objectSize\":4784680,\"metadataSize\":217},{\"key\":\"cust2/file_16040708094HZmX8iJnmYrBvsSFksvcCg39T2oXlk9dx8UrbZUaOuIN6Do4V4qQaRgC82VDxfJ+lCaG77FB6kMQ-1864512415.dsapp\",\"objectSize\":8080195,\"metadataSize\":220},{\"key\":\"cust2/file_226018887FkgEGyfdQ5RKFeiPuGEkrJ+JiMrG564iZOZVPoPhNN0gCNdMQwhIc8SGtMxaAR11ewZXbKRum8SEI292091131.dsapp\",\"objectSize\":59138590,\"metadataSize\":217},{\"key\":\"cust2/file_2970831984g7wzpxW+2VFXYQpRUb6Ytb5Pstc8SWeUG6JpqRWJEZcCae9YMm31aH3CVrqAwi7Dz4GhFe3MFUxf51542886095.dsapp\",\"objectSize\":587301,\"metadataSize\":219},{\"key\":\"cust2/file_855778844ZM0yowZzyFkrT5lNVWYkLsx3UQaw+cihUm2WHMIrC+Kn9bYf7Kla3oIZNsBedRhqXfNco2WnPhbvFc1583885711.dsapp\",\"objectSize\":59233411,\"metadataSize\":219},{\"key\":\"cust2/file_894265334dv+V5dJlyhskTwt2qh2l2VE2xpjn3VhUChPgk0pd1A+2sw7IHkamklOEsC+zrezSiVzhOymXB2HMEM1381925960.dsapp\",\"objectSize\":59500447,\"metadataSize\":219},{\"key\":\"cust2/file_GethttpGVVglfwserviceVContentVprogressivesVGLFWI_JumboPennyVJumboPenny_Font.png.png\",\"objectSize\":218732,\"metadataSize\":235},{\"key\":\"cust2/novo_logo.gif\",\"objectSize\":22568,\"metadataSize\":160}],\"delta\":1.233,\"maxBytes\":550000000}";
            await Task.Delay(300, cancelToken);

            // Relies on Newtonsoft defaults; the attributes on QuotaReport and QuotaReportItem map
            // the JSON names to properties.
            return JsonConvert.DeserializeObject<QuotaReport>(quotaReport);
        }

        /// <summary>
        /// Completes synchronously with an empty list whatever the arguments, and neither changes
        /// State nor checks the token.
        /// </summary>
        public Task<IEnumerable<string>> FetchDrivesAsync(string instanceType, ZalvatroDriveClientPermission permission, CancellationToken cancelToken)
        {
            return Task.FromResult<IEnumerable<string>>(new List<string>());
        }

        /// <summary>
        /// Raised from the State setter, once per assignment.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        /// <summary>
        /// Reads the event into a local once, so a subscriber removed on another thread between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void OnStateChanged(ZalvatroDriveClientState state)
        {
            var handler = StateChanged;
            if (handler != null)
            {
                var args = new StateChangedEventArgs(state);
                handler(this, args);
            }
        }
    }
}
