/*
 * Describes permission operations in three ways: a display label for each operation, the
 * operations that apply to each kind of entity, and how one operation expands into related child
 * operations. All members are static and keep no state. OperationsForEntity picks one of the
 * per-entity arrays by the entity's runtime type. ChildOperationsFromParentOperation maps a single
 * operation to the set it brings along. Each array property builds a new array on every read, so a
 * caller can change what it receives without affecting later reads.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel.Security
{
    public static class OperationDescriptor
    {
        /// <summary>
        /// Labels are not unique: several operations share text such as "Edit Properties" or "Add
        /// to/Remove from Schedule", so a label alone cannot tell which operation it came from.
        /// </summary>
        public static string Text(Operation op)
        {
            switch (op)
            {
                case Operation.CompanyCreateFormatTemplate: return "Create, Delete and Manage Templates";
                case Operation.CompanyCreateContent:        return "Create, Delete and Manage Content";
                case Operation.CompanyCreateApp:            return "Create, Delete and Manage Apps";
                case Operation.AppEditProperties:           return "Configure";
                case Operation.AppSchedule:                 return "Add to/Remove from Schedule";
                case Operation.LevelScheduleApp:            return "Add Apps to Schedule";
                case Operation.LevelCreateContentCategory:  return "Create Content Categories";
                case Operation.LevelCreateTemplateCategory: return "Create Template Categories";
                case Operation.LevelCreateAppCategory:      return "Create App Categories";
                case Operation.LevelEditProperties:         return "Edit Properties";
                case Operation.LevelDeploy:                 return "Deploy";
                case Operation.LevelScheduleFormatTemplate: return "Add Templates to Schedule";
                case Operation.LevelScheduleContent:        return "Add Content to Schedule";
                case Operation.LevelCreateLocation:         return "Create and Delete Locations";
                case Operation.LevelCreatePlayer:           return "Create and Delete Players";
                case Operation.ContentEditProperties:       return "Edit Properties";
                case Operation.ContentSchedule:             return "Add to/Remove from Schedule";
                case Operation.FormatTemplateEditProperties:return "Edit Properties";
                case Operation.FormatTemplateAddRegion:     return "Create and Delete Regions";
                case Operation.FormatTemplateSchedule:      return "Add to/Remove from Schedule";
                case Operation.FormatTemplateRegionEditProperties:  return "Edit Properties";
                case Operation.FormatTemplateRegionSchedule:        return "Add to/Remove from Schedule";
                case Operation.ApproveItem:                 return "Approve Item";
                case Operation.SelfApprove:                 return "Self Approve";
                case Operation.SignAccess:                  return "Published Sign Access";
                // Any operation not listed, including an undefined numeric value cast to
                // Operation, throws instead of returning a blank label.
                default: throw new ArgumentOutOfRangeException(nameof(op));
            }
        }

        /// <summary>
        /// Company gets the widest set: its own create operations, every Level operation, approval,
        /// self approval and sign access.
        /// </summary>
        public static Operation[] CompanyOperations { get { return new[] {
                Operation.CompanyCreateFormatTemplate,
                Operation.CompanyCreateContent,
                Operation.CompanyCreateApp,
                Operation.LevelCreateContentCategory,
                Operation.LevelCreateTemplateCategory, 
                Operation.LevelCreateAppCategory, 
                Operation.LevelEditProperties,
                Operation.LevelDeploy, 
                Operation.LevelScheduleApp,
                Operation.LevelScheduleFormatTemplate, 
                Operation.LevelScheduleContent,
                Operation.LevelCreateLocation,
                Operation.LevelCreatePlayer,
                Operation.ApproveItem,
                Operation.SelfApprove,
                Operation.SignAccess }; } }

        /// <summary>
        /// Differs from the player set only by also allowing locations and players to be created.
        /// </summary>
        public static Operation[] LocationOperations { get { return new[] {
                Operation.LevelEditProperties,
                Operation.LevelDeploy, 
                Operation.LevelScheduleApp,
                Operation.LevelScheduleFormatTemplate, 
                Operation.LevelScheduleContent,
                Operation.LevelCreateLocation,
                Operation.LevelCreatePlayer,
                Operation.SignAccess }; } }

        public static Operation[] PlayerOperations { get { return new[] {
                Operation.LevelEditProperties,
                Operation.LevelDeploy, 
                Operation.LevelScheduleApp,
                Operation.LevelScheduleFormatTemplate, 
                Operation.LevelScheduleContent,
                Operation.SignAccess }; } }

        /// <summary>
        /// Unlike channels and players, playlists have neither Deploy nor SignAccess.
        /// </summary>
        public static Operation[] PlaylistOperations { get { return new[] {
                Operation.LevelEditProperties,
                Operation.LevelScheduleApp,
                Operation.LevelScheduleFormatTemplate, 
                Operation.LevelScheduleContent }; } }

        public static Operation[] ChannelOperations { get { return new[] {
                Operation.LevelEditProperties,
                Operation.LevelDeploy, 
                Operation.LevelScheduleApp,
                Operation.LevelScheduleFormatTemplate, 
                Operation.LevelScheduleContent }; } }

        /// <summary>
        /// Combines category creation and app creation with the two per-app operations also found
        /// in AppOperations.
        /// </summary>
        public static Operation[] SignAppCategoryOperations { get { return new[] {
                Operation.LevelCreateAppCategory,
                Operation.CompanyCreateApp,
                Operation.AppEditProperties, 
                Operation.AppSchedule }; } }

        public static Operation[] AppOperations { get { return new[] {
                Operation.AppEditProperties, 
                Operation.AppSchedule}; } }

        /// <summary>
        /// Follows the app category pattern: category and template creation plus two per-template
        /// operations, without FormatTemplateAddRegion.
        /// </summary>
        public static Operation[] FormatTemplateCategoryOperations { get { return new[] {
                Operation.LevelCreateTemplateCategory,
                Operation.CompanyCreateFormatTemplate,
                Operation.FormatTemplateEditProperties, 
                Operation.FormatTemplateSchedule}; } }

        /// <summary>
        /// Templates also carry LevelScheduleContent; the region set below adds LevelScheduleApp as
        /// well.
        /// </summary>
        public static Operation[] FormatTemplateOperations { get { return new[] {Operation.FormatTemplateEditProperties, Operation.FormatTemplateAddRegion, Operation.FormatTemplateSchedule, Operation.LevelScheduleContent}; } }

        public static Operation[] FormatTemplateRegionOperations { get { return new[] {Operation.FormatTemplateRegionEditProperties, Operation.FormatTemplateRegionSchedule, Operation.LevelScheduleContent, Operation.LevelScheduleApp}; } }

        /// <summary>
        /// Starts from ContentOperations and appends the two creation operations, giving
        /// ContentEditProperties, ContentSchedule, LevelCreateContentCategory and
        /// CompanyCreateContent in that order.
        /// </summary>
        public static Operation[] ContentCategoryOperations { get { return new List<Operation>(ContentOperations) {
            Operation.LevelCreateContentCategory,
            Operation.CompanyCreateContent
                } .ToArray(); } }

        public static Operation[] ContentOperations { get { return new[] {Operation.ContentEditProperties, Operation.ContentSchedule}; } }

        /// <summary>
        /// Checks run top to bottom and the first type match wins. Where one listed type derives
        /// from another, the earlier check decides, so reordering these lines can change the
        /// result.
        /// </summary>
        public static Operation[] OperationsForEntity(ILevel entity)
        {
            if (entity is Company)  { return CompanyOperations; }
            if (entity is Location) { return LocationOperations; }
            if (entity is Machine) { return PlayerOperations; }
            if (entity is Channel) { return ChannelOperations; }
            if (entity is Playlist) { return PlaylistOperations; }
            if (entity is FormatTemplateCategory) { return FormatTemplateCategoryOperations; }
            if (entity is SignAppCategory) { return SignAppCategoryOperations; }
            if (entity is SignApp) { return AppOperations; }
            if (entity is FormatTemplateRegion) { return FormatTemplateRegionOperations; }
            if (entity is FormatTemplate) { return FormatTemplateOperations; }
            if (entity is ContentCategory) { return ContentCategoryOperations; }
            if (entity is Content) { return ContentOperations; }       
            
            // A null or unlisted entity matches no check and gets an empty array, never null, so
            // callers can iterate without a null check.
            return new Operation[0];
        }
        /// <summary>
        /// Expands a granted operation into all operations it implies. Every branch, including the
        /// default, keeps the input operation in its result, so the output is never empty. For
        /// example, LevelScheduleFormatTemplate yields LevelScheduleFormatTemplate,
        /// FormatTemplateSchedule and FormatTemplateRegionSchedule.
        /// </summary>
        public static Operation[] ChildOperationsFromParentOperation(Operation operation)
        {
            Operation[] ops = null;
            switch (operation)
            {
                //Create Permissions
                case Operation.CompanyCreateFormatTemplate:
                    // Creating templates also grants editing templates and their regions and
                    // adding regions, but no schedule operation.
                    ops = new[] { Operation.FormatTemplateEditProperties, Operation.FormatTemplateAddRegion, Operation.FormatTemplateRegionEditProperties, Operation.CompanyCreateFormatTemplate };
                    break;
                case Operation.CompanyCreateContent:
                    ops = new[] { Operation.ContentEditProperties, Operation.CompanyCreateContent };
                    break;
                case Operation.CompanyCreateApp:
                    ops = new[] { Operation.AppEditProperties, Operation.CompanyCreateApp };
                    break;

                //Schedule Permissions
                case Operation.LevelScheduleApp:
                    // Each level scheduling operation pulls in the matching per-item schedule
                    // operation.
                    ops = new[] { Operation.LevelScheduleApp, Operation.AppSchedule };
                    break;
                case Operation.LevelScheduleFormatTemplate:
                    ops = new[] { Operation.LevelScheduleFormatTemplate, Operation.FormatTemplateSchedule, Operation.FormatTemplateRegionSchedule };
                    break;
                case Operation.LevelScheduleContent:
                    ops = new[] { Operation.LevelScheduleContent, Operation.ContentSchedule };
                    break;

                //Edit Properties Permissions
                case Operation.FormatTemplateEditProperties:
                    // Template edit rights flow one step down to regions; the schedule case below
                    // does the same for scheduling.
                    ops = new[] { Operation.FormatTemplateEditProperties, Operation.FormatTemplateRegionEditProperties };
                    break;

                //Schedule Permissions
                case Operation.FormatTemplateSchedule:
                    ops = new[] { Operation.FormatTemplateSchedule, Operation.FormatTemplateRegionSchedule };
                    break;

                default:
                    // Any other operation, whether or not Text knows it, maps only to itself.
                    ops = new[] { operation };
                    break;
            }
            return ops;
        }
    }
}
