/*
 * A UI element that holds the legs of a route, draws them and runs their animation. Coordinate
 * systems indexed by floor map actual map coordinates to device coordinates, and bindings built
 * from the zoom-and-pan control place points in the viewport. A RouteAnimationManager's state
 * changes start and stop the legs, the first leg's completion advances its cycle, and the first
 * leg's route events and the final completion are raised again as this element's events.
 * Breadcrumb lookup and hit testing consult only the first leg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Base;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Signage.Wayfinding;
using ZoomAndPan;
using PointD = ZalvaTro.Base.PointD;

namespace ZalvaTro.PlayerViewWpf.Wayfinding;

internal class RouteContainer : UIElement
{
    private readonly ZoomAndPanControl _zapControl;
    /// <summary>
    /// Set only while an animation is set up; while set it blocks another StartAnimation and
    /// affects CanRenderLegs.
    /// </summary>
    private RouteAnimationManager _animationManager;

    public RouteContainer(ZoomAndPanControl zapControl)
    {
        if(zapControl == null)
        {
            throw new ArgumentNullException("zapControl");
        }

        _zapControl = zapControl;
        ContentTransform = ZoomAndPanProperties.CreateContentTransform(zapControl);
    }

    public Color PathColor { get; set; }
    public Color EgressColor { get; set; }

    public Pen PathPen { get; set; }
    public Pen EgressPen { get; set; }

    public CoordinateSystemCollection CoordinateSystems { get; set; }

    public RoutePointFeatureSet EndBreadcrumb { get; private set; }

    public Point ActualToDevice(RoutePointFeatureSet rpfs)
    {
        return ActualToDevice(rpfs.Point);
    }

    /// <summary>
    /// Uses the coordinate system of the point's floor, so the floor index must be valid for
    /// CoordinateSystems.
    /// </summary>
    public Point ActualToDevice(RoutePoint rp)
    {
        var x = rp.Location.Position.X;
        var y = rp.Location.Position.Y;

        double dx, dy;
        CoordinateSystem(rp.Location).ActualToDevice(x, y, out dx, out dy);

        return new Point(dx, dy);
    }

    private CoordinateSystem CoordinateSystem(MapLocation location)
    {
        return CoordinateSystems[location.FloorIndex];
    }

    /// <summary>
    /// X and Y are bindings, so the transform follows later pan and zoom without being rebuilt.
    /// </summary>
    public TranslateTransform CreateActualToViewportTranslateTransform(
        MapLocation location)
    {
        var bindings = CreateActualToViewportBindings(location);
        return CreateTranslateTransform(bindings);
    }

    private Tuple<MultiBinding, MultiBinding> CreateActualToViewportBindings(
        MapLocation location)
    {
        var actualLocation = new Point(location.X, location.Y);
        var builder = new ActualToViewportBindingBuilder(location,
            CoordinateSystem(location), _zapControl) {
                ActualLocationXPropertyName = "X",
                ActualLocationYPropertyName = "Y"
            };
        return builder.CreateBindings();
    }

    private TranslateTransform CreateTranslateTransform(
        Tuple<MultiBinding, MultiBinding> bindings)
    {
        var xBinding = bindings.Item1;
        var yBinding = bindings.Item2;

        // Set transform from bindings.
        var transform = new TranslateTransform();
        BindingOperations.SetBinding(transform, 
            TranslateTransform.XProperty, xBinding);
        BindingOperations.SetBinding(transform, 
            TranslateTransform.YProperty, yBinding);
        return transform;
    }

    public TranslateTransform CreateContentToViewportTranslateTransform(
        NotifiablePoint location)
    {
        var bindings = CreateContentToViewportBindings(location);
        return CreateTranslateTransform(bindings);
    }

    private Tuple<MultiBinding, MultiBinding> 
        CreateContentToViewportBindings(NotifiablePoint location)
    {
        var builder = new 
            ContentToViewportBindingBuilder(location, _zapControl);            
        return builder.CreateBindings();
    }

    /// <summary>
    /// Empty sequences are skipped, so each stored leg has at least one feature.
    /// </summary>
    public void AddLeg(IEnumerable<RouteLegFeatureSet> features)
    {
        if(features == null)
        {
            throw new ArgumentNullException("features");
        }

        if(features.Any())
        {
            _legs.Add(new RouteLeg(features, this));
        }            
    }

    /// <summary>
    /// Kept in the order added; the first leg serves breadcrumbs, hit testing and animation events.
    /// </summary>
    private readonly List<RouteLeg> _legs = new List<RouteLeg>();
        
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        if(CanRenderLegs)
        {
            foreach(var leg in _legs)
            {
                leg.Render(dc);
            }
        }
    }

    private bool CanRenderLegs
    {
        // Without an animation the legs are always drawn; with one they are hidden while stopped
        // or waiting for the first cycle, and drawn between cycles, while running and when
        // completed.
        get
        {
            var mgr = _animationManager;
            if(mgr == null)
            {
                return true;
            }
            else
            {
                var state = mgr.State;
                return state != RouteAnimationState.Stopped
                    && state != RouteAnimationState.BeforeFirstCycle;
            }
        }
    }

    public void ClearLegs()
    {
        // Stopping an active manager first detaches it and the first-leg handlers while that leg
        // is still in the list; the legs are then stopped and removed.
        StopAnimation();

        foreach(var leg in _legs)
        {            
            leg.StopAnimation();
        }

        _legs.Clear();
        InvalidateVisual();
    }

    public RoutePointFeatureSet BreadcrumbByIndex(int breadcrumbIndex)
    {
        return _legs.FirstOrDefault()?.BreadcrumbByIndex(breadcrumbIndex);
    }

    public BreadcrumbHitTestInfo HitTestBreadcrumb(
        Point hitTestPositionScreen)
    {
        // The screen point is converted into this element's coordinates before the first leg tests
        // it.
        var hitTestPositionContent = PointFromScreen(hitTestPositionScreen);
        return _legs.FirstOrDefault()?.HitTestBreadcrumb(
            hitTestPositionContent);
    }

#region Route Animation

    public void StartAnimation(RouteAnimation settings, bool isLastLeg,
        int? endBreadcrumbIndex)
    {
        if(_animationManager != null)
        {
            Logging.Logger.Error(
                "RouteContainer.StartAnimation: animation already " 
                + "in progress.");
            return;
        }

        // Reset on each accepted start so an earlier end breadcrumb does not carry into this run.
        EndBreadcrumb = null;

        // If there are no legs, signal completion immediately.
        if(!_legs.Any())
        {
            // With no legs, completion is raised at once and no manager is created.
            HandleAnimationManagerCompleted();
            return;
        }

        if(endBreadcrumbIndex.HasValue)
        {
            // An index not found in the first leg leaves EndBreadcrumb null, which permits more
            // than one cycle below.
            EndBreadcrumb = BreadcrumbByIndex(endBreadcrumbIndex.Value);
        }

        CreateRouteAnimationManager(settings, isLastLeg);

        // Attach to leg animation events.
        _animationManager.StateChanged += AnimationManager_StateChanged;

        var firstLeg = _legs.First();
        firstLeg.RouteEventOccurred += FirstLeg_RouteEventOccurred;
        firstLeg.AnimationCompleted += FirstLeg_AnimationCompleted;

        // Started only after subscribing, because Start raises the BeforeFirstCycle change
        // synchronously.
        _animationManager.Start();
    }

    private void CreateRouteAnimationManager(RouteAnimation settings, 
        bool isLastLeg)
    {
        // RequestedCycleCount is ignored unless IsLastLeg is true.

        var cycleCount = isLastLeg 
            && EndBreadcrumb == null ? settings.LegCount : 1;

        // FixedTime uses LegDuration; any other basis uses LegSpeed, which RouteAnimationTiming
        // raises to 96 if it is below 1.
        var timing = settings.TimingBasis == RouteAnimationTimingBasis.FixedTime
            ? new RouteAnimationTiming(settings.LegDuration)
            : new RouteAnimationTiming(settings.LegSpeed);

        // Only the last leg with no end breadcrumb repeats LegCount times; e.g. LegCount 3 then
        // gives three cycles, and every other case gives one.
        _animationManager = new RouteAnimationManager(timing)
        {
            RequestedCycleCount = cycleCount,
            CyclePauseDuration = settings.LegInterval,
            BreadcrumbDelay = settings.BreadcrumbPauseDuration
        };
    }

    public void AnimateToBreadcrumb(int breadcrumbIndex)
    {
    }

    private void AnimationManager_StateChanged(object sender, EventArgs e)
    {
        // Ignores changes from a manager that is no longer the current one.
        if(_animationManager != sender)
        {
            return;
        }

        switch(_animationManager.State)
        {
        case RouteAnimationState.BeforeFirstCycle:
        case RouteAnimationState.BetweenCycles:
            HandleAnimationManagerBeforeStart();
            break;

        case RouteAnimationState.Running:
            HandleAnimationManagerStarted();
            break;

        case RouteAnimationState.Completed:
            HandleAnimationManagerCompleted();
            break;

        case RouteAnimationState.Stopped:
            HandleAnimationManagerStopped();
            break;
        }
    }

    private void HandleAnimationManagerBeforeStart()
    {
        OnBeforeAnimationStart(EventArgs.Empty);
    }

    private void HandleAnimationManagerStarted()
    {
        var timing = _animationManager.Timing;
        var delay = _animationManager.BreadcrumbDelay;

        // Every leg restarts each cycle with the manager's timing and breadcrumb delay.
        foreach(var leg in _legs)
        {
            // This forces the crumbs to be rebuilt in case
            // the endpoint crumb index changed.
            leg.StartAnimation(timing, delay, EndBreadcrumb);
        }
    }

    private void HandleAnimationManagerCompleted()
    {
        // Detaching first clears _animationManager, so an AnimationCompleted handler may call
        // StartAnimation again.
        RemoveAnimation();
        OnAnimationCompleted(EventArgs.Empty);
    }

    private void HandleAnimationManagerStopped()
    {
        RemoveAnimation();

        // This ensures that breadcrumbs are visible.
        foreach(var leg in _legs)
        {
            leg.StopAnimation();
        }
    }

    private void RemoveAnimation()
    {
        // Clearing the reference also re-enables StartAnimation.
        if(_animationManager != null)
        {
            _animationManager.StateChanged -=
                AnimationManager_StateChanged;
            _animationManager = null;
        }

        var firstLeg = _legs.FirstOrDefault();
        if(firstLeg != null)
        {
            firstLeg.RouteEventOccurred -=
                FirstLeg_RouteEventOccurred;
            firstLeg.AnimationCompleted -= 
                FirstLeg_AnimationCompleted;
        }
    }

    private void FirstLeg_RouteEventOccurred(object sender, 
        RouteEventArgs e)
    {
        OnRouteEventOccurred(e);
    }

    private void FirstLeg_AnimationCompleted(object sender, 
        EventArgs e)
    {
        // The first leg's completion counts as one cycle of the whole route; with no active
        // manager it is ignored.
        _animationManager?.CompleteCycle();
    }

    public event EventHandler BeforeAnimationStart;
    protected virtual void OnBeforeAnimationStart(EventArgs e)
    {
        BeforeAnimationStart?.Invoke(this, e);
    }

    public event EventHandler AnimationCompleted;
    protected virtual void OnAnimationCompleted(EventArgs e)
    {
        AnimationCompleted?.Invoke(this, e);
    }

    public void PauseAnimation()
    {
        // Pausing and resuming reach each leg directly and leave the manager's state unchanged.
        foreach(var leg in _legs)
        {         
            leg.PauseAnimation();
        }
    }

    public void ResumeAnimation()
    {
        foreach(var leg in _legs)
        {         
            leg.ResumeAnimation();
        }
    }

    private void StopAnimation()
    {
        _animationManager?.Stop();
    }

#endregion Route Animation

    public PointAppearance PathPointAppearance { get; set; }

    public bool DrawAnnotatedPathPointsOnly { get; set; }

    public Point DeviceToContent(Point deviceLocation)
    {
        // Without a ContentTransform the device point is returned unchanged.
        var transform = ContentTransform;
        if(transform != null)
        {
            return transform.Transform(deviceLocation);
        }
        else
        {
            return deviceLocation;
        }
    }

    public event EventHandler<RouteEventArgs> RouteEventOccurred;
    protected virtual void OnRouteEventOccurred(RouteEventArgs e)
    {
        RouteEventOccurred?.Invoke(this, e);
    }

    public Transform ContentTransform
    {
        get
        {
            return (Transform)GetValue(
                ContentTransformProperty);
        }

        set
        {
            SetValue(ContentTransformProperty, value);
        }
    }

    /// <summary>
    /// Defaults to Transform.Identity; the constructor replaces it with the transform built from
    /// the zoom-and-pan control.
    /// </summary>
    public static readonly DependencyProperty ContentTransformProperty =
        DependencyProperty.Register("ContentTransform", typeof(Transform),
            typeof(RouteContainer), new PropertyMetadata(Transform.Identity,
                ContentTransform_Changed));

    private static void ContentTransform_Changed(DependencyObject d, 
        DependencyPropertyChangedEventArgs e)
    {
    }
}
