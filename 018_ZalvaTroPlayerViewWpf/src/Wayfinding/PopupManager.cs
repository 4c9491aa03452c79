/*
 * Keeps one map popup per region controller and applies show and hide popup commands to them.
 * ExecuteCommand turns the command's region name into a region player and then into that player's
 * view controller. If either lookup fails, it logs and returns. A show command places the popup on
 * a breadcrumb of the route now shown, chosen by index, or at a 2D location on the view model's
 * selected floor; the breadcrumb's own PopupAlignment value can replace the command's alignment.
 * Popups are created on first show, kept in a list under their controller, and released and
 * removed on hide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using Signage.Regions;
using Signage.Wayfinding;
using ZoomAndPan;

namespace ZalvaTro.PlayerViewWpf.Wayfinding;

using Base;
using static Logging;

internal class PopupManager
{
    private readonly WayfindingViewModel _viewModel;
    private readonly ZoomAndPanProperties _zapProperties;
    private readonly Panel _planViewer;
    private readonly TemplatePlayerView _templateView;
    /// <summary>
    /// Only FindOrCreatePopup adds to this list, and only after FindPopup returned null, so each
    /// controller has at most one entry.
    /// </summary>
    private readonly List<MapPopup> _popups = new List<MapPopup>();

    /// <summary>
    /// Passed by value to each new MapPopup, so a change reaches only popups created afterwards.
    /// </summary>
    public int PopupZIndex { get; set; } = 6;

    public PopupManager(WayfindingViewModel viewModel,
        ZoomAndPanProperties zapProperties, Panel planViewer,
        TemplatePlayerView templateView)
    {
        _viewModel = viewModel;
        _zapProperties = zapProperties;
        _planViewer = planViewer;
        _templateView = templateView;
    }

    public void ExecuteCommand(PopupCommand command,
        RouteContainer routeContainer)
    {
        // A null command throws, while an unknown region or action is only logged.
        if(command == null)
        {
            throw new ArgumentNullException("command");
        }

        // Both actions need the controller, so a failed lookup, already logged, ends the command
        // here.
        var controller = ControllerFromPopupCommand(command);
        if(controller == null)
        {
            return;
        }

        switch(command.Action)
        {
        case PopupAction.Show:
            ExecuteShowPopupCommand(command, controller, routeContainer);
            break;

        case PopupAction.Hide:
            ExecuteHidePopupCommand(command, controller);
            break;

        // Any action other than Show or Hide is logged and dropped without touching a popup.
        default:
            Logger.ErrorFormat("MapPlayerView.ExecutePopupCommand: " +
                "Unknown action \"{0}\". Ignoring.", command.Action);
            break;
        }
    }

    private RegionPlayerViewController ControllerFromPopupCommand(
        PopupCommand command)
    {
        // The region player found here is then mapped by the template view to its view controller,
        // which is the key that popups are stored under.
        var player = _templateView.Player.RegionPlayerByRegionName(
            command.RegionName);
        if(player == null)
        {
            Logger.WarnFormat("MapPlayerView.ExecutePopupCommand: " +
                "Invalid region name \"{0}\" passed to {1}. Ignoring.", 
                command.RegionName, command.Action);
            return null;
        }

        var controller = _templateView.RegionControllerByPlayer(player);
        if(controller == null)
        {
            Logger.ErrorFormat("MapPlayerView.ExecutePopupCommand: " +
                "Could not find controller for region player \"{0}\" " +
                "passed to {1}. Ignoring.", 
                command.RegionName, command.Action);
            return null;
        }

        return controller;
    }

    private void ExecuteShowPopupCommand(PopupCommand command,
        RegionPlayerViewController controller,
        RouteContainer routeContainer)
    {
        // Stays null when the command gives a plain location, which tells
        // CheckForPopupAlignmentOverride to keep the command's alignment.
        RoutePointFeatureSet breadcrumb = null;
        MapLocation location = null;

        // Determine where to position the popup: either on the
        // breadcrumb, or at a location.

        if(command.BreadcrumbIndex.HasValue)
        {
            // A breadcrumb index takes precedence over a location: when the index is set, the
            // location is not looked at even if the breadcrumb can't be found.
            breadcrumb = BreadcrumbByIndex(command.BreadcrumbIndex.Value,
                routeContainer);
            if(breadcrumb != null)
            {
                location = breadcrumb.Point.Location;
            }
        }
        else if(command.Location.HasValue)
        {
            var location2d = command.Location.Value;
            // A 2D location has no floor, so the selected floor at command time is used; e.g.
            // (120, 40) with floor 2 selected becomes MapLocation(120, 40, 2).
            location = new MapLocation(location2d.X, location2d.Y,
                _viewModel.SelectedFloorIndex);
        }

        // Reached when neither source was given or the breadcrumb lookup failed; no popup is
        // created then.
        if(location == null)
        {
            Logger.Error("ExecuteShowPopupCommand: " 
                + "no location was supplied.");
            return;
        }

        var popup = FindOrCreatePopup(controller);
        popup.Alignment = command.Alignment;
        // Must follow the alignment assignment above, since it may overwrite that value with the
        // breadcrumb's own.
        CheckForPopupAlignmentOverride(popup, breadcrumb);
        popup.Offset = command.Offset;
        // For a breadcrumb this is the route point's own floor, not the selected one.
        popup.SetLocation(location.Position, location.FloorIndex);
    }

    private void CheckForPopupAlignmentOverride(MapPopup popup,
        RoutePointFeatureSet breadcrumb)
    {
        if(breadcrumb != null)
        {
            // An empty value, or one TryParseAlignment rejects, leaves the command's alignment in
            // place.
            var alignmentEnc = breadcrumb.ValueI18n("PopupAlignment");

            if(!String.IsNullOrEmpty(alignmentEnc))
            {
                PopupAlignment alignment;
                if(PopupCommand.TryParseAlignment(alignmentEnc, out alignment))
                {
                    popup.Alignment = alignment;
                }
            }
        }
    }

    private RoutePointFeatureSet BreadcrumbByIndex(int breadcrumbIndex,
        RouteContainer routeContainer)
    {
        // Without a route container there is no route to index into; the warning and null return
        // make the show command fail.
        if(routeContainer == null)
        {
            Logger.Warn("MapPlayerView: breadcrumbIndex "
                + breadcrumbIndex + " could not be evaluated because " 
                + "there is no route showing.");
            return null;
        }

        // The container looks only in its first leg.
        var breadcrumb = routeContainer.BreadcrumbByIndex(breadcrumbIndex);
        if(breadcrumb == null)
        {
            Logger.Warn("MapPlayerView: breadcrumbIndex "
                + breadcrumbIndex + " was not found.");
            return null;
        }

        return breadcrumb;
    }

    private void ExecuteHidePopupCommand(PopupCommand command, 
        RegionPlayerViewController controller)
    {
        // Hiding a region that has no popup is a logged no-op.
        var popup = FindPopup(controller);
        if(popup == null)
        {
            Logger.WarnFormat("MapPlayerView.ExecuteHidePopupCommand: " +
                "No popup found matching region name \"{0}\". Ignoring.",
                command.RegionName);
            return;
        }

        popup.Release();
        // Removal means a later show for the same controller builds a new MapPopup.
        _popups.Remove(popup);
    }

    private MapPopup FindOrCreatePopup(RegionPlayerViewController controller)
    {
        var popup = FindPopup(controller);

        if(popup == null)
        {
            // Built against the shared plan viewer and zoom-and-pan properties with the current
            // PopupZIndex, then registered so the next lookup for this controller finds it.
            popup = new MapPopup(controller, _planViewer, _zapProperties,
                PopupZIndex);
            _popups.Add(popup);
        }

        return popup;
    }

    private MapPopup FindPopup(RegionPlayerViewController controller)
    {
        // Matches by controller reference; null when none matches.
        return _popups.FirstOrDefault(popup => popup.Controller == controller);        
    }

    public void Clear()
    {
        // Releases each tracked popup.
        foreach(var popup in _popups)
        {
            popup.Release();
        }
    }
}
