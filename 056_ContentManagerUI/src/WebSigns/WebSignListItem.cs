/*
 * Wraps one WebSign and its player for editing in the sign list. Alias and AnalyticsID write
 * through to the wrapped WebSign, PlayerAccess writes through to the player, and OriginalWebSign
 * holds a separate instance taken at construction so the owner can tell whether the sign was
 * edited since loading.
 */
using ContentManager.DataModel;
using GalaSoft.MvvmLight;

namespace ContentManager.UI.WebSigns
{
    public class WebSignListItem : ViewModelBase
    {
        public readonly WebSign OriginalWebSign;

        public readonly Channel Player;
        private string _alias;
        private string _analyticsId;
        private bool _playerAccess;

        public WebSignListItem(Channel player, WebSign webSign, bool isCloudDatabase)
        {
            // Filled from the incoming sign before any edit, so later setter calls change WebSign
            // but not this snapshot.
            OriginalWebSign = new WebSign();
            OriginalWebSign.Assign(webSign);

            WebSign = webSign;
            Player = player;
            _alias = WebSign.Alias;
            _analyticsId = WebSign.AnalyticsId;
            _playerAccess = Player.PlayerAccess;
            IsCloudDatabase = isCloudDatabase;
        }

        public WebSign WebSign { get; set; }

        public string PlayerName
        {
            get { return Player.Name; }
        }

        public string Alias
        {
            get { return WebSign.Alias; }
            set
            {
                if (_alias == value) return;

                _alias = value;
                WebSign.Alias = value;
                RaisePropertyChanged(() => Alias);
            }
        }

        public string AnalyticsID
        {
            get { return _analyticsId; }

            set
            {
                if (_analyticsId == value) return;

                _analyticsId = value;
                WebSign.AnalyticsId = value;
                RaisePropertyChanged(() => AnalyticsID);
            }
        }

        public bool PlayerAccess
        {
            get { return _playerAccess; }

            set
            {
                if (_playerAccess == value) return;
                _playerAccess = value;

                // Items sharing this Channel see the new value in Player, but their own
                // _playerAccess changes only when their setter runs.
                Player.PlayerAccess = value;
                RaisePropertyChanged(() => PlayerAccess);
            }
        }

        public bool IsCloudDatabase { get; private set; }
    }
}
