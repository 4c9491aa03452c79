/*
 * Guid-keyed lookups that return single entities such as content, groups, regions, templates, apps
 * and users. IDataLookupHelper extends it with name-based, collection and settings queries.
 */
using System;
using Target = ContentManager.DataModel.Security.Subject;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Apps;

namespace ContentManager.DataModel {
	public interface IEntityLookupHelper {
		AccessControlList FindAcl(Guid id);
		Content FindContent(Guid id);
		Group FindGroup(Guid id);
		FormatTemplateRegion FindRegion(Guid id);
		FormatTemplate FindTemplate(Guid id);
		FormatTemplateCategory FindTemplateCategory(Guid id);
		SignAppCategory FindAppCategory(Guid id);
		SignApp FindApp(Guid id);
		User FindUser(Guid id);
	}
}
