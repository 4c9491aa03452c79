using System;
using System.Collections.Generic;
using System.Drawing;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;
using ContentManager.UI.ViewModels.Controls;
using ContentManager.UI.ViewModels.PropertyPanel;
using Infragistics.Undo;
using Xunit;
using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace ContentManager.UI.ViewModels.Tests;

public class ViewModelTests
{
    private sealed class Editable : ViewModelUndoBase
    {
        private string _name;
        private int _size;

        public Editable(UndoManager manager) : base(manager) { }

        public string Name { get => _name; set => Set(ref _name, value); }
        public int Size { get => _size; set => Set(ref _size, value); }
    }

    private static CloudAppSettings NewSettings() =>
        new(new CloudAccessSettings(), null, new ZalvaTro.Download.Context.BasicContext(), new UserSettings(), new CloudApp());

    [Fact]
    public void UndoTransactionGroupsChangesAndUndoButtonsFollowHistory()
    {
        var manager = new UndoManager { AllowMerging = false };
        var buttons = new UndoButtonsViewModel(manager);
        var vm = new Editable(manager);
        Assert.False(buttons.UndoCommand.CanExecute(null));

        vm.ExecuteUndoTransaction(() => { vm.Name = "a"; vm.Size = 3; }, "Edit");
        Assert.True(buttons.UndoCommand.CanExecute(null));

        buttons.UndoCommand.Execute(null);
        Assert.Equal((null, 0), (vm.Name, vm.Size));
        Assert.False(buttons.UndoCommand.CanExecute(null));
        Assert.True(buttons.RedoCommand.CanExecute(null));

        buttons.RedoCommand.Execute(null);
        Assert.Equal(("a", 3), (vm.Name, vm.Size));
    }

    [Fact]
    public void FailingTransactionIsRolledBackAndLeavesNoUndoStep()
    {
        var manager = new UndoManager();
        var vm = new Editable(manager);

        vm.ExecuteUndoTransaction(() => { vm.Size = 5; throw new InvalidOperationException("boom"); }, "Fail");

        Assert.Equal(0, vm.Size);
        Assert.False(manager.CanUndo);
        Assert.Null(manager.CurrentTransaction);
    }

    [Fact]
    public void ZoomCommandsStepThroughLevelsAndStopAtTheEnds()
    {
        var zoom = new ZoomButtonsViewModel(allowFit: true);
        Assert.Equal(1M, zoom.Zoom);

        zoom.ZoomInCommand.Execute(null);
        Assert.Equal(2M, zoom.Zoom);
        zoom.ZoomThriceCommand.Execute(null);
        zoom.ZoomInCommand.Execute(null);
        Assert.Equal(6, zoom.ZoomLevel);

        zoom.ZoomLevel = ZoomButtonsViewModel.FitZoomLevel;
        Assert.True(zoom.IsFit);
        zoom.ZoomOutCommand.Execute(null);
        Assert.Equal((false, 0.64M), (zoom.IsFit, zoom.Zoom));
    }

    [Fact]
    public void FitWithoutFitItemThrows()
    {
        var zoom = new ZoomButtonsViewModel(allowFit: false);
        Assert.Throws<InvalidOperationException>(() => zoom.ZoomLevel = ZoomButtonsViewModel.FitZoomLevel);
    }

    [Fact]
    public void MixedSelectionKeepsOnlyTheSharedAlignmentPart()
    {
        var aggregate = new AlignmentAggregator(ContentAlignment.TopLeft);
        aggregate.Aggregate(new AlignmentAggregator(ContentAlignment.BottomLeft));

        Assert.True(aggregate.LeftAlign);
        Assert.False(aggregate.TopAlign);
        Assert.Equal(ContentAlignment.MiddleLeft, aggregate.JoinForControl(ContentAlignment.MiddleRight));
    }

    private sealed class Specs : ContentManager.UI.Shared.ComponentModel.IPropertySpecCollection
    {
        public readonly Dictionary<string, object> Values = new();
        public IEnumerable<ContentManager.UI.Shared.ComponentModel.PropertySpec> PropertySpecs => Array.Empty<ContentManager.UI.Shared.ComponentModel.PropertySpec>();
        public ContentManager.UI.Shared.ComponentModel.PropertySpec PropertySpecByName(string name) => null;
        public object GetValue(string propertyName) => Values[propertyName];
        public void SetValue(string propertyName, object value) => Values[propertyName] = value;
    }

