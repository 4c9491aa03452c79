using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Forms.DynamicUrls;
using ContentManager.UI.Forms.LiveData;
using ContentManager.UI.Forms.Triggers;
using ContentManager.UI.Forms.Utilities;
using Xunit;

public class UIFormsTests
{
    [Fact]
    public void TimeSpanControl_ParsesWhatIsEntered_AndRejectsPartialEntries()
    {
        using var control = new TimeSpanControl();
        Assert.True(control.IsEmpty);

        // Without IncludeDays the day part is dropped, not folded into hours.
        control.Value = new TimeSpan(1, 2, 3, 4);
        Assert.Equal("02:03:04", control.ValueAsText);
        Assert.True(control.IsValid);
        Assert.Equal(new TimeSpan(2, 3, 4), control.Value);

        control.IncludeDays = true;
        control.Value = new TimeSpan(3, 4, 5, 6);
        Assert.Equal(new TimeSpan(3, 4, 5, 6), control.Value);

        // A partly filled box is not a time: invalid, with an error, and reads as zero.
        ((MaskedTextBox)control.Controls[0]).Text = "1.02:";
        Assert.False(control.IsEmpty);
        Assert.False(control.IsValid);
        Assert.NotNull(control.Error);
        Assert.Equal(TimeSpan.Zero, control.Value);
    }

    [Theory]
    [InlineData(90 * 60)]        // 90 minutes
    [InlineData(2 * 3600)]       // 2 hours
    [InlineData(-3 * 86400)]     // -3 days
    [InlineData(45)]             // seconds
    public void SimpleTimeSpanControl_RoundTripsThroughTheBestFittingUnit(int seconds)
    {
        using var control = new SimpleTimeSpanControl();
        control.Value = TimeSpan.FromSeconds(seconds);
        Assert.Equal(TimeSpan.FromSeconds(seconds), control.Value);
    }

    [Theory]
    [InlineData("Server=s;Pwd=abc;X=1", "Server=s;Pwd=***;X=1")]
    [InlineData("User ID=sa;Password=\"a;b\";Y=2", "User ID=**;Password=\"***\";Y=2")]
    [InlineData("Server=s", "Server=s")]
    [InlineData(null, "")]
    public void MaskCredentials_HidesCredentialValues(string connectionString, string expected)
    {
        Assert.Equal(expected, ConnectionUtil.MaskCredentials(connectionString));
    }

    [Fact]
    public void SqlDataFormatPropertiesDialog_EditingTheMaskedText_KeepsTheHiddenPassword()
    {
        using var dialog = new ContentManager.UI.Forms.DataFormats.SqlDataFormatPropertiesDialog { ConnectionString = "Data Source=srv;Password=secret;Initial Catalog=db" };
        typeof(ContentManager.UI.Forms.DataFormats.SqlDataFormatPropertiesDialog)
            .GetMethod("EditButton_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
        var box = (TextBox)typeof(ContentManager.UI.Forms.DataFormats.SqlDataFormatPropertiesDialog)
            .GetField("connectionStringTextBox", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
        Assert.Equal("Data Source=srv;Password=******;Initial Catalog=db", box.Text);

        box.Text = box.Text.Replace("=srv", "=srv2");
        box.Text = box.Text.Replace("=db", "=db2");

        Assert.Equal("Data Source=srv2;Password=secret;Initial Catalog=db2", dialog.ConnectionString);
    }

    [Fact]
    public void FieldFrameDialog_FoldsOpacityIntoTheColours_AndNoneGivesNoFrame()
    {
        using var dialog = new FieldFrameDialog(null, null);
        dialog.Frame = new CircleLabelFrame { BackColor = Color.Red, BorderColor = Color.Blue, Opacity = 128 };

        var frame = dialog.Frame;
        Assert.IsType<CircleLabelFrame>(frame);
        Assert.Equal(255, frame.Opacity);
        Assert.Equal(Color.FromArgb(128, Color.Red).ToArgb(), frame.BackColor.ToArgb());
        Assert.Equal(Color.FromArgb(128, Color.Blue).ToArgb(), frame.BorderColor.ToArgb());

        dialog.Frame = null;
        Assert.Null(dialog.Frame);
    }

    [Fact]
    public void QueryPairEditor_Validity_DependsOnTheValueType()
    {
        using var editor = new DynamicUrlQueryPairEditor();
        editor.QueryName = " ";
        editor.QueryValue = new DynamicUrlLiteral { Text = "v" };
        Assert.False(editor.IsValid);   // a literal needs a name
        editor.QueryName = "q";
        Assert.True(editor.IsValid);
        Assert.Equal("v", ((DynamicUrlLiteral)editor.QueryValue).Text);

        editor.QueryName = "";
        editor.QueryValue = new DynamicUrlMachineAttribute { Name = "Serial" };
        Assert.True(editor.IsValid);    // a machine variable may go without a name

        editor.QueryName = "d";
        editor.QueryValue = new DynamicUrlDateTime { Format = "not a suggested format" };
        Assert.False(editor.IsValid);
        editor.QueryValue = new DynamicUrlDateTime { Format = DateTextConverter.SuggestedFormats.First() };
        Assert.True(editor.IsValid);
    }

    [Fact]
    public void DynamicUrlEditor_TestUrl_ShowsWhatTheUrlReturns()
    {
        // As the authoring program's main form registers it: the real layers behind the download service.
        Signage.Settings.RegisterDownloadService(10, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "test-url-cache"),
            new ContentManager.Util.DefaultFilePermissionsHandler(), new ZalvaTro.Download.Layers.LayerFactory(), null, null);
        var file = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllText(file, "price,42");
        using var editor = new DynamicUrlEditor(null);
        // The path as typed (the DynamicUrl setter lays out the query rows with LogicalToDeviceUnits, which Mono lacks).
        editor.Controls.Find("pathTextBox", true).Single().Text = file;
        string shown = null;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        using var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (var dialog in Application.OpenForms.OfType<ContentManager.UI.DynamicUrls.TestDynamicUrlDialog>().ToList())
            {
                var response = dialog.Controls.Find("responseTextBox", true).Single().Text;
                if (response != "" || clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    shown = response;
                    dialog.DialogResult = DialogResult.Cancel;
                }
            }
        };
        timer.Start();

        editor.TestUrl();

        Assert.Equal("price,42", shown);
    }

