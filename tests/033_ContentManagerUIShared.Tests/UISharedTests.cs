using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.UI.Shared.PropertyPanel;
using ContentManager.UI.Shared.Settings;
using Xunit;
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Shared.Tests
{
    /// <summary>Interface fake: members answer from the map by name, else default.</summary>
    internal class Fake<T> : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> _map;
        private Fake(Dictionary<string, Func<object[], object>> map) : base(typeof(T)) { _map = map; }
        public static T Create(Dictionary<string, Func<object[], object>> map = null) =>
            (T)new Fake<T>(map ?? new Dictionary<string, Func<object[], object>>()).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var ret = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            object result = _map.TryGetValue(call.MethodName, out var f) ? f(call.Args)
                : ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    internal class Source : INotifyPropertyChanged
    {
        private string _text;
        public event PropertyChangedEventHandler PropertyChanged;
        public string Text { get => _text; set { _text = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text))); } }
        [MediatorIgnoreProperty] public int Hidden { set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Hidden))); }
    }

    internal class Panel : IPropertyPanel
    {
        public int Refreshes;
        public object SelectedObject { get; set; }
        public void Refresh() => Refreshes++;
        public IPropertyDependentViewModel FindDependentViewModel<T>() where T : class, IPropertyDependentViewModel => null;
    }

    internal class Desc : CustomDescriptor
    {
        public Desc(params PropertySpec[] specs) : base(Fake<IPlayerContext>.Create()) { PropertySpecs = specs; }
        public override IEnumerable<PropertySpec> PropertySpecs { get; }
    }

    internal class Mediator : CustomDescriptorMediator
    {
        public readonly List<string> SourceChanges = new List<string>();
        public Mediator(CustomDescriptor d, Source s, IPropertyPanel p) : base(d, s, p) { }
        private Source Src => (Source)Source;
        protected override void HandleDescriptorValueRequested(string propertyName, ref object value) => value = Src.Text;
        protected override void HandleDescriptorValueChanged(string propertyName, object value) => Src.Text = (string)value;
        protected override void HandleSourcePropertyChanged(string propertyName) => SourceChanges.Add(propertyName);
    }

    public class MediatorTests
    {
        [Fact]
        public void RoutesValuesBetweenDescriptorAndSource()
        {
            var src = new Source { Text = "a" };
            var panel = new Panel();
            var m = new Mediator(new Desc(new PropertySpec("Text", typeof(string))), src, panel);
            Assert.Equal("a", m.Descriptor.GetValue("Text"));
            // An edit from the panel reaches the source without a refresh.
            m.Descriptor.SetValue("Text", "b");
            Assert.Equal("b", src.Text);
            Assert.Equal(0, panel.Refreshes);
            Assert.True(m.IsDirty);
            // A change made on the source refreshes the panel; ignored properties do nothing.
            src.Text = "c";
            src.Hidden = 1;
            Assert.Equal(1, panel.Refreshes);
            Assert.Equal(new[] { "Text", "Text" }, m.SourceChanges);
            m.Select();
            Assert.Same(m.Descriptor, panel.SelectedObject);
        }

        [Fact]
        public void NullArgumentsThrow()
        {
            Assert.Throws<ArgumentNullException>(() => new MultipleFieldDescriptor(null));
            Assert.Throws<ArgumentNullException>(() => new Mediator(null, new Source(), new Panel()));
            Assert.Throws<ArgumentNullException>(() => new Mediator(new Desc(), new Source(), null));
        }

        [Fact]
        public void MultipleFieldDescriptorShowsCommonSpecsThroughTypeDescriptor()
        {
            var multi = new MultipleFieldDescriptor(Fake<IPlayerContext>.Create()) { IgnorePropertyNames = new List<string> { "Skip" } };
            multi.Add(new Desc(new PropertySpec("A", typeof(int), "Cat", "About A", 5), new PropertySpec("B", typeof(int)), new PropertySpec("Skip", typeof(int))));
            multi.Add(new Desc(new PropertySpec("A", typeof(int)), new PropertySpec("Skip", typeof(int))));
            var props = TypeDescriptor.GetProperties(multi);
            Assert.Single(props);
            var a = props["A"];
            Assert.Equal("Cat", a.Category);
            Assert.Equal("About A", a.Description);
            object requested = 7, changed = null;
            multi.ValueRequested += (s, e) => e.Value = requested;
            multi.ValueChanged += (s, e) => changed = e.Value;
            Assert.Equal(7, a.GetValue(multi));
            Assert.True(a.CanResetValue(multi));
            a.ResetValue(multi);
            Assert.Equal(5, changed);
            requested = 5;
            Assert.False(a.ShouldSerializeValue(multi));
        }
    }

    public class LevelManagerTests
    {
        [Theory]
        [InlineData(typeof(Location), typeof(Company), true)]
        [InlineData(typeof(Machine), typeof(Location), true)]
        [InlineData(typeof(Machine), typeof(Company), false)]
        [InlineData(typeof(ScheduledFormatTemplate), typeof(Machine), true)]
        [InlineData(typeof(ImageContent), typeof(ScheduledContent), true)]
        [InlineData(typeof(Company), typeof(Machine), false)]
        public void NestingRules(Type child, Type parent, bool allowed)
        {
            var c = (ILevel)Activator.CreateInstance(child);
            var p = (ILevel)Activator.CreateInstance(parent);
            Assert.Equal(allowed, LevelManager.AllowedParent(c, p));
            Assert.Equal(allowed, LevelManager.AllowedChild(p, c));
            Assert.False(LevelManager.AllowedParent(c, null));
        }

        [Fact]
        public void LabelsKeysAndColors()
        {
            Assert.Equal("  0 items", LevelManager.PaneLabel(0));
            Assert.Equal("  1 item", LevelManager.PaneLabel(1));
            Assert.Equal("Category (0 items)", LevelManager.ContentCategoryName(null, false));
            Assert.Equal("db-sql", LevelManager.ImageKeyForStorageType(StorageType.Database));
            Assert.Throws<ArgumentException>(() => LevelManager.ImageKeyForStorageType((StorageType)99));
            Assert.Equal("Channel", LevelManager.DescriptorForLevelHistory(typeof(Machine)));
            Assert.Equal("img", LevelManager.ImageKeyForLevelHistory(typeof(ImageContent)));
            Assert.Equal(Color.Red, LevelManager.ColorByLevel(new Company()));
            Assert.Equal(Color.White, LevelManager.ColorByLevel(null));
            Assert.Throws<ArgumentException>(() => LevelManager.ColorByLevel(new Playlist()));
            Assert.False(LevelManager.CanDeleteTreeItem(new Company()));
        }

        [Fact]
        public void ImageKeysFollowWorkflowAndLinks()
        {
            var settings = new DatabaseSettings { WorkflowEnabled = true };
            var helper = Fake<IDataLookupHelper>.Create(new Dictionary<string, Func<object[], object>> { ["get_Settings"] = _ => settings });
            var item = new ImageContent { WorkflowStatus = ApprovalStatus.ApprovalPending };
            Assert.Equal("img-pending", LevelManager.ImageKeyForLevel(item, helper));
            settings.WorkflowEnabled = false;
            Assert.Equal("img", LevelManager.ImageKeyForLevel(item, helper));
            Assert.Throws<Exception>(() => LevelManager.ImageKeyForLevel(new ScheduledContent(), helper));
        }

        [Fact]
        public void NodeInfoFindsItsLevel()
        {
            var machine = new Machine();
            var info = new NodeInfo(machine);
            Assert.Equal(info, new NodeInfo(machine));
            Assert.NotEqual(info, new NodeInfo(new Location { UniqueId = machine.UniqueId }));
            var helper = Fake<IDataLookupHelper>.Create(new Dictionary<string, Func<object[], object>> { ["FindMachine"] = a => (Guid)a[0] == machine.UniqueId ? machine : null });
            Assert.Same(machine, LevelManager.FindLevel(helper, info));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void LayoutSettingsRoundTripThroughXml()
        {
            var id = Guid.NewGuid();
            var layout = new LayoutUserSettings { AutoSnap = false, DialogBounds = new RectangleD(1, 2, 3, 4), GuideLines = new[] { new GuideLineSetting { Position = 12.5 } } };
            var ser = new XmlSerializer(typeof(LayoutContentUserSettings));
            var text = new StringWriter();
            ser.Serialize(text, new LayoutContentUserSettings { [id] = layout });
            var back = (LayoutContentUserSettings)ser.Deserialize(new StringReader(text.ToString()));
            Assert.False(back[id].AutoSnap);
            Assert.Equal(new RectangleD(1, 2, 3, 4), back[id].DialogBounds);
            Assert.Equal(12.5, back[id].GuideLines[0].Position);
        }

        [Fact]
        public void VersionSubtractsFiveFromTheMajorPart()
        {
            var v = typeof(Util).Assembly.GetName().Version;
            Assert.Equal($"{v.Major - 5}.{v.Minor}.{v.Build}.{v.Revision}", Util.ContentExperienceBuilderVersion);
        }
    }
}
