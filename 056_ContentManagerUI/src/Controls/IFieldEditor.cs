/*
 * Contract for an inline field editor. It is shown and hidden, edits a string Value through its
 * Control, and signals commit or cancel by events.
 */
using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Controls
{
    public interface IFieldEditor
    {
        void Show();

        void Hide();

        string Value { get; set; }

        Control Control { get; }

        void SetTextFormat(TextFormat textFormat, IPlayerContext context);

        event EventHandler EditCommit;

        event EventHandler EditCancel;

        bool HandlesKeyCode(Keys keyCode);
    }
}
