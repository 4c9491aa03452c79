/*
 * Names the operations that can be permitted, grouped by prefix into company, level, content, app,
 * format template, approval and signing actions.
 */
using System;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public enum Operation
    {
        /// <summary>
        /// No member has an explicit value, so each takes its position from zero; inserting or
        /// reordering members changes the stored numbers.
        /// </summary>
        CompanyCreateFormatTemplate,
        CompanyCreateContent,
        CompanyCreateApp,
        LevelCreateContentCategory,
        LevelCreateTemplateCategory,
        LevelCreateAppCategory,
        LevelEditProperties,
        LevelDeploy,
        LevelScheduleApp,
        LevelScheduleFormatTemplate,
        LevelScheduleContent,
        LevelCreateLocation,
        LevelCreatePlayer,
        ContentEditProperties,
        AppEditProperties,
        AppSchedule,
        ContentSchedule,
        FormatTemplateEditProperties,
        FormatTemplateAddRegion,
        FormatTemplateSchedule,
        FormatTemplateRegionEditProperties,
        FormatTemplateRegionSchedule,
        ApproveItem,
        SelfApprove,
        SignAccess
    }
}
