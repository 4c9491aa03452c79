using ZalvaTro.Base;

namespace ContentManager.UI.ViewModels.PropertyPanel;

    /// <summary>
    /// Simple class to pass the 4 values. WPF PropertyGrid marshals object values when passing them around so we can't care about object ref.
    /// </summary>
    public class MarginsInfo
    {
        /// <summary>
        /// Each margin is clamped to 0 to 65536 on set. For example, -5 is stored as 0 and 70000 as
        /// 65536.
        /// </summary>
        private int _header;
        private int _footer;
        private int _left;
        private int _right;

        public int Header
        {
            get => _header;
            set => _header = MathUtil.Clamp(value, 0, 65536);
        }

        public int Footer
        {
            get => _footer;
            set => _footer = MathUtil.Clamp(value, 0, 65536);
        }

        public int Left
        {
            get => _left;
            set => _left = MathUtil.Clamp(value, 0, 65536);
        }

        public int Right
        {
            get => _right;
            set => _right = MathUtil.Clamp(value, 0, 65536);
        }

        /// <summary>Test equality with another</summary>
        public override bool Equals(object obj)
        {
            var other = obj as MarginsInfo;
            // Equality is by value over all four margins, because instances are copied when passed
            // around and reference equality would never match.
            return other != null && Header == other.Header && Footer == other.Footer && Left == other.Left && Right == other.Right;
        }

        /// <summary>
        /// The hash uses the same four fields as Equals, so equal margins hash alike.
        /// </summary>
        public override int GetHashCode() => HashHelper.GetHashCode(Header, Footer, Left, Right);

        public override string ToString() => $"Header: {Header}, Footer: {Footer}, Left: {Left}, Right: {Right}";
    }