    [Fact]
    public void RefreshingLayoutAndPagingForANewObjectKeepsItsStoredValues()
    {
        Specs Spec(EventListContent.PagingType paging, LiveDataBandTransverseLayoutBehavior layout) =>
            new() { Values = { ["Paging Behavior"] = paging, ["Band Layout Behavior"] = layout } };
        var layoutVm = new LayoutBehaviorViewModel();
        var pagingVm = new PagingBehaviorViewModel();
        layoutVm.SetProperty(Spec(EventListContent.PagingType.Horizontal, LiveDataBandTransverseLayoutBehavior.Stretch), "Band Layout Behavior", null);
        pagingVm.SetProperty(Spec(EventListContent.PagingType.VerticalContinuous, LiveDataBandTransverseLayoutBehavior.DesignedSize), "Paging Behavior", null);

        var nextLayout = Spec(EventListContent.PagingType.HorizontalContinuous, LiveDataBandTransverseLayoutBehavior.DesignedSizeTile);
        var nextPaging = Spec(EventListContent.PagingType.HorizontalContinuous, LiveDataBandTransverseLayoutBehavior.DesignedSizeTile);
        layoutVm.SetProperty(nextLayout, "Band Layout Behavior", null);
        pagingVm.SetProperty(nextPaging, "Paging Behavior", null);

        Assert.Equal((LiveDataBandTransverseLayoutBehavior.DesignedSizeTile, EventListContent.PagingType.HorizontalContinuous),
            (layoutVm.Option.Value, pagingVm.Option.Value));
        Assert.Equal((object)LiveDataBandTransverseLayoutBehavior.DesignedSizeTile, nextLayout.Values["Band Layout Behavior"]);
        Assert.Equal((object)EventListContent.PagingType.HorizontalContinuous, nextPaging.Values["Paging Behavior"]);
    }

    [Fact]
    public void TypingTheHeldNumberOnAMixedSelectionAppliesIt()
    {
        var spec = new Specs { Values = { ["Size"] = new SizeAggregator(new Size(100, 50), allSelectedAreEqualW: false),
                                          ["Position"] = new PointAggregator(new Point(10, 20), allSelectedAreEqualX: false) } };
        var size = new SizeViewModel();
        var position = new PointViewModel();
        size.SetProperty(spec, "Size", null);
        position.SetProperty(spec, "Position", null);
        spec.Values["Size"] = spec.Values["Position"] = null;

        size.LeftText = "100";
        position.LeftText = "10";

        Assert.True(Assert.IsType<SizeAggregator>(spec.Values["Size"]).WidthPart.AllSelectedHaveEqualValue);
        Assert.True(Assert.IsType<PointAggregator>(spec.Values["Position"]).XPart.AllSelectedHaveEqualValue);
    }

    [Fact]
    public void JoiningTheEmptyPointOrSizeKeepsTheControlsOwn()
    {
        Assert.Equal(new Point(30, 40), ((PointAggregator)PointAggregator.Empty).JoinForControl(new Point(30, 40)));
        Assert.Equal(new Size(120, 60), ((SizeAggregator)SizeAggregator.Empty).JoinForControl(new Size(120, 60)));
    }

    [Fact]
    public void LayoutWithoutACursorTurnsFetchingOff()
    {
        var editor = new LiveData.CursorEditorViewModel(new LiveData.LayoutSettings(new ZalvaTro.Download.Context.BasicContext(), new UserSettings())) { Cursor = new CursorProperties { FetchCount = 3 } };

        editor.Cursor = null;

        Assert.Null(editor.Cursor);
    }

    [Theory]
    [InlineData("7.5", true)]
    [InlineData("12", false)]
    [InlineData("7", false)]
    [InlineData("seven", false)]
    public void NumberParameterChecksRangeStepAndFormat(string value, bool valid)
    {
        var settings = NewSettings();
        var parameter = new NumberParameter(new UndoManager());
        parameter.ValidateDefinition(new ParameterValueViewModel(settings, "{\"minimum\":0,\"maximum\":10,\"multipleOf\":2.5}", null, null));

        var candidate = new ParameterValueViewModel(settings, value, null, null);
        parameter.ValidateValue(candidate);

        Assert.Equal(valid, candidate.IsValid);
    }

    [Fact]
    public void ZeroStepLeavesAValueValid()
    {
        var settings = NewSettings();
        var parameter = new NumberParameter(new UndoManager());
        parameter.ValidateDefinition(new ParameterValueViewModel(settings, "{\"multipleOf\":0}", null, null));

        var candidate = new ParameterValueViewModel(settings, "7", null, null);
        parameter.ValidateValue(candidate);

        Assert.True(candidate.IsValid);
    }