    [Fact]
    public void VariablesControl_TextFormatMenu_OpensTheDialog()
    {
        using var form = new Form();
        var control = new ContentManager.UI.Forms.Variables.VariablesControl { CanEditTextFormat = true };
        form.Controls.Add(control);
        form.Show();
        control.Variables = new Dictionary<string, string> { ["greeting"] = "" };
        T Field<T>(string name) => (T)typeof(ContentManager.UI.Forms.Variables.VariablesControl)
            .GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(control);
        Field<ContextMenuStrip>("contextMenu").Tag = 0;
        var opened = false;
        using var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (var dialog in Application.OpenForms.OfType<ContentManager.UI.Forms.TextFormatDialog>().ToList())
            {
                opened = true;
                dialog.DialogResult = DialogResult.Cancel;
            }
        };
        timer.Start();

        Field<ToolStripMenuItem>("textFormatVariableToolStripMenuItem").PerformClick();

        Assert.True(opened);
        Assert.Equal("", control.Variables["greeting"]);
    }

    [Fact]
    public void TriggerPropertiesDialog_DropsTriggersWhoseEventIsNotAllowed()
    {
        using var dialog = new TriggerPropertiesDialog(null, null)
        {
            AllowedEventTypes = new[] { TriggerEventType.Interactivity, TriggerEventType.Variable },
            AllowedEventGestures = new[] { GestureType.Touch },
        };
        var touch = new TriggeredBehavior(new InteractiveTriggerEvent(GestureType.Touch, GestureDirection.Any), new KeyboardEventBehavior());
        var swipe = new TriggeredBehavior(new InteractiveTriggerEvent(GestureType.Swipe, GestureDirection.Left), new KeyboardEventBehavior());
        var play = new TriggeredBehavior(new PlayTriggerEvent(), new KeyboardEventBehavior());
        var variable = new TriggeredBehavior(new VariableTriggerEvent { VariableName = "v" }, new KeyboardEventBehavior());

        dialog.Triggers = new[] { touch, swipe, play, variable };

        Assert.Equal(new[] { touch, variable }, dialog.Triggers.ToArray());
    }

    [Fact]
    public void TriggerPropertiesControl_ReadsAndWritesATrigger()
    {
        using var form = new Form();
        var control = new TriggerPropertiesControl();
        form.Controls.Add(control);
        form.Show();

        control.ReadTrigger(new TriggeredBehavior(
            new VariableTriggerEvent { VariableName = "count" },
            new KeyboardEventBehavior { TypeOfKey = KeyboardEventBehavior.KeyType.CUSTOM, EventKey = "F5" }));
        Assert.True(control.IsValid);

        var written = new TriggeredBehavior();
        control.WriteTrigger(written);
        Assert.Equal("count", Assert.IsType<VariableTriggerEvent>(written.Event).VariableName);
        var behavior = Assert.IsType<KeyboardEventBehavior>(written.Behavior);
        Assert.Equal("F5", behavior.EventKey);

        // A swipe to the left selects the matching gesture entry.
        var swipe = new TriggeredBehavior(new InteractiveTriggerEvent(GestureType.Swipe, GestureDirection.Left), new KeyboardEventBehavior());
        control.ReadTrigger(swipe);
        control.WriteTrigger(written);
        Assert.Equal(swipe.Event, written.Event);

        // A command behavior keeps only the command's explicit attributes, under their own names,
        // on every write.
        control.ReadTrigger(new TriggeredBehavior(new PlayTriggerEvent(), new PlayerCommandBehavior
        {
            CommandClassName = nameof(PlayerCommandSetVolume),
            Arguments = new QueryContainer { Pairs = new Dictionary<string, string> { ["volumelevel"] = "40", ["Extra"] = "1" } },
        }));
        control.WriteTrigger(written);
        var command = Assert.IsType<PlayerCommandBehavior>(written.Behavior);
        Assert.Equal(nameof(PlayerCommandSetVolume), command.CommandClassName);
        Assert.Equal(new[] { "VolumeLevel" }, command.Arguments.Pairs.Keys.ToArray());
        control.WriteTrigger(written);
        Assert.Equal(new[] { "VolumeLevel" }, ((PlayerCommandBehavior)written.Behavior).Arguments.Pairs.Keys.ToArray());
        Assert.Equal("40", ((PlayerCommandBehavior)written.Behavior).Arguments.Pairs["VolumeLevel"]);

        Assert.Throws<ArgumentNullException>(() => control.WriteTrigger(null));
    }
}
