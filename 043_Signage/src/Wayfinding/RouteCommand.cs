/*
 * Describes one route action, with the destination markers for Show and the breadcrumb index for
 * Show and for seeking.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Download.Wayfinding;

namespace Signage.Wayfinding
{
    public class RouteCommand
    {
        public RouteCommand(RouteCommandAction action)
        {
            Action = action;
        }
        public RouteCommandAction Action { get; }
        public IEnumerable<GeneratedMapMarkerData> Destinations { get; set; }
        public int? BreadcrumbIndex { get; set; }
    }
}
