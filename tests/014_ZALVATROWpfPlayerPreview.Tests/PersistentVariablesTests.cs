using System;
using System.IO;
using System.Linq;
using Signage.PersistentVariables;
using Xunit;

namespace ZALVATRO.WpfPlayerPreview.Tests
{
    /// <summary>A preview player's persistent variables outlive the preview, per player.</summary>
    public class PersistentVariablesTests
    {
        [Fact]
        public void Variables_set_in_one_preview_come_back_in_the_next_and_unset_ones_do_not()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pv" + Guid.NewGuid().ToString("N"));
            Guid player = Guid.NewGuid();
            try
            {
                var first = new PersistentVariablesSerializer(player, folder);
                first.OnSetPersistentVariableReceived(this, new PersistentVariableEventArgs { Key = "Score", Value = "12" });
                first.OnSetPersistentVariableReceived(this, new PersistentVariableEventArgs { Key = "Name", Value = "Ann", Domain = Guid.NewGuid() });
                first.OnSetPersistentVariableReceived(this, new PersistentVariableEventArgs { Key = "Temp", Value = "x" });
                first.OnUnsetPersistentVariableReceived(this, new PersistentVariableEventArgs { Key = "Temp" });

                var next = new PersistentVariablesSerializer(player, folder);
                Assert.Equal(new[] { "Name=Ann", "Score=12" },
                    next.GetEntriesForPlayer().Select(e => e.Key + "=" + e.Value).OrderBy(s => s));

                Assert.Empty(new PersistentVariablesSerializer(Guid.NewGuid(), folder).GetEntriesForPlayer());
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
