/*
 * Describes the five editable settings of a coordinate system for a property grid, all in the
 * General category: pixel and real-world origins, pixel and real-world scale points, and rotation.
 * The type description provider builds the property list from PropertySpecs, which returns the
 * specs in the order set by the constructor. The name constants are public so the values can be
 * looked up by name.
 */
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ContentManager.UI.Shared.ComponentModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace ContentManager.UI.Wayfinding;

[TypeDescriptionProvider(typeof(PropertySpecCollectionTypeDescriptionProvider<CoordinateSystemDescriptor>))]
class CoordinateSystemDescriptor : CustomDescriptor {
    public CoordinateSystemDescriptor(IPlayerContext context)
        : base(context) {
        // Field initializers run before the constructor body, so all five specs already exist when
        // the array is built.
        _specs = new[] { _originPixelsSpec, _originActualSpec, _scalePointPixelsSpec, _scalePointActualSpec, _rotationSpec };
    }

    public override IEnumerable<PropertySpec> PropertySpecs => _specs;

    public const string OriginPixelsPropertyName = "Pixel Origin";
    readonly PropertySpec _originPixelsSpec = new PropertySpec(OriginPixelsPropertyName, typeof(Point), "General", null, new Point(0, 0));

    public const string OriginActualPropertyName = "Real-World Origin";
    /// <summary>
    /// Real-world points are edited through PointDConverter, unlike the pixel points, which are
    /// plain Point values.
    /// </summary>
    readonly PropertySpec _originActualSpec = new PropertySpec(OriginActualPropertyName, typeof(PointD), "General", null, new PointD(0, 0), null, typeof(PointDConverter), "Unknown");

    public const string ScalePointPixelsPropertyName = "Pixel Scale Point";
    /// <summary>
    /// By default the scale point lies 100 units from the origin on both axes in both pixel and
    /// real-world terms, and rotation is 0.
    /// </summary>
    readonly PropertySpec _scalePointPixelsSpec = new PropertySpec(ScalePointPixelsPropertyName, typeof(Point), "General", null, new Point(100, 100));

    public const string ScalePointActualPropertyName = "Real-World Scale Point";
    readonly PropertySpec _scalePointActualSpec = new PropertySpec(ScalePointActualPropertyName, typeof(PointD), "General", null, new PointD(100, 100), null, typeof(PointDConverter), "Unknown");

    public const string RotationPropertyName = "Rotation";
    readonly PropertySpec _rotationSpec = new PropertySpec(RotationPropertyName, typeof(double), "General", null, 0.0);

    readonly PropertySpec[] _specs;
}
