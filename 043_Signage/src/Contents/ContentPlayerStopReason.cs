namespace Signage.Contents {
   /// <summary>
   /// The reasons a content player stops. Values are implicit, 0 to 6.
   /// </summary>
   public enum ContentPlayerStopReason { 
      Elapsed,
      UserInteraction,
      UserInputCanceled,
      RegionRequested,
      TemplateRequested,
      SpecificPlayRequested,
      Closed
   }
}
