using System;
using Xunit;

namespace ContentManager.UI.Tests
{
    public class ContentManagerSessionTests
    {
        [Fact]
        public void CredentialsDialogWithDefaultCaptionAndMessage_ReachesTheNativePrompt()
        {
            // Caption and message are left at their defaults (null), so that the credential UI picks its own.
            using var dialog = new CredentialsDialog();

            // No credential UI exists here, so the native call itself fails; the prompt must be reached.
            var ex = Record.Exception(() => dialog.ShowDialog());

            Assert.IsNotType<NullReferenceException>(ex);
        }
    }
}
