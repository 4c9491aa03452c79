using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Apps
{
   /// <summary>
   /// Defines how to configure a sign app when included in a playlist. It's basically child of ApplicationParameters
   /// that adds an "Id" parameter. The ID is used to match up the AppData with ChannelInformation
   /// within the actual application and "ChannelId" identifies the AppData within a Sign App content's
   /// series (i.e. a list of them).
   /// </summary>
   public class ChannelSignAppConfiguration : SignAppConfiguration
   {
      /// <summary>
      /// Each new instance gets its own GUID; the UniqueId setter replaces it, for example when
      /// deserialized.
      /// </summary>
      private Guid _uniqueId = Guid.NewGuid();

      /// <summary>
      /// Creates an instance
      /// </summary>
      public ChannelSignAppConfiguration()
      {
         // Since these are, at the moment, configs hanging off of the ScheduledSignApp they can't be
         // "not approved" (or rather, "not deployed" is the better way to put it). If the schedule has
         // been deployed they have been as well.
         WorkflowStatus = ApprovalStatus.Approved;
      }

      /// <summary>
      /// Special, hidden, property that's included on the parameters for the app.. it's part
      /// of the "meta" parameters (not to be confused with approval status, etc., that's 
      /// meta for other reasons).
      /// </summary>
      public override string? Name { get; set; }

      /// <summary>
      /// Always true, so Name is never suppressed by the Specified check, even when it is null.
      /// </summary>
      public override bool NameSpecified => true;

      /// <summary>
      /// A special parameter, ID, is included with all parameter sets for each channe. The default
      /// implemenation sets up a GUID if one isn't already in place.
      /// </summary>
      public override Guid UniqueId
      {
         get { return _uniqueId; }
         set { _uniqueId = value; }
      }

      /// <summary>
      /// The ID of the channel (the "Id" property value of the channel)
      /// </summary>
      public virtual Guid ChannelId { get; set; }

      /// <summary>
      /// The ID of the scheduled item that this is an override for..
      /// </summary>
      public virtual Guid ScheduledSignAppId { get; set; }

      /// <summary>
      /// Equality based on type, uniqueId, parameters, and channel
      /// </summary>
      public override bool Equals(object? that)
      {
         if (ReferenceEquals(this, that))
         {
            return true;
         }

         bool result = false;

         // The exact type must match, so a subclass instance never equals a plain
         // ChannelSignAppConfiguration; this keeps Equals symmetric.
         if (that is ChannelSignAppConfiguration thatConfig &&
             thatConfig.GetType() == GetType())
         {
            result = base.Equals(thatConfig) &&
                     Name == thatConfig.Name &&
                     ChannelId == thatConfig.ChannelId &&
                     ScheduledSignAppId == thatConfig.ScheduledSignAppId;
         }

         return result;
      }

      public override int GetHashCode()
      {
         // Hashes the same fields Equals compares, so equal instances give equal hashes.
         return HashHelper.GetHashCode(base.GetHashCode(), Name, ChannelId, ScheduledSignAppId);
      }

      public override void Assign(object? source)
      {
         if (!ReferenceEquals(this, source))
         {
            base.Assign(source);

            // Source must be a ChannelSignAppConfiguration. Any other type throws
            // InvalidCastException here, after base.Assign has already copied the base state.
            var otherAppConfig = (ChannelSignAppConfiguration)source!;
            Name = otherAppConfig.Name;
            ChannelId = otherAppConfig.ChannelId;
            ScheduledSignAppId = otherAppConfig.ScheduledSignAppId;
         }
      }
   }
}