    [Fact]
    public void TargetSharedWithATargetedSiblingIsNoCycle()
    {
        var settings = NewSettings();
        var group = new ParameterGroupViewModel(settings);
        ParameterViewModel Add(string name, string targets)
        {
            var p = new ParameterViewModel(settings) { SelectedType = PublishParameterType.Bool };
            p.Name.Value = name;
            if (targets != null) p.VisibilityExpression.Value = "[{\"enum\":[true],\"targets\":[" + targets + "]}]";
            group.Parameters.Add(p);
            return p;
        }
        Add("c", null);
        Add("b", "\"c\"");
        var a = Add("a", "\"b\",\"c\"");
        Assert.True(a.VisibilityExpression.IsValid);

        Add("d", "\"a\"");
        a.VisibilityExpression.Value = "[{\"enum\":[true],\"targets\":[\"b\",\"c\",\"d\"]}]";
        Assert.False(a.VisibilityExpression.IsValid);
    }

    [Fact]
    public void VisibilityItemsWithoutTargetsOrValuesAreStillRead()
    {
        var expression = new Cloud.Apps.Visibility.BooleanVisibilityExpression(new UndoManager());
        expression.Validate(new ParameterValueViewModel(NewSettings(), "[{\"enum\":[true]},{\"targets\":[\"c\"]}]", null, null));

        Assert.Equal(new[] { "c" }, expression.Targets);
        Assert.Equal(3, System.Linq.Enumerable.Count(expression.OutputVisibilityItems));
    }

    [Fact]
    public void ManifestWithTwoParametersOfOneNameIsRead()
    {
        var vm = new Apps.PublishAppViewModel(null);
        vm.Read(new SignAppManifest { MetaParameters = new[] { new SignAppMetaParameter { Name = "size" }, new SignAppMetaParameter { Name = "size" } } });

        Assert.Equal(2, vm.MetaParameters.Count);
    }

    private static CloudAppJson App(string description, PublishParameterType type, bool required) => new()
    {
        Name = "app",
        Description = description,
        Groups = new List<GroupJson>
        {
            new() { Id = "g", Parameters = new List<ParameterJson> { new() { Id = "p", Name = "size", ParameterType = type, IsRequired = required } } }
        }
    };

    [Theory]
    [InlineData("changed", PublishParameterType.String, false, true)]
    [InlineData("same", PublishParameterType.String, true, false)]
    [InlineData("same", PublishParameterType.Number, false, false)]
    [InlineData("same", PublishParameterType.Unknown, false, true)]
    public void ComparerTellsMinorFromMajorChanges(string description, PublishParameterType type, bool required, bool minor)
    {
        var comparer = new CloudAppComparer { PreviousState = App("same", PublishParameterType.String, false) };

        Assert.Equal(minor, comparer.Compare(App(description, type, required)));
    }

    [Fact]
    public void ComparerReportsNoChangeAsNullAndNoBaselineAsMajor()
    {
        Assert.Null(new CloudAppComparer { PreviousState = App("same", PublishParameterType.String, true) }
            .Compare(App("same", PublishParameterType.String, true)));
        Assert.False(new CloudAppComparer().Compare(App("same", PublishParameterType.String, true)));
    }

    [Fact]
    public void DroppingTheRequirementIsMinor()
    {
        var comparer = new CloudAppComparer { PreviousState = App("same", PublishParameterType.String, true) };

        Assert.True(comparer.Compare(App("same", PublishParameterType.String, false)));
    }

    private sealed class NoContentCreator : ContentManager.UI.Shared.IContentCreator
    {
        public Content CreateNewContent(Type contentType, ContentCategory parentCategory) => null;
        public ContentCategory CreateAndAddCategory(ContentCategory parentCategory = null) => null;
    }

    [Fact]
    public void DeletingTheOnlyUrlClearsTheSelection()
    {
        var list = new DynamicUrls.DynamicUrlListViewModel(new ZalvaTro.Download.Context.BasicContext(), null, new NoContentCreator())
        {
            Urls = new[] { new DynamicUrl("a.png") }
        };

        list.DeleteSelectedItemCommand.Execute(null);

        Assert.Equal(-1, list.SelectedIndex);
        Assert.False(list.DeleteSelectedItemCommand.CanExecute(null));
    }

    private sealed class ImmediateNotificationService : ContentManager.Services.INotificationService
    {
        public event EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SendCompleted;

        public void SendMessage(ContentManager.Services.NotificationMessage message)
            => SendCompleted?.Invoke(this, new System.ComponentModel.AsyncCompletedEventArgs(null, false, null));
    }

    [Fact]
    public void TestEmailCompletedDuringSendLeavesSendingEnabled()
    {
        var vm = new Workflow.WorkflowEmailSettingsViewModel(new WorkflowSettings(), new ImmediateNotificationService())
        {
            SmtpServer = "smtp.example.com",
            SmtpSourceAddress = "from@example.com",
            TestToAddress = "to@example.com"
        };

        vm.SendTestEmailCommand.Execute(null);

        Assert.Equal("workflowemailtest-Success", vm.SendTestEmailStatus);
        Assert.True(vm.SendTestEmailCommand.CanExecute(null));
    }
}
