/*
 * Wraps one WebSign and its player as an editable grid row. Alias and AnalyticsID edits are
 * written straight into WebSign, and PlayerAccess edits into the Player object. OriginalWebSign
 * keeps the state from construction, so later edits can be detected.
 */
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.WebSigns
{
    public class WebSignListItem : MvvmViewModelBase
    {
        public readonly WebSign OriginalWebSign;
        public readonly Channel Player;
        private string _alias;
        private string _analyticsId;
        private bool _playerAccess;

        public WebSignListItem(Channel player, WebSign webSign, bool isCloudDatabase)
        {
            // OriginalWebSign is a separate object filled with Assign before any edit; GetSignLink
            // compares it with WebSign to spot unsaved changes.
            OriginalWebSign = new WebSign();
            OriginalWebSign.Assign(webSign);
            WebSign = webSign;
            Player = player;
            _alias = WebSign.Alias;
            _analyticsId = WebSign.AnalyticsId;
            // Player access is read once here, so later changes made to Player elsewhere do not
            // update this field.
            _playerAccess = Player.PlayerAccess;
            IsCloudDatabase = isCloudDatabase;
        }
        
        public WebSign WebSign { get; set; }

        public string PlayerName => Player.Name;

        public string Alias
        {
            get => WebSign.Alias;
            set
            {
                if (_alias != value)
                {
                    _alias = value;
                    WebSign.Alias = value;
                    OnPropertyChanged(nameof(Alias));
                }
            }
        }

        public string AnalyticsID
        {
            get => _analyticsId;
            set
            {
                if (_analyticsId != value)
                {
                    _analyticsId = value;
                    WebSign.AnalyticsId = value;
                    OnPropertyChanged(nameof(AnalyticsID));
                }
            }
        }

        public bool PlayerAccess
        {
            get => _playerAccess;
            set
            {
                if (_playerAccess != value)
                {
                    _playerAccess = value;
                    // Writes through to the player, which other rows for the same player may
                    // share; the list view model's PlayerAccessChanged keeps those rows' own
                    // fields in step.
                    Player.PlayerAccess = value;
                    OnPropertyChanged(nameof(PlayerAccess));
                }
            }
        }
        
        public bool IsCloudDatabase { get; private set; }
    }
}
