using System;

namespace ContentManager.DataModel
{
    public enum TransformationScalingState { None, PreserveAspect, Stretch }

    public enum HorizontalAlignmentState { Left, Center, Right }

    public enum VerticalAlignmentState { Top, Center, Bottom }

    /// <summary>
    /// How a player scales and places a scheduled item in its box (<see cref="ScheduledContent.Transformation"/>).
    /// </summary>
    [Serializable]
    public class TransformationSettings
    {
        public TransformationScalingState Scaling { get; set; }
        public HorizontalAlignmentState HorizontalAlignment { get; set; }
        public VerticalAlignmentState VerticalAlignment { get; set; }

        public class Builder
        {
            public TransformationScalingState Scaling { get; set; }
            public HorizontalAlignmentState HorizontalAlignment { get; set; }
            public VerticalAlignmentState VerticalAlignment { get; set; }

            public TransformationSettings ToSettings() => new TransformationSettings
            {
                Scaling = Scaling,
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment
            };
        }
    }

    /// <summary>A scheduled video item with its own media options.</summary>
    public interface IVideo
    {
        MediaOptions MediaOptions { get; }
    }

    /// <summary>A scheduled presentation item with its own presentation options.</summary>
    public interface IPresentation
    {
        MediaOptions PresentationOptions { get; }
    }

    [Serializable]
    public class MediaOptions
    {
        public bool? ScaleImagePreserveAspect { get; set; }
    }
}
