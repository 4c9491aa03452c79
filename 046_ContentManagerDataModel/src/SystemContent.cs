/*
 * Sealed content type that holds only the name of the player class used to show it.
 */
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public sealed class SystemContent : Content, IClassBased
    {
        private string _playerClassName;

        public string PlayerClassName
        {
            get => _playerClassName;
            set => _playerClassName = value;
        }
    }
}
